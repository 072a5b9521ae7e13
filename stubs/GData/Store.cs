// Stand-in for Google's Docs, Contacts and sign-in service: the accounts, documents and ACLs that the
// service keeps, held in a folder (GDATA_STORE names it; else gdata-store under the temp folder).
//   accounts/<e-mail>        the password the e-mail first signed in with
//   docs/<key>/meta          kind, title, etag, updated time, created time (UTC ticks), a line each
//   docs/<key>/content       the document's content
//   docs/<key>/acl           "role scopeType scopeValue" a line, the owner first
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Google.GData.Client
{
    internal static class Store
    {
        public const string FeedUri = "http://docs.google.com/feeds/default/private/full";
        public const string MediaUri = "http://docs.google.com/feeds/default/media";

        private static readonly object s_lock = new object();

        private static string Root
        {
            get
            {
                string root = Environment.GetEnvironmentVariable("GDATA_STORE");
                if (String.IsNullOrEmpty(root))
                {
                    root = Path.Combine(Path.GetTempPath(), "gdata-store");
                }
                return root;
            }
        }

        private static string Accounts { get { return Directory.CreateDirectory(Path.Combine(Root, "accounts")).FullName; } }
        private static string Docs { get { return Directory.CreateDirectory(Path.Combine(Root, "docs")).FullName; } }

        /// <summary>
        /// Keeps the first password an e-mail signs in with; a later other or empty one is refused.
        /// </summary>
        public static string SignIn(GDataCredentials cred)
        {
            if (cred == null || String.IsNullOrEmpty(cred.Username) || String.IsNullOrEmpty(cred.Password))
            {
                throw new GDataRequestException("Authentication failed: e-mail and password are required");
            }
            lock (s_lock)
            {
                string account = Path.Combine(Accounts, cred.Username.ToLowerInvariant());
                if (!File.Exists(account))
                {
                    File.WriteAllText(account, cred.Password);
                }
                else if (File.ReadAllText(account) != cred.Password)
                {
                    throw new GDataRequestException("Authentication failed: BadAuthentication");
                }
            }
            return cred.Username.ToLowerInvariant();
        }

        public static IEnumerable<string> OtherAccounts(string user)
        {
            return Directory.GetFiles(Accounts).Select(f => Path.GetFileName(f)).Where(a => a != user).OrderBy(a => a);
        }

        /// <summary>
        /// The key of a document named in a feed URI: what follows "%3A" up to the next '/'.
        /// </summary>
        public static string KeyOf(string uri)
        {
            int start = uri.IndexOf("%3A", StringComparison.OrdinalIgnoreCase);
            if (start < 0)
            {
                return null;
            }
            string key = uri.Substring(start + 3);
            int end = key.IndexOf('/');
            return end < 0 ? key : key.Substring(0, end);
        }

        public static string Add(string user, string kind, string title, byte[] content)
        {
            string key = Guid.NewGuid().ToString("N");
            lock (s_lock)
            {
                string dir = Directory.CreateDirectory(Path.Combine(Docs, key)).FullName;
                File.WriteAllBytes(Path.Combine(dir, "content"), content);
                string now = DateTime.UtcNow.Ticks.ToString();
                WriteMeta(key, new string[] { kind, title, NewEtag(), now, now });
                File.WriteAllLines(Path.Combine(dir, "acl"), new string[] { "owner user " + user });
            }
            return key;
        }

        public static void Delete(string key)
        {
            lock (s_lock)
            {
                if (Directory.Exists(Path.Combine(Docs, key)))
                {
                    Directory.Delete(Path.Combine(Docs, key), true);
                }
            }
        }

        /// <summary>
        /// Replaces the content and gives a new etag; ifMatch must be "*", null or the current etag.
        /// </summary>
        public static void Replace(string key, byte[] content, string ifMatch)
        {
            lock (s_lock)
            {
                string[] meta = ReadMeta(key);
                if (ifMatch != null && ifMatch != "*" && ifMatch != meta[2])
                {
                    throw new GDataRequestException("Execution of request failed: 412 Precondition Failed (etag " + ifMatch + " is not current)");
                }
                File.WriteAllBytes(ContentPath(key), content);
                meta[2] = NewEtag();
                meta[3] = DateTime.UtcNow.Ticks.ToString();
                WriteMeta(key, meta);
            }
        }

        public static bool Exists(string key)
        {
            return key != null && File.Exists(Path.Combine(Path.Combine(Docs, key), "meta"));
        }

        /// <summary>
        /// kind, title, etag, updated ticks, created ticks
        /// </summary>
        public static string[] ReadMeta(string key)
        {
            if (!Exists(key))
            {
                throw new GDataRequestException("Execution of request failed: 404 Not Found (" + key + ")");
            }
            return File.ReadAllLines(Path.Combine(Path.Combine(Docs, key), "meta"));
        }

        public static string ContentPath(string key)
        {
            return Path.Combine(Path.Combine(Docs, key), "content");
        }

        /// <summary>
        /// role, scope type, scope value of each ACL line, the owner first.
        /// </summary>
        public static List<string[]> ReadAcl(string key)
        {
            ReadMeta(key);
            return File.ReadAllLines(Path.Combine(Path.Combine(Docs, key), "acl")).Select(l => l.Split(' ')).ToList();
        }

        public static void WriteAcl(string key, List<string[]> acl)
        {
            File.WriteAllLines(Path.Combine(Path.Combine(Docs, key), "acl"), acl.Select(a => String.Join(" ", a)).ToArray());
        }

        public static object Lock { get { return s_lock; } }

        /// <summary>
        /// The keys of the documents that the user owns or is in the ACL of.
        /// </summary>
        public static IEnumerable<string> Visible(string user)
        {
            lock (s_lock)
            {
                return Directory.GetDirectories(Docs).Select(d => Path.GetFileName(d))
                    .Where(k => Exists(k) && ReadAcl(k).Any(a => a[2] == user)).ToList();
            }
        }

        private static void WriteMeta(string key, string[] meta)
        {
            File.WriteAllLines(Path.Combine(Path.Combine(Docs, key), "meta"), meta);
        }

        private static string NewEtag()
        {
            return "\"" + Guid.NewGuid().ToString("N").Substring(0, 16) + "\"";
        }
    }
}
