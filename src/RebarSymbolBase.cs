/*
 * Shared base for the rebar symbol drawers. It keeps the form, the drawing context and a symbol
 * placer built from both, plus one list of RebarSetInfo per kind of reinforcement. It also keeps
 * paired start/end point lists that detect paths already seen, and PositionPair entries that link
 * a rebar class to a group index. ExtractMatchingGroups reduces a list to one entry per group of
 * items with the same mark, model rebar class and path geometry. RebarSetInfo wraps a model object
 * with its positions, set number, paths and the mark read from a report property.
 */
using System.Collections.Generic;
using Tekla.Structures.Geometry3d;
using Tekla.Structures.Model;

internal class RebarSymbolBase
{
    /// <summary>
    /// Protected so that subclasses can reach the form and the drawing context directly.
    /// </summary>
    protected readonly CS_Draw_Rebar_Symbols_DR002.MainForm mainForm;

    protected readonly RebarSymbolsDrawer drawingContext;

    /// <summary>
    /// Chooses which kinds of objects get symbols. The constructor starts it at REBARS_ONLY.
    /// </summary>
    private ApplyToObjectsOptions applyToObjects;

    /// <summary>
    /// Parallel to StartPoints: RegisterPointPath always appends to both lists together, so index i
    /// in one matches index i in the other.
    /// </summary>
    private Tekla.Structures.Drawing.PointList endPoints;

    private Tekla.Structures.Drawing.PointList startPoints;

    private List<RebarSetInfo> rebarGroups;

    private List<RebarSetInfo> rebarSets;

    private List<RebarSetInfo> meshes;

    private List<RebarSetInfo> strands;

    private List<RebarSetInfo> singleRebars;

    private SymbolDrawingInstaller placer;

    /// <summary>
    /// Stays null until a caller assigns it. The constructor sets it to null explicitly as well.
    /// </summary>
    private Tekla.Structures.Model.TransformationPlane localPlane = null;
    private System.Collections.Generic.List<PositionPair> positionPairs;
    private Tekla.Structures.Model.WorkPlaneHandler planeHandler = null;

    /// <summary>
    /// Builds the placer from the same form and drawer and starts every list empty. It does not
    /// create a work plane handler or a local plane.
    /// </summary>
    protected RebarSymbolBase(CS_Draw_Rebar_Symbols_DR002.MainForm form, RebarSymbolsDrawer drawer)
    {
        this.mainForm = form;
        this.drawingContext = drawer;

        this.Placer = new SymbolDrawingInstaller(mainForm, this.drawingContext);
        this.PositionPairs = new System.Collections.Generic.List<PositionPair>();
        this.ApplyOptions = ApplyToObjectsOptions.REBARS_ONLY;
        this.StartPoints = new Tekla.Structures.Drawing.PointList();
        this.EndPoints = new Tekla.Structures.Drawing.PointList();
        this.SingleRebars = new System.Collections.Generic.List<RebarSetInfo>();
        this.RebarGroups = new System.Collections.Generic.List<RebarSetInfo>();
        this.RebarSets = new System.Collections.Generic.List<RebarSetInfo>();
        this.Meshes = new System.Collections.Generic.List<RebarSetInfo>();
        this.Strands = new System.Collections.Generic.List<RebarSetInfo>();

        this.PlaneHandler = null;
        this.LocalPlane = null;
    }

    public ApplyToObjectsOptions ApplyOptions
    {
        get { return this.applyToObjects; }
        set { this.applyToObjects = value; }
    }

    public Tekla.Structures.Drawing.PointList EndPoints
    {
        get { return this.endPoints; }
        private set { this.endPoints = value; }
    }

    public Tekla.Structures.Drawing.PointList StartPoints
    {
        get { return this.startPoints; }
        private set { this.startPoints = value; }
    }

    public List<RebarSetInfo> RebarGroups
    {
        get { return rebarGroups; }
        set { rebarGroups = value; }
    }

    public List<RebarSetInfo> RebarSets
    {
        get { return rebarSets; }
        set { rebarSets = value; }
    }

    public List<RebarSetInfo> Meshes
    {
        get { return meshes; }
        set { meshes = value; }
    }

