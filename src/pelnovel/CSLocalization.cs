using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;

using Tekla.Structures.Dialog.UIControls;
using Tekla.Structures.Model;

namespace pelnovel
{
    /// <summary>
    /// Loads the application, .NET dialog and common string tables for the Tekla language, and
    /// localizes WinForms controls through per-type functions.
    /// </summary>
    public class CSLocalization
    {
        /// <summary>
        /// Takes the localization instance so that the static localizer functions can call Get.
        /// </summary>
        private delegate void LocalizerAction(CSLocalization localization, object o);

		private const string LOCALIZATION_TAG_DEFAULT = "albl_";

		private const string COMMON_STRINGS_LOCALIZATION_FILE_NAME = "CS_Common_strings.ail";
		private const string DOTNET_STRINGS_FILE_NAME             = "DotNetDialogStrings.ail";
		private const string COMMON_STRINGS_FOLDER_NAME           = "DotAppsStrings";

		private const string PropertyNameText             = "Text";
		private const string PropertyNameToolTipText      = "ToolTipText";
		private const string PropertyNameColumnHeaderText = "HeaderText";

        #region Fields

        /// <summary>
        /// For some types of the controls (e.g. data grid, combo box, list box, ...) control's properties
        /// like header text, item values, item tool tips etc. should be localized separately.
        /// This dictionary maps a type of the control to localization function.
        /// </summary>
        private readonly Dictionary<Type, LocalizerAction> _LocalizationDictionary = new Dictionary<Type, LocalizerAction>();
        private string _ProgramDirectory;
        private StringTable  _ApplicationStrings;
        private StringTable  _CommonStrings;
        private FileInfo _StringsFileApp;
        private FileInfo _StringsFileCommon;
        private string   _Language;
        private StringTable  _DotNetStrings;
        private FileInfo _FileDotNet;
        private string _InstallationDirectoryApp = string.Empty;



        #endregion

        /// <summary>
        /// Constructs a CSLocalization object with default properties
        /// </summary>
        public CSLocalization(string file = "")
        {
	        _InstallationDirectoryApp = string.Empty;
	        _LocalizationDictionary = new Dictionary<Type, LocalizerAction>();
            try
            {
                // Any failure here falls back to "English", under which Get leaves every tagged
                // string as it is.
                Tekla.Structures.Dialog.Dialogs.SetSettings(string.Empty);
                _Language = (string)Tekla.Structures.Datatype.Settings.GetValue("XS_LANGUAGE");
            }
            catch
            {
                _Language = "English";
            }

            // Failures are ignored, so file fields may stay null. The tables below then become
            // empty.
            try
            {
		        InitializeLocalization(file);
            }
			catch
			{

			}

			InitializeLocalizationStrings();
        }

        /// <summary>
        /// Gets localized string from localized strings file
        /// </summary>
        /// <param name="text"></param>
        /// <returns>Localized string if found, input string otherwise</returns>
        public string GetText(string text)
        {
            // An empty input is returned without any lookup.
            string localized = text;
            if (text != string.Empty)
            {
	            // The first table that holds the key for the current language wins: application
	            // strings, then .NET dialog strings, then common strings, and finally the Tekla
	            // form localization.
	            if (_ApplicationStrings.ContainsKey(_Language) && _ApplicationStrings[_Language].ContainsKey(text))
		            localized = _ApplicationStrings[_Language][text];
	            else if (_DotNetStrings.ContainsKey(_Language) && _DotNetStrings[_Language].ContainsKey(text))
		            localized = _DotNetStrings[_Language][text];
	            else if (_CommonStrings.ContainsKey(_Language) && _CommonStrings[_Language].ContainsKey(text))
		            localized = _CommonStrings[_Language][text];
	            else
	            {
                    try
                    {
                        // Last resort. Any exception returns the input unchanged.
                        localized = Tekla.Structures.Dialog.UIControls.LocalizeForm.Localization.GetText(text);
                    }
                    catch
                    {
                        localized = text;
                    }
	            }
            }

            return localized;
        }

        public string GetText(string text, string textEnglish)
        {
	        var localized = GetText(text);
	        // A result that still begins with the tag counts as untranslated, so the caller's
	        // English text is used instead.
	        if (localized.StartsWith(LOCALIZATION_TAG_DEFAULT))
				localized = textEnglish;

	        return localized;
        }

