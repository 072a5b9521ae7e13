/*
 * Holds the static setup all tests in the run share. This covers one temporary folder per process,
 * the GDATA_STORE location set in the static constructor, and a lazily started web server
 * installed as the default proxy. It also provides factories for e-mails, files, signed-in
 * connectors, uploads and databases built from the schema file. The first use of any member fixes
 * Dir and the store for the whole run.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;

using DataType;
using GoogleConnector;

namespace OfficeInCloud.Tests
{
    /// <summary>
    /// What the tests share: a GData stand-in store of their own, the web stand-in as the proxy,
    /// databases made from the shipped schema, signed-in connectors and files to upload.
    /// </summary>
    internal static class TestEnv
    {
        public static readonly string Bin = Path.GetDirectoryName(typeof(TestEnv).Assembly.Location);
        /// <summary>
        /// A new GUID-named folder per process, so runs never share files; every file and database
        /// the helpers create goes here.
        /// </summary>
        public static readonly string Dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "oic-tests-" + Guid.NewGuid().ToString("N"))).FullName;
        /// <summary>
        /// Port 0 lets the server pick a free port, and the default proxy is pointed at it so
        /// WebRequest traffic reaches that server; Lazy makes this happen once per process.
        /// </summary>
        private static readonly Lazy<int> s_web = new Lazy<int>(() =>
        {
            int port = new WebStandIn.WebServer().Start(0);
            WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", port);
            return port;
        });

        static TestEnv()
        {
            // Runs before any member is used, so the GData store always lives under Dir.
            Environment.SetEnvironmentVariable("GDATA_STORE", Path.Combine(Dir, "gdata"));
        }

        public static void UseWebStandIn()
        {
            // Reading Value starts the server and sets the proxy on the first call; later calls
            // return at once.
            int port = s_web.Value;
        }

        public static string NewEmail()
        {
            // Ten hex characters of a new GUID give a user name that will not repeat in practice,
            // so each caller starts with an empty store.
            return Guid.NewGuid().ToString("N").Substring(0, 10) + "@example.com";
        }

        public static string NewFile(string extension, string content)
        {
            string path = Path.Combine(Dir, Guid.NewGuid().ToString("N") + extension);
            File.WriteAllText(path, content);
            return path;
        }

        public static Connector SignedIn(string email)
        {
            Connector connector = new Connector();
            // Every helper signs in with this same password, and the tests reuse it when logging
            // in through the add-ins.
            connector.Login(null, new Credentials(email, "secret"));
            return connector;
        }

        /// <summary>
        /// A document put into the user's cloud store directly, as another client would.
        /// </summary>
        public static Google.GData.Documents.DocumentEntry Put(string email, string title, string content)
        {
            // The local file takes its extension from the title, so the uploaded file has the same
            // type as its title suggests.
            return SignedIn(email).m_Service.UploadDocument(NewFile(Path.GetExtension(title), content), title);
        }

        public static DocumentInfo Upload(Connector connector, string title, string content)
        {
            DocumentInfo info = new DocumentInfo(NewFile(".doc", content), title);
            connector.UploadDocument(null, info);
            return info;
        }

        /// <summary>
        /// The add-ins' data folder, as the start command puts it in place.
        /// </summary>
        public static void UseConfigFolder()
        {
            string config = Path.Combine(Dir, "config");
            // Runs once per process: the variable and the database are set up only while the
            // config folder does not yet exist.
            if (!Directory.Exists(config))
            {
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", config);
                NewDatabase(Path.Combine(Directory.CreateDirectory(Path.Combine(config, "OfficeInCloud")).FullName, "OfficeInCloud.mdb"));
            }
        }

        public static Utilities.DbOperations NewDatabase()
        {
            return NewDatabase(Path.Combine(Dir, Guid.NewGuid().ToString("N") + ".mdb"));
        }

        public static Utilities.DbOperations NewDatabase(string path)
        {
            // Creates the file, or truncates it to zero bytes, before the schema is applied.
            File.WriteAllBytes(path, new byte[0]);
            Utilities.DbManager db = new Utilities.DbManager(path);
            using (Utilities.DbManager.DBConnection conn = db.CreateConnection())
            {
                // The schema is split on semicolons, and pieces that are blank after trimming,
                // such as the text after the last semicolon, are skipped.
                foreach (string statement in File.ReadAllText(Path.Combine(Bin, "OfficeInCloud.sql")).Split(';'))
                {
                    if (statement.Trim().Length > 0)
                    {
                        conn.ExecuteNonQuery(statement, null);
                    }
                }
            }
            return new Utilities.DbOperations(db);
        }

        public static void Wait(ManualResetEvent done)
        {
            // Gives up after twenty seconds with a TimeoutException, so a missing signal fails the
            // test instead of hanging it.
            if (!done.WaitOne(20000))
            {
                throw new TimeoutException();
            }
        }
    }
}
