/*
 * Exercises the program's four buttons against scenes built by Scene and by Plan, a drawing with a
 * second view that shows a second part. The tests check which parts, views, drawings or rebars
 * each button processes, which earlier results it deletes, how made objects are tagged with part
 * and rebar ids, what state is restored afterwards and which message appears when input is
 * missing. A typical test opens a window through SymbolForm, builds the model, selects something,
 * presses a button and reads symbols back from a view or the whole sheet. xUnit creates a new
 * instance for each test, so Dispose closes the forms after every one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tekla.Structures;
using Tekla.Structures.Drawing;
using Tekla.Structures.Geometry3d;
using Xunit;
using ModelPart = Tekla.Structures.Model.Part;
using DrawingPart = Tekla.Structures.Drawing.Part;
using View = Tekla.Structures.Drawing.View;
using Line = Tekla.Structures.Drawing.Line;

namespace CS_Draw_Rebar_Symbols_DR002.Tests
{
    // Issue 5, jobs 1-4, 11, 13, 14: what each button processes, what it deletes first, how it tags, commits and
    // restores, and its error messages. Symbols by class (classes 1 and 2: the single rebar and the rebar group) are
    // the thing made.
    public class ScopeTests : IDisposable
    {
        /// <summary>
        /// Names of the integer user properties in which each made object stores the ids of its
        /// part and rebar; Prop reads them.
        /// </summary>
        const string PartId = "CS_DR002_PART_ID", RebarId = "CS_DR002_REBAR_ID";

        // Each test closes the window it opened.
        public void Dispose()
        {
            // The forms are copied with ToList before closing, since closing a form changes
            // Application.OpenForms while it is being enumerated.
            foreach (System.Windows.Forms.Form form in System.Windows.Forms.Application.OpenForms.Cast<System.Windows.Forms.Form>().ToList()) form.Close();
        }

        [Fact]
        public void SelectedPartsHaveTheirReinforcementProcessedInTheViewWhereTheyAreSelected()
        {
            MainForm form = SymbolForm();
            Plan p = Plan.Build();
            p.S.Select(p.First);

            Scene.Press(form, "Button1");

            // The plan view shows the same part, but the part was selected only in the section, so
            // the plan view must stay empty.
            Assert.Empty(Symbols(p.S.View));
            // Every symbol in the section carries the first part's id, which shows that the
            // unselected second part there was skipped.
            Assert.Equal(new[] { p.S.Part.Identifier.ID }, Symbols(p.Section).Select(s => Prop(s, PartId)).Distinct());
            Assert.Empty(Ui.Messages);
        }

        [Fact]
        public void SelectedViewsHaveAllTheirPartsProcessed()
        {
            MainForm form = SymbolForm();
            Plan p = Plan.Build();
            p.S.Select(p.Section);

            Scene.Press(form, "Button2");

            Assert.Empty(Symbols(p.S.View));
            // Both parts of the selected section are processed; sorting both sequences makes the
            // order of the ids irrelevant.
            Assert.Equal(new[] { p.S.Part.Identifier.ID, p.SecondPart.Identifier.ID }.OrderBy(i => i),
                Symbols(p.Section).Select(s => Prop(s, PartId)).Distinct().OrderBy(i => i));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void SelectedDrawingsAreOpenedInTurnAndTheDrawingThatWasOpenIsOpenAgain(bool drawingOpen)
        {
            MainForm form = SymbolForm();
            Scene a = Scene.Build(), b = Scene.Build(), c = Scene.Build();
            // Drawing a is not selected, so whether it gets symbols depends only on whether it is
            // the open drawing when the button is pressed.
            DrawingHandler.SelectedDrawings.AddRange(new[] { b.Drawing, c.Drawing });
            if (drawingOpen) a.Handler.SetActiveDrawing(a.Drawing, true);
            else a.Handler.CloseActiveDrawing(false);

            Scene.Press(form, "Button3");

            Assert.NotEmpty(b.All<Symbol>());
            Assert.NotEmpty(c.All<Symbol>());
            // The open drawing is processed along with the selected ones; a closed a gets nothing.
            Assert.Equal(drawingOpen, a.All<Symbol>().Any());
            Drawing active = a.Handler.GetActiveDrawing();
            // After the run, the drawing that was open is active again, and when none was open
            // none is active.
            if (drawingOpen) Assert.True(a.Drawing.IsSameDatabaseObject(active));
            else Assert.Null(active);
            Assert.Empty(Ui.Messages);
        }

        [Fact]
        public void SelectedRebarsAreProcessedOnlyInTheViewWhereTheyAreSelected()
        {
            MainForm form = SymbolForm();
            Plan p = Plan.Build();
            p.S.Select(p.Section.GetAllObjects(typeof(ReinforcementSingle)).Cast<ReinforcementSingle>().First());

            Scene.Press(form, "Button4");

            Assert.Empty(Symbols(p.S.View));
            // Only the selected single rebar's id appears, so the group and other reinforcement in
            // the section are left alone.
            Assert.Equal(new[] { p.S.Single.Identifier.ID }, Symbols(p.Section).Select(s => Prop(s, RebarId)).Distinct());
        }

        [Theory]
        [InlineData("Button1", "40360")]
        [InlineData("Button2", "40319")]
        [InlineData("Button3", "40429")]
        [InlineData("Button4", "11_TEXT10")]
        public void WithNothingSelectedTheButtonSaysSoAndMakesNothing(string button, string text)
        {
            MainForm form = SymbolForm();
            Scene scene = Scene.Build();
            // Button3 also processes the open drawing, so that drawing is closed to leave it
            // nothing to work on.
            if (button == "Button3") scene.Handler.CloseActiveDrawing(false);

            Scene.Press(form, button);

            // Exactly one message is expected, and it is the one for this button.
            Assert.Equal(new[] { Said(form, text) }, Ui.Messages);
            Assert.Empty(scene.All<Symbol>());
        }

        [Fact]
        public void RunningTwiceLeavesOneSet()
        {
            MainForm form = SymbolForm();
            Scene scene = Scene.Build();
            scene.Select(scene.DrawingPart);

            Scene.Press(form, "Button1");
            // Made counts every object on the sheet other than views and model objects; the second
            // run must delete and remake its output, so the count stays the same and is not zero.
            int made = Made(scene.Drawing).Length;
            Scene.Press(form, "Button1");

            Assert.NotEqual(0, made);
            Assert.Equal(made, Made(scene.Drawing).Length);
        }

        // What the program made before is deleted in the button's scope only (nothing is made by the second run).
        [Theory]
        [InlineData("Button1")]
        [InlineData("Button2")]
        [InlineData("Button3")]
        [InlineData("Button4")]
        public void EarlierResultsAreDeletedInTheButtonsScope(string button)
        {
            MainForm form = SymbolForm();
            Scene other = Scene.Build();
            Plan p = Plan.Build();
            DrawingHandler.SelectedDrawings.Add(other.Drawing);
            // The first press of Button3 covers the selected other drawing and the open drawing of
            // the plan, filling every view; clearing the selection keeps other out of later
            // presses.
            Scene.Press(form, "Button3");
            DrawingHandler.SelectedDrawings.Clear();
            // Switching ImageListComboBox1 from index 1 to 0 goes with the second press making
            // nothing, so any change in the counts comes from deletion only.
            Scene.SetControl(form, "ImageListComboBox1", 0);

            // Gone marks the symbols inside the scope of the pressed button, which must all
            // disappear.
            Func<Symbol, bool> gone;
            switch (button)
            {
                case "Button1":
                    p.S.Select(p.First);
                    gone = s => InSection(p, s) && Prop(s, PartId) == p.S.Part.Identifier.ID;
                    break;
                case "Button2":
                    p.S.Select(p.Section);
                    gone = s => InSection(p, s);
                    break;
                case "Button4":
                    p.S.Select(p.Section.GetAllObjects(typeof(ReinforcementSingle)).Cast<ReinforcementSingle>().First());
                    gone = s => InSection(p, s) && Prop(s, RebarId) == p.S.Single.Identifier.ID;
                    break;
                default:
                    // Button3 covers both views of the open drawing but not other, which is no
                    // longer selected.
                    gone = s => InSection(p, s) || p.S.View.IsSameDatabaseObject(s.GetView());
                    break;
            }
            Symbol[] before = p.S.All<Symbol>().Concat(other.All<Symbol>()).ToArray();

            Scene.Press(form, button);

            Symbol[] after = p.S.All<Symbol>().Concat(other.All<Symbol>()).ToArray();
            // Requiring symbols both inside and outside the scope beforehand means the test cannot
            // pass with nothing to delete or nothing to keep.
            Assert.Contains(before, s => gone(s));
            Assert.Contains(before, s => !gone(s));
            // Afterwards exactly the out-of-scope symbols remain: the count equals theirs and no
            // in-scope symbol is left.
            Assert.Equal(before.Count(s => !gone(s)), after.Length);
            Assert.DoesNotContain(after, s => gone(s));
        }

        // Each delete option deletes the tagged objects of its kinds (untagged ones stay).
        [Theory]
        [InlineData("ComboBox63", new[] { typeof(Symbol) })]
        [InlineData("ComboBox61", new[] { typeof(StraightDimension), typeof(Plugin) })]
        [InlineData("ComboBox62", new[] { typeof(Line) })]
        [InlineData("ComboBox86", new[] { typeof(Plugin) })]
        [InlineData("ComboBox64", new[] { typeof(Mark) })]
        public void EachDeleteOptionDeletesTheTaggedObjectsOfItsKind(string option, Type[] deleted)
        {
            MainForm form = Ui.NewForm();
            form.Show();
            // The exact symbol count at the end of this test holds only if the press makes no
            // symbols, so the press can only delete.
            DeleteOnly(form, option);
            Scene scene = Scene.Build();
            Point a = new Point(0, 0, 0), b = new Point(1000, 0, 0);
            var made = new DrawingObject[]
            {
                new Symbol(scene.View, a, new SymbolInfo("xsteel", 1), null), new StraightDimension(scene.View, a, b, new Vector(0, 1, 0), 100, null),
                new Plugin(scene.View, "M038"), new Line(scene.View, a, b), new Mark(scene.Find<ReinforcementSingle>())
            };
            foreach (DrawingObject o in made)
            {
                o.Insert();
                // All five objects get the program's tag, so only the selected option decides
                // which of them go.
                o.SetUserProperty(RebarSymbolsDrawer.DrawRebarSymbolsMacro, RebarSymbolsDrawer.CreatedByTag);
            }
            // This symbol has no tag and must survive every option; together with the tagged
            // symbol it makes two symbols before the press.
            new Symbol(scene.View, a, new SymbolInfo("xsteel", 1), null).Insert();
            scene.Select(scene.View);

            Scene.Press(form, "Button2");

            foreach (DrawingObject o in made)
                Assert.Equal(!deleted.Contains(o.GetType()), scene.View.GetAllObjects(o.GetType()).Cast<DrawingObject>().Any(x => x.IsSameDatabaseObject(o)));
            // The tagged symbol goes only for ComboBox63, which leaves 2 - 1 = 1 symbol; every
            // other option leaves 2.
            Assert.Equal(2 - (deleted.Contains(typeof(Symbol)) ? 1 : 0), scene.All<Symbol>().Length);
        }

        // "Delete existing marks" deletes the marks of the selected reinforcement; the other buttons have none.
        [Theory]
        [InlineData("Button1")]
        [InlineData("Button2")]
        [InlineData("Button3")]
        [InlineData("Button4")]
        public void DeleteExistingMarksDeletesTheMarksOfTheSelectedReinforcement(string button)
        {
            MainForm form = Ui.NewForm();
            form.Show();
            // Index 0 turns the option on, the same value DeleteOnly gives the chosen option.
            Scene.SetControl(form, "ComboBox126", 0);
            Scene scene = Scene.Build();
            var single = new Mark(scene.Find<ReinforcementSingle>());
            var group = new Mark(scene.Find<ReinforcementGroup>());
            single.Insert();
            group.Insert();
            // Button3 needs no selection because it works on the open drawing.
            if (button == "Button1") scene.Select(scene.DrawingPart);
            if (button == "Button2") scene.Select(scene.View);
            if (button == "Button4") scene.Select(scene.Find<ReinforcementSingle>());

            Scene.Press(form, button);

            Mark[] marks = scene.All<Mark>();
            // Only Button4, with the single rebar selected, removes that rebar's mark; the group
            // is never selected, so its mark stays under every button.
            Assert.Equal(button != "Button4", marks.Any(m => m.IsSameDatabaseObject(single)));
            Assert.Contains(marks, m => m.IsSameDatabaseObject(group));
            Assert.Empty(Ui.Messages);
        }

        [Fact]
        public void EverythingMadeIsTaggedTheDrawingCommittedAndPlaneAndSelectionRestored()
        {
            MainForm form = SymbolForm();
            // Null matches none of the names, so every delete option is off and every object on
            // the sheet afterwards is newly made.
            DeleteOnly(form, null);
            Scene scene = Scene.Build();
            var planes = new Tekla.Structures.Model.Model().GetWorkPlaneHandler();
            // A work plane that is not the global one is set before the press, and Assert.Same
            // later requires this very instance to be current again.
            var plane = new Tekla.Structures.Model.TransformationPlane(new Point(500, 200, 0), new Vector(0, 1, 0), new Vector(-1, 0, 0));
            planes.SetCurrentTransformationPlane(plane);
            scene.Select(scene.DrawingPart);
            // The commit count is recorded before the press, so an increase afterwards shows that
            // the program committed the drawing.
            int commits = scene.Drawing.CommitCount;

            Scene.Press(form, "Button1");

            DrawingObject[] made = Made(scene.Drawing);
            Assert.Contains(made, o => o is Symbol);
            foreach (DrawingObject o in made)
            {
                string tag = null;
                o.GetUserProperty(RebarSymbolsDrawer.DrawRebarSymbolsMacro, ref tag);
                Assert.Equal(RebarSymbolsDrawer.CreatedByTag, tag);
                Assert.Equal(scene.Part.Identifier.ID, Prop(o, PartId));
                // Each made object names the scene's part and either the class-1 single rebar or
                // the class-2 group, matching the classes "1 2" that SymbolForm sets.
                Assert.Contains(Prop(o, RebarId), new[] { scene.Single.Identifier.ID, scene.Group.Identifier.ID });
            }
            Assert.True(scene.Drawing.CommitCount > commits);
            Assert.Same(plane, planes.GetCurrentTransformationPlane());
            DrawingObject[] selected = scene.Handler.GetDrawingObjectSelector().GetSelected().Cast<DrawingObject>().ToArray();
            // The selection must be back to exactly the one part selected before the press.
            Assert.True(selected.Length == 1 && selected[0].IsSameDatabaseObject(scene.DrawingPart));
        }

        // Only GA, cast unit and multi drawings are worked on.
        [Theory]
        [InlineData("cast unit", null)]
        [InlineData("multi", null)]
        [InlineData("plain", "You_have_to_select_a_drawing_view")]
        [InlineData("none", "49743")]
        public void OnlyAnOpenDrawingOfAKnownKindIsWorkedOn(string kind, string message)
        {
            MainForm form = SymbolForm();
            // For "none" a GA drawing is built and then closed, so there is no open drawing when
            // the button is pressed.
            Scene scene = Scene.Build(kind == "cast unit" ? new CastUnitDrawing() : kind == "multi" ? new MultiDrawing() : kind == "plain" ? new Drawing() : null);
            scene.Select(scene.DrawingPart);
            if (kind == "none") scene.Handler.CloseActiveDrawing(false);

            Scene.Press(form, "Button1");

            if (message == null) Assert.NotEmpty(scene.All<Symbol>());
            else
            {
                // Contains is used rather than an exact list, so other messages may appear
                // alongside the expected one.
                Assert.Contains(Said(form, message), Ui.Messages);
                Assert.Empty(scene.All<Symbol>());
            }
        }

        [Fact]
        public void WhenTheHostGoesAwayBetweenClicksTheButtonSaysItIsNotConnected()
        {
            MainForm form = SymbolForm();
            Scene scene = Scene.Build();
            scene.Select(scene.DrawingPart);
            Scene.Press(form, "Button1");
            try
            {
                // The flag is set back in finally, so later tests see the host up even when the
                // press throws.
                StandInHost.IsUp = false;
                Scene.Press(form, "Button1");
            }
            finally
            {
                StandInHost.IsUp = true;
            }

            // The first press, made while the host was up, adds no message, so this is the only
            // one expected.
            Assert.Equal(new[] { form.GetText(StringTable.GetString(33495)) }, Ui.Messages);
        }

        // ---- helpers ----

        // A fresh window set to make symbols by class for classes 1 and 2.
        static MainForm SymbolForm()
        {
            MainForm form = Ui.NewForm();
            form.Show();
            // Index 1 with the class list "1 2" makes symbols by class for classes 1 and 2.
            Scene.SetControl(form, "ImageListComboBox1", 1);
            Scene.SetControl(form, "TextBox1", "1 2");
            Scene.SetControl(form, "ComboBox3", 0);
            Scene.SetControl(form, "ComboBox4", 7);
            Scene.SetControl(form, "TextBox2", "5");
            return form;
        }

        // Sets every delete option to "no" except the one named.
        static void DeleteOnly(MainForm form, string option)
        {
            foreach (string combo in new[] { "ComboBox61", "ComboBox62", "ComboBox63", "ComboBox64", "ComboBox86", "ComboBox126" })
                Scene.SetControl(form, combo, combo == option ? 0 : 1);
        }

        // The scene plus a second view (Section) of its drawing that shows the scene's part (First) and a second part
        // with one class-1 bar (Second).
        class Plan
        {
            public Scene S;
            public View Section;
            public DrawingPart First, Second;
            public ModelPart SecondPart;

            /// <summary>
            /// The second part lies at y = 3000 to 5000 with a straight class-1 bar at y = 3100.
            /// The section's box reaches y = 5100 and shows both parts, while the scene's view ends
            /// at y = 2100.
            /// </summary>
            public static Plan Build()
            {
                var p = new Plan { S = Scene.Build() };
                p.SecondPart = new ModelPart();
                p.SecondPart.SetBox(new Point(0, 3000, 0), new Point(3000, 5000, 200));
                p.SecondPart.Insert();
                var bar = new Tekla.Structures.Model.SingleRebar { Size = "12", Class = 1, Father = p.SecondPart };
                var geometry = new Tekla.Structures.Model.RebarGeometry { Diameter = 12 };
                geometry.Shape.Points = new System.Collections.ArrayList { new Point(50, 3100, 170), new Point(2950, 3100, 170) };
                bar.AddBar(geometry);
                bar.Insert();
                p.Section = new View(p.S.Drawing, new CoordinateSystem(new Point(0, 0, 0), new Vector(1, 0, 0), new Vector(0, 1, 0)),
                    new AABB(new Point(-100, -100, -100), new Point(3100, 5100, 300)), 20);
                p.Section.Insert();
                p.First = (DrawingPart)p.Section.Show(p.S.Part);
                p.Second = (DrawingPart)p.Section.Show(p.SecondPart);
                return p;
            }
        }

        static bool InSection(Plan p, DrawingObject o) { return p.Section.IsSameDatabaseObject(o.GetView()); }

        static Symbol[] Symbols(View view) { return view.GetAllObjects(typeof(Symbol)).Cast<Symbol>().ToArray(); }

        // The drawing objects the program can make (everything on the sheet but views, parts and reinforcement).
        static DrawingObject[] Made(Drawing drawing)
        {
            // Drawing parts and reinforcement are model objects, so this filter keeps only what
            // the program itself draws, such as symbols, marks, lines, dimensions and plugins.
            return drawing.GetSheet().GetAllObjects(typeof(DrawingObject)).Cast<DrawingObject>()
                .Where(o => !(o is View) && !(o is Tekla.Structures.Drawing.ModelObject)).ToArray();
        }

        // The message text for a string-table id or a text key, as the window shows it.
        static string Said(MainForm form, string key)
        {
            int id;
            // A key that parses as an integer, such as "40360", is looked up in the string table;
            // any other key, such as "11_TEXT10", is passed to GetText as it stands.
            return form.GetText(int.TryParse(key, out id) ? StringTable.GetString(id) : key);
        }

        static int Prop(DrawingObject o, string name)
        {
            // -1 stays when GetUserProperty does not set the value, so an object without the
            // property returns -1.
            int value = -1;
            o.GetUserProperty(name, ref value);
            return value;
        }
    }
}