        /// <summary>
        /// Localizes form's root control and its children
        /// </summary>
        /// <param name="control"></param>
        public void Localize(Control control)
        {
	        // A component dialog is skipped whole, including menus and children.
	        if (IsComponentDialog(control))
			return;

            Form form = control as Form;
            if (form != null)
            {
	            if (form.Menu != null)
		            foreach (MenuItem item in form.Menu.MenuItems)
			            Localize(item);
            }

            // Children are localized before the control itself.
            foreach (Control childControl in control.Controls)
	            Localize(childControl);

            if (control.ContextMenu != null)
	            foreach (MenuItem item in control.ContextMenu.MenuItems)
		            Localize(item);

            if (control.ContextMenuStrip != null)
	            LocalizeCommon(control.ContextMenuStrip);

            LocalizeCommon(control);
        }

        public void Localize(MenuItem menuItem)
        {
            foreach (MenuItem subItem in menuItem.MenuItems)
                Localize(subItem);

            LocalizeCommon(menuItem);
        }

        private bool IsComponentDialog(Control control)
        {
	        // The non-public property is read by reflection. If it does not exist, every control
	        // is localized. If it reads true, the control and all its children are skipped.
	        PropertyInfo property = typeof (Component).GetProperty("IsNotComponentDialog", BindingFlags.Instance | BindingFlags.NonPublic);
	        if (property != null)
	            return control != null && (bool) property.GetValue(control, null);

	        return false;
        }

        /// <summary>
        /// Finds a setting value in the set of settings
        /// </summary>
        /// <param name="key"></param>
        /// <param name="settings"></param>
        /// <returns></returns>
        string ReadSetting(string key, string[] settings)
        {
            // Matches lines whose key part is "XS: <key>" and returns the trimmed text after the
            // first '='. %NAME% references are expanded from the same lines. For example, "XS:
            // XS_PROGRAM = %XS_PROGRAM_DEFAULT_DIR%\bin" with the default dir set to C:\T gives
            // "C:\T\bin".
            var rule = settings.FirstOrDefault(s => s.Split('=')[0].Trim() == "XS: " + key);

            if (rule != null)
            {
                try
                {
                	rule = rule.Substring(rule.IndexOf('=') + 1).Trim();
                    while (rule.IndexOf('%') >= 0)
                    {
                        // An unpaired '%' gives s2 == -1, and Substring then throws. The catch
                        // turns that into an empty result.
                        int s1 = rule.IndexOf('%');
                        int s2 = rule.IndexOf('%', s1 + 1);

                        string value = ReadSetting(rule.Substring(s1 + 1, s2 - s1 - 1), settings);
                        // Replace swaps every occurrence of the same reference at once. A
                        // reference to a missing key becomes an empty string.
                        rule = rule.Replace(rule.Substring(s1, s2 - s1 + 1), value);
                    }
                }
                catch (Exception ex)
                {
                    ex.ToString();
                    rule = null;
                }
            }

            if (rule == null)
            {
	            return string.Empty;
            }
            return rule;
        }

        string Get(string text)
        {
            string	str = text;
            if (text != null)
            {
                // Only tagged strings are translated, and only when the language is not English
                // (case-insensitive). Everything else, including untagged text, comes back
                // unchanged. Null comes back as null, which callers use to skip writing.
                bool tag = text.StartsWith(LOCALIZATION_TAG_DEFAULT);
                if (tag && _Language != null)
                {
                    if (!StringComparer.OrdinalIgnoreCase.Equals(_Language, "English"))
                    {
	                    str = GetText(text);
                    }
                }
            }
            return str;
        }

		#region Localizing helper functions

		private void RegisterLocalizationFunction(LocalizerAction localize, params Type[] types)
		{
			foreach (Type type in types)
			{
				// A later registration for the same type replaces the earlier one. Null types are
				// ignored.
				if (type != null)
					_LocalizationDictionary[type] = localize;
			}
		}


