/*
 * Runs the background service that keeps the product's license and data synced with remote servers
 * and tells the user about license expiry and software updates. Everything is static, and most
 * state is shared through clsObjects. StartApp claims a single-instance mutex, builds folder
 * paths, reads the program INI and the main product INI, and creates the license object. It then
 * starts two System.Timers timers: a one-minute process timer that drives RunBackgroundProcess,
 * and a ten-minute monitor timer that abandons a data sync whose last action is too old. Timer
 * callbacks run off the UI thread, so form updates go through Invoke in RefreshMainForm.
 */
using System;
using System.IO;
using System.ComponentModel;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO.Ports;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

using Xceed.Compression;
using Xceed.Zip;

namespace BackgroundProcessor
{
    // the main class module of the application - controls all functions
    // everything in this class is public static
    public abstract class clsMain
    {
        #region "Main"

        // holds the class name used for error tracking
        public const string ClassName = "clsMain";


        /// <summary>
        /// Created once by SetupProcessTimer and reused afterwards; it stays null on the
        /// ProcessExit path, where EnableProcessTimer and DisableProcessTimer then return without
        /// doing anything.
        /// </summary>
        public static System.Timers.Timer ProcessTimer = null; // background timer used for all background processing
        /// <summary>
        /// Runs independently of ProcessTimer and is not stopped by RunBackgroundProcess, so it
        /// keeps firing while a background pass is stuck inside a data sync.
        /// </summary>
        public static System.Timers.Timer MonitorTimer = null; // background timer used to watch background processing and recover from errors or hanging cases


        /// <summary>
        /// A protected constructor on an abstract class means no instance is ever created; all
        /// state lives in the static fields here and in clsObjects.
        /// </summary>
        protected clsMain()
        {
        }

