using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DoubleListBoxUserControl;
using Tekla.Structures;
using Tekla.Structures.Drawing;
using Tekla.Structures.Geometry3d;
using Xunit;

namespace CS_Draw_Rebar_Symbols_DR002.Tests
{
    // The marking plug-in, the dimension lines (panels 1-5) and the notes, each set up in the window as a user would,
    // run with "selected parts" (Button1) on the scene's slab and read back from the stand-in drawing.
    public class PluginDimensionNoteTests
    {
        // ---- helpers ----

        // Files of the host: each written to the model's macro folder (where the window lists them) and to the
        // model's attributes folder (where the host loads attribute files).
        static Action HostFiles(params string[] nameThenContent)
        {
            return () =>
            {
                // Both folders get every file, so a file is listed by the window and loadable by
                // the host at once.
                foreach (string folder in new[] { Path.Combine(StandInHost.ModelPath, "modeling", "macros"), Path.Combine(StandInHost.ModelPath, "attributes") })
                {
                    Directory.CreateDirectory(folder);
                    // Name and content come in pairs; an odd count makes nameThenContent[i + 1]
                    // throw.
                    for (int i = 0; i < nameThenContent.Length; i += 2)
                        File.WriteAllText(Path.Combine(folder, nameThenContent[i]), nameThenContent[i + 1]);
                }
            };
        }

        // The user picks mark elements (index in the left list) and presses Add, on the tab that holds the list.
        static void AddElements(MainForm form, string doubleListBox, params int[] elements)
        {
            var box = Ui.Get<DoubleListBox>(form, doubleListBox);
            // Each enclosing tab is selected on the way up, so the list sits on the shown page as
            // a user would see it.
            for (Control c = box; c.Parent != null; c = c.Parent)
                if (c is TabPage) ((TabControl)c.Parent).SelectedTab = (TabPage)c;
            foreach (int element in elements)
            {
                Ui.Get<ListBox>(box, "lb_Available_elements").SelectedIndex = element;
                Ui.Get<Button>(box, "btnAdd").PerformClick();
            }
        }

        static void SetControls(MainForm form, params object[] controlThenValue)
        {
            // Pairs of control name and value; the name must be a string or the cast throws.
            for (int i = 0; i < controlThenValue.Length; i += 2)
                Scene.SetControl(form, (string)controlThenValue[i], controlThenValue[i + 1]);
        }

        static List<DrawingObject> Selected()
        {
            return new DrawingHandler().GetDrawingObjectSelector().GetSelected().Cast<DrawingObject>().ToList();
        }

        // The host's answer to the setup macro: the distribution line of the selected rebar group (bars at y 300 and
        // 500), drawn across the bars at x 1500. Nothing for any other selection.
        static Func<StraightDimension> DistributionLineAnswer(Scene scene)
        {
            // The line stays null unless the macro runs with exactly the group selected; the
            // returned Func reads it after the run.
            StraightDimension line = null;
            StandInHost.MacroAnswers[StringTable.GetString(34643)] = () =>
            {
                List<DrawingObject> selected = Selected();
                if (selected.Count == 1 && selected[0] is ReinforcementGroup && ((ReinforcementGroup)selected[0]).ModelIdentifier.ID == scene.Group.Identifier.ID)
                {
                    line = new StraightDimension(scene.View, new Point(1500, 300, 0), new Point(1500, 500, 0), new Vector(1, 0, 0), 50, null);
                    line.Insert();
                }
                // MacroDone is called in both branches so the run goes on after the macro.
                Ui.MacroDone();
            };
            return () => line;
        }

        static int RebarId(DrawingObject o)
        {
            int id = 0;
            o.GetUserProperty("CS_DR002_REBAR_ID", ref id);
            return id;
        }

        /// <summary>
        /// Rounded to 3 places with Z dropped, so floating noise cannot spoil string comparisons.
        /// </summary>
        static string XY(Point p) { return Math.Round(p.X, 3) + "," + Math.Round(p.Y, 3); }

