using System;
using System.IO;
using SharedTypes;

namespace BackgroundProcessor
{
    public partial class clsDataSync
    {

        public bool UploadTable(clsStringCode ServerCode)
        {
            // Data Packets
            // ---------------
            // # ServerCode   - StringCode parameters from the server

            string LocalPath;
            // the full file path
            // 'Folder' + 'FileName'

            string LocalPath2 = "";
            // the full file path when the file is to be pre-processed
            // 'Folder' + 'TempPath'

            string RemotePath;
            // the remote file's full path - where the file goes on the remote machine
            // 'RemoteFolder' + 'FileName'

            string MDBTempFilePath = "";
            // temporary MDB file path on the client machine for table uploads in the event that
            // the database needs to pre-processed (e.g. selective deletion)


            bool R = false;
            // Result - Function returns true if the request was successful
            int RowCount = 0;
            int SelectRowCount = 0;

            System.Data.SQLite.SQLiteConnection conn = null;

            string reason = "";

            string TableName = ServerCode.GetString("TableName");
            string TableDefName = ServerCode.GetString("TableDefName");
            // tables are grouped by TableDefName so multiple databases can be defined for tables of the same data structure

            Activity();

            if (clsDisplay.UserAbort)
            {
                reason = "Before Table Upload";
                UserAborted(reason);
                goto CloseBye;
            }


            clsDisplay.SetSyncStatus("", "Checking " + TableDefName, "-", "-");
            Activity();


            if (String.IsNullOrEmpty(TableDefName))
            {
                reason = "UploadTable - blank TableDefName";
                goto CloseBye;
            }

            if (String.IsNullOrEmpty(TableName))
            {
                reason = "UploadTable - blank TableName";
                goto CloseBye;
            }


            // Check for optional server parameters
            string SelectSQL = ServerCode.GetString("SelectSQL");
            bool IgnoreMissing = ServerCode.GetBoolean("IgnoreMissing");
            // ignore missing file error
            int ChunkSize = ServerCode.GetInt("ChunkSize");
            ChunkSize = Math.Max(ChunkSize, 1024);
            // minimum 1K chunk sizes

            // Create Local Path
            string PathData = clsObjects.AppPath + "Data\\";
            string TableFileName = TableName + ".db";
            LocalPath = PathData + TableFileName; // Path / FileName;
                                                  // should always be "Data\" (for the moment)

            // default to the actual database
            LocalPath2 = LocalPath;


            // Export the data table from the MDB to an SQLite database
            if (!ExportFromMDBToSQLite(TableName, LocalPath))
            {
                SyncFailed("UploadTable - Unable to export data from the MDB file");
                goto CloseBye;
            }


            ServerCode = new clsStringCode("", DataSyncServerEncryptKey);
            // outgoing
            clsStringCode Results = new clsStringCode("", DataSyncServerEncryptKey);
            // return

            ServerCode.AddField("Command", "SETUPUPLOADTABLE");
            ServerCode.AddField("TableDefName", TableDefName);
            ServerCode.AddField("TableName", TableName);





            // Check if the local database file exists...

            if (!clsCommon.FileExists(LocalPath))
            {
                if (IgnoreMissing)
                {
                    LogExt("UploadTable - DB file does not exist - " + LocalPath);
                    // we just skip and tell the server that there is no file...
                }
                else
                {
                    SyncFailed("UploadTable - missing local file - " + LocalPath);
                    // pretty much a fatal error
                    goto CloseBye;
                }
            }
            else
            {
                ServerCode.AddField("Exist", true);


                // Check if the table in the database exists and count the local rows

                if (!clsDBSQLite.OpenDB(LocalPath, TableName, ref conn, out reason))
                {
                    SyncFailed("UploadTable - Unable to open DB file");
                    goto CloseBye;
                }


                if (!clsDBSQLite.TableExist(conn, TableName))
                {
                    SyncFailed("UploadTable - Table does not exist in DB file - DB will be deleted");
                    clsDBSQLite.DBClose(conn);

                    // Delete now useless database?
                    clsCommon.DeleteFile(LocalPath);

                    goto CloseBye;
                }


                RowCount = clsDBSQLite.RowCount(conn, TableName, "");
                SelectRowCount = RowCount;
                ServerCode.AddField("RowCount", RowCount);

                if (!string.IsNullOrEmpty(SelectSQL))
                {
                    SelectRowCount = clsDBSQLite.RowCount(conn, TableName, SelectSQL);
                    ServerCode.AddField("SelectRowCount", SelectRowCount);
                }
                else
                {
                    // download all rows...
                    ServerCode.AddField("SelectRowCount", RowCount);
                }

                clsDBSQLite.DBClose(conn);

                // Include the local DB file's length
                int localDBFileLength = clsCommon.GetFileLength(LocalPath);
                ServerCode.AddField("DBFileSize", localDBFileLength);
            }



            Activity();

            if (clsDisplay.UserAbort)
            {
                reason = "Before Table Upload";
                UserAborted(reason);
                goto CloseBye;
            }





            // Send the Server Command and check if successfull  (sets the server up to receive the table - if required...)

            R = SendServerCommand(ServerCode, out Results);
            if (!R)
            {
                if (string.IsNullOrEmpty(reason))
                    reason = Results.GetString("Msg");
                goto CloseBye;
            }

            if (Results.GetBoolean("SkipTable"))
            {
                LogAdd("Table does not need to be uploaded - skipped " + TableName);
                clsDisplay.SetSyncStatus("", "-", "-", "-");
                Activity();
                R = true;
                goto PostActions;
            }



            string PreDeleteSQL = Results.GetString("PreDeleteSQL");
            if (!string.IsNullOrEmpty(PreDeleteSQL))
            {
                // Client requested that the table be pre-processed before being uploaded
                // -----------------------------------------------------------------------
                // Specifically, rows are deleted.  Used for transaction tables in which a whole date range 
                // existing on the remote exe needs to be deleted before the new table can be uploaded



                // Perform pre-processing on a temporary version of the MDB file so that the original is not damaged...

                LogAdd("Pre-Processing Table to delete : " + PreDeleteSQL);
                clsDisplay.SetSyncStatus("", "", "Pre-Processing Table...", "-");
                Activity();

                string MDBTempFileName = clsObjects.TempPath + TableFileName;
                MDBTempFilePath = MDBTempFileName;


                if (!clsCommon.CopyFile(LocalPath, MDBTempFilePath))
                {
                    LogAdd("UploadTable - Pre-Process - Unable to copy file to " + MDBTempFilePath);
                    // will default to the actual datababase
                }
                else if (!clsDBSQLite.OpenDB(MDBTempFilePath, TableName, ref conn, out reason))
                {
                    LogAdd("UploadTable - Pre-Process - Can't open local database - " + reason);
                    // will default to the actual datababase
                }
                else
                {
                    string sqlerror1 = "";
                    string sql = "DELETE FROM " + TableName + " WHERE " + PreDeleteSQL;

                    if (!clsDBSQLite.ExecuteNonQueryNoErrorLog(conn, sql, out RowCount, out sqlerror1))
                    {
                        LogAdd("UploadTable - Pre-Process - SQL deletion failed - " + sqlerror1 + " - " + sql);
                        clsDBSQLite.DBClose(conn);
                        // will default to the actual datababase
                    }
                    else if (!clsDBSQLite.DBVacume(conn))
                    {
                        LogAdd("UploadTable - Pre-Process - vacume failed");
                        clsDBSQLite.DBClose(conn);
                        // will default to the actual datababase
                    }
                    else if (!clsDBSQLite.DBClose(conn))
                    {
                        LogAdd("UploadTable - Pre-Process - unable to close database");
                        // will default to the actual datababase - not sure we can do anything about this...
                    }
                    else
                        LocalPath2 = MDBTempFilePath;
                    // success - LocalPath2 can now be used for file upload

                }
            }


            clsDisplay.SetSyncStatus("", "", "Sending...", "-");
            Activity();


            // RemoteFolder and RemoteFileName : returned by server (can  be different to local - overrides local folder/filename info on rename)
            string ServerFolder = Results.GetString("ServerFolder");
            if (string.IsNullOrEmpty(ServerFolder))
            {
                reason = "UploadTable - blank server folder";
                goto CloseBye;
            }

            RemotePath = ServerFolder + TableFileName;



            Activity();

            if (clsDisplay.UserAbort)
            {
                reason = "Before Table Upload";
                UserAborted(reason);
                goto CloseBye;
            }

            clsDisplay.SetSyncStatus("", "Uploading - " + TableFileName, "-", "-");
            Activity();



            // Upload the Table Datafile


            if (!UploadFileComp(LocalPath2, RemotePath, ChunkSize))
                goto CloseBye;





            // Notify the server that the upload has completed...

            ServerCode = new clsStringCode("", DataSyncServerEncryptKey);
            Results = new clsStringCode("", DataSyncServerEncryptKey);
            ServerCode.AddField("Command", "UPLOADTABLEREADY");
            ServerCode.AddField("TableDefName", TableDefName);
            ServerCode.AddField("TableName", TableName);
            ServerCode.AddField("ServerFile", RemotePath);

            R = SendServerCommand(ServerCode, out Results);
            if (!R)
            {
                if (string.IsNullOrEmpty(reason))
                    reason = Results.GetString("Msg");
                goto CloseBye;
            }
            LogAdd("Table uploaded successfully");

            // mark data as uploaded in the MDB file
            if (!MarkMDBDataAsUploaded(TableName, LocalPath))
            {
                SyncFailed("UploadTable - Unable to mark data as uploaded in the MDB file");
                goto CloseBye;
            }

            Note("      Rows Uploaded: " + SelectRowCount.ToString("#,0"));



        PostActions:;

            // Table uploaded OK - but there may be post-actions to take as instructed by the server - e.g. delete or update records in the local database...
            // ------------------------------------------------------------------------------------------------------------------------------------------------

            string UpdateSQL = Results.GetString("UpdateSQL");
            string DeleteSQL = Results.GetString("DeleteSQL");
            bool DeleteZeroRowDB = Results.GetBoolean("DeleteZeroRowDB");
            bool DeleteDB = Results.GetBoolean("DeleteDB");
            bool VacumeDB = Results.GetBoolean("VacumeDB");



            if (!DeleteDB)
            {
                if (!string.IsNullOrEmpty(UpdateSQL))
                {
                    if (!clsDBSQLite.OpenDB(LocalPath, TableName, ref conn, out reason))
                    {
                        SyncFailed("UploadTable - Unable to open client DB file after upload - Update");
                        goto CloseBye;
                    }

                    if (!clsDBSQLite.ExecuteNonQuery(conn, UpdateSQL, out RowCount))
                    {
                        SyncFailed("UploadTable - SQL update failed");
                        goto CloseBye;
                    }

                    LogDebug("Rows Updated: " + RowCount);
                    RowCount = clsDBSQLite.RowCount(conn, TableName, "");
                    clsDBSQLite.DBClose(conn);
                }

                if (!string.IsNullOrEmpty(DeleteSQL))
                {
                    if (!clsDBSQLite.OpenDB(LocalPath, TableName, ref conn, out reason))
                    {
                        SyncFailed("UploadTable - Unable to open client DB file after upload - Delete");
                        goto CloseBye;
                    }

                    if (!clsDBSQLite.ExecuteNonQuery(conn, DeleteSQL, out RowCount))
                    {
                        SyncFailed("UploadTable - SQL delete failed");
                        goto CloseBye;
                    }

                    LogDebug("Rows Deleted: " + RowCount);

                    RowCount = clsDBSQLite.RowCount(conn, TableName, "");
                    clsDBSQLite.DBClose(conn);
                }

                if (VacumeDB)
                {
                    if (!clsDBSQLite.OpenDB(LocalPath, TableName, ref conn, out reason))
                    {
                        SyncFailed("UploadTable - Unable to open client DB file after upload - Vacume");
                        goto CloseBye;
                    }

                    if (!clsDBSQLite.DBVacume(conn))
                    {
                        SyncFailed("UploadTable - Unable to vacume DB");
                        goto CloseBye;
                    }

                    LogAdd("Database vacumed");
                    clsDBSQLite.DBClose(conn);
                }
            }

            if (DeleteZeroRowDB & RowCount < 1)
            {
                // The uploaded DB is now empty - it is safe to delete it - if the flag has been set
                LogAdd("UploadTable - Uploaded DB now has 0 rows and will be deleted");
                DeleteDB = true;
            }

            if (DeleteDB)
            {
                clsDisplay.SetSyncStatus("", "Deleting - " + TableName, "-", "-");
                Activity();

                // Delete now useless database...
                clsDBSQLite.DBClose(conn);
                if (!clsCommon.DeleteFile(LocalPath))
                {
                    SyncFailed("UploadTable - Unable to delete DB file - " + LocalPath);
                    goto CloseBye;
                }

                LogAdd("Deleted uploaded file: " + TableName);
            }





            clsDisplay.SetSyncStatus("", "-", "-", "-");

            R = true;
            // everything ends well...


        CloseBye:;
            clsDBSQLite.DBClose(conn);

            // delete temp file if required...
            if (!String.IsNullOrEmpty(MDBTempFilePath))
            {
                clsCommon.DeleteFile(MDBTempFilePath);
            }


            if (R)
                InformServerUploadOK(TableName, TableDefName, "");
            else
                InformServerUploadFailed(TableName, TableDefName, reason);


            clsDisplay.SetSyncStatus("", "-", "-", "-");
            Activity();

            return R;
        }





