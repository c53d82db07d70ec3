/*
 * Runs file-copy and file-rename commands whose settings arrive as fields of a clsStringCode,
 * sends commands to the sync server and checks the reply, and keeps a small key/value table named
 * zMeta inside a SQLite database. It also merges a downloaded SQLite table into the main Jet
 * database over OleDb. Failures never throw to the caller: each method returns false after
 * SyncFailed or Unhandled has stored LastError and set ErrorDetected, which EndSync reads at the
 * end of a run. Nearly every step calls Activity, directly or through the logging wrappers, so the
 * last-activity time stays current and the window keeps processing messages during long work.
 */
using System;
using System.IO;
using System.Data;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.Windows.Forms;
using System.Data.OleDb;
using System.Linq;



namespace BackgroundProcessor
{
    public partial class clsDataSync
    {
        /// <summary>
        /// Copies SourceFolder+SourceFileName to TargetFolder+TargetFileName, with each part read
        /// from the command's fields. Returns true on a copy, and also when a missing source or a
        /// failed copy is excused by IgnoreMissing or IgnoreFail. Every path leaves through
        /// PROC_EXIT, so Activity runs before each return.
        /// </summary>
        public bool CopyFile(clsStringCode ServerCode)
        {
            string SourceFile;
            string TargetFile;
            bool blnSuccess;
            string strError;

            SourceFile = "";
            TargetFile = "";
            blnSuccess = false;
            string sSourceFolder = ServerCode.GetString("SourceFolder");
            // A blank source folder, source file name or target folder fails at once, before any
            // file access and before the Ignore flags are even read.
            if (string.IsNullOrEmpty(sSourceFolder))
            {
                SyncFailed("clsDataSync - CopyFile - blank source folder");
                goto PROC_EXIT;
            }

            string sSourceFileName = ServerCode.GetString("SourceFileName");
            if (string.IsNullOrEmpty(sSourceFileName))
            {
                SyncFailed("clsDataSync - CopyFile - blank source file name");
                goto PROC_EXIT;
            }

            string sTargetFolder = ServerCode.GetString("TargetFolder");
            if (string.IsNullOrEmpty(sTargetFolder))
            {
                SyncFailed("clsDataSync - CopyFile - blank target folder");
                goto PROC_EXIT;
            }

            string sTargetFileName = ServerCode.GetString("TargetFileName");
            // The target name is optional; when it is blank the copy keeps the source file's name.
            if (string.IsNullOrEmpty(sTargetFileName))
            {
                sTargetFileName = sSourceFileName;
            }

            Activity();
            bool blnIgnoreMissing = ServerCode.GetBoolean("IgnoreMissing");
            bool blnIgnoreFail = ServerCode.GetBoolean("IgnoreFail");
            
            // Folder and file name are joined by plain concatenation, so the folder value must
            // already end with a path separator. For example, "C:\In" plus "a.txt" gives
            // "C:\Ina.txt", not a file inside C:\In.
            SourceFile = sSourceFolder + sSourceFileName;
            TargetFile = sTargetFolder + sTargetFileName;
            LogAdd("Copy: " + SourceFile + " to " + TargetFile);

			// With IgnoreMissing set, a missing source counts as success but is not logged as an
			// error, and nothing is copied.
			if (clsCommon.FileExists(SourceFile) == false)
			{
				if (blnIgnoreMissing == false)
				{
					SyncFailed("clsDataSync - CopyFile - missing source file - " + SourceFile);
				}
				else
				{
					blnSuccess = true;
				}
				goto PROC_EXIT;
			}

            strError = "";
            // Creates the target folder before copying, so the copy does not fail just because the
            // destination folder does not exist yet. A failure here follows the same IgnoreFail
            // rule as a failed copy.
            if (clsCommon.MakeFolder(sTargetFolder, out strError) == false)
            {
                if (blnIgnoreFail == false)
                {
                    SyncFailed("clsDataSync - CopyFile - " + strError + " - " + SourceFile + " to " + TargetFile + " - " + strError);
                }
                else
                {
                    // An ignored failure is still written to the log but does not call SyncFailed,
                    // so ErrorDetected stays as it was.
                    LogAdd("CopyFile (ignored) - " + strError + " - " + SourceFile + " to " + TargetFile + " - " + strError);
                    blnSuccess = true;
                }
                goto PROC_EXIT;
            }

			if (clsCommon.CopyFile(SourceFile, TargetFile, out strError) == true)
			{
				LogAdd("Copied - " + SourceFile + " to " + TargetFile);
				blnSuccess = true;
			}
			else
			{
				if (blnIgnoreFail == false)
				{
					SyncFailed("clsDataSync - CopyFile - " + strError + " - " + SourceFile + " to " + TargetFile + " - " + strError);
				}
				else
				{
					LogAdd("CopyFile (ignored) - " + strError + " - " + SourceFile + " to " + TargetFile + " - " + strError);
					blnSuccess = true;
				}
				goto PROC_EXIT;
			}

            // Common exit for every path. blnSuccess is still false here unless one of the success
            // or ignored branches set it.
            PROC_EXIT:;
            Activity();
            return blnSuccess;
        }

