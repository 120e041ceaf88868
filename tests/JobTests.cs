/*
 * Drives the mod only through Host.Execute, one typed command at a time, and checks what comes
 * out: Run swaps the console for a StringWriter, so messages, the draw log of look and the
 * priority lines come back as one string. Each instance calls Host.Start, which loads the mod only
 * on the first call, then makes a new Host, so every test begins with an empty map and no windows.
 * Colony and CreateFarm build the usual starting state, and Saver reaches the map's single
 * component through dynamic, since the mod's types are known only at run time. Parallel runs are
 * off because the host, Find, Widgets and Console are all static.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Verse;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test plays the mod through the example host's typed commands, as a user does; the mod is
/// loaded once a process, as in the game, and each test starts a new game.
/// </summary>
public class JobTests
{
    /// <summary>
    /// Walks up from the directory of the test binaries to the first folder holding
    /// About/About.xml; if the file system root is reached without one, dir becomes null and the
    /// walk throws.
    /// </summary>
    private static readonly string ModRoot = FindModRoot();
    private Host host;

    /// <summary>
    /// xUnit creates a new instance for each test, so each test gets its own Host.
    /// </summary>
    public JobTests()
    {
        Host.Start(ModRoot);
        host = new Host();
    }

    private static string FindModRoot()
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(dir.FullName, "About", "About.xml"))) dir = dir.Parent;
        return dir.FullName;
    }

    /// <summary>
    /// Unlike Main, Execute's exceptions are not caught here and fail the test; the finally puts
    /// the console back either way.
    /// </summary>
    private string Run(params string[] lines)
    {
        var output = new StringWriter();
        var console = Console.Out;
        Console.SetOut(output);
        try
        {
            foreach (var line in lines) host.Execute(line);
        }
        finally
        {
            Console.SetOut(console);
        }
        return output.ToString();
    }

    /// <summary>Two colonists with their own priorities and the Work tab open.</summary>
    private void Colony() => Run("colonist add Ann", "colonist add Bob", "prio Ann Cooking 1", "prio Bob Hauling 3", "open Work");

    /// <summary>
    /// Three commands, so three frames: the Plus icon opens the create dialog, the text waits for
    /// its field, and Create makes Farm the current profile.
    /// </summary>
    private void CreateFarm() => Run("click Plus", "type Farm", "click Create");

    /// <summary>
    /// Single throws unless the map has exactly one component.
    /// </summary>
    private static dynamic Saver => Find.CurrentMap.components.Single();

    [Fact]
    public void ModLoadsWithItsContentPack()
    {
        var mod = Assert.Single(Host.Mods);
        Assert.Equal("WorkProfilesMod", mod.GetType().Name);
        Assert.Equal("Work Profiles", mod.Content.Name);
    }

    [Fact]
    public void StartupPutsTheProfileTabInPlace()
    {
        Assert.Equal("CustomWorkTab", DefDatabase<MainButtonDef>.GetNamed("Work").tabWindowClass.Name);
        Colony();
        var look = Run("look");
        Assert.Equal("WorkProfileManager", Find.CurrentMap.components.Single().GetType().Name);
        // In these checks a box drawn right after a profile's button goes with the current
        // profile.
        Assert.Contains("button: Default\nbox:", look);
        // Icons are matched by texture name, as the mod names its files.
        foreach (var icon in new[] { "save", "delet", "reset", "editing", "Plus" }) Assert.Contains("icon: " + icon + "\n", look);
    }

    [Fact]
    public void SaveStoresLivePrioritiesInTheCurrentProfile()
    {
        Colony();
        // Human1 is Ann and Human2 is Bob, from the order they were added.
        var output = Run("prio Ann Cooking 2", "click save");
        Assert.Contains("PositiveEvent: Profile Default saved", output);
        Assert.Equal(2, (int)Saver.CurrentProfile.PawnPriorities["Human1"]["Cooking"]);
        Assert.Equal(3, (int)Saver.CurrentProfile.PawnPriorities["Human2"]["Hauling"]);
    }

    [Fact]
    public void CreateSeedsANewCurrentProfile()
    {
        Colony();
        var output = Run("click Plus", "type Farm", "click Create", "look");
        Assert.Contains("NeutralEvent: Profile Farm created", output);
        Assert.Contains("button: Default\nbutton: Farm\nbox:", output);
        // No field line means the create dialog closed after Create.
        Assert.DoesNotContain("field:", output);
        Assert.Equal(1, (int)Saver.CurrentProfile.PawnPriorities["Human1"]["Cooking"]);
        Assert.Equal(3, (int)Saver.CurrentProfile.PawnPriorities["Human2"]["Hauling"]);
    }

    [Fact]
    public void SwitchStoresTheOutgoingProfileAndAppliesTheTarget()
    {
        Colony();
        CreateFarm();
        // Farm starts with Ann Cooking 1 and Bob Hauling 3; the live changes are stored into Farm
        // as Default is applied, and the second click on Farm, already current, switches nothing,
        // hence a single message.
        var output = Run("prio Ann Cooking 4", "prio Bob Mining 2", "click Default", "look");
        Assert.Contains("NeutralEvent: Switched to profile Default", output);
        Assert.Contains("button: Default\nbox:", output);
        Assert.Contains("Ann: Cooking 1, Hauling 0, Growing 0, Mining 0", output);
        Assert.Contains("Bob: Cooking 0, Hauling 3, Growing 0, Mining 0", output);
        output = Run("click Farm", "click Farm", "look");
        Assert.Single(Regex.Matches(output, "Switched to profile Farm"));
        Assert.Contains("Ann: Cooking 4, Hauling 0, Growing 0, Mining 0", output);
        Assert.Contains("Bob: Cooking 0, Hauling 3, Growing 0, Mining 2", output);
    }

    [Fact]
    public void RenameTrimsAndRenamesTheCurrentProfile()
    {
        Colony();
        CreateFarm();
        // The host hands the dialog " Fields " with both spaces, and the stored name is Fields.
        var output = Run("click editing", "type  Fields ", "click Save", "look");
        Assert.Contains("NeutralEvent: Profile renamed to Fields", output);
        Assert.Contains("button: Default\nbutton: Fields\nbox:", output);
        Assert.DoesNotContain("field:", output);
    }

    [Fact]
    public void DeleteFallsBackToTheFirstProfile()
    {
        Colony();
        CreateFarm();
        // The changes made while Farm was current are lost: deleting it applies Default's stored
        // priorities.
        var output = Run("prio Ann Cooking 4", "prio Bob Mining 2", "click delet", "look");
        Assert.Contains("NeutralEvent: Profile deleted; now using Default", output);
        Assert.DoesNotContain("button: Farm", output);
        Assert.Contains("Ann: Cooking 1, Hauling 0, Growing 0, Mining 0", output);
        Assert.Contains("Bob: Cooking 0, Hauling 3, Growing 0, Mining 0", output);
    }

    [Fact]
    public void ResetEmptiesTheProfileAndZeroesEveryColonist()
    {
        Colony();
        var output = Run("click save", "click reset", "look");
        Assert.Contains("NeutralEvent: Profile Default reset", output);
        Assert.Contains("Ann: Cooking 0, Hauling 0, Growing 0, Mining 0", output);
        Assert.Contains("Bob: Cooking 0, Hauling 0, Growing 0, Mining 0", output);
        // Reset leaves the profile without any colonist entry, even one just saved.
        Assert.Equal(0, (int)Saver.CurrentProfile.PawnPriorities.Count);
    }

    [Fact]
    public void GameSaveAndLoadKeepProfilesAndApplyEachColonistsProfile()
    {
        var file = Path.GetTempFileName();
        Colony();
        CreateFarm();
        // Farm stores Ann Cooking 4; the later Cooking 2 is live only when the game is saved.
        Run("prio Ann Cooking 4", "click save", "prio Ann Cooking 2", "save " + file);
        host = new Host();
        var output = Run("load " + file, "open Work", "look");
        Assert.Contains("button: Default\nbutton: Farm\nbox:", output);
        // After load Ann shows Farm's stored 4, not the live 2 that was on the map when saved,
        // while Default still holds 1.
        Assert.Contains("Ann: Cooking 4, Hauling 0, Growing 0, Mining 0", output);
        Assert.Contains("Bob: Cooking 0, Hauling 3, Growing 0, Mining 0", output);
        Assert.Equal(1, (int)Saver.Profiles[0].PawnPriorities["Human1"]["Cooking"]);
        Assert.Equal("Farm", (string)Saver.GetPawnLastProfile()["Human2"].Name);
    }

    [Fact]
    public void UpkeepCapturesTheDefaultAndRestoresReturningColonists()
    {
        Colony();
        // One tick lets the map component capture the live priorities into Default.
        Run("tick 1");
        Assert.Equal(3, (int)Saver.CurrentProfile.PawnPriorities["Human2"]["Hauling"]);
        Run("prio Bob Mining 4", "colonist leave Bob");
        CreateFarm();
        // Bob left before Farm existed and had Mining 4 only live; on return Farm takes his entry
        // from Default, so he comes back with Hauling 3 alone.
        var output = Run("tick 100", "colonist return Bob", "look");
        Assert.Contains("NeutralEvent: Bob returned; profile Farm took their priorities from the default profile", output);
        Assert.Contains("Bob: Cooking 0, Hauling 3, Growing 0, Mining 0", output);
        Assert.Contains("Ann: Cooking 1, Hauling 0, Growing 0, Mining 0", output);
        Assert.Equal("Farm", (string)Saver.GetPawnLastProfile()["Human1"].Name);

        // A second map's component, updated too, keeps to its own map's colonists.
        var other = new Map();
        other.mapPawns.pawns.Add(new Pawn { ThingID = "Human9", LabelShort = "Cy" });
        dynamic second = Activator.CreateInstance(Host.ModAssembly.GetType("WorkProfiles.WorkProfileManager"), other);
        dynamic mine = Activator.CreateInstance(Host.ModAssembly.GetType("WorkProfiles.WorkProfile"), "Mine");
        mine.PawnPriorities["Human2"] = new Dictionary<string, int> { ["Mining"] = 1 };
        second.Profiles.Add(mine);
        second.CurrentProfile = mine;
        second.MapComponentUpdate();
        Assert.Contains("Bob: Cooking 0, Hauling 3, Growing 0, Mining 0", Run("look"));
        // The update removed Mine's entry for Human2, who is not on the second map, and recorded
        // only Cy, while Bob's live priorities stayed as they were.
        Assert.Equal(0, (int)second.Profiles[0].PawnPriorities.Count);
        Assert.Equal("Human9", string.Join(",", second.GetPawnLastProfile().Keys));
    }

    [Fact]
    public void PublicCallsSwitchByExactNameAndShareTheLiveRecord()
    {
        Colony();
        CreateFarm();
        Run("prio Ann Cooking 4", "click save", "click Default");
        // Taken before the calls below, yet it shows Farm afterwards, so the same dictionary stays
        // in use rather than a copy.
        var record = Saver.GetPawnLastProfile();
        Saver.SetCurrentProfile("Farm");
        // Neither "farm" nor "" names a profile exactly, so Farm stays current.
        Saver.SetCurrentProfile("farm");
        Saver.SetCurrentProfile("");
        var output = Run("look");
        Assert.Contains("button: Farm\nbox:", output);
        Assert.Contains("Ann: Cooking 4, Hauling 0, Growing 0, Mining 0", output);
        Assert.Equal("Farm", (string)record["Human1"].Name);
    }

    [Fact]
    public void CreateDialogRejectsEmptyAndDuplicateNamesAndCutsToNine()
    {
        Colony();
        // Blank text is rejected and the dialog stays open for the next try, Default is taken,
        // twelve letters are cut to ABCDEFGHI, Cancel creates nothing, and " Farm " is trimmed to
        // Farm.
        var output = Run("click Plus", "type    ", "click Create", "type Default", "click Create", "type ABCDEFGHIJKL", "click Create",
            "click Plus", "type Farm", "click Cancel", "click Plus", "type  Farm ", "click Create", "look");
        Assert.Contains("RejectInput: The profile name cannot be empty", output);
        Assert.Contains("RejectInput: A profile with this name already exists", output);
        Assert.Contains("button: Default\nbutton: ABCDEFGHI\nbutton: Farm\nbox:", output);
        Assert.Single(Regex.Matches(output, "Profile Farm created"));
    }

    [Fact]
    public void RenameDialogRejectsEmptyAndOtherProfilesNames()
    {
        Colony();
        CreateFarm();
        // A blank name and Default are rejected, while Farm, the profile's own name, is accepted;
        // the last rename is cancelled, so the twelve letters never appear.
        var output = Run("click editing", "type  ", "click Save", "type Default", "click Save", "type Farm", "click Save",
            "click editing", "type ABCDEFGHIJKL", "click Cancel", "look");
        Assert.Contains("RejectInput: The profile name cannot be empty", output);
        Assert.Contains("RejectInput: A profile with this name already exists", output);
        Assert.Contains("NeutralEvent: Profile renamed to Farm", output);
        Assert.Contains("button: Default\nbutton: Farm\nbox:", output);
    }

    [Fact]
    public void DeleteKeepsTheFirstProfile()
    {
        Colony();
        // With only Default, delete does nothing; later, with Default current beside Farm, delete
        // again does nothing.
        var output = Run("click delet");
        CreateFarm();
        output += Run("click Default", "click delet", "look");
        Assert.DoesNotContain("deleted", output);
        Assert.Contains("button: Default\nbox:", output);
        Assert.Contains("button: Farm", output);
    }

    [Fact]
    public void TenProfilesAreTheLimit()
    {
        Colony();
        // Nine more beside Default make ten, so the next Plus is refused and no dialog opens.
        for (int i = 1; i < 10; i++) Run("click Plus", "type P" + i, "click Create");
        var output = Run("click Plus", "look");
        Assert.Contains("RejectInput: No more profiles can be created", output);
        Assert.DoesNotContain("field:", output);
        Assert.Equal(10, (int)Saver.Profiles.Count);
    }

    [Fact]
    public void LoadRepairsNamesCurrentProfileAndRecord()
    {
        var file = Path.GetTempFileName();
        Colony();
        CreateFarm();
        Run("prio Ann Cooking 4", "click save", "save " + file);
        var saved = File.ReadAllText(file);
        // The profiles' load IDs in saved order, Default's first, Farm's second.
        var ids = Regex.Matches(saved, "<uniqueLoadID>(.*)</uniqueLoadID>").Select(m => m.Groups[1].Value).ToList();
        string LoadEdited(string text)
        {
            File.WriteAllText(file, text);
            host = new Host();
            return Run("load " + file, "open Work", "look");
        }

        var output = LoadEdited(saved.Replace("<name>Default</name>", "<name>Base</name>"));
        // A first profile saved as Base is drawn as Default again.
        Assert.Contains("button: Default\nbutton: Farm\nbox:", output);

        // An unresolved current profile falls back to the first one.
        output = LoadEdited(saved.Replace("<currentProfile>" + ids[1], "<currentProfile>missing"));
        Assert.Contains("button: Default\nbox:", output);

        // Keys and profiles of unequal length: the record is dropped and the current profile applied.
        var uneven = Regex.Replace(saved, "<li>" + ids[1] + "</li>", "<li>" + ids[0] + "</li>");
        // The first replace turns every list entry naming Farm into Default; the second removes
        // Human2 from the keys, leaving one key against two profiles, while the current profile
        // stays Farm, whose Cooking 4 Ann shows.
        output = LoadEdited(uneven.Replace("<li>Human2</li>\n      </pawnLastProfileKeys>", "</pawnLastProfileKeys>"));
        Assert.Contains("Ann: Cooking 4, Hauling 0, Growing 0, Mining 0", output);

        // A profile whose class is gone loads as null; the rest of the game carries on.
        output = LoadEdited(saved.Replace("<li>\n          <name>Farm", "<li Class=\"Gone\">\n          <name>Farm")) + Run("tick 101", "look");
        // The tick after loading runs the map component with the null profile left by the missing
        // class.
        Assert.Contains("button: Default\nbox:", output);
        Assert.DoesNotContain("button: Farm", output);
    }

    [Fact]
    public void PostLoadSyncDropsEntriesOfDeletedProfiles()
    {
        Colony();
        CreateFarm();
        Run("colonist leave Bob", "click delet");
        // Bob was away, so deleting Farm left his record on it.
        Assert.Equal("Farm", (string)Saver.GetPawnLastProfile()["Human2"].Name);
        // Called by reflection, with the map's component as its single argument.
        Host.ModAssembly.GetType("WorkProfiles.CompatibilityFixes").GetMethod("PostLoadSync").Invoke(null, new object[] { Saver });
        Assert.False((bool)Saver.GetPawnLastProfile().ContainsKey("Human2"));
        // Ann was present when Farm was deleted, so her record had already moved to Default.
        Assert.Equal("Default", (string)Saver.GetPawnLastProfile()["Human1"].Name);
    }
}
