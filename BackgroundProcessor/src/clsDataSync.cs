/*
 * Runs one client-side data sync session with a remote file-synchronization server over .NET
 * Remoting. It validates the connection settings, reads the database version and the stored unique
 * IDs, then tests the server and logs in. It then repeatedly asks the server for its next action
 * and hands each command to a handler, stopping when the server says FINISHED or a step fails, and
 * logs out at the end. Every request and response is a clsStringCode field set encoded with
 * DataSyncServerEncryptKey. Failures are reported through SyncFailed or Unhandled and surface as
 * false returns, which end the action loop. serviceClient is created in StartDataSync and cleared
 * in Logout. SyncSettings must be loaded by LoadDBInfo before any method that reads or writes
 * settings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Runtime.Remoting;
using System.Windows.Forms;
using Xceed.Zip;
using Xceed.Compression;

namespace BackgroundProcessor
{
    public partial class clsDataSync
    {
        public const string ClassName = "clsDataSync";
        /// <summary>
        /// Settings-table wrapper created by LoadDBInfo; it stays null until then. Login,
        /// IncludeClientInfo, Logout, SyncFinished and CheckForFileUpdates all reuse this same
        /// object after LoadDBInfo has closed it.
        /// </summary>
        clsTblSetting SyncSettings;

        #region "Startup"
        /// <summary>
        /// Copies the connection values from the clsObjects globals into this instance and then
        /// runs Init. Any exception is passed to Unhandled and the method returns false.
        /// </summary>
        public bool AutoSetup()
        {
            bool functionReturnValue = false;
            try
            {
                DataSyncIP = clsObjects.DataSyncIP;
                DataSyncPort = clsObjects.DataSyncPort;
                DataSyncNodeID = clsObjects.DataSyncNodeID;
                DataSyncPassword = clsObjects.DataSyncPassword;
                // This fixed value is what Login sends to the server as ProductID.
                DataSyncProductID = 1;

                functionReturnValue = Init();
            }
            catch (Exception ex)
            {
                Unhandled(ex, "clsDataSync - AutoSetup");
            }
            return functionReturnValue;
        }
        /// <summary>
        /// Checks each connection value in turn and returns false at the first one that fails,
        /// after reporting it through SyncFailed. Only when every check passes does it go on to
        /// LoadDBInfo. StartDataSync also calls this directly when DataSyncIP is still empty.
        /// </summary>
        public bool Init()
        {
            bool functionReturnValue = false;
            try
            {
                // Creates the data folder first, so it exists even when a later check fails.
                clsCommon.MakeFolder(clsObjects.DataFolder);
                
                // The value is trimmed before the emptiness test, so an address of only spaces
                // counts as missing. A null value throws here instead, and the catch block returns
                // false.
                DataSyncIP = DataSyncIP.Trim().ToUpper();
                if (string.IsNullOrEmpty(DataSyncIP))
                {
                    SyncFailed("clsDataSync - Init - Data Sync IP is not specified");
                    return functionReturnValue;
                }

                // The password is upper-cased, and that upper-cased form is what Login later
                // sends.
                DataSyncPassword = DataSyncPassword.Trim().ToUpper();
                if (string.IsNullOrEmpty(DataSyncPassword))
                {
                    SyncFailed("clsDataSync - Init - Data Sync password is not specified");
                    return functionReturnValue;
                }

                // Only values below 1 are rejected here, for both the port and the node ID.
                if (DataSyncPort < 1)
                {
                    SyncFailed("clsDataSync - Init - Data Sync port is invalid");
                    return functionReturnValue;
                }

                if (DataSyncNodeID < 1)
                {
                    SyncFailed("clsDataSync - Init - Data Sync Node ID is invalid");
                    return functionReturnValue;
                }

                // LoadDBInfo reports its own failures, so no further message is raised here.
                if (!LoadDBInfo())
                {
                    return functionReturnValue;
                }

                functionReturnValue = true;
            }
            catch (Exception ex)
            {
                Unhandled(ex, "clsDataSync - Init");
            }
            return functionReturnValue;
        }
        /// <summary>
        /// Reads the database version, opens the settings table long enough to read the client and
        /// sync unique IDs, closes it, and then loads the vendor list. Each failure is reported and
        /// returns false.
        /// </summary>
        public bool LoadDBInfo()
        {
            bool functionReturnValue = false;
            try
            {
                clsObjects.DBVersion = clsObjects.MainProgramDB.GetDBVersion();
                // A version below 1 is treated as a database that could not be opened.
                if (clsObjects.DBVersion < 1)
                {
                    SyncFailed("clsDataSync - LoadDBInfo - Unable to open database to get DB version");
                    return functionReturnValue;
                }

                LogAdd("DB Version: " + clsObjects.DBVersion);

                // A fresh settings object replaces any earlier one on every call, so a repeated
                // Init reloads both IDs.
                SyncSettings = new clsTblSetting(clsObjects.MainConnectionString);
                if (!SyncSettings.OpenDB())
                {
                    SyncFailed("clsDataSync - LoadDBInfo - Unable to access Setting table in MDB file");
                    return functionReturnValue;
                }

                // Either ID may come back empty. Login sends them as they are and stores any
                // replacement the server returns.
                ClientUniqueID = SyncSettings.GetValueString("ClientUniqueID");
                SyncUniqueID = SyncSettings.GetValueString("SyncUniqueID");

                SyncSettings.CloseDB();

                if (!LoadVendorList())
                {
                    SyncFailed("clsDataSync - LoadDBInfo - Unable to load vendor list");
                    return functionReturnValue;
                }

                functionReturnValue = true;
            }
            catch (Exception ex)
            {
                Unhandled(ex, "clsDataSync - LoadDBInfo");
            }
            return functionReturnValue;
        }
        #endregion

        #region "Syncing"
        /// <summary>
        /// Runs a whole session: initialize if needed, connect, test, log in, process actions, then
        /// log out and end the sync. Before each stage it checks UserAbort and stops if the user
        /// asked to. Logout and EndSync run after whichever stage stopped the session, as long as
        /// no exception escaped. The method returns true only when ProcessActions completed.
        /// </summary>
        public bool StartDataSync()
        {
            bool functionReturnValue = false;
            string ServerConnectURL = "";
            try
            {
                // Init runs only when no address has been loaded yet, for example when AutoSetup
                // was never called.
                if (string.IsNullOrEmpty(DataSyncIP))
                {
                    if (!Init())
                    {
                        return functionReturnValue;
                    }
                }

                // These flags are reset in the finally block, even when the method returns early
                // because Init failed.
                clsObjects.DataSyncInProgress = true;
                clsObjects.DataSyncStartTime = DateTime.Now;

                Activity();
                // The abort flag is cleared here so an abort from an earlier session does not stop
                // this one.
                clsDisplay.UserAbort = false;
                // The backup folder and connection number are per-session values that Login fills
                // in again.
                strServerBackupFolder = "";
                lngCurrentConnectionNumber = 0;

                ReCreateTempPath();

                ServerConnectURL = "tcp://" + DataSyncIP + ":" + DataSyncPort + "/server.rem";
                // RemotingServices.Connect only builds a proxy and does not contact the server.
                // The first real network traffic is the Test call in TestServer.
                serviceClient = (SharedTypes.IFileSynchronizationService)RemotingServices.Connect(typeof(SharedTypes.IFileSynchronizationService), ServerConnectURL);

                Activity();
                if (clsDisplay.UserAbort)
                {
                    UserAborted("User Aborted - Before Test");
                }
                else
                {
                    // Each later stage runs only if the previous one succeeded and the user has
                    // not aborted, so a failed test skips both login and action processing.
                    if (TestServer())
                    {
                        Activity();
                        if (clsDisplay.UserAbort)
                        {
                            UserAborted("User Aborted - Before Login");
                        }
                        else
                        {
                            if (Login())
                            {
                                clsDisplay.SetSyncStatus("Syncing", "", "", "");
                                Activity();
                                Activity();
                                if (clsDisplay.UserAbort)
                                {
                                    UserAborted("User Aborted - Before Process Actions");
                                }
                                else
                                {
                                    if (ProcessActions())
                                    {
                                        functionReturnValue = true;
                                    }
                                }
                            }
                        }
                    }
                }

                // Logout runs even after a failed stage, so the server still receives LastError as
                // LastErrorMsg.
                Logout();
                EndSync();

                // ErrorDetected is read after Logout, which can itself report a server message as
                // a failure.
                if (!ErrorDetected)
                {
                    // Remove Working Temp Path 
                    clsCommon.RemoveFolder(clsObjects.AppPath + "Temp2\\");
                }
                else
                {
                    // Don't remove the working temp path, it may be needed to resend a file if the call fails.
                }
            }
            catch (Exception ex)
            {
                // An exception skips Logout and EndSync, but the finally block still clears the
                // in-progress flag.
                Unhandled(ex, "clsDataSync - StartDataSync");
            }
            finally
            {
                clsObjects.DataSyncInProgress = false;
                clsObjects.DataSyncEndTime = DateTime.Now;
            }
            return functionReturnValue;
        }
        /// <summary>
        /// Sends the node ID plus client details to the server's Test call. It succeeds only when
        /// the reply is non-empty, its Status is true, and it echoes back the same NodeID.
        /// </summary>
        public bool TestServer()
        {
            bool functionReturnValue = false;
            string responseStr = "";
            try
            {
                // Test Server....
                // --------------------------------------------------
                clsDisplay.SetSyncStatus("", "Testing Internet Access", "", "");
                Activity();

                clsStringCode request = new clsStringCode("", DataSyncServerEncryptKey);
                request.AddField("NodeID", DataSyncNodeID);
                IncludeClientInfo(ref request);
                // This is the first call that actually goes over the network. A connection failure
                // throws here and ends in Unhandled, so the method returns false.
                responseStr = serviceClient.Test(request.Encode());

                clsStringCode response = new clsStringCode(responseStr, DataSyncServerEncryptKey);
                if (response.IsEmpty())
                {
                    SyncFailed("clsDataSync - TestServer - Server did not respond or data was invalid");
                    return functionReturnValue;
                }

                if (!response.GetBoolean("Status"))
                {
                    // The server's own msg text becomes the failure message.
                    SyncFailed(response.GetString("msg"));
                    return functionReturnValue;
                }

                // If the request carries NodeID 12 but the reply says 13, the sync stops here.
                if (!(response.GetInt64("NodeID") == DataSyncNodeID))
                {
                    SyncFailed("clsDataSync - TestServer - Server/Client ID mis-match");
                    return functionReturnValue;
                }

                LogAdd("Connected to " + response.GetString("ServerName"));
                LogAdd("Server Version: " + response.GetString("SyncVersion"));
                functionReturnValue = true;
            }
            catch (Exception ex)
            {
                Unhandled(ex, "clsDataSync - TestServer");
            }
            return functionReturnValue;
        }
        /// <summary>
        /// Sends the credentials, the stored unique IDs, machine and drive details, and the client
        /// clock. From the reply it takes the log level, any new unique IDs, the connection number,
        /// the backup folder and the server date. Login fails if the backup folder is missing, even
        /// after the server has accepted the credentials.
        /// </summary>
        public bool Login()
        {
            string responseStr = "";
            bool functionReturnValue = false;
            try
            {
                // Login to the server.....
                // --------------------------------------------------
                clsDisplay.SetSyncStatus("", "Logging In", "", "");
                Activity();

                Note("Server contacted - logging in");
                Activity();

                // Get the required data
                clsStringCode request = new clsStringCode("", DataSyncServerEncryptKey);
                // The password sent here is the trimmed, upper-cased value that Init produced.
                request.AddField("NodeID", DataSyncNodeID);
                request.AddField("Password", DataSyncPassword);
                request.AddField("ProductID", DataSyncProductID);
                request.AddField("ClientUniqueID", ClientUniqueID);  // Server will generate if blank
                request.AddField("SyncUniqueID", SyncUniqueID);      // A unique class instance number created by the server
                request.AddField("EXEPath", clsObjects.AppPath);
                request.AddField("ClientDate", DateTime.Now);
                request.AddField("NoTimeout", false);
                IncludeClientInfo(ref request);
                clsDriveInfo driveInfo = new clsDriveInfo();
                // The three drive figures are added only when clsDriveInfo.Init succeeds;
                // otherwise the request simply leaves them out.
                if (driveInfo.Init(clsObjects.AppPath))
                {
                    request.AddField("DriveTotalBytes", driveInfo.totalNumOfBytes);
                    request.AddField("DriveFreeBytes", driveInfo.totalNumOfFreeBytes);
                    request.AddField("DriveAvailBytes", driveInfo.freeBytesAvail);
                }
                driveInfo = null;

                // Login
                responseStr = serviceClient.Login(request.Encode());
                clsStringCode response = new clsStringCode(responseStr, DataSyncServerEncryptKey);
                if (response.IsEmpty())
                {
                    SyncFailed("clsDataSync - Login - Server did not respond or data was invalid");
                    return functionReturnValue;
                }
                if (!response.GetBoolean("Status"))
                {
                    SyncFailed("clsDataSync - Login - Login Failed - " + response.GetString("msg"));
                    return functionReturnValue;
                }

                Note("Logged in");

                // The server can only raise the local log level. With a local level of 2, a server
                // value of 4 sets it to 4, while a server value of 1 leaves it at 2.
                clsLog.eLogLevel serverLogLevel = (clsLog.eLogLevel)response.GetInt32("LogLevel");
                if (serverLogLevel > clsLog.LogLevel)
                {
                    clsLog.LogLevel = serverLogLevel;
                    LogAdd("Logging Level Set to: " + clsLog.LogLevel);
                }

                // * Pull ClientUniqueID from response in case it was blank in the request
                string NewClientUniqueID = response.GetString("ClientUniqueID");
                // An empty value from the server keeps the current ID. A non-empty one replaces it
                // both in memory and in the settings table.
                if (!string.IsNullOrEmpty(NewClientUniqueID))
                {
                    ClientUniqueID = NewClientUniqueID;
                    SyncSettings.SetValue("ClientUniqueID", ClientUniqueID, false);
                }

                // * Pull SyncUniqueID from response in case it was blank in the request
                string NewSyncUniqueID = response.GetString("SyncUniqueID");
                if (!string.IsNullOrEmpty(NewSyncUniqueID))
                {
                    SyncUniqueID = NewSyncUniqueID;
                    SyncSettings.SetValue("SyncUniqueID", SyncUniqueID, false);
                }

                // * Save the connection number
                lngCurrentConnectionNumber = response.GetLong("ConnectionNumber");
                LogAdd("Server Connection Instance Number: " + lngCurrentConnectionNumber);

                // This folder is required. Logout reports the connection number, which is saved
                // just above.
                strServerBackupFolder = response.GetString("BackupFolder");
                if (string.IsNullOrEmpty(strServerBackupFolder))
                {
                    SyncFailed("clsDataSync - Login - Server did not provide backup folder name");
                    return functionReturnValue;
                }

                // * Pull the server date and save it in last login
                DateTime ServerDate = response.GetDateTime("ServerDate");
                // LastLogin stores the server's clock, not the local one. IncludeClientInfo reads
                // it back on the next request.
                SyncSettings.SetValue("LastLogin", ServerDate, false);

                functionReturnValue = true;
            }
            catch (Exception ex)
            {
                Unhandled(ex, "clsDataSync - Login");
            }
            return functionReturnValue;
        }
        /// <summary>
        /// This function includes client state information with a client request.  Ideally would include
        /// an enumerated list of client states/conditions for use in troubleshooting
        /// </summary>
        public void IncludeClientInfo(ref clsStringCode ClientCode)
        {
            // If anything here throws, Unhandled records it and the caller still sends its request
            // with whatever fields were added before the failure.
            try
            {
                ClientCode.AddField("SoftwareVersion", clsObjects.SoftwareVersion);
                ClientCode.AddField("DBVersion", clsObjects.DBVersion);
                ClientCode.AddField("NetVersion", Environment.Version.ToString());
                // TickCount is a signed count of milliseconds since boot. The uint cast keeps the
                // count positive past the point where the int turns negative. For example,
                // 7,200,000 ms becomes 7,200 s and then 120 minutes.
                ClientCode.AddField("RebootMinutes", (uint)Environment.TickCount / 1000 / 60);
                ClientCode.AddField("OSMajorVersion", Environment.OSVersion.Version.Major);
                ClientCode.AddField("OSMinorVersion", Environment.OSVersion.Version.Minor);
                ClientCode.AddField("OSBuildVersion", Environment.OSVersion.Version.Build);
                ClientCode.AddField("OSPlatform", Environment.OSVersion.Platform.ToString());
                // The settings table is opened and closed around just these two reads. Both dates
                // are values that Logout and Login wrote in earlier sessions.
                SyncSettings.OpenDB();
                ClientCode.AddField("LastSuccessful", SyncSettings.GetValueDateTime("LastSuccessful"));
                ClientCode.AddField("LastLogin", SyncSettings.GetValueDateTime("LastLogin"));
                SyncSettings.CloseDB();
            }
            catch (Exception ex)
            {
                Unhandled(ex, "clsDataSync - IncludeClientInfo");
            }
        }
        /// <summary>
        /// Sends the node ID, and the last error unless it came from the server. It then stores the
        /// server's logout date, sync ID and last-successful date, and passes on any server
        /// message. serviceClient is cleared whether or not the inner call threw, and the method
        /// still returns true in that case.
        /// </summary>
        public bool Logout()
        {
            string responseStr = "";
            bool functionReturnValue = false;
            try
            {
                clsDisplay.SetSyncStatus("", "Logging Out", "", "");
                Activity();
                Note("Logging out of the Data Sync Server");
                Activity();
                LogAdd("Node Connection Number: " + lngCurrentConnectionNumber);
                clsStringCode request = new clsStringCode("", DataSyncServerEncryptKey);
                request.AddField("NodeID", DataSyncNodeID);
                
                // Only include last error if it wasn't originated by the svr - this allows us to keep the true failing error in the database
                if (LastError.IndexOf("SVR:") < 0)
                {
                    request.AddField("LastErrorMsg", LastError);
                }

                // This inner try means a failed logout call is reported through Unhandled without
                // skipping the clearing of serviceClient.
                try
                {
                    responseStr = serviceClient.Logout(request.Encode());
                    clsStringCode response = new clsStringCode(responseStr, DataSyncServerEncryptKey);
                    // An empty reply is reported, and the rest of the block still runs.
                    if (response.IsEmpty())
                    {
                        SyncFailed("clsDataSync - Logout - Server did not respond or data was invalid");
                    }

                    DateTime LogoutDate = response.GetDateTime("LogoutDate");
                    // The date is read first, but it is saved only when the field text is present,
                    // so a missing date leaves LastLogout unchanged.
                    if (!string.IsNullOrEmpty(response.GetString("LogoutDate"))) SyncSettings.SetValue("LastLogout", LogoutDate, false);

                    string NewSyncUniqueID = response.GetString("SyncUniqueID");
                    if (!string.IsNullOrEmpty(NewSyncUniqueID))
                    {
                        SyncUniqueID = NewSyncUniqueID;
                        SyncSettings.SetValue("SyncUniqueID", SyncUniqueID, false);
                    }

                    // LastSuccessful is written twice: the settings table gets the server's date,
                    // and the INI status file gets the local clock.
                    if (!string.IsNullOrEmpty(response.GetString("LastSuccessfulDate")))
                    {
                        DateTime LastSuccessfulDate = response.GetDateTime("LastSuccessfulDate");
                        SyncSettings.SetValue("LastSuccessful", LastSuccessfulDate, false);
                        IniFile INIStatusFile = new IniFile(clsObjects.INIStatusFileName);
                        INIStatusFile.Write("DataSync", "LastSuccessful", DateTime.Now.ToString());
                    }

                    string SvrMessageText = response.GetString("msg");
                    if (!string.IsNullOrEmpty(SvrMessageText))
                    {
                        // If an error was already detected, the server message is only noted. With
                        // no earlier error, the message is itself treated as a failure.
                        if (ErrorDetected)
                        {
                            Note(SvrMessageText);
                        }
                        else
                        {
                            SyncFailed(SvrMessageText);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Unhandled(ex, "clsDataSync - Logout");
                }

                // StartDataSync builds a new proxy every session, so this proxy is not used again
                // after logout.
                serviceClient = null;
                functionReturnValue = true;
            }
            catch (Exception ex)
            {
                Unhandled(ex, "clsDataSync - Logout");
            }

            return functionReturnValue;
        }
        /// <summary>
        /// Sends a single NOOP command through SendServerCommand. The response is not read; only
        /// the send result is returned.
        /// </summary>
        public bool ServerNoOp()
        {
            bool functionReturnValue = false;
            clsStringCode Request = new clsStringCode("", DataSyncServerEncryptKey);
            Request.AddField("Command", "NOOP");
            clsStringCode Response = null;

            functionReturnValue = SendServerCommand(Request, out Response);

            return functionReturnValue;
        }
        /// <summary>
        /// Asks the server to add msg to its log. BackupDBToServer uses this to send a copy failure
        /// as a warning.
        /// </summary>
        public bool ServerLogAdd(string msg)
        {
            bool functionReturnValue = false;
            clsStringCode Request = new clsStringCode("", DataSyncServerEncryptKey);
            Request.AddField("Command", "LOGADD");
            Request.AddField("Msg", msg);
            clsStringCode Response = null;

            functionReturnValue = SendServerCommand(Request, out Response);

            return functionReturnValue;
        }
        /// <summary>
        /// Same pattern as ServerLogAdd, but sent with the LOGERROR command.
        /// </summary>
        public bool ServerLogError(string msg)
        {
            bool functionReturnValue = false;
            clsStringCode Request = new clsStringCode("", DataSyncServerEncryptKey);
            Request.AddField("Command", "LOGERROR");
            Request.AddField("Msg", msg);
            clsStringCode Response = null;

            functionReturnValue = SendServerCommand(Request, out Response);

            return functionReturnValue;
        }
        /// <summary>
        /// Handles the server's FINISHED command. It stores the WasDownloadSync flag and notes any
        /// message, and it always returns true.
        /// </summary>
        public bool SyncFinished(clsStringCode ServerCode)
        {
            LogAdd("Server indicates the sync is finished");
            bool WasDownloadSync = ServerCode.GetBoolean("WasDownloadSync");
            SyncSettings.SetValue("WasDownloadSync", WasDownloadSync, false);
            string Msg = ServerCode.GetString("Msg");
            if (!string.IsNullOrEmpty(Msg)) Note(Msg);
            Activity();
            return true;
        }
        /// <summary>
        /// Asks the server for its next action with GETNEXTACTION, runs the matching handler, and
        /// keeps going until a handler returns false, the user aborts, or the server sends
        /// FINISHED. For example, a DOWNLOADTABLE step followed by FINISHED returns true, while
        /// DOWNLOADTABLE followed by ABORT returns false.
        /// </summary>
        public bool ProcessActions()
        {
            bool functionReturnValue = false;
            Note("Processing requested server data sync actions");

            while (true)
            {
                // The user's abort is checked once per step, before the next action is requested.
                Activity();
                if (clsDisplay.UserAbort)
                {
                    UserAborted("clsDataSync - ProcessActions - User Aborted - Processing Actions");
                    return false;
                }

                clsStringCode request = new clsStringCode("", DataSyncServerEncryptKey);
                request.AddField("Command", "GETNEXTACTION");
                clsStringCode response;
                // If fetching the action fails, the loop ends straight away with that false
                // result.
                functionReturnValue = SendServerCommand(request, out response);
                Activity();
                if (!functionReturnValue)
                {
                    return functionReturnValue;
                }

                functionReturnValue = false;     // This gets reset by each command, and is used by this loop on exit to determine if all commands were completed successfully
                // The command is trimmed and upper-cased, so " finished" matches the FINISHED
                // case.
                string cmd = response.GetString("Command").Trim().ToUpper();
                string desc = response.GetString("Desc");
                int step = response.GetInt32("Step");
                LogBlank();
                LogAdd("---- Step: " + step + " - " + cmd + " ----");
                Note(desc);

                // Save this for GUI
                clsObjects.DataSyncLastServerRawData = response.RawData;
                clsObjects.DataSyncLastServerCommandFriendly = desc;
                clsObjects.DataSyncLastServerCommandTime = DateTime.Now;

                clsDisplay.ClearSyncStatus();
                clsDisplay.SetSyncStatus("Syncing...", desc, "", "");

                // Each case sets the result for this step. The check after the switch ends the
                // loop on false.
                switch (cmd)
                {
                    // Commands sent from server
                    case "CHECKFORFILEUPDATES":
                        functionReturnValue = CheckForFileUpdates(response);
                        break;

                    case "CHECKFORFILEUPDATESDB":
                        functionReturnValue = CheckForFileUpdatesDB(response);
                        break;

                    case "SOFTWAREUPDATEREQUIRED":
                        functionReturnValue = SoftwareUpdateRequired(response);
                        break;

                    case "DBUPDATEREQUIRED":
                        functionReturnValue = DBUpdateRequired(response);
                        break;

                    case "DOWNLOADTABLE":
                        functionReturnValue = DownloadTable(response);
                        break;

                    case "UPLOADTABLE":
                        functionReturnValue = UploadTable(response);
                        break;

                    case "BACKUPFILETOSERVER":
                        functionReturnValue = BackupFileToServer(response);
                        break;

                    case "BACKUPFOLDERTOSERVER":
                        functionReturnValue = BackupFolderToServer(response);
                        break;
                    case "BACKUPDBTOSERVER":
                        functionReturnValue = BackupDBToServer(response);
                        break;
                    case "BACKUPDBTOSERVEROK":
                        functionReturnValue = BackupDBToServerOK(response);
                        break;
                    case "BACKUPLOGTOSERVEROK":
                        functionReturnValue = BackupLogToServerOK(response);
                        break;
                    case "DELETEFILE":
                        functionReturnValue = DeleteFile(response);
                        break;

                    case "DELETEFOLDER":
                        functionReturnValue = DeleteFolder(response);
                        break;

                    case "MAKEFOLDER":
                        functionReturnValue = MakeFolder(response);
                        break;

                    case "CLEANFOLDER":
                        functionReturnValue = CleanFolder(response);
                        break;

                    case "MOVEFILE":
                        functionReturnValue = MoveFile(response);
                        break;

                    case "MOVEFOLDER":
                        functionReturnValue = MoveFolder(response);
                        break;

                    case "COPYFILE":
                        functionReturnValue = CopyFile(response);
                        break;

                    case "RENAMEFILE":
                        functionReturnValue = RenameFile(response);
                        break;

                    // Log lines sent by the server are handled here directly and count as a
                    // successful step.
                    case "LOGADD":
                        LogAdd("Svr - " + response.GetString("Msg"));
                        functionReturnValue = true;
                        break;

                    case "LOGERROR":
                        clsDisplay.Error("Svr - " + response.GetString("Msg"));
                        functionReturnValue = true;
                        break;

                    // FINISHED returns true straight from the loop, so no further action is
                    // requested.
                    case "FINISHED":
                        functionReturnValue = SyncFinished(response);
                        return true;

                    // ABORT, like an unknown command, leaves the result false, so the check after
                    // the switch ends the loop.
                    case "ABORT":
                        SyncFailed("clsDataSync - ProcessActions - Server requested the sync be aborted");
                        break;

                    default:
                        SyncFailed("clsDataSync - ProcessActions - Unknown command received from server - " + cmd);
                        LogDebug(response.RawData);
                        break;
                }

                // A handler returning false ends action processing. StartDataSync then goes on to
                // Logout.
                if (!functionReturnValue)
                {
                    return functionReturnValue;
                }
            }        // next step
        }
        /// <summary>
        /// Uploads one local file to a server path; LocalFolder, LocalFileName and ServerFolder
        /// must all be non-empty. A missing local file fails unless IgnoreMissing is set, in which
        /// case the skip is logged and counts as success. After a successful upload the local file
        /// is deleted when DoDelete is set.
        /// </summary>
        public bool BackupFileToServer(clsStringCode ServerCode)
        {
            string LocalFile = "";
            string ServerFile = "";
            bool functionReturnValue = false;

            string LocalFolder = ServerCode.GetString("LocalFolder");
            if (string.IsNullOrEmpty(LocalFolder))
            {
                SyncFailed("clsDataSync - BackupFileToServer - blank local folder");
                goto ExitFunction;
            }

            string FileName = ServerCode.GetString("LocalFileName");
            if (string.IsNullOrEmpty(FileName))
            {
                SyncFailed("clsDataSync - BackupFileToServer - blank local file name");
                goto ExitFunction;
            }

            string ServerFolder = ServerCode.GetString("ServerFolder");
            if (string.IsNullOrEmpty(ServerFolder))
            {
                SyncFailed("clsDataSync - BackupFileToServer - blank server folder");
                goto ExitFunction;
            }
            bool DoDelete = ServerCode.GetBoolean("DoDelete");
            bool IgnoreMissing = ServerCode.GetBoolean("IgnoreMissing");
            // The chunk size has a floor of 1024: a server value of 0 becomes 1024, while 4096 is
            // kept.
            int ChunkSize = ServerCode.GetInt32("ChunkSize");
            ChunkSize = Math.Max(ChunkSize, 1024);

            // The folder and name are joined with no separator added, so "C:\Data\" plus "a.mdb"
            // gives "C:\Data\a.mdb". Folders must therefore end in a backslash.
            LocalFile = LocalFolder + FileName;
            ServerFile = ServerFolder + FileName;

            if (!clsCommon.FileExists(LocalFile))
            {
                if (!IgnoreMissing)
                    SyncFailed("clsDataSync - BackupFileToServer - missing local file - " + LocalFile);
                else
                {
                    LogAdd("BackupFileToServer - Upload of file skipped - local file does not exist - " + LocalFile);
                    functionReturnValue = true;
                }
                goto ExitFunction;
            }

            Activity();
            // If the upload fails, the result stays false and DoDelete is never acted on.
            if (UploadFileComp(LocalFile, ServerFile, ChunkSize))
            {
                LogAdd("File upload successful");
                if (DoDelete)
                {
                    clsCommon.DeleteFile(LocalFile);
                    Activity();
                    LogAdd("Deleted uploaded file: " + LocalFile);
                }
                functionReturnValue = true;
            }

        // Every path, including the early exits, ends here with one Activity call.
        ExitFunction:
            Activity();
            return functionReturnValue;
        }
        /// <summary>
        /// Uploads every file found under LocalFolder, including subfolders when DoSubs is set.
        /// Each file's path relative to LocalFolder is kept on the server. A missing folder, an
        /// empty folder or a failed search counts as success only when IgnoreMissing is set. The
        /// first upload that fails stops the method with false.
        /// </summary>
        public bool BackupFolderToServer(clsStringCode ServerCode)
        {
            bool functionReturnValue = false;
            var FileList = new System.Collections.Generic.Queue<string>();

            string LocalFolder = ServerCode.GetString("LocalFolder");
            if (string.IsNullOrEmpty(LocalFolder))
            {
                SyncFailed("clsDataSync - BackupFolderToServer - blank local folder");
                goto ExitFunction;
            }

            string ServerFolder = ServerCode.GetString("ServerFolder");
            if (string.IsNullOrEmpty(ServerFolder))
            {
                SyncFailed("clsDataSync - BackupFolderToServer - blank server folder");
                goto ExitFunction;
            }
            bool DoDelete = ServerCode.GetBoolean("DoDelete");
            // DoSubs is passed to FolderSearchRecursive to decide whether subfolders are searched.
            bool DoSubs = ServerCode.GetBoolean("DoSubs");
            bool IgnoreMissing = ServerCode.GetBoolean("IgnoreMissing");
            int ChunkSize = ServerCode.GetInt32("ChunkSize");
            ChunkSize = Math.Max(ChunkSize, 1024);

            if (!clsCommon.FolderExists(LocalFolder))
            {
                if (!IgnoreMissing)
                    SyncFailed("clsDataSync - BackupFolderToServer - missing local folder - " + LocalFolder);
                else
                {
                    LogAdd("BackupFolderToServer - Upload of folder skipped - local folder does not exist - " + LocalFolder);
                    functionReturnValue = true;
                }
                goto ExitFunction;
            }

            // A folder that exists but holds nothing is handled the same way as a missing one.
            if (!clsCommon.FolderContainsFilesOrFolders(LocalFolder))
            {
                if (!IgnoreMissing)
                    SyncFailed("clsDataSync - BackupFolderToServer - no files in local folder - " + LocalFolder);
                else
                {
                    LogAdd("BackupFolderToServer - Upload of folder skipped - local folder has no files - " + LocalFolder);
                    functionReturnValue = true;
                }
                goto ExitFunction;
            }

            Activity();
            if (!clsCommon.FolderSearchRecursive(LocalFolder, DoSubs, ref FileList))
            {
                if (!IgnoreMissing)
                    SyncFailed("clsDataSync - BackupFolderToServer - Unable to recursively search folder - " + LocalFolder);
                else
                {
                    LogAdd("BackupFolderToServer - Upload of folder skipped - Unable to recursively search folder - " + LocalFolder);
                    functionReturnValue = true;
                }
                goto ExitFunction;
            }

            Activity();
            if (clsDisplay.UserAbort)
            {
                UserAborted("User Aborted - Before Uploading Folder Files " + LocalFolder);
            }
            else
            {
                string FileName = null;
                string NewFolder = null;
                string UploadFile = null;
                // When DoDelete is set, each file is deleted right after its own upload. So when a
                // later upload fails, the files already sent are gone from the local folder.
                foreach (string upfile in FileList)
                {
                    FileName = Path.GetFileName(upfile);
                    // The LocalFolder prefix is cut off to get the relative folder. With
                    // LocalFolder "C:\Data\", "C:\Data\Sub\x.txt" becomes "Sub\x.txt", its folder
                    // "Sub" becomes "Sub\", and the file goes to ServerFolder + "Sub\x.txt". A
                    // top-level "C:\Data\y.txt" has an empty folder part and goes straight to
                    // ServerFolder + "y.txt".
                    NewFolder = Path.GetDirectoryName(upfile.Remove(0, LocalFolder.Length));
                    if (NewFolder.Length > 0)
                    {
                        NewFolder = NewFolder + "\\";
                    }
                    UploadFile = ServerFolder + NewFolder + FileName;

                    Activity();
                    if (!UploadFileComp(upfile, UploadFile, ChunkSize))
                        goto ExitFunction;
                    if (DoDelete)
                    {
                        clsCommon.DeleteFile(upfile);
                        LogAdd("Deleted " + upfile);
                    }
                }

                LogAdd("Folder contents uploaded successfully");
                functionReturnValue = true;
            }

        ExitFunction:
            Activity();
            return functionReturnValue;
        }
        /// <summary>
        /// Copies the main program database file into DBSendToServerPath under the same file name;
        /// this handler does not upload anything itself. A missing database file or a failed copy
        /// is logged and still returns true, so the sync carries on.
        /// </summary>
        public bool BackupDBToServer(clsStringCode ServerCode)
        {
            bool functionReturnValue = false;
            string ErrMsg = "";
            try
            {
                // Copy the DB to the sync folder
                string LocalFile = clsObjects.MainProgramDBFile;
                // Only the file name is kept from the database path. For example, a database at
                // "C:\App\main.mdb" is copied to DBSendToServerPath + "main.mdb".
                string ServerFile = clsObjects.DBSendToServerPath + System.IO.Path.GetFileName(LocalFile);

                if (!clsCommon.FileExists(LocalFile))
                {
                    LogAdd("A backup of the database file was requested by the server but the database file does not exist - " + LocalFile);
                    functionReturnValue = true;
                    goto ExitFunction;
                }
                
                Activity();
                // A copy failure is logged locally and also sent to the server marked as WARNING.
                if (!clsCommon.CopyFile(LocalFile, ServerFile, out ErrMsg))
                {
                    ErrMsg = "A backup of the database file was requested but the DB copy failed - " + LocalFile + " - " + ErrMsg;
                    LogAdd(ErrMsg);
                    ServerLogAdd("WARNING: " + ErrMsg);
                    functionReturnValue = true;
                    goto ExitFunction;
                }

                functionReturnValue = true;
            }
            catch (Exception ex)
            {
                Unhandled(ex, "clsDataSync - BackupDBToServer");
            }
        ExitFunction:
            Activity();
            return functionReturnValue;
        }
        /// <summary>
        /// Handles the server's confirmation that the database backup arrived. It records the local
        /// time in the INI status file as LastDBBackup and refreshes the main form.
        /// </summary>
        public bool BackupDBToServerOK(clsStringCode ServerCode)
        {
            bool functionReturnValue = false;
            DateTime dt = DateTime.Now;
            try
            {
                // Save Last DB Backup in INI File
                IniFile INIStatusFile = new IniFile(clsObjects.INIStatusFileName);
                INIStatusFile.Write("DataSync", "LastDBBackup", dt.ToString());
                clsMain.RefreshMainForm();
                functionReturnValue = true;
            }
            catch (Exception ex)
            {
                Unhandled(ex, "clsDataSync - BackupDBToServerOK");
            }
            return functionReturnValue;
        }
        /// <summary>
        /// Same as BackupDBToServerOK, but it writes the LastLogBackup key.
        /// </summary>
        public bool BackupLogToServerOK(clsStringCode ServerCode)
        {
            bool functionReturnValue = false;
            DateTime dt = DateTime.Now;
            try
            {
                // Save Last Log Backup in INI File
                IniFile INIStatusFile = new IniFile(clsObjects.INIStatusFileName);
                INIStatusFile.Write("DataSync", "LastLogBackup", dt.ToString());
                clsMain.RefreshMainForm();
                functionReturnValue = true;
            }
            catch (Exception ex)
            {
                Unhandled(ex, "clsDataSync - BackupLogToServerOK");
            }
            return functionReturnValue;
        }
        /// <summary>
        /// Reports the server's message together with the update URL and shows it in a balloon. The
        /// false return ends ProcessActions' loop, and StartDataSync then logs out.
        /// </summary>
        public bool SoftwareUpdateRequired(clsStringCode ServerCode)
        {
            SyncFailed(ServerCode.GetString("msg") + "  " + ServerCode.GetString("UpdateURL"));
            clsDisplay.ShowBalloon(LastError, clsObjects.ProgramName, 120, ToolTipIcon.Error);
            // DATA SYNC PROCESS HALTED
            return false;
        }
        /// <summary>
        /// Same as SoftwareUpdateRequired, but without an update URL.
        /// </summary>
        public bool DBUpdateRequired(clsStringCode ServerCode)
        {
            SyncFailed(ServerCode.GetString("msg"));
            clsDisplay.ShowBalloon(LastError, clsObjects.ProgramName, 120, ToolTipIcon.Error);
            // DATA SYNC PROCESS HALTED
            return false;
        }
        /// <summary>
        /// Sends the server a list of the files in LocalFolder that match FileSpec (top level
        /// only), with each file's size and last-write time. The server replies with the files to
        /// download. Each one goes into TempPath, is unzipped when DoZip is set, gets the server's
        /// date stamped on it, and is moved into LocalFolder unless Restart is set. Any failure
        /// jumps to ExitFunction with false.
        /// </summary>
        public bool CheckForFileUpdates(clsStringCode ServerCode)
        {
            string LocalFolder = ServerCode.GetString("LocalFolder");
            string FileSpec = ServerCode.GetString("FileSpec");
            string ServerFolder = ServerCode.GetString("ServerFolder");
            bool DoZip = ServerCode.GetBoolean("DoZip");
            bool Restart = ServerCode.GetBoolean("Restart");

            // Add the file list
            clsStringCode request = new clsStringCode("", DataSyncServerEncryptKey);
            // This placeholder is replaced by the out argument of SendServerCommand.
            clsStringCode response = new clsStringCode("", DataSyncServerEncryptKey);

            bool functionReturnValue = false;
            int i = 0;
            if (string.IsNullOrEmpty(ServerFolder))
            {
                SyncFailed("clsDataSync - CheckForFileUpdates - blank server folder");
            }
            else if (string.IsNullOrEmpty(LocalFolder))
            {
                SyncFailed("clsDataSync - CheckForFileUpdates - blank local folder");
            }
            else if (string.IsNullOrEmpty(FileSpec))
            {
                SyncFailed("clsDataSync - CheckForFileUpdates - blank FileSpec");
            }
            else
            {
                // Read all the files in the LocalFolder that meet the following search criteria
                Activity();
                LogAdd("Checking for updated files in: " + LocalFolder + " using server folder: " + ServerFolder);
                if (DoZip)
                {
                    LogAdd("Downloaded files will be zipped");
                }

                // Verify the specified folder exists
                clsCommon.MakeFolder(LocalFolder);

                // Pack the request
                request.AddField("Command", "CheckForFileUpdates");
                request.AddField("ServerFolder", ServerFolder);
                request.AddField("LocalFolder", LocalFolder);
                request.AddField("FileSpec", FileSpec);
                request.AddField("DoZip", DoZip);

                try
                {
                    // A failure while listing the folder, such as a bad FileSpec pattern, ends the
                    // step with false.
                    DirectoryInfo dirInfo = new DirectoryInfo(LocalFolder);
                    var files = dirInfo.GetFiles(FileSpec, SearchOption.TopDirectoryOnly);
                    foreach (FileInfo f in files)
                    {
                        // Files are sent as numbered field triples. For example, a.dll of 1000
                        // bytes followed by b.dll gives FN0=a.dll, FS0=1000, FD0, then FN1=b.dll
                        // and so on.
                        request.AddField("FN" + i, f.Name);
                        request.AddField("FS" + i, f.Length);
                        request.AddField("FD" + i, f.LastWriteTime);
                        i += 1;
                    }
                }
                catch (Exception ex)
                {
                    Unhandled(ex, "clsDataSync - CheckForFileUpdates - " + LocalFolder);
                    goto ExitFunction;
                }

                LogDebug("Local Files: " + i);

                // Send the request
                bool commandSent = SendServerCommand(request, out response);
                // If the command fails, the server's msg field is used as the failure text.
                if (!commandSent)
                {
                    SyncFailed(response.GetString("msg"));
                }
                else
                {
                    // Start off the download loop
                    i = 0;
                    // Downloads are fetched from this server folder, not from the ServerFolder
                    // sent in the request.
                    string NewServerFolder = response.GetString("NewServerFolder");

                    int ChunkSize = response.GetInt32("ChunkSize");
                    ChunkSize = Math.Max(ChunkSize, 1024);

                    // The loop stops at the first index with no FN field, so the server's list
                    // must be numbered from 0 with no gaps.
                    while (true)
                    {
                        string FN = response.GetString("FN" + i);
                        if (string.IsNullOrEmpty(FN))
                        {
                            break;
                        }
                        // FN is appended directly to TempPath and LocalFolder. Names containing
                        // characters invalid in a file name, which include the directory
                        // separators, are refused, and so are "." and "..".
                        if (FN.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || FN == "." || FN == "..")
                        {
                            SyncFailed("clsDataSync - CheckForFileUpdates - Invalid file name received from server - " + FN);
                            goto ExitFunction;
                        }
                        // The expected size and date of each file are passed to the download call.
                        int FS = response.GetInt32("FS" + i);
                        DateTime FD = response.GetDateTime("FD" + i);

                        var sHTTPFileName = NewServerFolder + FN;
                        var sHTTPLocalFileName = clsObjects.TempPath + FN;

                        clsDisplay.SetSyncStatus("", "", FN, "");
                        Activity();
                        // With DoZip set, a.dll is fetched as NewServerFolder + "a.dll.zip" into
                        // TempPath + "a.dll.zip". Without it, the file is fetched through
                        // DownloadFileComp under its own name.
                        if (DoZip)
                        {
                            sHTTPFileName = sHTTPFileName + ".zip";
                            sHTTPLocalFileName = sHTTPLocalFileName + ".zip";
                            if (!DownloadFile(sHTTPFileName, sHTTPLocalFileName, ChunkSize, FS, FD))
                            {
                                goto ExitFunction;
                            }
                        }
                        else
                        {
                            if (!DownloadFileComp(sHTTPFileName, sHTTPLocalFileName, ChunkSize, FS, FD))
                            {
                                goto ExitFunction;
                            }
                        }

                        if (DoZip)
                        {
                            clsDisplay.SetSyncStatus("", "", FN, "");
                            LogAdd("Decompressing " + sHTTPLocalFileName + " to " + clsObjects.TempPath);
                            Activity();
                            try
                            {

                                // Every entry is extracted into TempPath, and the trailing
                                // backslash is removed before the path is passed to Unzip.
                                QuickZip.Unzip(sHTTPLocalFileName, clsCommon.RemoveLastBackSlash(clsObjects.TempPath), new string[] { "*.*" });
                            }
                            catch (Exception ex)
                            {
                                Unhandled(ex, "clsDataSync - CheckForFileUpdates");
                                goto ExitFunction;
                            }

                            clsCommon.DeleteFile(sHTTPLocalFileName);
                            System.Windows.Forms.Application.DoEvents();
                            // From here on the path points at the extracted file, which must come
                            // out of the archive as FN.
                            sHTTPLocalFileName = clsObjects.TempPath + FN;
                        }

                        // Each file is stamped with the server's date, so the next listing sends
                        // that date back for the file.
                        clsCommon.SetFileWriteDate(sHTTPLocalFileName, FD);

                        // With Restart set, files stay in TempPath and LastFileUpdate is left
                        // unchanged.
                        if (!Restart)
                        {
                            LogAdd("Moving " + sHTTPLocalFileName + " to " + LocalFolder + FN);
                            Activity();
                            if (!clsCommon.MoveFile(sHTTPLocalFileName, LocalFolder + FN))
                            {
                                SyncFailed("clsDataSync - CheckForFileUpdates - Unable to move file " + FN);
                                goto ExitFunction;
                            }

                            // This timestamp is refreshed once for every file moved.
                            SyncSettings.SetValue("LastFileUpdate", DateTime.Now, false);
                        }

                        i += 1;
                        Activity();
                    }

                    // The count is shown with digit grouping, so 1234 appears as 1,234 (the
                    // separator depends on the culture).
                    if (i > 0) Note("      Files Processed: " + i.ToString("#,0"));
                    functionReturnValue = true;
                }
            }

        // Failures jump here with the result still false. Files already moved into LocalFolder
        // before the failure stay there.
        ExitFunction:
            ;
            Activity();
            return functionReturnValue;
        }
        #endregion
    }
}
