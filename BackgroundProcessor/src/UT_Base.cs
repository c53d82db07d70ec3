/*
 * Keeps one SQLite database file per table and is the base for table classes, which override
 * CreateTable, CreateIndexes, TableOpen and TableReady as hooks. A caller sets TableName, and
 * optionally FileName and FileFolder, then SetupFile builds DBFile. OpenDB then opens SQLCon and
 * runs the hooks in order, and any failure closes the connection and deletes the file. The
 * remaining helpers run SQL text on the shared SQLCon, and SQLTrans holds the current transaction.
 * Errors are reported through clsLog or clsDisplay.Unhandled and come back as false, 0 or -1
 * rather than as exceptions.
 */
using System.IO;

namespace BackgroundProcessor
{
	public class UT_Base
	{
		//public classes for direct databse updates

		#region "Constructor"

		public string TableName = ""; //User must of put strings in these
		/// <summary>
		/// Read only by SetupFolder, and only when FileFolder is still empty.
		/// </summary>
		public bool UseStorageCard = false;
		public string FileFolder = "";
		public string FileName = "";

		/// <summary>
		/// Built by SetupFolder as FileFolder + FileName with no separator added, so FileFolder
		/// must end with one: "C:\Data\" + "FileList.db" gives "C:\Data\FileList.db".
		/// </summary>
		public string DBFile = "";
		/// <summary>
		/// DBExisted is set by CreateDB just before the connection opens. ReCreated is set only by
		/// DeleteDBIfZeroRows, which uses it to run once.
		/// </summary>
		public bool DBExisted = false;
		public bool ReCreated = false;
		public bool OnStorageCard = false;
		/// <summary>
		/// Becomes true only at the end of a fully successful OpenDB, and CloseDB resets it.
		/// </summary>
		public bool IsOpen = false;

		/// <summary>
		/// Null until CreateDB runs. Most helpers call SQLCon.CreateCommand directly, so they need
		/// OpenDB or CreateDB first.
		/// </summary>
		public System.Data.SQLite.SQLiteConnection SQLCon = null;

		#endregion

		// ======================================================
		#region "create database and tables procedures"
		// ======================================================

		public virtual bool CreateTable()
		{
			// Returning false makes OpenDB close and delete the file whenever the table is missing
			// and a subclass has not overridden this.
			clsLog.InternalError("The base class UT_Base - CreateTable " + TableName + " has been called");
			return false;
		}

		public virtual bool CreateIndexes()
		{
			clsLog.InternalError("The base class UT_Base - CreateIndexes " + TableName + " has been called");
			return false;
		}
		/// <summary>
		/// Called by OpenDB after CreateTable and before CreateIndexes; returning false makes
		/// OpenDB close and delete the file.
		/// </summary>
		public virtual bool TableOpen()
		{
			//its easier for child to override this one to know if the table is opened
			return true;
		}

		public virtual bool TableReady()
		{
			//after open, now after any procedures to start the table like add default data
			return true;
		}

		/// <summary>
		/// Acts only when the file existed before this open, no recreate has happened yet, and
		/// RowCount returns exactly 0. An error count of -1 falls through to false. It then closes,
		/// deletes and reopens, so CreateTable runs on a fresh file, and ReCreated makes any later
		/// call return false.
		/// </summary>
		public bool DeleteDBIfZeroRows()
		{
			//allows users when they open a table to delete an empty table
			if (!DBExisted)
				return false;
			else
				if (ReCreated) //incase of some error in logic so doent get stuck in eternal loop
				return false;
			else
				if (RowCount("") != 0)
				return false;
			else
			{
				DBExisted = false;
				ReCreated = true;
				CloseDB();

				// Lets the Windows Forms message queue run between closing the connection and
				// deleting its file.
				System.Windows.Forms.Application.DoEvents();

				DeleteDB();

				//now recreate using this instance and variables
				return OpenDB();
			}
		}

		/// <summary>
		/// ColumnExist reads the schema of the open connection and returns false on error, so an
		/// error there leads to an ALTER TABLE attempt. The name and type are placed into the SQL
		/// as given.
		/// </summary>
		public clsDBSQLite.eAddNewFieldResult AddNewField(string NewFieldName, string NewFieldDataType)
		{
			if (ColumnExist(NewFieldName))
			{
				return clsDBSQLite.eAddNewFieldResult.NotNeeded;
			}
			else
			{
				string strSQL;

				strSQL = "ALTER TABLE " + TableName + " ADD COLUMN " + NewFieldName + " " + NewFieldDataType;

				if (ExecuteNonQuery(strSQL) == true)
				{
					return clsDBSQLite.eAddNewFieldResult.Success;
				}
				else
					return clsDBSQLite.eAddNewFieldResult.Error;
			}
		}
		#endregion

