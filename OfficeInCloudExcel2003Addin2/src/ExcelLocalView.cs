/*
 * Connects the active Excel workbook to cloud document operations: each Do method raises its
 * matching event with the object it was given, and the handlers do the service work. Code after
 * such a call reads its results from that same object, such as the stream of a DownloadInfo or the
 * remote id of a DocumentInfo. Saving in the cloud writes the workbook to disk, builds m_DocInfo
 * from its path and name, raises UploadDocument and registers the local copy. UpdateDocumentInfo
 * rebuilds m_DocInfo the same way and looks up its remote copy. Update, share and the invite link
 * all read m_DocInfo, so one of those two methods has to run before them.
 */
using System;
using System.IO;
using System.Text;
using Excel = Microsoft.Office.Interop.Excel;
using Utilities;
using DataType;

using Google.GData.AccessControl;
using LocalView;


namespace OfficeInCloudExcel2003Addin2
{
    #region ExcelLocalView

    /// <summary>
    /// This is the Excel implementation of ILocalView. It acts on the active workbook and forwards
    /// service requests to the subscribed event handlers.
    /// </summary>
    public class ExcelLocalView : LocalView.ILocalView
    {
        /// <summary>
        /// Set to true by DoLogin once its handlers return without throwing, and never reset in
        /// this class. IsLoggedIn reports it, so a pane created later can skip its login page.
        /// </summary>
        private bool isLoggedIn;

        /// <summary>
        /// Every edit handler reads ActiveWorkbook, ActiveSheet or ActiveCell from this at call
        /// time, so each result follows whichever workbook the user has in front at that moment.
        /// </summary>
        public Microsoft.Office.Interop.Excel.Application m_App;

        /// <summary>
        /// The local database: save and open register workbooks here, and look-ups read a
        /// workbook's remote id from it.
        /// </summary>
        private Utilities.DbOperations m_dbOperations;

        public ExcelLocalView(Microsoft.Office.Interop.Excel.Application App, Utilities.DbOperations dbOperations)
        {
            this.m_App = App;
            // No document is known until DoSaveDocumentInCloud or UpdateDocumentInfo builds one;
            // GetInviteUri and DoShareDocumentsAsync dereference m_DocInfo, so one of those must
            // run first.
            this.m_DocInfo = null;
            m_dbOperations = dbOperations;
            this.isLoggedIn = false;
        }

        #region EditorEvents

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

        #region Edit Handlers

        public override string GetDocumentPath()
        {
            // For a saved workbook FullName is its full path, but for a never-saved one it is only
            // the name; saveDocument and the path comparisons below depend on that difference.
            return m_App.ActiveWorkbook.FullName;
        }

        public override string GetDocumentName()
        {
            return m_App.ActiveWorkbook.Name;
        }

        public override void DoLogin(Credentials cred)
        {
            // An event with no subscribers is null and raising it would throw, so the call is
            // skipped; the flag below is still set in that case.
            if (Login != null)
            {
                Login(this, cred);
            }
            // The flag is set only after every Login handler returns.
            isLoggedIn = true;
        }

