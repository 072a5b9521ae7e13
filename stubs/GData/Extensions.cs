// Stand-in for the Google.GData.Extensions namespace of Google's GData .NET client library: an
// extension element kept as raw XML, and a contact's e-mail.
using System.Xml;

using Google.GData.Client;

namespace Google.GData.Extensions
{
    public class XmlExtension : IExtensionElementFactory
    {
        public XmlNode Node { get; private set; }

        public XmlExtension(XmlNode node)
        {
            Node = node;
        }

        public string XmlName { get { return Node.LocalName; } }
    }

    public class EMail
    {
        public string Address { get; set; }
    }
}