        /// <summary>
        /// Renames a file within its own folder: the target folder is always the source folder, so
        /// only the file name changes. Unlike CopyFile, it has no default for the new name; a blank
        /// NewFileName is an error.
        /// </summary>
        public bool RenameFile(clsStringCode ServerCode)
        {
            string SourceFile;
            string TargetFile;
            bool blnSuccess;
            string strError;

            SourceFile = "";
            TargetFile = "";
            blnSuccess = false;
            string sSourceFolder = ServerCode.GetString("SourceFolder");
            // Set before the blank check, but only used after that check has passed.
            string sTargetFolder = sSourceFolder;
            if (string.IsNullOrEmpty(sSourceFolder))
            {
                SyncFailed("clsDataSync - RenameFile - blank source folder");
                goto PROC_EXIT;
            }

            string sSourceFileName = ServerCode.GetString("SourceFileName");
            if (string.IsNullOrEmpty(sSourceFileName))
            {
                SyncFailed("clsDataSync - RenameFile - blank source file name");
                goto PROC_EXIT;
            }

            string sNewFileName = ServerCode.GetString("NewFileName");
            if (string.IsNullOrEmpty(sNewFileName))
            {
                SyncFailed("clsDataSync - RenameFile - blank new file name");
                goto PROC_EXIT;
            }

            Activity();
            bool blnIgnoreMissing = ServerCode.GetBoolean("IgnoreMissing");
            bool blnIgnoreFail = ServerCode.GetBoolean("IgnoreFail");
            
            SourceFile = sSourceFolder + sSourceFileName;
            TargetFile = sTargetFolder + sNewFileName;
            LogAdd("Rename: " + SourceFile + " to " + TargetFile);

			// A missing source follows the same IgnoreMissing rule as CopyFile. No folder is
			// created here because the target folder is the source folder, which must already
			// exist.
			if (clsCommon.FileExists(SourceFile) == false)
			{
				if (blnIgnoreMissing == false)
				{
					SyncFailed("clsDataSync - RenameFile - missing source file - " + SourceFile);
				}
				else
				{
					blnSuccess = true;
				}
				goto PROC_EXIT;
			}

			// The rename is done with MoveFile from the source path to a new name in the same
			// folder.
			if (clsCommon.MoveFile(SourceFile, TargetFile, out strError) == true)
			{
				LogAdd("Renamed - " + SourceFile + " to " + TargetFile);
				blnSuccess = true;
			}
			else
			{
				if (blnIgnoreFail == false)
				{
					SyncFailed("clsDataSync - RenameFile - " + strError + " - " + SourceFile + " to " + TargetFile + " - " + strError);
				}
				else
				{
					LogAdd("RenameFile (ignored) - " + strError + " - " + SourceFile + " to " + TargetFile + " - " + strError);
					blnSuccess = true;
				}
				goto PROC_EXIT;
			}

            PROC_EXIT:;
            Activity();
            return blnSuccess;
        }

        /// <summary>
        /// Sends one command to the server and decodes the reply, using DataSyncServerEncryptKey in
        /// both directions. Returns true only when the reply is non-empty, is not an abort, and has
        /// a true Status field. RcvCode is always assigned, even on the earliest failure, so
        /// callers can read it safely.
        /// </summary>
        public bool SendServerCommand(clsStringCode SendCode, out clsStringCode RcvCode)
        {
            
            bool blnSuccess = false;
            string s;

            // Assigned before any check, so the out parameter has a value on every return path.
            RcvCode = new clsStringCode("", DataSyncServerEncryptKey);
            if (string.IsNullOrEmpty(SendCode.RawData))
            {
                SyncFailed("clsDataSync - SendServerCommand - Blank ServerCode");
                return false;
            }

            try
            {
                // Adds this node's ID to the caller's SendCode object itself, so the caller's
                // object carries the NodeID field after the call.
                SendCode.AddField("NodeID", DataSyncNodeID);
                // The raw command text is written to the debug log only when running under the
                // IDE.
                if (clsCommon.IsIDE()) {LogDebug("SendCmd: " + SendCode.RawData);}
                clsDisplay.SetSyncStatus("", "", "", "Server is Processing...");
                // Records the last command text and its send time in shared state before the call,
                // so they describe the attempt even if the call then fails or throws.
                clsObjects.DataSyncLastClientRawData = SendCode.RawData;
                clsObjects.DataSyncLastClientCommandTime = DateTime.Now;
                Activity();
                // The call to the service blocks. Activity before and after refreshes the activity
                // time around it, but not while the call is waiting.
                s = serviceClient.NodeCommand(SendCode.Encode());
                Activity();
                RcvCode = new clsStringCode(s, DataSyncServerEncryptKey);
                // An empty decoded reply is treated as no answer from the server.
                if (string.IsNullOrEmpty(RcvCode.RawData))
                {
                    SyncFailed("clsDataSync - SendServerCommand - Server did not respond promptly");
                    goto PROC_EXIT;
                }

                if (clsCommon.IsIDE()) { LogDebug("RcvCmd: " + RcvCode.RawData); }
                // An abort can be signalled either by an Abort flag or by a Command field equal to
                // "ABORT" in any letter case, because of ToUpper. Either way the server's msg
                // field becomes the error text.
                if (RcvCode.GetBoolean("Abort") | (RcvCode.GetString("Command").ToUpper() == "ABORT"))
                {
                    SyncFailed(RcvCode.GetString("msg"));
                    goto PROC_EXIT;
                }

                // A reply that is not an abort still fails unless its Status field is true.
                if (RcvCode.GetBoolean("Status") == false)
                {
                    SyncFailed(RcvCode.GetString("msg"));
                    goto PROC_EXIT;
                }
                blnSuccess = true;
            }
            catch (Exception ex)
            {
                Unhandled(ex, "clsDataSync - SendServerCommand");
            }
            // Reached from the early failures, from the catch, and from success, so the
            // server-processing status text is always cleared.
            PROC_EXIT:;
            clsDisplay.SetSyncStatus("", "", "", "-");
            return blnSuccess;
        }

