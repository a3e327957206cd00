// Stand-in for Tekla Structures, written from this program's calls: the test and start hooks of the
// stand-in host. Not part of the Tekla API.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace Tekla.Structures
{
    public static class StandInHost
    {
        private static string root;

        static StandInHost() { SetDefaults(); }

        // False after Close(): Tekla Structures is not running.
        public static bool IsUp { get; set; }

        // Advanced options and settings (TeklaStructuresSettings.GetAdvancedOption, Datatype.Settings.GetValue).
        public static readonly Dictionary<string, string> Options = new Dictionary<string, string>();

        // Model.GetInfo().ModelPath.
        public static string ModelPath { get; set; }

        // Names of the components in the catalog (CatalogHandler.GetComponentItems).
        public static readonly List<string> ComponentItems = new List<string>();

        // Every Operation.RunMacro call: the name as asked and the text of the macro file (null if no file was found).
        public static readonly List<KeyValuePair<string, string>> RunMacros = new List<KeyValuePair<string, string>>();

        // What "Tekla" does when it runs a macro, keyed by the macro file name without folder.
        public static readonly Dictionary<string, Action> MacroAnswers = new Dictionary<string, Action>();

        // <temp>/TeklaStandIn/<process id>, created on first use; every folder option points below it.
        public static string Root
        {
            get
            {
                if (root == null)
                {
                    root = Path.Combine(Path.GetTempPath(), "TeklaStandIn", Process.GetCurrentProcess().Id.ToString());
                    Directory.CreateDirectory(root);
                }
                return root;
            }
        }

        // Tekla Structures exits: IsUp becomes false and every registered Model.Events gets TeklaStructuresExit.
        public static void Close()
        {
            IsUp = false;
            global::Tekla.Structures.Model.Events.RaiseExit();
        }

        // Back to the state of a freshly started host with an empty model and empty folders.
        public static void Reset()
        {
            if (root != null && Directory.Exists(root))
                Directory.Delete(root, true);
            root = null;
            SetDefaults();
            ComponentItems.Clear();
            RunMacros.Clear();
            MacroAnswers.Clear();
            global::Tekla.Structures.Model.ModelStore.Reset();
            global::Tekla.Structures.Drawing.DrawingHandler.ResetStandIn();
        }

        private static void SetDefaults()
        {
            IsUp = true;
            ModelPath = Folder("model");
            Folder("model", "modeling", "macros");
            Options.Clear();
            Options["XS_LANGUAGE"] = "ENGLISH";
            Options["XS_MACRO_DIRECTORY"] = Folder("macros");
            Folder("macros", "modeling");
            Folder("macros", "drawings");
            Options["XS_PROGRAM_DEFAULT_DIR"] = Folder("program");
            Options["XS_PROGRAM"] = Folder("program");
            Folder("program", "DotAppsStrings");
            Options["XS_SYSTEM"] = Folder("system");
            Options["XS_FIRM"] = Folder("firm");
            Options["XS_PROJECT"] = Folder("project");
            Options["XS_SYMBOLS_FOLDER"] = Folder("symbols");
        }

        private static string Folder(params string[] names)
        {
            string path = Path.Combine(Root, Path.Combine(names));
            Directory.CreateDirectory(path);
            return path;
        }
    }
}
