// Stand-in for Tekla Structures (Tekla.Structures.Dialog and .Dialog.UIControls), written from this
// program's calls only: the dialog base class with its attribute binding, the picture combo box, the
// save/load bar and the few static helpers the forms use. Plain WinForms, kept in memory and in text files.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace Tekla.Structures.Dialog
{
    /// <summary>Records which controls are bound to which attribute, of which type, through which property.</summary>
    public class StructuresExtender
    {
        private sealed class Binding { public string Name, TypeName, Property; }
        /// <summary>
        /// Bindings are kept in a plain dictionary filled by explicit calls; the real
        /// StructuresExtender is a designer extender component, and the forms designer sets these
        /// attribute names and properties for each control.
        /// </summary>
        private readonly Dictionary<Control, Binding> bindings = new Dictionary<Control, Binding>();
        private readonly List<Control> order = new List<Control>();

        private Binding Get(Control control)
        {
            if (control == null) throw new ArgumentNullException(nameof(control));
            Binding b;
            if (!bindings.TryGetValue(control, out b)) { b = new Binding(); bindings.Add(control, b); order.Add(control); }
            return b;
        }

        public void SetAttributeName(Control control, string name) { Get(control).Name = name; }
        public void SetAttributeTypeName(Control control, string typeName) { Get(control).TypeName = typeName; }
        public void SetBindPropertyName(Control control, string propertyName) { Get(control).Property = propertyName; }

        /// <summary>The attribute name, or null for a control that is not bound.</summary>
        public string GetAttributeName(Control control) { Binding b; return control != null && bindings.TryGetValue(control, out b) ? b.Name : null; }
        public string GetAttributeTypeName(Control control) { Binding b; return control != null && bindings.TryGetValue(control, out b) ? b.TypeName : null; }
        public string GetBindPropertyName(Control control) { Binding b; return control != null && bindings.TryGetValue(control, out b) ? b.Property : null; }

        /// <summary>Controls with a non-empty attribute name, in the order they were first named.</summary>
        public List<Control> BoundControls
        {
            get { return order.Where(c => !string.IsNullOrEmpty(bindings[c].Name)).ToList(); }
        }
    }

    /// <summary>Base of the program's dialogs: a Form whose bound controls are read and written by attribute.</summary>
    public class ApplicationFormBase : Form
    {
        /// <summary>What a blank text field reads as when a number is asked for.</summary>
        public const double EmptyValue = -2147483648.0;

        public readonly StructuresExtender structuresExtender = new StructuresExtender();

        public ApplicationFormBase() { }

        /// <summary>Scans the bound controls: each bound property must exist on its control.</summary>
        public void InitializeForm()
        {
            foreach (Control control in structuresExtender.BoundControls) BoundProperty(control);
        }

        public T GetAttributeValue<T>(Control control)
        {
            object raw = BoundProperty(control).GetValue(control, null);
            if (typeof(T) == typeof(string))
                return (T)(object)(Convert.ToString(raw, CultureInfo.InvariantCulture) ?? string.Empty);
            string text = raw as string;
            if (text != null)
            {
                if (text.Trim().Length == 0) return (T)Convert.ChangeType(EmptyValue, typeof(T), CultureInfo.InvariantCulture);
                try { return (T)Convert.ChangeType(text.Trim(), typeof(T), CultureInfo.InvariantCulture); }
                catch (FormatException)
                {
                    throw new FormatException("Attribute '" + structuresExtender.GetAttributeName(control) + "' (" + control.Name + "): '" + text + "' is not a " + typeof(T).Name + ".");
                }
            }
            if (raw is T) return (T)raw;
            return (T)Convert.ChangeType(raw, typeof(T), CultureInfo.InvariantCulture);
        }

        /// <summary>Writes a value into the bound property. An index outside a combo box's items is ignored.</summary>
        public void SetAttributeValue(Control control, object value)
        {
            PropertyInfo property = BoundProperty(control);
            Type type = property.PropertyType;
            object converted;
            if (type == typeof(string)) converted = Convert.ToString(value, CultureInfo.InvariantCulture) ?? string.Empty;
            else if (value == null || value is string && ((string)value).Trim().Length == 0) return;
            else if (type.IsInstanceOfType(value)) converted = value;
            else converted = Convert.ChangeType(value is string ? ((string)value).Trim() : value, type, CultureInfo.InvariantCulture);

            ComboBox combo = control as ComboBox;
            if (combo != null && property.Name == "SelectedIndex")
            {
                UIControls.ImageListComboBox pictures = combo as UIControls.ImageListComboBox;
                if (pictures != null) pictures.SyncItems();
                int index = (int)converted;
                if (index < -1 || index >= combo.Items.Count) return;
            }
            property.SetValue(control, converted, null);
        }

        private PropertyInfo BoundProperty(Control control)
        {
            if (control == null) throw new ArgumentNullException(nameof(control));
            string name = structuresExtender.GetBindPropertyName(control);
            if (string.IsNullOrEmpty(name)) name = control is ComboBox ? "SelectedIndex" : "Text";
            PropertyInfo property = control.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
            if (property == null || !property.CanRead || !property.CanWrite)
                throw new InvalidOperationException("Control '" + control.Name + "' (" + control.GetType().Name + ") has no read/write property '" + name + "'.");
            return property;
        }
    }

    public static class Dialogs
    {
        /// <summary>Nothing in the stand-in depends on the dialog settings, so the value is not kept.</summary>
        public static void SetSettings(string settings) { }
    }
}

