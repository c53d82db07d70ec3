/*
 * Stores a listing of a folder's files in the "FileList" SQLite table, one row per file with its
 * name, last write time as ticks, size and an action code. Fill scans a folder and inserts a row
 * for each matching file. LoadRec and SaveRec read and write single rows keyed by Filename,
 * through DBToRec and RecToSQL. Each public method opens the database when it is closed and closes
 * it again only if it did the opening. The constructors call SetupFile so that DBFile is ready
 * before any open.
 */
using System;
using System.Linq;

namespace BackgroundProcessor
{
	public class clsTblFileList : UT_Base
	{
		public static string ClassName = "clsTblFileList";

		/// <summary>
		/// Stored as a number in the Action column: written as long, read back with a cast.
		/// </summary>
		public enum eAction : byte
		{
			None = 0,
			Download = 1,
			NoChange = 2,
			Delete = 10
		}

		// Constructors

		#region "Constructors"
		public clsTblFileList()
		{
			TableName = "FileList";
			UseStorageCard = false;

			//Table is always on device (NOT storage card)
			SetupFile();
		}

		/// <summary>
		/// aFolder is joined directly to the file name, so it must end with a path separator. An
		/// aFilename with no dot gets ".db" added.
		/// </summary>
		public clsTblFileList(string aFolder, string aFilename)
		{
			TableName = "FileList";
			FileFolder = aFolder;
			FileName = aFilename;
			UseStorageCard = false;

			//Though table is always on device (NOT storage card), we have the folder/filename overloads here 
			// for cases of when storage card needs to be used.
			SetupFile();
		}

		#endregion


		// create database and tables

		#region "Create DB Procedures"

		public override bool CreateTable()
		{
			// Filename has no key or unique constraint, so running Fill twice on the same folder
			// inserts duplicate rows.
			string strSQL = "";

			// These strings are in SQLite's format and so will not contain any user details/df dbnulls 
			clsDBSQLite.DBAddInsertField(ref strSQL, "Filename", "TEXT");
			clsDBSQLite.DBAddInsertField(ref strSQL, "WriteTimeStamp", "INTDATE");
			clsDBSQLite.DBAddInsertField(ref strSQL, "FileSize", "NUMERIC");
			clsDBSQLite.DBAddInsertField(ref strSQL, "Action", "NUMERIC");

			return ExecuteNonQuery("CREATE TABLE " + TableName + " (" + strSQL + ")");
		}

		public override bool TableReady()
		{
			// user written after table is completely open and ready

			return true;
		}

		/// <summary>
		/// Returning true lets OpenDB finish. It also means ReIndex only drops this table's indexes
		/// and adds nothing back.
		/// </summary>
		public override bool CreateIndexes()
		{
			//no need to create any indexes for this table at this stage

			return true;
		}
		#endregion

		// database access

		#region "public functions"

		// ========================================================
		// ========================================================
		#region "General Functions"

		public bool Fill(string folder, string filespec)
		{
			bool blnResult = false;
			bool blnOpened = false;

			try
			{
				if (string.IsNullOrEmpty(folder))
				{
					clsLog.InternalError(ClassName + " - Fill - Blank folder");
					return blnResult;
				}

				// A blank spec lists every file.
				if (string.IsNullOrEmpty(filespec)) filespec = "*.*";

				// blnOpened records that this call did the opening, so the database is closed at
				// the end only in that case.
				if (IsOpen == false)
				{
					blnOpened = true;

					if (OpenDB() == false)
					{
						clsLog.InternalError(ClassName + " - Fill - Unable to open/create " + TableName + " DB - File: " + DBFile);
						return blnResult;
					}
				}

				using (System.Data.SQLite.SQLiteCommand Cmd = SQLCon.CreateCommand())
				{

					System.IO.DirectoryInfo myFolder = new System.IO.DirectoryInfo(folder);
					// Each pipe-separated spec (e.g. "*.log|*.evt") is listed in turn; a file two specs match is listed once.
					System.IO.FileInfo[] myFiles = filespec.Split('|').SelectMany(spec => myFolder.GetFiles(spec, System.IO.SearchOption.TopDirectoryOnly)).GroupBy(fi => fi.Name).Select(group => group.First()).ToArray();

					foreach (System.IO.FileInfo fi in myFiles)
					{
						// One INSERT per file with Action set to None, and no transaction around
						// the loop.
						clsSQLStatement steSQL = new clsSQLStatement(TableName, clsSQLStatement.eStatementType.Insert, clsSQLStatement.eDBType.SQLite);

						steSQL.AddField("Filename", fi.Name);
						steSQL.AddField("WriteTimeStamp", clsCommon.DateToTicks(fi.LastWriteTime));
						steSQL.AddField("FileSize", fi.Length);
						steSQL.AddField("Action", (long)eAction.None);

						Cmd.CommandText = steSQL.GenerateSQL();
						Cmd.ExecuteNonQuery();

						clsLog.LogAdd("File: " + fi.Name); 
					}

					// An exception partway through the loop leaves the rows already inserted and
					// returns false.
					blnResult = true;
					
				}
			}
			catch (System.Exception ex)
			{
				clsDisplay.Unhandled(ex, ClassName + " - Fill");
			}

			if (blnOpened)
			{
				if (CloseDB() == false)
				{
					clsLog.InternalError(ClassName + " - Fill - Unable to close " + TableName + " DB - File: " + DBFile);
					return blnResult;
				}
			}

			return blnResult;
		}

