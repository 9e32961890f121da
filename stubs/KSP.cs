// Stand-in for Kerbal Space Program's own API (the game's Assembly-CSharp), which can't be had here: only the
// members that SuperFilter and its host example call. ConfigNode reads and writes KSP's cfg text for real; the
// editor's part list shows the parts that pass the filter of the subcategory the player has chosen.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using KSP.UI.Screens;
using RUI.Icons.Selectable;
using UnityEngine;
using UnityEngine.UI;

[AttributeUsage(AttributeTargets.Class)]
public class KSPAddon : Attribute
{
    /// <summary>
    /// Only two startup points exist here; KSP's enum has more, such as MainMenu and Flight.
    /// </summary>
    public enum Startup { SpaceCentre, EditorAny }

    public Startup startup;

    /// <summary>
    /// The once argument is ignored in this stub. In KSP it makes an addon be created only the
    /// first time its scene is entered.
    /// </summary>
    public KSPAddon(Startup startup, bool once)
    {
        this.startup = startup;
    }
}

/// <summary>
/// Only two scenes exist in this stub; KSP's GameScenes also has others, such as MAINMENU and
/// FLIGHT.
/// </summary>
public enum GameScenes { SPACECENTER, EDITOR }

public static class HighLogic
{
    public static Game CurrentGame;
    public static GameScenes LoadedScene;
    public static GUISkin Skin = new GUISkin();
}

public class Game
{
    public List<ProtoScenarioModule> scenarios = new List<ProtoScenarioModule>();

    public ProtoScenarioModule AddProtoScenarioModule(Type scenarioType, params GameScenes[] targetScenes)
    {
        ProtoScenarioModule module = new ProtoScenarioModule { moduleName = scenarioType.Name, targetScenes = targetScenes.ToList() };
        scenarios.Add(module);
        return module;
    }
}

public class ProtoScenarioModule
{
    public string moduleName;
    public List<GameScenes> targetScenes = new List<GameScenes>();
    public ConfigNode moduleValues;
}

public class ScenarioModule : MonoBehaviour
{
    private void Awake()
    {
        OnAwake();
    }

    public virtual void OnAwake() { }

    public virtual void OnLoad(ConfigNode node) { }

    public virtual void OnSave(ConfigNode node) { }
}

/// <summary>
/// KSP's ControlTypes is a flags enum with many lock kinds; only EDITOR_LOCK exists here.
/// </summary>
public enum ControlTypes { EDITOR_LOCK }

public static class InputLockManager
{
    public static Dictionary<string, ControlTypes> lockStack = new Dictionary<string, ControlTypes>();

    public static void SetControlLock(ControlTypes controlTypes, string lockID)
    {
        lockStack[lockID] = controlTypes;
    }

    public static void RemoveControlLock(string lockID)
    {
        lockStack.Remove(lockID);
    }
}

public class AvailablePart
{
    public string name, category;
    public ConfigNode partConfig;
    public UrlDir.UrlConfig partUrlConfig;
    public GameObject iconPrefab;
}

public class UrlDir
{
    public string path;

    public class UrlFile
    {
        public string fullPath;
        public UrlDir parent;
    }

    public class UrlConfig
    {
        public UrlFile parent;
    }
}

public static class PartLoader
{
    public static List<AvailablePart> LoadedPartsList = new List<AvailablePart>();
}

public class ConfigNode
{
    public class Value
    {
        public string name, value;
    }

    public class ValueList : List<Value>
    {
        public bool Contains(string name)
        {
            return Exists(v => v.name == name);
        }

        public string[] GetValues(string name)
        {
            return FindAll(v => v.name == name).Select(v => v.value).ToArray();
        }
    }

    public class NodeList : List<ConfigNode>
    {
        public bool Contains(string name)
        {
            return Exists(n => n.name == name);
        }

        public ConfigNode[] GetNodes(string name)
        {
            return FindAll(n => n.name == name).ToArray();
        }
    }

    public string name;
    public ValueList values = new ValueList();
    public NodeList nodes = new NodeList();

    public ConfigNode(string name = "")
    {
        this.name = name;
    }

    public bool HasValue(string name) { return values.Contains(name); }

    public string GetValue(string name) { return values.GetValues(name).FirstOrDefault(); }

    public string[] GetValues(string name) { return values.GetValues(name); }

    public void AddValue(string name, object value)
    {
        values.Add(new Value { name = name, value = Convert.ToString(value) });
    }

    public bool HasNode(string name) { return nodes.Contains(name); }

    public ConfigNode GetNode(string name) { return nodes.GetNodes(name).FirstOrDefault(); }

