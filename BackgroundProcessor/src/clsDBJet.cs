/*
 * Validates a database file path and builds an OLE DB connection string from it, then runs small
 * read-only queries against that file. Init must succeed first, because TableExists and
 * GetDBVersion open a fresh connection from ConnectionString on every call, and it starts empty.
 * Each public method begins with SetupMethod, so LastError and LastMethod describe only the latest
 * call. Failures never throw to the caller: they come back as false or 0 with LastError set.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;

namespace BackgroundProcessor {
    public class clsDBJet {
        #region "Constants"
        private const string ClassName = "clsDBJet";    //used for error handling
        #endregion "Constants"


        /// <summary>
        /// Path given to the constructor; Init checks that it is non-blank and that the file exists
        /// before using it.
        /// </summary>
        public string DBFile = "";

        public string ConnectionString = "";
        /// <summary>
        /// Passed to clsSQLStatement in GetDBVersion, so it decides how that query's SQL text is
        /// generated, even though the connection is OLE DB.
        /// </summary>
        public clsSQLStatement.eDBType DBType = clsSQLStatement.eDBType.SQLServer;
        /// <summary>
        /// Of the three error fields, only Init's catch fills LastException; the other methods set
        /// just LastError.
        /// </summary>
        public Exception LastException = null;
        public string LastError = "";
        public string LastMethod = "";

        #region "Constructor/Destructors/Initializers"

        public clsDBJet(string NewDBFile) {
            DBFile = NewDBFile;
        }


        #endregion "Constructor/Destructors/Initializers"


        #region "Methods"
        public bool Init() {
            //create the connection string and get it ready for db access...

            bool bRet = false;
            SetupMethod("Init");

            try {
                // A blank path fails without an exception, so LastException stays null and only
                // LastError explains the false result.
                if (string.IsNullOrEmpty(DBFile)) {
                    LastError = ClassName + " - Init - DBFile is blank";
                    return bRet;
                }

                //Check existence of db...
                if (!clsCommon.FileExists(DBFile)) {
                    LastError = ClassName + " - Init - DBFile does not exists - " + DBFile;
                    return bRet;
                }

                // Until this line runs, ConnectionString is "", and the other methods fail inside
                // their catch blocks.
                ConnectionString = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + clsCommon.Quote(DBFile);
                bRet = true;
            } catch (Exception ex) {
                LastError = ClassName + " - Init - " + ex.Message;
                LastException = ex;
                clsDisplay.Unhandled(ex, "Init");
            }
            return bRet;
        }

        public bool TableExists(string TableName) {
            //return if this table has been made...
            bool bRet = false;
            SetupMethod("TableExists");
            try {
                using (OleDbConnection myConn = new OleDbConnection(ConnectionString)) {
                    // Doubling "]" keeps a name such as "a]b" inside the bracketed identifier.
                    // "Where 0=1" returns no rows, so only the table's existence is tested: a
                    // missing table makes Fill throw, and the catch leaves bRet false.
                    string mySQL = "Select * from [" + TableName.Replace("]", "]]") + "] Where 0=1";
                    using (OleDbCommand myCmd = new OleDbCommand(mySQL, myConn)) {
                        DataSet ds = new DataSet();
                        using (OleDbDataAdapter da = new OleDbDataAdapter(myCmd)) {
                            da.Fill(ds);
                        }
                    }
                }
                // Reached only if the query ran, which is the sole proof the table exists.
                bRet = true;
            } catch (Exception ex) {
                LastError = ClassName + " - TableExists - " + ex.Message;
                clsDisplay.Unhandled(ex, "TableExists");
            }
            return bRet;
        }

        public long GetDBVersion() {
            long lRet = 0;
            SetupMethod("GetDBVersion");

            try {
                using (OleDbConnection myConn = new OleDbConnection(ConnectionString)) {
                    // Asks clsSQLStatement for a SELECT of the DBVersion field from the Version
                    // table.
                    clsSQLStatement mySQL = new clsSQLStatement("Version", clsSQLStatement.eStatementType.SELECT, DBType);
                    mySQL.AddField("DBVersion");

                    using (OleDbCommand myCmd = new OleDbCommand(mySQL.GenerateSQL(), myConn)) {
                        DataSet ds = new DataSet();
                        using (OleDbDataAdapter da = new OleDbDataAdapter(myCmd)) {
                            da.Fill(ds);
                            DataTable dt = ds.Tables[0];
                            // Only the first column of the first row is read. An empty table, a
                            // failed query and a stored 0 all return 0, so callers can't tell them
                            // apart.
                            if (dt.Rows.Count > 0) {
                                DataRow dr = dt.Rows[0];
                                lRet = clsCommon.ObjectToInt64(dr[0]);
                            }
                        }
                    }
                }
            } catch (Exception ex) {
                LastError = ClassName + " - GetDBVersion - " + ex.Message;
                clsDisplay.Unhandled(ex, "GetDBVersion");
            }

            return lRet;
        }

        #region "Data Helper Methods"

        /// <summary>
        /// Clears the previous call's error state so a stale message is never read as the current
        /// one.
        /// </summary>
        private void SetupMethod(string MethodName) {
            LastException = null;
            LastError = "";
            LastMethod = MethodName;
        }
        #endregion "Data Helper Methods"


        #endregion "Methods"

    }
}
