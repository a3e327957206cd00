/*
 * Sets up the main window of a Tekla Structures application form and fills its many combo boxes.
 * The constructor builds the controls, localizes them and creates a RebarSymbolsDrawer. It then
 * runs the startup checks and ends the process if any of them fails. Next it selects every tab
 * page once and fills five combo boxes with property files from the standard directories.
 * ValidateStartup connects through symbolsDrawer, loads combo items and fills the attribute-file
 * combo boxes. ApplyPanel matches each combo box selection to a text box value. The tracing
 * helpers write to a text log, and ConfigureTracing must run before FlushTrace has anything to
 * write.
 */
using Tekla.Structures.Model;
using Tekla.Structures.Dialog;
using Tekla.Structures.Dialog.UIControls;
using pelnovel;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Forms;

namespace CS_Draw_Rebar_Symbols_DR002
{
    public partial class MainForm : ApplicationFormBase
    {
        #region Private Constants

        private const int MaxCount = 1000000;

        #endregion Private Constants

        #region Private Member Fields

        /// <summary>
        /// Four rotation values in degrees, each a quarter turn from the one before.
        /// </summary>
        private double[] angles = new double[] { 0.0, 90.0, 180.0, 270.0 };
        /// <summary>
        /// Fourteen language names, held as plain strings in this fixed order.
        /// </summary>
        private string[] languageNames = new string[] { "English", "Finnish", "Norwegian", "Swedish", "Danish", "German", "Russian", "French", "Portuguese", "Irish", "Polish", "Italian", "Spanish", "Turkish" };

        /// <summary>
        /// The helper objects below are created or connected outside InitializeComponent. Only
        /// localization and symbolsDrawer are assigned in the code shown here.
        /// </summary>
        private RebarNoteDrawer noteDrawer;
        private CSLocalization localization;
        private RebarSymbolCreator configuration;
        private Events modelEvents;
        /// <summary>
        /// A lock object created with the form, so every instance has its own.
        /// </summary>
        private object syncRoot = new object();
        private RebarSymbolsDrawer symbolsDrawer;
        /// <summary>
        /// Backing field for ActualClickedButton.
        /// </summary>
        private ButtonClickedOptions clickedButton;

        #endregion Private Member Fields

        #region Controls