namespace Tekla.Structures.Dialog.UIControls
{
    /// <summary>A drop-down list whose items are the images of its ImageList (item i = image i).</summary>
    public class ImageListComboBox : ComboBox
    {
        private ImageList imageList;
        private ToolTip toolTip;
        private string toolTipText = string.Empty;

        public event EventHandler ImageListComboBoxSelectedIndexChanged;

        public ImageListComboBox()
        {
            DropDownStyle = ComboBoxStyle.DropDownList;
            DrawMode = DrawMode.OwnerDrawFixed;
        }

        public ImageList ImageList
        {
            get { return imageList; }
            set
            {
                imageList = value;
                if (value != null) ItemHeight = Math.Max(value.ImageSize.Height + 2, 1);
                SyncItems();
            }
        }

        public string ToolTipText
        {
            get { return toolTipText; }
            set
            {
                toolTipText = value ?? string.Empty;
                if (toolTip == null) toolTip = new ToolTip();
                toolTip.SetToolTip(this, toolTipText);
            }
        }

        public override int SelectedIndex
        {
            get { return base.SelectedIndex; }
            set { SyncItems(); base.SelectedIndex = value; }
        }

        /// <summary>Makes the items match the images (images may be added after the list was assigned).</summary>
        internal void SyncItems()
        {
            int count = imageList == null ? 0 : imageList.Images.Count;
            if (Items.Count == count) return;
            BeginUpdate();
            while (Items.Count > count) Items.RemoveAt(Items.Count - 1);
            while (Items.Count < count) Items.Add(Items.Count);
            EndUpdate();
        }

        protected override void OnHandleCreated(EventArgs e) { SyncItems(); base.OnHandleCreated(e); }
        protected override void OnDropDown(EventArgs e) { SyncItems(); base.OnDropDown(e); }

