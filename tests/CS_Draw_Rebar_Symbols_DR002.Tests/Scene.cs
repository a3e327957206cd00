/*
 * Builds a test model and drawing: one box part carrying a single rebar, a two-bar rebar group, a
 * bar that belongs to a rebar set, a two-bar mesh and a strand, with classes 1 to 5 in that order.
 * It then inserts a drawing, adds one view, shows the part in it and makes the drawing active.
 * Build must run first, because All, Select, Find and AddCustomizedMesh all read the drawing, view
 * and handler it fills in. The static SetControl and Press drive the window's controls by name.
 */
using System.Collections;
using System.Linq;
using System.Windows.Forms;
using Tekla.Structures.Drawing;
using Tekla.Structures.Geometry3d;
using Tekla.Structures.Model;
using ModelPart = Tekla.Structures.Model.Part;
using View = Tekla.Structures.Drawing.View;

namespace CS_Draw_Rebar_Symbols_DR002.Tests
{
    // A slab 3000 x 2000 x 200 with reinforcement of each kind, shown in a plan view (view coordinates = global)
    // of an active GA drawing.
    class Scene
    {
        public ModelPart Part;
        /// <summary>
        /// SetMember is the bar that belongs to Set, while Single stands alone; tests tell them
        /// apart by these fields and by class.
        /// </summary>
        public SingleRebar Single, SetMember;
        public RebarGroup Group;
        public RebarSet Set;
        public RebarMesh Mesh;
        public RebarStrand Strand;
        public Drawing Drawing;
        public View View;
        public Tekla.Structures.Drawing.Part DrawingPart;
        /// <summary>
        /// One handler per scene carries both the selection made by Select and the active drawing
        /// set at the end of Build.
        /// </summary>
        public readonly DrawingHandler Handler = new DrawingHandler();

        public static Scene Build(Drawing drawing = null)
        {
            var s = new Scene();
            s.Part = new ModelPart();
            s.Part.SetBox(new Point(0, 0, 0), new Point(3000, 2000, 200));
            s.Part.Insert();
            // The single bar is straight with two points, so AddBar gives it an empty list of
            // bending radii.
            s.Single = Bar(new SingleRebar { Size = "12" }, s.Part, 1, 12, new Point(50, 100, 170), new Point(2950, 100, 170));
            // The group's StartPoint and EndPoint span y = 300 to 500, the same span as its two
            // bar geometries at y = 300 and y = 500.
            s.Group = Bar(new RebarGroup { Size = "16", StartPoint = new Point(50, 300, 30), EndPoint = new Point(50, 500, 30) },
                s.Part, 2, 16, new Point(50, 300, 30), new Point(2950, 300, 30));
            AddBar(s.Group, 16, new Point(50, 500, 30), new Point(2950, 500, 30));
            // The set is inserted first so that the member created next can refer to it through
            // Set.
            s.Set = new RebarSet();
            s.Set.Insert();
            // A three-point bar runs along X at height 170 and then drops to 30 at x = 2900, so
            // AddBar gives it one bending radius of 2 × 10 = 20.
            s.SetMember = Bar(new SingleRebar { Size = "10", Set = s.Set }, s.Part, 3, 10,
                new Point(100, 800, 170), new Point(2900, 800, 170), new Point(2900, 800, 30));
            s.Mesh = Bar(new RebarMesh { LongitudinalSize = "8", CrossSize = "8", StartPoint = new Point(50, 1000, 100), EndPoint = new Point(2950, 1000, 100) },
                s.Part, 4, 8, new Point(50, 1000, 100), new Point(2950, 1000, 100));
            AddBar(s.Mesh, 8, new Point(50, 1200, 100), new Point(2950, 1200, 100));
            s.Strand = Bar(new RebarStrand { Size = "15.2" }, s.Part, 5, 15.2, new Point(50, 1500, 60), new Point(2950, 1500, 60));

            // A caller's drawing replaces the default GA drawing, but it is still inserted here.
            s.Drawing = drawing ?? new GADrawing();
            s.Drawing.Insert();
            s.View = new View(s.Drawing, new CoordinateSystem(new Point(0, 0, 0), new Vector(1, 0, 0), new Vector(0, 1, 0)),
                new AABB(new Point(-100, -100, -100), new Point(3100, 2100, 300)), 20);
            s.View.Insert();
            // The cast relies on Show returning the drawing part for a model part.
            s.DrawingPart = (Tekla.Structures.Drawing.Part)s.View.Show(s.Part);
            // The drawing is made active last, after its view and part exist, so the program finds
            // it as the open drawing.
            s.Handler.SetActiveDrawing(s.Drawing, true);
            return s;
        }

