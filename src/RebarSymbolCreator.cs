/*
 * Turns the reinforcement of one model part into drawing annotations in one view. ProcessRebars
 * enumerates the part's reinforcement and picks a SymbolSettings row for each object, either from
 * its class through PositionPairs or from the height layer its bars lie in. It sorts the matches
 * into the inherited SingleRebars, RebarGroups, RebarSets, Meshes and Strands lists. Per-type fill
 * methods then load saved drawing attributes onto the matching drawing reinforcement and insert a
 * Symbol beside the longest segment of each visible bar, plus a configured drawing plugin for
 * single bars, groups and sets. Groups and sets also go to the DimensionLines creators, while
 * CreateBackup and RestoreBackup bracket the work by swapping the model's standard symbol file and
 * recording in _backupState how to undo it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Tekla.Structures;
using Tekla.Structures.Drawing;
using Tekla.Structures.Drawing.UI;
using Tekla.Structures.Geometry3d;
using Tekla.Structures.Model;


/// <summary>
/// The form sets the options and settings held here, and ProcessRebars reads them once per part
/// group. HasChanges follows HasSomethingToDraw only when RefreshHasChanges is called.
/// </summary>
internal class RebarSymbolCreator : RebarSymbolBase
{
    #region Consts

    /// <summary>
    /// Height that every new SymbolSetting starts with. During placement it is halved and
    /// multiplied by the view scale to give part of the distance between the bar and the symbol
    /// point.
    /// </summary>
    public const double DefaultSymbolHeight = 8;
    public const double UnitScale           = 1;

    /// <summary>
    /// Name that CreateBackup copies the existing symbol file to and that RestoreBackup copies back
    /// from. It is appended directly to the model path root.
    /// </summary>
    private const string TEMP_BACKUP_SYMBOL_FILE = "standard.sbl_csdr002backup";
    /// <summary>
    /// Symbol file in the model folder. CreateBackup overwrites or creates it with a three-line
    /// header, and RestoreBackup deletes it or puts the copy back.
    /// </summary>
    private const string SYMBOL_FILE             = "standard.sbl";
    #endregion

    #region Enums
    /// <summary>
    /// Chooses the outputs. Symbols are drawn and the symbol file is rewritten only for
    /// OnlySymbols_NoRealShape and Symbols_RealShape. Under NoSymbols_NoRealShape the single-rebar,
    /// mesh and strand fills stop right after loading attributes. Under NoSymbols_NoRealShape and
    /// OnlySymbols_NoRealShape, InsertSymbolPlugin sets three extra plugin attributes to 2.
    /// </summary>
    public enum SymbolCreateOptionsEnum
    {
        NoSymbols_NoRealShape,
        OnlySymbols_NoRealShape,
        NoSymbols_OnlyRealShape,
        Symbols_RealShape
    }

    /// <summary>
    /// Sets how ProcessRebars picks a SymbolSettings row. Class looks the rebar class up in
    /// PositionPairs and uses its GroupIndex for both ends, and Layer tests the Z of the first and
    /// last bar against the ranges from GetLevelRanges.
    /// </summary>
    public enum SymbolDependsOnEnum
    {
        Class,
        Layer
    }

    /// <summary>
    /// Read by FillReinforcementsSymbolCalculateAngle. With the branches there, the UP variants
    /// turn leftward segments into rightward angles and the DOWN variants turn rightward segments
    /// into leftward angles. The two UP variants, like the two DOWN variants, differ only for
    /// vertical segments (90 versus 270 degrees).
    /// </summary>
    public enum SymbolDirectionOptions
    {
        SYM_DIR_UP_RIGHT,
        SYM_DIR_UP_LEFT,
        SYM_DIR_DOWN_LEFT,
        SYM_DIR_DOWN_RIGHT
    }

    /// <summary>
    /// Read by FillReinforcementsSymbolCalculatePointLocation. RIGHT, CENTRE and LEFT move the
    /// point 0.75, 0.5 or 0.25 of the segment's direction vector from its start. TOP and BOTTOM
    /// choose the side of the perpendicular offset, and MIDDLE sets no side vector at all.
    /// </summary>
    public enum SymbolPositionOptions
    {
        SYM_POS_RIGHT_TOP,
        SYM_POS_RIGHT_MIDDLE,
        SYM_POS_RIGHT_BOTTOM,
        SYM_POS_CENTRE_TOP,
        SYM_POS_CENTRE_MIDDLE,
        SYM_POS_CENTRE_BOTTOM,
        SYM_POS_LEFT_TOP,
        SYM_POS_LEFT_MIDDLE,
        SYM_POS_LEFT_BOTTOM
    }
    #endregion

    #region Private enum
    /// <summary>
    /// Records what CreateBackup did to the symbol file, so that RestoreBackup knows which undo
    /// step to take.
    /// </summary>
    private enum BackupState
    {
        /// <summary>
        /// No file was touched, so RestoreBackup does nothing.
        /// </summary>
        Off,
        /// <summary>
        /// The symbol file did not exist and was created, so RestoreBackup deletes it.
        /// </summary>
        Created,
        /// <summary>
        /// The existing file was copied to the backup name and then overwritten, so RestoreBackup
        /// copies the backup back and removes it.
        /// </summary>
        BackedUp
    }
    #endregion

    #region Private fields
    /// <summary>
    /// Starts as Off in the constructor and is changed only by CreateBackup.
    /// </summary>
    private BackupState _backupState;
    #endregion

    #region Internal structures
    /// <summary>
    /// Height range of a rebar layer inside the part.
    /// </summary>
    public class LevelRange
    {
        #region Private fields
        private double _topZ;

        private double _bottomZ;

        private int _index;
        #endregion

        /// <summary>
        /// GetLevelRanges builds these with topZ above bottomZ whenever the thickness is positive.
        /// Index is the SymbolSettings row whose thickness produced the range, and it becomes the
        /// symbol position index on a match.
        /// </summary>
        public LevelRange(double topZ, double bottomZ, int index)
        {
            this.TopZ = topZ;
            this.BottomZ = bottomZ;
            this.Index = index;
        }

        public double TopZ
        {
            get
            {
                return _topZ;
            }

            private set
            {
                _topZ = value;
            }
        }

        public double BottomZ
        {
            get
            {
                return _bottomZ;
            }

            private set
            {
                _bottomZ = value;
            }
        }

        public int Index
        {
            get
            {
                return _index;
            }

            private set
            {
                _index = value;
            }
        }
    }
    #endregion

    #region Nested type
    /// <summary>
    /// One row of user settings per symbol position. The constructor creates eight rows, and the
    /// fill methods index them with a RebarSetInfo's ActualPosition.
    /// </summary>
    public class SymbolSetting
    {
        #region Private fields
        /// <summary>
        /// Name of saved mesh attributes that ApplyMeshAttributes loads onto the drawing mesh. A
        /// null or empty name skips the load.
        /// </summary>
        private string _meshAttributesName;
        /// <summary>
        /// Layer height in model units. Values below 0.0001 mark the row as inactive for
        /// HasSomethingToDraw and GetLevelRanges. Rows 0 to 3 are measured down from the part top,
        /// and rows 4 to 7 are stacked up from its bottom.
        /// </summary>
        private double _thickness;
        /// <summary>
        /// Name of saved drawing rebar attributes that LoadRebarAttributes applies. A null or empty
        /// name leaves the drawing reinforcement as it is.
        /// </summary>
        private string _rebarAttributesName;
        /// <summary>
        /// Colour copied into the attributes of every symbol drawn with this row.
        /// </summary>
        private DrawingColors _color;
        /// <summary>
        /// Read by the angle calculation to decide how the segment angle is turned or flipped.
        /// </summary>
        private SymbolDirectionOptions _direction;
        /// <summary>
        /// Passed as the symbol's Height. Halved and multiplied by the view scale, it also forms
        /// part of the offset from the bar.
        /// </summary>
        private double _height;
        /// <summary>
        /// Symbol file and index drawn for bars using this row. The constructor sets a new instance
        /// so it is never null after construction.
        /// </summary>
        private SymbolInfo _symbol;
        /// <summary>
        /// Read by the point calculation to pick the side of the bar and the fraction along the
        /// segment.
        /// </summary>
        private SymbolPositionOptions _position;
        /// <summary>
        /// Degrees added after the quadrant correction, with no wrap-around. A corrected 350 plus
        /// an offset of 20 gives 370.
        /// </summary>
        private double _angleOffset;
        #endregion


        /// <summary>
        /// Only Symbol and Height are set here. Thickness stays 0, so a new row is inactive in
        /// Layer mode until the user gives it a thickness.
        /// </summary>
        public SymbolSetting()
        {
            this.Symbol = new SymbolInfo();
            this.Height = RebarSymbolCreator.DefaultSymbolHeight;
        }

        public string MeshAttributesName
        {
            get
            {
                return _meshAttributesName;
            }

            set
            {
                _meshAttributesName = value;
            }
        }

        public double Thickness
        {
            get
            {
                return _thickness;
            }

            set
            {
                _thickness = value;
            }
        }

        public string RebarAttributesName
        {
            get
            {
                return _rebarAttributesName;
            }

            set
            {
                _rebarAttributesName = value;
            }
        }

        public DrawingColors Color
        {
            get
            {
                return _color;
            }

            set
            {
                _color = value;
            }
        }

        public SymbolDirectionOptions Direction
        {
            get
            {
                return _direction;
            }

            set
            {
                _direction = value;
            }
        }

        public double Height
        {
            get
            {
                return _height;
            }

            set
            {
                _height = value;
            }
        }

        public SymbolInfo Symbol
        {
            get
            {
                return _symbol;
            }

            set
            {
                _symbol = value;
            }
        }

        public SymbolPositionOptions Position
        {
            get
            {
                return _position;
            }

            set
            {
                _position = value;
            }
        }

        public double AngleOffset
        {
            get
            {
                return _angleOffset;
            }

            set
            {
                _angleOffset = value;
            }
        }

        /// <summary>
        /// Joins the symbol file and index with an underscore; for example, file "rebar" with index
        /// 3 gives "rebar_3".
        /// </summary>
        public override string ToString()
        {
            return this.Symbol.SymbolFile + "_" + this.Symbol.SymbolIndex.ToString();
        }
    }
    #endregion


    #region Constructors

    /// <summary>
    /// Builds the plugin attribute holders, eight symbol rows and five dimension line creators that
    /// share the base Placer. It starts with Class dependency, no symbols or real shape, every
    /// delete flag off and no symbol-file backup.
    /// </summary>
    public RebarSymbolCreator(CS_Draw_Rebar_Symbols_DR002.MainForm form, RebarSymbolsDrawer drawer)
        : base(form, drawer)
    {
        this.LayoutAttributes = new SegmentMarkPlacer(form, drawer);
        this.RebarAttributes = new ViewSetupDialog(form, drawer);

        // Eight rows: GetLevelRanges treats indexes 0 to 3 as top layers and the rest as bottom
        // layers, so that split depends on this length.
        this.SymbolSettings = new RebarSymbolCreator.SymbolSetting[ ]{
                                                            new RebarSymbolCreator.SymbolSetting(),
                                                            new RebarSymbolCreator.SymbolSetting(),
                                                            new RebarSymbolCreator.SymbolSetting(),
                                                            new RebarSymbolCreator.SymbolSetting(),
                                                            new RebarSymbolCreator.SymbolSetting(),
                                                            new RebarSymbolCreator.SymbolSetting(),
                                                            new RebarSymbolCreator.SymbolSetting(),
                                                            new RebarSymbolCreator.SymbolSetting()
                                                            };

        // Class dependency with no PositionPairs means HasSomethingToDraw reports nothing until
        // pairs are added.
        this.DependsOn = SymbolDependsOnEnum.Class;
        this.CreateOptions = SymbolCreateOptionsEnum.NoSymbols_NoRealShape;

        this.DeleteSymbols = false;
        this.DeleteDimensions = false;
        this.DeleteLines = false;
        this.DeleteTexts = false;
        this.DeleteRebarMarks = false;

        // Every one of these creators receives the same collected list at the end of
        // ProcessRebars, in list order.
        this.DimensionLines = new List<DimensionLineCreator>() { new DimensionLineCreator(drawer, this.Placer),
                                                             new DimensionLineCreator(drawer, this.Placer),
                                                             new DimensionLineCreator(drawer, this.Placer),
                                                             new DimensionLineCreator(drawer, this.Placer),
                                                             new DimensionLineCreator(drawer, this.Placer)};


        // Off means RestoreBackup does nothing if it is called before CreateBackup.
        this._backupState = BackupState.Off;
    }
    #endregion


    /// <summary>
    /// Not updated by itself; RefreshHasChanges copies the current HasSomethingToDraw result into
    /// it.
    /// </summary>
    public bool HasChanges { get; set; }

    /// <summary>
    /// Always eight entries after construction, because the setter is private and only the
    /// constructor assigns it.
    /// </summary>
    public SymbolSetting[] SymbolSettings { get; private set; }

    public bool DeleteDimensions { get; set; }
    public bool DeleteLines { get; set; }
    public bool DeleteTexts { get; set; }
    public bool DeleteRebarMarks { get; set; }
    public bool DeleteSymbols { get; set; }

    /// <summary>
    /// Each creator's CreateDimensionLines is called only when ProcessRebars has collected at least
    /// one group or set.
    /// </summary>
    public List<DimensionLineCreator> DimensionLines { get; set; }

    /// <summary>
    /// Start and end parameters feed InsertSymbolPlugin. When either end is enabled, the group and
    /// set fills keep going even under NoSymbols_NoRealShape.
    /// </summary>
    public ViewSetupDialog RebarAttributes { get; set; }
    /// <summary>
    /// Copied into the plugin attributes. IsActive becomes 0 when active and 1 when inactive, the
    /// same inverted mapping used for the rebar ends.
    /// </summary>
    public SegmentMarkPlacer LayoutAttributes { get; set; }

    public SymbolCreateOptionsEnum CreateOptions { get; set; }
    public SymbolDependsOnEnum DependsOn { get; set; }


    #region Bool UsesSymbolIndex
    /// <summary>
    /// Checks if a position pair uses the given symbol index.
    /// </summary>
    public bool UsesSymbolIndex(int symbolIndex)
    {
        // Scans PositionPairs linearly and stops at the first pair whose GroupIndex equals
        // symbolIndex. An empty list gives false.
        bool result = false;

        for (int i = 0; i < this.PositionPairs.Count; i++)
        {
            if (this.PositionPairs[i].GroupIndex == symbolIndex)
            {
                result = true;
                break;
            }
        }

        return result;
    }
    #endregion

    #region Void ProcessRebars

    /// <summary>
    /// Fills reinforcements.
    /// </summary>
    public void ProcessRebars(RebarSymbolsDrawer.PartGroup partGroup)
    {
        // The inherited lists are cleared so that each part group starts empty, and the per-type
        // loops below see only what this call collects.
        this.SingleRebars.Clear();
        this.RebarGroups.Clear();
        this.RebarSets.Clear();
        this.Meshes.Clear();
        this.Strands.Clear();


        // Keyed by Identifier so that a rebar set reached through several of its member bars is
        // collected once.
        Dictionary<Identifier, RebarSet> addedRebarSetsDictionary = new Dictionary<Identifier, RebarSet>();

        // Collects groups and sets for the dimension lines. It is filled by its own rules,
        // separately from the symbol lookup below.
        List<RebarSetInfo> tempRebarSetSymbolsList = new List<RebarSetInfo>();


        // Computed once per part from its solid. Only Layer mode uses the result.
        List<LevelRange> levelRangeList = GetLevelRanges(partGroup.ModelPart);

        //Loops through all reinforcement objects contained in the ModelObjectEnumerator.
        ModelObjectEnumerator reinEnum = partGroup.ModelPart.GetReinforcements();
        // Each object goes through three steps: a dimension or set capture, a symbol index lookup,
        // and then filing into a per-type list if it qualifies.
        while (reinEnum.MoveNext())
        {
            //True if the single rebar belongs to a rebar set.
            bool belongsToRebarSet = false;

            // Objects that are not Reinforcement are skipped entirely.
            Reinforcement reinforcement = reinEnum.Current as Reinforcement;
            if (reinforcement != null)
            {
                //CREATE DRAWING OBJECTS FOR MODEL REBAR GROUPS.
                if (reinforcement is RebarGroup)
                {
                    // Every group found in the drawing goes to the dimension list, even if no
                    // symbol setting matches it.
                    FillReinforcementsDrawObjectRebarGroup(reinforcement as RebarGroup, tempRebarSetSymbolsList, partGroup.View);
                }

                //GET REBARSETS.
                else if (reinforcement is SingleRebar)
                {
                    // A single bar that belongs to a set is not filed as a single rebar. The set
                    // is remembered instead and handled after this loop through its first bar.
                    RebarSet rebarSet = (reinforcement as SingleRebar).GetRebarSet();

                    belongsToRebarSet = rebarSet != null;

                    if (rebarSet != null && !addedRebarSetsDictionary.ContainsKey(rebarSet.Identifier))
                    {
                        addedRebarSetsDictionary.Add(rebarSet.Identifier, rebarSet);
                    }
                }


                // A value of -1 at either end means no setting applies. It stays that way when the
                // class has no pair or no layer range holds the bar.
                int[] symbolPositionIndex = new int[ ] { -1, -1 };
                // Polylines are fetched lazily. Layer mode needs them for the lookup, and other
                // objects fetch them only once they qualify below.
                List<List<Point>> pointList = null;


                //SHOULD THIS SYMBOL DEPENDS OF THE REBAR CLASS:
                if (this.DependsOn == SymbolDependsOnEnum.Class)
                {
                    // A negative result means the class has no pair, and both indexes then stay
                    // -1.
                    int pairIndex = FindPairIndex(reinforcement.Class);

                    if (pairIndex >= 0)
                    {
                        symbolPositionIndex[0] = this.PositionPairs[pairIndex].GroupIndex;
                        symbolPositionIndex[1] = this.PositionPairs[pairIndex].GroupIndex;
                    }
                }


                //SHOULD THIS SYMBOL DEPENDS OF THE REBAR LAYER:
                else if (this.DependsOn == SymbolDependsOnEnum.Layer)
                {
                    pointList = this.drawingContext.GetRebarPolylines(reinforcement, true);
                    // Example: if the first bar's longest segment lies at Z 280 inside the index 0
                    // range 250 to 300, and the last bar's lies at Z 20 inside the index 4 range 0
                    // to 40, the result is {0, 4}.
                    symbolPositionIndex = GetSymbolPositionIndexes(levelRangeList, pointList);
                }


                //SYMBOLS NEEDS TO BE DRAWN
                if (symbolPositionIndex[0] >= 0 && symbolPositionIndex[1] >= 0)
                {
                    // A negative number means the object is not among the drawing reinforcement
                    // that drawingContext knows, and it is skipped.
                    int rebarNumber = this.drawingContext.FindReinforcementIndex(reinforcement.Identifier.ID);

                    // Starts as true so that only the SELECTED_REBARS mode narrows the choice to
                    // objects selected in this view.
                    bool isSelectedRebarSame = true;
                    if (this.mainForm.ActualClickedButton == CS_Draw_Rebar_Symbols_DR002.MainForm.ButtonClickedOptions.SELECTED_REBARS && rebarNumber >= 0)
                    {
                        isSelectedRebarSame = this.drawingContext.IsViewSelected(rebarNumber, partGroup.View);
                    }


                    //IS THE SELECTED REBAR OK - OR NOT
                    if ((rebarNumber >= 0) && isSelectedRebarSame)
                    {
                        // Reached in Class mode, where the lookup needed no geometry, so the
                        // polylines are fetched only now.
                        if (pointList == null)
                        {
                            pointList = this.drawingContext.GetRebarPolylines(reinforcement, true);
                        }

                        //Fills all reinforcements
                        if (this.ApplyOptions != ApplyToObjectsOptions.MESHES_ONLY)
                        {
                            // The set-member test keeps bars of a rebar set out of SingleRebars,
                            // so a set is drawn once through RebarSets.
                            if (reinEnum.Current is SingleRebar && !belongsToRebarSet)
                            {
                                this.SingleRebars.Add(new RebarSetInfo(reinEnum.Current as SingleRebar, symbolPositionIndex, rebarNumber, pointList));
                            }

                            else if (reinEnum.Current is RebarGroup)
                            {
                                this.RebarGroups.Add(new RebarSetInfo(reinEnum.Current as RebarGroup, symbolPositionIndex, rebarNumber, pointList));
                            }

                            else if (reinEnum.Current is RebarStrand)
                            {
                                this.Strands.Add(new RebarSetInfo(reinEnum.Current as RebarStrand, symbolPositionIndex, rebarNumber, pointList));
                            }
                        }


                        if (this.ApplyOptions != ApplyToObjectsOptions.REBARS_ONLY && reinEnum.Current is RebarMesh)
                        {
                            this.Meshes.Add(new RebarSetInfo(reinEnum.Current as RebarMesh, symbolPositionIndex, rebarNumber, pointList));
                        }
                    }
                }
            }
        }


        // Each collected set is represented by its first member bar for the drawing index and the
        // class lookup.
        if (addedRebarSetsDictionary.Count > 0)
        {
            foreach (RebarSet rebarSet in addedRebarSetsDictionary.Values)
            {
                ModelObjectEnumerator rebarSetEnum = rebarSet.GetReinforcements();
                // Only the first reinforcement of the set is read. The class and drawing index of
                // that bar stand for the whole set.
                rebarSetEnum.MoveNext();

                SingleRebar singleRebar = rebarSetEnum.Current as SingleRebar;
                int rebarNumber = this.drawingContext.FindReinforcementIndex(singleRebar.Identifier.ID);

                // pairIndex starts at 0, so in Layer mode the block below always runs. In Class
                // mode, a class without a pair skips the set completely, including its dimension
                // entry.
                int pairIndex = 0;
                // Starts as {0, 0}. In Class mode it is filled only when a pair is found, and in
                // Layer mode it is replaced by the range lookup.
                int[] symbolPositionIndex = new int[2];

                if (this.DependsOn == SymbolDependsOnEnum.Class)
                {
                    pairIndex = FindPairIndex(singleRebar.Class);
                    if (pairIndex >= 0) symbolPositionIndex[0] = symbolPositionIndex[1] = this.PositionPairs[pairIndex].GroupIndex;
                }

                else if (this.DependsOn == SymbolDependsOnEnum.Layer)
                {
                    // Uses the polylines of the whole set, so the set's first and last bars decide
                    // the two indexes.
                    List<List<Point>> setPointList = this.drawingContext.GetRebarSetPolylines(rebarSet, true);
                    symbolPositionIndex = GetSymbolPositionIndexes(levelRangeList, setPointList);
                }


                if (pairIndex >= 0)
                {
                    bool isSelectedRebarSame = true;
                    if (this.mainForm.ActualClickedButton == CS_Draw_Rebar_Symbols_DR002.MainForm.ButtonClickedOptions.SELECTED_REBARS && rebarNumber >= 0)
                    {
                        isSelectedRebarSame = this.drawingContext.IsViewSelected(rebarNumber, partGroup.View);
                    }


                    // A set is filed for symbols only when it is in the drawing, passes the
                    // selection check, and both ends have a setting.
                    if (rebarNumber >= 0 && isSelectedRebarSame && symbolPositionIndex[0] >= 0 && symbolPositionIndex[1] >= 0)
                    {
                        // The symbol geometry comes from the first member's polylines, not from
                        // the whole set.
                        List<List<Point>> pointList = this.drawingContext.GetRebarPolylines(rebarSetEnum.Current as Reinforcement, true);
                        this.RebarSets.Add(new RebarSetInfo(rebarSet, symbolPositionIndex, rebarNumber, pointList));
                    }

                    // The set goes to the dimension list even when the symbol test above fails, as
                    // long as the class lookup did not fail.
                    FillReinforcementsDrawObjectRebarSet(rebarSet, tempRebarSetSymbolsList, partGroup.View);
                }
            }
        }


        //ELEMENTS
        //---------------------------------------------------
        this.SingleRebars = RebarSymbolBase.ExtractMatchingGroups(this.SingleRebars);

        // The kinds are handled in a fixed order: singles, groups, sets, meshes, then strands.
        // Each fill method clears StartPoints and EndPoints before drawing.
        foreach (RebarSetInfo dataRebarElement in this.SingleRebars)
        {
            FillReinforcementsSymbolsDrawObjectRebarElement(dataRebarElement, partGroup);
        }
        //---------------------------------------------------


        //GROUPS
        //---------------------------------------------------
        this.RebarGroups = RebarSymbolBase.ExtractMatchingGroups(this.RebarGroups);

        foreach (RebarSetInfo dataRebarGroup in this.RebarGroups)
        {
            FillReinforcementsSymbolsDrawObjectRebarGroup(dataRebarGroup, partGroup);
        }


        //REBAR SETS
        //---------------------------------------------------
        this.RebarSets = RebarSymbolBase.ExtractMatchingGroups(this.RebarSets);

        foreach (RebarSetInfo dataRebarGroup in this.RebarSets)
        {
            FillReinforcementsSymbolsDrawObjectRebarSetGroup(dataRebarGroup, partGroup);
        }


        //MESHES
        //---------------------------------------------------
        this.Meshes = RebarSymbolBase.ExtractMatchingGroups(this.Meshes);

        foreach (RebarSetInfo dataRebarMesh in this.Meshes)
        {
            FillReinforcementsSymbolsDrawObjectRebarMesh(dataRebarMesh, partGroup);
        }


        //STRANDS
        //---------------------------------------------------
        this.Strands = RebarSymbolBase.ExtractMatchingGroups(this.Strands);

        foreach (RebarSetInfo dataRebarStrand in this.Strands)
        {
            FillReinforcementsSymbolsDrawObjectRebarStrand(dataRebarStrand, partGroup);
        }


        //DIMENSIONS
        //---------------------------------------------------
        tempRebarSetSymbolsList = RebarSymbolBase.ExtractMatchingGroups(tempRebarSetSymbolsList);

        // When no group or set remains after matching, the dimension creators are not called.
        if (tempRebarSetSymbolsList.Count > 0)
        {
            foreach (DimensionLineCreator dimensionLineCreator in this.DimensionLines)
            {
                // Every creator receives the same list, so each of the five configured dimension
                // lines is built from identical input.
                dimensionLineCreator.CreateDimensionLines(partGroup, tempRebarSetSymbolsList);
            }
        }
    }
    #endregion


    #region Bool HasSomethingToDraw
    /// <summary>
    /// Checks if any symbol option is activated for the current dependency.
    /// </summary>
    public override bool HasSomethingToDraw()
    {
        bool result = false;

        // In Class mode, any PositionPairs entry counts as work, whatever its GroupIndex.
        if (this.DependsOn == SymbolDependsOnEnum.Class)
        {
            if (this.PositionPairs.Count > 0)
            {
                result = true;
            }
        }

        else if (this.DependsOn == SymbolDependsOnEnum.Layer)
        {
            // In Layer mode, any row with a thickness of at least 0.0001 counts, the same
            // threshold that GetLevelRanges uses to build a range.
            for (int index = 0; index < this.SymbolSettings.Length; index++)
            {
                if (this.SymbolSettings[index].Thickness >= 0.0001)
                {
                    result = true;
                    break;
                }
            }
        }

        return result;
    }
    #endregion

    #region Void RestoreBackup
    /// <summary>
    /// Restores the standard symbol file altered by this application.
    /// </summary>
    public void RestoreBackup()
    {
        // The file names are appended without a separator, so this root must already end with one
        // for the paths to point inside the model folder.
        string filePath = RebarSymbolsDrawer.GetModelPathRoot();

        // Any file error is swallowed, so restoring never throws and may silently leave the file
        // as it is.
        try
        {
            if (this._backupState == BackupState.Created)
            {
                File.Delete(filePath + SYMBOL_FILE);
            }


            else if (this._backupState == BackupState.BackedUp)
            {
                // When the backup file no longer exists, nothing is copied and the current symbol
                // file stays.
                FileInfo backupFile = new FileInfo(filePath + TEMP_BACKUP_SYMBOL_FILE);

                if (backupFile.Exists)
                {
                    // Overwrites the symbol file with the saved copy, then deletes the copy so
                    // that the next backup starts clean.
                    backupFile.CopyTo(filePath + SYMBOL_FILE, true);
                    backupFile.Delete();
                }
            }
        }

        catch (Exception)
        {
        }
    }
    #endregion

    #region Bool CreateBackup
    /// <summary>
    /// Prepares the model's symbol file before symbols are drawn. It returns false only when a file
    /// operation throws, after the error has been shown to the user.
    /// </summary>
    public bool CreateBackup()
    {
        bool succeeded = true;


        // Options without symbols leave the file untouched and reset the state to Off, so a later
        // RestoreBackup does nothing.
        switch (this.CreateOptions)
        {
            case (SymbolCreateOptionsEnum.NoSymbols_NoRealShape):
            case (SymbolCreateOptionsEnum.NoSymbols_OnlyRealShape):
                this._backupState = BackupState.Off;
                return succeeded;    //return, nothing to do
        }

        StreamWriter symbolWriter = null;
        string filePath = RebarSymbolsDrawer.GetModelPathRoot();

        try
        {
            // Both branches write the same three-line header. They differ only in whether the old
            // file is saved first and in which state is recorded.
            FileInfo symbolFile = new FileInfo(filePath + SYMBOL_FILE);
            if (symbolFile.Exists)
            {
                //backup the present std file
                symbolFile.CopyTo(filePath + TEMP_BACKUP_SYMBOL_FILE, true);


                // CreateText replaces the existing contents, so the copy above must succeed first
                // or the old file would be lost.
                symbolWriter = symbolFile.CreateText();
                symbolWriter.WriteLine("$Description:1/24 inch rebar BOLD");
                symbolWriter.WriteLine("$DefaultSize:1");
                symbolWriter.WriteLine("0|:! old as symbol file, placing must be in lefttop");
                this._backupState = BackupState.BackedUp;
            }

            else
            {
                // No file existed, so there is nothing to save; the Created state makes
                // RestoreBackup delete this new file.
                symbolWriter = symbolFile.CreateText();
                symbolWriter.WriteLine("$Description:1/24 inch rebar BOLD");
                symbolWriter.WriteLine("$DefaultSize:1");
                symbolWriter.WriteLine("0|:! old as symbol file, placing must be in lefttop");
                this._backupState = BackupState.Created;
            }
        }


        catch (Exception exception)
        {
            // The message joins the localized ERROR text and the exception message on two lines.
            this.mainForm.ShowMessageBox(this.mainForm.GetText("ERROR") + "\n" + exception.Message, MessageBoxButtons.OK, MessageBoxIcon.Error);

            succeeded = false;
        }

        finally
        {
            // The writer is flushed and closed even after a failure. It is still null when the
            // failure came before CreateText.
            if (symbolWriter != null)
            {
                symbolWriter.Flush();
                symbolWriter.Close();
            }
        }

        return succeeded;
    }
    #endregion


    #region Void RefreshHasChanges
    public void RefreshHasChanges()
    {
        // Must be called after the settings change, because HasChanges does not track them itself.
        this.HasChanges = this.HasSomethingToDraw();
    }
    #endregion


    #region PRIVATE METHODS
    #region GetLevelRanges
    /// <summary>
    /// Gets the layer height ranges of the part: the first four layers measured from the top, the rest stacked from the bottom.
    /// </summary>
    private List<LevelRange> GetLevelRanges(Tekla.Structures.Model.Part part)
    {
        // Builds the height bands that GetSymbolPositionIndexes matches in list order, so when
        // bands overlap the lower index wins.
        List<LevelRange> levelRangeList = new List<LevelRange>();

        // Only the Z extremes of the part's solid are used, so the bands are horizontal slices in
        // model coordinates.
        Tekla.Structures.Model.Solid solid = part.GetSolid();
        double topZ = solid.MaximumPoint.Z;
        double currentZ = solid.MinimumPoint.Z;


        // Each active top row measures down from the same top Z, so the top bands overlap rather
        // than stack. With a top of 300, a thickness of 50 at index 0 gives 250 to 300, and 80 at
        // index 1 gives 220 to 300.
        for (int index = 0; index < 4; index++)
        {
            if (this.SymbolSettings[index].Thickness >= 0.0001)
            {
                levelRangeList.Add(new LevelRange(topZ, topZ - this.SymbolSettings[index].Thickness, index));
            }
        }


        // The bottom rows stack upward, and inactive rows do not advance currentZ. With a bottom
        // of 0, thickness 40 at index 4 gives 0 to 40, and 30 at index 5 then gives 40 to 70.
        for (int index = 4; index < this.SymbolSettings.Length; index++)
        {
            if (this.SymbolSettings[index].Thickness >= 0.0001)
            {
                levelRangeList.Add(new LevelRange(currentZ + this.SymbolSettings[index].Thickness, currentZ, index));
                currentZ += this.SymbolSettings[index].Thickness;
            }
        }


        return levelRangeList;
    }
    #endregion


    #region Insert symbol plugin
    /// <summary>
    /// Inserts one drawing plugin for a group, set or single bar. Its attributes come from the
    /// rebar end parameters and the layout settings, and it is marked with the rebar id on success.
    /// </summary>
    private void InsertSymbolPlugin(Tekla.Structures.Drawing.View view, RebarSetInfo dataRebarExtension, ReinforcementBase currentRebarReinforcement)
    {
        Tekla.Structures.Drawing.Plugin plugin = new Tekla.Structures.Drawing.Plugin(view, StringTable.GetString(49629));
        PluginPickerInput pickerInput = new PluginPickerInput();

        // Leaves only currentRebarReinforcement selected at the moment the plugin is inserted.
        DrawingObjectSelector selector = this.drawingContext.DrawingHandler.GetDrawingObjectSelector();
        selector.UnselectAllObjects();
        selector.SelectObject(currentRebarReinforcement);

        // A single picker point at the view origin is given as the plugin's input.
        pickerInput.Add(new PickerInputPoint(view, new Point()));
        plugin.SetPickerInput(pickerInput);

        // The standard values are applied first, so every attribute set below overrides them.
        plugin.ApplyStandardValues(StringTable.GetString(33147));


        // True only for NoSymbols_NoRealShape and OnlySymbols_NoRealShape, the two options without
        // real shape.
        if (this.CreateOptions == SymbolCreateOptionsEnum.NoSymbols_NoRealShape ||
            (this.CreateOptions != SymbolCreateOptionsEnum.NoSymbols_OnlyRealShape && this.CreateOptions != SymbolCreateOptionsEnum.Symbols_RealShape))
        {
            plugin.TrySetAttribute(StringTable.GetString(49587), 2);
            plugin.TrySetAttribute(StringTable.GetString(49568), 2);
            plugin.TrySetAttribute(StringTable.GetString(49552), 2);
        }

        plugin.TrySetAttribute(StringTable.GetString(49536), 3);

        // Booleans are written inverted: 0 when the end is enabled and 1 when it is disabled.
        plugin.TrySetAttribute(StringTable.GetString(48950), this.RebarAttributes.StartParameters.IsEnabled ? 0 : 1);
        plugin.TrySetAttribute(StringTable.GetString(47230), this.RebarAttributes.StartParameters.SymbolFile);
        plugin.TrySetAttribute(StringTable.GetString(47174), this.RebarAttributes.StartParameters.SymbolIndex);
        plugin.TrySetAttribute(StringTable.GetString(49050), this.RebarAttributes.StartParameters.Height);
        plugin.TrySetAttribute(StringTable.GetString(47150), this.RebarAttributes.StartParameters.Color);
        plugin.TrySetAttribute(StringTable.GetString(49525), 0);
        plugin.TrySetAttribute(StringTable.GetString(48931), this.RebarAttributes.StartParameters.Prefix);
        plugin.TrySetAttribute(StringTable.GetString(47518), this.RebarAttributes.StartParameters.Font);
        // Offsets is read at indexes 0 and 1, so it must hold at least two values.
        plugin.TrySetAttribute(StringTable.GetString(47142), this.RebarAttributes.StartParameters.Offsets[0]);
        plugin.TrySetAttribute(StringTable.GetString(47166), this.RebarAttributes.StartParameters.Offsets[1]);
        plugin.TrySetAttribute(StringTable.GetString(47849), this.RebarAttributes.StartParameters.Angle);
        plugin.TrySetAttribute(StringTable.GetString(47568), this.RebarAttributes.StartParameters.Placing);

        // The end group mirrors the start group attribute by attribute and uses the same inverted
        // enable flag.
        plugin.TrySetAttribute(StringTable.GetString(47719), this.RebarAttributes.EndParameters.IsEnabled ? 0 : 1);
        plugin.TrySetAttribute(StringTable.GetString(47699), this.RebarAttributes.EndParameters.SymbolFile);
        plugin.TrySetAttribute(StringTable.GetString(48070), this.RebarAttributes.EndParameters.SymbolIndex);
        plugin.TrySetAttribute(StringTable.GetString(47677), this.RebarAttributes.EndParameters.Height);
        plugin.TrySetAttribute(StringTable.GetString(48124), this.RebarAttributes.EndParameters.Color);
        plugin.TrySetAttribute(StringTable.GetString(49531), 0);
        plugin.TrySetAttribute(StringTable.GetString(47817), this.RebarAttributes.EndParameters.Prefix);
        plugin.TrySetAttribute(StringTable.GetString(47772), this.RebarAttributes.EndParameters.Font);
        plugin.TrySetAttribute(StringTable.GetString(47669), this.RebarAttributes.EndParameters.Offsets[0]);
        plugin.TrySetAttribute(StringTable.GetString(48038), this.RebarAttributes.EndParameters.Offsets[1]);
        plugin.TrySetAttribute(StringTable.GetString(48117), this.RebarAttributes.EndParameters.Angle);
        plugin.TrySetAttribute(StringTable.GetString(47645), this.RebarAttributes.EndParameters.Placing);

        // The layout attributes use the same inverted flag for IsActive, followed by the
        // placement, offsets, unit, precision, format and text settings.
        plugin.TrySetAttribute(StringTable.GetString(47961), this.LayoutAttributes.IsActive ? 0 : 1);
        plugin.TrySetAttribute(StringTable.GetString(46270), this.LayoutAttributes.PlacementType);
        plugin.TrySetAttribute(StringTable.GetString(47935), this.LayoutAttributes.Offsets[0]);
        plugin.TrySetAttribute(StringTable.GetString(47924), this.LayoutAttributes.Offsets[1]);
        plugin.TrySetAttribute(StringTable.GetString(47914), this.LayoutAttributes.OffsetMode);
        plugin.TrySetAttribute(StringTable.GetString(47872), this.LayoutAttributes.Justification);
        plugin.TrySetAttribute(StringTable.GetString(47939), this.LayoutAttributes.UnitIndex);
        plugin.TrySetAttribute(StringTable.GetString(46145), this.LayoutAttributes.PrecisionIndex);
        plugin.TrySetAttribute(StringTable.GetString(46294), this.LayoutAttributes.NumberFormat);
        plugin.TrySetAttribute(StringTable.GetString(47957), this.LayoutAttributes.TextAttributesName);
        plugin.TrySetAttribute(StringTable.GetString(48029), this.LayoutAttributes.UseCustomLength);


        // The rebar id is attached only when Insert succeeds, so a failed insert leaves no marked
        // object.
        if (plugin.Insert())
        {
            this.drawingContext.MarkWithRebarId(plugin, dataRebarExtension);
        }
    }
    #endregion


    #region ReinforcementsToDraw.... final
    /// <summary>
    /// Draws at most one symbol for the bar path at pointIndex. Callers pass indexes chosen from
    /// the drawing visibility, and the index must lie inside Paths.
    /// </summary>
    private void FillReinforcementsSymbolDrawObjectRebarSetOrStrandOrGroupDrawLines(Tekla.Structures.Drawing.View view,
        RebarSetInfo dataRebarExtension, int pointIndex, double rebarSize, ReinforcementBase.ReinforcementRepresentationTypes representation)
    {
        // Symbols are drawn only for the two options that include them. The other options only let
        // the callers load attributes and insert plugins.
        if (this.CreateOptions != SymbolCreateOptionsEnum.OnlySymbols_NoRealShape && this.CreateOptions != SymbolCreateOptionsEnum.Symbols_RealShape)
            return;


        List<Point> pointList = dataRebarExtension.Paths[pointIndex];

        bool isRegistered = false;
        bool isClosed = false;
        // Records the path in shared state. A path already registered since the last clear is not
        // drawn again.
        this.RegisterPointPath(pointList, out isRegistered, out isClosed);

        // At least two points are needed, because both calculations below read the point after the
        // segment index.
        if (pointList.Count < 2 || isRegistered)
            return;


        // The angle and the point are both taken from the longest segment, so the symbol follows
        // the longest straight part of the bar.
        int segmentIndex = this.drawingContext.FindLongestSegmentIndex(pointList);

        // ActualPosition picks the SymbolSettings row whose Direction, AngleOffset, Position and
        // Height are used.
        double angle = this.FillReinforcementsSymbolCalculateAngle(pointList, segmentIndex, view, dataRebarExtension.ActualPosition);
        Point point = this.FillReinforcementsSymbolCalculatePointLocation(pointList, segmentIndex, view, representation, rebarSize, dataRebarExtension.ActualPosition);

        this.FillReinforcementsDrawSymbol(view, point, angle, dataRebarExtension);
    }
    #endregion


    #region Object properties
    /// <summary>
    /// Fills reinforcements symbols in rebar groups.
    /// </summary>
    private void FillReinforcementsSymbolsDrawObjectRebarGroup(RebarSetInfo dataRebarExtension, RebarSymbolsDrawer.PartGroup partGroup)
    {
        // Attributes are loaded before any early return, so the saved representation reaches the
        // drawing even when nothing is drawn.
        this.LoadRebarAttributes(this.SymbolSettings[dataRebarExtension.ActualPosition].RebarAttributesName, dataRebarExtension.SetNumber);


        // A group is skipped only when the option is NoSymbols_NoRealShape and neither plugin end
        // is enabled.
        if (this.CreateOptions == SymbolCreateOptionsEnum.NoSymbols_NoRealShape &&
            !this.RebarAttributes.StartParameters.IsEnabled && !this.RebarAttributes.EndParameters.IsEnabled)
            return;


        RebarGroup rebarGroup = (RebarGroup)dataRebarExtension.RebarObject;


        double rebarSizeDouble;
        // Parsed with en-US rules so that a decimal point is read the same in any user culture. A
        // failed parse leaves 0, and the offset is then just half the symbol height times the
        // scale.
        double.TryParse(rebarGroup.Size, NumberStyles.Float, new CultureInfo("en-US").NumberFormat, out rebarSizeDouble);


        // Select refreshes the drawing object, so the visibility and representation read next
        // include what LoadRebarAttributes just modified.
        ReinforcementGroup currentRebarReinforcement = (ReinforcementGroup)this.drawingContext.ReinforcementBases[dataRebarExtension.SetNumber];
        currentRebarReinforcement.Select();


        ReinforcementBase.ReinforcementVisibilityTypes reinfVisibility = currentRebarReinforcement.Attributes.ReinforcementVisibility;
        ReinforcementBase.ReinforcementRepresentationTypes realShape = currentRebarReinforcement.Attributes.ReinforcementRepresentation;


        // The shared start and end point lists are cleared for each object before its paths are
        // drawn.
        this.StartPoints.Clear();
        this.EndPoints.Clear();


        #region ReinforcementsToDraw.All
        // All draws one symbol per bar path.
        if (reinfVisibility == ReinforcementBase.ReinforcementVisibilityTypes.All)
        {
            for (int i = 0; i < dataRebarExtension.Paths.Count; i++)
            {
                this.FillReinforcementsSymbolDrawObjectRebarSetOrStrandOrGroupDrawLines(partGroup.View, dataRebarExtension, i, rebarSizeDouble, realShape);
            }
        }
        #endregion

        #region ReinforcementsToDraw.First
        // FirstAndLast passes both this check and the Last check below, so it draws the first and
        // the last path.
        if (reinfVisibility == ReinforcementBase.ReinforcementVisibilityTypes.First ||
            reinfVisibility == ReinforcementBase.ReinforcementVisibilityTypes.FirstAndLast)
        {
            this.FillReinforcementsSymbolDrawObjectRebarSetOrStrandOrGroupDrawLines(partGroup.View, dataRebarExtension, 0, rebarSizeDouble, realShape);
        }
        #endregion

        #region ReinforcementsToDraw.Last
        if (reinfVisibility == ReinforcementBase.ReinforcementVisibilityTypes.Last ||
            reinfVisibility == ReinforcementBase.ReinforcementVisibilityTypes.FirstAndLast)
        {
            this.FillReinforcementsSymbolDrawObjectRebarSetOrStrandOrGroupDrawLines(partGroup.View, dataRebarExtension, dataRebarExtension.Paths.Count - 1, rebarSizeDouble, realShape);
        }
        #endregion

        #region ReinforcementsToDraw.Middle
        if (reinfVisibility == ReinforcementBase.ReinforcementVisibilityTypes.OneInTheMiddle ||
            reinfVisibility == ReinforcementBase.ReinforcementVisibilityTypes.TwoInTheMiddle)
        {
            // GetLabelOffset turns the path count into the middle index. TwoInTheMiddle also draws
            // the path right after it.
            int rebarNum = this.drawingContext.GetLabelOffset(dataRebarExtension.Paths.Count);
            this.FillReinforcementsSymbolDrawObjectRebarSetOrStrandOrGroupDrawLines(partGroup.View, dataRebarExtension, rebarNum, rebarSizeDouble, realShape);

            if (reinfVisibility == ReinforcementBase.ReinforcementVisibilityTypes.TwoInTheMiddle)
                this.FillReinforcementsSymbolDrawObjectRebarSetOrStrandOrGroupDrawLines(partGroup.View, dataRebarExtension, rebarNum + 1, rebarSizeDouble, realShape);
        }
        #endregion

        #region ReinforcementsToDraw.Customized
        if (reinfVisibility == ReinforcementBase.ReinforcementVisibilityTypes.Customized)
        {
            // Customized builds one path from the custom position along the group's start and end
            // points and replaces every path in Paths with it. This changes the RebarSetInfo for
            // any later use.
            List<Point> pointList3 = this.drawingContext.BuildOffsetPoints(dataRebarExtension.Paths, 0, dataRebarExtension.Paths.Count - 1, currentRebarReinforcement.ReinforcementCustomPosition, rebarGroup.StartPoint, rebarGroup.EndPoint, false);
            dataRebarExtension.Paths.Clear();
            dataRebarExtension.Paths.Add(pointList3);

            this.FillReinforcementsSymbolDrawObjectRebarSetOrStrandOrGroupDrawLines(partGroup.View, dataRebarExtension, 0, rebarSizeDouble, realShape);
        }
        #endregion

        // The plugin is inserted for every group that gets past the first check, whether or not a
        // symbol was drawn.
        this.InsertSymbolPlugin(partGroup.View, dataRebarExtension, currentRebarReinforcement);
    }

    /// <summary>
    /// Handles a single bar, which has one path. Only NoSymbols_NoRealShape stops it, with no check
    /// of the plugin ends.
    /// </summary>
    private void FillReinforcementsSymbolsDrawObjectRebarElement(RebarSetInfo dataRebarExtension, RebarSymbolsDrawer.PartGroup partGroup)
    {
        this.LoadRebarAttributes(this.SymbolSettings[dataRebarExtension.ActualPosition].RebarAttributesName, dataRebarExtension.SetNumber);


        if (this.CreateOptions == SymbolCreateOptionsEnum.NoSymbols_NoRealShape)
            return;


        SingleRebar singleRebar = (SingleRebar)dataRebarExtension.RebarObject;

        double rebarSize;
        // The size is parsed the same way as for groups. It only affects the offset when the
        // representation is neither SingleLine nor Exact.
        double.TryParse(singleRebar.Size, NumberStyles.Float, new CultureInfo("en-US").NumberFormat, out rebarSize);

        ReinforcementBase currentRebarReinforcement = this.drawingContext.ReinforcementBases[dataRebarExtension.SetNumber];
        currentRebarReinforcement.Select();


        ReinforcementBase.ReinforcementRepresentationTypes realShape = currentRebarReinforcement.Attributes.ReinforcementRepresentation;


        this.StartPoints.Clear();
        this.EndPoints.Clear();

        // A single bar has one path, at index 0.
        this.FillReinforcementsSymbolDrawObjectRebarSetOrStrandOrGroupDrawLines(partGroup.View, dataRebarExtension, 0, rebarSize, realShape);


        // The plugin is inserted even when the drawing step drew nothing, for example with
        // NoSymbols_OnlyRealShape.
        this.InsertSymbolPlugin(partGroup.View, dataRebarExtension, currentRebarReinforcement);
    }


    /// <summary>
    /// Same flow as the group fill, but the size comes from the set's first bar and Customized
    /// takes its end points from the paths.
    /// </summary>
    private void FillReinforcementsSymbolsDrawObjectRebarSetGroup(RebarSetInfo dataRebarExtension, RebarSymbolsDrawer.PartGroup partGroup)
    {
        this.LoadRebarAttributes(this.SymbolSettings[dataRebarExtension.ActualPosition].RebarAttributesName, dataRebarExtension.SetNumber);


        if (this.CreateOptions == SymbolCreateOptionsEnum.NoSymbols_NoRealShape &&
            !this.RebarAttributes.StartParameters.IsEnabled && !this.RebarAttributes.EndParameters.IsEnabled)
            return;


        // The set's first bar supplies the size. When there is no bar the size stays 0.
        SingleRebar singleRebar = CS_Draw_Rebar_Symbols_DR002.Tools.GetFirstRebarFromRebarSet((RebarSet)dataRebarExtension.RebarObject);


        double rebarSizeDouble = 0;
        if (singleRebar != null)
        {
            double.TryParse(singleRebar.Size, NumberStyles.Float, new CultureInfo("en-US").NumberFormat, out rebarSizeDouble);
        }


        // The drawing object at SetNumber is cast to ReinforcementSetGroup, so SetNumber must
        // refer to a set's drawing object.
        ReinforcementSetGroup currentRebarReinforcement = (ReinforcementSetGroup)this.drawingContext.ReinforcementBases[dataRebarExtension.SetNumber];
        currentRebarReinforcement.Select();


        ReinforcementBase.ReinforcementVisibilityTypes reinfVisibility = currentRebarReinforcement.Attributes.ReinforcementVisibility;
        ReinforcementBase.ReinforcementRepresentationTypes realShape = currentRebarReinforcement.Attributes.ReinforcementRepresentation;


        this.StartPoints.Clear();
        this.EndPoints.Clear();


        #region ReinforcementsToDraw.All
        if (reinfVisibility == ReinforcementBase.ReinforcementVisibilityTypes.All)
        {
            for (int i = 0; i < dataRebarExtension.Paths.Count; i++)
            {
                this.FillReinforcementsSymbolDrawObjectRebarSetOrStrandOrGroupDrawLines(partGroup.View, dataRebarExtension, i, rebarSizeDouble, realShape);
            }
        }
        #endregion

        #region ReinforcementsToDraw.First
        if (reinfVisibility == ReinforcementBase.ReinforcementVisibilityTypes.First ||
            reinfVisibility == ReinforcementBase.ReinforcementVisibilityTypes.FirstAndLast)
        {
            this.FillReinforcementsSymbolDrawObjectRebarSetOrStrandOrGroupDrawLines(partGroup.View, dataRebarExtension, 0, rebarSizeDouble, realShape);
        }
        #endregion

        #region ReinforcementsToDraw.Last
        if (reinfVisibility == ReinforcementBase.ReinforcementVisibilityTypes.Last ||
            reinfVisibility == ReinforcementBase.ReinforcementVisibilityTypes.FirstAndLast)
        {
            this.FillReinforcementsSymbolDrawObjectRebarSetOrStrandOrGroupDrawLines(partGroup.View, dataRebarExtension, dataRebarExtension.Paths.Count - 1, rebarSizeDouble, realShape);
        }
        #endregion

        #region ReinforcementsToDraw.Middle
        if (reinfVisibility == ReinforcementBase.ReinforcementVisibilityTypes.OneInTheMiddle ||
            reinfVisibility == ReinforcementBase.ReinforcementVisibilityTypes.TwoInTheMiddle)
        {
            int rebarNum = this.drawingContext.GetLabelOffset(dataRebarExtension.Paths.Count);
            this.FillReinforcementsSymbolDrawObjectRebarSetOrStrandOrGroupDrawLines(partGroup.View, dataRebarExtension, rebarNum, rebarSizeDouble, realShape);

            if (reinfVisibility == ReinforcementBase.ReinforcementVisibilityTypes.TwoInTheMiddle)
                this.FillReinforcementsSymbolDrawObjectRebarSetOrStrandOrGroupDrawLines(partGroup.View, dataRebarExtension, rebarNum + 1, rebarSizeDouble, realShape);
        }
        #endregion

        #region ReinforcementsToDraw.Customized
        if (reinfVisibility == ReinforcementBase.ReinforcementVisibilityTypes.Customized)
        {
            // A set supplies start and end from the first points of its first and last paths,
            // instead of from start and end point properties.
            Point start = dataRebarExtension.Paths.First().First();
            Point end = dataRebarExtension.Paths.Last().First();


            List<Point> pointList3 = this.drawingContext.BuildOffsetPoints(dataRebarExtension.Paths, 0, dataRebarExtension.Paths.Count - 1, currentRebarReinforcement.ReinforcementCustomPosition, start, end, false);
            // As in the group fill, the custom path replaces every path, and only index 0 is
            // drawn.
            dataRebarExtension.Paths.Clear();
            dataRebarExtension.Paths.Add(pointList3);


            this.FillReinforcementsSymbolDrawObjectRebarSetOrStrandOrGroupDrawLines(partGroup.View, dataRebarExtension, 0, rebarSizeDouble, realShape);
        }
        #endregion

        // Meshes and strands get no plugin; of the per-type fills, only groups, sets and single
        // bars call this.
        this.InsertSymbolPlugin(partGroup.View, dataRebarExtension, currentRebarReinforcement);
    }


    /// <summary>
    /// Draws symbols for the longitudinal and then the cross bars of a mesh. Each direction has its
    /// own visibility, and this method inserts no plugin.
    /// </summary>
    private void FillReinforcementsSymbolsDrawObjectRebarMesh(RebarSetInfo dataRebarExtension, RebarSymbolsDrawer.PartGroup partGroup)
    {
        // Mesh rows use MeshAttributesName, applied through the Placer rather than through
        // LoadRebarAttributes.
        this.ApplyMeshAttributes(this.SymbolSettings[dataRebarExtension.ActualPosition].MeshAttributesName, dataRebarExtension.SetNumber);


        if (this.CreateOptions == SymbolCreateOptionsEnum.NoSymbols_NoRealShape)
            return;


        RebarMesh rebarMesh = (RebarMesh)dataRebarExtension.RebarObject;


        double longitudinalSize;
        // Longitudinal and cross sizes are parsed separately, because each direction offsets its
        // symbols by half its own bar size.
        double.TryParse(rebarMesh.LongitudinalSize, NumberStyles.Float, new CultureInfo("en-US").NumberFormat, out longitudinalSize);


        double crossSize;
        double.TryParse(rebarMesh.CrossSize, NumberStyles.Float, new CultureInfo("en-US").NumberFormat, out crossSize);


        int startingPointLongitudinal = 0;
        int longitudinalCount = 0;
        // Reports where the longitudinal bars start in Paths and how many there are. The cross
        // bars fill the rest of the list.
        this.drawingContext.FindMeshLongitudinalBars(rebarMesh, out startingPointLongitudinal, out longitudinalCount);


        // Example: with 10 paths and 4 longitudinal bars starting at 0, the cross bars start at 4
        // and number 6. If the longitudinal bars start later, the cross bars start at 0.
        int startingPointCross = (startingPointLongitudinal == 0) ? longitudinalCount : 0;
        int crossCount = dataRebarExtension.Paths.Count - longitudinalCount;

        ReinforcementMesh currentRebarReinforcement = (ReinforcementMesh)this.drawingContext.ReinforcementBases[dataRebarExtension.SetNumber];
        currentRebarReinforcement.Select();


        ReinforcementBase.ReinforcementRepresentationTypes realShape = currentRebarReinforcement.Attributes.ReinforcementRepresentation;
        ReinforcementBase.ReinforcementVisibilityTypes reinfVisibilityLongitudinal = currentRebarReinforcement.Attributes.MeshReinforcementVisibilityLongitudinal;
        ReinforcementBase.ReinforcementVisibilityTypes reinfVisibilityCrossing = currentRebarReinforcement.Attributes.MeshReinforcementVisibilityCrossing;


        this.StartPoints.Clear();
        this.EndPoints.Clear();


        // The Outline representation draws no symbols. The shared lists are still cleared before
        // this return.
        if (realShape == ReinforcementBase.ReinforcementRepresentationTypes.Outline)
            return;


        #region LONGITUDINAL
        // CurrentIndex is 1 for the longitudinal pass when the longitudinal bars follow the cross
        // bars in Paths, and 0 otherwise. The cross pass gets the other value.
        dataRebarExtension.CurrentIndex = (startingPointLongitudinal > startingPointCross) ? 1 : 0;


        #region ReinforcementsToDraw.All
        if (reinfVisibilityLongitudinal == ReinforcementBase.ReinforcementVisibilityTypes.All)
        {
            // Only the longitudinal range of Paths is visited, starting at its own offset.
            for (int i = startingPointLongitudinal; i < startingPointLongitudinal + longitudinalCount; i++)
            {
                this.FillReinforcementsSymbolDrawObjectRebarSetOrStrandOrGroupDrawLines(partGroup.View, dataRebarExtension, i, longitudinalSize, realShape);
            }
        }
        #endregion

        #region ReinforcementsToDraw.First
        if (reinfVisibilityLongitudinal == ReinforcementBase.ReinforcementVisibilityTypes.First ||
            reinfVisibilityLongitudinal == ReinforcementBase.ReinforcementVisibilityTypes.FirstAndLast)
        {
            this.FillReinforcementsSymbolDrawObjectRebarSetOrStrandOrGroupDrawLines(partGroup.View, dataRebarExtension, startingPointLongitudinal, longitudinalSize, realShape);
        }
        #endregion

        #region ReinforcementsToDraw.Last
        if (reinfVisibilityLongitudinal == ReinforcementBase.ReinforcementVisibilityTypes.Last ||
            reinfVisibilityLongitudinal == ReinforcementBase.ReinforcementVisibilityTypes.FirstAndLast)
        {
            // Last is the final index of the longitudinal range, not the final index of Paths.
            this.FillReinforcementsSymbolDrawObjectRebarSetOrStrandOrGroupDrawLines(partGroup.View, dataRebarExtension, startingPointLongitudinal + longitudinalCount - 1, longitudinalSize, realShape);
        }
        #endregion

        #region ReinforcementsToDraw.Middle
        if (reinfVisibilityLongitudinal == ReinforcementBase.ReinforcementVisibilityTypes.OneInTheMiddle ||
            reinfVisibilityLongitudinal == ReinforcementBase.ReinforcementVisibilityTypes.TwoInTheMiddle)
        {
            // The middle offset is counted within the longitudinal range and then shifted by its
            // start.
            int rebarNum = this.drawingContext.GetLabelOffset(longitudinalCount);
            this.FillReinforcementsSymbolDrawObjectRebarSetOrStrandOrGroupDrawLines(partGroup.View, dataRebarExtension, startingPointLongitudinal + rebarNum, longitudinalSize, realShape);

            if (reinfVisibilityLongitudinal == ReinforcementBase.ReinforcementVisibilityTypes.TwoInTheMiddle)
                this.FillReinforcementsSymbolDrawObjectRebarSetOrStrandOrGroupDrawLines(partGroup.View, dataRebarExtension, startingPointLongitudinal + rebarNum + 1, longitudinalSize, realShape);
        }
        #endregion

        #region ReinforcementsToDraw.Customized
        if (reinfVisibilityLongitudinal == ReinforcementBase.ReinforcementVisibilityTypes.Customized)
        {
            // Customized appends the built path instead of replacing Paths, so the earlier
            // indexes, including the cross range used next, stay valid. The final argument is true
            // for the longitudinal pass and false for the cross pass.
            List<Point> pointList = this.drawingContext.BuildOffsetPoints(dataRebarExtension.Paths, startingPointLongitudinal, startingPointLongitudinal + longitudinalCount - 1, currentRebarReinforcement.ReinforcementCustomPositionLongitudinal, rebarMesh.StartPoint, rebarMesh.EndPoint, true);

            dataRebarExtension.Paths.Add(pointList);

            // The appended path is the last entry, so it is drawn through Count - 1.
            this.FillReinforcementsSymbolDrawObjectRebarSetOrStrandOrGroupDrawLines(partGroup.View, dataRebarExtension, dataRebarExtension.Paths.Count - 1, longitudinalSize, realShape);
        }
        #endregion
        #endregion


        #region CROSS
        // Switched so that the cross pass uses the opposite CurrentIndex from the longitudinal
        // pass.
        dataRebarExtension.CurrentIndex = (startingPointLongitudinal > startingPointCross) ? 0 : 1;


        #region ReinforcementsToDraw.All
        if (reinfVisibilityCrossing == ReinforcementBase.ReinforcementVisibilityTypes.All)
        {
            // Visits the cross range that was derived from the longitudinal bar count.
            for (int i = startingPointCross; i < startingPointCross + crossCount; i++)
            {
                this.FillReinforcementsSymbolDrawObjectRebarSetOrStrandOrGroupDrawLines(partGroup.View, dataRebarExtension, i, crossSize, realShape);
            }
        }
        #endregion

        #region ReinforcementsToDraw.First
        if (reinfVisibilityCrossing == ReinforcementBase.ReinforcementVisibilityTypes.First ||
            reinfVisibilityCrossing == ReinforcementBase.ReinforcementVisibilityTypes.FirstAndLast)
        {
            this.FillReinforcementsSymbolDrawObjectRebarSetOrStrandOrGroupDrawLines(partGroup.View, dataRebarExtension, startingPointCross, crossSize, realShape);
        }
        #endregion

        #region ReinforcementsToDraw.Last
        if (reinfVisibilityCrossing == ReinforcementBase.ReinforcementVisibilityTypes.Last ||
            reinfVisibilityCrossing == ReinforcementBase.ReinforcementVisibilityTypes.FirstAndLast)
        {
            this.FillReinforcementsSymbolDrawObjectRebarSetOrStrandOrGroupDrawLines(partGroup.View, dataRebarExtension, startingPointCross + crossCount - 1, crossSize, realShape);
        }
        #endregion

        #region ReinforcementsToDraw.Middle
        if (reinfVisibilityCrossing == ReinforcementBase.ReinforcementVisibilityTypes.OneInTheMiddle ||
            reinfVisibilityCrossing == ReinforcementBase.ReinforcementVisibilityTypes.TwoInTheMiddle)
        {
            int rebarNum = this.drawingContext.GetLabelOffset(crossCount);
            this.FillReinforcementsSymbolDrawObjectRebarSetOrStrandOrGroupDrawLines(partGroup.View, dataRebarExtension, startingPointCross + rebarNum, crossSize, realShape);

            if (reinfVisibilityCrossing == ReinforcementBase.ReinforcementVisibilityTypes.TwoInTheMiddle)
                this.FillReinforcementsSymbolDrawObjectRebarSetOrStrandOrGroupDrawLines(partGroup.View, dataRebarExtension, startingPointCross + rebarNum + 1, crossSize, realShape);
        }
        #endregion

        #region ReinforcementsToDraw.Customized
        if (reinfVisibilityCrossing == ReinforcementBase.ReinforcementVisibilityTypes.Customized)
        {
            // Uses the cross range and the crossing custom position. The result is again appended,
            // so it follows any path added by the longitudinal pass.
            List<Point> pointList = this.drawingContext.BuildOffsetPoints(dataRebarExtension.Paths, startingPointCross, startingPointCross + crossCount - 1, currentRebarReinforcement.ReinforcementCustomPositionCrossing, rebarMesh.StartPoint, rebarMesh.EndPoint, false);

            dataRebarExtension.Paths.Add(pointList);

            this.FillReinforcementsSymbolDrawObjectRebarSetOrStrandOrGroupDrawLines(partGroup.View, dataRebarExtension, dataRebarExtension.Paths.Count - 1, crossSize, realShape);
        }
        #endregion
        #endregion CROSS
    }


    /// <summary>
    /// Handles strands like groups, except that Customized simply draws the first path and no
    /// plugin is inserted.
    /// </summary>
    private void FillReinforcementsSymbolsDrawObjectRebarStrand(RebarSetInfo dataRebarExtension, RebarSymbolsDrawer.PartGroup partGroup)
    {
        this.LoadRebarAttributes(this.SymbolSettings[dataRebarExtension.ActualPosition].RebarAttributesName, dataRebarExtension.SetNumber);


        if (this.CreateOptions == SymbolCreateOptionsEnum.NoSymbols_NoRealShape)
            return;


        double rebarSizeDouble;
        // The strand size is parsed inline and is 0 when parsing fails.
        double.TryParse(((RebarStrand)dataRebarExtension.RebarObject).Size, NumberStyles.Float, new CultureInfo("en-US").NumberFormat, out rebarSizeDouble);


        ReinforcementStrand currentRebarReinforcement = (ReinforcementStrand)this.drawingContext.ReinforcementBases[dataRebarExtension.SetNumber];
        currentRebarReinforcement.Select();


        ReinforcementBase.ReinforcementVisibilityTypes reinfVisibility = currentRebarReinforcement.Attributes.ReinforcementVisibility;
        ReinforcementBase.ReinforcementRepresentationTypes realShape = currentRebarReinforcement.Attributes.ReinforcementRepresentation;


        this.StartPoints.Clear();
        this.EndPoints.Clear();


        #region ReinforcementsToDraw.All
        if (reinfVisibility == ReinforcementBase.ReinforcementVisibilityTypes.All)
        {
            for (int i = 0; i < dataRebarExtension.Paths.Count; i++)
            {
                this.FillReinforcementsSymbolDrawObjectRebarSetOrStrandOrGroupDrawLines(partGroup.View, dataRebarExtension, i, rebarSizeDouble, realShape);
            }
        }
        #endregion

        #region ReinforcementsToDraw.First
        // Customized takes this branch too, so a customized strand gets a symbol on its first path
        // only.
        if (reinfVisibility == ReinforcementBase.ReinforcementVisibilityTypes.First ||
            reinfVisibility == ReinforcementBase.ReinforcementVisibilityTypes.FirstAndLast ||
            reinfVisibility == ReinforcementBase.ReinforcementVisibilityTypes.Customized)
        {
            this.FillReinforcementsSymbolDrawObjectRebarSetOrStrandOrGroupDrawLines(partGroup.View, dataRebarExtension, 0, rebarSizeDouble, realShape);
        }
        #endregion

        #region ReinforcementsToDraw.Last
        if (reinfVisibility == ReinforcementBase.ReinforcementVisibilityTypes.Last ||
            reinfVisibility == ReinforcementBase.ReinforcementVisibilityTypes.FirstAndLast)
        {
            this.FillReinforcementsSymbolDrawObjectRebarSetOrStrandOrGroupDrawLines(partGroup.View, dataRebarExtension, dataRebarExtension.Paths.Count - 1, rebarSizeDouble, realShape);
        }
        #endregion

        #region ReinforcementsToDraw.Middle
        if (reinfVisibility == ReinforcementBase.ReinforcementVisibilityTypes.OneInTheMiddle ||
            reinfVisibility == ReinforcementBase.ReinforcementVisibilityTypes.TwoInTheMiddle)
        {
            int rebarNum = this.drawingContext.GetLabelOffset(dataRebarExtension.Paths.Count);
            this.FillReinforcementsSymbolDrawObjectRebarSetOrStrandOrGroupDrawLines(partGroup.View, dataRebarExtension, rebarNum, rebarSizeDouble, realShape);

            if (reinfVisibility == ReinforcementBase.ReinforcementVisibilityTypes.TwoInTheMiddle)
                this.FillReinforcementsSymbolDrawObjectRebarSetOrStrandOrGroupDrawLines(partGroup.View, dataRebarExtension, rebarNum + 1, rebarSizeDouble, realShape);
        }
        #endregion
    }
    #endregion


    #region Angle calculations
    /// <summary>
    /// Calculates the symbol angle in degrees.
    /// </summary>
    private double FillReinforcementsSymbolCalculateAngle(List<Point> _pointList, int _pointIndex, Tekla.Structures.Drawing.View _view, int posIndex)
    {
        // Uses the segment at _pointIndex and the point after it. The caller guarantees that the
        // following point exists.
        Point point1 = new Point(_pointList[_pointIndex]);
        Point point2 = new Point(_pointList[_pointIndex + 1]);

        Point viewMinPoint = point1;
        Point viewMaxPoint = point2;

        viewMinPoint.Z = 0.0;
        viewMaxPoint.Z = 0.0;

        // Direction of the bar segment, compared below with the view's horizontal axis.
        Vector vector1 = new LineSegment(point1, point2).GetDirectionVector();

        // The reference runs from the restriction box minimum X to its maximum X at the same Y
        // with Z at 0, which is the view's positive X direction.
        Point realMinPoint = new Point(_view.RestrictionBox.MinPoint.X, _view.RestrictionBox.MinPoint.Y, 0);
        Point realMaxPoint = new Point((_view.RestrictionBox.MaxPoint.X), (_view.RestrictionBox.MinPoint.Y), 0);

        Vector vector2 = new LineSegment(realMinPoint, realMaxPoint).GetDirectionVector();

        // The angle from the segment to the X axis, turned into degrees. The branches below assign
        // a quadrant by the signs of the segment's components.
        double radians = vector1.GetAngleBetween(vector2);
        double degrees = radians * 180.0 / Math.PI;

        // Segment vector from the first to the second point. Components within 0.0001 of zero are
        // treated as zero.
        Point ny1Pnt1 = point2 - point1;
        // Example for UP_RIGHT: (1,-1) gives 45 and becomes 315. (-1,1) gives 135 and becomes 315.
        // (-1,-1) gives 135 and becomes 45. So leftward segments get rightward angles, and
        // vertical segments get 270.
        if (this.SymbolSettings[posIndex].Direction == SymbolDirectionOptions.SYM_DIR_UP_RIGHT)
        {
            if (ny1Pnt1.X > 0.0001)
            {
                if (ny1Pnt1.Y > 0.0001)
                {
                }

                else if (ny1Pnt1.Y < -0.0001)
                {
                    degrees = 360 - degrees;
                }
                else
                {
                    degrees = 0;
                }
            }
            else if (ny1Pnt1.X < -0.0001)
            {
                if (ny1Pnt1.Y > 0.0001)
                {
                    degrees = 180 + degrees;
                }
                else if (ny1Pnt1.Y < -0.0001)
                {
                    degrees = 180 - degrees;
                }
                else
                {
                    degrees = 0;
                }
            }
            else
            {
                if (ny1Pnt1.Y > 0.0001)
                {
                    degrees = 360 - degrees;
                }
                else if (ny1Pnt1.Y < -0.0001)
                {
                    degrees = 360 - degrees;
                }
                else
                {
                    degrees = 0;
                }
            }
        }

        // Same as UP_RIGHT except for vertical segments, which keep their angle of 90 degrees.
        if (this.SymbolSettings[posIndex].Direction == SymbolDirectionOptions.SYM_DIR_UP_LEFT)
        {
            if (ny1Pnt1.X > 0.0001)
            {
                if (ny1Pnt1.Y > 0.0001)
                {
                }

                else if (ny1Pnt1.Y < -0.0001)
                {
                    degrees = 360 - degrees;
                }
                else
                {
                    degrees = 0;
                }
            }
            else if (ny1Pnt1.X < -0.0001)
            {
                if (ny1Pnt1.Y > 0.0001)
                {
                    degrees = 180 + degrees;
                }
                else if (ny1Pnt1.Y < -0.0001)
                {
                    degrees = 180 - degrees;
                }
                else
                {
                    degrees = 0;
                }
            }
            else
            {
                if (ny1Pnt1.Y > 0.0001)
                {
                }
                else if (ny1Pnt1.Y < -0.0001)
                {
                }
                else
                {
                    degrees = 0;
                }
            }
        }

        // Example for DOWN_LEFT: (1,1) gives 45 and becomes 225. (1,-1) gives 45 and becomes 135.
        // Horizontal segments give 180, so rightward segments get leftward angles, and vertical
        // segments keep 90.
        if (this.SymbolSettings[posIndex].Direction == SymbolDirectionOptions.SYM_DIR_DOWN_LEFT)
        {
            if (ny1Pnt1.X > 0.0001)
            {
                if (ny1Pnt1.Y > 0.0001)
                {
                    degrees = 180 + degrees;
                }

                else if (ny1Pnt1.Y < -0.0001)
                {
                    degrees = 180 - degrees;

                }
                else
                {
                    degrees = 180;
                }
            }
            else if (ny1Pnt1.X < -0.0001)
            {
                if (ny1Pnt1.Y > 0.0001)
                {
                }
                else if (ny1Pnt1.Y < -0.0001)
                {
                    degrees = 360 - degrees;
                }
                else
                {
                    degrees = 180;
                }
            }
            else
            {
                if (ny1Pnt1.Y > 0.0001)
                {
                }
                else if (ny1Pnt1.Y < -0.0001)
                {
                }
                else
                {
                    degrees = 180;
                }
            }
        }

        // Same as DOWN_LEFT except for vertical segments, which become 270.
        if (this.SymbolSettings[posIndex].Direction == SymbolDirectionOptions.SYM_DIR_DOWN_RIGHT)
        {
            if (ny1Pnt1.X > 0.0001)
            {
                if (ny1Pnt1.Y > 0.0001)
                {
                    degrees = 180 + degrees;
                }
                else if (ny1Pnt1.Y < -0.0001)
                {
                    degrees = 180 - degrees;

                }
                else
                {
                    degrees = 180;
                }
            }
            else if (ny1Pnt1.X < -0.0001)
            {
                if (ny1Pnt1.Y > 0.0001)
                {
                }
                else if (ny1Pnt1.Y < -0.0001)
                {
                    degrees = 360 - degrees;
                }
                else
                {
                    degrees = 180;
                }
            }
            else
            {
                if (ny1Pnt1.Y > 0.0001)
                {
                    degrees = 360 - degrees;
                }
                else if (ny1Pnt1.Y < -0.0001)
                {
                    degrees = 360 - degrees;
                }
                else
                {
                    degrees = 180;
                }
            }
        }


        // The offset is added after the quadrant correction. Example: a corrected 315 with an
        // AngleOffset of 10 returns 325.
        return degrees + this.SymbolSettings[posIndex].AngleOffset;
    }
    #endregion

    #region Polyline symbol placing
    /// <summary>
    /// Calculates symbol placing location.
    /// </summary>
    private Point FillReinforcementsSymbolCalculatePointLocation(List<Point> _pointList, int _pointIndex, Tekla.Structures.Drawing.View _view, ReinforcementBase.ReinforcementRepresentationTypes reinforcementRepresentation, double goalOffset, int posIndex)
    {
        // Starts from the first point of the same longest segment that the angle uses. The result
        // is that point moved along the segment and then to one side of it.
        Point point1 = new Point(_pointList[_pointIndex]);
        Point point2 = new Point(_pointList[_pointIndex + 1]);

        Point viewMinPoint = point1;
        Point viewMaxPoint = point2;

        viewMinPoint.Z = 0.0;
        viewMaxPoint.Z = 0.0;

        // vectorX is the line's direction vector. It is later scaled to move the point along the
        // segment.
        Tekla.Structures.Geometry3d.Line tempLine = new Tekla.Structures.Geometry3d.Line(point1, point2);
        Vector vectorX = new Vector(tempLine.Direction.X, tempLine.Direction.Y, tempLine.Direction.Z);
        Vector vectorLineY = new Vector();

        // Segment vector from the first to the second point, with a tolerance of 0.0001 on each
        // component.
        Point ny1Pnt1 = point2 - point1;

        // Only TOP and BOTTOM set a side vector. MIDDLE keeps the vector created at its
        // declaration.
        switch (this.SymbolSettings[posIndex].Position)
        {
            case (SymbolPositionOptions.SYM_POS_RIGHT_TOP):
            case (SymbolPositionOptions.SYM_POS_CENTRE_TOP):
            case (SymbolPositionOptions.SYM_POS_LEFT_TOP):

                // For TOP, the perpendicular is chosen to point upward. For direction (1,1) the
                // turned vector (-1,1) points up, and a horizontal (1,0) gives (0,1).
                if (ny1Pnt1.X > 0.0001)
                {
                    if (ny1Pnt1.Y > 0.0001)
                    {
                        vectorLineY = new Vector(-vectorX.Y, vectorX.X, vectorX.Z);
                    }
                    else if (ny1Pnt1.Y < -0.0001)
                    {
                        vectorLineY = new Vector(-vectorX.Y, vectorX.X, vectorX.Z);
                    }
                    else
                    {
                        vectorLineY = new Vector(vectorX.Y, vectorX.X, vectorX.Z);
                    }
                }
                else if (ny1Pnt1.X < -0.0001)
                {
                    // A leftward direction is turned the other way. For (-1,0), the vector (y,-x)
                    // gives (0,1), which again points up.
                    if (ny1Pnt1.Y > 0.0001)
                    {
                        vectorLineY = new Vector(vectorX.Y, -vectorX.X, vectorX.Z);
                    }
                    else if (ny1Pnt1.Y < -0.0001)
                    {
                        vectorLineY = new Vector(vectorX.Y, -vectorX.X, vectorX.Z);
                    }
                    else
                    {
                        vectorLineY = new Vector(vectorX.Y, -vectorX.X, vectorX.Z);
                    }
                }
                else
                {
                    // Vertical segments are offset toward positive X. Both (0,1) and (0,-1) give
                    // (1,0).
                    if (ny1Pnt1.Y > 0.0001)
                    {
                        vectorLineY = new Vector(vectorX.Y, vectorX.X, vectorX.Z);
                    }
                    else if (ny1Pnt1.Y < -0.0001)
                    {
                        vectorLineY = new Vector(-vectorX.Y, -vectorX.X, vectorX.Z);
                    }
                    else
                    {
                        // A zero-length segment uses the global X axis, offsets straight up, and
                        // zeroes vectorX so the point does not move along the segment.
                        Tekla.Structures.Geometry3d.Line tempLine2 = new Tekla.Structures.Geometry3d.Line(new Point(0, 0, 0), new Point(1000, 0, 0));
                        vectorX = new Vector(tempLine2.Direction.X, tempLine2.Direction.Y, tempLine2.Direction.Z);
                        vectorLineY = new Vector(-vectorX.Y, vectorX.X, vectorX.Z);
                        vectorX.Zero();
                    }
                }

                break;

            // BOTTOM mirrors TOP. Rightward and leftward segments get a downward perpendicular,
            // and vertical segments are offset toward negative X.
            case (SymbolPositionOptions.SYM_POS_RIGHT_BOTTOM):
            case (SymbolPositionOptions.SYM_POS_CENTRE_BOTTOM):
            case (SymbolPositionOptions.SYM_POS_LEFT_BOTTOM):

                if (ny1Pnt1.X > 0.0001)
                {
                    if (ny1Pnt1.Y > 0.0001)
                    {
                        vectorLineY = new Vector(vectorX.Y, -vectorX.X, vectorX.Z);
                    }
                    else if (ny1Pnt1.Y < -0.0001)
                    {
                        vectorLineY = new Vector(vectorX.Y, -vectorX.X, vectorX.Z);
                    }
                    else
                    {
                        vectorLineY = new Vector(vectorX.Y, -vectorX.X, vectorX.Z);
                    }
                }
                else if (ny1Pnt1.X < -0.0001)
                {
                    if (ny1Pnt1.Y > 0.0001)
                    {
                        vectorLineY = new Vector(-vectorX.Y, vectorX.X, vectorX.Z);
                    }
                    else if (ny1Pnt1.Y < -0.0001)
                    {
                        vectorLineY = new Vector(-vectorX.Y, vectorX.X, vectorX.Z);
                    }
                    else
                    {
                        vectorLineY = new Vector(-vectorX.Y, vectorX.X, vectorX.Z);
                    }
                }
                else
                {
                    if (ny1Pnt1.Y > 0.0001)
                    {
                        vectorLineY = new Vector(-vectorX.Y, vectorX.X, vectorX.Z);
                    }
                    else if (ny1Pnt1.Y < -0.0001)
                    {
                        vectorLineY = new Vector(vectorX.Y, vectorX.X, vectorX.Z);
                    }
                    else
                    {
                        // A zero-length segment again falls back to the X axis, offsets straight
                        // down, and does not move along the segment.
                        Tekla.Structures.Geometry3d.Line tempLine2 = new Tekla.Structures.Geometry3d.Line(new Point(0, 0, 0), new Point(1000, 0, 0));
                        vectorX = new Vector(tempLine2.Direction.X, tempLine2.Direction.Y, tempLine2.Direction.Z);
                        vectorLineY = new Vector(vectorX.Y, -vectorX.X, vectorX.Z);
                        vectorX.Zero();
                    }
                }

                break;
        }




        // In the SingleLine and Exact representations the bar size adds nothing. In the others,
        // half the bar size is added so that the symbol clears the drawn bar.
        if (reinforcementRepresentation == ReinforcementBase.ReinforcementRepresentationTypes.SingleLine || reinforcementRepresentation == ReinforcementBase.ReinforcementRepresentationTypes.Exact)
        {
            goalOffset = 0;
        }


        else
        {
            goalOffset = goalOffset / 2;
        }

        // Example: a height of 8 at view scale 20 gives 80. Adding half of a size 16 bar gives 88
        // model units from the bar.
        double offset = (this.SymbolSettings[posIndex].Height / 2) * _view.Attributes.Scale + goalOffset;
        // Scales the side vector to the offset length.
        vectorLineY.Normalize(offset);


        // The segment fraction: RIGHT moves 0.75 of the direction vector from the first point,
        // CENTRE moves 0.5 and LEFT moves 0.25.
        switch (this.SymbolSettings[posIndex].Position)
        {
            case (SymbolPositionOptions.SYM_POS_RIGHT_TOP):
            case (SymbolPositionOptions.SYM_POS_RIGHT_MIDDLE):
            case (SymbolPositionOptions.SYM_POS_RIGHT_BOTTOM):
                vectorX = vectorX * 0.75;
                break;

            case (SymbolPositionOptions.SYM_POS_CENTRE_TOP):
            case (SymbolPositionOptions.SYM_POS_CENTRE_MIDDLE):
            case (SymbolPositionOptions.SYM_POS_CENTRE_BOTTOM):
                vectorX = vectorX * ((double)1 / 2);
                break;

            case (SymbolPositionOptions.SYM_POS_LEFT_TOP):
            case (SymbolPositionOptions.SYM_POS_LEFT_MIDDLE):
            case (SymbolPositionOptions.SYM_POS_LEFT_BOTTOM):
                vectorX = vectorX * ((double)1 / 4);
                break;

        }


        //translates the starting point of the segment:
        point1.Translate(vectorX.X, vectorX.Y, vectorX.Z);
        // The sideways move is applied after the move along the segment. Both change point1, which
        // is then returned.
        point1.Translate(vectorLineY.X, vectorLineY.Y, vectorLineY.Z);



        return point1;
    }
    #endregion

    #region Symbol position indexes
    /// <summary>
    /// Gets the symbol position indexes of the first and the last rebar from the layer ranges.
    /// </summary>
    private int[] GetSymbolPositionIndexes(List<LevelRange> levelRangeList, List<List<Point>> pointList)
    {
        // Both ends start at -1, meaning no range. A failure anywhere inside resets both ends.
        int[] symbolPositionIndexes = new int[] { -1, -1 };

        try
        {
            // The first bar's longest segment decides index 0, and the last bar's longest segment
            // decides index 1. With a single bar, both tests use the same polyline.
            int segmentIndex = this.drawingContext.FindLongestSegmentIndex(pointList[0]);
            Point point1 = pointList[0][segmentIndex];
            Point point2 = pointList[0][segmentIndex + 1];

            foreach (LevelRange levelRange in levelRangeList)
            {
                // Both segment end points must lie within the range, allowing 0.0001 beyond either
                // bound. The first range in list order that holds them wins.
                if (levelRange.TopZ - point1.Z >= -0.0001 && levelRange.BottomZ - point1.Z <= 0.0001 &&
                    levelRange.TopZ - point2.Z >= -0.0001 && levelRange.BottomZ - point2.Z <= 0.0001)
                {
                    symbolPositionIndexes[0] = levelRange.Index;
                    break;
                }
            }


            // The same test runs on the last polyline. Its result can differ from the first when
            // the bars span layers.
            segmentIndex = this.drawingContext.FindLongestSegmentIndex(pointList[pointList.Count - 1]);
            point1 = pointList[pointList.Count - 1][segmentIndex];
            point2 = pointList[pointList.Count - 1][segmentIndex + 1];

            foreach (LevelRange levelRange in levelRangeList)
            {
                if (levelRange.TopZ - point1.Z >= -0.0001 && levelRange.BottomZ - point1.Z <= 0.0001 &&
                    levelRange.TopZ - point2.Z >= -0.0001 && levelRange.BottomZ - point2.Z <= 0.0001)
                {
                    symbolPositionIndexes[1] = levelRange.Index;
                    break;
                }
            }
        }


        catch
        {
            // Any exception, such as an empty point list, gives no setting at either end, so the
            // object gets no symbol.
            symbolPositionIndexes[0] = -1;
            symbolPositionIndexes[1] = -1;
        }


        return symbolPositionIndexes;
    }
    #endregion


    #region Dimension objects
    /// <summary>
    /// Adds a group to the dimension list when it is in the drawing and, under SELECTED_REBARS,
    /// selected in this view.
    /// </summary>
    private void FillReinforcementsDrawObjectRebarGroup(RebarGroup rebarGroup, List<RebarSetInfo> tempRebarSetSymbolsList, Tekla.Structures.Drawing.View view)
    {
        int rebarNumber = this.drawingContext.FindReinforcementIndex(rebarGroup.Identifier.ID);

        if (rebarNumber == -1)
            return;

        if (this.mainForm.ActualClickedButton == CS_Draw_Rebar_Symbols_DR002.MainForm.ButtonClickedOptions.SELECTED_REBARS &&
            !this.drawingContext.IsViewSelected(rebarNumber, view))
            return;


        List<List<Point>> pointList = this.drawingContext.GetRebarPolylines(rebarGroup, true);
        // The symbol indexes are left at {0, 0}, because the dimension list does not use a symbol
        // setting.
        tempRebarSetSymbolsList.Add(new RebarSetInfo(rebarGroup, new int[2], rebarNumber, pointList));
    }

    /// <summary>
    /// Adds a set to the dimension list using its first bar for the drawing index. It follows the
    /// same drawing and selection checks as the group version.
    /// </summary>
    private void FillReinforcementsDrawObjectRebarSet(RebarSet rebarSet, List<RebarSetInfo> tempRebarSetSymbolsList, Tekla.Structures.Drawing.View view)
    {
        if (rebarSet == null)
            return;


        ModelObjectEnumerator rebarSetEnum = rebarSet.GetReinforcements();
        rebarSetEnum.MoveNext();

        SingleRebar singleRebar = rebarSetEnum.Current as SingleRebar;
        int rebarNumber = this.drawingContext.FindReinforcementIndex(singleRebar.Identifier.ID);

        if (rebarNumber == -1)
            return;

        if (this.mainForm.ActualClickedButton == CS_Draw_Rebar_Symbols_DR002.MainForm.ButtonClickedOptions.SELECTED_REBARS &&
            !this.drawingContext.IsViewSelected(rebarNumber, view))
            return;


        // Uses the polylines of the whole set, whereas the symbol entry for a set uses only its
        // first bar's polylines.
        List<List<Point>> pointList = this.drawingContext.GetRebarSetPolylines(rebarSet, true);
        tempRebarSetSymbolsList.Add(new RebarSetInfo(rebarSet, new int[2], rebarNumber, pointList));
    }
    #endregion


    #region Draw symbols
    /// <summary>
    /// Inserts one symbol at the computed point and angle with the row's symbol, colour and height,
    /// then tags it with the rebar id.
    /// </summary>
    private void FillReinforcementsDrawSymbol(Tekla.Structures.Drawing.View view, Point symbolPosition, double angle, RebarSetInfo dataRebarExtension)
    {
        SymbolInfo symbolInfo = this.SymbolSettings[dataRebarExtension.ActualPosition].Symbol;

        Symbol.SymbolAttributes symbolAttributes = new Symbol.SymbolAttributes();

        symbolAttributes.Angle = angle;
        symbolAttributes.Color = this.SymbolSettings[dataRebarExtension.ActualPosition].Color;
        // No frame is drawn around the symbol.
        symbolAttributes.Frame.Type = FrameTypes.None;
        symbolAttributes.Height = this.SymbolSettings[dataRebarExtension.ActualPosition].Height;
        symbolAttributes.PreferredPlacing = PreferredSymbolPlacingTypes.PointPlacingType();



        Symbol symbol = new Symbol(view, symbolPosition, symbolInfo, symbolAttributes);
        // Point placing holds the symbol at the computed position.
        symbol.Placing = new PointPlacing();
        symbol.Insert();

        // Tags the symbol with the rebar data so that it stays linked to its reinforcement.
        this.drawingContext.MarkWithRebarId(symbol, dataRebarExtension);
    }
    #endregion


    #region Load attributes from saved component
    /// <summary>
    /// Applies the named saved mesh attributes through the Placer while only this mesh is selected,
    /// then clears the selection.
    /// </summary>
    private void ApplyMeshAttributes(string attributesName, int index)
    {
        if (string.IsNullOrEmpty(attributesName)) return;

        this.drawingContext.SelectSingleObject(this.drawingContext.ReinforcementBases[index]);
        this.Placer.ModifyMesh(attributesName);
        this.drawingContext.ClearSelection();
    }


    /// <summary>
    /// Copies the representation, visible lines and end symbol types from the named saved
    /// attributes onto the drawing reinforcement at index, then calls Modify.
    /// </summary>
    private void LoadRebarAttributes(string attributesName, int index)
    {
        if (string.IsNullOrEmpty(attributesName)) return;

        // Only single, group, set-group and strand drawing objects are changed. Meshes use
        // ApplyMeshAttributes instead.
        if (!(this.drawingContext.ReinforcementBases[index] is ReinforcementSingle) &&
            !(this.drawingContext.ReinforcementBases[index] is ReinforcementGroup) &&
            !(this.drawingContext.ReinforcementBases[index] is ReinforcementSetGroup) &&
            !(this.drawingContext.ReinforcementBases[index] is ReinforcementStrand))
            return;


        ReinforcementBase.ReinforcementSingleAttributes savedAtributes = new ReinforcementBase.ReinforcementSingleAttributes();

        // When the named attributes cannot be loaded, the object is left unchanged.
        if (!savedAtributes.LoadAttributes(attributesName))
            return;


        ReinforcementBase selectedObject = this.drawingContext.ReinforcementBases[index];
        // Select refreshes the object's current attributes, so Modify writes back everything apart
        // from the values replaced here.
        selectedObject.Select();

        selectedObject.Attributes.ReinforcementRepresentation = savedAtributes.ReinforcementRepresentation;
        selectedObject.Attributes.VisibleLines = savedAtributes.VisibleLines;

        // Each type exposes its own Attributes class, so the end symbol types are set on each type
        // separately.
        if (selectedObject is ReinforcementGroup)
        {
            ReinforcementGroup reinfGroup = selectedObject as ReinforcementGroup;

            reinfGroup.Attributes.StraightEndSymbolType = savedAtributes.StraightEndSymbolType;
            reinfGroup.Attributes.HookedEndSymbolType = savedAtributes.HookedEndSymbolType;
        }

        else if (selectedObject is ReinforcementSetGroup)
        {
            ReinforcementSetGroup reinfSetGroup = selectedObject as ReinforcementSetGroup;

            reinfSetGroup.Attributes.StraightEndSymbolType = savedAtributes.StraightEndSymbolType;
            reinfSetGroup.Attributes.HookedEndSymbolType = savedAtributes.HookedEndSymbolType;
        }

        else if (selectedObject is ReinforcementSingle)
        {
            ReinforcementSingle reinfSingle = selectedObject as ReinforcementSingle;

            reinfSingle.Attributes.StraightEndSymbolType = savedAtributes.StraightEndSymbolType;
            reinfSingle.Attributes.HookedEndSymbolType = savedAtributes.HookedEndSymbolType;
        }

        else if (selectedObject is ReinforcementStrand)
        {
            ReinforcementStrand reinfStrand = selectedObject as ReinforcementStrand;

            reinfStrand.Attributes.StraightEndSymbolType = savedAtributes.StraightEndSymbolType;
            reinfStrand.Attributes.HookedEndSymbolType = savedAtributes.HookedEndSymbolType;
        }


        // Writes the changed attributes to the drawing. The fill methods select the object again
        // afterwards to read the new values.
        selectedObject.Modify();
    }
    #endregion
    #endregion
}
