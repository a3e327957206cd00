// Stand-in for Tekla Structures, namespace Tekla.Structures.Drawing.UI. It is NOT the real API: it was written from
// this program's calls only. The selection lives in DrawingHandler's static state (see Drawing.cs).
using System.Collections;
using System.Linq;

namespace Tekla.Structures.Drawing.UI
{
    /// <summary>Selects objects of the active drawing. Only inserted objects of the active drawing can be selected;
    /// changing or closing the active drawing clears the selection.</summary>
    public class DrawingObjectSelector
    {
        internal DrawingObjectSelector() { }

        public bool UnselectAllObjects()
        {
            if (!StandInHost.IsUp) return false;
            DrawingHandler.selection.Clear();
            return true;
        }

        public bool SelectObject(DrawingObject drawingObject)
        {
            var stored = drawingObject == null ? null : drawingObject.Record as DrawingObject;
            var active = DrawingHandler.active;
            if (!StandInHost.IsUp || stored == null || active == null || !active.IsSameDatabaseObject(stored.Owner)) return false;
            if (!DrawingHandler.selection.Contains(stored.Id)) DrawingHandler.selection.Add(stored.Id);
            return true;
        }

        /// <summary>Adds each object to the selection. The callers always pass false after UnselectAllObjects and do
        /// not show what the flag means, so it is not used.</summary>
        public bool SelectObjects(ArrayList drawingObjects, bool flag)
        {
            if (!StandInHost.IsUp || drawingObjects == null) return false;
            bool all = true;
            foreach (var o in drawingObjects) all &= SelectObject(o as DrawingObject);
            return all;
        }

        /// <summary>Fresh copies of the selected objects that are still stored, in selection order.</summary>
        public DrawingObjectEnumerator GetSelected()
        {
            var active = StandInHost.IsUp ? DrawingHandler.active : null;
            var selected = DrawingHandler.selection
                .Select(id => { DatabaseObject r; return DatabaseObject.Records.TryGetValue(id, out r) ? r as DrawingObject : null; })
                .Where(r => r != null && active != null && active.IsSameDatabaseObject(r.Owner))
                .Select(r => (DrawingObject)r.Copy());
            return new DrawingObjectEnumerator(selected);
        }
    }

    /// <summary>What DrawingHandler.GetDrawingSelector() gives: the drawings selected in the drawing list.</summary>
    public class DrawingSelector
    {
        internal DrawingSelector() { }

        /// <summary>The drawings of DrawingHandler.SelectedDrawings that are inserted.</summary>
        public DrawingEnumerator GetSelected()
        {
            var selected = StandInHost.IsUp ? DrawingHandler.SelectedDrawings.Where(d => d != null && d.Record != null).Select(d => (Drawing)d.Record) : Enumerable.Empty<Drawing>();
            return new DrawingEnumerator(selected);
        }
    }
}
