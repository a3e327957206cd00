/*
 * Helpers for drawing rebar symbols: a default style name, a routine that inserts two solid lines
 * from one shared start point into a drawing view, and a table of labels read from the string
 * table.
 */
using System;
using System.Text;

internal class DrawingHelper
{
    public const string DefaultStyleName = "standard";

    /// <summary>
    /// Inserts two lines that both start at pointA: one to pointB with the first attributes and one
    /// to pointC with the second. Each end point is passed as a new Point built from the argument,
    /// not as the argument itself.
    /// </summary>
    public static void DrawSymbolLines(Tekla.Structures.Drawing.View view, Tekla.Structures.Geometry3d.Point pointA, Tekla.Structures.Geometry3d.Point pointB, Tekla.Structures.Geometry3d.Point pointC)
    {
        Tekla.Structures.Drawing.Line.LineAttributes configLine = new Tekla.Structures.Drawing.Line.LineAttributes();
        // The two attribute sets differ only in color, so the A–B segment and the A–C segment can
        // be told apart in the drawing.
        configLine.Line.Color = (Tekla.Structures.Drawing.DrawingColors)160;
        configLine.Line.Type = Tekla.Structures.Drawing.LineTypes.SolidLine;

        Tekla.Structures.Drawing.Line.LineAttributes configLine2 = new Tekla.Structures.Drawing.Line.LineAttributes();
        configLine2.Line.Color = (Tekla.Structures.Drawing.DrawingColors)161;
        configLine2.Line.Type = Tekla.Structures.Drawing.LineTypes.SolidLine;

        // The A–B line is inserted before the A–C line. Nothing is drawn into the view until
        // Insert is called.
        new Tekla.Structures.Drawing.Line(view, new Tekla.Structures.Geometry3d.Point(pointA), new Tekla.Structures.Geometry3d.Point(pointB), configLine).Insert();
        new Tekla.Structures.Drawing.Line(view, new Tekla.Structures.Geometry3d.Point(pointA), new Tekla.Structures.Geometry3d.Point(pointC), configLine2).Insert();
    }

    /// <summary>
    /// Holds 21 labels, resolved once when the class is first initialized. Any change to the string
    /// table after that is not picked up.
    /// </summary>
    public static readonly string[] LocalizedLabels = new string[]
                                                      {
                                                        StringTable.GetString(36775), StringTable.GetString(36777), StringTable.GetString(36764),
                                                        StringTable.GetString(36738), StringTable.GetString(36725), StringTable.GetString(36729),
                                                        StringTable.GetString(36717), StringTable.GetString(36691), StringTable.GetString(36678),
                                                        StringTable.GetString(36682), StringTable.GetString(36658), StringTable.GetString(36646),
                                                        StringTable.GetString(36650), StringTable.GetString(36632), StringTable.GetString(36623),
                                                        StringTable.GetString(35065), StringTable.GetString(35043), StringTable.GetString(35028),
                                                        StringTable.GetString(35032), StringTable.GetString(34998), StringTable.GetString(34979)
                                                      };
}
