/*
 * Event handlers and the run path for a Tekla Structures drawing tool that places rebar symbols,
 * marks and notes on drawing parts. Combo-box handlers enable, disable, show or hide related
 * inputs, and the Read...Settings methods copy those inputs into the shared configuration object.
 * RunClickedAction connects, starts a SetPlane scope, builds fresh configuration and noteDrawer
 * objects, reads every settings page and then dispatches on the pressed button.
 * ProcessSelectedParts and ProcessSelectedDrawings fill symbolsDrawer.PartGroups and call
 * DeleteOldObjectsAndDraw, which removes flagged objects before ProcessDrawingObjects draws.
 * Defining TRACE here keeps the System.Diagnostics.Trace calls in this file compiled.
 */
#define TRACE

using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using pelnovel;
using Tsm = Tekla.Structures.Model;
using Tsd = Tekla.Structures.Drawing;
using Tekla.Structures.Dialog;

namespace CS_Draw_Rebar_Symbols_DR002
{
    public partial class MainForm : ApplicationFormBase
    {
        #region Basic Functions

        /// <summary>
        /// Turns the selected index of ImageListComboBox1 into a create option and sets the symbol
        /// controls and the image combo to match it.
        /// </summary>
        private void SymbolCreateOptionsChanged(object sender, EventArgs e)
        {
            // An index of -1 (nothing selected), or any index that is not an enum value, fails
            // IsDefined and leaves every control as it was.
            switch (Enum.IsDefined(typeof(RebarSymbolCreator.SymbolCreateOptionsEnum), (RebarSymbolCreator.SymbolCreateOptionsEnum)ImageListComboBox1.SelectedIndex))
            {
                case false:
                    break;
                default:
                    switch ((RebarSymbolCreator.SymbolCreateOptionsEnum)ImageListComboBox1.SelectedIndex)
                    {
                        // This is the only option that disables the image combo as well; the two
                        // real-shape options and the symbols-only option all keep it enabled.
                        case RebarSymbolCreator.SymbolCreateOptionsEnum.NoSymbols_NoRealShape:
                            SetAllSymbolControlsEnabled(false);
                            SetImageComboEnabled(false);
                            break;

                        case RebarSymbolCreator.SymbolCreateOptionsEnum.OnlySymbols_NoRealShape:
                            SetAllSymbolControlsEnabled(true);
                            SetImageComboEnabled(true);
                            break;

                        case RebarSymbolCreator.SymbolCreateOptionsEnum.NoSymbols_OnlyRealShape:
                            SetAllSymbolControlsEnabled(false);
                            SetImageComboEnabled(true);
                            break;

                        case RebarSymbolCreator.SymbolCreateOptionsEnum.Symbols_RealShape:
                            SetAllSymbolControlsEnabled(true);
                            SetImageComboEnabled(true);
                            break;
                    }
                    break;
            }
        }
        /// <summary>
        /// Switching the display mode to Layer shows TabControl2 in place of Panel1. Because the
        /// panels can differ in size, the form may then be moved back up into the working area.
        /// </summary>
        private void OnDisplayModeChanged(object sender, EventArgs e)
        {
            if (ComboBox2.SelectedIndex == (int)RebarSymbolCreator.SymbolDependsOnEnum.Layer)
            {
                Panel1.Hide();
                TabControl2.Show();
            }
            else
            {
                TabControl2.Hide();
                Panel1.Show();
            }

            Rectangle screen = Screen.FromControl(this).WorkingArea;
            Rectangle form = this.DesktopBounds;

            // check bottom
            int deltaBottom = form.Bottom - screen.Bottom;
            int deltaTop = form.Top - screen.Top;

            // The form is moved only when its bottom is below the working area and its top is
            // below the working area's top. Example with the working area from 0 to 1000 and the
            // form from 300 to 1200: deltaBottom is 200 and deltaTop is 300, so the new top is 100
            // and the bottom lands at 1000.
            if (deltaBottom > 0 && deltaTop > 0) // form reaches below the screen
            {
                // this moves the form into the screen bounds:
                int top_location = (deltaTop - deltaBottom > 0) ? deltaTop - deltaBottom : screen.Y;
                this.SetDesktopLocation(form.X, top_location);
            }
        }
        // Called when the form is closing
        private void OnFormClosing(object sender, FormClosingEventArgs e)
        {
            try
            {
                // Any failure while unregistering is swallowed so that it cannot stop the form
                // from closing.
                modelEvents.UnRegister();
            }
            catch (Exception)
            {
                // No error necessary
            }
        }
        // Called when the form loaded
        private void OnFormLoad(object sender, EventArgs e)
        {
            // Creating the events
            modelEvents = new Tsm.Events();
            // ExitApplication is called when Tekla Structures raises its exit event. Register must
            // follow the subscription for that event to be delivered.
            modelEvents.TeklaStructuresExit += new Tsm.Events.TeklaStructuresExitDelegate(ExitApplication);
            modelEvents.Register();

            // Select every tab page once
            for (int i = this.mainTabs.TabPages.Count - 2; i >= 0; i--)
            {
                // The loop starts at Count - 2, so the last main tab page is never visited. Going
                // from high to low indexes leaves page 0 selected at the end.
                this.mainTabs.SelectedIndex = i;
                if (i == 0)
                {
                    // On the first main tab, every page of TabControl2 is visited in reverse
                    // order, which leaves its first page selected.
                    for (int ii = this.TabControl2.TabPages.Count - 1; ii >= 0; ii--)
                    {
                        this.TabControl2.SelectedIndex = ii;
                    }
                }
                else if (i == 1)
                {
                    // On the second main tab, every page of TabControl3 is visited in the same
                    // way.
                    for (int ii = this.TabControl3.TabPages.Count - 1; ii >= 0; ii--)
                    {
                        this.TabControl3.SelectedIndex = ii;
                    }
                }
            }

            // Give default values to all the fields
            foreach (Control c in this.Controls)
            {
                // Only the form's direct child controls are passed here. The form itself is passed
                // along with each one.
                SetDefaultValue(c, this);
            }
        }
        private void UpdateFirstGroupState(object sender, EventArgs e)
        {
            // Index 1 disables the start-symbol inputs. Any other index, including -1 for no
            // selection, enables them, which matches ReadFirstPageSettings treating only index 0
            // as enabled.
            bool enable = (ComboBox84.SelectedIndex == 1) ? false : true;

            DoubleListBox1.Enabled = enable;
            ComboBox79.Enabled = enable;
            ComboBox80.Enabled = enable;
            ComboBox81.Enabled = enable;
            ImageListComboBox49.Enabled = enable;
            ImageListComboBox48.Enabled = enable;
            TextBox32.Enabled = enable;
            TextBox33.Enabled = enable;
            TextBox31.Enabled = enable;
            ComboBox83.Enabled = enable;
        }
        private void UpdateSecondGroupState(object sender, EventArgs e)
        {
            // Same rule as the first group, applied to the end-symbol inputs that
            // ReadFirstPageSettings copies into EndParameters.
            bool enable = (ComboBox85.SelectedIndex == 1) ? false : true;

            DoubleListBox2.Enabled = enable;
            ComboBox76.Enabled = enable;
            ComboBox78.Enabled = enable;
            ComboBox77.Enabled = enable;
            ImageListComboBox47.Enabled = enable;
            ImageListComboBox46.Enabled = enable;
            TextBox30.Enabled = enable;
            TextBox34.Enabled = enable;
            TextBox29.Enabled = enable;
            ComboBox82.Enabled = enable;
        }
        private void UpdateFirstGroupVisibility(object sender, EventArgs e)
        {
            // ComboBox83 also supplies start.Angle. Index 1 shows TextBox33 (Offsets[1]) and hides
            // TextBox32 (Offsets[0]), so only one of the two offsets can be edited at a time.
            bool enable = (ComboBox83.SelectedIndex == 1) ? true : false;

            TextBox32.Visible = !enable;
            TextBox33.Visible = enable;
        }
        private void UpdateSecondGroupVisibility(object sender, EventArgs e)
        {
            // Same switch for the end symbol: ComboBox82 picks whether TextBox34 (Offsets[1]) or
            // TextBox30 (Offsets[0]) is shown.
            bool enable = (ComboBox82.SelectedIndex == 1) ? true : false;

            TextBox30.Visible = !enable;
            TextBox34.Visible = enable;
        }
        private void UpdateThirdGroupState(object sender, EventArgs e)
        {
            // Index 1 of ComboBox88 disables the layout inputs. ReadSecondPageSettings marks the
            // placer active only at index 0.
            bool enable = (ComboBox88.SelectedIndex == 1) ? false : true;

            ImageListComboBox50.Enabled = enable;
            ComboBox90.Enabled = enable;
            ComboBox91.Enabled = enable;
            TextBox36.Enabled = enable;
            TextBox35.Enabled = enable;
            ComboBox87.Enabled = enable;
            ComboBox89.Enabled = enable;
            ComboBox92.Enabled = enable;
            ComboBox93.Enabled = enable;
            ComboBox94.Enabled = enable;
        }
        private void UpdateThirdGroupVisibility(object sender, EventArgs e)
        {
            // ComboBox87 is also stored as placer.OffsetMode. Index 1 shows TextBox35 (Offsets[1])
            // in place of TextBox36 (Offsets[0]).
            bool enable = (ComboBox87.SelectedIndex == 1) ? true : false;

            TextBox36.Visible = !enable;
            TextBox35.Visible = enable;
        }
        private void ApplyFirstAttribute(object sender, EventArgs e)
        {
            // Expects sender to be a ComboBox that has a selected item.
            ComboBox control = sender as ComboBox;
            // The target text box name is a looked-up prefix, then the last character of the
            // combo's name, then a looked-up suffix. Find searches all nested controls, and [0]
            // requires at least one match. Combos whose names end in the same character write to
            // the same box.
            TextBox textBox = this.Controls.Find(StringTable.GetString(33518) + control.Name[control.Name.Length - 1].ToString() + StringTable.GetString(40421), true)[0] as TextBox;

            SetAttributeValue(textBox, (control.SelectedItem.ToString()));
        }
        private void ApplySecondAttribute(object sender, EventArgs e)
        {
            // Same lookup as ApplyFirstAttribute, but with a different suffix string, so each of
            // the four handlers targets its own family of text boxes.
            ComboBox control = sender as ComboBox;
            TextBox textBox = this.Controls.Find(StringTable.GetString(33518) + control.Name[control.Name.Length - 1].ToString() + StringTable.GetString(40423), true)[0] as TextBox;

            SetAttributeValue(textBox, (control.SelectedItem.ToString()));
        }
        private void ApplyThirdAttribute(object sender, EventArgs e)
        {
            // Same lookup with a third suffix.
            ComboBox control = sender as ComboBox;
            TextBox textBox = this.Controls.Find(StringTable.GetString(33518) + control.Name[control.Name.Length - 1].ToString() + StringTable.GetString(40417), true)[0] as TextBox;

            SetAttributeValue(textBox, (control.SelectedItem.ToString()));
        }
        private void ApplyFourthAttribute(object sender, EventArgs e)
        {
            // Same lookup with a fourth suffix.
            ComboBox control = sender as ComboBox;
            TextBox textBox = this.Controls.Find(StringTable.GetString(33518) + control.Name[control.Name.Length - 1].ToString() + StringTable.GetString(40419), true)[0] as TextBox;

            SetAttributeValue(textBox, (control.SelectedItem.ToString()));
        }
        private void UpdateRebarControlsState(object sender, EventArgs e)
        {
            // ComboBox95 at index 0 turns off every rebar input below. Each of the five row combos
            // (99, 105, 110, 115, 120) then decides by its own index which extra inputs of its row
            // are used.
            bool enable = ComboBox95.SelectedIndex != 0;

            int index1 = ComboBox99.SelectedIndex;
            int index2 = ComboBox105.SelectedIndex;
            int index3 = ComboBox110.SelectedIndex;
            int index4 = ComboBox115.SelectedIndex;
            int index5 = ComboBox120.SelectedIndex;

            // These four text boxes and the five row combos depend only on the master switch.
            TextBox42.Enabled = enable;
            TextBox45.Enabled = enable;
            TextBox48.Enabled = enable;
            TextBox37.Enabled = enable;
            ComboBox99.Enabled = enable;
            ComboBox105.Enabled = enable;
            ComboBox110.Enabled = enable;
            ComboBox115.Enabled = enable;
            ComboBox120.Enabled = enable;

            // Row indexes 2 to 5 enable the row's first option combo. The rows' controls are not
            // numbered in sequence; for example, row two uses ComboBox102, ComboBox121 and
            // TextBox51.
            ComboBox96.Enabled = enable && index1 > 1 && index1 < 6;
            ComboBox102.Enabled = enable && index2 > 1 && index2 < 6;
            ComboBox107.Enabled = enable && index3 > 1 && index3 < 6;
            ComboBox112.Enabled = enable && index4 > 1 && index4 < 6;
            ComboBox117.Enabled = enable && index5 > 1 && index5 < 6;

            // Indexes 6 and 7 enable this second option combo instead. Example: row one at index 6
            // enables ComboBox125 and disables ComboBox96.
            ComboBox125.Enabled = enable && index1 > 5 && index1 < 8;
            ComboBox121.Enabled = enable && index2 > 5 && index2 < 8;
            ComboBox122.Enabled = enable && index3 > 5 && index3 < 8;
            ComboBox123.Enabled = enable && index4 > 5 && index4 < 8;
            ComboBox124.Enabled = enable && index5 > 5 && index5 < 8;

            // Only index 6 enables this text box.
            TextBox55.Enabled = enable && index1 == 6;
            TextBox51.Enabled = enable && index2 == 6;
            TextBox52.Enabled = enable && index3 == 6;
            TextBox53.Enabled = enable && index4 == 6;
            TextBox54.Enabled = enable && index5 == 6;

            // Any index from 2 to 7 enables this text box, covering both option ranges above.
            TextBox39.Enabled = enable && (index1 > 1 && index1 < 8);
            TextBox41.Enabled = enable && (index2 > 1 && index2 < 8);
            TextBox44.Enabled = enable && (index3 > 1 && index3 < 8);
            TextBox47.Enabled = enable && (index4 > 1 && index4 < 8);
            TextBox50.Enabled = enable && (index5 > 1 && index5 < 8);

            // Same 2 to 5 range as the first option combo.
            TextBox38.Enabled = enable && index1 > 1 && index1 < 6;
            TextBox40.Enabled = enable && index2 > 1 && index2 < 6;
            TextBox43.Enabled = enable && index3 > 1 && index3 < 6;
            TextBox46.Enabled = enable && index4 > 1 && index4 < 6;
            TextBox49.Enabled = enable && index5 > 1 && index5 < 6;

            // Visibility ignores the master switch. At index 6 the combo is shown but stays
            // disabled while ComboBox95 is at 0.
            ComboBox98.Enabled = enable && index1 == 6;
            ComboBox98.Visible = index1 == 6;
            ComboBox104.Enabled = enable && index2 == 6;
            ComboBox104.Visible = index2 == 6;
            ComboBox109.Enabled = enable && index3 == 6;
            ComboBox109.Visible = index3 == 6;
            ComboBox114.Enabled = enable && index4 == 6;
            ComboBox114.Visible = index4 == 6;
            ComboBox119.Enabled = enable && index5 == 6;
            ComboBox119.Visible = index5 == 6;

            // Index 7 gets its own combo, shown and enabled only for that value.
            ComboBox100.Enabled = enable && index1 == 7;
            ComboBox100.Visible = index1 == 7;
            ComboBox101.Enabled = enable && index2 == 7;
            ComboBox101.Visible = index2 == 7;
            ComboBox106.Enabled = enable && index3 == 7;
            ComboBox106.Visible = index3 == 7;
            ComboBox111.Enabled = enable && index4 == 7;
            ComboBox111.Visible = index4 == 7;
            ComboBox116.Enabled = enable && index5 == 7;
            ComboBox116.Visible = index5 == 7;

            // Enabled for indexes 1 to 3 and visible for every index below 6, including -1.
            // Example: index 4 keeps it visible but disabled, and index 6 hides it.
            ComboBox97.Enabled = enable && index1 > 0 && index1 < 4;
            ComboBox97.Visible = index1 < 6;
            ComboBox103.Enabled = enable && index2 > 0 && index2 < 4;
            ComboBox103.Visible = index2 < 6;
            ComboBox108.Enabled = enable && index3 > 0 && index3 < 4;
            ComboBox108.Visible = index3 < 6;
            ComboBox113.Enabled = enable && index4 > 0 && index4 < 4;
            ComboBox113.Visible = index4 < 6;
            ComboBox118.Enabled = enable && index5 > 0 && index5 < 4;
            ComboBox118.Visible = index5 < 6;
        }