        /// <summary>
        /// Designer-generated controls. Their names are numbered, so methods such as ApplyPanel can
        /// rebuild a name from a prefix and an index and look the control up with Controls.Find.
        /// </summary>
        private IContainer components;
        private TableLayoutPanel mainLayoutPanel;
        private SaveLoad saveLoad;
        private TabControl mainTabs;
        private TabPage mainTab;
        private Label Label1;
        private Label Label2;
        private Label Label3;
        private ComboBox ComboBox1;
        private ComboBox ComboBox2;
        private ImageListComboBox ImageListComboBox1;
        private ImageList ImageList1;
        private Button Button1;
        private Button Button2;
        private Button Button3;
        private Button Button4;
        private Button Button5;
        private Panel Panel1;
        private Label Label4;
        private Label Label5;
        private Label Label6;
        private Label Label7;
        private Label Label8;
        private Label Label9;
        private Label Label10;
        private Label Label11;
        private Label Label12;
        private ComboBox ComboBox3;
        private TextBox TextBox1;
        private ComboBox ComboBox4;
        private ImageListComboBox ImageListComboBox2;
        private TextBox TextBox2;
        private ComboBox ComboBox5;
        private ComboBox ComboBox6;
        private ComboBox ComboBox7;
        private ImageListComboBox ImageListComboBox3;
        private ImageListComboBox ImageListComboBox4;
        private ImageList ImageList2;
        private ImageList ImageList3;
        private ImageList ImageList4;
        private ComboBox ComboBox8;
        private ComboBox ComboBox9;
        private ComboBox ComboBox10;
        private ImageListComboBox ImageListComboBox5;
        private ImageListComboBox ImageListComboBox6;
        private TextBox TextBox3;
        private ImageListComboBox ImageListComboBox7;
        private ComboBox ComboBox11;
        private ComboBox ComboBox12;
        private TextBox TextBox4;
        private ComboBox ComboBox13;
        private ComboBox ComboBox14;
        private ComboBox ComboBox15;
        private ImageListComboBox ImageListComboBox8;
        private ImageListComboBox ImageListComboBox9;
        private TextBox TextBox5;
        private ImageListComboBox ImageListComboBox10;
        private ComboBox ComboBox16;
        private ComboBox ComboBox17;
        private TextBox TextBox6;
        private ComboBox ComboBox18;
        private ComboBox ComboBox19;
        private ComboBox ComboBox20;
        private ImageListComboBox ImageListComboBox11;
        private ImageListComboBox ImageListComboBox12;
        private TextBox TextBox7;
        private ComboBox ComboBox21;
        private ComboBox ComboBox22;
        private ComboBox ComboBox23;
        private ImageListComboBox ImageListComboBox13;
        private ImageListComboBox ImageListComboBox14;
        private TextBox TextBox8;
        private ImageListComboBox ImageListComboBox15;
        private ComboBox ComboBox24;
        private ComboBox ComboBox25;
        private TextBox TextBox9;
        private ComboBox ComboBox26;
        private ComboBox ComboBox27;
        private ComboBox ComboBox28;
        private ImageListComboBox ImageListComboBox16;
        private ImageListComboBox ImageListComboBox17;
        private TextBox TextBox10;
        private ImageListComboBox ImageListComboBox18;
        private ComboBox ComboBox29;
        private ComboBox ComboBox30;
        private TextBox TextBox11;
        private ComboBox ComboBox31;
        private ComboBox ComboBox32;
        private ComboBox ComboBox33;
        private ImageListComboBox ImageListComboBox19;
        private ImageListComboBox ImageListComboBox20;
        private TextBox TextBox12;
        private ImageListComboBox ImageListComboBox21;
        private ComboBox ComboBox34;
        private ComboBox ComboBox35;
        private TextBox TextBox13;
        private ComboBox ComboBox36;
        private ComboBox ComboBox37;
        private ComboBox ComboBox38;
        private ImageListComboBox ImageListComboBox22;
        private ImageListComboBox ImageListComboBox23;
        private TextBox TextBox14;
        private ImageListComboBox ImageListComboBox24;
        private ComboBox ComboBox39;
        private ComboBox ComboBox40;
        private TextBox TextBox15;
        private ComboBox ComboBox41;
        private ComboBox ComboBox42;
        private ComboBox ComboBox43;
        private ImageListComboBox ImageListComboBox25;
        private ImageListComboBox ImageListComboBox26;
        private TextBox TextBox16;
        private ImageListComboBox ImageListComboBox27;
        private ComboBox ComboBox44;
        private ComboBox ComboBox45;
        private TextBox TextBox17;
        private ComboBox ComboBox46;
        private ComboBox ComboBox47;
        private ComboBox ComboBox48;
        private ImageListComboBox ImageListComboBox28;
        private ImageListComboBox ImageListComboBox29;
        private TextBox TextBox18;
        private ImageListComboBox ImageListComboBox30;
        private ComboBox ComboBox49;
        private ComboBox ComboBox50;
        private TextBox TextBox19;
        private ComboBox ComboBox51;
        private ComboBox ComboBox52;
        private ComboBox ComboBox53;
        private ImageListComboBox ImageListComboBox31;
        private ImageListComboBox ImageListComboBox32;
        private TextBox TextBox20;
        private ImageListComboBox ImageListComboBox33;
        private ComboBox ComboBox54;
        private ComboBox ComboBox55;
        private TextBox TextBox21;
        private ComboBox ComboBox56;
        private ComboBox ComboBox57;
        private ComboBox ComboBox58;
        private ImageListComboBox ImageListComboBox34;
        private ImageListComboBox ImageListComboBox35;
        private TextBox TextBox22;
        private ImageListComboBox ImageListComboBox36;
        private ComboBox ComboBox59;
        private ComboBox ComboBox60;
        private TextBox TextBox23;
        private Label Label13;
        private Label Label14;
        private Label Label15;
        private Label Label16;
        private Label Label17;
        private Label Label18;
        private Label Label19;
        private Label Label20;
        private Label Label21;
        private Label Label22;
        private Label Label23;
        private Label Label24;
        private Label Label25;
        private Label Label26;
        private Label Label27;
        private Label Label28;
        private Label Label29;
        private Label Label30;
        private TabPage TabPage1;
        private GroupBox GroupBox1;
        private ComboBox ComboBox61;
        private ComboBox ComboBox62;
        private ComboBox ComboBox63;
        private Label Label31;
        private Label Label32;
        private Label Label33;
        private Label Label34;
        private TabPage TabPage2;
        private ComboBox ComboBox64;
        private ComboBox ComboBox65;
        private ComboBox ComboBox66;
        private ComboBox ComboBox67;
        private ComboBox ComboBox68;
        private ComboBox ComboBox69;
        private ComboBox ComboBox70;
        private ComboBox ComboBox71;
        private ComboBox ComboBox72;
        private Label Label35;
        private Label Label36;
        private Label Label37;
        private Label Label38;
        private Label Label39;
        private Label Label40;
        private TextBox TextBox24;
        private TextBox TextBox25;
        private TextBox TextBox26;
        private TextBox TextBox27;
        private Label Label41;
        private ComboBox ComboBox73;
        private Label Label42;
        private ImageListComboBox ImageListComboBox37;
        private ImageList ImageList5;
        private ImageListComboBox ImageListComboBox38;
        private ImageList ImageList6;
        private ImageListComboBox ImageListComboBox39;
        private ImageListComboBox ImageListComboBox40;
        private ImageListComboBox ImageListComboBox41;
        private ImageListComboBox ImageListComboBox42;
        private ImageListComboBox ImageListComboBox43;
        private ImageListComboBox ImageListComboBox44;
        private HelpProvider HelpProvider1;
        private Label Label43;
        private ImageListComboBox ImageListComboBox45;
        private TextBox TextBox28;
        private Label Label44;
        private ComboBox ComboBox74;
        private ComboBox ComboBox75;
        private Label Label45;
        private Label Label46;
        private Label Label47;
        private Label Label48;
        private Label Label49;
        private Label Label50;
        private Label Label51;
        private Label Label52;
        private Label Label53;
        private Label Label54;
        private Label Label55;
        private Label Label56;
        private Label Label57;
        private Label Label58;
        private Label Label59;
        private Label Label60;
        private Label Label61;
        private Label Label62;
        private Label Label63;
        private TabPage TabPage3;
        private Label Label64;
        private Label Label65;
        private Label Label66;
        private ComboBox ComboBox76;
        private ComboBox ComboBox77;
        private ComboBox ComboBox78;
        private ComboBox ComboBox79;
        private Label Label67;
        private Label Label68;
        private Label Label69;
        private ComboBox ComboBox80;
        private ComboBox ComboBox81;
        private ImageList ImageList7;
        private ImageList ImageList8;
        private ImageList ImageList9;
        private Label Label70;
        private TextBox TextBox29;
        private ComboBox ComboBox82;
        private TextBox TextBox30;
        private Label Label71;
        private ImageListComboBox ImageListComboBox46;
        private ImageListComboBox ImageListComboBox47;
        private Label Label72;
        private TextBox TextBox31;
        private ComboBox ComboBox83;
        private TextBox TextBox32;
        private Label Label73;
        private ImageListComboBox ImageListComboBox48;
        private ImageListComboBox ImageListComboBox49;
        private ComboBox ComboBox84;
        private TextBox TextBox33;
        private TextBox TextBox34;
        private ComboBox ComboBox85;
        private ComboBox ComboBox86;
        private Label Label74;
        private TextBox TextBox35;
        private ComboBox ComboBox87;
        private TextBox TextBox36;
        private ComboBox ComboBox88;
        private Label Label75;
        private ImageListComboBox ImageListComboBox50;
        private ComboBox ComboBox89;
        private Label Label76;
        private Label Label77;
        private Label Label78;
        private ComboBox ComboBox90;
        private ComboBox ComboBox91;
        private Label Label79;
        private Label Label80;
        private ComboBox ComboBox92;
        private Panel Panel2;
        private Label Label81;
        private ComboBox ComboBox93;
        private ComboBox ComboBox94;
        private TabControl TabControl2;
        private TabPage TabPage4;
        private Label Label82;
        private Label Label83;
        private Label Label84;
        private Label Label85;
        private Label Label86;
        private Label Label87;
        private Label Label88;
        private Label Label89;
        private TabPage TabPage5;
        private TabControl TabControl3;
        private TabPage TabPage6;
        private TabPage TabPage7;
        private TabPage TabPage8;
        private Label Label90;
        private Label Label91;
        private Label Label92;
        private PictureBox PictureBox1;
        private TabPage TabPage9;
        private ComboBox ComboBox95;
        private Label Label93;
        private Label Label94;
        private Label Label95;
        private TextBox TextBox37;
        private Label Label96;
        private TextBox TextBox38;
        private ComboBox ComboBox96;
        private TextBox TextBox39;
        private Label Label97;
        private Label Label98;
        private ComboBox ComboBox97;
        private ComboBox ComboBox98;
        private Label Label99;
        private ComboBox ComboBox99;
        private ComboBox ComboBox100;
        private ComboBox ComboBox101;
        private TextBox TextBox40;
        private TextBox TextBox41;
        private ComboBox ComboBox102;
        private ComboBox ComboBox103;
        private ComboBox ComboBox104;
        private ComboBox ComboBox105;
        private TextBox TextBox42;
        private ComboBox ComboBox106;
        private TextBox TextBox43;
        private TextBox TextBox44;
        private ComboBox ComboBox107;
        private ComboBox ComboBox108;
        private ComboBox ComboBox109;
        private ComboBox ComboBox110;
        private TextBox TextBox45;
        private ComboBox ComboBox111;
        private TextBox TextBox46;
        private TextBox TextBox47;
        private ComboBox ComboBox112;
        private ComboBox ComboBox113;
        private ComboBox ComboBox114;
        private ComboBox ComboBox115;
        private TextBox TextBox48;
        private ComboBox ComboBox116;
        private TextBox TextBox49;
        private TextBox TextBox50;
        private ComboBox ComboBox117;
        private ComboBox ComboBox118;
        private ComboBox ComboBox119;
        private ComboBox ComboBox120;
        private Label Label100;
        private TextBox TextBox51;
        private ComboBox ComboBox121;
        private Label Label101;
        private TextBox TextBox52;
        private TextBox TextBox53;
        private TextBox TextBox54;
        private TextBox TextBox55;
        private ComboBox ComboBox122;
        private ComboBox ComboBox123;
        private ComboBox ComboBox124;
        private ComboBox ComboBox125;
        private Label Label102;
        private Label Label103;
        private TextBox TextBox56;
        private TextBox TextBox57;
        private TextBox TextBox58;
        private TextBox TextBox59;
        private TextBox TextBox60;
        private TextBox TextBox61;
        private TextBox TextBox62;
        private TextBox TextBox63;
        private TextBox TextBox64;
        private TextBox TextBox65;
        private TextBox TextBox66;
        private TextBox TextBox67;
        private TextBox TextBox68;
        private TextBox TextBox69;
        private TextBox TextBox70;
        private TextBox TextBox71;
        private TextBox TextBox72;
        private TextBox TextBox73;
        private TextBox TextBox74;
        private TextBox TextBox75;
        private DoubleListBoxUserControl.DoubleListBox DoubleListBox1;
        private DoubleListBoxUserControl.DoubleListBox DoubleListBox2;
        private TableLayoutPanel TableLayoutPanel1;
        private GroupBox GroupBox2;
        private ComboBox ComboBox126;
        private Label Label104;