        protected override void OnSelectedIndexChanged(EventArgs e)
        {
            base.OnSelectedIndexChanged(e);
            ImageListComboBoxSelectedIndexChanged?.Invoke(this, e);
        }

        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            e.DrawBackground();
            if (imageList != null && e.Index >= 0 && e.Index < imageList.Images.Count)
            {
                Size size = imageList.ImageSize;
                imageList.Draw(e.Graphics, e.Bounds.Left + 1, e.Bounds.Top + Math.Max(0, (e.Bounds.Height - size.Height) / 2), e.Index);
            }
            e.DrawFocusRectangle();
            base.OnDrawItem(e);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && toolTip != null) { toolTip.Dispose(); toolTip = null; }
            base.Dispose(disposing);
        }
    }

    /// <summary>
    /// Save/load bar: saves the bound values of its form to &lt;name&gt;.&lt;Extension&gt; in the model's
    /// "attributes" folder, one "attributeName value" line per bound control, and loads them back.
    /// </summary>
    public class SaveLoad : UserControl
    {
        private readonly ComboBox names = new ComboBox();
        private readonly Button loadButton = new Button();
        private readonly Button saveButton = new Button();
        private string extension;

        /// <summary>Raised after a file has been loaded into the form's controls.</summary>
        public event EventHandler AttributesLoaded;

        public SaveLoad()
        {
            loadButton.Text = "Load";
            saveButton.Text = "Save as";
            names.DropDownStyle = ComboBoxStyle.DropDown;
            FlowLayoutPanel row = new FlowLayoutPanel { Dock = DockStyle.Fill, WrapContents = false };
            foreach (Control c in new Control[] { loadButton, names, saveButton }) { c.Margin = new Padding(2); row.Controls.Add(c); }
            names.Width = 160;
            Controls.Add(row);
            Height = 30;
            loadButton.Click += (s, e) => Run(() => Load(names.Text));
            saveButton.Click += (s, e) => Run(() => Save(names.Text));
        }

        /// <summary>File extension without the dot; empty means the form's name.</summary>
        public string Extension
        {
            get
            {
                if (!string.IsNullOrEmpty(extension)) return extension;
                Form form = FindForm();
                return form == null ? "attributes" : (string.IsNullOrEmpty(form.Name) ? form.GetType().Name : form.Name);
            }
            set { extension = (value ?? string.Empty).TrimStart('.'); }
        }

        public string AttributesFolder
        {
            get { return Path.Combine(new Tekla.Structures.Model.Model().GetInfo().ModelPath ?? string.Empty, "attributes"); }
        }

        public string GetFilePath(string name) { return Path.Combine(AttributesFolder, name + "." + Extension); }

        /// <summary>Names (without extension) of the saved files, sorted.</summary>
        public List<string> GetSavedNames()
        {
            if (!Directory.Exists(AttributesFolder)) return new List<string>();
            return Directory.GetFiles(AttributesFolder, "*." + Extension)
                .Where(f => string.Equals(Path.GetExtension(f), "." + Extension, StringComparison.OrdinalIgnoreCase))
                .Select(Path.GetFileNameWithoutExtension).OrderBy(n => n, StringComparer.OrdinalIgnoreCase).ToList();
        }

        public void Save(string name)
        {
            ApplicationFormBase form = OwnerForm();
            CheckName(name);
            Directory.CreateDirectory(AttributesFolder);
            List<string> lines = new List<string>();
            foreach (Control control in form.structuresExtender.BoundControls)
            {
                string value = form.GetAttributeValue<string>(control);
                lines.Add(form.structuresExtender.GetAttributeName(control) + " " + value.Replace("\\", "\\\\").Replace("\r", "\\r").Replace("\n", "\\n"));
            }
            File.WriteAllLines(GetFilePath(name), lines);
            RefreshNames(name);
        }

        /// <summary>Loads a saved file into the bound controls, then raises AttributesLoaded.</summary>
        public new void Load(string name)
        {
            ApplicationFormBase form = OwnerForm();
            CheckName(name);
            Dictionary<string, string> values = new Dictionary<string, string>();
            foreach (string line in File.ReadAllLines(GetFilePath(name)))
            {
                if (line.Length == 0) continue;
                int space = line.IndexOf(' ');
                string key = space < 0 ? line : line.Substring(0, space);
                values[key] = space < 0 ? string.Empty : Unescape(line.Substring(space + 1));
            }
            foreach (Control control in form.structuresExtender.BoundControls)
            {
                string value;
                if (values.TryGetValue(form.structuresExtender.GetAttributeName(control), out value)) form.SetAttributeValue(control, value);
            }
            RefreshNames(name);
            AttributesLoaded?.Invoke(this, EventArgs.Empty);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if (!DesignMode) Run(() => RefreshNames(names.Text));
        }

        private void RefreshNames(string current)
        {
            names.Items.Clear();
            names.Items.AddRange(GetSavedNames().ToArray<object>());
            names.Text = current;
        }

        private ApplicationFormBase OwnerForm()
        {
            ApplicationFormBase form = FindForm() as ApplicationFormBase;
            if (form == null) throw new InvalidOperationException("SaveLoad must be placed on an ApplicationFormBase.");
            return form;
        }

        private static void CheckName(string name)
        {
            if (string.IsNullOrWhiteSpace(name) || name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
                throw new ArgumentException("Invalid attribute file name: '" + name + "'.", nameof(name));
        }

        private static string Unescape(string s)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder(s.Length);
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] != '\\' || i + 1 == s.Length) { sb.Append(s[i]); continue; }
                char c = s[++i];
                sb.Append(c == 'n' ? '\n' : c == 'r' ? '\r' : c);
            }
            return sb.ToString();
        }

        private void Run(Action action)
        {
            try { action(); }
            catch (Exception ex) when (ex is IOException || ex is ArgumentException || ex is UnauthorizedAccessException || ex is FormatException || ex is InvalidOperationException)
            {
                MessageBox.Show(this, ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }

    public static class EnvironmentFiles
    {
        /// <summary>
        /// The model's "attributes" folder and the model folder, then the folders named by XS_PROJECT, XS_FIRM and
        /// XS_SYSTEM (';'-separated lists allowed); options that are not set are skipped.
        /// </summary>
        public static List<string> GetStandardPropertyFileDirectories()
        {
            List<string> dirs = new List<string>();
            string model = new Tekla.Structures.Model.Model().GetInfo().ModelPath;
            if (!string.IsNullOrEmpty(model)) { dirs.Add(Path.Combine(model, "attributes")); dirs.Add(model); }
            foreach (string option in new[] { "XS_PROJECT", "XS_FIRM", "XS_SYSTEM" })
            {
                string value = string.Empty;
                if (!TeklaStructuresSettings.GetAdvancedOption(option, ref value) || string.IsNullOrEmpty(value)) continue;
                foreach (string dir in value.Split(';').Select(d => d.Trim()).Where(d => d.Length > 0))
                    if (!dirs.Contains(dir, StringComparer.OrdinalIgnoreCase)) dirs.Add(dir);
            }
            return dirs;
        }

        /// <summary>Distinct names (without extension) of the files with that extension in those folders, folder by folder.</summary>
        public static List<string> GetMultiDirectoryFileList(List<string> directories, string extension)
        {
            string ext = "." + (extension ?? string.Empty).TrimStart('.');
            List<string> result = new List<string>();
            foreach (string dir in directories ?? new List<string>())
            {
                if (string.IsNullOrEmpty(dir) || !Directory.Exists(dir)) continue;
                foreach (string file in Directory.GetFiles(dir, "*" + ext).OrderBy(f => f, StringComparer.OrdinalIgnoreCase))
                {
                    if (!string.Equals(Path.GetExtension(file), ext, StringComparison.OrdinalIgnoreCase)) continue;
                    string name = Path.GetFileNameWithoutExtension(file);
                    if (!result.Contains(name, StringComparer.OrdinalIgnoreCase)) result.Add(name);
                }
            }
            return result;
        }
    }

    public static class LocalizeForm
    {
        /// <summary>The stand-in has no translations: every text is its own translation.</summary>
        public sealed class Texts { public string GetText(string text) { return text; } }

        public static Texts Localization { get; } = new Texts();
    }

    public class BindableRadioButton : RadioButton { }

    /// <summary>Named only through typeof; deliberately without a non-public IsNotComponentDialog property.</summary>
    public class Component { }
}
