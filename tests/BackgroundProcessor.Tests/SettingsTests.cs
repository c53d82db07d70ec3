/*
 * Exercises the program's settings. IniFile reads and writes sections and keys, and
 * clsMain.LoadINI and SaveINI move values between the INI file and the shared clsObjects fields.
 * The options and status forms then read and write those fields. Every test gets a fresh
 * TestEnvironment whose folder holds the INI files, and that environment is disposed after the
 * test.
 */
using System;
using System.IO;
using BackgroundProcessor;
using Xunit;

namespace BackgroundProcessor.Tests
{
    // The INI settings through IniFile and the kernel32 stand-in, and the start.
    public class SettingsTests : IDisposable
    {
        TestEnvironment Env = new TestEnvironment();

        public void Dispose()
        {
            Env.Dispose();
        }

        /// <summary>
        /// Writes a minimal program INI with the DataSync, LicenseSync and Log sections; only the
        /// data sync timer value varies between tests.
        /// </summary>
        void WriteProgramINI(string Folder, string TimerMinutes)
        {
            File.WriteAllText(Folder + "BackgroundProcessor.ini", "[Product]\r\nName=Test Processor\r\n\r\n[DataSync]\r\nAuto=1\r\nTimerMinutes=" + TimerMinutes +
                "\r\nNodeID=1001\r\nIP=127.0.0.1\r\nPort=9001\r\n\r\n[LicenseSync]\r\nTimerMinutes=60\r\n\r\n[Log]\r\nLogToWindow=1\r\n");
        }

        [Fact]
        public void IniFileReadsBackWhatItWrote()
        {
            IniFile ini = new IniFile(Env.Folder + "Test.ini");
            ini.Write("DataSync", "NodeID", 42L);
            ini.Write("Log", "Level", 30);
            ini.Write("DATASYNC", "ip", "10.0.0.1");
            // Section and key names are compared without case, so this write replaces the NodeID
            // value written above instead of adding a second key.
            ini.Write("datasync", "NODEID", 43L);

            Assert.Equal(43L, ini.ReadLong("dataSync", "nodeid"));
            Assert.Equal("10.0.0.1", ini.ReadString("DataSync", "IP"));
            Assert.Equal(30, ini.ReadInt("Log", "Level"));
            // A missing key reads as an empty string, a missing section as zero, and a missing
            // file as false.
            Assert.Equal("", ini.Read("DataSync", "Missing"));
            Assert.Equal(0, ini.ReadInt("NoSection", "Level"));
            Assert.False(new IniFile(Env.Folder + "Missing.ini").ReadBool("Log", "Level"));

            string strText = File.ReadAllText(Env.Folder + "Test.ini");
            // Exactly one NodeID line is left in the file, whatever case it was written with.
            Assert.Single(System.Text.RegularExpressions.Regex.Matches(strText, "(?i)nodeid="));

            // the path arrives with backslashes, as the program builds them
            IniFile backslashed = new IniFile(Env.Folder.Replace("/", "\\") + "Back.ini");
            backslashed.Write("A", "B", "C");
            // The backslashed path and the forward-slash path name the same file.
            Assert.Equal("C", new IniFile(Env.Folder + "Back.ini").Read("a", "b"));
        }

        [Fact]
        public void LoadINIRaisesTheTimerToTheMinimumAndSaveINIEncryptsThePasswords()
        {
            WriteProgramINI(Env.Folder, "0");
            Assert.True(clsMain.LoadINI());
            // A TimerMinutes of 0 is below the minimum, so LoadINI raises it and also writes the
            // raised value back to the file.
            Assert.Equal(clsObjects.MinimumDataSyncMinutes, clsObjects.DataSyncTimerMinutes);
            Assert.Equal(clsObjects.MinimumDataSyncMinutes, new IniFile(clsObjects.INIFileName).ReadInt("DataSync", "TimerMinutes"));
            Assert.Equal("Test Processor", clsObjects.ServerName);

            clsObjects.DataSyncPassword = "sync-secret";
            clsObjects.LicenseSyncPassword = "licence-secret";
            Assert.True(clsMain.SaveINI());
            string strText = File.ReadAllText(clsObjects.INIFileName);
            // SaveINI stores both passwords encrypted, so neither plain value appears in the file;
            // LoadINI below decrypts them again.
            Assert.DoesNotContain("secret", strText);

            clsObjects.DataSyncPassword = "";
            clsObjects.LicenseSyncPassword = "";
            Assert.True(clsMain.LoadINI());
            Assert.Equal("sync-secret", clsObjects.DataSyncPassword);
            Assert.Equal("licence-secret", clsObjects.LicenseSyncPassword);
        }

        [Fact]
        public void OptionsOKSavesWhatWasTyped()
        {
            WriteProgramINI(Env.Folder, "30");
            clsMain.LoadINI();
            using (frmConfig form = new frmConfig())
            {
                // Show is needed because Button.PerformClick raises Click only when the button can
                // be selected, which requires a visible form.
                form.Show();
                form.txtNodeID.Text = "2002";
                form.txtDataSyncPassword.Text = "typed-password";
                form.txtTimerMinutes.Text = "45";
                form.cmdOK.PerformClick();
            }

            IniFile ini = new IniFile(clsObjects.INIFileName);
            Assert.Equal(2002L, ini.ReadLong("DataSync", "NodeID"));
            Assert.Equal(45, ini.ReadInt("DataSync", "TimerMinutes"));
            // The password is saved encrypted with INIEncryptionKey, so it is read back through
            // the same cipher and key.
            Assert.Equal("typed-password", new BlowfishSimple(clsObjects.INIEncryptionKey).Decrypt(ini.Read("DataSync", "Password")));
        }

        [Fact]
        public void StatusWindowShowsTheLicenceBesideALongServerName()
        {
            // ServerName lives in the static clsObjects shared by all tests, so it is restored in
            // the finally block.
            string strServerName = clsObjects.ServerName;
            clsObjects.ComputerType = clsObjects.eComputerType.SingleUser;
            clsObjects.myLicense = new clsLicense(clsObjects.INIEncryptionKey);
            clsObjects.ServerName = "Head Office Background Processor";
            // A LastSuccessful entry in the status file gives the tray text its Last Sync part.
            new IniFile(clsObjects.INIStatusFileName).Write("DataSync", "LastSuccessful", DateTime.Now.ToString());
            try
            {
                using (frmMain form = new frmMain())
                {
                    form.RefreshForm();
                    Assert.Equal(clsObjects.myLicense.GetLicenseStatusString(clsObjects.myLicense.LicenseStatus), form.lblLicenseType.Text);
                    Assert.StartsWith(clsObjects.ServerName + " - Last Sync: ", form.notifyIcon.Text);
                }
            }
            finally
            {
                clsObjects.ServerName = strServerName;
            }
        }

        [Fact]
        public void UpdateVersionComesFromTheInstallFolderBesideTheMainDatabase()
        {
            Env.MakeMainDB();
            // Without an Install folder beside the main database the version is 0.
            Assert.Equal(0L, clsMain.GetINIUpdateVersion());

            Directory.CreateDirectory(clsObjects.MainProgramDBFolder + "Install");
            // The version is read from SoftwareVersion in the BackgroundProcessor section of this
            // file.
            File.WriteAllText(clsObjects.MainProgramDBFolder + "Install/Client_Update.ini", "[BackgroundProcessor]\r\nSoftwareVersion=107\r\n");
            Assert.Equal(107L, clsMain.GetINIUpdateVersion());
        }
    }
}