		/// <summary>
		/// Localizes string properties of a control by using a localization function provided by the dictionary of function->type/types.
		/// </summary>
		/// <param name="o"></param>
		void LocalizeCommon(object o)
		{
			// The type of the object may be derived from a base type which was not explicitly registered with the localization dictionary.
			// Let's find the first base type which was registered.
			var type = o.GetType();
			// Walks from the runtime type up its base types and uses the first registered entry.
			// Object itself is never checked. A type with no registered ancestor is left
			// untouched.
			while (type.BaseType != null)
			{
				LocalizerAction localizationFunc;
				if (_LocalizationDictionary.TryGetValue(type, out localizationFunc))
				{
					// A null registration stops the walk, so registered types and their subclasses
					// are never localized, even if a base type has a function.
					if (localizationFunc == null)
					 break;

					localizationFunc(this, o);
					return;
				}

				type = type.BaseType;
			}
		}

		#endregion Localizing helper functions

		#region Localizing initialization

		/// <summary>
		/// Initializes localization of special types of controls. For some types of the controls (data grid, combo box, list box, ...)
		/// control's properties like header text, item values, item tool tips etc. should be localized separately.
		/// </summary>
		void RegisterLocalizationFunctions()
		{
			RegisterLocalizationFunction(new ControlLocalizers.PropertyLocalizer(PropertyNameText).Localize, typeof(Button), typeof(CheckBox), typeof(Form), typeof(GroupBox), typeof(Label), typeof(MenuItem), typeof(BindableRadioButton), typeof(RadioButton), typeof(TextBox), typeof(TabPage));
			RegisterLocalizationFunction(ControlLocalizers.LocalizeDataGrid, typeof(DataGridView));
			RegisterLocalizationFunction(ControlLocalizers.LocalizeImageListCombo, typeof(ImageListComboBox));
			RegisterLocalizationFunction(ControlLocalizers.LocalizeListControls, typeof(CheckedListBox), typeof(ComboBox), typeof(ListBox), typeof(ListControl), typeof(ListView), typeof(TreeView));
			RegisterLocalizationFunction(ControlLocalizers.LocalizeToolStrip, typeof(ToolStrip), typeof(MenuStrip), typeof(ContextMenu));
			// Null marks these types as intentionally skipped. See LocalizeCommon.
			RegisterLocalizationFunction(null, typeof(FlowLayoutPanel), typeof(TableLayoutPanel), typeof(HScrollBar), typeof(VScrollBar));
		}

		/// <summary>
		/// Initializes localized strings from resource language dictionary and global language strings
		/// </summary>
		void InitializeLocalizationStrings()
		{
			// Each table falls back to empty on its own, including when a file field was left null
			// because initialization failed. GetText relies on none of the tables being null.
			try
			{
				_DotNetStrings = new StringTable(_FileDotNet);
			}
			catch
			{
				_DotNetStrings = new StringTable();
			}

			try
			{
				_CommonStrings = new StringTable(_StringsFileCommon);
			}
			catch
			{
				_CommonStrings = new StringTable();
			}

			try
			{
				_ApplicationStrings = new StringTable(_StringsFileApp);
			}
			catch
			{
				_ApplicationStrings = new StringTable();
			}

			try
			{
				RegisterLocalizationFunctions();
			}
			catch
			{
			}
		}

		/// <summary>
		/// Initializes localization of the CSLocalization object by using parameters
		/// </summary>
		void InitializeLocalization(string file)
		{
	        const string BuiltInSettingsFile    = "ProgramDirectories.ini";
			const string FieldProgramDefault  = "XS_PROGRAM_DEFAULT_DIR";
			const string FieldProgramSetting  = "XS_PROGRAM";

			// Tekla advanced options are tried first. The ini file next to the executable is read
			// only if either value is blank, and it then overwrites both.
			Misc.GetTeklaAdvancedOption(FieldProgramDefault, ref _InstallationDirectoryApp);
			Misc.GetTeklaAdvancedOption(FieldProgramSetting, ref _ProgramDirectory);

			if (string.IsNullOrWhiteSpace(_ProgramDirectory) || string.IsNullOrWhiteSpace(_InstallationDirectoryApp))
			{
				try
				{
					string[] setting = File.ReadAllLines(Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), BuiltInSettingsFile));
					_InstallationDirectoryApp = ReadSetting(FieldProgramDefault, setting);
					_ProgramDirectory         = ReadSetting(FieldProgramSetting, setting);
				}
				catch
				{
				}
			}

			_ProgramDirectory = Path.Combine(_ProgramDirectory, COMMON_STRINGS_FOLDER_NAME, Path.GetFileNameWithoutExtension(file));

