/*
 * Adapts the active Word document to the cloud-sync contract of ILocalView. Most public Do*
 * methods only raise the matching event, leaving the network work to subscribers, while this class
 * does the Word-side steps: saving before upload, merging a downloaded server copy, opening,
 * closing and activating documents by full path, and typing search results. m_DocInfo is shared
 * state: DoSaveDocumentInCloud or UpdateDocumentInfo must set it before DoUpdateDocument,
 * DoShareDocumentsAsync, GetInviteUri or RefreshEtag read it. Login state is a local flag rather
 * than a query to the service.
 */
using System;
using System.IO;
using System.Collections;
using Word = Microsoft.Office.Interop.Word;
using GoogleConnector;
using Utilities;
using DataType;
using CloudOfficeEngine;
using Google;

using Google.GData.Client;
using Google.GData.Documents;
using Google.Documents;
using Google.Contacts;
using LocalView;
using Google.GData.AccessControl;


namespace OfficeInCloudWord2003Addin2
{
    #region WordLocalView

    public class WordLocalView: LocalView.ILocalView
    {
        /// <summary>
        /// Only DoLogin sets this to true, whether or not a Login handler is attached, and nothing
        /// in this class sets it back to false.
        /// </summary>
        private bool isLoggedIn;

        public Microsoft.Office.Interop.Word.Application m_App;

        private Utilities.DbOperations m_dbOperations;

        /// <summary>
        /// m_DocInfo starts null and stays null until DoSaveDocumentInCloud or UpdateDocumentInfo
        /// builds it.
        /// </summary>
        public WordLocalView(Microsoft.Office.Interop.Word.Application App,Utilities.DbOperations dbOperations)
        {
            this.m_App = App;
            this.m_DocInfo = null;
            m_dbOperations = dbOperations;
            this.isLoggedIn = false ;

        }

       
        #region WordCallbackNotify

        /// <summary>
        /// Callback signature that receives a string key; m_LoadState and m_StoreState are public
        /// fields of this type.
        /// </summary>
        public delegate void StateNotify(string key);

        public WordLocalView.StateNotify m_LoadState;
        public WordLocalView.StateNotify m_StoreState;

        #endregion WordCallbackNotify

        #region EditorEvents

        /// <summary>
        /// Each Do* method below raises its event only after checking for a handler, so with no
        /// subscribers those calls do nothing.
        /// </summary>
        public override event EventHandler<Credentials> Login;
        public override event EventHandler<FeedWrapper<Google.Contacts.Contact>> GetContacts;
        public override event EventHandler<FeedWrapper<Google.Documents.Document>> GetDocuments;
        public override event EventHandler<FeedWrapper<Google.Documents.Document>> GetFolders;
        public override event EventHandler<DocumentInfo> UploadDocument;
        public override event EventHandler<DocumentInfo> UpdateDocument;
        public override event EventHandler<DownloadInfo> DownloadDocument;
        public override event EventHandler<ShareInfoCollection> ShareDocument;
        public override event EventHandler<ShareInfoCollection> GetDocumentAcl;
        public override event EventHandler<DocumentInfo> LookForDocument;
        public override event EventHandler<DocumentInfo> OpenDocumentInCloud;

        #endregion EditorEvents

        /// <summary>
        /// Type.Missing is passed by ref for every optional COM parameter that Word should treat as
        /// omitted.
        /// </summary>
        object missing = Type.Missing;

        #region Edit Handlers
        
        public override string GetDocumentPath()
        {
            return m_App.ActiveDocument.FullName;
        }

        public override string GetDocumentName()
        {
            return m_App.ActiveDocument.Name;
        }

        /// <summary>
        /// The flag is set only after the handlers return, so a handler that throws leaves
        /// isLoggedIn false.
        /// </summary>
        public override void DoLogin(Credentials cred)
        {
            if (Login != null)
            {
                Login(this, cred);
            }
            isLoggedIn = true;
        }

        public override void DoDownloadDocument(DownloadInfo info)
        {
            if (DownloadDocument != null)
            {
                DownloadDocument(this, info);
            }
        }

        public override void DoGetContacts(FeedWrapper<Google.Contacts.Contact> feed)
        {
            if (GetContacts != null)
            {
                GetContacts(this, feed);
            }
        }