        // Dimension lines come with the symbol rows of their classes (the run does nothing without symbol rows or
        // notes), so rows for the group (2) and the set (3) are given, without symbols.
        static MainForm DimensionForm(Action setUp, params object[] controlThenValue)
        {
            MainForm form = Ui.NewForm(setUp);
            form.Show();
            SetControls(form, "TextBox1", "2 3", "ComboBox95", 1);
            SetControls(form, controlThenValue);
            return form;
        }

        // ---- 8. marking plug-in ----

        // Symbols for classes 1-3: the single bar, the group and the set each get the plug-in. Text-property lists:
        // standard, f1..f4. Mark content: Size, Length ("1#4.0.0.0.0") at the start, Grade ("2") at the end. The form values
        // below are listed in page order (start, end, length marks); "on" is 0 and "off" 1.
        [Fact]
        public void EveryMarkingValueReachesExactlyOnePluginAttributeOfEachTaggedPlugin()
        {
            MainForm form = Ui.NewForm(HostFiles("standard.txt", "", "f1.txt", "", "f2.txt", "", "f3.txt", "", "f4.txt", ""));
            form.Show();
            Scene scene = Scene.Build();
            SetControls(form, "ImageListComboBox1", 1, "TextBox1", "1 2 3", "ComboBox3", 0, "ComboBox4", 7, "TextBox2", "5");
            // start marking (TabPage6)
            SetControls(form, "ComboBox84", 0, "ComboBox79", 1, "ComboBox80", 4, "ComboBox81", 2, "ImageListComboBox49", 2,
                "ImageListComboBox48", 3, "TextBox32", "11.5", "ComboBox83", 1, "TextBox33", "12.5", "TextBox31", "13.5");
            AddElements(form, "DoubleListBox1", 1, 4);
            // end marking (TabPage7), switched off after its content is chosen
            AddElements(form, "DoubleListBox2", 2);
            SetControls(form, "ComboBox76", 3, "ComboBox78", 5, "ComboBox77", 4, "ImageListComboBox47", 1, "ImageListComboBox46", 2,
                "TextBox30", "21.5", "ComboBox82", 1, "TextBox34", "22.5", "TextBox29", "23.5", "ComboBox85", 1);
            // length marks (Panel2)
            SetControls(form, "ComboBox88", 0, "ImageListComboBox50", 2, "ComboBox90", 3, "ComboBox91", 6, "ComboBox87", 1,
                "TextBox36", "31.5", "TextBox35", "32.5", "ComboBox89", 8, "ComboBox92", 5, "ComboBox93", 0, "ComboBox94", 1);
            scene.Select(scene.DrawingPart);

            Scene.Press(form, "Button1");

            // Page order is kept for reading only; the comparison below sorts the values.
            object[] formValues =
            {
                0, "f1", 4, "f2", 2, 3, 11.5, 1, 12.5, 13.5, "1#4.0.0.0.0",
                1, "f3", 5, "f4", 1, 2, 21.5, 1, 22.5, 23.5, "2",
                0, 2, 3, 6, 1, 31.5, 32.5, 8, 5, "standard", 1
            };
            // These attributes are left out of the comparison, so only form values must match.
            string[] fixedAttributes = new[] { 49587, 49568, 49552, 49536, 49525, 49531 }.Select(StringTable.GetString).ToArray();
            // Prefixing the type name makes int 1 and double 1.0 differ, so each value must also
            // arrive with its own type.
            Func<IEnumerable<object>, string[]> sorted = values => values.Select(v => v.GetType().Name + ":" + v).OrderBy(v => v, StringComparer.Ordinal).ToArray();
            Plugin[] plugins = scene.All<Plugin>();
            // Exactly one plug-in per tagged rebar: the single bar, the group and the set.
            Assert.Equal(new[] { scene.Single.Identifier.ID, scene.Group.Identifier.ID, scene.Set.Identifier.ID }.OrderBy(i => i), plugins.Select(RebarId).OrderBy(i => i));
            foreach (Plugin plugin in plugins)
            {
                Assert.Equal(StringTable.GetString(49629), plugin.Name);
                Assert.Equal("standard", plugin.StandardValues);
                Assert.Equal(sorted(formValues), sorted(plugin.Attributes.Where(a => !fixedAttributes.Contains(a.Key)).Select(a => a.Value)));
            }
            form.Close();
        }

