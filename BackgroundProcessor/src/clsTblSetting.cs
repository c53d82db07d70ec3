/*
 * Reads and writes named settings in one Setting table through OleDb, where each row holds an
 * upper-cased ItemName, a text ItemValue, an ItemEncrypt flag and an ItemUpdate time. GetValue is
 * the single read path: the typed getters convert its text, and the typed SetValue overloads turn
 * their values into text and pass them to the string SetValue, which chooses insert or update by
 * calling ValueExist. Each public data method opens the shared connection when IsOpen is false and
 * closes it again only if that method did the opening, so a caller can keep one connection open
 * across many calls by using OpenDB and CloseDB. Values flagged as encrypted pass through a
 * BlowfishSimple built from the key given to SetupEncryption. Failures inside these methods are
 * caught and recorded in LastError and ErrorDetected rather than thrown to the caller.
 */
using System;
using System.Data.OleDb;
using System.Text;

// this file is designed to interact with the Setting table//

namespace BackgroundProcessor
{
    public class clsTblSetting
    {
        private const string ClassName = "clsTblSetting";
        /// <summary>
        /// Every SQL statement in the class is built from this public name, including the
        /// hand-written ones in ValueExist, IsValueEncrypted and RowCount, so changing it redirects
        /// all reads and writes.
        /// </summary>
        public string TableName = "Setting";

        public string ConnectionString = ""; // connection string to data source
        /// <summary>
        /// Passed only to clsSQLStatement when GetValue, SetValue and RemoveValue generate SQL; the
        /// hand-written queries elsewhere do not use it.
        /// </summary>
        public clsSQLStatement.eDBType DBType = clsSQLStatement.eDBType.SQLServer; // defines the database type

        /// <summary>
        /// The data methods test this flag, not the connection's own state, to decide whether to
        /// open and later close; OpenDB sets it and CloseDB clears it.
        /// </summary>
        public bool IsOpen = false;
        public System.Data.OleDb.OleDbConnection _connection = null;

        public Exception LastException = new Exception();
        public string LastError = "";
        /// <summary>
        /// Starts true and is cleared only by ResetError, which OpenDB calls; Error and Unhandled
        /// set it, so after a failure it stays true until the next OpenDB.
        /// </summary>
        public bool ErrorDetected = true;
        private string _EncryptKey = "";

        /// <summary>
        /// Null means no key is set; GetValue then reports encrypted rows instead of decrypting
        /// them, and SetValue stores values unencrypted.
        /// </summary>
        private BlowfishSimple _MyBlow = null;

        // constructor
        public clsTblSetting(string strConnection)
        {
            ConnectionString = strConnection;
        }

        /// <summary>
        /// Same as the one-argument constructor, but also builds the cipher so encrypted values can
        /// be read and written at once.
        /// </summary>
        public clsTblSetting(string strConnection, string aKey)
        {
            ConnectionString = strConnection;
            SetupEncryption(aKey);
        }

        /// <summary>
        /// A null or empty key clears the cipher; any other key replaces the previous one, so
        /// values written under an earlier key no longer decrypt with this instance.
        /// </summary>
        public void SetupEncryption(string NewKey)
        {
            try
            {
                _EncryptKey = NewKey;
                if (string.IsNullOrEmpty(_EncryptKey))
                {
                    _MyBlow = null;
                }
                else
                {
                    // if the encryption key is not blank then we want to encrypt the data sent
                    _MyBlow = new BlowfishSimple(_EncryptKey);
                }
            }
            catch (Exception ex)
            {
                Unhandled(ex, "clsTblSetting - SetupEncryption");
            }
        }

        /// <summary>
        /// Returns true only when a new connection opened; a blank connection string or a failed
        /// Open returns false with the reason in LastError.
        /// </summary>
        public bool OpenDB()
        {
            ResetError();
            try
            {
                // Any earlier connection is closed first, so calling OpenDB twice does not leave
                // the first connection open.
                CloseDB();

                if (string.IsNullOrEmpty(ConnectionString))
                {
                    Error("Connection string is blank");
                    return false;
                }

                _connection = new System.Data.OleDb.OleDbConnection(ConnectionString);
                _connection.Open();
                IsOpen = true;

            }
            catch (Exception ex)
            {
                Unhandled(ex, "clsTblSetting - OpenDB");
                return false;
            }
            return true;
        }

