/*
 * A task-pane control with two pages, both built in code. The login page passes credentials to the
 * ILocalView; when login succeeds it saves them and switches to the documents page. The documents
 * page lists the service's documents of a single type and the user's contacts, shows whether the
 * active document has a cloud copy and whom it is shared with, and runs open, save, update,
 * browser and share through the view. Lists are loaded from feeds that the view's handlers fill,
 * in the background by default. Failures are logged and shown in the status label instead of
 * propagating, and actions that read the view's m_DocInfo first make sure it still describes the
 * active document.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using DataType;
using Google.GData.AccessControl;
using Google.GData.Client;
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

        /// <summary>
        /// Every service and workbook call goes through this view; what each call does is decided
        /// by the handlers subscribed to its events.
        /// </summary>
        private ILocalView m_localView;
        /// <summary>
        /// Unregistered: the actions that change the cloud are disabled.
        /// </summary>
        private bool m_disabledMode;
        /// <summary>
        /// Stores the credentials and maps cloud documents to local file paths; Open registers
        /// downloads here.
        /// </summary>
        private DbOperations m_dbOperations;
        private TraceWrapper m_traceWrapper;
        /// <summary>
        /// After a login it receives the login page, with the password already cleared, under the
        /// key "clearLogin".
        /// </summary>
        private SnapshotManager m_snapshot;
        /// <summary>
        /// Only documents of this type are listed; the others are dropped by the converter in
        /// showDocumentsPage.
        /// </summary>
        private Google.Documents.Document.DocumentType m_documentType;

        private Panel m_loginPage;
        private TextBox m_emailBox;
        private TextBox m_passwordBox;
        private CheckBox m_rememberBox;
        private Button m_loginButton;
        private Panel m_documentsPage;
        private ListBox m_documentsList;
        private Button m_refreshButton;
        private Button m_openButton;
        private Label m_documentInfoLabel;
        private Button m_saveButton;
        private Button m_updateButton;
        private Button m_browserButton;
        private CheckedListBox m_contactsList;
        private TextBox m_shareEmailsBox;
        private ComboBox m_permissionBox;
        private Button m_shareButton;
        private ListBox m_sharedWithList;
        private TextBox m_inviteBox;
        /// <summary>
        /// Docked at the bottom of the pane, below both pages; showDocumentsPage clears it.
        /// </summary>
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

            // Starts empty, and DoLoadCredentials fills it in place; with nothing stored, the
            // boxes keep whatever the empty credentials give.
            Credentials cred = new Credentials("", "");
            m_dbOperations.DoLoadCredentials(cred);
            m_emailBox.Text = cred.m_Cred.Username;
            m_passwordBox.Text = cred.m_password;
            m_rememberBox.Checked = cred.m_remember;

            // When another pane already logged in through the same view, the login page is
            // skipped.
            if (m_localView.IsLoggedIn())
            {
                showDocumentsPage();
            }
        }

        #region layout

        /// <summary>
        /// Both pages fill the control, and only one of them is visible at a time; the documents
        /// page starts hidden.
        /// </summary>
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

            m_documentsList = new ListBox { Name = "m_documentsList", Width = 280, Height = 120, DisplayMember = "Title" };
            m_refreshButton = button("m_refreshButton", "Refresh", new EventHandler(m_refreshButton_Click));
            m_openButton = button("m_openButton", "Open", new EventHandler(m_openButton_Click));
            m_documentInfoLabel = new Label { Name = "m_documentInfoLabel", AutoSize = true };
            m_saveButton = button("m_saveButton", "Save in cloud", new EventHandler(m_saveButton_Click));
            m_updateButton = button("m_updateButton", "Update in cloud", new EventHandler(m_updateButton_Click));
            m_browserButton = button("m_browserButton", "Open in browser", new EventHandler(m_browserButton_Click));
            m_contactsList = new CheckedListBox { Name = "m_contactsList", Width = 280, Height = 60, CheckOnClick = true };
            m_shareEmailsBox = new TextBox { Name = "m_shareEmailsBox", Width = 280 };
            m_permissionBox = new ComboBox { Name = "m_permissionBox", DropDownStyle = ComboBoxStyle.DropDownList };
            m_permissionBox.Items.AddRange(new object[] { ILocalView.Permission.Reader, ILocalView.Permission.Writer });
            m_permissionBox.SelectedIndex = 0;
            m_shareButton = button("m_shareButton", "Share", new EventHandler(m_shareButton_Click));
            m_sharedWithList = new ListBox { Name = "m_sharedWithList", Width = 280, Height = 60 };
            m_inviteBox = new TextBox { Name = "m_inviteBox", Width = 280, ReadOnly = true };
            m_documentsPage = page("m_documentsPage", new Label { Text = "My documents", AutoSize = true }, m_documentsList,
                row(m_refreshButton, m_openButton), m_documentInfoLabel, row(m_saveButton, m_updateButton), m_browserButton,
                new Label { Text = "Share with (contacts, or e-mails separated by commas)", AutoSize = true }, m_contactsList,
                m_shareEmailsBox, row(m_permissionBox, m_shareButton), new Label { Text = "Shared with", AutoSize = true },
                m_sharedWithList, new Label { Text = "Invite link", AutoSize = true }, m_inviteBox);
            m_documentsPage.Visible = false;

            this.Controls.AddRange(new Control[] { m_loginPage, m_documentsPage, m_statusLabel });
        }

        /// <summary>
        /// A top-down, non-wrapping, scrolling column, so the controls stack vertically in the
        /// narrow pane.
        /// </summary>
        private static FlowLayoutPanel page(string name, params Control[] controls)
        {
            FlowLayoutPanel page = new FlowLayoutPanel { Name = name, Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, WrapContents = false, AutoScroll = true };
            page.Controls.AddRange(controls);
            return page;
        }

        private static Button button(string name, string text, EventHandler click)
        {
            Button button = new Button { Name = name, Text = text, AutoSize = true };
            button.Click += click;
            return button;
        }

        /// <summary>
        /// An auto-sized horizontal strip with no margin, which puts controls side by side inside a
        /// page.
        /// </summary>
        private static FlowLayoutPanel row(params Control[] controls)
        {
            FlowLayoutPanel row = new FlowLayoutPanel { AutoSize = true, Margin = new Padding(0) };
            row.Controls.AddRange(controls);
            return row;
        }

        private void setStatus(string text)
        {
            m_statusLabel.Text = text;
        }

        #endregion

        #region login page

        private void m_loginButton_Click(object sender, EventArgs e)
        {
            // Only the e-mail is trimmed, so spaces typed in a password count.
            if (m_emailBox.Text.Trim() == "" || m_passwordBox.Text == "")
            {
                setStatus("Please enter your e-mail and password.");
                return;
            }

            Credentials cred = new Credentials(m_emailBox.Text.Trim(), m_passwordBox.Text);
            cred.m_remember = m_rememberBox.Checked;
            try
            {
                // Any exception from the login handlers counts as a failed login, and then nothing
                // is saved.
                m_localView.DoLogin(cred);
            }
            catch (Exception ex)
            {
                TraceWrapper.LogException("Login error: " + ex.Message, ex);
                setStatus("Login failed: " + ex.Message);
                return;
            }
            // Saved only after a successful login; the remember flag is stored along with the
            // credentials.
            m_dbOperations.DoSaveCredentials(cred);

            // The panes opened later show the same e-mail and remember box, with no password.
            m_passwordBox.Text = "";
            // Order matters: the password is cleared before the snapshot is taken.
            m_snapshot.storeSnapshot("clearLogin", m_loginPage);
            showDocumentsPage();
        }

        #endregion

        #region documents page

        /// <summary>
        /// Runs after login, after Save and on Refresh; every call reloads both lists and checks
        /// the active document again.
        /// </summary>
        private void showDocumentsPage()
        {
            m_loginPage.Visible = false;
            m_documentsPage.Visible = true;
            setStatus("");
            // The converter returns the Document itself, so the list shows its Title through
            // DisplayMember and Open can read it back, or null to drop documents of other types.
            loadList<Google.Documents.Document>(m_documentsList, delegate(object sender, FeedWrapper<Google.Documents.Document> feed) { m_localView.DoGetDocuments(feed); },
                delegate(Google.Documents.Document document) { return document.Type == m_documentType ? document : null; });
            // Contacts are listed as their primary e-mail strings, and the share action reads the
            // checked ones back as strings.
            loadList<Google.Contacts.Contact>(m_contactsList, delegate(object sender, FeedWrapper<Google.Contacts.Contact> feed) { m_localView.DoGetContacts(feed); },
                delegate(Google.Contacts.Contact contact) { return contact.PrimaryEmail.Address; });
            refreshDocumentInfo();
        }

        /// <summary>
        /// Fills a list with the items the view's feed gives, skipping those the converter turns into
        /// null: in the background when m_multithreadSupported, else in the calling thread.
        /// </summary>
        private void loadList<T>(ListBox list, EventHandler<FeedWrapper<T>> action, Converter<T, object> item) where T : Entry, new()
        {
            // Clearing first makes a reload replace the list rather than add to it; in the
            // background case, items arrive after this method returns.
            list.Items.Clear();
            NotifyDelegate<T> add = delegate(T entry)
            {
                object shown = item(entry);
                if (shown != null)
                {
                    list.Items.Add(shown);
                }
            };
            try
            {
                if (m_multithreadSupported)
                {
                    // A pane built before it is shown has no handle yet for BeginInvoke.
                    if (!IsHandleCreated)
                    {
                        CreateHandle();
                    }
                    // Each delivered entry is posted with BeginInvoke, because list controls may
                    // only be changed on the thread that owns them; the completion callback does
                    // nothing.
                    new DoIterationASync<T>(action, delegate(T entry) { BeginInvoke(add, entry); }, delegate { }).StartAction();
                }
                else
                {
                    // The view's handler fills this empty feed in place, and its entries are then
                    // added on this thread.
                    FeedWrapper<T> feed = new FeedWrapper<T>();
                    action(this, feed);
                    foreach (T entry in feed.m_Feed.Entries)
                    {
                        add(entry);
                    }
                }
            }
            catch (Exception ex)
            {
                TraceWrapper.LogException("loadList error: " + ex.Message, ex);
                setStatus("Could not load the list: " + ex.Message);
            }
        }

        /// <summary>
        /// Tells whether the active document has a cloud copy, and enables the actions that fit.
        /// </summary>
        private void refreshDocumentInfo()
        {
            // Starts as false, so any failure below leaves the buttons in the not-in-cloud state.
            bool inCloud = false;
            m_sharedWithList.Items.Clear();
            m_inviteBox.Text = "";
            try
            {
                // Rebuilds the view's m_DocInfo from the active document, replacing whatever
                // another pane left there.
                m_localView.UpdateDocumentInfo();
                inCloud = m_localView.m_DocInfo.m_DocEntry != null;
                if (inCloud)
                {
                    m_inviteBox.Text = m_localView.GetInviteUri();
                    // The ACL handler fills info.m_Feed in place; each entry is shown as its
                    // scope, followed by its role in parentheses.
                    ShareInfoCollection info = new ShareInfoCollection(m_localView.m_DocInfo.m_DocEntry);
                    m_localView.DoGetDocumentAcl(info);
                    foreach (AclEntry acl in info.m_Feed.Entries)
                    {
                        m_sharedWithList.Items.Add(acl.Scope.Value + " (" + acl.Role.Value + ")");
                    }
                }
            }
            catch (Exception ex)
            {
                TraceWrapper.LogException("refreshDocumentInfo error: " + ex.Message, ex);
                setStatus("Could not look up the document: " + ex.Message);
            }
            m_documentInfoLabel.Text = inCloud ? "This document is in the cloud." : "This document is not in the cloud.";
            // In disabled mode only the browser button can be on; save and update never exclude
            // each other except through whether a cloud copy exists.
            m_saveButton.Enabled = !m_disabledMode && !inCloud;
            m_updateButton.Enabled = !m_disabledMode && inCloud;
            m_shareButton.Enabled = !m_disabledMode && inCloud;
            m_browserButton.Enabled = inCloud;
        }

        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
            // The check runs again whenever the pane reappears, because the active document may
            // have changed while it was hidden; the login page needs no such check.
            if (Visible && m_documentsPage.Visible)
            {
                refreshDocumentInfo();
            }
        }

        /// <summary>
        /// One view serves every pane, and each pane's look-up replaces its m_DocInfo: when that is
        /// another document than the active one, the active one is looked up again. The same document
        /// keeps its etag, so that an update after a foreign change is still refused and merged.
        /// </summary>
        private void lookUpActiveDocument()
        {
            // Compared by full path; a never-saved document's path is only its name.
            if (m_localView.m_DocInfo == null || m_localView.m_DocInfo.m_FullName != m_localView.GetDocumentPath())
            {
                m_localView.UpdateDocumentInfo();
            }
        }

        private void m_refreshButton_Click(object sender, EventArgs e)
        {
            showDocumentsPage();
        }

        private void m_openButton_Click(object sender, EventArgs e)
        {
            // The list holds the Document objects themselves, so the selection casts back to one;
            // with nothing selected the cast gives null.
            Google.Documents.Document document = m_documentsList.SelectedItem as Google.Documents.Document;
            if (document == null)
            {
                setStatus("Please choose a document.");
                return;
            }
            try
            {
                DocumentInfo info = new DocumentInfo(null, document.Title);
                info.m_DocEntry = document.DocumentEntry;
                // Fills info.m_FullName when a local copy is already registered; the document is
                // downloaded only when none is.
                m_dbOperations.DoLookupLocalCopy(info);
                if (info.m_FullName == null)
                {
                    DownloadInfo download = new DownloadInfo(document, m_localView.DownloadType());
                    m_localView.DoDownloadDocument(download);
                    // Example: a document titled "Budget" is written to documentPath + "\Budget",
                    // using the title as the file name unchanged.
                    info.m_FullName = Utilities.Path.documentPath + "\\" + document.Title;
                    CommonOperations.DoSaveContent(download.m_Stream, info.m_FullName);
                    // Registered so that the next Open of the same document reuses this file
                    // instead of downloading it again.
                    m_dbOperations.DoRegisterLocalCopy(info);
                }
                // A copy that is already open is brought to the front instead of being opened a
                // second time.
                if (m_localView.IsDocumentOpened(info.m_FullName))
                {
                    m_localView.ActivateDocument(info.m_FullName);
                }
                else
                {
                    m_localView.DoOpenLocalCopy(info.m_FullName);
                }
            }
            catch (Exception ex)
            {
                TraceWrapper.LogException("Open error: " + ex.Message, ex);
                setStatus("Could not open " + document.Title + ": " + ex.Message);
            }
        }

        private void m_saveButton_Click(object sender, EventArgs e)
        {
            try
            {
                // Saving comes before the reload, so the new document appears in the list and the
                // buttons switch to the in-cloud state.
                m_localView.DoSaveDocumentInCloud();
                showDocumentsPage();
                // Set after showDocumentsPage, because that method clears the status.
                setStatus("Saved in the cloud.");
            }
            catch (Exception ex)
            {
                TraceWrapper.LogException("Save error: " + ex.Message, ex);
                setStatus("Could not save in the cloud: " + ex.Message);
            }
        }

        /// <summary>
        /// A refused update (the cloud copy changed since) asks whether the local or the server
        /// version wins, merges the cloud copy and updates again.
        /// </summary>
        private void m_updateButton_Click(object sender, EventArgs e)
        {
            try
            {
                // Makes sure the update sends the active document's info, not another pane's.
                lookUpActiveDocument();
                try
                {
                    m_localView.DoUpdateDocument();
                }
                catch (GDataRequestException)
                {
                    // A GDataRequestException from the update handlers is treated as a conflict;
                    // any other exception goes to the outer catch.
                    DialogResult answer = MessageBox.Show("The document was changed in the cloud. Should your local version win (Yes) or the server's (No)?",
                        Properties.Resources.AppName, MessageBoxButtons.YesNo);
                    // Looked up again, so that the merge and the second update work from the cloud
                    // copy's current entry.
                    m_localView.UpdateDocumentInfo();
                    // Wraps the fresh entry as a Document, which Merge downloads.
                    Google.Documents.Document cloud = new Google.Documents.Document();
                    cloud.AtomEntry = m_localView.m_DocInfo.m_DocEntry;
                    m_localView.Merge(cloud, answer == DialogResult.Yes ? ILocalView.CollisionWinner.local : ILocalView.CollisionWinner.server);
                    // A second failure is not retried; it goes to the outer catch.
                    m_localView.DoUpdateDocument();
                }
                setStatus("Updated in the cloud.");
            }
            catch (Exception ex)
            {
                TraceWrapper.LogException("Update error: " + ex.Message, ex);
                setStatus("Could not update in the cloud: " + ex.Message);
            }
        }

        private void m_browserButton_Click(object sender, EventArgs e)
        {
            try
            {
                lookUpActiveDocument();
                m_localView.DoOpenDocumentInCloud(m_localView.m_DocInfo);
            }
            catch (Exception ex)
            {
                TraceWrapper.LogException("Open in browser error: " + ex.Message, ex);
                setStatus("Could not open the browser: " + ex.Message);
            }
        }

        private void m_shareButton_Click(object sender, EventArgs e)
        {
            // Typed addresses are split on commas and trimmed, with blanks dropped: "one, ,two"
            // gives "one" and "two".
            List<string> users = m_contactsList.CheckedItems.Cast<string>().ToList();
            users.AddRange(m_shareEmailsBox.Text.Split(',').Select(user => user.Trim()).Where(user => user != ""));
            if (users.Count == 0)
            {
                setStatus("Please choose whom to share with.");
                return;
            }
            try
            {
                lookUpActiveDocument();
                // SelectedItem holds the Permission value that InitializeComponent put there. The
                // share runs in the background, so reaching this point only means it has started.
                m_localView.DoShareDocumentsAsync(users, (ILocalView.Permission)m_permissionBox.SelectedItem);
                setStatus("Sharing with " + String.Join(", ", users.ToArray()) + "; Refresh shows it.");
            }
            catch (Exception ex)
            {
                TraceWrapper.LogException("Share error: " + ex.Message, ex);
                setStatus("Could not share: " + ex.Message);
            }
        }

        #endregion
    }
}