		// ======================================================
		#region "OpenDB, CreateDB, CreateTable...."
		// ======================================================

		public bool OpenDB()
		{
			// Cleared first so that every failing path below leaves IsOpen false.
			IsOpen = false;

			if (!CreateDB())
			{
				CloseDB();
				// DeleteDB calls CloseDB again, which is harmless because CloseDB handles an
				// already closed or null connection.
				DeleteDB();//this will close and delete - if something funny happens
				return false;
			}
			else
			{
				//if the table was just there then no need to rebuild
				if (TableExist(TableName) == false)
				{
					if (CreateTable() == false)
					{
						CloseDB();
						DeleteDB();
						return false;
					}
				}

				if (TableOpen() == false)
				{
					CloseDB();
					DeleteDB();
					return false;
				}

				if (CreateIndexes() == false)
				{
					CloseDB();
					DeleteDB();
					return false;
				}
				if (TableReady() == false)
				{
					CloseDB();
					DeleteDB();
					return false;
				}

				IsOpen = true;
				return true;
			}
		}

		/// <summary>
		/// Needs DBFile built beforehand by SetupFile, because nothing here builds it. Opening
		/// creates the file when it is missing, and DateTimeFormat=Ticks makes the provider store
		/// DateTime values as tick counts.
		/// </summary>
		public bool CreateDB()
		{
			//fills sqlite and sqlconnection variables

			if (string.IsNullOrEmpty(TableName))
			{
				clsLog.InternalError("CreateDB (base) - Blank Table name");
				return false;
			}
			else
				if (string.IsNullOrEmpty(DBFile))
			{
				clsLog.InternalError("CreateDB (base) - Blank file name and folder - " + TableName);
				return false;
			}
			else
			{
				DBExisted = File.Exists(DBFile);

				SQLCon = new System.Data.SQLite.SQLiteConnection("Data Source=" + DBFile + ";DateTimeFormat=Ticks");

				//also try to open
				try
				{
					SQLCon.Open();
					return true;
				}
				catch (System.Exception ex)
				{
					clsDisplay.Unhandled(ex, "CreateDB - " + DBFile);
					return false;
				}
			}
		}
		#endregion

		// ======================================================
		#region "area used on openof every table"
		// ======================================================
		public bool TableExist(string TableName)
		{
			//test to see if the DataBase has a table with the given name

			try
			{
				// Assigns to the parameter, which hides the field, so the TableName field is left
				// unchanged here.
				TableName = TableName.ToUpper().Trim();

				//create a new data table containign the names of all tables in DB
				System.Data.DataTable dt = SQLCon.GetSchema("Tables");

				System.Data.DataRow row;

				for (int i = 0; i <= dt.Rows.Count - 1; i++)
				{
					row = dt.Rows[i];

					// Column 2 of the "Tables" schema holds the table name. Both sides are
					// upper-cased, so "filelist" matches "FileList".
					if ((row[2].ToString().ToUpper() == TableName))
					{
						return true;
					}
				}
				return false;
			}
			catch (System.Exception ex)
			{
				clsDisplay.Unhandled(ex, TableName);
				return false;
			}
		}
		#endregion

		#region "separate table backup and attach process"

		/// <summary>
		/// Closes the connection so the file can be copied, then reopens it only if it was open on
		/// entry. A failed copy still attempts the reopen, while a failed close skips both the copy
		/// and the reopen.
		/// </summary>
		public bool BackupDB()
		{
			bool blnResult = true;
			bool WasOpen = IsOpen;

			if (string.IsNullOrEmpty(DBFile))
			{
				SetupFile();
			}

			if (!CloseDB())
			{
				clsLog.InternalError("Unable to close database " + TableName + " to make a backup");
				blnResult = false;
			}
			else
			{
				// Backup path is BackupFolder + TableName + a timestamp from DateTimeForFile +
				// ".db", so each backup gets a distinct file name.
				string strTargetFile = clsObjects.BackupFolder +  TableName + clsCommon.DateTimeForFile() + ".db";

				if (clsCommon.CopyFile(DBFile, strTargetFile) ==  false)
				{
					blnResult = false;
				}
				else
				{
					clsLog.LogAdd(TableName + " backed up to " + strTargetFile);
				}

				if (WasOpen)
				{
					if (OpenDB() == false)
					{
						clsLog.InternalError("Unable to open database " + TableName + " after backup");
						blnResult = false;
					}
				}
			}
			return blnResult;
		}