        public void InformServerUploadFailed(string TableName, string TableDefName, string msg)
        {
            // notify the server that the file upload failed...
            clsStringCode ServerCode = new clsStringCode("", DataSyncServerEncryptKey);
            clsStringCode Results = new clsStringCode("", DataSyncServerEncryptKey);
            bool R = false;

            ServerCode.Clear();
            ServerCode.AddField("Command", "UPLOADTABLEFAIL");
            ServerCode.AddField("TableName", TableName);
            ServerCode.AddField("TableDefName", TableDefName);
            ServerCode.AddField("Msg", msg);

            R = SendServerCommand(ServerCode, out Results);
        }



        public void InformServerUploadOK(string TableName, string TableDefName, string msg)
        {
            // notify the server that the file upload successful...
            clsStringCode ServerCode = new clsStringCode("", DataSyncServerEncryptKey);
            clsStringCode Results = new clsStringCode("", DataSyncServerEncryptKey);
            bool R = false;

            ServerCode.Clear();
            ServerCode.AddField("Command", "UPLOADTABLEOK");
            ServerCode.AddField("TableName", TableName);
            ServerCode.AddField("TableDefName", TableDefName);
            ServerCode.AddField("Msg", msg);

            R = SendServerCommand(ServerCode, out Results);
        }





