/*
 * Three fixed-size modal forms and an F1 help hookup. Each form builds its controls in
 * InitializeComponent, and each of its buttons carries a DialogResult, with AcceptButton and
 * CancelButton mapping Enter and Escape, so ShowDialog returns a result with no click handlers.
 * Callers set the message texts before showing a form and read the typed text or the check box
 * after it closes, straight from the controls.
 */
using System.Drawing;
using System.Windows.Forms;
using SaveLoad = Tekla.Structures.Dialog.UIControls.SaveLoad;

namespace pelnovel
{
    /// <summary>
    /// Asks the serial number of the licence
    /// </summary>
    public class SerialNumberDialog : Form
    {
        private Label lblSerialNumber;
        private TextBox tbSerialNumber;
        private Button btnOK;
        private Button btnCancel;

        public SerialNumberDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The serial number the user typed
        /// </summary>
        public string SerialNumber
        {
            // Reads the text box directly, so the result is exactly what was typed, an empty
            // string when nothing was entered; nothing trims or checks it.
            get { return tbSerialNumber.Text; }
        }

        private void InitializeComponent()
        {
            this.lblSerialNumber = new Label();
            this.tbSerialNumber = new TextBox();
            this.btnOK = new Button();
            this.btnCancel = new Button();
            this.SuspendLayout();
            // 
            // lblSerialNumber
            // 
            this.lblSerialNumber.AutoSize = true;
            this.lblSerialNumber.Location = new Point(10, 11);
            this.lblSerialNumber.Name = "lblSerialNumber";
            this.lblSerialNumber.TabIndex = 0;
            this.lblSerialNumber.Text = "Serial number:";
            // 
            // tbSerialNumber
            // 
            this.tbSerialNumber.Location = new Point(13, 29);
            this.tbSerialNumber.Name = "tbSerialNumber";
            this.tbSerialNumber.Size = new Size(310, 20);
            this.tbSerialNumber.TabIndex = 1;
            // 
            // btnOK
            // 
            this.btnOK.DialogResult = DialogResult.OK;
            this.btnOK.Location = new Point(13, 60);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new Size(92, 23);
            this.btnOK.TabIndex = 2;
            this.btnOK.Text = "&OK";
            this.btnOK.UseVisualStyleBackColor = true;
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Location = new Point(231, 60);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new Size(92, 23);
            this.btnCancel.TabIndex = 3;
            this.btnCancel.Text = "&Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // SerialNumberDialog
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleMode = AutoScaleMode.None;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new Size(336, 96);
            this.Controls.Add(this.lblSerialNumber);
            this.Controls.Add(this.tbSerialNumber);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SerialNumberDialog";
            this.ShowIcon = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Serial Number";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }

    /// <summary>
    /// Licence warning with a text to send by email and a "don't show again" check box
    /// </summary>
    public class MessageBoxDialog : Form
    {
        private Label lblMessage;
        private TextBox tbEmail;
        private CheckBox cbDontShow;
        private Button btnOK;

        public MessageBoxDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The message shown at the top
        /// </summary>
        public string MessageText
        {
            get { return lblMessage.Text; }
            // The label has a fixed 400 by 40 size and no AutoSize, so a long message wraps inside
            // that box and is cut off rather than enlarging the form.
            set { lblMessage.Text = value; }
        }

        /// <summary>
        /// The text to send by email, shown in a box it can be copied from
        /// </summary>
        public string EmailText
        {
            get { return tbEmail.Text; }
            set { tbEmail.Text = value; }
        }

        /// <summary>
        /// The kind of warning, kept for the caller to remember the check box per warning
        /// </summary>
        public string TypeOfWarning { get; set; }

        /// <summary>
        /// Has the user asked not to show the warning again
        /// </summary>
        public bool CheckShow
        {
            // True when the box is ticked, that is, when the user asked not to see this warning
            // again.
            get { return cbDontShow.Checked; }
        }

        /// <summary>
        /// Both AcceptButton and CancelButton point to the OK button, so Enter and Escape both
        /// close the form with OK.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblMessage = new Label();
            this.tbEmail = new TextBox();
            this.cbDontShow = new CheckBox();
            this.btnOK = new Button();
            this.SuspendLayout();
            // 
            // lblMessage
            // 
            this.lblMessage.Location = new Point(10, 11);
            this.lblMessage.Name = "lblMessage";
            this.lblMessage.Size = new Size(400, 40);
            this.lblMessage.TabIndex = 0;
            // 
            // tbEmail
            // 
            this.tbEmail.Location = new Point(13, 56);
            this.tbEmail.Multiline = true;
            this.tbEmail.Name = "tbEmail";
            this.tbEmail.ReadOnly = true;
            this.tbEmail.ScrollBars = ScrollBars.Vertical;
            this.tbEmail.Size = new Size(397, 90);
            this.tbEmail.TabIndex = 1;
            // 
            // cbDontShow
            // 
            this.cbDontShow.AutoSize = true;
            this.cbDontShow.Location = new Point(13, 156);
            this.cbDontShow.Name = "cbDontShow";
            this.cbDontShow.TabIndex = 2;
            this.cbDontShow.Text = "Do not show this message again";
            this.cbDontShow.UseVisualStyleBackColor = true;
            // 
            // btnOK
            // 
            this.btnOK.DialogResult = DialogResult.OK;
            this.btnOK.Location = new Point(318, 181);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new Size(92, 23);
            this.btnOK.TabIndex = 3;
            this.btnOK.Text = "&OK";
            this.btnOK.UseVisualStyleBackColor = true;
            // 
            // MessageBoxDialog
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleMode = AutoScaleMode.None;
            this.CancelButton = this.btnOK;
            this.ClientSize = new Size(423, 216);
            this.Controls.Add(this.lblMessage);
            this.Controls.Add(this.tbEmail);
            this.Controls.Add(this.cbDontShow);
            this.Controls.Add(this.btnOK);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "MessageBoxDialog";
            this.ShowIcon = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Licence";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }

    /// <summary>
    /// Asks the text of a mark element the user defines: the name of a user defined attribute,
    /// a template attribute or a free text. The caller sets the title.
    /// </summary>
    public class UserDefinedDialog : Form
    {
        private TextBox tbText;
        private Button btnOK;
        private Button btnCancel;

        public UserDefinedDialog(CSLocalization localization)
        {
            InitializeComponent();

            // Runs after InitializeComponent so that the controls of the form already exist when
            // they are passed in.
            localization.Localize(this);
        }

        /// <summary>
        /// The text the user typed
        /// </summary>
        public string GetText()
        {
            return tbText.Text;
        }

        private void InitializeComponent()
        {
            this.tbText = new TextBox();
            this.btnOK = new Button();
            this.btnCancel = new Button();
            this.SuspendLayout();
            // 
            // tbText
            // 
            this.tbText.Location = new Point(13, 13);
            this.tbText.Name = "tbText";
            this.tbText.Size = new Size(215, 20);
            this.tbText.TabIndex = 1;
            // 
            // btnOK
            // 
            this.btnOK.DialogResult = DialogResult.OK;
            this.btnOK.Location = new Point(13, 44);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new Size(92, 23);
            this.btnOK.TabIndex = 2;
            this.btnOK.Text = "&Insert";
            this.btnOK.UseVisualStyleBackColor = true;
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Location = new Point(136, 44);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new Size(92, 23);
            this.btnCancel.TabIndex = 3;
            this.btnCancel.Text = "&Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // UserDefinedDialog
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleMode = AutoScaleMode.None;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new Size(240, 80);
            this.Controls.Add(this.tbText);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "UserDefinedDialog";
            this.ShowIcon = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "User defined";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }

    /// <summary>
    /// F1 help of the main window
    /// </summary>
    public class UIHelp
    {
        /// <summary>
        /// F1 on the form (or any of its controls) opens the help file
        /// </summary>
        /// <param name="form">the main window</param>
        /// <param name="helpProvider">help provider of the window</param>
        /// <param name="saveLoad">save/load bar of the window</param>
        /// <param name="helpFile">the help file (or address) to open</param>
        public UIHelp(Form form, HelpProvider helpProvider, SaveLoad saveLoad, string helpFile)
        {
            // With only HelpNamespace set and no keyword, F1 on the form opens the file or address
            // at its default page.
            helpProvider.HelpNamespace = helpFile;
            helpProvider.SetShowHelp(form, true);
        }
    }
}