		/// <summary>
		/// Attaches FileFolder + name + ".db" under the same name, so its tables can be used as
		/// name.table on this connection. The parameter hides the TableName field.
		/// </summary>
		public bool AttachTable(string TableName)
		{
			//Attach another table to the current database connection 
			//and then you can do inserts, updates and deletes to the 
			//table you connected to.

			string srcFile = FileFolder + TableName + ".db";
			string COMMAND = "ATTACH DATABASE " + clsCommon.Quote(srcFile) + " AS " + TableName;
			return ExecuteNonQuery(COMMAND);
		}

		/// <summary>
		/// Any failure is swallowed, for example detaching a name that was never attached.
		/// </summary>
		public void DetachTable(string TableName)
		{
			using (System.Data.SQLite.SQLiteCommand Cmd = SQLCon.CreateCommand())
			{
				try
				{
					Cmd.CommandText = "DETACH DATABASE " + TableName;
					Cmd.ExecuteNonQuery();
				}
				catch
				{
				}
			}
		}
		#endregion

		#region "database sizes--file setup and file info"

		public void SetTableName(string NewTableName)
		{
			TableName = NewTableName;
		}

		public void SetFileName(string NewFileName)
		{
			FileName = NewFileName;
		}

		/// <summary>
		/// Fills in FileName from TableName when it is blank. It returns true even when SetupFolder
		/// fails.
		/// </summary>
		public bool SetupFile()
		{
			if (string.IsNullOrEmpty(TableName))
			{
				clsLog.InternalError("SetupFile (base) - Blank Table name");
				return false;
			}
			else
			{
				if (string.IsNullOrEmpty(FileName))
				{
					FileName = TableName;
				}

				SetupFolder();

				return true;
			}
		}

		public bool SetupFolder()
		{
			if (string.IsNullOrEmpty(TableName))
			{
				clsLog.InternalError("SetupFolder (base) - Blank Table name - " + FileName);
				return false;
			}
			else
				if (string.IsNullOrEmpty(FileName))
			{
				clsLog.InternalError("SetupFolder (base) - Blank File name - " + TableName);
				return false;
			}
			else
			{
				// ".db" is added only when the name has no dot anywhere, so "Log.v2" is kept
				// exactly as given.
				if (FileName.IndexOf(".") < 0)
				{
					FileName = FileName + ".db";
				}

				// A FileFolder set beforehand always wins. The storage card folder is chosen only
				// when a card is installed and UseStorageCard is true.
				if (string.IsNullOrEmpty(FileFolder))
				{
					if (clsDBSQLite.StorageCardInstalled && UseStorageCard)
					{
						FileFolder = clsDBSQLite.DBStorageCardFolder;
						OnStorageCard = true;
					}
					else
					{
						FileFolder = clsDBSQLite.DBInternalFolder;
						OnStorageCard = false;
					}
				}

				DBFile = FileFolder + FileName;

				return true;
			}
		}

		/// <summary>
		/// Rebuilds DBFile on every call, and it never doubles the extension because SetupFolder
		/// only adds ".db" when FileName has no dot.
		/// </summary>
		public bool DBExists()
		{
			try
			{
				SetupFile();

				return File.Exists(DBFile);
			}
			catch (System.Exception ex)
			{
				clsDisplay.Unhandled(ex, "DBExists");
				return false;
			}
		}

		public long FileLength()
		{
			SetupFile();

			return clsCommon.GetFileLength(DBFile);
		}

		#endregion

		#region "close database and vacume the file"

		/// <summary>
		/// Disposing an uncommitted transaction rolls it back. The connection is closed and set to
		/// null only when its state is Open, and every path without an exception returns true.
		/// </summary>
		public bool CloseDB()
		{
			//try to close the DB
			try
			{
				if (SQLTrans != null)
				{
					SQLTrans.Dispose();
					SQLTrans = null;
				}

				if (SQLCon != null)
				{
					if (SQLCon.State == System.Data.ConnectionState.Open)
					{
						SQLCon.Close();
						SQLCon.Dispose();
						SQLCon = null;

						IsOpen = false;
						return true;
					}
					else
					{
						IsOpen = false;
						return true;
					}
				}
				else
				{
					IsOpen = false;
					return true;
				}
			}
			catch (System.Exception ex)
			{
				clsDisplay.Unhandled(ex, "CloseDB");
				return false;
			}
		}