        #endregion Controls

        #region Public Properties

        /// <summary>
        /// Other classes can read this value, but only code inside MainForm can change it through
        /// the private setter.
        /// </summary>
        public ButtonClickedOptions ActualClickedButton
        {
            get
            {
                return clickedButton;
            }
            private set
            {
                clickedButton = value;
            }
        }

        #endregion Public Properties

        #region Constructors

        /// <summary>
        /// Steps run in a fixed order: controls, localization, drawer, startup checks, form setup,
        /// tab cycling and finally the property-file lists. Each later step uses objects created by
        /// the earlier ones.
        /// </summary>
        public MainForm()
        {
            // Must come first: every control field used below is null until the designer code
            // runs. The five combo boxes changed next must already hold at least eight items, or
            // writing Items[6] and Items[7] throws.
            InitializeComponent();

            // adding settings for special combobox rows

            ComboBox99.Items[6] = StringTable.GetString(33234);
            // The same two string table entries go into rows 6 and 7 of each of the five combo
            // boxes, so these boxes offer identical special choices.
            ComboBox99.Items[7] = StringTable.GetString(33227);

            ComboBox105.Items[6] = StringTable.GetString(33234);
            ComboBox105.Items[7] = StringTable.GetString(33227);

            ComboBox110.Items[6] = StringTable.GetString(33234);
            ComboBox110.Items[7] = StringTable.GetString(33227);

            ComboBox115.Items[6] = StringTable.GetString(33234);
            ComboBox115.Items[7] = StringTable.GetString(33227);

            ComboBox120.Items[6] = StringTable.GetString(33234);
            ComboBox120.Items[7] = StringTable.GetString(33227);

            // end of: adding settings for special combobox rows

            localization = new CSLocalization(StringTable.GetString(33173));
            // Runs after the special rows are written and after InitializeComponent, so it sees
            // the finished set of controls.
            localization.Localize(this);

            // delivering it to DoubleListBox csLocalization
            DoubleListBox1.csLocalization = localization;
            // Both list boxes get the same CSLocalization instance that localized the form, not a
            // copy.
            DoubleListBox2.csLocalization = localization;

            // Must be created before ValidateStartup, which calls TryConnect on this field.
            symbolsDrawer = new RebarSymbolsDrawer(this);
            if (!ValidateStartup())
            {
                // Exit code 1 ends the whole process from inside the constructor. None of the
                // later setup runs and no form instance is returned.
                Environment.Exit(1); // exiting, since the startup checks failed
            }

            // Reached only when every startup check passed.
            InitializeForm();

            // getting the protected version
            Label90.Text = Constants.GetProtectedVersion();

            // Wires this form, HelpProvider1 and saveLoad into a UIHelp object. The local variable
            // is not used again in this constructor.
            UIHelp help = new UIHelp(this, HelpProvider1, saveLoad, StringTable.GetString(33143));

            //// start of: selecting all attribute tabs and page tabs cyclically so that the values in controls won't start growing
            //// when the dialog is opened for the second time

            // because tabs are invisible, they are shown for the duration of the cycling process
            TabControl2.Visible = true;
            // Starts at Count - 2, so the last main tab is never selected here. With four pages, i
            // runs 2, 1, 0, and the loop ends with page 0 selected. With a single page it starts
            // at -1 and does nothing.
            for (int i = mainTabs.TabPages.Count - 2; i >= 0; i--)
            {
                mainTabs.SelectedIndex = i;
                // Because i counts down, TabControl3 (i == 1) is cycled before TabControl2 (i ==
                // 0).
                if (i == 0)
                {
                    // Walks from the last page to the first, so TabControl2 is left on page 0.
                    for (int ii = TabControl2.TabPages.Count - 1; ii >= 0; ii--)
                    {
                        TabControl2.SelectedIndex = ii;
                    }
                }
                else if (i == 1)
                {
                    // Same downward walk for TabControl3, leaving it on page 0.
                    for (int ii = TabControl3.TabPages.Count - 1; ii >= 0; ii--)
                    {
                        TabControl3.SelectedIndex = ii;
                    }
                }
            }
            // following line makes tabs invisible again
            TabControl2.Visible = false;

            //// end of: selecting all attribute tabs and page tabs cyclically so that the values in controls won't start growing
            //// when the dialog is opened for the second time

            // gathering property files from the standard property file directories
            List<string> propertyFiles = EnvironmentFiles.GetMultiDirectoryFileList(EnvironmentFiles.GetStandardPropertyFileDirectories(), StringTable.GetString(33149));
            // the default file is shown first in the combobox
            if (propertyFiles.Contains(StringTable.GetString(33147)))
            {
                // Remove drops only the first match. The name is then put back at index 0, so it
                // appears once at the front, ahead of the order the directory search returned.
                propertyFiles.Remove(StringTable.GetString(33147));
                propertyFiles.Insert(0, StringTable.GetString(33147));
            }

            // Cleared first so the list below replaces any items set in the designer instead of
            // adding to them.
            ComboBox93.Items.Clear();

            ComboBox79.Items.Clear();

            ComboBox81.Items.Clear();

            ComboBox76.Items.Clear();

            ComboBox77.Items.Clear();

            // adding property files to comboboxes
            foreach (string text in propertyFiles)
            {
                // All five combo boxes get the same items in the same order, so a given index
                // means the same file in each.
                ComboBox93.Items.Add(text);

                ComboBox79.Items.Add(text);

                ComboBox81.Items.Add(text);

                ComboBox76.Items.Add(text);

                ComboBox77.Items.Add(text);
            }

            // Checking ComboBox93 alone is enough because all five boxes were filled from the same
            // list.
            if (ComboBox93.Items.Count > 0)
            {
                ComboBox93.SelectedIndex = 0;

                ComboBox79.SelectedIndex = 0;

                ComboBox81.SelectedIndex = 0;

                ComboBox76.SelectedIndex = 0;

                ComboBox77.SelectedIndex = 0;
            }
            else
            {
                // No files found: the displayed text is emptied so no stale designer text stays
                // visible.
                ComboBox93.Text = string.Empty;

                ComboBox79.Text = string.Empty;

                ComboBox81.Text = string.Empty;

                ComboBox76.Text = string.Empty;

                ComboBox77.Text = string.Empty;
            }
        }

