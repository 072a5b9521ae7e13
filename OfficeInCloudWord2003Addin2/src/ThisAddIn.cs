/*
 * A Word add-in that attaches a custom action pane, hosting a form, to each document window. At
 * startup it sets up tracing, the database, the license state, the local and remote engine and a
 * menu bar, then subscribes to document new, open and close events. A pane is built by finding the
 * document's frame window by caption and its right dock, and is stored in m_panesCollection under
 * the frame handle. Entries go when a document closes or a pane is released, and all panes are
 * released at shutdown.
 */
namespace OfficeInCloudWord2003Addin2
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Windows.Forms;
    using Microsoft.Win32;
    using Office = Microsoft.Office.Core;
    using Word = Microsoft.Office.Interop.Word;

    public sealed partial class ThisAddIn
    {
        /// <summary>
        /// Set from Application during startup; the menu handlers and pane cleanup read
        /// ActiveWindow and CommandBars through it.
        /// </summary>
        private Word.Application m_app;
        private UILibrary.CommandBar m_cmdBar;
        private CloudOfficeEngine.COE m_Engine;
        private WordLocalView m_LocalView;
        private GoogleConnector.Connector m_RemoteConnector;
        private Utilities.TraceWrapper m_traceWrapper;
        private Utilities.DbOperations m_dbOperations;
        private Office.CommandBarButton m_showMenu;
        private Office.CommandBarButton m_updateMenu;
        private Office.CommandBarButton m_aboutMenu;
        public Utilities.Update m_updateChecker;
        private UILibrary.SnapshotManager m_snapshot;

        [DllImport("user32.dll", EntryPoint = "FindWindow")]
        private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll", EntryPoint = "FindWindowEx")]
        private static extern IntPtr FindWindowEx(IntPtr hwndParent, IntPtr hwndChildAfter, string lpClassName, string lpWindowName);

        [DllImport("user32.dll", EntryPoint = "GetForegroundWindow")]
        private static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll", EntryPoint = "GetWindowText")]
        private static extern int GetWindowText(IntPtr hWnd, StringBuilder text, int count);

        private object missing = Type.Missing;
        /// <summary>
        /// Maps a frame window handle to its pane and form, so each frame window gets at most one
        /// pane.
        /// </summary>
        private Dictionary<IntPtr, paneInfo> m_panesCollection = new Dictionary<IntPtr, paneInfo>();
        /// <summary>
        /// Starts true and only checkForLicense clears it; each pane's form takes the value current
        /// when that pane is built.
        /// </summary>
        private bool DisabledMode = true;
        /// <summary>
        /// Width given to the "Task Pane" command bar by resizeActionPane.
        /// </summary>
        private int m_paneWidth = 313;

        private void communicationSetup()
        {
            // m_dbOperations must already exist, so startup creates it before this runs.
            m_LocalView = new WordLocalView(Application, m_dbOperations);
            m_RemoteConnector = new GoogleConnector.Connector();
            m_Engine = new CloudOfficeEngine.COE(m_LocalView, m_RemoteConnector);
        }

        /// <summary>
        /// Three outcomes: a missing key is created with FirstRun 1 and the add-in stays disabled
        /// this session; FirstRun "1" shows the registration dialog and only OK enables it; any
        /// other value enables it.
        /// </summary>
        private void checkForLicense()
        {
            RegistryKey currentUser = Registry.CurrentUser;
            try
            {
                RegistryKey appKey = currentUser.OpenSubKey("Software\\GarviLin\\OfficeInCloudExcel2007", true);
                if (appKey == null)
                {
                    appKey = currentUser.CreateSubKey("Software\\GarviLin\\OfficeInCloudExcel2007", RegistryKeyPermissionCheck.ReadWriteSubTree);
                    appKey.SetValue("FirstRun", 1);
                }
                else if (appKey.GetValue("FirstRun").ToString().Equals("1"))
                {
                    UILibrary.Registration registration = new UILibrary.Registration(m_dbOperations);
                    if (DialogResult.OK == registration.ShowDialog())
                    {
                        DisabledMode = false;
                    }
                }
                else
                {
                    DisabledMode = false;
                }
            }
            catch (Exception ex)
            {
                Utilities.TraceWrapper.LogException("ThisAddIn_Startup error: " + ex.Message, ex);
                MessageBox.Show("Office In Cloud for Google Docs (Excel 2007) was not properly installed. \n Please contact GarviLin support.", "Office In Cloud Error Message");
            }
        }

        private void showAbout(Office.CommandBarButton Ctrl, ref bool CancelDefault)
        {
            UILibrary.AboutBox aboutBox = new UILibrary.AboutBox();
            aboutBox.ShowDialog();
            aboutBox.Dispose();
        }

        private void checkForUpdates(Office.CommandBarButton Ctrl, ref bool CancelDefault)
        {
            m_updateChecker.checkForUpdates(Properties.Resources.AppUpdateName);
        }

        private void showActionPane(Office.CommandBarButton Ctrl, ref bool CancelDefault)
        {
            constructActionPane(m_app.ActiveWindow.Caption + Properties.Resources.CaptionSuffix);
        }

        private void setupActionPane()
        {
            RegistryKey currentUser = Registry.CurrentUser;
            try
            {
                // If the key does not exist, OpenSubKey returns null and SetValue throws; the
                // error is only logged and startup goes on.
                RegistryKey generalKey = currentUser.OpenSubKey("Software\\Microsoft\\Office\\11.0\\Common\\General", true);
                generalKey.SetValue("DoNotDismissFileNewTaskPane", 1, RegistryValueKind.DWord);
                generalKey.Close();
            }
            catch (Exception ex)
            {
                Utilities.TraceWrapper.LogException("Can't set required key: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Runs on a pane's release event and looks up the entry by the active window's caption,
        /// not the pane's own window, so it removes whichever frame is active at that moment.
        /// </summary>
        private void cleanUpPaneInfo()
        {
            string caption = m_app.ActiveWindow.Caption + Properties.Resources.CaptionSuffix;
            IntPtr hAppWnd = FindWindow("OpusApp", caption);
            if (m_panesCollection.ContainsKey(hAppWnd))
            {
                m_panesCollection.Remove(hAppWnd);
            }
        }

        private void m_app_DocumentBeforeClose(Word.Document Doc, ref bool Cancel)
        {
            // The entry is found by Doc's own window, as constructActionPane keyed it, not by the
            // foreground window. The pane is released before its entry is removed.
            IntPtr hAppWnd = FindWindow("OpusApp", Doc.ActiveWindow.Caption + Properties.Resources.CaptionSuffix);
            if (m_panesCollection.ContainsKey(hAppWnd))
            {
                m_panesCollection[hAppWnd].pane.release();
                m_panesCollection.Remove(hAppWnd);
            }
        }

        /// <summary>
        /// A new or opened document gets a pane built for its own window caption.
        /// </summary>
        private void m_app_DocumentNew(Word.Document Doc)
        {
            constructActionPane(Doc.ActiveWindow.Caption + Properties.Resources.CaptionSuffix);
        }

        private void m_app_DocumentOpen(Word.Document Doc)
        {
            constructActionPane(Doc.ActiveWindow.Caption + Properties.Resources.CaptionSuffix);
        }

        private void constructActionPane(string caption)
        {
            IntPtr hAppWnd = IntPtr.Zero;
            IntPtr hPaneWnd = IntPtr.Zero;
            lookForHandles(caption, out hAppWnd, out hPaneWnd);
            // Both handles must be found and the frame must have no pane yet, so repeated menu
            // clicks on the same window add nothing.
            if (hAppWnd != IntPtr.Zero && hPaneWnd != IntPtr.Zero && !m_panesCollection.ContainsKey(hAppWnd))
            {
                UILibrary.MyGDocsForm docsForm = new UILibrary.MyGDocsForm(m_LocalView, DisabledMode, m_dbOperations, m_traceWrapper, m_snapshot, Google.Documents.Document.DocumentType.Document);
                UILibrary.CustomActionPane customPane = new UILibrary.CustomActionPane(hAppWnd, hPaneWnd);
                // m_actionPane is used only after buildActionPane, and the release handler is
                // attached before the pane is stored.
                customPane.buildActionPane();
                customPane.m_actionPane.m_release += new UILibrary.ActionPane.releaseFunc(cleanUpPaneInfo);
                customPane.m_actionPane.Controls.Add(docsForm);
                docsForm.Visible = true;
                m_panesCollection.Add(hAppWnd, new paneInfo(customPane, docsForm));
                // The "clearLogin" snapshot is applied to each newly added form.
                m_snapshot.applySnapshot("clearLogin", docsForm);
            }
        }

        /// <summary>
        /// Scans the command bars in order and returns the first with an exact name match, or null
        /// if none matches.
        /// </summary>
        private Office.CommandBar getCommandBar(string name)
        {
            Office.CommandBar result = null;
            foreach (Office.CommandBar bar in m_app.CommandBars)
            {
                if (bar.Name == name)
                {
                    result = bar;
                    break;
                }
            }
            return result;
        }

        private void resizeActionPane()
        {
            Office.CommandBar taskPane = getCommandBar("Task Pane");
            if (taskPane != null)
            {
                // A missing "Task Pane" bar is skipped silently.
                taskPane.Position = Office.MsoBarPosition.msoBarRight;
                taskPane.Width = m_paneWidth;
            }
        }

        private void lookForHandles(string caption, out IntPtr hAppWnd, out IntPtr hPaneWnd)
        {
            // Docks the task pane on the right first, so the pane is on that side when the right
            // dock child window is searched for.
            resizeActionPane();
            hAppWnd = FindWindow("OpusApp", caption);
            // Either handle may come back zero; constructActionPane checks both before using them.
            hPaneWnd = FindWindowEx(hAppWnd, IntPtr.Zero, "MsoCommandBarDock", "MsoDockRight");
        }

        private void ThisAddIn_Startup(object sender, EventArgs e)
        {
            // The paths come first because the trace listener and DbManager below use them.
            Utilities.CommonOperations.initPaths("\\OfficeInCloud\\OfficeInCloudWord.log", "\\OfficeInCloud\\OfficeInCloud.mdb");
            m_traceWrapper = new Utilities.TraceWrapper();
            m_traceWrapper.initTraceListener();
            m_dbOperations = new Utilities.DbOperations(new Utilities.DbManager(Utilities.Path.dbPath));
            m_updateChecker = new Utilities.Update();
            m_snapshot = new UILibrary.SnapshotManager();
            m_app = Application;

            // The license check must come before communicationSetup and the event subscriptions,
            // since panes read DisabledMode when they are built.
            setupActionPane();
            checkForLicense();
            communicationSetup();

            m_cmdBar = new UILibrary.CommandBar();
            m_cmdBar.buildMenuBar(m_app.CommandBars.ActiveMenuBar,
                new Office._CommandBarButtonEvents_ClickEventHandler(showActionPane),
                new Office._CommandBarButtonEvents_ClickEventHandler(checkForUpdates),
                new Office._CommandBarButtonEvents_ClickEventHandler(showAbout));

            m_app.DocumentNew += new Word.ApplicationEvents4_NewDocumentEventHandler(m_app_DocumentNew);
            m_app.DocumentOpen += new Word.ApplicationEvents4_DocumentOpenEventHandler(m_app_DocumentOpen);
            m_app.DocumentBeforeClose += new Word.ApplicationEvents4_DocumentBeforeCloseEventHandler(m_app_DocumentBeforeClose);
        }

        private void ThisAddIn_Shutdown(object sender, EventArgs e)
        {
            // Each pane still in the collection is released, and the trace listener is shut down
            // last, after the final blank lines are written.
            m_cmdBar.removeBar(Application.CommandBars.ActiveMenuBar);
            foreach (KeyValuePair<IntPtr, paneInfo> entry in m_panesCollection)
            {
                entry.Value.pane.release();
            }
            System.Diagnostics.Trace.WriteLine("");
            System.Diagnostics.Trace.WriteLine("");
            System.Diagnostics.Trace.WriteLine("");
            m_traceWrapper.shutdownTraceListener();
        }

        /// <summary>
        /// Called by FinishInitialization, after Initialize has set Application, so the Startup
        /// handler can use it.
        /// </summary>
        private void InternalStartup()
        {
            this.Startup += new EventHandler(ThisAddIn_Startup);
            this.Shutdown += new EventHandler(ThisAddIn_Shutdown);
        }

        /// <summary>
        /// Being a struct, each dictionary read is a copy, but pane is a reference, so release acts
        /// on the real pane.
        /// </summary>
        private struct paneInfo
        {
            public UILibrary.CustomActionPane pane;
            public UILibrary.MyGDocsForm myGDocsForm;

            public paneInfo(UILibrary.CustomActionPane _pane, UILibrary.MyGDocsForm _myGDocsForm)
            {
                pane = _pane;
                myGDocsForm = _myGDocsForm;
            }
        }
    }
}