		/// <summary>
		/// Needs an open connection. SQLite refuses VACUUM while a transaction is active, so that
		/// case ends in the catch.
		/// </summary>
		public bool VacumeDB()
		{
			if (SQLCon == null)
			{
				clsLog.InternalError("DBVacume - Database connection is null");
				return false;
			}
			else
				if (!(SQLCon.State == System.Data.ConnectionState.Open))
			{
				clsLog.InternalError("DBVacume - Database is not open");
				return false;
			}
			else
			{
				using (System.Data.SQLite.SQLiteCommand Cmd = SQLCon.CreateCommand())
				{
					try
					{
						Cmd.CommandText = "VACUUM";
						Cmd.ExecuteNonQuery();
						return true;
					}
					catch (System.Exception ex)
					{
						clsDisplay.Unhandled(ex, SQLCon.ConnectionString);
						return false;
					}
				}
			}
		}
		#endregion

		#region "deleting and backing up the database"
		/// <summary>
		/// Builds the path if needed and closes the connection before deleting. File.Delete does
		/// not throw when the file is absent.
		/// </summary>
		public bool DeleteDB()
		{
			//deletes the current database. 
			// it will close the database if it was open
			try
			{
				if (string.IsNullOrEmpty(DBFile))
				{
					SetupFile();
				}

				CloseDB();

				System.Windows.Forms.Application.DoEvents();

				File.Delete(DBFile);

				return true;
			}
			catch (System.Exception ex)
			{
				clsDisplay.Unhandled(ex, DBFile);
				return false;
			}
		}
		#endregion

		#region "table field and index functions"
		/// <summary>
		/// Upper-cases the TableName field itself, so it stays upper-case afterwards. In the
		/// "Columns" schema, column 2 holds the table name and column 3 the column name.
		/// </summary>
		public bool ColumnExist(string ColumnName)
		{
			try
			{
				ColumnName = ColumnName.ToUpper().Trim();
				TableName = TableName.ToUpper().Trim();

				//create a new data table containign the names of all columns in DB
				System.Data.DataTable dt = SQLCon.GetSchema("Columns");
				System.Data.DataRow row;

				for (int i = 0; i <= dt.Rows.Count - 1; i++)
				{
					row = dt.Rows[i];

					if ((row[2].ToString().ToUpper() == TableName) && (row[3].ToString().ToUpper() == ColumnName))
					{
						return true;
					}
				}
			}
			catch (System.Exception ex)
			{
				clsDisplay.Unhandled(ex, TableName + " - " + ColumnName);
			}
			return false;
		}

		/// <summary>
		/// Matches schema column 2 against the table and column 5 against the index name, ignoring
		/// case. Errors return false, the same as not found.
		/// </summary>
		public bool IndexExist(string IndexName)
		{
			//test to see if a specific index has been created
			try
			{
				IndexName = IndexName.ToUpper().Trim();
				TableName = TableName.ToUpper().Trim();

				//create a new data table containing the names of all indexes in DB
				System.Data.DataTable dt = SQLCon.GetSchema("Indexes");
				System.Data.DataRow row;

				for (int i = 0; i <= dt.Rows.Count - 1; i++)
				{
					row = dt.Rows[i];

					if ((row[2].ToString().ToUpper() == TableName) && (row[5].ToString().ToUpper() == IndexName))
					{
						return true;
					}
				}
			}
			catch (System.Exception ex)
			{
				clsDisplay.Unhandled(ex, TableName + " - " + IndexName);
			}
			return false;
		}

		/// <summary>
		/// Runs IndexSQL exactly as given.
		/// </summary>
		public bool CreateIndex(string IndexName, string IndexSQL)
		{
			using (System.Data.SQLite.SQLiteCommand Cmd = SQLCon.CreateCommand())
			{
				try
				{
					Cmd.CommandText = IndexSQL;
					Cmd.ExecuteNonQuery();

					return true;
				}
				catch (System.Exception ex)
				{
					clsDisplay.Unhandled(ex, IndexSQL);
					return false;
				}
			}
		}

		public bool DropIndex(string IndexName)
		{
			string sqlCommand = "";

			using (System.Data.SQLite.SQLiteCommand Cmd = SQLCon.CreateCommand())
			{
				try
				{
					sqlCommand = "DROP INDEX IF EXISTS " + IndexName;

					Cmd.CommandText = sqlCommand;
					Cmd.ExecuteNonQuery();

					return true;
					
				}
				catch (System.Exception ex)
				{
					clsDisplay.Unhandled(ex, sqlCommand);
					return false;
				}
			}
		}

