// Stand-in for Tekla Structures (Tekla.Structures, .Datatype, .Catalogs), written from this program's calls.
using System.Collections.Generic;
using System.Windows.Forms;

namespace Tekla.Structures
{
    public class Identifier
    {
        public int ID { get; private set; }

        public Identifier(int id) { ID = id; }

        public override bool Equals(object o) { Identifier other = o as Identifier; return !ReferenceEquals(other, null) && other.ID == ID; }
        public override int GetHashCode() { return ID; }

        public static bool operator ==(Identifier a, Identifier b) { return ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b); }
        public static bool operator !=(Identifier a, Identifier b) { return !(a == b); }
    }

    public static class TeklaStructures
    {
        // The stand-in host has no window of its own: null means "no owner".
        public static IWin32Window MainWindow { get { return null; } }
    }

    public static class TeklaStructuresSettings
    {
        // Reads StandInHost.Options; true when the option exists.
        public static bool GetAdvancedOption(string name, ref string value)
        {
            string found;
            if (!StandInHost.Options.TryGetValue(name, out found)) return false;
            value = found;
            return true;
        }
    }
}

namespace Tekla.Structures.Datatype
{
    public static class Settings
    {
        // Reads StandInHost.Options; null when the setting does not exist.
        public static object GetValue(string name)
        {
            string value;
            return StandInHost.Options.TryGetValue(name, out value) ? value : null;
        }
    }
}

namespace Tekla.Structures.Catalogs
{
    public class CatalogHandler
    {
        // The items are the names in StandInHost.ComponentItems at the time of the call.
        public ComponentItemEnumerator GetComponentItems()
        {
            List<ComponentItem> items = new List<ComponentItem>();
            foreach (string name in StandInHost.ComponentItems) items.Add(new ComponentItem { Name = name });
            return new ComponentItemEnumerator(items);
        }
    }

    public class ComponentItemEnumerator
    {
        private readonly List<ComponentItem> items;
        private int index = -1;

        internal ComponentItemEnumerator(List<ComponentItem> items) { this.items = items; }

        public ComponentItem Current { get { return index >= 0 && index < items.Count ? items[index] : null; } }
        public bool MoveNext() { if (index < items.Count) index++; return index < items.Count; }
    }

    public class ComponentItem
    {
        public string Name { get; set; }
    }
}