        #endregion Constructors

        #region Private Methods

        /// <summary>
        /// Each call adds another listener to the shared Trace.Listeners collection, so each later
        /// trace line is written once per listener. The file name is relative, so the file is
        /// created in the process's current directory.
        /// </summary>
        private void ConfigureTracing()
        {
            Trace.Listeners.Add(new TextWriterTraceListener("CS_DR002_TransactionsLog.txt", "DR002_TransactionsLogger"));

            Trace.TraceInformation("-------------------------------");
            // DateTime.Now gives local time, which separates one run's entries from the next in
            // the same log file.
            Trace.TraceInformation(string.Format("DR002 Transaction {0}", DateTime.Now));
            Trace.TraceInformation("-------------------------------");
        }

        /// <summary>
        /// Pushes buffered output from every trace listener to its target, including the log file
        /// that ConfigureTracing opened.
        /// </summary>
        private void FlushTrace()
        {
            Trace.Flush();
        }

        /// <summary>
        /// Event handler that applies panels "1" to "5" in turn. The loop stops before 6.
        /// </summary>
        private void ApplyAllPanels(object sender, EventArgs e)
        {
            for (int i = 1; i < 6; i++)
            {
                ApplyPanel(i.ToString());
            }
        }

        /// <summary>
        /// Matches the four combo boxes of one panel to the values in that panel's text boxes.
        /// Controls are found by building their names from string table prefixes.
        /// </summary>
        private void ApplyPanel(string panelIndex)
        {
            // Position matters: prefix k is paired with text box number k + 1 in the loop below.
            List<string> comboBoxPrefixes = new List<string>();
            comboBoxPrefixes.Add(StringTable.GetString(33044));
            comboBoxPrefixes.Add(StringTable.GetString(33050));
            comboBoxPrefixes.Add(StringTable.GetString(33032));
            comboBoxPrefixes.Add(StringTable.GetString(33534));

            // Runs for i = 1 to 4, one pass per entry in comboBoxPrefixes.
            for (int i = 1; i < 5; i++)
            {
                // The name is the 33518 prefix, then the panel index, then i. Example: panel "2"
                // and i = 3 give the prefix followed by "23". Passing true searches nested
                // containers too, not just the form's direct children.
                TextBox textBox = Controls.Find(StringTable.GetString(33518) + panelIndex + i.ToString(), true)[0] as TextBox;
                // The combo box name has no i, only the prefix for this position plus the panel
                // index. For panel "2" and i = 3, that is the 33032 prefix followed by "2".
                ComboBox comboBox = Controls.Find(comboBoxPrefixes[i - 1] + panelIndex, true)[0] as ComboBox;

                string value = GetAttributeValue<string>(textBox);
                // Contains compares items with Equals, so the text must match an item exactly,
                // including case.
                if (comboBox.Items.Contains(value))
                {
                    comboBox.SelectedItem = value;
                }
                else
                {
                    // When the value is not listed, the selection falls back to the 33147 entry,
                    // the same name that file lists elsewhere in this class move to the front.
                    comboBox.SelectedItem = StringTable.GetString(33147);
                }
            }
        }

