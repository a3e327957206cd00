/*
 * Runs this assembly as a separate process in a given mode, then checks the lines it printed and
 * its exit code.
 */
using Microsoft.Win32;
using Xunit;

namespace CS_Draw_Rebar_Symbols_DR002.Tests
{
    public class StartTests
    {
        [Fact]
        public void WithoutALicenceTheSerialDialogRefusesAWrongSerialAndTheProgramEnds()
        {
            // Removes the current user's registry key named by this string-table entry; the false
            // argument means a key that is already absent is not an error.
            Registry.CurrentUser.DeleteSubKeyTree(StringTable.GetString(74253), false);

            int exitCode;
            // RunChild starts the assembly under mono with "start" as its argument and returns its
            // whole standard output once it has exited.
            string output = Ui.RunChild("start", out exitCode);

            Assert.Contains("DIALOG: ", output);
            Assert.Contains("MESSAGE: " + StringTable.GetString(74155), output);
            Assert.Equal(0, exitCode);
        }

        [Fact]
        public void WithTheHostDownTheWindowSaysItCannotConnectAndEnds()
        {
            int exitCode;
            string output = Ui.RunChild("host-down", out exitCode);

            Assert.Contains("MESSAGE: " + StringTable.GetString(33495), output);
            Assert.DoesNotContain("WINDOW OPENED", output);
            // The host-down case ends with exit code 1, while the refused-serial case above ends
            // with 0.
            Assert.Equal(1, exitCode);
        }
    }
}