        /// <summary>
        /// Passes the GetContacts event, the caller's Notify delegate and the no-op dummy as the
        /// operation delegate to DoIterationASync, then starts it; nothing happens when no handler
        /// is attached.
        /// </summary>
        public void DoGetContactsAsync(NotifyDelegate<Google.Contacts.Contact> Notify)
        {
            if (GetContacts != null)
            {
                DoIterationASync<Google.Contacts.Contact> res =
                    new DoIterationASync<Google.Contacts.Contact>(GetContacts, Notify, new OperationDelegate(dummy));

                res.StartAction();
            }
        }

        public override void DoGetDocuments(FeedWrapper<Google.Documents.Document> feed)
        {
            if (GetDocuments != null)
            {
                GetDocuments(this, feed);
            }
        }

        public void DoGetDocumentsAsync(NotifyDelegate<Google.Documents.Document> Notify)
        {
            if (GetDocuments != null)
            {
                DoIterationASync<Google.Documents.Document> res =
                    new DoIterationASync<Google.Documents.Document>(GetDocuments, Notify, new OperationDelegate(dummy));

                res.StartAction();
            }
        }

        /// <summary>
        /// Alerts are switched off so saving raises no Word prompts, and the finally block restores
        /// the old level even if the save throws. An unsaved document's FullName is not rooted, for
        /// example "Document1", so it is saved as Utilities.Path.documentPath + "\Document1"; a
        /// document that already has a file is saved in place.
        /// </summary>
        void saveDocument()
        {
            Microsoft.Office.Interop.Word.WdAlertLevel oldAlerLevel = m_App.DisplayAlerts;
            try
            {
                m_App.DisplayAlerts = Microsoft.Office.Interop.Word.WdAlertLevel.wdAlertsNone;
                string path = m_App.ActiveDocument.FullName;
                string name = m_App.ActiveDocument.Name;

                //always save before uploading

                if (!System.IO.Path.IsPathRooted(path))
                {

                    object fileName = Utilities.Path.documentPath + @"\" + m_App.ActiveDocument.FullName;
                    m_App.ActiveDocument.SaveAs(ref fileName,
                        ref missing, ref missing, ref missing, ref missing,
                        ref missing, ref missing, ref missing, ref missing,
                        ref missing, ref missing, ref missing, ref missing,
                        ref missing, ref missing, ref missing);
                }
                else
                {
                    m_App.ActiveDocument.Save();
                }
            }
            finally
            {
                m_App.DisplayAlerts = oldAlerLevel;
            }
        }

     

        /// <summary>
        /// Saving comes first so that FullName is a real file path when the DocumentInfo is built
        /// from it. The local copy is registered in the database only after the upload handlers
        /// have returned.
        /// </summary>
        public override void DoSaveDocumentInCloud()
        {
            saveDocument();

            if (UploadDocument != null)
            {
                m_DocInfo = new DocumentInfo(m_App.ActiveDocument.FullName, m_App.ActiveDocument.Name);
                UploadDocument(this, m_DocInfo);
                m_dbOperations.DoRegisterLocalCopy(m_DocInfo);
            }
        }

        /// <summary>
        /// The download handler is raised synchronously and is expected to fill info.m_Stream. That
        /// content is written to a sibling temporary file, for example C:\a\Report.doc becomes
        /// C:\a\Report.doc_tmp.doc, merged into the open document, and then deleted.
        /// </summary>
        public override void Merge(Google.Documents.Document dt, ILocalView.CollisionWinner winner)
        {
            DownloadInfo info = new DownloadInfo(dt, Google.Documents.Document.DownloadType.MICROSOFTWORD);

            DownloadDocument(this, info);

            Word.Document document = m_App.ActiveDocument;
            string serverCopyPath = document.FullName + "_tmp" + ".doc";

            FileInfo serverCopy = new FileInfo(serverCopyPath);
            FileStream stream = serverCopy.Open(FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite);

            Utilities.CommonOperations.DoSaveContent(stream, info.m_Stream);

            MergeContent(serverCopyPath);
            serverCopy.Delete();

        }

        /// <summary>
        /// Merges the server copy into the current document, detecting format changes and keeping
        /// the current document's formatting, then saves the result.
        /// </summary>
        private void MergeContent(string serverCopyPath)
        {

            object target = Microsoft.Office.Interop.Word.WdMergeTarget.wdMergeTargetCurrent;
            object detectFormatChanges = true;
            object useFormattingFrom = Microsoft.Office.Interop.Word.WdUseFormattingFrom.wdFormattingFromCurrent;
            object addToRecentFiles = true;

            m_App.ActiveDocument.Merge(serverCopyPath, ref target,
            ref detectFormatChanges, ref useFormattingFrom,
            ref addToRecentFiles);
            m_App.ActiveDocument.Save();

        }

