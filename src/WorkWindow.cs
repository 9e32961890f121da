/*
 * Draws the main SuperFilter window in the editor, opened and closed from a toolbar button. The
 * window lists baskets as coloured icon buttons sorted by PanelId and lets the user select one.
 * NEW and Edit hand work to the shared basket window by filling its fields. Move, delete,
 * prune-file, export and import actions go to the Store's PartsStore. A nested addon adds
 * EditorClickListenerSF to the part icon prefab. While this window is shown, starting a drag on a
 * part icon sends that part to the selected basket instead of passing the event to the part list's
 * scroll view.
 */
using Toolbar;
using UnityEngine;
using System;
using System.IO;
using System.Linq;
using KSP.UI;
using KSP.UI.Screens;
using RUI.Icons.Selectable;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using KSP.UI.TooltipTypes;

namespace SuperFilter
{
    public class WorkWindow : MonoBehaviour
    {
        private Rect _windowPos = new Rect(280, 240, 360, 340);
        /// <summary>
        /// Differs from the basket window's lock id, so each window removes only its own lock.
        /// </summary>
        private string inputLock = "SuperFilter_WorkWindow_lock";
        public bool _inputLockSet;
        private IButton _ToolbarButton;

        public bool ShowWindow;
        public bool FullLog;

        private Store _settings;


        public WorkWindow()
        {
            ShowWindow = false;
        }



        /// <summary>
        /// Without the toolbar library, no button is created and nothing here opens the window.
        /// </summary>
        public void Start()
        {
            if (ToolbarManager.Instance == null)
            {
                return;
            }

            ShowWindow = false;

            _ToolbarButton = ToolbarManager.Instance.add("SuperFilter", "TogglePanelButton");

            _ToolbarButton.TexturePath = "TelraVo/SuperFilter/toolbarbutton";
            _ToolbarButton.ToolTip = "SuperFilter";
            _ToolbarButton.Visible = true;

            // The button appears only in editor scenes.
            _ToolbarButton.Visibility = new GameScenesVisibility(new[] { GameScenes.EDITOR });
            _ToolbarButton.OnClick += (e =>
            {
                if (ShowWindow)
                {
                    CloseWindow();
                }
                else
                {
                    OpenWindow();
                }
            });
        }

        public void SetSettings(Store settings)
        {
            _settings = settings;
        }

        public void PreDestroy()
        {

        }




        /// <summary>
        /// Leaving the editor also hides the window, so it stays closed when the editor is entered
        /// again.
        /// </summary>
        public void OnGUI()
        {
            if (HighLogic.LoadedScene != GameScenes.EDITOR)
            {
                if (_inputLockSet)
                {
                    InputLockManager.RemoveControlLock(inputLock);
                    _inputLockSet = false;
                }
                ShowWindow = false;
                return;
            }

            if (!ShowWindow)
            {
                return;
            }

            // Styles are built inside OnGUI because Unity's GUI.skin is only usable there.
            SetStyles();

            _windowPos = GUILayout.Window(GetType().FullName.GetHashCode(), _windowPos, WindowGui, "SuperFilter",
                GUILayout.Width(200), GUILayout.Height(20));

            // Drawn after the window so the box lies on top; its text comes from the WindowGui
            // call just made.
            drawTooltip();

            if (_windowPos.IsMouseOverRect())
            {
                InputLockManager.SetControlLock(ControlTypes.EDITOR_LOCK, inputLock);
                _inputLockSet = true;
            }
            else if (_inputLockSet)
            {
                InputLockManager.RemoveControlLock(inputLock);
                _inputLockSet = false;
            }
        }

        public void OpenWindow()
        {
            ShowWindow = true;
        }

        /// <summary>
        /// Closing this window also closes the basket window, so _settings must be set before the
        /// first toolbar click.
        /// </summary>
        public void CloseWindow()
        {
            _settings._BasketWindow.CloseWindow();
            if (_inputLockSet)
            {
                InputLockManager.RemoveControlLock(inputLock);
                _inputLockSet = false;
            }
            ShowWindow = false;
        }



        private bool stylesSet = false;
        protected GUIStyle richKSPButton;
        protected GUIStyle richUButton;
        protected GUIStyle toolTip;
        /// <summary>
        /// Runs once; it also creates backGr, the 1x1 texture recoloured for each basket button.
        /// </summary>
        protected void SetStyles()
        {
            if (stylesSet)
            {
                return;
            }
            stylesSet = true;

            richKSPButton = new GUIStyle(HighLogic.Skin.box);
            richKSPButton.fixedWidth = 32;
            richKSPButton.fixedHeight = 32;
            backGr = new Texture2D(1, 1);

            richUButton = new GUIStyle(GUI.skin.button);
            richUButton.richText = true;

            toolTip = new GUIStyle(GUI.skin.box);
            Texture2D backT = new Texture2D(1, 1);
            // A one-pixel black texture stretched as the tooltip background.
            backT.SetPixel(0, 0, Color.black);
            backT.Apply();
            toolTip.normal.background = backT;

            toolTip.alignment = TextAnchor.UpperLeft;
        }



