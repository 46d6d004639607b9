// Stand-in for SQL Server Compact (System.Data.SqlServerCe), which no package registry serves.
// It hands every call on to Microsoft.Data.Sqlite and holds only the members that the program
// calls. Of the connection string only "Data Source" is used; a column declared BIT is returned
// as bool, as SQL Server Compact does.
using System.Data;
using Microsoft.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    /// <summary>
    /// This stub has no Dispose, unlike SQL Server Compact's SqlCeConnection, which is disposable.
    /// </summary>
    public class SqlCeConnection
    {
        internal readonly SqliteConnection Inner;

        public SqlCeConnection(string connectionString)
        {
            string source = string.Empty;
            foreach (string part in connectionString.Split(';'))
            {
                int eq = part.IndexOf('=');
                if (eq > 0 && part.Substring(0, eq).Trim().Equals("Data Source", StringComparison.OrdinalIgnoreCase))
                    source = part.Substring(eq + 1).Trim();
            }
            // Like SQL Server Compact, a missing database file is an error, not a new database.
            Inner = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = source, Mode = SqliteOpenMode.ReadWrite, Pooling = false }.ToString());
        }

        public ConnectionState State { get { return Inner.State; } }

        public void Open() { Inner.Open(); }

        public void Close() { Inner.Close(); }
    }

    public class SqlCeParameter
    {
        internal readonly SqliteParameter Inner;

        internal SqlCeParameter(SqliteParameter inner) { Inner = inner; }

        public object Value
        {
            get { return Inner.Value; }
            set { Inner.Value = value ?? DBNull.Value; }
        }
    }

    public class SqlCeParameterCollection
    {
        private readonly SqliteCommand command;
        private readonly Collections.Generic.List<SqlCeParameter> items = new Collections.Generic.List<SqlCeParameter>();

        internal SqlCeParameterCollection(SqliteCommand command) { this.command = command; }

        public SqlCeParameter this[int index] { get { return items[index]; } }

        public SqlCeParameter Add(string parameterName, SqlDbType type)
        {
            // The SqlDbType argument is ignored and the parameter starts as DBNull, whereas SQL
            // Server Compact gives the parameter that type; here the type follows whatever value
            // is assigned later.
            return Keep(command.Parameters.Add(new SqliteParameter(parameterName, DBNull.Value)));
        }

        public SqlCeParameter AddWithValue(string parameterName, object value)
        {
            return Keep(command.Parameters.AddWithValue(parameterName, value ?? DBNull.Value));
        }

        private SqlCeParameter Keep(SqliteParameter inner)
        {
            SqlCeParameter parameter = new SqlCeParameter(inner);
            items.Add(parameter);
            return parameter;
        }
    }

    public class SqlCeCommand
    {
        private readonly SqliteCommand inner = new SqliteCommand();
        private SqlCeConnection connection;

        public SqlCeCommand() { Parameters = new SqlCeParameterCollection(inner); }

        public string CommandText
        {
            get { return inner.CommandText; }
            set { inner.CommandText = value; }
        }

        public SqlCeConnection Connection
        {
            get { return connection; }
            set { connection = value; inner.Connection = value == null ? null : value.Inner; }
        }

        public SqlCeParameterCollection Parameters { get; private set; }

        public SqlCeDataReader ExecuteReader() { return new SqlCeDataReader(inner.ExecuteReader()); }

        public int ExecuteNonQuery() { return inner.ExecuteNonQuery(); }

        public void Dispose() { inner.Dispose(); }
    }

    public class SqlCeDataReader
    {
        private readonly SqliteDataReader inner;

        internal SqlCeDataReader(SqliteDataReader inner) { this.inner = inner; }

        public bool Read() { return inner.Read(); }

        public object this[int index]
        {
            get
            {
                object value = inner.GetValue(index);
                if (value is long && string.Equals(inner.GetDataTypeName(index), "BIT", StringComparison.OrdinalIgnoreCase))
                    return (long)value != 0;
                return value;
            }
        }

        public void Close() { inner.Close(); }
    }
}