        /// <summary>
        /// String wrapper around the clsStringCode overload: the raw text goes in unencoded, and
        /// ResultData gets the raw text of whatever RcvCode holds. On failure that may be the blank
        /// code created before the send.
        /// </summary>
        public bool SendServerCommand(string ServerData, out string ResultData)
        {
            bool blnSuccess;
            clsStringCode RcvCode;
            clsStringCode SendCode = new clsStringCode("", DataSyncServerEncryptKey);

            SendCode.RawData = ServerData;
            blnSuccess =(SendServerCommand(SendCode, out RcvCode));
            ResultData = RcvCode.RawData;
            return blnSuccess;
        }

        /// <summary>
        /// Creates the zMeta table with TableName, ItemName, ItemValue, Encrypted and Flags
        /// columns. The methods in this file only read and write the first three. Returns false,
        /// after reporting the exception, if the statement fails, for example when the table
        /// already exists.
        /// </summary>
        private bool CreateMetaTable(SQLiteConnection DBConnection)
        {
            bool blnSuccess = false;

            clsSQLStatement objSQL = new clsSQLStatement("zMeta", clsSQLStatement.eStatementType.Create);
            objSQL.AddColumn("TableName", "TEXT");
            objSQL.AddColumn("ItemName", "TEXT");
            objSQL.AddColumn("ItemValue", "TEXT");
            objSQL.AddColumn("Encrypted", "NUMERIC");
            objSQL.AddColumn("Flags", "TEXT");
            string strSQL = objSQL.GenerateSQL();

            using (SQLiteCommand objCommand = DBConnection.CreateCommand())
            {
                try
                {
                    objCommand.CommandText = strSQL;
                    int AffectedRows = objCommand.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    Unhandled(ex, strSQL);
                    goto PROC_EXIT;
                }
            }
            blnSuccess = true;
            PROC_EXIT:;
            return blnSuccess;
        }

        /// <summary>
        /// Stores a date as its tick count in text form, for example as the digits of
        /// clsCommon.DateToTicks(value). GetMetaEntryDate reverses this.
        /// </summary>
        public bool UpdateMetaEntry(SQLiteConnection DBConnection, string TableName, string ItemName, DateTime ItemValue)
        {
            return UpdateMetaEntry(DBConnection, TableName, ItemName, clsCommon.DateToTicks(ItemValue).ToString());
        }

