/*
 * Declares the base class for a local document view. It holds the abstract operations each
 * concrete view implements, shared state for the current credentials and document info, two
 * progress callbacks, and events carrying the DataType argument classes. Each event uses the same
 * argument type as the IRemoteConnector method of the same name, so a connector's methods can be
 * attached to the view's events as handlers.
 */
using System;
using System.Runtime.CompilerServices;

using Google.Contacts;
using DataType;

namespace LocalView
{
    public abstract partial class ILocalView
    {
        #region ACP delegates

        /// <summary>
        /// local events
        /// </summary>
        public delegate void VoidDelegate();
        /// <summary>
        /// These are plain public delegate fields, not events, so they are null until assigned and
        /// any caller can replace or invoke them.
        /// </summary>
        public VoidDelegate m_startProgress;
        public VoidDelegate m_stopProgress;

        # endregion

        #region ACP variables

        /// <summary>
        /// Both start null, so code reading them has to handle the case where no login or document
        /// has been recorded yet.
        /// </summary>
        public Credentials m_Cred = null;
        public DocumentInfo m_DocInfo = null;

        #endregion

        #region abstract methodes

        /// <summary>
        /// The Do methods take the same argument objects the like-named events carry, so an
        /// implementation can hand its argument straight on to the event.
        /// </summary>
        public abstract void DoGetContacts(FeedWrapper<Contact> feed);

        public abstract void DoGetDocuments(FeedWrapper<Google.Documents.Document> feed);

        public abstract void DoLogin(Credentials cred);

        public abstract void DoLookupRemoteCopy(DocumentInfo info);
        public abstract void DoSaveDocumentInCloud();
        public abstract void DoGetDocumentAcl(ShareInfoCollection info);
        public abstract string GetInviteUri();
        public abstract void DoDownloadDocument(DownloadInfo info);
        public abstract void DoOpenLocalCopy(string filePath);
        public abstract void DoOpenDocumentInCloud(DocumentInfo info);
        public abstract void DoUpdateDocument();

        public abstract bool IsDocumentOpened(string path);
        public abstract string GetDocumentPath();
        public abstract string GetDocumentName();
        public abstract void CloseDocument(string path);
        public abstract void ActivateDocument(string path);
        public abstract void UpdateDocumentInfo();
        public abstract string SupportedFormats();
        public abstract Google.Documents.Document.DocumentType DocumentType();
        public abstract Google.Documents.Document.DownloadType DownloadType();
        public abstract string GetContentText();

        public abstract void SmartTagActions(object tag);
        public abstract void HighlightSmartTags(string word);
        public abstract bool IsLoggedIn();
        public abstract void CastContentToExtension(string docPath, Google.Documents.Document.DownloadType type);
        public abstract void InsertSearchResult(string[] result);

        #endregion

        #region events

        /// <summary>
        /// These are declared virtual so a derived view may override the add and remove accessors;
        /// each handler receives an EventArgs subclass from DataType.
        /// </summary>
        public virtual event EventHandler<Credentials> Login;
        public virtual event EventHandler<FeedWrapper<Contact>> GetContacts;

        public virtual event EventHandler<FeedWrapper<Google.Documents.Document>> GetDocuments;
        public virtual event EventHandler<DocumentInfo> UploadDocument;
        public virtual event EventHandler<DocumentInfo> UpdateDocument;
        public virtual event EventHandler<FeedWrapper<Google.Documents.Document>> GetFolders;
        public virtual event EventHandler<DownloadInfo> DownloadDocument;
        public virtual event EventHandler<ShareInfoCollection> ShareDocument;
        public virtual event EventHandler<ShareInfoCollection> GetDocumentAcl;
        public virtual event EventHandler<DocumentInfo> LookForDocument;
        public virtual event EventHandler<DocumentInfo> OpenDocumentInCloud;

        #endregion

    }
		
}
