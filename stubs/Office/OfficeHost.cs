// Stand-in for the host programs: `OfficeHost.exe Word|Excel <add-in dll> [files]` does the host's part
// and no more. Word: a window per document (class OpusApp, caption "<document> - Microsoft Word", with a
// right dock MsoCommandBarDock "MsoDockRight"). Excel: one window (class XLMAIN, captioned with the
// application's Caption, child EXCEL2 "" holding the MsoCommandBar "Task Pane" window). Both show the menu
// bar's controls as a real menu whose clicks raise the buttons' Click, show the document's text, load the
// add-in as the VSTO runtime does and raise the document or workbook events as the user acts.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

using Microsoft.Office.Core;
using Microsoft.VisualStudio.Tools.Applications.Runtime;
using Excel = Microsoft.Office.Interop.Excel;
using Word = Microsoft.Office.Interop.Word;

namespace OfficeStandIn
{
    public class OfficeHost : IRuntimeServiceProvider, IHostItemProvider
    {
        private object m_application;
        private CommandBars m_bars;
        private IStartup m_addIn;
        private Dictionary<Word.Document, Form> m_windows = new Dictionary<Word.Document, Form>();
        private Form m_excelWindow;
        private object missing = Type.Missing;
        /// <summary>
        /// Set when the host program runs its message loop; a test's host has none to end.
        /// </summary>
        private static bool s_running = false;

        public Word.Application Word { get; private set; }
        public Excel.Application Excel { get; private set; }

        [STAThread]
        public static void Main(string[] args)
        {
            System.Windows.Forms.Application.EnableVisualStyles();
            new OfficeHost(args[0], args[1], args.Skip(2).ToArray());
            s_running = true;
            System.Windows.Forms.Application.Run();
        }

        public OfficeHost(string host, string addIn, string[] files)
        {
            Windows.Register();
            if (host == "Word")
            {
                Word = new Word.Application();
                Word.Shown += ShowWindow;
                Word.Activated += Bring;
                Word.Closed += CloseWindow;
                m_application = Word;
                m_bars = Word.CommandBars;
            }
            else if (host == "Excel")
            {
                Excel = new Excel.Application();
                m_application = Excel;
                m_bars = Excel.CommandBars;
                m_bars.TaskPane.Visible = false;
                ShowExcelWindow();
            }
            else
            {
                throw new ArgumentException("OfficeHost Word|Excel <add-in dll> [files]");
            }
            BuildMenu();
            m_bars.Changed += ShowBars;
            ShowBars();

            Type type = Assembly.LoadFrom(addIn).GetTypes().First(t => t.IsDefined(typeof(StartupObjectAttribute), false));
            m_addIn = (IStartup)Activator.CreateInstance(type, (IRuntimeServiceProvider)this);
            m_addIn.Initialize();
            m_addIn.FinishInitialization();
            m_addIn.InitializeDataBindings();

            if (files.Length == 0)
            {
                New();
            }
            foreach (string file in files)
            {
                Open(file);
            }
        }

        private void New()
        {
            if (Word != null)
            {
                Word.New();
            }
            else
            {
                Excel.New();
            }
        }

        private void Open(string file)
        {
            if (Word != null)
            {
                Word.Open(file);
            }
            else
            {
                Excel.Open(file);
            }
        }

        public object GetService(Type serviceType)
        {
            return serviceType == typeof(IHostItemProvider) ? this : null;
        }

        public void GetHostObject(string primaryType, string primaryCookie, out object hostObject)
        {
            hostObject = m_application;
        }

        /// <summary>
        /// Closes every document, as the user may refuse; the add-in is shut down with the last.
        /// </summary>
        public void Quit()
        {
            if (Excel != null)
            {
                foreach (Excel.Workbook workbook in Excel.Workbooks)
                {
                    workbook.Close(false);
                }
                return;
            }
            foreach (Word.Document document in Word.Documents)
            {
                if (!Word.Close(document, false))
                {
                    return;
                }
            }
        }

