/*
 * Opens MainForm through Ui.NewForm, whose setup action writes host files and options before the
 * window is built, then checks what the window loaded. That covers combo lists filled from the
 * model's macro folder, the symbols folder and the system folder, fixed defaults, the version
 * label, and texts taken from a language-specific strings file. Ui.Messages collects the messages
 * shown, so an empty list means loading raised none.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Tekla.Structures;
using Xunit;

namespace CS_Draw_Rebar_Symbols_DR002.Tests
{
    public class MainFormTests
    {
        [Fact]
        public void TheWindowOpensWithTheHostsLibrariesFilesAndDefaults()
        {
            MainForm form = Ui.NewForm(() =>
            {
                string files = Path.Combine(StandInHost.ModelPath, "modeling", "macros");
                Directory.CreateDirectory(files);
                // The files are empty because only their names and extensions matter; each list is
                // expected to put standard first whatever the order of the names.
                foreach (string name in new[] { "b.drbr", "standard.drbr", "mesh1.drmsh", "x.note", "standard.note", "standard.dim", "a.dim" })
                    File.WriteAllText(Path.Combine(files, name), "");
                File.WriteAllText(Path.Combine(StandInHost.Options["XS_SYMBOLS_FOLDER"], "rebar.sym"), "");
                File.WriteAllText(Path.Combine(StandInHost.Options["XS_SYSTEM"], "b." + StringTable.GetString(33149)), "");
                File.WriteAllText(Path.Combine(StandInHost.Options["XS_SYSTEM"], "standard." + StringTable.GetString(33149)), "");
            });
            form.Show();

            // Besides rebar from rebar.sym, the list holds xsteel, which no file written here
            // provides.
            Assert.Equal(new object[] { "rebar", "xsteel" }, Ui.Get<ComboBox>(form, "ComboBox3").Items.Cast<object>());
            Assert.Equal(256, Ui.Get<ComboBox>(form, "ComboBox4").Items.Count);
            Assert.Equal(4, Ui.Get<ComboBox>(form, "ComboBox7").Items.Count);
            // The bar and mesh lists start with an empty entry while the note and dimension lists
            // don't, and the dimension list puts standard ahead of a.
            Assert.Equal(new object[] { "", "standard", "b" }, Ui.Get<ComboBox>(form, "ComboBox6").Items.Cast<object>());
            Assert.Equal(new object[] { "", "mesh1" }, Ui.Get<ComboBox>(form, "ComboBox5").Items.Cast<object>());
            Assert.Equal(new object[] { "standard", "x" }, Ui.Get<ComboBox>(form, "ComboBox72").Items.Cast<object>());
            Assert.Equal(new object[] { "standard", "a" }, Ui.Get<ComboBox>(form, "ComboBox97").Items.Cast<object>());
            Assert.Equal("standard", Ui.Get<ComboBox>(form, "ComboBox93").Items[0]);
            Assert.Equal(pelnovel.Constants.GetProtectedVersion(), Ui.Get<Label>(form, "Label90").Text);
            Assert.Equal(0, Ui.Get<ComboBox>(form, "ComboBox7").SelectedIndex);
            Assert.Equal("0", Ui.Get<TextBox>(form, "TextBox2").Text);
            Assert.Empty(Ui.Messages);
            form.Close();
        }

        // The window's texts come from its strings file in the host's strings folder, in the host's language.
        [Fact]
        public void TheWindowSpeaksTheHostsLanguageFromItsStringsFile()
        {
            MainForm form = Ui.NewForm(() =>
            {
                // Set inside the setup action so the language is in place when the window reads
                // its strings.
                StandInHost.Options["XS_LANGUAGE"] = "GERMAN";
                File.WriteAllLines(Path.Combine(StandInHost.Options["XS_PROGRAM_DEFAULT_DIR"], "DotAppsStrings", StringTable.GetString(33173)), new[]
                {
                    "GROUP [ENGLISH]", "ELEMENT \"11_TEXT10\" [ENGLISH]: \"Select the rebars\"", "END_GROUP",
                    "GROUP [GERMAN]", "ELEMENT \"11_TEXT10\" [GERMAN]: \"Bewehrung w\u00e4hlen\"", "END_GROUP",
                });
            });
            form.Show();
            Scene.Build();

            Scene.Press(form, "Button4");

            // Only the GERMAN group's text for 11_TEXT10 appears; the ENGLISH entry is skipped.
            Assert.Equal(new[] { "Bewehrung w\u00e4hlen" }, Ui.Messages);
            form.Close();
        }
    }
}