        // ---- 9. dimension lines ----

        // Panel 2 (class 2, the group): distribution line and both dimension lines, distribution-line file "dist",
        // dimension attributes "meter" (lists: standard, dist, meter), offset 2, minimum length 100.
        [Fact]
        public void DistributionLineFromTheSetupMacroIsModifiedWithThePanelFileAndDimensionedToBothPartEdges()
        {
            MainForm form = DimensionForm(HostFiles("standard.dim", "", "dist.dim", "", "meter.dim", "Format.Unit Meter"),
                "TextBox42", "2", "ComboBox105", 3, "ComboBox103", 1, "ComboBox102", 2, "TextBox41", "2", "TextBox40", "100");
            Scene scene = Scene.Build();
            Func<StraightDimension> distributionLine = DistributionLineAnswer(scene);
            List<DrawingObject> selectedForModify = null;
            StandInHost.MacroAnswers[StringTable.GetString(34586)] = () => { selectedForModify = Selected(); Ui.MacroDone(); };
            scene.Select(scene.DrawingPart);

            Scene.Press(form, "Button1");

            Assert.NotNull(distributionLine());
            // The modify macro must name the panel's "dist" file and run with the distribution
            // line selected.
            string modifyMacro = StandInHost.RunMacros.Single(m => m.Key.EndsWith(StringTable.GetString(34586))).Value;
            Assert.Contains("\"dist\"", modifyMacro);
            Assert.True(distributionLine().IsSameDatabaseObject(selectedForModify.Single()));
            StraightDimension[] dimensions = scene.All<StraightDimension>().Where(d => !d.IsSameDatabaseObject(distributionLine())).ToArray();
            // From the line's ends (y 300 and 500) to the part's edges at y 0 and 2000.
            Assert.Equal(new[] { "1500,300 1500,0", "1500,500 1500,2000" }, dimensions.Select(d => XY(d.StartPoint) + " " + XY(d.EndPoint)).OrderBy(s => s));
            // 90 = the line's distance 50 + offset 2 x scale 20.
            Assert.All(dimensions, d => Assert.Equal(50 + 2 * 20, d.Distance, 6));
            Assert.All(dimensions, d => Assert.Equal(DimensionSetBaseAttributes.DimensionValueUnits.Meter, d.Attributes.Format.Unit));
            // Every straight dimension, the distribution line included, is tagged with the group's
            // id.
            Assert.All(scene.All<StraightDimension>(), d => Assert.Equal(scene.Group.Identifier.ID, RebarId(d)));
            form.Close();
        }

        // Panel 1 takes the classes no other panel lists; a class listed in two panels belongs to the first.
        // Panel 1 and panel 3 draw distribution lines, panel 2 draws nothing.
        [Theory]
        [InlineData("", "", true)]
        [InlineData("2", "", false)]
        [InlineData("", "2", true)]
        [InlineData("2", "2", false)]
        public void ThePanelOfTheBarsClassDecides(string panel2Classes, string panel3Classes, bool drawn)
        {
            // Rows: "" and "" puts class 2 in panel 1 (drawn); "2" in panel 2 draws nothing; "2"
            // in panel 3 draws; "2" in both goes to panel 2 as the first.
            MainForm form = DimensionForm(null, "ComboBox99", 1, "ComboBox105", 0, "ComboBox110", 1, "TextBox42", panel2Classes, "TextBox45", panel3Classes);
            Scene scene = Scene.Build();
            Func<StraightDimension> distributionLine = DistributionLineAnswer(scene);
            scene.Select(scene.DrawingPart);

            Scene.Press(form, "Button1");

            Assert.Equal(drawn, distributionLine() != null);
            form.Close();
        }

