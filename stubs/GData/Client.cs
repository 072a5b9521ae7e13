// Stand-in for the Google.GData.Client namespace of Google's GData .NET client library: the
// credentials, request settings, Atom feed and entry types and the batch types the project uses.
using System;
using System.Collections.Generic;

namespace Google.GData.Client
{
    public class GDataCredentials
    {
        public string Username { get; set; }
        internal string Password { get; private set; }

        public GDataCredentials(string username, string password)
        {
            Username = username;
            Password = password;
        }
    }

    public class GDataRequestException : Exception
    {
        public GDataRequestException(string message)
            : base(message)
        {
        }
    }

    public class GDataRequestFactory
    {
        public bool KeepAlive { get; set; }

        /// <summary>
        /// Headers as "Name:value"; the service reads "If-Match:" from here.
        /// </summary>
        public List<string> CustomHeaders { get; private set; }

        public GDataRequestFactory()
        {
            KeepAlive = true;
            CustomHeaders = new List<string>();
        }

        internal string IfMatch()
        {
            string header = CustomHeaders.FindLast(h => h.StartsWith("If-Match:"));
            return header == null ? null : header.Substring("If-Match:".Length).Trim();
        }
    }

    public class GDataGAuthRequestFactory : GDataRequestFactory
    {
        public string AccountType { get; set; }
        public string ApplicationName { get; private set; }
        public int NumberOfRetries { get; set; }

        /// <summary>
        /// The service argument is dropped in this stub, while the library's factory keeps it as
        /// the name of the service it signs in to.
        /// </summary>
        public GDataGAuthRequestFactory(string service, string applicationName)
        {
            ApplicationName = applicationName;
            AccountType = "HOSTED_OR_GOOGLE";
        }
    }

    public interface IService
    {
    }

    public class RequestSettings
    {
        internal GDataCredentials Credentials { get; private set; }
        public bool AutoPaging { get; set; }
        public int PageSize { get; set; }
        public int Timeout { get; set; }

        /// <summary>
        /// applicationName is ignored here, while the library keeps it as the settings'
        /// Application.
        /// </summary>
        public RequestSettings(string applicationName, GDataCredentials credentials)
        {
            Credentials = credentials;
        }
    }

    public class AtomUri
    {
        public string Content { get; private set; }

        public AtomUri(string content)
        {
            Content = content;
        }

        public override string ToString()
        {
            return Content;
        }
    }

    public class AtomId : AtomUri
    {
        public AtomId(string id)
            : base(id)
        {
        }

        public string AbsoluteUri { get { return Content; } }
    }

    public class AtomCategory
    {
        public string Term { get; private set; }
        public AtomUri Scheme { get; private set; }

        public AtomCategory(string term, AtomUri scheme)
        {
            Term = term;
            Scheme = scheme;
        }
    }

    public interface IExtensionElementFactory
    {
    }

    public enum GDataBatchOperationType { insert, update, delete }

    public class GDataBatchEntryData
    {
        public GDataBatchOperationType Type { get; private set; }

        public GDataBatchEntryData(GDataBatchOperationType type)
        {
            Type = type;
        }
    }

    public class AtomEntry
    {
        public AtomId Id { get; set; }
        public string Etag { get; set; }
        public GDataBatchEntryData BatchData { get; set; }
        public AtomUri AlternateUri { get; set; }
        public AtomUri MediaUri { get; set; }
        public DateTime Published { get; set; }
        public List<IExtensionElementFactory> ExtensionElements { get; private set; }

        public AtomEntry()
        {
            ExtensionElements = new List<IExtensionElementFactory>();
        }
    }

    public class AtomFeed
    {
        public List<AtomEntry> Entries { get; private set; }
        public List<AtomCategory> Categories { get; private set; }

        public AtomFeed()
        {
            Entries = new List<AtomEntry>();
            Categories = new List<AtomCategory>();
        }
    }

    /// <summary>
    /// Base of the typed entries (documents, contacts) that the request classes hand out.
    /// </summary>
    public class Entry
    {
        public AtomEntry AtomEntry { get; set; }
    }

    public class Feed<T> where T : Entry, new()
    {
        public IEnumerable<T> Entries { get; private set; }

        /// <summary>
        /// Entries is the fixed list given here, while the library's feed reads entries from the
        /// server and, with AutoPaging, fetches further pages as they are enumerated.
        /// </summary>
        internal Feed(IEnumerable<T> entries)
        {
            Entries = entries;
        }
    }
}