        public bool DownloadFile(string ServerFilename, string LocalFileName, int ChunkSize, int ServerFileSize, DateTime ServerFileDate)
        {
            // Download an individual file from the server
            // -------------------------------------------



            bool R = false;
            byte[] ChunkBytes = null;

            clsStringCode tmpCode = new clsStringCode("", "");
            tmpCode.AddField("NodeID", DataSyncNodeID);
            string EncryptServerCode = tmpCode.Encode();

            LogExt("Downloading " + ServerFilename + " to " + LocalFileName + " - Bytes: " + ServerFileSize.ToString("#,0"));

            Activity();

            if (ServerFileSize < 1)
            {
                SyncFailed("clsDataSync - DownloadFile - Invalid file size - " + ServerFilename);
                goto CloseBye;
            }

            if (!clsCommon.DeleteFile(LocalFileName))
            {
                SyncFailed("clsDataSync - DownloadFile - Unable to delete local file before download - file may be in use - " + LocalFileName);
                goto CloseBye;
            }


            if (ChunkSize < 1)
                ChunkSize = 4096;
            // default chunk size for a file download

            try
            {
                int FileBytes = ServerFileSize;
                int Position = 0;
                int Request;
                bool Failed = false;
                string InfoCode = "";

                using (FileStream FileWriter = new FileStream(LocalFileName, FileMode.Create, FileAccess.Write))
                {

                    while (FileBytes > 0)
                    {

                        // Request the next file chunk from the client
                        // Request the smaller of the remaining file size and the chunk size...
                        Request = Math.Min(ChunkSize, FileBytes);

                        ChunkBytes = serviceClient.GetFileChunk(EncryptServerCode, ServerFilename, Position, Request, out Failed, out InfoCode);


                        clsStringCode tmpCode2 = new clsStringCode(InfoCode, "");

                        if (Failed)
                        {
                            SyncFailed(tmpCode2.GetString("Msg"));
                            goto CloseBye;
                        }


                        // Write file data to disk

                        FileWriter.Write(ChunkBytes, 0, ChunkBytes.Length);

                        Position = Position + Request;
                        FileBytes = FileBytes - Request;



                        // Progress update
                        clsDisplay.SetSyncStatus("", "", "", Position.ToString("#,0") + " of " + ServerFileSize.ToString("#,0") + " bytes");
                        Activity();


                        if (clsDisplay.UserAbort)
                        {
                            UserAborted("User Aborted - During File Download - " + LocalFileName);
                            goto CloseBye;
                        }

                    }



                }




                if (!clsCommon.FileExists(LocalFileName))
                {
                    SyncFailed("clsDataSync - DownloadFile - File download completed - but local file does not exist - " + LocalFileName);
                    goto CloseBye;
                }


                // Force the local file dates to match the remote file...
                clsCommon.SetFileWriteDate(LocalFileName, ServerFileDate);


                R = true;
            }
            catch (Exception ex)
            {
                Unhandled(ex, "clsDataSync - DownloadFile - " + LocalFileName);
            }


        CloseBye:;
            clsDisplay.SetSyncStatus("", "", "", "-");
            Activity();

            if (!R)
            {
                clsCommon.DeleteFile(LocalFileName);
            }

            return R;
        }




