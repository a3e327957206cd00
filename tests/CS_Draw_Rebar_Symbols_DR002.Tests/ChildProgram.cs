/*
 * Runs one scenario named by the first argument and reports it through standard output and the
 * exit code, which the parent test reads. "start" answers the serial-number dialog with a wrong
 * serial and then runs the program's entry point. "host-down" marks the host as not running and
 * only constructs the window. "exit" runs the window, ends it on the first idle, and prints how
 * many host event objects are still registered.
 */
using System;
using System.Windows.Forms;
using Tekla.Structures;

namespace CS_Draw_Rebar_Symbols_DR002.Tests
{
    // The test assembly run as a program (Ui.RunChild): jobs that end their process run here.
    static class ChildProgram
    {
        [STAThread]
        static void Main(string[] args)
        {
            Ui.Install();
            if (args[0] == "start")
            {
                // The user types a wrong serial into the serial-number dialog and presses OK.
                Ui.Answer = form =>
                {
                    // Returning false leaves every other form unanswered by this handler.
                    if (!(form is pelnovel.SerialNumberDialog)) return false;
                    Console.WriteLine("DIALOG: " + form.Text);
                    form.Controls.Find("tbSerialNumber", true)[0].Text = "WRONG-SERIAL";
                    ((Button)form.AcceptButton).PerformClick();
                    return true;
                };
                // Passing null as the argument array fits only an entry point declared without
                // parameters.
                typeof(MainForm).Assembly.EntryPoint.Invoke(null, null);
            }
            else if (args[0] == "host-down")
            {
                StandInHost.IsUp = false;
                new MainForm();
                Console.WriteLine("WINDOW OPENED");
            }
            else if (args[0] == "exit")
            {
                // The window runs; the user presses Exit ("button") or Tekla Structures exits ("host").
                MainForm form = Ui.NewForm();
                bool done = false;
                // Idle fires each time the message queue empties, so the done flag limits the
                // click or the host close to the first time.
                Application.Idle += delegate
                {
                    if (done) return;
                    done = true;
                    if (args[1] == "button") Ui.Get<Button>(form, "Button5").PerformClick();
                    else StandInHost.Close();
                };
                // A WinForms Timer ticks on this thread inside Application.Run, so a window still
                // open after 20 seconds ends the process with code 2.
                var giveUp = new Timer { Interval = 20000 };
                giveUp.Tick += delegate { Console.WriteLine("STILL OPEN"); Environment.Exit(2); };
                giveUp.Start();
                Application.Run(form);
                // Registered is internal and read by reflection; a count of 0 means no Events
                // object is left registered once the loop has ended.
                var registered = (System.Collections.IList)typeof(Tekla.Structures.Model.Events)
                    .GetField("Registered", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
                Console.WriteLine("WINDOW CLOSED, HOST EVENTS REGISTERED: " + registered.Count);
            }
        }
    }
}