		public int GetFileCount()
		{
			int intResult = 0;
			bool blnOpened = false;

			try
			{
				if (IsOpen == false)
				{
					blnOpened = true;

					if (OpenDB() == false)
					{
						clsLog.InternalError(ClassName + " - GetFileCount - Unable to open/create " + TableName + " DB - File: " + DBFile);
						return intResult;
					}
				}

				// RowCount's -1 on error is passed through, while a failed open returns 0.
				intResult = RowCount("");
			}
			catch (System.Exception ex)
			{
				clsDisplay.Unhandled(ex, ClassName + " - GetFileCount");
			}

			if (blnOpened)
			{
				if (CloseDB() == false)
				{
					clsLog.InternalError(ClassName + " - GetFileCount - Unable to close " + TableName + " DB - File: " + DBFile);
					return intResult;
				}
			}

			return intResult;
		}
		#endregion


		// ========================================================
		// ========================================================
		#region "Handling Low level tables"

		public bool LoadRec(string Filename, out URFileList Rec)
		{
			// Returns false, with Rec holding empty defaults, when no row matches. With duplicate
			// filenames only the first row read is used.
			bool blnResult = false;
			bool DBWasClosed = false;

			Rec = new URFileList();

			try
			{
				if (IsOpen == false)
				{
					clsLog.LogAdd("LoadRec - XXXDatabase was closed - opening it");

					DBWasClosed = true;

					if (OpenDB() == false)
					{
						clsLog.InternalError(ClassName + " - LoadRec - Unable to open/create " + TableName + " DB - File: " + DBFile);
						return blnResult;
					}
				}

				using (System.Data.SQLite.SQLiteCommand Cmd = SQLCon.CreateCommand())
				{
					clsSQLStatement ste = new clsSQLStatement(TableName, clsSQLStatement.eStatementType.Select);
					ste.AddWhere("Filename", Filename);

					Cmd.CommandText = ste.GenerateSQL();

					using (System.Data.SQLite.SQLiteDataReader Rst = Cmd.ExecuteReader())
					{
						if (Rst.Read())
						{
							if (DBToRec(Rst, out Rec))
							{
								blnResult = true;
							}
						}
						Rst.Close();
						Rst.Dispose();
					}
				}
			}
			catch (System.Exception ex)
			{
				clsDisplay.Unhandled(ex, "LoadRec - " + TableName + " - " + Filename);
			}

			if (DBWasClosed)
			{
				if (!CloseDB())
				{
					clsLog.InternalError(ClassName + " - LoadRec - Unable to close " + TableName + " DB - File: " + DBFile);
				}
			}

			return blnResult;
		}

