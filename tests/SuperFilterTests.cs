/*
 * Plays the player's editor work through the host example, each test on a fresh temporary copy of
 * the sample KSP folder with the console redirected into a buffer. Do clears that buffer, sends
 * one command to the host and returns what was printed. Press finds a control in that text by the
 * "#N kind text" line that the GUI stub prints, and sends click, type or pick with N. Parts, Names
 * and Subcategories read live state: the single SuperFilter's baskets ordered by PanelId, and the
 * first editor filter's subcategory buttons. Parallel runs are off because the stubs keep static
 * state, such as the object list, GUI counters and input locks.
 */
using System.Text.RegularExpressions;
using KSP.UI.Screens;
using SuperFilter;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The player's work in the editor, each piece played through the host example on a fresh copy of the sample KSP folder.
public class SuperFilterTests : IDisposable
{
    /// <summary>
    /// The label that the unchecked Specs toggle prints; tests press it before they reach the
    /// delete, export, save-folder and prune controls.
    /// </summary>
    private const string Specs = "toggle [ ] Specs & Irreversibles";
    private readonly string folder = Directory.CreateTempSubdirectory("SuperFilter").FullName;
    private readonly TextWriter console = Console.Out;
    private readonly StringWriter output = new StringWriter();
    private Host host;

    public SuperFilterTests()
    {
        string sample = Path.Combine(AppContext.BaseDirectory, "KSP");
        // Each sample file keeps its relative path, and the console is redirected before the host
        // starts, so anything the host prints while starting lands in the buffer.
        foreach (string file in Directory.GetFiles(sample, "*", SearchOption.AllDirectories))
        {
            string copy = Path.Combine(folder, Path.GetRelativePath(sample, file));
            Directory.CreateDirectory(Path.GetDirectoryName(copy));
            File.Copy(file, copy);
        }
        Console.SetOut(output);
        host = new Host(folder);
    }

    public void Dispose()
    {
        Console.SetOut(console);
        // The working directory goes back to the test binaries before the temporary folder and all
        // it holds are deleted.
        Environment.CurrentDirectory = AppContext.BaseDirectory;
        Directory.Delete(folder, true);
    }

    /// <summary>
    /// Single fails the test unless exactly one live SuperFilter sits on an active object.
    /// </summary>
    private static PartsStore Parts => UnityEngine.Object.FindObjectsOfType<SuperFilter.SuperFilter>().Single()._settings._PartsStore;

    private static string Names => string.Join(",", Parts.RDBaskets.OrderBy(b => b.PanelId).Select(b => b.buttonCategoryName));

    private static string Subcategories => string.Join(",", PartCategorizer.Instance.filters[0].subcategories.Select(c => c.button.categoryName));

    private string Do(string command)
    {
        output.GetStringBuilder().Clear();
        host.Do(command);
        return output.ToString();
    }

    // Presses the control that the last frame printed as "#N <control>"; a field is typed into, a grid picked from.
    private string Press(string control, string value = "")
    {
        // Multiline anchors make the pattern match a whole printed line, and the first match wins;
        // after a frame that printed "#7 button NEW", Press("button NEW") sends "click 7 ".
        Match found = Regex.Match(output.ToString(), @"^#(\d+) " + Regex.Escape(control) + "$", RegexOptions.Multiline);
        Assert.True(found.Success, "no control: " + control);
        string verb = control.StartsWith("field") ? "type" : control.StartsWith("grid") ? "pick" : "click";
        return Do(verb + " " + found.Groups[1].Value + " " + value);
    }

    private void NewBasket(string name)
    {
        Press("button NEW");
        Press("field test", name);
        Press("button SET");
        // One more frame, so the output that the next Press searches was drawn after SET.
        Do("frames 1");
    }

    [Fact]
    public void TheScenarioIsRegisteredForTheEditorOncePerGame()
    {
        Do("leave");
        // Leaving the editor must leave exactly one scenario entry, named SuperFilter and aimed
        // only at the editor.
        ProtoScenarioModule scenario = Assert.Single(HighLogic.CurrentGame.scenarios);
        Assert.Equal("SuperFilter", scenario.moduleName);
        Assert.Equal(new[] { GameScenes.EDITOR }, scenario.targetScenes);
    }