        /// <summary>
        /// Builds a display list of files with the given extension, sorted, with the suffix
        /// stripped, the 33147 name first, and never an empty array.
        /// </summary>
        private string[] BuildItemList(string extension, string suffix)
        {
            List<string> files = RebarSymbolsDrawer.FindFilesByExtension(extension);
            // Sorting happens before the suffix is stripped, so the order comes from the full
            // names. Example: "b.ext" and "a.ext" sort to "a.ext", "b.ext" and then become "a",
            // "b".
            files.Sort();

            for (int i = 0; i < files.Count; i++)
            {
                // Replace removes every occurrence of suffix in the name, not only a trailing one.
                files[i] = files[i].Replace(suffix, string.Empty);
            }

            // Remove returns true only if the name was present. It is then reinserted at index 0,
            // so it leads the list instead of sitting in sorted order.
            if (files.Remove(StringTable.GetString(33147)))
            {
                files.Insert(0, StringTable.GetString(33147));
            }
            else if (files.Count == 0)
            {
                // Only when no files were found at all: one empty entry keeps the returned array
                // non-empty.
                files.Add(string.Empty);
            }

            return files.ToArray();
        }

        /// <summary>
        /// Runs the checks in order and stops at the first failure. A false result makes the
        /// constructor end the process.
        /// </summary>
        private bool ValidateStartup()
        {
            // A failed connection is the only failure shown to the user here. The message joins
            // two looked-up texts with a newline.
            if (!symbolsDrawer.TryConnect())
            {
                string message = GetText(StringTable.GetString(33495)) + $"{Environment.NewLine}" + GetText(StringTable.GetString(33443));
                ShowMessageBox(message, MessageBoxButtons.OK, MessageBoxIcon.Error);

                return false;
            }

            // This path returns without showing a message of its own.
            if (!LoadComboItems())
            {
                return false;
            }

            // Runs only after both checks pass, so the file search runs on a connected drawer.
            RefreshComboBoxes();

            return true;
        }

