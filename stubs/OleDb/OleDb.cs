// Stand-in for System.Data.OleDb and its Jet provider: the OleDb types DbManager and DbOperations use,
// on SQLite through Mono.Data.Sqlite. "Data source=" names the database file; backslashes mean
// folders. Compiled into Utilities in place of System.Data's OleDb types.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace System.Data.OleDb
{
    public class OleDbConnection : IDisposable
    {
        private DbConnection m_sqlite = DbProviderFactories.GetFactory("Mono.Data.Sqlite").CreateConnection();
        private string m_connectionString;

        public string ConnectionString
        {
            get
            {
                return m_connectionString;
            }
            set
            {
                m_connectionString = value;
                string file = null;
                foreach (string part in value.Split(';'))
                {
                    if (part.Trim().StartsWith("Data source=", StringComparison.OrdinalIgnoreCase))
                    {
                        file = part.Trim().Substring("Data source=".Length).Replace('\\', '/');
                    }
                }
                m_sqlite.ConnectionString = "Data Source=" + file + ";Version=3;FailIfMissing=True";
            }
        }

        public ConnectionState State { get { return m_sqlite.State; } }

        internal DbConnection Sqlite { get { return m_sqlite; } }

        public void Open()
        {
            m_sqlite.Open();
        }

        public void Dispose()
        {
            m_sqlite.Dispose();
        }
    }

    public class OleDbParameter
    {
        public string ParameterName { get; private set; }
        public object Value { get; private set; }

        public OleDbParameter(string name, object value)
        {
            ParameterName = name;
            Value = value;
        }
    }

    public class OleDbParameterCollection
    {
        private DbCommand m_command;

        internal OleDbParameterCollection(DbCommand command)
        {
            m_command = command;
        }

        public void Add(OleDbParameter parameter)
        {
            DbParameter sqlite = m_command.CreateParameter();
            // SQLite binds by this name, whereas the OleDb provider ignores parameter names and
            // binds by position.
            sqlite.ParameterName = parameter.ParameterName;
            sqlite.Value = parameter.Value ?? DBNull.Value;
            m_command.Parameters.Add(sqlite);
        }
    }

    public class OleDbCommand
    {
        private DbCommand m_sqlite;

        public OleDbCommand(string command, OleDbConnection connection)
        {
            m_sqlite = connection.Sqlite.CreateCommand();
            // The text goes to SQLite unchanged, with no translation of Jet's SQL.
            m_sqlite.CommandText = command;
            Parameters = new OleDbParameterCollection(m_sqlite);
        }

        public OleDbParameterCollection Parameters { get; private set; }

        public int ExecuteNonQuery()
        {
            return m_sqlite.ExecuteNonQuery();
        }

        public OleDbDataReader ExecuteReader()
        {
            return new OleDbDataReader(m_sqlite.ExecuteReader());
        }
    }

    public class OleDbDataReader : IDisposable
    {
        private DbDataReader m_sqlite;

        internal OleDbDataReader(DbDataReader reader)
        {
            m_sqlite = reader;
        }

        public bool Read()
        {
            return m_sqlite.Read();
        }

        public object this[string name] { get { return m_sqlite[name]; } }

        public void Dispose()
        {
            m_sqlite.Dispose();
        }
    }
}