        // Dimension lengths from the distribution line (y 300..500) to the part's edges (y 0 and 2000) are 300 and
        // 1500; a dimension is drawn only when longer than the minimum. Distance: the line's 50 plus offset 2 x scale
        // 20 when the distribution line is kept, the offset alone otherwise.
        [Theory]
        [InlineData(1, "0", true, "")]
        [InlineData(2, "0", true, "300@90")]
        [InlineData(2, "400", true, "")]
        [InlineData(4, "0", false, "300@40")]
        [InlineData(5, "0", false, "1500@40 300@40")]
        [InlineData(5, "400", false, "1500@40")]
        public void EachCreateOptionKeepsOrDropsTheDistributionLineAndDimensionsLongerThanTheMinimum(int option, string minimum, bool kept, string expected)
        {
            // Option 2 gives only the 300 dimension at 50 + 2 x 20 = 90; options 4 and 5 drop the
            // line, so the distance is 2 x 20 = 40; a minimum of 400 removes the 300 one.
            MainForm form = DimensionForm(null, "TextBox42", "2", "ComboBox105", option, "TextBox41", "2", "TextBox40", minimum);
            Scene scene = Scene.Build();
            Func<StraightDimension> distributionLine = DistributionLineAnswer(scene);
            scene.Select(scene.DrawingPart);

            Scene.Press(form, "Button1");

            StraightDimension[] all = scene.All<StraightDimension>();
            Assert.Equal(kept, all.Any(d => d.IsSameDatabaseObject(distributionLine())));
            // Ordinal order puts "1500@40" before "300@40", since '1' sorts before '3'.
            Assert.Equal(expected, string.Join(" ", all.Where(d => !d.IsSameDatabaseObject(distributionLine()))
                .Select(d => Math.Round(Distance.PointToPoint(d.StartPoint, d.EndPoint)) + "@" + Math.Round(d.Distance)).OrderBy(s => s, StringComparer.Ordinal)));
            form.Close();
        }

