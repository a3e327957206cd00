using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Tekla.Structures;

namespace CS_Draw_Rebar_Symbols_DR002.Tests
{
    // Answers the program's modal dialogs the way a user would, and records the messages it shows.
    static class Ui
    {
        public static readonly List<string> Messages = new List<string>();
        /// <summary>
        /// By default other modal windows are left open.
        /// </summary>
        public static Func<Form, bool> Answer = form => false;
        static bool installed;

        public static void Install()
        {
            // A second handler would record every message twice.
            if (installed) return;
            installed = true;
            // Idle fires on the UI thread whenever its queue empties, also inside a modal dialog's
            // loop.
            Application.Idle += delegate
            {
                // Copied because closing a form changes OpenForms during the loop.
                foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                {
                    if (form.GetType().Name == "MessageBoxForm")
                    {
                        FieldInfo text = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                        // Locked because Messages may be read from another thread.
                        lock (Messages) Messages.Add((string)text.GetValue(form));
                        Console.WriteLine("MESSAGE: " + text.GetValue(form));
                        form.Close();
                    }
                    else if (form.Modal && Answer(form))
                        return;
                }
            };
        }

        // A fresh stand-in host with one symbol library, and the main window built behind the licence check
        // as the program builds it (setUp writes the host's files before the window reads them).
        public static MainForm NewForm(Action setUp = null)
        {
            Install();
            // The last test's windows are finalized here, while nothing draws, and not on the finalizer thread while
            // the next window paints (the native aborts seen under Mono come from libgdiplus frees on that thread).
            GC.Collect();
            GC.WaitForPendingFinalizers();
            // Cleared per window so each test sees only its own messages.
            Messages.Clear();
            StandInHost.Reset();
            // An empty xsteel.sym gives the host one symbol library.
            File.WriteAllText(Path.Combine(StandInHost.Options["XS_SYMBOLS_FOLDER"], "xsteel.sym"), "");
            if (setUp != null) setUp();
            return new MainForm();
        }

        // The completion signal a host macro gives.
        public static void MacroDone()
        {
            // OpenExisting throws if the program has not yet created this event.
            using (var done = EventWaitHandle.OpenExisting(StringTable.GetString(32875))) done.Set();
        }

        public static T Get<T>(object owner, string field) where T : class
        {
            return (T)owner.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(owner);
        }

        public static object Call(object owner, string method, params object[] args)
        {
            return owner.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).Invoke(owner, args);
        }

        // Runs this test assembly as a program in its own process (for jobs that end the process).
        public static string RunChild(string mode, out int exitCode)
        {
            var info = new ProcessStartInfo("mono", "\"" + typeof(Ui).Assembly.Location + "\" " + mode)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            using (Process child = Process.Start(info))
            {
                // Output is read to the end before WaitForExit, so a full pipe cannot block the
                // child.
                string output = child.StandardOutput.ReadToEnd();
                child.WaitForExit();
                exitCode = child.ExitCode;
                return output;
            }
        }
    }
}