        public bool DownloadFileComp(string ServerFilename, string LocalFileName, int ChunkSize, int ServerFileSize, DateTime ServerFileDate)
        {
            // Download an individual compressed file from the server
            // ------------------------------------------------------



            bool R = false;
            byte[] BytesComp = null;

            clsStringCode tmpCode = new clsStringCode("", "");
            tmpCode.AddField("NodeID", DataSyncNodeID);
            string EncryptServerCode = tmpCode.Encode();

            LogExt("Downloading (comp) " + ServerFilename + " to " + LocalFileName + " - Bytes: " + ServerFileSize.ToString("#,0"));

            Activity();

            if (ServerFileSize < 1)
            {
                SyncFailed("clsDataSync - DownloadFileComp - Invalid file size - " + ServerFilename);
                goto CloseBye;
            }

            if (!clsCommon.DeleteFile(LocalFileName))
            {
                SyncFailed("clsDataSync - DownloadFileComp - Unable to delete local file before download - file may be in use - " + LocalFileName);
                goto CloseBye;
            }


            if (ChunkSize < 1)
                ChunkSize = 4096;
            // default chunk size for a file download

            try
            {
                int FileBytes = ServerFileSize;
                int Position = 0;
                int Request;
                bool Failed = false;
                string InfoCode = "";

                using (FileStream FileWriter = new FileStream(LocalFileName, FileMode.Create, FileAccess.Write))
                {

                    while (FileBytes > 0)
                    {

                        // Request the next file chunk from the client
                        // Request the smaller of the remaining file size and the chunk size...
                        Request = Math.Min(ChunkSize, FileBytes);

                        BytesComp = serviceClient.GetFileChunkComp(EncryptServerCode, ServerFilename, Position, Request, out Failed, out InfoCode);


                        clsStringCode tmpCode2 = new clsStringCode(InfoCode, "");

                        if (Failed)
                        {
                            SyncFailed(tmpCode2.GetString("Msg"));
                            goto CloseBye;
                        }


                        // Write file data to disk
                        // no file encryption during transit

                        var BytesUncomp = Xceed.Compression.QuickCompression.Decompress(BytesComp);
                        BytesComp = null;

                        FileWriter.Write(BytesUncomp, 0, BytesUncomp.Length);
                        BytesUncomp = null;

                        Position = Position + Request;
                        FileBytes = FileBytes - Request;


                        // Progress update
                        clsDisplay.SetSyncStatus("", "", "", Position.ToString("#,0") + " of " + ServerFileSize.ToString("#,0") + " bytes");
                        Activity();


                        if (clsDisplay.UserAbort)
                        {
                            UserAborted("User Aborted - During File Download - " + LocalFileName);
                            goto CloseBye;
                        }

                    }



                }




                if (!clsCommon.FileExists(LocalFileName))
                {
                    SyncFailed("clsDataSync - DownloadFileComp - File download completed - but local file does not exist - " + LocalFileName);
                    goto CloseBye;
                }


                // Force the local file dates to match the remote file...
                clsCommon.SetFileWriteDate(LocalFileName, ServerFileDate);


                R = true;
            }
            catch (Exception ex)
            {
                Unhandled(ex, "clsDataSync - DownloadFileComp - " + LocalFileName);
            }


        CloseBye:;
            clsDisplay.SetSyncStatus("", "", "", "-");
            Activity();

            if (!R)
            {
                clsCommon.DeleteFile(LocalFileName);
            }

            return R;
        }