		/// <summary>
		/// Returns the rows affected, 0 on failure. A state of Unknown is resolved by a lookup on
		/// Filename, New inserts, and any other state updates every row with that Filename.
		/// </summary>
		public long SaveRec(URFileList Rec, clsDBSQLite.eRowState RowState)
		{
			long blnResult = 0;
			bool DBWasClosed = false;

			try
			{
				if (this.IsOpen == false)
				{
					clsLog.LogAdd("SaveRec - XXXDatabase was closed - opening it");

					DBWasClosed = true;

					if (OpenDB() == false)
					{
						clsLog.InternalError(ClassName + " - SaveRec - Unable to open/create " + TableName + " DB - File: " + DBFile);
						return blnResult;
					}
				}

				clsSQLStatement ste = new clsSQLStatement(TableName, clsSQLStatement.eStatementType.Select);

				using (System.Data.SQLite.SQLiteCommand Cmd = SQLCon.CreateCommand())
				{
					if (RowState != clsDBSQLite.eRowState.New)
					{
						ste.AddWhere("Filename", Rec.Filename);

						if (RowState == clsDBSQLite.eRowState.Unknown)
						{
							Cmd.CommandText = ste.GenerateSQL();
							using (System.Data.SQLite.SQLiteDataReader Rst = Cmd.ExecuteReader())
							{
								if (Rst.HasRows)
								{ RowState = clsDBSQLite.eRowState.Exist; }
								else { RowState = clsDBSQLite.eRowState.New; }
								Rst.Close();
								Rst.Dispose();
							}
						}
					}

					// Example: Unknown with no matching row becomes New, so an INSERT including
					// Filename is built.
					if (RowState == clsDBSQLite.eRowState.New)
					{
						RecToSQL(Rec, true, ref ste);
						//Insert
						ste.SQLType = clsSQLStatement.eStatementType.Insert;
					}
					else
					{
						// Filename is left out of the updated fields because it is already the
						// WHERE key.
						RecToSQL(Rec, false, ref ste);
						ste.SQLType = clsSQLStatement.eStatementType.Update;
					}

					Cmd.CommandText = ste.GenerateSQL();
					blnResult = Cmd.ExecuteNonQuery();
				}
			}
			catch (System.Exception ex)
			{
				clsDisplay.Unhandled(ex, TableName + " - " + Rec.Filename);
			}

			if (DBWasClosed)
			{
					if (!CloseDB())
					{
						clsLog.InternalError(ClassName + " - SaveRec - Unable to close " + TableName + " DB - File: " + DBFile);
					}
			}

			return blnResult;
		}

		/// <summary>
		/// strFieldName tracks the column being read so that the error message names the one that
		/// failed.
		/// </summary>
		public bool DBToRec(System.Data.SQLite.SQLiteDataReader reader, out URFileList Rec)
		{
			bool blnResult = false;
			string strFieldName = "";
			Rec = new URFileList();

			try
			{
				strFieldName = "Filename";
				Rec.Filename = reader.GetString(reader.GetOrdinal(strFieldName));

				strFieldName = "WriteTimeStamp";
				// Turns the stored ticks back into a DateTime with TicksToDate, the counterpart of
				// DateToTicks used when writing.
				Rec.WriteTimeStamp = clsCommon.TicksToDate(reader.GetInt64(reader.GetOrdinal(strFieldName)));

				strFieldName = "FileSize";
				// Read as a 32-bit value to fit URFileList.FileSize, which is an int.
				Rec.FileSize = reader.GetInt32(reader.GetOrdinal(strFieldName));

				strFieldName = "Action";
				Rec.Action = (eAction)reader.GetInt64(reader.GetOrdinal(strFieldName));

				blnResult = true;
			}
			catch (System.Exception ex)
			{
				clsDisplay.Unhandled(ex, TableName + " - " + strFieldName);
			}

			return blnResult;
		}

		/// <summary>
		/// The field names here must match those in CreateTable and DBToRec. IncludeKeys is true
		/// only for inserts.
		/// </summary>
		public void RecToSQL(URFileList Rec, bool IncludeKeys, ref clsSQLStatement steSQL)
		{
			string strFieldName = "";

			try
			{
				if (IncludeKeys == true)
				{
					strFieldName = "Filename";
					steSQL.AddField(strFieldName, Rec.Filename);
				
				}

				strFieldName = "WriteTimeStamp";
				steSQL.AddField(strFieldName, clsCommon.DateToTicks( Rec.WriteTimeStamp));

				strFieldName = "FileSize";
				steSQL.AddField(strFieldName, Rec.FileSize);

				strFieldName = "Action";
				steSQL.AddField(strFieldName, (long)Rec.Action);
			}
			catch (System.Exception ex)
			{
				clsDisplay.Unhandled(ex, TableName + " - " + strFieldName);
			}
		}
		#endregion

		#endregion
	}

	#region "URFileList - Structure to hold a table's record as  a structure"

	/// <summary>
	/// Holds one FileList row in memory, and its defaults are what LoadRec returns when no row is
	/// found.
	/// </summary>
	public class URFileList
	{
		#region "declaration"

		public string Filename = "";
		public DateTime WriteTimeStamp = DateTime.MinValue;
		public int FileSize = 0;
		public clsTblFileList.eAction Action = clsTblFileList.eAction.None;

		#endregion
	}
	#endregion
}
