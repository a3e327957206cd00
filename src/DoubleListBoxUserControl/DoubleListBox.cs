/*
 * Lets the user build an ordered list of drawing-mark attributes by copying entries from a left
 * list box of available attribute types into a right list box, and keeps that selection encoded in
 * one string. The string holds one entry per right-hand row, joined by '#'; each entry is the
 * attribute's numeric code, optionally followed by '.'-separated option indexes or by free text
 * from a dialog. The add, remove and move handlers change the string and the right list box
 * together so that row N matches entry N, and the SelectedItems setter rebuilds the list from the
 * string. Selecting a row fills the format combo boxes from its options, and each combo box change
 * writes its index back into the entry through EditSelectedItem.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using CS_Draw_Rebar_Symbols_DR002;
using pelnovel;
using DrawingMark = pelnovel.Drawings.DrawingMark;


namespace DoubleListBoxUserControl
{
    public partial class DoubleListBox : UserControl
    {
        /// <summary>
        /// Encoded selection returned by SelectedItems, for example "4.0.0.0.0#15.Text#2". An empty
        /// string means nothing is selected, and the methods below check for it before splitting.
        /// </summary>
        private string Items = string.Empty;
        private pelnovel.CSLocalization _csLocalization;

        /// <summary>
        /// Used to translate attribute names and passed to both dialogs; UpdateListBoxRight and
        /// CopyItemRight call GetText on it, so it must be assigned before SelectedItems gets a
        /// non-empty value or items are added.
        /// </summary>
        public pelnovel.CSLocalization csLocalization { get { return _csLocalization; } set { _csLocalization = value; } }

        #region Properties
        /// <summary>
        /// Name List Left
        /// </summary>
        [Category("DoubleListBox")]
        [Description("Name List Left")]
        [DefaultValue("albl_Available_elements")]
        public string NameListLeft
        {
            get { return this.albl_Available_elements.Text; }
            set { this.albl_Available_elements.Text = value; }
        }

        /// <summary>
        /// Name List Right
        /// </summary>
        [Category("DoubleListBox")]
        [Description("Name List Right")]
        [DefaultValue("albl_Elements_in_mark")]
        public string NameListRight
        {
            get { return this.albl_Elements_in_mark.Text; }
            set { this.albl_Elements_in_mark.Text = value; }
        }

        /// <summary>
        /// Select Items
        /// </summary>
        [Category("DoubleListBox")]
        [Description("Selected Items")]
        [DefaultValue("")]
        public string SelectedItems
        {
            // Returns the stored encoding as it is, so after add, remove or move actions it lists
            // the entries in the order shown in the right list.
            get { return Items; }
            set
            {
                // Null is turned into an empty string so the other methods can compare Items with
                // string.Empty without a null check; the right list is then rebuilt from the new
                // value, replacing what it showed.
                switch (value)
                {
                    case null:
                        Items = string.Empty;
                        break;
                    default:
                        Items = value;
                        break;
                }
                UpdateListBoxRight();

            }
        }
        #endregion



        #region Construct / Dispose / Base Event Actions
        /// <summary>
        /// constructor
        /// </summary>
        public DoubleListBox()
        {
            InitializeComponent();
            // Clears whatever the list holds before filling it with one translated name per
            // AttributeTypes value.
            this.lb_Available_elements.Items.Clear();
            foreach (DrawingMark.AttributeTypes atType in Enum.GetValues(typeof(DrawingMark.AttributeTypes)))
            {
                // PulloutPicture is left out of the available list, so every row after its
                // position sits one index below its enum value; btnAdd_Click undoes that shift.
                switch (atType) { case DrawingMark.AttributeTypes.PulloutPicture: continue; }
                this.lb_Available_elements.Items.Add(Drawings.GetTranslationValue(atType));
            }
        }

        /// <summary>
        /// Hides the format combo boxes when the control loses focus; the labels next to them and
        /// both lists stay as they are.
        /// </summary>
        protected override void OnLostFocus(EventArgs e)
        {
            base.OnLostFocus(e);
            this.cb_decimal_1.Visible = this.cb_decimal_2.Visible = false;
            this.cb_cc_1.Visible = this.cb_datum_2.Visible = false;
            this.cb_cc_2.Visible = cb_start.Visible = false;
        }


        /// <summary>
        /// dispose all components
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

        #region Event Actions
        /// <summary>
        /// Turns the selected row back into an attribute type by casting its index, so it relies on
        /// the row order matching the enum order used in the constructor.
        /// </summary>
        private void btnAdd_Click(object sender, EventArgs e)
        {
            int count_list_left = this.lb_Available_elements.Items.Count;
            if (count_list_left > 0)
            {
                if (this.lb_Available_elements.SelectedItems.Count > 0)
                {
                    DrawingMark.AttributeTypes atType = (DrawingMark.AttributeTypes)this.lb_Available_elements.SelectedIndex;
                    // Rows at or after the skipped PulloutPicture position map to the next enum
                    // value; for example, if PulloutPicture's code were 7, row 7 would be cast to
                    // 7 and then shifted to 8.
                    if (Drawings.GetCodeValue(atType) >= Drawings.GetCodeValue(DrawingMark.AttributeTypes.PulloutPicture))
                    {
                        atType = (DrawingMark.AttributeTypes)(this.lb_Available_elements.SelectedIndex + 1);
                    }
                    CopyItemRight(this.lb_Mark_elements, atType);
                }
            }
        }

        /// <summary>
        /// Delegates to MoveItemDown, which swaps the selected row with the one at the next higher
        /// index, in both the list box and Items.
        /// </summary>
        private void btnUp_Click(object sender, EventArgs e)
        {
            int count_list_right = this.lb_Mark_elements.Items.Count;
            if (count_list_right > 0)
            {
                if (this.lb_Mark_elements.SelectedItems.Count > 0)
                {
                    MoveItemDown(this.lb_Mark_elements);
                }
            }
        }

        private void btnRemove_Click(object sender, EventArgs e)
        {
            int count_list_right = this.lb_Mark_elements.Items.Count;

            if (count_list_right != 0)
            {
                if (this.lb_Mark_elements.SelectedItems.Count > 0)
                {
                    // The stored entry is removed first, while SelectedIndex still points at it;
                    // RemoveAt then changes the selection, and since no row is being edited the
                    // format controls are hidden.
                    RemoveStoredItem(this.lb_Mark_elements.SelectedIndex);

                    this.lb_Mark_elements.Items.RemoveAt(this.lb_Mark_elements.SelectedIndex);
                    this.ShowFormatControls(false, 0);
                }
            }
        }

        /// <summary>
        /// Delegates to MoveItemUp, which swaps the selected row with the one at the next lower
        /// index.
        /// </summary>
        private void btnDown_Click(object sender, EventArgs e)
        {
            int count_list_right = this.lb_Mark_elements.Items.Count;
            if (count_list_right > 0)
            {
                if (this.lb_Mark_elements.SelectedItems.Count > 0)
                {
                    MoveItemUp(this.lb_Mark_elements);
                }
            }
        }

        /// <summary>
        /// Writes the chosen index into field 1 of the selected entry. This also runs when code
        /// sets SelectedIndex while loading a row.
        /// </summary>
        private void cb_decimal_1_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (Items.Length > 0)
                EditSelectedItem(this.lb_Mark_elements.SelectedIndex, this.cb_decimal_1.SelectedIndex, 1);
        }

        /// <summary>
        /// Writes the chosen index into field 2 of the selected entry.
        /// </summary>
        private void cb_decimal_2_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (Items.Length > 0)
                EditSelectedItem(this.lb_Mark_elements.SelectedIndex, this.cb_decimal_2.SelectedIndex, 2);
        }

        /// <summary>
        /// cb_datum_2, cb_start and cb_cc_2 all write field 4; EditSelectedItem sends type 5
        /// entries to field 1 instead.
        /// </summary>
        private void cb_datum_2_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (Items.Length > 0)
                EditSelectedItem(this.lb_Mark_elements.SelectedIndex, this.cb_datum_2.SelectedIndex, 4);
        }

        /// <summary>
        /// Loads options only when entries exist and a row is selected; SelectedIndex is -1 when
        /// nothing is selected, for instance right after the list is cleared.
        /// </summary>
        private void lb_Mark_elements_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (Items.Length > 0)
            {
                if (this.lb_Mark_elements.SelectedIndex > -1)
                {
                    this.lb_Mark_elements_SelectedIndexChanged();
                }
            }
        }

        private void cb_start_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (Items.Length > 0)
                EditSelectedItem(this.lb_Mark_elements.SelectedIndex, this.cb_start.SelectedIndex, 4);
        }

        private void cb_cc_2_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (Items.Length > 0)
                EditSelectedItem(this.lb_Mark_elements.SelectedIndex, this.cb_cc_2.SelectedIndex, 4);
        }

        /// <summary>
        /// Writes the chosen index into field 3 of the selected entry.
        /// </summary>
        private void cb_cc_1_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (Items.Length > 0)
                EditSelectedItem(this.lb_Mark_elements.SelectedIndex, this.cb_cc_1.SelectedIndex, 3);
        }
        #endregion // Event Actions


        #region private functions



        /// <summary>
        /// Adds one row for the attribute to target and the matching entry to Items, choosing the
        /// shape of the entry from the attribute code.
        /// </summary>
        private void CopyItemRight(ListBox target, DrawingMark.AttributeTypes atType)
        {
            int code = Drawings.GetCodeValue(atType);

            // Codes 14 to 17, PulloutPicture and Template carry user text instead of option
            // indexes, so a dialog asks for it and the entry becomes "code.text", for example
            // "15.Text".
            if ((code >= 14 && code <= 17)
                || atType == DrawingMark.AttributeTypes.PulloutPicture
                || atType == DrawingMark.AttributeTypes.Template)
            {
                DialogResult dlgresult;
                string txt = string.Empty;
                // Code 17 opens the symbol dialog. The others open the user-defined dialog, titled
                // with a fixed text for UDA and with the translated attribute name otherwise.
                if (code == 17)
                {
                    SymbolDialog symboldlg = new SymbolDialog(this.csLocalization);
                    dlgresult = symboldlg.ShowDialog(this);
                    txt = symboldlg.GetText();
                    symboldlg.Dispose();
                }
                else
                {
                    UserDefinedDialog udd = new UserDefinedDialog(this.csLocalization);
                    udd.Text = atType == DrawingMark.AttributeTypes.UDA ? this.csLocalization.GetText("Show User defined Attribute") : this.csLocalization.GetText(Drawings.GetTranslationValue(atType));
                    dlgresult = udd.ShowDialog(this);
                    txt = udd.GetText();
                    udd.Dispose();
                }
                // Nothing is added when the dialog is cancelled or returns empty text, so the list
                // and Items stay aligned.
                if (dlgresult == DialogResult.OK && txt != string.Empty)
                {
                    target.Items.Add(txt);
                    AddItems(code.ToString() + "." + txt);
                }
                // Returns so the option defaults below are not applied to text entries.
                return;
            }

            target.Items.Add(this.csLocalization.GetText(Drawings.GetTranslationValue(atType)));
            string defaultOptions = code == 4 || code > 17 && code < 20 ? ".0.0.0.0" : string.Empty;
            defaultOptions = code > 8 && code < 14 ? ".0.0.0" : defaultOptions;
            AddItems(code.ToString() + defaultOptions);
        }

        /// <summary>
        /// add items to function to list
        /// </summary>
        /// <param name="newItem">item to add</param>
        private void AddItems(string newItem)
        {
            // Puts '#' only between entries, so the first entry is stored bare and the string
            // never starts with a separator.
            if (Items != string.Empty)
            {
                Items = Items + "#" + newItem;
            }
            else
            {
                Items = newItem;
            }
        }

        /// <summary>
        /// Rebuilds the right list from Items with one row per '#' entry, so the row order follows
        /// the entry order.
        /// </summary>
        private void UpdateListBoxRight()
        {
            // Codes whose rows show the translated attribute name even when the entry carries
            // option fields.
            int[] nums = new int[]{
                                    Drawings.GetCodeValue(DrawingMark.AttributeTypes.Length),
                                    Drawings.GetCodeValue(DrawingMark.AttributeTypes.Number),
                                    Drawings.GetCodeValue(DrawingMark.AttributeTypes.CC),
                                    Drawings.GetCodeValue(DrawingMark.AttributeTypes.CCMin),
                                    Drawings.GetCodeValue(DrawingMark.AttributeTypes.CCMax),
                                    Drawings.GetCodeValue(DrawingMark.AttributeTypes.CCExact),
                                    Drawings.GetCodeValue(DrawingMark.AttributeTypes.CCTarget),
                                    Drawings.GetCodeValue(DrawingMark.AttributeTypes.LengthItemized1),
                                    Drawings.GetCodeValue(DrawingMark.AttributeTypes.LengthItemized2),
                                   };

            string modifier = string.Empty;
            lb_Mark_elements.Items.Clear();
            if (Items != null && Items != string.Empty)
            {
                string[] elements = Items.Split(new string[] { "#" }, StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < elements.Length; i++)
                {
                    int code = 0;
                    // A bare code such as "7" is shown by its translated name.
                    if (int.TryParse(elements[i], out code))
                    {
                        this.lb_Mark_elements.Items.Add(this.csLocalization.GetText(Drawings.GetTranslationValue((DrawingMark.AttributeTypes)code)));
                        continue;
                    }

                    string[] subelements = elements[i].Split('.');
                    // For other entries the text after the first three characters is taken, so a
                    // two-digit code and a dot such as "15.Text" yields "Text"; codes listed in
                    // nums replace it with the translated name.
                    if (elements[i].Length > 3)
                        modifier = elements[i].Substring(3);
                    if (int.TryParse(subelements[0], out code))
                    {
                        if (nums.Contains(code))
                        {
                            modifier = this.csLocalization.GetText(Drawings.GetTranslationValue((DrawingMark.AttributeTypes)code));
                        }
                        this.lb_Mark_elements.Items.Add(modifier);
                    }
                }
            }
        }



        /// <summary>
        /// The decimal and cc_1 combo boxes and their labels follow visible; cb_cc_2 shows only for
        /// type 4 and cb_datum_2 only for types 18 and 19, the two overlapping on the second row.
        /// </summary>
        private void ShowFormatControls(bool visible, int elementType)
        {
            this.lbl_1_4_5_9_10_11_12_13_180304.Visible = visible;
            this.cb_decimal_2.Visible = this.cb_decimal_1.Visible = this.lbl_decimal_u.Visible = this.lbl_decimal.Visible = visible;
            this.cb_cc_1.Visible = visible;
            this.cb_cc_2.Visible = visible && elementType == 4;
            this.cb_datum_2.Visible = visible && (elementType == 18 || elementType == 19);
        }

        /// <summary>
        /// Writes value into field fieldIndex of entry itemIndex and joins Items again; the right
        /// list is not touched because only option indexes change.
        /// </summary>
        private void EditSelectedItem(int itemIndex, int value, int fieldIndex)
        {
            if (Items != string.Empty)
            {
                string[] elements = Items.Split(new string[] { "#" }, StringSplitOptions.RemoveEmptyEntries);
                // An index out of range, including -1 when no row is selected, leaves Items
                // unchanged.
                if (itemIndex > -1 && itemIndex < elements.Length)
                {
                    int type = 0;
                    string[] elementDetails = elements[itemIndex].Split('.');
                    int arrayPos = fieldIndex;
                    // Only these codes accept option edits; any other entry, such as a text entry
                    // "15.Text", is left as it is.
                    List<int> typesWithOptions = new List<int> { 1, 4, 5, 9, 10, 11, 12, 13, 18, 19 };
                    if (int.TryParse(elementDetails[0], out type) && typesWithOptions.Contains(type))
                    {
                        bool AddIfEntryIsAvailable = false;
                        if(elementDetails.Length >= 4)
                        {
                            if(arrayPos == 4 && elementDetails.Length <= arrayPos)
                            {
                                elements[itemIndex] += ".0";
                                elementDetails = elements[itemIndex].Split('.');
                            }
                            AddIfEntryIsAvailable = true;
                        }
                        // Type 5 keeps its single option in field 1 whatever fieldIndex says.
                        // cb_start writes field 4, so a bare "5" is first extended to "5.0", and a
                        // chosen index of 2 gives "5.2".
                        if(type == 5)
                        {
                            if(elementDetails.Length == 1 && arrayPos == 4)
                            {
                                elements[itemIndex] += ".0";
                                elementDetails = elements[itemIndex].Split('.');
                            }
                            arrayPos = 1;
                            AddIfEntryIsAvailable = true;
                        }
                        // Entries with fewer than four parts that are not type 5 are never
                        // rewritten here.
                        if (AddIfEntryIsAvailable)
                        {
                            elementDetails[arrayPos] = value.ToString();
                            elements[itemIndex] = string.Join("."  , elementDetails);
                            Items = string.Join("#", elements);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Swaps the selected row with the next one; when the last row is selected nothing moves.
        /// </summary>
        private void MoveItemDown(ListBox listBox)
        {
            if (listBox.SelectedIndex < listBox.Items.Count - 1)
            {
                int value = listBox.SelectedIndex;
                // Items is swapped before the rows, so when SelectedIndex++ below raises
                // SelectedIndexChanged, the handler reads the entry that now sits at the new
                // index.
                SwapStoredItems(value, value + 1);
                object swapValue = listBox.Items[listBox.SelectedIndex];
                listBox.Items[listBox.SelectedIndex] = listBox.Items[listBox.SelectedIndex + 1];
                listBox.Items[listBox.SelectedIndex + 1] = swapValue;
                listBox.Refresh(); listBox.SelectedIndex++;
            }
        }

        /// <summary>
        /// Same steps as MoveItemDown but toward index 0; when the first row is selected nothing
        /// moves.
        /// </summary>
        private void MoveItemUp(ListBox listBox)
        {
            if (listBox.SelectedIndex > 0)
            {
                int value = listBox.SelectedIndex;
                SwapStoredItems(value, value - 1);
                object swapValue = listBox.Items[listBox.SelectedIndex];
                listBox.Items[listBox.SelectedIndex] = listBox.Items[listBox.SelectedIndex - 1];
                listBox.Items[listBox.SelectedIndex - 1] = swapValue;
                listBox.Refresh(); listBox.SelectedIndex--;
            }
        }

        /// <summary>
        /// Rebuilds Items from every entry except index itemNr, putting '#' only between kept
        /// entries. Example: "2#4.0.0.0.0#7" with itemNr 1 gives "2#7"; an index past the end keeps
        /// all entries, and removing the only entry leaves an empty string.
        /// </summary>
        private void RemoveStoredItem(int itemNr)
        {
            if (Items != string.Empty)
            {
                string[] elements = Items.Split(new string[] { "#" }, StringSplitOptions.RemoveEmptyEntries);
                string editString = string.Empty;
                for (int i = 0; i < elements.Length; i++)
                {
                    switch (i == itemNr)
                    {
                        case false:
                            if (editString != string.Empty)
                                editString = editString + "#" + elements[i];
                            else
                                editString = elements[i];
                            break;
                        default:
                            break;
                    }
                }
                Items = editString;
            }
        }

        /// <summary>
        /// Swaps two entries only when both indexes are below the entry count, otherwise Items
        /// stays unchanged. Example: "2#7#9" with 0 and 1 gives "7#2#9".
        /// </summary>
        private void SwapStoredItems(int itemNr, int itemNr2)
        {
            if (Items != string.Empty)
            {
                string[] elements = Items.Split(new string[] { "#" }, StringSplitOptions.RemoveEmptyEntries);
                int length = elements.Length;
                if (itemNr < length)
                {
                    switch (elements.Length > itemNr2 )
                    {
                        case false:
                            break;
                        default:
                            string item = elements[itemNr];
                            elements[itemNr] = elements[itemNr2];
                            elements[itemNr2] = item;
                            Items = string.Join("#", elements);
                            break;
                    }
                }
            }
        }


        /// <summary>
        /// Loads the selected entry's option fields into the combo boxes and shows the controls
        /// that apply. The entry is found by the row index, so this depends on row N matching entry
        /// N of Items.
        /// </summary>
        private void lb_Mark_elements_SelectedIndexChanged()
        {
            bool hasFormatOptions = false;

            int element = 0;
            int group1 = 0;
            int group2 = 0;
            int group3 = 0;
            int group4 = 0;
            int group5 = 0;
            // Items is split once here. Setting a combo box's SelectedIndex below raises its
            // handler, which rewrites Items through EditSelectedItem, but details keeps the values
            // read before those writes.
            string[] subelements = Items.Split(new string[] { "#" }, StringSplitOptions.RemoveEmptyEntries);
            string[] details = subelements[this.lb_Mark_elements.SelectedIndex].Split('.');

            if (int.TryParse(details[0], out element))
            {
                // Hidden first so it stays visible only for type 5.
                this.cb_start.Visible = false;
                switch (element)
                {
                    case 4:
                    case 19:
                    case 18:
                    case 9:
                    case 10:
                    case 11:
                    case 12:
                    case 13:
                        // Every combo box is reset to 0 first, so an entry with neither four nor
                        // five parts shows all first choices.
                        this.cb_decimal_1.SelectedIndex = 0;
                        this.cb_decimal_2.SelectedIndex = 0;
                        this.cb_cc_1.SelectedIndex = 0;
                        this.cb_cc_2.SelectedIndex = 0;
                        this.cb_datum_2.SelectedIndex = 0;
                        // Fields 1 to 3 go to cb_decimal_1, cb_decimal_2 and cb_cc_1; a fifth part
                        // goes to cb_cc_2 for type 4 and to cb_datum_2 for types 18 and 19.
                        // Example: "4.1.0.2.1" selects 1, 0, 2, then cc_2 index 1.
                        if (details.Length == 4) //std
                        {
                            int.TryParse(details[1], out group1);//decimal
                            int.TryParse(details[2], out group2);//datum
                            int.TryParse(details[3], out group3);//cc
                            this.cb_decimal_1.SelectedIndex = group1;
                            this.cb_decimal_2.SelectedIndex = group2;
                            this.cb_cc_1.SelectedIndex = group3;
                        }
                        else if (details.Length == 5) //"extended"
                        {
                            int.TryParse(details[1], out group1);//decimal
                            int.TryParse(details[2], out group2);//datum
                            int.TryParse(details[3], out group3);//cc
                            int.TryParse(details[4], out group4);//datum per item
                            this.cb_decimal_1.SelectedIndex = group1;
                            this.cb_decimal_2.SelectedIndex = group2;
                            this.cb_cc_1.SelectedIndex = group3;
                            if (element == 4)
                                this.cb_cc_2.SelectedIndex = group4;
                            else if (element == 19 || element == 18)
                                this.cb_datum_2.SelectedIndex = group4;
                        }
                        hasFormatOptions = true;
                        break;
                    // Type 5 has one option in its second part, 0 when absent; only cb_start is
                    // shown, and hasFormatOptions stays false so ShowFormatControls hides the
                    // rest.
                    case 5:
                        if (details.Length == 2)
                        {
                            int.TryParse(details[1], out group5);
                        }
                        this.cb_start.SelectedIndex = group5;
                        this.cb_start.Visible = true;
                        break;
                }
            }

            // Any other type, or an entry whose code does not parse, leaves hasFormatOptions
            // false, so the format controls are hidden.
            this.ShowFormatControls(hasFormatOptions, element);
        }
        #endregion // private functions


    }
}
