// Stand-in for Tekla Structures (Tekla.Structures.Model, .Model.Operations), written from this program's calls.
// One model per process, held in memory and seen by every `new Model()`. Objects keep global coordinates;
// every coordinate handed out or taken in is expressed in the current work plane.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Tekla.Structures.Geometry3d;

namespace Tekla.Structures.Model
{
    // The model of the process: inserted objects, the current work plane and the registered events.
    internal static class ModelStore
    {
        internal static readonly List<ModelObject> Objects = new List<ModelObject>();
        internal static TransformationPlane Plane = new TransformationPlane();
        private static int lastId;

        internal static void Insert(ModelObject o) { o.Identifier = new Identifier(++lastId); Objects.Add(o); }

        internal static void Reset()
        {
            Objects.Clear();
            Plane = new TransformationPlane();
            lastId = 0;
            Events.Registered.Clear();
        }

        internal static Point ToCurrent(Point global) { return Plane.TransformationMatrixToLocal.Transform(global); }
        internal static Point ToGlobal(Point local) { return Plane.TransformationMatrixToGlobal.Transform(local); }
    }

    public class Model
    {
        public ModelObject SelectModelObject(Identifier id)
        {
            return ModelStore.Objects.Find(o => o.Identifier == id);
        }

        public ModelInfo GetInfo() { return new ModelInfo { ModelPath = StandInHost.ModelPath }; }

        public WorkPlaneHandler GetWorkPlaneHandler() { return new WorkPlaneHandler(); }
    }

    public class ModelInfo
    {
        public string ModelPath { get; set; }
    }

    public abstract class ModelObject
    {
        // 0 until Insert().
        public Identifier Identifier { get; internal set; } = new Identifier(0);

        // Test hook: the values GetReportProperty reads.
        public readonly Dictionary<string, string> ReportProperties = new Dictionary<string, string>();

        public bool Insert()
        {
            if (ModelStore.Objects.Contains(this)) return false;
            ModelStore.Insert(this);
            return true;
        }

        public bool Modify() { return ModelStore.Objects.Contains(this); }
        public bool Delete() { return ModelStore.Objects.Remove(this); }
        public bool Select() { return ModelStore.Objects.Contains(this); }

        public bool GetReportProperty(string name, ref string value)
        {
            string found;
            if (!ReportProperties.TryGetValue(name, out found)) return false;
            value = found;
            return true;
        }
    }

    public class ModelObjectEnumerator
    {
        private readonly List<ModelObject> items;
        private int index = -1;

        internal ModelObjectEnumerator(List<ModelObject> items) { this.items = items; }

        public ModelObject Current { get { return index >= 0 && index < items.Count ? items[index] : null; } }
        public bool MoveNext() { if (index < items.Count) index++; return index < items.Count; }
    }

    public class Part : ModelObject
    {
        // The box: corners in the plane that was current when SetBox was called.
        private TransformationPlane boxPlane = new TransformationPlane();
        private Point boxMin = new Point(), boxMax = new Point();

        // Test hook: the part is the box min..max, edges along the axes of the current work plane.
        public void SetBox(Point min, Point max)
        {
            boxPlane = ModelStore.Plane;
            boxMin = new Point(min);
            boxMax = new Point(max);
        }

        public Solid GetSolid() { return new Solid(boxPlane, boxMin, boxMax, ModelStore.Plane); }

        // The inserted reinforcements whose Father is this part (members of rebar sets included, the sets not).
        public ModelObjectEnumerator GetReinforcements()
        {
            return new ModelObjectEnumerator(ModelStore.Objects.FindAll(o =>
            {
                Reinforcement r = o as Reinforcement;
                return r != null && r.Father != null && Identifier.ID != 0 && r.Father.Identifier == Identifier;
            }));
        }
    }

    // The solid of a box part, in the work plane current at GetSolid().
    public class Solid
    {
        private readonly TransformationPlane box, plane;
        private readonly Point min, max;

        internal Solid(TransformationPlane box, Point min, Point max, TransformationPlane plane)
        {
            this.box = box; this.min = min; this.max = max; this.plane = plane;
        }

        public Point MinimumPoint { get { return Bounds(true); } }
        public Point MaximumPoint { get { return Bounds(false); } }

