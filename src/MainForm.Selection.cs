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
            List<Part> aiiwaPartSelec = null;
            rebarCatalog.GetSheetObjects<Part>(out aiiwaPartSelec);

            int maiiwaCount = aiiwaPartSelec.Count;

            if (maiiwaCount > 0)
            {
                rebarCatalog.PartGroups = new List<RebarSymbolsDrawer.PartGroup>();

                foreach (Part partItem in aiiwaPartSelec)
                {
                    rebarCatalog.PartGroups.Add(new RebarSymbolsDrawer.PartGroup(partItem));
                }

                List<ReinforcementBase> modelMarkAsReinforcement = null;
                rebarCatalog.GetSelectedObjects<ReinforcementBase>(out modelMarkAsReinforcement);
                rebarCatalog.SelectedReinforcements = modelMarkAsReinforcement;

                Tekla.Structures.Model.Reinforcement modelRebar = null;
                List<int> RainforcementObjectID = new List<int>();

                for (int i = 0; i < modelMarkAsReinforcement.Count; i++)
                {
                    ReinforcementBase bkpModlMark = modelMarkAsReinforcement[i];
                    modelRebar = null;
                    if (bkpModlMark != null)
                    {
                        ReinforcementCache.GetInstance().Register(bkpModlMark);
                        modelRebar = ReinforcementCache.GetInstance().GetReinforcements(bkpModlMark).FirstOrDefault();
                        if ((modelRebar != null) && (!RainforcementObjectID.Contains(modelRebar.Father.Identifier.ID)))
                        {
                            RainforcementObjectID.Add(modelRebar.Father.Identifier.ID);
                        }
                    }
                }

                for (int j = aiiwaPartSelec.Count - 1; j >= 0; j--)
                {
                    if (!RainforcementObjectID.Contains(aiiwaPartSelec[j].ModelIdentifier.ID))
                    {
                        aiiwaPartSelec.RemoveAt(j);
                    }
                }

                if (rebarCatalog.PartGroups.Count > 0)
                {
                    if (rebarCatalog.SelectedReinforcements.Count > 0)
                    {
                        ApplyObjectFilters();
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
            rebarCatalog.GetSelectedObjects<View>(out newViews);

            if (newViews.Count == 0)
            {
                this.ShowMessageBox
                    (GetText(StringTable.GetString(40319)), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            rebarCatalog.Views = newViews;
            rebarCatalog.PartGroups = new List<RebarSymbolsDrawer.PartGroup>();

            for (int astaIx = 0; astaIx < rebarCatalog.Views.Count; astaIx++)
            {
                foreach (Part asitem in rebarCatalog.GetViewObjects<Part>(rebarCatalog.Views[astaIx]))
                {
                    rebarCatalog.PartGroups.Add(new RebarSymbolsDrawer.PartGroup(asitem));
                }
            }

            if (rebarCatalog.PartGroups.Count > 0)
            {
                ApplyObjectFilters();
                return;
            }

            this.ShowMessageBox
                (GetText("11_TEXT01"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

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