        /// <summary>
        /// IsOpen is cleared before the try, so even a Close that throws leaves the flag false; the
        /// connection object itself is kept and is replaced by the next OpenDB.
        /// </summary>
        public bool CloseDB()
        {
            bool Results = false;
            IsOpen = false;
            try
            {
                if (_connection == null)
                {
                    return true;
                }
                _connection.Close();
                Results = true;
            }
            catch (Exception ex)
            {
                Unhandled(ex, "clsTblSetting - CloseDB");
            }
            return Results;
        }

        /// <summary>
        /// Runs arbitrary SQL on the shared connection without opening it, so OpenDB must have been
        /// called first; the affected-row count is discarded and only success or failure is
        /// returned.
        /// </summary>
        public bool ExecuteNonQuery(string strSQL)
        {
            bool Results = false;
            try
            {
                int RowsReturned = 0;
                Results = (ExecuteNonQuery(strSQL, out RowsReturned));
            }
            catch (Exception ex)
            {
                Unhandled(ex, "clsTblSetting - ExecuteNonQuery");
            }
            return Results;
        }

        /// <summary>
        /// If no connection was ever created, CreateCommand throws and the outer catch returns
        /// false; a failure while executing is logged together with the SQL text and also returns
        /// false with RowsReturned reset to 0.
        /// </summary>
        private bool ExecuteNonQuery(string strSQL, out int RowsReturned)
        {
            bool Results = false;
            RowsReturned = 0;
            try
            {
                using (System.Data.OleDb.OleDbCommand dbCommand = _connection.CreateCommand())
                {
                    try
                    {
                        dbCommand.CommandText = strSQL;
                        RowsReturned = dbCommand.ExecuteNonQuery();
                        Results = true;
                    }
                    catch (Exception ex)
                    {
                        Unhandled(ex, "ExecuteNonQuery - " + strSQL);
                        RowsReturned = 0;
                    }
                }
            }
            catch (Exception ex)
            {
                Unhandled(ex, "clsTblSetting - ExecuteNonQuery");
            }
            return Results;
        }

        /// <summary>
        /// Counts rows on the connection passed in rather than the shared one; it returns the
        /// count, 0 when the query itself fails, and -1 when ExecuteScalar yields null or the
        /// command cannot be created.
        /// </summary>
        public int RowCount(System.Data.OleDb.OleDbConnection DBCon, string WhereClause)
        {
            int RowCount = -1;
            try
            {
                using (System.Data.OleDb.OleDbCommand cmd = DBCon.CreateCommand())
                {
                    object retVal = null;
                    try
                    {
                        // WhereClause is appended as raw SQL text, so "ItemName = 'X'" produces
                        // "SELECT COUNT(*) FROM Setting WHERE ItemName = 'X'".
                        cmd.CommandText = "SELECT COUNT(*) FROM " + TableName;
                        if (!String.IsNullOrEmpty(WhereClause))
                        {
                            cmd.CommandText = cmd.CommandText + " WHERE " + WhereClause;
                        }
                        retVal = cmd.ExecuteScalar();
                        if (retVal != null)
                        {
                            RowCount = (System.Convert.ToInt32(retVal));
                        }
                    }
                    catch (Exception ex)
                    {
                        Unhandled(ex, TableName);
                        return 0;
                    }
                }
            }
            catch (Exception ex)
            {
                Unhandled(ex, "clsTblSetting - RowCount");
            }
            return RowCount;
        }

