// Stand-in for the data sync server: a plain stand-in for a server that commands its clients.
// It answers each call the way clsDataSync reads the answer, from the request, its settings and
// its own folder: the actions it hands out one by one come from an actions file (one action a
// line, in clsStringCode's @@FIELD=value form), tables to download are <TableName>.db (full) or
// <TableName>.sql (row based, one statement a line) in the server folder, uploads land in Uploads/.
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using BackgroundProcessor;
using Xceed.Compression;

namespace SyncServer
{
    public class DataSyncService : MarshalByRefObject, SharedTypes.IFileSynchronizationService
    {
        public const string EncryptKey = "YOUR_DATASYNC_ENCRYPTION_KEY";
        public const int ChunkSize = 65536;

        public static string Password = "";
        public static string ServerFolder = "";
        public static string ActionsFile = "";

        static Queue<string> Actions = new Queue<string>();
        static long Connections = 0;

        static string Folder
        {
            get { return ServerPath(ServerFolder).TrimEnd('/') + "/"; }
        }

        // paths from the client may carry backslashes
        static string ServerPath(string PathName)
        {
            return PathName.Replace('\\', '/');
        }

        static clsStringCode Reply(bool Status)
        {
            clsStringCode Response = new clsStringCode("", EncryptKey);
            Response.AddField("Status", Status);
            return Response;
        }

        static void Log(string Msg)
        {
            Console.WriteLine(DateTime.Now + " - " + Msg);
        }

        #region "Session"

        public string Test(string ClientCode)
        {
            clsStringCode Request = new clsStringCode(ClientCode, EncryptKey);
            clsStringCode Response = Reply(true);
            Response.AddField("NodeID", Request.GetInt64("NodeID"));
            Response.AddField("ServerName", "Data Sync Server (stand-in)");
            Response.AddField("SyncVersion", "1.0");
            return Response.Encode();
        }

        public string Login(string ClientCode)
        {
            clsStringCode Request = new clsStringCode(ClientCode, EncryptKey);
            if (!string.Equals(Request.GetString("Password"), Password, StringComparison.OrdinalIgnoreCase))
            {
                Log("Login refused for node " + Request.GetInt64("NodeID"));
                clsStringCode Refusal = Reply(false);
                Refusal.AddField("msg", "Invalid node or password");
                return Refusal.Encode();
            }

            Actions = new Queue<string>();
            if (!string.IsNullOrEmpty(ActionsFile) && File.Exists(ActionsFile))
            {
                foreach (string Line in File.ReadAllLines(ActionsFile))
                    if (Line.Trim().Length > 0) Actions.Enqueue(Line.Trim());
            }

            clsStringCode Response = Reply(true);
            Response.AddField("ConnectionNumber", ++Connections);
            Response.AddField("BackupFolder", Folder + "Backups/");
            Response.AddField("ServerDate", DateTime.Now);
            if (string.IsNullOrEmpty(Request.GetString("ClientUniqueID"))) Response.AddField("ClientUniqueID", Guid.NewGuid().ToString());
            if (string.IsNullOrEmpty(Request.GetString("SyncUniqueID"))) Response.AddField("SyncUniqueID", Guid.NewGuid().ToString());
            Response.AddField("LogLevel", (long)clsLog.eLogLevel.Extended);
            Log("Node " + Request.GetInt64("NodeID") + " logged in - connection " + Connections + ", " + Actions.Count + " actions");
            return Response.Encode();
        }

        public string Logout(string ClientCode)
        {
            clsStringCode Request = new clsStringCode(ClientCode, EncryptKey);
            string LastError = Request.GetString("LastErrorMsg");
            clsStringCode Response = Reply(true);
            Response.AddField("LogoutDate", DateTime.Now);
            if (string.IsNullOrEmpty(LastError)) Response.AddField("LastSuccessfulDate", DateTime.Now);
            Log("Node " + Request.GetInt64("NodeID") + " logged out" + (string.IsNullOrEmpty(LastError) ? "" : " - last error: " + LastError));
            return Response.Encode();
        }

        #endregion

        #region "Commands"

