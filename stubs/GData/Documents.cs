// Stand-in for the Google.GData.Documents and Google.Documents namespaces of Google's GData .NET
// client library, answered by the in-process service of Store.cs: upload, query, update, delete,
// ACL query and batch, listing and download of documents.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

using Google.GData.AccessControl;
using Google.GData.Client;
using Google.GData.Extensions;

namespace Google.GData.Documents
{
    public class DocumentsListQuery
    {
        public string Uri { get; private set; }
        public string Title { get; set; }
        public bool TitleExact { get; set; }
        public DateTime ModifiedSince { get; set; }

        public DocumentsListQuery()
            : this(Store.FeedUri)
        {
        }

        public DocumentsListQuery(string uri)
        {
            Uri = uri;
        }
    }

    public class DocumentsFeed : AtomFeed
    {
    }

    public class DocumentEntry : AtomEntry
    {
        internal string Key { get; private set; }
        internal string Kind { get; private set; }
        internal string Title { get; private set; }
        internal DateTime Updated { get; private set; }
        public string AccessControlList { get; private set; }

        internal static DocumentEntry Load(string key)
        {
            string[] meta = Store.ReadMeta(key);
            DocumentEntry entry = new DocumentEntry();
            entry.Key = key;
            entry.Id = new AtomId(Store.FeedUri + "/" + meta[0] + "%3A" + key);
            entry.Kind = meta[0];
            entry.Title = meta[1];
            entry.Etag = meta[2];
            entry.Updated = new DateTime(long.Parse(meta[3]), DateTimeKind.Utc);
            // A store written before created times were kept gives the updated time.
            entry.Published = new DateTime(long.Parse(meta.Length > 4 ? meta[4] : meta[3]), DateTimeKind.Utc).ToLocalTime();
            entry.MediaUri = new AtomUri(Store.MediaUri + "/" + meta[0] + "%3A" + key);
            entry.AlternateUri = new AtomUri(new Uri(Store.ContentPath(key)).AbsoluteUri);
            entry.AccessControlList = entry.Id.AbsoluteUri + "/acl";
            return entry;
        }

        public void Delete()
        {
            Store.Delete(Key);
        }
    }

    public class DocumentsService : IService
    {
        /// <summary>
        /// Only six types are listed here, while the library's table also holds others, such as
        /// PDF, PPT, RTF and HTML.
        /// </summary>
        public static readonly Hashtable GDocumentsAllowedTypes = new Hashtable
        {
            { "DOC", "application/msword" },
            { "DOCX", "application/vnd.openxmlformats-officedocument.wordprocessingml.document" },
            { "TXT", "text/plain" },
            { "XLS", "application/vnd.ms-excel" },
            { "XLSX", "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet" },
            { "CSV", "text/csv" }
        };

        public GDataCredentials Credentials { get; set; }
        public GDataRequestFactory RequestFactory { get; set; }

        public DocumentsService(string applicationName)
        {
            RequestFactory = new GDataGAuthRequestFactory("writely", applicationName);
        }

        /// <summary>
        /// The token here is "auth-" followed by the lower-cased e-mail, after signing in to the
        /// store; the library's token is the one the sign-in service issues.
        /// </summary>
        public string QueryAuthenticationToken()
        {
            return "auth-" + Store.SignIn(Credentials);
        }

        public DocumentEntry UploadDocument(string fileName, string documentName)
        {
            string user = Store.SignIn(Credentials);
            string kind;
            switch (System.IO.Path.GetExtension(fileName).ToLowerInvariant())
            {
                case ".doc": case ".docx": case ".txt": kind = "document"; break;
                case ".xls": case ".xlsx": case ".csv": kind = "spreadsheet"; break;
                default: throw new GDataRequestException("Execution of request failed: 415 Unsupported Media Type (" + fileName + ")");
            }
            return DocumentEntry.Load(Store.Add(user, kind, documentName, File.ReadAllBytes(fileName)));
        }

        /// <summary>
        /// The one entry whose id is the query's URI, or the user's documents filtered by Title
        /// (TitleExact) and ModifiedSince.
        /// </summary>
        public DocumentsFeed Query(DocumentsListQuery query)
        {
            string user = Store.SignIn(Credentials);
            IEnumerable<DocumentEntry> entries = Store.Visible(user).Select(k => DocumentEntry.Load(k));
            if (query.Uri != Store.FeedUri)
            {
                entries = entries.Where(e => e.Id.AbsoluteUri == query.Uri);
            }
            if (query.Title != null)
            {
                entries = entries.Where(e => query.TitleExact ? String.Equals(e.Title, query.Title, StringComparison.OrdinalIgnoreCase)
                    : e.Title.IndexOf(query.Title, StringComparison.OrdinalIgnoreCase) >= 0);
            }
            entries = entries.Where(e => e.Updated >= query.ModifiedSince.ToUniversalTime());
            DocumentsFeed feed = new DocumentsFeed();
            feed.Entries.AddRange(entries.OrderBy(e => e.Updated).Cast<AtomEntry>());
            return feed;
        }