        /// <summary>
        /// Returns the stored text for a name, decrypted when its row is flagged; a missing row, a
        /// blank name, a failed open or any caught exception all give an empty string.
        /// </summary>
        public string GetValue(string ItemName)
        {
            string Results = "";
            // Remembers whether the caller already had the connection open, so the close at the
            // end undoes only an open made here.
            bool DBStatus = IsOpen;

            try
            {
                if (!IsOpen)
                {
                    if (!OpenDB())
                    {
                        return "";
                    }
                }

                OleDbCommand cmd = _connection.CreateCommand();
                try
                {
                    // Names are upper-cased and trimmed the same way SetValue stores them, so "
                    // maxrows " and "MAXROWS" find the same row; a null name throws here and ends
                    // in the outer catch.
                    ItemName = ItemName.ToUpper().Trim();
                    if (string.IsNullOrEmpty(ItemName))
                    {
                        Error(TableName + " - GetValue - Blank ItemName");
                    }
                    else
                    {
                        clsSQLStatement sqlStmt = new clsSQLStatement(TableName, clsSQLStatement.eStatementType.Select, DBType);
                        sqlStmt.AddField("ItemValue");
                        sqlStmt.AddField("ItemEncrypt");
                        sqlStmt.AddWhere("ItemName", ItemName);

                        cmd.CommandText = sqlStmt.GenerateSQL();
                        OleDbDataReader reader = cmd.ExecuteReader();
                        try
                        {
                            // Only the first matching row is read; column 0 is ItemValue and
                            // column 1 is ItemEncrypt, matching the order of the AddField calls
                            // above.
                            if (reader.HasRows)
                            {
                                reader.Read();
                                Results = reader.GetString(0);
                                // Any nonzero flag means encrypted; GetInt64 expects the column to
                                // come back as a 64-bit integer, and SetValue writes it as 1L or
                                // 0L.
                                if (reader.GetInt64(1) != 0)
                                {
                                    if (_MyBlow != null)
                                    {
                                        Results = _MyBlow.Decrypt(Results);
                                    }
                                    else
                                    {
                                        // Without a key the still-encrypted text is returned as
                                        // the value, with the error recorded.
                                        Error("SyncSettings data encrypted - but no encryption key provided - " + ItemName);
                                    }
                                }
                            }
                        }
                        finally
                        {
                            reader.Dispose();
                        }
                    }
                }
                finally
                {
                    cmd.Dispose();
                }
            }
            catch (Exception ex)
            {
                Unhandled(ex, "clsTblSetting - GetValue");
            }

            // Runs after the catch as well, so a connection opened by this call is closed even
            // when the read failed.
            if (!DBStatus)
            {
                CloseDB();
            }

            return Results;
        }

        public string GetValueString(string ItemName)
        {
            return GetValue(ItemName);
        }

        /// <summary>
        /// Non-numeric or empty text gives 0; a value that passes the numeric check but does not
        /// fit an int makes Convert throw, and the catch leaves 0.
        /// </summary>
        public int GetValueInt(string ItemName)
        {
            int Results = 0;
            try
            {
                string StrValue = GetValue(ItemName);
                if (clsCommon.IsNumeric(StrValue))
                {
                    Results = System.Convert.ToInt32(StrValue);
                }
            }
            catch (Exception ex)
            {
                Unhandled(ex, "clsTblSetting - GetValueInt");
            }
            return Results;
        }

        /// <summary>
        /// Same conversion as GetValueInt but into Int64, so values beyond the int range are kept.
        /// </summary>
        public Int64 GetValueInt64(string ItemName)
        {
            Int64 Results = 0;
            try
            {
                string StrValue = GetValue(ItemName);
                if (clsCommon.IsNumeric(StrValue))
                {
                    Results = System.Convert.ToInt64(StrValue);
                }
            }
            catch (Exception ex)
            {
                Unhandled(ex, "clsTblSetting - GetValueInt64");
            }
            return Results;
        }

