// The host example: plays Kerbal Space Program's part for the SuperFilter plug-in, on the stand-ins in stubs/, and
// no more. It loads a KSP folder's parts and save, enters the Space Centre and the editor, runs frames, prints the
// windows with their numbered controls and takes the player's commands, one a line, from standard input.
using System.Reflection;
using KSP.UI.Screens;
using RUI.Icons.Selectable;
using Toolbar;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class Host
{
    /// <summary>
    /// The plug-in's assembly. Enter scans its types for KSPAddon attributes and for ScenarioModule
    /// subclasses named in the save.
    /// </summary>
    private static readonly Assembly Mod = typeof(SuperFilter.SuperFilter).Assembly;
    /// <summary>
    /// Texture file extensions. LoadPart compares them with Contains, which is case-sensitive, so a
    /// file ending ".PNG" gets no renderer.
    /// </summary>
    private static readonly string[] Textures = { ".dds", ".mbm", ".png", ".tga", ".jpg", ".tif" };
    /// <summary>
    /// A relative path, so it resolves under whatever the current directory is when used; the
    /// constructor sets that to the KSP folder.
    /// </summary>
    private readonly string savePath = Path.Combine("saves", "default", "persistent.sfs");
    /// <summary>
    /// Behaviours that have already had Start. HashSet.Add is false for one already present, which
    /// is how Frames calls Start only once per object.
    /// </summary>
    private readonly HashSet<MonoBehaviour> started = new HashSet<MonoBehaviour>();

    public static void Main(string[] args)
    {
        Host host = new Host(args.Length > 0 ? args[0] : "KSP");
        string line;
        // Commands run until standard input ends or a line reads "quit"; either way the game is
        // saved once more on the way out.
        while ((line = Console.ReadLine()) != null && line != "quit")
        {
            host.Do(line);
        }
        host.Save();
    }

    public Host(string folder)
    {
        // From here every relative path, "GameData" and savePath included, resolves inside the
        // chosen KSP folder.
        Environment.CurrentDirectory = Path.GetFullPath(folder);
        PartLoader.LoadedPartsList.Clear();
        // Sorting the cfg paths ordinally fixes the part order independent of the file system's
        // listing. That order decides the order of categories, and so the subcategory indexes, in
        // MakeEditor.
        foreach (string cfg in Directory.GetFiles("GameData", "*.cfg", SearchOption.AllDirectories).Order(StringComparer.Ordinal))
        {
            foreach (ConfigNode part in ConfigNode.Load(cfg).GetNodes("PART"))
            {
                LoadPart(Path.GetFullPath(cfg), part);
            }
        }
        HighLogic.CurrentGame = new Game();
        if (File.Exists(savePath))
        {
            // Each SCENARIO node carries the module's name and a comma-separated scene list. For
            // example, "SPACECENTER, EDITOR" splits into "SPACECENTER" and " EDITOR", and Trim
            // lets both parse.
            foreach (ConfigNode scenario in ConfigNode.Load(savePath).GetNode("GAME").GetNodes("SCENARIO"))
            {
                List<GameScenes> scenes = scenario.GetValue("scene").Split(',').Select(s => Enum.Parse<GameScenes>(s.Trim())).ToList();
                // The whole SCENARIO node is kept as moduleValues; Enter later hands it to the
                // module's OnLoad.
                HighLogic.CurrentGame.scenarios.Add(new ProtoScenarioModule { moduleName = scenario.GetValue("name"), targetScenes = scenes, moduleValues = scenario });
            }
        }
        // The toolbar exists before any scene is entered, so addons created in Enter find it. The
        // "toolbar" command clicks its buttons.
        ToolbarManager.Instance = new ToolbarManager();
        // The Space Centre comes first and the editor second. Each Enter destroys the previous
        // scene's behaviours.
        Enter(GameScenes.SPACECENTER);
        Enter(GameScenes.EDITOR);
    }

    // A part's icon holds a renderer for each texture file beside its cfg, named by its GameData path.
    private void LoadPart(string cfg, ConfigNode node)
    {
        string folder = Path.GetDirectoryName(cfg);
        GameObject icon = new GameObject(node.GetValue("name"));
        // Kept inactive like a prefab; it only carries the renderers that name the part's
        // textures.
        icon.SetActive(false);
        foreach (string texture in Directory.GetFiles(folder).Where(f => Textures.Contains(Path.GetExtension(f))).Order(StringComparer.Ordinal))
        {
            // The texture's name is its path under GameData without the extension. For example,
            // GameData/Mod/Parts/tank/tank.png becomes Mod/Parts/tank/tank, with the platform's
            // separator.
            Texture2D image = new Texture2D(1, 1) { name = Path.ChangeExtension(Path.GetRelativePath("GameData", texture), null) };
            icon.AddComponent<Renderer>().materials = new[] { new Material { mainTexture = image } };
        }
        // partUrlConfig links config to file (full cfg path) to directory (the cfg's folder), so
        // code can find where a part's cfg lives.
        PartLoader.LoadedPartsList.Add(new AvailablePart
        {
            name = node.GetValue("name"),
            category = node.GetValue("category"),
            partConfig = node,
            iconPrefab = icon,
            partUrlConfig = new UrlDir.UrlConfig { parent = new UrlDir.UrlFile { fullPath = cfg, parent = new UrlDir { path = folder } } }
        });
    }

    private void Enter(GameScenes scene)
    {
        // Leaving a scene destroys the GameObject of every live behaviour. Each call is wrapped in
        // Try, so one failure doesn't keep the rest alive.
        foreach (MonoBehaviour behaviour in UnityEngine.Object.FindObjectsOfType<MonoBehaviour>())
        {
            Try(() => UnityEngine.Object.Destroy(behaviour.gameObject));
        }
        // LoadedScene is set before any addon is created, so their Awake and Start already see the
        // new scene.
        HighLogic.LoadedScene = scene;
        Console.WriteLine("-- entering " + scene);
        if (scene == GameScenes.EDITOR)
        {
            // The categorizer and part list are built before the addons, so
            // PartCategorizer.Instance and EditorPartList.Instance are set when the addons start.
            MakeEditor();
        }
        KSPAddon.Startup startup = scene == GameScenes.EDITOR ? KSPAddon.Startup.EditorAny : KSPAddon.Startup.SpaceCentre;
        // A type without KSPAddon gives null here, which never equals startup, so only the
        // plug-in's addons for this scene are created.
        foreach (Type type in Mod.GetTypes().Where(t => t.GetCustomAttribute<KSPAddon>()?.startup == startup))
        {
            Try(() => new GameObject(type.Name).AddComponent(type));
        }
        foreach (ProtoScenarioModule proto in HighLogic.CurrentGame.scenarios.Where(p => p.targetScenes.Contains(scene)))
        {
            // A saved scenario's name must match a ScenarioModule subclass in the plug-in. First
            // throws otherwise, and this lookup is not inside Try.
            Type type = Mod.GetTypes().First(t => t.Name == proto.moduleName && t.IsSubclassOf(typeof(ScenarioModule)));
            // A scenario added through AddProtoScenarioModule has no moduleValues until the first
            // Save, so it loads from an empty node.
            Try(() => ((ScenarioModule)new GameObject(proto.moduleName).AddComponent(type)).OnLoad(proto.moduleValues ?? new ConfigNode()));
        }
        Frames(scene == GameScenes.EDITOR ? 25 : 1);
    }

    // The "Filter by Function" category holds a stock subcategory for each part category, with its icon.
    private void MakeEditor()
    {
        // AddComponent runs Awake, which sets PartCategorizer.Instance.
        PartCategorizer categorizer = new GameObject("PartCategorizer").AddComponent<PartCategorizer>();
        PartCategorizer.Category function = new PartCategorizer.Category { button = new PartCategorizerButton { categoryName = "Filter by Function" } };
        // The function category must be filters[0], because the "show" command looks up
        // subcategories there.
        categorizer.filters.Add(function);
        // Distinct keeps first-seen order, so subcategory i follows the part load order.
        // AutoSubsterer pairs basket PanelId i with this index.
        foreach (string category in PartLoader.LoadedPartsList.Select(p => p.category).Distinct())
        {
            Icon icon = MakeIcon(categorizer, category, false);
            // Each stock filter keeps only parts of its own category, and its fail message reads
            // "not" followed by the category.
            EditorPartListFilter<AvailablePart> filter = new EditorPartListFilter<AvailablePart>(category, p => p.category == category, "not " + category);
            function.subcategories.Add(new PartCategorizer.Category { button = new PartCategorizerButton { categoryName = category, icon = icon }, exclusionFilter = filter });
        }
        // Extra simple icons, registered by name so that SaveLoad.Read can find a saved icon such
        // as "cog" in iconLoader.
        foreach (string name in new[] { "star", "cog", "flag" })
        {
            MakeIcon(categorizer, name, true);
        }
        EditorPartList list = new GameObject("EditorPartList").AddComponent<EditorPartList>();
        list.partListScrollRect = list.gameObject.AddComponent<ScrollRect>();
        GameObject prefab = new GameObject("EditorPartIcon");
        // The part-icon prefab stays inactive; Drag instantiates a copy of it for a single press.
        prefab.SetActive(false);
        list.partPrefab = prefab.AddComponent<EditorPartIcon>();
    }

    private static Icon MakeIcon(PartCategorizer categorizer, string name, bool simple)
    {
        // The two textures are named after the icon. For example, "cog" gives "cog_normal" and
        // "cog_selected".
        Icon icon = new Icon(name, new Texture2D(2, 2) { name = name + "_normal" }, new Texture2D(2, 2) { name = name + "_selected" }, simple);
        categorizer.iconLoader.icons.Add(icon);
        return icon;
    }

    // Each frame: Start once, then Update, then OnGUI on every live MonoBehaviour; an exception is printed.
    public void Frames(int count, bool print = false)
    {
        for (int i = 0; i < count; i++)
        {
            // Only the last frame of a printing run gets Console.Out, so a run of frames prints
            // the windows once; every other frame gets null.
            GUI.NewFrame(print && i == count - 1 ? Console.Out : null);
            // The snapshot is taken before any call, so objects created during this frame first
            // get Start in the next one.
            MonoBehaviour[] live = UnityEngine.Object.FindObjectsOfType<MonoBehaviour>();
            foreach (string method in new[] { "Start", "Update", "OnGUI" })
            {
                // The `b &&` test skips behaviours that test false, as destroyed Unity objects do.
                // Because of short-circuiting, started.Add runs only for Start, and it is true
                // only the first time for each object.
                foreach (MonoBehaviour behaviour in live.Where(b => b && (method != "Start" || started.Add(b))))
                {
                    Try(() => behaviour.Invoke(method, 0));
                }
            }
            // A pressed control counts for one frame only.
            GUI.pressed = -1;
        }
        // After the last frame, a printing run also lists the parts of the chosen subcategory and
        // any input locks the plug-in holds.
        EditorPartList list = EditorPartList.Instance;
        if (print && list.subcategory != null)
        {
            Console.WriteLine("part list " + list.subcategory.button.categoryName + ": " + string.Join(", ", list.parts.Select(p => p.name)));
        }
        if (print && InputLockManager.lockStack.Count > 0)
        {
            Console.WriteLine("locks: " + string.Join(", ", InputLockManager.lockStack.Keys));
        }
    }

    public void Do(string line)
    {
        // The line splits into at most three words, so typed text keeps its spaces. For example,
        // "type 4 liquid fuel" gives "type", "4" and "liquid fuel".
        string[] words = line.Split(' ', 3);
        switch (words[0])
        {
            case "click":
                // The number is one of the control numbers printed beside the windows.
                GUI.pressed = int.Parse(words[1]);
                break;
            case "type":
                GUI.pressed = int.Parse(words[1]);
                GUI.typed = words.Length > 2 ? words[2] : "";
                break;
            case "pick":
                GUI.pressed = int.Parse(words[1]);
                GUI.picked = int.Parse(words[2]);
                break;
            case "mouse":
                Event.current.mousePosition = new Vector2(float.Parse(words[1]), float.Parse(words[2]));
                break;
            case "toolbar":
                // ToList copies the buttons first, so a click handler may add or remove buttons
                // without breaking the loop.
                ToolbarManager.Instance.buttons.Values.ToList().ForEach(b => b.Click());
                break;
            case "show":
                // Skips "show " so a name with spaces stays whole. If no subcategory has that
                // name, Find gives null, and Refresh then lists every part.
                string name = line.Substring(5);
                EditorPartList.Instance.subcategory = PartCategorizer.Instance.filters[0].subcategories.Find(c => c.button.categoryName == name);
                EditorPartList.Instance.Refresh();
                break;
            case "drag":
                Drag(words[1]);
                break;
            case "frames":
                // One frame fewer, because Do always ends with a printing frame. "frames 10" runs
                // 9 plus 1, while "frames 1" or "frames 0" runs only the printing frame.
                Frames(int.Parse(words[1]) - 1);
                break;
            case "leave":
                // Saving first writes each live module's state into moduleValues, and re-entering
                // both scenes then loads that state back through OnLoad.
                Save();
                Enter(GameScenes.SPACECENTER);
                Enter(GameScenes.EDITOR);
                break;
            default:
                Console.WriteLine("unknown command: " + line);
                break;
        }
        // Every command, an unknown one too, ends with one frame whose windows are printed.
        Frames(1, true);
    }

    // The player presses the part's icon in the editor's part list.
    private void Drag(string partName)
    {
        EditorPartIcon icon = UnityEngine.Object.Instantiate(EditorPartList.Instance.partPrefab);
        // Find gives null for a part name that isn't loaded, and the icon then carries no part.
        icon.partInfo = PartLoader.LoadedPartsList.Find(p => p.name == partName);
        icon.gameObject.SetActive(true);
        // One frame lets the copy's behaviours start before it is pressed.
        Frames(1);
        // Every component on the icon that handles the start of a drag gets the press, including
        // any added while that frame ran.
        foreach (IInitializePotentialDragHandler handler in icon.gameObject.GetComponents<IInitializePotentialDragHandler>())
        {
            Try(() => handler.OnInitializePotentialDrag(new PointerEventData()));
        }
        UnityEngine.Object.Destroy(icon.gameObject);
    }

    public void Save()
    {
        // The file is rebuilt from scratch: one GAME node holding one SCENARIO node per scenario.
        ConfigNode file = new ConfigNode();
        ConfigNode game = file.AddNode("GAME");
        foreach (ProtoScenarioModule proto in HighLogic.CurrentGame.scenarios)
        {
            // moduleValues is replaced by the new node, so a later Enter loads what was just
            // saved. If no module of that name is live, the node holds only its name and scene.
            proto.moduleValues = game.AddNode("SCENARIO");
            proto.moduleValues.AddValue("name", proto.moduleName);
            // Joined with ", "; the constructor's Split and Trim read this back.
            proto.moduleValues.AddValue("scene", string.Join(", ", proto.targetScenes));
            foreach (ScenarioModule module in UnityEngine.Object.FindObjectsOfType<ScenarioModule>().Where(m => m.GetType().Name == proto.moduleName))
            {
                Try(() => module.OnSave(proto.moduleValues));
            }
        }
        // Creates saves/default when it is missing.
        Directory.CreateDirectory(Path.GetDirectoryName(savePath));
        file.Save(savePath);
    }

    private static void Try(Action action)
    {
        try
        {
            action();
        }
        catch (Exception e)
        {
            // TargetSite may be null, and then the type and method names print as empty around the
            // dot.
            Console.WriteLine("Exception: " + e.GetType().Name + ": " + e.Message + " in " + e.TargetSite?.DeclaringType?.Name + "." + e.TargetSite?.Name);
        }
    }
}