        private bool ShowAdd = false;
        Texture2D backGr;
        protected void WindowGui(int windowID)
        {
            if (GUI.Button(new Rect(_windowPos.width - 20, 0, 20, 16), "x"))
            {
                CloseWindow();
            }

            // Clamps the selection; with an empty list it becomes 0 and then -1.
            if (_settings._PartsStore.SelectedBasket < 0)
                _settings._PartsStore.SelectedBasket = 0;

            if (_settings._PartsStore.SelectedBasket >= _settings._PartsStore.RDBaskets.Count)
                _settings._PartsStore.SelectedBasket = _settings._PartsStore.RDBaskets.Count - 1;

            GUILayout.BeginHorizontal("box");
            GUILayout.BeginVertical("", HighLogic.Skin.box, GUILayout.Width(20));
            if (_settings._PartsStore.RDBaskets.Count > 0)
            {
                // Any exception in the basket list, for example from GetPixels, is swallowed, and
                // the remaining buttons are skipped for that frame.
                try
                {
                    // Turns the selected list index into that basket's PanelId before sorting by
                    // PanelId, so the selection follows the basket across the sort. Index and
                    // PanelId agree only when PanelIds run 0, 1, 2 and so on.
                    _settings._PartsStore.SelectedBasket = _settings._PartsStore.RDBaskets[_settings._PartsStore.SelectedBasket].PanelId;
                    _settings._PartsStore.RDBaskets.Sort((RDBasket a, RDBasket b) => a.PanelId.CompareTo(b.PanelId));
                    for (int i = 0; i < _settings._PartsStore.RDBaskets.Count; i++)
                    {
                        // Buttons use 70% of the basket colour, and the selected one is halved
                        // again. For example, red 1.0 gives 0.7, or 0.35 when selected.
                        Color buttonColor = new Color(_settings._PartsStore.RDBaskets[i].buttoncolor.r * 0.7f, _settings._PartsStore.RDBaskets[i].buttoncolor.g * 0.7f, _settings._PartsStore.RDBaskets[i].buttoncolor.b * 0.7f, 1);
                        if (i == _settings._PartsStore.SelectedBasket)
                        {
                            buttonColor = new Color(buttonColor.r * 0.5f, buttonColor.g * 0.5f, buttonColor.b * 0.5f, 1);
                        }

                        // The one shared texture is recoloured and applied just before each button
                        // is drawn, so every button gets its own colour.
                        backGr.SetPixel(0, 0, buttonColor);
                        backGr.Apply();

                        if (GUILayout.Button(new GUIContent()
                        {
                            tooltip = _settings._PartsStore.RDBaskets[i].buttonCategoryName
                        }, richKSPButton))
                        {
                            _settings._PartsStore.SelectedBasket = i;
                        }
                        // Fills the button's rectangle with the colour, under the icon drawn next.
                        GUI.DrawTexture(GUILayoutUtility.GetLastRect(), backGr);

                        // Textures are built once per basket and again after the basket window
                        // clears OnTexture.
                        if (_settings._PartsStore.RDBaskets[i].OnTexture == null)
                        {
                            // Non-simple icons supply their own normal texture. Simple ones get an
                            // RGB-inverted copy of the selected texture as the off state.
                            if (!_settings._PartsStore.RDBaskets[i].buttonIcon.simple)
                            {
                                _settings._PartsStore.RDBaskets[i].OnTexture = _settings._PartsStore.RDBaskets[i].buttonIcon.iconSelected;
                                _settings._PartsStore.RDBaskets[i].OffTexture = _settings._PartsStore.RDBaskets[i].buttonIcon.iconNormal;
                            }
                            else
                            {
                                _settings._PartsStore.RDBaskets[i].OnTexture = _settings._PartsStore.RDBaskets[i].buttonIcon.iconSelected;

                                Texture2D inv = new Texture2D(_settings._PartsStore.RDBaskets[i].buttonIcon.iconSelected.width, _settings._PartsStore.RDBaskets[i].buttonIcon.iconSelected.height, TextureFormat.RGBA32, false);
                                Color[] invColors = ((Texture2D)_settings._PartsStore.RDBaskets[i].buttonIcon.iconSelected).GetPixels();
                                // Inverts each colour channel and keeps alpha, so a red of 0.2
                                // becomes 0.8.
                                for (int k = 0; k < invColors.Length; k++)
                                {
                                    invColors[k].r = 1 - invColors[k].r;
                                    invColors[k].g = 1 - invColors[k].g;
                                    invColors[k].b = 1 - invColors[k].b;
                                }
                                inv.SetPixels(invColors);
                                inv.Apply();
                                _settings._PartsStore.RDBaskets[i].OffTexture = inv;
                            }

                        }

                        if (i == _settings._PartsStore.SelectedBasket)
                            GUI.DrawTexture(GUILayoutUtility.GetLastRect(), _settings._PartsStore.RDBaskets[i].OnTexture);
                        else
                            GUI.DrawTexture(GUILayoutUtility.GetLastRect(), _settings._PartsStore.RDBaskets[i].OffTexture);

                        GUILayout.Space(1);
                    }
                }
                catch { }
            }
            GUILayout.EndVertical();


            GUILayout.BeginVertical("", new GUILayoutOption[0]);



            GUILayout.BeginVertical("Box");
            // editPosition -1 puts the basket window in add mode. That window opens 5 pixels to
            // the right of this one, keeping its own size.
            if (GUILayout.Button("NEW"))
            {
                _settings._BasketWindow.editPosition = -1;
                _settings._BasketWindow.ShowWindow = true;
                _settings._BasketWindow._windowPos.Set(_windowPos.xMin + _windowPos.width + 5, _windowPos.yMin, _settings._BasketWindow._windowPos.width, _settings._BasketWindow._windowPos.height);
            }
            if (GUILayout.Button("Edit"))
            {
                _settings._BasketWindow.editPosition = _settings._PartsStore.SelectedBasket;
                _settings._BasketWindow.name_subfilter = _settings._PartsStore.RDBaskets[_settings._PartsStore.SelectedBasket].buttonCategoryName;
                // IndexOf returns -1 when the basket's icon is not in the loader's list.
                _settings._BasketWindow.selectedPic = PartCategorizer.Instance.iconLoader.icons.IndexOf(_settings._PartsStore.RDBaskets[_settings._PartsStore.SelectedBasket].buttonIcon);
                _settings._BasketWindow.ShowWindow = true;
                _settings._BasketWindow._windowPos.Set(_windowPos.xMin + _windowPos.width + 5, _windowPos.yMin, _settings._BasketWindow._windowPos.width, _settings._BasketWindow._windowPos.height);
            }

            if (GUILayout.Button("moveUP"))
            {
                _settings._PartsStore.BasketChangePosinion(PartsStore.Direction.Up);
            }

            if (GUILayout.Button("moveDOWN"))
            {
                _settings._PartsStore.BasketChangePosinion(PartsStore.Direction.Down);
            }
            GUILayout.EndVertical();
            GUILayout.Space(10);

            // Hides the delete, folder, prune and import controls until ticked.
            ShowAdd = GUILayout.Toggle(ShowAdd, "Specs & Irreversibles");


            if (ShowAdd)
            {
                GUILayout.Space(10);


                GUILayout.BeginVertical("Box");
                var deleteContent = new GUIContent("DELETE Basket", "!You can delete only the extra baskets(pink)!\n!Deleted baskets will be marked in red!\n!To apply to need reload the editor!");
                if (GUILayout.Button(deleteContent, richUButton))
                {
                    _settings._PartsStore.DeleteBasket(_settings._PartsStore.SelectedBasket);
                }
                GUILayout.EndVertical();

                GUILayout.Space(10);



                GUILayout.BeginVertical("Box");

                // The folder is relative to the process's current directory, and an empty field
                // means that directory itself; "_SuperFilter" gives the current directory plus
                // "/_SuperFilter".
                SaveFolder = GUILayout.TextField(SaveFolder, 128);

                var currentDir = System.Environment.CurrentDirectory;
                if (SaveFolder.Length > 0)
                    currentDir += "/" + SaveFolder;

                GUILayout.Label("Selected path:" + currentDir);
                // Checked on every frame, so the label and import list follow the typed path.
                bool pathExists = Directory.Exists(currentDir);
                GUILayout.Label("Path exists?:" + pathExists.ToString());

                GUILayout.EndVertical();

                GUILayout.Space(10);


                GUILayout.BeginVertical("Box");
                if (GUILayout.Button("MakePruneFile"))
                {
                    // Passes the FullLog choice and the chosen directory, which may not exist.
                    _settings._PartsStore.MakePruneFile(FullLog, currentDir);
                }
                FullLog = GUILayout.Toggle(FullLog, "FullLog");
                GUILayout.EndVertical();

                GUILayout.Space(10);


                GUILayout.BeginVertical("Box");
                if (GUILayout.Button("Export Config to File"))
                {
                    _settings._PartsStore.ExportCFG(currentDir);
                }


                if (pathExists)
                {
                    GUILayout.Space(10);
                    // With no file chosen, the window lists candidates; otherwise it shows the
                    // choice and a Cancel button that clears it.
                    if (_settings._PartsStore.LoadConfigFile.Length == 0)
                    {
                        string[] configFiles = Directory.GetFiles(currentDir, "*.SuperFilter.cfg.configure");
                        GUILayout.Label("Files is aviable to import(" + configFiles.Length + "):");
                        foreach (var file in configFiles)
                        {
                            var fileInfo = new FileInfo(file);
                            // The label is the text before the first dot, so
                            // "A.SuperFilter.cfg.configure" shows as "A".
                            var fileName = fileInfo.Name.Split('.')[0];

                            var Text = new GUIContent(fileName, "!To apply to need reload the editor!");
                            if( GUILayout.Button(Text) )
                            {
                                _settings._PartsStore.LoadConfigFile = file;
                            }
                        }
                    }
                    else
                    {
                        var fileInfo = new FileInfo(_settings._PartsStore.LoadConfigFile);
                        var fileName = fileInfo.Name.Split('.')[0];
                        GUILayout.Label("Selected:" + fileName);
                        var Text = new GUIContent("Cancel");
                        if (GUILayout.Button(Text))
                        {
                            _settings._PartsStore.LoadConfigFile = "";
                        }
                    }
                }
                GUILayout.EndVertical();
            }


            GUILayout.EndVertical();
            GUILayout.EndHorizontal();

            // GUI.tooltip is read inside the window function, where the hovered control's text is
            // available, and kept for drawTooltip.
            strToolTip = GUI.tooltip;

            GUI.DragWindow();
        }
        /// <summary>
        /// A helper class in-lite and module for catch and modify
        /// the drag-and-drop behavior for moving parts to filter
        /// and to moving other parts to to allowed parts.
        /// </summary>
        class EditorClickListenerSF : MonoBehaviour, IInitializePotentialDragHandler
        {
            /// <summary>
            /// Static, so one SetSettings call serves every listener on every part icon.
            /// </summary>
            static Store _settings;
            EditorPartIcon partIcon;


