/*
 * Drives the main window the way a user would and checks what it enables, shows, saves and passes
 * on. Each test builds a form through Ui.NewForm, some with a delegate that writes empty files
 * into the model's macros folder or the symbols folder. It then changes controls with
 * Scene.SetControl or the helpers at the end, and reads back enabled state, visibility, key
 * handling, reloaded settings or internal values reached by reflection. Choose and Refused call
 * protected WinForms methods so that handlers waiting for a user's action run. The exit tests run
 * in a child process and check only its output and exit code.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Tekla.Structures;
using Tekla.Structures.Dialog.UIControls;
using DoubleListBoxUserControl;
using Xunit;

namespace CS_Draw_Rebar_Symbols_DR002.Tests
{
    // The main window's own jobs: its rules, saved settings, the mark content editor and exit.
    public class DialogTests
    {
        // Job 3: the dialog's rules.
        [Fact]
        public void TheRulesEnableAndShowTheControlsTheUserChooses()
        {
            MainForm form = Ui.NewForm();
            // A child control reports Visible only while its parents are shown, so the form must
            // be shown before Shown can report true.
            form.Show();

            Scene.SetControl(form, "ImageListComboBox1", 1);
            Assert.True(Enabled(form, "ComboBox3") && Enabled(form, "ImageListComboBox3"));
            Scene.SetControl(form, "ComboBox2", 1);
            Assert.True(Shown(form, "TabControl2"));
            Assert.False(Shown(form, "Panel1"));
            Scene.SetControl(form, "ComboBox84", 1);
            Assert.False(Enabled(form, "DoubleListBox1"));
            Scene.SetControl(form, "ComboBox83", 1);
            Assert.True(Shown(form, "TextBox33"));
            Assert.False(Shown(form, "TextBox32"));
            Scene.SetControl(form, "ComboBox95", 1);
            // ComboBox95 at 1 lets the first dimension panel follow its create option; option 6
            // shows ComboBox98 in place of ComboBox97.
            Scene.SetControl(form, "ComboBox99", 6);
            Assert.True(Shown(form, "ComboBox98") && Enabled(form, "ComboBox98"));
            Assert.False(Shown(form, "ComboBox97"));
            Scene.SetControl(form, "ComboBox73", 1);
            Assert.True(Enabled(form, "TextBox27"));
            Scene.SetControl(form, "ComboBox1", 1);
            Assert.True(Enabled(form, "ComboBox5"));
            Assert.False(Enabled(form, "ComboBox6"));
            // Refused is true when a KeyPress handler marked the key handled: here a letter is
            // refused and a digit accepted.
            Assert.True(Refused(form, "TextBox1", 'a'));
            Assert.False(Refused(form, "TextBox1", '7'));
            form.Close();
        }

        // The other branches of each choice (the user comes from another value of the same combo).
        [Theory]
        [InlineData("ImageListComboBox1", 0, "", "ComboBox3 TextBox2 ImageListComboBox3")]
        [InlineData("ImageListComboBox1", 2, "ImageListComboBox3", "ComboBox3 TextBox2")]
        [InlineData("ImageListComboBox1", 3, "ComboBox3 TextBox2 ImageListComboBox3", "")]
        [InlineData("ComboBox1", 0, "ComboBox6", "ComboBox5")]
        [InlineData("ComboBox1", 2, "ComboBox6 ComboBox5", "")]
        [InlineData("ComboBox73", 0, "", "TextBox27 ComboBox72")]
        [InlineData("ComboBox84", 0, "DoubleListBox1 TextBox31", "")]
        [InlineData("ComboBox85", 1, "", "DoubleListBox2 TextBox29 ComboBox82")]
        [InlineData("ComboBox88", 1, "", "ImageListComboBox50 ComboBox93 ComboBox87")]
        public void EachChoiceEnablesItsControls(string combo, int index, string enabled, string disabled)
        {
            MainForm form = Ui.NewForm();
            form.Show();
            // Setting the same index again would not raise SelectedIndexChanged, so the combo
            // first moves to another value. For example, the row for ComboBox1 at 0 goes to 1 and
            // then to 0.
            Scene.SetControl(form, combo, index == 0 ? 1 : 0);
            Scene.SetControl(form, combo, index);

            // The second argument names the failing control in the assertion message; an empty
            // column gives no names and checks nothing.
            foreach (string c in Names(enabled)) Assert.True(Enabled(form, c), c);
            foreach (string c in Names(disabled)) Assert.False(Enabled(form, c), c);
            form.Close();
        }

        [Theory]
        [InlineData("ComboBox2", 0, "Panel1", "TabControl2")]
        [InlineData("ComboBox83", 0, "TextBox32", "TextBox33")]
        [InlineData("ComboBox82", 1, "TextBox34", "TextBox30")]
        [InlineData("ComboBox87", 1, "TextBox35", "TextBox36")]
        public void EachChoiceShowsOneOfTwoControls(string combo, int index, string shown, string hidden)
        {
            MainForm form = Ui.NewForm();
            form.Show();
            Scene.SetControl(form, combo, index == 0 ? 1 : 0);
            Scene.SetControl(form, combo, index);

            Assert.True(Shown(form, shown));
            Assert.False(Shown(form, hidden));
            form.Close();
        }

        // Dimension panels 1..5: create option, then the combos and boxes of the panel by role.
        static readonly string[][] Panels =
        {
            null,
            new[] { "ComboBox99", "ComboBox97", "ComboBox98", "ComboBox100", "ComboBox96", "ComboBox125", "TextBox55", "TextBox39", "TextBox38" },
            new[] { "ComboBox105", "ComboBox103", "ComboBox104", "ComboBox101", "ComboBox102", "ComboBox121", "TextBox51", "TextBox41", "TextBox40" },
            new[] { "ComboBox110", "ComboBox108", "ComboBox109", "ComboBox106", "ComboBox107", "ComboBox122", "TextBox52", "TextBox44", "TextBox43" },
            new[] { "ComboBox115", "ComboBox113", "ComboBox114", "ComboBox111", "ComboBox112", "ComboBox123", "TextBox53", "TextBox47", "TextBox46" },
            new[] { "ComboBox120", "ComboBox118", "ComboBox119", "ComboBox116", "ComboBox117", "ComboBox124", "TextBox54", "TextBox50", "TextBox49" },
        };
        static readonly string[] Roles = { "create", "standard", "m038", "m042", "attributes", "quadrant", "spacing", "offset", "length" };

        [Theory]
        [InlineData(1, 1, 0, "create", "standard")]
        [InlineData(1, 1, 1, "create standard", "standard")]
        [InlineData(1, 1, 2, "create standard attributes offset length", "standard")]
        [InlineData(1, 1, 4, "create attributes offset length", "standard")]
        [InlineData(1, 1, 6, "create m038 quadrant spacing offset", "m038")]
        [InlineData(1, 1, 7, "create m042 quadrant offset", "m042")]
        [InlineData(1, 0, 6, "", "m038")]
        [InlineData(2, 1, 6, "create m038 quadrant spacing offset", "m038")]
        [InlineData(3, 1, 7, "create m042 quadrant offset", "m042")]
        [InlineData(4, 1, 2, "create standard attributes offset length", "standard")]
        [InlineData(5, 1, 6, "create m038 quadrant spacing offset", "m038")]
        public void EachDimensionPanelsOptionEnablesAndShowsItsControls(int panel, int applyTo, int option, string enabled, string shown)
        {
            MainForm form = Ui.NewForm();
            form.Show();
            Scene.SetControl(form, "ComboBox95", 1);
            // The create option is set while ComboBox95 is 1, and ComboBox95 is changed to the
            // row's value only afterwards. The row with applyTo 0 and option 6 therefore expects
            // every role disabled while the m038 combo is still the one shown.
            Scene.SetControl(form, Panels[panel][0], option);
            Scene.SetControl(form, "ComboBox95", applyTo);

            // All nine roles are checked: a role must be enabled exactly when the row lists it.
            // With option 1, only create and standard are enabled.
            for (int r = 0; r < Roles.Length; r++)
                Assert.True(Names(enabled).Contains(Roles[r]) == Enabled(form, Panels[panel][r]), Roles[r]);
            // Roles 1 to 3 are the standard, m038 and m042 combos, and the row names the one of
            // them that is shown.
            for (int r = 1; r < 4; r++)
                Assert.True(Names(shown).Contains(Roles[r]) == Shown(form, Panels[panel][r]), Roles[r]);
            form.Close();
        }

        [Theory]
        [InlineData("TextBox1", ' ', false)]
        [InlineData("TextBox1", '\b', false)]
        [InlineData("TextBox1", '.', true)]
        [InlineData("TextBox2", '.', false)]
        [InlineData("TextBox2", ' ', true)]
        [InlineData("TextBox33", '5', false)]
        [InlineData("TextBox33", '.', true)]
        public void TheKeyFiltersLetOnlyTheirKeysThrough(string textBox, char key, bool refused)
        {
            MainForm form = Ui.NewForm();

            // The form is never shown, because Refused only runs the KeyPress handlers and does
            // not depend on visibility.
            Assert.Equal(refused, Refused(form, textBox, key));
            form.Dispose();
        }

        // Job 4: saved settings, on every page.
        [Fact]
        public void SavedSettingsLoadBackAndThePanelFileCombosFollowTheirBoxes()
        {
            MainForm form = Ui.NewForm(() => Files("standard.dim", "a.dim", "a.note"));
            form.Show();
            SaveLoad saveLoad = Ui.Get<SaveLoad>(form, "saveLoad");
            // Pairs of control name and value: an int value is a selected index, and any other
            // value is the control's text, as the checks below read them.
            var saved = new object[]
            {
                "TextBox1", "11 12", "ComboBox3", "xsteel", "ComboBox4", "5", "ImageListComboBox4", 2,
                "ComboBox60", "xsteel", "ComboBox59", "7", "ComboBox83", 1, "TextBox31", "40",
                "ComboBox73", 1, "TextBox27", "3", "ComboBox72", "a", "ImageListComboBox44", 2,
                "ComboBox95", 1, "ComboBox99", 2, "TextBox39", "250"
            };
            for (int i = 0; i < saved.Length; i += 2) Scene.SetControl(form, (string)saved[i], saved[i + 1]);
            // Choose is used because the box follows a committed choice; the checks on TextBox59
            // and ComboBox96 show that index 1 is the file "a".
            Choose(form, "ComboBox96", 1);
            Assert.Equal("a", Ui.Get<TextBox>(form, "TextBox59").Text);
            saveLoad.Save("mine");

            for (int i = 0; i < saved.Length; i += 2)
            {
                Control c = Ui.Get<Control>(form, (string)saved[i]);
                // Combos saved by index go back to 0 and combos saved by text lose their
                // selection; every other control is emptied. This way a value can pass the check
                // only when Load restores it.
                if (c is ComboBox) ((ComboBox)c).SelectedIndex = saved[i + 1] is int ? 0 : -1;
                else c.Text = "";
            }
            // The choice goes back to index 0 so that the "a" checked after loading can only come
            // from the loaded box value.
            Choose(form, "ComboBox96", 0);
            saveLoad.Load("mine");

            for (int i = 0; i < saved.Length; i += 2)
            {
                Control c = Ui.Get<Control>(form, (string)saved[i]);
                // Both sides are compared as strings: an index through its ToString, a text as it
                // stands.
                Assert.Equal(saved[i + 1].ToString(), saved[i + 1] is int ? ((ComboBox)c).SelectedIndex.ToString() : c.Text);
            }
            Assert.Equal("a", Ui.Get<ComboBox>(form, "ComboBox96").Text);
            form.Close();
        }

        [Theory]
        [InlineData("ComboBox97", "TextBox56")]
        [InlineData("ComboBox98", "TextBox57")]
        [InlineData("ComboBox100", "TextBox58")]
        [InlineData("ComboBox117", "TextBox75")]
        public void ChoosingAFileInAPanelComboWritesItsOwnBox(string combo, string box)
        {
            MainForm form = Ui.NewForm(() => Files("standard.dim", "a.dim",
                "a.RebarGroupMarking.RebarGroupMarkingForm.xml", "a.RebarGroupDimensionPlugin.RebarGroupDimensionPluginForm.xml"));

            // The index is looked up by name, so the test does not depend on the order in which
            // the files are listed.
            Choose(form, combo, Ui.Get<ComboBox>(form, combo).Items.IndexOf("a"));

            Assert.Equal("a", Ui.Get<TextBox>(form, box).Text);
            form.Dispose();
        }

        // Settings saved while no file was chosen, loaded after the user chose one: the combo falls back to
        // "standard", or to nothing when there is no "standard" file.
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void LoadedSettingsNamingNoListedFileFallBackToStandardOrNothing(bool standardExists)
        {
            MainForm form = Ui.NewForm(() => Files(standardExists ? new[] { "a.dim", "standard.dim" } : new[] { "a.dim" }));
            form.Show();
            SaveLoad saveLoad = Ui.Get<SaveLoad>(form, "saveLoad");
            // Saved before any file is chosen; the choice of "a" that follows is what the load has
            // to replace.
            saveLoad.Save("before");
            ComboBox combo = Ui.Get<ComboBox>(form, "ComboBox97");
            Choose(form, "ComboBox97", combo.Items.IndexOf("a"));

            saveLoad.Load("before");

            if (standardExists) Assert.Equal("standard", combo.Text);
            else Assert.NotEqual("a", combo.Text);
            form.Close();
        }

        // Job 5: the mark content editor, and what the run passes on.
        [Fact]
        public void TheMarkContentEditorBuildsTheContentTheRunPassesOn()
        {
            MainForm form = Ui.NewForm(() => File.WriteAllText(Path.Combine(StandInHost.Options["XS_SYMBOLS_FOLDER"], "rebar.sym"), ""));
            form.Show();
            Scene.Build();
            Control start = Ui.Get<Control>(form, "DoubleListBox1");
            // Called for its side effect only: it opens the tab pages holding the editor, and the
            // result is ignored.
            Shown(form, "DoubleListBox1");
            Ui.Answer = dialog =>
            {
                if (dialog is SymbolDialog)
                {
                    Ui.Get<ComboBox>(dialog, "cbLibrary").SelectedItem = "xsteel";
                    Ui.Get<ComboBox>(dialog, "cbSymbol").SelectedIndex = 5;
                }
                else if (dialog is pelnovel.UserDefinedDialog)
                    Ui.Get<TextBox>(dialog, "tbText").Text = "MY_UDA";
                else return false;
                Ui.Get<Button>(dialog, "btnOK").PerformClick();
                return true;
            };

            Add(start, 4);                    // Length
            Add(start, 5);                    // Number
            Add(start, 16);                   // Symbol, through SymbolDialog
            Add(start, 14);                   // User defined attribute, through UserDefinedDialog
            // After the four adds the list is Length, Number, xsteel.5, MY_UDA; the moves and the
            // removal below leave Length, MY_UDA, xsteel.5.
            Mark(start).SelectedIndex = 0;
            Ui.Get<Button>(start, "btnUp").PerformClick();      // "Move down": Number, Length, ...
            Mark(start).SelectedIndex = 3;
            Ui.Get<Button>(start, "btnDown").PerformClick();    // "Move up": ..., MY_UDA, xsteel.5
            Mark(start).SelectedIndex = 0;
            Ui.Get<Button>(start, "btnRemove").PerformClick();  // Number
            Control end = Ui.Get<Control>(form, "DoubleListBox2");
            Shown(form, "DoubleListBox2");
            Add(end, 0);                      // Name
            Scene.Press(form, "Button1");

            Assert.Equal(new object[] { "Length", "MY_UDA", "xsteel.5" }, Mark(start).Items.Cast<object>());
            // Elements are joined by '#', each starting with its own code. Those codes are not
            // always the available index: the element added from 14 is written as 15, and the one
            // added from 16 as 17.
            Assert.Equal("4.0.0.0.0#15.MY_UDA#17.xsteel.5", Read(form, "configuration.RebarAttributes.StartParameters.Prefix"));
            // The end list holds only Name, added from index 0, and it is written with no option
            // fields.
            Assert.Equal("0", Read(form, "configuration.RebarAttributes.EndParameters.Prefix"));
            form.Close();
        }

        // The options of an element: shown for its kind, and written into its place in the content.
        [Theory]
        [InlineData(4, "cb_decimal_1", 2, "4.2.0.0.0")]
        [InlineData(4, "cb_decimal_2", 3, "4.0.3.0.0")]
        [InlineData(4, "cb_cc_2", 1, "4.0.0.0.1")]
        [InlineData(8, "cb_cc_1", 3, "9.0.0.3.0")]
        [InlineData(17, "cb_datum_2", 1, "18.0.0.0.1")]
        [InlineData(5, "cb_start", 2, "5.2")]
        public void AnElementsOptionIsShownAndWrittenIntoItsPlace(int available, string option, int value, string content)
        {
            MainForm form = Ui.NewForm();
            form.Show();
            Control start = Ui.Get<Control>(form, "DoubleListBox1");
            Shown(form, "DoubleListBox1");
            // Element 0 goes in first and the tested element is selected at index 1, so the
            // expected content is "0#" followed by the row's text. For example, cb_decimal_1 at 2
            // turns the Length element into 4.2.0.0.0.
            Add(start, 0);
            Add(start, available);
            Mark(start).SelectedIndex = 1;

            // Shown is passed the editor control rather than the form, which is why it takes any
            // owner.
            Assert.True(Shown(start, option));
            Ui.Get<ComboBox>(start, option).SelectedIndex = value;

            Assert.Equal("0#" + content, ((DoubleListBox)start).SelectedItems);
            form.Close();
        }

        [Theory]
        [InlineData("MY_UDA", "btnCancel")]
        [InlineData("", "btnOK")]
        public void ACancelledOrEmptyUserDefinedElementIsNotAdded(string text, string button)
        {
            MainForm form = Ui.NewForm();
            form.Show();
            Control start = Ui.Get<Control>(form, "DoubleListBox1");
            Shown(form, "DoubleListBox1");
            Ui.Answer = dialog =>
            {
                if (!(dialog is pelnovel.UserDefinedDialog)) return false;
                Ui.Get<TextBox>(dialog, "tbText").Text = text;
                Ui.Get<Button>(dialog, button).PerformClick();
                return true;
            };

            Add(start, 15);                   // Template

            // With Cancel and a text, or with OK and an empty text, the mark list and the content
            // both stay empty.
            Assert.Empty(Mark(start).Items);
            Assert.Equal("", ((DoubleListBox)start).SelectedItems);
            form.Close();
        }

        // Job 6: exit, in a child process (Application.Exit ends the message loops of its whole thread).
        [Theory]
        [InlineData("button")]
        [InlineData("host")]
        public void ExitClosesTheWindowAndUnregistersTheHostEvents(string how)
        {
            int exitCode;
            // The arguments become "exit button" or "exit host". Exit code 0 rules out the child's
            // 20-second timeout, which exits with 2.
            string output = Ui.RunChild("exit " + how, out exitCode);

            Assert.Contains("WINDOW CLOSED, HOST EVENTS REGISTERED: 0", output);
            Assert.Equal(0, exitCode);
        }

        // --- helpers: what the user does and sees ---

        static string[] Names(string list)
        {
            // RemoveEmptyEntries turns an empty column into an empty array, so it checks no
            // control.
            return list.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        }

        static bool Enabled(MainForm form, string control)
        {
            return Ui.Get<Control>(form, control).Enabled;
        }

        // The user opens the tab pages the control is on, and looks.
        static bool Shown(object owner, string control)
        {
            Control c = Ui.Get<Control>(owner, control);
            // Each TabPage above the control is selected in its TabControl, so nested tabs open
            // too; a control on an unselected page would report Visible false.
            for (Control p = c.Parent; p != null; p = p.Parent)
                if (p is TabPage) ((TabControl)p.Parent).SelectedTab = (TabPage)p;
            return c.Visible;
        }

        static bool Refused(MainForm form, string textBox, char key)
        {
            var e = new KeyPressEventArgs(key);
            // The same event args object is passed to the protected OnKeyPress, so Handled can be
            // read back after the handlers have run.
            typeof(Control).GetMethod("OnKeyPress", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Ui.Get<TextBox>(form, textBox), new object[] { e });
            return e.Handled;
        }

        // The user picks an item of a drop-down list (SelectionChangeCommitted follows a user's choice only).
        static void Choose(MainForm form, string combo, int index)
        {
            ComboBox c = Ui.Get<ComboBox>(form, combo);
            c.SelectedIndex = index;
            // Setting SelectedIndex in code does not raise SelectionChangeCommitted, so the
            // protected raiser is invoked after it.
            typeof(ComboBox).GetMethod("OnSelectionChangeCommitted", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(c, new object[] { EventArgs.Empty });
        }

        static void Files(params string[] names)
        {
            foreach (string name in names)
                File.WriteAllText(Path.Combine(StandInHost.ModelPath, "modeling", "macros", name), "");
        }

        // A member of the program's internal types, along a dotted path.
        static object Read(object owner, string path)
        {
            foreach (string name in path.Split('.'))
            {
                const BindingFlags any = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance;
                // Each path segment is tried as a field first and then as a property, on the
                // runtime type of the value reached so far. For
                // "configuration.RebarAttributes.StartParameters.Prefix", the first step reads the
                // form's configuration member.
                FieldInfo field = owner.GetType().GetField(name, any);
                owner = field != null ? field.GetValue(owner) : owner.GetType().GetProperty(name, any).GetValue(owner, null);
            }
            return owner;
        }

        static ListBox Mark(Control editor)
        {
            return Ui.Get<ListBox>(editor, "lb_Mark_elements");
        }

        static void Add(Control editor, int available)
        {
            // Adding selects the element by its index in the available list and clicks Add, as a
            // user would.
            Ui.Get<ListBox>(editor, "lb_Available_elements").SelectedIndex = available;
            Ui.Get<Button>(editor, "btnAdd").PerformClick();
        }
    }
}