        public bool UploadFile(string LocalFileName, string ServerFilename, int ChunkSize)
        {
            // Upload an individual file to the server
            // ---------------------------------------



            bool R = false;
            int LocalFileLength = 0;
            string InfoCode = "";

            LogExt("Uploading " + LocalFileName + " to " + ServerFilename);

            if (!clsCommon.FileExists(LocalFileName))
            {
                SyncFailed("clsDataSync - UploadFile - Local file does not exist - " + LocalFileName);
                goto CloseBye;
            }

            LocalFileLength = clsCommon.GetFileLength(LocalFileName);
            if (LocalFileLength < 1)
            {
                LogExt("  Empty file - upload aborted");
                R = true;
                goto CloseBye;
            }
            else
            {
                LogExt("  Local File Bytes: " + LocalFileLength.ToString("#,0"));
            }


            if (ChunkSize < 1)
                ChunkSize = 4096;
            // default chunk size for a file download

            clsStringCode tmpCode = new clsStringCode("", "");
            tmpCode.AddField("NodeID", DataSyncNodeID);
            string EncryptServerCode = tmpCode.Encode();




            try
            {
                int FileBytes = LocalFileLength;
                int Position = 0;
                int Request;
                bool Saved = false;
                byte[] ChunkBytes = new byte[] { };
                // transmit unencrypted and switch back to conventional security - encrypted bytes take too long...

                // Upload chunks of the file until all of it has been uploaded...

                using (FileStream FileReader = new FileStream(LocalFileName, FileMode.Open, FileAccess.Read))
                {

                    while (FileBytes > 0)
                    {

                        // Request the smaller of the remaining file size and the chunk size...
                        Request = Math.Min(ChunkSize, FileBytes);

                        // Prepare file data
                        ChunkBytes = new byte[Request];
                        FileReader.Position = Position;
                        FileReader.Read(ChunkBytes, 0, Request);

                        // no file encryption during transmission



                        // Send file chunk to the server...
                        Saved = serviceClient.SaveFileChunk(EncryptServerCode, ServerFilename, Position, ChunkBytes, out InfoCode);


                        clsStringCode tmpCode2 = new clsStringCode(InfoCode, "");

                        if (!Saved)
                        {
                            // the upload has failed...
                            SyncFailed(tmpCode2.GetString("Msg"));
                            goto CloseBye;
                        }

                        Position = Position + Request;
                        FileBytes = FileBytes - Request;


                        // Progress update
                        clsDisplay.SetSyncStatus("", "", "", Position.ToString("#,0") + " of " + LocalFileLength.ToString("#,0") + " bytes");
                        Activity();


                        // Allow user abort...
                        if (clsDisplay.UserAbort)
                        {
                            UserAborted("User Aborted - During File Upload - " + LocalFileName);
                            goto CloseBye;
                        }

                    }


                }

                R = true;
            }
            catch (Exception ex)
            {
                Unhandled(ex, "clsDataSync - UploadFile - " + LocalFileName);
            }

        CloseBye:;

            clsDisplay.SetSyncStatus("", "", "", "-");
            Activity();

            return R;
        }

