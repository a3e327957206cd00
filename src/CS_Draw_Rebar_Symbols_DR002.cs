/*
 * Supports a Tekla Structures drawing tool that places symbols on reinforcement: the main form's
 * option enum and shared texts, a dialog holding start and end symbol settings, a singleton cache
 * from drawing reinforcement objects to their model bars, the program entry point, and a per-view
 * symbol builder. The entry point runs a permission check before it creates the main form and
 * shows it owned by the Tekla main window. The cache needs a model from SetModel before Register
 * can resolve any identifier, since each identifier is looked up in that model. Cached groups
 * persist until SetModel or ClearEntries empties them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Tekla.Structures;
using Tekla.Structures.Dialog;
using Tekla.Structures.Drawing;
using CS_Draw_Rebar_Symbols_DR002;
using TSD = Tekla.Structures.Drawing;
using TSM = Tekla.Structures.Model;

namespace CS_Draw_Rebar_Symbols_DR002
{
    
    public partial class MainForm : ApplicationFormBase
    {
        public enum ButtonClickedOptions
        {
            SELECTED_PARTS,
            SELECTED_VIEWS,
            SELECTED_DRAWINGS,
            SELECTED_REBARS
        };

        /// <summary>
        /// Static, so one value is shared by every MainForm instance; it starts empty rather than
        /// null.
        /// </summary>
        private static string PrimaryText = string.Empty;

        private static string SecondaryText = string.Empty;
        
    }
}

class ViewSetupDialog : RebarSymbolBase
{
    /// <summary>
    /// Passes the form and drawer to the base, then gives both ends fresh parameter objects so
    /// neither property starts null.
    /// </summary>
    public ViewSetupDialog(MainForm F, RebarSymbolsDrawer I) : base(F, I) {
        StartParameters = new SymbolParameters();
        EndParameters = new SymbolParameters();
    }

    private SymbolParameters Start;
    public SymbolParameters StartParameters
    {
        get { return Start; }
        set { Start = value; }
    }

    private SymbolParameters End;
    public SymbolParameters EndParameters
    {
        get { return End; }
        set { End = value; }
    }

    /// <summary>
    /// Settings for one end of a symbol; a new instance is disabled, with zero height, angle,
    /// color, placing and index and an empty prefix.
    /// </summary>
    public class SymbolParameters
    {
        private double[] offsets;
        private double height;
        private bool isEnabled;
        private int symbolIndex;
        private string font;
        private int angle;
        private string prefix;
        private string symbolFile;
        private int color;
        private int placing;
  
        public SymbolParameters()
        {
            IsEnabled = false;
            // Two offsets, both zero at first; assigning Offsets stores the given array itself, so
            // the caller and this object share it.
            Offsets = new double[2];
            Height = 0;
            Angle = 0;
            Color = 0;
            Placing = 0;
            Prefix = string.Empty;
            // SymbolFile and Font both start with the same localized StringTable entry.
            SymbolFile = StringTable.GetString(33147);
            SymbolIndex = 0;
            Font = StringTable.GetString(33147);
        }

        public double[] Offsets
        {
            get { return offsets; }
            set { offsets = value; }
        }

        public double Height
        {
            get { return height; }
            set { height = value; }
        }

        public bool IsEnabled
        {
            get { return isEnabled; }
            set { isEnabled = value; }
        }

        public int SymbolIndex
        {
            get { return symbolIndex; }
            set { symbolIndex = value; }
        }

        public string Font
        {
            get { return font; }
            set { font = value; }
        }

        public int Angle
        {
            get { return angle; }
            set { angle = value; }
        }

        public string Prefix
        {
            get { return prefix; }
            set { prefix = value; }
        }

        public string SymbolFile
        {
            get { return symbolFile; }
            set { symbolFile = value; }
        }

        public int Color
        {
            get { return color; }
            set { color = value; }
        }

        public int Placing
        {
            get { return placing; }
            set { placing = value; }
        }
       
    }

}

/// <summary>
/// The two lists are filled in step by CreateGroup, so Identifiers[i] and Reinforcements[i] come
/// from the same identifier; a Reinforcements entry is null when that identifier did not resolve to
/// a reinforcement.
/// </summary>
internal class ReinforcementGroup2
{
    public ReinforcementGroup2()
    {
        Identifiers = new List<Identifier>();
        Reinforcements = new List<TSM.Reinforcement>();
    }

    private List<TSM.Reinforcement> reinforcements;
    public List<TSM.Reinforcement> Reinforcements
    {
        get { return reinforcements; }
        set { reinforcements = value; }
    }

    private List<Identifier> identifiers;
    public List<Identifier> Identifiers
    {
        get { return identifiers; }
        set { identifiers = value; }
    }
}

class ReinforcementCache
{
    
    #region Private Members
    /// <summary>
    /// A value can be null when no identifier was found; that null is still stored, so registering
    /// the same key again does not retry.
    /// </summary>
    private Dictionary<ReinforcementBase, ReinforcementGroup2> groups;
    /// <summary>
    /// Created on the first GetInstance call and reused afterwards.
    /// </summary>
    private static ReinforcementCache instance;
    private TSM.Model model;
    #endregion

    #region DataSingleton
    /// <summary>
    /// Singleton
    /// </summary>
    private ReinforcementCache()
    {
        groups = new Dictionary<ReinforcementBase, ReinforcementGroup2>();
    }

    public static ReinforcementCache GetInstance()
    {
        if (instance == null)
        {
            instance = new ReinforcementCache();
        }
        return instance;
    }



    /// <summary>
    /// Sets the model.
    /// </summary>
    /// <param name="model">The model.</param>
    public void SetModel(TSM.Model model)
    {
        if (model == null) throw new NullReferenceException();
        // Writes through the static instance, which is this object when it was obtained from
        // GetInstance; the cache is then emptied because its groups were resolved against the
        // previous model.
        instance.model = model;
        instance.ClearEntries();
    }
    #endregion

    #region Data Helpers
    /// <summary>
    /// Creates the group.
    /// </summary>
    /// <param name="reinforcement">The drawing reinforcement.</param>
    /// <returns></returns>
    private ReinforcementGroup2 CreateGroup(ReinforcementBase reinforcement)
    {
        ReinforcementGroup2 data = null;
        if (reinforcement != null)
        {
            Identifier id = null;
           
            var ids = new List<Identifier>();

            // Only an object whose exact type is ReinforcementSetGroup contributes its full
            // identifier list; every other reinforcement contributes its single ModelIdentifier.
            if (reinforcement.GetType().Equals(typeof(ReinforcementSetGroup)))
            {
                ids = (reinforcement as ReinforcementSetGroup).GetModelIdentifiers();       
            }
            else 
            {
                ids.Add(reinforcement.ModelIdentifier);
            }              
            // An empty list or a null first identifier yields a null group; a null later in the
            // list still gets a slot, and GetBars returns null for it.
            id = ids.FirstOrDefault();
            if (id != null) {
                data = new ReinforcementGroup2();
                foreach (Identifier groupId in ids)
                {
                    data.Identifiers.Add(groupId);
                    data.Reinforcements.Add(GetBars(groupId));
                }
            }
        }
        return data ;
    }


    private TSM.Reinforcement GetBars(Identifier id)
    {
        TSM.Reinforcement reinforcement = null;
        // Thrown when SetModel has not yet been called.
        if (model == null)
        {
            throw new NullReferenceException();
        }
        if (id != null)
        {
            // The "as" cast turns any selected object that is not a reinforcement into null.
            reinforcement = model.SelectModelObject(id) as TSM.Reinforcement;
        }
        return reinforcement;
    }
    #endregion

    #region Public Data members
    /// <summary>
    /// Registers the base.
    /// </summary>
    /// <param name="reinforcement">The drawing reinforcement.</param>
    public void Register(ReinforcementBase reinforcement)
    {
        if (reinforcement != null)
        {
            // A group is built only once per key; an existing entry is kept until ClearEntries or
            // SetModel runs.
            if (groups.ContainsKey(reinforcement) == false)
            {
                ReinforcementGroup2 data = CreateGroup(reinforcement);
                groups.Add(reinforcement, data);
            }
        }
    }

    /// <summary>
    /// Clears the bases.
    /// </summary>
    public void ClearEntries()
    {
        groups.Clear();
    }

    /// <summary>
    /// Gets the drawing base bars.
    /// </summary>
    /// <param name="reinforcement">The drawing reinforcement.</param>
    /// <returns></returns>
    public List<TSM.Reinforcement> GetReinforcements(ReinforcementBase reinforcement)
    {
        List<TSM.Reinforcement> reinforcements = null;
        ReinforcementGroup2 data = null;
        // Dictionary.TryGetValue throws on a null key; an unregistered key and a key stored with a
        // null group both yield null here.
        groups.TryGetValue(reinforcement, out data);
        if (data != null)
        {
            // Returns the cached list itself, so changes made by the caller alter the cache.
            reinforcements = data.Reinforcements;
        }
        return reinforcements;
    }

    /// <summary>
    /// Gets the drawing base ids.
    /// </summary>
    /// <param name="reinforcement">The drawing reinforcement.</param>
    /// <returns></returns>
    public List<Identifier> GetIdentifiers(ReinforcementBase reinforcement)
    {
        List<Identifier> identifiers = null;
        ReinforcementGroup2 data = null;
        groups.TryGetValue(reinforcement, out data);
        if (data != null)
        {
            // Same lookup as GetReinforcements, returning the identifier list of the group.
            identifiers = data.Identifiers;
        }
        return identifiers;
    }
    #endregion

}

internal static class Program
{
    /// <summary>
    /// The main entry point for the application.
    /// </summary>
    [STAThread]
    private static void Main()
    {
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);

        // The permission check runs before any UI; if ObtainPermission returns false, Main returns
        // without creating the form.
        pelnovel.Security mine = pelnovel.Security.GetInstance();
        mine.SecretProgramNameString = StringTable.GetString(49399);
        mine.SecretVersionNumberString = StringTable.GetString(40423);
        if (!mine.ObtainPermission(true))
        {
            return;
        }
 
        try
        {
            Form mainForm = new MainForm();
            // Showing with the Tekla main window as owner keeps the form above it; Application.Run
            // then keeps the message loop going until the form closes.
            mainForm.Show(Tekla.Structures.TeklaStructures.MainWindow);
            Application.Run(mainForm);
        }
        catch (Exception exc)
        {
            // Any exception from creating or running the form ends up here, with its message
            // appended to a localized prefix.
            MessageBox.Show(StringTable.GetString(49367) + exc.Message, StringTable.GetString(49317),
            MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
}

internal class ViewSymbolBuilder 
{
    private string Layer;
    private string Layers;
    private string[] Filters;
    private RebarSymbolsDrawer Drawer;
    private TSD.View view;

    /// <summary>
    /// Initializes a new instance of the <see cref="ViewSymbolBuilder"/> class.
    /// </summary>
    /// <param name="drawer">The drawer.</param>
    /// <param name="drawingView">The drawing view.</param>
    public ViewSymbolBuilder(RebarSymbolsDrawer drawer, TSD.View drawingView)
    {
        view = null;
        Layer = string.Empty;
        Layers = string.Empty;
        // Filters starts with a single localized StringTable entry; Layer and Layers start empty.
        Filters = new string[] { StringTable.GetString(35983) };
        view = drawingView;
        Drawer = drawer;
    }

    /// <summary>
    /// An x/y offset pair that starts at zero on both axes.
    /// </summary>
    private class ViewOffset
    {
        private double x;
        private double y;

        public ViewOffset()
        {
            this.x = 0;
            this.y = 0;
        }

        public double OffsetX
        {
            get { return x; }
            set { x = value; }
        }

        public double OffsetY
        {
            get { return y; }
            set { y = value; }
        }

    }
}