    [Fact]
    public void StockSubcategoriesBecomeBasketsThatFilterTheirParts()
    {
        Assert.Equal("FuelTank,Pods,Engine", Names);
        Assert.All(Parts.RDBaskets, b => Assert.Equal(RDBasket.FilterType.KSP, b.filterType));
        Assert.Contains("part list Engine: engineA, engineB", Do("show Engine"));
        Do("toolbar");
        Press("button Pods");
        // With Pods selected, dragging engineA moves it: Engine then lists only engineB, and Pods
        // lists pod, then engineA.
        Assert.Contains("part list Engine: engineB", Do("drag engineA"));
        Assert.Contains("part list Pods: pod, engineA", Do("show Pods"));
    }

    [Fact]
    public void TheToolbarButtonTogglesTheWindowOnlyInTheEditorAndTheMouseOverItLocksTheEditor()
    {
        Assert.Contains("== SuperFilter ==", Do("toolbar"));
        // 300 250 lies over the work window and 10 10 lies off it, as the lock appearing and going
        // away shows.
        Do("mouse 300 250");
        Assert.Contains("SuperFilter_WorkWindow_lock", InputLockManager.lockStack.Keys);
        Do("mouse 10 10");
        Assert.DoesNotContain("SuperFilter_WorkWindow_lock", InputLockManager.lockStack.Keys);
        Assert.DoesNotContain("== SuperFilter ==", Do("toolbar"));
        // Outside the editor a toolbar press prints no window.
        HighLogic.LoadedScene = GameScenes.SPACECENTER;
        Assert.DoesNotContain("== SuperFilter ==", Do("toolbar"));
    }

    [Fact]
    public void TheBasketIconSelectsTheBasket()
    {
        Do("toolbar");
        Press("button Engine");
        // Engine is the third of FuelTank, Pods and Engine, so the selected index is 2.
        Assert.Equal(2, Parts.SelectedBasket);
    }

    [Fact]
    public void NewSetsAPinkBasketAndRefusesANameInUse()
    {
        Do("toolbar");
        Press("button NEW");
        Press("field test", "Mine");
        // The grid prints as "1 of 6", that is, index 1 selected of six icons; picking 4 gives the
        // icon named cog.
        Press("grid 1 of 6", "4");
        Press("button SET");
        RDBasket basket = Parts.RDBaskets.Single(b => b.filterType == RDBasket.FilterType.MOD);
        // PanelId 3 follows the three stock baskets, and the new MOD basket is appended to the
        // subcategories.
        Assert.Equal(("Mine", "cog", 3), (basket.buttonCategoryName, basket.buttonIcon.name, basket.PanelId));
        Assert.Equal(new Color(1.0f, 0.784f, 0.878f, 1), basket.buttoncolor);
        Assert.Equal("FuelTank,Pods,Engine,Mine", Subcategories);
        // The new-basket window still holds Mine, now a name in use, so it shows invalid name with
        // no SET button, and the mouse over it takes that window's lock.
        string frame = Do("mouse 650 250");
        Assert.Contains("invalid name", frame);
        Assert.DoesNotContain("button SET", frame);
        Assert.Contains("SuperFilter_NewBasketWindow_lock", InputLockManager.lockStack.Keys);
    }

    [Fact]
    public void EditRenamesABasketAndChangesItsIcon()
    {
        Do("toolbar");
        Press("button Pods");
        Press("button Edit");
        Press("field Pods", "Capsules");
        Press("grid 1 of 6", "3");
        Press("button SET");
        Assert.Equal("FuelTank,Capsules,Engine", Subcategories);
        Assert.Equal("star", PartCategorizer.Instance.filters[0].subcategories[1].button.icon.name);
        Assert.Contains("part list Capsules: pod", Do("show Capsules"));
    }

