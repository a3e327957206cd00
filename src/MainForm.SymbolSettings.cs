/*
 * Reads and validates the dialog's controls into the shared configuration object, and handles the
 * dialog's enable/disable logic and button events. ReadFormSettings runs first: it sets the apply,
 * create, delete and depends-on options, then hands off to ReadClassSymbols (four symbol slots) or
 * ReadLayerSymbols (eight slots). Those two branch on the CreateOptions value that
 * ReadFormSettings has just stored, so that assignment must come before them. A false result from
 * any reader means a message box has already been shown and validation stopped. Values written
 * before that point stay in the configuration. The remaining methods toggle groups of controls,
 * and the click handlers pass a selection mode to RunClickedAction.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
namespace CS_Draw_Rebar_Symbols_DR002
{
	public partial class MainForm : Tekla.Structures.Dialog.ApplicationFormBase
	{
		// Validation methods
		// --------------------------------------------------------------------------------------------------------
		#region Validation methods
		// --------------------------------------------------------------------------------------------------------
		private bool ReadClassSymbols()
		{
			// Fills SymbolSettings slots 0 to 3 from the class tab and returns false when input is
			// rejected.
			bool _validationPassed = true;

			// The non-short-circuit & makes all four text boxes parse even after one fails, so
			// each ParseAndAddIndexes call runs every time and only one combined message is shown.
			_validationPassed = _validationPassed & ParseAndAddIndexes(TextBox1.Text, 0, configuration.PositionPairs)
								& ParseAndAddIndexes(TextBox7.Text, 1, configuration.PositionPairs)
								& ParseAndAddIndexes(TextBox6.Text, 2, configuration.PositionPairs)
								& ParseAndAddIndexes(TextBox4.Text, 3, configuration.PositionPairs);
			if (!_validationPassed)
			{
				// One message covers a parse failure in any of the four boxes. The return below
				// skips all symbol and attribute reading.
				string _message = GetText(StringTable.GetString(33572));
				const MessageBoxButtons _bt = System.Windows.Forms.MessageBoxButtons.OK;
				const MessageBoxIcon _icon = System.Windows.Forms.MessageBoxIcon.Exclamation;
				ShowMessageBox(_message, _bt, _icon);
				return false;
			}

			// Symbol appearance is read only when symbols are created at all. The attribute file
			// names further down are saved in every create mode.
			if (configuration.CreateOptions == RebarSymbolCreator.SymbolCreateOptionsEnum.OnlySymbols_NoRealShape ||
				configuration.CreateOptions == RebarSymbolCreator.SymbolCreateOptionsEnum.Symbols_RealShape)
			{
				// Symbol
				configuration.SymbolSettings[0].Symbol = RebarSymbolsDrawer.CreateSymbolInfo(ComboBox3.Text, ComboBox4.Text);
				configuration.SymbolSettings[1].Symbol = RebarSymbolsDrawer.CreateSymbolInfo(ComboBox75.Text, ComboBox74.Text);
				configuration.SymbolSettings[2].Symbol = RebarSymbolsDrawer.CreateSymbolInfo(ComboBox17.Text, ComboBox16.Text);
				configuration.SymbolSettings[3].Symbol = RebarSymbolsDrawer.CreateSymbolInfo(ComboBox12.Text, ComboBox11.Text);

				// Symbol colors
				int[] _colorCodes =
				{
					ImageListComboBox2.SelectedIndex,
					ImageListComboBox45.SelectedIndex,
					ImageListComboBox10.SelectedIndex,
					ImageListComboBox7.SelectedIndex
				};

				// The color combo's selected index n is matched by name to the DrawingColors
				// member named "DC" followed by n. For example, index 3 looks for the member named
				// "DC3".
				Array _drawingColors = Enum.GetValues(typeof(Tekla.Structures.Drawing.DrawingColors));
				string[] _drawingColorNames = Enum.GetNames(typeof(Tekla.Structures.Drawing.DrawingColors));
				for (int i = 0; i < _colorCodes.Length; i++)
				{
					int idx = Array.FindIndex(_drawingColorNames, color => color.Equals("DC" + _colorCodes[i]));
					// When no member has a matching name (idx is -1), the slot's Color is left as
					// it was.
					if (idx >= 0 && Enum.IsDefined(typeof(Tekla.Structures.Drawing.DrawingColors), _drawingColors.GetValue(idx)))
					{
						configuration.SymbolSettings[i].Color = (Tekla.Structures.Drawing.DrawingColors)_drawingColors.GetValue(idx);
					}
				}

				// Symbol heights
				double[] _symbHeights = new double[] {
					GetAttributeValue<double>(TextBox2),
					GetAttributeValue<double>(TextBox28),
					GetAttributeValue<double>(TextBox5),
					GetAttributeValue<double>(TextBox3)
				};

				// A height is checked and stored only for slots the configuration uses, and only
				// when the box does not hold the DEF constant. Other slots keep their previous
				// Height.
				for (int i = 0; i < _symbHeights.Length; i++)
				{
					if (configuration.UsesSymbolIndex(i) && !pelnovel.Compare.EQ(_symbHeights[i], pelnovel.Constants.DEF))
					{
						// Check if height is a number
						if (!ValidatePositiveValue(_symbHeights[i]))
						{
							// Returning here leaves the symbols and colors already written above
							// in the configuration, and skips the remaining slots and the
							// attribute names.
							return false;
						}
						else
						{
							// Save the symbol heights
							configuration.SymbolSettings[i].Height = _symbHeights[i];
						}
					}
				}

				// Save the symbol positions
				int[] _ixPositions = new int[]
				{
					ImageListComboBox4.SelectedIndex,
					ImageListComboBox12.SelectedIndex,
					ImageListComboBox9.SelectedIndex,
					ImageListComboBox6.SelectedIndex
				};
				// The selected index is cast straight to the position enum. An index that is not a
				// defined member, such as -1 when nothing is selected, falls back to
				// SYM_POS_CENTRE_MIDDLE.
				for (int i = 0; i < _ixPositions.Length; i++)
				{
					if (Enum.IsDefined(typeof(RebarSymbolCreator.SymbolPositionOptions), (RebarSymbolCreator.SymbolPositionOptions)_ixPositions[i]))
					{
						configuration.SymbolSettings[i].Position = (RebarSymbolCreator.SymbolPositionOptions)_ixPositions[i];
					}
					else
					{
						configuration.SymbolSettings[i].Position = RebarSymbolCreator.SymbolPositionOptions.SYM_POS_CENTRE_MIDDLE;
					}

				}

				// Save the symbol angles
				configuration.SymbolSettings[0].AngleOffset = angles[ComboBox7.SelectedIndex];
				// Unlike positions and directions, the angle combo's selected index goes straight
				// into the angles lookup with no range check or fallback.
				configuration.SymbolSettings[1].AngleOffset = angles[ComboBox20.SelectedIndex];
				configuration.SymbolSettings[2].AngleOffset = angles[ComboBox15.SelectedIndex];
				configuration.SymbolSettings[3].AngleOffset = angles[ComboBox10.SelectedIndex];

				// Save the symbol directions
				int[] _ixDirections = new int[]
				{
					ImageListComboBox3.SelectedIndex,
					ImageListComboBox11.SelectedIndex,
					ImageListComboBox8.SelectedIndex,
					ImageListComboBox5.SelectedIndex
				};
				// Same cast-or-fallback rule as positions, but an undefined index becomes
				// SYM_DIR_UP_RIGHT.
				for (int i = 0; i < _ixDirections.Length; i++)
				{
					if (Enum.IsDefined(typeof(RebarSymbolCreator.SymbolDirectionOptions), (RebarSymbolCreator.SymbolDirectionOptions)_ixDirections[i]))
					{
						configuration.SymbolSettings[i].Direction = (RebarSymbolCreator.SymbolDirectionOptions)_ixDirections[i];
					}
					else
					{
						configuration.SymbolSettings[i].Direction = RebarSymbolCreator.SymbolDirectionOptions.SYM_DIR_UP_RIGHT;
					}
				}
			}

			// Save the attribute file names
			configuration.SymbolSettings[0].RebarAttributesName = ComboBox6.Text;
			// Each slot takes both a rebar and a mesh attribute name. The enable helpers below
			// decide which of these combos the user can edit.
			configuration.SymbolSettings[0].MeshAttributesName = ComboBox5.Text;

			configuration.SymbolSettings[1].RebarAttributesName = ComboBox19.Text;
			configuration.SymbolSettings[1].MeshAttributesName = ComboBox18.Text;

			configuration.SymbolSettings[2].RebarAttributesName = ComboBox14.Text;
			configuration.SymbolSettings[2].MeshAttributesName = ComboBox13.Text;

			configuration.SymbolSettings[3].RebarAttributesName = ComboBox9.Text;
			configuration.SymbolSettings[3].MeshAttributesName = ComboBox8.Text;

			return true;
		}

		// --------------------------------------------------------------------------------------------------------
		private bool ReadLayerSymbols()
		{
			// Fills SymbolSettings slots 0 to 7 from the layer tab. Thickness comes first because
			// the later height check depends on it.
			double[] _layerHeights =
			{
				GetAttributeValue<double>(TextBox23),
				GetAttributeValue<double>(TextBox21),
				GetAttributeValue<double>(TextBox19),
				GetAttributeValue<double>(TextBox17),
				GetAttributeValue<double>(TextBox15),
				GetAttributeValue<double>(TextBox13),
				GetAttributeValue<double>(TextBox11),
				GetAttributeValue<double>(TextBox9)
			};

			for (int i = 0; i < _layerHeights.Length; i++)
			{
				// A layer whose thickness box holds the DEF constant is skipped and keeps its
				// previous Thickness.
				if (pelnovel.Compare.EQ(_layerHeights[i], pelnovel.Constants.DEF))
					continue;

				// Any thickness below 0.0001, including zero and negatives, rejects the whole
				// form. Layers before it have already had their Thickness stored.
				if (_layerHeights[i] < 0.0001)
				{
					string _message = GetText(StringTable.GetString(40023));
					const MessageBoxButtons _bt = System.Windows.Forms.MessageBoxButtons.OK;
					const MessageBoxIcon _icon = System.Windows.Forms.MessageBoxIcon.Exclamation;
					ShowMessageBox(_message, _bt, _icon);
					return false;
				}
				configuration.SymbolSettings[i].Thickness = _layerHeights[i];
			}

			// The layer tab reads the image combos with GetAttributeValue<int> rather than
			// SelectedIndex, but applies the same symbol, color, position and direction rules as
			// the class tab.
			if (configuration.CreateOptions == RebarSymbolCreator.SymbolCreateOptionsEnum.OnlySymbols_NoRealShape ||
				configuration.CreateOptions == RebarSymbolCreator.SymbolCreateOptionsEnum.Symbols_RealShape)
			{
				configuration.SymbolSettings[0].Symbol = RebarSymbolsDrawer.CreateSymbolInfo(ComboBox60.Text, ComboBox59.Text);
				configuration.SymbolSettings[1].Symbol = RebarSymbolsDrawer.CreateSymbolInfo(ComboBox55.Text, ComboBox54.Text);
				configuration.SymbolSettings[2].Symbol = RebarSymbolsDrawer.CreateSymbolInfo(ComboBox50.Text, ComboBox49.Text);
				configuration.SymbolSettings[3].Symbol = RebarSymbolsDrawer.CreateSymbolInfo(ComboBox45.Text, ComboBox44.Text);
				configuration.SymbolSettings[4].Symbol = RebarSymbolsDrawer.CreateSymbolInfo(ComboBox40.Text, ComboBox39.Text);
				configuration.SymbolSettings[5].Symbol = RebarSymbolsDrawer.CreateSymbolInfo(ComboBox35.Text, ComboBox34.Text);
				configuration.SymbolSettings[6].Symbol = RebarSymbolsDrawer.CreateSymbolInfo(ComboBox30.Text, ComboBox29.Text);
				configuration.SymbolSettings[7].Symbol = RebarSymbolsDrawer.CreateSymbolInfo(ComboBox25.Text, ComboBox24.Text);

				// Symbol colors
				int[] _colorCodes =
				{
					GetAttributeValue<int>(ImageListComboBox36),
					GetAttributeValue<int>(ImageListComboBox33),
					GetAttributeValue<int>(ImageListComboBox30),
					GetAttributeValue<int>(ImageListComboBox27),
					GetAttributeValue<int>(ImageListComboBox24),
					GetAttributeValue<int>(ImageListComboBox21),
					GetAttributeValue<int>(ImageListComboBox18),
					GetAttributeValue<int>(ImageListComboBox15)
				};

				Array _drawingColors = Enum.GetValues(typeof(Tekla.Structures.Drawing.DrawingColors));
				string[] _drawingColorNames = Enum.GetNames(typeof(Tekla.Structures.Drawing.DrawingColors));
				for (int i = 0; i < _colorCodes.Length; i++)
				{
					// Same "DC" + value name lookup as the class tab. An unmatched value leaves
					// Color unchanged.
					int idx = Array.FindIndex(_drawingColorNames, color => color.Equals("DC" + _colorCodes[i]));
					if (idx >= 0 && Enum.IsDefined(typeof(Tekla.Structures.Drawing.DrawingColors), _drawingColors.GetValue(idx)))
					{
						configuration.SymbolSettings[i].Color = (Tekla.Structures.Drawing.DrawingColors)_drawingColors.GetValue(idx);
					}
				}

				// Symbol heights
				double[] _symbHeights =
				{
					GetAttributeValue<double>(TextBox22),
					GetAttributeValue<double>(TextBox20),
					GetAttributeValue<double>(TextBox18),
					GetAttributeValue<double>(TextBox16),
					GetAttributeValue<double>(TextBox14),
					GetAttributeValue<double>(TextBox12),
					GetAttributeValue<double>(TextBox10),
					GetAttributeValue<double>(TextBox8)
				};

				for (int i = 0; i < _symbHeights.Length; i++)
				{
					// Here the slot's stored Thickness gates the height, not UsesSymbolIndex. For
					// a layer skipped above as DEF, this uses whatever Thickness the slot already
					// had.
					if (configuration.SymbolSettings[i].Thickness >= 0.0001 && !pelnovel.Compare.EQ(_symbHeights[i], pelnovel.Constants.DEF))
					{
						// ValidatePositiveValue rejects heights below 1 and shows its own message.
						// Slots before this one keep the values already written.
						if (!ValidatePositiveValue(_symbHeights[i]))
						{
							return false;
						}
						configuration.SymbolSettings[i].Height = _symbHeights[i];
					}
				}

				// Save the symbol positions
				int[] _ixPositions =
				{
					GetAttributeValue<int>(ImageListComboBox35),
					GetAttributeValue<int>(ImageListComboBox32),
					GetAttributeValue<int>(ImageListComboBox29),
					GetAttributeValue<int>(ImageListComboBox26),
					GetAttributeValue<int>(ImageListComboBox23),
					GetAttributeValue<int>(ImageListComboBox20),
					GetAttributeValue<int>(ImageListComboBox17),
					GetAttributeValue<int>(ImageListComboBox14)
				};
				// Undefined position values fall back to SYM_POS_CENTRE_MIDDLE, as on the class
				// tab.
				for (int i = 0; i < _ixPositions.Length; i++)
				{
					if (Enum.IsDefined(typeof(RebarSymbolCreator.SymbolPositionOptions), (RebarSymbolCreator.SymbolPositionOptions)_ixPositions[i]))
					{
						configuration.SymbolSettings[i].Position = (RebarSymbolCreator.SymbolPositionOptions)_ixPositions[i];
					}
					else
					{
						configuration.SymbolSettings[i].Position = RebarSymbolCreator.SymbolPositionOptions.SYM_POS_CENTRE_MIDDLE;
					}
				}

				// Save the symbol angles
				configuration.SymbolSettings[0].AngleOffset = angles[ComboBox58.SelectedIndex];
				// Angle lookups use the raw selected index with no fallback, matching the class
				// tab.
				configuration.SymbolSettings[1].AngleOffset = angles[ComboBox53.SelectedIndex];
				configuration.SymbolSettings[2].AngleOffset = angles[ComboBox48.SelectedIndex];
				configuration.SymbolSettings[3].AngleOffset = angles[ComboBox43.SelectedIndex];
				configuration.SymbolSettings[4].AngleOffset = angles[ComboBox38.SelectedIndex];
				configuration.SymbolSettings[5].AngleOffset = angles[ComboBox33.SelectedIndex];
				configuration.SymbolSettings[6].AngleOffset = angles[ComboBox28.SelectedIndex];
				configuration.SymbolSettings[7].AngleOffset = angles[ComboBox23.SelectedIndex];

				// Save the symbol directions
				int[] _ixDirections = new int[]
				{
					ImageListComboBox34.SelectedIndex,
					ImageListComboBox31.SelectedIndex,
					ImageListComboBox28.SelectedIndex,
					ImageListComboBox25.SelectedIndex,
					ImageListComboBox22.SelectedIndex,
					ImageListComboBox19.SelectedIndex,
					ImageListComboBox16.SelectedIndex,
					ImageListComboBox13.SelectedIndex
				};
				// Directions are read in this branch for symbol modes. The separate block below
				// reads the same combos when only real shapes are drawn.
				for (int i = 0; i < _ixDirections.Length; i++)
				{
					if (Enum.IsDefined(typeof(RebarSymbolCreator.SymbolDirectionOptions), (RebarSymbolCreator.SymbolDirectionOptions)_ixDirections[i]))
					{
						configuration.SymbolSettings[i].Direction = (RebarSymbolCreator.SymbolDirectionOptions)_ixDirections[i];
					}
					else
					{
						configuration.SymbolSettings[i].Direction = RebarSymbolCreator.SymbolDirectionOptions.SYM_DIR_UP_RIGHT;
					}
				}
			}

			// In real-shape-only mode, symbols, colors, heights, positions and angles are not
			// read, but directions still are, from the same eight combos.
			if (configuration.CreateOptions == RebarSymbolCreator.SymbolCreateOptionsEnum.NoSymbols_OnlyRealShape)
			{
				// Save the symbol directions
				int[] _ixDirections = new int[]
				{
					ImageListComboBox34.SelectedIndex,
					ImageListComboBox31.SelectedIndex,
					ImageListComboBox28.SelectedIndex,
					ImageListComboBox25.SelectedIndex,
					ImageListComboBox22.SelectedIndex,
					ImageListComboBox19.SelectedIndex,
					ImageListComboBox16.SelectedIndex,
					ImageListComboBox13.SelectedIndex
				};
				for (int i = 0; i < _ixDirections.Length; i++)
				{
					if (Enum.IsDefined(typeof(RebarSymbolCreator.SymbolDirectionOptions), (RebarSymbolCreator.SymbolDirectionOptions)_ixDirections[i]))
					{
						configuration.SymbolSettings[i].Direction = (RebarSymbolCreator.SymbolDirectionOptions)_ixDirections[i];
					}
					else
					{
						// An undefined direction index falls back to SYM_DIR_UP_RIGHT.
						configuration.SymbolSettings[i].Direction = RebarSymbolCreator.SymbolDirectionOptions.SYM_DIR_UP_RIGHT;
					}
				}
			}

			// Save the attribute file names
			configuration.SymbolSettings[0].RebarAttributesName = ComboBox57.Text;
			// Attribute names for all eight layers are saved whatever the create mode. Thickness
			// and height failures return before reaching this point.
			configuration.SymbolSettings[1].RebarAttributesName = ComboBox52.Text;
			configuration.SymbolSettings[2].RebarAttributesName = ComboBox47.Text;
			configuration.SymbolSettings[3].RebarAttributesName = ComboBox42.Text;
			configuration.SymbolSettings[4].RebarAttributesName = ComboBox37.Text;
			configuration.SymbolSettings[5].RebarAttributesName = ComboBox32.Text;
			configuration.SymbolSettings[6].RebarAttributesName = ComboBox27.Text;
			configuration.SymbolSettings[7].RebarAttributesName = ComboBox22.Text;

			// Mesh attribute names are saved for every layer, even when the mesh combos are
			// disabled by OnRebarMeshOptionChanged.
			configuration.SymbolSettings[0].MeshAttributesName = ComboBox56.Text;
			configuration.SymbolSettings[1].MeshAttributesName = ComboBox51.Text;
			configuration.SymbolSettings[2].MeshAttributesName = ComboBox46.Text;
			configuration.SymbolSettings[3].MeshAttributesName = ComboBox41.Text;
			configuration.SymbolSettings[4].MeshAttributesName = ComboBox36.Text;
			configuration.SymbolSettings[5].MeshAttributesName = ComboBox31.Text;
			configuration.SymbolSettings[6].MeshAttributesName = ComboBox26.Text;
			configuration.SymbolSettings[7].MeshAttributesName = ComboBox21.Text;
			// Reaching here means every thickness and every checked height passed.
			return true;
		}

		// --------------------------------------------------------------------------------------------------------
		private bool ReadFormSettings()
		{
			// ComboBox1's value is shifted by one to map onto ApplyToObjectsOptions. For example,
			// value 0 maps to enum value 1. The same offset is used in OnRebarMeshOptionChanged.
			if (Enum.IsDefined(typeof(RebarSymbolBase.ApplyToObjectsOptions), (RebarSymbolBase.ApplyToObjectsOptions)(GetAttributeValue<int>(ComboBox1) + 1)))
			{
				configuration.ApplyOptions = (RebarSymbolBase.ApplyToObjectsOptions)(GetAttributeValue<int>(ComboBox1) + 1);
			}
			else
			{
				// An out-of-range value falls back to REBARS_ONLY rather than failing validation.
				configuration.ApplyOptions = RebarSymbolBase.ApplyToObjectsOptions.REBARS_ONLY;
			}

			// CreateOptions must be stored before the class or layer reader runs, because both
			// branch on it.
			if (Enum.IsDefined(typeof(RebarSymbolCreator.SymbolCreateOptionsEnum), (RebarSymbolCreator.SymbolCreateOptionsEnum)GetAttributeValue<int>(ImageListComboBox1)))
			{
				configuration.CreateOptions = (RebarSymbolCreator.SymbolCreateOptionsEnum)GetAttributeValue<int>(ImageListComboBox1);
			}
			else
			{
				// An undefined create option falls back to NoSymbols_NoRealShape.
				// ReadClassSymbols' symbol block is skipped for this value, because its condition
				// lists only the two symbol modes.
				configuration.CreateOptions = RebarSymbolCreator.SymbolCreateOptionsEnum.NoSymbols_NoRealShape;
			}

			// Delete options
			configuration.DeleteSymbols = GetAttributeValue<int>(ComboBox63) == 0;

			configuration.DeleteDimensions = GetAttributeValue<int>(ComboBox61) == 0;

			configuration.DeleteLines = GetAttributeValue<int>(ComboBox62) == 0;

			configuration.DeleteTexts = GetAttributeValue<int>(ComboBox86) == 0;

			configuration.DeleteRebarMarks = GetAttributeValue<int>(ComboBox126) == 0;


			// An undefined depends-on value falls back to Class, so the class reader runs.
			if (Enum.IsDefined(typeof(RebarSymbolCreator.SymbolDependsOnEnum), (RebarSymbolCreator.SymbolDependsOnEnum)GetAttributeValue<int>(ComboBox2)))
				configuration.DependsOn = (RebarSymbolCreator.SymbolDependsOnEnum)GetAttributeValue<int>(ComboBox2);
			else
				configuration.DependsOn = RebarSymbolCreator.SymbolDependsOnEnum.Class;

			// Validate by class or layer
			bool _validationPassed = false;
			// Only the Class and Layer cases set the flag. Any other defined DependsOn value
			// leaves it false, so the method returns false without a message from this method.
			switch (configuration.DependsOn)
			{
				case RebarSymbolCreator.SymbolDependsOnEnum.Class:
					// Validate by class label modifications
					_validationPassed = ReadClassSymbols();
					break;
				case RebarSymbolCreator.SymbolDependsOnEnum.Layer:
					// Validate by layer label modifications
					_validationPassed = ReadLayerSymbols();
					break;
				default:
					break;
			}

			// Dimension settings are saved only after the symbol reader succeeds. A failure there
			// also makes the whole read fail.
			if (_validationPassed)
			{
				// Save the dimension settings
				if (!SaveDimensionSettings())
					return false;
			}
			else
				return false;

			// True only when the options, the chosen symbol reader and SaveDimensionSettings all
			// succeeded.
			return true;
		}
		// --------------------------------------------------------------------------------------------------------
		private bool ValidatePositiveValue(double dNum)
		{
			// The lower bound is 1, not 0, so 0.5 is rejected as well as 0 and negatives. A NaN
			// value is also rejected, because Double.CompareTo orders NaN below every number.
			if (dNum.CompareTo(1) < 0)
			{
				// The message is shown here, so callers only need to return false.
				string _message = GetText(StringTable.GetString(39979));
				const MessageBoxButtons _bt = System.Windows.Forms.MessageBoxButtons.OK;
				const MessageBoxIcon _icon = System.Windows.Forms.MessageBoxIcon.Exclamation;
				ShowMessageBox(_message, _bt, _icon);
				return false;
			}
			return true;
		}

		// --------------------------------------------------------------------------------------------------------
		private bool IsDigitsOrSpaces(string sIn)

		{
			// Accepts only characters that Char.IsDigit reports as decimal digits, plus plain
			// spaces. An empty string returns true, and a null string throws on Length.
			int i = 0;
			while (i < sIn.Length)
			{
				// Char.IsDigit covers Unicode decimal digits, not only ASCII 0 to 9.
				if (Char.IsDigit(sIn, i))
				{
					i++;
					continue;
				}

				// Check space
				if (sIn[i].Equals(' '))
				{
					i++;
					continue;
				}

				// Stops at the first character that is neither a digit nor a space.
				return false;
			}

			return true;
		}

		// --------------------------------------------------------------------------------------------------------
		private List<int> ParseIntegerList(string sIn)
		{
			// Turns a space-separated list of whole numbers into a list, keeping input order and
			// duplicates.
			List<int> listNumbers = new List<int>();
			sIn = sIn.Trim();

			// Splitting on single spaces leaves empty tokens where spaces repeat. These are
			// skipped below.
			string[] splitValue = sIn.Split(' ');
			foreach (string s in splitValue)
			{
				if (s != string.Empty)
				{
					int j = 0;
					// Tokens that fail int.TryParse, such as letters or numbers too large for int,
					// are dropped without an error. For example, "  3  12 x 7 " yields 3, 12 and
					// 7.
					if (int.TryParse(s, out j))
					{
						listNumbers.Add(j);
					}
				}
			}

			// An empty or all-space input yields an empty list. A null input throws on Trim.
			return listNumbers;
		}

		// --------------------------------------------------------------------------------------------------------
		private void SetTextBoxesEnabled(bool val)
		{
			// Turns one fixed group of four text boxes and sixteen combo boxes on or off together.
			// OnApplyToObjectsChanged drives it.
			TextBox27.Enabled = val; TextBox26.Enabled = val; TextBox25.Enabled = val;
			TextBox24.Enabled = val; ComboBox72.Enabled = val; ComboBox70.Enabled = val;
			ComboBox68.Enabled = val; ComboBox66.Enabled = val; ImageListComboBox44.Enabled = val;
			ImageListComboBox42.Enabled = val; ImageListComboBox40.Enabled = val; ImageListComboBox38.Enabled = val;
			ImageListComboBox43.Enabled = val; ImageListComboBox41.Enabled = val; ImageListComboBox39.Enabled = val;
			ImageListComboBox37.Enabled = val; ComboBox71.Enabled = val; ComboBox69.Enabled = val;
			ComboBox67.Enabled = val; ComboBox65.Enabled = val;
		}

		// --------------------------------------------------------------------------------------------------------
		private void SetLowerPartEnabled(bool val)
		{
			// These are the mesh attribute combos for all twelve slots: four on the class tab and
			// eight on the layer tab.
			ComboBox5.Enabled = val; ComboBox18.Enabled = val; ComboBox13.Enabled = val;
			ComboBox8.Enabled = val; ComboBox56.Enabled = val; ComboBox51.Enabled = val;
			ComboBox46.Enabled = val; ComboBox41.Enabled = val; ComboBox36.Enabled = val;
			ComboBox31.Enabled = val; ComboBox26.Enabled = val; ComboBox21.Enabled = val;
		}

		// --------------------------------------------------------------------------------------------------------
		private void SetUpperPartEnabled(bool val)
		{
			// These are the rebar attribute combos for the same twelve slots. They are read into
			// RebarAttributesName.
			ComboBox6.Enabled = val; ComboBox19.Enabled = val; ComboBox14.Enabled = val;
			ComboBox9.Enabled = val; ComboBox57.Enabled = val; ComboBox52.Enabled = val;
			ComboBox47.Enabled = val; ComboBox42.Enabled = val; ComboBox37.Enabled = val;
			ComboBox32.Enabled = val; ComboBox27.Enabled = val; ComboBox22.Enabled = val;
		}

		// --------------------------------------------------------------------------------------------------------
		private void SetImageComboEnabled(bool val)
		{
			// These are the direction combos for both tabs. They are kept apart from
			// SetAllSymbolControlsEnabled, which excludes them, because the layer reader uses
			// directions even in real-shape-only mode.
			ImageListComboBox3.Enabled = val; ImageListComboBox11.Enabled = val; ImageListComboBox8.Enabled = val;
			ImageListComboBox5.Enabled = val; ImageListComboBox34.Enabled = val; ImageListComboBox31.Enabled = val;
			ImageListComboBox28.Enabled = val; ImageListComboBox25.Enabled = val; ImageListComboBox22.Enabled = val;
			ImageListComboBox19.Enabled = val; ImageListComboBox16.Enabled = val; ImageListComboBox13.Enabled = val;
		}

		// --------------------------------------------------------------------------------------------------------
		private void SetAllSymbolControlsEnabled(bool val)
		{
			// Toggles every symbol, color, height, position and angle control on both tabs, but
			// not the direction combos.
			ComboBox3.Enabled = val; ComboBox75.Enabled = val; ComboBox17.Enabled = val;
			ComboBox12.Enabled = val; ComboBox4.Enabled = val; ComboBox74.Enabled = val;
			ComboBox16.Enabled = val; ComboBox11.Enabled = val;
			ImageListComboBox2.Enabled = val; ImageListComboBox45.Enabled = val; ImageListComboBox10.Enabled = val;
			ImageListComboBox7.Enabled = val;
			TextBox2.Enabled = val; TextBox28.Enabled = val; TextBox5.Enabled = val; TextBox3.Enabled = val;
			ImageListComboBox4.Enabled = val; ImageListComboBox12.Enabled = val; ImageListComboBox9.Enabled = val;
			ImageListComboBox6.Enabled = val;
			ComboBox7.Enabled = val; ComboBox20.Enabled = val; ComboBox15.Enabled = val; ComboBox10.Enabled = val;
			ComboBox60.Enabled = val; ComboBox55.Enabled = val; ComboBox50.Enabled = val;
			ComboBox45.Enabled = val; ComboBox40.Enabled = val; ComboBox35.Enabled = val;
			ComboBox30.Enabled = val; ComboBox25.Enabled = val;
			ComboBox59.Enabled = val; ComboBox54.Enabled = val; ComboBox49.Enabled = val;
			ComboBox44.Enabled = val; ComboBox39.Enabled = val; ComboBox34.Enabled = val;
			ComboBox29.Enabled = val; ComboBox24.Enabled = val;
			ImageListComboBox36.Enabled = val; ImageListComboBox33.Enabled = val; ImageListComboBox30.Enabled = val;
			ImageListComboBox27.Enabled = val; ImageListComboBox24.Enabled = val; ImageListComboBox21.Enabled = val;
			ImageListComboBox18.Enabled = val; ImageListComboBox15.Enabled = val;
			TextBox22.Enabled = val; TextBox20.Enabled = val; TextBox18.Enabled = val;
			TextBox16.Enabled = val; TextBox14.Enabled = val; TextBox12.Enabled = val;
			TextBox10.Enabled = val; TextBox8.Enabled = val;
			ImageListComboBox35.Enabled = val; ImageListComboBox32.Enabled = val; ImageListComboBox29.Enabled = val;
			ImageListComboBox26.Enabled = val; ImageListComboBox23.Enabled = val; ImageListComboBox20.Enabled = val;
			ImageListComboBox17.Enabled = val; ImageListComboBox14.Enabled = val;
			ComboBox58.Enabled = val; ComboBox53.Enabled = val; ComboBox48.Enabled = val;
			ComboBox43.Enabled = val; ComboBox38.Enabled = val; ComboBox33.Enabled = val;
			ComboBox28.Enabled = val; ComboBox23.Enabled = val;
		}

		// --------------------------------------------------------------------------------------------------------
	    #endregion
		// End region Validation methods
		// --------------------------------------------------------------------------------------------------------

		// --------------------------------------------------------------------------------------------------------
		private void ExitApplication()
		{
			// Application.Exit is wrapped in a lock on syncRoot, so the exit waits for any other
			// holder of the same lock. OnExitClick calls Application.Exit without this lock.
			lock (syncRoot)
			{
				Application.Exit();
			}
		}

		// --------------------------------------------------------------------------------------------------------
		private void OnDigitKeyPress(object sender, KeyPressEventArgs e)
		{
			// Lets digits, backspace and space through. The space allows space-separated number
			// lists of the form ParseIntegerList reads.
			if (!Char.IsDigit(e.KeyChar) && e.KeyChar != '\b' && e.KeyChar != ' ')
				e.Handled = true;
		}

		// --------------------------------------------------------------------------------------------------------
		private void OnDecimalKeyPress(object sender, KeyPressEventArgs e)
		{
			// Lets digits, backspace and '.' through. It does not stop a second '.', so the final
			// number check happens when values are read.
			if (!Char.IsDigit(e.KeyChar) && e.KeyChar != '\b' && e.KeyChar != '.')
				e.Handled = true;
		}

		// --------------------------------------------------------------------------------------------------------
		private void OnIntegerKeyPress(object sender, KeyPressEventArgs e)
		{
			// Lets only digits and backspace through, so no sign, space or decimal point can be
			// typed.
			if (!Char.IsDigit(e.KeyChar) && e.KeyChar != '\b')
				e.Handled = true;
		}

		// --------------------------------------------------------------------------------------------------------
		private void OnExitClick(object sender, EventArgs e)
		{
			// Closes the application directly, without the lock that ExitApplication takes.
			Application.Exit();
		}

		// --------------------------------------------------------------------------------------------------------
		private void OnSelectDrawingsClick(object sender, EventArgs e)
		{
			// Each selection button passes its own ButtonClickedOptions value to RunClickedAction.
			// The reading and validation this mode needs happen there.
			RunClickedAction(ButtonClickedOptions.SELECTED_DRAWINGS);
		}

		// --------------------------------------------------------------------------------------------------------
		private void OnSelectPartsClick(object sender, EventArgs e)
		{
			RunClickedAction(ButtonClickedOptions.SELECTED_PARTS);
		}

		// --------------------------------------------------------------------------------------------------------
		private void OnSelectRebarsClick(object sender, EventArgs e)
		{
			RunClickedAction(ButtonClickedOptions.SELECTED_REBARS);
		}

		// --------------------------------------------------------------------------------------------------------
		private void OnSelectViewsClick(object sender, EventArgs e)
		{
			RunClickedAction(ButtonClickedOptions.SELECTED_VIEWS);
		}

		// --------------------------------------------------------------------------------------------------------
		private void OnApplyToObjectsChanged(object sender, EventArgs e)
		{
			// ComboBox73's selected index is used without the +1 offset applied to ComboBox1. The
			// text box group is enabled for every defined value other than 0.
			if (Enum.IsDefined(typeof(RebarSymbolBase.ApplyToObjectsOptions), (RebarSymbolBase.ApplyToObjectsOptions)ComboBox73.SelectedIndex))
			{
				RebarSymbolBase.ApplyToObjectsOptions enumSelected = (RebarSymbolBase.ApplyToObjectsOptions)ComboBox73.SelectedIndex;
				// An index that is not a defined member, such as -1, leaves the controls as they
				// were.
				SetTextBoxesEnabled(enumSelected != 0);
			}
		}

		// --------------------------------------------------------------------------------------------------------
		private void OnRebarMeshOptionChanged(object sender, EventArgs e)
		{
			// Get the selected value of the dialog
			if (!Enum.IsDefined(typeof(RebarSymbolBase.ApplyToObjectsOptions), (RebarSymbolBase.ApplyToObjectsOptions)(ComboBox1.SelectedIndex + 1)))
				return;

			// Uses the same +1 offset as ReadFormSettings, so the enabled combos follow the option
			// that will be stored.
			switch ((RebarSymbolBase.ApplyToObjectsOptions)(ComboBox1.SelectedIndex + 1))
			{
				case RebarSymbolBase.ApplyToObjectsOptions.REBARS_ONLY:
					// With rebars only, the rebar attribute combos are editable and the mesh ones
					// are locked. Their text is still read and saved.
					SetUpperPartEnabled(true);
					SetLowerPartEnabled(false);
					break;
				case RebarSymbolBase.ApplyToObjectsOptions.MESHES_ONLY:
					// With meshes only, the roles reverse: only the mesh attribute combos can be
					// edited.
					SetUpperPartEnabled(false);
					SetLowerPartEnabled(true);
					break;
				case RebarSymbolBase.ApplyToObjectsOptions.REBARS_AND_MESHES:
					// With both rebars and meshes, both attribute columns stay editable.
					SetUpperPartEnabled(true);
					SetLowerPartEnabled(true);
					break;
				default:
					break;
			}
		}
	}
}
