/*
 * Drives the Word add-in through WordHost.Start, which clears the licence registry key and, when
 * asked, writes a FirstRun value before the host opens. The tests cover the About box, the update
 * menu and the licence start-up modes. They also cover one pane per document window, tracked in
 * the add-in's m_panesCollection, and the pane's login page. WordLocalView and SnapshotManager are
 * also tested on their own. Dialogs that block are answered by watchers registered with WhenShown
 * before the click that opens them. Each host is quit in a finally block, so later tests start
 * with no open windows.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;

using DataType;
using Microsoft.Win32;
using OfficeInCloudWord2003Addin2;
using OfficeStandIn;
using Xunit;

namespace OfficeInCloud.Tests
{
    public class WordAddInTests
    {
        [Fact]
        public void TheMenuShowsTheAboutBoxWithTheVersion()
        {
            OfficeHost host = WordHost.Start(null);
            try
            {
                string version = null;
                WordHost.WhenShown(f => f is UILibrary.AboutBox, f => { version = WordHost.Find<Label>(f, "m_versionLabel").Text; f.Close(); });
                WordHost.Click(WordHost.Window("Document1"), "Office in Cloud", "About Office in Cloud");
                // The label must read the word Version followed by the version CommonOperations
                // reports as installed.
                Assert.Equal("Version " + Utilities.CommonOperations.GetInstalledVersion(), version);
            }
            finally
            {
                host.Quit();
            }
        }

        [Fact]
        public void CheckForUpdatesAsksAndYesDownloadsAndStartsTheInstaller()
        {
            TestEnv.UseWebStandIn();
            // Deleted first so a marker left by an earlier run cannot satisfy the wait; the test
            // passes only once the file appears after Yes is clicked.
            string ran = Path.Combine(Path.GetTempPath(), "OfficeInCloudSetup.exe.ran");
            File.Delete(ran);
            OfficeHost host = WordHost.Start(null);
            try
            {
                // Yes accepts the update; the watcher finds the prompt by its button text rather
                // than by its type.
                WordHost.WhenShown(f => f.Controls.OfType<Button>().Any(b => b.Text == "Yes"), f => f.Controls.OfType<Button>().Single(b => b.Text == "Yes").PerformClick());
                WordHost.Click(WordHost.Window("Document1"), "Office in Cloud", "Check for updates");
                WordHost.PumpUntil(() => File.Exists(ran));
            }
            finally
            {
                host.Quit();
            }
        }

        [Fact]
        public void FirstStartSetsTheFlagLaterStartsAskToRegisterAndTheLicenceServerRefuses()
        {
            TestEnv.UseWebStandIn();
            // With no FirstRun value, the add-in starts disabled and writes FirstRun as 1.
            OfficeHost host = WordHost.Start(null);
            Assert.True(WordHost.Field<bool>(WordHost.AddIn(), "DisabledMode"));
            Assert.Equal("1", Registry.CurrentUser.OpenSubKey(WordHost.LicenceKey).GetValue("FirstRun").ToString());
            host.Quit();

            string[] messages = new string[2];
            // Registered before the second start, because the registration dialog shows while that
            // host is starting.
            WordHost.WhenShown(f => f is UILibrary.Registration, f =>
            {
                WordHost.Find<TextBox>(f, "m_firstNameBox").Text = "Ann";
                // The first click is made with the e-mail still empty, so the message asks for
                // one; the second click reaches the licence server, which refuses.
                WordHost.Find<TextBox>(f, "m_lastNameBox").Text = "Lee";
                WordHost.Find<Button>(f, "m_registerButton").PerformClick();
                messages[0] = WordHost.Find<Label>(f, "m_messageLabel").Text;
                WordHost.Find<TextBox>(f, "m_emailBox").Text = "ann@example.com";
                WordHost.Find<Button>(f, "m_registerButton").PerformClick();
                messages[1] = WordHost.Find<Label>(f, "m_messageLabel").Text;
                WordHost.Find<Button>(f, "m_cancelButton").PerformClick();
            });
            // FirstRun 1 brings up the registration dialog; once it is cancelled, the add-in stays
            // disabled.
            host = WordHost.Start("1");
            Assert.True(WordHost.Field<bool>(WordHost.AddIn(), "DisabledMode"));
            host.Quit();
            Assert.Contains("e-mail", messages[0]);
            Assert.Contains("refused", messages[1]);

            // FirstRun 0 starts the add-in enabled without asking.
            host = WordHost.Start("0");
            Assert.False(WordHost.Field<bool>(WordHost.AddIn(), "DisabledMode"));
            host.Quit();
        }

        [Fact]
        public void EachDocumentWindowGetsOnePaneThatClosingReleases()
        {
            string file = TestEnv.NewFile(".doc", "opened");
            OfficeHost host = WordHost.Start(null, file);
            try
            {
                // The add-in's dictionary of panes, read by reflection so its count can follow
                // windows as they open and close.
                System.Collections.IDictionary panes = WordHost.Field<System.Collections.IDictionary>(WordHost.AddIn(), "m_panesCollection");
                Form first = WordHost.Window(Path.GetFileName(file));
                WordHost.Click(first, "Office in Cloud", "Show Google Docs pane");
                Assert.Single(WordHost.Panes(first));

                // File > New opens Document1, which gets its own pane at once, making two entries.
                WordHost.Click(first, "File", "New");
                Assert.Single(WordHost.Panes(WordHost.Window("Document1")));
                Assert.Equal(2, panes.Count);
                // Closing a document window removes its entry.
                WordHost.Click(WordHost.Window("Document1"), "File", "Close");
                Assert.Equal(1, panes.Count);

                // Closing the Task Pane also releases the last window's pane, and the next Show
                // builds a fresh one.
                WordHost.Click(first, "View", "Task Pane");
                Assert.Empty(WordHost.Panes(first));
                Assert.Equal(0, panes.Count);
                WordHost.Click(first, "Office in Cloud", "Show Google Docs pane");
                Assert.Single(WordHost.Panes(first));
            }
            finally
            {
                host.Quit();
            }
        }

        [Fact]
        public void TheLoginPageSignsInRemembersAndShowsTheDocumentsPage()
        {
            string email = TestEnv.NewEmail();
            // Signing in once beforehand creates the user in the store, so the add-in's own login
            // can succeed.
            TestEnv.SignedIn(email);
            OfficeHost host = WordHost.Start(null);
            try
            {
                UILibrary.MyGDocsForm pane = WordHost.Panes(WordHost.Window("Document1")).Single();
                int logins = 0;
                // Counts Login events to show that an empty password never reaches the view.
                WordHost.Field<WordLocalView>(WordHost.AddIn(), "m_LocalView").Login += (s, c) => logins++;
                WordHost.Find<TextBox>(pane, "m_emailBox").Text = email;
                WordHost.Find<TextBox>(pane, "m_passwordBox").Text = "";
                WordHost.Find<Button>(pane, "m_loginButton").PerformClick();
                Assert.Equal(0, logins);
                Assert.Contains("password", WordHost.Find<Label>(pane, "m_statusLabel").Text);

                // A wrong password reports the failure and keeps the login page visible.
                WordHost.Find<TextBox>(pane, "m_passwordBox").Text = "wrong";
                WordHost.Find<Button>(pane, "m_loginButton").PerformClick();
                Assert.Contains("Login failed", WordHost.Find<Label>(pane, "m_statusLabel").Text);
                Assert.True(WordHost.Find<Control>(pane, "m_loginPage").Visible);

                WordHost.Find<TextBox>(pane, "m_passwordBox").Text = "secret";
                WordHost.Find<CheckBox>(pane, "m_rememberBox").Checked = true;
                WordHost.Find<Button>(pane, "m_loginButton").PerformClick();
                Assert.True(WordHost.Find<Control>(pane, "m_documentsPage").Visible);

                // A new window's pane opens straight on the documents page, with the e-mail and
                // remember filled in but the password box empty.
                WordHost.Click(WordHost.Window("Document1"), "File", "New");
                UILibrary.MyGDocsForm later = WordHost.Panes(WordHost.Window("Document2")).Single();
                Assert.True(WordHost.Find<Control>(later, "m_documentsPage").Visible);
                Assert.Equal(new object[] { email, "", true }, new object[] { WordHost.Find<TextBox>(later, "m_emailBox").Text,
                    WordHost.Find<TextBox>(later, "m_passwordBox").Text, WordHost.Find<CheckBox>(later, "m_rememberBox").Checked });
            }
            finally
            {
                host.Quit();
            }

            // After a restart the remembered e-mail and password are filled into the login page,
            // but no sign-in happens on its own.
            host = WordHost.Start(null);
            try
            {
                UILibrary.MyGDocsForm remembered = WordHost.Panes(WordHost.Window("Document1")).Single();
                Assert.Equal(email, WordHost.Find<TextBox>(remembered, "m_emailBox").Text);
                Assert.Equal("secret", WordHost.Find<TextBox>(remembered, "m_passwordBox").Text);
                Assert.True(WordHost.Find<Control>(remembered, "m_loginPage").Visible);
            }
            finally
            {
                host.Quit();
            }
        }

        [Fact]
        public void DoLoginSetsItsFlagOnlyAfterTheHandlersReturn()
        {
            OfficeHost host = WordHost.Start(null);
            try
            {
                WordLocalView view = new WordLocalView(host.Word, TestEnv.NewDatabase());
                bool duringLogin = true;
                // The handler reads IsLoggedIn while it runs and then throws; the flag must be
                // false both then and afterwards.
                view.Login += (s, c) => { duringLogin = view.IsLoggedIn(); throw new InvalidOperationException(); };
                Assert.Throws<InvalidOperationException>(() => view.DoLogin(new Credentials("a@example.com", "pw")));
                Assert.False(duringLogin);
                Assert.False(view.IsLoggedIn());
            }
            finally
            {
                host.Quit();
            }
        }

        [Fact]
        public void ApplyingASnapshotNeverStoredChangesNothing()
        {
            // Only a snapshot stored under another name exists, so applying clearLogin must leave
            // the text box's value as it was.
            UILibrary.SnapshotManager snapshots = new UILibrary.SnapshotManager();
            Panel form = new Panel();
            form.Controls.Add(new TextBox { Name = "m_emailBox", Text = "kept" });
            snapshots.storeSnapshot("other", new Panel());
            snapshots.applySnapshot("clearLogin", form);
            Assert.Equal("kept", form.Controls[0].Text);
        }
    }
}
