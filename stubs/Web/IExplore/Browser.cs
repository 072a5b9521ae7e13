// Stand-in for the web browser that the connector falls back to (IExplore.exe on the PATH): it opens
// nothing and only reports the link it was given, on its output and in "<its path>.opened" beside itself.
using System;
using System.IO;
using System.Reflection;

namespace WebStandIn
{
    public static class Browser
    {
        public static void Main(string[] args)
        {
            string link = string.Join(" ", args);
            Console.WriteLine("IExplore opened " + link);
            File.WriteAllText(Assembly.GetEntryAssembly().Location + ".opened", link);
        }
    }
}
