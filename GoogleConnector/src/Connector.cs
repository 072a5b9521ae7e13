/*
 * Connects the RemoteConnector interface to the Google Data documents and contacts APIs. Login
 * builds the authenticated DocumentsService and the RequestSettings that the data calls use, so it
 * must run first. Listing, contact and download calls go through request objects built from
 * m_Settings, while upload, update, lookup and sharing calls use m_Service directly. Those direct
 * calls share one request factory, so UploadDocument, UpdateDocument, GetDocumentAcl and
 * LookForDocument first strip any If- header left by an earlier call, then set their own retry
 * count and conditional headers. Most results are handed back by writing into the wrapper object
 * passed in.
 */
using System;
using System.Diagnostics;
using System.Xml.XPath;
using System.Xml.Schema;
using System.IO;
using System.ComponentModel;

using RemoteConnector;

using Google.GData.Client;
using Google.GData.Documents;
using Google.GData.Contacts;
using Google.GData.AccessControl;
using Google.GData.Extensions;
using Google.Documents;

using System.Threading;

namespace GoogleConnector
{
    public class Connector : IRemoteConnector
    {
        /// <summary>
        /// Set only in Login; its request factory, with its retry count and custom headers, is
        /// shared by every direct call, so settings left by one call carry into the next unless
        /// overwritten.
        /// </summary>
        public DocumentsService m_Service { get; private set; }
        /// <summary>
        /// Paging, page size and timeout for the request objects used by GetContacts, GetDocuments,
        /// GetFolders and DownloadDocument; null until Login runs.
        /// </summary>
        private RequestSettings m_Settings = null;

        /// <summary>
        /// Matches any header string containing "If-", so RemoveAll with it drops both
        /// "If-Match:..." and "If-None-Match:..." entries.
        /// </summary>
        static private bool HeaderMatch(string header)
        {
            return header.Contains("If-");
        }


        public void WebLogin()
        {

        }
        public void Login(object sender, DataType.Credentials cred)
        {
            GDataGAuthRequestFactory authFactory   = 
                new GDataGAuthRequestFactory("writely",
                                             "GarviLin-OfficeInCloud-v1");                    
            authFactory.AccountType                = "HOSTED"; 

            m_Service                              = new DocumentsService(authFactory.ApplicationName);
            m_Service.Credentials                  = cred.m_Cred;
            ((GDataRequestFactory)m_Service.RequestFactory).KeepAlive = false;
            // Fetches the auth token now, so a credential failure shows up in Login instead of in
            // a later call.
            m_Service.QueryAuthenticationToken();

            m_Settings                             = new RequestSettings("OfficeInCloud", cred.m_Cred);
            // With AutoPaging the request objects follow the feed's next links, fetching 100
            // entries per page; -1 is the .NET value for no timeout.
            m_Settings.AutoPaging                  = true;
            m_Settings.PageSize                    = 100;
            m_Settings.Timeout                     = -1;
        }

        public void LogOut()
        {

        }

        public void GetContacts(object sender, DataType.FeedWrapper<Google.Contacts.Contact> feed)
        {
            Google.Contacts.ContactsRequest cr = new Google.Contacts.ContactsRequest(m_Settings);
    		feed.m_Feed = cr.GetContacts();
        }

        public void GetDocuments(object sender, DataType.FeedWrapper<Google.Documents.Document> feed)
        {
            DocumentsRequest dr = new DocumentsRequest(m_Settings);
            feed.m_Feed = dr.GetEverything();
        }

        public void GetFolders(object sender, DataType.FeedWrapper<Google.Documents.Document> feed)
        {
            DocumentsRequest dr = new DocumentsRequest(m_Settings);
            feed.m_Feed = dr.GetFolders();
        }

        public void UploadDocument(object sender, DataType.DocumentInfo doc)
        {
            // Taken before the upload so that the entry it creates falls inside the ModifiedSince
            // window below; the upload then runs with ten retries and with no If- header left from
            // earlier calls.
            DateTime date = DateTime.Now;

            ((GDataGAuthRequestFactory)m_Service.RequestFactory).NumberOfRetries = 10;
            ((GDataRequestFactory)m_Service.RequestFactory).CustomHeaders.RemoveAll(HeaderMatch);
            doc.m_DocEntry = m_Service.UploadDocument(doc.m_FullName, doc.m_Name);

            Thread.Sleep(2000);
            DocumentsListQuery query = new DocumentsListQuery();
            // Only entries changed since this call started, with exactly this title, are
            // considered; every one created since then, except the entry just returned by the
            // upload, is deleted. One that existed before and was only edited meanwhile stays.
            query.ModifiedSince = date;
            query.Title = doc.m_Name;
            query.TitleExact = true;
            DocumentsFeed feed = m_Service.Query(query);
            foreach (DocumentEntry entry in feed.Entries)
            {
                // Published >= date is inclusive: with date 10:00:00, an entry published at
                // 10:00:00 or later under another id is deleted, while the returned entry is kept
                // by the id comparison.
                if (entry.Published >= date && !entry.Id.AbsoluteUri.Equals(doc.m_DocEntry.Id.AbsoluteUri))
                {
                    entry.Delete();
                }
            }
        }

