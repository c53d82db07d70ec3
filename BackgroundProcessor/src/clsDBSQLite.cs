/*
 * Static helpers run SQLite work on a caller-supplied connection: opening a file, closing,
 * counting and testing for rows, running non-query commands and VACUUM, and converting dates to
 * and from tick counts. Most failures are caught, reported through clsDisplay.Unhandled (screen
 * plus log), and turned into false, 0 or an empty string rather than thrown, so callers must check
 * return values. Dates are stored as DateTime.Ticks longs, matching the DateTimeFormat=Ticks
 * option set when a connection is opened. A zMeta table, keyed by TableName plus ItemName, holds
 * loose values; UpdateMetaEntry creates it on first write, and GetMetaEntry and DeleteMetaEntry
 * treat a missing zMeta as empty rather than as an error.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.Globalization;
using BackgroundProcessor;

namespace BackgroundProcessor
{
    /// <summary>
    /// Every member is static, and the abstract modifier stops the class from being instantiated,
    /// so it serves only as a container.
    /// </summary>
    public abstract class clsDBSQLite
    {
        public const string ErrDBNotOpen = "Database is not open";
        public const string ErrDBIsNull = "Database connection is null";
        public const string ErrDBBlankTable = "Blank table name";

        public enum eAddNewFieldResult : byte
        {
            Success = 0, NotNeeded = 1, Error = 2
        }
        public enum eRowState : byte
        {
            Unknown = 0, New = 1, Exist = 2
        }


        #region Core database



        /// <summary>
        /// SQLCon is overwritten with a new connection only once DBFile passes the blank check.
        /// With System.Data.SQLite's default settings, opening a path that does not exist creates
        /// the file. DateTimeFormat=Ticks makes the provider store DateTime values as tick counts,
        /// the same form produced by DateToTicks.
        /// </summary>
        public static bool OpenDB(string DBFile, string TableName, ref SQLiteConnection SQLCon, out string msg)
        {
            msg = "";

            // On a blank path, SQLCon is left exactly as the caller passed it, and TableName is
            // used only to make the message readable.
            if (string.IsNullOrEmpty(DBFile))
            {
                msg = "OpenDB - Blank DBFile for " + TableName;
                return false;
            }

            // Open or Create database
            SQLCon = new SQLiteConnection("Data Source=" + DBFile + ";DateTimeFormat=Ticks");

            // If Open throws, SQLCon still holds the new, unopened connection, and msg carries the
            // exception text for the caller.
            try
            {
                SQLCon.Open();
                return true;
            }
            catch (Exception e)
            {
                msg = e.Message;
                clsDisplay.Unhandled(e, DBFile);
                return false;
            }
        }
        /// <summary>
        /// The transaction is disposed before the connection is closed, so it is never disposed
        /// after its connection has already gone.
        /// </summary>
        public static bool DBClose(SQLiteConnection DBCon, SQLiteTransaction DBTrans)
        {
            if (DBTrans != null)
            {
                DBTrans.Dispose();
                DBTrans = null;
            }
            return DBClose(DBCon);
        }

        /// <summary>
        /// Returns true only when an open connection was actually closed and disposed. A null
        /// connection, one that is already closed and a failure during close all give false, so
        /// false does not by itself mean an error.
        /// </summary>
        public static bool DBClose(SQLiteConnection DBCon)
        {
            try
            {
                if (DBCon != null)
                {
                    if (DBCon.State == ConnectionState.Open)
                    {
                        DBCon.Close();
                        DBCon.Dispose();
                        DBCon = null;
                        return true;
                    }
                    else
                    {
                        // Already closed
                        return false;
                    }
                }
                else
                {
                    // Never was open
                    return false;
                }
            }
            catch (Exception e)
            {
                clsDisplay.Unhandled(e, "DBClose");
                return false;
            }
        }

        /// <summary>
        /// WhereClause is added verbatim after WHERE, so it must be a complete SQL condition
        /// without the keyword. For example, table "T" with "ItemName = 'x'" runs SELECT COUNT(*)
        /// FROM T WHERE ItemName = 'x'. An error returns 0, the same value as an empty table.
        /// </summary>
        public static int RowCount(SQLiteConnection DBCon, string TableName, string WhereClause)
        {
            using (SQLiteCommand DBCmd = DBCon.CreateCommand())
            {
                object va = null;
                try
                {
                    DBCmd.CommandText = "SELECT COUNT(*) FROM " + TableName;
                    if (!string.IsNullOrEmpty(WhereClause))
                    {
                        DBCmd.CommandText += " WHERE " + WhereClause;
                    }

                    va = DBCmd.ExecuteScalar();
                    if (va != null)
                    {
                        // SQLite returns COUNT(*) as a 64-bit integer, which is narrowed to int
                        // here.
                        return Convert.ToInt32(va);
                    }
                    else
                    {
                        return 0;
                    }
                }
                catch (Exception e)
                {
                    clsDisplay.Unhandled(e, TableName);
                    return 0;
                }
            }
        }
        /// <summary>
        /// Looks up the table's row in sqlite_master (type 'table', matching tbl_name) and returns
        /// its stored CREATE statement. Index 4 is the sql column when sqlite_master's columns come
        /// back in table order. It returns "" when no row matches or when an error occurs.
        /// </summary>
        public static string GetTableCreateSQL(SQLiteConnection DBCon, string TableName)
        {
            // Get create statement for table in SQLite

            string strRet = "";

            try
            {
                using (SQLiteCommand DBCmd = DBCon.CreateCommand())
                {
                    clsSQLStatement S = new clsSQLStatement("sqlite_master", clsSQLStatement.eStatementType.Select);
                    S.AddWhere("type", "table");
                    S.AddWhere("tbl_name", TableName);
                    DBCmd.CommandText = S.GenerateSQL();

                    using (SQLiteDataReader rdr = DBCmd.ExecuteReader())
                    {
                        if (rdr.HasRows)
                        {
                            // Only the first matching row is read.
                            rdr.Read();
                            strRet = rdr[4].ToString();
                        }
                        rdr.Close();
                    }
                }


            }
            catch (Exception e)
            {
                clsDisplay.Unhandled(e, TableName);
            }
            return strRet;
        }
        /// <summary>
        /// Convenience overload that drops the error message and keeps only the affected row count.
        /// </summary>
        public static bool ExecuteNonQuery(SQLiteConnection SQLCon, string strSQL, out int RowsReturned)
        {
            string msg = "";
            return ExecuteNonQuery(SQLCon, strSQL, out RowsReturned, out msg);
        }

        /// <summary>
        /// Convenience overload that drops the row count and keeps only the error message.
        /// </summary>
        public static bool ExecuteNonQuery(SQLiteConnection SQLCon, string strSQL, out string msg)
        {
            int RowsReturned = 0;
            return ExecuteNonQuery(SQLCon, strSQL, out RowsReturned, out msg);
        }

        /// <summary>
        /// The core non-query runner used by the two overloads above. On success, RowsReturned is
        /// the provider's count of changed rows. On failure it is 0, msg holds the exception text,
        /// and the SQL text is passed to the error display as context.
        /// </summary>
        public static bool ExecuteNonQuery(SQLiteConnection SQLCon, string strSQL, out int RowsReturned, out string msg)
        {
            msg = "";

            using (SQLiteCommand SQLCmd = SQLCon.CreateCommand())
            {
                try
                {
                    SQLCmd.CommandText = strSQL;
                    RowsReturned = SQLCmd.ExecuteNonQuery();
                    return true;
                }
                catch (Exception e)
                {
                    msg = e.Message;
                    clsDisplay.Unhandled(e, strSQL);
                    RowsReturned = 0;
                    return false;
                }
            }
        }
        /// <summary>
        /// Behaves like ExecuteNonQuery except that failures are not shown or logged; they come
        /// back only through the false return value and msg.
        /// </summary>
        public static bool ExecuteNonQueryNoErrorLog(SQLiteConnection SQLCon, string strSQL, out int RowsReturned, out string msg)
        {
            msg = "";

            using (SQLiteCommand SQLCmd = SQLCon.CreateCommand())
            {
                try
                {
                    SQLCmd.CommandText = strSQL;
                    RowsReturned = SQLCmd.ExecuteNonQuery();
                    return true;
                }
                catch (Exception e)
                {
                    msg = e.Message;
                    RowsReturned = 0;
                    return false;
                }
            }
        }
        /// <summary>
        /// VACUUM rewrites the whole database file to reclaim free pages. The null and open checks
        /// log through clsLog only, nothing is shown on screen, and false is returned before any
        /// command is created.
        /// </summary>
        public static bool DBVacume(SQLiteConnection DBCon)
        {
            // Compress unused space in database
            // Can take a long time

            if (DBCon == null)
            {
                clsLog.LogError("DBVacume - DBConn is null");
                return false;
            }
            else if (DBCon.State != ConnectionState.Open)
            {
                clsLog.LogError("DBVacume - DBConn is not open");
                return false;
            }

            SQLiteCommand DBCmd = DBCon.CreateCommand();
            try
            {
                DBCmd.CommandText = "VACUUM";
                DBCmd.ExecuteNonQuery();
                return true;
            }
            catch (Exception e)
            {
                clsDisplay.Unhandled(e, DBCon.ConnectionString);
                return false;
            }
            finally
            {
                if (DBCmd != null)
                    DBCmd.Dispose();
            }
        }

        /// <summary>
        /// Appends a "name TYPE" pair to a comma-separated column list, trimming the name and
        /// upper-casing the type. For example, "" with ("Id ", " integer") gives "Id INTEGER", and
        /// then ("Name", "text") gives "Id INTEGER, Name TEXT".
        /// </summary>
        public static void DBAddInsertField(ref string ExistingFields, string NewFieldName, string NewFieldDataType)
        {
            if (string.IsNullOrEmpty(ExistingFields))
            {
                ExistingFields = NewFieldName.Trim() + " " + NewFieldDataType.Trim().ToUpper();
            }
            else
            {
                ExistingFields += ", " + NewFieldName.Trim() + " " + NewFieldDataType.Trim().ToUpper();
            }
        }

        public static long NowToDB()
        {
            // Uses local time, not UTC, so the stored ticks carry no time zone.
            return DateToTicks(DateTime.Now);
        }

        public static long DateToTicks(DateTime aDate)
        {
            return aDate.Ticks;
        }

        /// <summary>
        /// Negative tick values are logged as an internal error and mapped to DateTime.MinValue.
        /// Values above DateTime.MaxValue.Ticks make the DateTime constructor throw
        /// ArgumentOutOfRangeException, which this method does not catch.
        /// </summary>
        public static DateTime TicksToDate(long Ticks)
        {
            if (Ticks < 0)
            {
                clsLog.InternalError("TicksToDate - Invalid DBDate - " + Ticks.ToString());
                return DateTime.MinValue;
            }

            return new DateTime(Convert.ToInt64(Ticks.ToString(), CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Compares names case-insensitively against column 2 of the provider's "Tables" schema,
        /// which holds the table name. Only the argument is trimmed; the schema names are compared
        /// as they are.
        /// </summary>
        public static bool TableExist(SQLiteConnection DBCon, string TableName)
        {
            try
            {
                TableName = TableName.ToUpper().Trim();
                System.Data.DataTable Schema = DBCon.GetSchema("Tables");

                foreach (System.Data.DataRow Tbl in Schema.Rows)
                {
                    if (Tbl[2].ToString().ToUpper() == TableName)
                    {
                        return true;
                    }
                }

                return false;
            }
            catch (Exception e)
            {
                clsDisplay.Unhandled(e, "TableExist - " + TableName);
                return false;
            }
        }

        /// <summary>
        /// Returns true as soon as the query yields any row, and the using block disposes the
        /// reader on that early return. WhereClause follows the same verbatim rule as in RowCount,
        /// and an error returns false, the same result as "no row".
        /// </summary>
        public static bool RowExist(SQLiteConnection DBCon, string TableName, string WhereClause)
        {
            using (SQLiteCommand DBCmd = DBCon.CreateCommand())
            {
                try
                {
                    DBCmd.CommandText = "SELECT * FROM " + TableName;
                    if (!string.IsNullOrEmpty(WhereClause))
                    {
                        DBCmd.CommandText += " WHERE " + WhereClause;
                    }

                    using (SQLiteDataReader rdr = DBCmd.ExecuteReader())
                    {
                        if (rdr.HasRows)
                        {
                            return true;
                        }
                    }
                    return false;
                }
                catch (Exception e)
                {
                    clsDisplay.Unhandled(e, "RowExist - " + TableName);
                    return false;
                }
            }
        }
        /// <summary>
        /// Goes through clsDisplay.Error, so the text is shown on screen with an ERROR prefix and
        /// is also logged.
        /// </summary>
        public static void DatabaseProblem(string msg)
        {
            // Called when a database problem occurs

            clsDisplay.Error(msg);
        }

        /// <summary>
        /// Location of internal SQLit database
        /// </summary>
        public static string DBInternalFolder = "";

        /// <summary>
        /// Location of external SQLit database
        /// </summary>
        public static string DBStorageCardFolder = "";

        /// <summary>
        /// Setting that is used by various code to choose which data location
        /// </summary>
        public static bool StorageCardInstalled = false;

        //*****************************************************
        // zMeta
        //*****************************************************

        private static bool CreateMetaTable(SQLiteConnection DBConnection)
        {
            // Create a metadata table, used for keeping track of things that

            // not repesented in other tables

            bool Success = false;

            // Builds a CREATE statement for zMeta with five columns. UpdateMetaEntry's insert
            // fills only TableName, ItemName and ItemValue, so Encrypted and Flags stay NULL for
            // rows written by this class.
            clsSQLStatement S = new clsSQLStatement("zMeta", clsSQLStatement.eStatementType.Create, clsSQLStatement.eDBType.SQLite);

            S.AddColumn("TableName", "TEXT");
            S.AddColumn("ItemName", "TEXT");
            S.AddColumn("ItemValue", "TEXT");
            S.AddColumn("Encrypted", "NUMERIC");
            S.AddColumn("Flags", "TEXT");

            string sqlCreate = S.GenerateSQL();

            using (SQLiteCommand DBCmd = DBConnection.CreateCommand())
            {
                try
                {
                    DBCmd.CommandText = sqlCreate;
                    int iNoRows = DBCmd.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    clsDisplay.Unhandled(e, sqlCreate);
                    return false;
                }
            }

            // Reached only after the CREATE ran without throwing; any failure has already returned
            // false.
            Success = true;
            return Success;
        }

        /// <summary>
        /// The date is converted with clsCommon.DateToTicks and stored as its decimal string, which
        /// GetMetaEntryDate later parses back.
        /// </summary>
        public static bool UpdateMetaEntry(SQLiteConnection DBConnection, string TableName, string ItemName, DateTime ItemValue)
        {
            // Save a date Item

            return UpdateMetaEntry(DBConnection, TableName, ItemName, clsCommon.DateToTicks(ItemValue).ToString());
        }

        /// <summary>
        /// Works as an upsert: it creates zMeta if it is missing, then updates the matching row or
        /// inserts a new one. Exactly one changed row counts as success, so if two rows share the
        /// same TableName and ItemName, the update changes both but still returns false.
        /// </summary>
        public static bool UpdateMetaEntry(SQLiteConnection DBConnection, string TableName, string ItemName, string ItemValue)
        {
            // Save in the meta table

            bool Success = false;

            if (!TableExist(DBConnection, "zMeta"))
            {
                if (!CreateMetaTable(DBConnection))
                {
                    return false;
                }
            }

            clsSQLStatement S = new clsSQLStatement("zMeta", clsSQLStatement.eStatementType.Update, clsSQLStatement.eDBType.SQLite);

            S.AddField("ItemValue", ItemValue);
            S.AddWhere("TableName", TableName);
            S.AddWhere("ItemName", ItemName);


            // The UPDATE statement's WhereClause is reused for the existence check, so the check
            // and the update match exactly the same rows.
            if (RowExist(DBConnection, "zMeta", S.WhereClause))
            {
                // Update
                using (SQLiteCommand DBCmd = DBConnection.CreateCommand())
                {
                    try
                    {
                        DBCmd.CommandText = S.GenerateSQL();
                        int iNoRows = DBCmd.ExecuteNonQuery();

                        if (iNoRows != 1)
                        {
                            clsLog.LogError("UpdateMetaEntry updated " + iNoRows.ToString() + " rows");
                            return false;
                        }
                    }
                    catch (Exception e)
                    {
                        clsDisplay.Unhandled(e, "UpdateMetaEntry");
                        return false;
                    }
                }
                Success = true;
            }
            else
            {
                // This insert branch runs when no row matched, including the case where zMeta was
                // just created.
                clsSQLStatement S2 = new clsSQLStatement("zMeta", clsSQLStatement.eStatementType.Insert, clsSQLStatement.eDBType.SQLite);
                S2.AddField("TableName", TableName);
                S2.AddField("ItemName", ItemName);
                S2.AddField("ItemValue", ItemValue);

                // Insert
                using (SQLiteCommand DBCmd = DBConnection.CreateCommand())
                {
                    try
                    {
                        DBCmd.CommandText = S2.GenerateSQL();
                        int iNoRows = DBCmd.ExecuteNonQuery();

                        if (iNoRows != 1)
                        {
                            clsLog.LogError("UpdateMetaEntry inserted " + iNoRows.ToString() + " rows");
                            return false;
                        }
                    }
                    catch (Exception e)
                    {
                        clsDisplay.Unhandled(e, "UpdateMetaEntry");
                        return false;
                    }
                }
                Success = true;
            }

            return Success;
        }

        /// <summary>
        /// A missing zMeta returns true because there is nothing to delete. A delete that matches
        /// zero rows also returns true, since the row count is not checked.
        /// </summary>
        public static bool DeleteMetaEntry(SQLiteConnection DBConnection, string TableName, string ItemName)
        {
            // Delete row from the database

            bool Success = false;

            if (!TableExist(DBConnection, "zMeta"))
            {
                return true;
            }

            clsSQLStatement S = new clsSQLStatement("zMeta", clsSQLStatement.eStatementType.Delete, clsSQLStatement.eDBType.SQLite);

            S.AddWhere("TableName", TableName);
            S.AddWhere("ItemName", ItemName);

            string sqlDelete = S.GenerateSQL();

            using (SQLiteCommand DBCmd = DBConnection.CreateCommand())
            {
                try
                {
                    DBCmd.CommandText = sqlDelete;
                    int noRows = DBCmd.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    clsDisplay.Unhandled(e, sqlDelete);
                    return false;
                }
            }

            Success = true;
            return Success;
        }

        /// <summary>
        /// Returns the ItemValue of the first matching row. A missing table, a missing row, a NULL
        /// value and a query error all return "".
        /// </summary>
        public static string GetMetaEntry(SQLiteConnection DBConnection, string TableName, string ItemName)
        {
            // Lookup single meta entry

            string RetVal = "";

            if (!TableExist(DBConnection, "zMeta"))
            {
                return "";
            }

            clsSQLStatement S = new clsSQLStatement("zMeta", clsSQLStatement.eStatementType.Select, clsSQLStatement.eDBType.SQLite);

            S.AddField("ItemValue");
            S.AddWhere("TableName", TableName);
            S.AddWhere("ItemName", ItemName);

            string SQL = S.GenerateSQL();

            try
            {
                using (SQLiteCommand DBCmd = DBConnection.CreateCommand())
                {
                    DBCmd.CommandText = SQL;
                    using (SQLiteDataReader rdr = DBCmd.ExecuteReader())
                    {
                        if (rdr.Read())
                        {
                            if (!rdr.IsDBNull(0))
                            {
                                RetVal = rdr.GetString(0);
                            }
                        }
                        rdr.Close();
                    }
                }
            }
            catch (Exception e)
            {
                clsDisplay.Unhandled(e, SQL);
            }
            return RetVal;
        }

        /// <summary>
        /// Only a stored value that clsCommon.IsInt64 accepts is converted. For example, "12345"
        /// becomes a DateTime of 12345 ticks, while "", "abc" or a missing entry gives
        /// DateTime.MinValue.
        /// </summary>
        public static DateTime GetMetaEntryDate(SQLiteConnection DBConnection, string TableName, string ItemName)
        {
            // Lookup From metatable

            DateTime RetVal = DateTime.MinValue;

            string TEMP = GetMetaEntry(DBConnection, TableName, ItemName);

            if (clsCommon.IsInt64(TEMP))
            {
                RetVal = clsCommon.TicksToDate(Convert.ToInt64(TEMP));
            }

            return RetVal;
        }

        #endregion
    }
}