    public List<RebarSetInfo> Strands
    {
        get { return strands; }
        set { strands = value; }
    }

    public List<RebarSetInfo> SingleRebars
    {
        get { return singleRebars; }
        set { singleRebars = value; }
    }

    public SymbolDrawingInstaller Placer
    {
        get { return this.placer; }
        private set { this.placer = value; }
    }

    public Tekla.Structures.Model.TransformationPlane LocalPlane
    {
        get { return this.localPlane; }
        set { this.localPlane = value; }
    }

    public List<PositionPair> PositionPairs
    {
        get { return positionPairs; }
        private set { positionPairs = value; }
    }

    public Tekla.Structures.Model.WorkPlaneHandler PlaneHandler
    {
        get { return this.planeHandler; }
        set { this.planeHandler = value; }
    }

    /// <summary>
    /// metodo che permette di dividere in varie liste una lista ( dove ogni elemento per lista è contenente le stesse proprietà )
    /// </summary>
    /// <param name="source"></param>
    /// <returns></returns>
    public static List<RebarSetInfo> ExtractMatchingGroups(List<RebarSetInfo> source)
    {
        List<RebarSetInfo> destination = new List<RebarSetInfo>();

        while (source.Count > 0)
        {
            RebarSetInfo rebaritem = source[0];

            System.Predicate<RebarSetInfo> pred = delegate(RebarSetInfo rebar)
            {
                // Mark is checked first because string comparison is the cheapest test. The more
                // expensive path comparison runs only when mark and class both match.
                if (rebar.Mark != rebaritem.Mark)
                    return false;
                if (CS_Draw_Rebar_Symbols_DR002.Tools.GetModelRebarClass(rebar.RebarObject) == CS_Draw_Rebar_Symbols_DR002.Tools.GetModelRebarClass(rebaritem.RebarObject))
                    return ArePointListsEqual(rebar.Paths, rebaritem.Paths);
                return false;
            };

            List<RebarSetInfo> matches = source.FindAll(pred);

            if (matches.Count > 0)
            {
                destination.Add(matches[0]);
            }
            source.RemoveAll(pred);
        }
        return destination;
    }

    /// <summary>
    /// Returns the index of the first pair with this rebar class, or -1 when there is none, as
    /// List.FindIndex does.
    /// </summary>
    public int FindPairIndex(int rebarClass)
    {
        System.Predicate<PositionPair> by = delegate(PositionPair pair)
        { return pair.RebarClass == rebarClass; };

        return PositionPairs.FindIndex(by);
    }

    /// <summary>
    /// The base class never has anything to draw. Subclasses override this to report whether their
    /// lists hold work.
    /// </summary>
    public virtual bool HasSomethingToDraw()
    {
        return false;
    }

    /// <summary>
    /// pointList must hold at least one point. Only the first and last points are used;
    /// intermediate points are ignored.
    /// </summary>
    public void RegisterPointPath(List<Point> pointList, out bool alreadyRegistered, out bool isClosed)
    {
        Point firstPoint = new Point(pointList[0]);
        Point lastPoint = new Point(pointList[pointList.Count - 1]);

        // Point is a reference type, so min and max are the same objects as firstPoint and
        // lastPoint. Zeroing Z here flattens the points that are looked up, stored and compared,
        // so matching ignores height.
        Point min = firstPoint;
        min.Z = 0;
        Point max = lastPoint;
        max.Z = 0;

        alreadyRegistered = false;

        int startIndex = StartPoints.IndexOf(firstPoint);
        int endIndex = EndPoints.IndexOf(lastPoint);

        // The path counts as already registered only when the first match of its start and the
        // first match of its end sit at the same index. Example: with (0,0)->(5,0) stored at index
        // 0, registering it again gives 0 and 0, so nothing is added. Registering (0,0)->(9,0)
        // gives 0 and -1, so it is added.
        if (startIndex >= 0 && startIndex == endIndex)
        {
            alreadyRegistered = true;
        }
        else
        {
            StartPoints.Add(firstPoint);
            EndPoints.Add(lastPoint);
        }

        // A path is closed when its flattened first and last points compare equal.
        isClosed = (firstPoint == lastPoint);
    }