    public ConfigNode[] GetNodes(string name) { return nodes.GetNodes(name); }

    public ConfigNode AddNode(string name)
    {
        return AddNode(name, new ConfigNode());
    }

    public ConfigNode AddNode(string name, ConfigNode node)
    {
        node.name = name;
        nodes.Add(node);
        return node;
    }

    public void CopyTo(ConfigNode node)
    {
        node.values.AddRange(values);
        node.nodes.AddRange(nodes);
    }

    // The file's top-level values and nodes; "//" starts a comment, braces may stand on the name's line.
    public static ConfigNode Load(string path)
    {
        Stack<ConfigNode> open = new Stack<ConfigNode>();
        open.Push(new ConfigNode("root"));
        string pending = "";
        foreach (string line in File.ReadAllLines(path))
        {
            int comment = line.IndexOf("//");
            foreach (string token in Regex.Split(comment < 0 ? line : line.Substring(0, comment), "([{}])").Select(t => t.Trim()))
            {
                int equals = token.IndexOf('=');
                if (token == "{")
                {
                    open.Push(open.Peek().AddNode(pending));
                }
                else if (token == "}" && open.Count > 1)
                {
                    open.Pop();
                }
                else if (equals > 0)
                {
                    open.Peek().AddValue(token.Substring(0, equals).Trim(), token.Substring(equals + 1).Trim());
                }
                else if (token.Length > 0)
                {
                    pending = token;
                }
            }
        }
        return open.Last();
    }

    public void Save(string path)
    {
        StringBuilder text = new StringBuilder();
        Write(text, "");
        File.WriteAllText(path, text.ToString());
    }

    private void Write(StringBuilder text, string indent)
    {
        values.ForEach(v => text.Append(indent + v.name + " = " + v.value + "\n"));
        foreach (ConfigNode node in nodes)
        {
            text.Append(indent + node.name + "\n" + indent + "{\n");
            node.Write(text, indent + "\t");
            text.Append(indent + "}\n");
        }
    }
}

namespace RUI.Icons.Selectable
{
    public class Icon
    {
        public string name;
        public Texture iconNormal, iconSelected;
        public bool simple;

        public Icon(string name, Texture iconNormal, Texture iconSelected, bool simple)
        {
            this.name = name;
            this.iconNormal = iconNormal;
            this.iconSelected = iconSelected;
            this.simple = simple;
        }
    }

    public class IconLoader
    {
        public List<Icon> icons = new List<Icon>();
    }
}

namespace KSP.UI.TooltipTypes
{
    public class Tooltip_Text { }
}

namespace KSP.UI.Screens
{
    public class EditorPartListFilter<T>
    {
        public string filterName, criteriaFailMessage;
        public Func<T, bool> criteria;

        public EditorPartListFilter(string filterName, Func<T, bool> criteria, string criteriaFailMessage = "")
        {
            this.filterName = filterName;
            this.criteria = criteria;
            this.criteriaFailMessage = criteriaFailMessage;
        }
    }

    public class PartCategorizerButton
    {
        public string categoryName;
        public Icon icon;
    }

    public class PartCategorizer : MonoBehaviour
    {
        public class Category
        {
            public PartCategorizerButton button;
            public List<Category> subcategories = new List<Category>();
            public EditorPartListFilter<AvailablePart> exclusionFilter;
        }

        public static PartCategorizer Instance;
        public IconLoader iconLoader = new IconLoader();
        public List<Category> filters = new List<Category>();

        private void Awake()
        {
            Instance = this;
        }

        public static Category AddCustomSubcategoryFilter(Category filter, string name, Icon icon, Func<AvailablePart, bool> exclusionFilter)
        {
            Category subcategory = new Category
            {
                button = new PartCategorizerButton { categoryName = name, icon = icon },
                exclusionFilter = new EditorPartListFilter<AvailablePart>(name, exclusionFilter)
            };
            filter.subcategories.Add(subcategory);
            return subcategory;
        }
    }

    public class EditorPartIcon : MonoBehaviour
    {
        public AvailablePart partInfo;
    }

    public class EditorPartList : MonoBehaviour
    {
        public static EditorPartList Instance;
        public EditorPartIcon partPrefab;
        public ScrollRect partListScrollRect;
        public PartCategorizer.Category subcategory;
        public List<AvailablePart> parts = new List<AvailablePart>();

        private void Awake()
        {
            Instance = this;
        }

        public void Refresh()
        {
            parts = PartLoader.LoadedPartsList.FindAll(p => subcategory == null || subcategory.exclusionFilter.criteria(p));
        }
    }
}
