/*
 * xUnit tests of Connector against the documents service. Each test takes a new address from
 * TestEnv.NewEmail and a signed-in Connector from TestEnv.SignedIn, then checks what uploads,
 * updates, lookups, sharing and listing do. Results are read back through the connector's calls or
 * by querying its m_Service directly. Some tests sign the same address in again to act as a second
 * client while the first one is working.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using DataType;
using GoogleConnector;
using Google.GData.AccessControl;
using Google.GData.Client;
using Google.GData.Documents;
using Xunit;

namespace OfficeInCloud.Tests
{
    public class ConnectorTests
    {
        [Fact]
        public void LoginRefusesAnotherPasswordThanTheFirst()
        {
            string email = TestEnv.NewEmail();
            // After the address has signed in once, a later login with "wrong" or with an empty
            // password must throw GDataRequestException.
            TestEnv.SignedIn(email);
            Assert.Throws<GDataRequestException>(() => new Connector().Login(null, new Credentials(email, "wrong")));
            Assert.Throws<GDataRequestException>(() => new Connector().Login(null, new Credentials(email, "")));
        }

        [Fact]
        public void UploadDeletesSameTitleDocumentsUploadedDuringTheCallButNotOnesEditedThen()
        {
            string email = TestEnv.NewEmail();
            Connector connector = TestEnv.SignedIn(email);
            DocumentInfo older = TestEnv.Upload(connector, "report.doc", "older");
            DocumentInfo edited = TestEnv.Upload(connector, "report.doc", "edited");
            // Puts time between the two earlier uploads and the actions below.
            Thread.Sleep(50);

            Task<DocumentInfo> upload = Task.Run(() => TestEnv.Upload(connector, "report.doc", "mine"));
            // The test relies on the upload started above still running 700 ms later, so that the
            // foreign upload and the edit below fall inside it.
            Thread.Sleep(700);
            // Uses the service of a second connector directly rather than Connector's upload,
            // which creates a same-title document while the call runs.
            DocumentEntry foreign = TestEnv.SignedIn(email).m_Service.UploadDocument(TestEnv.NewFile(".doc", "foreign"), "report.doc");
            TestEnv.SignedIn(email).UpdateDocument(null, edited);
            DocumentInfo mine = upload.Result;

            DocumentsFeed feed = connector.m_Service.Query(new DocumentsListQuery { Title = "report.doc", TitleExact = true });
            string[] ids = feed.Entries.Select(e => e.Id.AbsoluteUri).ToArray();
            // Four same-title documents existed (older, edited, foreign, mine). Three must remain:
            // the one uploaded during the call is deleted, and the earlier one edited during it is
            // kept.
            Assert.Equal(3, ids.Length);
            Assert.Contains(older.m_DocEntry.Id.AbsoluteUri, ids);
            Assert.Contains(edited.m_DocEntry.Id.AbsoluteUri, ids);
            Assert.Contains(mine.m_DocEntry.Id.AbsoluteUri, ids);
            Assert.DoesNotContain(foreign.Id.AbsoluteUri, ids);
        }

        [Fact]
        public void UpdateGivesANewEtagAndRefusesAStaleOne()
        {
            Connector connector = TestEnv.SignedIn(TestEnv.NewEmail());
            DocumentInfo info = TestEnv.Upload(connector, "notes.doc", "first");
            DocumentEntry stale = info.m_DocEntry;

            File.WriteAllText(info.m_FullName, "second");
            connector.UpdateDocument(null, info);
            // UpdateDocument replaces info.m_DocEntry with the updated entry, whose etag must
            // differ from the uploaded one.
            Assert.NotEqual(stale.Etag, info.m_DocEntry.Etag);

            // A DocumentInfo still holding the old entry acts as a client that missed the update.
            // Its stale etag must be refused with a Precondition Failed error.
            DocumentInfo late = new DocumentInfo(info.m_FullName, info.m_Name) { m_DocEntry = stale };
            GDataRequestException refused = Assert.Throws<GDataRequestException>(() => connector.UpdateDocument(null, late));
            Assert.Contains("Precondition Failed", refused.Message);
        }

        [Fact]
        public void LookForDocumentFindsByRemoteIdAndThrowsOnAnUnknownOne()
        {
            Connector connector = TestEnv.SignedIn(TestEnv.NewEmail());
            DocumentInfo uploaded = TestEnv.Upload(connector, "plan.doc", "plan");

            // Only m_RemoteId is set here; LookForDocument must fill in m_DocEntry, which is
            // checked by its etag.
            DocumentInfo found = new DocumentInfo(uploaded.m_FullName, uploaded.m_Name) { m_RemoteId = uploaded.m_DocEntry.Id.AbsoluteUri };
            connector.LookForDocument(null, found);
            Assert.Equal(uploaded.m_DocEntry.Etag, found.m_DocEntry.Etag);

            // Appending "0" gives an id that matches no document, for which LookForDocument must
            // throw ArgumentOutOfRangeException.
            DocumentInfo unknown = new DocumentInfo("x.doc", "x.doc") { m_RemoteId = uploaded.m_DocEntry.Id.AbsoluteUri + "0" };
            Assert.Throws<ArgumentOutOfRangeException>(() => connector.LookForDocument(null, unknown));
        }

        [Fact]
        public void ShareInsertsUpdatesAndDeleteSharedUsersLeavesTheOwner()
        {
            string owner = TestEnv.NewEmail(), reader = TestEnv.NewEmail();
            Connector connector = TestEnv.SignedIn(owner);
            DocumentEntry entry = TestEnv.Upload(connector, "shared.doc", "shared").m_DocEntry;

            Share(connector, entry, reader, "reader");
            // Sharing again with the same user and another role must change the existing rule
            // rather than add one. The ACL then holds exactly the owner's rule and the writer
            // rule, in that order.
            Share(connector, entry, reader, "writer");
            ShareInfoCollection acl = new ShareInfoCollection(entry);
            connector.GetDocumentAcl(null, acl);
            string[] rules = acl.m_Feed.Entries.Cast<AclEntry>().Select(a => a.Role.Value + " " + a.Scope.Type + " " + a.Scope.Value).ToArray();
            Assert.Equal(new[] { "owner user " + owner, "writer user " + reader }, rules);

            connector.DeleteSharedUsers(entry);
            connector.GetDocumentAcl(null, acl);
            Assert.Equal("owner", acl.m_Feed.Entries.Cast<AclEntry>().Single().Role.Value);
        }

        private static void Share(Connector connector, DocumentEntry entry, string email, string role)
        {
            // Builds a feed holding one user-scoped rule for the address and role, and hands it to
            // ShareDocument.
            ShareInfoCollection info = new ShareInfoCollection(entry);
            AclEntry rule = new AclEntry { Role = new AclRole(role), Scope = new AclScope { Type = "user", Value = email } };
            info.m_Feed.Entries.Add(rule);
            connector.ShareDocument(null, info);
        }

        [Fact]
        public void GetDocumentsListsTheUsersDocumentsWhichDownloadGivesBackAndThereAreNoFolders()
        {
            Connector connector = TestEnv.SignedIn(TestEnv.NewEmail());
            DocumentInfo first = TestEnv.Upload(connector, "a.doc", "alpha");
            TestEnv.Upload(connector, "b.doc", "beta");

            FeedWrapper<Google.Documents.Document> documents = new FeedWrapper<Google.Documents.Document>();
            connector.GetDocuments(null, documents);
            Assert.Equal(2, documents.m_Feed.Entries.Count());

            // Picks the listed entry whose id matches the first upload and downloads it with the
            // enum's default download type. The stream must give back the uploaded text.
            DownloadInfo download = new DownloadInfo(documents.m_Feed.Entries.Single(d => d.DocumentEntry.Id.AbsoluteUri == first.m_DocEntry.Id.AbsoluteUri), default(Google.Documents.Document.DownloadType));
            connector.DownloadDocument(null, download);
            Assert.Equal("alpha", new StreamReader(download.m_Stream).ReadToEnd());

            FeedWrapper<Google.Documents.Document> folders = new FeedWrapper<Google.Documents.Document>();
            connector.GetFolders(null, folders);
            // The account has only uploaded documents, so GetFolders must give an empty feed.
            Assert.Empty(folders.m_Feed.Entries);
        }
    }
}