        /// <summary>
        /// The database lookup runs first and is expected to fill info.m_RemoteId. When the ID is
        /// still null, the document has no known cloud copy and LookForDocument is not raised.
        /// </summary>
        public override void DoLookupRemoteCopy(DocumentInfo info)
        {
            m_dbOperations.DoLookupRemoteCopy(info);

            if (info.m_RemoteId == null)
                return;

            if (LookForDocument != null)
            {
                LookForDocument(this, info);
            }
        }

        /// <summary>
        /// Saves the active document before raising UpdateDocument so the handler sees the latest
        /// content; it sends the m_DocInfo set earlier, not one rebuilt from the active document.
        /// </summary>
        public override void DoUpdateDocument()
        {
            if (UpdateDocument != null)
            {
                m_App.ActiveDocument.Save();
                UpdateDocument(this, this.m_DocInfo);
            }
        }

        void dummy()
        {
        }

        /// <summary>
        /// Runs the remote-copy lookup again for m_DocInfo; DoShareDocumentsAsync passes it as the
        /// operation delegate for the background share.
        /// </summary>
        void RefreshEtag()
        {
            this.DoLookupRemoteCopy(m_DocInfo);
        }

        /// <summary>
        /// Rebuilds m_DocInfo from whichever document is active now, then runs the lookup, so later
        /// update and share calls target that document.
        /// </summary>
        public override void UpdateDocumentInfo()
        {
            this.m_DocInfo = new DocumentInfo(m_App.ActiveDocument.FullName, m_App.ActiveDocument.Name);
            this.DoLookupRemoteCopy(this.m_DocInfo);
        }

        /// <summary>
        /// Needs m_DocInfo and its m_DocEntry to be set. BuildListOfUsers adds the users with the
        /// given permission to the collection's feed, and the share is then started through
        /// DoOperationASync with RefreshEtag as its delegate.
        /// </summary>
        public override void DoShareDocumentsAsync(System.Collections.IEnumerable users, ILocalView.Permission perm)
        {
            if (ShareDocument != null)
            {
                DataType.ShareInfoCollection shareInfo = new DataType.ShareInfoCollection(m_DocInfo.m_DocEntry);
                this.BuildListOfUsers(users, perm, shareInfo.m_Feed);
                //backround share( throw away )
                DoOperationASync<DataType.ShareInfoCollection> res = new DoOperationASync<ShareInfoCollection>(ShareDocument, shareInfo, new OperationDelegate(RefreshEtag));

                res.StartAction();
            }
        }


        /// <summary>
        /// Opens the file as editable and visible, then saves it at once. Any failure is logged and
        /// swallowed, so callers get no error.
        /// </summary>
        public override void DoOpenLocalCopy(string filePath)
        {
            object pathToDoc = filePath;
            object readOnly = false;
            object visible = true;
            try
            {
                Microsoft.Office.Interop.Word.Document addedDoc = m_App.Documents.Open(ref pathToDoc,ref missing,ref readOnly,ref missing,ref missing,ref missing,ref missing,ref missing,ref missing,ref missing,ref missing,ref visible,ref missing,ref missing,ref missing,ref missing);
                addedDoc.Save();
            }
            catch (Exception e)
            {
                Utilities.TraceWrapper.LogException("DoOpenLocalCopy error: " + e.Message, e);
            }
        }

        /// <summary>
        /// Throws if m_DocInfo or its m_DocEntry has not been set.
        /// </summary>
        public override string GetInviteUri()
        {
            return m_DocInfo.m_DocEntry.AlternateUri.Content;
        }

        public override void DoOpenDocumentInCloud(DocumentInfo info)
        {
            if (OpenDocumentInCloud != null)
            {
                OpenDocumentInCloud(this, info);
            }
        }

        public override void DoGetDocumentAcl(ShareInfoCollection info)
        {
            if (GetDocumentAcl != null)
            {
                GetDocumentAcl(this, info);
            }
        }

