/*
 * Two selection entry points fill symbolsDrawer's part groups and, when there is something to
 * draw, call DeleteOldObjectsAndDraw. One takes the parts on the sheet together with the selected
 * reinforcements. It registers each reinforcement in ReinforcementCache and collects the IDs of
 * their model parents. The other collects the parts of every selected view. When the required
 * selection is missing, both show an error or warning message box with localized text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Tekla.Structures.Dialog;
using Tekla.Structures.Drawing;
using Tekla.Structures.Catalogs;
using Tekla.Structures.Dialog.UIControls;
using View = Tekla.Structures.Drawing.View;

namespace CS_Draw_Rebar_Symbols_DR002
{
    public partial class MainForm : ApplicationFormBase
    {
        // ############################################
        // SELECT PARTS
        // ###

        private void SelectReinforcedParts()
        {
            List<Part> sheetParts = null;
            symbolsDrawer.GetSheetObjects<Part>(out sheetParts);

            // If the sheet has no parts, the method returns with no message, and PartGroups and
            // SelectedReinforcements keep their earlier values.
            if (sheetParts.Count > 0)
            {
                // PartGroups is rebuilt from every sheet part before any reinforcement is checked.
                symbolsDrawer.PartGroups = new List<RebarSymbolsDrawer.PartGroup>();

                foreach (Part partItem in sheetParts)
                {
                    symbolsDrawer.PartGroups.Add(new RebarSymbolsDrawer.PartGroup(partItem));
                }

                List<ReinforcementBase> selectedReinforcements = null;
                symbolsDrawer.GetSelectedObjects<ReinforcementBase>(out selectedReinforcements);
                symbolsDrawer.SelectedReinforcements = selectedReinforcements;

                Tekla.Structures.Model.Reinforcement modelRebar = null;
                List<int> reinforcedPartIds = new List<int>();

                for (int i = 0; i < selectedReinforcements.Count; i++)
                {
                    ReinforcementBase reinforcement = selectedReinforcements[i];
                    // This reset stops a null entry from reusing the previous iteration's rebar.
                    modelRebar = null;
                    if (reinforcement != null)
                    {
                        // The reinforcement must be registered before GetReinforcements is called
                        // on it; only the first model rebar's parent is used.
                        ReinforcementCache.GetInstance().Register(reinforcement);
                        modelRebar = ReinforcementCache.GetInstance().GetReinforcements(reinforcement).FirstOrDefault();
                        // The Contains check keeps each parent part ID in the list once, even when
                        // several bars share one part.
                        if ((modelRebar != null) && (!reinforcedPartIds.Contains(modelRebar.Father.Identifier.ID)))
                        {
                            reinforcedPartIds.Add(modelRebar.Father.Identifier.ID);
                        }
                    }
                }

                for (int j = sheetParts.Count - 1; j >= 0; j--)
                {
                    if (!reinforcedPartIds.Contains(sheetParts[j].ModelIdentifier.ID))
                    {
                        sheetParts.RemoveAt(j);
                    }
                }

                if (symbolsDrawer.PartGroups.Count > 0)
                {
                    // Sheet parts with no selected reinforcement end in an error message rather
                    // than a draw.
                    if (symbolsDrawer.SelectedReinforcements.Count > 0)
                    {
                        DeleteOldObjectsAndDraw();
                        return;
                    }

                    this.ShowMessageBox
                        (GetText("11_TEXT10"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        private void SelectViewParts()
        {
            List<View> newViews = null;
            symbolsDrawer.GetSelectedObjects<View>(out newViews);

            // Returning here leaves the previously stored Views and PartGroups in place.
            if (newViews.Count == 0)
            {
                this.ShowMessageBox
                    (GetText(StringTable.GetString(40319)), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            symbolsDrawer.Views = newViews;
            symbolsDrawer.PartGroups = new List<RebarSymbolsDrawer.PartGroup>();

            for (int i = 0; i < symbolsDrawer.Views.Count; i++)
            {
                // Parts are not deduplicated, so a part shown in two views gets two groups.
                foreach (Part part in symbolsDrawer.GetViewObjects<Part>(symbolsDrawer.Views[i]))
                {
                    symbolsDrawer.PartGroups.Add(new RebarSymbolsDrawer.PartGroup(part));
                }
            }

            if (symbolsDrawer.PartGroups.Count > 0)
            {
                DeleteOldObjectsAndDraw();
                return;
            }

            this.ShowMessageBox
                (GetText("11_TEXT01"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        /// <summary>
        /// Disposes the designer components when called from Dispose rather than a finalizer, then
        /// lets the base form release its own resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
