/*
 * Fills the form's combo boxes with file names, index numbers, rotation labels and symbol library
 * names, and copies dialog values into the shared noteDrawer and configuration objects.
 * LoadComboItems is the entry point for the lists: it fills the index, rotation and library
 * combos, stops with an error message if no symbol library is found, and only then calls
 * PopulateLists and PopulateSortedLists. SaveNoteSettings and SaveDimensionSettings read the
 * controls, show a message and return false when input fails their checks, and otherwise return
 * true. SetDefaultValue walks the whole control tree and resets every attribute-bound control by
 * its attribute type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Tekla.Structures.Dialog;
using Tekla.Structures.Drawing;
using pelnovel;

namespace CS_Draw_Rebar_Symbols_DR002
{
    /// <summary>
    /// Main form of the appllication.
    /// </summary>
    public partial class MainForm : ApplicationFormBase
    {
        #region Methods
        /// <summary>
        /// Fills the dimension-file combos with sorted file names of one extension, and the marking
        /// and plugin combos with BuildItemList results. The dimension-file combos are appended to
        /// without clearing, while the other two groups are cleared first and so are replaced on
        /// each call.
        /// </summary>
        private void PopulateSortedLists()
        {
            List<string> dimensionFiles = RebarSymbolsDrawer.FindFilesByExtension(StringTable.GetString(33372));
            dimensionFiles.Sort();

            // The loop body runs at most once; break serves as an early exit. Sorted
            // {"a","D","z"}, with D the default name, becomes {"D","a","z"}. If D is absent the
            // order stays sorted, and an empty list becomes {""} so the combos still get one
            // entry.
            for (; ; )//Move the default item to the top
            {
                if (dimensionFiles.Remove(StringTable.GetString(33147)))
                {
                    dimensionFiles.Insert(0, StringTable.GetString(33147));
                    break;
                }
                if (dimensionFiles.Count == 0) { dimensionFiles.Add(String.Empty); }
                break;
            }

            string[] dimensionFileArray = dimensionFiles.ToArray();
            ComboBox97.Items.AddRange(dimensionFileArray); ComboBox96.Items.AddRange(dimensionFileArray); ComboBox103.Items.AddRange(dimensionFileArray);
            ComboBox102.Items.AddRange(dimensionFileArray); ComboBox108.Items.AddRange(dimensionFileArray); ComboBox107.Items.AddRange(dimensionFileArray);
            ComboBox113.Items.AddRange(dimensionFileArray); ComboBox112.Items.AddRange(dimensionFileArray);
            ComboBox118.Items.AddRange(dimensionFileArray); ComboBox117.Items.AddRange(dimensionFileArray);

            // One array is shared by all five marking combos, so they offer identical choices.
            string[] markingFileArray = BuildItemList(StringTable.GetString(33369), StringTable.GetString(33326));
            ComboBox98.Items.Clear(); ComboBox98.Items.AddRange(markingFileArray);
            ComboBox104.Items.Clear(); ComboBox104.Items.AddRange(markingFileArray);
            ComboBox109.Items.Clear(); ComboBox109.Items.AddRange(markingFileArray);
            ComboBox114.Items.Clear(); ComboBox114.Items.AddRange(markingFileArray);
            ComboBox119.Items.Clear(); ComboBox119.Items.AddRange(markingFileArray);

            string[] dimensionPluginFileArray = BuildItemList(StringTable.GetString(33783), StringTable.GetString(33716));
            ComboBox100.Items.Clear(); ComboBox100.Items.AddRange(dimensionPluginFileArray);
            ComboBox101.Items.Clear(); ComboBox101.Items.AddRange(dimensionPluginFileArray);
            ComboBox106.Items.Clear(); ComboBox106.Items.AddRange(dimensionPluginFileArray);
            ComboBox111.Items.Clear(); ComboBox111.Items.AddRange(dimensionPluginFileArray);
            ComboBox116.Items.Clear(); ComboBox116.Items.AddRange(dimensionPluginFileArray);
        }//PopulateSortedLists()

        /// <summary>
        /// Builds the bar and mesh file lists shown in twelve combos each. Each list is sorted, the
        /// default name is moved to the front if present, and then a blank entry is put before
        /// everything.
        /// </summary>
        private void PopulateLists()
        {
            List<string> barFiles = RebarSymbolsDrawer.FindFilesByExtension(StringTable.GetString(33677));
            List<string> meshFiles = RebarSymbolsDrawer.FindFilesByExtension(StringTable.GetString(33675));
            barFiles.Sort();
            meshFiles.Sort();

            if (barFiles.Remove(StringTable.GetString(33147)))//Move the default item to the top
            {
                barFiles.Insert(0, StringTable.GetString(33147));
            }
            if (meshFiles.Remove(StringTable.GetString(33147)))
            {
                meshFiles.Insert(0, StringTable.GetString(33147));
            }
            // This insert must come after the default move so the blank stays first. Example:
            // sorted {"a","D"} becomes {"D","a"}, then {"","D","a"}, so index 0 is blank and index
            // 1 is the default.
            barFiles.Insert(0, string.Empty);
            meshFiles.Insert(0, string.Empty);

            string[] barFileArray = barFiles.ToArray();
            string[] meshFileArray = meshFiles.ToArray();

            ComboBox6.Items.AddRange(barFileArray); ComboBox19.Items.AddRange(barFileArray); ComboBox14.Items.AddRange(barFileArray); ComboBox9.Items.AddRange(barFileArray);
            ComboBox57.Items.AddRange(barFileArray); ComboBox52.Items.AddRange(barFileArray); ComboBox47.Items.AddRange(barFileArray); ComboBox42.Items.AddRange(barFileArray);
            ComboBox37.Items.AddRange(barFileArray); ComboBox32.Items.AddRange(barFileArray); ComboBox27.Items.AddRange(barFileArray); ComboBox22.Items.AddRange(barFileArray);

            ComboBox5.Items.AddRange(meshFileArray); ComboBox18.Items.AddRange(meshFileArray); ComboBox13.Items.AddRange(meshFileArray); ComboBox8.Items.AddRange(meshFileArray);
            ComboBox56.Items.AddRange(meshFileArray); ComboBox51.Items.AddRange(meshFileArray); ComboBox46.Items.AddRange(meshFileArray); ComboBox41.Items.AddRange(meshFileArray);
            ComboBox36.Items.AddRange(meshFileArray); ComboBox31.Items.AddRange(meshFileArray); ComboBox26.Items.AddRange(meshFileArray); ComboBox21.Items.AddRange(meshFileArray);
        }//PopulateLists()

        /// <summary>
        /// Returns false when no symbol library is found. In that case the index and rotation
        /// combos are already filled, but the library combos and the file lists from PopulateLists
        /// and PopulateSortedLists are not.
        /// </summary>
        private bool LoadComboItems()
        {
            // The items are the boxed integers 0 to 255, so a combo's item index equals its
            // displayed value.
            object[] items = new object[256];
            for (int i = 0; i < items.Length; i++) { items[i] = i; }

            ComboBox4.Items.AddRange(items); ComboBox74.Items.AddRange(items); ComboBox16.Items.AddRange(items); ComboBox11.Items.AddRange(items);
            ComboBox59.Items.AddRange(items); ComboBox54.Items.AddRange(items); ComboBox49.Items.AddRange(items); ComboBox44.Items.AddRange(items);
            ComboBox39.Items.AddRange(items); ComboBox34.Items.AddRange(items); ComboBox29.Items.AddRange(items); ComboBox24.Items.AddRange(items);

            // Only the first four entries of angles are used. Each label is the angle text
            // followed by the same string-table suffix, and the label order follows angles[0] to
            // angles[3].
            string[] rotations = new string[] { angles[0].ToString() + StringTable.GetString(33650), angles[1].ToString() + StringTable.GetString(33650), angles[2].ToString() + StringTable.GetString(33650), angles[3].ToString() + StringTable.GetString(33650) };
            ComboBox7.Items.AddRange(rotations); ComboBox20.Items.AddRange(rotations); ComboBox15.Items.AddRange(rotations); ComboBox10.Items.AddRange(rotations);
            ComboBox58.Items.AddRange(rotations); ComboBox53.Items.AddRange(rotations); ComboBox48.Items.AddRange(rotations); ComboBox43.Items.AddRange(rotations);
            ComboBox38.Items.AddRange(rotations); ComboBox33.Items.AddRange(rotations); ComboBox28.Items.AddRange(rotations); ComboBox23.Items.AddRange(rotations);

            StringList symbolLibraries = SymbolLibrary.GetSymbolLibraries(true);
            if (symbolLibraries == null || symbolLibraries.Count < 1)
            {
                ShowMessageBox(GetText(StringTable.GetString(33661)), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            // The same name array is added to all twelve library combos, so their item indexes
            // line up with one another.
            string[] libraryNames = symbolLibraries.ToArray();
            ComboBox3.Items.AddRange(libraryNames); ComboBox75.Items.AddRange(libraryNames); ComboBox17.Items.AddRange(libraryNames); ComboBox12.Items.AddRange(libraryNames);
            ComboBox60.Items.AddRange(libraryNames); ComboBox55.Items.AddRange(libraryNames); ComboBox50.Items.AddRange(libraryNames); ComboBox45.Items.AddRange(libraryNames);
            ComboBox40.Items.AddRange(libraryNames); ComboBox35.Items.AddRange(libraryNames); ComboBox30.Items.AddRange(libraryNames); ComboBox25.Items.AddRange(libraryNames);

            PopulateLists();
            PopulateSortedLists();

            return true;
        }//LoadComboItems()

        /// <summary>
        /// Set default values 
        /// </summary>
        public static void SetDefaultValue(Control parent, MainForm form)
        {
            // Recurses depth-first into every child, whether or not it is attribute-bound, so
            // controls nested inside panels or tabs are reset too.
            foreach (Control child in parent.Controls)
            {
                string name = form.structuresExtender.GetAttributeName(child);
                // Breakable block: a null or empty attribute name skips the reset. Four type names
                // are matched, giving 0, 0.0, an empty string and 0.0; any other type leaves the
                // control unchanged.
                for (; ; )
                {
                    if (name == null) { break; }
                    if (name != string.Empty)
                    {
                        string type = form.structuresExtender.GetAttributeTypeName(child);
                        if (type == StringTable.GetString(33605)) { form.SetAttributeValue(child, 0); break; }
                        if (type == StringTable.GetString(33613)) { form.SetAttributeValue(child, 0.0); break; }
                        if (type == StringTable.GetString(33588)) { form.SetAttributeValue(child, String.Empty); break; }
                        if (type == StringTable.GetString(33587)) { form.SetAttributeValue(child, 0.0); break; }
                    }
                    break;
                }

                SetDefaultValue(child, form);
            }
        }//SetDefaultValue(Control parent, MainForm form)

        /// <summary>
        /// Passes the text to the localization object and returns its translation.
        /// </summary>
        public string GetText(string text)
        {
            return localization.GetText(text);
        }

        public void ShowMessageBox(string text, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            // The form is the owner and its own caption is the box title, so every message shows
            // the dialog's name.
            MessageBox.Show(this, text, Text, buttons, icon);
        }//ShowMessageBox(string text, MessageBoxButtons buttons, MessageBoxIcon icon)

        /// <summary>
        /// Maps the control's integer attribute to a quadrant: 1 gives second, 2 third and 3
        /// fourth. Any other value, 0 or out of range such as 7, falls through to FirstQuadrant.
        /// </summary>
        private DimensionLineCreator.DimensionQuadrant ReadPlacement(ComboBox cb)
        {
            int n = GetAttributeValue<int>(cb);
            for (; ; )
            {
                if (n == 1) { return DimensionLineCreator.DimensionQuadrant.SecondQuadrant; }
                if (n == 2) { return DimensionLineCreator.DimensionQuadrant.ThirdQuadrant; }
                if (n == 3) { return DimensionLineCreator.DimensionQuadrant.FourthQuadrant; }
                break;
            }
            return DimensionLineCreator.DimensionQuadrant.FirstQuadrant;
        }//ReadPlacement(ComboBox cb)
        #endregion

        private bool SaveNoteSettings()
        {
            // DeleteNotes is true only when the combo's attribute equals 0.
            noteDrawer.DeleteNotes = GetAttributeValue<int>(ComboBox64) == 0;

            // The cast from SelectedIndex always succeeds, so Enum.IsDefined does the real check.
            // An unselected combo gives -1, which is not defined, and maps to NOTHING.
            if (Enum.IsDefined(typeof(RebarSymbolBase.ApplyToObjectsOptions), (RebarSymbolBase.ApplyToObjectsOptions)ComboBox73.SelectedIndex))
            { noteDrawer.ApplyOptions = (RebarSymbolBase.ApplyToObjectsOptions)ComboBox73.SelectedIndex; }
            else { noteDrawer.ApplyOptions = RebarSymbolBase.ApplyToObjectsOptions.NOTHING; }

            // With NOTHING, the method returns before the position pairs and note slots are read,
            // so they keep their earlier values.
            if (noteDrawer.ApplyOptions == RebarSymbolBase.ApplyToObjectsOptions.NOTHING) { return true; }

            // The non-short-circuit | means all four boxes are parsed even after one fails. Pairs
            // from the valid boxes are already appended to PositionPairs when the method returns
            // false. Slot numbers 0 to 3 belong to TextBox27, 26, 25 and 24 in that order.
            if (false
                | !ParseAndAddIndexes(TextBox27.Text, 0, noteDrawer.PositionPairs)
                | !ParseAndAddIndexes(TextBox26.Text, 1, noteDrawer.PositionPairs)
                | !ParseAndAddIndexes(TextBox25.Text, 2, noteDrawer.PositionPairs)
                | !ParseAndAddIndexes(TextBox24.Text, 3, noteDrawer.PositionPairs))
            {
                ShowMessageBox(GetText(StringTable.GetString(33572)), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return false;
            }

            // First-position combos for slots 0 to 3. An index that is not a defined NotePosition,
            // including -1 for no selection, becomes NOTHING.
            int[] tmp = new int[4] {
                ImageListComboBox44.SelectedIndex, 
                ImageListComboBox42.SelectedIndex, 
                ImageListComboBox40.SelectedIndex, 
                ImageListComboBox38.SelectedIndex 
            };
            for (int i = 0; i < tmp.Length; i++)
            {
                if (Enum.IsDefined(typeof(RebarNoteDrawer.NotePosition), (RebarNoteDrawer.NotePosition)tmp[i]))
                { noteDrawer.NoteSlots[i].FirstPosition = (RebarNoteDrawer.NotePosition)tmp[i]; }
                else { noteDrawer.NoteSlots[i].FirstPosition = RebarNoteDrawer.NotePosition.NOTHING; }
            }
            // Same mapping for the second position of each slot, read from a second set of four
            // combos.
            tmp = new int[4] {
                ImageListComboBox43.SelectedIndex, 
                ImageListComboBox41.SelectedIndex, 
                ImageListComboBox39.SelectedIndex, 
                ImageListComboBox37.SelectedIndex 
            };
            for (int i = 0; i < tmp.Length; i++)
            {
                if (Enum.IsDefined(typeof(RebarNoteDrawer.NotePosition), (RebarNoteDrawer.NotePosition)tmp[i]))
                { noteDrawer.NoteSlots[i].SecondPosition = (RebarNoteDrawer.NotePosition)tmp[i]; }
                else { noteDrawer.NoteSlots[i].SecondPosition = RebarNoteDrawer.NotePosition.NOTHING; }
            }

            // Text is read instead of SelectedIndex, so a value typed into the combo is kept even
            // if it is not one of the list items.
            noteDrawer.NoteSlots[0].FirstText = ComboBox72.Text;
            noteDrawer.NoteSlots[1].FirstText = ComboBox70.Text;
            noteDrawer.NoteSlots[2].FirstText = ComboBox68.Text;
            noteDrawer.NoteSlots[3].FirstText = ComboBox66.Text;

            noteDrawer.NoteSlots[0].SecondText = ComboBox71.Text;
            noteDrawer.NoteSlots[1].SecondText = ComboBox69.Text;
            noteDrawer.NoteSlots[2].SecondText = ComboBox67.Text;
            noteDrawer.NoteSlots[3].SecondText = ComboBox65.Text;

            return true;
        }//SaveNoteSettings()

        /// <summary>
        /// Appends one PositionPair per integer in text, all sharing slot index i, and returns
        /// false without adding anything when IsDigitsOrSpaces rejects the text. Example: if
        /// ParseIntegerList yields 3 and 5 for "3 5" with i = 2, the pairs (3,2) and (5,2) are
        /// added.
        /// </summary>
        private bool ParseAndAddIndexes(string text, int i, List<RebarSymbolBase.PositionPair> list)
        {
            if (IsDigitsOrSpaces(text))
            {
                foreach (int n in ParseIntegerList(text))
                {
                    list.Add(new RebarSymbolBase.PositionPair(n, i));
                }
                return true;
            }
            return false;
        }

        private bool SaveDimensionSettings()
        {
            List<int> l1 = new List<int>();
            List<int> l2 = new List<int>();
            List<int> l3 = new List<int>();
            List<int> l4 = new List<int>();
            List<int> l5 = new List<int>();

            string d_1 = GetAttributeValue<string>(TextBox42);
            string d_2 = GetAttributeValue<string>(TextBox45);
            string d_3 = GetAttributeValue<string>(TextBox48);
            Input.ParseIntList(d_1, ref l2);
            Input.ParseIntList(d_2, ref l3);
            Input.ParseIntList(d_3, ref l4);
            Input.ParseIntList(GetAttributeValue<string>(TextBox37), ref l5);

            // Duplicates inside each list are removed before overlaps between lists are removed.
            l2 = l2.Distinct().ToList();
            l3 = l3.Distinct().ToList();
            l4 = l4.Distinct().ToList();
            l5 = l5.Distinct().ToList();

            //Unique Ids
            l3 = l3.Except(l2).ToList();
            // Each index is kept only in the first list that holds it, in the order l2, l3, l4,
            // l5. Example: l2={1,2}, l3={2,3}, l4={3,4}, l5={1,5} become {1,2}, {3}, {4}, {5}, and
            // l1 is {1,2,3,4,5}.
            l4 = l4.Except(l3).Except(l2).ToList();
            l5 = l5.Except(l4).Except(l3).Except(l2).ToList();

            l1.AddRange(l2);
            l1.AddRange(l3);
            l1.AddRange(l4);
            l1.AddRange(l5);

            configuration.DimensionLines[0].VisiblePositions = new DimensionLineCreator.VisibleRebarIndexList(l1, false);
            configuration.DimensionLines[1].VisiblePositions = new DimensionLineCreator.VisibleRebarIndexList(l2, true);
            configuration.DimensionLines[2].VisiblePositions = new DimensionLineCreator.VisibleRebarIndexList(l3, true);
            configuration.DimensionLines[3].VisiblePositions = new DimensionLineCreator.VisibleRebarIndexList(l4, true);
            configuration.DimensionLines[4].VisiblePositions = new DimensionLineCreator.VisibleRebarIndexList(l5, true);

            // One combo sets ApplyOptions for all five lines at once. An undefined value sets
            // every line to NOTHING.
            if (Enum.IsDefined(typeof(RebarSymbolBase.ApplyToObjectsOptions), (RebarSymbolBase.ApplyToObjectsOptions)GetAttributeValue<int>(ComboBox95)))
            {
                RebarSymbolBase.ApplyToObjectsOptions t = (RebarSymbolBase.ApplyToObjectsOptions)GetAttributeValue<int>(ComboBox95);
                configuration.DimensionLines[0].ApplyOptions = t;
                configuration.DimensionLines[1].ApplyOptions = t;
                configuration.DimensionLines[2].ApplyOptions = t;
                configuration.DimensionLines[3].ApplyOptions = t;
                configuration.DimensionLines[4].ApplyOptions = t;
            }
            else
            {
                configuration.DimensionLines[0].ApplyOptions = RebarSymbolBase.ApplyToObjectsOptions.NOTHING;
                configuration.DimensionLines[1].ApplyOptions = RebarSymbolBase.ApplyToObjectsOptions.NOTHING;
                configuration.DimensionLines[2].ApplyOptions = RebarSymbolBase.ApplyToObjectsOptions.NOTHING;
                configuration.DimensionLines[3].ApplyOptions = RebarSymbolBase.ApplyToObjectsOptions.NOTHING;
                configuration.DimensionLines[4].ApplyOptions = RebarSymbolBase.ApplyToObjectsOptions.NOTHING;
            }

            configuration.DimensionLines[0].Quadrant = ReadPlacement(ComboBox125);
            configuration.DimensionLines[1].Quadrant = ReadPlacement(ComboBox121);
            configuration.DimensionLines[2].Quadrant = ReadPlacement(ComboBox122);
            configuration.DimensionLines[3].Quadrant = ReadPlacement(ComboBox123);
            configuration.DimensionLines[4].Quadrant = ReadPlacement(ComboBox124);

            // Spacing values are copied as read, with no range check here, unlike the offset and
            // minimum length below.
            configuration.DimensionLines[0].SpacingPercent = GetAttributeValue<double>(TextBox55);
            configuration.DimensionLines[1].SpacingPercent = GetAttributeValue<double>(TextBox51);
            configuration.DimensionLines[2].SpacingPercent = GetAttributeValue<double>(TextBox52);
            configuration.DimensionLines[3].SpacingPercent = GetAttributeValue<double>(TextBox53);
            configuration.DimensionLines[4].SpacingPercent = GetAttributeValue<double>(TextBox54);

            // i runs from 1 to 5 and fills DimensionLines[i - 1]. Controls are found by a
            // string-table prefix followed by i, searching all nested controls. Controls.Find
            // returns an empty array when no control has that name, and [0] then throws.
            for (int i = 1; i < 6; i++)
            {
                ComboBox cmb = Controls.Find(StringTable.GetString(40176) + i.ToString(), true)[0] as ComboBox;
                // Creation is forced to NO when the line's own value is undefined or when
                // ComboBox95 holds 0, so that one combo turns off creation for every line.
                if (Enum.IsDefined(typeof(DimensionLineCreator.CreateDimensionLinesOptions), (DimensionLineCreator.CreateDimensionLinesOptions)GetAttributeValue<int>(cmb)) 
                    && GetAttributeValue<int>(ComboBox95) != 0)
                { configuration.DimensionLines[i - 1].CreateOption = (DimensionLineCreator.CreateDimensionLinesOptions)GetAttributeValue<int>(cmb); }
                else { configuration.DimensionLines[i - 1].CreateOption = DimensionLineCreator.CreateDimensionLinesOptions.NO; }

                // The first combo gives the default standard-values name. CreateM038 and
                // CreateM042 then overwrite it from their own combos, so the last matching
                // assignment wins.
                cmb = Controls.Find(StringTable.GetString(33044) + i.ToString(), true)[0] as ComboBox;
                configuration.DimensionLines[i - 1].StandardValuesName = cmb.Text;
                if (configuration.DimensionLines[i - 1].CreateOption == DimensionLineCreator.CreateDimensionLinesOptions.CreateM038)
                {
                    cmb = Controls.Find(StringTable.GetString(33050) + i.ToString(), true)[0] as ComboBox;
                    configuration.DimensionLines[i - 1].StandardValuesName = cmb.Text;
                }
                if (configuration.DimensionLines[i - 1].CreateOption == DimensionLineCreator.CreateDimensionLinesOptions.CreateM042)
                {
                    cmb = Controls.Find(StringTable.GetString(33032) + i.ToString(), true)[0] as ComboBox;
                    configuration.DimensionLines[i - 1].StandardValuesName = cmb.Text;
                }

                cmb = Controls.Find(StringTable.GetString(33534) + i.ToString(), true)[0] as ComboBox;
                configuration.DimensionLines[i - 1].DimensionAttributesName = cmb.Text;

                TextBox txb00 = Controls.Find(StringTable.GetString(40186) + i.ToString(), true)[0] as TextBox;
                double x00 = GetAttributeValue<double>(txb00);
                // The Constants.DEF value is replaced by 0.0 and written back to the text box, so
                // the dialog shows the value that is used. The accepted range is -1E6 to 1E6; for
                // example, 2E6 shows an error and stops saving.
                if (Compare.EQ(x00, Constants.DEF)) { x00 = 0.0; SetAttributeValue(txb00, x00); }
                if (x00 < -1E6 || x00 > 1E6) { ShowMessageBox(GetText(StringTable.GetString(40148)), MessageBoxButtons.OK, MessageBoxIcon.Error); return false; }
                configuration.DimensionLines[i - 1].DimensionOffset = x00;

                // Breakable block. The minimum length is read only for options other than NO and
                // ONLY_DISTRIBUTION_LINES; for those two, MinimumDimensionLength keeps its
                // previous value. Accepted values are 0 to 1E6, with DEF treated as 0.0 in the
                // same way as the offset.
                for (; ; ) //Minimum length
                {
                    if (configuration.DimensionLines[i - 1].CreateOption == DimensionLineCreator.CreateDimensionLinesOptions.NO) { break; }
                    if (configuration.DimensionLines[i - 1].CreateOption == DimensionLineCreator.CreateDimensionLinesOptions.ONLY_DISTRIBUTION_LINES) { break; }
                    TextBox txb01 = Controls.Find(StringTable.GetString(40110) + i.ToString(), true)[0] as TextBox;
                    double x01 = GetAttributeValue<double>(txb01);
                    if (Compare.EQ(x01, Constants.DEF)) { x01 = 0.0; SetAttributeValue(txb01, x01); }
                    if (x01 < 0.0 || x01 > 1E6) { ShowMessageBox(GetText(StringTable.GetString(40095)), MessageBoxButtons.OK, MessageBoxIcon.Error); return false; }
                    configuration.DimensionLines[i - 1].MinimumDimensionLength = x01;
                    break;
                }
            }
            // Reached only after all five lines pass both range checks.
            return true;
        }//SaveDimensionSettings()
    }
}
