/*
 * Connects to the running Tekla Structures model and drawing editor, gathers the reinforcement,
 * parts, views and drawings the user picked, and finds or deletes the drawing objects this tool
 * created. Created objects are tagged by MarkWithRebarId with a user property
 * (DrawRebarSymbolsMacro set to CreatedByTag) plus the owning part ID and the rebar ID. The
 * DeleteMarkedObjects family reads these tags back, and the scope is chosen by the button last
 * clicked on the main form. TryConnect must succeed before any member that uses Model or
 * DrawingHandler, and callers must fill SelectedReinforcements, PartGroups or Views before the
 * lookups that loop over them. The remaining helpers turn rebar geometry into point lists and pick
 * the longest segments for placing symbols, get formatted lengths from a temporary dimension set,
 * and build folder lists from advanced options.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using pelnovel;
using CS_Draw_Rebar_Symbols_DR002;
using Tekla.Structures;
using Tekla.Structures.Geometry3d;
using Tekla.Structures.Model;
using Tekla.Structures.Drawing;
using Tekla.Structures.Drawing.UI;
using Drawing = Tekla.Structures.Drawing.Drawing;
using Point = Tekla.Structures.Geometry3d.Point;
using Vector = Tekla.Structures.Geometry3d.Vector;
using Model = Tekla.Structures.Model.Model;
using View = Tekla.Structures.Drawing.View;

/// <summary>
/// Holds the connection and selection state for one main form; the lists it exposes are replaced
/// wholesale by the Load methods or assigned by the caller, never merged.
/// </summary>
internal class RebarSymbolsDrawer
{
    //My variables
    #region Constant variables
    public const string RebarGroupMarkingLabel = "albl_Rebar_group_marking";
    public const string RebarGroupDimensionLabel = "albl_Rebar_group_dimension_plugin";
    /// <summary>
    /// Key and value of the user property that marks a drawing object as created here; every delete
    /// method removes only objects whose property under this key equals CreatedByTag.
    /// </summary>
    public const string DrawRebarSymbolsMacro = "CS_DR002_DRAW_REBAR_SYMBOLS_MACRO";
    public const string CreatedByTag = "CS_DR002_CREA_BY";
    public const string NoteExtension = ".note";
    public const string DimExtension = ".dim";
    public const string DrawingShapeExtension = ".drmsh";
    public const string DrawingBarExtension = ".drbr";
    public const string RebarGroupMarkingFormXmlName = ".RebarGroupMarking.RebarGroupMarkingForm.xml";
    public const string RebarGroupMarkingFormName = ".RebarGroupMarking.RebarGroupMarkingForm";
    public const string RebarGroupDimensionFormXmlName = ".RebarGroupDimensionPlugin.RebarGroupDimensionPluginForm.xml";
    public const string RebarGroupDimensionFormName = ".RebarGroupDimensionPlugin.RebarGroupDimensionPluginForm";

    public const string RebarGroupMarkingKey = "RebarGroupMarking";
    public const string RebarGroupDimensionPluginKey = "RebarGroupDimensionPlugin";

    public const string RebarPulloutPictureKey = "RebarPulloutPictureAndMarking";

    #endregion

    #region Variables
    /// <summary>
    /// Owning form, used to show message boxes, translate text and read which scope button was
    /// clicked.
    /// </summary>
    private MainForm m_Parent;
    private DrawingHandler m_DrawingHandler;
    private Model m_Model;

    /// <summary>
    /// Filled by LoadReinforcements for one view; FindReinforcementIndex and IsViewSelected index
    /// into this list, so its order matters.
    /// </summary>
    private List<ReinforcementBase> m_ReinforcementBases;
    private List<Drawing> m_SelectedDrawingList;
    private List<PartGroup> m_PartGroups;
    /// <summary>
    /// Assigned by the caller; the methods that loop over it throw if it is still null.
    /// </summary>
    private List<ReinforcementBase> m_SelectedReinforcements;
    private List<View> m_SelectedViewList;
    /// <summary>
    /// User property keys under which MarkWithRebarId stores integer model IDs, read back by the
    /// part- and rebar-scoped deletes.
    /// </summary>
    private const string ID_SESSION_BASED_PART_ID = "CS_DR002_PART_ID";
    private const string ID_SESSION_BASED_REBAR_ID = "CS_DR002_REBAR_ID";
    #endregion

    #region Properties
    public DrawingHandler DrawingHandler
    {
        get { return m_DrawingHandler; }
        private set { m_DrawingHandler = value; }
    }

    public Model Model
    {
        get { return m_Model; }
        private set { m_Model = value; }
    }

    public List<ReinforcementBase> ReinforcementBases
    {

        get { return m_ReinforcementBases; }
        set { m_ReinforcementBases = value; }
    }

    public List<Drawing> Drawings
    {
        get { return m_SelectedDrawingList; }
        private set { m_SelectedDrawingList = value; }
    }
    public List<PartGroup> PartGroups
    {
        get { return m_PartGroups; }
        set { m_PartGroups = value; }
    }

    public List<ReinforcementBase> SelectedReinforcements
    {
        get { return m_SelectedReinforcements; }
        set { m_SelectedReinforcements = value; }
    }
    public List<View> Views
    {
        get { return m_SelectedViewList; }
        set { m_SelectedViewList = value; }
    }
    #endregion


    #region Constructor
    public RebarSymbolsDrawer(MainForm caller)
    {
        m_Parent = caller;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Returns true when pt1 is at or right of pt2 and at or above it, or strictly right of it and
    /// below it, using the geometry library's tolerant comparisons; e.g. pt1 (5,2) against pt2
    /// (3,4) is true through the second test, while the reverse pair is false.
    /// </summary>
    public bool IsPointBefore(Point pt1, Point pt2)
    {
        if (Compare.GE(pt1.X, pt2.X) && Compare.GE(pt1.Y, pt2.Y))
            return true;
        if (Compare.GT(pt1.X, pt2.X) && Compare.LT(pt1.Y, pt2.Y))
            return true;
        return false;
    }
    //COnnection status
    public bool TryConnect()
    {
        // Replaces both handles with new ones on each call; the result reflects only the drawing
        // editor's connection status, and any exception during creation is reported as false.
        try
        {
            //Connection to the current environment
            Model = new Model();
            DrawingHandler = new DrawingHandler();
            return DrawingHandler.GetConnectionStatus();
        }
        catch (Exception)
        {
            return false;
        }
    }
    //Get Utilities
    //Get all object from a rebargroup, a mark, a text
    public static IEnumerable<T> GetRelatedObjectsOfType<T>(ReinforcementBase oReinforcementBase) where T : class
    {
        // Keeps only related objects whose runtime type is exactly T, so subclasses of T are left
        // out; the reinforcement is selected first so its related objects can be read, and a null
        // argument yields an empty sequence.
        List<T> objectList = new List<T>();

        if (oReinforcementBase != null)
        {
            oReinforcementBase.Select();
            DrawingObjectEnumerator relatedObjects = oReinforcementBase.GetRelatedObjects();
            while (relatedObjects.MoveNext())
            {
                if (relatedObjects.Current.GetType().Equals(typeof(T)))
                {
                    objectList.Add(relatedObjects.Current as T);
                }
            }
        }

        return objectList.AsEnumerable();
    }



    /// <summary>
    /// Collects the distinct views holding the selected reinforcements, using database identity so
    /// two objects in the same view add that view once; null entries in the selection are skipped.
    /// </summary>
    public IEnumerable<View> GetViewsOfReinforcements()
    {
        var viewList = new List<View>();
        foreach (var reinforcementBase in m_SelectedReinforcements)
        {
            if (reinforcementBase == null)
                continue;

            var theView = reinforcementBase.GetView() as View;

            if (viewList.Any(v => v.IsSameDatabaseObject(theView)))
                continue;

            viewList.Add(theView);
        }
        return viewList.AsEnumerable();
    }

    /// <summary>
    /// Materialises all marks before deleting any, so deletion does not disturb the enumeration;
    /// changes are not committed here.
    /// </summary>
    public void DeleteMarks()
    {
        CollectRelatedObjects<Mark>().ToList().ForEach(p => p.Delete());
    }
    /// <summary>
    /// Results are appended in selection order without removing duplicates, so a mark related to
    /// two selected reinforcements appears twice.
    /// </summary>
    public IEnumerable<T> CollectRelatedObjects<T>() where T : class
    {
        //Creation d'une liste qui va contenir les objets
        var myObjectList = new List<T>();
        foreach (var oReinforcementBase in SelectedReinforcements)
        {
            myObjectList.AddRange(GetRelatedObjectsOfType<T>(oReinforcementBase));
        }
        return myObjectList.AsEnumerable();
    }

    /// <summary>
    /// Scans the whole sheet of the active drawing; if CheckDrawingKind refuses the drawing, the
    /// list comes back empty and nothing is deleted.
    /// </summary>
    public void DeleteMarkedObjectsOnSheet<T>() where T : class
    {
        int i;
        List<T> objectList;
        GetSheetObjects(out objectList);
        for (i = 0; i < objectList.Count; i++)
        {
            var myObject = objectList[i] as DrawingObject;
            if (myObject != null)
            {
                string createdBy = string.Empty;
                myObject.GetUserProperty(DrawRebarSymbolsMacro, ref createdBy);
                if (createdBy == CreatedByTag)
                {
                    myObject.Delete();
                }
            }
        }
    }

    /// <summary>
    /// First builds a list of distinct views from the part groups, so objects in a view shared by
    /// several parts are scanned once.
    /// </summary>
    public void DeleteMarkedObjectsOfSelectedParts<T>() where T : class
    {
        var theViewList = new List<View>();
        foreach (var partGroup in m_PartGroups)
        {
            var theView = partGroup.View;
            if (theView == null) continue;
            bool goOn = true;
            // Je verifie que la vue n'existe pas déjà
            foreach (var t in theViewList)
            {
                if (!theView.IsSameDatabaseObject(t)) continue;
                goOn = false;
                break;
            }
            if (goOn == false) continue;
            theViewList.Add(theView);
        }
        // In each view, deletes only tagged objects whose stored part ID equals the model ID of
        // one of the grouped drawing parts.
        foreach (var theView in theViewList)
        {
            var objectList = GetViewObjects<T>(theView);
            for (int i = 0; i < objectList.Count; i++)
            {
                var myObject = objectList[i] as DrawingObject;
                if (myObject != null)
                {
                    string createdBy = string.Empty;
                    myObject.GetUserProperty(DrawRebarSymbolsMacro, ref createdBy);
                    if (createdBy == CreatedByTag)
                    {
                        int partId = -1;
                        myObject.GetUserProperty(ID_SESSION_BASED_PART_ID, ref partId);
                        foreach (PartGroup partGroup in m_PartGroups)
                        {
                            if (partId == partGroup.DrawingPart.ModelIdentifier.ID)
                            {
                                myObject.Delete();
                            }
                        }
                    }
                }
            }
        }
    }
    /// <summary>
    /// Same two-pass scheme as the part-scoped delete, but views come from the selected
    /// reinforcements and matching uses the stored rebar ID; the inner loop stops after the first
    /// match.
    /// </summary>
    public void DeleteMarkedObjectsOfSelectedRebars<T>() where T : class
    {
        var theViewList = new List<View>();
        foreach (ReinforcementBase selectedRebar in m_SelectedReinforcements)
        {
            var theView = selectedRebar.GetView() as View;
            if (theView == null) continue;
            bool goOn = true;
            // Je verifie que la vue n'existe pas déjà
            foreach (var t in theViewList)
            {
                if (!theView.IsSameDatabaseObject(t)) continue;
                goOn = false;
                break;
            }
            if (goOn == false) continue;
            theViewList.Add(theView);
        }
        foreach (View theView in theViewList)
        {
            var objectList = GetViewObjects<T>(theView);
            foreach (var t in objectList)
            {
                var myObject = t as DrawingObject;
                if (myObject == null) continue;
                string createdBy = String.Empty;
                myObject.GetUserProperty(DrawRebarSymbolsMacro, ref createdBy);
                if (createdBy != CreatedByTag) continue;
                int rebarId = -1;
                myObject.GetUserProperty(ID_SESSION_BASED_REBAR_ID, ref rebarId);
                foreach (ReinforcementBase rb in m_SelectedReinforcements)
                {
                    if (rebarId == rb.ModelIdentifier.ID)
                    {
                        myObject.Delete();
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Deletes every tagged object of type T in every view of Views, with no further filtering by
    /// part or rebar.
    /// </summary>
    public void DeleteMarkedObjectsInSelectedViews<T>() where T : class
    {
        for (var i = 0; i < Views.Count; i++)
        {
            //Récupérer tous les objets de la vue X du type demandé
            var objectList = GetViewObjects<T>(Views[i]);
            for (var j = 0; j < objectList.Count; j++)
            {
                //Si l'objet le du type DrawingObject on verifie la proprièté cs_dr002 (on sait que c'est nous qui on créé cet objet)
                var drawingObject = objectList[j] as DrawingObject;
                if (drawingObject == null)
                    continue;
                string createdBy = String.Empty;
                drawingObject.GetUserProperty(DrawRebarSymbolsMacro, ref createdBy);
                if (createdBy == CreatedByTag)
                {
                    drawingObject.Delete();
                }
            }
        }
    }
    //Delete preceding Symbol
    public void DeleteMarkedObjects<T>() where T : class
    {
        // Dispatches on the scope button; any other button value deletes nothing, but the active
        // drawing is still committed afterwards so deletions become visible.
        switch (m_Parent.ActualClickedButton)
        {
            case MainForm.ButtonClickedOptions.SELECTED_DRAWINGS:
                DeleteMarkedObjectsOnSheet<T>();
                break;
            case MainForm.ButtonClickedOptions.SELECTED_VIEWS:
                DeleteMarkedObjectsInSelectedViews<T>();
                break;
            case MainForm.ButtonClickedOptions.SELECTED_PARTS:
                DeleteMarkedObjectsOfSelectedParts<T>();
                break;
            case MainForm.ButtonClickedOptions.SELECTED_REBARS:
                DeleteMarkedObjectsOfSelectedRebars<T>();
                break;
        }
        DrawingHandler.GetActiveDrawing().CommitChanges();
    }
    //
    public DrawingKind GetDrawingKind()
    {
        DrawingKind drawingKind = DrawingKind.Unknown;
        Drawing drawing = DrawingHandler.GetActiveDrawing();

        if (drawing == null)
            return drawingKind;

        if (drawing is CastUnitDrawing) // Vue d'un Coffrage ou plan de coffrage
        {
            drawingKind = DrawingKind.CastUnit;
        }
        else if (drawing is MultiDrawing)  // Vue d'un Manuel de préfabriqués en béton...
        {
            drawingKind = DrawingKind.MultiDrawing;
        }
        else if (drawing is GADrawing) // Plan d'ensemble, elevation...
        {
            drawingKind = DrawingKind.GeneralArrangement;
        }
        else
        {
            drawingKind = DrawingKind.Standard; // Parties 
        }
        return drawingKind;
    }

    /// <summary>
    /// Rebuilds the list in a fixed order of single, group, set group, mesh and strand, and selects
    /// each item so its data is loaded before later reads.
    /// </summary>
    public void LoadReinforcements(View view)
    {
        ReinforcementBases = new List<ReinforcementBase>();
        ReinforcementBases.AddRange(GetViewObjects<ReinforcementSingle>(view));
        ReinforcementBases.AddRange(GetViewObjects<ReinforcementGroup>(view));
        ReinforcementBases.AddRange(GetViewObjects<ReinforcementSetGroup>(view));
        ReinforcementBases.AddRange(GetViewObjects<ReinforcementMesh>(view));
        ReinforcementBases.AddRange(GetViewObjects<ReinforcementStrand>(view));
        ReinforcementBases.ForEach(r => r.Select());
    }

    //this functions gets the objects of type that are on the sheet of the active drawing
    public void GetSheetObjects<T>(out List<T> objectList) where T : class
    {
        // Starts with an empty list so callers get a valid list even when the drawing kind check
        // fails and shows its message.
        objectList = new List<T>();
        if (!CheckDrawingKind())
            return;
        DrawingObjectEnumerator myEnum = DrawingHandler.GetActiveDrawing().GetSheet().GetAllObjects(typeof(T));
        while (myEnum.MoveNext())
        {
            if (myEnum.Current != null)
                objectList.Add(myEnum.Current as T);
        }
    }

    //this functions gets the objects of type that are on a view
    public List<T> GetViewObjects<T>(View view) where T : class
    {
        //...if we can cast them into the right type we add them in our list                          
        List<T> objectList = new List<T>();
        // A null view returns an empty list instead of throwing, which lets callers pass an
        // unresolved view safely through the delete loops.
        if (view == null)
            return objectList;
        //here we take all the objects we want to delete
        var myEnum = view.GetAllObjects(typeof(T));
        while (myEnum.MoveNext())
        {
            if (myEnum.Current != null)
                objectList.Add(myEnum.Current as T);
        }
        return objectList;
    }
    //this functions gets the objects of type passed between <>
    public void GetSelectedObjects<T>(out List<T> objectList) where T : class
    {
        objectList = new List<T>();
        //Here we verify if the active drawing allows us to take the selected objects
        if (CheckDrawingKind())
        {
            //Here we take al the objects selected
            DrawingObjectEnumerator myEnum = DrawingHandler.GetDrawingObjectSelector().GetSelected();
            // With SelectInstances off, the enumerator does not load each object; only objects of
            // type T are loaded, by the explicit Select call below.
            myEnum.SelectInstances = false;
            while (myEnum.MoveNext())
            {
                if (myEnum.Current is T)
                {
                    // Cette méthode est utilisée pour SELECTIONNER des objects pour opréations futures sur un éléments sélectionné (édiotion ...)
                    myEnum.Current.Select();
                    //...if we can cast them into the right type we add them in our list
                    objectList.Add(myEnum.Current as T);
                }
            }
        }

    }

    /// <summary>
    /// Builds a search list that starts with the model's macros folder, followed by the
    /// semicolon-separated paths of three advanced options, with duplicates removed by
    /// AddSettingValues.
    /// </summary>
    public static List<string> GetModelPaths()
    {
        List<string> fileNameList = new List<string>() { GetModelPathRoot() };
        AddSettingValues(fileNameList, @"\CS_Macro_Setting_Files");
        AddSettingValues(fileNameList, @"\AttributeFiles");
        AddSettingValues(fileNameList, @"\Macros\drawings");
        return fileNameList;
    }

    /// <summary>
    /// Get files name that can be looked like the pattern in parameter.
    /// </summary>
    /// <param name="pattern">pattern of the simile search</param>
    /// <returns></returns>
    public static List<string> FindFilesByExtension(String pattern)
    {
        // Returns file names without their extension, each listed once in the order folders are
        // searched; e.g. the pattern ".note" becomes the mask "*.note", and "standard.note" yields
        // "standard".
        var liste = new List<string>();
        foreach (var folder in GetModelPaths())
        {
            try
            {

                // An empty root path from a failed model read makes DirectoryInfo throw; the catch
                // then skips that folder and the search goes on with the rest.
                var info = new DirectoryInfo(folder);
                if (!info.Exists) continue;
                foreach (var file in info.GetFiles("*" + pattern))
                {
                    if (!liste.Contains(Path.GetFileNameWithoutExtension(file.Name)))
                        liste.Add(Path.GetFileNameWithoutExtension(file.Name));
                }
            }
            catch (Exception)
            {
                // ignored
            }
        }
        return liste;

    }
    /// <summary>
    /// Returns a copy of the longest polyline in index1..index2, shifted by dist1To2 * pDist minus
    /// that polyline's own distance from polyline index1; e.g. a spacing of 200, pDist 0.5 and an
    /// own distance of 50 give an offset of 50 along the chosen direction.
    /// </summary>
    public List<Point> BuildOffsetPoints(List<List<Point>> pList, int index1, int index2, double pDist, Point pStart, Point pEnd, bool pIsReversed)
    {

        // Calculate distance between the 2 mesh lines end points
        var theSegmentLine = new Tekla.Structures.Geometry3d.Line(pList[index1][0], pList[index1][pList[index1].Count - 1]);
        // Get dist between line index2 and index1
        var dist1To2 = Distance.PointToLine(new Point(pList[index2][0]), theSegmentLine);

        // Calculate the distance between the selected rebar and the mesh
        int ptToUse = FindLongestPolylineIndex(pList, index1, index2);
        var distOfRebarOutsideMesh = Distance.PointToLine(pList[ptToUse][0], theSegmentLine);

        var theOffset = dist1To2 * pDist - distOfRebarOutsideMesh;

        var theNewPosition = new Tekla.Structures.Geometry3d.Line(pStart, pEnd);
        Vector theNewDirection = null;

        // Calculate the translation of the symbol depending of the perpendicular of the rebar or mesh line
        if (pIsReversed == false)
        {
            theNewDirection = theNewPosition.Direction;
        }
        else
        {
            // Rotates the direction a quarter turn in the XY plane while keeping Z; e.g. (1,0,0)
            // becomes (0,1,0), which moves the copy across the line rather than along it.
            theNewDirection = new Vector(-theNewPosition.Direction.Y, theNewPosition.Direction.X, theNewPosition.Direction.Z);
        }
        // Scales the direction vector so its length equals the computed offset before it is used
        // as the translation.
        theNewDirection.Normalize(theOffset);
        //Apply the offset to the right point

        var theLineMesh = new List<Point>();
        for (int j = 0; j < pList[ptToUse].Count; j++)
        {
            // Each point is rebuilt before translating, so the polylines in pList keep their
            // positions.
            Point thePoint = new Point(pList[ptToUse][j].X, pList[ptToUse][j].Y, pList[ptToUse][j].Z);
            thePoint.Translate(theNewDirection.X, theNewDirection.Y, theNewDirection.Z);
            theLineMesh.Add(thePoint);
        }
        return theLineMesh;
    }

    /// <summary>
    /// Counts bar geometries whose first-to-last line is parallel to the mesh start-to-end line;
    /// index gets the first such bar, and both outputs stay 0 when none are parallel.
    /// </summary>
    public void FindMeshLongitudinalBars(RebarMesh myRebarMesh, out int index, out int count)

    {
        ArrayList rebarGeom = new ArrayList(myRebarMesh.GetRebarGeometries(false));

        //Make comparaison if main rebars
        index = 0;
        count = 0;

        for (int i = 0; i < rebarGeom.Count; i++)
        {
            ArrayList barPoints = ((RebarGeometry)rebarGeom[i]).Shape.Points;
            var meshLine = new Tekla.Structures.Geometry3d.Line(myRebarMesh.StartPoint, myRebarMesh.EndPoint);
            var barLine = new Tekla.Structures.Geometry3d.Line((Point)barPoints[0], (Point)barPoints[barPoints.Count - 1]);
            if (Parallel.LineToLine(meshLine, barLine))
            {
                count = count + 1;
                if (count == 1)
                {
                    index = i;
                }

            }



        }
    }

    /// <summary>
    /// Accepts cast unit, multi-drawing and general arrangement drawings; for no active drawing or
    /// a Standard one it shows a blocking message box and returns false, so each failed call shows
    /// the message again.
    /// </summary>
    public bool CheckDrawingKind()
    {
        bool isDrawingActive;
        switch (GetDrawingKind())
        {
            case DrawingKind.Unknown:
                m_Parent.ShowMessageBox(m_Parent.GetText(StringTable.GetString(49743)), MessageBoxButtons.OK, MessageBoxIcon.Hand);
                isDrawingActive = false;
                break;
            case DrawingKind.Standard:
                m_Parent.ShowMessageBox(m_Parent.GetText("You_have_to_select_a_drawing_view"), MessageBoxButtons.OK, MessageBoxIcon.Hand);
                isDrawingActive = false;
                break;
            default:
                isDrawingActive = true;
                break;
        }
        return isDrawingActive;
    }

    /// <summary>
    /// Compares straight end-to-end distance, not path length, over the inclusive range; a strict
    /// greater-than keeps the first of equal maxima, e.g. lengths 300, 500, 500 give index1 + 1,
    /// and an empty range returns index1.
    /// </summary>
    public int FindLongestPolylineIndex(List<List<Point>> pList, int index1, int index2)
    {
        // Calculate the segment located the furthest from the line parallels
        var distMax = Double.MinValue;
        int pointIndex = index1;

        for (int i = index1; i <= index2; i++)
        {
            var endToEndDistance = pelnovel.Geo.GetDistanceBeetveenTwoPoints3D(pList[i][0], pList[i][pList[i].Count - 1]);
            if (Compare.GT(endToEndDistance, distMax))
            {
                pointIndex = i;
                distMax = endToEndDistance;
            }
        }
        return pointIndex;
    }


    /// <summary>
    /// Gives 35% of the last index, truncated toward zero; e.g. size 10 gives (9 * 0.35) = 3.15, so
    /// 3, and size 0 gives -0.35, so 0.
    /// </summary>
    public int GetLabelOffset(int pListSize)
    {

        return (int)((pListSize - 1) * 0.35);
    }





    /// <summary>
    /// Returns the start index j of the longest segment j to j+1, keeping the first on ties; e.g.
    /// points (0,0), (100,0), (100,300) have segments of 100 and 300, so the result is 1, and fewer
    /// than two points give 0.
    /// </summary>
    public int FindLongestSegmentIndex(List<Point> points)
    {

        var distMax = Double.MinValue;
        int longestSegmentIndex = 0;

        for (int j = 0; j + 1 < points.Count; j++)

        {
            double segmentLength = pelnovel.Geo.GetDistanceBeetveenTwoPoints3D(points[j], points[j + 1]);
            if (distMax.CompareTo(segmentLength) < 0)
            {
                distMax = segmentLength;
                longestSegmentIndex = j;
            }
        }
        return longestSegmentIndex;
    }

    /// <summary>
    /// Uses only the first path of the advanced option named by the string table and appends a
    /// drawings subfolder; it returns an empty string when the option has no path or reading it
    /// throws.
    /// </summary>
    public string GetDrawingCatalogPath()
    {
        var path = String.Empty;
        var fileNameList = new List<string>();
        try
        {
            AddSettingValues(fileNameList, StringTable.GetString(49791));

            if (fileNameList.Count <= 0) return path;
            path = fileNameList[0] + @"\drawings\";

        }
        catch (Exception)
        {
            path = String.Empty;
        }
        return path;
    }
    /// <summary>
    /// Opens a new model connection just to read the model folder, so this works without an
    /// instance; any failure yields an empty string.
    /// </summary>
    public static String GetModelPathRoot()
    {
        string path = String.Empty;
        try
        {
            path = new Model().GetInfo().ModelPath + @"\modeling\macros\";
        }
        catch (Exception)
        {
            path = String.Empty;
        }
        return path;
    }
    /// <summary>
    /// Reads only the first reinforcement returned by the set's enumerator, cast to SingleRebar,
    /// and turns each of its geometries into a point list; geometries without points are dropped.
    /// </summary>
    public List<List<Point>> GetRebarSetPolylines(RebarSet pRebarSet, bool center)
    {
        var pointsListList = new List<List<Point>>();
        if (pRebarSet == null) return pointsListList;
        var enumerator = pRebarSet.GetReinforcements();
        enumerator.MoveNext();

        foreach (
        RebarGeometry theRebarGeometry in (enumerator.Current as SingleRebar).GetRebarGeometries(center))
        {
            if (theRebarGeometry == null) continue;
            var points = new List<Point>();
            for (var j = 0; j < theRebarGeometry.Shape.Points.Count; j++)
            {
                var thePoint = (Point)theRebarGeometry.Shape.Points[
                    j];
                points.Add(thePoint);
            }
            if (points.Count > 0) pointsListList.Add(points);
        }
        return pointsListList;
    }

    /// <summary>
    /// Returns null rather than an empty list when reading geometries throws, so callers must check
    /// for null as well as for no polylines.
    /// </summary>
    public List<List<Point>> GetRebarPolylines(Reinforcement pReinforcement, bool center)
    {

        var pointsListList = new List<List<Point>>();
        try
        {
            ArrayList arrayRebarGeometries = pReinforcement.GetRebarGeometries(center);
            foreach (RebarGeometry arrReba in arrayRebarGeometries)

            {
                ArrayList worldPointArray = arrReba.Shape.Points;
                List<Point> thePoints = new List<Point>();
                for (int j = 0; j < worldPointArray.Count; j++)
                {
                    Point thePoint = (Point)worldPointArray[j];
                    thePoints.Add(thePoint);
                }
                if (thePoints.Count > 0)
                    pointsListList.Add(thePoints);
            }
        }


        catch
        {

            pointsListList = null;
        }
        return pointsListList;
    }

    /// <summary>
    /// Returns the position in ReinforcementBases or -1; a set group matches when any of its
    /// contained model identifiers equals modelId, while other types compare their own ID.
    /// </summary>
    public int FindReinforcementIndex(int modelId)
    {
        return ReinforcementBases.FindIndex(delegate (ReinforcementBase e)
        {
            if (e.GetType().Equals(typeof(ReinforcementSetGroup)))
            {
                return (e as ReinforcementSetGroup).GetModelIdentifiers().Any(
              identifier => identifier.ID == modelId);
            }


            return e.ModelIdentifier.ID == modelId;
        });
    }
    /// <summary>
    /// Puts the active drawing first when one is open, then the drawings selected in the drawing
    /// list, skipping the active one so it is not listed twice.
    /// </summary>
    public void LoadSelectedDrawings()
    {
        Drawings = new List<Drawing>();
        Drawing activeDrawing = DrawingHandler.GetActiveDrawing();
        DrawingEnumerator drawingEnumerator;
        if (activeDrawing != null)
        {
            m_SelectedDrawingList.Add(activeDrawing);
        }
        drawingEnumerator = DrawingHandler.GetDrawingSelector().GetSelected();
        while (drawingEnumerator.MoveNext())
        {
            Drawing currentDrawing = drawingEnumerator.Current;
            if (activeDrawing != null && activeDrawing.IsSameDatabaseObject(currentDrawing))
                continue;
            m_SelectedDrawingList.Add(currentDrawing);
        }
    }
    /// <summary>
    /// Collapses doubled backslashes, splits on ';' while dropping empty entries, and appends each
    /// path not already present by exact string comparison; e.g. two paths followed by a trailing
    /// ';' add two entries.
    /// </summary>
    public static void AddSettingValues(List<string> pFileNameList, string pSettingName)
    {
        string settingValue = String.Empty;
        if (TeklaStructuresSettings.GetAdvancedOption(pSettingName, ref settingValue))
        {
            if (settingValue != string.Empty)
            {
                settingValue = settingValue.Replace("\\\\", "\\");
                string[] paths = settingValue.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);

                for (var l = 0; l < paths.Length; l = l + 1)
                {
                    var thePath = paths[l];
                    if (pFileNameList.Contains(thePath))
                        continue;
                    pFileNameList.Add(thePath);
                }
            }
        }
    }

    /// <summary>
    /// The index refers to ReinforcementBases; set groups are matched by database identity through
    /// IsSetGroupInView, and other reinforcement by model ID plus the view of the selected copy.
    /// </summary>
    public bool IsViewSelected(int index, View view)
    {
        if (ReinforcementBases[index].GetType() == typeof(ReinforcementSetGroup))
        {
            return IsSetGroupInView(ReinforcementBases[index] as ReinforcementSetGroup, view);
        }
        int modelId = ReinforcementBases[index].ModelIdentifier.ID;
        return SelectedReinforcements.Any(r => r.ModelIdentifier.ID == modelId && r.GetView().IsSameDatabaseObject(view));
    }

    /// <summary>
    /// True only when the set group is among the selected reinforcement and its own view is the
    /// given view.
    /// </summary>
    public bool IsSetGroupInView(ReinforcementSetGroup setGroup, View view)
    {
        bool isInView = false;
        if (setGroup == null)
            return isInView;
        isInView = SelectedReinforcements.Any(r => r.IsSameDatabaseObject(setGroup));
        isInView &= setGroup.GetView().IsSameDatabaseObject(view);
        return isInView;
    }

    /// <summary>
    /// Gets the text the drawing would show for a length by creating a temporary straight dimension
    /// from the origin to (number, 0, 0) in the view with the requested format, reading its value
    /// and deleting the temporary objects.
    /// </summary>
    public string FormatDimensionText(double number, int formatIndex, int precisionIndex, int unitTypeIndex, View pViewObj)
    {
        string measure = string.Empty;
        bool isNegativeValue = false;
        StraightDimension dimension = null;

        var valueFormat = default(DimensionSetBaseAttributes.DimensionValueFormats);
        // Indices 1 to 7 are cast straight to the enum; anything else leaves the enum's default
        // value.
        if (formatIndex >= 1 && formatIndex <= 7)
        {
            valueFormat = (DimensionSetBaseAttributes.DimensionValueFormats)formatIndex;
        }

        // Index 0 and unknown indices keep the one-per-one precision.
        var precision = DimensionSetBaseAttributes.DimensionValuePrecisions.OnePerOne;
        switch (precisionIndex)
        {
            case 1:
                precision = DimensionSetBaseAttributes.DimensionValuePrecisions.OnePerTwo;
                break;
            case 2:
                precision = DimensionSetBaseAttributes.DimensionValuePrecisions.OnePerThree;
                break;
            case 3:
                precision = DimensionSetBaseAttributes.DimensionValuePrecisions.OnePerFour;
                break;
            case 4:
                precision = DimensionSetBaseAttributes.DimensionValuePrecisions.OnePerEight;
                break;
            case 5:
                precision = DimensionSetBaseAttributes.DimensionValuePrecisions.OnePerSixteen;
                break;
            case 6:
                precision = DimensionSetBaseAttributes.DimensionValuePrecisions.OnePerThirtyTwo;
                break;
            case 7:
                precision = DimensionSetBaseAttributes.DimensionValuePrecisions.OnePerTen;
                break;
            case 8:
                precision = DimensionSetBaseAttributes.DimensionValuePrecisions.OnePerHundred;
                break;
            case 9:
                precision = DimensionSetBaseAttributes.DimensionValuePrecisions.OnePerThousand;
                break;
            default:
                break;
        }

        var units = DimensionSetBaseAttributes.DimensionValueUnits.Automatic;
        switch (unitTypeIndex)
        {
            case 1: // millimetre
                units = DimensionSetBaseAttributes.DimensionValueUnits.Millimeter;
                break;
            case 2: // centimetre
                units = DimensionSetBaseAttributes.DimensionValueUnits.Centimeter;
                break;
            case 3: // metre
                units = DimensionSetBaseAttributes.DimensionValueUnits.Meter;
                break;
            case 4: // inch
                units = DimensionSetBaseAttributes.DimensionValueUnits.Inch;
                break;
            case 5: // foot
                units = DimensionSetBaseAttributes.DimensionValueUnits.Inch;
                break;
            default:
                break;
        }

        // No model object is passed, so the attributes come only from the format set here.
        var attributes = new StraightDimensionSet.StraightDimensionSetAttributes((Tekla.Structures.Drawing.ModelObject)null)
        {
            Format = new DimensionSetBaseAttributes.DimensionFormatAttributes(precision, valueFormat, units)
        };

        StraightDimensionSetHandler straightDimensionSetHandler = new StraightDimensionSetHandler();
        PointList pointList = new PointList();
        pointList.Add(new Point(0, 0, 0));
        pointList.Add(new Point(number, 0, 0));
        // The dimension runs along X and is offset along Y at distance 0; its placement does not
        // matter because it is deleted below.
        StraightDimensionSet straightDimensionSet = straightDimensionSetHandler.CreateDimensionSet(pViewObj, pointList, new Vector(0, 1, 0), 0, attributes);

        if (Compare.GT(0, number)) isNegativeValue = true;

        DrawingObjectEnumerator objs = straightDimensionSet != null ? straightDimensionSet.GetObjects() : null;
        bool notFound = true;
        // Stops at the first StraightDimension found in the set; if the set could not be created,
        // the loop does not run.
        while (objs != null && objs.MoveNext() && notFound)
        {
            if (objs.Current is StraightDimension)
            {
                dimension = (StraightDimension)objs.Current;
                notFound = false;
            }
        }

        measure = dimension != null ? dimension.Value.GetUnformattedString() : string.Empty;

        // Drops the first two and last two characters of the unformatted string; e.g. an
        // 8-character string keeps characters 2 to 5, and a string of 4 or fewer characters is
        // replaced by a fixed string-table text.
        if (measure.Length > 4)
        {
            measure = measure.Substring(2, measure.Length - 4);
            if (isNegativeValue) measure = StringTable.GetString(50169) + measure;
        }
        else
        {
            measure = StringTable.GetString(50171);
        }


        // For unit index 5 the text is rewritten by FormatFeetInches into a total count of inches.
        if (unitTypeIndex == 5)
        {
            measure = FormatFeetInches(measure);
        }
        // we assume inches
        else if (unitTypeIndex == 4)
        {
            // Appends an inch mark when the text has none and contains a '-' or '\' or has no foot
            // mark; e.g. "12" becomes 12 followed by an inch mark, while a bare foot value such as
            // 1' is left as it is.
            if (!measure.Contains('"'))
            {
                if (measure.Contains('-') || measure.Contains('\\') || !measure.Contains('\''))
                    measure += @"""";
            }
        }

        // Deletes the temporary objects so the view is left unchanged; nothing is committed here.
        if (straightDimensionSet != null)
            straightDimensionSet.Delete();
        if (dimension != null)
            dimension.Delete();

        return measure;
    }
    /// <summary>
    /// Converts foot-inch text to a whole count of inches and keeps any fraction after '\'; e.g.
    /// 2'-3\1/2 splits into 2'-3 and 1/2, 2 feet become 24, the 3 after '-' is added to give 27,
    /// and the result is 27\1/2.
    /// </summary>
    public string FormatFeetInches(String pInch)
    {
        string result = string.Empty;
        char inch = '"';

        if (pInch != string.Empty)
        {
            //We split the value on the "\" 
            //the first part holds the foot and the inch
            string[] inchSplitted = pInch.Split('\\');
            //We split the first part on the foot symbol
            string[] footofTheValue = inchSplitted[0].Split('\'');
            // We have all parts splitted
            int footNumberConverted;
            // Verify if the foot part is already an Integer and if there is foot symbol
            if (Int32.TryParse(footofTheValue[0], out footNumberConverted) && inchSplitted[0].Contains('\''))
            {
                //Convert foot in inch
                footNumberConverted = footNumberConverted * 12;

                // third part for the remainder of foot division
                if (footofTheValue.Length > 1 && footofTheValue[1].Contains('-'))
                    result = footofTheValue[1].Substring(footofTheValue[1].IndexOf('-') + 1);
                if (footofTheValue.Length == 1)
                    result = footofTheValue[0];
                //We delete the inch symbol
                if (result.Contains(inch))
                {
                    result = result.Substring(0, result.Length - 1);
                }
                //Splitt the right number of the fraction
                string[] theFractionOfTheNumber = result.Split(',');
                int inches;
                if (Int32.TryParse(theFractionOfTheNumber[0], out inches))
                    footNumberConverted += inches;

                if (theFractionOfTheNumber.Length > 1)
                    result = footNumberConverted.ToString() + "," + theFractionOfTheNumber[1];
                else result = footNumberConverted.ToString();

            }
            // Text with no foot mark keeps its inch part unchanged; e.g. 7\1/4 stays 7\1/4.
            if (footofTheValue.Length == 1 && !inchSplitted[0].Contains('\''))
            {
                result = footofTheValue[0];
            }
            inchSplitted[0] = result;
            result = string.Join(@"\", inchSplitted);
        }

        return result;
    }

    /// <summary>
    /// Writes the three user properties the delete methods read back: the creator tag, the ID of
    /// the rebar's parent model object when one is found, and the rebar's own model ID.
    /// </summary>
    public void MarkWithRebarId(DatabaseObject databaseObject, RebarSymbolBase.RebarSetInfo rebarSetInfo)
    {
        databaseObject.SetUserProperty(DrawRebarSymbolsMacro, CreatedByTag);
        Tekla.Structures.Model.ModelObject modelRebarFather = CS_Draw_Rebar_Symbols_DR002.Tools.GetModelRebarFather(rebarSetInfo.RebarObject);
        if (modelRebarFather != null)
            databaseObject.SetUserProperty(ID_SESSION_BASED_PART_ID, modelRebarFather.Identifier.ID);
        databaseObject.SetUserProperty(ID_SESSION_BASED_REBAR_ID, rebarSetInfo.RebarObject.Identifier.ID);
    }

    /// <summary>
    /// TryParse assigns id on every call, so text that does not parse as an integer, including null
    /// or empty text, gives 0; e.g. "12" gives 12.
    /// </summary>
    public static SymbolInfo CreateSymbolInfo(string fileName, string parameters)
    {
        int id = -1;
        Int32.TryParse(parameters, NumberStyles.Integer, null, out id);
        return new SymbolInfo(fileName, id);
    }

    //Select the object you want to put symbol on
    public void SelectSingleObject(DrawingObject rebar)
    {
        // Clears the current selection first so only the given object stays selected.
        DrawingObjectSelector selector = DrawingHandler.GetDrawingObjectSelector();
        selector.UnselectAllObjects();
        selector.SelectObject(rebar);
    }
    //Select a list of objects
    public void SelectObjects(ArrayList pAllDrawReinforcement)
    {
        DrawingObjectSelector selector = DrawingHandler.GetDrawingObjectSelector();
        selector.UnselectAllObjects();
        selector.SelectObjects(pAllDrawReinforcement, false);
    }


    public void ClearSelection()
    {
        DrawingHandler.GetDrawingObjectSelector().UnselectAllObjects();
    }


    #endregion

    /// <summary>
    /// Pairs a drawing part with its view and optional model part and rebars; ModelPart and Rebars
    /// are set by the caller.
    /// </summary>
    public class PartGroup
    {
        private View m_View;
        private Tekla.Structures.Model.Part m_ModelPart;
        private List<ReinforcementBase> m_Rebars;
        private Tekla.Structures.Drawing.Part m_DrawingPart;

        public PartGroup(Tekla.Structures.Drawing.Part drawingPart)
        {
            DrawingPart = drawingPart;
        }

        public Tekla.Structures.Model.Part ModelPart
        {
            get { return m_ModelPart; }
            set { m_ModelPart = value; }
        }

        public List<ReinforcementBase> Rebars
        {
            get { return m_Rebars; }
            set { m_Rebars = value; }
        }

        /// <summary>
        /// The view is read from the drawing part on first access and cached; a null result is
        /// looked up again on the next access.
        /// </summary>
        public View View
        {
            get
            {
                if (m_View == null)
                    m_View = DrawingPart.GetView() as View;
                return m_View;
            }
        }

        public Tekla.Structures.Drawing.Part DrawingPart
        {
            get { return m_DrawingPart; }
            set { m_DrawingPart = value; }
        }
    }

    /// <summary>
    /// Result of GetDrawingKind; CheckDrawingKind refuses Unknown and Standard.
    /// </summary>
    public enum DrawingKind
    {
        Unknown = 0,
        Standard = 1,
        MultiDrawing = 2,
        GeneralArrangement = 3,
        CastUnit = 4
    }
}
