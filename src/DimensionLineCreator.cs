/*
 * Creates dimension lines for the reinforcement of one part group in a Tekla drawing view.
 * CreateDimensionLines is the entry point. It skips rebar sets filtered out by VisiblePositions.
 * For each remaining set it does one of two things. It can insert a catalog plugin at points from
 * GetDimensionPoints. Or it can run the installer's setup macro to create a distribution line,
 * find that line by comparing the view's straight dimensions before and after, and then restyle
 * it, add dimensions to the part's edges, or both. All settings are properties that must be set
 * before the call. The shared drawer supplies selection, the reinforcement drawing objects indexed
 * by set number, and marking of each created object with its rebar id.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CS_Draw_Rebar_Symbols_DR002;
using pelnovel;
using Tekla.Structures.Catalogs;
using Tekla.Structures.Drawing;
using Tekla.Structures.Geometry3d;
using Tekla.Structures.Model;

using Line = Tekla.Structures.Geometry3d.Line;
using ModelObject = Tekla.Structures.Model.ModelObject;
using Part = Tekla.Structures.Model.Part;
using Plugin = Tekla.Structures.Drawing.Plugin;

/// <summary>
/// An instance keeps its settings between calls, so CreateDimensionLines can be called for several
/// part groups with the same configuration.
/// </summary>
internal class DimensionLineCreator
{

    /// <summary>
    /// Selects what CreateDimensionLines produces for each rebar set; NO turns the whole method
    /// into a no-op.
    /// </summary>
    public enum CreateDimensionLinesOptions
    {
        NO,
        /// <summary>
        /// Keeps only the macro-created distribution line, restyled with StandardValuesName.
        /// </summary>
        ONLY_DISTRIBUTION_LINES,
        /// <summary>
        /// Keeps the distribution line and adds only the shorter of its two dimensions to the part
        /// edges.
        /// </summary>
        DISTRIBUTION_LINES_AND_SMALLEST_DIMENSION_LINE,
        /// <summary>
        /// Keeps the distribution line and adds a dimension from each of its ends to the part edge
        /// on that side.
        /// </summary>
        DISTRIBUTION_LINES_AND_2_DIMENSION_LINES,
        /// <summary>
        /// Uses the distribution line only as a reference for the shorter edge dimension, then
        /// deletes it.
        /// </summary>
        ONLY_SMALLEST_DIMENSION_LINE,
        /// <summary>
        /// Uses the distribution line as a reference for both edge dimensions, then deletes it.
        /// </summary>
        ONLY_2_DIMENSION_LINES,
        /// <summary>
        /// Inserts the catalog plugin with this name at two points, the second placed from
        /// SpacingPercent.
        /// </summary>
        CreateM038,
        /// <summary>
        /// Inserts the catalog plugin with this name at a single point.
        /// </summary>
        CreateM042
    }

    /// <summary>
    /// Filter of rebar class numbers used in CreateDimensionLines. A set is processed when "list
    /// contains its class" equals IsReversed. With IsReversed false the list excludes classes: for
    /// {2,5}, class 3 is processed and class 2 is not. With IsReversed true only the listed classes
    /// are processed.
    /// </summary>
    public class VisibleRebarIndexList : List<int>
    {

        /// <summary>
        /// Set only through the constructor, so the filter's meaning is fixed once the list is
        /// built.
        /// </summary>
        public bool IsReversed
        {
            get
            {
                return this.isReversed;
            }
            private set
            {
                this.isReversed = value;
            }
        }

        public VisibleRebarIndexList(List<int> indexes, bool isReversed) : base(indexes)
        {
            this.IsReversed = isReversed;
        }

        /// <summary>
        /// Joins the numbers with a comma after each, so {2,5} gives "2,5," and an empty list gives
        /// an empty string.
        /// </summary>
        public override string ToString()
        {
            string text = string.Empty;
            foreach (int num in this)
            {
                text = text + num.ToString() + ",";
            }
            return text;
        }

        private bool isReversed;
    }

    /// <summary>
    /// Chooses the swap rule GetDimensionPoints uses to order the two points it returns.
    /// </summary>
    public enum DimensionQuadrant
    {
        FirstQuadrant,
        SecondQuadrant,
        ThirdQuadrant,
        FourthQuadrant
    }

    /// <summary>
    /// VisiblePositions is left null here, so it must be assigned before CreateDimensionLines or
    /// ToString is called. SpacingPercent keeps its default of 0.
    /// </summary>
    public DimensionLineCreator(RebarSymbolsDrawer drawer, SymbolDrawingInstaller installer)
    {
        this.drawer = drawer;
        this.installer = installer;
        this.CreateOption = CreateDimensionLinesOptions.NO;
        this.StandardValuesName = string.Empty;
        this.DimensionAttributesName = string.Empty;
        this.DimensionOffset = 0.0;
        this.MinimumDimensionLength = 0.0;
        this.Quadrant = DimensionQuadrant.FirstQuadrant;
    }

    /// <summary>
    /// When left at the enum's default value, CreateDimensionLines returns without creating
    /// anything.
    /// </summary>
    public RebarSymbolBase.ApplyToObjectsOptions ApplyOptions
    {
        get
        {
            return this.applyOptions;
        }
        set
        {
            this.applyOptions = value;
        }
    }

    /// <summary>
    /// Name of the dimension attribute file that InsertDimension loads for the edge dimensions.
    /// </summary>
    public string DimensionAttributesName
    {
        get
        {
            return this.dimensionAttributesName;
        }
        set
        {
            this.dimensionAttributesName = value;
        }
    }

    /// <summary>
    /// An edge dimension is inserted only when its length exceeds this value by more than 0.0001.
    /// </summary>
    public double MinimumDimensionLength
    {
        get
        {
            return this.minimumDimensionLength;
        }
        set
        {
            this.minimumDimensionLength = value;
        }
    }

    /// <summary>
    /// Used in two ways. For plugins it is the distance the first point is moved along the rebar
    /// line. For edge dimensions it is multiplied by the view scale to give a placement distance.
    /// </summary>
    public double DimensionOffset
    {
        get
        {
            return this.dimensionOffset;
        }
        set
        {
            this.dimensionOffset = value;
        }
    }

    public VisibleRebarIndexList VisiblePositions
    {
        get
        {
            return this.visiblePositions;
        }
        set
        {
            this.visiblePositions = value;
        }
    }

    public CreateDimensionLinesOptions CreateOption
    {
        get
        {
            return this.createOption;
        }
        set
        {
            this.createOption = value;
        }
    }

    /// <summary>
    /// Passed to the plugins' ApplyStandardValues and to the installer's ModifyDimLine; when empty,
    /// distribution lines are not restyled.
    /// </summary>
    public string StandardValuesName
    {
        get
        {
            return this.standardValuesName;
        }
        set
        {
            this.standardValuesName = value;
        }
    }

    /// <summary>
    /// Percentage of the rebar line length used to place the second point of the two-point plugin.
    /// Values outside -500..500 are reset to 0 rather than clamped: 600 becomes 0, while -500 is
    /// kept.
    /// </summary>
    public double SpacingPercent
    {
        get
        {
            return this.spacingPercent;
        }
        set
        {
            if (value < -500.0 || value > 500.0)
            {
                this.spacingPercent = 0.0;
                return;
            }
            this.spacingPercent = value;
        }
    }

    public DimensionQuadrant Quadrant
    {
        get
        {
            return this.quadrant;
        }
        set
        {
            this.quadrant = value;
        }
    }

    /// <summary>
    /// Processes the sets in list order. Each plugin or dimension it creates is marked with the
    /// set's rebar id through the drawer.
    /// </summary>
    public void CreateDimensionLines(RebarSymbolsDrawer.PartGroup partGroup, List<RebarSymbolBase.RebarSetInfo> rebarSets)
    {
        // Nothing is done without an option, without sets, or when the apply options are still at
        // their default.
        if (this.CreateOption == CreateDimensionLinesOptions.NO || rebarSets.Count == 0 || this.ApplyOptions == default(RebarSymbolBase.ApplyToObjectsOptions))
        {
            return;
        }
        // Before any plugin is inserted, the component catalog is scanned for an item with the
        // plugin's name. The scan stops at the first match. If no match is found, no set gets a
        // dimension.
        if (this.CreateOption == CreateDimensionLinesOptions.CreateM038 || this.CreateOption == CreateDimensionLinesOptions.CreateM042)
        {
            ComponentItemEnumerator componentItems = new CatalogHandler().GetComponentItems();
            bool componentFound = false;
            while (!componentFound && componentItems.MoveNext())
            {
                ComponentItem componentItem = componentItems.Current;
                if ((this.CreateOption == CreateDimensionLinesOptions.CreateM038 && componentItem.Name.Equals("M038")) || (this.CreateOption == CreateDimensionLinesOptions.CreateM042 && componentItem.Name.Equals("M042")))
                {
                    componentFound = true;
                }
            }
            if (!componentFound)
            {
                return;
            }
        }
        using (IEnumerator<RebarSymbolBase.RebarSetInfo> enumerator = rebarSets.GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                RebarSymbolBase.RebarSetInfo rebarSetInfo = enumerator.Current;
                // A set is processed only when "its class is in VisiblePositions" equals
                // IsReversed; see VisibleRebarIndexList.
                if (this.VisiblePositions.Contains(Tools.GetModelRebarClass(rebarSetInfo.RebarObject)) == this.VisiblePositions.IsReversed)
                {
                    if (this.CreateOption == CreateDimensionLinesOptions.CreateM038)
                    {
                        Plugin plugin = new Plugin(partGroup.View, "M038");
                        // Two points on the longest segment of a visible bar of the set, ordered
                        // by Quadrant.
                        Point[] dimensionPoints = this.GetDimensionPoints(rebarSetInfo.RebarObject, this.drawer.ReinforcementBases[rebarSetInfo.SetNumber]);
                        // Heights are dropped so the distance and the picker input are taken in
                        // the view plane.
                        dimensionPoints[0].Z = 0.0;
                        dimensionPoints[1].Z = 0.0;
                        // The second point's distance is a percentage of the segment length, with
                        // a magnitude of at least 200. Example: a segment 1500 long at 10 % gives
                        // 150, which is raised to 200. At -10 % it gives -150, which becomes -200.
                        // A SpacingPercent of 0 gives 200.
                        double spacingLength = Geo.GetDistanceBeetveenTwoPoints2D(dimensionPoints[0], dimensionPoints[1]) * (this.spacingPercent / 100.0);
                        if (Compare.LT(Math.Abs(spacingLength), 200.0))
                        {
                            spacingLength = spacingLength < 0.0 ? -200.0 : 200.0;
                        }
                        // The start is moved by DimensionOffset first. The next call receives the
                        // moved start, so the second point is measured from it and not from the
                        // original start.
                        dimensionPoints[0] = Geo.MovePointOnLine(dimensionPoints[0], dimensionPoints[1], this.DimensionOffset);
                        dimensionPoints[1] = Geo.MovePointOnLine(dimensionPoints[0], dimensionPoints[1], spacingLength);
                        PluginPickerInput pluginPickerInput = new PluginPickerInput();
                        PickerInputTwoPoints pickerInputTwoPoints = new PickerInputTwoPoints(partGroup.View, dimensionPoints[0], dimensionPoints[1]);
                        pluginPickerInput.Add(pickerInputTwoPoints);
                        plugin.SetPickerInput(pluginPickerInput);
                        plugin.ApplyStandardValues(this.StandardValuesName);
                        // The set's reinforcement drawing object is selected immediately before
                        // Insert, so the plugin is inserted while that selection is active.
                        this.drawer.SelectSingleObject(this.drawer.ReinforcementBases[rebarSetInfo.SetNumber]);
                        plugin.Insert();
                        this.drawer.MarkWithRebarId(plugin, rebarSetInfo);
                    }
                    else if (this.CreateOption == CreateDimensionLinesOptions.CreateM042)
                    {
                        // The one-point plugin uses the offset start point only; SpacingPercent
                        // plays no part.
                        Plugin plugin2 = new Plugin(partGroup.View, "M042");
                        Point[] dimensionPoints = this.GetDimensionPoints(rebarSetInfo.RebarObject, this.drawer.ReinforcementBases[rebarSetInfo.SetNumber]);
                        dimensionPoints[0].Z = 0.0;
                        dimensionPoints[1].Z = 0.0;
                        dimensionPoints[0] = Geo.MovePointOnLine(dimensionPoints[0], dimensionPoints[1], this.DimensionOffset);
                        PluginPickerInput pluginPickerInput2 = new PluginPickerInput();
                        PickerInputPoint pickerInputPoint = new PickerInputPoint(partGroup.View, dimensionPoints[0]);
                        pluginPickerInput2.Add(pickerInputPoint);
                        plugin2.SetPickerInput(pluginPickerInput2);
                        plugin2.ApplyStandardValues(this.StandardValuesName);
                        this.drawer.SelectSingleObject(this.drawer.ReinforcementBases[rebarSetInfo.SetNumber]);
                        plugin2.Insert();
                        this.drawer.MarkWithRebarId(plugin2, rebarSetInfo);
                    }
                    else
                    {
                        // The macro does not return what it creates, so the view's straight
                        // dimensions are listed before and after it runs and compared.
                        List<StraightDimension> dimensionsBefore = this.drawer.GetViewObjects<StraightDimension>(partGroup.View);
                        this.CreateDistributionLine(rebarSetInfo, partGroup.View);
                        List<StraightDimension> dimensionsAfter = this.drawer.GetViewObjects<StraightDimension>(partGroup.View);
                        // Null when the macro added no straight dimension; that set then gets
                        // nothing more.
                        StraightDimension straightDimension = this.FindNewDimension(dimensionsBefore, dimensionsAfter);
                        if (straightDimension != null)
                        {
                            dimensionsBefore.Add(straightDimension);
                            if (this.CreateOption == CreateDimensionLinesOptions.ONLY_DISTRIBUTION_LINES)
                            {
                                this.ModifyDistributionLine(straightDimension);
                                this.drawer.MarkWithRebarId(straightDimension, rebarSetInfo);
                            }
                            else if (this.CreateOption == CreateDimensionLinesOptions.DISTRIBUTION_LINES_AND_SMALLEST_DIMENSION_LINE || this.CreateOption == CreateDimensionLinesOptions.DISTRIBUTION_LINES_AND_2_DIMENSION_LINES)
                            {
                                this.ModifyDistributionLine(straightDimension);
                                this.drawer.MarkWithRebarId(straightDimension, rebarSetInfo);
                                // Edge dimensions are placed relative to the kept distribution
                                // line, so its distance is added to their offset.
                                this.CreateDimensionsToPartEdges(partGroup, straightDimension, rebarSetInfo);
                            }
                            else if (this.CreateOption == CreateDimensionLinesOptions.ONLY_SMALLEST_DIMENSION_LINE || this.CreateOption == CreateDimensionLinesOptions.ONLY_2_DIMENSION_LINES)
                            {
                                // Edge dimensions are computed from the line's geometry before the
                                // line is deleted; the order matters because the line is needed as
                                // input.
                                this.CreateDimensionsToPartEdges(partGroup, straightDimension, rebarSetInfo);
                                straightDimension.Delete();
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// For example "ONLY_DISTRIBUTION_LINES,2,5,"; requires VisiblePositions to be set.
    /// </summary>
    public override string ToString()
    {
        return this.CreateOption.ToString() + "," + this.VisiblePositions.ToString();
    }

    /// <summary>
    /// Adds dimensions from the ends of a distribution line to the outer faces of the part's solid.
    /// Only lines parallel to the X or Y reference axis are handled; any other line returns with
    /// nothing added. From each end, a probe segment runs outward past the solid's bounding box.
    /// The intersection farthest from the end is taken as the edge.
    /// </summary>
    private void CreateDimensionsToPartEdges(RebarSymbolsDrawer.PartGroup partGroup, StraightDimension distributionLine, RebarSymbolBase.RebarSetInfo rebarSetInfo)
    {
        // Margin that carries each probe segment past the solid's bounding box, so the segment
        // crosses the far face.
        double num = 10.0;
        Solid solid = partGroup.ModelPart.GetSolid();
        // Reference axes from the origin along X and Y, used only for the parallel tests.
        Line line = new Line(new Point(0.0, 0.0, 0.0), new Point(solid.MaximumPoint.X, 0.0, 0.0));
        Line line2 = new Line(new Point(0.0, 0.0, 0.0), new Point(0.0, solid.MaximumPoint.Y, 0.0));
        Line line3 = new Line(distributionLine.StartPoint, distributionLine.EndPoint);
        // The line's up direction, flattened to the view plane and scaled to the line's own
        // distance, so that edge dimensions can be placed beyond it.
        Vector vector = new Vector(distributionLine.UpDirection.X, distributionLine.UpDirection.Y, 0.0);
        vector.Normalize(distributionLine.Distance);
        Point point = null;
        Point point2 = null;
        Point point3 = null;
        Point point4 = null;
        Vector vector2 = new Vector();
        double val = 0.0;
        // Mid-height of the solid, (max + min) / 2. For Z from 0 to 300 it is 150, so the probes
        // cut through the solid's middle and not along a face.
        double val2 = solid.MaximumPoint.Z - (solid.MaximumPoint.Z - solid.MinimumPoint.Z) / 2.0;
        bool flag = Parallel.LineToLine(line, line3);
        if (flag)
        {
            // The lower-X end is probed toward MinimumPoint.X and the higher-X end toward
            // MaximumPoint.X, whichever way the line was drawn.
            if (distributionLine.StartPoint.X < distributionLine.EndPoint.X)
            {
                point = new Point(distributionLine.StartPoint.X, distributionLine.StartPoint.Y, val2);
                point2 = new Point(solid.MinimumPoint.X - num, distributionLine.StartPoint.Y, val2);
                point3 = new Point(distributionLine.EndPoint.X, distributionLine.EndPoint.Y, val2);
                point4 = new Point(solid.MaximumPoint.X + num, distributionLine.EndPoint.Y, val2);
            }
            else
            {
                point = new Point(distributionLine.EndPoint.X, distributionLine.EndPoint.Y, val2);
                point2 = new Point(solid.MinimumPoint.X - num, distributionLine.EndPoint.Y, val2);
                point3 = new Point(distributionLine.StartPoint.X, distributionLine.StartPoint.Y, val2);
                point4 = new Point(solid.MaximumPoint.X + num, distributionLine.StartPoint.Y, val2);
            }
            // Offset in Y for the edge dimensions. It equals the line's distance along its up
            // direction plus DimensionOffset times the view scale. Example: distance 50 up (0,1),
            // offset 10 at scale 20 gives 50 + 200 = 250. With up (0,-1) it gives -50 + 200 = 150.
            Vector vector3 = new Vector(0.0, 1.0, 0.0);
            vector3.Normalize(this.DimensionOffset * partGroup.View.Attributes.Scale);
            Point point5 = new Point(point);
            point5.Translate(vector.X, vector.Y, vector.Z);
            point5.Translate(vector3.X, vector3.Y, vector3.Z);
            val = point5.Y - point.Y;
            vector2 = new Vector(0.0, 1.0, 0.0);
        }
        else if (Parallel.LineToLine(line2, line3))
        {
            // The same scheme as the X case, using Y coordinates and an X offset.
            if (distributionLine.StartPoint.Y < distributionLine.EndPoint.Y)
            {
                point = new Point(distributionLine.StartPoint.X, distributionLine.StartPoint.Y, val2);
                point2 = new Point(distributionLine.StartPoint.X, solid.MinimumPoint.Y - num, val2);
                point3 = new Point(distributionLine.EndPoint.X, distributionLine.EndPoint.Y, val2);
                point4 = new Point(distributionLine.EndPoint.X, solid.MaximumPoint.Y + num, val2);
            }
            else
            {
                point = new Point(distributionLine.EndPoint.X, distributionLine.EndPoint.Y, val2);
                point2 = new Point(distributionLine.EndPoint.X, solid.MinimumPoint.Y - num, val2);
                point3 = new Point(distributionLine.StartPoint.X, distributionLine.StartPoint.Y, val2);
                point4 = new Point(distributionLine.StartPoint.X, solid.MaximumPoint.Y + num, val2);
            }
            Vector vector4 = new Vector(1.0, 0.0, 0.0);
            vector4.Normalize(this.DimensionOffset * partGroup.View.Attributes.Scale);
            Point point6 = new Point(point);
            point6.Translate(vector.X, vector.Y, vector.Z);
            point6.Translate(vector4.X, vector4.Y, vector4.Z);
            val = point6.X - point.X;
            vector2 = new Vector(1.0, 0.0, 0.0);
        }
        else
        {
            return;
        }
        // Each result lists the points where a probe segment meets the solid.
        ArrayList arrayList = solid.Intersect(point, point2);
        ArrayList arrayList2 = solid.Intersect(point3, point4);
        Point point7 = this.GetFarthestPoint(point, arrayList);
        // With no intersection the side's length stays at double.MaxValue, so it never counts as
        // the shorter side and is never inserted.
        double val3 = double.MaxValue;
        if (point7 != null)
        {
            val3 = Geo.GetDistanceBeetveenTwoPoints3D(point, point7);
        }
        Point point8 = this.GetFarthestPoint(point3, arrayList2);
        double val4 = double.MaxValue;
        if (point8 != null)
        {
            val4 = Geo.GetDistanceBeetveenTwoPoints3D(point3, point8);
        }
        // When the distribution line is deleted afterwards, its distance is not added; only the
        // scaled DimensionOffset is used.
        if (this.CreateOption == CreateDimensionLinesOptions.ONLY_SMALLEST_DIMENSION_LINE || this.CreateOption == CreateDimensionLinesOptions.ONLY_2_DIMENSION_LINES)
        {
            val = this.DimensionOffset * partGroup.View.Attributes.Scale;
        }
        // Only the shorter side is tried, and the start side wins ties. If that side is shorter
        // than MinimumDimensionLength, nothing is inserted; the longer side is not used as a
        // fallback.
        if (this.CreateOption == CreateDimensionLinesOptions.DISTRIBUTION_LINES_AND_SMALLEST_DIMENSION_LINE || this.CreateOption == CreateDimensionLinesOptions.ONLY_SMALLEST_DIMENSION_LINE)
        {
            bool flag4 = false;
            if (point7 != null && val3 <= val4)
            {
                flag4 = true;
                if (val3 - this.MinimumDimensionLength > 0.0001)
                {
                    this.InsertDimension(partGroup.View, point, point7, vector2, val, this.DimensionAttributesName, rebarSetInfo);
                }
            }
            if (!flag4 && point8 != null && val4 <= val3 && val4 - this.MinimumDimensionLength > 0.0001)
            {
                this.InsertDimension(partGroup.View, point3, point8, vector2, val, this.DimensionAttributesName, rebarSetInfo);
            }
        }
        else if (this.CreateOption == CreateDimensionLinesOptions.DISTRIBUTION_LINES_AND_2_DIMENSION_LINES || this.CreateOption == CreateDimensionLinesOptions.ONLY_2_DIMENSION_LINES)
        {
            // Each side is inserted independently when it has an intersection and passes the
            // minimum length.
            if (point7 != null && val3 - this.MinimumDimensionLength > 0.0001)
            {
                this.InsertDimension(partGroup.View, point, point7, vector2, val, this.DimensionAttributesName, rebarSetInfo);
            }
            if (point8 != null && val4 - this.MinimumDimensionLength > 0.0001)
            {
                this.InsertDimension(partGroup.View, point3, point8, vector2, val, this.DimensionAttributesName, rebarSetInfo);
            }
        }
    }

    /// <summary>
    /// Selects only the set's reinforcement drawing object, runs the installer's setup macro on
    /// that selection, and then clears the selection. The resulting line is found by the caller,
    /// not returned here.
    /// </summary>
    private void CreateDistributionLine(RebarSymbolBase.RebarSetInfo rebarSetInfo, View view)
    {
        ArrayList arrayList = new ArrayList();
        arrayList.Add(this.drawer.ReinforcementBases[rebarSetInfo.SetNumber]);
        this.drawer.SelectObjects(arrayList);
        this.installer.RunSetupMacro();
        this.drawer.DrawingHandler.GetDrawingObjectSelector().UnselectAllObjects();
    }

    /// <summary>
    /// Builds a copy of the longest bar in the range, moved to the group's customized position.
    /// Spread is the distance from the first bar's line to the last bar's start. The copy is moved
    /// by spread × customPosition minus the longest bar's own distance from that line. Example:
    /// spread 1000, position 0.5, longest bar at 200 gives a move of 300. The source points are not
    /// changed.
    /// </summary>
    private List<Point> GetShiftedRebarPoints(List<List<Point>> rebarPoints, int firstIndex, int lastIndex, double customPosition, Point startPoint, Point endPoint, bool perpendicular)
    {
        Point point = rebarPoints[firstIndex][0];
        Point point2 = rebarPoints[firstIndex][rebarPoints[firstIndex].Count - 1];
        // A bar whose first and last points coincide would give a zero-length line, so its
        // second-to-last point is used instead.
        if (point.Equals(point2))
        {
            if (rebarPoints[0].Count > 2)
            {
                point2 = rebarPoints[firstIndex][rebarPoints[firstIndex].Count - 2];
            }
        }
        Line line = new Line(point, point2);
        double firstToLastDistance = Distance.PointToLine(new Point(rebarPoints[lastIndex][0]), line);
        int longestIndex = this.GetLongestRebarIndex(rebarPoints, firstIndex, lastIndex);
        double longestRebarDistance = Distance.PointToLine(rebarPoints[longestIndex][0], line);
        double offset = firstToLastDistance * customPosition - longestRebarDistance;
        Line line2 = new Line(startPoint, endPoint);
        Vector vector = null;
        if (perpendicular)
        {
            // The start-to-end direction rotated a quarter turn in the XY plane.
            vector = new Vector(-line2.Direction.Y, line2.Direction.X, line2.Direction.Z);
        }
        else
        {
            vector = line2.Direction;
        }
        // Scales the direction vector so its length equals the computed offset.
        vector.Normalize(offset);
        List<Point> list = new List<Point>();
        List<Point> list2 = rebarPoints[longestIndex];
        for (int i = 0; i < list2.Count; i++)
        {
            Point point3 = new Point(list2[i].X, list2[i].Y, list2[i].Z);
            point3.Translate(vector.X, vector.Y, vector.Z);
            list.Add(point3);
        }
        return list;
    }

    /// <summary>
    /// Returns the two endpoints of the longest segment of a visible bar. Each point is moved one
    /// unit along the segment and one unit sideways, then the pair is ordered by Quadrant. If no
    /// segment is found, both points stay at the origin. Sets are handled through their first
    /// rebar, groups through their visible bar, and single rebars directly.
    /// </summary>
    private Point[] GetDimensionPoints(ModelObject rebar, ReinforcementBase reinforcement)
    {
        Point point = new Point();
        Point point2 = new Point();
        Tekla.Structures.Drawing.Line line = null;
        Vector vector = null;
        // Select reads the object's current data from the model before its geometry is queried.
        rebar.Select();
        ArrayList arrayList = new ArrayList();
        int num = 0;
        ReinforcementGroup reinforcementGroup = null;
        RebarGroup rebarGroup = null;
        SingleRebar singleRebar = null;
        RebarSet rebarSet = null;
        ReinforcementBase reinforcementBase = null;
        Vector segmentDirection;
        if (rebar is RebarSet)
        {
            rebarSet = rebar as RebarSet;
            Part part = (Tools.GetModelRebarFather(rebarSet) as Part);
            Solid solid = part.GetSolid();
            reinforcementBase = reinforcement;
            SingleRebar firstRebar = Tools.GetFirstRebarFromRebarSet(rebarSet);
            // Only the first rebar's geometries are kept; they serve as the fallback neighbour if
            // the visible bar is seen end-on.
            if (firstRebar != null)
                arrayList = firstRebar.GetRebarGeometries(false);
        }
        else if (rebar is RebarGroup)
        {
            rebarGroup = rebar as RebarGroup;
            Part part2 = (rebarGroup.Father as Part);
            Solid solid2 = part2.GetSolid();
            reinforcementGroup = (reinforcement as ReinforcementGroup);
            rebarGroup.Select();
            arrayList = rebarGroup.GetRebarGeometries(false);
            // The longest segment is chosen on the group's first bar, and the same index is then
            // applied to the visible bar.
            num = this.GetRebarLongestSegmentIndex(rebarGroup, out segmentDirection);
        }
        else if (rebar is SingleRebar)
        {
            singleRebar = rebar as SingleRebar;
            Part part3 = (singleRebar.Father as Part);
            Solid solid3 = part3.GetSolid();
            singleRebar.Select();
            arrayList = singleRebar.GetRebarGeometries(false);
            num = this.GetRebarLongestSegmentIndex(singleRebar, out segmentDirection);
        }
        if (rebarSet != null)
        {
            Vector vector3 = new Vector();
            List<int> list2 = new List<int>();
            List<List<Point>> rebarSetGeometryPoints = Tools.GetRebarSetGeometryPoints(rebarSet, false);
            int count = rebarSetGeometryPoints.Count;
            ReinforcementBase.ReinforcementVisibilityTypes reinforcementVisibility = (reinforcementBase as ReinforcementSetGroup).Attributes.ReinforcementVisibility;
            // A set with customized visibility gets no segment here, so its points stay at the
            // origin.
            if (reinforcementVisibility != ReinforcementBase.ReinforcementVisibilityTypes.Customized)
            {
                list2 = Tools.GetVisibleRebarPositionsFromReinforcementGroup(count, reinforcementVisibility, false);
                if (list2.Count > 0)
                {
                    List<Point> list3 = rebarSetGeometryPoints.ElementAt(list2.First<int>());
                    if (list3 != null && list3.Count >= 2)
                    {
                        num = this.GetLongestSegmentIndex(list3, out vector3);
                        line = new Tekla.Structures.Drawing.Line(reinforcement.GetView(), list3.ElementAt(num), list3.ElementAt(num + 1));
                        line.StartPoint.Z = 0.0;
                        line.EndPoint.Z = 0.0;
                        // The segment collapses to a point once heights are dropped when the bar
                        // is seen end-on. A neighbouring geometry is then used: index 1 if the
                        // visible bar is bar 0, otherwise index 0. The line becomes a 10-unit stub
                        // perpendicular to the direction toward that neighbour, and that unit
                        // direction becomes the sideways shift.
                        if (Geo.CompareTwoPoints3D(line.StartPoint, line.EndPoint) && arrayList.Count > 1)
                        {
                            int index = 0;
                            if (list2.First<int>() == 0)
                            {
                                index = 1;
                            }
                            RebarGeometry rebarGeometry = arrayList[index] as RebarGeometry;
                            ArrayList points = rebarGeometry.Shape.Points;
                            Tekla.Structures.Drawing.Line line3 = new Tekla.Structures.Drawing.Line(reinforcement.GetView(), points[num] as Point, points[num + 1] as Point);
                            line3.StartPoint.Z = 0.0;
                            line3.EndPoint.Z = 0.0;
                            vector = new Vector(line3.StartPoint - line.StartPoint);
                            vector.Normalize();
                            vector3 = new Vector(vector.Y, -vector.X, vector.Z);
                            Vector vector5 = vector3 * 10.0;
                            line.EndPoint += vector5;
                        }
                    }
                }
            }
        }
        if (rebarGroup != null)
        {
            // Non-customized groups use the bar chosen by GetVisibleRebarIndex; a result of -1
            // leaves the line null.
            if (reinforcementGroup.Attributes.ReinforcementVisibility != ReinforcementBase.ReinforcementVisibilityTypes.Customized)
            {
                int num2 = this.GetVisibleRebarIndex(rebarGroup, reinforcementGroup, false);
                if (num2 >= 0)
                {
                    RebarGeometry rebarGeometry2 = arrayList[num2] as RebarGeometry;
                    if (rebarGeometry2 != null)
                    {
                        ArrayList points2 = rebarGeometry2.Shape.Points;
                        line = new Tekla.Structures.Drawing.Line(reinforcement.GetView(), points2[num] as Point, points2[num + 1] as Point);
                        line.StartPoint.Z = 0.0;
                        line.EndPoint.Z = 0.0;
                        if (Geo.CompareTwoPoints3D(line.StartPoint, line.EndPoint) && arrayList.Count > 1)
                        {
                            int index2 = 0;
                            if (num2 == 0)
                            {
                                index2 = 1;
                            }
                            RebarGeometry rebarGeometry3 = arrayList[index2] as RebarGeometry;
                            if (rebarGeometry2 != null)
                            {
                                ArrayList points3 = rebarGeometry3.Shape.Points;
                                Tekla.Structures.Drawing.Line line4 = new Tekla.Structures.Drawing.Line(reinforcement.GetView(), points3[num] as Point, points3[num + 1] as Point);
                                line4.StartPoint.Z = 0.0;
                                line4.EndPoint.Z = 0.0;
                                vector = new Vector(line4.StartPoint - line.StartPoint);
                                vector.Normalize();
                                Vector vector6 = new Vector(vector.Y, -vector.X, vector.Z);
                                Vector vector7 = vector6 * 10.0;
                                line.EndPoint += vector7;
                            }
                        }
                    }
                }
            }
            else
            {
                // Customized groups use a moved copy of the longest bar, since no real bar marks
                // the visible position.
                List<List<Point>> list7 = this.GetRebarGeometryPoints(rebarGroup, false);
                List<Point> list8 = this.GetShiftedRebarPoints(list7, 0, rebarGroup.GetNumberOfRebars() - 1, reinforcementGroup.ReinforcementCustomPosition, rebarGroup.StartPoint, rebarGroup.EndPoint, false);
                if (list8.Count > 0 && list8.Count > num)
                {
                    line = new Tekla.Structures.Drawing.Line(reinforcement.GetView(), list8[num], list8[num + 1]);
                }
            }
        }
        else if (singleRebar != null)
        {
            // A single rebar uses its first geometry and copies the points so the geometry is not
            // changed.
            RebarGeometry rebarGeometry4 = arrayList[0] as RebarGeometry;
            if (rebarGeometry4 != null)
            {
                ArrayList points4 = rebarGeometry4.Shape.Points;
                line = new Tekla.Structures.Drawing.Line(reinforcement.GetView(), new Point(points4[num] as Point), new Point(points4[num + 1] as Point));
            }
        }
        if (line != null)
        {
            // Unit direction of the segment. Both points are pushed one unit along it. Then both
            // are pushed one unit sideways, either toward the neighbour found above or along (dy,
            // -dx). Example: (0,0)-(100,0) becomes (1,-1)-(101,-1).
            Vector vector8 = new Vector(line.EndPoint - line.StartPoint);
            vector8.Normalize();
            point = line.StartPoint;
            point2 = line.EndPoint;
            point += vector8;
            point2 += vector8;
            if (vector == null)
            {
                vector = new Vector(vector8.Y, -vector8.X, vector8.Z);
            }
            point += vector;
            point2 += vector;
        }
        Vector direction = Geo.GetVectorLineSegment(point2, point);
        direction = direction.GetNormal();
        // Each quadrant swaps the points when the normalized direction has an X or Y component of
        // the sign it tests. For example, under FirstQuadrant a direction of (0,1) is swapped and
        // (1,0) is not.
        if (this.Quadrant == DimensionQuadrant.ThirdQuadrant)
        {
            if (Compare.LT(direction.X, 0.0) || Compare.LT(direction.Y, 0.0))
            {
                Compare.Swap<Point>(ref point, ref point2);
            }
        }
        else if (this.Quadrant == DimensionQuadrant.FourthQuadrant)
        {
            if (Compare.GT(direction.X, 0.0) || Compare.LT(direction.Y, 0.0))
            {
                Compare.Swap<Point>(ref point, ref point2);
            }
        }
        else if (this.Quadrant == DimensionQuadrant.FirstQuadrant)
        {
            if (Compare.LT(direction.X, 0.0) || Compare.GT(direction.Y, 0.0))
            {
                Compare.Swap<Point>(ref point, ref point2);
            }
        }
        else if (this.Quadrant == DimensionQuadrant.SecondQuadrant)
        {
            if (Compare.GT(direction.X, 0.0) || Compare.GT(direction.Y, 0.0))
            {
                Compare.Swap<Point>(ref point, ref point2);
            }
        }
        return new Point[]
        {
            point,
            point2
        };
    }

    /// <summary>
    /// Compares bars by the straight distance from first to last point, not by path length. Ties
    /// keep the earlier bar. An empty range returns firstIndex.
    /// </summary>
    private int GetLongestRebarIndex(List<List<Point>> rebarPoints, int firstIndex, int lastIndex)
    {
        double maxLength = double.MinValue;
        int result = firstIndex;
        for (int i = firstIndex; i <= lastIndex; i++)
        {
            Point point = rebarPoints[i][0];
            Point point2 = rebarPoints[i][rebarPoints[i].Count - 1];
            double length = Distance.PointToPoint(point, point2);
            if (length > maxLength)
            {
                result = i;
                maxLength = length;
            }
        }
        return result;
    }

    /// <summary>
    /// Returns the first dimension in the new list that matches no old one by database identity, or
    /// null when there is none; any further new dimensions are ignored.
    /// </summary>
    private StraightDimension FindNewDimension(List<StraightDimension> oldDimensions, List<StraightDimension> newDimensions)
    {
        for (int i = 0; i < newDimensions.Count; i++)
        {
            int index = oldDimensions.FindIndex((StraightDimension x) => x.IsSameDatabaseObject(newDimensions[i]));
            if (index == -1)
            {
                return newDimensions[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Null for an empty list; otherwise the first point at the greatest 3D distance.
    /// </summary>
    private Point GetFarthestPoint(Point point, ArrayList points)
    {
        int farthestIndex = 0;
        double maxDistance = double.MinValue;
        for (int i = 0; i < points.Count; i++)
        {
            double distance = Geo.GetDistanceBeetveenTwoPoints3D(point, points[i] as Point);
            if (distance > maxDistance)
            {
                maxDistance = distance;
                farthestIndex = i;
            }
        }
        return (points.Count <= 0) ? null : (points[farthestIndex] as Point);
    }

    /// <summary>
    /// Looks only at the first geometry of the reinforcement, i.e. its first bar.
    /// </summary>
    private int GetRebarLongestSegmentIndex(Reinforcement rebar, out Vector direction)
    {
        int result = 0;
        direction = new Vector();
        rebar.Select();
        RebarGeometry rebarGeometry = rebar.GetRebarGeometries(false)[0] as RebarGeometry;
        if (rebarGeometry != null)
        {
            ArrayList points = rebarGeometry.Shape.Points;
            result = this.GetLongestSegmentIndex(points.Cast<Point>().ToList<Point>(), out direction);
        }
        return result;
    }

    /// <summary>
    /// Returns i for the longest segment points[i]→points[i+1], measured with heights dropped.
    /// Segments with equal X and Y are skipped because they vanish in plan. Example:
    /// (0,0,0),(0,0,500),(300,0,500),(300,400,500) skips segment 0 and returns 2 with direction
    /// (0,400,0). If no segment qualifies, the result is 0 and the direction is the first
    /// segment's.
    /// </summary>
    private int GetLongestSegmentIndex(List<Point> points, out Vector direction)
    {
        int result = 0;
        double maxLength = 0.0;
        direction = new Vector();
        if (points.Count <= 0)
        {
            return result;
        }
        direction = new Vector(new Point(points[1]) - new Point(points[0]));
        for (int i = 0; i < points.Count; i++)
        {
            if (i + 1 < points.Count)
            {
                Point point = new Point(points[i]);
                Point point2 = new Point(points[i + 1]);
                if (Compare.NE(point.Y, point2.Y) || Compare.NE(point.X, point2.X))
                {
                    point.Z = 0.0;
                    point2.Z = 0.0;
                    double length = Geo.GetDistanceBeetveenTwoPoints3D(point, point2);
                    if (Compare.GT(length, maxLength))
                    {
                        maxLength = length;
                        result = i;
                        direction = new Vector(point2 - point);
                    }
                }
            }
        }
        return result;
    }

    /// <summary>
    /// One point list per bar geometry. Empty geometries are dropped, so list positions can differ
    /// from geometry indexes.
    /// </summary>
    private List<List<Point>> GetRebarGeometryPoints(Reinforcement rebar, bool withoutClashes)
    {
        List<List<Point>> list = new List<List<Point>>();
        ArrayList rebarGeometries = rebar.GetRebarGeometries(withoutClashes);
        for (int i = 0; i < rebarGeometries.Count; i++)
        {
            ArrayList points = (rebarGeometries[i] as RebarGeometry).Shape.Points;
            List<Point> list2 = new List<Point>();
            for (int j = 0; j < points.Count; j++)
            {
                Point point = points[j] as Point;
                list2.Add(point);
            }
            if (list2.Count > 0)
            {
                list.Add(list2);
            }
        }
        return list;
    }

    /// <summary>
    /// Lists the bar indexes visible under the group's visibility type and returns the middle
    /// entry, or -1 for types not handled here. Examples: All with 5 bars gives 0..4 and returns 2.
    /// FirstAndLast returns 0. OneInTheMiddle with lastIndex 10 returns 3, or 7 when reversed.
    /// TwoInTheMiddle with lastIndex 10 lists {3,4} and returns 3.
    /// </summary>
    private int GetVisibleRebarIndex(RebarGroup rebarGroup, ReinforcementGroup reinforcementGroup, bool reversed)
    {
        List<int> list = new List<int>();
        int result = -1;
        rebarGroup.Select();
        int lastIndex = rebarGroup.GetNumberOfRebars() - 1;
        if (reinforcementGroup.Attributes.ReinforcementVisibility == ReinforcementBase.ReinforcementVisibilityTypes.All)
        {
            int j = 0;
            while (j <= lastIndex)
            {
                list.Add(j);
                j++;
            }
        }
        else if (reinforcementGroup.Attributes.ReinforcementVisibility == ReinforcementBase.ReinforcementVisibilityTypes.First)
        {
            if (reversed)
            {
                list.Add(lastIndex);
            }
            else
            {
                list.Add(0);
            }
        }
        else if (reinforcementGroup.Attributes.ReinforcementVisibility == ReinforcementBase.ReinforcementVisibilityTypes.Last)
        {
            if (reversed)
            {
                list.Add(0);
            }
            else
            {
                list.Add(lastIndex);
            }
        }
        else if (reinforcementGroup.Attributes.ReinforcementVisibility == ReinforcementBase.ReinforcementVisibilityTypes.FirstAndLast)
        {
            list.Add(0);
            list.Add(lastIndex);
        }
        else if (reinforcementGroup.Attributes.ReinforcementVisibility == ReinforcementBase.ReinforcementVisibilityTypes.OneInTheMiddle)
        {
            // 35 % of the last index, truncated toward zero: 10 × 0.35 = 3.5 gives 3.
            int middleIndex = (int)((double)lastIndex * 0.35);
            if (reversed)
            {
                middleIndex = lastIndex - middleIndex;
            }
            list.Add(middleIndex);
        }
        else if (reinforcementGroup.Attributes.ReinforcementVisibility == ReinforcementBase.ReinforcementVisibilityTypes.TwoInTheMiddle)
        {
            int middleIndex = (int)((double)lastIndex * 0.35);
            if (reversed)
            {
                middleIndex = lastIndex - middleIndex;
                list.Add(middleIndex - 1);
                list.Add(middleIndex);
            }
            else
            {
                list.Add(middleIndex);
                list.Add(middleIndex + 1);
            }
        }
        if (list.Count > 1)
        {
            // With two entries, (2 - 1) / 2 = 0 picks the first.
            result = list[(list.Count - 1) / 2];
        }
        else if (list.Count == 1)
        {
            result = list[0];
        }
        return result;
    }

    /// <summary>
    /// Attributes start from the set's reinforcement drawing object and are then overwritten by the
    /// named attribute file. Placing is forced to Fixed so the given distance is kept as set. The
    /// points are copied before use.
    /// </summary>
    private void InsertDimension(View view, Point startPoint, Point endPoint, Vector upDirection, double distance, string attributesName, RebarSymbolBase.RebarSetInfo rebarSetInfo)
    {
        StraightDimensionSet.StraightDimensionSetAttributes straightDimensionSetAttributes = new StraightDimensionSet.StraightDimensionSetAttributes(this.drawer.ReinforcementBases[rebarSetInfo.SetNumber]);
        straightDimensionSetAttributes.LoadAttributes(attributesName);
        straightDimensionSetAttributes.Placing.Placing = DimensionSetBaseAttributes.Placings.Fixed;
        StraightDimension straightDimension = new StraightDimension(view, new Point(startPoint), new Point(endPoint), upDirection, distance, straightDimensionSetAttributes);
        straightDimension.Insert();
        this.drawer.MarkWithRebarId(straightDimension, rebarSetInfo);
    }

    /// <summary>
    /// Does nothing when StandardValuesName is empty; otherwise the line is selected alone,
    /// restyled by the installer, and the selection is cleared.
    /// </summary>
    private void ModifyDistributionLine(StraightDimension distributionLine)
    {
        if (!string.IsNullOrEmpty(this.StandardValuesName))
        {
            ArrayList arrayList = new ArrayList();
            arrayList.Add(distributionLine);
            this.drawer.SelectObjects(arrayList);
            this.installer.ModifyDimLine(this.StandardValuesName);
            this.drawer.DrawingHandler.GetDrawingObjectSelector().UnselectAllObjects();
        }
    }

    /// <summary>
    /// Limited to -500..500 by the SpacingPercent setter.
    /// </summary>
    private double spacingPercent;

    private SymbolDrawingInstaller installer;

    /// <summary>
    /// Shared with the caller; supplies selection, view queries, reinforcement drawing objects by
    /// set number, and rebar-id marking.
    /// </summary>
    private RebarSymbolsDrawer drawer;

    private RebarSymbolBase.ApplyToObjectsOptions applyOptions;

    private string dimensionAttributesName;

    private double minimumDimensionLength;

    private double dimensionOffset;

    /// <summary>
    /// Null until assigned; CreateDimensionLines and ToString both read it.
    /// </summary>
    private VisibleRebarIndexList visiblePositions;

    private CreateDimensionLinesOptions createOption;

    private string standardValuesName;

    private DimensionQuadrant quadrant;
}
