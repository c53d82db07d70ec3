/*
 * Field names and their already-formatted values collect in two lists, and WHERE and ORDER BY text
 * build up, through the Add calls. GenerateSQL joins them into one statement only when it runs.
 * Values are formatted at the moment they are added, so DBType must be set, by the constructor or
 * the field, before any DateTime value is added. The statement type decides which of the collected
 * parts GenerateSQL uses.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace BackgroundProcessor
{
    /// <summary>
    /// Builds SELECT, INSERT, UPDATE, DELETE and CREATE TABLE text for one table. Callers run the
    /// text GenerateSQL returns, so the values are written into it: strings single-quoted, numbers
    /// in the invariant culture, and dates in the form of the database type.
    /// </summary>
    public class clsSQLStatement
    {
        public const string ClassName = "clsSQLStatement";

        // MS, MDB and JET are the one Jet/Access kind; SQL and SQLServer are one kind
        public enum eDBType : byte
        {
            SQLite = 0,
            SQLServer = 1,
            SQL = 1,
            /// <summary>
            /// Equal values make JET, MS and MDB the same member, so the JET case in FormatValue
            /// also matches MS and MDB.
            /// </summary>
            JET = 2,
            MS = 2,
            MDB = 2
        }

        public enum eStatementType : byte
        {
            Select = 0,
            /// <summary>
            /// SELECT equals Select, so either name selects the same case in GenerateSQL.
            /// </summary>
            SELECT = 0,
            Insert = 1,
            Update = 2,
            Delete = 3,
            Create = 4
        }

        public string TableName = "";
        /// <summary>
        /// Stays Select unless a constructor is given a statement type; the table-and-database
        /// constructor leaves it as Select.
        /// </summary>
        public eStatementType SQLType = eStatementType.Select;
        /// <summary>
        /// SQLite by default, so dates are written as ticks.
        /// </summary>
        public eDBType DBType = eDBType.SQLite;
        /// <summary>
        /// Public, so a caller can set raw condition text. AddWhere then appends to whatever is
        /// already here, joined with AND.
        /// </summary>
        public string WhereClause = "";

        /// <summary>
        /// FieldNames and FieldValues line up by index. AddValue adds to or updates both together,
        /// and GenerateSQL pairs them by index.
        /// </summary>
        private List<string> FieldNames = new List<string>();
        private List<string> FieldValues = new List<string>();
        private string OrderClause = "";

        #region "Constructors"

        public clsSQLStatement(string Table, eStatementType StatementType)
        {
            TableName = Table;
            SQLType = StatementType;
        }

        public clsSQLStatement(string Table, eStatementType StatementType, eDBType DatabaseType)
        {
            TableName = Table;
            SQLType = StatementType;
            DBType = DatabaseType;
        }

        public clsSQLStatement(string Table, eDBType DatabaseType)
        {
            TableName = Table;
            DBType = DatabaseType;
        }

        #endregion

        #region "Fields, Where & Order"

        // a field of a select list
        public void AddField(string FieldName)
        {
            // The value is empty because only the name is used in a select list.
            AddValue(FieldName, "");
        }

        public void AddField(string FieldName, string Value)
        {
            AddValue(FieldName, FormatValue(Value));
        }

        public void AddField(string FieldName, long Value)
        {
            AddValue(FieldName, FormatValue(Value));
        }

        public void AddField(string FieldName, double Value)
        {
            AddValue(FieldName, FormatValue(Value));
        }

        public void AddField(string FieldName, decimal Value)
        {
            AddValue(FieldName, FormatValue(Value));
        }

        public void AddField(string FieldName, DateTime Value)
        {
            AddValue(FieldName, FormatValue(Value));
        }

        // a column of a CREATE TABLE statement
        public void AddColumn(string ColumnName, string ColumnType)
        {
            // The type is trimmed and upper-cased, so " integer" is written as INTEGER.
            AddValue(ColumnName, ColumnType.Trim().ToUpper());
        }

        public void AddWhere(string FieldName, string Value)
        {
            // Only equality tests are built, one condition per call. AddWhere("Code", "A") then
            // AddWhere("ID", 5) gives Code = 'A' AND ID = 5.
            AppendWhere(FieldName + " = " + FormatValue(Value));
        }

        public void AddWhere(string FieldName, long Value)
        {
            AppendWhere(FieldName + " = " + FormatValue(Value));
        }

        public void AddOrder(string FieldName)
        {
            if (string.IsNullOrEmpty(OrderClause)) OrderClause = FieldName; else OrderClause += ", " + FieldName;
        }

        #endregion

        #region "Generate"

        public string GenerateSQL()
        {
            string strSQL = "";
            string strWhere = string.IsNullOrEmpty(WhereClause) ? "" : " WHERE " + WhereClause;

            switch (SQLType)
            {
                case eStatementType.Select:
                    // With no fields, the list is *. For example, table Parts with AddField("ID"),
                    // AddWhere("Code", "x") and AddOrder("ID") gives SELECT ID FROM Parts WHERE
                    // Code = 'x' ORDER BY ID.
                    strSQL = "SELECT " + (FieldNames.Count == 0 ? "*" : string.Join(", ", FieldNames)) + " FROM " + TableName + strWhere;
                    if (!string.IsNullOrEmpty(OrderClause)) strSQL += " ORDER BY " + OrderClause;
                    break;

                case eStatementType.Insert:
                    // Insert uses neither the WHERE text nor the ORDER BY text.
                    strSQL = "INSERT INTO " + TableName + " (" + string.Join(", ", FieldNames) + ") VALUES (" + string.Join(", ", FieldValues) + ")";
                    break;

                case eStatementType.Update:
                    List<string> Sets = new List<string>();
                    for (int i = 0; i < FieldNames.Count; i++) Sets.Add(FieldNames[i] + " = " + FieldValues[i]);
                    // An empty WhereClause adds no WHERE, so the update applies to every row.
                    // Delete below behaves the same way.
                    strSQL = "UPDATE " + TableName + " SET " + string.Join(", ", Sets) + strWhere;
                    break;

                case eStatementType.Delete:
                    strSQL = "DELETE FROM " + TableName + strWhere;
                    break;

                case eStatementType.Create:
                    List<string> Columns = new List<string>();
                    // Each column is written as name, space, type, giving for example CREATE TABLE
                    // Parts (ID INTEGER, Name TEXT).
                    for (int i = 0; i < FieldNames.Count; i++) Columns.Add(FieldNames[i] + " " + FieldValues[i]);
                    strSQL = "CREATE TABLE " + TableName + " (" + string.Join(", ", Columns) + ")";
                    break;
            }

            // A statement type with no case here gives empty text.
            return strSQL;
        }

        #endregion

        #region "Helpers"

        // a field named twice keeps the last value, so an update switched to an insert can add its key
        private void AddValue(string FieldName, string Value)
        {
            // IndexOf compares case-sensitively, so ID and id are kept as two separate fields.
            int intIndex = FieldNames.IndexOf(FieldName);
            if (intIndex >= 0)
            {
                FieldValues[intIndex] = Value;
                return;
            }
            FieldNames.Add(FieldName);
            FieldValues.Add(Value);
        }

        private void AppendWhere(string Condition)
        {
            if (string.IsNullOrEmpty(WhereClause)) WhereClause = Condition; else WhereClause += " AND " + Condition;
        }

        private string FormatValue(string Value)
        {
            return clsCommon.SingleQuote(Value);
        }

        private string FormatValue(long Value)
        {
            return Value.ToString(CultureInfo.InvariantCulture);
        }

        private string FormatValue(double Value)
        {
            // The round-trip format keeps every digit needed to read the same double back. The
            // invariant culture always writes a decimal point, never a comma, so 0.1 is written as
            // 0.1 in every culture.
            return Value.ToString("R", CultureInfo.InvariantCulture);
        }

        private string FormatValue(decimal Value)
        {
            return Value.ToString(CultureInfo.InvariantCulture);
        }

        private string FormatValue(DateTime Value)
        {
            switch (DBType)
            {
                // Jet date literals are enclosed in # signs. The pattern yyyy-MM-dd HH:mm:ss drops
                // fractions of a second, as the SQL Server form below also does.
                case eDBType.JET:
                    return "#" + Value.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + "#";
                case eDBType.SQLServer:
                    return "'" + Value.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + "'";
                default:
                    // SQLite, and any other type, stores the date as its tick count from
                    // clsCommon.DateToTicks, written as a plain integer.
                    return FormatValue(clsCommon.DateToTicks(Value));
            }
        }

        #endregion
    }
}