            public void SetSettings(Store set)
            {
                _settings = set;
            }
            /// <summary>
            /// On a potential drag, this either moves the icon's part to the selected basket or
            /// forwards the event so the part list can scroll.
            /// </summary>
            public virtual void OnInitializePotentialDrag(PointerEventData eventData)
            {
                if (_settings._WorkWindow.ShowWindow)
                {
                    _settings._PartsStore.MovePart2SelectedBasket(partIcon.partInfo);
                }
                else
                {
                    EditorPartList.Instance.partListScrollRect.OnInitializePotentialDrag(eventData);
                }
            }
            public void Start()
            {
                // Caches the part icon on the same object; the drag handler relies on it.
                partIcon = GetComponent<EditorPartIcon>();
            }
        }

        /// <summary>
        /// Runs on each editor start. Adding the listener to the part prefab means icons created
        /// from it carry the listener. The null check stops a second copy from being added.
        /// </summary>
        [KSPAddon(KSPAddon.Startup.EditorAny, false)]
        internal class KISAddonPickupInEditor : MonoBehaviour
        {
            void Awake()
            {

                if (EditorPartList.Instance && EditorPartList.Instance.partPrefab.gameObject.GetComponent<SuperFilter.EditorClickListenerSF>() == null)
                    EditorPartList.Instance.partPrefab.gameObject.AddComponent<SuperFilter.EditorClickListenerSF>();
            }
        }

        string strToolTip = "";
        /// <summary>
        /// Places the tooltip 10 pixels right of and 10 above the cursor, sized to fit its text.
        /// </summary>
        public void drawTooltip()
        {
            if (strToolTip.Length < 1)
                return;

            Rect rectToolTip = new Rect
            {
                x = Event.current.mousePosition.x + 10,
                y = Event.current.mousePosition.y - 10
            };
            Vector2 contentSize = toolTip.CalcSize(new GUIContent(strToolTip));
            rectToolTip.width = contentSize.x;
            rectToolTip.height = contentSize.y;
            GUI.Box(rectToolTip, strToolTip, toolTip);
            GUI.depth = 0;
        }



        public int size = 32;

        /// <summary>
        /// Default folder name, appended to the current directory when the folder field is not
        /// empty.
        /// </summary>
        private string SaveFolder = "_SuperFilter";
    }
}