		/// <summary>
		/// Drops each index on this table except names starting with "SQLITE_", which SQLite
		/// creates itself and will not drop. A failure stops the loop and leaves the earlier drops
		/// in place.
		/// </summary>
		public bool DropIndexes()
		{
			using (System.Data.DataTable dt = SQLCon.GetSchema("Indexes"))
			{
				using (System.Data.SQLite.SQLiteCommand Cmd = SQLCon.CreateCommand())
				{
					try
					{
						System.Data.DataRow row;
						string IndexName;
						string Table;

						TableName = TableName.ToUpper().Trim();

						for (int i = 0; i <= dt.Rows.Count - 1; i++)
						{
							row = dt.Rows[i];

							Table = row[2].ToString().ToUpper();

							if (Table == TableName)
							{
								IndexName = row[5].ToString().ToUpper();

								if (!IndexName.StartsWith("SQLITE_"))
								{
									Cmd.CommandText = "DROP INDEX IF EXISTS " + IndexName;
									Cmd.ExecuteNonQuery();
								}
							}
						}
						return true;
					}
					catch (System.Exception ex)
					{
						clsDisplay.Unhandled(ex, TableName);
						return false;
					}
				}
			}
		}

		/// <summary>
		/// Drops only the table. The database file stays on disk.
		/// </summary>
		public bool DBDropTable()
		{
			if (string.IsNullOrEmpty(TableName))
			{
				clsLog.InternalError("DBDropTable - Blank table name");
				return false;
			}
			else
				if (SQLCon == null)
			{
				clsLog.InternalError("DBDropTable - Database connection is null");
				return false;
			}
			else
				if (!(SQLCon.State == System.Data.ConnectionState.Open))
			{
				clsLog.InternalError("DBDropTable - Database is not open");
				return false;
			}
			else
			{
				try
				{
					using (System.Data.SQLite.SQLiteCommand Cmd = SQLCon.CreateCommand())
					{
						Cmd.CommandText = "DROP TABLE " + TableName;
						Cmd.ExecuteNonQuery();

						return true;
					}
				}
				catch (System.Exception ex)
				{
					clsDisplay.Unhandled(ex, TableName);
					return false;
				}
			}
		}
		#endregion

		#region "special executes - create, update, delete with transations"

		// ===========
		// Transactions
		// ===========
		public System.Data.SQLite.SQLiteTransaction SQLTrans = null;

		//When you start a transaction it creates a long database lock
		//   so fewer transactions better - like in a sql job script
		public bool TransStart()
		{
			try
			{
				if (SQLCon != null)
				{
					// Replaces any transaction already held in SQLTrans without committing it.
					SQLTrans = SQLCon.BeginTransaction();
					return true;
				}
				else
				{
					return false;
				}
			}
			catch (System.Exception ex)
			{
				clsDisplay.Unhandled(ex, "TransStart");
				return false;
			}
		}

		public bool TransCommit()
		{
			try
			{
				// SQLTrans stays set after commit or rollback, and CloseDB disposes it later.
				if ((SQLCon != null) & (SQLTrans != null))
				{
					SQLTrans.Commit();
					return true;
				}
				else
				{
					return false;
				}
			}
			catch (System.Exception ex)
			{
				clsDisplay.Unhandled(ex, "TransCommit");
				return false;
			}
		}

		public bool TransRollBack()
		{
			try
			{
				if ((SQLCon != null) & (SQLTrans != null))
				{
					SQLTrans.Rollback();
					return true;
				}
				else
				{
					return false;
				}
			}
			catch (System.Exception ex)
			{
				clsDisplay.Unhandled(ex, "TransRollBack");
				return false;
			}
		}

		/// <summary>
		/// RowsReturned receives ExecuteNonQuery's count of rows changed.
		/// </summary>
		public bool ExecuteNonQuery(string strSQL, out int RowsReturned)
		{
			bool blnResult = ExecuteSQLNonQuery(strSQL, out RowsReturned, false);
			return blnResult;
		}

		public bool ExecuteNonQuery(string strSQL)
		{
			int RowsReturned = 0;
			bool blnResult = ExecuteSQLNonQuery(strSQL, out RowsReturned, false);
			return blnResult;
		}

