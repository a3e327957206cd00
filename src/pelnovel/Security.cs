/*
 * A singleton licence check that reads a stored serial from the current user's registry, decodes
 * it with a character-shifting cipher and splits it on ';' into customer entries, an expiry field
 * and a machine code. ObtainPermission drives the flow: it loads the accepted entries from
 * SecretProgramNameString, tries the registry serial, and when that fails and windows are allowed
 * it starts a thread that shows SerialNumberDialog, verifies the typed serial and stores it in the
 * registry. VerifySerial checks the machine code against a value derived from the startup drive's
 * volume serial, then the expiry date, then the customer entries. Near expiry, CheckTimeRemaining
 * shows a warning on another thread, using a registry date stamp to skip repeats on the same day.
 * The static constructor sets the shared registry path, licence file name and Settings store once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Microsoft.Win32;
using System.Runtime.InteropServices;
using System.IO;
using System.Net.Sockets;
using System.Windows.Forms;
using System.Diagnostics;
using System.Threading;
using pelnovel;

namespace pelnovel
{
    public class Security
    {
        /// <summary>
        /// User-facing result text set by VerifySerial and cleared by ObtainPermission; AskSerial
        /// shows it in a MessageBox whenever it is non-empty.
        /// </summary>
        public string returnMessage;

        /// <summary>
        /// Fallback licence file name from the static constructor; Lic_Name adopts it when no
        /// LicenceFileName was set.
        /// </summary>
        private static string licenceLocatation;

        /// <summary>
        /// The single instance, created on the first GetInstance call.
        /// </summary>
        private static Security security;

        /// <summary>
        /// Subkey under HKEY_CURRENT_USER that holds the serial, the warning flags and the
        /// last-warning date stamp.
        /// </summary>
        private static String regPath;

        /// <summary>
        /// Shared by all instances; FileName is repointed before every Open, so the last assignment
        /// decides which file is read or written.
        /// </summary>
        private static Settings Settings;

        private CSLocalization localization;

        private string fileName;

        private string note;

        private bool persistNote;

        private bool persistProgramName;

        private bool persistVersionNumber;

        /// <summary>
        /// Accepted customer entries; ObtainPermission appends to it on every call and only Reset
        /// replaces it, so repeated calls add duplicates, which do not change a membership match.
        /// </summary>
        private List<string> serialArray;

        private string publicProgramName;

        private string publicVersionNumber;

        private string secretProgramNameString;

        private string secretVersionNumberString;

        /// <summary>
        /// Non-null only while AskSerial has the serial dialog open; a second AskSerial then brings
        /// that dialog forward instead of opening another.
        /// </summary>
        private SerialNumberDialog messageToPlugin;

        /// <summary>
        /// Filled from the registry by ReadSerialFromRegirstry, or from the dialog after it
        /// verifies; RegistrySetEnabled writes this value back.
        /// </summary>
        private string serialNumberEntered = string.Empty;

        /// <summary>
        /// Each pair supplies the two arguments of CSLocalization.GetText that produce one
        /// user-facing text; field initializers run before the constructor body.
        /// </summary>
        string[] EMAIL_TEXT = { StringTable.GetString(75310), StringTable.GetString(75289) };

        string[] APPLICATION_LICENCE = { StringTable.GetString(75278), StringTable.GetString(75767) };

        string[] DAY_SMALL = { StringTable.GetString(75763), StringTable.GetString(75749) };

        string[] LICENCE_PERIOD_ENDED = { StringTable.GetString(75746), StringTable.GetString(75698) };

        string[] PLEASE_CONTACT = { StringTable.GetString(75652), StringTable.GetString(75640) };

        string[] PLEASE_ENTER_VALID = { StringTable.GetString(75606), StringTable.GetString(75524) };

        string[] TIME_REMAINING = { StringTable.GetString(73922), StringTable.GetString(73878) };

        string[] LICENCE_EXPIRED = { StringTable.GetString(73853), StringTable.GetString(73809) };

        string[] YOU_HAVE_USED = { StringTable.GetString(73800), StringTable.GetString(73734) };

        string[] TIME_REMAINING_FULL = { StringTable.GetString(74193), StringTable.GetString(74155) };

        string[] COPYRIGHT = { StringTable.GetString(74087), StringTable.GetString(74035) };

        /// <summary>
        /// Private so GetInstance is the way in; Reset runs first so every string field is non-null
        /// and serialArray exists before any other call.
        /// </summary>
        private Security()
        {
            Reset();

            localization = new CSLocalization("");
        }
        #region Properties
        public string LicenceFileName
        {
            // Also points the shared Settings at the same name; Lic_Name keeps this value as long
            // as it is non-empty.
            set
            {
                fileName = value;
                Settings.FileName = value;
            }
        }

        public string Note
        {
            set
            {
                note = value;
            }
            get
            {
                return note;
            }
        }

        /// <summary>
        /// The three Persist flags decide which optional values SaveRegistryEnabledKey writes next
        /// to the always-written serial.
        /// </summary>
        public bool PersistNote
        {
            set
            {
                persistNote = value;
            }
        }

        public bool PersistProgramName
        {
            set
            {
                persistProgramName = value;
            }
        }

        public bool PersistVersionNumber
        {
            set
            {
                persistVersionNumber = value;
            }
        }

        public string PublicProgramName
        {
            set
            {
                publicProgramName = value;
            }
            get
            {
                return publicProgramName;
            }
        }

        public string PublicVersionNumber
        {
            set
            {
                publicVersionNumber = value;
            }
            get
            {
                return publicVersionNumber;
            }
        }

        /// <summary>
        /// Semicolon-separated list of accepted customer entries that ObtainPermission splits into
        /// serialArray.
        /// </summary>
        public string SecretProgramNameString
        {
            set
            {
                secretProgramNameString = value;
            }
        }

        public string SecretVersionNumberString
        {
            set
            {
                secretVersionNumberString = value;
            }
        }
        #endregion Properties
        /// <summary>
        /// Lazily creates the instance on the first call and returns the same object afterwards.
        /// </summary>
        public static Security GetInstance()
        {
            if (security == null)
            {
                security = new Security();
            }
            return security;
        }

        /// <summary>
        /// Returns true only when the serial already stored in the registry verifies; a serial
        /// accepted in the dialog is saved to the registry but counts only on a later call, because
        /// the dialog thread is not awaited.
        /// </summary>
        public bool ObtainPermission(bool showWindows = true)
        {
            bool serialNumberVerified = false;
            serialNumberEntered = string.Empty;
            returnMessage = string.Empty;

            try
            {
                // An empty string splits into one empty entry, so serialArray never stays empty
                // after this line.
                string[] acutalSerialsTable = secretProgramNameString.Split(new Char[] { ';' });
                serialArray.AddRange(acutalSerialsTable);

                // Reading the registry also sets serialNumberEntered as a side effect, which is
                // the value VerifySerial then checks.
                if (ReadSerialFromRegirstry())
                {
                    serialNumberVerified = VerifySerial(serialNumberEntered,
                                                        showWindows);
                }
                if (serialNumberVerified == false
                    && showWindows)
                {
                    // showWindows is passed boxed as the thread argument; AskSerial casts it back
                    // to bool.
                    Thread t = new Thread(AskSerial);
                    t.Start(showWindows);
                    serialNumberVerified = false;
                }
            }
            catch { }
            return serialNumberVerified;
        }

        /// <summary>
        /// Resets private variables used in the class
        /// </summary>
        public void Reset()
        {
            fileName = string.Empty;
            publicProgramName = string.Empty;
            publicVersionNumber = string.Empty;
            secretProgramNameString = string.Empty;
            secretVersionNumberString = string.Empty;
            note = string.Empty;
            returnMessage = string.Empty;
            persistNote = false;
            persistProgramName = false;
            persistVersionNumber = false;
            // A fresh list drops every entry ObtainPermission has appended so far.
            serialArray = new List<string>();
            serialNumberEntered = string.Empty;
        }

        #region PrivateMethods
        /// <summary>
        /// The decoded serial must have at least three ';' fields: the last is the machine code,
        /// the one before it an expiry date or a no-expiry marker, and all earlier ones customer
        /// entries. For example, decoded "A;B;5.3.2030;M" gives entries A and B, expiry 5 March
        /// 2030 and machine code M.
        /// </summary>
        private bool VerifySerial(string salasanaTaiKeyfile,
                                  bool showWindows)
        {
            string[] lisenssiTiedot;
            DateTime expireDate, currentDate;
            bool haystackLicense;
            try
            {
                lisenssiTiedot = Scrumble_Descrumble(salasanaTaiKeyfile).Split(new Char[] { ';' });
                // Two fields or fewer cannot hold an entry, an expiry and a machine code, so the
                // serial is rejected.
                if (lisenssiTiedot.Length <= 2)
                {
                    returnMessage = localization.GetText(TIME_REMAINING_FULL[0],
                                                         TIME_REMAINING_FULL[1]);
                    return false;
                }

                // The machine code is checked first, against fixed program and version codes from
                // StringTable rather than the public properties, so a serial made for another
                // machine fails before the date or entries are looked at.
                if (!VerifyMachineCode(StringTable.GetString(73985),
                                       StringTable.GetString(40423),
                                       lisenssiTiedot[lisenssiTiedot.Length - 1]))
                {
                    returnMessage = localization.GetText(PLEASE_CONTACT[0], PLEASE_CONTACT[1]);
                    return false;
                }

                //haetaan päivämäärä ja tarkistetaan se
                currentDate = DateTime.MaxValue;
                // MaxValue defaults and haystackLicense false stand for a licence with no expiry,
                // so CheckTimeRemaining is never reached for it.
                expireDate = DateTime.MaxValue;
                haystackLicense = false;
                // Any value other than the no-expiry marker is parsed as a day.month.year date.
                if (lisenssiTiedot[lisenssiTiedot.Length - 2] != StringTable.GetString(74485))
                {
                    // NetworkTime.GetToday returns the local DateTime.Today.
                    currentDate = NetworkTime.GetToday();
                    //nyt ne aikaleimat
                    int[] tmpInt = new int[3];
                    // Fewer than three parts or non-numeric parts throw, which the catch below
                    // turns into a false result; "5.3.2030" gives day 5, month 3, year 2030.
                    string[] tmpString = lisenssiTiedot[lisenssiTiedot.Length - 2].Split(new Char[] { '.' });
                    for (int i = 0; i < 3; i++)
                        tmpInt[i] = Convert.ToInt32(tmpString[i]);

                    // Built as year, month, day; an impossible date such as 31.2 throws and ends
                    // in the catch.
                    expireDate = new DateTime(tmpInt[2], tmpInt[1], tmpInt[0]); //year, month, day

                    // Both values are midnight dates, so the expiry day itself still passes and
                    // the licence is refused from the next day on.
                    if (currentDate > expireDate)
                    {
                        returnMessage = localization.GetText(
                                        LICENCE_EXPIRED[0],
                                        LICENCE_EXPIRED[1])
                                        + StringTable.GetString(36787) +
                                        lisenssiTiedot[lisenssiTiedot.Length - 2];
                        return false;
                    }
                    haystackLicense = true;
                }

                // Scans only the customer entries, skipping the last two fields; the first
                // accepted entry ends the method with true.
                for (int i = 0; i < lisenssiTiedot.Length - 2; i++)
                {
                    bool custAllowed = false;
                    foreach (string custNumero in serialArray)
                    {
                        // String.CompareTo is culture-sensitive and case-sensitive, so entries
                        // must match exactly in case.
                        if (custNumero.CompareTo(lisenssiTiedot[i]) == 0)
                        {
                            custAllowed = true;
                            break;
                        }
                    }
                    // A fixed wildcard entry is accepted regardless of serialArray.
                    if (custAllowed
                       || (lisenssiTiedot[i] == StringTable.GetString(74488)))
                    {
                        // For a timed licence with windows allowed, the message carries the expiry
                        // date and a near-expiry warning may be raised.
                        if (haystackLicense && showWindows)
                        {
                            returnMessage = localization.GetText(LICENCE_PERIOD_ENDED[0],
                                              LICENCE_PERIOD_ENDED[1]) + StringTable.GetString(36787) +
                                        lisenssiTiedot[lisenssiTiedot.Length - 2];
                            CheckTimeRemaining(currentDate, expireDate);
                        }
                        else if (showWindows)
                        {
                            returnMessage = localization.GetText(YOU_HAVE_USED[0],
                                                      YOU_HAVE_USED[1]);
                        }
                        // True is returned even when returnMessage holds text, leaving the caller
                        // to decide whether to show it.
                        return true;
                    }
                }
            }
            catch (Exception)
            {
                // Any failure in decoding, parsing or the machine check lands here and counts as
                // not licensed.
                returnMessage = localization.GetText(
                                                        PLEASE_CONTACT[0],
                                                        PLEASE_CONTACT[1]);
                return false;
            }
            // Reached when no entry matched the accepted list or the wildcard.
            returnMessage = localization.GetText(
                                                        TIME_REMAINING_FULL[0],
                                                        TIME_REMAINING_FULL[1]);
            return false;
        }
        //scramble & descramble
        private string Scrumble_Descrumble(string scrambled)
        {
            // Each input character is shifted by the key character at the same position modulo the
            // key length.
            string key = StringTable.GetString(74473);

            string descrambled = "";
            //sarjanumeron dekoodaus
            for (int i = 0; (i < scrambled.Length); i++)
            {
                // Raw value is c - k + 62; for c 'A' (65) and k 'A' (65) it is 62, giving '>'.
                int xor = scrambled[i] + 94
                          - key[(i % key.Length)] - 32;
                // One wrap by 94 keeps printable input printable: c ' ' (32) with k '~' (126)
                // gives -32, which becomes 62; c '~' with k ' ' gives 156, which becomes 62.
                if (xor < 32)
                    xor = xor + 126 - 32;
                else if (xor >= 126)
                    xor = xor - 126 + 32;
                descrambled += Convert.ToChar(xor).ToString();
            }
            return descrambled;
        }

        private bool FileExists()
        {
            return File.Exists(PathOfSerialFile());
        }

        /// <summary>
        /// Startup folder, a fixed separator string from StringTable and the licence name, in that
        /// order.
        /// </summary>
        private string PathOfSerialFile()
        {
            return Application.StartupPath
                     + StringTable.GetString(49741) +
                    Lic_Name();
        }

        private string Lic_Name()
        {
            // Once the fallback is adopted it is kept in fileName, so later calls return the same
            // name.
            if (fileName.Length == 0)
                fileName = licenceLocatation;

            return fileName;
        }

        /// <summary>
        /// Builds "time remaining" text from whole days: TotalDays is truncated toward zero, so
        /// 20.9 days shows 20.
        /// </summary>
        private string TimeRemainingMessage(DateTime currentDate,
                                             DateTime expireDate)
        {
            TimeSpan timeRemaining = expireDate - currentDate;
            int licenceDaysRemaining = (int)timeRemaining.TotalDays;
            return (
                    localization.GetText(
                                                        TIME_REMAINING[0],
                                                        TIME_REMAINING[1])
                                                        + StringTable.GetString(36787) + licenceDaysRemaining.ToString()
                + StringTable.GetString(36787) +
                (licenceDaysRemaining > 1 ? localization.GetText(DAY_SMALL[0],
                                              DAY_SMALL[1])
                    : localization.GetText(APPLICATION_LICENCE[0],
                                              APPLICATION_LICENCE[1]) +
                    StringTable.GetString(35981)));
        }

        /// <summary>
        /// Rebuilds the expected machine code from the startup drive's volume serial and the two
        /// codes, then compares it to the given code in upper case; any exception gives false.
        /// </summary>
        private bool VerifyMachineCode(string programCode, string versionCode, string machineCode)
        {
            DirectoryInfo dir = new DirectoryInfo(Application.StartupPath);
            bool result = false;
            // The first character of the root path, such as "C" for C:\.
            string driveLetter = dir.Root.ToString()[0].ToString();
            try
            {
                // Unsigned subtraction, so a volume serial below 1964 (including 0 from a failed
                // lookup) wraps to a value near 4294967295.
                uint diskSerial = SystemSerialNumber(driveLetter) - 1964;
                // The last four decimal digits times 7; a diskSerial of 123456789 gives 6789 * 7 =
                // 47523, and a value with fewer than four digits throws into the catch.
                int diskSerialBasedDecrement = int.Parse(diskSerial.ToString().Substring(diskSerial.ToString().Length - 4, 4)) * 7;

                programCode = programCode.ToUpper();
                // The upper-cased program code plus the first character of the version code; "AB"
                // and "1" give the character-code sum 65 + 66 + 49 = 180.
                string codeText = programCode + versionCode.Substring(0, 1);
                int codeSum = 0;
                for (int i = 0; i < codeText.Length; i++)
                    codeSum += codeText[i];

                // uint minus int is computed as long, so the result may be negative; with the
                // numbers above it is 123456789 - 47523 - 540 = 123408726.
                long firstValue = diskSerial - diskSerialBasedDecrement - 3 * codeSum;
                string firstPart = firstValue.ToString(StringTable.GetString(74438));
                // Dividing by 7 recovers the four digits, so this is 6789 * 4 + 5 * 180 = 28056 in
                // the example.
                string secondPart = (diskSerialBasedDecrement / 7 * 4 + 5 * codeSum).ToString(StringTable.GetString(74432));
                // Both sides are upper-cased, so the comparison ignores letter case.
                string expected = (firstPart + StringTable.GetString(50169) + secondPart).ToUpper();
                string given = machineCode.ToUpper();
                if (expected.CompareTo(given) == 0)
                    result = true;
            }
            catch
            {
                result = false;
            }
            return result;
        }

        #region Serial generics
        /// <summary>
        /// Selvitetan pc +os kohtainen uniikki merkkijono, ja palautetaan se.
        /// </summary>
        private uint SystemSerialNumber(string pPath)
        {
            // Stays 0 if the call fails or throws, and callers then derive their values from 0.
            uint serialNum = 0;
            uint serialNumBits = 0, maxCompLength = 0, fileSysFlags = 0;
            StringBuilder volu = new StringBuilder(256);
            StringBuilder fileSysType = new StringBuilder(256);

            // Appends a fixed suffix from StringTable to the drive letter to form the path handed
            // to GetVolumeInformation.
            pPath += StringTable.GetString(74459);

            try
            {
                // The return value is not checked; only the ref serial is used.
                GetVolumeInformation(pPath, volu, (uint)volu.Capacity, ref serialNum, ref serialNumBits, ref fileSysFlags, fileSysType, (uint)fileSysType.Capacity);
            }
            catch
            {
                serialNum = 0;
            }

            return serialNum;

        }
        #endregion Serial generics
        #region GetVolumeInformationWinAPI
        /// <summary>
        /// Used by AskSerial to raise a window that is already open instead of showing a new
        /// dialog.
        /// </summary>
        [DllImport("USER32.DLL", EntryPoint = "SetForegroundWindow")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("kernel32.dll", EntryPoint = "GetVolumeInformation")]
        private static extern long GetVolumeInformation(
          string PathName,
          StringBuilder VolumeNameBuffer,
          UInt32 VolumeNameSize,
          ref UInt32 VolumeSerialNumber,
          ref UInt32 MaximumComponentLength,
          ref UInt32 FileSystemFlags,
          StringBuilder FileSystemNameBuffer,
          UInt32 FileSystemNameSize);
        #endregion GetVolumeInformationWinAPI
        #region Plugin specific functions

        /// <summary>
        /// Luetaan salasana tiedostosta PathOfSerialFile()
        /// </summary>
        private bool ReadSerialFromFile()
        {
            // Points the shared Settings at the licence file before the existence check, so that
            // change stays even when false is returned.
            string path = PathOfSerialFile();
            Settings.FileName = path;
            if (!File.Exists(path))
                return false;
            Settings.Open();
            serialNumberEntered = Settings.Read(StringTable.GetString(74435), "");
            // True only means the file exists; a missing entry leaves serialNumberEntered as the
            // empty default.
            return true;
        }

        /// <summary>
        /// True only when the subkey exists and holds the serial value; a missing subkey leaves rk
        /// null, and the resulting exception becomes false.
        /// </summary>
        private bool ReadSerialFromRegirstry()
        {
            try
            {
                int result;
                RegistryKey rk = Registry.CurrentUser.OpenSubKey(regPath);
                serialNumberEntered = (string)rk.GetValue(StringTable.GetString(74422));
                if (serialNumberEntered == null)
                    result = 500;
                else
                    result = 200;

                return (result == 200);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Writes to the licence file through Settings, not to the registry; the serial is always
        /// written and the other values only when their Persist flag is set.
        /// </summary>
        private bool SaveRegistryEnabledKey()
        {
            Settings.FileName = PathOfSerialFile();
            Settings.Open();
            if (persistProgramName)
                Settings.Write(StringTable.GetString(74429), publicProgramName);
            if (persistVersionNumber)
                Settings.Write(StringTable.GetString(74401), publicVersionNumber);
            Settings.Write(StringTable.GetString(74435), serialNumberEntered);
            if (persistNote)
                Settings.Write(StringTable.GetString(74409), note);
            Settings.Save();
            return true;
        }

        /// <summary>
        /// Stores the serial plus one named flag; ShowMessageDialog uses it to write false under a
        /// warning key so that warning is not shown again.
        /// </summary>
        private bool RegistrySetEnabled(bool enabled, string regAuxiliaryEnabled)
        {
            bool result = false;
            try
            {
                RegistryKey key = Registry.CurrentUser.CreateSubKey(regPath);
                key.SetValue(StringTable.GetString(74422), serialNumberEntered);
                key.SetValue(regAuxiliaryEnabled, enabled);
                result = true;
            }
            catch (Exception)
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Stores the serial, sets the warning flags, including the three that CheckTimeRemaining
        /// reads, to the given value and stamps today's date. Passing true turns the warnings back
        /// on, and the date stamp suppresses any warning for the rest of the day.
        /// </summary>
        private bool RegistrySetEnabled(bool enabled)
        {
            bool result = false;
            try
            {
                RegistryKey key = Registry.CurrentUser.CreateSubKey(regPath);
                key.SetValue(StringTable.GetString(74422), serialNumberEntered);
                key.SetValue(StringTable.GetString(74390), enabled);
                key.SetValue(StringTable.GetString(74374), enabled);
                key.SetValue(StringTable.GetString(74360), enabled);
                key.SetValue(StringTable.GetString(74325), enabled);
                key.SetValue(StringTable.GetString(74307),
                    DateTime.Today.ToString(StringTable.GetString(74297)));
                result = true;
            }
            catch (Exception)
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Runs on the thread started by ObtainPermission and takes the boxed showWindows flag.
        /// </summary>
        private void AskSerial(object showMeWindows)
        {
            try
            {
                IntPtr ptrWnd = IntPtr.Zero;

                // Parse through Process Array
                foreach (Process p in Process.GetProcesses())
                {
                    // Every process is scanned and the last window whose title contains the fixed
                    // text wins.
                    if (p.MainWindowTitle.Contains(StringTable.GetString(74284)))
                        ptrWnd = p.MainWindowHandle;
                }
                // if main window exists, lets get it shown
                if (ptrWnd != IntPtr.Zero)
                {
                    // When such a window exists, it is brought forward and no dialog is shown.
                    SetForegroundWindow(ptrWnd);
                }
                else if (messageToPlugin == null)
                {
                    messageToPlugin = new SerialNumberDialog();

                    // Shows the reason the stored serial failed before asking for a new one.
                    if (returnMessage != string.Empty)
                        MessageBox.Show(returnMessage);
                    messageToPlugin.ShowDialog();

                    if (messageToPlugin.DialogResult == DialogResult.OK)
                    {
                        returnMessage = string.Empty;
                        // On success the typed serial becomes the stored one, and
                        // RegistrySetEnabled(true) also turns the warning flags back on.
                        if (VerifySerial(messageToPlugin.SerialNumber,
                                          (bool)showMeWindows))
                        {
                            //Sarjanumero oli oikein
                            serialNumberEntered = messageToPlugin.SerialNumber;
                            RegistrySetEnabled(true);
                        }
                        // VerifySerial leaves either a success or a failure text here, so the user
                        // always sees the outcome.
                        if (returnMessage != string.Empty)
                        {
                            MessageBox.Show(returnMessage);
                        }
                    }
                    // Cleared so the next AskSerial can open a new dialog.
                    messageToPlugin = null;
                }
                else
                {
                    try
                    {
                        messageToPlugin.BringToFront();
                    }
                    catch { }
                }
            }
            catch (ThreadAbortException err)
            {
                err.ToString();
            }
            catch (Exception err)
            {
                MessageBox.Show(err.ToString());
            }
            // Runs after every branch, including the caught exceptions.
            Environment.ExitCode = 0;
        }

        /// <summary>
        /// Turns off one warning type by writing false under its key.
        /// </summary>
        private void ShowMessageDialog(string displayOnce)
        {
            RegistrySetEnabled(false, displayOnce);
        }

        /// <summary>
        /// Packs the values in a fixed order (current date, expiry date, email text, warning type)
        /// because LaunchUserDialog reads them by these indexes.
        /// </summary>
        private void CheckLicenced(DateTime currentDate, DateTime expireDate, string emailText, string typeOfWarning)
        {
            try
            {
                ArrayList all = new ArrayList();
                int index = all.Add(currentDate);
                index = all.Add(expireDate);
                all.Add(emailText);
                all.Add(typeOfWarning);
                Thread t = new Thread(LaunchUserDialog);
                t.Start(all);
            }
            catch { }
        }

        /// <summary>
        /// Shows the warning modally on its own thread; when the user ticks CheckShow, that warning
        /// type is turned off in the registry.
        /// </summary>
        private void LaunchUserDialog(object paketti)
        {
            MessageBoxDialog message = new MessageBoxDialog();
            message.MessageText = TimeRemainingMessage((DateTime)(paketti as ArrayList)[0],
                                                        (DateTime)(paketti as ArrayList)[1]);
            message.EmailText = (paketti as ArrayList)[2] as string;
            message.TypeOfWarning = (paketti as ArrayList)[3] as string;
            message.ShowDialog();
            if (message.CheckShow)
            {
                ShowMessageDialog(message.TypeOfWarning);
            }
        }

        private void CheckTimeRemaining(DateTime currentDate, DateTime expireDate)
        {
            RegistryKey reg = Registry.CurrentUser.CreateSubKey(regPath);

            // The bands are tested on the expiry date: 20 days left falls in the 30-day band, 10
            // days in the 14-day band, 3 days in the 7-day band, and 40 days in none. Exactly 14
            // days counts as the 30-day band and exactly 7 days as the 14-day band.
            DateTime thirtyDaysLeft = currentDate.AddDays(30);
            DateTime fourteenDaysLeft = currentDate.AddDays(14);
            DateTime sevenDaysLeft = currentDate.AddDays(7);

            DirectoryInfo dir = new DirectoryInfo(Application.StartupPath);

            string driveLetter = dir.Root.ToString()[0].ToString();

            // Same derivation as in VerifyMachineCode; both numbers go into the message so the
            // user can pass them on when asking for a new serial.
            uint diskSerial = SystemSerialNumber(driveLetter) - 1964;
            int diskSerialBasedDecrement = int.Parse(diskSerial.ToString().Substring(diskSerial.ToString().Length - 4, 4)) * 7;

            string messageText = localization.GetText(
                                                        PLEASE_ENTER_VALID[0],
                                                        PLEASE_ENTER_VALID[1])
                                               + StringTable.GetString(36787) + Environment.NewLine +
                                      localization.GetText(
                                      EMAIL_TEXT[0],
                                      EMAIL_TEXT[1])
                                              + StringTable.GetString(36787) + diskSerial.ToString() + StringTable.GetString(50169) + diskSerialBasedDecrement.ToString() + Environment.NewLine +
                                      localization.GetText(
                                      COPYRIGHT[0],
                                      COPYRIGHT[1]);
            string savedDate = string.Empty;
            try
            {
                // A missing value reads as null, which never equals today's stamp.
                savedDate = (string)reg.GetValue(StringTable.GetString(74307));
            }
            catch
            {
                savedDate = string.Empty;
            }

            string todayDate = DateTime.Today.ToString(StringTable.GetString(74297));

            // A warning was already handled today, so nothing is shown.
            if (savedDate == todayDate)
                return;

            // set todays datecode, so no plugins will flood messages
            try
            {
                // The stamp is written before any warning is shown, so other checks later the same
                // day return early.
                reg.SetValue(StringTable.GetString(74307), todayDate);
            }
            catch { }

            //30 päivän varoitus
            if (thirtyDaysLeft >= expireDate && fourteenDaysLeft <= expireDate)
            {
                // Flags are written as bools, which the registry keeps as text;
                // Convert.ToBoolean(null) is false, so the null test makes a missing flag show the
                // warning.
                if (System.Convert.ToBoolean((string)reg.GetValue(StringTable.GetString(74325)))
                    || reg.GetValue(StringTable.GetString(74325)) == null)
                {
                    CheckLicenced(currentDate, expireDate, messageText, StringTable.GetString(74325));
                }
                // Returning after a matched band means at most one warning is raised per check.
                return;
            }

            //14 päivän varoitus
            if (fourteenDaysLeft >= expireDate && sevenDaysLeft <= expireDate)
            {
                if (System.Convert.ToBoolean((string)reg.GetValue(StringTable.GetString(74374)))
                    || reg.GetValue(StringTable.GetString(74374)) == null)
                {
                    CheckLicenced(currentDate, expireDate, messageText, StringTable.GetString(74374));
                }
                return;
            }

            //7 päivän varoitus
            if (sevenDaysLeft >= expireDate)
            {
                if (System.Convert.ToBoolean((string)reg.GetValue(StringTable.GetString(74360)))
                    || reg.GetValue(StringTable.GetString(74360)) == null)
                {
                    CheckLicenced(currentDate, expireDate, messageText, StringTable.GetString(74360));
                }
            }
        }

        #endregion Plugin specific functions
        #endregion PrivateMethods

        /// <summary>
        /// Runs once before the first use of the class, so the path, name and Settings exist before
        /// any instance method touches them.
        /// </summary>
        static Security()
        {
            string punox007 = StringTable.GetString(74265);
            licenceLocatation = punox007;
            regPath = StringTable.GetString(74253);
            Settings = new Settings(licenceLocatation);
        }

        #region Download logic
        private static class NetworkTime
        {
            private const int TimeOfNTPServerOrNIST = 2;

            public static DateTime GetToday()
            {
                return DateTime.Today;
            }

            /// <summary>
            /// Reads one reply from the daytime service on TCP port 13 and returns midnight of the
            /// reported date, or DateTime.MinValue when the connection fails or the reply fails the
            /// two status checks.
            /// </summary>
            private static DateTime ServerTime(string host)
            {
                string strTimeInfo;
                try
                {
                    StreamReader timeStream = new StreamReader(new TcpClient(host, 13).GetStream());
                    strTimeInfo = timeStream.ReadToEnd();
                    timeStream.Close();
                }
                catch (Exception)
                {
                    return DateTime.MinValue;
                }

                // Fixed-position checks: 9 characters from index 38 and 1 character from index 30
                // must equal fixed StringTable texts, otherwise the reply is rejected.
                bool bSevenBits = (
                    strTimeInfo.Substring(38, 9) !=
                    StringTable.GetString(74747));

                if (bSevenBits)
                {
                    return DateTime.MinValue;
                }

                bool bPassStatus = (
                    strTimeInfo.Substring(30, 1) !=
                    StringTable.GetString(50171));

                if (bPassStatus)
                {
                    return DateTime.MinValue;
                }

                // Fields are read by fixed position: a 5-digit day count at 1, then two-digit
                // year, month, day, hour, minute and second.
                int mjd = int.Parse(strTimeInfo.Substring(1, 5));
                int year = int.Parse(strTimeInfo.Substring(7, 2));
                int month = int.Parse(strTimeInfo.Substring(10, 2));
                int day = int.Parse(strTimeInfo.Substring(13, 2));
                int hh = int.Parse(strTimeInfo.Substring(16, 2));
                int mm = int.Parse(strTimeInfo.Substring(19, 2));
                int ss = int.Parse(strTimeInfo.Substring(22, 2));

                // The day count picks the century for the two-digit year: above 51544 it becomes
                // 20yy, from 15020 to 51544 it becomes 19yy, and below 15020 the reply is
                // rejected.
                if (mjd < 15020)
                {
                    return DateTime.MinValue;
                }
                else if (mjd > 51544)
                {
                    year += 2000;
                }
                else
                {
                    year += 1900;
                }

                // The time fields are parsed but only the date is kept.
                return new DateTime(
                            year,
                            month,
                            day,
                            0,
                            0,
                            0
                            );
            }

            /// <summary>
            /// Hosts that ServerTime can be pointed at.
            /// </summary>
            private static string[] servers = {
                        StringTable.GetString(74733),
                        StringTable.GetString(74705),
                        StringTable.GetString(74693),
                        StringTable.GetString(74699),
                        StringTable.GetString(74681),
                        StringTable.GetString(74671),
                        StringTable.GetString(74654),
                        StringTable.GetString(74636),
                        StringTable.GetString(74609),
                        StringTable.GetString(74598),
                        StringTable.GetString(74603),
                        StringTable.GetString(74584),
                        StringTable.GetString(74575)
                                      };

        }

        #endregion Download logic
    }
}
