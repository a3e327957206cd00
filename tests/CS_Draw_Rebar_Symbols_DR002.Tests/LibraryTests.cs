/*
 * Checks the library types the rebar-symbol program uses. RebarInfo's segment lengths and angles
 * are measured on bars that the Bar helper builds and inserts, and RebarInfo must leave the
 * current work plane untouched. ContentAttributesReader must read attribute types from files in
 * the macro folder, and Security must refuse permission both with no stored serial and with a
 * wrong one. These tests change shared host state (work plane, macro folder files, a current-user
 * registry subkey), so parallel runs are switched off for the assembly and the constructor calls
 * StandInHost.Reset before each test.
 */
using System.Collections;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using pelnovel;
using Tekla.Structures;
using Tekla.Structures.Geometry3d;
using Tekla.Structures.Model;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CS_Draw_Rebar_Symbols_DR002.Tests
{
    public class LibraryTests
    {
        public LibraryTests()
        {
            StandInHost.Reset();
        }

        /// <summary>
        /// An L bar of size 12 with bending radius 24: a 1000 leg along +X, then a 500 leg along
        /// +Y.
        /// </summary>
        static SingleRebar LBar()
        {
            return Bar(12, 24, new Point(0, 0, 0), new Point(1000, 0, 0), new Point(1000, 500, 0));
        }

        /// <summary>
        /// Builds a bar with one geometry whose Size text and Diameter both come from size; it is
        /// inserted before it is returned, so each test reads an inserted object.
        /// </summary>
        static SingleRebar Bar(int size, double bendingRadius, params Point[] points)
        {
            var bar = new SingleRebar { Size = size.ToString(), Class = 2 };
            var geometry = new Tekla.Structures.Model.RebarGeometry { Diameter = size };
            geometry.Shape.Points = new ArrayList(points);
            // One bending radius per inner point (points.Length - 2): one for the L bar, zero for
            // a straight two-point bar.
            geometry.BendingRadiuses = new ArrayList(Enumerable.Repeat(bendingRadius, points.Length - 2).ToArray());
            bar.AddBar(geometry);
            bar.Insert();
            return bar;
        }

        [Fact]
        public void RebarInfoReportsTheSegmentsOfABentBar()
        {
            var info = new RebarInfo(LBar(), 0);

            Assert.Equal(2, info.Count);
            Assert.Equal("12", info.NominalDiameter);
            // Each length adds half the diameter at each bent end: 1000 + 12/2 = 1006 and 500 + 6
            // = 506; the mandrel is 2 x 24 = 48.
            Assert.Equal(48, info.MandrelSize, 3);
            Assert.Equal(1006, info[0].Length, 1);
            Assert.Equal(506, info[1].Length, 1);
            // The 1006 leg is the longer one, so its index 0 is reported.
            Assert.Equal(0, info.IndexOfLongestSegment3D);
            Assert.Equal(0, info.BendingYAngles[0], 3);
            Assert.Equal(90, info.BendingYAngles[1], 3);
            Assert.Equal(-90, info.RotationXAngles[1], 3);

            // The same bar turned a quarter about Z (first leg along +Y) reads the same.
            var turned = new RebarInfo(Bar(12, 24, new Point(0, 0, 0), new Point(0, 1000, 0), new Point(-500, 1000, 0)), 0);
            // Angles are rounded to 3 decimals because the array comparison is exact.
            Assert.Equal(new[] { 0.0, 90, -90 }, new[] { turned.BendingYAngles[0], turned.BendingYAngles[1], turned.RotationXAngles[1] }.Select(a => System.Math.Round(a, 3)));
        }

        [Fact]
        public void RebarInfoMeasuresABarThatStartsVertically()
        {
            var flat = new RebarInfo(Bar(16, 40, new Point(0, 0, 0), new Point(0, 600, 0), new Point(400, 600, 0), new Point(400, 0, 0)), 0);
            var standing = new RebarInfo(Bar(16, 40, new Point(0, 0, 0), new Point(0, 0, 600), new Point(400, 0, 600), new Point(400, 0, 0)), 0);
            var straight = new RebarInfo(Bar(16, 40, new Point(0, 0, 0), new Point(0, 0, 600)), 0);

            // Size 16 adds 8 to each end leg (600 + 8) and 16 to the middle one (400 + 2 x 8); the
            // straight bar has no bend, so it stays 600.
            Assert.Equal(new[] { 608.0, 416.0, 608.0 }, flat.Select(s => s.Length));
            Assert.Equal(flat.Select(s => s.Length), standing.Select(s => s.Length));
            // Its first leg runs along Z, and no angle may come out as NaN.
            Assert.All(standing.BendingYAngles.Concat(standing.RotationXAngles), a => Assert.False(double.IsNaN(a)));
            Assert.Equal(600, straight.Single().Length, 1);
        }

        [Fact]
        public void RebarInfoLeavesTheWorkPlaneAsItWas()
        {
            var handler = new Model().GetWorkPlaneHandler();
            var plane = new TransformationPlane(new Point(100, 0, 0), new Vector(0, 1, 0), new Vector(-1, 0, 0));
            handler.SetCurrentTransformationPlane(plane);

            var info = new RebarInfo(LBar(), 0);

            // Assert.Same checks reference identity, so the plane in force after the call must be
            // the very object set above; the length stays 1006 in that rotated plane.
            Assert.Same(plane, handler.GetCurrentTransformationPlane());
            Assert.Equal(1006, info[0].Length, 1);
        }

        [Fact]
        public void ContentAttributesReaderAnswersFromTheMacroFolderFiles()
        {
            string macros = null;
            // The folder comes from the host's XS_MACRO_DIRECTORY option, read by ref.
            TeklaStructuresSettings.GetAdvancedOption("XS_MACRO_DIRECTORY", ref macros);
            string folder = Path.Combine(macros, "ContentAttributes");
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "beam_1_0_rebar.cs"),
                "REBAR_POS=Tekla.Structures.String;\nNUMBER=Tekla.Structures.Integer;\n");
            File.WriteAllText(Path.Combine(folder, "rebar_group_1.1_0_rebar.cs"),
                "LENGTH=Tekla.Structures.Double;\n");

            // Each line is NAME=type, and entries from both files must be found, with the second
            // file supplying LENGTH.
            var reader = new ContentAttributesReader();

            Assert.Equal(ContentAttributesReader.TargetTypes.String, reader.GetTargetType("REBAR_POS"));
            Assert.Equal(ContentAttributesReader.TargetTypes.Integer, reader.GetTargetType("NUMBER"));
            Assert.Equal(ContentAttributesReader.TargetTypes.Double, reader.GetTargetType("LENGTH"));
            Assert.Equal(new[] { "Tekla.Structures.String" }, reader.GetTargetInfo("REBAR_POS"));
            // An unlisted name gives NotExist and an empty info list rather than an error.
            Assert.Equal(ContentAttributesReader.TargetTypes.NotExist, reader.GetTargetType("WEIGHT"));
            Assert.Empty(reader.GetTargetInfo("WEIGHT"));
        }

        [Fact]
        public void SecurityRefusesWithoutAndWithAWrongSerial()
        {
            string key = StringTable.GetString(74253);
            // Passing false lets the delete go through when the subkey is absent, so the first
            // check runs with nothing stored.
            Registry.CurrentUser.DeleteSubKeyTree(key, false);
            var security = Security.GetInstance();
            security.SecretProgramNameString = StringTable.GetString(49399);
            security.SecretVersionNumberString = StringTable.GetString(40423);

            Assert.False(security.ObtainPermission(false));

            using (var stored = Registry.CurrentUser.CreateSubKey(key))
                stored.SetValue(StringTable.GetString(74422), "ABCD-1234");
            try
            {
                Assert.False(security.ObtainPermission(false));
                Assert.Equal(StringTable.GetString(74155), security.returnMessage);
            }
            finally
            {
                // Removed in finally so the stored serial does not outlast the test, even when an
                // assertion fails.
                Registry.CurrentUser.DeleteSubKeyTree(key, false);
            }
        }
    }
}
