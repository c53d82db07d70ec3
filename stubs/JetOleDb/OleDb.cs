// Stand-in for the Jet OLE DB provider (System.Data.OleDb with Provider=Microsoft.Jet.OLEDB.4.0):
// only the members the projects call, compiled as source so they shadow the imported classes.
// The Data Source file is a SQLite database (see stubs/MainProgram/MainDatabase.sql) and the work
// is handed to System.Data.SQLite. "?" parameters are bound in order, and Jet date literals
// (#yyyy-MM-dd HH:mm:ss#) and date parameters become text in the form SQLite stores and gives back
// as DateTime for DATETIME columns.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;

namespace System.Data.OleDb
{
    public enum OleDbType
    {
        Date = 7,
        VarWChar = 202
    }

    public class OleDbConnection : IDisposable
    {
        public string ConnectionString = "";
        internal SQLiteConnection Inner = null;

        public OleDbConnection(string NewConnectionString)
        {
            ConnectionString = NewConnectionString;
        }

        public void Open()
        {
            string DataSource = "";
            foreach (string Part in ConnectionString.Split(';'))
            {
                int Pos = Part.IndexOf('=');
                if (Pos > 0 && Part.Substring(0, Pos).Trim().Equals("Data Source", StringComparison.OrdinalIgnoreCase))
                    DataSource = Part.Substring(Pos + 1).Trim().Trim('"');
            }
            if (Path.DirectorySeparatorChar == '/') DataSource = DataSource.Replace('\\', '/');
            if (!File.Exists(DataSource)) throw new OleDbException("Could not find file '" + DataSource + "'.");

            Inner = new SQLiteConnection("Data Source=" + DataSource);
            Inner.Open();
        }

        public void Close()
        {
            if (Inner != null) Inner.Close();
        }

        public void Dispose()
        {
            if (Inner != null) Inner.Dispose();
            Inner = null;
        }

        public OleDbCommand CreateCommand()
        {
            return new OleDbCommand("", this);
        }
    }

    public class OleDbException : Exception
    {
        public OleDbException(string Message) : base(Message)
        {
        }
    }

    public class OleDbParameter
    {
        public string ParameterName = "";
        public OleDbType OleDbType = OleDbType.VarWChar;
        public object Value = null;
    }

    public class OleDbParameterCollection : List<OleDbParameter>
    {
        public OleDbParameter AddWithValue(string ParameterName, object Value)
        {
            OleDbParameter Parameter = new OleDbParameter { ParameterName = ParameterName, Value = Value };
            Add(Parameter);
            return Parameter;
        }

        public OleDbParameter Add(string ParameterName, OleDbType Type)
        {
            OleDbParameter Parameter = new OleDbParameter { ParameterName = ParameterName, OleDbType = Type };
            Add(Parameter);
            return Parameter;
        }
    }

    public class OleDbCommand : IDisposable
    {
        public string CommandText = "";
        public OleDbConnection Connection = null;
        public OleDbParameterCollection Parameters = new OleDbParameterCollection();

        public OleDbCommand(string NewCommandText, OleDbConnection NewConnection)
        {
            CommandText = NewCommandText;
            Connection = NewConnection;
        }

        public OleDbDataReader ExecuteReader()
        {
            return new OleDbDataReader(Prepare().ExecuteReader());
        }

        public int ExecuteNonQuery()
        {
            using (SQLiteCommand Command = Prepare()) return Command.ExecuteNonQuery();
        }

        public object ExecuteScalar()
        {
            using (SQLiteCommand Command = Prepare()) return Command.ExecuteScalar();
        }

        /// <summary>
        /// The real OleDbCommand.Dispose frees the command. This one has nothing to free, because
        /// ExecuteNonQuery and ExecuteScalar each build and dispose their own SQLiteCommand.
        /// </summary>
        public void Dispose()
        {
        }