        public bool UploadFileComp(string LocalFileName, string ServerFilename, int ChunkSize)
        {
            // Upload an individual file (compressed) to the server
            // -----------------------------------------------------



            bool R = false;
            int LocalFileLength = 0;
            string InfoCode = "";

            LogExt("Uploading (comp) " + LocalFileName + " to " + ServerFilename);

            if (!clsCommon.FileExists(LocalFileName))
            {
                SyncFailed("clsDataSync - UploadFileComp - Local file does not exist - " + LocalFileName);
                goto CloseBye;
            }

            LocalFileLength = clsCommon.GetFileLength(LocalFileName);
            if (LocalFileLength < 1)
            {
                LogExt("  Empty file - upload aborted");
                R = true;
                goto CloseBye;
            }
            else
            {
                LogExt("  Local File Bytes: " + LocalFileLength.ToString("#,0"));
            }


            if (ChunkSize < 1)
                ChunkSize = 4096;
            // default chunk size for a file download

            clsStringCode tmpCode = new clsStringCode("", "");
            tmpCode.AddField("NodeID", DataSyncNodeID);
            string EncryptServerCode = tmpCode.Encode();




            try
            {
                int FileBytes = LocalFileLength;
                int Position = 0;
                int Request;
                bool Saved = false;
                byte[] BytesUncomp = new byte[] { };



                // Upload chunks of the file until all of it has been uploaded...

                using (FileStream FileReader = new FileStream(LocalFileName, FileMode.Open, FileAccess.Read))
                {

                    while (FileBytes > 0)
                    {

                        // Request the smaller of the remaining file size and the chunk size...
                        Request = Math.Min(ChunkSize, FileBytes);

                        // Prepare file data
                        BytesUncomp = new byte[Request];
                        FileReader.Position = Position;
                        FileReader.Read(BytesUncomp, 0, Request);

                        // no file encryption during transit

                        var BytesComp = Xceed.Compression.QuickCompression.Compress(BytesUncomp);
                        BytesUncomp = null;



                        // Send file chunk to the server...
                        Saved = serviceClient.SaveFileChunkComp(EncryptServerCode, ServerFilename, Position, BytesComp, out InfoCode);


                        clsStringCode tmpCode2 = new clsStringCode(InfoCode, "");

                        if (!Saved)
                        {
                            // the upload has failed...
                            SyncFailed(tmpCode2.GetString("Msg"));
                            goto CloseBye;
                        }

                        Position = Position + Request;
                        FileBytes = FileBytes - Request;


                        // Progress update
                        clsDisplay.SetSyncStatus("", "", "", Position.ToString("#,0") + " of " + LocalFileLength.ToString("#,0") + " bytes");
                        Activity();


                        // Allow user abort...
                        if (clsDisplay.UserAbort)
                        {
                            UserAborted("User Aborted - During File Upload - " + LocalFileName);
                            goto CloseBye;
                        }

                    }


                }

                R = true;
            }
            catch (Exception ex)
            {
                Unhandled(ex, "clsDataSync - UploadFileComp");
            }

        CloseBye:;

            clsDisplay.SetSyncStatus("", "", "", "-");
            Activity();

            return R;
        }

        public bool DeleteFile(clsStringCode ServerCode)
        {
            // Delete an individual file
            // -------------------------


            string filename1 = "";
            bool R = false;



            string LocalFolder = ServerCode.GetString("LocalFolder");
            if (string.IsNullOrEmpty(LocalFolder))
            {
                SyncFailed("clsDataSync - DeleteFile - blank local folder");
                goto CloseBye;
            }

            string LocalFileName = ServerCode.GetString("LocalFileName");
            if (string.IsNullOrEmpty(LocalFileName))
            {
                SyncFailed("clsDataSync - DeleteFile - blank local file name");
                goto CloseBye;
            }

            Activity();

            // Check for optional server parameters
            bool IgnoreMissing = ServerCode.GetBoolean("IgnoreMissing");
            // ignore missing local file error
            bool IgnoreFail = ServerCode.GetBoolean("IgnoreFail");
            // some actions won't cause an error if they fail - but they'll still be logged



            filename1 = LocalFolder + LocalFileName;
            LogAdd("To Delete: " + filename1);

            // Ensure file exists...
            if (!clsCommon.FileExists(filename1))
            {
                if (!IgnoreMissing)
                {
                    SyncFailed("clsDataSync - DeleteFile - missing local file - " + filename1);
                    goto CloseBye;
                }
                else
                {
                    // just ignore the error...
                    R = true;
                    goto CloseBye;
                }
            }
            else
            {
                // Delete the file...
                string msg1 = "";
                if (clsCommon.DeleteFile(filename1, out msg1))
                {
                    LogAdd("Deleted - " + filename1);
                    R = true;
                }
                else
                {
                    if (IgnoreFail)
                    {
                        LogAdd("DeleteFile (ignored) - " + msg1 + " - " + filename1);
                        R = true;
                        // ignore error...
                    }
                    else
                    {
                        SyncFailed("clsDataSync - DeleteFile - " + msg1 + " - " + filename1);
                    }
                }
            }


        CloseBye:;

            Activity();

            return R;
        }