		/// <summary>
		/// Both public overloads pass IgnoreError as false. When it is true, a failure reports
		/// success with 0 rows.
		/// </summary>
		private bool ExecuteSQLNonQuery(string strSQL, out int RowsReturned, bool IgnoreError)
		{
			using (System.Data.SQLite.SQLiteCommand Cmd = SQLCon.CreateCommand())
			{
				try
				{
					Cmd.CommandText = strSQL;

					RowsReturned = Cmd.ExecuteNonQuery();

					return true;
				}
				catch (System.Exception ex)
				{
					if (IgnoreError)
					{
						RowsReturned = 0;
						return true;
					}
					else
					{
						clsDisplay.Unhandled(ex, strSQL);
						RowsReturned = 0;
						return false;
					}
				}
			}
		}

		/// <summary>
		/// Index definitions come only from the CreateIndexes override, so ReIndex rebuilds exactly
		/// what that method creates.
		/// </summary>
		public bool ReIndex()
		{
			if (DropIndexes() == false)
			{
				return false;
			}
			else
				return CreateIndexes();
		}
		#endregion

		#region "area used to get size of a table"

		/// <summary>
		/// Returns -1 after an error, so a caller can tell it from an empty table. WhereClause is
		/// added as raw SQL.
		/// </summary>
		public int RowCount(string WhereClause)
		{
			// Disposed in the finally block rather than through using, so the -1 error return also
			// releases it.
			System.Data.SQLite.SQLiteCommand Cmd = SQLCon.CreateCommand();

			object result = null;

			try
			{
				Cmd.CommandText = "SELECT COUNT(*) FROM " + TableName;
				if (!string.IsNullOrEmpty(WhereClause))
				{
					Cmd.CommandText = Cmd.CommandText + " WHERE " + WhereClause;
				}

				// Example: with WhereClause "Action = 10" the SQL is "SELECT COUNT(*) FROM
				// FileList WHERE Action = 10".
				result = Cmd.ExecuteScalar();
				if ((result != null) && !(result == System.DBNull.Value))
				{
					return System.Convert.ToInt32(result);
				}
				else
				{
					return 0;
				}
			}
			catch (System.Exception ex)
			{
				clsDisplay.Unhandled(ex, TableName);
				return -1;
			}
			finally
			{
				if (Cmd != null)
					Cmd.Dispose();
			}
		}

		public bool RowExist(string WhereClause)
		{
			using (System.Data.SQLite.SQLiteCommand Cmd = SQLCon.CreateCommand())
			{
				try
				{
					Cmd.CommandText = "SELECT * FROM " + TableName;
					if (!string.IsNullOrEmpty(WhereClause))
					{
						Cmd.CommandText = Cmd.CommandText + " WHERE " + WhereClause;
					}

					using (System.Data.SQLite.SQLiteDataReader Rst = Cmd.ExecuteReader())
					{
						// Only checks HasRows without reading, so a match costs one query with no
						// row reading.
						if (Rst.HasRows)
						{
							return true;
						}
					}
					return false;
				}
				catch (System.Exception ex)
				{
					clsDisplay.Unhandled(ex, TableName);
					return false;
				}
			}
		}

		/// <summary>
		/// Returns 0 for no row, DBNull or an error, so a caller cannot tell these apart from a
		/// real 0.
		/// </summary>
		public long ExecuteScalarInt64(string SQL)
		{
			using (System.Data.SQLite.SQLiteCommand Cmd = SQLCon.CreateCommand())
			{

				object result = null;
				long lngResult = 0;

				try
				{
					Cmd.CommandText = SQL;
					result = Cmd.ExecuteScalar();
					if ((result != null) && !(result == System.DBNull.Value))
					{
						lngResult = System.Convert.ToInt64(result);
					}
				}
				catch (System.Exception ex)
				{
					clsDisplay.Unhandled(ex, TableName);
				}

				return lngResult;
			}
		}

		/// <summary>
		/// True means the query ran, and Result can still be null or DBNull when no value came
		/// back.
		/// </summary>
		public bool ExecuteScalar(string SQL, out object Result)
		{
			using (System.Data.SQLite.SQLiteCommand Cmd = SQLCon.CreateCommand())
			{
				Result = null;
				bool blnResult = false;

				try
				{
					Cmd.CommandText = SQL;
					Result = Cmd.ExecuteScalar();
					blnResult = true;
				}
				catch (System.Exception ex)
				{
					clsDisplay.Unhandled(ex, TableName);
				}

				return blnResult;
			}
		}
		#endregion
	}
}