        /// <summary>
        /// Text that fails the numeric check gives 0; Convert.ToDecimal parses with the current
        /// culture.
        /// </summary>
        public decimal GetValueDecimal(string ItemName)
        {
            decimal Results = 0;
            try
            {
                string StrValue = GetValue(ItemName);
                if (clsCommon.IsNumeric(StrValue))
                {
                    Results = System.Convert.ToDecimal(StrValue);
                }
            }
            catch (Exception ex)
            {
                Unhandled(ex, "clsTblSetting - GetValueDecimal");
            }
            return Results;
        }

        /// <summary>
        /// DateTime.MinValue signals a missing or unparsable value; the text is parsed with the
        /// current culture, the same culture the DateTime SetValue overload formats with.
        /// </summary>
        public DateTime GetValueDateTime(string ItemName)
        {
            DateTime Results = DateTime.MinValue;
            try
            {
                string DateStr = GetValue(ItemName);
                if (clsCommon.IsDate(DateStr))
                {
                    Results = System.Convert.ToDateTime(DateStr);
                }
            }
            catch (Exception ex)
            {
                Unhandled(ex, "clsTblSetting - GetValueDateTime");
            }
            return Results;
        }

        /// <summary>
        /// Numeric text is true when nonzero, so "1" is true and "0" false, which matches what the
        /// bool SetValue overload stores; other text is true only when it equals "true" ignoring
        /// case.
        /// </summary>
        public bool GetValueBoolean(string ItemName)
        {
            bool Results = false;
            try
            {
                string DateStr = GetValue(ItemName);
                if (clsCommon.IsNumeric(DateStr))
                {
                    if (System.Convert.ToInt64(DateStr) != 0)
                    {
                        Results = true;
                    }
                }
                else
                {
                    if (DateStr.ToLower() == "true")
                    {
                        Results = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Unhandled(ex, "clsTblSetting - GetValueBoolean");
            }
            return Results;
        }

        /// <summary>
        /// Reports whether a row with the normalized name exists, using the same open-then-restore
        /// pattern as GetValue; any failure reports false.
        /// </summary>
        public bool ValueExist(string ItemName)
        {
            bool Results = false;
            bool DBStatus = IsOpen;

            try
            {
                if (!IsOpen)
                {
                    if (!OpenDB())
                    {
                        return false;
                    }
                }

                OleDbCommand cmd = _connection.CreateCommand();
                try
                {
                    ItemName = ItemName.ToUpper().Trim();
                    if (string.IsNullOrEmpty(ItemName))
                    {
                        Error(TableName + " - ValueExist - Blank ItemName");
                    }
                    else
                    {
                        // OleDb binds "?" placeholders by position, so the parameter name given
                        // below does not affect which value is used.
                        cmd.CommandText = "SELECT ItemName FROM " + TableName + " WHERE ItemName = ?";
                        cmd.Parameters.AddWithValue("@ItemName", ItemName);

                        OleDbDataReader reader = cmd.ExecuteReader();
                        try
                        {
                            if (reader.HasRows)
                            {
                                Results = true;
                            }
                        }
                        finally
                        {
                            reader.Dispose();
                        }
                    }
                }
                finally
                {
                    cmd.Dispose();
                }
            }
            catch (Exception ex)
            {
                Unhandled(ex, "clsTblSetting - ValueExist");
            }

            if (!DBStatus)
            {
                CloseDB();
            }

            return Results;
        }

        /// <summary>
        /// Reads only the ItemEncrypt flag without decrypting anything; a missing row, a blank name
        /// or a failed read all give false.
        /// </summary>
        public bool IsValueEncrypted(string ItemName)
        {
            bool Results = false;
            bool DBStatus = IsOpen;

            try
            {
                if (!IsOpen)
                {
                    if (!OpenDB())
                    {
                        return false;
                    }
                }

                OleDbCommand cmd = _connection.CreateCommand();
                try
                {
                    try
                    {
                        ItemName = ItemName.ToUpper().Trim();
                        if (string.IsNullOrEmpty(ItemName))
                        {
                            Error(TableName + " - ValueEncrypted - Blank ItemName");
                        }
                        else
                        {
                            cmd.CommandText = "SELECT ItemEncrypt FROM " + TableName + " WHERE ItemName = ?";
                            cmd.Parameters.AddWithValue("@ItemName", ItemName);
                            OleDbDataReader reader = cmd.ExecuteReader();
                            try
                            {
                                if (reader.HasRows)
                                {
                                    if (reader.Read())
                                    {
                                        // Nonzero means encrypted; a flag column that does not
                                        // come back as a 64-bit integer makes GetInt64 throw,
                                        // which is caught below and leaves false.
                                        Results = (reader.GetInt64(0) != 0);
                                    }
                                }
                            }
                            finally
                            {
                                reader.Dispose();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Unhandled(ex, "IsValueEncrypted - " + ItemName);
                    }
                }
                finally
                {
                    cmd.Dispose();
                }
            }
            catch (Exception ex)
            {
                Unhandled(ex, "clsTblSetting - IsValueEncrypted");
            }

            if (!DBStatus)
            {
                CloseDB();
            }

            return Results;
        }

        /// <summary>
        /// Writes one setting, encrypting it first when asked and a key is set, then inserts or
        /// updates depending on whether the name already exists; returns false on a blank name, a
        /// failed open or any exception.
        /// </summary>
        public bool SetValue(string ItemName, string ItemValue, bool Encrypted)
        {
            bool Results = false;
            bool DBStatus = IsOpen;

            try
            {
                if (!IsOpen)
                {
                    if (!OpenDB())
                    {
                        return false;
                    }
                }

                ItemName = ItemName.ToUpper().Trim();
                // A blank name is rejected before any SQL is built. A connection opened above is
                // closed on this early return.
                if (string.IsNullOrEmpty(ItemName))
                {
                    Error(TableName + " - SetValue - Blank ItemName - " + ItemValue);
                    if (!DBStatus) CloseDB();
                    return false;
                }

                OleDbCommand cmd = _connection.CreateCommand();
                try
                {
                    clsSQLStatement sqlStmt = new clsSQLStatement(TableName, DBType);

                    // The stored flag follows what actually happened, so a value that could not be
                    // encrypted is marked 0 and GetValue will not try to decrypt it.
                    if (Encrypted)
                    {
                        if (_MyBlow != null)
                        {
                            ItemValue = _MyBlow.Encrypt(ItemValue);
                            sqlStmt.AddField("ItemEncrypt", 1L);
                        }
                        else
                        {
                            // With no key the write still goes ahead in plain text; only an error
                            // is recorded.
                            Error("SyncSetting should be encrypted - but no encryption key provided - will be stored unencrypted - " + ItemName);
                            sqlStmt.AddField("ItemEncrypt", 0L);
                        }
                    }
                    else
                    {
                        sqlStmt.AddField("ItemEncrypt", 0L);
                    }
                    sqlStmt.AddField("ItemName", ItemName);
                    sqlStmt.AddField("ItemValue", ItemValue);
                    // The row timestamp is set on every insert and update.
                    sqlStmt.AddField("ItemUpdate", DateTime.Now);

                    // The connection is already open at this point, so ValueExist sees IsOpen true
                    // and leaves it open for the write below.
                    if (ValueExist(ItemName))
                    {
                        sqlStmt.SQLType = clsSQLStatement.eStatementType.Update;
                        sqlStmt.AddWhere("ItemName", ItemName);
                    }
                    else
                    {
                        sqlStmt.SQLType = clsSQLStatement.eStatementType.Insert;
                    }
                    cmd.CommandText = sqlStmt.GenerateSQL();
                    int RowsUpdated = cmd.ExecuteNonQuery();

                    // True means the statement ran without throwing, whatever row count came back.
                    Results = true;
                }
                finally
                {
                    cmd.Dispose();
                }
            }
            catch (Exception ex)
            {
                Unhandled(ex, "clsTblSetting - SetValue");
            }
            if (!DBStatus)
            {
                CloseDB();
            }

            return Results;
        }

        /// <summary>
        /// The date is stored as text in the current culture's default format, which
        /// GetValueDateTime parses back under the same culture.
        /// </summary>
        public bool SetValue(string ItemName, DateTime ItemValue, bool Encrypted)
        {
            return SetValue(ItemName, ItemValue.ToString(), Encrypted);
        }

        public bool SetValue(string ItemName, int ItemValue, bool Encrypted)
        {
            return SetValue(ItemName, ItemValue.ToString(), Encrypted);
        }

        public bool SetValue(string ItemName, Int64 ItemValue, bool Encrypted)
        {
            return SetValue(ItemName, ItemValue.ToString(), Encrypted);
        }

        public bool SetValue(string ItemName, decimal ItemValue, bool Encrypted)
        {
            return SetValue(ItemName, ItemValue.ToString(), Encrypted);
        }

        /// <summary>
        /// Stored with double's default ToString; reading it back through GetValueDecimal parses
        /// that text as a decimal.
        /// </summary>
        public bool SetValue(string ItemName, double ItemValue, bool Encrypted)
        {
            return SetValue(ItemName, ItemValue.ToString(), Encrypted);
        }

        /// <summary>
        /// Stored as "1" or "0" rather than True/False so GetValueBoolean takes its numeric branch.
        /// </summary>
        public bool SetValue(string ItemName, bool ItemValue, bool Encrypted)
        {
            if (ItemValue)
            {
                return SetValue(ItemName, "1", Encrypted);
            }
            else
            {
                return SetValue(ItemName, "0", Encrypted);
            }
        }

        /// <summary>
        /// Deletes the row for the normalized name; returns true when the delete ran, even if no
        /// row matched.
        /// </summary>
        public bool RemoveValue(string ItemName)
        {
            bool Results = false;
            bool DBStatus = IsOpen;

            try
            {
                if (!IsOpen)
                {
                    if (!OpenDB())
                    {
                        return false;
                    }
                }

                ItemName = ItemName.ToUpper().Trim();
                // A blank name is rejected here. As in SetValue, a connection opened above is closed
                // on this early return.
                if (string.IsNullOrEmpty(ItemName))
                {
                    Error(TableName + " - RemoveValue - Blank ItemName");
                    if (!DBStatus) CloseDB();
                    return false;
                }

                OleDbCommand cmd = _connection.CreateCommand();
                try
                {
                    clsSQLStatement sqlStmt = new clsSQLStatement(TableName, clsSQLStatement.eStatementType.Delete, DBType);

                    sqlStmt.AddWhere("ItemName", ItemName);

                    cmd.CommandText = sqlStmt.GenerateSQL();
                    int RowsUpdated = cmd.ExecuteNonQuery();

                    Results = true;
                }
                finally
                {
                    cmd.Dispose();
                }
            }
            catch (Exception ex)
            {
                Unhandled(ex, "clsTblSetting - RemoveValue");
            }

            if (!DBStatus)
            {
                CloseDB();
            }

            return Results;
        }

        /// <summary>
        /// Clears the error state; OpenDB calls it, so errors recorded before the latest open are
        /// lost.
        /// </summary>
        public void ResetError()
        {
            LastError = "";
            ErrorDetected = false;
            LastException = new Exception();
        }

        /// <summary>
        /// Records a message with the class prefix and forwards it to clsDisplay; it does not stop
        /// the calling method.
        /// </summary>
        public void Error(string msg)
        {
            ErrorDetected = true;
            LastError = "clsTblSetting - " + msg;
            clsDisplay.Error(LastError);
        }

        public void LogAdd(string msg)
        {
            clsLog.LogAdd(msg);
        }

        public void Note(string msg)
        {
            clsDisplay.Note(msg);
        }

        /// <summary>
        /// LastError takes the exception's message, while msg, the caller's context, only goes to
        /// clsDisplay along with the exception.
        /// </summary>
        public void Unhandled(Exception ex, string msg)
        {
            ErrorDetected = true;
            LastError = "clsTblSetting - " + ex.Message;
            clsDisplay.Unhandled(ex, msg);
        }
    }
}
