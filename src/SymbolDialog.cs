/*
 * Lets the user pick a symbol library and a symbol index from 0 to 255, and passes the choice in
 * and out as one "library.index" string. The constructor builds the controls, localizes them, then
 * fills both lists. SetText and GetText convert between that string and the two combo boxes.
 */
using System;
using System.Windows.Forms;
using Tekla.Structures.Drawing;

namespace CS_Draw_Rebar_Symbols_DR002
{
    public partial class SymbolDialog : Tekla.Structures.Dialog.ApplicationFormBase
    {
        public SymbolDialog(pelnovel.CSLocalization localization)
        {
            this.InitializeComponent();

            localization.Localize(this);

            this.LoadAttributes();
        }

        public string GetText()
        {
            // For example, library "abc" with symbol 12 gives "abc.12".
            return cbLibrary.Text + @"." + cbSymbol.Text;
        }

        public void LoadAttributes()
        {
            // List Symbol Library
            StringList stringList = SymbolLibrary.GetSymbolLibraries(true);

            this.cbLibrary.Items.Clear();

            foreach (string name in stringList)
                this.cbLibrary.Items.Add(name);

            // An empty library list leaves no selection and clears the library text.
            if (this.cbLibrary.Items.Count > 0) this.cbLibrary.SelectedIndex = 0;
            else this.cbLibrary.Text = string.Empty;

            // List number 0 to 255
            object[] array = new object[256];
            for (int i = 0; i < array.Length; i++)
                array[i] = i;

            this.cbSymbol.Items.Clear();
            this.cbSymbol.Items.AddRange(array);

            this.cbSymbol.SelectedIndex = 0;
        }

        public void SetText(string text)
        {
            // "abc.12" splits into "abc" and "12"; the text needs a dot, or items[1] throws
            // IndexOutOfRangeException.
            string[] items = text.Split('.');
            this.cbLibrary.Text = items[0];
            this.cbSymbol.Text = items[1];
        }


        private void btnOK_Click(object sender, EventArgs e)
        {
            // The designer gives this button a Cancel result, so this assignment is what makes the
            // dialog return OK.
            DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// Clean up any resources being used.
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
