using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Tekla.Structures.Dialog.UIControls;
using Tekla.Structures.Drawing;
using Tekla.Structures.Drawing.UI;

namespace CS_Draw_Rebar_Symbols_DR002
{
  partial class SymbolDialog
	{
		private System.ComponentModel.IContainer components;
    private Button btnOK;
    private Button btnCancel;
    private Label label1;
    private ComboBox cbLibrary;
    private Label label2;
    private ComboBox cbSymbol;

        // =======================================================================
        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>

        private void InitializeComponent()
    {
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.cbLibrary = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.cbSymbol = new System.Windows.Forms.ComboBox();
            this.SuspendLayout();
            // 
            // btnOK
            // 
            this.structuresExtender.SetAttributeName(this.btnOK, null);
            this.structuresExtender.SetAttributeTypeName(this.btnOK, null);
            this.structuresExtender.SetBindPropertyName(this.btnOK, null);
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnOK.Location = new System.Drawing.Point(13, 56);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(92, 23);
            this.btnOK.TabIndex = 3;
            this.btnOK.Text = "&Insert";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.structuresExtender.SetAttributeName(this.btnCancel, null);
            this.structuresExtender.SetAttributeTypeName(this.btnCancel, null);
            this.structuresExtender.SetBindPropertyName(this.btnCancel, null);
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(136, 56);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(92, 23);
            this.btnCancel.TabIndex = 4;
            this.btnCancel.Text = "&Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // label1
            // 
            this.structuresExtender.SetAttributeName(this.label1, null);
            this.structuresExtender.SetAttributeTypeName(this.label1, null);
            this.label1.AutoSize = true;
            this.structuresExtender.SetBindPropertyName(this.label1, null);
            this.label1.Location = new System.Drawing.Point(10, 11);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(45, 13);
            this.label1.TabIndex = 62;
            this.label1.Text = "Library:";
            // 
            // cbLibrary
            // 
            this.structuresExtender.SetAttributeName(this.cbLibrary, null);
            this.structuresExtender.SetAttributeTypeName(this.cbLibrary, null);
            this.structuresExtender.SetBindPropertyName(this.cbLibrary, null);
            this.cbLibrary.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbLibrary.FormattingEnabled = true;
            this.cbLibrary.Location = new System.Drawing.Point(13, 29);
            this.cbLibrary.Name = "cbLibrary";
            this.cbLibrary.Size = new System.Drawing.Size(129, 21);
            this.cbLibrary.TabIndex = 1;
            // 
            // label2
            // 
            this.structuresExtender.SetAttributeName(this.label2, null);
            this.structuresExtender.SetAttributeTypeName(this.label2, null);
            this.label2.AutoSize = true;
            this.structuresExtender.SetBindPropertyName(this.label2, null);
            this.label2.Location = new System.Drawing.Point(160, 11);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(66, 13);
            this.label2.TabIndex = 76;
            this.label2.Text = "Symbol ID:";
            // 
            // cbSymbol
            // 
            this.structuresExtender.SetAttributeName(this.cbSymbol, null);
            this.structuresExtender.SetAttributeTypeName(this.cbSymbol, null);
            this.structuresExtender.SetBindPropertyName(this.cbSymbol, null);
            this.cbSymbol.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbSymbol.FormattingEnabled = true;
            this.cbSymbol.Location = new System.Drawing.Point(163, 29);
            this.cbSymbol.Name = "cbSymbol";
            this.cbSymbol.Size = new System.Drawing.Size(65, 21);
            this.cbSymbol.TabIndex = 2;
            // 
            // SymbolDialog
            // 
            this.AcceptButton = this.btnOK;
            this.structuresExtender.SetAttributeName(this, null);
            this.structuresExtender.SetAttributeTypeName(this, null);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.structuresExtender.SetBindPropertyName(this, null);
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(240, 92);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.cbSymbol);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.cbLibrary);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SymbolDialog";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Add Custom Symbol";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