        // Panel 2: M038 on the group (class 2), second quadrant: from the bar's left end, offset 100, spacing 50 % of
        // the 2900 long segment. Panel 3: M042 on the set (class 3), first quadrant: from the right end, offset 100.
        // Points lie 1 along and 1 beside the bar. Start and end marking are off, so no marking plug-ins.
        [Theory]
        [InlineData("M038 M042")]
        [InlineData("M042")]
        [InlineData("")]
        public void M038AndM042PluginsFromTheBarWhenTheHostsCatalogHoldsThem(string catalog)
        {
            MainForm form = DimensionForm(() =>
            {
                StandInHost.ComponentItems.AddRange(catalog.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
                HostFiles("m38" + StringTable.GetString(33369), "", "m42" + StringTable.GetString(33783), "")();
            },
                "ComboBox84", 1, "ComboBox85", 1,
                "TextBox42", "2", "ComboBox105", 6, "ComboBox104", 0, "TextBox41", "100", "TextBox51", "50", "ComboBox121", 1,
                "TextBox45", "3", "ComboBox110", 7, "ComboBox106", 0, "TextBox44", "100", "ComboBox122", 0);
            Scene scene = Scene.Build();
            scene.Select(scene.DrawingPart);

            Scene.Press(form, "Button1");

            var expected = new List<string>();
            // Group bar at y 300 from x 50: 50 + 100 + 1 = 151, plus 50 % of 2900 = 1450 gives
            // 1601; y 300 - 1 = 299. A name missing from the catalog gives no plug-in.
            if (catalog.Contains("M038")) expected.Add("M038 m38 151,299 1601,299 " + scene.Group.Identifier.ID);
            // Set member's right end at x 2900, y 800: 2900 - 100 + 1 = 2801, y 800 - 1 = 799.
            if (catalog.Contains("M042")) expected.Add("M042 m42 2801,799 " + scene.Set.Identifier.ID);
            Assert.Equal(expected, scene.All<Plugin>().Select(p => p.Name + " " + p.StandardValues + " "
                + string.Join(" ", p.PickerInput.SelectMany(i => i.Points).Select(XY)) + " " + RebarId(p)).OrderBy(s => s));
            form.Close();
        }

        // Values out of range stop the run with their message before anything is drawn; the minimum length is only
        // checked when dimension lines are made (not for distribution lines only).
        [Theory]
        [InlineData(3, "TextBox41", "1000001", 40148)]
        [InlineData(3, "TextBox41", "-1000001", 40148)]
        [InlineData(3, "TextBox40", "-1", 40095)]
        [InlineData(3, "TextBox40", "1000001", 40095)]
        [InlineData(1, "TextBox40", "-1", 0)]
        [InlineData(3, "TextBox27", "1,2", 33572)]
        public void ValuesOutOfRangeStopTheRunWithTheirMessage(int option, string control, string value, int message)
        {
            // TextBox41 must stay within ±1000000 and TextBox40 within 0..1000000; option 1 makes
            // distribution lines only, so TextBox40 = -1 passes and the line is drawn.
            MainForm form = DimensionForm(null, "TextBox42", "2", "ComboBox105", option, "ComboBox73", 1, control, value);
            Scene scene = Scene.Build();
            Func<StraightDimension> distributionLine = DistributionLineAnswer(scene);
            scene.Select(scene.DrawingPart);

            Scene.Press(form, "Button1");

            Assert.Equal(message == 0 ? new string[0] : new[] { StringTable.GetString(message) }, Ui.Messages);
            // The distribution line appears only when no message stopped the run.
            Assert.Equal(message == 0, distributionLine() != null);
            form.Close();
        }

        // ---- 10. notes ----

        static readonly string[][] NoteRows =
        {
            new[] { "TextBox27", "ImageListComboBox44", "ComboBox72", "ImageListComboBox43", "ComboBox71" },
            new[] { "TextBox26", "ImageListComboBox42", "ComboBox70", "ImageListComboBox41", "ComboBox69" },
            new[] { "TextBox25", "ImageListComboBox40", "ComboBox68", "ImageListComboBox39", "ComboBox67" },
            new[] { "TextBox24", "ImageListComboBox38", "ComboBox66", "ImageListComboBox37", "ComboBox65" },
        };

        static Action NoteFiles()
        {
            // Files n1..n8; each text ends in its own number so a mark can be matched to its file.
            return HostFiles(Enumerable.Range(1, 8).SelectMany(i => new[] { "n" + i + ".note", "Text N" + i }).ToArray());
        }

        // Rows 1-4: classes 1 (single bar), 2 (group of two bars), 3 (rebar set member), 5 (strand); row r's start note
        // is n(2r-1), its end note n(2r). Each mark carries its file's text, sits at its bar's start or end and is tagged.
        [Fact]
        public void NotesByClassRowFromTheNoteFilesAtTheBarsStartAndEnd()
        {
            MainForm form = Ui.NewForm(NoteFiles());
            form.Show();
            Scene scene = Scene.Build();
            int[] classes = { 1, 2, 3, 5 };
            SetControls(form, "ComboBox73", 3);
            for (int r = 0; r < 4; r++)
                SetControls(form, NoteRows[r][0], classes[r].ToString(), NoteRows[r][1], r + 1, NoteRows[r][2], 2 * r, NoteRows[r][3], r + 2, NoteRows[r][4], 2 * r + 1);
            scene.Select(scene.DrawingPart);

            Scene.Press(form, "Button1");

            var bars = new[]
            {
                Tuple.Create(scene.Single.Identifier.ID, new Point(50, 100, 0), new Point(2950, 100, 0)),
                Tuple.Create(scene.Group.Identifier.ID, new Point(50, 300, 0), new Point(2950, 300, 0)),
                Tuple.Create(scene.Group.Identifier.ID, new Point(50, 500, 0), new Point(2950, 500, 0)),
                Tuple.Create(scene.SetMember.Identifier.ID, new Point(100, 800, 0), new Point(2900, 800, 0)),
                Tuple.Create(scene.Strand.Identifier.ID, new Point(50, 1500, 0), new Point(2950, 1500, 0)),
            };
            // Both bars of the group belong to row 1; the set member starts at x 100, not 50.
            int[] rowOfBar = { 0, 1, 1, 2, 3 };
            var expected = new List<string>();
            for (int b = 0; b < bars.Length; b++)
            {
                expected.Add("N" + (2 * rowOfBar[b] + 1) + " " + XY(bars[b].Item2) + " " + bars[b].Item1);
                expected.Add("N" + (2 * rowOfBar[b] + 2) + " " + XY(bars[b].Item3) + " " + bars[b].Item1);
            }
            Point[] ends = bars.SelectMany(b => new[] { b.Item2, b.Item3 }).ToArray();
            // Each mark is matched to its nearest bar end and must lie within 100 of it.
            Assert.Equal(expected.OrderBy(s => s, StringComparer.Ordinal), scene.All<Mark>().Select(m =>
                m.Attributes.Content.Single().Value + " " + XY(ends.OrderBy(e => Distance.PointToPoint(e, m.InsertionPoint)).First()) + " " + RebarId(m))
                .OrderBy(s => s, StringComparer.Ordinal));
            Assert.All(scene.All<Mark>(), m => Assert.True(ends.Min(e => Distance.PointToPoint(e, m.InsertionPoint)) < 100));
            form.Close();
        }

        // The customized bars of a mesh (class 6) get their notes (beyond the ends, centred) at their own custom positions:
        // the longitudinal bar at y 1750 (x 50..2950), the crossing bar at x 1750 (y 1600..2000).
        [Fact]
        public void TheCustomizedBarsOfAMeshGetNotesAtTheirOwnCustomPositions()
        {
            MainForm form = Ui.NewForm(NoteFiles());
            form.Show();
            Scene scene = Scene.Build();
            SetControls(form, "ComboBox73", 2, NoteRows[0][0], "6", NoteRows[0][1], 3, NoteRows[0][2], 0, NoteRows[0][3], 3, NoteRows[0][4], 1);
            scene.AddCustomizedMesh(ReinforcementBase.ReinforcementRepresentationTypes.SingleLine);
            scene.Select(scene.DrawingPart);

            Scene.Press(form, "Button1");

            // Beyond the ends: 50 - 40 = 10 and 2950 + 40 = 2990 along X; 1600 - 30 = 1570 and
            // 2000 + 30 = 2030 along Y.
            Assert.Equal(new[] { "10,1750", "1750,1570", "1750,2030", "2990,1750" }, scene.All<Mark>().Select(m => XY(m.InsertionPoint)).OrderBy(t => t, StringComparer.Ordinal));
            form.Close();
        }

        // The single bar runs from x 50 to x 2950 along y 100. Both notes take the same position; "in" = the mark lies
        // over the bar, from the end inwards, "out" = beyond the end; +1 above the bar, -1 below it, 0 centred on it.
        [Theory]
        [InlineData(1, "in", 1)]
        [InlineData(2, "out", 1)]
        [InlineData(3, "out", 0)]
        [InlineData(4, "out", -1)]
        [InlineData(5, "in", -1)]
        public void NotePositionsAtTheBarsEnds(int position, string along, int across)
        {
            MainForm form = Ui.NewForm(NoteFiles());
            form.Show();
            Scene scene = Scene.Build();
            SetControls(form, "ComboBox73", 1, NoteRows[0][0], "1", NoteRows[0][1], position, NoteRows[0][2], 0, NoteRows[0][3], position, NoteRows[0][4], 1);
            scene.Select(scene.DrawingPart);

            Scene.Press(form, "Button1");

            Mark[] marks = scene.All<Mark>();
            Assert.Equal(2, marks.Length);
            foreach (Mark mark in marks)
            {
                bool atStart = mark.Attributes.Content.Single().Value == "N1";
                RectangleBoundingBox box = mark.GetAxisAlignedBoundingBox();
                // The box is taken as centred on the insertion point.
                double left = mark.InsertionPoint.X - box.Width / 2, right = mark.InsertionPoint.X + box.Width / 2;
                double bottom = mark.InsertionPoint.Y - box.Height / 2, top = mark.InsertionPoint.Y + box.Height / 2;
                // 1e-6 absorbs floating noise when a mark edge lies exactly on the bar's end.
                bool inwards = atStart ? left > 50 - 1e-6 : right < 2950 + 1e-6;
                bool outwards = atStart ? right < 50 + 1e-6 : left > 2950 - 1e-6;
                Assert.True(along == "in" ? inwards : outwards, (atStart ? "start " : "end ") + left + ".." + right);
                if (across > 0) Assert.True(bottom > 100, "bottom " + bottom);
                else if (across < 0) Assert.True(top < 100, "top " + top);
                else Assert.Equal(100, mark.InsertionPoint.Y, 6);
            }
            form.Close();
        }
    }
}
