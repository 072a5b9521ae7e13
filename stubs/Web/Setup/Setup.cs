// Stand-in for the add-ins' installer that the update manifest names: it installs nothing and only
// reports that it ran, on its output and in "<its path>.ran" beside itself.
using System;
using System.IO;
using System.Reflection;

namespace WebStandIn
{
    public static class Setup
    {
        public static void Main()
        {
            string report = "OfficeInCloudSetup ran at " + DateTime.Now.ToString("s");
            Console.WriteLine(report);
            File.WriteAllText(Assembly.GetEntryAssembly().Location + ".ran", report);
        }
    }
}