        /// <summary>
        /// Upserts one value keyed by (TableName, ItemName), creating zMeta on first use. The row
        /// check and the write are separate statements with no transaction, so they are not atomic.
        /// Either branch succeeds only if exactly one row was affected.
        /// </summary>
        public bool UpdateMetaEntry(SQLiteConnection DBConnection, string TableName, string ItemName, string ItemValue)
        {
            bool blnSuccess = false;
            if (clsDBSQLite.TableExist(DBConnection, "zMeta") == false)
            {
                if (CreateMetaTable(DBConnection) == false) goto PROC_EXIT;
            }

            clsSQLStatement objSQL = new clsSQLStatement("zMeta", clsSQLStatement.eStatementType.Update);
            objSQL.AddField("ItemValue", ItemValue);
            objSQL.AddWhere("TableName", TableName);
            objSQL.AddWhere("ItemName", ItemName);
            // The same where clause serves both the existence test and the UPDATE, so the check
            // and the write match the same rows.
            if (clsDBSQLite.RowExist(DBConnection, "zMeta", objSQL.WhereClause) == true)
            {
                string strSQL = objSQL.GenerateSQL();
                SQLiteCommand objCommand = DBConnection.CreateCommand();
                try
                {
                    objCommand.CommandText = strSQL;
                    int AffectedRows = objCommand.ExecuteNonQuery();
                    // If duplicate rows share this key, the UPDATE changes all of them and then
                    // reports failure. Those rows stay changed, because no transaction rolls them
                    // back.
                    if (AffectedRows != 1)
                    {
                        SyncFailed("UpdateMetaEntry updated " + AffectedRows.ToString() + " rows");
                        goto PROC_EXIT;
                    }
                }
                catch (Exception xError)
                {
                    Unhandled(xError, "UpdateMetaEntry");
                    goto PROC_EXIT;
                }
                finally
                {
                    // The command is disposed in finally, so it is released even when the goto
                    // leaves the try block.
                    if (objCommand != null) objCommand.Dispose();
                }
                blnSuccess = true;
            }
            else
            {
                // A new row gets only the three key/value columns; Encrypted and Flags are left
                // unset.
                objSQL = new clsSQLStatement("zMeta", clsSQLStatement.eStatementType.Insert);
                objSQL.AddField("TableName", TableName);
                objSQL.AddField("ItemName", ItemName);
                objSQL.AddField("ItemValue", ItemValue);
                string strSQL = objSQL.GenerateSQL();
                SQLiteCommand objCommand = DBConnection.CreateCommand();
                try
                {
                    objCommand.CommandText = strSQL;
                    int AffectedRows = objCommand.ExecuteNonQuery();
                    if (AffectedRows != 1)
                    {
                        SyncFailed("UpdateMetaEntry inserted " + AffectedRows.ToString() + " rows");
                        goto PROC_EXIT;
                    }
                }
                catch (Exception xError)
                {
                    Unhandled(xError, "UpdateMetaEntry");
                    goto PROC_EXIT;
                }
                finally
                {
                    if (objCommand != null) objCommand.Dispose();
                }
                blnSuccess = true;
            }
            PROC_EXIT:;
            return blnSuccess;
        }

        /// <summary>
        /// Deletes every row matching the key. A missing table counts as success, and so does
        /// deleting zero rows, because the affected-row count is not checked.
        /// </summary>
        public bool DeleteMetaEntry(SQLiteConnection DBConnection, string TableName, string ItemName)
        {
            bool blnSuccess = false;
            if (clsDBSQLite.TableExist(DBConnection, "zMeta") == false)
            {
                return true;
            }

            clsSQLStatement objSQL = new clsSQLStatement("zMeta", clsSQLStatement.eStatementType.Delete);
            objSQL.AddWhere("TableName", TableName);
            objSQL.AddWhere("ItemName", ItemName);
            string strSQL = objSQL.GenerateSQL();
            SQLiteCommand objCommand = DBConnection.CreateCommand();
            try
            {
                objCommand.CommandText = strSQL;
                int AffectedRows = objCommand.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                Unhandled(ex, strSQL);
                goto PROC_EXIT;
            }
            finally
            {
                if (objCommand != null) objCommand.Dispose();
            }
            blnSuccess = true;
            PROC_EXIT:;
            return blnSuccess;
        }

