/*
 * Stand-in for the game's Verse assembly: the mod, defs, maps, colonists, strings and textures.
 * Only the members that src/ calls, plus what the example host needs to fill them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using UnityEngine;

namespace Verse
{
    public interface IExposable
    {
        void ExposeData();
    }

    public interface ILoadReferenceable
    {
        string GetUniqueLoadID();
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class StaticConstructorOnStartup : Attribute
    {
    }

    /// <summary>A mod folder, read from its About/About.xml.</summary>
    public class ModContentPack
    {
        /// <summary>The packs the host has loaded; strings and textures are looked up in them.</summary>
        public static readonly List<ModContentPack> Loaded = new List<ModContentPack>();

        public readonly string RootDir;
        public readonly string Name;
        public readonly string PackageId;

        public ModContentPack(string rootDir)
        {
            RootDir = rootDir;
            var about = XElement.Load(Path.Combine(rootDir, "About", "About.xml"));
            Name = (string)about.Element("name");
            PackageId = (string)about.Element("packageId");
        }
    }

    public abstract class Mod
    {
        public ModContentPack Content { get; }

        protected Mod(ModContentPack content)
        {
            Content = content;
        }
    }

    public class Def
    {
        public string defName;
    }

    public class WorkTypeDef : Def
    {
    }

    public class MessageTypeDef : Def
    {
    }

    public class MainButtonDef : Def
    {
        public Type tabWindowClass;
    }

    public static class DefDatabase<T> where T : Def
    {
        private static readonly List<T> defs = new List<T>();

        public static IEnumerable<T> AllDefs => defs;

        public static void Add(T def) => defs.Add(def);

        public static T GetNamed(string defName, bool errorOnFail = true)
        {
            var def = defs.FirstOrDefault(d => d.defName == defName);
            if (def == null && errorOnFail)
            {
                Console.WriteLine($"Error: no {typeof(T).Name} named {defName}");
            }
            return def;
        }
    }

    public class Pawn_WorkSettings
    {
        public readonly Dictionary<WorkTypeDef, int> priorities = new Dictionary<WorkTypeDef, int>();

        public int GetPriority(WorkTypeDef work) => priorities.TryGetValue(work, out int priority) ? priority : 0;

        public void SetPriority(WorkTypeDef work, int priority) => priorities[work] = priority;
    }

    public class Pawn : IExposable
    {
        /// <summary>
        /// Plain settable fields here; in RimWorld, ThingID and LabelShort are read-only properties
        /// the game works out.
        /// </summary>
        public string ThingID;
        public string LabelShort;
        public Pawn_WorkSettings workSettings = new Pawn_WorkSettings();

        public void ExposeData()
        {
            Scribe_Values.Look(ref ThingID, "id");
            Scribe_Values.Look(ref LabelShort, "name");
            List<string> works = null;
            List<int> values = null;
            if (Scribe.mode == LoadSaveMode.Saving)
            {
                works = workSettings.priorities.Keys.Select(w => w.defName).ToList();
                values = workSettings.priorities.Values.ToList();
            }
            Scribe_Collections.Look(ref works, "workTypes", LookMode.Value);
            Scribe_Collections.Look(ref values, "priorities", LookMode.Value);
            if (Scribe.mode == LoadSaveMode.LoadingVars && works != null)
            {
                for (int i = 0; i < works.Count; i++)
                {
                    workSettings.SetPriority(DefDatabase<WorkTypeDef>.GetNamed(works[i]), values[i]);
                }
            }
        }
    }

    /// <summary>The colonists on a map; this stand-in has no prisoners, so both lists are the same.</summary>
    public class MapPawns
    {
        public List<Pawn> pawns = new List<Pawn>();

        public List<Pawn> FreeColonists => pawns.ToList();
        public List<Pawn> FreeColonistsAndPrisoners => pawns.ToList();
    }

    public class Map : IExposable
    {
        public MapPawns mapPawns = new MapPawns();
        public List<MapComponent> components = new List<MapComponent>();

        public T GetComponent<T>() where T : MapComponent => components.OfType<T>().FirstOrDefault();

        public void ExposeData()
        {
            Scribe_Collections.Look(ref mapPawns.pawns, "pawns", LookMode.Deep);
            Scribe_Collections.Look(ref components, "components", LookMode.Deep, this);
        }
    }

    public abstract class MapComponent : IExposable
    {
        public Map map;

        protected MapComponent(Map map)
        {
            this.map = map;
        }

        public virtual void ExposeData()
        {
        }

        public virtual void MapComponentUpdate()
        {
        }
    }

    public class TickManager
    {
        public int TicksGame;
    }

    public static class Find
    {
        /// <summary>
        /// A settable field so the host can swap maps; in RimWorld, CurrentMap is a read-only
        /// property taken from the current game.
        /// </summary>
        public static Map CurrentMap;
        public static TickManager TickManager = new TickManager();
        public static WindowStack WindowStack = new WindowStack();
    }

    public static class Rand
    {
        /// <summary>
        /// An unseeded System.Random, unlike RimWorld's Rand, whose seed can be set so results
        /// repeat.
        /// </summary>
        private static readonly Random random = new Random();

        public static float Value => (float)random.NextDouble();
    }

    public static class Translator
    {
        private static Dictionary<string, string> keyed;

        /// <summary>
        /// Looks the key up in the loaded mods' Languages/English/Keyed/*.xml and fills {0}, {1};
        /// an unknown key comes back as it is.
        /// </summary>
        public static string Translate(this string key, params object[] args)
        {
            if (keyed == null)
            {
                keyed = new Dictionary<string, string>();
                foreach (var pack in ModContentPack.Loaded)
                {
                    var folder = Path.Combine(pack.RootDir, "Languages", "English", "Keyed");
                    if (!Directory.Exists(folder)) continue;
                    foreach (var file in Directory.GetFiles(folder, "*.xml"))
                    {
                        foreach (var entry in XElement.Load(file).Elements())
                        {
                            keyed[entry.Name.LocalName] = entry.Value;
                        }
                    }
                }
            }
            if (!keyed.TryGetValue(key, out string text)) return key;
            return args.Length == 0 ? text : string.Format(text, args);
        }
    }

    public static class ContentFinder<T> where T : class
    {
        /// <summary>Finds Textures/&lt;path&gt;.png in the loaded mods; null when it is missing.</summary>
        public static T Get(string itemPath, bool reportFailure = true)
        {
            foreach (var pack in ModContentPack.Loaded)
            {
                var file = Path.Combine(pack.RootDir, "Textures", itemPath + ".png");
                if (File.Exists(file))
                {
                    return new Texture2D { name = Path.GetFileNameWithoutExtension(file) } as T;
                }
            }
            if (reportFailure)
            {
                Console.WriteLine($"Error: could not load {typeof(T).Name} at {itemPath}");
            }
            return null;
        }
    }
}
