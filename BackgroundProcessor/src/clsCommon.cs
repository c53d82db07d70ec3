/*
 * Static helpers used across the program: string quoting and conversions that return 0, "" or
 * false instead of throwing on null, DBNull or bad input, slash handling for folder paths, file
 * and folder operations, and process helpers for a single-instance check and starting an
 * executable. Each file and folder operation returns true or false and passes any exception to
 * clsLog or clsDisplay. Most of them have one overload with an out ErrorMsg and one without, which
 * throws the message away. MoveFolder is built from MakeFolder, MoveFile and RemoveFolder, and
 * MoveFile first calls DeleteFile. The only state held is the mutex that IsSingleInstance keeps.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading;

namespace BackgroundProcessor
{
    // common helper functions - everything in this class is public static
    public abstract class clsCommon
    {
        public const string ClassName = "clsCommon";

        // held for the life of the program so the named mutex stays owned
        private static Mutex ProgramMutex = null;

        protected clsCommon()
        {
        }

        #region "Strings & Conversions"

        /// <summary>
        /// Null or empty gives "\\" alone. Either kind of slash counts as already there, so
        /// "C:/Data/" comes back unchanged and "C:\Data" becomes "C:\Data\".
        /// </summary>
        public static string AddLastBackSlash(string Folder)
        {
            if (string.IsNullOrEmpty(Folder)) return "\\";
            if (Folder.EndsWith("\\") || Folder.EndsWith("/")) return Folder;
            return Folder + "\\";
        }

        /// <summary>
        /// TrimEnd strips every trailing slash of either kind, so "C:\Data\\" gives "C:\Data" and a
        /// drive root "C:\" gives "C:".
        /// </summary>
        public static string RemoveLastBackSlash(string Folder)
        {
            if (string.IsNullOrEmpty(Folder)) return "";
            return Folder.TrimEnd('\\', '/');
        }

        public static string Quote(string Value)
        {
            // Wraps Value in double quotes exactly as it is. Null gives an empty quoted pair.
            return "\"" + Value + "\"";
        }

        // quotes a value for SQL text, doubling any single quote inside it
        public static string SingleQuote(string Value)
        {
            // Null is quoted as an empty string, so it's becomes 'it''s' and null becomes ''.
            if (Value == null) Value = "";
            return "'" + Value.Replace("'", "''") + "'";
        }

        public static bool IsNumeric(string Value)
        {
            decimal dec;
            if (string.IsNullOrEmpty(Value)) return false;
            // Parsed in the current culture with a sign, a decimal point, an exponent and
            // thousands separators allowed. Under en-US, "1,234.5" and "1e3" both count as
            // numeric.
            return decimal.TryParse(Value.Trim(), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.CurrentCulture, out dec);
        }

        public static bool IsInt64(string Value)
        {
            long lng;
            if (string.IsNullOrEmpty(Value)) return false;
            // Integer style only: "12" and " -7 " pass, while "12.0" and values outside the range
            // of long fail.
            return long.TryParse(Value.Trim(), out lng);
        }

        public static bool IsDate(string Value)
        {
            DateTime dt;
            if (string.IsNullOrEmpty(Value)) return false;
            return DateTime.TryParse(Value, out dt);
        }

        public static long StringToInt64(string Value)
        {
            long lng;
            // Prefixing "" turns null into "" before Trim is called. Any text that does not parse
            // gives 0, so a result of 0 does not show whether the text was "0".
            if (long.TryParse(("" + Value).Trim(), out lng)) return lng;
            return 0;
        }

        public static long ObjectToInt64(object Value)
        {
            try
            {
                // Null and database nulls give 0 without any logging.
                if (Value == null || Value == DBNull.Value) return 0;
                // Convert.ToInt64 rounds a fractional value to the nearest even integer at .5, so
                // 2.5 gives 2 and 3.5 gives 4. Text that is not a number throws and ends in the
                // catch below.
                return Convert.ToInt64(Value);
            }
            catch (Exception ex)
            {
                clsLog.LogUnhandled(ex, "clsCommon - ObjectToInt64");
            }
            return 0;
        }

        public static string ObjectToString(object Value)
        {
            // Database nulls read from a record show as empty text.
            if (Value == null || Value == DBNull.Value) return "";
            return Value.ToString();
        }

        #endregion

        #region "Dates"

        public static long DateToTicks(DateTime aDate)
        {
            // Goes through clsDBSQLite so every caller shares one tick conversion, the same one
            // clsSQLStatement writes for SQLite date values.
            return clsDBSQLite.DateToTicks(aDate);
        }

        public static DateTime TicksToDate(long Ticks)
        {
            return clsDBSQLite.TicksToDate(Ticks);
        }

        // a date and time to add to a file name, e.g. "_20261213_143005"
        public static string DateTimeForFile()
        {
            return DateTime.Now.ToString("_yyyyMMdd_HHmmss");
        }

        // an unset date shows as blank
        public static string DateTimeToBlank(DateTime Value)
        {
            // DateTime.MinValue is the program's marker for an unset date, as in the Last… and
            // DataSync… times held in clsObjects.
            if (Value == DateTime.MinValue) return "";
            return Value.ToString();
        }

        public static string getComputerUptime()
        {
            // Masking with int.MaxValue clears the sign bit, so the span stays non-negative even
            // when TickCount has wrapped negative. For example, 90061000 ms shows as "1 days, 1
            // hours, 1 minutes"; seconds are dropped.
            TimeSpan objSpan = TimeSpan.FromMilliseconds(Environment.TickCount & int.MaxValue);
            return objSpan.Days + " days, " + objSpan.Hours + " hours, " + objSpan.Minutes + " minutes";
        }

        #endregion

        #region "Files & Folders"

        public static bool FileExists(string FileName)
        {
            if (string.IsNullOrEmpty(FileName)) return false;
            return File.Exists(FileName);
        }

        public static bool FolderExists(string Folder)
        {
            if (string.IsNullOrEmpty(Folder)) return false;
            return Directory.Exists(Folder);
        }

        public static bool FolderContainsFilesOrFolders(string Folder)
        {
            if (!FolderExists(Folder)) return false;
            // Files and sub folders are counted together, so a folder holding only an empty sub
            // folder is not empty.
            return Directory.GetFileSystemEntries(Folder).Length > 0;
        }

        // adds every file in the folder (and its sub folders when asked) to the list
        public static bool FolderSearchRecursive(string Folder, bool DoSubs, ref Queue<string> FileList)
        {
            try
            {
                // A folder's own files are queued before any of its sub folders are searched, so
                // the queue lists shallower files ahead of deeper ones.
                foreach (string strFile in Directory.GetFiles(Folder))
                {
                    FileList.Enqueue(strFile);
                }

                if (DoSubs)
                {
                    foreach (string strFolder in Directory.GetDirectories(Folder))
                    {
                        // The first sub folder that fails stops the walk and returns false.
                        // Entries already queued stay in FileList.
                        if (!FolderSearchRecursive(strFolder, DoSubs, ref FileList)) return false;
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                clsDisplay.Unhandled(ex, "clsCommon - FolderSearchRecursive - " + Folder);
            }
            return false;
        }

        public static int GetFileLength(string FileName)
        {
            // A missing or unnamed file gives 0, the same as an empty file.
            if (!FileExists(FileName)) return 0;
            return (int)new FileInfo(FileName).Length;
        }

        public static void SetFileWriteDate(string FileName, DateTime WriteDate)
        {
            try
            {
                // DateTime.MinValue means no date, so the write time is left alone. A missing file
                // is skipped without any message.
                if (FileExists(FileName) && WriteDate != DateTime.MinValue) File.SetLastWriteTime(FileName, WriteDate);
            }
            catch (Exception ex)
            {
                clsDisplay.Unhandled(ex, "clsCommon - SetFileWriteDate - " + FileName);
            }
        }

        public static bool DeleteFile(string FileName)
        {
            string strError = "";
            return DeleteFile(FileName, out strError);
        }

        // true when the file is gone afterwards - a missing file counts as deleted
        public static bool DeleteFile(string FileName, out string ErrorMsg)
        {
            ErrorMsg = "";
            try
            {
                if (FileExists(FileName)) File.Delete(FileName);
                return true;
            }
            catch (Exception ex)
            {
                ErrorMsg = ex.Message;
                clsLog.LogError("clsCommon - DeleteFile - " + FileName + " - " + ex.Message);
            }
            return false;
        }

        public static bool CopyFile(string SourceFile, string TargetFile)
        {
            string strError = "";
            return CopyFile(SourceFile, TargetFile, out strError);
        }

        public static bool CopyFile(string SourceFile, string TargetFile, out string ErrorMsg)
        {
            ErrorMsg = "";
            try
            {
                // The final true lets Copy overwrite an existing target.
                File.Copy(SourceFile, TargetFile, true);
                return true;
            }
            catch (Exception ex)
            {
                ErrorMsg = ex.Message;
                clsLog.LogError("clsCommon - CopyFile - " + SourceFile + " to " + TargetFile + " - " + ex.Message);
            }
            return false;
        }

        public static bool MoveFile(string SourceFile, string TargetFile)
        {
            string strError = "";
            return MoveFile(SourceFile, TargetFile, out strError);
        }

        // moves over the target - a download replaces the local copy
        public static bool MoveFile(string SourceFile, string TargetFile, out string ErrorMsg)
        {
            ErrorMsg = "";
            try
            {
                // The target is cleared first because File.Move does not overwrite. If that delete
                // fails, its message is returned and the source stays where it is.
                if (!DeleteFile(TargetFile, out ErrorMsg)) return false;
                File.Move(SourceFile, TargetFile);
                return true;
            }
            catch (Exception ex)
            {
                ErrorMsg = ex.Message;
                clsLog.LogError("clsCommon - MoveFile - " + SourceFile + " to " + TargetFile + " - " + ex.Message);
            }
            return false;
        }

        // moves the contents of the source folder into the target folder, then removes the source
        public static bool MoveFolder(string SourceFolder, string TargetFolder, out string ErrorMsg)
        {
            ErrorMsg = "";
            try
            {
                // The trailing slashes let the names below be joined by plain concatenation.
                SourceFolder = AddLastBackSlash(SourceFolder);
                TargetFolder = AddLastBackSlash(TargetFolder);
                if (!MakeFolder(TargetFolder, out ErrorMsg)) return false;

                foreach (string strFile in Directory.GetFiles(SourceFolder))
                {
                    // Each file goes through MoveFile, so it replaces any file of the same name in
                    // the target. The first failure returns at once, and whatever was already
                    // moved stays in the target.
                    if (!MoveFile(strFile, TargetFolder + Path.GetFileName(strFile), out ErrorMsg)) return false;
                }
                foreach (string strFolder in Directory.GetDirectories(SourceFolder))
                {
                    // Sub folders are merged the same way, depth first, before the emptied source
                    // is deleted.
                    if (!MoveFolder(strFolder, TargetFolder + Path.GetFileName(strFolder), out ErrorMsg)) return false;
                }
                return RemoveFolder(SourceFolder, out ErrorMsg);
            }
            catch (Exception ex)
            {
                ErrorMsg = ex.Message;
                clsLog.LogError("clsCommon - MoveFolder - " + SourceFolder + " to " + TargetFolder + " - " + ex.Message);
            }
            return false;
        }

        public static bool MakeFolder(string Folder)
        {
            string strError = "";
            return MakeFolder(Folder, out strError);
        }

        public static bool MakeFolder(string Folder, out string ErrorMsg)
        {
            ErrorMsg = "";
            try
            {
                // CreateDirectory also makes any missing parent folders.
                if (!FolderExists(Folder)) Directory.CreateDirectory(Folder);
                return true;
            }
            catch (Exception ex)
            {
                ErrorMsg = ex.Message;
                clsLog.LogError("clsCommon - MakeFolder - " + Folder + " - " + ex.Message);
            }
            return false;
        }

        public static bool RemoveFolder(string Folder)
        {
            string strError = "";
            return RemoveFolder(Folder, out strError);
        }

        // removes the folder with everything in it - a missing folder counts as removed
        public static bool RemoveFolder(string Folder, out string ErrorMsg)
        {
            ErrorMsg = "";
            try
            {
                // The true argument also deletes everything inside the folder.
                if (FolderExists(Folder)) Directory.Delete(Folder, true);
                return true;
            }
            catch (Exception ex)
            {
                ErrorMsg = ex.Message;
                clsLog.LogError("clsCommon - RemoveFolder - " + Folder + " - " + ex.Message);
            }
            return false;
        }

        #endregion

        #region "Processes"

        public static bool IsIDE()
        {
            // True whenever any debugger is attached, not only when running under an IDE.
            return Debugger.IsAttached;
        }

        // true when no other copy of the program holds the named mutex
        public static bool IsSingleInstance(string MutexName)
        {
            bool blnCreated = false;
            // Once this process holds the mutex, later calls return true without creating another
            // one.
            if (ProgramMutex != null) return true;
            // The mutex is requested with initial ownership. blnCreated is true only when no mutex
            // of that name existed, so a second copy of the program gets false.
            Mutex objMutex = new Mutex(true, MutexName, out blnCreated);
            if (blnCreated) ProgramMutex = objMutex;
            return blnCreated;
        }

        public static bool ShellToEXE(string EXEName, string Arguments, ProcessWindowStyle WindowStyle, bool WaitForExit, int TimeoutMS)
        {
            try
            {
                Process objProcess = new Process();
                objProcess.StartInfo.FileName = EXEName;
                // The whole Arguments string is wrapped in one pair of quotes, so the started
                // program receives it as a single argument, spaces included.
                objProcess.StartInfo.Arguments = Quote(Arguments);
                objProcess.StartInfo.WindowStyle = WindowStyle;
                // Without the shell, EXEName must name an executable file, not a document.
                objProcess.StartInfo.UseShellExecute = false;
                objProcess.Start();

                if (WaitForExit)
                {
                    // With a positive timeout, the result is whether the process ended in time.
                    // Zero or less waits with no limit.
                    if (TimeoutMS > 0) return objProcess.WaitForExit(TimeoutMS);
                    objProcess.WaitForExit();
                }
                // When not waiting, true means only that the process started.
                return true;
            }
            catch (Exception ex)
            {
                clsDisplay.Unhandled(ex, "clsCommon - ShellToEXE - " + EXEName);
            }
            return false;
        }

        #endregion
    }
}
