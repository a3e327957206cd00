using System.Linq;
using Tekla.Structures.Drawing;
using Xunit;

namespace CS_Draw_Rebar_Symbols_DR002.Tests
{
    public class ActionTests
    {
        [Fact]
        public void SymbolsByClassOnTheSelectedParts()
        {
            MainForm form = Ui.NewForm();
            form.Show();
            Scene scene = Scene.Build();
            Scene.SetControl(form, "ImageListComboBox1", 1);
            Scene.SetControl(form, "TextBox1", "1 2");
            Scene.SetControl(form, "ComboBox3", 0);
            Scene.SetControl(form, "ComboBox4", 7);
            Scene.SetControl(form, "TextBox2", "5");
            scene.Select(scene.DrawingPart);

            Scene.Press(form, "Button1");

            System.Console.WriteLine(string.Join("\n", Ui.Messages));
            System.Console.WriteLine(System.IO.File.Exists("CS_DR002_TransactionsLog.txt") ? System.IO.File.ReadAllText("CS_DR002_TransactionsLog.txt") : "no log");
            Symbol[] symbols = scene.All<Symbol>();
            Assert.NotEmpty(symbols);
            form.Close();
        }
    }
}
