using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

using Microsoft.Win32;
using OfficeStandIn;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace OfficeInCloud.Tests
{
    /// <summary>
    /// Starts the Word or the Excel add-in in the host stand-in, as the start command does, and acts in
    /// it as the user does: menus, dialogs, the pane's fields.
    /// </summary>
    internal static class WordHost
    {
        public const string LicenceKey = "Software\\GarviLin\\OfficeInCloudExcel2007";
        private static Assembly s_addIn;

        /// <summary>
        /// firstRun: the registry's FirstRun flag, null for a first start.
        /// </summary>
        public static OfficeHost Start(string firstRun, params string[] files)
        {
            Registry.CurrentUser.DeleteSubKeyTree(LicenceKey, false);
            if (firstRun != null)
            {
                Registry.CurrentUser.CreateSubKey(LicenceKey).SetValue("FirstRun", firstRun);
            }
            return Start("Word", typeof(OfficeInCloudWord2003Addin2.WordLocalView).Assembly, files);
        }

        public static OfficeHost StartExcel(params string[] files)
        {
            return Start("Excel", typeof(OfficeInCloudExcel2003Addin2.ExcelLocalView).Assembly, files);
        }

        private static OfficeHost Start(string host, Assembly addIn, string[] files)
        {
            TestEnv.UseConfigFolder();
            s_addIn = addIn;
            // The runtime gives each add-in a domain of its own; here its set-once holder is emptied.
            Globals().GetField("_ThisAddIn", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            OfficeHost started = new OfficeHost(host, addIn.Location, files);
            Utilities.Path.documentPath = TestEnv.Dir;
            return started;
        }

        private static Type Globals()
        {
            return s_addIn.GetTypes().Single(t => t.Name == "Globals");
        }

        public static object AddIn()
        {
            return Globals().GetProperty("ThisAddIn", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null, null);
        }

        public static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public).GetValue(owner);
        }

        public static Form Window(string document)
        {
            return Application.OpenForms.Cast<Form>().Single(f => f.Text == document + " - Microsoft Word" || f.Text == "Microsoft Excel - " + document);
        }

        public static void Click(Form window, string menu, string item)
        {
            ToolStripMenuItem popup = window.MainMenuStrip.Items.Cast<ToolStripMenuItem>().Single(i => i.Text.Replace("&", "") == menu);
            popup.DropDownItems.Cast<ToolStripItem>().Single(i => i.Text.Replace("&", "") == item).PerformClick();
        }

        public static UILibrary.MyGDocsForm[] Panes(Form window)
        {
            return window.Controls.Find("m_documentsPage", true).Select(p => (UILibrary.MyGDocsForm)p.Parent).ToArray();
        }

        public static T Find<T>(Control owner, string name) where T : Control
        {
            return (T)owner.Controls.Find(name, true).Single();
        }

        /// <summary>
        /// Acts on the first open form that matches, in its own thread, once it shows.
        /// </summary>
        public static void WhenShown(Func<Form, bool> match, Action<Form> act)
        {
            Thread watcher = new Thread(() =>
            {
                for (int i = 0; i < 400; i++)
                {
                    Form form = Application.OpenForms.Cast<Form>().ToList().FirstOrDefault(f => f.Visible && match(f));
                    if (form != null)
                    {
                        form.Invoke(new Action(() => act(form)));
                        return;
                    }
                    Thread.Sleep(50);
                }
            });
            watcher.IsBackground = true;
            watcher.Start();
        }

        /// <summary>
        /// Lets the windows work until the condition holds.
        /// </summary>
        public static void PumpUntil(Func<bool> done)
        {
            for (int i = 0; i < 400 && !done(); i++)
            {
                Application.DoEvents();
                Thread.Sleep(50);
            }
            Xunit.Assert.True(done());
        }
    }
}
