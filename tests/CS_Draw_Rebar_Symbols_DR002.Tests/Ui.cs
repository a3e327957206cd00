using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Tekla.Structures;

namespace CS_Draw_Rebar_Symbols_DR002.Tests
{
    // Answers the program's modal dialogs the way a user would, and records the messages it shows.
    static class Ui
    {
        public static readonly List<string> Messages = new List<string>();
        public static Func<Form, bool> Answer = form => false;
        static bool installed;

        public static void Install()
        {
            if (installed) return;
            installed = true;
            Application.Idle += delegate
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                {
                    if (form.GetType().Name == "MessageBoxForm")
                    {
                        FieldInfo text = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                        lock (Messages) Messages.Add((string)text.GetValue(form));
                        Console.WriteLine("MESSAGE: " + text.GetValue(form));
                        form.Close();
                    }
                    else if (form.Modal && Answer(form))
                        return;
                }
            };
        }

        // A fresh stand-in host and the main window, built behind the licence check as the program builds it.
        public static MainForm NewForm()
        {
            Install();
            Messages.Clear();
            return new MainForm();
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
                string output = child.StandardOutput.ReadToEnd();
                child.WaitForExit();
                exitCode = child.ExitCode;
                return output;
            }
        }
    }
}