    [Fact]
    public void MoveUpAndDownReorderTheSelectedBasketButNotPastAnEnd()
    {
        Do("toolbar");
        Press("button FuelTank");
        // FuelTank is first, so moving it up changes nothing; moving it down swaps it with Pods in
        // the baskets and the subcategories alike, while moving the last basket down changes
        // nothing.
        Press("button moveUP");
        Assert.Equal("FuelTank,Pods,Engine", Names);
        Press("button moveDOWN");
        Assert.Equal("Pods,FuelTank,Engine", Names);
        Assert.Equal("Pods,FuelTank,Engine", Subcategories);
        Press("button Engine");
        Press("button moveDOWN");
        Assert.Equal("Pods,FuelTank,Engine", Names);
        Assert.Contains("part list Pods: pod", Do("show Pods"));
    }

    [Fact]
    public void PressingAPartIconMovesItIntoTheSelectedBasketOnlyWithTheWindowOpen()
    {
        // With the window closed, the press reaches the part list's ScrollRect and no basket gains
        // a part.
        Assert.Contains("[ScrollRect]", Do("drag engineA"));
        Assert.All(Parts.RDBaskets, b => Assert.Empty(b.RDParts));
        Do("toolbar");
        Press("button Pods");
        string pressed = Do("drag engineA");
        Assert.DoesNotContain("Exception", pressed);
        Assert.DoesNotContain("[ScrollRect]", pressed);
        Assert.Equal(new[] { "engineA" }, Parts.RDBaskets[1].RDParts.Select(p => p.name));
        Press("button Engine");
        // Dragging engineA back into Engine, where it started, empties every basket's RDParts.
        Do("drag engineA");
        Assert.All(Parts.RDBaskets, b => Assert.Empty(b.RDParts));
        Assert.Contains("part list Engine: engineA, engineB", Do("show Engine"));
    }

    [Fact]
    public void DeleteRemovesAnExtraBasketAndKeepsAStockOne()
    {
        Do("toolbar");
        NewBasket("Mine");
        Press("button Mine");
        Press("button moveUP");
        Press(Specs);
        Press("button DELETE Basket");
        Assert.Equal("FuelTank,Pods,Engine", Names);
        Assert.Equal("FuelTank,Pods,Engine", Subcategories);
        Assert.Contains("part list Engine: engineA, engineB", Do("show Engine"));
        Press("button Pods");
        // A stock basket survives DELETE.
        Press("button DELETE Basket");
        Assert.Equal("FuelTank,Pods,Engine", Names);
    }

    [Fact]
    public void BasketsComeBackOnTheNextVisitAndAfterANewStart()
    {
        Func<string> describe = () => string.Join(";", Parts.RDBaskets.OrderBy(b => b.PanelId).Select(b =>
            $"{b.PanelId} {b.buttonCategoryName} {b.buttonIcon.name} {b.buttoncolor.g} {b.filterType} {string.Join(",", b.RDParts.Select(p => p.name))}"));
        Do("toolbar");
        NewBasket("Mine");
        Press("button Mine");
        Press("button moveUP");
        Press("button Pods");
        Press("button Edit");
        Press("field Pods", "Capsules");
        Press("button SET");
        Press("button Mine");
        Do("drag pod");
        string before = describe();
        // Mine, moved above Engine, holds pod with green 0.784 from its pink color; NewBasket
        // picks no icon, and Mine shows the icon name Pods.
        Assert.Contains("1 Capsules Pods 1 KSP ;2 Mine Pods 0.784 MOD pod;3 Engine", before);
        // The same state must return after leaving the editor and, once saved, in a new host on
        // the same folder.
        Do("leave");
        Assert.Equal(before, describe());
        host.Save();
        host = new Host(folder);
        Assert.Equal(before, describe());
        Assert.Contains("part list Mine: pod", Do("show Mine"));
    }

    [Fact]
    public void TheSaveFolderShowsItsFullPathAndWhetherItExists()
    {
        Do("toolbar");
        Press(Specs);
        // The save-folder field prints as _SuperFilter; typing exports shows the full path under
        // the temporary folder.
        string frame = Press("field _SuperFilter", "exports");
        Assert.Contains("Selected path:" + folder + "/exports\n", frame);
        Assert.Contains("Path exists?:False", frame);
        Directory.CreateDirectory(Path.Combine(folder, "exports"));
        Assert.Contains("Path exists?:True", Do("frames 1"));
    }