        /// <summary>
        /// The ACL as raw entries, each with a "role" (value) and a "scope" (type, value) element.
        /// </summary>
        public DocumentsFeed Query(AclQuery query)
        {
            string user = Store.SignIn(Credentials);
            XmlDocument xml = new XmlDocument();
            DocumentsFeed feed = new DocumentsFeed();
            foreach (string[] acl in Store.ReadAcl(Store.KeyOf(query.Uri)))
            {
                XmlElement role = xml.CreateElement("gAcl", "role", "http://schemas.google.com/acl/2007");
                role.SetAttribute("value", acl[0]);
                XmlElement scope = xml.CreateElement("gAcl", "scope", "http://schemas.google.com/acl/2007");
                scope.SetAttribute("type", acl[1]);
                scope.SetAttribute("value", acl[2]);
                DocumentEntry entry = new DocumentEntry();
                entry.ExtensionElements.Add(new XmlExtension(role));
                entry.ExtensionElements.Add(new XmlExtension(scope));
                feed.Entries.Add(entry);
            }
            return feed;
        }

        /// <summary>
        /// Replaces the content of the document the media URI names, unless the request factory's
        /// "If-Match:" header holds an etag that is no longer current.
        /// </summary>
        public AtomEntry Update(Uri uri, Stream stream, string contentType, string slug)
        {
            // contentType and slug are ignored here, while the library sends them as the request's
            // Content-Type and Slug headers.
            Store.SignIn(Credentials);
            MemoryStream content = new MemoryStream();
            stream.CopyTo(content);
            string key = Store.KeyOf(uri.OriginalString);
            Store.Replace(key, content.ToArray(), RequestFactory.IfMatch());
            return DocumentEntry.Load(key);
        }

        /// <summary>
        /// Applies each ACL entry's insert, update or delete, keyed by the scope's value: an insert of
        /// a known scope or an update or delete of an unknown one is refused.
        /// </summary>
        public void Batch(AtomFeed feed, Uri batchUri)
        {
            // This stub returns nothing and throws at the first refused entry, before any of the
            // batch is written, while the library's Batch returns a feed with a status for each
            // entry.
            Store.SignIn(Credentials);
            string key = Store.KeyOf(batchUri.OriginalString);
            lock (Store.Lock)
            {
                List<string[]> acls = Store.ReadAcl(key);
                foreach (AclEntry entry in feed.Entries)
                {
                    int index = acls.FindIndex(a => a[2] == entry.Scope.Value);
                    if ((index < 0) != (entry.BatchData.Type == GDataBatchOperationType.insert))
                    {
                        throw new GDataRequestException("Execution of request failed: " + (index < 0 ? "404 Not Found" : "409 Conflict") + " (" + entry.Scope.Value + ")");
                    }
                    if (index >= 0)
                    {
                        acls.RemoveAt(index);
                    }
                    if (entry.BatchData.Type != GDataBatchOperationType.delete)
                    {
                        acls.Insert(index < 0 ? acls.Count : index, new string[] { entry.Role.Value, entry.Scope.Type, entry.Scope.Value });
                    }
                }
                Store.WriteAcl(key, acls);
            }
        }
    }
}

namespace Google.Documents
{
    using Google.GData.Documents;

    public class Document : Entry
    {
        /// <summary>
        /// Only two kinds exist here, and every kind but spreadsheet reads as Document, while the
        /// library's enum also has Presentation, PDF, Folder and others.
        /// </summary>
        public enum DocumentType { Document, Spreadsheet }
        public enum DownloadType { MICROSOFTWORD, MICROSOFTEXCEL }

        public DocumentEntry DocumentEntry { get { return (DocumentEntry)AtomEntry; } }
        public string Title { get { return DocumentEntry.Title; } }
        public DocumentType Type { get { return DocumentEntry.Kind == "spreadsheet" ? DocumentType.Spreadsheet : DocumentType.Document; } }
    }

    public class DocumentsRequest
    {
        private RequestSettings m_settings;

        public DocumentsRequest(RequestSettings settings)
        {
            m_settings = settings;
        }

        /// <summary>
        /// The documents the user owns or is in the ACL of.
        /// </summary>
        public Feed<Document> GetEverything()
        {
            string user = Store.SignIn(m_settings.Credentials);
            return new Feed<Document>(Store.Visible(user).Select(k => new Document { AtomEntry = DocumentEntry.Load(k) }).ToList());
        }

        /// <summary>
        /// No folder can be made here, so there are none.
        /// </summary>
        public Feed<Document> GetFolders()
        {
            Store.SignIn(m_settings.Credentials);
            return new Feed<Document>(new List<Document>());
        }

        public Stream Download(Document document, Document.DownloadType type)
        {
            // The type argument is ignored, so the stored bytes come back as they were uploaded,
            // while the library asks the service to export the document in that format.
            Store.SignIn(m_settings.Credentials);
            return new MemoryStream(File.ReadAllBytes(Store.ContentPath(document.DocumentEntry.Key)));
        }
    }
}
