/*
 * Connects an Excel add-in to a local database, a remote document connector and a docked task pane
 * that is reached from a custom menu. The hosting runtime builds the class, calls Initialize to
 * fetch the Excel Application and register the instance in Globals, and then calls
 * FinishInitialization, which attaches the Startup and Shutdown handlers and raises Startup.
 * ThisAddIn_Startup creates the shared state in order: paths, tracing, database operations, update
 * checker, snapshots, the local-view/connector/engine chain, the menu bar and the workbook events.
 * Menu clicks and workbook events then lead to the code that docks and sizes Excel's "Task Pane"
 * command bar, finds its window handle and puts MyGDocsForm inside a CustomActionPane.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Reflection;
using System.Diagnostics;
using Microsoft.Office.Core;
  using Excel = Microsoft.Office.Interop.Excel;

namespace OfficeInCloudExcel2003Addin2
{
    #region ActionPane on Opening Excel

    /// <summary>
    /// AddInの本体を表すクラス
    /// </summary>
    [global::System.Security.Permissions.PermissionSetAttribute(global::System.Security.Permissions.SecurityAction.Demand, Name = "FullTrust")]
    [global::System.Runtime.InteropServices.ComVisibleAttribute(false)]
    [global::Microsoft.VisualStudio.Tools.Applications.Runtime.StartupObject(0)]
    public sealed partial class ThisAddIn : global::Microsoft.Office.Tools.AddIn, global::Microsoft.VisualStudio.Tools.Applications.Runtime.IStartup {
        /// <summary>
        /// InternalStartupThis
        /// </summary>
        private void InternalStartup() {
            // Attached here rather than in the constructor because FinishInitialization calls this
            // just before OnStartup, so both handlers are in place when the Startup event is
            // raised.
            this.Startup += new System.EventHandler(ThisAddIn_Startup);
            this.Shutdown += new System.EventHandler(this.ThisAddIn_Shutdown);
        }

        /// <summary>
        /// ThisAddIn_Shutdown 
        /// </summary>
        /// <param name="sender">shutdown sender</param>
        /// <param name="e">shutdown parameter</param>
        private void ThisAddIn_Shutdown(object sender, EventArgs e) {
            // m_pane stays null when the pane was never built, because constructActionPane only
            // assigns it after finding both window handles; any exception from release is
            // swallowed so the trace listener below is still shut down.
            try {
                this.m_pane.release();
            } catch (Exception ) {
                // pass
            }

            Trace.WriteLine("");
            Trace.WriteLine("");
            Trace.WriteLine("");
            // Runs last so the blank separator lines above, and anything traced during shutdown,
            // go through the listener before it is closed.
            m_traceWrapper.shutdownTraceListener();
        }

        /// <summary>
        /// ThisAddIn_Startup: paths, trace, database, update checker, snapshots, the communication
        /// chain, the menu and the workbook events. Excel has no licence check; DisabledMode stays.
        /// </summary>
        /// <param name="sender">startup sender</param>
        /// <param name="e">startup parameter</param>
        private void ThisAddIn_Startup(object sender, EventArgs e) {
            // Runs first; the two relative strings name the log file and the database file, and
            // the next lines build the trace listener and DbManager from Utilities.Path.dbPath.
            Utilities.CommonOperations.initPaths("\\OfficeInCloud\\OfficeInCloudExcel.log", "\\OfficeInCloud\\OfficeInCloud.mdb");
            this.m_traceWrapper = new Utilities.TraceWrapper();
            this.m_traceWrapper.initTraceListener();
            // CommunicationSetup passes m_dbOperations to ExcelLocalView, and constructActionPane
            // passes it to MyGDocsForm, so it has to exist before either of them runs.
            this.m_dbOperations = new Utilities.DbOperations(new Utilities.DbManager(Utilities.Path.dbPath));
            this.m_updateChecker = new Utilities.Update();
            this.m_snapshot = new UILibrary.SnapshotManager();
            this.m_app = this.Application;

            // Needs this.Application and m_dbOperations, which are both set above.
            this.CommunicationSetup();

            this.m_cmdBar = new UILibrary.CommandBar();
            // buildMenuBar reads m_app.CommandBars, so m_app has to be assigned first; the three
            // handlers are the show-pane, check-for-updates and about actions, in that order.
            this.m_cmdBar.buildMenuBar(this.m_app.CommandBars.ActiveMenuBar,
                new _CommandBarButtonEvents_ClickEventHandler(this.showActionPane),
                new _CommandBarButtonEvents_ClickEventHandler(this.checkForUpdates),
                new _CommandBarButtonEvents_ClickEventHandler(this.showAbout));

            // Both events lead to resizeActionPane, so each new or opened workbook docks and
            // resizes the task pane again.
            this.m_app.WorkbookNew += new Excel.AppEvents_WorkbookNewEventHandler(this.app_WorkbookNew);
            this.m_app.WorkbookOpen += new Excel.AppEvents_WorkbookOpenEventHandler(this.app_WorkbookOpen);
        }

        /// <summary>
        /// Runtime service provider passed to the constructor; Initialize asks it for the host item
        /// and cached-data services.
        /// </summary>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        private Microsoft.VisualStudio.Tools.Applications.Runtime.IRuntimeServiceProvider RuntimeCallback;

        /// <summary>
        /// Used once in Initialize to get the Excel Application host object.
        /// </summary>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        private Microsoft.VisualStudio.Tools.Applications.Runtime.IHostItemProvider HostItemHost;

        /// <summary>
        /// May be null; InitializeCachedData checks for that, but StartCaching, StopCaching,
        /// IsCached and NeedsFill call it without a check, so they need a non-null provider.
        /// </summary>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        private Microsoft.VisualStudio.Tools.Applications.Runtime.ICachedDataProvider DataHost;

        /// <summary>
        /// Assigned in Initialize from the host object; ThisAddIn_Startup copies it into m_app, and
        /// CommunicationSetup and displayActionPane use it directly.
        /// </summary>
        internal global::Microsoft.Office.Interop.Excel.Application Application;

        // UI Object List
        /// <summary>
        /// Office.Excelのアプリケーション
        /// </summary>
        private global::Microsoft.Office.Interop.Excel.Application m_app;

        // ActionPane...
        /// <summary>
        /// カスタムアクションペイン
        /// </summary>
        private UILibrary.CustomActionPane m_pane;

        // ShortcutHandler...
        /// <summary>
        /// カスタムコマンドバー
        /// </summary>
        private UILibrary.CommandBar m_cmdBar;

        /// <summary>
        /// 本体処理を行なうクラスのインスタンス
        /// </summary>
        private CloudOfficeEngine.COE m_Engine;

        /// <summary>
        /// ローカルデータとのⅠ／Ｆ
        /// </summary>
        private ExcelLocalView m_LocalView;

        /// <summary>
        /// リモートデータとの通信Ｉ／Ｆ
        /// </summary>
        private GoogleConnector.Connector m_RemoteConnector;

        /// <summary>
        /// Office Accountパレットのクラスインスタンス
        /// </summary>
        public UILibrary.MyGDocsForm m_MyGDocsForm;

        /// <summary>
        /// Traceログのラッパー
        /// </summary>
        private Utilities.TraceWrapper m_traceWrapper;

        /// <summary>
        /// データベース処理のラッパークラス
        /// </summary>
        private Utilities.DbOperations m_dbOperations;

        // CommandBars...
        /// <summary>
        /// ショートカットメニュー制御
        /// </summary>
        private CommandBarButton m_showMenu;

        /// <summary>
        /// ショートカットメニュー制御
        /// </summary>
        private CommandBarButton m_updateMenu;

        /// <summary>
        /// ショートカットメニュー制御
        /// </summary>
        private CommandBarButton m_aboutMenu;

        // UpdateChecker...
        /// <summary>
        /// アプリケーションのアップデートチェック用のインスタンス
        /// </summary>
        public Utilities.Update m_updateChecker;

        // Client mode
        /// <summary>
        /// Client Mode状態を表すフラグ
        /// </summary>
        private bool DisabledMode = true;  //It's always disabled for Excel. A temporary solution.

        // Snapshot...
        /// <summary>
        /// スナップショットの管理を行なうクラス
        /// </summary>
        private UILibrary.SnapshotManager m_snapshot;

        #region Native Methods
        /// <summary>
        /// Windowsのハンドル情報
        /// </summary>
        /// <param name="lpClassName">lpClassName</param>
        /// <param name="lpWindowName">lpWindowName</param>
        /// <returns>Windowsのハンドル情報を返す</returns>
        [global::System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern IntPtr FindWindow([global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.LPStr)] string lpClassName,
                                            [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.LPStr)] string lpWindowName);
        /// <summary>
        /// Windowsのハンドル情報
        /// </summary>
        /// <param name="hwndParent">hwndParent</param>
        /// <param name="hwndChildAfter">hwndChildAfter</param>
        /// <param name="lpClassName">lpClassName</param>
        /// <param name="lpWindowName">lpWindowName</param>
        /// <returns> Windowsのハンドル情報を返す</returns>
        [global::System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern IntPtr FindWindowEx(IntPtr hwndParent,
                                              IntPtr hwndChildAfter,
                                              [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.LPStr)] string lpClassName,
                                              [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.LPStr)] string lpWindowName);

        #endregion

        /// <summary>
        /// Type.Missing is the value that stands for an omitted optional argument in COM interop
        /// calls.
        /// </summary>
        private object missing = System.Type.Missing;

        /// <summary>
        /// Width that resizeActionPane gives the "Task Pane" command bar each time it runs.
        /// </summary>
        private int m_paneWidth = 313;
        #region AddIn On StartUp
        /// <summary>
        /// The base constructor gets the host item provider from the same callback, and the
        /// callback is kept so that Initialize can ask it for more services later.
        /// </summary>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        [System.Diagnostics.DebuggerNonUserCode()]
        public ThisAddIn(Microsoft.VisualStudio.Tools.Applications.Runtime.IRuntimeServiceProvider RuntimeCallback) :
                base(((Microsoft.VisualStudio.Tools.Applications.Runtime.IHostItemProvider)(RuntimeCallback.GetService(typeof(Microsoft.VisualStudio.Tools.Applications.Runtime.IHostItemProvider)))),
                RuntimeCallback, "AddIn", null, "ThisAddIn") {
            this.RuntimeCallback = RuntimeCallback;
        }

        [System.Diagnostics.DebuggerNonUserCode()]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public void Initialize() {
            // Both providers come from the stored callback, so the constructor has to run before
            // this method.
            this.HostItemHost =
                ((Microsoft.VisualStudio.Tools.Applications.Runtime.IHostItemProvider)
                (this.RuntimeCallback.GetService(typeof(Microsoft.VisualStudio.Tools.Applications.Runtime.IHostItemProvider))));
            this.DataHost =
                ((Microsoft.VisualStudio.Tools.Applications.Runtime.ICachedDataProvider)
                (this.RuntimeCallback.GetService(typeof(Microsoft.VisualStudio.Tools.Applications.Runtime.ICachedDataProvider))));

            object hostObject;
            // The host object is registered under the full Excel Application type name and is cast
            // to the interop interface on the next line.
            this.HostItemHost.GetHostObject("Microsoft.Office.Interop.Excel.Application", "Application", out hostObject);
            this.Application = ((Microsoft.Office.Interop.Excel.Application)(hostObject));
            // The Globals setter accepts only the first assignment, so a second call to Initialize
            // throws NotSupportedException here.
            global::OfficeInCloudExcel2003Addin2.Globals.ThisAddIn = this;

            // Turns on visual styles for WinForms before any form, such as MyGDocsForm or
            // AboutBox, is created.
            global::System.Windows.Forms.Application.EnableVisualStyles();
            // The remaining initialisation steps run in a fixed order, and BeginInit is last;
            // InitializeDataBindings closes it with EndInit.
            this.InitializeCachedData();
            this.InitializeControls();
            this.InitializeComponents();
            this.InitializeData();
            this.BeginInitialization();
        }

        [System.Diagnostics.DebuggerNonUserCode()]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public void FinishInitialization() {
            // Event handlers are attached before OnStartup so that the Startup event reaches
            // ThisAddIn_Startup.
            this.InternalStartup();
            this.OnStartup();
        }

        [System.Diagnostics.DebuggerNonUserCode()]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public void InitializeDataBindings() {
            // BindToData is empty, so this call only ends the initialisation that
            // BeginInitialization began.
            this.BindToData();
            this.EndInitialization();
        }
        #endregion

        #region AddIn On Shutdown
        [System.Diagnostics.DebuggerNonUserCode()]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public override void OnShutdown() {
            base.OnShutdown();
        }
        #endregion

        #region Initialize Cache Data
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        [System.Diagnostics.DebuggerNonUserCode()]
        private void InitializeCachedData() {
            // No cached-data service is available, so there is nothing to fill.
            if ((this.DataHost == null)) {
                return;
            }

            // Only fills members when the runtime reports that the cache is already initialised;
            // otherwise the call does nothing.
            if (this.DataHost.IsCacheInitialized) {
                this.DataHost.FillCachedData(this);
            }
        }
        #endregion

        #region InitializeData
        [System.Diagnostics.DebuggerNonUserCode()]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        private void InitializeData() {
        }
        #endregion

        #region BindToData
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        [System.Diagnostics.DebuggerNonUserCode()]
        private void BindToData() {

        }
        #endregion

        #region StartCaching
        /// <summary>
        /// Tells the cached-data provider to start persisting the named member; DataHost must not
        /// be null.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode()]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        private void StartCaching(string MemberName) {
            this.DataHost.StartCaching(this, MemberName);
        }
        #endregion

        #region StopCaching
        [System.Diagnostics.DebuggerNonUserCode()]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        private void StopCaching(string MemberName) {
            this.DataHost.StopCaching(this, MemberName);
        }
        #endregion

        #region IsCached
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        [System.Diagnostics.DebuggerNonUserCode()]
        private bool IsCached(string MemberName) {
            return this.DataHost.IsCached(this, MemberName);
        }
        #endregion

        #region BeginInitialization
        [System.Diagnostics.DebuggerNonUserCode()]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        private void BeginInitialization()
        {
           BeginInit();
        }
        #endregion

        #region EndInitialization
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        [System.Diagnostics.DebuggerNonUserCode()]
        private void EndInitialization() {
            this.EndInit();
        }
        #endregion

        #region InitializeControls
        [System.Diagnostics.DebuggerNonUserCode()]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        private void InitializeControls() {
        }
        #endregion

        #region InitializeComponents
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        [System.Diagnostics.DebuggerNonUserCode()]
        private void InitializeComponents() {
        }
        #endregion

        #region Returns Cacheing Required
        [System.Diagnostics.DebuggerNonUserCode()]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        private bool NeedsFill(string MemberName) {
            return this.DataHost.NeedsFill(this, MemberName);
        }
        #endregion

        #endregion ActionPane on Opening Excel

        #region Menu Bars...
        /// <summary>
        /// 「Office In Cloud について」 のClickEvent
        /// </summary>
        /// <param name="Ctrl">Officecommandbarbutton</param>
        /// <param name="CancelDefault">CancelDefault</param>
        private void showAbout(CommandBarButton Ctrl, ref System.Boolean CancelDefault) {
            // The dialog is modal, so Dispose runs only after the user closes it.
            UILibrary.AboutBox frmAbout = new UILibrary.AboutBox();
            frmAbout.ShowDialog();
            frmAbout.Dispose();
        }
        #endregion

        #region CheckForUpdate
        /// <summary>
        /// バージョンの更新の確認
        /// </summary>
        /// <param name="Ctrl">Officecommandbarbutton</param>
        /// <param name="CancelDefault">CancelDefault</param>
        private void checkForUpdates(CommandBarButton Ctrl, ref System.Boolean CancelDefault) {
            // The application name used for the update check comes from the project resources.
            this.m_updateChecker.checkForUpdates(OfficeInCloudExcel2003Addin2.Properties.Resources.AppUpdateName);
        }
        #endregion

        #region Check showActionPane
        private void showActionPane(CommandBarButton Ctrl, ref System.Boolean CancelDefault) {
            // Builds the pane only when none exists or its control has been disposed; otherwise
            // the click does nothing. Because constructActionPane leaves m_pane null when handles
            // are not found, a later click tries again.
            if (this.m_pane == null || this.m_pane.m_actionPane.IsDisposed){
                this.constructActionPane();
            }  
        }
        #endregion

        #region initializeCommunication
        /// <summary>
        /// 通信用のクラスを初期化する。
        /// </summary>
        private void CommunicationSetup() {
            // The chain is built in this order because the engine takes both the local view and
            // the remote connector in its constructor.
            this.m_LocalView = new ExcelLocalView(this.Application, this.m_dbOperations);
            this.m_RemoteConnector = new GoogleConnector.Connector();
            this.m_Engine = new CloudOfficeEngine.COE(this.m_LocalView, this.m_RemoteConnector);
        }
        #endregion

        #region get CommandBar
        /// <summary>
        /// 引数のツールバー名に一致するCommandBarを返す
        /// </summary>
        /// <param name="name">ツールバーの名前</param>
        /// <returns>引数のツールバー名に一致するCommandBar</returns>
        private Microsoft.Office.Core.CommandBar getCommandBar(string name) {
            // Linear scan that returns the first bar whose name equals the argument, using ordinal
            // case-sensitive string comparison, or null when no bar matches.
            Microsoft.Office.Core.CommandBar ret = null;
            foreach (Microsoft.Office.Core.CommandBar cmdBar in m_app.CommandBars) {
                if (cmdBar.Name == name) {
                    ret = cmdBar;
                    break;
                }
            }

            return ret;
        }
        #endregion

        #region constructActionPane
        /// <summary>
        /// アクションペインの初期化を行なう
        /// </summary>
        private void displayActionPane() {
            try {
                // Any COM or cast failure in the walk below is caught and logged, so the menu
                // handler and workbook events never see an exception from here.
                Microsoft.Office.Core.CommandBar cBar = this.Application.CommandBars.ActiveMenuBar;
                foreach (Microsoft.Office.Core.CommandBarControl control in cBar.Controls) {
                    // Looks for the top-level menu control with Id 30004 and then for child
                    // entries with Id 5746; the loops have no break, so every matching button is
                    // executed.
                    if (control.Id == 30004) {
                        Microsoft.Office.Core.CommandBarPopup popup = control as Microsoft.Office.Core.CommandBarPopup;
                        foreach (Microsoft.Office.Core.CommandBarControl paneControl in popup.Controls) {
                            if (paneControl.Id == 5746) {
                                Microsoft.Office.Core.CommandBarButton paneButton = paneControl as Microsoft.Office.Core.CommandBarButton;
                                // Executing the menu button acts as if the user had clicked it,
                                // which is how the hidden pane is shown here.
                                paneButton.Execute();
                            }
                        }
                    }
                }
            } catch (Exception ex) {
                Utilities.TraceWrapper.LogException("displayActionPane error: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// アクションペインのサイズを変更する
        /// </summary>
        private void resizeActionPane() {
            try {
                // Looks the bar up by its exact name "Task Pane" through getCommandBar, which
                // returns null when no bar has that name.
                CommandBar cBar = this.getCommandBar("Task Pane");
                if (cBar != null) {
                    // Docks the bar on the right edge before it is shown and sized.
                    cBar.Position = MsoBarPosition.msoBarRight;
                    // Only shows the pane through the menu command when it is hidden, so repeated
                    // calls from workbook events do not trigger the command again.
                    if (!cBar.Visible) {
                        this.displayActionPane();
                    }
                    // Applied on every call, so the width returns to m_paneWidth after each new or
                    // opened workbook.
                    cBar.Width = this.m_paneWidth;
                } else {
                    // Reached when no command bar is named "Task Pane"; a plain message box is
                    // shown and nothing else changes.
                    MessageBox.Show("is_null");
                }
            } catch (Exception ex) {
                Utilities.TraceWrapper.LogException("resizeActionPane error: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// アクションペインを構築する
        /// </summary>
        private void constructActionPane() {
            // The form is built here with DisabledMode and the shared local view, database, trace
            // and snapshot objects, and is typed for spreadsheets; it is created on every call,
            // even when no pane is built.
            this.m_MyGDocsForm = new UILibrary.MyGDocsForm(this.m_LocalView, this.DisabledMode,
                                                this.m_dbOperations, this.m_traceWrapper,
                                                this.m_snapshot, Google.Documents.Document.DocumentType.Spreadsheet);
            // Set before the form is placed in the pane.
            this.m_MyGDocsForm.m_multithreadSupported = false;

            IntPtr hAppWnd = System.IntPtr.Zero;
            IntPtr hPaneWnd = System.IntPtr.Zero;

            // AppとPaneのHadleを探し出し、セットする
            this.lookForHandles(out hAppWnd, out hPaneWnd);
            // Both handles must be found; if either search returned IntPtr.Zero, m_pane is left as
            // it was and the form is not added anywhere.
            if (hAppWnd != System.IntPtr.Zero && hPaneWnd != System.IntPtr.Zero)
            {
                // Takes the Excel main window and the task-pane window; buildActionPane must run
                // before m_actionPane is used on the next lines.
                this.m_pane = new UILibrary.CustomActionPane(hAppWnd, hPaneWnd);
                this.m_pane.buildActionPane();
                this.m_pane.m_actionPane.Controls.Add(this.m_MyGDocsForm);
                this.m_MyGDocsForm.Visible = true;
            }           
        }
        
        /// <summary>
        /// AppとPaneのHadleを探し出し、セットする
        /// </summary>
        /// <param name="hAppWnd">Hadle</param>
        /// <param name="hPaneWnd">Hadle</param>
        private void lookForHandles(out IntPtr hAppWnd, out IntPtr hPaneWnd) {
            // Docks and shows the "Task Pane" bar first so that its window exists when the handle
            // searches below run.
            this.resizeActionPane();    

            // Finds the top-level window with class XLMAIN whose title equals the current Excel
            // caption; if no window matches, the result is IntPtr.Zero.
            hAppWnd = FindWindow("XLMAIN", this.m_app.Caption);

            // Intermediate child window with class EXCEL2 under the main window; it serves only as
            // the parent for the next search.
            IntPtr hwnd = FindWindowEx(hAppWnd, IntPtr.Zero, "EXCEL2", String.Empty);

            // The pane handle is the MsoCommandBar child titled "Task Pane"; if no such window is
            // found, hPaneWnd is IntPtr.Zero and constructActionPane builds nothing.
            hPaneWnd = FindWindowEx(hwnd, IntPtr.Zero, "MsoCommandBar", "Task Pane");
        }
        #endregion

        #region overRide Events
        /// <summary>
        /// The workbook argument is not used; every new workbook only re-docks and resizes the task
        /// pane.
        /// </summary>
        private void app_WorkbookNew(global::Microsoft.Office.Interop.Excel.Workbook Wb) {
            this.resizeActionPane();
        }

        /// <summary>
        /// The same as app_WorkbookNew: the opened workbook is ignored and only the pane layout is
        /// applied again.
        /// </summary>
        private void app_WorkbookOpen(global::Microsoft.Office.Interop.Excel.Workbook Wb) {
            this.resizeActionPane();
          
        }
            
        #endregion
    }

    /// <summary>
    /// global object
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCode()]
    internal sealed class Globals {
        
        /// <summary>
        /// Static reference that Initialize fills so other code can reach the add-in instance.
        /// </summary>
        private static ThisAddIn _ThisAddIn;
        /// <summary>
        /// This.AddIn
        /// </summary>
        internal static ThisAddIn ThisAddIn {
            get {
                return _ThisAddIn;
            }
            set {
                // The first assignment is stored; assigning null while the field is still null
                // just leaves it null without an error.
                if ((_ThisAddIn == null)) {
                    _ThisAddIn = value;
                    return;
                }
                // Any assignment after a non-null value has been stored throws, so the reference
                // can be set only once for the life of the process.
                throw new System.NotSupportedException();
            }
        }
    }
}
