/*
 * Example host: does the game's part and no more. It loads the mod folder, creates the mod, runs
 * its startup, makes a map with colonists and takes typed commands, one a line (see README).
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using RimWorld;
using UnityEngine;
using Verse;

public class Host
{
    /// <summary>
    /// Every Mod subclass found in the mod's assembly, created once by Start with the loaded pack;
    /// the list outlives each game, so a new Host keeps it.
    /// </summary>
    public static readonly List<Mod> Mods = new List<Mod>();
    public static Assembly ModAssembly;

    /// <summary>
    /// Colonists who have left the current map; they still count when numbering new colonists,
    /// "colonist return" takes them back from here, and load empties the list.
    /// </summary>
    private readonly List<Pawn> away = new List<Pawn>();

    /// <summary>Loads the mod once a process, as the game does at startup.</summary>
    public static void Start(string modRoot)
    {
        // A loaded assembly marks the mod as started, so each later call, as from every test's
        // constructor, keeps the mods, defs and pack list already in place.
        if (ModAssembly != null) return;
        var pack = new ModContentPack(modRoot);
        ModContentPack.Loaded.Add(pack);
        ModAssembly = Assembly.LoadFrom(Path.Combine(modRoot, "Assemblies", "WorkProfiles.dll"));
        // The work types and the Work button exist before any mod code runs, so the mod's startup
        // can find them; the tests expect the Work button's tab class to be the mod's own after
        // Start.
        foreach (var work in new[] { "Cooking", "Hauling", "Growing", "Mining" })
        {
            DefDatabase<WorkTypeDef>.Add(new WorkTypeDef { defName = work });
        }
        DefDatabase<MainButtonDef>.Add(new MainButtonDef { defName = "Work", tabWindowClass = typeof(MainTabWindow_Work) });
        foreach (var type in ModAssembly.GetTypes().Where(t => t.IsSubclassOf(typeof(Mod))))
        {
            // Each Mod subclass needs a constructor that takes the pack; Activator throws if there
            // is none.
            Mods.Add((Mod)Activator.CreateInstance(type, pack));
            Console.WriteLine($"Loaded mod {pack.Name} ({type.Name})");
        }
        // Runs after every Mod is created; RunClassConstructor runs a given static constructor at
        // most once.
        foreach (var type in ModAssembly.GetTypes().Where(t => t.IsDefined(typeof(StaticConstructorOnStartup))))
        {
            RuntimeHelpers.RunClassConstructor(type.TypeHandle);
        }
    }

    /// <summary>A new game: an empty current map, no ticks, no windows.</summary>
    public Host()
    {
        // Resets the shared Find state and any queued input, so a new Host starts a clean game
        // while the mods and defs from Start stay.
        Find.CurrentMap = new Map();
        Find.TickManager = new TickManager();
        Find.WindowStack = new WindowStack();
        Widgets.QueuedClick = Widgets.QueuedText = null;
    }

    public static void Main(string[] args)
    {
        Start(Path.GetFullPath(args.Length > 0 ? args[0] : "."));
        var host = new Host();
        string line;
        // End of input ends the loop, as quit does; an exception from a command, such as an
        // unknown colonist name, is printed and the next line is read.
        while ((line = Console.ReadLine()) != null)
        {
            try
            {
                if (!host.Execute(line)) break;
            }
            catch (Exception e)
            {
                Console.WriteLine("Error: " + e.Message);
            }
        }
    }

    /// <summary>Runs one command and then one frame; false after quit.</summary>
    public bool Execute(string line)
    {
        var words = line.Trim().Split(' ');
        // Rest is the raw line after its first space, untrimmed: "type  Fields " gives " Fields ",
        // so a text field receives the spaces as typed; a one-word line gives "".
        var rest = line.Length > words[0].Length ? line.Substring(line.IndexOf(' ') + 1) : "";
        var pawns = Find.CurrentMap.mapPawns.pawns;
        switch (words[0])
        {
            case "quit":
                return false;
            case "colonist" when words[1] == "add":
                // Numbered past every colonist known, loaded ones included, so ThingIDs stay unique.
                int number = pawns.Concat(away).Select(p => int.Parse(p.ThingID.Substring("Human".Length))).DefaultIfEmpty().Max() + 1;
                // With Human1 present and Human2 away, the new colonist is Human3; with none at
                // all, DefaultIfEmpty gives 0 and the first is Human1.
                pawns.Add(new Pawn { ThingID = "Human" + number, LabelShort = words[2] });
                break;
            case "colonist" when words[1] == "leave":
                // Colonist throws before anything moves if no one has the name; Last is the
                // colonist just added, which is then taken off the map.
                away.Add(Colonist(pawns, words[2]));
                pawns.Remove(away.Last());
                break;
            case "colonist" when words[1] == "return":
                pawns.Add(Colonist(away, words[2]));
                away.Remove(pawns.Last());
                break;
            case "prio":
                // An unknown work type makes GetNamed print an error and return null, and the
                // priority dictionary then throws on the null key.
                Colonist(pawns, words[1]).workSettings.SetPriority(DefDatabase<WorkTypeDef>.GetNamed(words[2]), int.Parse(words[3]));
                break;
            case "open":
                // "open Work" opens whatever tab class the mod's startup left on the Work button.
                Find.WindowStack.Add((Window)Activator.CreateInstance(DefDatabase<MainButtonDef>.GetNamed(rest).tabWindowClass));
                break;
            case "click":
                // Only queued; the frame below hands it to the widget drawn with that label or
                // icon name, and Frame drops it if none takes it.
                Widgets.QueuedClick = rest;
                break;
            case "type":
                Widgets.QueuedText = rest;
                break;
            case "tick":
                Find.TickManager.TicksGame += int.Parse(words[1]);
                break;
            case "look":
                // Widgets print what they draw during this frame only; returning early keeps look
                // to a single frame.
                Widgets.DrawLog = Console.Out;
                Frame();
                Widgets.DrawLog = null;
                foreach (var pawn in pawns)
                {
                    Console.WriteLine(pawn.LabelShort + ": " + string.Join(", ", DefDatabase<WorkTypeDef>.AllDefs.Select(w => w.defName + " " + pawn.workSettings.GetPriority(w))));
                }
                return true;
            case "save":
                Scribe.SaveToFile(rest, "map", Find.CurrentMap);
                break;
            case "load":
                // The loaded map is current from the start, so it is current before PostLoadInit.
                Find.CurrentMap = new Map();
                away.Clear();
                Scribe.LoadFromFile(rest, Find.CurrentMap);
                break;
            default:
                Console.WriteLine("Unknown command: " + line);
                return true;
        }
        // Every other command that is handled ends with one frame, so a queued click or text is
        // answered before the next line.
        Frame();
        return true;
    }

    private static Pawn Colonist(List<Pawn> pawns, string name) => pawns.First(p => p.LabelShort == name);

    /// <summary>Draws every window on the stack, then updates the current map's components.</summary>
    private static void Frame()
    {
        // A copy, because a window may close itself or open another while it draws; one closed
        // earlier in the same frame is skipped, and one opened during it first draws next frame.
        foreach (var window in Find.WindowStack.Windows.ToList())
        {
            if (!Find.WindowStack.Windows.Contains(window)) continue;
            window.DoWindowContents(new Rect(0f, 0f, window.InitialSize.x, window.InitialSize.y));
        }
        // An unclaimed click is dropped so it cannot fire in a later frame.
        Widgets.QueuedClick = null;
        foreach (var component in Find.CurrentMap.components.ToList())
        {
            component.MapComponentUpdate();
        }
    }
}