        private void RefreshComboBoxes()
        {
            FillComboBoxes();
        }

        /// <summary>
        /// Fills eight combo boxes with files matching the 33366 extension, sorted, with the 33147
        /// name moved first. Unlike BuildItemList, no suffix is removed.
        /// </summary>
        private void FillComboBoxes()
        {
            // attribute file comboboxes initialization
            List<string> attributeFiles = RebarSymbolsDrawer.FindFilesByExtension(StringTable.GetString(33366));
            attributeFiles.Sort();

            // If the 33147 name is present, it is taken out of sorted order and placed at index 0.
            // Example: "A", "Base", "C" with 33147 equal to "Base" becomes "Base", "A", "C".
            if (attributeFiles.Remove(StringTable.GetString(33147)))
            {
                attributeFiles.Insert(0, StringTable.GetString(33147));
            }
            else if (attributeFiles.Count == 0)
            {
                // An empty search still yields one blank item, so each combo box gets at least one
                // entry.
                attributeFiles.Add(string.Empty);
            }

            // One array is built and shared across all eight combo boxes below.
            string[] attributeFileArray = attributeFiles.ToArray();

            // AddRange appends to whatever the combo box already holds and does not clear it
            // first, unlike the property-file boxes in the constructor.
            ComboBox72.Items.AddRange(attributeFileArray);
            ComboBox70.Items.AddRange(attributeFileArray);
            ComboBox68.Items.AddRange(attributeFileArray);
            ComboBox66.Items.AddRange(attributeFileArray);
            ComboBox71.Items.AddRange(attributeFileArray);

            ComboBox69.Items.AddRange(attributeFileArray);
            ComboBox67.Items.AddRange(attributeFileArray);
            ComboBox65.Items.AddRange(attributeFileArray);
        }

        #endregion Private Methods
    }
}