        // starts the application
        //  - load settings from INI
        //  - load license
        //  - start the sync and other needed background cycles
        public static bool StartApp(out string ErrorMsg)
        {
            // Stays false on every early return and on an exception, and becomes true only at the
            // very end, after all command-line handling has finished.
            bool blnSuccess = false;
            ErrorMsg = "";

            try
            {
                // Checked before any folder, log or INI is touched, so a second copy returns
                // without writing anything.
                if (!clsCommon.IsSingleInstance(clsObjects.ProgramMutexName))
                {
                    ErrorMsg = clsObjects.ProgramName + " is already running.";
                    return false;
                }


                #region "Setup & INI"

                clsObjects.AppPath = Application.StartupPath;
                // The trailing backslash lets every later path be built by plain concatenation,
                // for example "C:\App" becomes "C:\App\" and then "C:\App\Temp\".
                clsObjects.AppPath = clsCommon.AddLastBackSlash(clsObjects.AppPath);

                clsObjects.SendToServerPath = clsObjects.AppPath + "SendToServer\\";
                clsCommon.MakeFolder(clsObjects.SendToServerPath);

                clsObjects.DBSendToServerPath = clsObjects.AppPath + "DBSendToServer\\";
                clsCommon.MakeFolder(clsObjects.DBSendToServerPath);

                clsObjects.TempPath = clsObjects.AppPath + "Temp\\";
                clsCommon.MakeFolder(clsObjects.TempPath);

                clsObjects.BackupFolder = clsObjects.AppPath + "Backups\\";
                clsCommon.MakeFolder(clsObjects.BackupFolder);

                clsObjects.DataFolder = clsObjects.AppPath + "Data\\";
                clsCommon.MakeFolder(clsObjects.DataFolder);

                // The log folder and file name must be set before clsLog.Init, because Init works
                // from these three values.
                clsLog.LogFolder = clsObjects.AppPath + "Logs\\";
                clsLog.LogFilename = clsObjects.ProgramEXE + ".log";
                clsLog.LogFullName = clsLog.LogFolder + clsLog.LogFilename;

                clsLog.Init();


                // Three INI files are used: this program's settings, a separate status file for
                // last-run times, and the main product's INI, which is shared with the main
                // program.
                clsObjects.INIFileName = clsObjects.AppPath + clsObjects.ProgramEXE + ".ini";
                clsObjects.INIStatusFileName = clsObjects.AppPath + clsObjects.ProgramEXE + "Status.ini";
                clsObjects.INIMainFileName = clsObjects.AppPath + "Materials Manager.ini";

                // The processor counter uses the "_Total" instance, which covers all CPUs
                // together; the memory counter reports available megabytes.
                clsObjects.CPUCounter = new PerformanceCounter();
                clsObjects.CPUCounter.CategoryName = "Processor";
                clsObjects.CPUCounter.CounterName = "% Processor Time";
                clsObjects.CPUCounter.InstanceName = "_Total";

                clsObjects.RAMCounter = new PerformanceCounter("Memory", "Available MBytes");

                clsDBSQLite.DBInternalFolder = clsObjects.AppPath;
                clsDBSQLite.DBStorageCardFolder = clsObjects.AppPath;

                #endregion


                #region "Start Message"

                // Three blank lines visually separate this run from earlier runs in the same log
                // file.
                clsLog.LogBlank();
                clsLog.LogBlank();
                clsLog.LogBlank();
                clsDisplay.Note(clsObjects.ProgramName + " is starting");
                clsDisplay.Note("Version: " + clsObjects.Version);
                clsLog.LogAdd(clsObjects.ProgramName + " Software Version: " + clsObjects.SoftwareVersion.ToString());
                clsDisplay.Note("Released: " + clsObjects.ReleaseDate);
                clsDisplay.Note("Copyright " + clsObjects.GetCopyright());
                clsDisplay.Note(clsObjects.GetReverseEngineer());
                clsDisplay.Note("Computer Up Time: " + clsCommon.getComputerUptime());
                clsLog.LogDebug("Component Licensing");

                Licenser.LicenseKey = "XXXXX-XXXXX-XXXXX-XXXX"; // this is required for the Xceed Zip component

                // A false result from LoadINI stops startup before any timers exist, and the
                // message also goes to the Windows event log.
                if (LoadINI() == false)
                {
                    ErrorMsg = "clsMain - StartApp - Error loading INI - some settings may be missing or invalid";
                    clsDisplay.Error(ErrorMsg);
                    clsLog.LogWinError(ErrorMsg);
                    return false;
                }

                clsLog.LogDebug("Settings Loaded");

                // check for service settings
                if (clsObjects.CommandLine.GetBool("Service"))
                {
                    // hide messages in a service
                    clsDisplay.LogToWindow = false;
                    // This comes after LoadINI so that running as a service overrides the
                    // LogToWindow and LogToConsole values the INI has just set.
                    clsLog.LogToConsole = false;
                    clsDisplay.Note("Running as Service");
                }

                clsLog.LogAdd("Logging Level: " + clsLog.LogLevel.ToString());
                clsLog.LogPerformance("StartApp", clsLog.eLogLevel.Extended);

                // LoadMainProgramINI must run before InitLicense, because it sets ComputerType,
                // which SyncAllowedOnThisComputer reads. InitLicense must run before any
                // LoadLicense, because it creates myLicense. Startup continues whatever
                // LoadMainProgramINI returns.
                LoadMainProgramINI();
                InitLicense();

                // Writes RunState true to the program INI; EndApp writes false when the program
                // shuts down.
                UpdateINIRunState(true);
                clsDisplay.HideSyncStatus();

                #endregion


                #region "Command Line Options"

                // check for process exit command line setting = used with Windows Task Scheduler
                if (clsObjects.CommandLine.GetBool("ProcessExit"))
                {
                    clsObjects.OneTimeThenExit = true;
                    clsDisplay.Note("Background process will be run and then the program will exit");
                    // This is a single pass with fromTimer false, so licence and data sync run
                    // whatever their Auto settings. No process timer exists on this path, so it is
                    // never restarted. The licence is loaded first, as in the "Load" region below.
                    LoadLicense();
                    RunBackgroundProcess(false);
                    // Returns false even though a pass has run. The timers, the "started" event
                    // log entry and all command-line options below are skipped on this path.
                    return false;
                }

                // log we are starting
                clsLog.LogWinAdd(clsObjects.ProgramName + " started");
                // The machine name is logged so that entries can be matched to a computer.
                clsLog.LogAdd(clsObjects.ProgramName + " Computer Name: " + Environment.MachineName);

                #endregion


                #region "Load"

                // The license is loaded before the timers start, so the first tick already sees
                // it. Each Setup call comes before its Enable, because Enable returns without
                // doing anything while the timer is null.
                LoadLicense();
                SetupProcessTimer();
                EnableProcessTimer();
                SetupMonitorTimer();
                EnableMonitorTimer();

                // RefreshMainForm calls LoadLicense again and then redraws the form on its own
                // thread.
                RefreshMainForm();


                #endregion


                #region "Check Command Line Processing"

                // check if the command line wants to show the window
                if (clsObjects.CommandLine.GetBool("ShowWindow"))
                {
                    clsObjects.MainForm.WindowState = FormWindowState.Normal;
                    clsObjects.MainForm.Show();
                    // DoEvents processes the pending show and resize messages, so that Focus acts
                    // on a window that is already visible.
                    Application.DoEvents();
                    clsObjects.MainForm.Focus();
                }

                // check if the command line wants to check license 
                if (clsObjects.CommandLine.GetBool("License"))
                {
                    clsLog.LogAdd("Command line option to check for license");
                    // Calls StartLicenseSync directly, so it skips the interval check in
                    // ProcessLicenseSync and syncs at once.
                    StartLicenseSync();
                }

                // check if the command line wants to check data sync
                if (clsObjects.CommandLine.GetBool("DataSync"))
                {
                    clsLog.LogAdd("Command line option to perform Data Sync");
                    // Calls StartDataSync directly, which skips the interval check in
                    // ProcessDataSync and leaves LastDataSync unchanged, so the first timer-driven
                    // data sync is not pushed back by this run.
                    StartDataSync();
                }

                // check if the command line wants to show a message box after processing is finished
                if (clsObjects.CommandLine.GetBool("MsgBoxAfter"))
                {
                    // The message box is modal, so StartApp waits here until the user closes it.
                    // The timers are already running in the meantime.
                    MessageBox.Show("Done.  This program will remain running in the Windows System Tray in the background to keep your data up-to-date.", "Done", MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
                }

                // minimize if needed
                if (clsObjects.CommandLine.GetBool("MinimizeAfter"))
                {
                    clsObjects.MainForm.WindowState = FormWindowState.Minimized;
                    // DoEvents lets the minimize take effect before startup goes on.
                    Application.DoEvents();
                }

                // check if the command line wants to exit
                if (clsObjects.CommandLine.GetBool("Exit"))
                {
                    // blnSuccess is still false at this point, so the Exit option returns false
                    // even though both timers were already started.
                    return blnSuccess;
                }

                // Runs only when startup gets through every option, so the expiry balloon is not
                // shown when Exit returned early.
                LicenseNotification();

                blnSuccess = true;

                #endregion

            }
            catch (Exception ex)
            {
                // Any exception during startup ends up here, and StartApp returns false together
                // with this message.
                ErrorMsg = ex.Message + " - clsMain - StartApp";
                clsDisplay.Unhandled(ex, "clsMain - StartApp");
                clsLog.LogWinError(clsObjects.ProgramName + " timer error - " + ex.Message);
            }

            return blnSuccess;
        }

        // called when terminating the program - stop timers and update the INI and log file
        public static void EndApp()
        {
            try
            {
                clsDisplay.Note("Shutting down " + clsObjects.ProgramName);
                // Stopping the timer prevents new ticks, but a background pass that is already
                // running is left to finish.
                DisableProcessTimer();
                clsLog.LogWinAdd(clsObjects.ProgramName + " exited");
                clsLog.LogPerformance("EndApp", clsLog.eLogLevel.Extended);
                // Recording the stop in the INI comes after the timer is disabled, so the INI
                // shows false only once no new pass can start.
                UpdateINIRunState(false);
                clsDisplay.Note(clsObjects.ProgramName + " terminating normally");
            }
            catch (Exception ex)
            {
                clsDisplay.Unhandled(ex, "EndApp");
            }
        }

        // load settings from INI
        public static bool LoadINI()
        {
            string strTemp = "";

            Boolean blnSuccess = true;

            try
            {
                if (!clsCommon.FileExists(clsObjects.INIFileName))
                {
                    clsDisplay.Error("Missing File: " + clsObjects.INIFileName);
                    return blnSuccess;
                }

                IniFile objIni = new IniFile(clsObjects.INIFileName);
                // The remaining settings are read without an existence check on each key, so the
                // values come from whatever IniFile returns for keys that are missing.
                clsObjects.IsDeveloper = objIni.ReadBool("Developer", "IsDeveloper");

                strTemp = objIni.ReadString("Product", "Name");
                // ServerName is replaced only when the Product Name key is non-empty; an empty key
                // keeps the value clsObjects already holds.
                if (!String.IsNullOrEmpty(strTemp)) clsObjects.ServerName = strTemp;

                // Built with the same INIEncryptionKey that SaveINI uses to encrypt, so a password
                // written by SaveINI is read back unchanged here.
                BlowfishSimple ble = new BlowfishSimple(clsObjects.INIEncryptionKey);

                #region "INI Settings"

                clsObjects.DataSyncAuto = objIni.ReadBool("DataSync", "Auto");
                clsObjects.DataSyncTimerMinutes = objIni.ReadInt("DataSync", "TimerMinutes");
                clsObjects.DataSyncNodeID = objIni.ReadLong("DataSync", "NodeID");
                clsObjects.DataSyncIP = objIni.ReadString("DataSync", "IP");
                clsObjects.DataSyncPort = objIni.ReadInt("DataSync", "Port");

                strTemp = objIni.ReadString("DataSync", "Password");
                // Passwords are stored encrypted in the INI and kept decrypted in memory.
                clsObjects.DataSyncPassword = ble.Decrypt(strTemp);

                // An interval below the minimum is raised to the minimum and written back, so the
                // INI shows the interval actually in use from then on.
                if (clsObjects.DataSyncTimerMinutes < clsObjects.MinimumDataSyncMinutes)
                {
                    clsObjects.DataSyncTimerMinutes = clsObjects.MinimumDataSyncMinutes;
                    objIni.Write("DataSync", "TimerMinutes", clsObjects.DataSyncTimerMinutes);
                }


                clsObjects.LicenseSyncAuto = objIni.ReadBool("LicenseSync", "Auto");
                clsObjects.LicenseSyncTimerMinutes = objIni.ReadInt("LicenseSync", "TimerMinutes");
                // The license node ID is copied from DataSync, so the LicenseSync NodeID key that
                // SaveINI writes is not read back here.
                clsObjects.LicenseSyncNodeID = clsObjects.DataSyncNodeID;
                clsObjects.LicenseSyncIP = objIni.ReadString("LicenseSync", "IP");
                clsObjects.LicenseSyncPort = objIni.ReadInt("LicenseSync", "Port");


                strTemp = objIni.ReadString("LicenseSync", "Password");
                clsObjects.LicenseSyncPassword = ble.Decrypt(strTemp);

                // The same clamp as for data sync, applied to the license interval and written
                // back to its own section.
                if (clsObjects.LicenseSyncTimerMinutes < clsObjects.MinimumLicenseSyncMinutes)
                {
                    clsObjects.LicenseSyncTimerMinutes = clsObjects.MinimumLicenseSyncMinutes;
                    objIni.Write("LicenseSync", "TimerMinutes", clsObjects.LicenseSyncTimerMinutes);
                }


                clsObjects.DisableBackgroundCheckBox = objIni.ReadBool("Background", "StartDisabled");

                // The level is stored in the INI as a number and cast straight to the enum.
                clsLog.LogLevel = (clsLog.eLogLevel)objIni.ReadByte("Log", "Level");

                clsLog.LogMemAvailable = objIni.ReadBool("Log", "MemAvailable");
                clsObjects.LogBackgroundEvent = objIni.ReadBool("Log", "BackgroundEvent");
                clsDisplay.LogToWindow = objIni.ReadBool("Log", "LogToWindow");
                clsLog.LogToConsole = objIni.ReadBool("Log", "LogToConsole");
                clsLog.LogToOSEvent = objIni.ReadBool("Log", "LogToOSEvent");
                clsLog.MaxLogFileSizeKB = objIni.ReadInt64("Log", "MaxLogFileSizeKB");

                #endregion


                #region "Verification"

                // check the values are valid
                if (String.IsNullOrEmpty(clsObjects.ServerName))
                {
                    // No check returns early; each failed check only clears blnSuccess, so one run
                    // reports every problem it finds.
                    clsDisplay.Error("clsMain - LoadINI - Server Name is not specified");
                    blnSuccess = false;
                }

                // After the clamp above, this can fail only if MinimumDataSyncMinutes is itself
                // below 1.
                if (clsObjects.DataSyncTimerMinutes < 1)
                {
                    clsDisplay.Error("clsMain - LoadINI - Timer Event Interval Minutes is invalid");
                    blnSuccess = false;
                }

                #endregion

            }
            catch (Exception ex)
            {
                // An exception while reading also reports failure, which stops StartApp.
                clsDisplay.Unhandled(ex, "LoadINI");
                blnSuccess = false;
            }

            return blnSuccess;

        }

        // saves settings to the INI
        public static bool SaveINI()
        {
            bool blnSuccess = false;

            try
            {

                #region "Basic Settings"

                // Only some settings are written back: node IDs and passwords for both syncs, and
                // the Auto flag and interval for data sync only.
                IniFile objIni = new IniFile(clsObjects.INIFileName);

                BlowfishSimple ble = new BlowfishSimple(clsObjects.INIEncryptionKey);


                // data sync

                objIni.Write("DataSync", "NodeID", clsObjects.DataSyncNodeID);

                // Encrypt here is the counterpart of Decrypt in LoadINI, so the round trip gives
                // back the same password.
                objIni.Write("DataSync", "Password", ble.Encrypt(clsObjects.DataSyncPassword));

                objIni.Write("DataSync", "Auto", clsObjects.DataSyncAuto);
                objIni.Write("DataSync", "TimerMinutes", clsObjects.DataSyncTimerMinutes);


                // license sync

                objIni.Write("LicenseSync", "NodeID", clsObjects.LicenseSyncNodeID);

                // For license sync only NodeID and Password are written; its Auto, TimerMinutes,
                // IP and Port keys stay as they are in the file.
                objIni.Write("LicenseSync", "Password", ble.Encrypt(clsObjects.LicenseSyncPassword));

                #endregion

                // RefreshMainForm calls LoadLicense, which copies LicenseSyncPassword into
                // myLicense, so a newly saved password takes effect at once.
                RefreshMainForm();

                blnSuccess = true;
            }
            catch (Exception ex)
            {
                clsDisplay.Unhandled(ex, "SaveINI");
            }

            return blnSuccess;
        }

        // saves the run state to the INI
        public static bool UpdateINIRunState(bool IsRunning)
        {
            bool blnSuccess = false;
            try
            {

                IniFile objIni = new IniFile(clsObjects.INIFileName);
                // Written to the program INI, not to the status INI that holds the other run-time
                // records.
                objIni.Write("PgmStatus", "RunState", IsRunning);

                blnSuccess = true;
            }
            catch (Exception ex)
            {
                clsDisplay.Unhandled(ex, "UpdateINIRunState");
            }

            return blnSuccess;
        }

        // loads the main product INI
        static bool LoadMainProgramINI()
        {
            bool blnSuccess = false;

            try
            {
                 // When the file is missing, this returns false before ComputerType is read, so
                 // ComputerType keeps its previous value.
                 if (!clsCommon.FileExists(clsObjects.INIMainFileName))
                {
                    clsDisplay.Error("The main product INI file is missing - " + clsObjects.INIMainFileName);
                    return blnSuccess;
                }

                IniFile objIni = new IniFile(clsObjects.INIMainFileName);

                // where the main program & database are located
                clsObjects.ComputerType = (clsObjects.eComputerType)objIni.ReadByte("Computer", "Type");
                // ComputerType, set on the line above, stays set even when the database checks
                // below fail, so SyncAllowedOnThisComputer can still use it.
                clsObjects.MainProgramDBFile = objIni.ReadString("Files", "DatabaseFile");

                if (String.IsNullOrEmpty(clsObjects.MainProgramDBFile))
                {
                    clsDisplay.Error("The main product INI file does not contain the path to the database MDB file");
                    return blnSuccess;
                }

                if (!clsCommon.FileExists(clsObjects.MainProgramDBFile))
                {
                    clsDisplay.Error("The main product database MDB file does not exist - " + clsObjects.MainProgramDBFile);
                    return blnSuccess;
                }

                // The Jet 4.0 OLE DB provider opens Access MDB files, and the path is quoted so
                // that paths containing spaces work.
                clsObjects.MainConnectionString = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + clsCommon.Quote(clsObjects.MainProgramDBFile);
                // Adding the trailing backslash lets GetINIUpdateVersion append a relative path;
                // for example "D:\Shared\main.mdb" gives "D:\Shared\", and then
                // "D:\Shared\Install\Client_Update.ini".
                clsObjects.MainProgramDBFolder = Path.GetDirectoryName(clsObjects.MainProgramDBFile);
                if (!String.IsNullOrEmpty(clsObjects.MainProgramDBFolder)) clsObjects.MainProgramDBFolder = clsCommon.AddLastBackSlash(clsObjects.MainProgramDBFolder);

                blnSuccess = true;
            }
            catch (Exception ex)
            {
            clsDisplay.Unhandled(ex, "LoadMainProgramINI");
            }

            return blnSuccess;

        }

        // refreshes the main form
        public static void RefreshMainForm()
        {
            try
            {
                // Every refresh reloads the license first. SaveINI, StartLicenseSync and
                // StartDataSync end with this call, so license changes show on the form.
                LoadLicense();
                // Invoke runs RefreshForm on the form's UI thread and waits for it to finish. This
                // is needed because callers include timer threads. If the form has no window
                // handle yet, Invoke throws, and the catch below reports it.
                clsObjects.MainForm.Invoke(new MethodInvoker(delegate () {
                    clsObjects.MainForm.RefreshForm();
                }));
            }
            catch (Exception ex)
            {
                clsDisplay.Unhandled(ex, "RefreshMainForm");
            }
        }

        #endregion


        #region "Process Timer"

        // setups up the background processing timer
        public static void SetupProcessTimer()
        {
            try
            {
                // The null check means the timer and its Elapsed handler are created only once, so
                // repeated Setup calls do not attach the handler a second time or fire twice per
                // tick.
                if (ProcessTimer == null)
                {
                    ProcessTimer = new System.Timers.Timer();
                    ProcessTimer.Elapsed += new System.Timers.ElapsedEventHandler(ProcessTimerEvent);
                }

                // 1000 * 60 = 60000 ms, one tick per minute. How often each sync actually runs is
                // decided by the TimerMinutes checks in ProcessLicenseSync and ProcessDataSync.
                ProcessTimer.Interval = 1000 * 60;
            }
            catch (Exception ex)
            {
                clsDisplay.Unhandled(ex, "SetupProcessTimer");
            }
        }

        // enables the background processing timer
        public static void EnableProcessTimer()
        {
            try
            {
                if (ProcessTimer == null) return;
                ProcessTimer.Start();
            }
            catch (Exception ex)
            {
                clsDisplay.Unhandled(ex, "EnableProcessTimer");
            }
        }

        // disabled the background processing timer
        public static void DisableProcessTimer()
        {
            try
            {
                if (ProcessTimer == null) return;
                ProcessTimer.Stop();
            }
            catch (Exception ex)
            {
                clsDisplay.Unhandled(ex, "DisableProcessTimer");
            }
        }

        // background processing timer tick
        public static void ProcessTimerEvent(System.Object source, System.Timers.ElapsedEventArgs e)
        {
            // System.Timers.Timer raises Elapsed on a thread-pool thread. Passing true makes
            // BackgroundEnabled and the Auto settings apply to this pass.
            RunBackgroundProcess(true);
        }

        // called from the timer tick event or manually to process background events
        public static void RunBackgroundProcess(bool fromTimer)
        {
            // A manual call (fromTimer false) runs even while background processing is disabled.
            if (fromTimer && !clsObjects.BackgroundEnabled) return;

            // A second call while a pass is running returns without touching the flag or the
            // timer, so only the running pass's finally block restarts the timer.
            if (clsObjects.BackgroundRunning)
            {
                clsDisplay.Note("Background process already running - can't run again");
                return;
            }

            try
            {
                #region "Start"

                // The flag is set and the timer stopped before any work starts, so no further
                // ticks arrive while the pass runs. Because Stop followed by Start begins a fresh
                // interval, the next tick comes one full minute after the pass ends.
                clsObjects.BackgroundRunning = true;
                DisableProcessTimer();

                // set to priority below normal
                Thread PriorityThread = Thread.CurrentThread;
                // Applied to the current thread, which is a pool thread when called from the
                // timer. The finally block sets it back to Normal.
                PriorityThread.Priority = ThreadPriority.BelowNormal;

                // make sure needed folders are present
                clsCommon.MakeFolder(clsObjects.SendToServerPath);
                clsCommon.MakeFolder(clsObjects.DBSendToServerPath);
                clsCommon.MakeFolder(clsObjects.TempPath);

                // The log file is purged on every pass.
                clsLog.PurgeLogFile();

                // save a log entry for this process
                IniFile objIni = new IniFile(clsObjects.INIStatusFileName);
                // Each pass records its time and its source in the status INI. DateTime.ToString
                // uses the current culture's date format.
                objIni.Write("Background", "LastRun", DateTime.Now.ToString());
                objIni.Write("Background", "FromTimer", fromTimer);

                #endregion

                #region "Sync/Update"

                // check for license sync
                if (clsObjects.LicenseSyncAuto || !fromTimer)
                {
                    // The license sync runs on timer ticks only when Auto is set, and always on a
                    // manual pass. ProcessLicenseSync still applies its own interval check for
                    // timer passes.
                    ProcessLicenseSync(fromTimer);
                }

                // check for data sync
                if (clsObjects.DataSyncAuto || !fromTimer)
                {
                    // The same gate applies to data sync. A timer pass whose interval has not
                    // elapsed returns from ProcessDataSync without syncing.
                    ProcessDataSync(fromTimer); 
                }

               // check for software update
                CheckForSoftwareUpdate();

                #endregion

            }
            catch (Exception ex)
            {
                // An exception in one step skips the later steps of this pass, such as the update
                // check, but the finally block below still runs.
                clsDisplay.Unhandled(ex, "clsMain - RunBackgroundProcess");
            }
            finally
            {

               // This runs on every exit path, including exceptions, so the timer always comes
               // back, the running flag is always cleared and the thread gets its priority back.
               FinishedBackgroundProcess();
               Thread.CurrentThread.Priority = ThreadPriority.Normal;

            }
        }

        // Clean up after background process is completed/timeout.
        public static void FinishedBackgroundProcess()
        {
            // Called both at the end of a normal pass and by CheckDataSyncTimeOut. The timer is
            // re-enabled before the flag is cleared.
            EnableProcessTimer();
            clsObjects.BackgroundRunning = false;

            // This forces a full collection and then waits for finalizers, so objects dropped by
            // the pass, such as the DataSync set to null, are cleaned up before the next tick.
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        #endregion

                
        #region "Process Monitor"

        // setups up the background processing timer
        public static void SetupMonitorTimer()
        {
            try
            {
                if (MonitorTimer == null)
                {
                    MonitorTimer = new System.Timers.Timer();
                    MonitorTimer.Elapsed += new System.Timers.ElapsedEventHandler(MonitorTimerEvent);
                }

                // 1000 * 60 * 10 = 600000 ms, a ten-minute tick. A sync that has passed its
                // timeout can therefore go unnoticed for up to ten more minutes.
                MonitorTimer.Interval = 1000 * 60 * 10; 
            }
            catch (Exception ex)
            {
                clsDisplay.Unhandled(ex, "SetupMonitorTimer");
            }
        }

        // enables the background processing timer
        public static void EnableMonitorTimer()
        {
            try
            {
                if (MonitorTimer == null) return;
                MonitorTimer.Start();
            }
            catch (Exception ex)
            {
                clsDisplay.Unhandled(ex, "EnableMonitorTimer");
            }
        }

        // disabled the background processing timer
        public static void DisableMonitorTimer()
        {
            try
            {
                if (MonitorTimer == null) return;
                MonitorTimer.Stop();
            }
            catch (Exception ex)
            {
                clsDisplay.Unhandled(ex, "DisableMonitorTimer");
            }
        }

        // background processing timer tick
        public static void MonitorTimerEvent(System.Object source, System.Timers.ElapsedEventArgs e)
        {
            // Like the process timer, this runs on a thread-pool thread, so it can fire while
            // RunBackgroundProcess is blocked in a sync.
            RunBackgroundMonitor(true);
        }

        // called from the timer tick event or manually to process background events
        public static void RunBackgroundMonitor(bool fromTimer)
        {
            try
            {
                // run the monitor process

                System.Threading.Thread objThread = System.Threading.Thread.CurrentThread;
                // Lowers the priority of the pool thread that runs the monitor check.
                objThread.Priority = System.Threading.ThreadPriority.BelowNormal;


                CheckDataSyncTimeOut();
            }
            catch (Exception ex)
            {
                clsDisplay.Unhandled(ex, "clsMain - RunBackgroundMonitor");
            }
            finally
            {
                ;
            }
        }

                // checks for the sync timeout failure (client)
                static void CheckDataSyncTimeOut()
                {
                    // Logged on every monitor tick, before any check, so the log shows that the
                    // monitor is alive.
                    clsLog.LogAdd("XXX Monitor Sync - Start");

                    // Nothing is checked unless DataSyncInProgress is set.
                    if (clsObjects.DataSyncInProgress == false) return;

                    // A set flag with no DataSync object is treated as stale and cleared.
                    // StartDataSync sets DataSync to null in its finally block, so a flag left set
                    // after it returns is cleared on the next tick.
                    if (clsObjects.DataSync == null)
                    {
                        clsObjects.DataSyncInProgress = false;
                        return;
                    }

                    clsLog.LogAdd("XXX Monitor Sync - Running");

                    // For example, with a timeout of 30 and a last action 31 minutes ago, the
                    // difference is greater than 30 and the sync is abandoned; at exactly 30
                    // minutes it keeps running.
                    if ((DateTime.Now - clsObjects.DataSyncLastActionTime).TotalMinutes <= clsObjects.DataSyncClientTimeout) return;

                    clsDisplay.Error("Client Sync Timeout");
                    // The state is logged before it is reset, so the dump shows the values as they
                    // were at the moment of the timeout.
                    LogDataSyncInformation();

                    clsObjects.DataSyncInProgress = false;
                    clsObjects.DataSync = null;

                    // Restarts the process timer and clears BackgroundRunning, so later ticks can
                    // start new passes even though the stuck pass's thread has not returned.
                    FinishedBackgroundProcess();
                }

        #endregion


        #region "Sync & Update"

        // checks if sync is allowed on the current computer - used to disable sync on computers that don't
        // need database sycning
        // allow for single user and network server

        public static bool SyncAllowedOnThisComputer()
        {
            // Only SingleUser and NetworkServer computers sync. Every use of myLicense in this
            // class sits behind this check, which matters because InitLicense does not create
            // myLicense on other computer types.
            if (clsObjects.ComputerType == clsObjects.eComputerType.SingleUser || clsObjects.ComputerType == clsObjects.eComputerType.NetworkServer)
                return true;
            return false;
        }

        // checks for software update
        static void CheckForSoftwareUpdate()
        {
            long lngUpdateVersion = 0;

            // The throttle uses the absolute number of hours, so a clock set backwards also
            // counts. For example, after a notification at 10:00, a pass at 11:30 returns here,
            // while one at 12:05 checks again.
            try
            {
                // check only every 2 hours
                if (Math.Abs((DateTime.Now - clsObjects.LastUpdateNotification).TotalHours) < 2) return;

                // get update version from server
                lngUpdateVersion = GetINIUpdateVersion();

                // GetINIUpdateVersion returns 0 when the folder or the file is missing, and 0 is
                // compared against SoftwareVersion like any other value.
                if (lngUpdateVersion > clsObjects.SoftwareVersion)
                {
                    clsLog.LogAdd("User notified of a software update - Current Version = " + clsObjects.SoftwareVersion.ToString() + ", New Version = " + lngUpdateVersion.ToString());
                    clsDisplay.ShowBalloon("There is a software version ready for installation.  Click HERE then press the 'Install Update' button on the popup window to start the update process.", clsObjects.MainProgramName, 20, System.Windows.Forms.ToolTipIcon.Info);
                    // The timestamp changes only when a balloon is shown, so while no newer
                    // version exists, the server INI is read on every pass.
                    clsObjects.LastUpdateNotification = DateTime.Now;
                }
            }
            catch (Exception ex)
            {
                clsDisplay.Unhandled(ex, "clsMain - RunBackgroundProcess");
            }

            return;
        }

        // gets latest available version from server
        public static long GetINIUpdateVersion()
        {
            long lngVersion = 0;

            try
            {
                // check if we have a valid server directory

                if (String.IsNullOrEmpty(clsObjects.MainProgramDBFolder)) return lngVersion;

                // The update INI sits in an Install subfolder next to the main product database,
                // built from the MainProgramDBFolder that LoadMainProgramINI set.
                string strServerFile = clsObjects.MainProgramDBFolder + "Install\\Client_Update.ini";

                if (clsCommon.FileExists(strServerFile) == false) return lngVersion;

                // check if there is an update

                IniFile objIni = new IniFile(strServerFile);

                // The version is read as a 64-bit number and compared numerically, not as a
                // string.
                lngVersion = objIni.ReadInt64("BackgroundProcessor", "SoftwareVersion");


            }
            catch (Exception ex)
            {
                clsDisplay.Unhandled(ex, "clsMain - RunBackgroundProcess");
            }

            return lngVersion;
        }


                #region "License Sync"

                // register with the license management system
                public static bool InitLicense()
                {
                    bool blnSuccess = false;

                    try
                    {
                        // Returns true on computers that do not sync, leaving myLicense unset.
                        if (SyncAllowedOnThisComputer() == false) return true;

                        clsObjects.myLicense = new clsLicense(clsObjects.INIEncryptionKey);
                        clsObjects.myLicense.LicenseSyncProductID = 1;

                        // Connection settings are copied once here. The password is not copied
                        // here; LoadLicense copies it on every call, so a password saved later
                        // still reaches the license object.
                        clsObjects.myLicense.LicenseSyncIP = clsObjects.LicenseSyncIP;
                        clsObjects.myLicense.LicenseSyncPort = clsObjects.LicenseSyncPort;
                        clsObjects.myLicense.LicenseSyncNodeID = clsObjects.LicenseSyncNodeID;

                        blnSuccess = true;

                    }
                    catch (Exception ex)
                    {
                        clsDisplay.Unhandled(ex, "InitLicense");
                    }
                    return blnSuccess;
                }

                // checks/registers with the license management system
                public static bool LoadLicense()
                {
                    bool blnSuccess = false;

                    try
                    {
                        // As in InitLicense, non-syncing computers report success without touching
                        // myLicense.
                        if (SyncAllowedOnThisComputer() == false) return true;

                        clsObjects.myLicense.LicenseSyncPassword = clsObjects.LicenseSyncPassword;

                        // When loading fails, the license object's own LastError is shown, and
                        // this method returns false.
                        if (clsObjects.myLicense.LoadLicense() == false)
                        {
                            clsDisplay.Error(clsObjects.myLicense.LastError);
                            return blnSuccess;
                        }

                        blnSuccess = true;

                    }
                    catch (Exception ex)
                    {
                        clsDisplay.Unhandled(ex, "SetupLicense");
                    }
                    return blnSuccess;
                }

                // start the license management sync checking
                static bool StartLicenseSync()
                {
                    bool blnSuccess = false;
                    try
                    {
                        // This early return, and the one for failed properties below, both skip
                        // the RefreshMainForm call after the catch.
                        if (SyncAllowedOnThisComputer() == false) return true;

                        clsDisplay.BlankLine();
                        clsDisplay.Note("Starting License Sync");

                        clsLog.LogAdd("Sync Interval (min) = " + clsObjects.LicenseSyncTimerMinutes.ToString());

                        // The attempt time is recorded before the properties test, so a failed
                        // attempt still makes timer passes wait a full interval before trying
                        // again.
                        clsObjects.LastLicenseSync = DateTime.Now;
                        IniFile objIni = new IniFile(clsObjects.INIStatusFileName);
                        objIni.Write("LicenseSync", "LastAttempt", clsObjects.LastLicenseSync.ToString());

                        // A failed properties test stops the sync before it starts, and the
                        // license object's LastError is shown.
                        if (clsObjects.myLicense.TestLicenseProperties() == false)
                        {
                            clsDisplay.Error(clsObjects.myLicense.LastError);
                            return blnSuccess;
                        }

                        clsObjects.myLicense.StartLicenseSync();


                        // Checking expiry straight after a sync lets the balloon reflect the newly
                        // synced license.
                        LicenseNotification();

                        blnSuccess = true;

                    }
                    catch (Exception ex)
                    {
                        clsDisplay.Unhandled(ex, "StartDataSync");
                    }

                    // Reached only when the try block completes or an exception is caught; the
                    // early returns above skip this refresh.
                    RefreshMainForm();

                    return blnSuccess;
                }

                // displays a notification if the license is about to expire
                public static void LicenseNotification()
                {
                    if (SyncAllowedOnThisComputer() == false) return;

                    // The order matters: unlicensed is checked first, then expired, and only then
                    // is the near-expiry warning worked out.
                    if (clsObjects.myLicense.LicenseStatus == clsLicense.eLicenseStatus.Unlicensed)
                    {
                        clsDisplay.ShowBalloon("The software is currently unlicensed.  Please refer to the setup instructions or contact support for assistance.", clsObjects.MainProgramName, 120, ToolTipIcon.Warning);
                        return;
                    }

                    if (clsObjects.myLicense.ExpireDate < DateTime.Now)
                    {
                        clsDisplay.ShowBalloon("Your license has expired.  Please contact support for assistance.", clsObjects.MainProgramName, 120, ToolTipIcon.Warning);
                        return;
                    }

                    TimeSpan objSpan;
                    objSpan = clsObjects.myLicense.ExpireDate - DateTime.Now;

                    // The warning applies inside the last 7 days. For example, with 3 days left
                    // and the license obtained 6 days ago, the "not being updated" text is shown;
                    // if it was obtained 2 days ago, the day count is shown instead.
                    if (objSpan.TotalDays < 7)
                    {
                        if ((DateTime.Now - clsObjects.myLicense.ObtainDate).TotalDays > 5)
                        {
                            clsDisplay.ShowBalloon("Your license is not being updated properly from the Internet and will expire soon.  Please contact support for assistance.", clsObjects.MainProgramName, 120, ToolTipIcon.Info);
                        }
                        else
                        {
                            // ToString("0") rounds to a whole number, so 2.6 days left is shown as
                            // "3 days".
                            clsDisplay.ShowBalloon("Your license will expire in " + objSpan.TotalDays.ToString("0") + " days.  Please contact support for assistance.", clsObjects.MainProgramName, 120, ToolTipIcon.Info);
                        }
                    }

                }

                // processes license sync from background timer
                static void ProcessLicenseSync(bool fromTimer)
                {
                    // check for license sync
                    try
                    {
                        if (SyncAllowedOnThisComputer() == false) return;

                        // For example, with a last sync 10 minutes ago and an interval of 15, a
                        // timer pass returns; a manual pass goes on regardless.
                        System.TimeSpan objDiff = DateTime.Now - clsObjects.LastLicenseSync;


                        if (fromTimer == true)
                        {
                            if (objDiff.TotalMinutes < clsObjects.LicenseSyncTimerMinutes)
                            {
                                return;
                            }
                        }

                        if (clsObjects.LogBackgroundEvent)
                        {
                            clsDisplay.BlankLine();
                            clsLog.LogPerformance("License sync start", clsLog.eLogLevel.Extended);
                        }

                        // LastLicenseSync is updated inside StartLicenseSync, not here, so the
                        // next interval counts from when that method stamps it.
                        StartLicenseSync();

                    }
                    catch (Exception ex)
                    {
                        clsDisplay.Unhandled(ex, "ProcessLicense");
                    }

                    // The end entry is skipped when the interval check returns early, because a
                    // return inside the try leaves the method.
                    if (clsObjects.LogBackgroundEvent)
                    {
                        clsLog.LogPerformance("License sync end", clsLog.eLogLevel.Extended);
                    }

                }

                #endregion


                #region "Data Sync"

                // processes data sync from background timer
                static void ProcessDataSync(bool fromTimer)
                {
                    // check for data sync
                    try
                    {
                        if (SyncAllowedOnThisComputer() == false) return;

                        // Measured from LastDataSync, which is set only by this method, so syncs
                        // started from the command line do not affect the interval.
                        System.TimeSpan objDiff = DateTime.Now - clsObjects.LastDataSync;


                        if (fromTimer == true)
                        {
                            if (objDiff.TotalMinutes < clsObjects.DataSyncTimerMinutes)
                            {
                                return;
                            }
                        }

                        // Stamped before the sync starts, so a sync that is skipped or fails still
                        // makes timer passes wait a full interval.
                        clsObjects.LastDataSync = DateTime.Now;

                        if (clsObjects.LogBackgroundEvent)
                        {
                            clsDisplay.BlankLine();
                            clsLog.LogPerformance("Data sync start", clsLog.eLogLevel.Extended);
                        }

                        StartDataSync();

                    }
                    catch (Exception ex)
                    {
                        clsDisplay.Unhandled(ex, "ProcessLicense");
                    }

                    // As with license sync, this end entry is written only when the interval check
                    // did not return early.
                    if (clsObjects.LogBackgroundEvent)
                    {
                        clsLog.LogPerformance("Data sync end", clsLog.eLogLevel.Extended);
                    }

                } 

                // start the data sync process
                static bool StartDataSync()
                {
                    bool blnSuccess = false;

                    // Created before the try block and before the computer-type check; the finally
                    // block sets it back to null on every path, including that early return.
                    clsObjects.DataSync = new clsDataSync();

                    try
                    {


                        // A non-syncing computer returns false here, while InitLicense and
                        // LoadLicense return true in the same case.
                        if (SyncAllowedOnThisComputer() == false) return false;

                        clsDisplay.BlankLine();
                        clsDisplay.Note("Starting Data Sync");

                        clsLog.LogAdd("Sync Interval (min) = " + clsObjects.DataSyncTimerMinutes.ToString());

                        // The full-download choice made in the display is copied to the new sync
                        // object before setup.
                        if (clsDisplay.IsFullDownloadSync()) clsObjects.DataSync.IsFullDownloadSync = true;

                        // The sync is skipped when the license is Unlicensed or Expire. This comes
                        // before any status write or database work.
                        if (clsObjects.myLicense.LicenseStatus == clsLicense.eLicenseStatus.Unlicensed || clsObjects.myLicense.LicenseStatus == clsLicense.eLicenseStatus.Expire)
                        {
                            clsDisplay.Note("Data sync skipped - product license has expired or is unlicensed");
                            return blnSuccess;
                        }

                        // The attempt time is written only after the license check passes, so
                        // skipped attempts leave no record here.
                        IniFile objIni = new IniFile(clsObjects.INIStatusFileName);
                        objIni.Write("DataSync", "LastAttempt", System.DateTime.Now.ToString());

                        // initialize the main product database
                        clsObjects.MainProgramDB = new clsDBJet(clsObjects.MainProgramDBFile);

                        // The main product database opens only after the license check. If it
                        // fails to open, the sync is skipped and its LastError is shown.
                        if (clsObjects.MainProgramDB.Init() == false)
                        {
                            clsDisplay.Note("Data sync skipped - unable to initialize the main product database - " + clsObjects.MainProgramDB.LastError);
                            return blnSuccess;
                        }

                        // The status display appears only after the database has opened.
                        // HideSyncStatus in the finally block removes it on every exit.
                        clsDisplay.ShowSyncStatus("Abort Sync");
                        clsDisplay.SetSyncStatus("Starting Data Sync", "", "", "");


                        // setup the data sync process

                        if (clsObjects.DataSync.AutoSetup() == false)
                        {
                            // A failed AutoSetup reports the sync object's LastError and returns
                            // false.
                            clsDisplay.Error(clsObjects.DataSync.LastError);
                            return blnSuccess;
                        }

                        // The result of the sync itself becomes this method's return value.
                        blnSuccess = clsObjects.DataSync.StartDataSync();

                    }
                    catch (Exception ex)
                    {
                        clsDisplay.Unhandled(ex, "StartclsObjects.DataSync");
                    }
                    finally
                    {
                        // Setting this to null is what lets CheckDataSyncTimeOut see a leftover
                        // DataSyncInProgress flag as stale once this method has returned.
                        clsObjects.DataSync = null;
                        clsDisplay.HideSyncStatus();
                    }

                    // Like the refresh in StartLicenseSync, this runs only when the try block
                    // completes or an exception is caught, not on the early returns.
                    RefreshMainForm();

                    return blnSuccess;
                }

                #endregion


        // logs data sync information
        public static void LogDataSyncInformation()
        {

            // Writes the shared sync timestamps and the last raw server and client data to the
            // log. CheckDataSyncTimeOut calls it before clearing the sync state.
            clsLog.LogAdd("Data Sync Information:");

            clsLog.LogAdd("   In Progress: " + clsObjects.DataSyncInProgress.ToString());
            clsLog.LogAdd("   Start Time: " + clsObjects.DataSyncStartTime.ToString());
            clsLog.LogAdd("   End Time: " + clsObjects.DataSyncEndTime.ToString());
            clsLog.LogAdd("   Action Time: " + clsObjects.DataSyncLastActionTime.ToString());

            clsLog.LogAdd("   Server Command Friendly: " + clsObjects.DataSyncLastServerCommandFriendly);
            clsLog.LogAdd("   Server Raw: " + clsObjects.DataSyncLastServerRawData);
            clsLog.LogAdd("   Server Command Time: " + clsObjects.DataSyncLastServerCommandTime.ToString());

            clsLog.LogAdd("   Client Raw: " + clsObjects.DataSyncLastClientRawData);
            clsLog.LogAdd("   Client Command Time: " + clsObjects.DataSyncLastClientCommandTime.ToString());

        }

        #endregion

    }
}
