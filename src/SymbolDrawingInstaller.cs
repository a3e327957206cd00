/*
 * Writes macro files into the drawing catalog folder that the drawer reports, runs them with
 * Operation.RunMacro, waits on a named event, then deletes the files. Each public entry point
 * builds a body: fixed lines for setup, or a template with the parameter substituted in for dim
 * line and mesh. WriteMacroFile wraps that body in shared prologue, epilogue and closing lines.
 * Each macro has its own skip flag, which starts false and becomes true when writing fails or the
 * run is not confirmed. From then on, that entry point returns at once for the rest of the
 * instance's life.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;

using Tekla.Structures.Model.Operations;

internal class SymbolDrawingInstaller
{
	/// <summary>
	/// Once a skip flag is true, the matching public method does nothing.
	/// </summary>
	private bool skipSetupMacro;
	private CS_Draw_Rebar_Symbols_DR002.MainForm mainForm;
	private bool skipDimLineMacro;
	private bool skipMeshMacro;
	private RebarSymbolsDrawer drawer;

	/// <summary>
	/// When deleting, each suffix is appended to the macro's base name, and each resulting file in
	/// the catalog folder is removed if it exists.
	/// </summary>
	private readonly string[] macroFileSuffixes = new string[]
	{
		StringTable.GetString(34924),
		StringTable.GetString(34920),
		StringTable.GetString(34901)
	};

	private readonly string[] setupMacroLines = new string[]
	{
		StringTable.GetString(34898)
	};

	private readonly string[] dimLineMacroLines = new string[]
	{
		StringTable.GetString(34825),
		StringTable.GetString(35245),
		StringTable.GetString(35154),
		StringTable.GetString(35113),
		StringTable.GetString(35552)
	};

	private readonly string[] meshMacroLines = new string[]
	{
		StringTable.GetString(34825),
		StringTable.GetString(35519),
		StringTable.GetString(35410),
		StringTable.GetString(35359),
		StringTable.GetString(35780),
		StringTable.GetString(35709),
		StringTable.GetString(35630),
		StringTable.GetString(34002),
		StringTable.GetString(33920),
		StringTable.GetString(33844),
		StringTable.GetString(34303),
		StringTable.GetString(34212)
	};

	private readonly string[] macroClosingLines = new string[]
	{
		StringTable.GetString(34145),
		StringTable.GetString(34155),
		StringTable.GetString(34129)
	};

	/// <summary>
	/// WriteMacroFile writes these lines first, then the body, then the epilogue lines, then the
	/// closing lines.
	/// </summary>
	private readonly string[] macroPrologueLines = new string[]
	{
		StringTable.GetString(34131),
		StringTable.GetString(34052),
		StringTable.GetString(34552),
		StringTable.GetString(34499),
		StringTable.GetString(34509),
		StringTable.GetString(34469),
		StringTable.GetString(34467),
		StringTable.GetString(34414)
	};

	private readonly string[] macroEpilogueLines = new string[]
	{
		StringTable.GetString(34384),
		StringTable.GetString(34368),
		StringTable.GetString(34358),
		StringTable.GetString(34749),
		StringTable.GetString(34692),
		StringTable.GetString(34698)
	};

	public SymbolDrawingInstaller(CS_Draw_Rebar_Symbols_DR002.MainForm form, RebarSymbolsDrawer symbolsDrawer)
	{
		mainForm = form;
		drawer = symbolsDrawer;
		skipMeshMacro = false;
		skipSetupMacro = false;
		skipDimLineMacro = false;
	}

	public void RunSetupMacro()
	{
		// A previous write failure or unconfirmed run disables this macro for good.
		if (skipSetupMacro)
		{
			return;
		}

		try
		{
			string error = string.Empty;
			string[] lines = setupMacroLines;

			if (!WriteMacroFile(StringTable.GetString(34643), lines, ref error))
			{
				mainForm.ShowMessageBox(mainForm.GetText(StringTable.GetString(34611)) + StringTable.GetString(34584) + error,
					MessageBoxButtons.OK,
					MessageBoxIcon.Hand);
				skipSetupMacro = true;
				return;
			}

			// RunMacroAndWait returns false only on confirmed completion, so a timeout or an error
			// disables this macro for later calls.
			skipSetupMacro = RunMacroAndWait(StringTable.GetString(34643), ref error);
		}
		finally
		{
			// This runs after early returns and exceptions too, so the generated files are removed
			// either way.
			DeleteMacroFiles(StringTable.GetString(34643));
		}
	}

	public void ModifyDimLine(string parameter)
	{
		if (skipDimLineMacro)
		{
			return;
		}

		try
		{
			string error = string.Empty;
			string[] lines = BuildDimLineMacro(parameter);

			if (!WriteMacroFile(StringTable.GetString(34586), lines, ref error))
			{
				mainForm.ShowMessageBox(mainForm.GetText(StringTable.GetString(33018)) + StringTable.GetString(34584) + error,
					MessageBoxButtons.OK,
					MessageBoxIcon.Hand);
				skipDimLineMacro = true;
				return;
			}

			skipDimLineMacro = RunMacroAndWait(StringTable.GetString(34586), ref error);
		}
		finally
		{
			DeleteMacroFiles(StringTable.GetString(34586));
		}
	}

	public void ModifyMesh(string parameter)
	{
		if (skipMeshMacro)
		{
			return;
		}

		try
		{
			string error = string.Empty;
			string[] lines = BuildMeshMacro(parameter);

			if (!WriteMacroFile(StringTable.GetString(32947), lines, ref error))
			{
				mainForm.ShowMessageBox(mainForm.GetText(StringTable.GetString(32919)) + StringTable.GetString(34584) + error,
					MessageBoxButtons.OK,
					MessageBoxIcon.Hand);
				skipMeshMacro = true;
				return;
			}

			skipMeshMacro = RunMacroAndWait(StringTable.GetString(32947), ref error);
		}
		finally
		{
			DeleteMacroFiles(StringTable.GetString(32947));
		}
	}

	private void DeleteMacroFiles(string macroName)
	{
		string folder = drawer.GetDrawingCatalogPath();
		string baseName = Path.GetFileNameWithoutExtension(macroName);

		// Any exception while deleting is swallowed, and the files not yet processed are left in
		// place.
		try
		{
			foreach (string suffix in macroFileSuffixes)
			{
				string fileName = baseName + suffix;
				string filePath = Path.Combine(folder, fileName);
				if (File.Exists(filePath))
				{
					File.Delete(filePath);
				}
			}
		}
		catch (Exception)
		{
		}
	}

	private string[] BuildDimLineMacro(string parameter)
	{
		// The template is copied first so that the substitution does not change the shared field.
		// Only the line at index 1 gets the parameter, and every occurrence of the placeholder in
		// that line is replaced.
		string[] lines = dimLineMacroLines.ToArray();
		lines[1] = lines[1].Replace(StringTable.GetString(32870), parameter);
		return lines;
	}

	private string[] BuildMeshMacro(string parameter)
	{
		string[] lines = meshMacroLines.ToArray();
		lines[1] = lines[1].Replace(StringTable.GetString(32870), parameter);
		return lines;
	}

	private bool RunMacroAndWait(string macroName, ref string error)
	{
		bool result = false;
		EventWaitHandle waitHandle = null;

		try
		{
			bool createdNew = false;
			waitHandle = new EventWaitHandle(false, EventResetMode.ManualReset, StringTable.GetString(32875), out createdNew);

			if (waitHandle == null)
			{
				return true;
			}

			// An event with this name already exists, so the macro is not run; returning true
			// makes the caller set its skip flag.
			if (!createdNew)
			{
				return true;
			}

			Operation.RunMacro(Path.Combine(StringTable.GetString(32836), macroName));

			// This blocks for up to 5000 ms waiting for the event to be signaled; a timeout
			// returns true.
			if (!waitHandle.WaitOne(5000))
			{
				return true;
			}
		}
		catch (Exception ex)
		{
			// Exceptions from creating the event or running the macro are passed back through
			// error and also return true.
			error = ex.Message;
			result = true;
		}
		finally
		{
			if (waitHandle != null)
			{
				// This finally block also runs on the early returns above, so the handle is closed
				// in every path.
				waitHandle.Close();
			}
		}

		return result;
	}

	private bool WriteMacroFile(string macroName, string[] bodyLines, ref string error)
	{
		bool result = true;
		string folder = drawer.GetDrawingCatalogPath();

		// When there is no catalog folder, nothing is written, yet true is returned, so the caller
		// still goes on to run the macro.
		if (folder == string.Empty)
		{
			return result;
		}

		// The path is built by plain concatenation, so the folder string must already end with a
		// separator for the file to land inside that folder.
		string filePath = folder + macroName;

		try
		{
			StringBuilder builder = new StringBuilder(2048);

			foreach (string line in macroPrologueLines)
			{
				builder.AppendLine(line);
			}

			foreach (string line in bodyLines)
			{
				builder.AppendLine(line);
			}

			foreach (string line in macroEpilogueLines)
			{
				builder.AppendLine(line);
			}

			foreach (string line in macroClosingLines)
			{
				builder.AppendLine(line);
			}

			File.WriteAllText(filePath, builder.ToString());
		}
		catch (Exception ex)
		{
			// A write failure returns false with the exception message; the callers show it in an
			// error box and then set their skip flag.
			error = ex.Message;
			result = false;
		}

		return result;
	}
}
