/*
 * Drives MainForm through its controls, addressed by name, and checks the Symbol objects it places
 * on the bars of a scene built by Scene.Build. Each test opens a fresh window with Open and fills
 * class or layer rows with ClassRow, LayerRows or Set. Press then selects the scene's drawing
 * part, clicks Button1 and collects every symbol in the scene. Show and Sorted turn symbols and
 * expected lines into the same ordinal-sorted text, so comparisons do not depend on the order in
 * which objects come back. The attribute-file and backup tests register a handler in
 * StandInHost.MacroAnswers to inspect files and the selection while the mesh macro runs.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using Tekla.Structures;
using Tekla.Structures.Drawing;
using Tekla.Structures.Geometry3d;
using Xunit;
using TSM = Tekla.Structures.Model;

namespace CS_Draw_Rebar_Symbols_DR002.Tests
{
    // Symbols by class and by layer, the rows' attribute files and the symbol file backup, run as a user runs them:
    // controls set, "selected parts" pressed on the scene's slab, the stand-in drawing read back.
    public class SymbolTests
    {
        // Class rows 1-4 (mainform-controls.md 3.2): classes, library, number, colour, height, position, angle, direction,
        // rebar attribute file, mesh attribute file.
        static readonly string[][] ClassRows =
        {
            new[] { "TextBox1", "ComboBox3", "ComboBox4", "ImageListComboBox2", "TextBox2", "ImageListComboBox4", "ComboBox7", "ImageListComboBox3", "ComboBox6", "ComboBox5" },
            new[] { "TextBox7", "ComboBox75", "ComboBox74", "ImageListComboBox45", "TextBox28", "ImageListComboBox12", "ComboBox20", "ImageListComboBox11", "ComboBox19", "ComboBox18" },
            new[] { "TextBox6", "ComboBox17", "ComboBox16", "ImageListComboBox10", "TextBox5", "ImageListComboBox9", "ComboBox15", "ImageListComboBox8", "ComboBox14", "ComboBox13" },
            new[] { "TextBox4", "ComboBox12", "ComboBox11", "ImageListComboBox7", "TextBox3", "ImageListComboBox6", "ComboBox10", "ImageListComboBox5", "ComboBox9", "ComboBox8" },
        };

        // Layers 1-8 (3.3): thickness, library, number, height.
        static readonly string[][] Layers =
        {
            new[] { "TextBox23", "ComboBox60", "ComboBox59", "TextBox22" }, new[] { "TextBox21", "ComboBox55", "ComboBox54", "TextBox20" },
            new[] { "TextBox19", "ComboBox50", "ComboBox49", "TextBox18" }, new[] { "TextBox17", "ComboBox45", "ComboBox44", "TextBox16" },
            new[] { "TextBox15", "ComboBox40", "ComboBox39", "TextBox14" }, new[] { "TextBox13", "ComboBox35", "ComboBox34", "TextBox12" },
            new[] { "TextBox11", "ComboBox30", "ComboBox29", "TextBox10" }, new[] { "TextBox9", "ComboBox25", "ComboBox24", "TextBox8" },
        };

        /// <summary>
        /// Attribute-file text written as bars.drbr;
        /// TheRowsAttributeFilesAreAppliedToItsReinforcementAndMesh expects these four values, read
        /// as "Outline 2 3 4", on every shown bar.
        /// </summary>
        const string Bars = "ReinforcementRepresentation Outline\nVisibleLines 2\nStraightEndSymbolType 3\nHookedEndSymbolType 4\n";

        // The window over the scene, set to create symbols on rebars and meshes.
        static MainForm Open(out Scene scene, Action setUp = null)
        {
            MainForm form = Ui.NewForm(setUp);
            // The window is shown before the scene is built, and every test closes it at its end.
            form.Show();
            scene = Scene.Build();
            // Create option 1 is the one these tests rely on;
            // NoSymbolsUnlessTheCreateOptionAsksForThem checks that 0 and 2 draw nothing.
            Set(form, "ImageListComboBox1", 1, "ComboBox1", 2);
            return form;
        }

        static void Set(MainForm form, params object[] controlsAndValues)
        {
            // Arguments come in name/value pairs, so an odd count runs past the end of the array;
            // each value goes to Scene.SetControl as it is, and the tests pass strings for text,
            // numbers for choices, and -1 for a combo with no choice.
            for (int i = 0; i < controlsAndValues.Length; i += 2) Scene.SetControl(form, (string)controlsAndValues[i], controlsAndValues[i + 1]);
        }

        static void ClassRow(MainForm form, int row, string classes, int number, int colour = 0, string height = "5")
        {
            string[] c = ClassRows[row];
            // Only the first five columns are set (classes, library fixed at choice 0, number,
            // colour, height); position, angle, direction and the attribute files keep whatever
            // they held.
            Set(form, c[0], classes, c[1], 0, c[2], number, c[3], colour, c[4], height);
        }

        static Symbol[] Press(MainForm form, Scene scene)
        {
            scene.Select(scene.DrawingPart);
            Scene.Press(form, "Button1");
            // Returns every symbol in the scene after the click, not just the new ones; each test
            // starts from a freshly built scene.
            return scene.All<Symbol>();
        }

        static string[] Show(Symbol[] symbols)
        {
            // Invariant culture keeps '.' as the decimal mark, and "0.#" keeps one decimal place,
            // so a strand symbol prints as 1587.6 and a whole value as 2225.
            return symbols.Select(s => string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0} {1} {2} h{3} @{4:0.#},{5:0.#} {6}deg",
                s.SymbolInfo.SymbolFile, s.SymbolInfo.SymbolIndex, s.Attributes.Color, s.Attributes.Height,
                s.InsertionPoint.X, s.InsertionPoint.Y, s.Attributes.Angle)).OrderBy(t => t, StringComparer.Ordinal).ToArray();
        }

        /// <summary>
        /// Sorts the expected lines the same ordinal way Show does, so Assert.Equal compares them
        /// as collections, duplicates included.
        /// </summary>
        static string[] Sorted(params string[] lines) { return lines.OrderBy(t => t, StringComparer.Ordinal).ToArray(); }

        static TSM.Reinforcement AddBars(Scene scene, TSM.Reinforcement bar, params Point[][] bars)
        {
            // Class 6 is the class that the rows in these tests name.
            bar.Class = 6;
            bar.Father = scene.Part;
            foreach (Point[] points in bars)
            {
                var geometry = new TSM.RebarGeometry { Diameter = 10 };
                // Each point array becomes one bar of diameter 10; the first two legs decide which
                // segment is the longest.
                geometry.Shape.Points = new ArrayList(points);
                bar.AddBar(geometry);
            }
            bar.Insert();
            // Only bars the view shows get symbols, so the new bar is shown as well as inserted.
            scene.View.Show(bar);
            return bar;
        }

        // ---- 5. symbols by class ----

        [Fact]
        public void EachVisibleBarOfARowsClassesGetsThatRowsSymbolOnItsLongestSegment()
        {
            Scene scene;
            MainForm form = Open(out scene);
            ClassRow(form, 0, "1", 11, 1, "5");
            ClassRow(form, 1, "2", 12, 2, "6");
            // The padded " 3 " and double-spaced "4  5" check that spaces around and between class
            // numbers are accepted; row 4 lists two classes, so both the mesh and the strand get
            // symbol 14.
            ClassRow(form, 2, " 3 ", 13, 3, "7");
            ClassRow(form, 3, "4  5", 14, 4, "8");
            // A rebar set of class 3 that the view does not show gets none.
            var hidden = new TSM.RebarSet();
            hidden.Insert();
            var member = new TSM.SingleRebar { Size = "10", Set = hidden, Class = 3, Father = scene.Part };
            // The bar is inserted but never shown in the view, which is why no class-3 symbol at y
            // 1800 is expected.
            member.AddBar(new TSM.RebarGeometry { Diameter = 10, Shape = { Points = new ArrayList { new Point(100, 1800, 170), new Point(2900, 1800, 170) } } });
            member.Insert();

            // Right-top by default: 3/4 along the segment, off the bar by height/2 x scale 20 + half the bar size.
            Assert.Equal(Sorted(
                "xsteel 11 DC1 h5 @2225,156 0deg",                                         // single, size 12
                "xsteel 12 DC2 h6 @2225,368 0deg", "xsteel 12 DC2 h6 @2225,568 0deg",       // group, size 16
                "xsteel 13 DC3 h7 @2200,875 0deg",                                         // rebar set, size 10, 100..2900
                "xsteel 14 DC4 h8 @2225,1084 0deg", "xsteel 14 DC4 h8 @2225,1284 0deg",     // mesh, size 8
                "xsteel 14 DC4 h8 @2225,1587.6 0deg"),                                     // strand, size 15.2
                Show(Press(form, scene)));
            form.Close();
        }

        [Theory]
        [InlineData("The class numbers must be whole numbers separated by spaces.", "TextBox7", "2,3")]
        [InlineData("The symbol height must be at least 1.", "TextBox7", "2", "TextBox28", "0.5")]
        [InlineData("The layer height must be greater than 0.", "ComboBox2", 1, "TextBox21", "0.00001")]
        public void AFaultyEntryIsRefusedWithItsMessageAndNothingIsDrawn(string message, params object[] controlsAndValues)
        {
            Scene scene;
            MainForm form = Open(out scene);
            ClassRow(form, 0, "1", 11);
            // Unused layer rows are blanked first, so that the case's own entries (applied next)
            // are the only faulty ones.
            foreach (string[] layer in Layers) Set(form, layer[0], ""); // unused layers are left blank
            Set(form, controlsAndValues);

            // A refused entry must stop all drawing and show exactly one message, the one the case
            // names.
            Assert.Empty(Press(form, scene));
            Assert.Equal(new[] { message }, Ui.Messages);
            form.Close();
        }

        // A group of five bars y = 1700..1900 (class 6 in row 1, centre-middle: the symbol sits on the bar).
        [Theory]
        [InlineData(ReinforcementBase.ReinforcementVisibilityTypes.All, new[] { 1700, 1750, 1800, 1850, 1900 })]
        [InlineData(ReinforcementBase.ReinforcementVisibilityTypes.First, new[] { 1700 })]
        [InlineData(ReinforcementBase.ReinforcementVisibilityTypes.Last, new[] { 1900 })]
        [InlineData(ReinforcementBase.ReinforcementVisibilityTypes.FirstAndLast, new[] { 1700, 1900 })]
        [InlineData(ReinforcementBase.ReinforcementVisibilityTypes.OneInTheMiddle, new[] { 1750 })]
        [InlineData(ReinforcementBase.ReinforcementVisibilityTypes.TwoInTheMiddle, new[] { 1750, 1800 })]
        [InlineData(ReinforcementBase.ReinforcementVisibilityTypes.Customized, new[] { 1800 })]
        public void OnlyTheVisibleBarsOfAGroupGetSymbols(ReinforcementBase.ReinforcementVisibilityTypes visibility, int[] barsY)
        {
            Scene scene;
            MainForm form = Open(out scene);
            ClassRow(form, 0, "6", 11);
            Set(form, "ImageListComboBox4", 4);
            // Five parallel bars, 50 apart from y 1700 to 1900, each running 2900 along X.
            var model = (TSM.RebarGroup)AddBars(scene, new TSM.RebarGroup { Size = "10", StartPoint = new Point(50, 1700, 170), EndPoint = new Point(50, 1900, 170) },
                Enumerable.Range(0, 5).Select(i => new[] { new Point(50, 1700 + 50 * i, 170), new Point(2950, 1700 + 50 * i, 170) }).ToArray());
            // Finds the drawing group that shows this model group by matching identifiers, so its
            // visibility can be changed.
            ReinforcementGroup shown = scene.View.GetAllObjects(typeof(ReinforcementGroup)).Cast<ReinforcementGroup>().Single(g => g.ModelIdentifier.ID == model.Identifier.ID);
            shown.Attributes.ReinforcementVisibility = visibility;
            // A custom position of 0.5 picks the middle bar of five, at y 1800, which the
            // Customized case expects.
            shown.ReinforcementCustomPosition = 0.5;
            // Modify writes the new visibility back; without it the press would still see all five
            // bars.
            shown.Modify();

            // Centre-middle puts each symbol on its bar, so the symbols' Y values are exactly the
            // visible bars' Y values.
            Assert.Equal(barsY.Select(y => (double)y), Press(form, scene).Select(s => s.InsertionPoint.Y).OrderBy(y => y));
            form.Close();
        }

        [Fact]
        public void TheCustomizedBarsOfAMeshGetSymbolsAtTheirOwnCustomPositions()
        {
            Scene scene;
            MainForm form = Open(out scene);
            ClassRow(form, 0, "6", 11);
            Set(form, "ImageListComboBox4", 4);
            scene.AddCustomizedMesh(ReinforcementBase.ReinforcementRepresentationTypes.Symbol);

            // Compares "x,y" strings, ordered with the default string ordering.
            Assert.Equal(new[] { "1500,1750", "1750,1800" }, Press(form, scene).Select(s => s.InsertionPoint.X + "," + s.InsertionPoint.Y).OrderBy(t => t));
            form.Close();
        }

        // One bar of class 6 whose longest segment runs along X (50 -> 2950 at y 1900) or along Y (100 -> 1900 at x 2900);
        // height 5 x scale 20 / 2 + size 10 / 2 = 55 off the bar.
        [Theory]
        [InlineData(false, 0, 0, 0, 2225, 1955, 0)]   // right-top, up-right
        [InlineData(false, 1, 0, 0, 2225, 1900, 0)]   // right-middle
        [InlineData(false, 2, 0, 0, 2225, 1845, 0)]   // right-bottom
        [InlineData(false, 3, 0, 0, 1500, 1955, 0)]   // centre-top
        [InlineData(false, 4, 0, 0, 1500, 1900, 0)]   // centre-middle
        [InlineData(false, 5, 0, 0, 1500, 1845, 0)]   // centre-bottom
        [InlineData(false, 6, 0, 0, 775, 1955, 0)]    // left-top
        [InlineData(false, 7, 0, 0, 775, 1900, 0)]    // left-middle
        [InlineData(false, 8, 0, 0, 775, 1845, 0)]    // left-bottom
        [InlineData(false, 0, 2, 0, 2225, 1955, 180)] // down-left
        [InlineData(false, 0, 3, 1, 2225, 1955, 270)] // down-right, row angle 90
        [InlineData(false, 0, 1, 3, 2225, 1955, 270)] // up-left, row angle 270
        [InlineData(true, 0, 0, 0, 2955, 1450, 270)]  // along Y: up-right
        [InlineData(true, 0, 1, 0, 2955, 1450, 90)]   // along Y: up-left
        public void TheSymbolSitsOnTheLongestSegmentAtTheRowsPositionTurnedByItsDirectionAndAngle(bool alongY, int position, int direction, int angle, double x, double y, double degrees)
        {
            Scene scene;
            MainForm form = Open(out scene);
            ClassRow(form, 0, "6", 11);
            // Position picks one of nine spots in the order right, centre, left × top, middle,
            // bottom; direction and angle are choice indexes, so angle 1 and angle 3 give 90 and
            // 270 in the expected cases.
            Set(form, "ImageListComboBox4", position, "ImageListComboBox3", direction, "ComboBox7", angle);
            // Along X, the first leg is 200 long and the second 2900, so the second is used. X
            // values follow: 50 + 0.75 × 2900 = 2225, the midpoint is 1500, and 50 + 0.25 × 2900 =
            // 775. Along Y, the first leg is 50 and the second 1800, so y = 100 + 0.75 × 1800 =
            // 1450 and x = 2900 + 55 = 2955.
            AddBars(scene, new TSM.SingleRebar { Size = "10" }, alongY
                ? new[] { new Point(2950, 100, 170), new Point(2900, 100, 170), new Point(2900, 1900, 170) }
                : new[] { new Point(50, 1700, 170), new Point(50, 1900, 170), new Point(2950, 1900, 170) });

            Symbol symbol = Press(form, scene).Single();
            Assert.Equal(new[] { x, y, degrees }, new[] { symbol.InsertionPoint.X, symbol.InsertionPoint.Y, symbol.Attributes.Angle });
            form.Close();
        }

        [Theory]
        [InlineData(0)] // no symbols, no real shape
        [InlineData(2)] // only real shape
        public void NoSymbolsUnlessTheCreateOptionAsksForThem(int createOption)
        {
            Scene scene;
            MainForm form = Open(out scene);
            // Classes 1 to 5 cover every bar of the scene, so any symbol drawn would show up here.
            ClassRow(form, 0, "1 2 3 4 5", 11);
            // The create option is changed after Open, replacing the choice of 1 made there.
            Set(form, "ImageListComboBox1", createOption);

            Assert.Empty(Press(form, scene));
            Assert.Empty(Ui.Messages);
            form.Close();
        }

        // A colour combo left without a choice (class row 1, layer 1) leaves the symbol's colour as it is.
        [Theory]
        [InlineData(false, "ImageListComboBox2")]
        [InlineData(true, "ImageListComboBox36")]
        public void AColourLeftWithoutAChoiceStillGivesTheSymbol(bool byLayer, string colour)
        {
            Scene scene;
            MainForm form = Open(out scene);
            ClassRow(form, 0, "1", 11);
            if (byLayer)
            {
                Set(form, "ComboBox2", 1);
                LayerRows(form, "40", "", "", "", "", "", "", "");
            }
            // Set last, so the -1 colour overrides the colour choice that ClassRow or LayerRows
            // made.
            Set(form, colour, -1);

            // Layer row 1 carries number 21 and class row 1 carries 11, which shows which mode
            // drew the symbol.
            Assert.Contains(byLayer ? 21 : 11, Press(form, scene).Select(s => s.SymbolInfo.SymbolIndex));
            Assert.Empty(Ui.Messages);
            form.Close();
        }

        // ---- 6. symbols by layer ----

        static void LayerRows(MainForm form, params string[] thicknesses)
        {
            // Expects exactly eight thicknesses; row j gets library choice 0, symbol number 21 + j
            // and height "5", and a blank thickness leaves that layer unused.
            for (int j = 0; j < 8; j++)
                Set(form, Layers[j][0], thicknesses[j], Layers[j][1], 0, Layers[j][2], 21 + j, Layers[j][3], "5");
        }

        [Fact]
        public void ABarWithinLayerJGetsRowJsSymbol()
        {
            Scene scene;
            MainForm form = Open(out scene);
            // Choice 1 here makes the window place symbols by layer instead of by class.
            Set(form, "ComboBox2", 1);
            // From the top (each from z 200): 1 = 160..200, 2 = 80..200; from the bottom (stacked): 5 = 0..40, 6 = 40..80.
            LayerRows(form, "40", "120", "", "", "40", "40", "", "");

            // With height 5 in every row, each symbol sits 50 plus half the bar size above its
            // bar: 56 for size 12, 55 for size 10, 54 for the mesh's size 8 and 57.6 for the
            // strand.
            Assert.Equal(Sorted(
                "21 @156",              // single z 170: layer 1
                "21 @855",              // rebar set z 170: layer 1
                "22 @1054", "22 @1254", // mesh z 100: layer 2
                "25 @358", "25 @558",   // group z 30: layer 5
                "26 @1557.6"),          // strand z 60: layer 6
                Sorted(Press(form, scene).Select(s => s.SymbolInfo.SymbolIndex + " @" + s.InsertionPoint.Y.ToString(System.Globalization.CultureInfo.InvariantCulture)).ToArray()));
            form.Close();
        }

        [Fact]
        public void BarsOutsideEveryLayerGetNoSymbol()
        {
            Scene scene;
            MainForm form = Open(out scene);
            Set(form, "ComboBox2", 1);
            LayerRows(form, "", "", "", "", "40", "40", "", ""); // single, rebar set (z 170) and mesh (z 100) lie in none

            // Only the group's two bars (layer 5) and the strand (layer 6) get symbols.
            Assert.Equal(new[] { 25, 25, 26 }, Press(form, scene).Select(s => s.SymbolInfo.SymbolIndex).OrderBy(n => n));
            form.Close();
        }

        // ---- 7. reinforcement and mesh attribute files ----

        [Fact]
        public void TheRowsAttributeFilesAreAppliedToItsReinforcementAndMesh()
        {
            string macros = null;
            Scene scene;
            // These files are written before MainForm is built, so the window can offer "bars" and
            // "grid" as attribute-file choices.
            MainForm form = Open(out scene, () =>
            {
                macros = Path.Combine(StandInHost.ModelPath, "modeling", "macros");
                File.WriteAllText(Path.Combine(macros, "bars.drbr"), Bars);
                File.WriteAllText(Path.Combine(macros, "grid.drmsh"), "");
            });
            DrawingObject[] selectedForMacro = null;
            // Runs when the program starts the mesh macro; it records what is selected at that
            // moment, then signals completion, and the program waits for that signal.
            StandInHost.MacroAnswers["CS_DR002_ModifyMesh.cs"] = () =>
            {
                selectedForMacro = new DrawingHandler().GetDrawingObjectSelector().GetSelected().Cast<DrawingObject>().ToArray();
                Ui.MacroDone();
            };
            ClassRow(form, 0, "1", 11);
            ClassRow(form, 1, "2", 12);
            ClassRow(form, 2, "3", 13);
            ClassRow(form, 3, "4 5", 14);
            // Column 8 of every row is the rebar attribute file; ComboBox8 below is row 4's mesh
            // attribute file.
            foreach (string[] row in ClassRows) Set(form, row[8], "bars");
            Set(form, "ComboBox8", "grid");

            Press(form, scene);

            // Single bars, groups, rebar sets and strands take the rebar file directly, so each
            // must carry the values from Bars.
            foreach (ReinforcementBase shown in new ReinforcementBase[] { scene.Find<ReinforcementSingle>(), scene.Find<ReinforcementGroup>(), scene.Find<ReinforcementSetGroup>(), scene.Find<ReinforcementStrand>() })
                Assert.Equal("Outline 2 3 4", string.Join(" ", shown.Attributes.ReinforcementRepresentation, shown.Attributes.VisibleLines, shown.Attributes.StraightEndSymbolType, shown.Attributes.HookedEndSymbolType));
            var macro = StandInHost.RunMacros.Single();
            Assert.EndsWith("CS_DR002_ModifyMesh.cs", macro.Key);
            // The mesh file is applied not directly but through the one macro run, whose text
            // passes the "grid" file name.
            Assert.Contains("\"gr_rebar_mesh_get_menu\", \"grid\")", macro.Value);
            // While the macro runs, the selection holds only the mesh.
            Assert.IsType<ReinforcementMesh>(Assert.Single(selectedForMacro));
            form.Close();
        }

        // ---- 12. the symbol file backup ----

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void TheStandardSymbolFileIsBackedUpAndWrittenWhileSymbolsAreMadeThenRestored(bool existed)
        {
            string sbl = null, backup = null, during = null, backupDuring = null;
            Scene scene;
            MainForm form = Open(out scene, () =>
            {
                // Both files live in the model's modeling/macros folder, and the backup name is
                // the symbol file's path with a suffix added.
                string macros = Path.Combine(StandInHost.ModelPath, "modeling", "macros");
                sbl = Path.Combine(macros, "standard.sbl");
                backup = sbl + "_csdr002backup";
                // An empty mesh file makes the program run the mesh macro, which gives a point at
                // which to inspect the files mid-run.
                File.WriteAllText(Path.Combine(macros, "grid.drmsh"), "");
                if (existed) File.WriteAllText(sbl, "the user's symbols");
            });
            StandInHost.MacroAnswers["CS_DR002_ModifyMesh.cs"] = () =>
            {
                // While symbols are being made, standard.sbl holds the program's own content,
                // which starts with "$Description:".
                during = File.ReadAllText(sbl);
                backupDuring = File.Exists(backup) ? File.ReadAllText(backup) : null;
                Ui.MacroDone();
            };
            ClassRow(form, 3, "4", 14);
            Set(form, "ComboBox8", "grid");

            Assert.NotEmpty(Press(form, scene));

            Assert.StartsWith("$Description:", during);
            // A backup exists during the run only if there was a user file to copy, and then it
            // holds that file's text.
            Assert.Equal(existed ? "the user's symbols" : null, backupDuring);
            Assert.Equal(existed ? "the user's symbols" : null, File.Exists(sbl) ? File.ReadAllText(sbl) : null);
            // Afterwards the user's file is back as it was (or absent if it never existed), and
            // the backup file is gone.
            Assert.False(File.Exists(backup));
            form.Close();
        }
    }
}
