using System;
using System.Drawing;
using System.Windows.Forms;

using DataType;
using LocalView;
using Utilities;

namespace UILibrary
{
    /// <summary>
    /// The pane docked in the host's task pane: a login page, then the documents page. Every action
    /// goes through the ILocalView; errors show in the status line.
    /// </summary>
    public class MyGDocsForm : UserControl
    {
        #region fields

        /// <summary>
        /// Loads lists in the background, results marshalled with BeginInvoke; false loads them in
        /// the calling thread.
        /// </summary>
        public bool m_multithreadSupported = true;

        private ILocalView m_localView;
        /// <summary>
        /// Unregistered: the actions that change the cloud are disabled.
        /// </summary>
        private bool m_disabledMode;
        private DbOperations m_dbOperations;
        private TraceWrapper m_traceWrapper;
        private SnapshotManager m_snapshot;
        private Google.Documents.Document.DocumentType m_documentType;

        private Panel m_loginPage;
        private TextBox m_emailBox;
        private TextBox m_passwordBox;
        private CheckBox m_rememberBox;
        private Button m_loginButton;
        private Panel m_documentsPage;
        private Label m_statusLabel;

        #endregion

        public MyGDocsForm(ILocalView localView, bool DisabledMode, DbOperations dbOperations, TraceWrapper traceWrapper,
            SnapshotManager snapshot, Google.Documents.Document.DocumentType documentType)
        {
            m_localView = localView;
            m_disabledMode = DisabledMode;
            m_dbOperations = dbOperations;
            m_traceWrapper = traceWrapper;
            m_snapshot = snapshot;
            m_documentType = documentType;

            InitializeComponent();

            Credentials cred = new Credentials("", "");
            m_dbOperations.DoLoadCredentials(cred);
            m_emailBox.Text = cred.m_Cred.Username;
            m_passwordBox.Text = cred.m_password;
            m_rememberBox.Checked = cred.m_remember;

            if (m_localView.IsLoggedIn())
            {
                showDocumentsPage();
            }
        }

        #region layout

        private void InitializeComponent()
        {
            this.Dock = DockStyle.Fill;

            m_statusLabel = new Label { Name = "m_statusLabel", Dock = DockStyle.Bottom, Height = 40, ForeColor = Color.DarkRed };

            m_emailBox = new TextBox { Name = "m_emailBox", Width = 220 };
            m_passwordBox = new TextBox { Name = "m_passwordBox", Width = 220, UseSystemPasswordChar = true };
            m_rememberBox = new CheckBox { Name = "m_rememberBox", Text = "Remember me", AutoSize = true };
            m_loginButton = new Button { Name = "m_loginButton", Text = "Log in" };
            m_loginButton.Click += new EventHandler(m_loginButton_Click);
            m_loginPage = page("m_loginPage", new Label { Text = "Google account e-mail", AutoSize = true }, m_emailBox,
                new Label { Text = "Password", AutoSize = true }, m_passwordBox, m_rememberBox, m_loginButton);

            m_documentsPage = page("m_documentsPage");
            m_documentsPage.Visible = false;

            this.Controls.AddRange(new Control[] { m_loginPage, m_documentsPage, m_statusLabel });
        }

        private static FlowLayoutPanel page(string name, params Control[] controls)
        {
            FlowLayoutPanel page = new FlowLayoutPanel { Name = name, Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, WrapContents = false, AutoScroll = true };
            page.Controls.AddRange(controls);
            return page;
        }

        private void setStatus(string text)
        {
            m_statusLabel.Text = text;
        }

        #endregion

        #region login page

        private void m_loginButton_Click(object sender, EventArgs e)
        {
            if (m_emailBox.Text.Trim() == "" || m_passwordBox.Text == "")
            {
                setStatus("Please enter your e-mail and password.");
                return;
            }

            Credentials cred = new Credentials(m_emailBox.Text.Trim(), m_passwordBox.Text);
            cred.m_remember = m_rememberBox.Checked;
            try
            {
                m_localView.DoLogin(cred);
            }
            catch (Exception ex)
            {
                TraceWrapper.LogException("Login error: " + ex.Message, ex);
                setStatus("Login failed: " + ex.Message);
                return;
            }
            m_dbOperations.DoSaveCredentials(cred);

            // The panes opened later show the same e-mail and remember box, with no password.
            m_passwordBox.Text = "";
            m_snapshot.storeSnapshot("clearLogin", m_loginPage);
            showDocumentsPage();
        }

        #endregion

        #region documents page

        private void showDocumentsPage()
        {
            m_loginPage.Visible = false;
            m_documentsPage.Visible = true;
            setStatus("");
        }

        #endregion
    }
}