        /// <summary>
        /// Copies the start and end symbol inputs into configuration.RebarAttributes. It always
        /// returns true, so it never stops RunClickedAction's chain of reads.
        /// </summary>
        bool ReadFirstPageSettings()
        {
            ViewSetupDialog.SymbolParameters start = configuration.RebarAttributes.StartParameters;
            // Only index 0 enables the start symbol; -1 and 1 both disable it.
            start.IsEnabled = ComboBox84.SelectedIndex == 0;

            try
            {
                // An empty box stores 0, and text that double.Parse rejects under the current
                // culture is also caught and stored as 0. The same rule holds for every numeric
                // box in both read methods.
                if (TextBox32.Text != string.Empty)
                    start.Offsets[0] = double.Parse(TextBox32.Text);
                else
                    start.Offsets[0] = 0;
            }
            catch
            {
                start.Offsets[0] = 0;
            }

            try
            {
                if (TextBox33.Text != string.Empty)
                    start.Offsets[1] = double.Parse(TextBox33.Text);
                else
                    start.Offsets[1] = 0;
            }
            catch
            {
                start.Offsets[1] = 0;
            }

            // Angle takes the raw index of the combo that also switches which offset box is
            // visible.
            start.Angle = ComboBox83.SelectedIndex;
            start.Color = ImageListComboBox49.SelectedIndex;

            try
            {
                if (TextBox31.Text != string.Empty)
                    start.Height = double.Parse(TextBox31.Text);
                else
                    start.Height = 0;
            }
            catch
            {
                start.Height = 0;
            }

            start.Placing = ImageListComboBox48.SelectedIndex;
            // SymbolFile and Font become null when nothing is selected, because "as string" yields
            // null for a null item.
            start.Prefix = GetAttributeValue<string>(DoubleListBox1);
            start.SymbolFile = ComboBox79.SelectedItem as string;
            start.SymbolIndex = ComboBox80.SelectedIndex;
            start.Font = ComboBox81.SelectedItem as string;

            // The end block repeats the start block field for field, reading the second group's
            // controls.
            ViewSetupDialog.SymbolParameters end = configuration.RebarAttributes.EndParameters;
            end.IsEnabled = ComboBox85.SelectedIndex == 0;

            try
            {
                if (TextBox30.Text != string.Empty)
                    end.Offsets[0] = double.Parse(TextBox30.Text);
                else
                    end.Offsets[0] = 0;
            }
            catch
            {
                end.Offsets[0] = 0;
            }

            try
            {
                if (TextBox34.Text != string.Empty)
                    end.Offsets[1] = double.Parse(TextBox34.Text);
                else
                    end.Offsets[1] = 0;
            }
            catch
            {
                end.Offsets[1] = 0;
            }

            end.Angle = ComboBox82.SelectedIndex;
            end.Color = ImageListComboBox47.SelectedIndex;

            try
            {
                if (TextBox29.Text != string.Empty)
                    end.Height = double.Parse(TextBox29.Text);
                else
                    end.Height = 0;
            }
            catch
            {
                end.Height = 0;
            }

            end.Placing = ImageListComboBox46.SelectedIndex;
            end.Prefix = GetAttributeValue<string>(DoubleListBox2);
            end.SymbolFile = ComboBox76.SelectedItem as string;
            end.SymbolIndex = ComboBox78.SelectedIndex;
            end.Font = ComboBox77.SelectedItem as string;

            return true;
        }
        bool ReadSecondPageSettings()
        {
            // Copies the layout inputs into configuration.LayoutAttributes and always returns
            // true.
            SegmentMarkPlacer placer = configuration.LayoutAttributes;

            // The placer is active only at index 0, which matches UpdateThirdGroupState disabling
            // the inputs at index 1.
            placer.IsActive = ComboBox88.SelectedIndex == 0;
            placer.PlacementType = ImageListComboBox50.SelectedIndex;
            placer.NumberFormat = ComboBox90.SelectedIndex;
            placer.UseCustomLength = ComboBox94.SelectedIndex;

            try
            {
                if (TextBox36.Text != string.Empty)
                    placer.Offsets[0] = double.Parse(TextBox36.Text);
                else
                    placer.Offsets[0] = 0;
            }
            catch
            {
                placer.Offsets[0] = 0;
            }

            try
            {
                if (TextBox35.Text != string.Empty)
                    placer.Offsets[1] = double.Parse(TextBox35.Text);
                else
                    placer.Offsets[1] = 0;
            }
            catch
            {
                placer.Offsets[1] = 0;
            }

            placer.OffsetMode = ComboBox87.SelectedIndex;
            placer.PrecisionIndex = ComboBox89.SelectedIndex;
            placer.UnitIndex = ComboBox92.SelectedIndex;
            placer.Justification = ComboBox91.SelectedIndex;
            // Text is read here rather than SelectedItem, so a value typed into the combo is used
            // as well.
            placer.TextAttributesName = ComboBox93.Text;

            return true;
        }

