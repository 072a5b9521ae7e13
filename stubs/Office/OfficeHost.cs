// Stand-in for the host programs: `OfficeHost.exe Word <add-in dll> [files]` does the host's part and no
// more. It opens a window per Word document (class OpusApp, caption "<document> - Microsoft Word", with a
// right dock MsoCommandBarDock "MsoDockRight"), shows the menu bar's controls as a real menu whose clicks
// raise the buttons' Click, shows the document's text, loads the add-in as the VSTO runtime does and
// raises the document events as the user acts.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

using Microsoft.Office.Core;
using Microsoft.VisualStudio.Tools.Applications.Runtime;
using Word = Microsoft.Office.Interop.Word;

namespace OfficeStandIn
{
    public class OfficeHost : IRuntimeServiceProvider, IHostItemProvider
    {
        private object m_application;
        private CommandBars m_bars;
        private IStartup m_addIn;
        private Dictionary<Word.Document, Form> m_windows = new Dictionary<Word.Document, Form>();
        private object missing = Type.Missing;

        public Word.Application Word { get; private set; }

        [STAThread]
        public static void Main(string[] args)
        {
            System.Windows.Forms.Application.EnableVisualStyles();
            new OfficeHost(args[0], args[1], args.Skip(2).ToArray());
            System.Windows.Forms.Application.Run();
        }

        public OfficeHost(string host, string addIn, string[] files)
        {
            Windows.Register();
            if (host != "Word")
            {
                throw new ArgumentException("OfficeHost Word <add-in dll> [files]");
            }
            Word = new Word.Application();
            Word.Shown += ShowWindow;
            Word.Activated += Bring;
            Word.Closed += CloseWindow;
            m_application = Word;
            m_bars = Word.CommandBars;
            BuildMenu();
            m_bars.Changed += ShowBars;

            Type type = Assembly.LoadFrom(addIn).GetTypes().First(t => t.IsDefined(typeof(StartupObjectAttribute), false));
            m_addIn = (IStartup)Activator.CreateInstance(type, (IRuntimeServiceProvider)this);
            m_addIn.Initialize();
            m_addIn.FinishInitialization();
            m_addIn.InitializeDataBindings();

            if (files.Length == 0)
            {
                Word.New();
            }
            foreach (string file in files)
            {
                Word.Open(file);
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
            Button(file, 18, "&New", () => Word.New());
            Button(file, 23, "&Open...", OpenFile);
            Button(file, 3, "&Save", () => Word.ActiveDocument.Save());
            Button(file, 106, "&Close", () => UserClose(Word.ActiveDocument));
            Button(file, 752, "E&xit", Quit);
            Button(Popup(30004, "&View"), 5746, "Tas&k Pane", CloseTaskPane);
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
                    Word.Open(dialog.FileName);
                }
            }
        }

        /// <summary>
        /// The user closes the pane docked in the active window.
        /// </summary>
        private void CloseTaskPane()
        {
            Control dock = m_windows[Word.ActiveDocument].Controls.Cast<Control>().First(c => c.Text == "MsoDockRight");
            foreach (Control pane in dock.Controls.Cast<Control>().ToList())
            {
                pane.Dispose();
            }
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
            Panel dock = Windows.Add(new Panel { Dock = DockStyle.Right, Visible = false }, "MsoCommandBarDock", "MsoDockRight");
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
                m_addIn.OnShutdown();
                if (System.Windows.Forms.Application.MessageLoop)
                {
                    System.Windows.Forms.Application.ExitThread();
                }
            }
        }

        /// <summary>
        /// Shows the menu bar in each window and applies the task pane bar's width to the docks.
        /// </summary>
        private void ShowBars()
        {
            foreach (Form window in m_windows.Values)
            {
                MenuStrip menu = window.MainMenuStrip;
                menu.Items.Clear();
                foreach (CommandBarControl control in m_bars.ActiveMenuBar.Controls)
                {
                    menu.Items.Add(MenuItem(control));
                }
                window.Controls.Cast<Control>().First(c => c.Text == "MsoDockRight").Width = m_bars.TaskPane.Width;
            }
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