        /// <summary>
        /// Compares FullName by exact, case-sensitive string equality, so a path that differs only
        /// in letter case counts as not open.
        /// </summary>
        public override bool IsDocumentOpened(string path)
        {
            foreach (Microsoft.Office.Interop.Word.Document doc in m_App.Documents)
                if (doc.FullName == path)
                    return true;
            return false;
        }


        /// <summary>
        /// Closes every open document whose FullName matches and discards its unsaved changes
        /// without prompting.
        /// </summary>
        public override void CloseDocument(string path)
        {
            foreach (Microsoft.Office.Interop.Word.Document document in m_App.Documents)
                if (document.FullName == path)
                {
                    object saveChanges = Microsoft.Office.Interop.Word.WdSaveOptions.wdDoNotSaveChanges;
                    object originalFormat = false;
                    document.Close(ref saveChanges, ref missing, ref originalFormat);
                }
        }

        /// <summary>
        /// Activates each matching document in turn, so with duplicate matches the last one in the
        /// collection ends up active.
        /// </summary>
        public override void ActivateDocument(string path)
        {
            foreach (Microsoft.Office.Interop.Word.Document document in m_App.Documents)
                if (document.FullName == path)
                    document.Activate();
        }

        #endregion Edit Handlers

        #region Format Specific

        public override string SupportedFormats()
        {

            // Open/save dialog filter written as alternating label|pattern pairs: a Word entry for
            // *.doc and a Word 2007 entry for *.docx.
            return "Word|*.doc|Word 2007|*.docx";
        }

        public override Google.Documents.Document.DocumentType DocumentType()
        {
            return Google.Documents.Document.DocumentType.Document;
        }

        public override Google.Documents.Document.DownloadType DownloadType()
        {
            return Google.Documents.Document.DownloadType.MICROSOFTWORD;
        }

        public override string GetContentText()
        {
            return m_App.ActiveDocument.Content.Text;
        }


        public override void SmartTagActions(object tag)
        {
        }

        public override void HighlightSmartTags(string s)
        {
        }

        public override bool IsLoggedIn()
        {
            return isLoggedIn;
        }

        public override void CastContentToExtension(string docPath, Google.Documents.Document.DownloadType type)
        {
        }

        #endregion Format Specific

        /// <summary>
        /// Overtype is switched off so typed text is inserted rather than overwriting, and the
        /// user's setting is restored at the end. For a normal selection, when Word's
        /// ReplaceSelection option is on, the selection is collapsed to its start so that typing
        /// does not delete the selected text. Any other selection type inserts nothing.
        /// </summary>
        public override void InsertSearchResult(string[] result)
        {
            Microsoft.Office.Interop.Word.Selection currentSelection = this.m_App.Selection;
            //overtype off

            bool oldOvertypeMode = m_App.Options.Overtype;
            if (m_App.Options.Overtype)
            {
                m_App.Options.Overtype = false;
            }

            if (currentSelection.Type == Microsoft.Office.Interop.Word.WdSelectionType.wdSelectionIP)
            {
                TypeText(currentSelection,result);
            }
            else if (currentSelection.Type == Microsoft.Office.Interop.Word.WdSelectionType.wdSelectionNormal)
            {
                if (m_App.Options.ReplaceSelection)
                {
                    object direction = Microsoft.Office.Interop.Word.WdCollapseDirection.wdCollapseStart;
                    currentSelection.Collapse(ref direction);
                }
                TypeText(currentSelection, result);
            }

            //restore overtype
            m_App.Options.Overtype = oldOvertypeMode;
        }

        /// <summary>
        /// Expects at least three entries: results[0] is the title, results[1] the description and
        /// results[2] the profile link; a shorter array throws IndexOutOfRangeException. The link
        /// is added at the selection's range after the "Public profile: " label, with no display
        /// text given.
        /// </summary>
        void TypeText(Microsoft.Office.Interop.Word.Selection currentSelection, string[] results)
        {
            currentSelection.TypeText("Title: " + results[0]);
            currentSelection.TypeParagraph();
            currentSelection.TypeText("Description: ");
            currentSelection.TypeParagraph();
            currentSelection.TypeText(results[1]);
            currentSelection.TypeParagraph();
            currentSelection.TypeText("Public profile: ");
            object uri = results[2];
            m_App.ActiveDocument.Hyperlinks._Add(currentSelection.Range, ref uri, ref missing);
        }
    }

    #endregion WordLocalView

    }