    [Fact]
    public void ExportWritesTheBasketsIntoTheSaveFolder()
    {
        string saves = Directory.CreateDirectory(Path.Combine(folder, "_SuperFilter")).FullName;
        Do("toolbar");
        Press(Specs);
        Press("button Export Config to File");
        string file = Assert.Single(Directory.GetFiles(saves, "*.SuperFilter.cfg.configure"));
        Assert.Equal(new[] { "FuelTank", "Pods", "Engine" }, ConfigNode.Load(file).GetNodes("Basket").Select(n => n.GetValue("ID")));
    }

    [Fact]
    public void ImportLoadsTheChosenFileOnTheNextVisit()
    {
        string saves = Directory.CreateDirectory(Path.Combine(folder, "_SuperFilter")).FullName;
        Do("toolbar");
        Press(Specs);
        Press("button Export Config to File");
        // The file name up to its first dot labels the file's button in the import list.
        string stamp = Path.GetFileName(Directory.GetFiles(saves).Single()).Split('.')[0];
        Press("button Pods");
        Press("button Edit");
        Press("field Pods", "Later");
        Press("button SET");
        // This output is from the SET press.
        Assert.Contains("Files is aviable to import(1):", output.ToString());
        Press("button " + stamp);
        Assert.Contains("Selected:" + stamp, Do("frames 1"));
        // Cancel drops the choice; choosing the file again and leaving loads it, so the basket
        // named Later is back to Pods.
        Press("button Cancel");
        Assert.Contains("Files is aviable to import(1):", Do("frames 1"));
        Press("button " + stamp);
        Do("leave");
        Assert.Equal("FuelTank,Pods,Engine", Names);
    }

    [Fact]
    public void ThePruneFileListsTheFilesThatOnlyTheSelectedBasketsPartsUse()
    {
        string saves = Directory.CreateDirectory(Path.Combine(folder, "_SuperFilter")).FullName;
        Do("toolbar");
        NewBasket("Mine");
        Press("button Mine");
        Do("drag engineA");
        Do("drag tank");
        Press(Specs);
        int renderers = UnityEngine.Object.FindObjectsOfType<Renderer>(true).Length;
        Press("button MakePruneFile");
        // The count of renderers, inactive ones included, must not change while the prune file is
        // made.
        Assert.Equal(renderers, UnityEngine.Object.FindObjectsOfType<Renderer>(true).Length);
        string[] expected = { "ModX/Parts/tank/tank.cfg", "ModX/Parts/tank/tank.mu", "ModX/Parts/tank/tank.png", "Squad/Parts/Engine/engineA.cfg", "Squad/Parts/Engine/engineA.mu" };
        // Only files of engineA and tank, the parts in Mine, are listed, relative to the KSP
        // folder.
        Assert.Equal(expected, File.ReadAllLines(Directory.GetFiles(saves, "*.prnl").Single()));
        Assert.DoesNotContain("pod", File.ReadAllText(Directory.GetFiles(saves, "*.log.csv").Single()));
        Press("toggle [ ] FullLog");
        Press("button MakePruneFile");
        // Max takes the lexically greatest log name, the one written with FullLog on, which names
        // pod's cfg.
        Assert.Contains("Squad/Parts/Command/pod.cfg", File.ReadAllText(Directory.GetFiles(saves, "*.log.csv").Max()));
    }

    [Fact]
    public void SaveLoad_AMissingFieldTakesItsDefaultAndAnUnreadableValueIsSkipped()
    {
        string path = Path.Combine(folder, "settings.cfg");
        // A basket with a name, an unreadable color and a PanelId, but with no ID and no filter
        // type.
        File.WriteAllText(path, "SaveGameSpecificSettings\n{\n_PartsStore\n{\nBasket\n{\nbuttonCategoryName = Mine\nbuttoncolor = pink\nPanelId = 2\n}\n}\n}\n");
        Store store = new Store();
        store.Load(ConfigNode.Load(path));
        RDBasket basket = Assert.Single(store._PartsStore.RDBaskets_load);
        Assert.Equal(("Mine", 2, "", RDBasket.FilterType.UnSet), (basket.buttonCategoryName, basket.PanelId, basket.ID, basket.filterType));
        // The unreadable color leaves the field at the default Color.
        Assert.Equal(default(Color), basket.buttoncolor);
    }
}