        /// <summary>
        /// Returns the stored value of the first row matching the key. It returns "" when zMeta is
        /// absent, when no row matches, when the value is NULL, or when the query throws; only the
        /// throw is also reported as an error. Callers cannot tell these cases apart from a stored
        /// empty string.
        /// </summary>
        public string GetMetaEntry(SQLiteConnection DBConnection, string TableName, string ItemName)
        {
            string strValue = "";
            if (clsDBSQLite.TableExist(DBConnection, "zMeta") == false) return strValue;

            clsSQLStatement objSQL = new clsSQLStatement("zMeta", clsSQLStatement.eStatementType.Select);
            objSQL.AddField("ItemValue");
            objSQL.AddWhere("TableName", TableName);
            objSQL.AddWhere("ItemName", ItemName);
            string strSQL = objSQL.GenerateSQL();

            try
            {
                using (SQLiteCommand objCommand = DBConnection.CreateCommand())
                {
                    objCommand.CommandText = strSQL;
                    using (SQLiteDataReader objReader = objCommand.ExecuteReader())
                    {
                        if (objReader.Read())
                        {
                            if (!objReader.IsDBNull(0))
                            {
                                strValue = objReader.GetString(0);
                            }
                        }
                        // Explicit Close before the using block disposes the reader; either one
                        // releases it.
                        objReader.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                Unhandled(ex, strSQL);
            }
            return strValue;
        }

        /// <summary>
        /// Returns DateTime.MinValue when the entry is missing or is not an Int64 tick count, so
        /// MinValue means "no date stored" to callers.
        /// </summary>
        public DateTime GetMetaEntryDate(SQLiteConnection DBConnection, string TableName, string ItemName)
        {
            DateTime dtValue = DateTime.MinValue;
            string strDate = GetMetaEntry(DBConnection, TableName, ItemName);
            if (clsCommon.IsInt64(strDate))
            {
                dtValue = clsCommon.TicksToDate(Convert.ToInt64(strDate));
            }
            return dtValue;
        }

        /// <summary>
        /// Records the current time as the last activity, both on this instance and in shared
        /// clsObjects state, then pumps pending window messages. Because it runs DoEvents, UI
        /// events can be handled in the middle of any operation that calls it. Exceptions are
        /// swallowed so a heartbeat can never break a sync.
        /// </summary>
        public void Activity()
        {
            try
            {
                LastActivity = DateTime.Now;
                clsObjects.DataSyncLastActionTime = DateTime.Now;
                Application.DoEvents();
            }
            catch { }
        }

        /// <summary>
        /// Central failure sink. It keeps only the latest message in LastError but sets
        /// ErrorDetected, which nothing in this file clears, so one failure marks the whole run. It
        /// also shows the message on screen.
        /// </summary>
        private void SyncFailed(string msg)
        {
            try
            {
                LastError = msg;
                ErrorDetected = true;
                clsDisplay.Error(msg);
                Activity();
            }
            catch { }
        }

        /// <summary>
        /// Reports an exception as a sync failure, joining the context text with the exception
        /// message, then passes the exception itself to the display for full detail.
        /// </summary>
        private void Unhandled(Exception ex, string msg)
        {
            try
            {
                SyncFailed(msg + " - " + ex.Message);
                clsDisplay.Unhandled(ex, msg);
                Activity();
            }
            catch { }
        }

        /// <summary>
        /// These logging and display wrappers each add an Activity call and swallow any exception,
        /// so a logging problem never interrupts a sync.
        /// </summary>
        private void LogAdd(string msg)
        {
            try
            {
                clsLog.LogAdd(msg);
                Activity();
            }
            catch { }
        }

        private void LogBlank()
        {
            try
            {
                clsLog.LogBlank();
                Activity();
            }
            catch { }
        }

        private void LogDebug(string msg)
        {
            try
            {
                clsLog.LogDebug(msg);
                Activity();
            }
            catch { }
        }

        private void LogExt(string msg)
        {
            try
            {
                clsLog.LogExt(msg);
                Activity();
            }
            catch { }
        }

        private void Note(string msg)
        {
            try
            {
                clsDisplay.Note(msg);
                Activity();
            }
            catch { }
        }

        /// <summary>
        /// Records a user cancel as an ordinary sync failure, with a prefix that marks it as
        /// user-initiated, so it also sets ErrorDetected.
        /// </summary>
        private void UserAborted(string msg)
        {
            SyncFailed("Sync aborted by user - " + msg);
            Activity();
        }

        /// <summary>
        /// Shows the final result of the run, chosen by ErrorDetected. Because that flag is sticky,
        /// one failure anywhere in the run produces the error note.
        /// </summary>
        public void EndSync()
        {
            try
            {
                if (ErrorDetected)
                {
                    clsDisplay.Note("DATA SYNC ERROR(S) DETECTED");
                }
                else
                {
                    clsDisplay.Note("Data sync completed successfully");
                }
                Activity();
            }
            catch { }
        }


        /// <summary>
        /// Empties the temp folder by deleting it and creating it again; the results of both calls
        /// are ignored.
        /// </summary>
        public void ReCreateTempPath()
        {
            clsCommon.RemoveFolder(clsObjects.TempPath);
            clsCommon.MakeFolder(clsObjects.TempPath);
        }

        /// <summary>
        /// Picks the merge routine by table name, ignoring letter case. An unknown name is reported
        /// and returns false. The status line is cleared in finally whatever the outcome.
        /// </summary>
        public bool MergeDownloadWithMDB(string TableName, string LocalDBFileName)
        {
            bool blnSuccess = false;
            try
            {
                LogAdd("Merging downloaded data into table " + TableName);
                clsDisplay.SetSyncStatus("", "Merging " + TableName, "-", "-");

                switch (TableName.ToLower())
                {
                    case "syncauth":
                        blnSuccess = MergeSyncAuthWithMDB(TableName, LocalDBFileName);
                        break;
                    case "uselocation":
                        blnSuccess = MergeUseLocationWithMDB(TableName, LocalDBFileName);
                        break;
                    case "productclass":
                        blnSuccess = MergeProductClassWithMDB(TableName, LocalDBFileName);
                        break;
                    case "product":
                        blnSuccess = MergeProductWithMDB(TableName, LocalDBFileName);
                        break;
                    case "vendor":
                        blnSuccess = MergeVendorWithMDB(TableName, LocalDBFileName);
                        break;
                    case "poconfirmdetail":
                        blnSuccess = MergePOConfirmDetailWithMDB(TableName, LocalDBFileName);
                        break;
                    case "poconfirmheader":
                        blnSuccess = MergePOConfirmHeaderWithMDB(TableName, LocalDBFileName);
                        break;
                    default:
                        SyncFailed("Unknown table name passed to MergeDownloadWithMDB");
                        break;
                }
            }
            catch (Exception ex)
            {
                Unhandled(ex, "MergeDownloadWithMDB - " + TableName);
            }
            finally
            {
                clsDisplay.SetSyncStatus("", "-", "-", "-");
            }
            return blnSuccess;
        }

        /// <summary>
        /// Copies every row of the downloaded SQLite table into the Jet table, keyed by the numeric
        /// NodeID. A row whose ID is missing in Jet is inserted; otherwise it is updated. The merge
        /// stops at the first bad row. Rows already written stay in Jet, because no transaction
        /// wraps the loop.
        /// </summary>
        public bool MergeSyncAuthWithMDB(string TableName, string LocalDBFileName)
        {
            bool blnSuccess = false;
            SQLiteConnection DBConnection = new SQLiteConnection();
            string strSQL = "";
            string strError = "";
            string IDField = "NodeID";
            int Counter = 0;
            try
            {
                // Opens the downloaded file as a SQLite connection for this table. If it fails,
                // the goto still passes through finally, which closes the connection object.
                if (clsDBSQLite.OpenDB(LocalDBFileName, TableName, ref DBConnection, out strError) == false)
                {
                    SyncFailed("MergeSyncAuthWithMDB - " + TableName + " - Open SQLite DB - " + strError);
                    goto LOAD_EXIT;
                }

                using (OleDbConnection JetConnection = new OleDbConnection(clsObjects.MainConnectionString))
                {
                    JetConnection.Open();
                    strSQL = "Select * from " + TableName;
                    using (SQLiteCommand objCommand = new SQLiteCommand(strSQL, DBConnection))
                    {
                        using (SQLiteDataReader objReader = objCommand.ExecuteReader())
                        {
                            while (objReader.Read())
                            {
                                Counter++;
                                // Progress is shown every 50 rows; for example, row 1000 shows
                                // "Merge 1,000 rows" through the #,0 format.
                                if (Counter % 50 == 0) clsDisplay.SetSyncStatus("", "", "Merge " + Counter.ToString("#,0") + " rows", "");
                                Application.DoEvents();
                                // A NodeID of 0 is treated as missing and aborts the merge. Each
                                // text column below is read with GetString, so a NULL in any of
                                // them throws, and the catch fails the whole merge.
                                long ID = objReader.GetInt64(objReader.GetOrdinal(IDField));
                                if (ID == 0)
                                {
                                    SyncFailed("MergeSyncAuthWithMDB - " + TableName + " - ID is blank in SQLite");
                                    goto LOAD_EXIT;
                                }

                                bool blnRowExists = false;

                                // Checks whether the ID already exists in Jet. Only HasRows is
                                // used, to choose between UPDATE and INSERT.
                                clsSQLStatement objSQL = new clsSQLStatement(TableName, clsSQLStatement.eStatementType.Select, clsSQLStatement.eDBType.JET);
                                objSQL.AddField(IDField);
                                objSQL.AddWhere(IDField, ID);
                                strSQL = objSQL.GenerateSQL();
                                using (OleDbCommand Command = new OleDbCommand(strSQL, JetConnection))
                                {
                                    using (OleDbDataReader Reader = Command.ExecuteReader())
                                    {
                                        blnRowExists = Reader.HasRows;
                                    }
                                }

                                // The statement is built as an UPDATE first, then switched to an
                                // INSERT when the row is absent. Only the insert adds the ID as a
                                // value column, because the update finds its row through the where
                                // clause.
                                objSQL = new clsSQLStatement(TableName, clsSQLStatement.eStatementType.Update, clsSQLStatement.eDBType.JET);
                                objSQL.AddField("Description", objReader.GetString(objReader.GetOrdinal("Description")));
                                objSQL.AddField("ProductID", objReader.GetInt32(objReader.GetOrdinal("ProductID")));
                                objSQL.AddField("Street1", objReader.GetString(objReader.GetOrdinal("Street1")));
                                objSQL.AddField("Street2", objReader.GetString(objReader.GetOrdinal("Street2")));
                                objSQL.AddField("City", objReader.GetString(objReader.GetOrdinal("City")));
                                objSQL.AddField("State", objReader.GetString(objReader.GetOrdinal("State")));
                                objSQL.AddField("Zip", objReader.GetString(objReader.GetOrdinal("Zip")));
                                objSQL.AddField("Country", objReader.GetString(objReader.GetOrdinal("Country")));
                                objSQL.AddField("Contact", objReader.GetString(objReader.GetOrdinal("Contact")));
                                objSQL.AddField("Phone", objReader.GetString(objReader.GetOrdinal("Phone")));
                                objSQL.AddField("Fax", objReader.GetString(objReader.GetOrdinal("Fax")));
                                objSQL.AddField("Email", objReader.GetString(objReader.GetOrdinal("Email")));
                                objSQL.AddWhere(IDField, ID);
                                if (blnRowExists == false)
                                {
                                    objSQL.SQLType = clsSQLStatement.eStatementType.Insert;
                                    objSQL.AddField(IDField, ID);
                                }

                                strSQL = objSQL.GenerateSQL();
                                using (OleDbCommand JetCommand = new OleDbCommand(strSQL, JetConnection))
                                {
                                    int AffectedRows = JetCommand.ExecuteNonQuery();
                                    // Each write must affect exactly one row; any other count
                                    // stops the merge as a failure.
                                    if (AffectedRows != 1)
                                    {
                                        SyncFailed("MergeSyncAuthWithMDB - " + TableName + " - ID " + ID + ", " + AffectedRows.ToString() + " rows updated - expecting 1 (update from SQLite)");
                                        goto LOAD_EXIT;
                                    }
                                }
                            }
                        }
                    }
                    JetConnection.Close();
                }
                blnSuccess = true;
            }
            catch (Exception ex)
            {
                Unhandled(ex, "MergeSyncAuthWithMDB - " + strSQL);
            }
            finally
            {
                // Runs on success, on exception and on the goto exits from inside the try, so the
                // SQLite connection is closed on every path.
                clsDBSQLite.DBClose(DBConnection);
                DBConnection = null;
            }
            LOAD_EXIT:;
            return blnSuccess;
        }

        /// <summary>
        /// Merges the UseLocation table in both directions, keyed by a text ID. Pass one writes
        /// each downloaded row into Jet and marks it as owned by setting the row-owner field to 1.
        /// Pass two finds rows in Jet still marked as owned that are absent from the download and
        /// clears their owner flag, rather than deleting them.
        /// </summary>
        public bool MergeUseLocationWithMDB(string TableName, string LocalDBFileName)
        {
            bool blnSuccess = false;
            SQLiteConnection DBConnection = new SQLiteConnection();
            clsSQLStatement objSQL;
            string strSQL = "";
            string strError = "";
            string IDField = "UseLocationID";
            string RowOwnerField = "UseLocationRowOwner";
            int Counter = 0;
            try
            {
                if (clsDBSQLite.OpenDB(LocalDBFileName, TableName, ref DBConnection, out strError) == false)
                {
                    SyncFailed("MergeUseLocationWithMDB - " + TableName + " - Open SQLite DB - " + strError);
                    goto LOAD_EXIT;
                }

                using (OleDbConnection JetConnection = new OleDbConnection(clsObjects.MainConnectionString))
                {
                    JetConnection.Open();

                    // merge SQLite into Jet

                    strSQL = "Select * from " + TableName;
                    using (SQLiteCommand objCommand = new SQLiteCommand(strSQL, DBConnection))
                    {
                        using (SQLiteDataReader objReader = objCommand.ExecuteReader())
                        {
                            while (objReader.Read())
                            {
                                Counter++;
                                if (Counter % 50 == 0) clsDisplay.SetSyncStatus("", "", "Merge " + Counter.ToString("#,0") + " rows", "");
                                Application.DoEvents();
                                // The ID is read as text, so an empty string marks a missing ID; a
                                // NULL would make GetString throw instead.
                                string ID = objReader.GetString(objReader.GetOrdinal(IDField));
                                if (string.IsNullOrEmpty(ID))
                                {
                                    SyncFailed("MergeUseLocationWithMDB - " + TableName + " - ID is blank in SQLite");
                                    goto LOAD_EXIT;
                                }

                                bool blnRowExists = false;

                                objSQL = new clsSQLStatement(TableName, clsSQLStatement.eStatementType.Select, clsSQLStatement.eDBType.JET);
                                objSQL.AddField(IDField);
                                objSQL.AddWhere(IDField, ID);
                                strSQL = objSQL.GenerateSQL();
                                using (OleDbCommand Command = new OleDbCommand(strSQL, JetConnection))
                                {
                                    using (OleDbDataReader Reader = Command.ExecuteReader())
                                    {
                                        blnRowExists = Reader.HasRows;
                                    }
                                }

                                objSQL = new clsSQLStatement(TableName, clsSQLStatement.eStatementType.Update, clsSQLStatement.eDBType.JET);
                                objSQL.AddField("UseLocationName", objReader.GetString(objReader.GetOrdinal("UseLocationName")));
                                // DateUpdated is stored in SQLite as ticks and converted back to a
                                // DateTime for Jet.
                                objSQL.AddField("DateUpdated", clsCommon.TicksToDate(objReader.GetInt64(objReader.GetOrdinal("DateUpdated"))));
                                objSQL.AddField("UseLocationComment", objReader.GetString(objReader.GetOrdinal("UseLocationComment")));
                                // Every row that arrives in the download is marked as owned,
                                // whatever its earlier owner value in Jet.
                                objSQL.AddField(RowOwnerField, 1L);
                                objSQL.AddWhere(IDField, ID);
                                if (blnRowExists == false)
                                {
                                    objSQL.SQLType = clsSQLStatement.eStatementType.Insert;
                                    objSQL.AddField(IDField, ID);
                                }

                                strSQL = objSQL.GenerateSQL();
                                using (OleDbCommand JetCommand = new OleDbCommand(strSQL, JetConnection))
                                {
                                    int AffectedRows = JetCommand.ExecuteNonQuery();
                                    if (AffectedRows != 1)
                                    {
                                        SyncFailed("MergeUseLocationWithMDB - " + TableName + " - ID " + ID + ", " + AffectedRows.ToString() + " rows updated - expecting 1 (update from SQLite)");
                                        goto LOAD_EXIT;
                                    }
                                }
                            }
                        }
                    }

                    // merge Jet into SQLite

                    Counter = 0;
                    // Pass two depends on pass one having run: after it, the owned rows in Jet are
                    // every row from the download plus any owned rows left from earlier runs. For
                    // example, if Jet has owned rows A and B and the download holds only A, B ends
                    // this pass with owner 0.
                    objSQL = new clsSQLStatement(TableName, clsSQLStatement.eStatementType.Select, clsSQLStatement.eDBType.JET);
                    objSQL.AddField(IDField);
                    objSQL.AddWhere(RowOwnerField, 1L);
                    strSQL = objSQL.GenerateSQL();
                    using (OleDbCommand JetCommand = new OleDbCommand(strSQL, JetConnection))
                    {
                        using (OleDbDataReader JetReader = JetCommand.ExecuteReader())
                        {
                            while (JetReader.Read())
                            {
                                Counter++;
                                if (Counter % 50 == 0) clsDisplay.SetSyncStatus("", "", "Review " + Counter.ToString("#,0") + " rows", "");
                                Application.DoEvents();
                                string ID = JetReader.GetString(JetReader.GetOrdinal(IDField));
                                if (string.IsNullOrEmpty(ID))
                                {
                                    SyncFailed("MergeUseLocationWithMDB - " + TableName + " - ID is blank in Jet");
                                    goto LOAD_EXIT;
                                }

                                bool blnRowExists = false;

                                // No column is added to this select, and only HasRows is read, to
                                // test whether the Jet row's ID is present in the downloaded
                                // table.
                                clsSQLStatement sqlSQL = new clsSQLStatement(TableName, clsSQLStatement.eStatementType.Select, clsSQLStatement.eDBType.SQLite);
                                sqlSQL.AddWhere(IDField, ID);
                                strSQL = sqlSQL.GenerateSQL();
                                using (SQLiteCommand Command = new SQLiteCommand(strSQL, DBConnection))
                                {
                                    using (SQLiteDataReader Reader = Command.ExecuteReader())
                                    {
                                        blnRowExists = Reader.HasRows;
                                    }
                                }

                                if (blnRowExists == false)
                                {
                                    // A released row gets a fresh DateUpdated, the local current
                                    // time, along with the owner flag set to 0. Exactly one row
                                    // must change.
                                    objSQL = new clsSQLStatement(TableName, clsSQLStatement.eStatementType.Update, clsSQLStatement.eDBType.JET);
                                    objSQL.AddWhere(IDField, ID);
                                    objSQL.AddField(RowOwnerField, 0L);
                                    objSQL.AddField("DateUpdated", DateTime.Now);
                                    strSQL = objSQL.GenerateSQL();
                                    using (OleDbCommand UpdateCommand = new OleDbCommand(strSQL, JetConnection))
                                    {
                                        int AffectedRows = UpdateCommand.ExecuteNonQuery();
                                        if (AffectedRows != 1)
                                        {
                                            SyncFailed("MergeUseLocationWithMDB - " + TableName + " - ID " + ID + ", " + AffectedRows.ToString() + " rows updated - expecting 1 (owner change)");
                                            goto LOAD_EXIT;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    JetConnection.Close();
                }
                blnSuccess = true;
            }
            catch (Exception ex)
            {
                // The catch closes the SQLite connection before reporting, and the finally closes
                // it again on every path, including the goto exits from inside the try.
                clsDBSQLite.DBClose(DBConnection);
                Unhandled(ex, "MergeUseLocationWithMDB - " + strSQL);
            }
            finally
            {
                DBConnection.Close();
                DBConnection = null;
            }
            LOAD_EXIT:;
            return blnSuccess;
        }

    }
}