        private void BuildMenu()
        {
            CommandBarPopup file = Popup(30002, "&File");
            Button(file, 18, "&New", New);
            Button(file, 23, "&Open...", OpenFile);
            Button(file, 3, "&Save", () => { if (Word != null) Word.ActiveDocument.Save(); else Excel.ActiveWorkbook.Save(); });
            Button(file, 106, "&Close", () => { if (Word != null) UserClose(Word.ActiveDocument); else Excel.ActiveWorkbook.Close(false); });
            Button(file, 752, "E&xit", Quit);
            Button(Popup(30004, "&View"), 5746, "Tas&k Pane", TaskPane);
        }

        private CommandBarPopup Popup(int id, string caption)
        {
            CommandBarPopup popup = (CommandBarPopup)m_bars.ActiveMenuBar.Controls.Add(MsoControlType.msoControlPopup, id, missing, missing, missing);
            popup.Caption = caption;
            return popup;
        }

        private void Button(CommandBarPopup popup, int id, string caption, Action action)
        {
            CommandBarButton button = (CommandBarButton)popup.Controls.Add(MsoControlType.msoControlButton, id, missing, missing, missing);
            button.Caption = caption;
            button.m_action = action;
        }

        private void OpenFile()
        {
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    Open(dialog.FileName);
                }
            }
        }

        /// <summary>
        /// The user closes the pane docked in the active window; in Excel a closed task pane shows.
        /// </summary>
        private void TaskPane()
        {
            Control dock = Dock(Word != null ? m_windows[Word.ActiveDocument] : m_excelWindow);
            if (Word == null && !m_bars.TaskPane.Visible)
            {
                m_bars.TaskPane.Visible = true;
                return;
            }
            foreach (Control pane in dock.Controls.Cast<Control>().ToList())
            {
                pane.Dispose();
            }
            m_bars.TaskPane.Visible = Word != null;
        }

        private void UserClose(Word.Document document)
        {
            Windows.Foreground = m_windows[document].Handle;
            Word.Close(document, false);
        }

        private void ShowWindow(Word.Document document)
        {
            Form window = Windows.Add(new Form { Size = new Size(900, 600) }, "OpusApp", Title(document));
            TextBox text = new TextBox { Multiline = true, Dock = DockStyle.Fill, ScrollBars = ScrollBars.Both, Text = document.Text };
            Panel dock = Windows.Add(new Panel { Name = "MsoDockRight", Dock = DockStyle.Right, Visible = false }, "MsoCommandBarDock", "MsoDockRight");
            MenuStrip menu = new MenuStrip();
            window.Controls.AddRange(new Control[] { text, dock, menu });
            window.MainMenuStrip = menu;

            dock.ControlAdded += delegate { dock.Visible = true; };
            dock.ControlRemoved += delegate { dock.Visible = dock.Controls.Count > 0; };
            text.TextChanged += delegate { document.Text = text.Text; };
            text.KeyUp += delegate { Select(document, text); };
            text.MouseUp += delegate { Select(document, text); };
            document.Changed += delegate
            {
                text.Text = document.Text;
                window.Text = Title(document);
            };
            window.Activated += delegate
            {
                if (m_windows.ContainsKey(document) && Word.ActiveDocument != document)
                {
                    document.Activate();
                }
            };
            window.FormClosing += (sender, e) =>
            {
                if (m_windows.ContainsKey(document))
                {
                    e.Cancel = true;
                    UserClose(document);
                }
            };
            m_windows[document] = window;
            ShowBars();
            window.Show();
            Bring(document);
        }

        private void ShowExcelWindow()
        {
            m_excelWindow = Windows.Add(new Form { Size = new Size(900, 600) }, "XLMAIN", Excel.Caption);
            Panel excel2 = Windows.Add(new Panel { Dock = DockStyle.Fill }, "EXCEL2", "");
            TextBox text = new TextBox { Multiline = true, AcceptsTab = true, Dock = DockStyle.Fill, ScrollBars = ScrollBars.Both };
            Panel taskPane = Windows.Add(new Panel { Name = "Task Pane", Dock = DockStyle.Right }, "MsoCommandBar", "Task Pane");
            MenuStrip menu = new MenuStrip();
            excel2.Controls.AddRange(new Control[] { text, taskPane });
            m_excelWindow.Controls.AddRange(new Control[] { excel2, menu });
            m_excelWindow.MainMenuStrip = menu;

            text.TextChanged += delegate
            {
                if (Excel.ActiveWorkbook != null)
                {
                    ((Excel.Worksheet)Excel.ActiveSheet).Text = text.Text;
                }
            };
            EventHandler select = delegate
            {
                Excel.Worksheet sheet = (Excel.Worksheet)Excel.ActiveSheet;
                string before = text.Text.Substring(0, text.SelectionStart);
                sheet.m_activeRow = before.Count(c => c == '\n');
                sheet.m_activeColumn = before.Substring(before.LastIndexOf('\n') + 1).Count(c => c == '\t');
            };
            text.KeyUp += delegate { select(text, EventArgs.Empty); };
            text.MouseUp += delegate { select(text, EventArgs.Empty); };
            Excel.Changed += delegate
            {
                if (Excel.ActiveWorkbook == null)
                {
                    Shutdown();
                    return;
                }
                m_excelWindow.Text = Excel.Caption;
                text.Text = ((Excel.Worksheet)Excel.ActiveSheet).Text;
            };
            m_excelWindow.FormClosing += (sender, e) =>
            {
                if (Excel.ActiveWorkbook != null)
                {
                    e.Cancel = true;
                    Quit();
                }
            };
            m_excelWindow.Show();
            Windows.Foreground = m_excelWindow.Handle;
        }

        private static void Select(Word.Document document, TextBox text)
        {
            document.m_selectionStart = text.SelectionStart;
            document.m_selectionEnd = text.SelectionStart + text.SelectionLength;
        }

        private static string Title(Word.Document document)
        {
            return document.ActiveWindow.Caption + " - Microsoft Word";
        }

        private void Bring(Word.Document document)
        {
            Windows.Foreground = m_windows[document].Handle;
            m_windows[document].Activate();
        }

        private void CloseWindow(Word.Document document)
        {
            Form window = m_windows[document];
            m_windows.Remove(document);
            window.Dispose();
            if (m_windows.Count > 0)
            {
                Bring(Word.ActiveDocument);
            }
            else
            {
                Shutdown();
            }
        }

        /// <summary>
        /// With the last document gone the host closes: the add-in is shut down.
        /// </summary>
        private void Shutdown()
        {
            m_addIn.OnShutdown();
            if (m_excelWindow != null)
            {
                m_excelWindow.Dispose();
            }
            if (s_running)
            {
                System.Windows.Forms.Application.ExitThread();
            }
        }

        /// <summary>
        /// Shows the menu bar in each window and applies the task pane bar to the docks: its width, and
        /// in Excel its place and whether it shows.
        /// </summary>
        private void ShowBars()
        {
            foreach (Form window in Word != null ? m_windows.Values.ToArray() : new Form[] { m_excelWindow })
            {
                MenuStrip menu = window.MainMenuStrip;
                menu.Items.Clear();
                foreach (CommandBarControl control in m_bars.ActiveMenuBar.Controls)
                {
                    menu.Items.Add(MenuItem(control));
                }
                Control dock = Dock(window);
                dock.Width = m_bars.TaskPane.Width;
                if (Excel != null)
                {
                    dock.Visible = m_bars.TaskPane.Visible;
                    dock.Dock = m_bars.TaskPane.Position == MsoBarPosition.msoBarLeft ? DockStyle.Left : DockStyle.Right;
                }
            }
        }

        /// <summary>
        /// The window that holds the task pane: Word's right dock, Excel's "Task Pane".
        /// </summary>
        private Control Dock(Form window)
        {
            return window.Controls.Find(Word != null ? "MsoDockRight" : "Task Pane", true)[0];
        }

        private static ToolStripMenuItem MenuItem(CommandBarControl control)
        {
            ToolStripMenuItem item = new ToolStripMenuItem(control.Caption);
            CommandBarPopup popup = control as CommandBarPopup;
            if (popup != null)
            {
                foreach (CommandBarControl child in popup.Controls)
                {
                    item.DropDownItems.Add(MenuItem(child));
                }
            }
            else
            {
                item.Click += delegate { ((CommandBarButton)control).Execute(); };
            }
            return item;
        }
    }
}