        public void UpdateDocument(object sender, DataType.DocumentInfo doc)
        {
            FileStream fs = null;
            try 
            {
                // Nothing is sent and doc is left unchanged when there is no remote entry to
                // update.
                if (doc.m_DocEntry != null)
                {
                    FileInfo file = new FileInfo(doc.m_FullName);  
                    // FileShare.ReadWrite lets the file be opened even while another program holds
                    // it open for writing.
                    fs = file.Open(FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                    Uri resumableEditUri = new Uri(doc.m_DocEntry.MediaUri.Content);
                    // Example: "report.docx" has Extension ".docx", giving key "DOCX"; a file with
                    // no extension has an empty Extension, and Substring(1) throws, so the file
                    // name needs one.
                    string extension = file.Extension.ToUpper().Substring(1);
                    string contentType = (string)DocumentsService.GDocumentsAllowedTypes[extension];
                    ((GDataGAuthRequestFactory)m_Service.RequestFactory).NumberOfRetries = 0;
                    ((GDataRequestFactory)m_Service.RequestFactory).CustomHeaders.RemoveAll(HeaderMatch);
                    ((GDataRequestFactory)m_Service.RequestFactory).CustomHeaders.Add("If-Match:" + doc.m_DocEntry.Etag);

                    // The If-Match header carries the entry's ETag, so the server applies the
                    // upload only if the remote document still has that version; with zero retries
                    // a failed condition surfaces at once. The returned entry replaces the old
                    // one, so its new ETag is used next time.
                    doc.m_DocEntry = m_Service.Update(resumableEditUri, fs, contentType, doc.m_Name) as DocumentEntry;
                }
            }
            finally 
            {
                if (fs != null)
                {
                    // Closing in finally releases the file even when Update throws.
                    fs.Close();
                }
            }
        }

        public void GetDocumentAcl(object sender, DataType.ShareInfoCollection info)
        {
            DocumentsFeed feed = null;
            AclFeed acls = null;

            ((GDataGAuthRequestFactory)m_Service.RequestFactory).NumberOfRetries = 100;
            ((GDataRequestFactory)m_Service.RequestFactory).CustomHeaders.RemoveAll(HeaderMatch);
            ((GDataRequestFactory)m_Service.RequestFactory).CustomHeaders.Add("If-Match:*");

            // Up to 100 retries with If-Match:* apply here and stay on the factory for
            // RetriveDocumentAcl, which sets none of its own. The ACL feed is read as a
            // DocumentsFeed, so role and scope come from raw XmlExtension elements; an entry
            // lacking either leaves that property null on its AclEntry.
            feed = (DocumentsFeed)m_Service.Query(new AclQuery(info.m_Doc.AccessControlList));
            acls = new AclFeed(new Uri("http://schemas.google.com/g/2005#batch"), m_Service);
            foreach (DocumentEntry entry in feed.Entries)
            {
                AclEntry acl = new AclEntry();
                foreach (IExtensionElementFactory extension in entry.ExtensionElements)
                {
                    if (extension is XmlExtension)
                    {
                        XmlExtension xmlExtension = extension as XmlExtension;
                        if (xmlExtension.XmlName == "role")
                        {
                            acl.Role = new AclRole(xmlExtension.Node.Attributes["value"].Value);
                        }
                        else if (xmlExtension.XmlName == "scope")
                        {
                            acl.Scope = new AclScope();
                            acl.Scope.Type = xmlExtension.Node.Attributes["type"].Value;
                            acl.Scope.Value = xmlExtension.Node.Attributes["value"].Value;
                        }
                    }
                }
                // Entries built here have no BatchData, so UpdateSharedUsers chooses update or
                // insert for them unless a caller marks them first.
                acls.Entries.Add(acl);
            }

            info.m_Feed = acls;
        }

        /// <summary>
        /// Same parsing as GetDocumentAcl, but returns the feed and leaves the factory's retries
        /// and headers as the previous call set them.
        /// </summary>
        public AclFeed RetriveDocumentAcl(DataType.ShareInfoCollection info)
        {
            DocumentsFeed feed = (DocumentsFeed)m_Service.Query(new AclQuery(info.m_Doc.AccessControlList));
            AclFeed acls = new AclFeed(new Uri("http://schemas.google.com/g/2005#batch"), m_Service);
            foreach (DocumentEntry entry in feed.Entries)
            {
                AclEntry acl = new AclEntry();
                foreach (IExtensionElementFactory extension in entry.ExtensionElements)
                {
                    if (extension is XmlExtension)
                    {
                        XmlExtension xmlExtension = extension as XmlExtension;
                        if (xmlExtension.XmlName == "role")
                        {
                            acl.Role = new AclRole(xmlExtension.Node.Attributes["value"].Value);
                        }
                        else if (xmlExtension.XmlName == "scope")
                        {
                            acl.Scope = new AclScope();
                            acl.Scope.Type = xmlExtension.Node.Attributes["type"].Value;
                            acl.Scope.Value = xmlExtension.Node.Attributes["value"].Value;
                        }
                    }
                }
                acls.Entries.Add(acl);
            }

            return acls;
        }

        /// <summary>
        /// Marks every current ACL entry for deletion, then sends them through the shared batch
        /// path; entries with role owner are filtered out there and so are never deleted.
        /// </summary>
        public void DeleteSharedUsers(DocumentEntry entry)
        {
            // A document with no ACL link has no shared users to delete, and no request is made.
            if (entry.AccessControlList == null)
            {
                return;
            }
            DataType.ShareInfoCollection info = new DataType.ShareInfoCollection(entry);
            GetDocumentAcl(null, info);
            foreach (AclEntry shareInfo in info.m_Feed.Entries)
            {
                shareInfo.BatchData = new GDataBatchEntryData(GDataBatchOperationType.delete);
            }
            UpdateSharedUsers(info);
        }

        /// <summary>
        /// Sends info.m_Feed as one batch to the document's ACL. Entries already carrying BatchData
        /// keep that operation; others become update when an existing rule has the same scope value
        /// and insert otherwise. Example: with existing scopes x and y, shares x and z give update
        /// for x and insert for z, and y is left as it is.
        /// </summary>
        private void UpdateSharedUsers(DataType.ShareInfoCollection info)
        {
            if (info.m_Doc.AccessControlList == null)
            {
                return;
            }
            AclFeed feed = RetriveDocumentAcl(info);
            AclFeed aclFeed = new AclFeed(new Uri("http://schemas.google.com/g/2005#batch"), m_Service);
            aclFeed.Categories.Add(new AtomCategory("http://schemas.google.com/acl/2007#accessRule", new AtomUri("http://schemas.google.com/g/2005#kind")));
            foreach (AclEntry share in info.m_Feed.Entries)
            {
                // Owner entries are never sent, so the owner's access is not changed by a batch.
                if (share.Role.Value != "owner")
                {
                    foreach (AclEntry acl in feed.Entries)
                    {
                        // The BatchData check keeps the first operation found, including a delete
                        // set by DeleteSharedUsers.
                        if (share.BatchData == null && acl.Scope.Value.Equals(share.Scope.Value))
                        {
                            share.BatchData = new GDataBatchEntryData(GDataBatchOperationType.update);
                        }
                    }

                    if (share.BatchData == null)
                    {
                        share.BatchData = new GDataBatchEntryData(GDataBatchOperationType.insert);
                    }

                    // %3A is the percent-encoded colon; with scope value x the Id becomes the ACL
                    // link followed by /user%3Ax.
                    share.Id = new AtomId(info.m_Doc.AccessControlList + "/user%3A" + share.Scope.Value);
                    aclFeed.Entries.Add(share);
                }
            }

            // All entries go in one request to the ACL link plus /batch.
            m_Service.Batch(aclFeed, new Uri(info.m_Doc.AccessControlList + "/batch"));
        }

        public void ShareDocument(object sender, DataType.ShareInfoCollection info)
        {
            UpdateSharedUsers(info);
        }

        public void DownloadDocument(object sender, DataType.DownloadInfo info)
        {
            DocumentsRequest dr = new DocumentsRequest(m_Settings);
            // info.m_type selects the export format, and the resulting stream is handed back
            // through info.
            info.m_Stream = dr.Download(info.m_Doc, info.m_type);
        }

        public void OpenDocumentInCloud(object sender, DataType.DocumentInfo info)
        {
            try
            {
                // Opens the document's web address with the shell's default handler; if that
                // raises Win32Exception, as when no handler is registered, Internet Explorer is
                // launched with the address instead.
                System.Diagnostics.Process.Start(info.m_DocEntry.AlternateUri.ToString());
            }
            catch (Win32Exception)
            {
                System.Diagnostics.Process.Start("IExplore.exe", info.m_DocEntry.AlternateUri.ToString());
            }
        }

        public void LookForDocument(object sender, DataType.DocumentInfo info)
        {
            ((GDataGAuthRequestFactory)m_Service.RequestFactory).NumberOfRetries = 0;
            ((GDataRequestFactory)m_Service.RequestFactory).CustomHeaders.RemoveAll(HeaderMatch);
            ((GDataRequestFactory)m_Service.RequestFactory).CustomHeaders.Add("If-Match:*");
            ((GDataRequestFactory)m_Service.RequestFactory).CustomHeaders.Add("If-None-Match:" + Guid.NewGuid().ToString());

            // Zero retries apply. If-Match:* accepts any version, and a fresh GUID in
            // If-None-Match never equals a stored ETag, so that condition always passes and the
            // server cannot answer Not Modified. The first entry returned for the remote id is
            // taken, so at least one must come back.
            DocumentsListQuery query = new DocumentsListQuery(info.m_RemoteId);
            DocumentsFeed feed = m_Service.Query(query);
            info.m_DocEntry = (DocumentEntry)feed.Entries[0];
        }
    }
}