        public string NodeCommand(string ClientCode)
        {
            clsStringCode Request = new clsStringCode(ClientCode, EncryptKey);
            string Command = Request.GetString("Command").Trim().ToUpper();
            string TableName = Request.GetString("TableName");
            clsStringCode Response = Reply(true);

            switch (Command)
            {
                case "GETNEXTACTION":
                    if (Actions.Count > 0)
                    {
                        Response = new clsStringCode("", EncryptKey);
                        Response.RawData = Actions.Dequeue();
                        Response.AddField("Status", true);
                    }
                    else
                    {
                        Response.AddField("Command", "FINISHED");
                    }
                    break;

                case "NOOP":
                case "LOGADD":
                case "LOGERROR":
                case "DOWNLOADTABLESAVED":
                case "DOWNLOADTABLEOK":
                case "DOWNLOADTABLEFAIL":
                case "DOWNLOADTABLESQLFAIL":
                case "UPLOADTABLEOK":
                case "UPLOADTABLEFAIL":
                    Log(Command + " " + TableName + " " + Request.GetString("Msg"));
                    break;

                case "SETUPDOWNLOADTABLE":
                    Response.AddField("FullSync", File.Exists(Folder + TableName + ".db"));
                    break;

                case "DOWNLOADTABLE":
                    DownloadTable(TableName, Response);
                    break;

                case "SETUPUPLOADTABLE":
                    // a client with no table file to send is told to skip it
                    if (!Request.GetBoolean("Exist")) Response.AddField("SkipTable", true);
                    Directory.CreateDirectory(Folder + "Uploads");
                    Response.AddField("ServerFolder", Folder + "Uploads/");
                    break;

                case "UPLOADTABLEREADY":
                    if (!File.Exists(ServerPath(Request.GetString("ServerFile"))))
                    {
                        Response = Reply(false);
                        Response.AddField("msg", "Uploaded table file not found - " + Request.GetString("ServerFile"));
                    }
                    break;

                case "CHECKFORFILEUPDATES":
                    CheckForFileUpdates(Request, Response);
                    break;

                case "CHECKFORFILEUPDATESDB":
                    CheckForFileUpdatesDB(Request, Response);
                    break;

                default:
                    Response = Reply(false);
                    Response.AddField("msg", "Unknown command - " + Command);
                    break;
            }

            return Response.Encode();
        }

        // a full download of <TableName>.db, a row based one of <TableName>.sql, or nothing to do
        static void DownloadTable(string TableName, clsStringCode Response)
        {
            FileInfo DBFile = new FileInfo(Folder + TableName + ".db");
            FileInfo SQLFile = new FileInfo(Folder + TableName + ".sql");
            if (DBFile.Exists)
            {
                Response.AddField("FullSync", true);
                Response.AddField("SafeDownload", true);
                Response.AddField("ServerFileName", DBFile.FullName);
                Response.AddField("ServerFileSize", DBFile.Length);
                Response.AddField("ServerFileDate", DBFile.LastWriteTime);
                Response.AddField("ChunkSize", ChunkSize);
            }
            else if (SQLFile.Exists)
            {
                Response.AddField("FullSync", false);
                Response.AddField("ServerFileName", SQLFile.FullName);
                Response.AddField("SQLStatements", ReadLines(SQLFile.FullName).Length);
                Response.AddField("LineChunk", 50);
                Response.AddField("LastDownload", DateTime.Now);
            }
            else
            {
                Response.AddField("SkipTable", true);
            }
        }

        // the server files that are missing on the client or differ in size or date
        static void CheckForFileUpdates(clsStringCode Request, clsStringCode Response)
        {
            string ServerFiles = ServerPath(Request.GetString("ServerFolder")).TrimEnd('/') + "/";
            bool DoZip = Request.GetBoolean("DoZip");
            int Count = 0;

            string NewServerFolder = DoZip ? Folder + "Zip/" : ServerFiles;
            if (DoZip) Directory.CreateDirectory(NewServerFolder);

            foreach (FileInfo Info in new DirectoryInfo(ServerFiles).GetFiles(Request.GetString("FileSpec")))
            {
                string Name = FindClientFile(Request, Info.Name);
                if (Name != null && Request.GetInt64("FS" + Name) == Info.Length && SameTime(Request.GetDateTime("FD" + Name).Ticks, Info.LastWriteTime)) continue;

                long Size = Info.Length;
                if (DoZip)
                {
                    string ZipName = NewServerFolder + Info.Name + ".zip";
                    File.Delete(ZipName);
                    using (ZipArchive Archive = ZipFile.Open(ZipName, ZipArchiveMode.Create)) Archive.CreateEntryFromFile(Info.FullName, Info.Name);
                    Size = new FileInfo(ZipName).Length;
                }
                Response.AddField("FN" + Count, Info.Name);
                Response.AddField("FS" + Count, Size);
                Response.AddField("FD" + Count, Info.LastWriteTime);
                Count++;
            }

            Response.AddField("NewServerFolder", NewServerFolder);
            Response.AddField("ChunkSize", ChunkSize);
            Log("CheckForFileUpdates " + ServerFiles + " - " + Count + " files to send");
        }