			// Frame 0 is this method, frame 1 the constructor and frame 2 the code that created
			// this object, so the application strings file is looked up next to the caller's
			// assembly. Adding or removing a call level between the caller and this line changes
			// which assembly is used.
			string assemblyDir      = Path.GetDirectoryName(new StackTrace().GetFrame(2).GetMethod().DeclaringType.Assembly.Location);
			_StringsFileApp = new FileInfo(Path.Combine(assemblyDir, file));
			// Search order. If the application file sits beside the calling assembly, the shared
			// files are looked up there too, falling back to the installation's DotAppsStrings
			// folder.
			if (_StringsFileApp.Exists)
			{
				_FileDotNet = new FileInfo(Path.Combine(assemblyDir, DOTNET_STRINGS_FILE_NAME));
				if (!_FileDotNet.Exists)
					_FileDotNet = new FileInfo(Path.Combine(_InstallationDirectoryApp, COMMON_STRINGS_FOLDER_NAME, DOTNET_STRINGS_FILE_NAME));

				_StringsFileCommon = new FileInfo(Path.Combine(assemblyDir, COMMON_STRINGS_LOCALIZATION_FILE_NAME));
				if (!_StringsFileCommon.Exists)
					_StringsFileCommon = new FileInfo(Path.Combine(_InstallationDirectoryApp, COMMON_STRINGS_FOLDER_NAME, COMMON_STRINGS_LOCALIZATION_FILE_NAME));
			}
			else
			{
				// With an empty file name, the combined path is the directory itself, and
				// FileInfo.Exists is false for a directory. That is how the no-file case reaches
				// this branch, which loads only the shared files.
				if (Directory.Exists(assemblyDir) && string.IsNullOrWhiteSpace(file))
				{
					_FileDotNet = new FileInfo(Path.Combine(assemblyDir, DOTNET_STRINGS_FILE_NAME));
					if (!_FileDotNet.Exists)
						_FileDotNet = new FileInfo(Path.Combine(_InstallationDirectoryApp, COMMON_STRINGS_FOLDER_NAME, DOTNET_STRINGS_FILE_NAME));

					_StringsFileCommon = new FileInfo(Path.Combine(assemblyDir, COMMON_STRINGS_LOCALIZATION_FILE_NAME));
					if (!_StringsFileCommon.Exists)
						_StringsFileCommon = new FileInfo(Path.Combine(_InstallationDirectoryApp, COMMON_STRINGS_FOLDER_NAME, COMMON_STRINGS_LOCALIZATION_FILE_NAME));
				}
				else if (Directory.Exists(_ProgramDirectory))
				{
					_StringsFileApp = new FileInfo(Path.Combine(_ProgramDirectory, file));
					if (!_StringsFileApp.Exists)
						_StringsFileApp = new FileInfo(Path.Combine(_InstallationDirectoryApp, COMMON_STRINGS_FOLDER_NAME, file));

					_FileDotNet = new FileInfo(Path.Combine(_ProgramDirectory, DOTNET_STRINGS_FILE_NAME));
					if (!_FileDotNet.Exists)
						_FileDotNet = new FileInfo(Path.Combine(_InstallationDirectoryApp, COMMON_STRINGS_FOLDER_NAME, DOTNET_STRINGS_FILE_NAME));

					_StringsFileCommon = new FileInfo(Path.Combine(_ProgramDirectory, COMMON_STRINGS_LOCALIZATION_FILE_NAME));
					if (!_StringsFileCommon.Exists)
						_StringsFileCommon = new FileInfo(Path.Combine(_InstallationDirectoryApp, COMMON_STRINGS_FOLDER_NAME, COMMON_STRINGS_LOCALIZATION_FILE_NAME));
				}
				else
				{
					// Existence is not checked here. A missing file just yields an empty table.
					_StringsFileApp = new FileInfo(Path.Combine(_InstallationDirectoryApp, COMMON_STRINGS_FOLDER_NAME, file));
					_FileDotNet = new FileInfo(Path.Combine(_InstallationDirectoryApp, COMMON_STRINGS_FOLDER_NAME, DOTNET_STRINGS_FILE_NAME));
					_StringsFileCommon = new FileInfo(Path.Combine(_InstallationDirectoryApp, COMMON_STRINGS_FOLDER_NAME, COMMON_STRINGS_LOCALIZATION_FILE_NAME));
				}
			}
		}

		#endregion

		#region Localization file parser

		/// <summary>
		/// Class represents localized strings
		/// </summary>
		private class StringTable : Dictionary<string, Dictionary<string, string>>
		{

			private readonly Regex _RegexLang;
			private readonly Regex _RegexLocalizedString;
			private readonly Regex _RegexString;

			private FileInfo _TextFile;

			public StringTable(FileInfo file)
				: this()
			{
				_TextFile = file;

				if (_TextFile.Exists)
				{
					ReadFile();
				}
			}

			///<summary>
			/// Constructs an empty table of localized strings.
			///</summary>
			public StringTable()
			{
				_TextFile = null;
				// Takes the text inside the first pair of double quotes (lazy), without the
				// quotes.
				_RegexString = new Regex(@"(?<="").+?(?="")");
				// Takes the text after "]" plus spaces, tabs or colons and an opening quote, up to
				// the last quote on the line (greedy).
				_RegexLocalizedString = new Regex(@"(?<=\][ \t\:]+\"").+(?=\"")");
				_RegexLang = new Regex(@"\[[:a-zA-Z0-9-?_ ]+\]");
			}

	        string ReadString(string input)
	        {
		        // Each ":N?" code, where N is 1 to 9 or any two digits, must equal one of the
		        // BitConvert constants and is returned unchanged. Any other code throws, which
		        // ends reading of the whole file in ReadFile, so groups after it are lost.
		        string strResult = Regex.Replace(input, @"((:[1-9])|(:\d\d))\?", match =>
		        {
			        string group = match.Value;
			        switch (group)
			        {
				        case BitConvert.TAIL_COUNTERCLOCKWISE:
					        return BitConvert.TAIL_COUNTERCLOCKWISE;
				        case BitConvert.TAIL_CLOCKWISE:
					        return BitConvert.TAIL_CLOCKWISE;
				        case BitConvert.TAIL_STRAIGHT:
					        return BitConvert.TAIL_STRAIGHT;
				        case BitConvert.FILLET_180:
					        return BitConvert.FILLET_180;
				        case BitConvert.FILLET_90:
					        return BitConvert.FILLET_90;
				        case BitConvert.FILLET_0:
					        return BitConvert.FILLET_0;
				        case BitConvert.BEND_BACKSIDE_DIAMETER:
					        return BitConvert.BEND_BACKSIDE_DIAMETER;
				        case BitConvert.BEND_BACKSIDE_RADIUS:
					        return BitConvert.BEND_BACKSIDE_RADIUS;
			        }
			        throw new InvalidOperationException();
		        });

		        return strResult;
	        }

	        /// <summary>
	        /// Parse through the text file and buffer localization string in the Dictionary with the format
	        /// {"English", "Localized String"}
	        /// </summary>
	        protected void ReadFile()
			{
		        try
		        {
			        using (StreamReader reader = new StreamReader(_TextFile.FullName))
				        ReadInitialFile(reader);
		        }
		        catch {}
	        }

			/// <summary>
			/// Find language of a group and return the language
			/// </summary>
			/// <param name="input"></param>
			/// <returns></returns>
	        string FindLanguage(string input)
			{
				var language = _RegexLang.Match(input);
				return language.Groups[0].Value.Trim('[', ']');
			}

			/// <summary>
			/// Search in a element and store its all localization strings in a dictionary
			/// </summary>
			/// <param name="aReader"></param>
			/// <param name="translations"></param>
	        void FindString(TextReader aReader, ref Dictionary<string, string> translations)
			{
				// Read till the end of the group is reached
		        var line = string.Empty;
		        // Reads ELEMENT lines until a line containing END_GROUP. If the file ends first,
		        // ReadLine returns null and the exception ends reading in ReadFile. The unfinished
		        // group is not added, but earlier groups are kept.
		        while (!line.Contains("END_GROUP"))
		        {
			        line = aReader.ReadLine();
			        if (line.Contains("ELEMENT"))
			        {
				        string original;
				        string localizedString = string.Empty;
				        try
				        {
					        var english = _RegexString.Match(line);
					        var localized = _RegexLocalizedString.Match(line);
					        original = english.Groups[0].Value.Replace(@"""""", string.Empty);
					        localizedString = localized.Groups[0].Value;
				        }
				        catch
				        {
					        original = string.Empty;
					        localizedString = string.Empty;
				        }

				        // Elements without a quoted key are skipped.
				        if (original == string.Empty)
					        continue;

				        // For a duplicate key within a group, the first translation is kept.
				        if (!translations.ContainsKey(original))
					        translations.Add(original, ReadString(localizedString));
			        }
		        }
	        }

			/// <summary>
			/// Read language file initially and store its data to the dictionary
			/// </summary>
			/// <param name="reader"></param>
			void ReadInitialFile(StreamReader reader)
			{
		        while (!reader.EndOfStream)
		        {
			        string line = reader.ReadLine();
			        if (line != null && line.Contains("GROUP"))
			        {
				        string language = FindLanguage(line);
				        Dictionary<string, string> translations = new Dictionary<string, string>();
				        FindString(reader, ref translations);
				        // For a repeated language group, the first is kept and later ones are
				        // discarded, not merged.
				        if (!ContainsKey(language))
					        Add(language, translations);
			        }
		        }
	        }
		}

		#endregion

		/// <summary>
		/// Functions localizing string properties of special types of controls
		/// </summary>
		private class ControlLocalizers
		{
			/// <summary>
			/// Localizes string properties of a data grid view
			/// </summary>
			/// <param name="localization"></param>
			/// <param name="o"></param>
			public static void LocalizeDataGrid(CSLocalization localization, object o)
			{
				Control control = o as Control;
				if (control == null)
					return;

				DataGridView dgv = control as DataGridView;
				if (dgv == null)
					return;

				// Get arrays of properties to localize
				PropertyLocalizer colHeaderText = new PropertyLocalizer(PropertyNameColumnHeaderText);
				PropertyLocalizer colToolTipText = new PropertyLocalizer(PropertyNameToolTipText);

				// Value fields
				for (int c = 0; c < dgv.Columns.Count; c++)
				{
					colHeaderText.Localize(localization, dgv.Columns[c]);
					colToolTipText.Localize(localization, dgv.Columns[c]);
				}

				// Combo box values
				foreach (DataGridViewColumn col in dgv.Columns)
				{
					if (col is DataGridViewComboBoxColumn)
					{
						DataGridViewComboBoxColumn comboCol = (DataGridViewComboBoxColumn)col;
						for (int i = 0; i < comboCol.Items.Count; i++)
						{
							// Non-string items become null and are left unchanged.
							string translation = localization.Get(comboCol.Items[i] as string);
							if (translation != null)
								comboCol.Items[i] = translation;
						}
					}
					else if (col is DataGridViewButtonColumn)
					{
						DataGridViewButtonColumn buttonCol = (DataGridViewButtonColumn)col;
						string translation = localization.Get(buttonCol.Text);
						if (translation != null)
							buttonCol.Text = translation;
					}
				}
			}

			/// <summary>
			/// Localizes string properties of ImageListComboBox
			/// </summary>
			/// <param name="localization"></param>
			/// <param name="o"></param>
			public static void LocalizeImageListCombo(CSLocalization localization, object o)
			{
				Control control = o as Control;
				if (control == null)
					return;

				if (control is ImageListComboBox)
				{
					try
					{
						ImageListComboBox imageListComboBox = ((ImageListComboBox)control);
						string translation = localization.Get(imageListComboBox.ToolTipText);
						if (translation != null)
							imageListComboBox.ToolTipText = translation;
					}
					catch (Exception)
					{
					}
				}
			}

			/// <summary>
			/// Localizes string items of list, combo box etc.
			/// Not all the items may be strings, only string items are localized.
			/// </summary>
			/// <param name="localization"></param>
			/// <param name="o"></param>
			public static void LocalizeListControls(CSLocalization localization, object o)
			{
				Control control = o as Control;
				if (control == null)
					return;

				// CheckedListBox derives from ListBox and is handled by that branch. Other
				// ListControl types match no branch.
				ComboBox comboLocalizable = control as ComboBox;
				if (comboLocalizable != null)
				{
					for (int i = 0; i < comboLocalizable.Items.Count; i++)
					{
						try
						{
							if (comboLocalizable.Items[i] is string)
							{
								string translation = localization.Get(comboLocalizable.Items[i].ToString());
								if (translation != null)
									comboLocalizable.Items[i] = translation;
							}
						}
						catch (Exception)
						{
						}
					}
				}
				else if (control is ListBox)
				{
					ListBox list = (ListBox)control;
					for (int i = 0; i < list.Items.Count; i++)
					{
						try
						{
							if (list.Items[i] is string)
							{
								string translation = localization.Get(list.Items[i].ToString());
								if (translation != null)
									list.Items[i] = translation;
							}
						}
						catch (Exception)
						{
						}
					}
				}
				else if (control is ListView)
				{
					foreach (ColumnHeader column in ((ListView)control).Columns)
					{
						try
						{
							string translation = localization.Get(column.Text);
							if (translation != null)
								column.Text = translation;
						}
						catch (Exception)
						{
						}
					}
				}
				else if (control is TreeView)
				{
					TreeView tv = (TreeView)control;
					try
					{
						LocalizeTreeNodeToolTips(localization, o, tv.Nodes);
					}
					catch (Exception)
					{
					}
				}
			}

			/// <summary>
			/// Localizes string items of context menu strip or other tool strip control (menu strip, status strip, etc.)
			/// </summary>
			/// <param name="localization"></param>
			/// <param name="o"></param>
			public static void LocalizeToolStrip(CSLocalization localization, object o)
			{
				ToolStrip strip = o as ToolStrip;
				if (strip == null)
					return;

				// Breadth-first walk with a queue. Drop-down children are handled after all items
				// at the current level.
				Queue<ToolStripItem> items = new Queue<ToolStripItem>();
				foreach (ToolStripItem item in strip.Items)
					items.Enqueue(item);

				// Get arrays of properties to localize
				PropertyLocalizer colText = new PropertyLocalizer(PropertyNameText);
				PropertyLocalizer colToolTipText = new PropertyLocalizer(PropertyNameToolTipText);

				while (items.Count > 0)
				{
					ToolStripItem item = items.Dequeue();

					colText.Localize(localization, item);
					colToolTipText.Localize(localization, item);

					if (item is ToolStripDropDownItem)
						foreach (var menuItem in ((ToolStripDropDownItem)item).DropDownItems)
							items.Enqueue((ToolStripItem)menuItem);
					else if (item is ToolStripComboBox)
					{
						var comboItem = (ToolStripComboBox)item;
						for (int i = 0; i < comboItem.Items.Count; i++)
						{
							try
							{
								// A non-string item makes the cast throw. It is caught per item,
								// so that item keeps its value and the rest are still processed.
								string translation = localization.Get((string)comboItem.Items[i]);
								if (translation != null)
									comboItem.Items[i] = translation;
							}
							catch (Exception)
							{
							}
						}
					}
				}
			}

			private static void LocalizeTreeNodeToolTips(CSLocalization localization, object o, TreeNodeCollection nodes)
			{
				foreach (TreeNode treeNode in nodes)
				{
					var name = localization.Get(treeNode.Text);
					if (name != null)
						treeNode.Text = name;

					var translation = localization.Get(treeNode.ToolTipText);
					if (translation != null)
						treeNode.ToolTipText = translation;

					LocalizeTreeNodeToolTips(localization, o, treeNode.Nodes);
				}
			}

			/// <summary>
			/// Class represents a delegate for localization of certain control's property or maybe more in the general case.
			/// It localizesString property of a class by using a reflection. Property name should be specified in the constructor.
			/// </summary>
			public class PropertyLocalizer
			{
				/// <summary>
				/// Property's name should be specified in the constructor
				/// </summary>
				private readonly string _PropertyName;

				public PropertyLocalizer(string propertyName)
				{
					if (propertyName == null)
						throw new ArgumentNullException("propertyName");

					_PropertyName = propertyName;
				}

				/// <summary>
				/// Localize property by using a reflection.
				/// </summary>
				/// <param name="localization">Localization object</param>
				/// <param name="o">Object that is localized (e.g. an instance of C# Control class)</param>
				public void Localize(CSLocalization localization, object o)
				{
					// Public instance property looked up by name. Types without it are ignored,
					// and non-string values are left alone.
					PropertyInfo prop = o.GetType().GetProperty(_PropertyName);
					if (prop == null)
						return;

					// Any string value is written back, even when Get returns it unchanged.
					string value = localization.Get(prop.GetValue(o, null) as string);
					if (value != null)
						prop.SetValue(o, value, null);
				}
			}
		}

	}
}