    /// <summary>
    /// Paths must come in the same order and have the same point counts. Points are compared
    /// pairwise in order, so a reversed path does not match.
    /// </summary>
    private static bool ArePointListsEqual(List<List<Point>> pointLists, List<List<Point>> otherPointLists)
    {
        if (pointLists.Count != otherPointLists.Count)
        {
            return false;
        }

        for (int i = 0; i < pointLists.Count; i++)
        {
            if (pointLists[i].Count != otherPointLists[i].Count)
            {
                return false;
            }

            for (int j = 0; j < pointLists[i].Count; j++)
            {
                if (!pelnovel.Geo.CompareTwoPoints3D(pointLists[i][j], otherPointLists[i][j]))
                {
                    return false;
                }
            }
        }
        return true;
    }

    public class RebarSetInfo
    {
        /// <summary>
        /// Chooses which entry of Positions ActualPosition returns.
        /// </summary>
        private int currentIndex;

        private int[] positions;

        private ModelObject rebarObject;

        private int setNumber;

        private List<List<Point>> paths;

        private string mark;

        public int CurrentIndex
        {
            get { return currentIndex; }
            set { currentIndex = value; }
        }

        public int[] Positions
        {
            get { return positions; }
            private set { positions = value; }
        }

        public ModelObject RebarObject
        {
            get { return rebarObject; }
            private set { rebarObject = value; }
        }

        public int SetNumber
        {
            get { return setNumber; }
            private set { setNumber = value; }
        }

        public List<List<Point>> Paths
        {
            get { return paths; }
            private set { paths = value; }
        }

        public string Mark
        {
            get { return mark; }
            private set { mark = value; }
        }

        public RebarSetInfo(RebarSet rebarSet, int[] positions, int setNumber, List<List<Point>> paths)
        {
            RebarObject = rebarSet;
            AddPositionsAndPaths(positions, setNumber, paths);
        }

        /// <summary>
        /// Both constructors store the object first, because AddPositionsAndPaths reads the mark
        /// from it.
        /// </summary>
        public RebarSetInfo(Reinforcement reinforcement, int[] positions, int setNumber, List<List<Point>> paths)
        {
            RebarObject = reinforcement;
            AddPositionsAndPaths(positions, setNumber, paths);
        }

        private void AddPositionsAndPaths(int[] positions, int number, List<List<Point>> paths)
        {
            SetNumber = number;
            Mark = string.Empty;
            Paths = paths;
            Positions = positions;
            CurrentIndex = 0;

            string rebarMark = string.Empty;
            // With no object, or when the report property yields nothing, Mark stays an empty
            // string.
            if (RebarObject != null)
            {
                RebarObject.GetReportProperty(StringTable.GetString(36797), ref rebarMark);
            }
            Mark = rebarMark;
        }

        /// <summary>
        /// CurrentIndex 0 or 1 returns that element, so index 1 needs at least two positions. Any
        /// other value falls back to Positions[0]; for example, CurrentIndex 5 returns
        /// Positions[0].
        /// </summary>
        public int ActualPosition
        {
            get
            {
                switch (CurrentIndex)
                {
                    case 0:
                    case 1:
                        return Positions[CurrentIndex];
                    default:
                        return Positions[0];
                }
            }
        }
    }

    /// <summary>
    /// Immutable once built, and searched by RebarClass through FindPairIndex.
    /// </summary>
    public class PositionPair
    {
        private int rebarClass;
        private int groupIndex;

        public int RebarClass
        {
            get { return rebarClass; }
            private set { rebarClass = value; }
        }

        public int GroupIndex
        {
            get { return groupIndex; }
            private set { groupIndex = value; }
        }

        public PositionPair(int rebarClass, int groupIndex)
        {
            this.RebarClass = rebarClass;
            this.GroupIndex = groupIndex;
        }
    }

    public enum ApplyToObjectsOptions
    {
        NOTHING = 0,
        REBARS_ONLY = 1,
        MESHES_ONLY = 2,
        /// <summary>
        /// Numerically, REBARS_AND_MESHES is REBARS_ONLY (1) combined with MESHES_ONLY (2).
        /// </summary>
        REBARS_AND_MESHES = 3
    }
}
