// Stand-in for Tekla Structures, namespace Tekla.Structures.Drawing. It is NOT the real API: it was written from
// this program's calls only (see shared/tekla-surface.md), as a plain in-memory drawing store.
//
// Store: DrawingHandler.Drawings holds the inserted drawings, a drawing holds its inserted views, and a view holds
// its inserted objects. Every inserted object gets an id (IsSameDatabaseObject compares ids). Drawings and views are
// kept as the very instances that were inserted. Any other object is kept as a snapshot: Insert and Modify store a
// copy of the instance, Select copies the stored state back into the instance, Delete removes it, and enumerators
// hand out fresh copies. User properties belong to the stored object, so all copies share them. Nothing works
// while StandInHost.IsUp is false.
//
// Test hooks: new GADrawing()/CastUnitDrawing()/MultiDrawing()/Drawing() + Insert(); new View(drawing, coordinate
// system, restriction box, scale) + Insert(); view.Show(model part or bar) adds the drawing Part and the drawing
// reinforcement objects; DrawingHandler.SetActiveDrawing, DrawingHandler.SelectedDrawings, DrawingHandler.ResetStandIn();
// read back with view.GetAllObjects(type) / drawing.GetSheet().GetAllObjects(type) (enumerable), Drawing.CommitCount,
// Plugin.Name/StandardValues/PickerInput/Attributes and GetUserProperty.
//
// Attribute files (the LoadAttributes methods and new TextAttributes(name)): the file "<name><extension>" is looked
// up in StandInHost.ModelPath + "/attributes", then in the model macro folder ModelPath + "/modeling/macros" (where the
// program lists its attribute files), then in each ';'-separated folder of the options XS_PROJECT, XS_FIRM and
// XS_SYSTEM (StandInHost.Options), in that order; the first one found is read. Extensions: reinforcement ".drbr",
// then ".drmsh"; mark ".note"; dimension set ".dim"; text attributes: any "<name>.*" (the first in ordinal order),
// because the callers do not show that extension.
// Format: one "Key value" per line. Key is a property path of the attributes object, case-insensitive, with dots for
// nested objects ("ReinforcementRepresentation Outline", "VisibleLines 2", "Font.Height 3.5", "Format.Unit Meter",
// "Frame.Type None"). The value is an enum member name or number, a number (invariant culture), or the rest of the line
// as text. Blank lines and lines starting with '#' are skipped, and unknown keys or bad values are ignored. A mark file
// also takes "Text <text>" lines: each line adds a TextElement in the font set so far by its "Font.*" lines. The mark
// content is then exactly those lines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Tekla.Structures.Drawing
{
    using Tekla.Structures.Drawing.UI;
    using Tekla.Structures.Geometry3d;
    using TSM = Tekla.Structures.Model;

    public abstract class DatabaseObject
    {
        internal static readonly Dictionary<int, DatabaseObject> Records = new Dictionary<int, DatabaseObject>();
        internal static int LastId;
        internal int Id;
        Dictionary<string, object> userProperties = new Dictionary<string, object>();

        internal DatabaseObject Record { get { DatabaseObject r; return Id != 0 && Records.TryGetValue(Id, out r) ? r : null; } }
        internal abstract IList Container();
        internal virtual DatabaseObject Copy() { var c = (DatabaseObject)MemberwiseClone(); c.CopyParts(); return c; }
        protected virtual void CopyParts() { }
        internal virtual void Removed() { }
        internal static Point Dup(Point p) { return p == null ? null : p is Vector ? new Vector(p) : new Point(p); }

        public bool IsSameDatabaseObject(DatabaseObject other) { return other != null && (ReferenceEquals(this, other) || Id != 0 && Id == other.Id); }

        public virtual bool Insert()
        {
            if (!StandInHost.IsUp || Record != null) return false;
            var list = Container();
            if (list == null) return false;
            Id = ++LastId;
            var r = Copy();
            Records[Id] = r;
            list.Add(r);
            return true;
        }

        public virtual bool Modify()
        {
            var r = Record;
            if (!StandInHost.IsUp || r == null) return false;
            if (r == this) return true;
            var list = r.Container();
            var c = Copy();
            if (list != null) list[list.IndexOf(r)] = c;
            Records[Id] = c;
            return true;
        }

        public virtual bool Select()
        {
            var r = Record;
            if (!StandInHost.IsUp || r == null) return false;
            if (r == this) return true;
            var c = r.Copy();
            for (var t = GetType(); t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    f.SetValue(this, f.GetValue(c));
            return true;
        }

        public virtual bool Delete()
        {
            var r = Record;
            if (!StandInHost.IsUp || r == null) return false;
            var list = r.Container();
            if (list != null) list.Remove(r);
            Records.Remove(Id);
            r.Removed();
            return true;
        }

        public bool SetUserProperty(string name, string value) { return SetProperty(name, value); }
        public bool SetUserProperty(string name, int value) { return SetProperty(name, value); }
        public bool GetUserProperty(string name, ref string value) { object v; if (!userProperties.TryGetValue(name, out v) || !(v is string)) return false; value = (string)v; return true; }
        public bool GetUserProperty(string name, ref int value) { object v; if (!userProperties.TryGetValue(name, out v) || !(v is int)) return false; value = (int)v; return true; }
        bool SetProperty(string name, object value) { if (!StandInHost.IsUp || Record == null) return false; userProperties[name] = value; return true; }
    }

    public abstract class DrawingObject : DatabaseObject
    {
        internal View view;
        public View GetView() { return view; }
        internal virtual Drawing Owner { get { return view == null ? null : view.drawing; } }
        internal override IList Container() { var v = view == null ? null : view.Record as View; return v == null ? null : v.Items; }
    }

    public abstract class ModelObject : DrawingObject
    {
        public Identifier ModelIdentifier { get; internal set; }
    }

    public class Part : ModelObject { internal Part() { } }

    public class Text : DrawingObject { }

    public class Drawing : DatabaseObject
    {
        internal readonly List<View> Views = new List<View>();
        public int CommitCount { get; private set; }
        /// <summary>
        /// CommitChanges only counts its calls in this stub, read back through CommitCount, and
        /// sends nothing anywhere; in Tekla Structures it commits the pending changes to the
        /// drawing.
        /// </summary>
        public bool CommitChanges() { if (!StandInHost.IsUp) return false; CommitCount++; return true; }
        public Sheet GetSheet() { return new Sheet(this); }
        internal override IList Container() { return DrawingHandler.drawings; }
        internal override DatabaseObject Copy() { return this; }
        internal override void Removed()
        {
            if (IsSameDatabaseObject(DrawingHandler.active)) DrawingHandler.active = null;
            foreach (var v in Views) { Records.Remove(v.Id); v.Removed(); }
        }
    }

    public class GADrawing : Drawing { }
    public class CastUnitDrawing : Drawing { }
    public class MultiDrawing : Drawing { }

    /// <summary>What Drawing.GetSheet() gives: every view of the drawing and every object in them.</summary>
    public class Sheet
    {
        readonly Drawing drawing;
        internal Sheet(Drawing drawing) { this.drawing = drawing; }
        public DrawingObjectEnumerator GetAllObjects(Type type)
        {
            var all = drawing.Views.SelectMany(v => new DrawingObject[] { v }.Concat(v.Items));
            return new DrawingObjectEnumerator(all.Where(type.IsInstanceOfType).Select(o => (DrawingObject)o.Copy()));
        }
    }

    public class View : DrawingObject
    {
        internal Drawing drawing;
        internal readonly List<DrawingObject> Items = new List<DrawingObject>();

        public View(Drawing drawing, CoordinateSystem displayCoordinateSystem, AABB restrictionBox, double scale)
        {
            this.drawing = drawing;
            DisplayCoordinateSystem = displayCoordinateSystem;
            RestrictionBox = restrictionBox;
            Attributes = new ViewAttributes { Scale = scale };
        }

        public CoordinateSystem DisplayCoordinateSystem { get; set; }
        public AABB RestrictionBox { get; set; }
        public ViewAttributes Attributes { get; set; }
        public class ViewAttributes { public double Scale { get; set; } }

        internal override Drawing Owner { get { return drawing; } }
        internal override IList Container() { var d = drawing == null ? null : drawing.Record as Drawing; return d == null ? null : d.Views; }
        internal override DatabaseObject Copy() { return this; }
        internal override void Removed() { foreach (var o in Items) { Records.Remove(o.Id); } }

        public DrawingObjectEnumerator GetAllObjects(Type type)
        {
            return new DrawingObjectEnumerator(Items.Where(type.IsInstanceOfType).Select(o => (DrawingObject)o.Copy()));
        }

        /// <summary>Test hook: shows a model part (a drawing Part plus a drawing object for each of its bars) or one
        /// bar or rebar set in this inserted view. Returns the inserted drawing Part (or bar object), null if none.</summary>
        public DrawingObject Show(TSM.ModelObject modelObject)
        {
            var shownSets = new HashSet<int>();
            var part = modelObject as TSM.Part;
            if (part == null) return ShowBar(modelObject, shownSets);
            var shown = Add(new Part(), part.Identifier);
            var bars = part.GetReinforcements();
            while (bars != null && bars.MoveNext()) ShowBar(bars.Current, shownSets);
            return shown;
        }

        DrawingObject ShowBar(TSM.ModelObject bar, HashSet<int> shownSets)
        {
            var set = bar as TSM.RebarSet;
            if (set == null && bar is TSM.SingleRebar) set = ((TSM.SingleRebar)bar).GetRebarSet();
            if (set != null)
            {
                if (!shownSets.Add(set.Identifier.ID)) return null;
                var group = new ReinforcementSetGroup();
                var members = set.GetReinforcements();
                while (members != null && members.MoveNext())
                    if (members.Current != null) group.modelIdentifiers.Add(members.Current.Identifier);
                return Add(group, set.Identifier);
            }
            if (bar is TSM.RebarMesh) return Add(new ReinforcementMesh(), bar.Identifier);
            if (bar is TSM.RebarStrand) return Add(new ReinforcementStrand(), bar.Identifier);
            if (bar is TSM.RebarGroup) return Add(new ReinforcementGroup(), bar.Identifier);
            if (bar is TSM.SingleRebar) return Add(new ReinforcementSingle(), bar.Identifier);
            if (bar is TSM.Reinforcement) return Add(new ReinforcementGroup(), bar.Identifier);
            return null;
        }

        ModelObject Add(ModelObject shown, Identifier modelIdentifier)
        {
            shown.view = this;
            shown.ModelIdentifier = modelIdentifier;
            return shown.Insert() ? shown : null;
        }
    }

    public abstract class ReinforcementBase : ModelObject
    {
        public enum ReinforcementVisibilityTypes { All, First, Last, FirstAndLast, OneInTheMiddle, TwoInTheMiddle, Customized }
        public enum ReinforcementRepresentationTypes { Symbol, SingleLine, SingleLineWithHiddenLines, Outline, Exact }

        /// <summary>The attributes of every kind of drawing reinforcement; LoadAttributes reads a .drbr (or .drmsh) file.</summary>
        public class ReinforcementSingleAttributes
        {
            public ReinforcementRepresentationTypes ReinforcementRepresentation { get; set; }
            public ReinforcementVisibilityTypes ReinforcementVisibility { get; set; }
            public ReinforcementVisibilityTypes MeshReinforcementVisibilityLongitudinal { get; set; }
            public ReinforcementVisibilityTypes MeshReinforcementVisibilityCrossing { get; set; }
            public int VisibleLines { get; set; }
            public int StraightEndSymbolType { get; set; }
            public int HookedEndSymbolType { get; set; }

            public bool LoadAttributes(string attributesFile)
            {
                var lines = AttributeFiles.Read(attributesFile, ".drbr", ".drmsh");
                if (lines == null) return false;
                foreach (var kv in lines) AttributeFiles.Set(this, kv.Key, kv.Value);
                return true;
            }

            internal ReinforcementSingleAttributes Copy() { return (ReinforcementSingleAttributes)MemberwiseClone(); }
        }

        public ReinforcementSingleAttributes Attributes { get; set; } = new ReinforcementSingleAttributes();
        protected override void CopyParts() { if (Attributes != null) Attributes = Attributes.Copy(); }

        /// <summary>The marks made for this object (new Mark(this)) that are in its view.</summary>
        public DrawingObjectEnumerator GetRelatedObjects()
        {
            var v = view == null ? null : view.Record as View;
            var marks = v == null ? new List<Mark>() : v.Items.OfType<Mark>().Where(m => m.related != null && m.related.IsSameDatabaseObject(this)).ToList();
            return new DrawingObjectEnumerator(marks.Select(m => (DrawingObject)m.Copy()));
        }
    }

    public class ReinforcementSingle : ReinforcementBase { internal ReinforcementSingle() { } }

    public class ReinforcementGroup : ReinforcementBase
    {
        internal ReinforcementGroup() { }
        public double ReinforcementCustomPosition { get; set; }
    }

    public class ReinforcementSetGroup : ReinforcementBase
    {
        internal List<Identifier> modelIdentifiers = new List<Identifier>();
        internal ReinforcementSetGroup() { }
        public double ReinforcementCustomPosition { get; set; }
        public List<Identifier> GetModelIdentifiers() { return new List<Identifier>(modelIdentifiers); }
    }

    public class ReinforcementMesh : ReinforcementBase
    {
        internal ReinforcementMesh() { }
        public double ReinforcementCustomPositionCrossing { get; set; }
        public double ReinforcementCustomPositionLongitudinal { get; set; }
    }

    public class ReinforcementStrand : ReinforcementBase { internal ReinforcementStrand() { } }

    public class DrawingObjectEnumerator : IEnumerator, IEnumerable
    {
        readonly List<DrawingObject> items;
        int position = -1;
        internal DrawingObjectEnumerator(IEnumerable<DrawingObject> items) { this.items = items.ToList(); }
        /// <summary>
        /// Nothing in this stub reads SelectInstances: every item handed out is always a full copy
        /// of the stored state. In Tekla Structures, setting it to false makes the enumerator
        /// return objects whose properties are not selected from the database.
        /// </summary>
        public bool SelectInstances { get; set; } = true;
        public DrawingObject Current { get { return position >= 0 && position < items.Count ? items[position] : null; } }
        object IEnumerator.Current { get { return Current; } }
        public bool MoveNext() { return ++position < items.Count; }
        public void Reset() { position = -1; }
        public IEnumerator GetEnumerator() { return items.GetEnumerator(); }
    }

    public class DrawingEnumerator : IEnumerator, IEnumerable
    {
        readonly List<Drawing> items;
        int position = -1;
        internal DrawingEnumerator(IEnumerable<Drawing> items) { this.items = items.ToList(); }
        public Drawing Current { get { return position >= 0 && position < items.Count ? items[position] : null; } }
        object IEnumerator.Current { get { return Current; } }
        public bool MoveNext() { return ++position < items.Count; }
        public void Reset() { position = -1; }
        public IEnumerator GetEnumerator() { return items.GetEnumerator(); }
    }

    public class DrawingHandler
    {
        internal static readonly List<Drawing> drawings = new List<Drawing>();
        internal static Drawing active;
        internal static readonly List<int> selection = new List<int>();

        /// <summary>Test hook: the inserted drawings, in insertion order.</summary>
        public static IReadOnlyList<Drawing> Drawings { get { return drawings; } }
        /// <summary>Test hook: the drawings selected in the drawing list (GetDrawingSelector().GetSelected()).</summary>
        public static readonly List<Drawing> SelectedDrawings = new List<Drawing>();

        /// <summary>Forgets every drawing, view, object, selection and the active drawing.</summary>
        public static void ResetStandIn()
        {
            drawings.Clear(); SelectedDrawings.Clear(); selection.Clear(); active = null;
            DatabaseObject.Records.Clear(); DatabaseObject.LastId = 0;
        }

        public bool GetConnectionStatus() { return StandInHost.IsUp; }
        public Drawing GetActiveDrawing() { return StandInHost.IsUp ? active : null; }

        public bool SetActiveDrawing(Drawing drawing, bool showDrawing)
        {
            var d = drawing == null ? null : drawing.Record as Drawing;
            if (!StandInHost.IsUp || d == null) return false;
            // The showDrawing argument is ignored in this stub, which only records the drawing as
            // active and clears the object selection. In Tekla Structures the drawing is opened,
            // and it is shown in the editor only when showDrawing is true.
            active = d;
            selection.Clear();
            return true;
        }

        public bool CloseActiveDrawing(bool saveDrawing)
        {
            // The saveDrawing argument is ignored in this stub, which only forgets the active
            // drawing and clears the selection. In Tekla Structures the drawing is saved before it
            // closes when saveDrawing is true.
            if (!StandInHost.IsUp || active == null) return false;
            active = null;
            selection.Clear();
            return true;
        }

        public DrawingSelector GetDrawingSelector() { return new DrawingSelector(); }
        public DrawingObjectSelector GetDrawingObjectSelector() { return new DrawingObjectSelector(); }
    }

    // ---- marks and text ----

    public class FontAttributes
    {
        public string Name { get; set; } = "Arial";
        public double Height { get; set; } = 2.5;
        internal FontAttributes Copy() { return (FontAttributes)MemberwiseClone(); }
    }

    public class TextAttributes
    {
        public TextAttributes(string attributesFile)
        {
            var lines = AttributeFiles.Read(attributesFile);
            if (lines != null) foreach (var kv in lines) AttributeFiles.Set(this, kv.Key, kv.Value);
        }
        public FontAttributes Font { get; set; } = new FontAttributes();
    }

    public class TextElement
    {
        public TextElement(string value, FontAttributes font) { Value = value ?? string.Empty; Font = font == null ? new FontAttributes() : font.Copy(); }
        public string Value { get; private set; }
        public FontAttributes Font { get; private set; }
    }

    public class ContainerElement : List<TextElement> { }

    /// <summary>
    /// This stub defines only None, while the Tekla Structures FrameTypes enum also has rectangular
    /// and other frame shapes.
    /// </summary>
    public enum FrameTypes { None }

    public class Frame { public FrameTypes Type { get; set; } }

    public abstract class PlacingBase { }
    public class PointPlacing : PlacingBase { }
    public class AlongLinePlacing : PlacingBase
    {
        public AlongLinePlacing(Point startPoint, Point endPoint) { StartPoint = DatabaseObject.Dup(startPoint); EndPoint = DatabaseObject.Dup(endPoint); }
        public Point StartPoint { get; private set; }
        public Point EndPoint { get; private set; }
    }

    public class RectangleBoundingBox
    {
        public RectangleBoundingBox(double width, double height) { Width = width; Height = height; }
        public double Width { get; private set; }
        public double Height { get; private set; }
    }

    public class Mark : DrawingObject
    {
        /// <summary>Width of one character, as a share of the text height.</summary>
        public const double CharacterWidth = 0.7;
        internal ModelObject related;

        public Mark(ModelObject modelObject) { related = modelObject; view = modelObject == null ? null : modelObject.GetView(); }

        public MarkAttributes Attributes { get; set; } = new MarkAttributes();
        public PlacingBase Placing { get; set; } = new PointPlacing();
        public Point InsertionPoint { get; set; } = new Point(0, 0, 0);

        /// <summary>Along the text: width = characters x font height x CharacterWidth (summed over the text elements),
        /// height = the largest font height; both times the view scale.</summary>
        public RectangleBoundingBox GetObjectAlignedBoundingBox() { return Box(false); }
        /// <summary>The object-aligned box turned by the AlongLinePlacing direction, measured along X and Y.</summary>
        public RectangleBoundingBox GetAxisAlignedBoundingBox() { return Box(true); }

        /// <summary>
        /// This stub only estimates the box from the character count, font heights and view scale,
        /// unlike Tekla Structures, which measures the mark as drawn. For example, "AB" at height
        /// 2.5 in a view of scale 10 gives a width of 2 × 2.5 × 0.7 × 10 = 35 and a height of 25.
        /// Along a 45° AlongLinePlacing line, the axis-aligned box is about 42.4 by 42.4.
        /// </summary>
        RectangleBoundingBox Box(bool axisAligned)
        {
            double w = 0, h = 0, scale = view != null && view.Attributes != null && view.Attributes.Scale > 0 ? view.Attributes.Scale : 1;
            foreach (var t in Attributes.Content)
            {
                w += t.Value.Length * t.Font.Height * CharacterWidth;
                h = Math.Max(h, t.Font.Height);
            }
            w *= scale; h *= scale;
            var along = Placing as AlongLinePlacing;
            if (!axisAligned || along == null || along.StartPoint == null || along.EndPoint == null) return new RectangleBoundingBox(w, h);
            double dx = along.EndPoint.X - along.StartPoint.X, dy = along.EndPoint.Y - along.StartPoint.Y, l = Math.Sqrt(dx * dx + dy * dy);
            if (l < 1e-9) return new RectangleBoundingBox(w, h);
            double c = Math.Abs(dx) / l, s = Math.Abs(dy) / l;
            return new RectangleBoundingBox(w * c + h * s, w * s + h * c);
        }

        protected override void CopyParts() { Attributes = Attributes == null ? null : Attributes.Copy(); InsertionPoint = Dup(InsertionPoint); }

        public class MarkAttributes
        {
            public ContainerElement Content { get; set; } = new ContainerElement();
            public Frame Frame { get; set; } = new Frame();

            /// <summary>Reads "&lt;name&gt;.note" (see the file comment); the content becomes the file's Text lines.</summary>
            public bool LoadAttributes(string attributesFile)
            {
                var lines = AttributeFiles.Read(attributesFile, ".note");
                if (lines == null) return false;
                var font = new FontAttributes();
                Content.Clear();
                foreach (var kv in lines)
                {
                    if (kv.Key.Equals("Text", StringComparison.OrdinalIgnoreCase)) Content.Add(new TextElement(kv.Value, font));
                    else if (kv.Key.StartsWith("Font.", StringComparison.OrdinalIgnoreCase)) AttributeFiles.Set(font, kv.Key.Substring(5), kv.Value);
                    else AttributeFiles.Set(this, kv.Key, kv.Value);
                }
                return true;
            }

            internal MarkAttributes Copy()
            {
                var c = new MarkAttributes { Frame = new Frame { Type = Frame.Type } };
                c.Content.AddRange(Content);
                return c;
            }
        }
    }

    // ---- symbols ----

    public class SymbolInfo
    {
        public SymbolInfo() { SymbolFile = string.Empty; }
        public SymbolInfo(string symbolFile, int symbolIndex) { SymbolFile = symbolFile; SymbolIndex = symbolIndex; }
        public string SymbolFile { get; set; }
        public int SymbolIndex { get; set; }
        internal SymbolInfo Copy() { return (SymbolInfo)MemberwiseClone(); }
    }

    public static class PreferredSymbolPlacingTypes
    {
        public static PlacingBase PointPlacingType() { return new PointPlacing(); }
    }

    public class Symbol : DrawingObject
    {
        public Symbol(View view, Point insertionPoint, SymbolInfo symbolInfo, SymbolAttributes attributes)
        {
            this.view = view;
            InsertionPoint = Dup(insertionPoint);
            SymbolInfo = symbolInfo == null ? new SymbolInfo() : symbolInfo.Copy();
            Attributes = attributes == null ? new SymbolAttributes() : attributes.Copy();
        }

        public Point InsertionPoint { get; set; }
        public SymbolInfo SymbolInfo { get; set; }
        public SymbolAttributes Attributes { get; set; }
        public PlacingBase Placing { get; set; } = new PointPlacing();

        protected override void CopyParts()
        {
            InsertionPoint = Dup(InsertionPoint);
            SymbolInfo = SymbolInfo == null ? null : SymbolInfo.Copy();
            Attributes = Attributes == null ? null : Attributes.Copy();
        }

        public class SymbolAttributes
        {
            public double Angle { get; set; }
            public DrawingColors Color { get; set; }
            public Frame Frame { get; set; } = new Frame();
            public double Height { get; set; }
            public PlacingBase PreferredPlacing { get; set; } = new PointPlacing();
            internal SymbolAttributes Copy() { var c = (SymbolAttributes)MemberwiseClone(); c.Frame = new Frame { Type = Frame.Type }; return c; }
        }
    }

    public class StringList : List<string> { }

    public static class SymbolLibrary
    {
        /// <summary>Option naming the symbol folder(s), ';'-separated.</summary>
        public const string FolderOption = "XS_SYMBOLS_FOLDER";

        /// <summary>The names (without extension) of the *.sym files in the folders of StandInHost.Options["XS_SYMBOLS_FOLDER"],
        /// sorted, without duplicates; empty when the option is missing. The callers always pass true and do not show
        /// what the flag means, so it is not used.</summary>
        public static StringList GetSymbolLibraries(bool flag)
        {
            var list = new StringList();
            string folders;
            if (!StandInHost.IsUp || StandInHost.Options == null || !StandInHost.Options.TryGetValue(FolderOption, out folders) || folders == null) return list;
            foreach (var folder in folders.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(f => f.Trim()).Where(Directory.Exists))
                foreach (var file in Directory.GetFiles(folder).Where(f => string.Equals(Path.GetExtension(f), ".sym", StringComparison.OrdinalIgnoreCase)))
                {
                    var name = Path.GetFileNameWithoutExtension(file);
                    if (!list.Contains(name)) list.Add(name);
                }
            list.Sort(StringComparer.OrdinalIgnoreCase);
            return list;
        }
    }

    /// <summary>Drawing colours, named "DC" + number. The program looks members up by "DC" + colour-combo index and
    /// casts 160 and 161 for its lines, so every number from 0 to 161 is a member.</summary>
    public enum DrawingColors
    {
        DC0 = 0, DC1 = 1, DC2 = 2, DC3 = 3, DC4 = 4, DC5 = 5, DC6 = 6, DC7 = 7, DC8 = 8, DC9 = 9,
        DC10 = 10, DC11 = 11, DC12 = 12, DC13 = 13, DC14 = 14, DC15 = 15, DC16 = 16, DC17 = 17, DC18 = 18, DC19 = 19,
        DC20 = 20, DC21 = 21, DC22 = 22, DC23 = 23, DC24 = 24, DC25 = 25, DC26 = 26, DC27 = 27, DC28 = 28, DC29 = 29,
        DC30 = 30, DC31 = 31, DC32 = 32, DC33 = 33, DC34 = 34, DC35 = 35, DC36 = 36, DC37 = 37, DC38 = 38, DC39 = 39,
        DC40 = 40, DC41 = 41, DC42 = 42, DC43 = 43, DC44 = 44, DC45 = 45, DC46 = 46, DC47 = 47, DC48 = 48, DC49 = 49,
        DC50 = 50, DC51 = 51, DC52 = 52, DC53 = 53, DC54 = 54, DC55 = 55, DC56 = 56, DC57 = 57, DC58 = 58, DC59 = 59,
        DC60 = 60, DC61 = 61, DC62 = 62, DC63 = 63, DC64 = 64, DC65 = 65, DC66 = 66, DC67 = 67, DC68 = 68, DC69 = 69,
        DC70 = 70, DC71 = 71, DC72 = 72, DC73 = 73, DC74 = 74, DC75 = 75, DC76 = 76, DC77 = 77, DC78 = 78, DC79 = 79,
        DC80 = 80, DC81 = 81, DC82 = 82, DC83 = 83, DC84 = 84, DC85 = 85, DC86 = 86, DC87 = 87, DC88 = 88, DC89 = 89,
        DC90 = 90, DC91 = 91, DC92 = 92, DC93 = 93, DC94 = 94, DC95 = 95, DC96 = 96, DC97 = 97, DC98 = 98, DC99 = 99,
        DC100 = 100, DC101 = 101, DC102 = 102, DC103 = 103, DC104 = 104, DC105 = 105, DC106 = 106, DC107 = 107, DC108 = 108, DC109 = 109,
        DC110 = 110, DC111 = 111, DC112 = 112, DC113 = 113, DC114 = 114, DC115 = 115, DC116 = 116, DC117 = 117, DC118 = 118, DC119 = 119,
        DC120 = 120, DC121 = 121, DC122 = 122, DC123 = 123, DC124 = 124, DC125 = 125, DC126 = 126, DC127 = 127, DC128 = 128, DC129 = 129,
        DC130 = 130, DC131 = 131, DC132 = 132, DC133 = 133, DC134 = 134, DC135 = 135, DC136 = 136, DC137 = 137, DC138 = 138, DC139 = 139,
        DC140 = 140, DC141 = 141, DC142 = 142, DC143 = 143, DC144 = 144, DC145 = 145, DC146 = 146, DC147 = 147, DC148 = 148, DC149 = 149,
        DC150 = 150, DC151 = 151, DC152 = 152, DC153 = 153, DC154 = 154, DC155 = 155, DC156 = 156, DC157 = 157, DC158 = 158, DC159 = 159,
        DC160 = 160, DC161 = 161
    }

    // ---- lines ----

    public enum LineTypes { SolidLine }

    public class LineTypeAttributes
    {
        public DrawingColors Color { get; set; }
        public LineTypes Type { get; set; }
    }

    public class Line : DrawingObject
    {
        public Line(View view, Point startPoint, Point endPoint, LineAttributes attributes)
        {
            this.view = view;
            StartPoint = Dup(startPoint);
            EndPoint = Dup(endPoint);
            Attributes = attributes == null ? new LineAttributes() : attributes.Copy();
        }
        public Line(View view, Point startPoint, Point endPoint) : this(view, startPoint, endPoint, null) { }

        public Point StartPoint { get; set; }
        public Point EndPoint { get; set; }
        public LineAttributes Attributes { get; set; }

        protected override void CopyParts() { StartPoint = Dup(StartPoint); EndPoint = Dup(EndPoint); Attributes = Attributes == null ? null : Attributes.Copy(); }

        public class LineAttributes
        {
            public LineTypeAttributes Line { get; set; } = new LineTypeAttributes();
            internal LineAttributes Copy() { return new LineAttributes { Line = new LineTypeAttributes { Color = Line.Color, Type = Line.Type } }; }
        }
    }

    // ---- plug-ins ----

    public abstract class PickerInput
    {
        protected PickerInput(View view, params Point[] points) { View = view; Points = points.Select(DatabaseObject.Dup).ToArray(); }
        public View View { get; private set; }
        public Point[] Points { get; private set; }
    }
    public class PickerInputPoint : PickerInput { public PickerInputPoint(View view, Point point) : base(view, point) { } }
    public class PickerInputTwoPoints : PickerInput { public PickerInputTwoPoints(View view, Point point1, Point point2) : base(view, point1, point2) { } }
    public class PluginPickerInput : List<PickerInput> { }

    public class Plugin : DrawingObject
    {
        public Plugin(View view, string name) { this.view = view; Name = name; }

        public string Name { get; private set; }
        /// <summary>Test read-back: the last picker input, standard-values name and attributes the program gave.</summary>
        public PluginPickerInput PickerInput { get; private set; }
        public string StandardValues { get; private set; }
        public Dictionary<string, object> Attributes { get; private set; } = new Dictionary<string, object>();

        public bool SetPickerInput(PluginPickerInput input) { PickerInput = input; return input != null; }
        public bool ApplyStandardValues(string name) { StandardValues = name; return true; }
        public bool TrySetAttribute(string name, int value) { Attributes[name] = value; return true; }
        public bool TrySetAttribute(string name, double value) { Attributes[name] = value; return true; }
        public bool TrySetAttribute(string name, string value) { Attributes[name] = value; return true; }

        protected override void CopyParts() { Attributes = new Dictionary<string, object>(Attributes); }
    }

    // ---- dimensions ----

    public class PointList : List<Point> { }

    public abstract class DimensionSetBaseAttributes
    {
        /// <summary>The callers only cast 1..7 to it and use its default, so it names no values.</summary>
        public enum DimensionValueFormats { }
        public enum DimensionValuePrecisions { OnePerOne, OnePerTwo, OnePerThree, OnePerFour, OnePerEight, OnePerSixteen, OnePerThirtyTwo, OnePerTen, OnePerHundred, OnePerThousand }
        public enum DimensionValueUnits { Automatic, Millimeter, Centimeter, Meter, Inch }
        public enum Placings { Fixed }

        public class DimensionFormatAttributes
        {
            public DimensionFormatAttributes(DimensionValuePrecisions precision, DimensionValueFormats format, DimensionValueUnits unit) { Precision = precision; Format = format; Unit = unit; }
            public DimensionValuePrecisions Precision { get; set; }
            public DimensionValueFormats Format { get; set; }
            public DimensionValueUnits Unit { get; set; }
        }

        public class PlacingAttributes { public Placings Placing { get; set; } }
    }

    /// <summary>The value of a straight dimension.</summary>
    public class DimensionValue
    {
        readonly double length;
        readonly DimensionSetBaseAttributes.DimensionFormatAttributes format;
        internal DimensionValue(double length, DimensionSetBaseAttributes.DimensionFormatAttributes format) { this.length = length; this.format = format; }

        /// <summary>The length (mm) converted to the format's unit (Automatic = mm) and rounded to its precision, written
        /// in invariant culture and framed as "[[value]]": the caller strips two characters from each end.</summary>
        public string GetUnformattedString()
        {
            double v = length, step = 1;
            if (format != null)
            {
                switch (format.Unit)
                {
                    case DimensionSetBaseAttributes.DimensionValueUnits.Centimeter: v /= 10; break;
                    case DimensionSetBaseAttributes.DimensionValueUnits.Meter: v /= 1000; break;
                    case DimensionSetBaseAttributes.DimensionValueUnits.Inch: v /= 25.4; break;
                }
                switch (format.Precision)
                {
                    case DimensionSetBaseAttributes.DimensionValuePrecisions.OnePerTwo: step = 1.0 / 2; break;
                    case DimensionSetBaseAttributes.DimensionValuePrecisions.OnePerThree: step = 1.0 / 3; break;
                    case DimensionSetBaseAttributes.DimensionValuePrecisions.OnePerFour: step = 1.0 / 4; break;
                    case DimensionSetBaseAttributes.DimensionValuePrecisions.OnePerEight: step = 1.0 / 8; break;
                    case DimensionSetBaseAttributes.DimensionValuePrecisions.OnePerSixteen: step = 1.0 / 16; break;
                    case DimensionSetBaseAttributes.DimensionValuePrecisions.OnePerThirtyTwo: step = 1.0 / 32; break;
                    case DimensionSetBaseAttributes.DimensionValuePrecisions.OnePerTen: step = 1.0 / 10; break;
                    case DimensionSetBaseAttributes.DimensionValuePrecisions.OnePerHundred: step = 1.0 / 100; break;
                    case DimensionSetBaseAttributes.DimensionValuePrecisions.OnePerThousand: step = 1.0 / 1000; break;
                }
            }
            v = Math.Round(v / step) * step;
            return "[[" + v.ToString("0.##########", CultureInfo.InvariantCulture) + "]]";
        }
    }

    public class StraightDimension : DrawingObject
    {
        internal int setId;

        public StraightDimension(View view, Point startPoint, Point endPoint, Vector upDirection, double distance, StraightDimensionSet.StraightDimensionSetAttributes attributes)
        {
            this.view = view;
            StartPoint = Dup(startPoint);
            EndPoint = Dup(endPoint);
            UpDirection = upDirection == null ? null : new Vector(upDirection);
            Distance = distance;
            Attributes = attributes;
        }

        public Point StartPoint { get; set; }
        public Point EndPoint { get; set; }
        public Vector UpDirection { get; set; }
        public double Distance { get; set; }
        public StraightDimensionSet.StraightDimensionSetAttributes Attributes { get; set; }

        /// <summary>The distance between the points along the measuring direction, which is the XY direction at right
        /// angles to UpDirection (the plain 3D distance when UpDirection has no XY part).</summary>
        public DimensionValue Value
        {
            get
            {
                if (StartPoint == null || EndPoint == null) return new DimensionValue(0, Attributes == null ? null : Attributes.Format);
                double dx = EndPoint.X - StartPoint.X, dy = EndPoint.Y - StartPoint.Y, dz = EndPoint.Z - StartPoint.Z;
                double ux = UpDirection == null ? 0 : UpDirection.X, uy = UpDirection == null ? 0 : UpDirection.Y, l = Math.Sqrt(ux * ux + uy * uy);
                double length = l < 1e-9 ? Math.Sqrt(dx * dx + dy * dy + dz * dz) : Math.Abs(dx * uy - dy * ux) / l;
                return new DimensionValue(length, Attributes == null ? null : Attributes.Format);
            }
        }

        protected override void CopyParts() { StartPoint = Dup(StartPoint); EndPoint = Dup(EndPoint); UpDirection = UpDirection == null ? null : new Vector(UpDirection); }
    }

    public class StraightDimensionSet : DrawingObject
    {
        internal StraightDimensionSetAttributes attributes;
        internal StraightDimensionSet(View view, StraightDimensionSetAttributes attributes) { this.view = view; this.attributes = attributes; }

        /// <summary>The dimensions of this set that are in its view.</summary>
        public DrawingObjectEnumerator GetObjects()
        {
            var v = view == null ? null : view.Record as View;
            var dims = v == null || Id == 0 ? new List<StraightDimension>() : v.Items.OfType<StraightDimension>().Where(d => d.setId == Id).ToList();
            return new DrawingObjectEnumerator(dims.Select(d => (DrawingObject)d.Copy()));
        }

        internal override void Removed()
        {
            var v = view == null ? null : view.Record as View;
            if (v == null) return;
            foreach (var d in v.Items.OfType<StraightDimension>().Where(d => d.setId == Id).ToList()) { v.Items.Remove(d); Records.Remove(d.Id); }
        }

        public class StraightDimensionSetAttributes : DimensionSetBaseAttributes
        {
            internal readonly ModelObject modelObject;
            public StraightDimensionSetAttributes(ModelObject modelObject) { this.modelObject = modelObject; }

            public DimensionFormatAttributes Format { get; set; } = new DimensionFormatAttributes(DimensionValuePrecisions.OnePerOne, default(DimensionValueFormats), DimensionValueUnits.Automatic);
            public PlacingAttributes Placing { get; set; } = new PlacingAttributes();

            /// <summary>Reads "&lt;name&gt;.dim" (see the file comment), e.g. "Format.Precision OnePerTen".</summary>
            public bool LoadAttributes(string attributesFile)
            {
                var lines = AttributeFiles.Read(attributesFile, ".dim");
                if (lines == null) return false;
                foreach (var kv in lines) AttributeFiles.Set(this, kv.Key, kv.Value);
                return true;
            }
        }
    }

    public class StraightDimensionSetHandler
    {
        /// <summary>Inserts a set in the view with one StraightDimension per pair of consecutive points.</summary>
        public StraightDimensionSet CreateDimensionSet(View view, PointList pointList, Vector upDirection, double distance, StraightDimensionSet.StraightDimensionSetAttributes attributes)
        {
            if (view == null || pointList == null || pointList.Count < 2) return null;
            var set = new StraightDimensionSet(view, attributes);
            if (!set.Insert()) return null;
            for (int i = 0; i + 1 < pointList.Count; i++)
                new StraightDimension(view, pointList[i], pointList[i + 1], upDirection, distance, attributes) { setId = set.Id }.Insert();
            return set;
        }
    }

    // ---- attribute files (lookup rule and format: see the comment at the top of this file) ----

    internal static class AttributeFiles
    {
        static readonly string[] FolderOptions = { "XS_PROJECT", "XS_FIRM", "XS_SYSTEM" };

        /// <summary>The "Key value" lines of the first "&lt;name&gt;&lt;extension&gt;" found (any extension when none is
        /// given), or null when there is none.</summary>
        internal static List<KeyValuePair<string, string>> Read(string name, params string[] extensions)
        {
            if (!StandInHost.IsUp || string.IsNullOrWhiteSpace(name)) return null;
            try
            {
                foreach (var folder in Folders().Where(Directory.Exists))
                {
                    var file = extensions.Length == 0
                        ? Directory.GetFiles(folder, name + ".*").OrderBy(f => f, StringComparer.Ordinal).FirstOrDefault()
                        : extensions.Select(e => Path.Combine(folder, name + e)).FirstOrDefault(File.Exists);
                    if (file != null) return Parse(File.ReadAllLines(file));
                }
            }
            catch (Exception e) when (e is IOException || e is ArgumentException || e is UnauthorizedAccessException || e is NotSupportedException) { }
            return null;
        }

        static IEnumerable<string> Folders()
        {
            if (!string.IsNullOrEmpty(StandInHost.ModelPath)) yield return Path.Combine(StandInHost.ModelPath, "attributes");
            if (!string.IsNullOrEmpty(StandInHost.ModelPath)) yield return Path.Combine(StandInHost.ModelPath, "modeling", "macros");
            string folders;
            foreach (var option in FolderOptions)
                if (StandInHost.Options != null && StandInHost.Options.TryGetValue(option, out folders) && folders != null)
                    foreach (var folder in folders.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)) yield return folder.Trim();
        }

        static List<KeyValuePair<string, string>> Parse(IEnumerable<string> lines)
        {
            var result = new List<KeyValuePair<string, string>>();
            foreach (var raw in lines)
            {
                var line = raw.Trim();
                if (line.Length == 0 || line[0] == '#') continue;
                int gap = line.IndexOfAny(new[] { ' ', '\t' });
                result.Add(gap < 0 ? new KeyValuePair<string, string>(line, string.Empty) : new KeyValuePair<string, string>(line.Substring(0, gap), line.Substring(gap + 1).Trim()));
            }
            return result;
        }

        /// <summary>Sets the property at the dotted path; unknown paths and values that do not parse are ignored.</summary>
        internal static void Set(object target, string path, string value)
        {
            var names = path.Split('.');
            for (int i = 0; target != null && i < names.Length; i++)
            {
                var property = target.GetType().GetProperty(names[i], BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                if (property == null) return;
                if (i < names.Length - 1) { target = property.GetValue(target); continue; }
                if (!property.CanWrite || property.GetSetMethod() == null) return;
                try
                {
                    var t = property.PropertyType;
                    object v = t == typeof(string) ? value : t.IsEnum ? Enum.Parse(t, value, true) : Convert.ChangeType(value, t, CultureInfo.InvariantCulture);
                    property.SetValue(target, v);
                }
                catch (Exception e) when (e is FormatException || e is ArgumentException || e is InvalidCastException || e is OverflowException) { }
            }
        }
    }
}