        // file times set on this machine keep less than the 100 ns a date carries, so they are
        // compared to the second
        static bool SameTime(long ClientTicks, DateTime ServerTime)
        {
            return Math.Abs(ClientTicks - ServerTime.Ticks) < TimeSpan.TicksPerSecond;
        }

        // the index of the client's FN entry with this name, or null
        static string FindClientFile(clsStringCode Request, string Name)
        {
            for (int i = 0; !string.IsNullOrEmpty(Request.GetString("FN" + i)); i++)
            {
                if (string.Equals(Request.GetString("FN" + i), Name, StringComparison.OrdinalIgnoreCase)) return i.ToString();
            }
            return null;
        }

        // compares the uploaded file list with the server folder and writes the download list
        static void CheckForFileUpdatesDB(clsStringCode Request, clsStringCode Response)
        {
            string ServerFiles = ServerPath(Request.GetString("ServerFolder")).TrimEnd('/') + "/";
            string UploadedList = ServerPath(Request.GetString("DBUploadFolder") + Request.GetString("DBUploadFile"));
            Dictionary<string, object[]> ClientFiles = new Dictionary<string, object[]>(StringComparer.OrdinalIgnoreCase);
            List<object[]> Rows = new List<object[]>();

            using (SQLiteConnection Con = new SQLiteConnection("Data Source=" + UploadedList))
            {
                Con.Open();
                using (SQLiteDataReader Reader = new SQLiteCommand("SELECT Filename, WriteTimeStamp, FileSize FROM FileList", Con).ExecuteReader())
                {
                    while (Reader.Read()) ClientFiles[Reader.GetValue(0).ToString()] = new object[] { Convert.ToInt64(Reader.GetValue(1)), Convert.ToInt64(Reader.GetValue(2)) };
                }
            }

            HashSet<string> Seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (string Spec in Request.GetString("FileSpec").Split('|'))
            {
                foreach (FileInfo Info in new DirectoryInfo(ServerFiles).GetFiles(Spec.Trim()))
                {
                    if (!Seen.Add(Info.Name)) continue;
                    object[] Client;
                    if (ClientFiles.TryGetValue(Info.Name, out Client) && SameTime((long)Client[0], Info.LastWriteTime) && (long)Client[1] == Info.Length) continue;
                    Rows.Add(new object[] { Info.Name, Info.LastWriteTime.Ticks, Info.Length, (long)clsTblFileList.eAction.Download });
                }
            }
            if (Request.GetBoolean("DeleteClient"))
            {
                foreach (string Name in ClientFiles.Keys.Where(n => !Seen.Contains(n)))
                    Rows.Add(new object[] { Name, 0L, 0L, (long)clsTblFileList.eAction.Delete });
            }

            string DownloadFolder = Folder + "Downloads/";
            string DownloadFile = "FileList" + Request.GetInt64("NodeID") + ".db";
            Directory.CreateDirectory(DownloadFolder);
            File.Delete(DownloadFolder + DownloadFile);
            using (SQLiteConnection Con = new SQLiteConnection("Data Source=" + DownloadFolder + DownloadFile))
            {
                Con.Open();
                new SQLiteCommand("CREATE TABLE FileList (Filename TEXT, WriteTimeStamp INTDATE, FileSize NUMERIC, Action NUMERIC)", Con).ExecuteNonQuery();
                foreach (object[] Row in Rows)
                {
                    SQLiteCommand Insert = new SQLiteCommand("INSERT INTO FileList VALUES (?, ?, ?, ?)", Con);
                    foreach (object Value in Row) Insert.Parameters.AddWithValue(null, Value);
                    Insert.ExecuteNonQuery();
                }
            }

            FileInfo DownloadInfo = new FileInfo(DownloadFolder + DownloadFile);
            Response.AddField("RowCount", Rows.Count);
            Response.AddField("DBDownloadFolder", DownloadFolder);
            Response.AddField("DBDownloadFile", DownloadFile);
            Response.AddField("DBFileSize", DownloadInfo.Length);
            Response.AddField("DBFileDate", DownloadInfo.LastWriteTime);
            Response.AddField("ChunkSize", ChunkSize);
            Log("CheckForFileUpdatesDB " + ServerFiles + " - " + Rows.Count + " files to download or delete");
        }

