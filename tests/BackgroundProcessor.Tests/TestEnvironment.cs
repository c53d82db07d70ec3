/*
 * Gives each test its own temporary program folder by pointing the static clsObjects and clsLog
 * paths at it and resetting the shared flags, and deletes the folder on Dispose. Because every
 * test shares that static state, parallel test runs are turned off for the assembly. MakeMainDB
 * builds the main database from the schema script and points the program at it. Execute, Scalar
 * and LogText let tests set up and read back files directly.
 */
using System;
using System.Data.SQLite;
using System.IO;
using BackgroundProcessor;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BackgroundProcessor.Tests
{
    // A fresh program folder for each test, with the settings and folders StartApp would set up,
    // and a main database made from the main program's schema script.
    public class TestEnvironment : IDisposable
    {
        public string Folder;
        public string MainDBFile;

        public TestEnvironment()
        {
            // A GUID folder name keeps each test's files apart from every other test's.
            Folder = Path.Combine(Path.GetTempPath(), "bp-tests", Guid.NewGuid().ToString("N")) + "/";
            Directory.CreateDirectory(Folder);

            clsObjects.AppPath = Folder;
            clsObjects.SendToServerPath = Folder + "SendToServer\\";
            clsObjects.DBSendToServerPath = Folder + "DBSendToServer\\";
            clsObjects.TempPath = Folder + "Temp\\";
            clsObjects.BackupFolder = Folder + "Backups\\";
            clsObjects.DataFolder = Folder + "Data\\";
            clsObjects.INIFileName = Folder + "BackgroundProcessor.ini";
            clsObjects.INIStatusFileName = Folder + "BackgroundProcessorStatus.ini";
            clsObjects.INIMainFileName = Folder + "Materials Manager.ini";
            // The log folder and file name are set before Init.
            clsLog.LogFolder = Folder + "Logs\\";
            clsLog.LogFilename = "BackgroundProcessor.log";
            clsLog.Init();
            clsLog.LogLevel = clsLog.eLogLevel.All;
            // These statics survive from the previous test and are reset so that no form, session
            // or running flag carries over.
            clsObjects.MainForm = null;
            clsObjects.DataSync = null;
            clsObjects.BackgroundRunning = false;
            clsObjects.DataSyncInProgress = false;
            foreach (string strFolder in new[] { "SendToServer", "DBSendToServer", "Temp", "Backups", "Data" })
                Directory.CreateDirectory(Folder + strFolder);
        }

        // makes the main database from the schema script and points the program at it
        public string MakeMainDB()
        {
            MainDBFile = Folder + "Main Server/Materials Manager.mdb";
            Directory.CreateDirectory(Path.GetDirectoryName(MainDBFile));
            // The schema script is read from the test's base directory and run through SQLite in
            // one call.
            Execute(MainDBFile, File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MainDatabase.sql")));
            clsObjects.MainProgramDBFile = MainDBFile;
            clsObjects.MainProgramDBFolder = Path.GetDirectoryName(MainDBFile) + "/";
            // The connection string and the clsDBJet object both point at the file built above.
            clsObjects.MainConnectionString = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + clsCommon.Quote(MainDBFile);
            clsObjects.MainProgramDB = new clsDBJet(MainDBFile);
            clsObjects.MainProgramDB.Init();
            return MainDBFile;
        }

        public static void Execute(string DBFile, string SQL)
        {
            using (SQLiteConnection Con = new SQLiteConnection("Data Source=" + DBFile))
            {
                Con.Open();
                // ExecuteNonQuery runs every statement in the text, so one call can create a table
                // and insert its rows.
                using (SQLiteCommand Cmd = new SQLiteCommand(SQL, Con)) Cmd.ExecuteNonQuery();
            }
        }

        public static object Scalar(string DBFile, string SQL)
        {
            using (SQLiteConnection Con = new SQLiteConnection("Data Source=" + DBFile))
            {
                Con.Open();
                // Returns the first column of the first row; SQLite counts come back as long,
                // which is why tests compare with 2L.
                using (SQLiteCommand Cmd = new SQLiteCommand(SQL, Con)) return Cmd.ExecuteScalar();
            }
        }

        public string LogText()
        {
            // Before anything has been logged the file may not exist, and that reads as an empty
            // log.
            return File.Exists(clsLog.LogFullName) ? File.ReadAllText(clsLog.LogFullName) : "";
        }

        public void Dispose()
        {
            // Errors are swallowed so that a locked file does not fail the test during cleanup.
            try { Directory.Delete(Folder, true); } catch { }
        }
    }
}
