/*
 * Drives the Excel add-in inside the host opened by WordHost.StartExcel, clicking its menu items
 * as a user would. It then checks the dialogs that open, the docked Task Pane command bar and the
 * ExcelLocalView held in the add-in's m_LocalView field. Each test starts its own host and quits
 * it in a finally block, so a failed assertion still closes Book1 before the next test starts.
 * Cloud contents are seeded and read back through TestEnv and the WordPaneTests helpers. Each test
 * uses fresh e-mail addresses, so it sees only its own documents.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;

using DataType;
using Microsoft.Office.Core;
using OfficeInCloudExcel2003Addin2;
using OfficeStandIn;
using Xunit;

namespace OfficeInCloud.Tests
{
    public class ExcelAddInTests
    {
        /// <summary>
        /// Every Google Docs pane found inside the Book1 window; callers apply Single(), so exactly
        /// one pane must exist whenever this is used.
        /// </summary>
        private static UILibrary.MyGDocsForm[] Panes()
        {
            return WordHost.Panes(WordHost.Window("Book1"));
        }

        /// <summary>
        /// Picks the command bar by name among all of Excel's CommandBars; Single throws if no bar
        /// or more than one bar carries that name.
        /// </summary>
        private static CommandBar TaskPane(OfficeHost host)
        {
            return host.Excel.CommandBars.Cast<CommandBar>().Single(b => b.Name == "Task Pane");
        }

        [Fact]
        public void TheMenuShowsTheAboutBoxAndFindsTheUpdate()
        {
            // The update check fetches its manifest over the web, so the proxy must point at the
            // local server before the host starts.
            TestEnv.UseWebStandIn();
            OfficeHost host = WordHost.StartExcel();
            try
            {
                bool about = false, asked = false;
                // The watcher is registered before the click because the About box may show
                // modally, which would block the click until the watcher closes it.
                WordHost.WhenShown(f => f is UILibrary.AboutBox, f => { about = true; f.Close(); });
                WordHost.Click(WordHost.Window("Book1"), "Office in Cloud", "About Office in Cloud");
                Assert.True(about);
                // The update prompt is recognised by its No button rather than by its type;
                // answering No ends the check without a download.
                WordHost.WhenShown(f => f.Controls.OfType<Button>().Any(b => b.Text == "No"), f => { asked = true; f.Controls.OfType<Button>().Single(b => b.Text == "No").PerformClick(); });
                WordHost.Click(WordHost.Window("Book1"), "Office in Cloud", "Check for updates");
                // The question appears only after the manifest is fetched, so messages are pumped
                // until the watcher has answered instead of asserting at once.
                WordHost.PumpUntil(() => asked);
            }
            finally
            {
                host.Quit();
            }
        }

        [Fact]
        public void ShowDocksThePaneOnceAndRebuildsItAfterTheUserClosedIt()
        {
            OfficeHost host = WordHost.StartExcel();
            try
            {
                WordHost.Click(WordHost.Window("Book1"), "Office in Cloud", "Show Google Docs pane");
                UILibrary.MyGDocsForm pane = Panes().Single();
                Control taskPane = WordHost.Window("Book1").Controls.Find("Task Pane", true).Single();
                // Docked on the right edge at width 313; the two arrays compare both values in one
                // assertion.
                Assert.Equal(new object[] { DockStyle.Right, 313 }, new object[] { taskPane.Dock, taskPane.Width });
                WordHost.Click(WordHost.Window("Book1"), "Office in Cloud", "Show Google Docs pane");
                // A second Show must reuse the pane already built rather than create another.
                Assert.Same(pane, Panes().Single());

                // Toggling View > Task Pane acts as the user closing it: the pane must end up
                // disposed, and the next Show must build a new one.
                WordHost.Click(WordHost.Window("Book1"), "View", "Task Pane");
                Assert.True(pane.IsDisposed);
                WordHost.Click(WordHost.Window("Book1"), "Office in Cloud", "Show Google Docs pane");
                Assert.NotSame(pane, Panes().Single());
            }
            finally
            {
                host.Quit();
            }
        }

        [Fact]
        public void ANewWorkbookReDocksTheTaskPane()
        {
            OfficeHost host = WordHost.StartExcel();
            try
            {
                // The bar is moved to the left and shrunk by hand, so the New command has a
                // changed position and width to undo.
                TaskPane(host).Position = MsoBarPosition.msoBarLeft;
                TaskPane(host).Width = 100;
                WordHost.Click(WordHost.Window("Book1"), "File", "New");
                // After File > New the bar is back on the right at width 313, whatever the user
                // had set.
                Assert.Equal(new object[] { MsoBarPosition.msoBarRight, 313 }, new object[] { TaskPane(host).Position, TaskPane(host).Width });
            }
            finally
            {
                host.Quit();
            }
        }

        [Fact]
        public void TheLoggedInPaneListsMySpreadsheetsOpensOneAndKeepsTheCloudActionsDisabled()
        {
            // letter.doc is uploaded alongside sums.xls so the list can be shown to hold only the
            // spreadsheet.
            string email = TestEnv.NewEmail();
            TestEnv.Put(email, "sums.xls", "a\t1\nb\t2");
            TestEnv.Put(email, "letter.doc", "text");
            OfficeHost host = WordHost.StartExcel();
            try
            {
                WordHost.Click(WordHost.Window("Book1"), "Office in Cloud", "Show Google Docs pane");
                UILibrary.MyGDocsForm pane = WordPaneTests.SignedInPane("Book1", email);
                Assert.Equal(new[] { "sums.xls" }, WordPaneTests.Titles(pane));
                // For a workbook not yet stored in the cloud, the save, update and share buttons
                // all stay disabled.
                Assert.False(new[] { "m_saveButton", "m_updateButton", "m_shareButton" }.Any(b => WordHost.Find<Button>(pane, b).Enabled));

                // The bar is moved before opening, to check that opening a cloud workbook also
                // re-docks it on the right.
                TaskPane(host).Position = MsoBarPosition.msoBarLeft;
                WordHost.Find<ListBox>(pane, "m_documentsList").SelectedIndex = 0;
                WordPaneTests.Click(pane, "m_openButton");
                Assert.Equal("sums.xls", host.Excel.ActiveWorkbook.Name);
                // The text read back through the view equals the uploaded tab-separated content,
                // so the opened workbook is the cloud copy.
                Assert.Equal("a\t1\nb\t2", WordHost.Field<ExcelLocalView>(WordHost.AddIn(), "m_LocalView").GetContentText());
                Assert.Equal(MsoBarPosition.msoBarRight, TaskPane(host).Position);
            }
            finally
            {
                host.Quit();
            }
        }

        [Fact]
        public void TheViewsCloudCallsWorkBehindTheCheck()
        {
            string email = TestEnv.NewEmail(), reader = TestEnv.NewEmail();
            OfficeHost host = WordHost.StartExcel();
            try
            {
                // The view is taken from the running add-in, so its calls act on the active
                // workbook Book1.
                ExcelLocalView view = WordHost.Field<ExcelLocalView>(WordHost.AddIn(), "m_LocalView");
                view.DoLogin(new Credentials(email, "secret"));
                view.InsertSearchResult(new[] { "Ann", "Engineer", "http://profiles.example/ann" });
                // Saving writes Book1.xls into TestEnv.Dir, which WordHost set as
                // Utilities.Path.documentPath, and uploads it. The inserted search result becomes
                // three labelled lines in the cloud text.
                view.DoSaveDocumentInCloud();
                Assert.True(File.Exists(Path.Combine(TestEnv.Dir, "Book1.xls")));
                Assert.Equal("Title: Ann\nDescription: Engineer\nPublic profile: http://profiles.example/ann", WordPaneTests.CloudText(email, "Book1.xls"));

                // Writes a cell three rows below the active cell, so the update appends a fourth
                // line; only that suffix is checked.
                host.Excel.ActiveCell.get_Offset(3, 0).Value2 = "local";
                view.DoUpdateDocument();
                Assert.EndsWith("\nlocal", WordPaneTests.CloudText(email, "Book1.xls"));

                view.DoShareDocumentsAsync(new[] { reader }, LocalView.ILocalView.Permission.Reader);
                // Sharing runs asynchronously, so the ACL is re-read while pumping messages until
                // it holds two entries: the owner and the reader.
                WordHost.PumpUntil(() =>
                {
                    ShareInfoCollection acl = new ShareInfoCollection(view.m_DocInfo.m_DocEntry);
                    view.DoGetDocumentAcl(acl);
                    return acl.m_Feed.Entries.Count == 2;
                });

                // Simulates another client's edit: a second connector, signed in as the same user,
                // finds the remote entry by its id and overwrites it with the text foreign.
                DocumentInfo theirs = new DocumentInfo(TestEnv.NewFile(".xls", "foreign"), "Book1.xls") { m_RemoteId = view.m_DocInfo.m_DocEntry.Id.AbsoluteUri };
                GoogleConnector.Connector foreign = TestEnv.SignedIn(email);
                foreign.LookForDocument(null, theirs);
                foreign.UpdateDocument(null, theirs);
                view.UpdateDocumentInfo();
                // With the server as the collision winner, the merged text ends with the local
                // line followed by the server's foreign line.
                view.Merge(new Google.Documents.Document { AtomEntry = view.m_DocInfo.m_DocEntry }, LocalView.ILocalView.CollisionWinner.server);
                Assert.EndsWith("\nlocal\nforeign", view.GetContentText());
            }
            finally
            {
                host.Quit();
            }
        }
    }
}
