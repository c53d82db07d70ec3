using System;
using System.IO;
using System.Text;
using System.Data;
using System.Data.SQLite;
using Xceed.Compression;

namespace BackgroundProcessor
{
    public partial class clsDataSync
	{
//**********************************************************************************************
//'   CheckForFileUpdatesDB 
//**********************************************************************************************
public bool CheckForFileUpdatesDB(clsStringCode ServerCode)
{
	// This method is called after CheckForFileUpdates has determined the server has a different file list DB.
	// It syncs the server files based on the latest DB file
	//
	// The client sends a local file list (as a file list DB) to the server.
	// The server copies the clients file list DB to it's upload folder
	// The server then QUICKLY compares the client file list DB to the servers files
	//    building a new download file list DB to send back to the client.
	// The client downloads the file list DB and proceeds to download files and delete files no longer needed on the client.

	//   SECURITY CONSIDERATIONS
	//   This method provides for the download of any file on the server to a location on the client.
	//   The CheckForFileUpdates method of the SharedService contains these notes...
	//        Note that this method will not check the file names passed by the client
	//        for malicious code.Malicious code may provide for the use of pathing to
	//        a restricted folder and filenames that delete or overwrite the client or 
	//        server systems.That means it is up to the client code to ensure that these
	//        strings are used properly.Assumptions are made that this is a two sided
	//        code base where this contract and the client and server code owned by
	//        authorized developers.

	// ServerCode Contains... 
	//  ServerFolder - The folder to be synched (and all subfolders)
	//  LocalFolder - The local folder to sync to (we'll find out later
	//      that all folders have the same name)
	//   FileSpec - The file name and/or extensions to sync 
	//            -  * means all files and folders
	//            - A file spec with a *.extension (or similar) is processed.
	//            - Multiple file specs can be provided each seperate by a pipe symbol (e.g. "*.log|*.evt")
	//   DeleteClient - true if the entire client folder is to be emptied and updated with the server version
	//   DBUploadFolder - the folder on the server to copy the client DB file to if not this we can't do this
	//              The server folder must have write permission for the SERVICE_NETWORKFULL
	//   DBUploadFile - the filename to copy the client DB file to - we can't do this
    //   ChunkSize
    //
    //   [Client Details on DB download]
    //  DBDownloadFolder
    //  DBDownloadFile

    bool ok = false;

	// Get the ServerCode details
	string LocalFolder = ServerCode.GetString("LocalFolder");
	string FileSpec = ServerCode.GetString("FileSpec");
	string ServerFolder = ServerCode.GetString("ServerFolder");
	string DBUploadFolder = ServerCode.GetString("DBUploadFolder");
	string DBUploadFile = ServerCode.GetString("DBUploadFile");
	bool DeleteClient = ServerCode.GetBoolean("DeleteClient");

    string UploadFileSpec = "";

	clsTblFileList tblFileList = new clsTblFileList(clsObjects.TempPath, "");
	clsStringCode ClientCode = new clsStringCode("", DataSyncServerEncryptKey);
    clsStringCode ServerCodeReturned = new clsStringCode("", DataSyncServerEncryptKey);

    int FileCount = 0;

    // Check Methods Parameters
    if (string.IsNullOrEmpty(ServerFolder))
	{
        SyncFailed("clsDataSync - CheckForFileUpdatesDB - blank server folder");
		goto ExitFunction;
	}
	if (string.IsNullOrEmpty(LocalFolder))
	{
        SyncFailed("clsDataSync - CheckForFileUpdatesDB - blank local folder");
        goto ExitFunction;
	}
	if (string.IsNullOrEmpty(FileSpec))
	{
        SyncFailed("clsDataSync - CheckForFileUpdatesDB - blank FileSpec");
        goto ExitFunction;
	}
    if (string.IsNullOrEmpty(DBUploadFolder))
    {
        SyncFailed("clsDataSync - CheckForFileUpdatesDB - blank DB upload folder");
        goto ExitFunction;
    }
    if (string.IsNullOrEmpty(DBUploadFile))
    {
        SyncFailed("clsDataSync - CheckForFileUpdatesDB - blank DB upload file");
        goto ExitFunction;
    }


    int ChunkSize = ServerCode.GetInt32("ChunkSize");
    // Chunk sizes below 1024 are raised to 1024. For example, a missing value of 0 becomes 1024.
    ChunkSize = Math.Max(ChunkSize, 1024);

    // Indicate Activity
    Activity();

    if (DeleteClient)
    {
        LogAdd("Files on the client that are not on the server will be deleted - Folder: " + LocalFolder);
    }
    LogAdd("Checking for updated files (via DB) in: " + LocalFolder + " using server folder: " + ServerFolder);

    // Make local folder
    LogAdd("Making local folder: " + LocalFolder);
    clsCommon.MakeFolder(LocalFolder);

    // Create a file list from the local folder
    LogAdd("Filling file list");
	// The local list is built into a temporary file DB, which is uploaded and then deleted. The
	// same DBFile path is reused below for the server's returned list.
	if (!tblFileList.Fill(LocalFolder, FileSpec))
	{
        SyncFailed("clsDataSync - CheckForFileUpdatesDB - Unable to fill FileList DB");
		goto ExitFunction;
	}
    FileCount = tblFileList.GetFileCount();
    LogDebug("Local Files: " + FileCount);


    // Upload file list (DB file) to server
    UploadFileSpec = DBUploadFolder + DBUploadFile;
	if (!UploadFileComp(tblFileList.DBFile, UploadFileSpec, ChunkSize))
	{
        SyncFailed("Unable to upload FileList to server");
        goto ExitFunction;
	}
    // Not needed anymore
    tblFileList.DeleteDB();

    // Send Command to Server
    ClientCode.AddField("Command", "CheckForFileUpdatesDB");
    ClientCode.AddField("ServerFolder", ServerFolder);
    ClientCode.AddField("LocalFolder", LocalFolder);
    ClientCode.AddField("FileSpec", FileSpec);
    ClientCode.AddField("DBUploadFolder", DBUploadFolder);
	ClientCode.AddField("DBUploadFile", DBUploadFile);
	ClientCode.AddField("DeleteClient", DeleteClient);
    bool SendOK = SendServerCommand(ClientCode, out ServerCodeReturned);

    // Check server response message for error
    if (!SendOK)
    {
        SyncFailed(ServerCodeReturned.GetString("msg"));
        goto ExitFunction;
    }

    int FileUpdateCount = ServerCodeReturned.GetInt32("RowCount");
	// A zero count means the server found nothing to download or delete. The local file list DB
	// has already been removed.
	if (FileUpdateCount == 0)
	{
		// No files to update
		LogAdd("No files need to be downloaded");
		ok = true;
		goto ExitFunction;
	}

	// Files need updating
    LogAdd("Files to download from server: " + FileUpdateCount.ToString("#,0"));
          
	// Handle the download of the file list DB
    string DownloadFolder = ServerCodeReturned.GetString("DBDownloadFolder");
    if (string.IsNullOrEmpty(DownloadFolder))
    {
        SyncFailed("clsDataSync - CheckForFileUpdatesDB - blank DB download folder");
        goto ExitFunction;
    }
    string DownloadFile = ServerCodeReturned.GetString("DBDownloadFile");
    if (string.IsNullOrEmpty(DownloadFile))
    {
        SyncFailed("clsDataSync - CheckForFileUpdatesDB - blank DB download file");
        goto ExitFunction;
    }
    int DBFileSize = ServerCodeReturned.GetInt32("DBFileSize");
    DateTime DBFileDate = ServerCodeReturned.GetDateTime("DBFileDate");

    // DownloadFileComp is expected to report its own failure, so no SyncFailed call is made here.
    if (!DownloadFileComp(DownloadFolder + DownloadFile, tblFileList.DBFile, ChunkSize, DBFileSize, DBFileDate))
	{
		goto ExitFunction;
	}

	// Reset FileCount
	FileCount = 0;

    // Get ChunkSize (in case it's changed) and ensure it's not too small
    ChunkSize = ServerCodeReturned.GetInt32("ChunkSize");
    ChunkSize = Math.Max(ChunkSize, 1024);

    // Open Downloaded File List
    if (!tblFileList.OpenDB())
    {
        SyncFailed("clsDataSync - CheckForFileUpdatesDB - Unable to open FileList DB downloaded from server");
        goto ExitFunction;
    }

    // Process each file in the download file list
    try
    {
        using (SQLiteCommand cmd = tblFileList.SQLCon.CreateCommand())
        {
            URFileList r = new URFileList();
			clsSQLStatement SQLStmt = new clsSQLStatement(tblFileList.TableName, clsSQLStatement.eStatementType.Select);
			// Rows are processed in file name order. A failure stops processing at that row, and
			// earlier moves and deletes are not undone.
			SQLStmt.AddOrder("Filename");
			cmd.CommandText = SQLStmt.GenerateSQL();
            using (SQLiteDataReader rs = cmd.ExecuteReader())
            {
                while (rs.Read())
                {
                    // Read the row from the download DB
                    if (!tblFileList.DBToRec(rs, out r))
                    {
                        SyncFailed("clsDataSync - CheckForFileUpdatesDB - Unable to get FileList DB row");
                        goto ExitFunction;
                    }
                    // Every name from the downloaded list is appended to ServerFolder, TempPath
                    // and LocalFolder, so one name failing this check stops the whole sync before
                    // any later row is read.
                    if (!IsRelativeFileName(r.Filename))
                    {
                        SyncFailed("clsDataSync - CheckForFileUpdatesDB - Invalid file name " + r.Filename);
                        goto ExitFunction;
                    }
                    switch (r.Action)
                    {
                        case clsTblFileList.eAction.Download:
						// Process the file download
						string TempDownloadFile = clsObjects.TempPath + r.Filename;
                                
						// Show status
						clsDisplay.SetSyncStatus("", "", r.Filename, "");

						// Download the file to the clients temp folder
                        Activity();
                        // Each file goes to TempPath first and is moved into LocalFolder only
                        // after a complete download. An interrupted transfer never replaces the
                        // local copy.
                        if (!DownloadFileComp(ServerFolder + r.Filename, TempDownloadFile, ChunkSize, r.FileSize, r.WriteTimeStamp))
                        {
                            goto ExitFunction;
                        }

						// Set the downloaded file date
						clsCommon.SetFileWriteDate(TempDownloadFile, r.WriteTimeStamp);

						// Move the file to the clients local folder
						LogExt("Moving " + TempDownloadFile + " to " + LocalFolder + r.Filename);
                        Activity();
                        if (!clsCommon.MoveFile(TempDownloadFile, LocalFolder + r.Filename))
						{
                            SyncFailed("clsDataSync - CheckForFileUpdatesDB - Unable to move file " + r.Filename);
							goto ExitFunction;
						}

						// Count files
						FileCount++;
						break;

                        case clsTblFileList.eAction.Delete:
                        // Delete the file
						clsCommon.DeleteFile(LocalFolder + r.Filename);
						break;
                    }
                    Activity();
                }
                rs.Close();
                rs.Dispose();
            }
        }
    }
    catch (System.Exception e)
    {
        Unhandled(e, "clsDataSync - CheckForFileUpdatesDB");
        goto ExitFunction;
    }

    if (FileCount > 0) Note("      Files Processed: " + FileCount.ToString("#,0"));

    ok = true;
// Every exit path comes here, so the file list DB is always removed, even on failure.
ExitFunction:

    // Not needed anymore
    tblFileList.DeleteDB();

    // Indicate Activity
    Activity();

    return ok;
}

//**********************************************************************************************

public bool DownloadTable(clsStringCode ServerCode)
{
    // Data is downloaded from server to client in a SQLite .db in the data folder.
    // It needs to be merged into the access database before use.
    // ServerCode provides TableName, TableDefName and IsFullDownload

    bool ok = false;
    DateTime NewLastDownload = DateTime.MinValue;
    bool OkWithServer = false;
    clsStringCode SvrCode;

    string TableName = ServerCode.GetString("TableName");
    string TableDefName = ServerCode.GetString("TableDefName");
    bool IsFullDownload = ServerCode.GetBoolean("IsFullDownload");
    
    string DownloadTableFileName = "";
    SQLiteConnection TempCon = null;
    SQLiteTransaction DBTrans = null;
	int AffectedRows = 0;
    int UpdateCounter = 0;
    bool UsedTempDownloadFile = false;
    string TempFileSpec = "";
    string DestFileSpec = "";
    string ServerFileName = "";
	string msg = "";
    bool DoingDownload = false;

    // Parameter checks
    if (string.IsNullOrEmpty(TableName))
    {
        msg = "DownloadTable - TableName is blank";
        goto ExitFunction;
    }
    if (string.IsNullOrEmpty(TableDefName))
    {
        msg = "DownloadTable - TableDefName is blank";
        goto ExitFunction;
    }
    if (!IsRelativeFileName(TableName))
    {
        msg = "DownloadTable - TableName is not a valid file name";
        goto ExitFunction;
    }

    // Prepare file spec
    TempFileSpec = clsObjects.TempPath + TableName + ".db";
    DestFileSpec = clsObjects.DataFolder + TableName + ".db";

    // Indicate Activity
    msg = "";
    Activity();
    if (clsDisplay.UserAbort) 
    {
        msg = "Before Processing Table " + TableName;
        UserAborted(msg);
        goto ExitFunction;
    }

    clsDisplay.SetSyncStatus("", "Processing " + TableName, "", "");
    LogAdd("Processing " + TableName);

	// Indicate Activity
	Activity();
    if (clsDisplay.UserAbort) 
    {
        msg = "Before Processing " + TableName;
        UserAborted(msg);
        // This returns directly rather than jumping to ExitFunction, so the status is not reset
        // here.
        return false;
    }

    // Delete temp file (if required)
	if (!clsCommon.DeleteFile(TempFileSpec))
	{
		msg = "Unable to pre-delete file " + TempFileSpec;
        goto ExitFunction;
	}

	
    //*******************
    // Server Setup

    // Send "SetupDownloadTable" command to server (with local .db file size (if it exists)
    clsStringCode ClntCode = new clsStringCode("", DataSyncServerEncryptKey);
    ClntCode.AddField("Command", "SETUPDOWNLOADTABLE");
    ClntCode.AddField("TableName", TableName);
    ClntCode.AddField("TableDefName", TableDefName);
    // The local .db size is sent only if the file exists, so the server must handle the field
    // being absent.
    if (clsCommon.FileExists(DestFileSpec))
    {
        ClntCode.AddField("DBFileSize", clsCommon.GetFileLength(DestFileSpec));
    }

    // Need a Full sync on remote server demand - we skip download comparison in this case
    if (IsFullDownloadSync || IsFullDownload)
    {
        ClntCode.AddField("FullSync", true);
    }
    else
    {
        // See if client wants a full download - is so build client meta info
        if (!GetTableDetailsForDownload(ref ClntCode, TableName, out msg))
        {
            // Download not OK, so finished
            goto ExitFunction;
        }
    }

    // Send Setup Download Table Command
    OkWithServer = SendServerCommand(ClntCode, out SvrCode);
	if (!OkWithServer)
    {
        if (string.IsNullOrEmpty(msg)) msg = SvrCode.GetString("Msg");
		// This returns directly and skips the cleanup and the "Done processing" log. Nothing has
		// been opened or downloaded yet at this point.
		return false;
	}
    // Indicate Activity
	Activity();
    if (clsDisplay.UserAbort) 
    {
        msg = "Before Comparing Tables " + TableName;
        UserAborted(msg);
        goto ExitFunction;
    }

    //*******************
    // Table Download

    // Check for full download 
    bool LocFullDownload = SvrCode.GetBoolean("FullSync");
    
    // Send Download Table Command, Always do a full sync when requested
    ClntCode = new clsStringCode("", DataSyncServerEncryptKey);
	ClntCode.AddField("Command", "DOWNLOADTABLE");
    ClntCode.AddField("TableName", TableName);
    ClntCode.AddField("TableDefName", TableDefName);
	ClntCode.AddField("FullSync", LocFullDownload);
    OkWithServer = SendServerCommand(ClntCode, out SvrCode);
	if (!OkWithServer)
    {
        if (string.IsNullOrEmpty(msg)) msg = SvrCode.GetString("Msg");
		return false;
	}
	
    // Indicate Activity
	Activity();
    if (clsDisplay.UserAbort)
    {
        msg = "Before Downloading Table " + TableName;
        UserAborted(msg);
        goto ExitFunction;
    }

    // Check skip table flag
    if (SvrCode.GetBoolean("SkipTable"))
    {
        // This was unchanged on a not Full Case
        LogAdd("Table has not changed - skipped " + TableName);
        clsDisplay.SetSyncStatus("", "-", "-", "-");
        // OK response
        ok = true;
        goto ExitFunction;
    }
            
    //********************************
    // FULL TABLE DOWNLOAD

    // Check for full download (overrides download in case of local error)
    LocFullDownload = SvrCode.GetBoolean("FullSync");
    if (LocFullDownload)
    {
        // Build download table filename
        LogAdd("A full table sync will be performed");
        DoingDownload = true;
		ServerFileName = SvrCode.GetString("ServerFileName");
        if (string.IsNullOrEmpty(ServerFileName))
        {
            SyncFailed("Server did not provide download file name");
            goto ExitFunction;
        }
        int ServerFileSize = SvrCode.GetInt("ServerFileSize");
        DateTime ServerFileDate = SvrCode.GetDateTime("ServerFileDate");
		int ChunkSize = SvrCode.GetInt("ChunkSize");
		ChunkSize = Math.Max(ChunkSize, 1024);

		// Indicate Activity
		Activity();
        if (clsDisplay.UserAbort) 
        {
            msg = "Before download file " + TableName;
            UserAborted(msg);
            goto ExitFunction;
        }

        // Download file to download table
        clsDisplay.SetSyncStatus("", "Receiving " + TableName, "-", "-");
        Activity();
                
        // Choose where to download the file to
        UsedTempDownloadFile = SvrCode.GetBoolean("SafeDownload");
        // With SafeDownload the file lands in the temp folder and is moved over the live .db only
        // after its size is checked. Without it the live .db is deleted first, so a failed
        // download leaves no local table, and the next sync's checks then ask for a full sync.
        if (UsedTempDownloadFile)
        {
            LogAdd("Download will be safe");
            DownloadTableFileName = TempFileSpec;
        }
        else
        {
            LogAdd("Download will be unsafe");
            DownloadTableFileName = DestFileSpec;
        }

        // Delete download file (if required)
        if (!clsCommon.DeleteFile(DownloadTableFileName))
        {
            SyncFailed("Unable to delete DB file to " + DownloadTableFileName);
            goto ExitFunction;
        }

        // Download the file to the clients temp folder
        if (!DownloadFileComp(ServerFileName, DownloadTableFileName, ChunkSize, ServerFileSize, ServerFileDate))
        {
            SyncFailed("Table download failed - local file deleted");
            clsCommon.DeleteFile(DownloadTableFileName);
            goto ExitFunction;
        }

        // Check filesize is Ok
        long DownloadedTableFileSize = clsCommon.GetFileLength(DownloadTableFileName);
        // DownloadFileComp reporting success is not trusted alone. A size mismatch removes the
        // file so a partial table is never merged.
        if (ServerFileSize != DownloadedTableFileSize)
        {
            SyncFailed("Downloaded file size is wrong.  Expected = " + ServerFileSize.ToString("#,0") + ", Actual = " + DownloadedTableFileSize.ToString("#,0") + ".  Local file deleted.");
            clsCommon.DeleteFile(DownloadTableFileName);
            goto ExitFunction;
        }
        
        if (UsedTempDownloadFile)
        {
            // Indicate Activity
            Activity();
            if (clsDisplay.UserAbort) 
            {
                msg = "Before moving download file " + TableName;
                UserAborted(msg);
                goto ExitFunction;
            }

            // Move file to final destination
            clsDisplay.SetSyncStatus("", "Moving " + TableName, "-", "-");
            LogDebug("Moving " + TempFileSpec + " to " + DestFileSpec);
			if (!clsCommon.MoveFile(TempFileSpec, DestFileSpec, out msg))
			{
				SyncFailed("Unable to move temp DB file to " + DestFileSpec + " - " + msg);
				goto ExitFunction;
			}
        }

        // Merge the Downloaded table into the mdb
        if (!MergeDownloadWithMDB(TableName, DestFileSpec))
        {
            SyncFailed("Unable to merge download data into MDB file");
            goto ExitFunction;
        }

        Note("      Full table download");

        // Send Save Command to server
        ClntCode.Clear();
        ClntCode.AddField("Command", "DOWNLOADTABLESAVED");
        ClntCode.AddField("TableName", TableName);
        ClntCode.AddField("TableDefName", TableDefName);
		// UpdateCounter is still 0 here, because no statements are applied on the full path.
		ClntCode.AddField("StatementCount", UpdateCounter);
		OkWithServer = SendServerCommand(ClntCode, out SvrCode);
        if (!OkWithServer)
        {
            if (string.IsNullOrEmpty(msg)) msg = SvrCode.GetString("Msg");
            goto ExitFunction;
        }

		// Return OK because of full table download
        ok = true;
        goto ExitFunction;
    }


    //********************************
    // ROW BASED DOWNLOAD

    byte Vacume = SvrCode.GetByte("Vacume");
    // UPDATES REQUIRED 
    // Process SQL updates required to bring client table up to date
    string SQLString = "";
    try
    {
        LogAdd("Row based sync will be performed");
        DoingDownload = true;

        // Indicate Activity
        Activity();
        if (clsDisplay.UserAbort) 
        {
            msg = "Before row updates";
            UserAborted(msg);
            goto ExitFunction;
        }

        clsDisplay.SetSyncStatus("", "Applying Row Updates to " + TableName, "-", "-");

        int TotalSQLStatements = SvrCode.GetInt("SQLStatements");
		if (TotalSQLStatements < 1)
		{
			msg = "Row updates should be done - but " + TotalSQLStatements.ToString() + " statetents returned";
            goto ExitFunction;
		}

        int SQLStatementChunk = SvrCode.GetInt("LineChunk");
		// At least 50 lines are requested per call. For example, if the server sends 10, 50 is
		// used.
		SQLStatementChunk = Math.Max(SQLStatementChunk, 50);

		NewLastDownload = SvrCode.GetDateTime("LastDownload");
        ServerFileName = SvrCode.GetString("ServerFileName");

        // Open client DB
        if (!clsDBSQLite.OpenDB(DestFileSpec, TableName, ref TempCon, out msg))
        {
            msg = "Unable to apply row updates - can't open local database - " + msg;
            InformServerDownloadSQLFailed(TableName, TableDefName, msg, "", 0);
            goto ExitFunction;
        }

        // Start transaction for later rollback if required
        DBTrans = TempCon.BeginTransaction();

        // Get SQL statements from download file in SQLStatementChunks
        clsStringCode StrCode = new clsStringCode("", "");
		StrCode.AddField("NodeID", DataSyncNodeID);

		string EncStrCode = StrCode.Encode();
        bool EndOfFile = false;
        int FileDataRead = 0;
		byte[] FileData;
		bool Failed = false;
		while (!EndOfFile)
        {
            // Read a chunk of data
			FileData = serviceClient.GetFileLines(EncStrCode, ServerFileName, FileDataRead, SQLStatementChunk, out EndOfFile, out Failed, out msg);
			StrCode = new clsStringCode(msg, "");
			msg = StrCode.GetString("Msg");
			if (Failed) 
            {
                InformServerDownloadSQLFailed(TableName, TableDefName, msg, "", UpdateCounter);
                goto ExitFunction;
            }

            // Chunks arrive compressed and are decoded as ASCII, so any character above 127 in a
            // statement would not come through as the server sent it.
            byte[] RawFileData = Xceed.Compression.QuickCompression.Decompress(FileData);
            FileData = null;
			string SQLText = Encoding.ASCII.GetString(RawFileData, 0, RawFileData.Length);
            RawFileData = null;

            // Statements are separated by a bare CR, so any CR or LF inside a statement travels
            // encoded and is restored below. The "|~~" pair is replaced before "||~" on each line.
            string[] SQLLines = SQLText.Split('\r');
            SQLText = "";
            for (int SQLLine = 0; SQLLine < SQLLines.Length; SQLLine++)
            {
                // Indicate Activity
                Activity();

                // Get SQL Statements from the SQL Statement string 
                SQLString = SQLLines[SQLLine];

                // Decode CrLf
                SQLString = SQLString.Replace("|~~", "\n");
                SQLString = SQLString.Replace("||~", "\r");

                // Count statements - for stats
                UpdateCounter++;

                // Execute the statement
                if (!string.IsNullOrEmpty(SQLString) && !SQLString.StartsWith(";"))
                {
                    if (!clsDBSQLite.ExecuteNonQuery(TempCon, SQLString, out AffectedRows, out msg))
                    {
                        // Exit the loop
                        SyncFailed("SQL Execute Error - Rolling back row based changes");

                        // Rollback the transaction
                        try
                        {
                            DBTrans.Rollback();
                        }
                        catch (System.Exception f)
                        {
                            Unhandled(f, "Unable to roll back SQL statements");
                        }

                        // Tell the server there was a problem
                        InformServerDownloadSQLFailed(TableName, TableDefName, msg, SQLString, UpdateCounter);
                        goto ExitFunction;
                    }
                    // Each statement must touch exactly one row. A statement that matches none or
                    // several rolls back the whole batch, so the table is never left partly
                    // updated.
                    if (AffectedRows != 1)
                    {
                        // Exit the loop
                        msg = "SQL Statement processed " + AffectedRows + " rows (should be 1) - Rolling back row based changes";

                        // Rollback the transaction
                        try
                        {
                            DBTrans.Rollback();
                        }
                        catch (System.Exception f)
                        {
                            Unhandled(f, "Unable to roll back SQL statements");
                        }

                        InformServerDownloadSQLFailed(TableName, TableDefName, msg, SQLString, UpdateCounter);
                        goto ExitFunction;
                    }
                }
                // Process the next line
            }
            SQLLines = null;

            // Get next chunk
            FileDataRead += SQLStatementChunk;
            clsDisplay.SetSyncStatus("", "", UpdateCounter.ToString("#,0") + " of " + TotalSQLStatements.ToString("#,0") + " rows", "-");

            // Indicate Activity
            Activity();
            if (clsDisplay.UserAbort) 
            {
                msg = "During row updates";
                UserAborted(msg);
                // If the download process is to be cancelled, tell the server
                InformServerDownloadSQLFailed(TableName, TableDefName, msg, "", 0);
                goto ExitFunction;
            }
        }

        // Indicate Activity
        Activity();

        // This catches a short or truncated stream. Every line of every chunk counts, including
        // the empty piece after a trailing CR, so both sides must split lines the same way for
        // these totals to match.
        if (TotalSQLStatements != UpdateCounter)
        {
            msg = "Not all SQL statements were downloaded.  Expected = " + TotalSQLStatements.ToString("#,0") + ", Actual = " + UpdateCounter.ToString("#,0") + " - Rolling back row based changes";

            // Rollback the transaction
            try
            {
                DBTrans.Rollback();
            }
            catch (System.Exception f)
            {
                Unhandled(f, "Unable to roll back SQL statements");
            }

            // Tell the Server
            InformServerDownloadSQLFailed(TableName, TableDefName, msg, SQLString, UpdateCounter);
            goto ExitFunction;
        }

        // Update Meta Table with last download
        if (!UpdateMetaEntry(TempCon, TableName, "LastDownload", NewLastDownload))
        {
            msg = "Unable to update zMeta table with LastDownload value - Rolling back row based changes";
            InformServerDownloadSQLFailed(TableName, TableDefName, msg, "", 0);

            // Rollback the transaction
            try
            {
                DBTrans.Rollback();
            }
            catch (System.Exception f)
            {
                Unhandled(f, "Unable to roll back SQL statements");
            }
            goto ExitFunction;
        }

        // All Ok so Commit
        DBTrans.Commit();

        // Vacume technique
        if (UpdateCounter > 0)
        {
            if (Vacume == 1)
            {
                LogAdd("Compacting database immediately");
                if (!clsDBSQLite.DBVacume(TempCon))
                {
                    LogAdd("Unable to vacume download database");
                }
            }
        }

        // Close download table
        clsDBSQLite.DBClose(TempCon);

        // Merge the downloaded table into the mdb (only if there was an update)
        if (UpdateCounter != 0)
        {
            if (!MergeDownloadWithMDB(TableName, DestFileSpec))
            {
                SyncFailed("Unable to merge download data into MDB file");
                goto ExitFunction;
            }
        }

        Note("      Rows Processed: " + UpdateCounter.ToString("#,0"));

        // Send Save Command to server
        ClntCode.Clear();
        ClntCode.AddField("Command", "DOWNLOADTABLESAVED");
        ClntCode.AddField("TableName", TableName);
        ClntCode.AddField("TableDefName", TableDefName);
		ClntCode.AddField("StatementCount", UpdateCounter);
        OkWithServer = SendServerCommand(ClntCode, out SvrCode);
        if (!OkWithServer)
        {
            if (string.IsNullOrEmpty(msg)) msg = SvrCode.GetString("Msg");
			SyncFailed("Server did not respond to DOWNLOADTABLESAVED command");
			goto ExitFunction;
        }

		// Returns "Ok"
        ok = true;

        // Normal Exit
        goto ExitFunction;
    }
    catch (System.Exception e)
    {
        Unhandled(e, "Download SQL Statements - Rolling back row based changes");
        msg = e.Message;

        // Rollback the transaction
        try
        {
            DBTrans.Rollback();
        }
        catch (System.Exception f)
        {
            Unhandled(f, "Unable to roll back SQL statements");
        }

		InformServerDownloadSQLFailed(TableName, TableDefName, msg, SQLString, UpdateCounter);
    }

	ExitFunction: ;
	clsDisplay.SetSyncStatus("", "-", "-", "-");
    // Every exit path from the table processing, except the early direct returns, comes here.
    LogAdd("Done processing " + TableName);

    // Indicate Activity
    Activity();

    // Tell the server we are done
    if (DoingDownload)
    {
        if (ok)
        {
            InformServerDownloadOK(TableName, TableDefName, "");
        }
        else
        {
            InformServerDownloadFailed(TableName, TableDefName, msg);
        }
    }

	// Clean up
    if (DBTrans != null) 
    {
        DBTrans.Dispose();
        DBTrans = null;
    }
    clsDBSQLite.DBClose(TempCon);
    return ok;
}

//**********************************************************************************************

private static bool IsRelativeFileName(string FileName)
{
    // A file name must stay below the folder it is appended to
    if (string.IsNullOrEmpty(FileName) || Path.IsPathRooted(FileName)) return false;
    foreach (string Part in FileName.Split('\\', '/'))
    {
        if (Part.Trim() == "..") return false;
    }
    return true;
}

//**********************************************************************************************

public void InformServerDownloadOK(string TableName, string TableDefName, string msg) 
{
    // Used during download processing to inform the server
    // No return code
    clsStringCode ClntCode = new clsStringCode("", DataSyncServerEncryptKey);
    clsStringCode SvrCode = new clsStringCode("", DataSyncServerEncryptKey);
    bool OkWithServer = false;

    ClntCode.Clear();
    ClntCode.AddField("Command", "DOWNLOADTABLEOK");
    ClntCode.AddField("TableName", TableName);
    ClntCode.AddField("TableDefName", TableDefName);
    ClntCode.AddField("Msg", msg);
    OkWithServer = SendServerCommand(ClntCode, out SvrCode);
        
}

//**********************************************************************************************

public void InformServerDownloadFailed(string TableName, string TableDefName, string msg) 
{
    // Used during download processing to inform the server
    // No return code
    clsStringCode ClntCode = new clsStringCode("", DataSyncServerEncryptKey);
    clsStringCode SvrCode = new clsStringCode("", DataSyncServerEncryptKey);
    bool OkWithServer = false;

    ClntCode.Clear();
    ClntCode.AddField("Command", "DOWNLOADTABLEFAIL");
	ClntCode.AddField("TableName", TableName);
    ClntCode.AddField("TableDefName", TableDefName);
    ClntCode.AddField("Msg", msg);
    OkWithServer = SendServerCommand(ClntCode, out SvrCode);
        
}
//**********************************************************************************************

public void InformServerDownloadSQLFailed(string TableName, string TableDefName, string msg, string SQLStatement, int StatementCounter) 
{
    // Used during download processing to inform the server
    // No return code
    clsStringCode ClntCode = new clsStringCode("", DataSyncServerEncryptKey);
    clsStringCode SvrCode = new clsStringCode("", DataSyncServerEncryptKey);
    bool OkWithServer = false;

    ClntCode.Clear();
    ClntCode.AddField("Command", "DOWNLOADTABLESQLFAIL");
	ClntCode.AddField("TableName", TableName);
    ClntCode.AddField("TableDefName", TableDefName);
    ClntCode.AddField("Msg", msg);
    ClntCode.AddField("SQLStatement", SQLStatement);
    ClntCode.AddField("StatementCounter", StatementCounter);
    // SyncFailed is logged before the server is told. The result of the send is not checked.
    SyncFailed(msg + " - " + SQLStatement);

    OkWithServer = SendServerCommand(ClntCode, out SvrCode);
        
}

//**********************************************************************************************
//'   GetTableDetailsForDownload 
//**********************************************************************************************
public bool GetTableDetailsForDownload(ref clsStringCode ActionCode, string TableName, out string msg)
{
    // Full Sync required if
    //   TableName.db doesn't exist in data folder
    //   Open TableName.db in TableName returns false
    //   TableName table doesn't exist in DB
    //   No zMeta table in TableName.db
    //   LastDownload not in zMeta table
    // Returns true once the download details have been set
    // ActionCode must contain
    //   FullSync = true if a full sync is required
    //   LastDownload
    //   RowCount
    //   CreateSQL    create sql if full sync is required
    //   IndexCount = column count of index sql strings (if DownlaodFromServer)
    //   IndexSQLx = First index sql string to build table instance (if IndexCount > 0)
    //   IndexSQLy = Second index sql string to build table instance (if IndexCount >1)
    // Handle database files

    bool ok = false;
    msg = "";

    SQLiteConnection DBCon = null;
    string DownloadTableFileName = clsObjects.DataFolder + TableName + ".db";
    if (!clsCommon.FileExists(DownloadTableFileName)) 
    {
        LogDebug("Database file does not exist - full sync");
        ActionCode.AddField("FullSync", true);
        ok = true;
        goto ExitFunction;
    }
        
    // File exists open database
    if (!clsDBSQLite.OpenDB(DownloadTableFileName, TableName, ref DBCon, out msg)) 
    {
        LogDebug("Unable to open database file - full sync");
        ActionCode.AddField("FullSync", true);
        ok = true;
        goto ExitFunction;
    }
        
    // Check for valid table
    if (!clsDBSQLite.TableExist(DBCon, TableName)) 
    {
        LogDebug("Table does not exist in database file - full sync");
        ActionCode.AddField("FullSync", true);
        ok = true;
        goto ExitFunction;
    }
        
    // Check meta table for LastDownload entry
    DateTime LastDownload = GetMetaEntryDate(DBCon, TableName, "LastDownload");
    // DateTime.MinValue is the sign that the entry is missing or unreadable.
    if (LastDownload == DateTime.MinValue) 
    {
        LogDebug("Meta table entry not present or invalid");
        ActionCode.AddField("FullSync", true);
        ok = true;
        goto ExitFunction;
    }
        
    // Return last download
    ActionCode.AddField("LastDownload", LastDownload);

    // Return row count
    int RowCount = clsDBSQLite.RowCount(DBCon, TableName, "");
    ActionCode.AddField("RowCount", RowCount); 

    // Return table definition
    string CreateTableSQL = clsDBSQLite.GetTableCreateSQL(DBCon, TableName);
    if (string.IsNullOrEmpty(CreateTableSQL)) 
    {
        LogDebug("Unable to get table creation SQL - full sync");
        ActionCode.AddField("FullSync", true);
        ok = true;
        goto ExitFunction;
    }
    ActionCode.AddField("CreateSQL", CreateTableSQL); 

    // Get Index Definition
    if (!GetTableIndexesForDownload(ref ActionCode, TableName, DBCon, out msg))
    {
        LogDebug("Unable to get table indexes - full sync");
        ActionCode.AddField("FullSync", true);
        ok = true;
        goto ExitFunction;
    }
    // Return OK - but not a full download sync (all details set above)
    ok = true;

	ExitFunction: ;
    clsDBSQLite.DBClose(DBCon);
    return ok;
}

//**********************************************************************************************

public bool GetTableIndexesForDownload(ref clsStringCode ActionCode, string TableName, SQLiteConnection DBCon, out string msg)
{
    // Returns a full description of indexes to enable the download database to be built
    // Populates ActionCode with details (IndexCount, IndexSQ. ...
    // Not all parts of the index are returned - just those needed to recreate the index
    // in a SQLite DB
    bool ok = false;
    int IndexCount = 0;
    msg = "";
    try
    {
        using (SQLiteCommand cmd = DBCon.CreateCommand())
        {
            clsSQLStatement SQLStmt = new clsSQLStatement("sqlite_master", clsSQLStatement.eStatementType.Select);
            SQLStmt.AddWhere("type", "index");
            SQLStmt.AddWhere("tbl_name", TableName);
            SQLStmt.AddOrder("name");
			cmd.CommandText = SQLStmt.GenerateSQL();
            using (SQLiteDataReader rs = cmd.ExecuteReader())
            {

                // Indexes are numbered from IndexSQL0 in name order, and IndexCount is one more
                // than the last suffix. For example, two indexes give IndexSQL0, IndexSQL1 and
                // IndexCount 2.
                while (rs.Read())
                {
                    // Column 4 of sqlite_master is the sql column. Automatic indexes store NULL
                    // there, which ToString turns into an empty IndexSQL entry.
                    ActionCode.AddField("IndexSQL" + IndexCount.ToString(), rs[4].ToString());
                    // Next Index
                    IndexCount++;
                }
                // IndexCount is added only after the rows are read. If an exception occurs, the
                // caller sets FullSync instead.
                ActionCode.AddField("IndexCount", IndexCount);
                rs.Close();
                ok = true;
            }
        }
    }
    catch (System.Exception Ex) 
    {
        msg = Ex.Message;
        Unhandled(Ex, TableName);
    }
    return ok;
}


//**********************************************************************************************
}
}
