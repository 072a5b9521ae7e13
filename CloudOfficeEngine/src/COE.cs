/*
 * Forwards a local view's request events, such as login, listing, upload, download and sharing, to
 * the matching handlers of a remote connector, passing each event argument through unchanged.
 */
using System;

namespace CloudOfficeEngine
{
    public class COE
    {
        /// <summary>
        /// The object keeps no fields; constructing a second one with the same view subscribes
        /// every handler again, so each event would call it twice.
        /// </summary>
        public COE(LocalView.ILocalView lv, RemoteConnector.IRemoteConnector rc)
        {
            // The view's delegates hold the connector, keeping it alive as long as the view.
            lv.Login += new System.EventHandler<DataType.Credentials>(rc.Login);
            lv.GetContacts += new System.EventHandler<DataType.FeedWrapper<Google.Contacts.Contact>>(rc.GetContacts);
            lv.GetDocuments += new System.EventHandler<DataType.FeedWrapper<Google.Documents.Document>>(rc.GetDocuments);
            lv.GetFolders += new System.EventHandler<DataType.FeedWrapper<Google.Documents.Document>>(rc.GetFolders);
            lv.UploadDocument += new System.EventHandler<DataType.DocumentInfo>(rc.UploadDocument);
            lv.UpdateDocument += new System.EventHandler<DataType.DocumentInfo>(rc.UpdateDocument);
            lv.DownloadDocument += new System.EventHandler<DataType.DownloadInfo>(rc.DownloadDocument);
            lv.ShareDocument += new System.EventHandler<DataType.ShareInfoCollection>(rc.ShareDocument);
            lv.LookForDocument += new System.EventHandler<DataType.DocumentInfo>(rc.LookForDocument);
            lv.OpenDocumentInCloud += new System.EventHandler<DataType.DocumentInfo>(rc.OpenDocumentInCloud);
            lv.GetDocumentAcl += new System.EventHandler<DataType.ShareInfoCollection>(rc.GetDocumentAcl);
        }
    }
}
