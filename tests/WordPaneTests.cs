/*
 * Runs a Word add-in's cloud-documents pane end to end against a Word host and a test cloud. Each
 * test gets a pane in one of two ways: it takes the one the add-in built in a window, or it builds
 * one on the add-in's own fields. It then signs the pane in through its text boxes and login
 * button, clicks named buttons, and checks Word's documents, files in the test folder and what a
 * separate cloud session returns. Controls and fields are found by name through WordHost, so
 * renaming one in the add-in breaks these tests only at run time.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

using DataType;
using GoogleConnector;
using OfficeInCloudWord2003Addin2;
using OfficeStandIn;
using Xunit;

namespace OfficeInCloud.Tests
{
    public class WordPaneTests
    {
        /// <summary>
        /// Takes the single pane in the named document's window; Single throws if the add-in built
        /// none or several there.
        /// </summary>
        internal static UILibrary.MyGDocsForm SignedInPane(string document, string email)
        {
            return SignIn(WordHost.Panes(WordHost.Window(document)).Single(), email);
        }

        /// <summary>
        /// A pane built behind the licence check, by the test's own call: DisabledMode false, on the
        /// add-in's own view, database and snapshots.
        /// </summary>
        private static UILibrary.MyGDocsForm RegisteredPane(string email)
        {
            object addIn = WordHost.AddIn();
            // The pane shares the add-in's view, database, trace and snapshot objects, read by
            // field name. That is why tests can later read m_LocalView.m_DocInfo to see what this
            // pane saved.
            UILibrary.MyGDocsForm pane = new UILibrary.MyGDocsForm(WordHost.Field<WordLocalView>(addIn, "m_LocalView"), false,
                WordHost.Field<Utilities.DbOperations>(addIn, "m_dbOperations"), WordHost.Field<Utilities.TraceWrapper>(addIn, "m_traceWrapper"),
                WordHost.Field<UILibrary.SnapshotManager>(addIn, "m_snapshot"), Google.Documents.Document.DocumentType.Document);
            // No Word window hosts a pane built here, so a new shown form holds it instead.
            new Form { Controls = { pane } }.Show();
            return SignIn(pane, email);
        }

        private static UILibrary.MyGDocsForm SignIn(UILibrary.MyGDocsForm pane, string email)
        {
            // Cleared before the login click so the list loads in the calling thread; assertions
            // made right after a click depend on this, while the background pane in the first test
            // has to be pumped.
            pane.m_multithreadSupported = false;
            WordHost.Find<TextBox>(pane, "m_emailBox").Text = email;
            WordHost.Find<TextBox>(pane, "m_passwordBox").Text = "secret";
            WordHost.Find<Button>(pane, "m_loginButton").PerformClick();
            return pane;
        }

        internal static void Click(Control pane, string button)
        {
            // PerformClick does nothing on a button that cannot be selected, so tests check
            // Enabled directly instead of expecting a click to fail.
            WordHost.Find<Button>(pane, button).PerformClick();
        }

        internal static string[] Titles(UILibrary.MyGDocsForm pane)
        {
            // Sorted so the comparison does not depend on the order the feed lists documents in.
            return WordHost.Find<ListBox>(pane, "m_documentsList").Items.Cast<Google.Documents.Document>().Select(d => d.Title).OrderBy(t => t).ToArray();
        }

        internal static string CloudText(string email, string title)
        {
            // Reads through a fresh connector session rather than the pane, so the result reflects
            // what was actually uploaded.
            Connector connector = TestEnv.SignedIn(email);
            FeedWrapper<Google.Documents.Document> feed = new FeedWrapper<Google.Documents.Document>();
            connector.GetDocuments(null, feed);
            // Single throws if no document or more than one has this title, which makes duplicate
            // uploads fail here.
            DownloadInfo download = new DownloadInfo(feed.m_Feed.Entries.Single(d => d.Title == title), Google.Documents.Document.DownloadType.MICROSOFTWORD);
            connector.DownloadDocument(null, download);
            // The Word-format download is read back as plain text, the form the test cloud stores
            // the Put and typed contents in.
            return new StreamReader(download.m_Stream).ReadToEnd();
        }

        [Fact]
        public void MyDocumentsListsThePanesTypeInTheCallingThreadOrInTheBackground()
        {
            string email = TestEnv.NewEmail();
            TestEnv.Put(email, "a.doc", "a");
            TestEnv.Put(email, "b.doc", "b");
            // The spreadsheet is uploaded so the listing must leave it out; the pane was built for
            // the Document type, so only the two .doc titles are expected.
            TestEnv.Put(email, "c.xls", "c");
            OfficeHost host = WordHost.Start(null);
            try
            {
                UILibrary.MyGDocsForm pane = SignedInPane("Document1", email);
                Assert.Equal(new[] { "a.doc", "b.doc" }, Titles(pane));

                // File > New opens Document2, whose pane the add-in creates itself and which loads
                // its list in the background.
                WordHost.Click(WordHost.Window("Document1"), "File", "New");
                UILibrary.MyGDocsForm background = WordHost.Panes(WordHost.Window("Document2")).Single();
                // Pumps messages until the background load has filled the list; an immediate check
                // would see it empty.
                WordHost.PumpUntil(() => Titles(background).Length == 2);
                Assert.Equal(new[] { "a.doc", "b.doc" }, Titles(background));
            }
            finally
            {
                host.Quit();
            }
        }

        [Fact]
        public void OpenDownloadsRegistersAndOpensTheDocumentThenActivatesIt()
        {
            string email = TestEnv.NewEmail();
            TestEnv.Put(email, "plan.doc", "the plan");
            OfficeHost host = WordHost.Start(null);
            try
            {
                UILibrary.MyGDocsForm pane = SignedInPane("Document1", email);
                WordHost.Find<ListBox>(pane, "m_documentsList").SelectedIndex = 0;
                Click(pane, "m_openButton");
                Assert.Equal("the plan", host.Word.ActiveDocument.Content.Text);
                // Opening also leaves a local copy named after the cloud title in the test folder.
                Assert.True(File.Exists(Path.Combine(TestEnv.Dir, "plan.doc")));

                // Re-activates Document1 so the second click must find the already open plan.doc.
                // The asserts show it activates that document instead of opening a third one,
                // leaving two documents.
                host.Word.Documents.Cast<Microsoft.Office.Interop.Word.Document>().First().Activate();
                Click(pane, "m_openButton");
                Assert.Equal("plan.doc", host.Word.ActiveDocument.Name);
                Assert.Equal(2, host.Word.Documents.Cast<object>().Count());
            }
            finally
            {
                host.Quit();
            }
        }

        [Fact]
        public void SaveInCloudSavesAndUploadsTheDocumentAndUpdateSendsTheEdits()
        {
            string email = TestEnv.NewEmail();
            OfficeHost host = WordHost.Start(null);
            try
            {
                UILibrary.MyGDocsForm pane = RegisteredPane(email);
                host.Word.ActiveDocument.Content.Text = "first";
                Click(pane, "m_saveButton");
                // An unsaved Document1 is saved locally as Document1.doc in the test folder before
                // the upload.
                Assert.True(File.Exists(Path.Combine(TestEnv.Dir, "Document1.doc")));
                Assert.Equal("first", CloudText(email, "Document1.doc"));
                // After a save the pane disables its save button, so the document cannot be saved
                // to the cloud a second time from here.
                Assert.False(WordHost.Find<Button>(pane, "m_saveButton").Enabled);

                host.Word.ActiveDocument.Content.Text = "second";
                Click(pane, "m_updateButton");
                Assert.Equal("second", CloudText(email, "Document1.doc"));
            }
            finally
            {
                host.Quit();
            }
        }

        [Fact]
        public void UpdateAfterAForeignChangeAsksAndMerges()
        {
            string email = TestEnv.NewEmail();
            OfficeHost host = WordHost.Start(null);
            try
            {
                UILibrary.MyGDocsForm pane = RegisteredPane(email);
                host.Word.ActiveDocument.Content.Text = "shared line";
                Click(pane, "m_saveButton");

                Connector foreign = TestEnv.SignedIn(email);
                // A second session uploads a version with an extra line to the same cloud entry.
                // The remote id comes from the add-in's view after the save, and LookForDocument
                // resolves the entry before UpdateDocument writes it.
                DocumentInfo theirs = new DocumentInfo(TestEnv.NewFile(".doc", "shared line\nforeign line"), "Document1.doc");
                theirs.m_RemoteId = WordHost.Field<WordLocalView>(WordHost.AddIn(), "m_LocalView").m_DocInfo.m_DocEntry.Id.AbsoluteUri;
                foreign.LookForDocument(null, theirs);
                foreign.UpdateDocument(null, theirs);

                host.Word.ActiveDocument.Content.Text = "shared line\nlocal line";
                bool asked = false;
                // Registered before the click so the conflict dialog, recognised by its "No"
                // button, is answered as soon as it appears. The asserts show "No" leads to a
                // merge: the local line comes before the foreign one, in both the cloud and Word.
                WordHost.WhenShown(f => f.Controls.OfType<Button>().Any(b => b.Text == "No"), f => { asked = true; f.Controls.OfType<Button>().Single(b => b.Text == "No").PerformClick(); });
                Click(pane, "m_updateButton");
                Assert.True(asked);
                Assert.Equal("shared line\nlocal line\nforeign line", CloudText(email, "Document1.doc"));
                Assert.Equal("shared line\nlocal line\nforeign line", host.Word.ActiveDocument.Content.Text);
            }
            finally
            {
                host.Quit();
            }
        }

        [Fact]
        public void UpdateInAWindowSendsItsOwnDocumentAfterAnotherPaneLookedUpLast()
        {
            string email = TestEnv.NewEmail(), notes = TestEnv.NewFile(".doc", "notes"), other = TestEnv.NewFile(".doc", "other");
            OfficeHost host = WordHost.Start(null, notes, other);
            try
            {
                Microsoft.Office.Interop.Word.Document[] documents = host.Word.Documents.Cast<Microsoft.Office.Interop.Word.Document>().ToArray();
                documents[0].Activate();
                // Each document gets its own pane. The second pane saves last, so the add-in's
                // shared view was last pointed at the other file.
                UILibrary.MyGDocsForm first = RegisteredPane(email);
                Click(first, "m_saveButton");
                documents[1].Activate();
                Click(RegisteredPane(email), "m_saveButton");

                documents[0].Activate();
                documents[0].Content.Text = "notes\nnew line";
                // Update from the first pane must send the notes document, not whichever document
                // the shared view looked up last; the other file must stay unchanged.
                Click(first, "m_updateButton");
                Assert.Equal("notes\nnew line", CloudText(email, Path.GetFileName(notes)));
                Assert.Equal("other", CloudText(email, Path.GetFileName(other)));
            }
            finally
            {
                host.Quit();
            }
        }

        [Fact]
        public void ShareNeedsSomeoneThenSharesWithContactsAndEmailsAndShowsThem()
        {
            string email = TestEnv.NewEmail(), contact = TestEnv.NewEmail(), other = TestEnv.NewEmail();
            // The contact signs in once before the host starts; the test then expects that address
            // among the pane's contacts.
            TestEnv.SignedIn(contact);
            OfficeHost host = WordHost.Start(null);
            try
            {
                UILibrary.MyGDocsForm pane = RegisteredPane(email);
                Click(pane, "m_saveButton");
                // With no contact checked and no addresses typed, share does not proceed and the
                // status label asks the user to choose someone.
                Click(pane, "m_shareButton");
                Assert.Contains("choose", WordHost.Find<Label>(pane, "m_statusLabel").Text);

                CheckedListBox contacts = WordHost.Find<CheckedListBox>(pane, "m_contactsList");
                contacts.SetItemChecked(contacts.Items.IndexOf(contact), true);
                // The trailing comma and space leave an empty entry that must be skipped, since
                // exactly three people are expected afterwards.
                WordHost.Find<TextBox>(pane, "m_shareEmailsBox").Text = other + ", ";
                // Index 1 is the permission that shows as "writer" in the shared-with list.
                WordHost.Find<ComboBox>(pane, "m_permissionBox").SelectedIndex = 1;
                Click(pane, "m_shareButton");
                ListBox sharedWith = WordHost.Find<ListBox>(pane, "m_sharedWithList");
                // Sharing finishes asynchronously, so the list is refreshed and pumped until it
                // holds the owner plus the two invited people.
                WordHost.PumpUntil(() =>
                {
                    Click(pane, "m_refreshButton");
                    return sharedWith.Items.Count == 3;
                });
                Assert.Equal(new[] { email + " (owner)", contact + " (writer)", other + " (writer)" }, sharedWith.Items.Cast<string>().ToArray());
                // The invite box carries the document's alternate link as the cloud entry saved by
                // the add-in reports it.
                Assert.Equal(WordHost.Field<WordLocalView>(WordHost.AddIn(), "m_LocalView").m_DocInfo.m_DocEntry.AlternateUri.Content,
                    WordHost.Find<TextBox>(pane, "m_inviteBox").Text);
            }
            finally
            {
                host.Quit();
            }
        }

        [Fact]
        public void OpenInBrowserHandsTheDocumentsLinkToTheBrowser()
        {
            string browser = typeof(WebStandIn.Browser).Assembly.Location, opened = browser + ".opened";
            File.Delete(opened);
            // Prepends the launcher folder using ':' as the separator, so the browser is resolved
            // through PATH.
            Environment.SetEnvironmentVariable("PATH", Path.Combine(Path.GetDirectoryName(browser), "launcher") + ":" + Environment.GetEnvironmentVariable("PATH"));
            // As from the start command: the browser is found on the PATH, not in the current folder.
            string folder = Environment.CurrentDirectory;
            // Moved to the test folder so nothing is picked up from the original working folder;
            // the finally block restores it.
            Environment.CurrentDirectory = TestEnv.Dir;
            OfficeHost host = WordHost.Start(null);
            try
            {
                UILibrary.MyGDocsForm pane = RegisteredPane(TestEnv.NewEmail());
                Click(pane, "m_saveButton");
                Click(pane, "m_browserButton");
                WordHost.PumpUntil(() => File.Exists(opened));
                Assert.Equal(WordHost.Find<TextBox>(pane, "m_inviteBox").Text, File.ReadAllText(opened).Trim());
            }
            finally
            {
                host.Quit();
                Environment.CurrentDirectory = folder;
            }
        }

        [Fact]
        public void DisabledModeDisablesTheActionsThatChangeTheCloud()
        {
            string email = TestEnv.NewEmail();
            TestEnv.Put(email, "kept.doc", "kept");
            OfficeHost host = WordHost.Start(null);
            try
            {
                UILibrary.MyGDocsForm pane = SignedInPane("Document1", email);
                // A pane built by the add-in itself runs in disabled mode, so saving to the cloud
                // is off from the start.
                Assert.False(WordHost.Find<Button>(pane, "m_saveButton").Enabled);
                WordHost.Find<ListBox>(pane, "m_documentsList").SelectedIndex = 0;
                Click(pane, "m_openButton");
                UILibrary.MyGDocsForm opened = WordHost.Panes(WordHost.Window("kept.doc")).Single();
                // In the opened document's pane, viewing in the browser stays available while
                // update and share, which change the cloud, stay disabled.
                Assert.True(WordHost.Find<Button>(opened, "m_browserButton").Enabled);
                Assert.False(WordHost.Find<Button>(opened, "m_updateButton").Enabled);
                Assert.False(WordHost.Find<Button>(opened, "m_shareButton").Enabled);
            }
            finally
            {
                host.Quit();
            }
        }

        [Fact]
        public void TwoSavesOfTheSameDocumentLeaveOneCloudCopy()
        {
            string email = TestEnv.NewEmail();
            OfficeHost host = WordHost.Start(null, TestEnv.NewFile(".doc", "twice"));
            try
            {
                WordLocalView view = WordHost.Field<WordLocalView>(WordHost.AddIn(), "m_LocalView");
                // Drives the view directly, without a pane, so two saves can run at once from
                // different threads.
                view.DoLogin(new Credentials(email, "secret"));
                Task first = Task.Run(() => view.DoSaveDocumentInCloud());
                // The pause lets the first save get under way before the second starts on this
                // thread.
                Thread.Sleep(700);
                view.DoSaveDocumentInCloud();
                first.Wait();
                FeedWrapper<Google.Documents.Document> feed = new FeedWrapper<Google.Documents.Document>();
                TestEnv.SignedIn(email).GetDocuments(null, feed);
                // A fresh email gives an empty account, so exactly one entry means the two saves
                // produced a single cloud copy.
                Assert.Single(feed.m_Feed.Entries);
            }
            finally
            {
                host.Quit();
            }
        }

        [Fact]
        public void TheViewsOtherCallsWorkOnTheActiveDocument()
        {
            string file = TestEnv.NewFile(".doc", "text");
            OfficeHost host = WordHost.Start(null, file);
            // A view built straight on the host's Word application with a new database, separate
            // from the add-in's own view.
            WordLocalView view = new WordLocalView(host.Word, TestEnv.NewDatabase());
            Assert.Equal(file, view.GetDocumentPath());
            Assert.Equal(Path.GetFileName(file), view.GetDocumentName());
            view.InsertSearchResult(new[] { "Ann", "Engineer", "http://profiles.example/ann" });
            // The three values become title, description line and profile line. They are inserted
            // at the start of the document with no separator, so the original "text" follows the
            // link directly.
            Assert.Equal("Title: Ann\nDescription: \nEngineer\nPublic profile: http://profiles.example/anntext", view.GetContentText());
            // After closing the file by path, the view no longer reports it as opened.
            view.CloseDocument(file);
            Assert.False(view.IsDocumentOpened(file));
        }
    }
}
