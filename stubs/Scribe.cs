/*
 * Stand-in for the game's save system (Verse): writes an object tree to an XML file and reads it
 * back in three passes, LoadingVars, ResolvingCrossRefs and PostLoadInit. Each object's
 * ExposeData runs in every pass, against the XML element it was saved into.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace Verse
{
    public enum LoadSaveMode
    {
        Inactive,
        Saving,
        LoadingVars,
        ResolvingCrossRefs,
        PostLoadInit
    }

    public enum LookMode
    {
        Value,
        Deep,
        Reference
    }

    public static class Scribe
    {
        public static LoadSaveMode mode = LoadSaveMode.Inactive;

        /// <summary>The element that the object being exposed writes to or reads from.</summary>
        internal static XElement node;
        private static readonly Dictionary<IExposable, XElement> loadedNodes = new Dictionary<IExposable, XElement>();
        private static Dictionary<string, ILoadReferenceable> references;

        public static void SaveToFile(string path, string rootLabel, IExposable root)
        {
            var rootNode = new XElement(rootLabel);
            mode = LoadSaveMode.Saving;
            try
            {
                ExposeIn(root, rootNode);
                rootNode.Save(path);
            }
            finally
            {
                mode = LoadSaveMode.Inactive;
            }
        }

        public static void LoadFromFile(string path, IExposable root)
        {
            loadedNodes.Clear();
            loadedNodes[root] = XElement.Load(path);
            try
            {
                mode = LoadSaveMode.LoadingVars;
                ExposeIn(root, loadedNodes[root]);
                // References resolve among the objects loaded from this file, by their load IDs.
                references = new Dictionary<string, ILoadReferenceable>();
                foreach (var loaded in loadedNodes.Keys.OfType<ILoadReferenceable>())
                {
                    var id = loaded.GetUniqueLoadID();
                    if (id != null) references[id] = loaded;
                }
                mode = LoadSaveMode.ResolvingCrossRefs;
                ExposeIn(root, loadedNodes[root]);
                mode = LoadSaveMode.PostLoadInit;
                ExposeIn(root, loadedNodes[root]);
            }
            finally
            {
                mode = LoadSaveMode.Inactive;
                loadedNodes.Clear();
                references = null;
            }
        }

        internal static void ExposeIn(IExposable obj, XElement element)
        {
            var outer = node;
            node = element;
            try
            {
                obj.ExposeData();
            }
            finally
            {
                node = outer;
            }
        }

        /// <summary>Exposes an object again in a later load pass, against the element it was loaded from.</summary>
        internal static void ExposeLoaded(IExposable obj)
        {
            if (obj != null && loadedNodes.TryGetValue(obj, out var element)) ExposeIn(obj, element);
        }

        internal static IExposable LoadDeep(Type baseType, XElement element, object[] ctorArgs)
        {
            var className = (string)element.Attribute("Class");
            var type = className == null ? baseType : AppDomain.CurrentDomain.GetAssemblies()
                .Select(a => a.GetType(className)).FirstOrDefault(t => t != null);
            // As in the game, an item whose class is gone is an error and loads as null.
            if (type == null)
            {
                Console.WriteLine($"Error: no class {className} to load");
                return null;
            }
            var obj = (IExposable)Activator.CreateInstance(type, ctorArgs);
            loadedNodes[obj] = element;
            ExposeIn(obj, element);
            return obj;
        }

        internal static XElement SaveDeep(Type baseType, string label, IExposable obj)
        {
            var element = new XElement(label);
            if (obj.GetType() != baseType) element.SetAttributeValue("Class", obj.GetType().FullName);
            ExposeIn(obj, element);
            return element;
        }

        internal static object Resolve(string id) =>
            id != null && references.TryGetValue(id, out var found) ? found : null;

        /// <summary>A value is saved as plain text, as in the game; a list is written as its type name.</summary>
        internal static object ValueContent(object value) => value is IList ? value.ToString() : value;

        /// <summary>Plain text read as a simple type; like the game, any other type is an error and loads as null.</summary>
        internal static object ParseValue(Type type, XElement element)
        {
            if (typeof(IConvertible).IsAssignableFrom(type)) return Convert.ChangeType(element.Value, type, CultureInfo.InvariantCulture);
            Console.WriteLine($"Error: cannot read a {type.Name} from a saved value");
            return null;
        }
    }

    public static class Scribe_Values
    {
        public static void Look<T>(ref T value, string label, T defaultValue = default(T))
        {
            if (Scribe.mode == LoadSaveMode.Saving)
            {
                if (value != null) Scribe.node.Add(new XElement(label, Scribe.ValueContent(value)));
            }
            else if (Scribe.mode == LoadSaveMode.LoadingVars)
            {
                var element = Scribe.node.Element(label);
                value = element == null ? defaultValue : (T)Scribe.ParseValue(typeof(T), element);
            }
        }
    }

    public static class Scribe_References
    {
        public static void Look<T>(ref T refee, string label, bool saveDestroyedThings = false) where T : class, ILoadReferenceable
        {
            if (Scribe.mode == LoadSaveMode.Saving)
            {
                if (refee != null) Scribe.node.Add(new XElement(label, refee.GetUniqueLoadID()));
            }
            else if (Scribe.mode == LoadSaveMode.ResolvingCrossRefs)
            {
                refee = Scribe.Resolve((string)Scribe.node.Element(label)) as T;
            }
        }
    }

    public static class Scribe_Collections
    {
        /// <summary>
        /// A missing list loads as null. Deep items are created with ctorArgs (as their saved
        /// Class where that is a subclass) and exposed in every pass; references resolve in
        /// ResolvingCrossRefs, an unknown one to null.
        /// </summary>
        public static void Look<T>(ref List<T> list, string label, LookMode lookMode, params object[] ctorArgs)
        {
            if (Scribe.mode == LoadSaveMode.Saving)
            {
                if (list == null) return;
                var element = new XElement(label);
                foreach (var item in list)
                {
                    if (lookMode == LookMode.Deep) element.Add(Scribe.SaveDeep(typeof(T), "li", (IExposable)item));
                    else if (lookMode == LookMode.Reference) element.Add(new XElement("li", ((ILoadReferenceable)item)?.GetUniqueLoadID()));
                    else element.Add(new XElement("li", Scribe.ValueContent(item)));
                }
                Scribe.node.Add(element);
                return;
            }
            var saved = Scribe.node.Element(label);
            if (Scribe.mode == LoadSaveMode.LoadingVars && lookMode != LookMode.Reference)
            {
                list = saved == null ? null : saved.Elements("li")
                    .Select(li => lookMode == LookMode.Deep ? (T)Scribe.LoadDeep(typeof(T), li, ctorArgs) : (T)Scribe.ParseValue(typeof(T), li))
                    .ToList();
            }
            else if (Scribe.mode == LoadSaveMode.ResolvingCrossRefs && lookMode == LookMode.Reference)
            {
                list = saved?.Elements("li").Select(li => (T)Scribe.Resolve(li.IsEmpty ? null : li.Value)).ToList();
            }
            else if (Scribe.mode != LoadSaveMode.LoadingVars && lookMode == LookMode.Deep && list != null)
            {
                foreach (var item in list.ToList())
                {
                    Scribe.ExposeLoaded((IExposable)item);
                }
            }
        }
    }
}
