/*
 * Sets up the shared folder paths and copies data from one stream to a file or to another stream.
 * initPaths fills the static Path fields, and other code reads them afterwards (the trace log uses
 * Path.logPath), so initPaths has to run first.
 */
using System;
using System.IO;
using System.Reflection;

namespace Utilities
{
    public struct Path
    {
        public static String dbPath;
        public static String logPath;
        public static String documentPath;
    }

    public class CommonOperations
    {
        public static void initPaths(String logPath, String dbPath)
        {
            // No separator is added between the folder and the argument, so the argument must
            // start with one: "\\App\\log.txt" becomes the roaming application-data folder
            // followed by \App\log.txt.
            Path.logPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + logPath;
            Path.dbPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + dbPath;

            String mydocs = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\Office in Cloud";
            if (!Directory.Exists(mydocs))
                Directory.CreateDirectory(mydocs);

            Path.documentPath = mydocs;
        }

        public static Version GetInstalledVersion()
        {
            // Reads the version from the entry assembly's file, which is the running program
            // rather than this library.
            AssemblyName assemblyInfo = AssemblyName.GetAssemblyName(Assembly.GetEntryAssembly().Location);
            return assemblyInfo.Version;
        }

        public static void DoSaveContent(Stream source, String fileName)
        {
            // FileMode.Create empties an existing file, and the overload below closes the new
            // stream.
            FileStream target = new FileStream(fileName, FileMode.Create);
            DoSaveContent(target, source);
        }

        /// <summary>
        /// Copies in 2048-byte chunks until Read returns 0 (that last pass writes zero bytes). It
        /// then closes both streams even when the copy fails, so callers must not use either stream
        /// afterwards.
        /// </summary>
        public static void DoSaveContent(Stream target, Stream source)
        {
            try
            {
                if (target != null)
                {
                    int count = 2048;
                    int num = 0;
                    byte[] buffer = new byte[count];
                    do
                    {
                        num = source.Read(buffer, 0, count);
                        target.Write(buffer, 0, num);
                    }
                    while (num > 0);
                    target.Flush();
                }
            }
            finally
            {
                if (target != null)
                {
                    target.Close();
                }
                if (source != null)
                {
                    source.Close();
                }
            }
        }
    }
}