        // Where the segment from p1 to p2 crosses the surface of the box, ordered from p1 towards p2 (the program
        // reaches past the solid, 10 beyond its edge, to find the edge a point inside faces).
        public ArrayList Intersect(Point p1, Point p2)
        {
            ArrayList result = new ArrayList();
            double[] a = Coords(ToBox(p1)), d = Coords(ToBox(p2) - ToBox(p1)), lo = Coords(min), hi = Coords(max);
            double tMin = double.NegativeInfinity, tMax = double.PositiveInfinity;
            if (d[0] == 0 && d[1] == 0 && d[2] == 0) return result;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(d[i]) < 1e-12)
                {
                    if (a[i] < lo[i] - 1e-9 || a[i] > hi[i] + 1e-9) return result;
                    continue;
                }
                double t1 = (lo[i] - a[i]) / d[i], t2 = (hi[i] - a[i]) / d[i];
                tMin = Math.Max(tMin, Math.Min(t1, t2));
                tMax = Math.Min(tMax, Math.Max(t1, t2));
            }
            if (tMin > tMax + 1e-12) return result;
            if (tMin >= -1e-12 && tMin <= 1 + 1e-12) result.Add(FromBox(tMin, a, d));
            if (tMax - tMin > 1e-12 && tMax >= -1e-12 && tMax <= 1 + 1e-12) result.Add(FromBox(tMax, a, d));
            return result;
        }

        private Point ToBox(Point p) { return box.TransformationMatrixToLocal.Transform(plane.TransformationMatrixToGlobal.Transform(p)); }

        private Point FromBox(double t, double[] a, double[] d)
        {
            Point q = new Point(a[0] + t * d[0], a[1] + t * d[1], a[2] + t * d[2]);
            return plane.TransformationMatrixToLocal.Transform(box.TransformationMatrixToGlobal.Transform(q));
        }

        // Axis aligned bounds of the 8 corners in the solid's plane.
        private Point Bounds(bool lower)
        {
            Point result = null;
            for (int i = 0; i < 8; i++)
            {
                Point corner = new Point((i & 1) == 0 ? min.X : max.X, (i & 2) == 0 ? min.Y : max.Y, (i & 4) == 0 ? min.Z : max.Z);
                Point p = plane.TransformationMatrixToLocal.Transform(box.TransformationMatrixToGlobal.Transform(corner));
                if (result == null) { result = p; continue; }
                result.X = lower ? Math.Min(result.X, p.X) : Math.Max(result.X, p.X);
                result.Y = lower ? Math.Min(result.Y, p.Y) : Math.Max(result.Y, p.Y);
                result.Z = lower ? Math.Min(result.Z, p.Z) : Math.Max(result.Z, p.Z);
            }
            return result;
        }

        private static double[] Coords(Point p) { return new[] { p.X, p.Y, p.Z }; }
    }

    public abstract class Reinforcement : ModelObject
    {
        // Bars in global coordinates: [0] with hooks, [1] without hooks.
        private readonly List<RebarGeometry[]> bars = new List<RebarGeometry[]>();

        public int Class { get; set; }
        public ModelObject Father { get; set; }

        // Test hook: one bar, coordinates in the current work plane; withoutHooks null = the same as withHooks.
        public void AddBar(RebarGeometry withHooks, RebarGeometry withoutHooks = null)
        {
            Matrix m = ModelStore.Plane.TransformationMatrixToGlobal;
            bars.Add(new[] { withHooks.Transformed(m), (withoutHooks ?? withHooks).Transformed(m) });
        }

        // Copies of the bars in the current work plane.
        public ArrayList GetRebarGeometries(bool withHooks)
        {
            Matrix m = ModelStore.Plane.TransformationMatrixToLocal;
            ArrayList result = new ArrayList();
            foreach (RebarGeometry[] bar in bars) result.Add(bar[withHooks ? 0 : 1].Transformed(m));
            return result;
        }

        internal int BarCount { get { return bars.Count; } }
    }

    public class SingleRebar : Reinforcement
    {
        public string Size { get; set; }
        public RebarHookData StartHook { get; set; } = new RebarHookData();
        public RebarHookData EndHook { get; set; } = new RebarHookData();

        // Test hook: the rebar set this rebar belongs to (null: none).
        public RebarSet Set { get; set; }

        public RebarSet GetRebarSet() { return Set; }
    }

    public class RebarGroup : Reinforcement
    {
        private Point start = new Point(), end = new Point();

        public string Size { get; set; }
        public RebarHookData StartHook { get; set; } = new RebarHookData();
        public RebarHookData EndHook { get; set; } = new RebarHookData();
        public Point StartPoint { get { return ModelStore.ToCurrent(start); } set { start = ModelStore.ToGlobal(value); } }
        public Point EndPoint { get { return ModelStore.ToCurrent(end); } set { end = ModelStore.ToGlobal(value); } }

        public int GetNumberOfRebars() { return BarCount; }
    }

    public class RebarMesh : Reinforcement
    {
        private Point start = new Point(), end = new Point();

        public string LongitudinalSize { get; set; }
        public string CrossSize { get; set; }
        public RebarHookData StartHook { get; set; } = new RebarHookData();
        public RebarHookData EndHook { get; set; } = new RebarHookData();
        public Point StartPoint { get { return ModelStore.ToCurrent(start); } set { start = ModelStore.ToGlobal(value); } }
        public Point EndPoint { get { return ModelStore.ToCurrent(end); } set { end = ModelStore.ToGlobal(value); } }
    }

    public class RebarStrand : Reinforcement
    {
        public string Size { get; set; }
    }

    public class CircleRebarGroup : Reinforcement
    {
        public enum CircleRebarGroupStirrupTypeEnum { STIRRUP_TYPE_SPIRAL, STIRRUP_TYPE_POLYGONAL }

        public RebarHookData StartHook { get; set; } = new RebarHookData();
        public RebarHookData EndHook { get; set; } = new RebarHookData();
        public CircleRebarGroupStirrupTypeEnum StirrupType { get; set; }
        public ArrayList Spacings { get; set; } = new ArrayList();
        public ArrayList RadiusValues { get; set; } = new ArrayList();
        public double StartPointOffsetValue { get; set; }
        public double EndPointOffsetValue { get; set; }
    }

    // A rebar set is not a Reinforcement; its rebars are the inserted SingleRebars whose Set is this set.
    public class RebarSet : ModelObject
    {
        public ModelObjectEnumerator GetReinforcements()
        {
            return new ModelObjectEnumerator(ModelStore.Objects.FindAll(o =>
            {
                SingleRebar r = o as SingleRebar;
                return r != null && r.Set == this;
            }));
        }
    }

    public class RebarGeometry
    {
        public PolyLine Shape { get; set; } = new PolyLine();
        public double Diameter { get; set; }
        public ArrayList BendingRadiuses { get; set; } = new ArrayList();

        internal RebarGeometry Transformed(Matrix m)
        {
            RebarGeometry copy = new RebarGeometry { Diameter = Diameter, BendingRadiuses = new ArrayList(BendingRadiuses) };
            foreach (Point p in Shape.Points) copy.Shape.Points.Add(m.Transform(p));
            return copy;
        }
    }

    public class RebarHookData
    {
        // CUSTOM_HOOK: a test hook for "has a hook"; its form is given by Angle and Radius.
        public enum RebarHookShapeEnum { NO_HOOK, CUSTOM_HOOK }

        public RebarHookShapeEnum Shape { get; set; }
        public double Angle { get; set; }
        public double Radius { get; set; }
    }

    // A plane given in global coordinates; the matrices carry points between global and the plane.
    public class TransformationPlane
    {
        public Matrix TransformationMatrixToLocal { get; private set; }
        public Matrix TransformationMatrixToGlobal { get; private set; }

        public TransformationPlane() : this(new CoordinateSystem()) { }
        public TransformationPlane(Point origin, Vector axisX, Vector axisY) : this(new CoordinateSystem(origin, axisX, axisY)) { }
        public TransformationPlane(CoordinateSystem cs)
        {
            TransformationMatrixToLocal = MatrixFactory.ToCoordinateSystem(cs);
            TransformationMatrixToGlobal = MatrixFactory.FromCoordinateSystem(cs);
        }
    }

    public class WorkPlaneHandler
    {
        public TransformationPlane GetCurrentTransformationPlane() { return ModelStore.Plane; }

        public bool SetCurrentTransformationPlane(TransformationPlane plane)
        {
            ModelStore.Plane = plane;
            return true;
        }
    }

    public class Events
    {
        internal static readonly List<Events> Registered = new List<Events>();

        public delegate void TeklaStructuresExitDelegate();

        public event TeklaStructuresExitDelegate TeklaStructuresExit;

        public void Register() { if (!Registered.Contains(this)) Registered.Add(this); }
        public void UnRegister() { Registered.Remove(this); }

        internal static void RaiseExit()
        {
            foreach (Events e in Registered.ToArray())
            {
                TeklaStructuresExitDelegate handler = e.TeklaStructuresExit;
                if (handler != null) handler();
            }
        }
    }
}

