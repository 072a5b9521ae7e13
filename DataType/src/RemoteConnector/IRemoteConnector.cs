/*
 * Defines the remote side of the program. Each method except LogOut takes a sender and an
 * EventArgs subclass, which matches EventHandler<T>, so it can subscribe to the like-named
 * ILocalView event. LogOut takes no arguments and has no matching event.
 */
using Google.GData.Client;
using Google.GData.Documents;
using Google.GData.Contacts;
using Google.Contacts;

using DataType;

namespace RemoteConnector
{
    public interface IRemoteConnector
    {
        void Login(object sender, Credentials cred);
        void LogOut();

        void GetContacts(object sender, FeedWrapper<Contact> feed);

        void GetDocuments(object sender, FeedWrapper<Google.Documents.Document> feed);

        void UploadDocument(object sender, DocumentInfo doc);
        void UpdateDocument(object sender, DocumentInfo doc);

        void GetFolders(object sender, FeedWrapper<Google.Documents.Document> feed);

        void DownloadDocument(object sender, DownloadInfo info);
        void ShareDocument(object sender, ShareInfoCollection info);
        void GetDocumentAcl(object sender, ShareInfoCollection info);
        void OpenDocumentInCloud(object sender, DocumentInfo doc);
        void LookForDocument(object sender, DocumentInfo info);
    }
}