        public override void DoDownloadDocument(DownloadInfo info)
        {
            if (DownloadDocument != null)
            {
                // Handlers run on the calling thread and fill info in place; Merge reads its
                // m_Stream straight after this call.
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

        public override void DoGetDocuments(FeedWrapper<Google.Documents.Document> feed)
        {
            if (GetDocuments != null)
            {
                GetDocuments(this, feed);
            }
        }

        void saveDocument()
        {
            // Alerts are off only during the save, even when it throws.
            bool oldDisplayAlerts = m_App.DisplayAlerts;
            // The old value is read before the try, so the finally restores exactly the setting
            // the user had.
            try
            {
                // With alerts off, Excel takes the default answer to its prompts (such as
                // overwriting an existing file) instead of showing a dialog that would stop the
                // save.
                m_App.DisplayAlerts = false;
                Excel.Workbook workbook = m_App.ActiveWorkbook;

                // A never-saved workbook has no rooted FullName, only its name ("Book1"), so it is
                // saved under Utilities.Path.documentPath.
                if (!System.IO.Path.IsPathRooted(workbook.FullName))
                {
                    // Example: a new workbook "Book1" with documentPath D is saved as D +
                    // "\Book1"; after SaveAs, FullName is that rooted path.
                    workbook.SaveAs(Utilities.Path.documentPath + @"\" + workbook.FullName);
                }
                else
                {
                    workbook.Save();
                }
            }
            finally
            {
                m_App.DisplayAlerts = oldDisplayAlerts;
            }
        }

        public override void DoSaveDocumentInCloud()
        {
            // Saving first gives a new workbook a rooted FullName and puts the current content on
            // disk, and the DocumentInfo built below records both.
            saveDocument();

            if (UploadDocument != null)
            {
                // m_DocInfo is replaced only when an upload handler exists; with none, the
                // workbook is still saved to disk but nothing is uploaded or registered.
                m_DocInfo = new DocumentInfo(m_App.ActiveWorkbook.FullName, m_App.ActiveWorkbook.Name);
                UploadDocument(this, m_DocInfo);
                // Runs after the upload handlers return, so an upload that throws leaves no
                // database entry; the entry records m_DocInfo as the handlers left it.
                m_dbOperations.DoRegisterLocalCopy(m_DocInfo);
            }
        }

        public override void Merge(Google.Documents.Document dt, ILocalView.CollisionWinner winner)
        {
            // DownloadType selects the Excel format, so the downloaded copy can be opened as a
            // workbook for the merge.
            DownloadInfo info = new DownloadInfo(dt, DownloadType());
            DownloadDocument(this, info);

            // The server copy sits next to the active workbook and is merged through the workbook's
            // own merge, then deleted.
            Excel.Workbook workbook = m_App.ActiveWorkbook;
            // Example: for the workbook "Report.xls" the temporary file is "Report.xls_tmp.xls" in
            // the same folder.
            FileInfo serverCopy = new FileInfo(workbook.FullName + "_tmp" + ".xls");
            // FileMode.Create overwrites any earlier temporary file of the same name before the
            // downloaded stream is written into it.
            Utilities.CommonOperations.DoSaveContent(serverCopy.Open(FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite), info.m_Stream);

            // Excel merges the other workbook's changes into the active one, and the result is
            // saved before the temporary file is deleted.
            workbook.MergeWorkbook(serverCopy.FullName);
            workbook.Save();
            serverCopy.Delete();
        }

        public override void DoLookupRemoteCopy(DocumentInfo info)
        {
            // The database fills info, including the remote id checked just below, so this call
            // has to come first.
            m_dbOperations.DoLookupRemoteCopy(info);

            // Only workbooks whose remote id the local database knows are looked up on the service.
            if (info.m_RemoteId == null)
                return;

            if (LookForDocument != null)
            {
                // Afterwards the documents pane reads info.m_DocEntry to decide whether the
                // workbook is in the cloud.
                LookForDocument(this, info);
            }
        }

        public override void DoUpdateDocument()
        {
            if (UpdateDocument != null)
            {
                // The file is saved first so that the update handlers read the latest content.
                m_App.ActiveWorkbook.Save();
                // Exceptions from the update handlers propagate to the caller; the documents pane
                // treats a GDataRequestException as a changed cloud copy and merges.
                UpdateDocument(this, this.m_DocInfo);
            }
        }

        /// <summary>
        /// Looks m_DocInfo up again through the database and LookForDocument; DoShareDocumentsAsync
        /// passes it as the step that runs after sharing.
        /// </summary>
        void RefreshEtag()
        {
            this.DoLookupRemoteCopy(m_DocInfo);
        }

        public override void UpdateDocumentInfo()
        {
            // The new DocumentInfo carries only the path and name, so all remote data from the
            // previous one is gone until this look-up fills it again.
            this.m_DocInfo = new DocumentInfo(m_App.ActiveWorkbook.FullName, m_App.ActiveWorkbook.Name);
            this.DoLookupRemoteCopy(this.m_DocInfo);
        }

        public override void DoShareDocumentsAsync(System.Collections.IEnumerable users, ILocalView.Permission perm)
        {
            if (ShareDocument != null)
            {
                // The collection is built on the document entry that a look-up found, so the
                // workbook must already have a cloud copy.
                DataType.ShareInfoCollection shareInfo = new DataType.ShareInfoCollection(m_DocInfo.m_DocEntry);
                // The users and the permission go into shareInfo.m_Feed before the background
                // operation receives the collection.
                BuildListOfUsers(users, perm, shareInfo.m_Feed);
                // Sharing runs in the background; RefreshEtag runs afterwards.
                new DoOperationASync<DataType.ShareInfoCollection>(ShareDocument, shareInfo, new OperationDelegate(RefreshEtag)).StartAction();
            }
        }

        public override void DoOpenLocalCopy(string filePath)
        {
            try
            {
                // A failed open is only logged, so callers such as the documents pane never see
                // the error.
                m_App.Workbooks.Open(filePath);
            }
            catch (Exception e)
            {
                Utilities.TraceWrapper.LogException("DoOpenLocalCopy error: " + e.Message, e);
            }
        }

        public override string GetInviteUri()
        {
            // The document entry's alternate link, shown in the pane as the invite link; m_DocInfo
            // needs a document entry for this call.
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

        public override bool IsDocumentOpened(string path)
        {
            // Paths are compared with ==, exactly and case-sensitively, so a never-saved workbook
            // matches only its bare name.
            foreach (Excel.Workbook workbook in m_App.Workbooks)
                if (workbook.FullName == path)
                    return true;
            return false;
        }

        public override void CloseDocument(string path)
        {
            // Every open workbook with this path is closed, and unsaved changes are discarded.
            foreach (Excel.Workbook workbook in m_App.Workbooks)
                if (workbook.FullName == path)
                    workbook.Close(false);
        }

        public override void ActivateDocument(string path)
        {
            foreach (Excel.Workbook workbook in m_App.Workbooks)
                if (workbook.FullName == path)
                    workbook.Activate();
        }

        #endregion Edit Handlers

        #region Format Specific

        public override string SupportedFormats()
        {
            // Filter pairs for a file dialog: a label, then its pattern, each separated by "|".
            return "Excel|*.xls|Excel 2007|*.xlsx";
        }

        public override Google.Documents.Document.DocumentType DocumentType()
        {
            return Google.Documents.Document.DocumentType.Spreadsheet;
        }

        public override Google.Documents.Document.DownloadType DownloadType()
        {
            return Google.Documents.Document.DownloadType.MICROSOFTEXCEL;
        }

        /// <summary>
        /// The active sheet's cells, a line a row, tabs between the cells.
        /// </summary>
        public override string GetContentText()
        {
            // For a range of more than one cell, Value2 is a two-dimensional array that starts at
            // 1; the loops read its bounds instead of assuming them.
            object[,] cells = (object[,])((Excel.Worksheet)m_App.ActiveSheet).UsedRange.Value2;
            StringBuilder text = new StringBuilder();
            for (int row = cells.GetLowerBound(0); row <= cells.GetUpperBound(0); row++)
            {
                for (int column = cells.GetLowerBound(1); column <= cells.GetUpperBound(1); column++)
                {
                    // Example: a 2×2 range holding 1 and 2 in the first row and "x" and an empty
                    // cell in the second gives "1\t2\nx\t"; empty cells add nothing.
                    text.Append(cells[row, column]).Append(column < cells.GetUpperBound(1) ? "\t" : "");
                }
                text.Append(row < cells.GetUpperBound(0) ? "\n" : "");
            }
            return text.ToString();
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
        /// results: [0] the title, [1] the description and [2] the profile URI, written into the
        /// active cell and the two below it.
        /// </summary>
        public override void InsertSearchResult(string[] result)
        {
            // result needs at least three items; whatever those three cells held before is
            // replaced.
            Excel.Range cell = m_App.ActiveCell;
            cell.Value2 = "Title: " + result[0];
            cell.get_Offset(1, 0).Value2 = "Description: " + result[1];
            cell.get_Offset(2, 0).Value2 = "Public profile: " + result[2];
        }
    }

    #endregion ExcelLocalView
}