        // Called when the user have pressed the button
        private void RunClickedAction(ButtonClickedOptions optionButton)
        {
            // If the connection fails, the method returns before any plane change or button lock
            // happens.
            bool connected = symbolsDrawer.TryConnect();
            if (connected == false)
            {
                ShowMessageBox(GetText(StringTable.GetString(33495)), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // Begin and End bracket the whole run. End is called in the catch before rethrowing,
            // or after the finally on the normal path, so it runs once either way.
            SetPlane setStructureCoordSystem = new SetPlane(symbolsDrawer.Model);
            setStructureCoordSystem.Begin();

            try
            {
                // Both objects are rebuilt on every click, so no settings or change flags carry
                // over from an earlier run.
                configuration = new RebarSymbolCreator(this, symbolsDrawer);
                noteDrawer = new RebarNoteDrawer(this, symbolsDrawer);

                // The buttons stay disabled while the run lasts, and the finally block always
                // turns them back on, even when an exception is thrown.
                Button4.Enabled = false;
                Button5.Enabled = false;
                Button3.Enabled = false;
                Button1.Enabled = false;
                Button2.Enabled = false;

                this.Cursor = System.Windows.Forms.Cursors.WaitCursor;

                ActualClickedButton = optionButton;
                symbolsDrawer.SelectedReinforcements = new List<Tsd.ReinforcementBase>();

                // The reads short-circuit, so a false from ReadFormSettings or SaveNoteSettings
                // skips the later reads and all processing. The two page readers always return
                // true.
                if (ReadFormSettings() && SaveNoteSettings() && ReadSecondPageSettings() && ReadFirstPageSettings())
                {
                    // The shared reinforcement cache gets the current model before any processing
                    // mode runs.
                    ReinforcementCache.GetInstance().SetModel(symbolsDrawer.Model);

                    // An option value not listed here does nothing after the settings are read.
                    switch (optionButton)
                    {
                        case ButtonClickedOptions.SELECTED_PARTS:
                            ProcessSelectedParts();
                            break;

                        case ButtonClickedOptions.SELECTED_VIEWS:
                            SelectViewParts();
                            break;

                        case ButtonClickedOptions.SELECTED_DRAWINGS:
                            ProcessSelectedDrawings();
                            break;

                        case ButtonClickedOptions.SELECTED_REBARS:
                            SelectReinforcedParts();
                            break;
                    }
                }
            }
            catch (Exception)
            {
                setStructureCoordSystem.End();
                throw;
            }
            finally
            {
                Button4.Enabled = true;
                Button5.Enabled = true;
                Button3.Enabled = true;
                Button1.Enabled = true;
                Button2.Enabled = true;

                this.Cursor = System.Windows.Forms.Cursors.Default;
            }

            setStructureCoordSystem.End();
        }
        private void DeleteOldObjectsAndDraw()
        {
            // Tracing is set up before any deletion and flushed after drawing, so the messages
            // from both steps are captured.
            ConfigureTracing();

            if (configuration.DeleteSymbols)
                symbolsDrawer.DeleteMarkedObjects<Tsd.Symbol>();

            if (configuration.DeleteDimensions)
            {
                // Plugin objects are deleted when either dimensions or texts are flagged, and a
                // second time when both are.
                symbolsDrawer.DeleteMarkedObjects<Tsd.StraightDimension>();
                symbolsDrawer.DeleteMarkedObjects<Tsd.Plugin>();
            }

            if (configuration.DeleteLines)
                symbolsDrawer.DeleteMarkedObjects<Tsd.Line>();

            if (configuration.DeleteTexts)
            {
                symbolsDrawer.DeleteMarkedObjects<Tsd.Text>();
                symbolsDrawer.DeleteMarkedObjects<Tsd.Plugin>();
            }

            // Note marks depend on the note drawer's own flag, not on the symbol configuration.
            if (noteDrawer.DeleteNotes)
                symbolsDrawer.DeleteMarkedObjects<Tsd.Mark>();

            if (configuration.DeleteRebarMarks)
                symbolsDrawer.DeleteMarks();

            ProcessDrawingObjects();
            FlushTrace();
        }
        private void ProcessDrawingObjects()
        {
            // The change and note flags are refreshed before any decision below depends on them.
            configuration.RefreshHasChanges();
            noteDrawer.UpdateHasNotes();

            if (configuration.HasChanges)
            {
                // A failed backup clears HasChanges. Symbols are then not processed and
                // RestoreBackup is skipped in the finally block.
                if (!configuration.CreateBackup())
                    configuration.HasChanges = false;
            }

            bool createDimensions = false;
            foreach (DimensionLineCreator creator in configuration.DimensionLines)
            {
                // Dimensions count only if at least one creator has both a non-zero ApplyOptions
                // and a non-zero CreateOption.
                createDimensions |= creator.ApplyOptions != 0 && creator.CreateOption != 0;
            }

            // The method leaves only when there is nothing to draw and no notes to add. Example:
            // CreateOptions 0 with no dimensions, but notes applied and present, still goes on and
            // processes notes only.
            if ((configuration.CreateOptions == 0 && !createDimensions) || !configuration.HasChanges)
            {
                if (noteDrawer.ApplyOptions == 0 || !noteDrawer.HasNotes)
                    return;
            }

            List<Tsd.DrawingObject> selectedObjects = null;

            try
            {
                // The current selection is saved here so it can be selected again after drawing.
                symbolsDrawer.GetSelectedObjects<Tsd.DrawingObject>(out selectedObjects);

                // The current work plane is kept in both drawers so it can be restored after each
                // view and in the finally block.
                configuration.PlaneHandler = symbolsDrawer.Model.GetWorkPlaneHandler();
                configuration.LocalPlane = configuration.PlaneHandler.GetCurrentTransformationPlane();
                noteDrawer.PlaneHandler = configuration.PlaneHandler;
                noteDrawer.LocalPlane = configuration.LocalPlane;

                List<Tsd.View> views = new List<Tsd.View>();
                List<List<Tsd.ReinforcementBase>> viewReinforcements = new List<List<Tsd.ReinforcementBase>>();

                // Reinforcements are loaded once per distinct view, with views compared by
                // database identity. Groups on an already seen view get the same list object that
                // was stored for that view.
                foreach (RebarSymbolsDrawer.PartGroup group in symbolsDrawer.PartGroups)
                {
                    int viewIndex = -1;
                    for (int i = 0; i < views.Count; i++)
                    {
                        if (views[i].IsSameDatabaseObject(group.View))
                        {
                            viewIndex = i;
                            break;
                        }
                    }

                    if (viewIndex != -1)
                    {
                        group.Rebars = viewReinforcements[viewIndex];
                    }
                    else
                    {
                        views.Add(group.View);
                        symbolsDrawer.LoadReinforcements(group.View);
                        viewReinforcements.Add(symbolsDrawer.ReinforcementBases);
                        group.Rebars = symbolsDrawer.ReinforcementBases;
                    }
                }

                foreach (RebarSymbolsDrawer.PartGroup group in symbolsDrawer.PartGroups)
                {
                    // Groups whose model object cannot be found, or is not a part, are skipped.
                    group.ModelPart = symbolsDrawer.Model.SelectModelObject(group.DrawingPart.ModelIdentifier) as Tsm.Part;

                    if (group.ModelPart != null)
                    {
                        // The group's rebar list is put back on the shared drawer, because the
                        // processing calls read ReinforcementBases.
                        symbolsDrawer.ReinforcementBases = group.Rebars;

                        if (symbolsDrawer.ReinforcementBases.Count > 0)
                        {
                            // Each view is processed in its display coordinate system, and the
                            // saved plane is restored right after.
                            Tsm.TransformationPlane viewPlane = new Tsm.TransformationPlane(group.View.DisplayCoordinateSystem);
                            configuration.PlaneHandler.SetCurrentTransformationPlane(viewPlane);

                            // The non-short-circuit OR gives the same result as ||. Symbols run
                            // when there are changes or dimensions to create.
                            if (configuration.HasChanges | createDimensions)
                                configuration.ProcessRebars(group);

                            if (noteDrawer.HasNotes)
                                noteDrawer.ProcessReinforcements(group.ModelPart, group.View);

                            configuration.PlaneHandler.SetCurrentTransformationPlane(configuration.LocalPlane);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Processing errors are only traced and not rethrown, so the commit and the
                // restores below still run.
                Trace.TraceInformation(ex.ToString());
            }
            finally
            {
                // Changes are committed to the active drawing even after an error.
                symbolsDrawer.DrawingHandler.GetActiveDrawing().CommitChanges();

                if (configuration.PlaneHandler != null && configuration.LocalPlane != null)
                    configuration.PlaneHandler.SetCurrentTransformationPlane(configuration.LocalPlane);

                // The backup is restored whenever HasChanges is still true, meaning the backup was
                // created.
                if (configuration.HasChanges)
                    configuration.RestoreBackup();
            }

            try
            {
                // Selection is restored only if something was selected before, and any error while
                // doing so is ignored.
                if (selectedObjects != null && selectedObjects.Count > 0)
                {
                    ArrayList picked = new ArrayList();
                    picked.AddRange(selectedObjects);
                    symbolsDrawer.SelectObjects(picked);
                }
            }
            catch
            {
            }
        }
        private void ProcessSelectedDrawings()
        {
            // Loads the drawings selected by the user. With none, an error message is shown and
            // nothing is opened.
            symbolsDrawer.LoadSelectedDrawings();

            //Checks if there are no Drawings selected
            if (symbolsDrawer.Drawings.Count < 1)
            {
                ShowMessageBox(GetText(StringTable.GetString(40429)), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // The drawing open at the start is remembered so it can be reopened at the end.
            Tsd.Drawing activeDrawing = symbolsDrawer.DrawingHandler.GetActiveDrawing();

            for (int j = 0; j < symbolsDrawer.Drawings.Count; j++)
            {
                Tsd.Drawing nDrawing = symbolsDrawer.DrawingHandler.GetActiveDrawing();
                // Another open drawing is closed before the target is opened. If the target is
                // already active it stays open as it is.
                if (nDrawing != null && nDrawing.IsSameDatabaseObject(symbolsDrawer.Drawings[j]) == false)
                {
                    symbolsDrawer.DrawingHandler.CloseActiveDrawing(true);
                    symbolsDrawer.DrawingHandler.SetActiveDrawing(symbolsDrawer.Drawings[j], true);
                }
                else if (nDrawing == null)
                {
                    symbolsDrawer.DrawingHandler.SetActiveDrawing(symbolsDrawer.Drawings[j], true);
                }

                List<Tsd.Part> drawingParts = null;
                // Each drawing gets a new PartGroups list built from its sheet's parts, so groups
                // never mix drawings. Drawings with no parts are skipped.
                symbolsDrawer.GetSheetObjects<Tsd.Part>(out drawingParts);

                if (drawingParts.Count > 0)
                {
                    symbolsDrawer.PartGroups = new List<RebarSymbolsDrawer.PartGroup>();

                    //Add the parts of the active drawing
                    foreach (Tsd.Part part in drawingParts)
                    {
                        symbolsDrawer.PartGroups.Add(new RebarSymbolsDrawer.PartGroup(part));
                    }

                    DeleteOldObjectsAndDraw();
                }
            }

            Tsd.Drawing endDrawing = symbolsDrawer.DrawingHandler.GetActiveDrawing();
            // If no drawing was open at the start, the one left open is closed. If a different
            // drawing was open, it is reopened. If the same one is active, nothing changes.
            if (activeDrawing == null && endDrawing != null)
                symbolsDrawer.DrawingHandler.CloseActiveDrawing(true);
            else if (activeDrawing != null && endDrawing != null && activeDrawing.IsSameDatabaseObject(endDrawing) == false)
            {
                symbolsDrawer.DrawingHandler.CloseActiveDrawing(true);
                symbolsDrawer.DrawingHandler.SetActiveDrawing(activeDrawing, true);
            }
        }
        private void ProcessSelectedParts()
        {
            List<Tsd.Part> selectedParts = null;
            // One PartGroup is built for each selected drawing part before drawing. With no
            // selection, an error message is shown instead.
            symbolsDrawer.GetSelectedObjects<Tsd.Part>(out selectedParts);

            if (selectedParts.Count > 0)
            {
                symbolsDrawer.PartGroups = new List<RebarSymbolsDrawer.PartGroup>();

                foreach (Tsd.Part part in selectedParts)
                {
                    symbolsDrawer.PartGroups.Add(new RebarSymbolsDrawer.PartGroup(part));
                }

                DeleteOldObjectsAndDraw();
                return;
            }

            ShowMessageBox(GetText(StringTable.GetString(40360)), MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
        #endregion
    }
}
