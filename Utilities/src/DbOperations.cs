/*
 * Stores and reads the program's local records through DbManager: a remembered login, links
 * between local files and remote document ids, and one registered contact. Each method opens its
 * own connection in a using block, so the connection and its last reader close when the method
 * returns. Errors are handed to TraceWrapper.LogException and not passed on, except in
 * LookForContact, which rethrows. Callers of the other methods see a failure only as fields left
 * unchanged.
 */
using System;
using System.Data.OleDb;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Utilities
{
    public class DbOperations
    {
        private DbManager m_db;
        public DbOperations(DbManager db)
        {
            m_db = db;
        }

        /// <summary>
        /// Deletes every stored credential first, so the table holds at most one row. With
        /// m_remember false the table is left empty, which forgets a login remembered earlier.
        /// </summary>
        public void DoSaveCredentials(DataType.Credentials cred)
        {
            try
            {
                using (DbManager.DBConnection conn = m_db.CreateConnection())
                {
                    String command = "DELETE FROM Credentials";
                    conn.ExecuteNonQuery(command, null);
                    if (cred.m_remember == true)
                    {
                        command = "INSERT INTO Credentials (Email, [Password]) VALUES (@Email, @Password)";
                        OleDbParameter[] collection = new OleDbParameter[2];
                        // Parameters go in placeholder order, Email then Password, because OLE DB
                        // matches them by position.
                        collection[0] = new OleDbParameter("@Email", cred.m_Cred.Username);
                        // The password is kept encrypted for the current user, never in plain text.
                        collection[1] = new OleDbParameter("@Password", Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(cred.m_password), null, DataProtectionScope.CurrentUser)));
                        // CurrentUser scope ties the stored value to the Windows account that
                        // saved it. DoLoadCredentials must use the same scope and null entropy to
                        // read it back.
                        conn.ExecuteNonQuery(command, collection);
                    }
                }
            }
            catch (Exception e)
            {
                TraceWrapper.LogException("DoSaveCredentials error: " + e.Message, e);
            }
        }

        /// <summary>
        /// Reads only the first row. With no row, Read returns false and the indexer throws, so the
        /// catch leaves cred untouched and m_remember is not set.
        /// </summary>
        public void DoLoadCredentials(DataType.Credentials cred)
        {
            try
            {
                using (DbManager.DBConnection conn = m_db.CreateConnection())
                {
                    String command = "SELECT Email, [Password] FROM Credentials";
                    OleDbDataReader dataReader = conn.ExecuteQuery(command, null);
                    dataReader.Read();
                    // A null column value makes this cast throw, which also ends the load in the
                    // outer catch.
                    cred.m_Cred.Username = (string)dataReader["Email"];
                    cred.m_password = (string)dataReader["Password"];
                    try
                    {
                        cred.m_password = Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(cred.m_password), null, DataProtectionScope.CurrentUser));
                    }
                    catch (Exception)
                    {
                        // A password remembered before it was kept encrypted is read as it was
                        // stored; the next save encrypts it.
                    }
                    // This line is reached only when a row was read, so m_remember signals that
                    // saved credentials were found.
                    cred.m_remember = true;
                }
            }
            catch (Exception e)
            {
                TraceWrapper.LogException("DoLoadCredentials error: " + e.Message, e);
            }

        }

        /// <summary>
        /// Looks up the remote id stored for the local file's full path and uses only the first
        /// match. With no matching row the read throws and m_RemoteId keeps its previous value.
        /// </summary>
        public void DoLookupRemoteCopy(DataType.DocumentInfo info)
        {
            try
            {
                using (DbManager.DBConnection conn = m_db.CreateConnection())
                {
                    String command = "SELECT ID, GoogleDocID, LocalFileName FROM FileLinks WHERE LocalFileName = @ID";
                    OleDbParameter[] collection = new OleDbParameter[1];
                    collection[0] = new OleDbParameter("@ID", info.m_FullName);

                    OleDbDataReader dataReader = conn.ExecuteQuery(command, collection);
                    dataReader.Read();
                    info.m_RemoteId = (String)dataReader["GoogleDocID"];
                }
            }
            catch (Exception e)
            {
                TraceWrapper.LogException("DoLookupRemoteCopy error: " + e.Message, e);
            }

        }

        /// <summary>
        /// The reverse lookup, keyed by the remote entry's Id as an absolute URI, which is the same
        /// form DoRegisterLocalCopy stores.
        /// </summary>
        public void DoLookupLocalCopy(DataType.DocumentInfo info)
        {
            try
            {
                using (DbManager.DBConnection conn = m_db.CreateConnection())
                {

                    String command = "SELECT ID, GoogleDocID, LocalFileName FROM FileLinks WHERE GoogleDocID = @ID";
                    OleDbParameter[] collection = new OleDbParameter[1];
                    collection[0] = new OleDbParameter("@ID", info.m_DocEntry.Id.AbsoluteUri);
                    
                    OleDbDataReader dataReader = conn.ExecuteQuery(command, collection);
                    dataReader.Read();
                    info.m_FullName = (String)dataReader["LocalFileName"];

                    FileInfo fi = new FileInfo(info.m_FullName);
                    // A link whose file no longer exists on disk is removed and m_FullName is set
                    // to null. So m_FullName is null when no usable local copy exists.
                    if (!fi.Exists)
                    {
                        command = "DELETE FROM FileLinks WHERE LocalFileName = @LOCAL";
                        // A new parameter array is built because a parameter already added to the
                        // first command cannot be added to another.
                        OleDbParameter[] collection2 = new OleDbParameter[1];
                        collection2[0] = new OleDbParameter("@LOCAL", info.m_FullName);
                    
                        conn.ExecuteNonQuery(command, collection2);
                        info.m_FullName = null;
                    }
                }
            }
            catch (Exception e)
            {
                TraceWrapper.LogException("DoLookupLocalCopy error: " + e.Message, e);
            }

        }

        /// <summary>
        /// Deleting by local path before inserting keeps one link per local file. Registering
        /// C:\Docs\a.doc again with another remote id replaces the old pair instead of adding a
        /// second one.
        /// </summary>
        public void DoRegisterLocalCopy(DataType.DocumentInfo info)
        {
            try
            {
                using (DbManager.DBConnection conn = m_db.CreateConnection())
                {
                    String command = "DELETE FROM FileLinks WHERE LocalFileName = @LOCAL";
                    OleDbParameter[] collection2 = new OleDbParameter[1];
                    collection2[0] = new OleDbParameter("@LOCAL", info.m_FullName);
                    
                    conn.ExecuteNonQuery(command, collection2);

                    command = "INSERT INTO FileLinks (GoogleDocID, LocalFileName) VALUES (@ID, @LOCAL)";
                    OleDbParameter[] collection = new OleDbParameter[2];
                    collection[0] = new OleDbParameter("@ID", info.m_DocEntry.Id.AbsoluteUri);
                    collection[1] = new OleDbParameter("@LOCAL", info.m_FullName);
                    conn.ExecuteNonQuery(command, collection);
                }
            }
            catch (Exception e)
            {
                TraceWrapper.LogException("DoRegisterLocalCopy error: " + e.Message, e);
            }
        }

        /// <summary>
        /// Returns the Email of the first RegisteredContact row. Unlike the other methods it
        /// rethrows, so an empty table reaches the caller as an exception.
        /// </summary>
        public String LookForContact()
        {
            try
            {
                using (DbManager.DBConnection conn = m_db.CreateConnection())
                {
                    String command = "SELECT Email FROM RegisteredContact";
                    OleDbDataReader dataReader = conn.ExecuteQuery(command, null);
                    dataReader.Read();
                    return (String)dataReader["Email"];
                }
            }
            catch (Exception e)
            {
                TraceWrapper.LogException("RegisteredContactBlocked error: " + e.Message, e);
                throw e;
            }
        }

        public void AddRegisterContact(String fname, String lname, String email)
        {
            try
            {
                using (DbManager.DBConnection conn = m_db.CreateConnection())
                {
                    // The table is cleared first, so after this call it holds just the new
                    // contact.
                    String command = "DELETE FROM RegisteredContact";
                    conn.ExecuteNonQuery(command, null);
                    
                    command = "INSERT INTO RegisteredContact (FirstName, LastName, Email) VALUES (@FirstName, @LastName, @Email)";
                    OleDbParameter[] collection = new OleDbParameter[3];
                    collection[0] = new OleDbParameter("@FirstName", fname);
                    collection[1] = new OleDbParameter("@LastName", lname);
                    collection[2] = new OleDbParameter("@Email", email);
                    conn.ExecuteNonQuery(command, collection);
                }
            }
            catch (Exception e)
            {
                TraceWrapper.LogException("AddRegisterContact error: " + e.Message, e);
            }
        }
    }
}
