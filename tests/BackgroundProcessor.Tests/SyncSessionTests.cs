/*
 * Runs whole sync sessions against SyncServer, started in-process on two free loopback ports: one
 * for data sync and one for licence sync. Each test writes the server's scripted actions, one
 * encoded line per action, to the file named by DataSyncService.ActionsFile. It then runs
 * clsDataSync through AutoSetup and StartDataSync. The results are checked in the main database,
 * the server and local folders, the status INI and the log. The constructor points both the server
 * side and clsObjects at the per-test folders and node, so every test starts from a fresh main
 * database.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using BackgroundProcessor;
using SyncServer;
using Xunit;

namespace BackgroundProcessor.Tests
{
    // Licence sync and data sync sessions against the server stand-ins on loopback ports.
    public class SyncSessionTests : IDisposable
    {
        /// <summary>
        /// These are static so the server is started only once: xUnit makes a new instance for each
        /// test, and later instances reuse the same ports.
        /// </summary>
        static int DataPort = 0;
        static int LicensePort = 0;

        TestEnvironment Env = new TestEnvironment();
        string ServerFolder;

        public SyncSessionTests()
        {
            if (DataPort == 0)
            {
                DataPort = FreePort();
                LicensePort = FreePort();
                SyncServer.Program.Start(DataPort, LicensePort);
            }
            Env.MakeMainDB();
            ServerFolder = Env.Folder + "Server/";
            Directory.CreateDirectory(ServerFolder);
            // The server-side settings are replaced in each test so that files left by one test do
            // not reach the next.
            DataSyncService.ServerFolder = ServerFolder;
            DataSyncService.Password = "Sync-Password";
            DataSyncService.ActionsFile = Env.Folder + "actions.txt";

            clsObjects.DataSyncIP = "127.0.0.1";
            clsObjects.DataSyncPort = DataPort;
            clsObjects.DataSyncNodeID = 1001;
            // Client-side settings for the session; node 1001 is the ID that the upload and
            // licence checks below look for.
            clsObjects.DataSyncPassword = "sync-password";
        }

        public void Dispose()
        {
            Env.Dispose();
        }

        static int FreePort()
        {
            // Port 0 lets the operating system choose a free port, and the listener is stopped at
            // once so the server can bind that port.
            TcpListener Listener = new TcpListener(IPAddress.Loopback, 0);
            Listener.Start();
            int Port = ((IPEndPoint)Listener.LocalEndpoint).Port;
            Listener.Stop();
            return Port;
        }

        // one action line as the server sends it: a command and its fields
        static string Action(string Command, params string[] Fields)
        {
            // Fields alternate name and value, so Action("X", "A", "1") holds Command=X and A=1;
            // the line returned is the code's RawData.
            clsStringCode Code = new clsStringCode();
            Code.AddField("Command", Command);
            for (int i = 0; i < Fields.Length; i += 2) Code.AddField(Fields[i], Fields[i + 1]);
            return Code.RawData;
        }

        clsDataSync RunSession(params string[] Actions)
        {
            // Each action becomes one line of the actions file, in the order given.
            File.WriteAllLines(DataSyncService.ActionsFile, Actions);
            clsDataSync Sync = new clsDataSync();
            // AutoSetup must succeed before StartDataSync, and its LastError becomes the failure
            // message.
            Assert.True(Sync.AutoSetup(), Sync.LastError);
            Sync.StartDataSync();
            return Sync;
        }

        void AssertSessionOK(clsDataSync Sync)
        {
            // ErrorDetected is the session's overall result, and LastError explains a failure.
            Assert.False(Sync.ErrorDetected, Sync.LastError);
        }

        object MainValue(string SQL)
        {
            // Reads one value straight from the main database file through SQLite.
            return TestEnvironment.Scalar(Env.MainDBFile, SQL);
        }

        [Fact]
        public void LicenseSyncIsRefusedAndWritesNoLicenseFile()
        {
            clsLicense License = new clsLicense(clsObjects.INIEncryptionKey);
            License.LicenseSyncIP = "127.0.0.1";
            License.LicenseSyncPort = LicensePort;
            License.LicenseSyncNodeID = 1001;
            License.LicenseSyncPassword = "licence-password";
            License.LicenseSyncProductID = 1;

            // The properties pass the local check, yet the server refuses the node, so sync fails,
            // logs the error header, writes no licence file and leaves the status Unlicensed.
            Assert.True(License.TestLicenseProperties());
            Assert.False(License.StartLicenseSync());
            Assert.Contains("No license is available", License.LastError);
            Assert.Contains("LICENSE SYNC ERROR(S) DETECTED", Env.LogText());
            Assert.False(File.Exists(License.LicenseFile));
            Assert.Equal(clsLicense.eLicenseStatus.Unlicensed, License.LicenseStatus);
        }

        [Fact]
        public void StartWithProcessExitAsksTheLicenseServerInItsOneBackgroundPass()
        {
            // StartApp reads its INI files from the application's startup folder, not from the
            // test folder, so they are written there using forward slashes.
            string strFolder = clsCommon.AddLastBackSlash(Application.StartupPath).Replace("\\", "/");
            // The licence password is stored encrypted with INIEncryptionKey, the same form
            // SaveINI writes.
            File.WriteAllText(strFolder + "BackgroundProcessor.ini", "[DataSync]\r\nTimerMinutes=30\r\nNodeID=1001\r\nIP=127.0.0.1\r\nPort=" + DataPort +
                "\r\n\r\n[LicenseSync]\r\nTimerMinutes=60\r\nIP=127.0.0.1\r\nPort=" + LicensePort +
                "\r\nPassword=" + new BlowfishSimple(clsObjects.INIEncryptionKey).Encrypt("licence-password") + "\r\n\r\n[Log]\r\nLevel=30\r\n");
            File.WriteAllText(strFolder + "Materials Manager.ini", "[Computer]\r\nType=1\r\n[Files]\r\nDatabaseFile=" + Env.MainDBFile + "\r\n");
            // Old status and log files are removed so that the checks below see only this run.
            File.Delete(strFolder + "BackgroundProcessorStatus.ini");
            File.Delete(strFolder + "Logs/BackgroundProcessor.log");
            // /ProcessExit makes StartApp do one background pass and then report that the program
            // should not keep running.
            clsObjects.CommandLine = new clsCommandLine(new[] { "/ProcessExit" });
            try
            {
                string strMessage;
                // A false result with an empty message means the exit was requested rather than
                // that an error occurred.
                Assert.False(clsMain.StartApp(out strMessage));
                Assert.Equal("", strMessage);
                Assert.True(clsObjects.OneTimeThenExit);

                IniFile status = new IniFile(strFolder + "BackgroundProcessorStatus.ini");
                Assert.True(clsCommon.IsDate(status.Read("Background", "LastRun")));
                Assert.Equal("0", status.Read("Background", "FromTimer"));
                Assert.False(clsObjects.BackgroundRunning);
                // The licence server's refusal reaches the log during that single pass.
                Assert.Contains("No license is available for this node", File.ReadAllText(strFolder + "Logs/BackgroundProcessor.log"));
            }
            finally
            {
                // CommandLine is static, so it is reset for the tests that follow.
                clsObjects.CommandLine = new clsCommandLine(new string[] { });
            }
        }

        [Fact]
        public void LicenseFileCheckRefusesMissingOtherNodeAndExpiredFiles()
        {
            clsLicense License = new clsLicense(clsObjects.INIEncryptionKey);
            License.LicenseSyncNodeID = 1001;
            License.LicenseSyncProductID = 1;
            // With no file LoadLicense fails with "not found"; a file for node 999 fails the node
            // check; a file for this node that expired a day ago sets the status to Expire.
            Assert.False(License.LoadLicense());
            Assert.Contains("not found", License.LastError);

            WriteLicenseFile(License.LicenseFile, 999, DateTime.Now.AddDays(30));
            Assert.False(License.LoadLicense());
            Assert.Contains("Node ID Mismatch", License.LastError);

            WriteLicenseFile(License.LicenseFile, 1001, DateTime.Now.AddDays(-1));
            Assert.False(License.LoadLicense());
            Assert.Equal(clsLicense.eLicenseStatus.Expire, License.LicenseStatus);
        }

        static void WriteLicenseFile(string FileName, long NodeID, DateTime ExpireDate)
        {
            // The fields mirror what LoadLicense checks: node, product, machine name trimmed and
            // upper-cased, expiry date and status.
            clsStringCode Code = new clsStringCode("", "");
            Code.AddField("NodeID", NodeID);
            Code.AddField("ProductID", 1L);
            Code.AddField("ComputerName", Environment.MachineName.Trim().ToUpper());
            Code.AddField("ExpireDate", ExpireDate);
            Code.AddField("LicenseStatus", (long)clsLicense.eLicenseStatus.Full);
            // The same encoded text is written on two lines, once through each cipher.
            File.WriteAllLines(FileName, new[] { new BlowfishSimple(clsObjects.INIEncryptionKey).Encrypt(Code.Encode()),
                new UpwardBlowfish.UpBlowfishClass().UpEncryptBlowfish(Code.Encode(), clsObjects.INIEncryptionKey) });
        }

        [Fact]
        public void WrongPasswordFailsAtLoginAndStillLogsOut()
        {
            // With the wrong password the session stops at login before the LOGADD action, yet it
            // still logs out, records LastLogout and clears DataSyncInProgress.
            clsObjects.DataSyncPassword = "wrong";
            clsDataSync Sync = RunSession(Action("LOGADD", "Msg", "never reached"));
            Assert.Contains("Login Failed - Invalid node or password", Sync.LastError);
            Assert.True(new clsTblSetting(clsObjects.MainConnectionString).ValueExist("LastLogout"));
            Assert.False(clsObjects.DataSyncInProgress);
        }

        [Fact]
        public void TablesDownloadFullThenRowBasedAndMergeIntoTheMainDatabase()
        {
            // The server holds a full copy of the table as a .db file, so the first session
            // downloads and replaces the whole table.
            TestEnvironment.Execute(ServerFolder + "ProductClass.db", "CREATE TABLE ProductClass (ClassID INTEGER, ClassName TEXT, DateUpdated INTDATE, ClassComment TEXT);" +
                "INSERT INTO ProductClass VALUES (5, 'Paint', " + DateTime.Now.Ticks + ", ''), (6, 'Body', " + DateTime.Now.Ticks + ", '')");
            clsDataSync Sync = RunSession(Action("DOWNLOADTABLE", "TableName", "ProductClass", "TableDefName", "ProductClass"),
                                          Action("DOWNLOADTABLE", "TableName", "UseLocation", "TableDefName", "UseLocation"));
            AssertSessionOK(Sync);
            Assert.Equal(2L, MainValue("SELECT COUNT(*) FROM ProductClass"));
            // The downloaded file is kept in DataFolder.
            Assert.True(File.Exists(clsObjects.DataFolder + "ProductClass.db"));

            File.Delete(ServerFolder + "ProductClass.db");
            // Without the .db file the server offers this .sql script instead, and it is applied
            // row by row; the line starting with a semicolon is skipped.
            File.WriteAllText(ServerFolder + "ProductClass.sql", "UPDATE ProductClass SET ClassName = 'Paint & Supplies' WHERE ClassID = 5\n; a comment line\nINSERT INTO ProductClass VALUES (7, 'Glass', " + DateTime.Now.Ticks + ", '')\n");
            Sync = RunSession(Action("DOWNLOADTABLE", "TableName", "ProductClass", "TableDefName", "ProductClass"));
            AssertSessionOK(Sync);
            Assert.Equal("Paint & Supplies", MainValue("SELECT ClassName FROM ProductClass WHERE ClassID = 5"));
            Assert.Equal(3L, MainValue("SELECT COUNT(*) FROM ProductClass"));

            // a statement that touches no row rolls the whole batch back
            File.WriteAllText(ServerFolder + "ProductClass.sql", "INSERT INTO ProductClass VALUES (8, 'Trim', 0, '')\nDELETE FROM ProductClass WHERE ClassID = 99\n");
            // Each statement must touch exactly one row; the count staying at 3 after the failing
            // DELETE shows that the INSERT before it was undone too.
            Sync = RunSession(Action("DOWNLOADTABLE", "TableName", "ProductClass", "TableDefName", "ProductClass"));
            Assert.Contains("should be 1", Sync.LastError);
            Assert.Equal(3L, MainValue("SELECT COUNT(*) FROM ProductClass"));
        }

        [Fact]
        public void TablesUploadLandOnTheServerAndAreMarkedUploaded()
        {
            // H1 and H2 belong to the same vendor but differ in status, and only H1 is expected to
            // be uploaded.
            TestEnvironment.Execute(Env.MainDBFile, "INSERT INTO Vendor (VendorID, UploadPO, UploadReceipt) VALUES ('V1', 1, 0);" +
                "INSERT INTO POHeader (POHeaderID, VendorID, Status) VALUES ('H1', 'V1', 1), ('H2', 'V1', 2)");
            // Both uploads set IgnoreMissing, and the Adjustment one must not fail the session.
            clsDataSync Sync = RunSession(Action("UPLOADTABLE", "TableName", "POHeader", "TableDefName", "POHeader", "IgnoreMissing", "1"),
                                          Action("UPLOADTABLE", "TableName", "Adjustment", "TableDefName", "Adjustment", "IgnoreMissing", "1"));
            AssertSessionOK(Sync);
            // The uploaded row carries the sending node's ID.
            Assert.Equal(1L, TestEnvironment.Scalar(ServerFolder + "Uploads/POHeader.db", "SELECT COUNT(*) FROM POHeader WHERE POHeaderID = 'H1' AND NodeID = 1001"));
            // group_concat lists every marked row, so "H1" alone proves that H2 was not marked.
            Assert.Equal("H1", MainValue("SELECT group_concat(POHeaderID) FROM POHeader WHERE DateUploaded IS NOT NULL"));
            // The upload file built in DataFolder is gone after the session.
            Assert.False(File.Exists(clsObjects.DataFolder + "POHeader.db"));
        }

        [Fact]
        public void FileUpdatesArriveAndDeletedFilesGo()
        {
            string Updates = ServerFolder + "Updates/";
            string Local = Env.Folder + "Local/";
            Directory.CreateDirectory(Updates);
            Directory.CreateDirectory(Local);
            File.WriteAllText(Updates + "report.rpt", "new report");
            File.WriteAllText(Updates + "form.frm", "new form");
            File.WriteAllText(Local + "old.rpt", "to be deleted");
            File.WriteAllText(Local + "old.frm", "to be deleted");

            // The first action copies *.frm into Local/Zip with DoZip set. The second takes a
            // pipe-separated spec and names a server database through DBUploadFolder and
            // DBUploadFile. With DeleteClient set, it removes local files of those kinds that the
            // server does not have.
            clsDataSync Sync = RunSession(Action("CHECKFORFILEUPDATES", "LocalFolder", Local + "Zip/", "ServerFolder", Updates, "FileSpec", "*.frm", "DoZip", "1"),
                Action("CHECKFORFILEUPDATESDB", "LocalFolder", Local, "ServerFolder", Updates, "FileSpec", "*.rpt|*.frm", "DeleteClient", "1",
                       "DBUploadFolder", ServerFolder + "FileLists/", "DBUploadFile", "1001.db"));
            AssertSessionOK(Sync);
            Assert.Equal("new form", File.ReadAllText(Local + "Zip/form.frm"));
            Assert.Equal("new report", File.ReadAllText(Local + "report.rpt"));
            Assert.Equal("new form", File.ReadAllText(Local + "form.frm"));
            Assert.False(File.Exists(Local + "old.rpt"));
            Assert.False(File.Exists(Local + "old.frm"));

            // a file with the server's size and date is not sent again
            DateTime dtReport = File.GetLastWriteTime(Local + "report.rpt");
            // The downloaded copy took the server file's write time, to within a second.
            Assert.True(Math.Abs((File.GetLastWriteTime(Updates + "report.rpt") - dtReport).TotalSeconds) < 1);
            // The new text has the same length as the server's and gets the same time back, so the
            // file matches on size and date and is not downloaded again.
            File.WriteAllText(Local + "report.rpt", "NEW REPORT");
            File.SetLastWriteTime(Local + "report.rpt", dtReport);
            Sync = RunSession(Action("CHECKFORFILEUPDATES", "LocalFolder", Local, "ServerFolder", Updates, "FileSpec", "*.rpt"));
            AssertSessionOK(Sync);
            Assert.Equal("NEW REPORT", File.ReadAllText(Local + "report.rpt"));
        }

        [Fact]
        public void BackupsLandOnTheServerAndTheirOKMarkersUpdateTheStatus()
        {
            string Local = Env.Folder + "Local/";
            Directory.CreateDirectory(Local + "Sub");
            File.WriteAllText(Local + "a.txt", "file a");
            File.WriteAllText(Local + "Sub/b.txt", "file b");
            string Backups = ServerFolder + "Backups/";

            // BACKUPDBTOSERVER places a copy of the main database in DBSendToServerPath, which the
            // next action sends and then deletes through DoDelete. The two OK actions stamp
            // LastDBBackup and LastLogBackup.
            clsDataSync Sync = RunSession(Action("BACKUPFILETOSERVER", "LocalFolder", Local, "LocalFileName", "a.txt", "ServerFolder", Backups + "Files/"),
                Action("BACKUPFOLDERTOSERVER", "LocalFolder", Local, "ServerFolder", Backups + "Folder/", "DoSubs", "1"),
                Action("BACKUPDBTOSERVER"),
                Action("BACKUPFILETOSERVER", "LocalFolder", clsObjects.DBSendToServerPath, "LocalFileName", "Materials Manager.mdb", "ServerFolder", Backups + "DB/", "DoDelete", "1"),
                Action("BACKUPDBTOSERVEROK"),
                Action("BACKUPLOGTOSERVEROK"),
                Action("BACKUPFILETOSERVER", "LocalFolder", Local, "LocalFileName", "missing.txt", "ServerFolder", Backups, "IgnoreMissing", "1"));
            // The session passes even though missing.txt is absent, because that action sets
            // IgnoreMissing.
            AssertSessionOK(Sync);
            Assert.Equal("file a", File.ReadAllText(Backups + "Files/a.txt"));
            // DoSubs copies subfolders and keeps their layout on the server.
            Assert.Equal("file b", File.ReadAllText(Backups + "Folder/Sub/b.txt"));
            Assert.Equal(new FileInfo(Env.MainDBFile).Length, new FileInfo(Backups + "DB/Materials Manager.mdb").Length);
            Assert.False(File.Exists(clsObjects.DBSendToServerPath + "Materials Manager.mdb"));

            IniFile Status = new IniFile(clsObjects.INIStatusFileName);
            Assert.True(clsCommon.IsDate(Status.Read("DataSync", "LastDBBackup")));
            Assert.True(clsCommon.IsDate(Status.Read("DataSync", "LastLogBackup")));
            // LastSuccessful is stamped once the session ends without an error.
            Assert.True(clsCommon.IsDate(Status.Read("DataSync", "LastSuccessful")));

            // Without IgnoreMissing, a missing local folder fails the session.
            Sync = RunSession(Action("BACKUPFOLDERTOSERVER", "LocalFolder", Local + "None/", "ServerFolder", Backups));
            Assert.Contains("missing local folder", Sync.LastError);
        }

        [Fact]
        public void FileAndFolderActionsChangeTheLocalFolders()
        {
            string Local = Env.Folder + "Local/";
            Directory.CreateDirectory(Local + "Old");
            Directory.CreateDirectory(Local + "Dirty");
            Directory.CreateDirectory(Local + "Moving");
            File.WriteAllText(Local + "a.txt", "a");
            File.WriteAllText(Local + "b.txt", "b");
            File.WriteAllText(Local + "c.txt", "c");
            File.WriteAllText(Local + "Dirty/x.txt", "x");
            File.WriteAllText(Local + "Moving/m.txt", "m");

            // Actions run in order, so RENAMEFILE still finds c.txt after COPYFILE has copied it.
            clsDataSync Sync = RunSession(Action("DELETEFILE", "LocalFolder", Local, "LocalFileName", "a.txt"),
                Action("DELETEFOLDER", "LocalFolder", Local + "Old"),
                Action("MAKEFOLDER", "LocalFolder", Local + "New"),
                Action("CLEANFOLDER", "LocalFolder", Local + "Dirty"),
                Action("MOVEFILE", "SourceFolder", Local, "SourceFileName", "b.txt", "TargetFolder", Local + "New/"),
                Action("MOVEFOLDER", "SourceFolder", Local + "Moving/", "TargetFolder", Local + "Moved/"),
                Action("COPYFILE", "SourceFolder", Local, "SourceFileName", "c.txt", "TargetFolder", Local + "Copy/", "TargetFileName", "c2.txt"),
                Action("RENAMEFILE", "SourceFolder", Local, "SourceFileName", "c.txt", "NewFileName", "renamed.txt"),
                Action("DELETEFILE", "LocalFolder", Local, "LocalFileName", "never.txt", "IgnoreMissing", "1"));
            AssertSessionOK(Sync);
            Assert.False(File.Exists(Local + "a.txt"));
            Assert.False(Directory.Exists(Local + "Old"));
            // CLEANFOLDER empties the folder but keeps the folder itself.
            Assert.Empty(Directory.GetFileSystemEntries(Local + "Dirty"));
            Assert.Equal("b", File.ReadAllText(Local + "New/b.txt"));
            Assert.Equal("m", File.ReadAllText(Local + "Moved/m.txt"));
            // MOVEFOLDER removes the source folder.
            Assert.False(Directory.Exists(Local + "Moving"));
            Assert.Equal("c", File.ReadAllText(Local + "Copy/c2.txt"));
            Assert.Equal("c", File.ReadAllText(Local + "renamed.txt"));

            // An empty folder, a missing source file, an empty file name and a MAKEFOLDER with no
            // folder each fail the session.
            foreach (string strMistake in new[] { Action("DELETEFOLDER", "LocalFolder", ""), Action("MOVEFILE", "SourceFolder", Local, "SourceFileName", "gone.txt", "TargetFolder", Local),
                                                 Action("COPYFILE", "SourceFolder", Local, "SourceFileName", "", "TargetFolder", Local), Action("MAKEFOLDER") })
            {
                // Each mistake is followed by a LOGADD, and its text never reaching the log shows
                // that the session stops at the first failing action.
                Sync = RunSession(strMistake, Action("LOGADD", "Msg", "not reached"));
                Assert.True(Sync.ErrorDetected);
                Assert.DoesNotContain("not reached", Env.LogText());
            }
        }

        [Fact]
        public void SoftwareUpdateRequiredAndAbortFailTheSessionWithTheServerMessage()
        {
            // LOGADD lines reach the log with a "Svr - " prefix, and SOFTWAREUPDATEREQUIRED then
            // fails the session.
            clsDataSync Sync = RunSession(Action("LOGADD", "Msg", "server note"), Action("SOFTWAREUPDATEREQUIRED", "msg", "Version 200 is required.", "UpdateURL", "http://localhost/update"));
            // The error is the message, then two spaces, then the update URL.
            Assert.Equal("Version 200 is required.  http://localhost/update", Sync.LastError);
            Assert.Contains("Svr - server note", Env.LogText());

            Sync = RunSession(Action("ABORT", "msg", "Server maintenance"));
            // ABORT fails the session with the server's message as LastError.
            Assert.Equal("Server maintenance", Sync.LastError);
        }
    }
}
