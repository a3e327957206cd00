/*
 * Places text marks beside the start and end of reinforcement bar paths in a Tekla drawing view.
 * ProcessReinforcements gathers the part's reinforcements whose class matches a configured
 * position pair and whose note slot has a note turned on. It sorts them into inherited lists by
 * kind, and each list is replaced by the result of ExtractMatchingGroups before drawing. Per-kind
 * methods pick which bar paths to annotate from the drawing object's visibility setting, then hand
 * each path to DrawNotesOnPath. DrawNotesOnPath inserts a mark at the view centre, reads its size,
 * and moves it to the point GetNotePosition derives from the segment direction, the mark's
 * bounding box and the bar size. StartPoints and EndPoints are emptied before each reinforcement
 * object is drawn.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Tekla.Structures.Drawing;
using Tekla.Structures.Geometry3d;
using Tekla.Structures.Model;
using CS_Draw_Rebar_Symbols_DR002;
using Point = Tekla.Structures.Geometry3d.Point;
using Line = Tekla.Structures.Geometry3d.Line;
using View = Tekla.Structures.Drawing.View;
using TsPart = Tekla.Structures.Model.Part;
using RepresentationTypes = Tekla.Structures.Drawing.ReinforcementBase.ReinforcementRepresentationTypes;
using VisibilityTypes = Tekla.Structures.Drawing.ReinforcementBase.ReinforcementVisibilityTypes;

/// <summary>
/// Fields such as ApplyOptions, PositionPairs, drawingContext, mainForm and the reinforcement lists
/// are not declared here, so they come from RebarSymbolBase.
/// </summary>
class RebarNoteDrawer : RebarSymbolBase
{
    /// <summary>
    /// NOTHING turns a note off. IN keeps the mark over the bar near its end, while OUT pushes it
    /// past the end (see sideSign in GetNotePosition). For a non-vertical bar, TOP puts the mark on
    /// the side with positive Y and BOTTOM on the side with negative Y; for an exactly vertical bar
    /// they give +X and -X. MIDDLE keeps the mark on the bar's own line, beyond the end.
    /// </summary>
    public enum NotePosition { NOTHING, TOP_IN, TOP_OUT, MIDDLE, BOTTOM_OUT, BOTTOM_IN };
    /// <summary>
    /// Start uses the path's first segment with the slot's first note; End uses the last segment
    /// with the second note.
    /// </summary>
    public enum NoteSide { Start, End };

    /// <summary>
    /// A segment's X or Y change within ±0.0001 counts as zero, so near-axis segments are treated
    /// as exactly horizontal or vertical.
    /// </summary>
    private const double Tolerance = 0.0001;

    /// <summary>
    /// The two note settings for one position group. The text values are not printed as written:
    /// CreateNoteMark passes them to LoadAttributes as the name of an attributes file.
    /// </summary>
    public class NoteSlot
    {
        string mSecondText;
        NotePosition mSecondPosition;
        string mFirstText;
        NotePosition mFirstPosition;
        
        public string SecondText
        {
            get { return mSecondText; }
            set { mSecondText = value; }
        }
        public NotePosition SecondPosition
        {
            get { return mSecondPosition; }
            set { mSecondPosition = value; }
        }
        public string FirstText
        {
            get { return mFirstText; }
            set { mFirstText = value; }
        }
        public NotePosition FirstPosition
        {
            get { return mFirstPosition; }
            set { mFirstPosition = value; }
        }

        /// <summary>
        /// The four fields are joined in a fixed order, first position, first text, second
        /// position, second text, with the same StringTable string between each.
        /// </summary>
        public override string ToString()
        {
            return FirstPosition.ToString() + StringTable.GetString(36787) + FirstText + StringTable.GetString(36787) + SecondPosition.ToString() + StringTable.GetString(36787) + SecondText;
        }
    }
    

    /// <summary>
    /// Caches the last result of HasSomethingToDraw; it changes only when UpdateHasNotes is called.
    /// </summary>
    private bool mHasNotes;
    private NoteSlot[] mNoteSlots;
    /// <summary>
    /// Starts false and is read and written only through DeleteNotes here.
    /// </summary>
    private bool mDeleteNotes;

    public RebarNoteDrawer(MainForm form, RebarSymbolsDrawer inSymbolsDrawer) : base(form, inSymbolsDrawer)
    {
        // Exactly four slots exist. Every PositionPairs GroupIndex and RebarSetInfo ActualPosition
        // must fall in 0..3, or slot lookups throw IndexOutOfRangeException.
        mNoteSlots = new NoteSlot[]{new NoteSlot(), new NoteSlot(), new NoteSlot(), new NoteSlot()};
        mDeleteNotes = false;
    }

    public bool HasNotes
    {
        get { return mHasNotes; }
        private set { mHasNotes = value; }
    }

    /// <summary>
    /// Returns the array itself, so callers change slot settings in place even though the property
    /// cannot be reassigned from outside.
    /// </summary>
    public NoteSlot[] NoteSlots
    {
        get { return mNoteSlots; }
        private set { mNoteSlots = value; }
    }

    public bool DeleteNotes
    {
        get { return mDeleteNotes; }
        set { mDeleteNotes = value; }
    }

    /// <summary>
    /// Collects and annotates the reinforcements of one part in one view. Collection finishes
    /// before any drawing starts, and the five kinds are drawn in a fixed order: single bars,
    /// groups, sets, meshes, strands.
    /// </summary>
    public void ProcessReinforcements(TsPart inPart, View inView)
    {
        // With nothing to apply, the method returns before clearing, so the lists keep whatever
        // the previous call left.
        if (ApplyOptions == ApplyToObjectsOptions.NOTHING)
            return;

        // The inherited lists are reused on every call, so they are cleared to stop a previous
        // part's reinforcements being drawn again.
        SingleRebars.Clear();
        RebarGroups.Clear();
        RebarSets.Clear();
        Meshes.Clear();
        Strands.Clear();

        ModelObjectEnumerator reinforcementEnum = inPart.GetReinforcements();

        while (reinforcementEnum.MoveNext())
        {
            // Objects that are not Reinforcement are skipped.
            Reinforcement rebar = reinforcementEnum.Current as Reinforcement;

            if (rebar != null)
            {
                // A negative index means no position pair is configured for this bar class, so the
                // bar gets no notes.
                int pairIndex = FindPairIndex(rebar.Class);
                if (pairIndex >= 0)
                {
                    // Maps the model ID to the index of the matching drawing reinforcement; a
                    // negative result means this drawing does not show the bar.
                    int rebarIndex = drawingContext.FindReinforcementIndex(rebar.Identifier.ID);

                    if (rebarIndex >= 0)
                    {
                        bool needThisRebar = true;

                        // In selected-rebars mode, a bar is kept only if drawingContext reports it
                        // selected in this view.
                        if (mainForm.ActualClickedButton == MainForm.ButtonClickedOptions.SELECTED_REBARS && rebarIndex >= 0)
                            needThisRebar = drawingContext.IsViewSelected(rebarIndex, inView);

                        if (needThisRebar)
                        {
                            // Both entries hold the pair's group index, so the first-note and
                            // second-note checks below read the same slot.
                            int [] slotIndexes = new int[2] {PositionPairs[pairIndex].GroupIndex, PositionPairs[pairIndex].GroupIndex};

                            // A bar with neither note turned on is dropped here, so its polylines
                            // are never fetched.
                            if (NoteSlots[slotIndexes[0]].FirstPosition != NotePosition.NOTHING || NoteSlots[slotIndexes[1]].SecondPosition != NotePosition.NOTHING)
                            {
                                List<List<Point>> rebarPaths = drawingContext.GetRebarPolylines(rebar, true);

                                // MESHES_ONLY skips all the non-mesh kinds below; REBARS_ONLY
                                // skips meshes at the following check.
                                if (ApplyOptions != ApplyToObjectsOptions.MESHES_ONLY)
                                {
                                    if (reinforcementEnum.Current is SingleRebar)
                                        SingleRebars.Add(new RebarSetInfo(reinforcementEnum.Current as SingleRebar, slotIndexes, rebarIndex, rebarPaths));
                                    else if (reinforcementEnum.Current is RebarGroup)
                                        RebarGroups.Add(new RebarSetInfo(reinforcementEnum.Current as RebarGroup, slotIndexes, rebarIndex, rebarPaths));
                                    else if (reinforcementEnum.Current is RebarSet)
                                        RebarSets.Add(new RebarSetInfo(reinforcementEnum.Current as RebarSet, slotIndexes, rebarIndex, rebarPaths));
                                    else if (reinforcementEnum.Current is RebarStrand)
                                        Strands.Add(new RebarSetInfo(reinforcementEnum.Current as RebarStrand, slotIndexes, rebarIndex, rebarPaths));
                                }

                                if (ApplyOptions != ApplyToObjectsOptions.REBARS_ONLY && reinforcementEnum.Current is RebarMesh)
                                    Meshes.Add(new RebarSetInfo(reinforcementEnum.Current as RebarMesh, slotIndexes, rebarIndex, rebarPaths));
                            }
                        }
                    }
                }
            }
        }

        // Each list is replaced by what ExtractMatchingGroups returns, and only those entries are
        // drawn.
        SingleRebars = ExtractMatchingGroups(SingleRebars);
        foreach (RebarSetInfo singleRebarInfo in SingleRebars)
            DrawSingleRebarNotes(singleRebarInfo, inView);

        RebarGroups = ExtractMatchingGroups(RebarGroups);
        foreach (RebarSetInfo groupInfo in RebarGroups)
            DrawGroupNotes(groupInfo, inView);

        RebarSets = ExtractMatchingGroups(RebarSets);
        foreach (RebarSetInfo setInfo in RebarSets)
            DrawGroupNotes(setInfo, inView);

        Meshes = ExtractMatchingGroups(Meshes);
        foreach (RebarSetInfo meshInfo in Meshes)
            DrawMeshNotes(meshInfo, inView);

        Strands = ExtractMatchingGroups(Strands);
        foreach (RebarSetInfo strandInfo in Strands)
            DrawStrandNotes(strandInfo, inView);
    }

    /// <summary>
    /// Call this after changing ApplyOptions, PositionPairs or slot settings, so HasNotes matches
    /// them.
    /// </summary>
    public void UpdateHasNotes()
    {
        HasNotes = HasSomethingToDraw();
    }

    /// <summary>
    /// Returns true as soon as any configured pair's slot has either note turned on. It returns
    /// false if there are no pairs, or if ApplyOptions is NOTHING.
    /// </summary>
    public override bool HasSomethingToDraw()
    {
        if (ApplyOptions == ApplyToObjectsOptions.NOTHING)
            return false;

        for (int pairIndex = 0; pairIndex < PositionPairs.Count; pairIndex++)
        {
            int slotIndex = PositionPairs[pairIndex].GroupIndex;

            if (NoteSlots[slotIndex].FirstPosition != NotePosition.NOTHING || NoteSlots[slotIndex].SecondPosition != NotePosition.NOTHING)
                return true;
        }

        return false;
    }

    /// <summary>
    /// Annotates a rebar group; RebarSets also come here and are cast to RebarGroup.
    /// </summary>
    private void DrawGroupNotes(RebarSetInfo inGroupInfo, View inView)
    {
        RebarGroup rebarGroup = (RebarGroup)inGroupInfo.RebarObject;

        double rebarSize;
        // The size is parsed with a culture whose name comes from StringTable. On parse failure
        // TryParse leaves 0, so the size-based spacing in GetNotePosition drops out.
        double.TryParse(rebarGroup.Size, NumberStyles.Float, new CultureInfo(StringTable.GetString(36789)).NumberFormat, out rebarSize);

        ReinforcementGroup drawingGroup = (ReinforcementGroup)drawingContext.ReinforcementBases[inGroupInfo.SetNumber];
        // Select loads the drawing object's current attributes, so the visibility and
        // representation read next match the drawing.
        drawingGroup.Select();

        VisibilityTypes visibility = drawingGroup.Attributes.ReinforcementVisibility;
        RepresentationTypes representation = drawingGroup.Attributes.ReinforcementRepresentation;

        // Emptied per object, so points kept from the previous reinforcement object don't carry
        // over.
        StartPoints.Clear();
        EndPoints.Clear();

        // Passes the whole path range, 0 to Count, so visibility selects among all the group's
        // bars.
        DrawByVisibility(inView, inGroupInfo, visibility, 0, inGroupInfo.Paths.Count, rebarSize, representation);

        // Customized visibility has no case in DrawByVisibility. Instead an extra path is built
        // from the custom position and the group's start and end points. It is appended to Paths,
        // which changes the info's path list, and drawn at the last index.
        if (visibility == VisibilityTypes.Customized)
        {
            List<Point> customPath = drawingContext.BuildOffsetPoints(inGroupInfo.Paths, 0, inGroupInfo.Paths.Count - 1,
                drawingGroup.ReinforcementCustomPosition, rebarGroup.StartPoint, rebarGroup.EndPoint, false);
            inGroupInfo.Paths.Add(customPath);
            DrawNotesOnPath(inView, drawingContext.ReinforcementBases[inGroupInfo.SetNumber], inGroupInfo, inGroupInfo.Paths.Count - 1, rebarSize, representation);
        }
    }

    /// <summary>
    /// A mesh has longitudinal and cross bars, each with its own size and visibility; they are
    /// handled as two sub-ranges of one path list.
    /// </summary>
    private void DrawMeshNotes(RebarSetInfo inMeshInfo, View inView)
    {
        RebarMesh rebarMesh = (RebarMesh)inMeshInfo.RebarObject;

        double longitudinalSize;
        double.TryParse(rebarMesh.LongitudinalSize, NumberStyles.Float, new CultureInfo(StringTable.GetString(36789)).NumberFormat, out longitudinalSize);

        double crossSize;
        double.TryParse(rebarMesh.CrossSize, NumberStyles.Float, new CultureInfo(StringTable.GetString(36789)).NumberFormat, out crossSize);

        int longitudinalFirst;
        int longitudinalCount;
        drawingContext.FindMeshLongitudinalBars(rebarMesh, out longitudinalFirst, out longitudinalCount);

        // The two kinds are taken as contiguous blocks. Example with 12 paths: longitudinal first
        // 0, count 5 gives cross first 5, count 7; longitudinal first 7, count 5 gives cross first
        // 0, count 7.
        int crossFirst = longitudinalFirst == 0 ? longitudinalCount : 0;
        // Counted before any custom path is appended, so appended paths never fall inside the
        // cross range.
        int crossCount = inMeshInfo.Paths.Count - longitudinalCount;

        ReinforcementMesh drawingMesh = (ReinforcementMesh)drawingContext.ReinforcementBases[inMeshInfo.SetNumber];
        drawingMesh.Select();

        RepresentationTypes representation = drawingMesh.Attributes.ReinforcementRepresentation;
        VisibilityTypes longitudinalVisibility = drawingMesh.Attributes.MeshReinforcementVisibilityLongitudinal;
        VisibilityTypes crossVisibility = drawingMesh.Attributes.MeshReinforcementVisibilityCrossing;

        StartPoints.Clear();
        EndPoints.Clear();

        // Symbol representation gets no notes; the point lists are still cleared before returning.
        if (representation == RepresentationTypes.Symbol)
            return;

        DrawByVisibility(inView, inMeshInfo, longitudinalVisibility, longitudinalFirst, longitudinalCount, longitudinalSize, representation);

        if (longitudinalVisibility == VisibilityTypes.Customized)
        {
            // The longitudinal custom path is appended after the existing paths, so it does not
            // shift the cross range computed above.
            List<Point> customPath = drawingContext.BuildOffsetPoints(inMeshInfo.Paths, longitudinalFirst, longitudinalFirst + longitudinalCount - 1,
                drawingMesh.ReinforcementCustomPositionLongitudinal, rebarMesh.StartPoint, rebarMesh.EndPoint, true);
            inMeshInfo.Paths.Add(customPath);
            DrawNotesOnPath(inView, drawingContext.ReinforcementBases[inMeshInfo.SetNumber], inMeshInfo, inMeshInfo.Paths.Count - 1, longitudinalSize, representation);
        }

        DrawByVisibility(inView, inMeshInfo, crossVisibility, crossFirst, crossCount, crossSize, representation);

        if (crossVisibility == VisibilityTypes.Customized)
        {
            List<Point> customPath = drawingContext.BuildOffsetPoints(inMeshInfo.Paths, crossFirst, crossFirst + crossCount - 1,
                drawingMesh.ReinforcementCustomPositionCrossing, rebarMesh.StartPoint, rebarMesh.EndPoint, false);
            inMeshInfo.Paths.Add(customPath);
            DrawNotesOnPath(inView, drawingContext.ReinforcementBases[inMeshInfo.SetNumber], inMeshInfo, inMeshInfo.Paths.Count - 1, crossSize, representation);
        }
    }

    /// <summary>
    /// Strands follow the group flow. For Customized, though, path 0 is annotated instead of a
    /// built custom path.
    /// </summary>
    private void DrawStrandNotes(RebarSetInfo inStrandInfo, View inView)
    {
        double strandSize;
        double.TryParse(((RebarStrand)inStrandInfo.RebarObject).Size, NumberStyles.Float, new CultureInfo(StringTable.GetString(36789)).NumberFormat, out strandSize);

        ReinforcementStrand drawingStrand = (ReinforcementStrand)drawingContext.ReinforcementBases[inStrandInfo.SetNumber];
        drawingStrand.Select();

        VisibilityTypes visibility = drawingStrand.Attributes.ReinforcementVisibility;
        RepresentationTypes representation = drawingStrand.Attributes.ReinforcementRepresentation;

        StartPoints.Clear();
        EndPoints.Clear();

        DrawByVisibility(inView, inStrandInfo, visibility, 0, inStrandInfo.Paths.Count, strandSize, representation);

        if (visibility == VisibilityTypes.Customized)
            DrawNotesOnPath(inView, drawingContext.ReinforcementBases[inStrandInfo.SetNumber], inStrandInfo, 0, strandSize, representation);
    }

    /// <summary>
    /// A single bar ignores visibility and annotates only its first path.
    /// </summary>
    private void DrawSingleRebarNotes(RebarSetInfo inRebarInfo, View inView)
    {
        double rebarSize;
        double.TryParse(((SingleRebar)inRebarInfo.RebarObject).Size, NumberStyles.Float, new CultureInfo(StringTable.GetString(36789)).NumberFormat, out rebarSize);

        ReinforcementBase drawingRebar = drawingContext.ReinforcementBases[inRebarInfo.SetNumber];
        drawingRebar.Select();

        RepresentationTypes representation = drawingRebar.Attributes.ReinforcementRepresentation;

        StartPoints.Clear();
        EndPoints.Clear();

        DrawNotesOnPath(inView, drawingContext.ReinforcementBases[inRebarInfo.SetNumber], inRebarInfo, 0, rebarSize, representation);
    }

    /// <summary>
    /// Picks path indexes within [inFirst, inFirst + inCount) from the visibility setting. Example
    /// with inFirst 5, inCount 7: First draws 5, Last draws 11, FirstAndLast draws both. Customized
    /// and unlisted values draw nothing here.
    /// </summary>
    private void DrawByVisibility(View inView, RebarSetInfo inInfo, VisibilityTypes inVisibility, int inFirst, int inCount,
        double inRebarSize, RepresentationTypes inRepresentation)
    {
        if (inVisibility == VisibilityTypes.All)
        {
            for (int i = inFirst; i < inFirst + inCount; i++)
                DrawNotesOnPath(inView, drawingContext.ReinforcementBases[inInfo.SetNumber], inInfo, i, inRebarSize, inRepresentation);
        }

        if (inVisibility == VisibilityTypes.First || inVisibility == VisibilityTypes.FirstAndLast)
            DrawNotesOnPath(inView, drawingContext.ReinforcementBases[inInfo.SetNumber], inInfo, inFirst, inRebarSize, inRepresentation);

        if (inVisibility == VisibilityTypes.Last || inVisibility == VisibilityTypes.FirstAndLast)
            DrawNotesOnPath(inView, drawingContext.ReinforcementBases[inInfo.SetNumber], inInfo, inFirst + inCount - 1, inRebarSize, inRepresentation);

        if (inVisibility == VisibilityTypes.OneInTheMiddle || inVisibility == VisibilityTypes.TwoInTheMiddle)
        {
            // The middle index comes from drawingContext.GetLabelOffset(inCount) relative to
            // inFirst. TwoInTheMiddle also draws the next path after it.
            int middleOffset = drawingContext.GetLabelOffset(inCount);
            DrawNotesOnPath(inView, drawingContext.ReinforcementBases[inInfo.SetNumber], inInfo, inFirst + middleOffset, inRebarSize, inRepresentation);

            if (inVisibility == VisibilityTypes.TwoInTheMiddle)
                DrawNotesOnPath(inView, drawingContext.ReinforcementBases[inInfo.SetNumber], inInfo, inFirst + middleOffset + 1, inRebarSize, inRepresentation);
        }
    }

    /// <summary>
    /// Draws up to two marks on one path: the first at the start using segment 0→1, the second at
    /// the end using the last segment.
    /// </summary>
    private void DrawNotesOnPath(View inView, DrawingObject inDrawingObject, RebarSetInfo inInfo, int inPathIndex,
        double inRebarSize, RepresentationTypes inRepresentation)
    {
        List<Point> path = inInfo.Paths[inPathIndex];
        bool alreadyRegistered = false;
        bool sharesEnd = false;

        // Registration happens before the length check, so a path is registered even when it is
        // too short to annotate.
        RegisterPointPath(path, out alreadyRegistered, out sharesEnd);

        // A single-point path has no segment to measure a direction from, and an
        // already-registered path is not annotated twice.
        if (path.Count < 2 || alreadyRegistered)
            return;

        // The slot comes from the info's ActualPosition, not from the slot indexes given when the
        // info was built.
        if (NoteSlots[inInfo.ActualPosition].FirstPosition != NotePosition.NOTHING)
        {
            Mark firstMark = CreateNoteMark(inView, inDrawingObject, inInfo, NoteSlots[inInfo.ActualPosition].FirstText);

            if (firstMark != null)
            {
                // The mark has already been inserted at the view centre, so its bounding box
                // exists and GetNotePosition can size the offsets. Modify then writes the new
                // insertion point back to the drawing.
                firstMark.Select();
                firstMark.InsertionPoint = GetNotePosition(firstMark, path, NoteSide.Start, NoteSlots[inInfo.ActualPosition].FirstPosition, 0,
                    inRepresentation, inRebarSize);
                firstMark.Modify();
                drawingContext.MarkWithRebarId(firstMark, inInfo);
            }
        }

        // The second note is skipped when it is off, or when RegisterPointPath reported a shared
        // end and a first note is on.
        if (NoteSlots[inInfo.ActualPosition].SecondPosition == NotePosition.NOTHING ||
            (sharesEnd && NoteSlots[inInfo.ActualPosition].FirstPosition != NotePosition.NOTHING))
            return;

        Mark secondMark = CreateNoteMark(inView, inDrawingObject, inInfo, NoteSlots[inInfo.ActualPosition].SecondText);

        if (secondMark == null)
            return;

        secondMark.Select();
        // Index Count-2 makes GetNotePosition use the last segment, Count-2 → Count-1.
        secondMark.InsertionPoint = GetNotePosition(secondMark, path, NoteSide.End, NoteSlots[inInfo.ActualPosition].SecondPosition, path.Count - 2,
            inRepresentation, inRebarSize);
        secondMark.Modify();
        drawingContext.MarkWithRebarId(secondMark, inInfo);
    }

    /// <summary>
    /// Returns an insertion point for a mark next to the segment inIndex→inIndex+1. An anchor is
    /// placed at the segment's start or end. Two box corners around that anchor give the mark's
    /// extent along the bar and across it, and bar-size clearances are added. The result is the
    /// segment start moved by one vector along the bar and one across it.
    /// </summary>
    private Point GetNotePosition(Mark inMark, List<Point> inPath, NoteSide inSide, NotePosition inPosition, int inIndex,
        RepresentationTypes inRepresentation, double inRebarSize)
    {
        // Copies are flattened to Z = 0 so all direction and distance work happens in the view
        // plane, and the path's own points stay unchanged.
        Point startPoint = new Point(inPath[inIndex]);
        Point endPoint = new Point(inPath[inIndex + 1]);
        startPoint.Z = 0d;
        endPoint.Z = 0d;

        Line segmentLine = new Line(startPoint, endPoint);
        // A separate copy, because later steps zero and rescale direction.
        Vector direction = new Vector(segmentLine.Direction.X, segmentLine.Direction.Y, segmentLine.Direction.Z);
        Vector normal = new Vector();
        double segmentLength = pelnovel.Geo.GetDistanceBeetveenTwoPoints3D(startPoint, endPoint);

        // The default along offset is the full segment length, which carries the result from the
        // segment start to its end for End notes. Every Start case resets it to 0.
        double alongOffset = segmentLength;
        double acrossOffset = 0d;
        RectangleBoundingBox markBox = inMark.GetAxisAlignedBoundingBox();
        Point delta = endPoint - startPoint;
        Point anchor = null;
        Point sideCorner = null;
        Point frontCorner = null;
        int sideSign = 1;
        double extraAlong = 0d;
        double extraAcross = 0d;
        double cornerAlong = 0d;
        double cornerAcross = 0d;
        // Single-line representations draw a bar as a line, so no extra clearance is added;
        // otherwise one more bar size is added. Example with size 16: IN notes get 16/2 + 16 = 24
        // across the bar, or 8 for single-line.
        double barOffset;

        if (inRepresentation == RepresentationTypes.SingleLine || inRepresentation == RepresentationTypes.SingleLineWithHiddenLines)
            barOffset = 0d;
        else
            barOffset = inRebarSize;

        // Start notes anchor at the first point. OUT and MIDDLE use sideSign -1, so the mark's
        // along extent counts backward, away from the bar.
        if (inSide == NoteSide.Start)
        {
            switch (inPosition)
            {
                case NotePosition.TOP_IN:
                case NotePosition.BOTTOM_IN:
                    anchor = new Point(startPoint);
                    alongOffset = 0d;
                    extraAcross = inRebarSize / 2d + barOffset;
                    break;
                case NotePosition.TOP_OUT:
                case NotePosition.BOTTOM_OUT:
                    anchor = new Point(startPoint);
                    alongOffset = 0d;
                    sideSign = -1;
                    extraAcross = barOffset;
                    break;
                case NotePosition.MIDDLE:
                    anchor = new Point(startPoint);
                    alongOffset = 0d;
                    extraAlong = -inRebarSize / 2d - barOffset;
                    sideSign = -1;
                    break;
                default:
                    break;
            }
        }
        else if (inSide == NoteSide.End)
        {
            switch (inPosition)
            {
                case NotePosition.TOP_IN:
                case NotePosition.BOTTOM_IN:
                    anchor = new Point(endPoint);
                    sideSign = -1;
                    extraAcross = inRebarSize / 2d + barOffset;
                    break;
                case NotePosition.TOP_OUT:
                case NotePosition.BOTTOM_OUT:
                    anchor = new Point(endPoint);
                    extraAcross = barOffset;
                    break;
                case NotePosition.MIDDLE:
                    anchor = new Point(endPoint);
                    extraAlong = inRebarSize / 2d + barOffset;
                    break;
                default:
                    break;
            }
        }

        // The anchor stays null only for NOTHING, and the offsets then stay at their defaults.
        if (anchor != null)
        {
            // The segment is classed by the signs of its X and Y change; both near zero means a
            // zero-length segment.
            bool pointsRight = delta.X > Tolerance;
            bool pointsLeft = delta.X < -Tolerance;
            bool pointsUp = delta.Y > Tolerance;
            bool pointsDown = delta.Y < -Tolerance;

            // In each case the normal points to the TOP or BOTTOM side, and the corners picked are
            // the mark-box corners nearest the bar end and nearest the bar line, measured from the
            // anchor.
            switch (inPosition)
            {
                case NotePosition.TOP_IN:
                    // Worked case: a rightward horizontal bar with a 40×10 mark, size 16, TOP_IN
                    // at the start. cornerAlong is 20 and cornerAcross is 5. The result is start +
                    // (20, 5 + 24) along +X and +Y.
                    if (pointsRight)
                    {
                        normal = TurnLeft(direction);
                        if (pointsUp) { sideCorner = GetCorner(anchor, markBox, 1, 1); frontCorner = GetCorner(anchor, markBox, 1, -1); }
                        else if (pointsDown) { sideCorner = GetCorner(anchor, markBox, 1, -1); frontCorner = GetCorner(anchor, markBox, -1, -1); }
                        else { sideCorner = GetCorner(anchor, markBox, 1, 1); frontCorner = GetCorner(anchor, markBox, 1, -1); }
                    }
                    else if (pointsLeft)
                    {
                        normal = TurnRight(direction);
                        if (pointsUp) { sideCorner = GetCorner(anchor, markBox, -1, 1); frontCorner = GetCorner(anchor, markBox, -1, -1); }
                        else if (pointsDown) { sideCorner = GetCorner(anchor, markBox, -1, -1); frontCorner = GetCorner(anchor, markBox, 1, -1); }
                        else { sideCorner = GetCorner(anchor, markBox, -1, 1); frontCorner = GetCorner(anchor, markBox, -1, -1); }
                    }
                    else if (pointsUp)
                    {
                        normal = SwapAxes(direction);
                        sideCorner = GetCorner(anchor, markBox, 1, 1);
                        frontCorner = GetCorner(anchor, markBox, -1, 1);
                    }
                    else if (pointsDown)
                    {
                        normal = SwapAxesNegated(direction);
                        sideCorner = GetCorner(anchor, markBox, 1, -1);
                        frontCorner = GetCorner(anchor, markBox, -1, -1);
                    }
                    else
                    {
                        // Zero-length segment: there is no direction to follow, so the along shift
                        // is removed and the mark is lifted by half its height along +Y.
                        direction.Zero();
                        normal = SwapAxes(GetHorizontalDirection());
                        alongOffset = 0d;
                        cornerAcross = markBox.Height / 2d;
                    }
                    break;

                case NotePosition.TOP_OUT:
                    if (pointsRight)
                    {
                        normal = TurnLeft(direction);
                        if (pointsUp) { sideCorner = GetCorner(anchor, markBox, -1, -1); frontCorner = GetCorner(anchor, markBox, 1, -1); }
                        else if (pointsDown) { sideCorner = GetCorner(anchor, markBox, -1, 1); frontCorner = GetCorner(anchor, markBox, -1, -1); }
                        else
                        {
                            // Only exactly horizontal TOP_OUT bars replace the clearance with half
                            // the bar size plus barOffset. Sloped bars keep barOffset alone.
                            extraAcross = inRebarSize / 2d + barOffset;
                            sideCorner = GetCorner(anchor, markBox, -1, 1);
                            frontCorner = GetCorner(anchor, markBox, -1, -1);
                        }
                    }
                    else if (pointsLeft)
                    {
                        normal = TurnRight(direction);
                        if (pointsUp) { sideCorner = GetCorner(anchor, markBox, 1, -1); frontCorner = GetCorner(anchor, markBox, -1, -1); }
                        else if (pointsDown) { sideCorner = GetCorner(anchor, markBox, 1, 1); frontCorner = GetCorner(anchor, markBox, 1, -1); }
                        else
                        {
                            extraAcross = inRebarSize / 2d + barOffset;
                            sideCorner = GetCorner(anchor, markBox, 1, 1);
                            frontCorner = GetCorner(anchor, markBox, 1, -1);
                        }
                    }
                    else
                    {
                        extraAcross = inRebarSize / 2d + barOffset;
                        if (pointsUp)
                        {
                            normal = SwapAxes(direction);
                            sideCorner = GetCorner(anchor, markBox, 1, -1);
                            frontCorner = GetCorner(anchor, markBox, -1, -1);
                        }
                        else if (pointsDown)
                        {
                            normal = SwapAxesNegated(direction);
                            sideCorner = GetCorner(anchor, markBox, 1, 1);
                            frontCorner = GetCorner(anchor, markBox, -1, 1);
                        }
                        else
                        {
                            direction.Zero();
                            normal = SwapAxes(GetHorizontalDirection());
                            alongOffset = 0d;
                            cornerAcross = markBox.Height / 2d;
                        }
                    }
                    break;

                // No normal is set for MIDDLE and no across term is added, so acrossOffset is 0
                // and the mark stays on the bar line, moved only along it.
                case NotePosition.MIDDLE:
                    if (pointsRight)
                    {
                        if (pointsUp)
                            sideCorner = GetCorner(anchor, markBox, -1, -1);
                        else
                            sideCorner = GetCorner(anchor, markBox, -1, 1);
                    }
                    else if (pointsLeft)
                    {
                        if (pointsUp)
                            sideCorner = GetCorner(anchor, markBox, 1, -1);
                        else
                            sideCorner = GetCorner(anchor, markBox, 1, 1);
                    }
                    else if (pointsUp)
                        sideCorner = GetCorner(anchor, markBox, 1, -1);
                    else if (pointsDown)
                        sideCorner = GetCorner(anchor, markBox, 1, 1);
                    else
                    {
                        // With a zero-length segment the MIDDLE mark lands on the segment start
                        // itself.
                        direction.Zero();
                        alongOffset = 0d;
                        extraAlong = 0d;
                    }
                    break;

                case NotePosition.BOTTOM_OUT:
                    if (pointsRight)
                    {
                        normal = TurnRight(direction);
                        if (pointsUp) { sideCorner = GetCorner(anchor, markBox, -1, -1); frontCorner = GetCorner(anchor, markBox, -1, 1); }
                        else if (pointsDown) { sideCorner = GetCorner(anchor, markBox, -1, 1); frontCorner = GetCorner(anchor, markBox, 1, 1); }
                        else
                        {
                            extraAcross = inRebarSize / 2d + barOffset;
                            sideCorner = GetCorner(anchor, markBox, -1, -1);
                            frontCorner = GetCorner(anchor, markBox, -1, 1);
                        }
                    }
                    else if (pointsLeft)
                    {
                        normal = TurnLeft(direction);
                        if (pointsUp) { sideCorner = GetCorner(anchor, markBox, 1, -1); frontCorner = GetCorner(anchor, markBox, 1, 1); }
                        else if (pointsDown) { sideCorner = GetCorner(anchor, markBox, 1, 1); frontCorner = GetCorner(anchor, markBox, -1, 1); }
                        else
                        {
                            extraAcross = inRebarSize / 2d + barOffset;
                            sideCorner = GetCorner(anchor, markBox, 1, -1);
                            frontCorner = GetCorner(anchor, markBox, 1, 1);
                        }
                    }
                    else
                    {
                        extraAcross = inRebarSize / 2d + barOffset;
                        if (pointsUp)
                        {
                            normal = TurnLeft(direction);
                            sideCorner = GetCorner(anchor, markBox, -1, -1);
                            frontCorner = GetCorner(anchor, markBox, 1, -1);
                        }
                        else if (pointsDown)
                        {
                            normal = SwapAxes(direction);
                            sideCorner = GetCorner(anchor, markBox, -1, 1);
                            frontCorner = GetCorner(anchor, markBox, 1, 1);
                        }
                        else
                        {
                            direction.Zero();
                            // BOTTOM cases on a zero-length segment turn +X right to get -Y, so
                            // the mark drops by half its height.
                            normal = TurnRight(GetHorizontalDirection());
                            alongOffset = 0d;
                            cornerAcross = markBox.Height / 2d;
                        }
                    }
                    break;

                case NotePosition.BOTTOM_IN:
                    if (pointsRight)
                    {
                        normal = TurnRight(direction);
                        if (pointsUp) { sideCorner = GetCorner(anchor, markBox, 1, 1); frontCorner = GetCorner(anchor, markBox, -1, 1); }
                        else if (pointsDown) { sideCorner = GetCorner(anchor, markBox, 1, -1); frontCorner = GetCorner(anchor, markBox, 1, 1); }
                        else { sideCorner = GetCorner(anchor, markBox, 1, -1); frontCorner = GetCorner(anchor, markBox, 1, 1); }
                    }
                    else if (pointsLeft)
                    {
                        normal = TurnLeft(direction);
                        if (pointsUp) { sideCorner = GetCorner(anchor, markBox, -1, 1); frontCorner = GetCorner(anchor, markBox, 1, 1); }
                        else if (pointsDown) { sideCorner = GetCorner(anchor, markBox, -1, -1); frontCorner = GetCorner(anchor, markBox, -1, 1); }
                        else { sideCorner = GetCorner(anchor, markBox, -1, -1); frontCorner = GetCorner(anchor, markBox, -1, 1); }
                    }
                    else if (pointsUp)
                    {
                        normal = TurnLeft(direction);
                        sideCorner = GetCorner(anchor, markBox, -1, 1);
                        frontCorner = GetCorner(anchor, markBox, 1, 1);
                    }
                    else if (pointsDown)
                    {
                        normal = SwapAxes(direction);
                        sideCorner = GetCorner(anchor, markBox, -1, -1);
                        frontCorner = GetCorner(anchor, markBox, 1, -1);
                    }
                    else
                    {
                        direction.Zero();
                        normal = TurnRight(GetHorizontalDirection());
                        alongOffset = 0d;
                        cornerAcross = markBox.Height / 2d;
                    }
                    break;

                default:
                    break;
            }
        }

        // cornerAlong is the distance from the side corner to the line through the anchor
        // perpendicular to the bar. The construction line reaches ten segment lengths each way, so
        // its two points differ for any non-zero segment.
        if (sideCorner != null)
        {
            Vector leftVector = TurnLeft(direction);
            Vector rightVector = TurnRight(direction);
            leftVector.Normalize(segmentLength * 10d);
            rightVector.Normalize(segmentLength * 10d);

            Point crossLineStart = new Point(anchor);
            Point crossLineEnd = new Point(anchor);
            crossLineStart.Translate(leftVector.X, leftVector.Y, leftVector.Z);
            crossLineEnd.Translate(rightVector.X, rightVector.Y, rightVector.Z);

            cornerAlong = Distance.PointToLine(sideCorner, new Line(crossLineStart, crossLineEnd));
        }

        // cornerAcross is the distance from the front corner to the line through the anchor along
        // the bar.
        if (frontCorner != null)
        {
            Vector forwardVector = new Vector(direction.X, direction.Y, direction.Z);
            Vector backwardVector = new Vector(-direction.X, -direction.Y, direction.Z);
            forwardVector.Normalize(segmentLength * 10d);
            backwardVector.Normalize(segmentLength * 10d);

            Point alongLineStart = new Point(anchor);
            Point alongLineEnd = new Point(anchor);
            alongLineStart.Translate(forwardVector.X, forwardVector.Y, forwardVector.Z);
            alongLineEnd.Translate(backwardVector.X, backwardVector.Y, backwardVector.Z);

            cornerAcross = Distance.PointToLine(frontCorner, new Line(alongLineStart, alongLineEnd));
        }

        // Combines the terms. sideSign flips the mark's along extent for OUT at the start and IN
        // at the end; the across terms always add up.
        alongOffset = alongOffset + cornerAlong * sideSign + extraAlong;
        acrossOffset = acrossOffset + cornerAcross + extraAcross;

        // Both vectors are rescaled to the offsets just computed, so only their directions from
        // the earlier steps matter.
        direction.Normalize(alongOffset);
        normal.Normalize(acrossOffset);

        // The move starts from the segment start, not the anchor. For End notes the along offset
        // already includes the segment length.
        startPoint.Translate(direction.X, direction.Y, direction.Z);
        startPoint.Translate(normal.X, normal.Y, normal.Z);

        return startPoint;
    }

    /// <summary>
    /// Treats the anchor as the box centre; the signs pick the quadrant. Example: a 40×10 box,
    /// signs (1, -1) give anchor + (20, -5).
    /// </summary>
    private static Point GetCorner(Point inAnchor, RectangleBoundingBox inBox, double inXSign, double inYSign)
    {
        return new Point(inAnchor.X + inXSign * inBox.Width / 2d, inAnchor.Y + inYSign * inBox.Height / 2d, inAnchor.Z);
    }

    /// <summary>
    /// Rotates 90° counter-clockwise in XY: (1,0) becomes (0,1).
    /// </summary>
    private static Vector TurnLeft(Vector inVector)
    {
        return new Vector(-inVector.Y, inVector.X, inVector.Z);
    }

    /// <summary>
    /// Rotates 90° clockwise in XY: (1,0) becomes (0,-1).
    /// </summary>
    private static Vector TurnRight(Vector inVector)
    {
        return new Vector(inVector.Y, -inVector.X, inVector.Z);
    }

    /// <summary>
    /// Mirrors across the line y = x: (0,1) and (0,-1) become (1,0) and (-1,0).
    /// </summary>
    private static Vector SwapAxes(Vector inVector)
    {
        return new Vector(inVector.Y, inVector.X, inVector.Z);
    }

    /// <summary>
    /// Mirrors across y = -x: (0,-1) becomes (1,0), so a downward bar gets the same +X side as
    /// SwapAxes gives an upward one.
    /// </summary>
    private static Vector SwapAxesNegated(Vector inVector)
    {
        return new Vector(-inVector.Y, -inVector.X, inVector.Z);
    }

    /// <summary>
    /// A fixed +X direction used as the reference when a segment has no direction of its own.
    /// </summary>
    private static Vector GetHorizontalDirection()
    {
        Line horizontalLine = new Line(new Point(0d, 0d, 0d), new Point(1000d, 0d, 0d));
        return horizontalLine.Direction;
    }

    /// <summary>
    /// Creates and inserts a mark bound to the drawing reinforcement. The caller must then place
    /// it, since the insertion point set here is temporary. Returns null if insertion fails, and
    /// callers then skip that note.
    /// </summary>
    private Mark CreateNoteMark(View inView, DrawingObject inDrawingObject, RebarSetInfo inInfo, string inAttributesFile)
    {
        ReinforcementBase rebarToMark = drawingContext.ReinforcementBases[inInfo.SetNumber];

        Point mainViewCenter = inView.RestrictionBox.GetCenterPoint();

        Mark rebarMark = new Mark(rebarToMark);
        ContainerElement markContent = rebarMark.Attributes.Content;

        // The default content is cleared first, so the mark shows only what the loaded attributes
        // file defines.
        markContent.Clear();

        rebarMark.Attributes.LoadAttributes(inAttributesFile);

        rebarMark.Placing = new PointPlacing();
        // The mark is first placed at the centre of the view's restriction box, which gives it a
        // real bounding box before GetNotePosition moves it.
        rebarMark.InsertionPoint = mainViewCenter;

        if (rebarMark.Insert())
            return rebarMark;

        return null;
        
    }
}