        public bool DeleteFolder(clsStringCode ServerCode)
        {
            // Delete an individual folder
            // -------------------------



            bool R = false;



            string LocalFolder = ServerCode.GetString("LocalFolder");
            if (string.IsNullOrEmpty(LocalFolder))
            {
                SyncFailed("clsDataSync - DeleteFolder - blank local folder");
                goto CloseBye;
            }

            Activity();

            // Check for optional server parameters
            bool IgnoreMissing = ServerCode.GetBoolean("IgnoreMissing");
            // ignore missing local folder error
            bool IgnoreFail = ServerCode.GetBoolean("IgnoreFail");
            // some actions won't cause an error if they fail - but they'll still be logged


            LogAdd("To Delete: " + LocalFolder);

            // Ensure folder exists...
            if (!clsCommon.FolderExists(LocalFolder))
            {
                if (!IgnoreMissing)
                {
                    SyncFailed("clsDataSync - DeleteFolder - missing folder - " + LocalFolder);
                    goto CloseBye;
                }
                else
                {
                    // just ignore the error...
                    R = true;
                    goto CloseBye;
                }
            }
            else
            {
                // Delete the folder...
                string msg1 = "";
                if (clsCommon.RemoveFolder(LocalFolder, out msg1))
                {
                    LogAdd("Deleted - " + LocalFolder);
                    R = true;
                }
                else
                {
                    if (IgnoreFail)
                    {
                        LogAdd("DeleteFolder (ignored) - " + msg1 + " - " + LocalFolder);
                        R = true;
                        // ignore error...
                    }
                    else
                    {
                        SyncFailed("clsDataSync - DeleteFolder - " + msg1 + " - " + LocalFolder);
                    }
                }
            }


        CloseBye:;

            Activity();

            return R;
        }

        public bool MakeFolder(clsStringCode ServerCode)
        {
            // Make an individual folder
            // --------------------------



            bool R = false;



            string LocalFolder = ServerCode.GetString("LocalFolder");
            if (string.IsNullOrEmpty(LocalFolder))
            {
                SyncFailed("clsDataSync - MakeFolder - blank local folder");
                goto CloseBye;
            }

            Activity();

            // Check for optional server parameters
            bool IgnoreFail = ServerCode.GetBoolean("IgnoreFail");
            // some actions won't cause an error if they fail - but they'll still be logged


            LogAdd("Make Folder: " + LocalFolder);

            // Ensure folder exists...
            if (clsCommon.FolderExists(LocalFolder))
            {
                R = true;
                goto CloseBye;
            }


            // Make the folder...
            string msg1 = "";
            if (clsCommon.MakeFolder(LocalFolder, out msg1))
            {
                LogAdd("Created folder - " + LocalFolder);
                R = true;
            }
            else
            {
                if (IgnoreFail)
                {
                    LogAdd("MakeFolder (ignored) - " + msg1 + " - " + LocalFolder);
                    R = true;
                    // ignore error...
                }
                else
                {
                    SyncFailed("clsDataSync - MakeFolder - " + msg1 + " - " + LocalFolder);
                }
            }


        CloseBye:;

            Activity();

            return R;
        }

        public bool CleanFolder(clsStringCode ServerCode)
        {
            // Deletes the contents of a folder...
            // -----------------------------------
            // 
            // Remove and re-create the folder...

            bool R = false;



            string LocalFolder = ServerCode.GetString("LocalFolder");
            if (string.IsNullOrEmpty(LocalFolder))
            {
                SyncFailed("clsDataSync - CleanFolder - blank local folder");
                goto CloseBye;
            }

            Activity();



            LogAdd("Clean Folder: " + LocalFolder);

            if (!DeleteFolder(ServerCode))
                goto CloseBye;

            if (!MakeFolder(ServerCode))
                goto CloseBye;


            // Everything done...
            R = true;




        CloseBye:;

            Activity();

            return R;
        }

