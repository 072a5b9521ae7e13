/*
 * Tests the Utilities library on its own, without an Office host. It covers credential and
 * local-copy records in databases built by TestEnv.NewDatabase, stream saving, the two
 * asynchronous runners, the update manifest and download, and the licence login. Files and
 * databases are created fresh per test under TestEnv.Dir. The asynchronous tests wait on a
 * ManualResetEvent: TestEnv.Wait for a finish that must come, and a one-second WaitOne returning
 * false for a finish that must not.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;

using DataType;
using Google.GData.Client;
using Google.GData.Documents;
using Utilities;
using Xunit;

namespace OfficeInCloud.Tests
{
    public class DbOperationsTests
    {
        [Fact]
        public void CredentialsAreLoadedOnlyWhenSavedWithRemember()
        {
            // The path is kept so the raw file can be searched for the password afterwards.
            string file = System.IO.Path.Combine(TestEnv.Dir, Guid.NewGuid().ToString("N") + ".mdb");
            DbOperations db = TestEnv.NewDatabase(file);
            Credentials remembered = new Credentials("ann@example.com", "plain-pw1") { m_remember = true };
            db.DoSaveCredentials(remembered);
            // The password must not appear as plain text in the database file, yet loading still
            // returns it.
            Assert.DoesNotContain("plain-pw1", File.ReadAllText(file));
            Credentials loaded = new Credentials("", "");
            db.DoLoadCredentials(loaded);
            Assert.Equal(new object[] { "ann@example.com", "plain-pw1", true }, new object[] { loaded.m_Cred.Username, loaded.m_password, loaded.m_remember });

            // Saving without m_remember replaces the remembered record, so the next load yields an
            // empty user name and remember false.
            db.DoSaveCredentials(new Credentials("bob@example.com", "pw2"));
            Credentials none = new Credentials("", "");
            db.DoLoadCredentials(none);
            Assert.Equal(new object[] { "", false }, new object[] { none.m_Cred.Username, none.m_remember });
        }

        [Fact]
        public void RegisteredLocalCopyIsFoundBothWaysAndDroppedWhenTheFileIsGone()
        {
            DbOperations db = TestEnv.NewDatabase();
            string file = TestEnv.NewFile(".doc", "text");
            // A GUID makes the id unique, so the lookups cannot match a record left by another
            // test.
            string id = "http://docs.google.com/feeds/default/private/full/document%3A" + Guid.NewGuid().ToString("N");
            DocumentEntry entry = new DocumentEntry { Id = new AtomId(id) };
            db.DoRegisterLocalCopy(new DocumentInfo(file, "x.doc") { m_DocEntry = entry });

            // Looking up by file path fills m_RemoteId; looking up by the entry fills m_FullName.
            DocumentInfo remote = new DocumentInfo(file, "x.doc");
            db.DoLookupRemoteCopy(remote);
            Assert.Equal(id, remote.m_RemoteId);
            DocumentInfo local = new DocumentInfo(null, null) { m_DocEntry = entry };
            db.DoLookupLocalCopy(local);
            Assert.Equal(file, local.m_FullName);

            // Once the file is deleted, the local lookup returns null, and afterwards the remote
            // lookup by path finds nothing either, showing the record was dropped.
            File.Delete(file);
            DocumentInfo gone = new DocumentInfo(null, null) { m_DocEntry = entry };
            db.DoLookupLocalCopy(gone);
            Assert.Null(gone.m_FullName);
            DocumentInfo dropped = new DocumentInfo(file, "x.doc");
            db.DoLookupRemoteCopy(dropped);
            Assert.Null(dropped.m_RemoteId);
        }

        [Fact]
        public void RegisteredContactIsFound()
        {
            DbOperations db = TestEnv.NewDatabase();
            db.AddRegisterContact("Ann", "Lee", "ann@example.com");
            Assert.Equal("ann@example.com", db.LookForContact());
        }
    }

    public class CommonOperationsTests
    {
        [Fact]
        public void DoSaveContentCopiesTheWholeStreamIntoTheFile()
        {
            // A long text with a distinct ending, so a copy that stops early fails the comparison.
            string content = new string('x', 5000) + "end";
            string file = System.IO.Path.Combine(TestEnv.Dir, Guid.NewGuid().ToString("N"));
            CommonOperations.DoSaveContent(new MemoryStream(System.Text.Encoding.ASCII.GetBytes(content)), file);
            Assert.Equal(content, File.ReadAllText(file));
        }

        [Fact]
        public void DoOperationASyncRunsFinishAfterTheWorkButNotAfterAThrow()
        {
            // Runs the same check twice: first with work that completes, then with work that
            // throws.
            foreach (bool fails in new[] { false, true })
            {
                ManualResetEvent done = new ManualResetEvent(false);
                bool worked = false, workedBeforeFinish = false;
                EventHandler<ShareInfoCollection> work = (s, info) => { worked = true; if (fails) throw new InvalidOperationException(); };
                // The finish callback records whether the work had already run by the time it was
                // called.
                new DoOperationASync<ShareInfoCollection>(work, new ShareInfoCollection(), () => { workedBeforeFinish = worked; done.Set(); }).StartAction();
                if (fails)
                {
                    // After a throw the finish callback must not run; no signal within one second
                    // is taken as proof of that.
                    Assert.False(done.WaitOne(1000));
                }
                else
                {
                    TestEnv.Wait(done);
                    Assert.True(workedBeforeFinish);
                }
            }
        }

        [Fact]
        public void DoIterationASyncNotifiesEachDocumentThenFinishesButNotAfterAThrow()
        {
            GoogleConnector.Connector connector = TestEnv.SignedIn(TestEnv.NewEmail());
            TestEnv.Upload(connector, "one.doc", "1");
            TestEnv.Upload(connector, "two.doc", "2");
            int notified = 0, notifiedBeforeFinish = -1;
            ManualResetEvent done = new ManualResetEvent(false);
            // GetDocuments of the signed-in connector yields the two uploads; each notification
            // bumps the counter, and the finish callback copies it.
            new DoIterationASync<Google.Documents.Document>(connector.GetDocuments, d => notified++, () => { notifiedBeforeFinish = notified; done.Set(); }).StartAction();
            TestEnv.Wait(done);
            Assert.Equal(2, notifiedBeforeFinish);

            ManualResetEvent failed = new ManualResetEvent(false);
            // A connector that never logged in makes the iteration throw, so the finish callback
            // must not be called.
            new DoIterationASync<Google.Documents.Document>(new GoogleConnector.Connector().GetDocuments, d => { }, () => failed.Set()).StartAction();
            Assert.False(failed.WaitOne(1000));
        }
    }

    public class UpdateTests
    {
        private const string ManifestUrl = "http://www.updates.example/downloads/UpdateManifest.xml";

        public UpdateTests()
        {
            // The manifest and the installer are fetched by URL, so every test in this class first
            // makes the local server the proxy.
            TestEnv.UseWebStandIn();
        }

        [Fact]
        public void TheManifestNamesANewerVersionAndAnUnknownNameReadsZero()
        {
            string manifest = System.IO.Path.Combine(TestEnv.Dir, Guid.NewGuid().ToString("N") + ".xml");
            new Updater("OfficeInCloudWord2003").loadManifest(ManifestUrl, manifest);
            // The served manifest names a version newer than that of the Utilities assembly.
            Assert.True(new Updater("OfficeInCloudWord2003").isNewVersionExist(manifest, "OfficeInCloudWord2003", typeof(Update).Assembly.GetName().Version));
            // An application name absent from the manifest reads as 0.0.0.0.
            Assert.Equal("0.0.0.0", new UpdateUtilities().parseLocalManifest(manifest, "NoSuchApplication", "AvailableVersion"));
        }

        [Fact]
        public void DownloadSavesTheInstallerTheManifestNames()
        {
            string manifest = System.IO.Path.Combine(TestEnv.Dir, Guid.NewGuid().ToString("N") + ".xml");
            Updater updater = new Updater("OfficeInCloudWord2003");
            updater.loadManifest(ManifestUrl, manifest);
            // The installer URL is read from the downloaded manifest, so the download also checks
            // that the manifest and the server agree.
            string url = new UpdateUtilities().parseLocalManifest(manifest, "OfficeInCloudWord2003", "ApplicationUrl");
            string saved = System.IO.Path.Combine(TestEnv.Dir, Guid.NewGuid().ToString("N") + ".exe");
            string completed = null;
            ManualResetEvent done = new ManualResetEvent(false);
            // An installer the server lacks is not reported as downloaded, and the download
            // thread's work ends without an exception, which would end the host.
            typeof(Downloader).GetMethod("RunThread", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(new Downloader(url + ".missing", saved + ".missing", path => completed = path), null);
            Assert.Null(completed);
            // The real download runs on its own thread and reports the saved path through the
            // callback, which then sets the event.
            updater.downloadNewVersion(url, saved, path => { completed = path; done.Set(); });
            TestEnv.Wait(done);
            Assert.Equal(saved, completed);
            // The saved bytes must equal those of the OfficeInCloudSetup.exe found next to the
            // test assembly.
            Assert.Equal(File.ReadAllBytes(System.IO.Path.Combine(TestEnv.Bin, "OfficeInCloudSetup.exe")), File.ReadAllBytes(saved));
        }
    }

    public class LicenseTests
    {
        [Fact]
        public void LoginIsRefusedByTheLicenceServer()
        {
            TestEnv.UseWebStandIn();
            // The login must fail with a WebException whose status is ProtocolError, the status
            // for an HTTP error response.
            System.Net.WebException refused = Assert.Throws<System.Net.WebException>(() => new LicenseManager.PelteTor("user", "password", null).Login());
            Assert.Equal(System.Net.WebExceptionStatus.ProtocolError, refused.Status);
        }
    }
}