        #endregion

        #region "Files"

        // the lines of a text file, as the client counts them after splitting each chunk on CR
        static string[] ReadLines(string FileName)
        {
            string Text = File.ReadAllText(FileName).Replace("\r\n", "\n").TrimEnd('\n');
            return Text.Length == 0 ? new string[0] : Text.Split('\n');
        }

        static string Info(string Msg)
        {
            clsStringCode Code = new clsStringCode("", "");
            Code.AddField("Msg", Msg);
            return Code.Encode();
        }

        public byte[] GetFileLines(string ClientCode, string ServerFileName, int Start, int Count, out bool EndOfFile, out bool Failed, out string InfoCode)
        {
            EndOfFile = true;
            Failed = false;
            InfoCode = Info("");
            try
            {
                string[] Lines = ReadLines(ServerPath(ServerFileName));
                EndOfFile = Start + Count >= Lines.Length;
                string Text = string.Join("\r", Lines.Skip(Start).Take(Count));
                return QuickCompression.Compress(Encoding.ASCII.GetBytes(Text));
            }
            catch (Exception ex)
            {
                Failed = true;
                InfoCode = Info("GetFileLines - " + ex.Message);
            }
            return new byte[0];
        }

        public byte[] GetFileChunk(string ClientCode, string ServerFileName, int Position, int Length, out bool Failed, out string InfoCode)
        {
            Failed = false;
            InfoCode = Info("");
            try
            {
                using (FileStream Reader = new FileStream(ServerPath(ServerFileName), FileMode.Open, FileAccess.Read))
                {
                    byte[] Data = new byte[Math.Max(0, Math.Min(Length, Reader.Length - Position))];
                    Reader.Position = Position;
                    Reader.Read(Data, 0, Data.Length);
                    return Data;
                }
            }
            catch (Exception ex)
            {
                Failed = true;
                InfoCode = Info("GetFileChunk - " + ex.Message);
            }
            return new byte[0];
        }

        public byte[] GetFileChunkComp(string ClientCode, string ServerFileName, int Position, int Length, out bool Failed, out string InfoCode)
        {
            return QuickCompression.Compress(GetFileChunk(ClientCode, ServerFileName, Position, Length, out Failed, out InfoCode));
        }

        public bool SaveFileChunk(string ClientCode, string ServerFileName, int Position, byte[] Data, out string InfoCode)
        {
            InfoCode = Info("");
            try
            {
                string FileName = ServerPath(ServerFileName);
                Directory.CreateDirectory(Path.GetDirectoryName(FileName));
                using (FileStream Writer = new FileStream(FileName, Position == 0 ? FileMode.Create : FileMode.OpenOrCreate, FileAccess.Write))
                {
                    Writer.Position = Position;
                    Writer.Write(Data, 0, Data.Length);
                }
                return true;
            }
            catch (Exception ex)
            {
                InfoCode = Info("SaveFileChunk - " + ex.Message);
            }
            return false;
        }

        public bool SaveFileChunkComp(string ClientCode, string ServerFileName, int Position, byte[] Data, out string InfoCode)
        {
            return SaveFileChunk(ClientCode, ServerFileName, Position, QuickCompression.Decompress(Data), out InfoCode);
        }

        #endregion

        public override object InitializeLifetimeService()
        {
            return null;
        }
    }
}