        public bool MoveFile(clsStringCode ServerCode)
        {
            string sourcefile = "";
            string targetfile = "";
            bool R = false;



            string SourceFolder = ServerCode.GetString("SourceFolder");
            if (string.IsNullOrEmpty(SourceFolder))
            {
                SyncFailed("clsDataSync - MoveFile - blank source folder");
                goto CloseBye;
            }

            string SourceFileName = ServerCode.GetString("SourceFileName");
            if (string.IsNullOrEmpty(SourceFileName))
            {
                SyncFailed("clsDataSync - MoveFile - blank source file name");
                goto CloseBye;
            }

            string TargetFolder = ServerCode.GetString("TargetFolder");
            if (string.IsNullOrEmpty(TargetFolder))
            {
                SyncFailed("clsDataSync - MoveFile - blank target folder");
                goto CloseBye;
            }

            string TargetFileName = ServerCode.GetString("TargetFileName");
            if (string.IsNullOrEmpty(TargetFileName))
            {
                // the target filename defalts to the source file
                TargetFileName = SourceFileName;
            }



            Activity();

            // Check for optional server parameters
            bool IgnoreMissing = ServerCode.GetBoolean("IgnoreMissing");
            // ignore missing source folder / file error
            bool IgnoreFail = ServerCode.GetBoolean("IgnoreFail");
            // some actions won't cause an error if they fail - but they'll still be logged


            sourcefile = SourceFolder + SourceFileName;
            targetfile = TargetFolder + TargetFileName;

            LogAdd("Move: " + sourcefile + " to " + targetfile);

            // Ensure source exists...
            if (!clsCommon.FileExists(sourcefile))
            {
                if (!IgnoreMissing)
                {
                    SyncFailed("clsDataSync - MoveFile - missing source file - " + sourcefile);
                    goto CloseBye;
                }
                else
                {
                    // just ignore the error...
                    R = true;
                    goto CloseBye;
                }
            }
            else
            {
                // Move the file...

                string msg1 = "";

                // make the target folder if it does'nt already exist...
                if (!clsCommon.MakeFolder(TargetFolder, out msg1))
                {
                    if (IgnoreFail)
                    {
                        LogAdd("MoveFile (ignored) - " + msg1 + " - " + sourcefile + " to " + targetfile + " - " + msg1);
                        R = true;
                        // ignore error...
                    }
                    else
                    {
                        SyncFailed("clsDataSync - MoveFile - " + msg1 + " - " + sourcefile + " to " + targetfile + " - " + msg1);
                    }
                }
                else if (clsCommon.MoveFile(sourcefile, targetfile, out msg1))
                {
                    LogAdd("Moved - " + sourcefile + " to " + targetfile + " - " + msg1);
                    R = true;
                }
                else
                {
                    if (IgnoreFail)
                    {
                        LogAdd("MoveFile (ignored) - " + msg1 + " - " + sourcefile + " to " + targetfile + " - " + msg1);
                        R = true;
                        // ignore error...
                    }
                    else
                    {
                        SyncFailed("clsDataSync - MoveFile - " + msg1 + " - " + sourcefile + " to " + targetfile + " - " + msg1);
                    }
                }
            }


        CloseBye:;

            Activity();

            return R;
        }

        public bool MoveFolder(clsStringCode ServerCode)
        {
            // Move an individual folder
            // --------------------------



            bool R = false;



            string SourceFolder = ServerCode.GetString("SourceFolder");
            if (string.IsNullOrEmpty(SourceFolder))
            {
                SyncFailed("clsDataSync - MoveFolder - blank source folder");
                goto CloseBye;
            }

            string TargetFolder = ServerCode.GetString("TargetFolder");
            if (string.IsNullOrEmpty(TargetFolder))
            {
                SyncFailed("clsDataSync - MoveFolder - blank target folder");
                goto CloseBye;
            }


            Activity();

            // Check for optional server parameters
            bool IgnoreMissing = ServerCode.GetBoolean("IgnoreMissing");
            // ignore missing source folder/ file error
            bool IgnoreFail = ServerCode.GetBoolean("IgnoreFail");
            // some actions won't cause an error if they fail - but they'll still be logged


            LogAdd("Move: " + SourceFolder + " to " + TargetFolder);

            // Ensure source exists...
            if (!clsCommon.FolderExists(SourceFolder))
            {
                if (!IgnoreMissing)
                {
                    SyncFailed("clsDataSync - MoveFolder - missing source folder - " + SourceFolder);
                    goto CloseBye;
                }
                else
                {
                    // just ignore the error...
                    R = true;
                    goto CloseBye;
                }
            }
            else
            {
                // Move the folder...

                string msg1 = "";

                // Ensure target exist...
                if (!clsCommon.MakeFolder(TargetFolder, out msg1))
                {
                    if (IgnoreFail)
                    {
                        LogAdd("MoveFolder (ignored) - " + msg1 + " - " + SourceFolder + " to " + TargetFolder + " - " + msg1);
                        R = true;
                        // ignore error...
                    }
                    else
                    {
                        SyncFailed("clsDataSync - MoveFolder - " + msg1 + " - " + SourceFolder + " to " + TargetFolder + " - " + msg1);
                    }
                }
                else if (clsCommon.MoveFolder(SourceFolder, TargetFolder, out msg1))
                {
                    LogAdd("Moved - " + SourceFolder + " to " + TargetFolder);
                    R = true;
                }
                else
                {
                    if (IgnoreFail)
                    {
                        LogAdd("MoveFolder (ignored) - " + msg1 + " - " + SourceFolder + " to " + TargetFolder + " - " + msg1);
                        R = true;
                        // ignore error...
                    }
                    else
                    {
                        SyncFailed("clsDataSync - MoveFolder - " + msg1 + " - " + SourceFolder + " to " + TargetFolder + " - " + msg1);
                    }
                }
            }


        CloseBye:;

            Activity();

            return R;
        }

    }
}
