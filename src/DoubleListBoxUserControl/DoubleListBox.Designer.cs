namespace DoubleListBoxUserControl
{
    partial class DoubleListBox
    {
        private System.ComponentModel.IContainer components = null;

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.albl_Available_elements = new System.Windows.Forms.Label();
            this.btnRemove = new System.Windows.Forms.Button();
            this.btnAdd = new System.Windows.Forms.Button();
            this.btnDown = new System.Windows.Forms.Button();
            this.lb_Mark_elements = new System.Windows.Forms.ListBox();
            this.btnUp = new System.Windows.Forms.Button();
            this.lb_Available_elements = new System.Windows.Forms.ListBox();
            this.albl_Elements_in_mark = new System.Windows.Forms.Label();
            this.cb_start = new System.Windows.Forms.ComboBox();
            this.cb_datum_2 = new System.Windows.Forms.ComboBox();
            this.cb_cc_2 = new System.Windows.Forms.ComboBox();
            this.cb_cc_1 = new System.Windows.Forms.ComboBox();
            this.lbl_1_4_5_9_10_11_12_13_180304 = new System.Windows.Forms.Label();
            this.cb_decimal_2 = new System.Windows.Forms.ComboBox();
            this.lbl_decimal_u = new System.Windows.Forms.Label();
            this.cb_decimal_1 = new System.Windows.Forms.ComboBox();
            this.lbl_decimal = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // albl_Available_elements
            // 
            this.albl_Available_elements.AutoSize = true;
            this.albl_Available_elements.Location = new System.Drawing.Point(2, 5);
            this.albl_Available_elements.Name = StringTable.GetString(35958);
            this.albl_Available_elements.Size = new System.Drawing.Size(120, 13);
            this.albl_Available_elements.TabIndex = 90;
            this.albl_Available_elements.Text = StringTable.GetString(35960);
            // 
            // btnRemove
            // 
            this.btnRemove.Location = new System.Drawing.Point(129, 53);
            this.btnRemove.Name = StringTable.GetString(35920);
            this.btnRemove.Size = new System.Drawing.Size(75, 23);
            this.btnRemove.TabIndex = 3;
            this.btnRemove.Text = StringTable.GetString(35909);
            this.btnRemove.UseVisualStyleBackColor = true;
            this.btnRemove.Click += new System.EventHandler(this.btnRemove_Click);
            // 
            // btnAdd
            // 
            this.btnAdd.Location = new System.Drawing.Point(129, 27);
            this.btnAdd.Name = StringTable.GetString(35913);
            this.btnAdd.Size = new System.Drawing.Size(75, 23);
            this.btnAdd.TabIndex = 2;
            this.btnAdd.Text = StringTable.GetString(35891);
            this.btnAdd.UseVisualStyleBackColor = true;
            this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
            // 
            // btnDown
            // 
            this.btnDown.Location = new System.Drawing.Point(129, 79);
            this.btnDown.Name = StringTable.GetString(35876);
            this.btnDown.Size = new System.Drawing.Size(75, 23);
            this.btnDown.TabIndex = 4;
            this.btnDown.Text = StringTable.GetString(35885);
            this.btnDown.UseVisualStyleBackColor = true;
            this.btnDown.Click += new System.EventHandler(this.btnDown_Click);
            // 
            // lb_Mark_elements
            // 
            this.lb_Mark_elements.FormattingEnabled = true;
            this.lb_Mark_elements.Location = new System.Drawing.Point(226, 25);
            this.lb_Mark_elements.Name = StringTable.GetString(35861);
            this.lb_Mark_elements.Size = new System.Drawing.Size(120, 108);
            this.lb_Mark_elements.TabIndex = 6;
            this.lb_Mark_elements.SelectedIndexChanged += new System.EventHandler(this.lb_Mark_elements_SelectedIndexChanged);
            // 
            // btnUp
            // 
            this.btnUp.Location = new System.Drawing.Point(129, 105);
            this.btnUp.Name = StringTable.GetString(35871);
            this.btnUp.Size = new System.Drawing.Size(75, 23);
            this.btnUp.TabIndex = 5;
            this.btnUp.Text = StringTable.GetString(35842);
            this.btnUp.UseVisualStyleBackColor = true;
            this.btnUp.Click += new System.EventHandler(this.btnUp_Click);
            // 
            // lb_Available_elements
            // 
            this.lb_Available_elements.FormattingEnabled = true;
            this.lb_Available_elements.Location = new System.Drawing.Point(2, 25);
            this.lb_Available_elements.Name = StringTable.GetString(36340);
            this.lb_Available_elements.Size = new System.Drawing.Size(120, 108);
            this.lb_Available_elements.TabIndex = 1;
            // 
            // albl_Elements_in_mark
            // 
            this.albl_Elements_in_mark.AutoSize = true;
            this.albl_Elements_in_mark.Location = new System.Drawing.Point(226, 5);
            this.albl_Elements_in_mark.Name = StringTable.GetString(36349);
            this.albl_Elements_in_mark.Size = new System.Drawing.Size(115, 13);
            this.albl_Elements_in_mark.TabIndex = 91;
            this.albl_Elements_in_mark.Text = StringTable.GetString(36320);
            // 
            // cb_start
            // 
            this.cb_start.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cb_start.FormattingEnabled = true;
            this.cb_start.Items.AddRange(new object[] {
            StringTable.GetString(36318),
            StringTable.GetString(36287),
            StringTable.GetString(36253)});
            this.cb_start.Location = new System.Drawing.Point(116, 143);
            this.cb_start.Name = StringTable.GetString(36220);
            this.cb_start.Size = new System.Drawing.Size(214, 21);
            this.cb_start.TabIndex = 8;
            this.cb_start.Visible = false;
            this.cb_start.SelectedIndexChanged += new System.EventHandler(this.cb_start_SelectedIndexChanged);
            // 
            // cb_datum_2
            // 
            this.cb_datum_2.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cb_datum_2.FormattingEnabled = true;
            this.cb_datum_2.Items.AddRange(new object[] {
            StringTable.GetString(36202),
            StringTable.GetString(36164)});
            this.cb_datum_2.Location = new System.Drawing.Point(173, 169);
            this.cb_datum_2.Name = StringTable.GetString(36146);
            this.cb_datum_2.Size = new System.Drawing.Size(157, 21);
            this.cb_datum_2.TabIndex = 10;
            this.cb_datum_2.Visible = false;
            this.cb_datum_2.SelectedIndexChanged += new System.EventHandler(this.cb_datum_2_SelectedIndexChanged);
            // 
            // cb_cc_2
            // 
            this.cb_cc_2.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cb_cc_2.FormattingEnabled = true;
            this.cb_cc_2.Items.AddRange(new object[] {
            StringTable.GetString(36154),
            StringTable.GetString(36124),
            StringTable.GetString(36597)});
            this.cb_cc_2.Location = new System.Drawing.Point(194, 169);
            this.cb_cc_2.Name = StringTable.GetString(36589);
            this.cb_cc_2.Size = new System.Drawing.Size(136, 21);
            this.cb_cc_2.TabIndex = 10;
            this.cb_cc_2.Visible = false;
            this.cb_cc_2.SelectedIndexChanged += new System.EventHandler(this.cb_cc_2_SelectedIndexChanged);
            // 
            // cb_cc_1
            // 
            this.cb_cc_1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cb_cc_1.FormattingEnabled = true;
            this.cb_cc_1.Items.AddRange(new object[] {
            StringTable.GetString(36565),
            StringTable.GetString(36562),
            StringTable.GetString(36575),
            StringTable.GetString(36548),
            StringTable.GetString(36545),
            StringTable.GetString(36557),
            StringTable.GetString(36554),
            StringTable.GetString(36535),
            StringTable.GetString(36540),
            StringTable.GetString(36538)});
            this.cb_cc_1.Location = new System.Drawing.Point(264, 143);
            this.cb_cc_1.Name = StringTable.GetString(36513);
            this.cb_cc_1.Size = new System.Drawing.Size(66, 21);
            this.cb_cc_1.TabIndex = 167;
            this.cb_cc_1.Visible = false;
            this.cb_cc_1.SelectedIndexChanged += new System.EventHandler(this.cb_cc_1_SelectedIndexChanged);
            // 
            // lbl_1_4_5_9_10_11_12_13_180304
            // 
            this.lbl_1_4_5_9_10_11_12_13_180304.AutoSize = true;
            this.lbl_1_4_5_9_10_11_12_13_180304.Location = new System.Drawing.Point(170, 146);
            this.lbl_1_4_5_9_10_11_12_13_180304.Name = StringTable.GetString(36523);
            this.lbl_1_4_5_9_10_11_12_13_180304.Size = new System.Drawing.Size(72, 13);
            this.lbl_1_4_5_9_10_11_12_13_180304.TabIndex = 8;
            this.lbl_1_4_5_9_10_11_12_13_180304.Text = StringTable.GetString(36506);
            this.lbl_1_4_5_9_10_11_12_13_180304.Visible = false;
            // 
            // cb_decimal_2
            // 
            this.cb_decimal_2.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cb_decimal_2.FormattingEnabled = true;
            this.cb_decimal_2.Items.AddRange(new object[] {
            StringTable.GetString(36489),
            StringTable.GetString(36469),
            StringTable.GetString(36477),
            StringTable.GetString(36475),
            StringTable.GetString(36460),
            StringTable.GetString(36459),
            StringTable.GetString(36445),
            StringTable.GetString(36421)});
            this.cb_decimal_2.Location = new System.Drawing.Point(78, 169);
            this.cb_decimal_2.Name = StringTable.GetString(36429);
            this.cb_decimal_2.Size = new System.Drawing.Size(86, 21);
            this.cb_decimal_2.TabIndex = 9;
            this.cb_decimal_2.Visible = false;
            this.cb_decimal_2.SelectedIndexChanged += new System.EventHandler(this.cb_decimal_2_SelectedIndexChanged);
            // 
            // lbl_decimal_u
            // 
            this.lbl_decimal_u.AutoSize = true;
            this.lbl_decimal_u.Location = new System.Drawing.Point(2, 172);
            this.lbl_decimal_u.Name = StringTable.GetString(36404);
            this.lbl_decimal_u.Size = new System.Drawing.Size(61, 13);
            this.lbl_decimal_u.TabIndex = 173;
            this.lbl_decimal_u.Text = StringTable.GetString(36408);
            this.lbl_decimal_u.Visible = false;
            // 
            // cb_decimal_1
            // 
            this.cb_decimal_1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cb_decimal_1.FormattingEnabled = true;
            this.cb_decimal_1.Items.AddRange(new object[] {
            StringTable.GetString(36396),
            StringTable.GetString(36371),
            StringTable.GetString(36379),
            StringTable.GetString(36355),
            StringTable.GetString(36362),
            StringTable.GetString(36857)});
            this.cb_decimal_1.Location = new System.Drawing.Point(78, 143);
            this.cb_decimal_1.Name = StringTable.GetString(36835);
            this.cb_decimal_1.Size = new System.Drawing.Size(86, 21);
            this.cb_decimal_1.TabIndex = 7;
            this.cb_decimal_1.Visible = false;
            this.cb_decimal_1.SelectedIndexChanged += new System.EventHandler(this.cb_decimal_1_SelectedIndexChanged);
            // 
            // lbl_decimal
            // 
            this.lbl_decimal.AutoSize = true;
            this.lbl_decimal.Location = new System.Drawing.Point(2, 146);
            this.lbl_decimal.Name = StringTable.GetString(36841);
            this.lbl_decimal.Size = new System.Drawing.Size(53, 13);
            this.lbl_decimal.TabIndex = 172;
            this.lbl_decimal.Text = StringTable.GetString(36828);
            this.lbl_decimal.Visible = false;
            // 
            // DoubleListBox
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.Controls.Add(this.cb_start);
            this.Controls.Add(this.cb_datum_2);
            this.Controls.Add(this.cb_cc_2);
            this.Controls.Add(this.cb_cc_1);
            this.Controls.Add(this.lbl_1_4_5_9_10_11_12_13_180304);
            this.Controls.Add(this.cb_decimal_2);
            this.Controls.Add(this.lbl_decimal_u);
            this.Controls.Add(this.cb_decimal_1);
            this.Controls.Add(this.lbl_decimal);
            this.Controls.Add(this.albl_Available_elements);
            this.Controls.Add(this.btnRemove);
            this.Controls.Add(this.btnAdd);
            this.Controls.Add(this.btnDown);
            this.Controls.Add(this.lb_Mark_elements);
            this.Controls.Add(this.btnUp);
            this.Controls.Add(this.lb_Available_elements);
            this.Controls.Add(this.albl_Elements_in_mark);
            this.MaximumSize = new System.Drawing.Size(350, 195);
            this.MinimumSize = new System.Drawing.Size(350, 195);
            this.Name = StringTable.GetString(36807);
            this.Size = new System.Drawing.Size(350, 195);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label albl_Available_elements;
        private System.Windows.Forms.Button btnRemove;
        private System.Windows.Forms.Button btnAdd;
        private System.Windows.Forms.Button btnDown;
        private System.Windows.Forms.ListBox lb_Mark_elements;
        private System.Windows.Forms.Button btnUp;
        private System.Windows.Forms.ListBox lb_Available_elements;
        private System.Windows.Forms.Label albl_Elements_in_mark;
        private System.Windows.Forms.ComboBox cb_start;
        private System.Windows.Forms.ComboBox cb_datum_2;
        private System.Windows.Forms.ComboBox cb_cc_2;
        private System.Windows.Forms.ComboBox cb_cc_1;
        private System.Windows.Forms.Label lbl_1_4_5_9_10_11_12_13_180304;
        private System.Windows.Forms.ComboBox cb_decimal_2;
        private System.Windows.Forms.Label lbl_decimal_u;
        private System.Windows.Forms.ComboBox cb_decimal_1;
        private System.Windows.Forms.Label lbl_decimal;
    }
}
