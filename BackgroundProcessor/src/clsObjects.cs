/*
 * Holds the program's shared state in static fields: fixed program constants, the main form,
 * command line, license, sync and database objects, paths, settings, and the status of the running
 * sync. Nothing here loads or saves. Other classes assign these fields and read them, so a value
 * depends on what was set before the read. Times start at DateTime.MinValue, which
 * clsCommon.DateTimeToBlank shows as blank.
 */
using System;
using System.Diagnostics;

namespace BackgroundProcessor
{
    // the shared objects and settings of the application
    // everything in this class is public static
    public abstract class clsObjects
    {
        #region "Program"

        public const string ClassName = "clsObjects";

        public const string ProgramName = "BackgroundProcessor";
        public const string ProgramEXE = "BackgroundProcessor";
        public const string ProgramMutexName = "BackgroundProcessorMutex";
        public const string Version = "1.0.0";
        public const long SoftwareVersion = 100;
        public const string ReleaseDate = "2026-12-13";

        // the main program whose INI and database this program keeps in sync
        public const string MainProgramName = "Materials Manager";

        // used to encrypt/decrypt the passwords in the INI file and the license file
        public const string INIEncryptionKey = "YOUR_INI_ENCRYPTION_KEY";

        // shown in the window title and the tray - replaced by [Product] Name in the INI
        public static string ServerName = "Background Processor";

        /// <summary>
        /// Stored as a byte. Unconfigured (0) stays the value of ComputerType until settings change
        /// it.
        /// </summary>
        public enum eComputerType : byte
        {
            Unconfigured = 0,
            SingleUser = 1,
            NetworkServer = 2,
            NetworkWorkstation = 3
        }

        /// <summary>
        /// Program.Main assigns the form and the parsed command line before Application.Run.
        /// </summary>
        public static frmMain MainForm = null;
        /// <summary>
        /// Starts as an empty argument list, so GetBool answers false rather than failing on null
        /// if it is called before Main replaces it.
        /// </summary>
        public static clsCommandLine CommandLine = new clsCommandLine(new string[] { });
        public static clsLicense myLicense = null;
        public static clsDataSync DataSync = null;
        public static clsDBJet MainProgramDB = null;

        /// <summary>
        /// Both counters stay null unless created elsewhere, in which case GetAvailableRAM returns
        /// 0.
        /// </summary>
        public static PerformanceCounter CPUCounter = null;
        public static PerformanceCounter RAMCounter = null;

        protected clsObjects()
        {
        }

        public static string GetCopyright()
        {
            // Takes the first four characters of ReleaseDate, the year in its yyyy-MM-dd form.
            // ReleaseDate must keep at least four characters or Substring throws.
            return "(C) " + ReleaseDate.Substring(0, 4) + " - All rights reserved";
        }

        public static string GetReverseEngineer()
        {
            return "Reverse engineering, decompiling or disassembling this software is prohibited";
        }

        // available memory in MB, 0 when it can't be read
        public static long GetAvailableRAM()
        {
            try
            {
                if (RAMCounter == null) return 0;
                // The cast truncates the counter's float value toward zero. A read that throws is
                // logged and gives 0.
                return (long)RAMCounter.NextValue();
            }
            catch (Exception ex)
            {
                clsLog.LogUnhandled(ex, "clsObjects - GetAvailableRAM");
            }
            return 0;
        }

        #endregion


        #region "Paths & Files"

        public static string AppPath = "";
        public static string SendToServerPath = "";
        public static string DBSendToServerPath = "";
        public static string TempPath = "";
        public static string BackupFolder = "";
        public static string DataFolder = "";

        public static string INIFileName = "";
        public static string INIStatusFileName = "";
        public static string INIMainFileName = "";

        public static eComputerType ComputerType = eComputerType.Unconfigured;
        public static string MainProgramDBFile = "";
        public static string MainProgramDBFolder = "";
        public static string MainConnectionString = "";
        public static long DBVersion = 0;

        #endregion


        #region "Settings"

        public static bool IsDeveloper = false;
        public static bool DisableBackgroundCheckBox = false;
        public static bool LogBackgroundEvent = false;

        public static bool DataSyncAuto = false;
        public static int DataSyncTimerMinutes = 0;
        public static long DataSyncNodeID = 0;
        public static string DataSyncIP = "";
        public static long DataSyncPort = 0;
        public static string DataSyncPassword = "";
        public static int MinimumDataSyncMinutes = 5;

        // minutes without sync activity before the monitor abandons a sync
        public static int DataSyncClientTimeout = 60;

        public static bool LicenseSyncAuto = false;
        public static int LicenseSyncTimerMinutes = 0;
        public static long LicenseSyncNodeID = 0;
        public static string LicenseSyncIP = "";
        public static long LicenseSyncPort = 0;
        public static string LicenseSyncPassword = "";
        public static int MinimumLicenseSyncMinutes = 60;

        #endregion


        #region "State"

        // the background checkbox starts checked
        public static bool BackgroundEnabled = true;
        public static bool BackgroundRunning = false;
        public static bool OneTimeThenExit = false;

        /// <summary>
        /// MinValue marks a sync or notification that has not happened yet in this run.
        /// </summary>
        public static DateTime LastDataSync = DateTime.MinValue;
        public static DateTime LastLicenseSync = DateTime.MinValue;
        public static DateTime LastUpdateNotification = DateTime.MinValue;

        /// <summary>
        /// These fields describe the current or most recent data sync, with MinValue for any time
        /// not yet reached and "" for any message not yet seen.
        /// </summary>
        public static bool DataSyncInProgress = false;
        public static DateTime DataSyncStartTime = DateTime.MinValue;
        public static DateTime DataSyncEndTime = DateTime.MinValue;
        public static DateTime DataSyncLastActionTime = DateTime.MinValue;
        public static string DataSyncLastServerCommandFriendly = "";
        public static string DataSyncLastServerRawData = "";
        public static DateTime DataSyncLastServerCommandTime = DateTime.MinValue;
        public static string DataSyncLastClientRawData = "";
        public static DateTime DataSyncLastClientCommandTime = DateTime.MinValue;

        #endregion
    }
}
