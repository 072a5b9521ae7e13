/*
 * Pairs a document entry with an ACL feed for sharing events. The Doc constructor creates an empty
 * AclFeed; the parameterless one leaves both properties null.
 */
using System;

using Google.GData.Client;
using Google.GData.Documents;
using Google.GData.AccessControl;

namespace DataType
{
    public class ShareInfoCollection : EventArgs
    {
        public DocumentEntry m_Doc { get; private set; }
        public AclFeed m_Feed { get; set; }
        
        public ShareInfoCollection() { }

        public ShareInfoCollection(DocumentEntry Doc)
        {
            this.m_Doc = Doc;
            this.m_Feed = new AclFeed(null, null);
        }
    }
}
