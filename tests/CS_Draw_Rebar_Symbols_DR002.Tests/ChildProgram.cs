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
                    if (!(form is pelnovel.SerialNumberDialog)) return false;
                    Console.WriteLine("DIALOG: " + form.Text);
                    form.Controls.Find("tbSerialNumber", true)[0].Text = "WRONG-SERIAL";
                    ((Button)form.AcceptButton).PerformClick();
                    return true;
                };
                typeof(MainForm).Assembly.EntryPoint.Invoke(null, null);
            }
            else if (args[0] == "host-down")
            {
                StandInHost.IsUp = false;
                new MainForm();
                Console.WriteLine("WINDOW OPENED");
            }
        }
    }
}