        // Jet date literals become SQLite text; dates are bound in the same form
        internal SQLiteCommand Prepare()
        {
            if (Connection == null || Connection.Inner == null) throw new InvalidOperationException("The connection is not open.");
            SQLiteCommand Command = Connection.Inner.CreateCommand();
            Command.CommandText = Regex.Replace(CommandText, "#([^#']+)#", m => "'" + ToText(DateTime.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture)) + "'");
            foreach (OleDbParameter Parameter in Parameters)
            {
                // The OleDbType given through Parameters.Add is not read here. Each value is bound
                // as it stands, with a DateTime turned into text, whereas System.Data.OleDb
                // converts the value to the declared type before binding.
                object Value = Parameter.Value is DateTime ? ToText((DateTime)Parameter.Value) : Parameter.Value;
                Command.Parameters.AddWithValue(null, Value ?? DBNull.Value);
            }
            return Command;
        }

        private static string ToText(DateTime Value)
        {
            return Value.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }
    }

    public class OleDbDataReader : IDisposable
    {
        private SQLiteDataReader Inner = null;

        internal OleDbDataReader(SQLiteDataReader NewInner)
        {
            Inner = NewInner;
        }

        public bool HasRows { get { return Inner.HasRows; } }
        public int FieldCount { get { return Inner.FieldCount; } }

        public bool Read() { return Inner.Read(); }
        public void Close() { Inner.Close(); }
        public void Dispose() { Inner.Dispose(); }

        public DataTable GetSchemaTable() { return Inner.GetSchemaTable(); }
        public int GetOrdinal(string Name) { return Inner.GetOrdinal(Name); }
        public string GetName(int i) { return Inner.GetName(i); }
        public string GetDataTypeName(int i) { return Inner.GetDataTypeName(i); }
        public Type GetFieldType(int i) { return Inner.GetFieldType(i); }
        public bool IsDBNull(int i) { return Inner.IsDBNull(i); }
        public object GetValue(int i) { return Inner.GetValue(i); }

        // values convert as Jet gives them to the type asked for
        public string GetString(int i) { return Convert.ToString(GetValue(i), CultureInfo.InvariantCulture); }
        /// <summary>
        /// These getters go through Convert, so a column of another type, such as text holding
        /// digits, still reads as the type asked for. The real OleDbDataReader throws
        /// InvalidCastException unless the column already has that type.
        /// </summary>
        public byte GetByte(int i) { return Convert.ToByte(GetValue(i)); }
        public short GetInt16(int i) { return Convert.ToInt16(GetValue(i)); }
        public int GetInt32(int i) { return Convert.ToInt32(GetValue(i)); }
        public long GetInt64(int i) { return Convert.ToInt64(GetValue(i)); }
        public float GetFloat(int i) { return Convert.ToSingle(GetValue(i)); }
        public double GetDouble(int i) { return Convert.ToDouble(GetValue(i)); }
        public decimal GetDecimal(int i) { return Convert.ToDecimal(GetValue(i)); }
        public DateTime GetDateTime(int i) { return Convert.ToDateTime(GetValue(i)); }
    }

    public class OleDbDataAdapter : IDisposable
    {
        private OleDbCommand SelectCommand = null;

        public OleDbDataAdapter(OleDbCommand NewSelectCommand)
        {
            SelectCommand = NewSelectCommand;
        }

        // like the real adapter, opens a closed connection for the fill and closes it again
        public int Fill(DataSet Data)
        {
            bool Opened = SelectCommand.Connection.Inner == null;
            if (Opened) SelectCommand.Connection.Open();
            try
            {
                using (SQLiteCommand Command = SelectCommand.Prepare())
                using (SQLiteDataAdapter Adapter = new SQLiteDataAdapter(Command))
                {
                    return Adapter.Fill(Data);
                }
            }
            finally
            {
                if (Opened) SelectCommand.Connection.Dispose();
            }
        }

        public void Dispose()
        {
        }
    }
}