namespace Tekla.Structures.Model.Operations
{
    public static class Operation
    {
        // Records the call in StandInHost.RunMacros and runs StandInHost.MacroAnswers[file name] if given.
        // A relative name is looked up under <XS_MACRO_DIRECTORY>/modeling (each ';' entry), so "../drawings/x.cs"
        // finds <XS_MACRO_DIRECTORY>/drawings/x.cs. True when the macro file was found.
        public static bool RunMacro(string fileName)
        {
            string name = fileName.Replace('\\', '/');
            string text = null;
            string folders = string.Empty;
            TeklaStructuresSettings.GetAdvancedOption("XS_MACRO_DIRECTORY", ref folders);
            List<string> candidates = new List<string>();
            if (Path.IsPathRooted(name)) candidates.Add(name);
            else foreach (string folder in folders.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                candidates.Add(Path.GetFullPath(Path.Combine(folder.Replace('\\', '/'), "modeling", name)));
            foreach (string path in candidates)
                if (text == null && File.Exists(path)) text = File.ReadAllText(path);

            StandInHost.RunMacros.Add(new KeyValuePair<string, string>(fileName, text));
            Action answer;
            if (StandInHost.MacroAnswers.TryGetValue(Path.GetFileName(name), out answer)) answer();
            return text != null;
        }
    }
}
