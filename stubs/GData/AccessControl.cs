// Stand-in for the Google.GData.AccessControl namespace of Google's GData .NET client library:
// ACL queries, feeds and entries.
using System;

using Google.GData.Client;

namespace Google.GData.AccessControl
{
    public class AclQuery
    {
        public string Uri { get; private set; }

        public AclQuery(string uri)
        {
            Uri = uri;
        }
    }

    public class AclRole
    {
        public string Value { get; private set; }

        public AclRole(string value)
        {
            Value = value;
        }
    }

    public class AclScope
    {
        public string Type { get; set; }
        public string Value { get; set; }
    }

    public class AclEntry : AtomEntry
    {
        public AclRole Role { get; set; }
        public AclScope Scope { get; set; }
    }

    public class AclFeed : AtomFeed
    {
        /// <summary>
        /// Both arguments are ignored here, while the library's feed keeps them as its base URI and
        /// service.
        /// </summary>
        public AclFeed(Uri uriBase, IService service)
        {
        }
    }
}
