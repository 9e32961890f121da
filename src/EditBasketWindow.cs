/*
 * Draws a small editor-only dialog that either creates a new basket or renames and re-icons an
 * existing one. The mode comes from editPosition: a negative value adds, and any other value edits
 * that basket. The work window sets editPosition, name_subfilter, selectedPic and ShowWindow
 * before this window's next OnGUI pass. SetSettings must already have supplied the shared Store,
 * because WindowGui reads the baskets and filters through it. While the cursor is over the window,
 * an editor control lock stops clicks from reaching the editor behind it. The lock is released
 * when the pointer leaves, the window closes or the scene is no longer the editor.
 */
using System.Collections.Generic;
using KSP.UI.Screens;
using UnityEngine;


namespace SuperFilter
{
    public class EditBasketWindow : MonoBehaviour
    {
        /// <summary>
        /// Public so the work window can place this window 5 pixels to the right of itself, keeping
        /// this window's width and height.
        /// </summary>
        public Rect _windowPos = new Rect(80, 540, 160, 40);
        /// <summary>
        /// The same id is used to set and remove the lock, so only this window's lock is cleared.
        /// </summary>
        private const string inputLock = "SuperFilter_NewBasketWindow_lock";

        public bool ShowWindow;

        /// <summary>
        /// True while this window holds the lock, so each removal happens once.
        /// </summary>
        private bool _inputLockSet;
        private GUIStyle ToolbarStyle = HighLogic.Skin.button;

        private Store _settings;


        /// <summary>
        /// Negative means add mode. In edit mode the value serves both as an index into RDBaskets
        /// and as the PanelId that the name check treats as "this basket".
        /// </summary>
        internal int editPosition = 0;
        internal string name_subfilter = "test";
        internal int selectedPic = 1;

        public EditBasketWindow()
        {
            ShowWindow = false;
        }

        public void Start()
        {
            ToolbarStyle = HighLogic.Skin.button;
        }

        public void SetSettings(Store settings)
        {
            _settings = settings;
        }



        public void OnGUI()
        {
            if (HighLogic.LoadedScene != GameScenes.EDITOR)
            {
                if (_inputLockSet)
                {
                    InputLockManager.RemoveControlLock(inputLock);
                    _inputLockSet = false;
                }

                return;
            }

            if (!ShowWindow)
            {
                return;
            }
            string winName = "ADD new basket";
            if (editPosition >= 0) 
                winName = "Edit basket";

            // The hash of the type name gives the window the same id on every frame, which
            // GUILayout needs to keep its position and focus.
            _windowPos = GUILayout.Window(GetType().FullName.GetHashCode(), _windowPos, WindowGui, winName,
                GUILayout.Width(200), GUILayout.Height(20));
            // The lock is held only while the pointer is over the window, and it is dropped as
            // soon as the pointer leaves.
            if( _windowPos.IsMouseOverRect())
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


        public void CloseWindow()
        {
            if (_inputLockSet)
            {
                InputLockManager.RemoveControlLock(inputLock);
                _inputLockSet = false;
            }
            ShowWindow = false;
        }

        public void PreDestroy()
        {
        }

        protected void WindowGui(int windowID)
        {
            // The close button sits in the top-right corner; with a width of 160, it spans x 140
            // to 160.
            if (GUI.Button(new Rect(_windowPos.width-20, 0, 20, 16), "x"))
            {
                CloseWindow();
            }
            GUILayout.BeginHorizontal();
            // Blocks SET when another basket already uses this name. A basket whose PanelId equals
            // editPosition is ignored, so an edited basket can keep its own name.
            if (_settings._PartsStore.RDBaskets.Exists((RDBasket f) => f.buttonCategoryName == name_subfilter && f.PanelId != editPosition))
            {
                GUILayout.Label("invalid name");
            }
            else if (GUILayout.Button("SET"))
            {
                if (editPosition < 0)
                {
                    _settings._EditorFilters.AddAddonFilter(name_subfilter, PartCategorizer.Instance.iconLoader.icons[selectedPic], new Color(1.0f, 0.784f, 0.878f, 1));
                }
                else
                {
                    _settings._PartsStore.RDBaskets[editPosition].buttonIcon = PartCategorizer.Instance.iconLoader.icons[selectedPic];
                    // Clearing OnTexture makes the work window rebuild the on and off textures
                    // from the new icon on its next draw.
                    _settings._PartsStore.RDBaskets[editPosition].OnTexture = null;
                    _settings._PartsStore.RDBaskets[editPosition].buttonCategoryName = name_subfilter;
                    // Refresh runs after the icon and name are written, so it sees the new values.
                    _settings._EditorFilters.Refresh(editPosition);
                }
            }



            // The field is read after the name check, so each check uses the previous frame's
            // text; input is capped at 16 characters.
            name_subfilter = GUILayout.TextField(name_subfilter, 16);

            Extensions.DrawIcon(32, PartCategorizer.Instance.iconLoader.icons[selectedPic].iconSelected);
            GUILayout.EndHorizontal();

            GUILayout.Label("Select="+PartCategorizer.Instance.iconLoader.icons[selectedPic].iconSelected.name.ToString());
            var iconContents = new List<GUIContent>();
            // Each icon cell shows its selected texture when it is the current pick and its normal
            // texture otherwise, with the icon's name as tooltip.
            for (int i = 0; i < PartCategorizer.Instance.iconLoader.icons.Count; i++)
            {
                GUIContent guicontent = new GUIContent();
                if (i == selectedPic)
                {
                    guicontent.image = PartCategorizer.Instance.iconLoader.icons[i].iconSelected;
                }
                else
                {
                    guicontent.image = PartCategorizer.Instance.iconLoader.icons[i].iconNormal;
                }
                guicontent.tooltip = PartCategorizer.Instance.iconLoader.icons[i].name.ToString();
                iconContents.Add(guicontent);
            }
            // The grid has 10 columns, so 25 icons give 3 rows; clicking a cell returns its index,
            // which becomes selectedPic.
            selectedPic = GUILayout.SelectionGrid(selectedPic, iconContents.ToArray(), 10, ToolbarStyle, new GUILayoutOption[] { GUILayout.ExpandHeight(true) });

            // Called last so the buttons and grid above get their clicks before dragging is
            // considered.
            GUI.DragWindow();
        }
    }

}