        /// <summary>
        /// Sets the class and father, adds one bar geometry, inserts the bar and returns the same
        /// object typed as T, so Build can store it in a typed field.
        /// </summary>
        static T Bar<T>(T bar, ModelPart father, int rebarClass, double diameter, params Point[] points) where T : Reinforcement
        {
            bar.Class = rebarClass;
            bar.Father = father;
            AddBar(bar, diameter, points);
            bar.Insert();
            return bar;
        }

        static void AddBar(Reinforcement bar, double diameter, params Point[] points)
        {
            var geometry = new Tekla.Structures.Model.RebarGeometry { Diameter = diameter };
            geometry.Shape.Points = new ArrayList(points);
            // A bar with n points has n - 2 inner corners, and each gets a radius of twice the
            // diameter: 3 points with diameter 10 give [20], and 2 points give an empty list. With
            // fewer than two points the count is negative and Enumerable.Repeat throws.
            geometry.BendingRadiuses = new ArrayList(Enumerable.Repeat(2.0 * diameter, points.Length - 2).ToList());
            bar.AddBar(geometry);
        }

        // A mesh of class 6, five longitudinal bars y = 1700..1900 (along X) and three crossing bars x = 1000..2000,
        // shown with both kinds customized: longitudinal at 1/4 across them, crossing at 3/4.
        public ReinforcementMesh AddCustomizedMesh(ReinforcementBase.ReinforcementRepresentationTypes representation)
        {
            var mesh = new RebarMesh { LongitudinalSize = "10", CrossSize = "10", StartPoint = new Point(50, 1700, 170), EndPoint = new Point(2950, 1700, 170), Class = 6, Father = Part };
            // The longitudinal bars lie at y = 1700, 1750, 1800, 1850 and 1900, and the crossing
            // bars at x = 1000, 1500 and 2000 run from y = 1600 to 2000.
            for (int i = 0; i < 5; i++) AddBar(mesh, 10, new Point(50, 1700 + 50 * i, 170), new Point(2950, 1700 + 50 * i, 170));
            for (int i = 0; i < 3; i++) AddBar(mesh, 10, new Point(1000 + 500 * i, 1600, 170), new Point(1000 + 500 * i, 2000, 170));
            mesh.Insert();
            // Show returns the drawing-side mesh; its attributes and custom positions are changed
            // in memory and written back by Modify.
            var shown = (ReinforcementMesh)View.Show(mesh);
            shown.Attributes.ReinforcementRepresentation = representation;
            shown.Attributes.MeshReinforcementVisibilityLongitudinal = shown.Attributes.MeshReinforcementVisibilityCrossing = ReinforcementBase.ReinforcementVisibilityTypes.Customized;
            shown.ReinforcementCustomPositionLongitudinal = 0.25;
            shown.ReinforcementCustomPositionCrossing = 0.75;
            shown.Modify();
            return shown;
        }

        public T[] All<T>() where T : DrawingObject
        {
            // Searches the whole sheet, so objects from every view of the drawing are counted.
            return Drawing.GetSheet().GetAllObjects(typeof(T)).Cast<T>().ToArray();
        }

        public void Select(params DrawingObject[] objects)
        {
            foreach (DrawingObject o in objects) Handler.GetDrawingObjectSelector().SelectObject(o);
        }

        public T Find<T>() where T : ReinforcementBase
        {
            // Looks only in View, and First throws when no object of type T is shown there.
            return View.GetAllObjects(typeof(T)).Cast<T>().First();
        }

        // The user sets a control and presses one of the window's buttons.
        public static void SetControl(MainForm form, string control, object value)
        {
            Control c = Ui.Get<Control>(form, control);
            // A ComboBox given an int is set by index; anything else, including a ComboBox given a
            // string, has its Text set through ToString, so a null value throws.
            if (c is ComboBox && value is int) ((ComboBox)c).SelectedIndex = (int)value;
            else c.Text = value.ToString();
        }

        public static void Press(MainForm form, string button)
        {
            Ui.Get<Button>(form, button).PerformClick();
        }
    }
}
