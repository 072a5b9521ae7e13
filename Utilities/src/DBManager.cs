/*
 * Gives access to a Jet OLE DB database file. DbManager keeps the connection string for one file
 * path, and each CreateConnection call returns a new DBConnection that opens itself on its first
 * command. Callers hold a DBConnection in a using block, so Dispose closes the last reader and the
 * connection together.
 */
using System;
using System.Data.OleDb;
using System.Data;

namespace Utilities
{
    public class DbManager
    {
        public DBConnection Connection;
        private String m_connectionStr;

        public DbManager(String dbPath)
        {
            m_connectionStr = "Provider=Microsoft.Jet.OLEDB.4.0;" + "Data source=" + dbPath;
        }
        public DBConnection CreateConnection()
        {
            return new DBConnection(m_connectionStr);
        }

        public class DBConnection : IDisposable
        {

            private OleDbConnection m_Conn;
            private OleDbDataReader DataReader;

            /// <summary>
            /// The connection is only configured here; it opens on first use in ExecuteNonQuery or
            /// ExecuteQuery.
            /// </summary>
            public DBConnection(String ConStr)
            {
                m_Conn = new OleDbConnection();
                m_Conn.ConnectionString = ConStr;
            }

            /// <summary>
            /// Disposes the reader before the connection that feeds it, and any exception from
            /// either is not passed on to the caller.
            /// </summary>
            public void Dispose()
            {
                try
                {
                    if (DataReader != null)
                        DataReader.Dispose();
                    if (m_Conn != null)
                        m_Conn.Dispose();
                }
                catch (Exception e)
                {
                }
                finally
                {
                    if (DataReader != null)
                        GC.SuppressFinalize(DataReader);
                    if (m_Conn != null)
                        GC.SuppressFinalize(m_Conn);
                }

            }

            public void ExecuteNonQuery(String command, OleDbParameter[] dbCollection)
            {
                if (m_Conn.State != ConnectionState.Open)
                    m_Conn.Open();

                OleDbCommand Cmd = new OleDbCommand(command, m_Conn);

                // The OLE DB provider binds parameters by position, not by name, so the array
                // order must match the order of the placeholders in the command. A parameter
                // object can belong to only one command's collection.
                if (dbCollection != null)
                {
                    foreach (OleDbParameter op in dbCollection)
                    {
                        Cmd.Parameters.Add(op);
                    }
                }

                Cmd.ExecuteNonQuery();
            }

            public OleDbDataReader ExecuteQuery(String command, OleDbParameter[] dbCollection)
            {
                if (m_Conn.State != ConnectionState.Open)
                    m_Conn.Open();

                OleDbCommand Cmd = new OleDbCommand(command, m_Conn);

                if (dbCollection != null)
                {
                    foreach (OleDbParameter op in dbCollection)
                    {
                        Cmd.Parameters.Add(op);
                    }
                }

                // Only the latest reader is kept for Dispose. It is returned open and reads from
                // this connection, so it must be consumed before the connection is disposed.
                DataReader = Cmd.ExecuteReader();
                return DataReader;

            }
        }


    }
}
