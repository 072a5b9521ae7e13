// Stand-in for the Google.GData.Contacts and Google.Contacts namespaces of Google's GData .NET
// client library: a user's contacts are the other accounts that have signed in to the service.
using System.Linq;

using Google.GData.Client;
using Google.GData.Extensions;

namespace Google.GData.Contacts
{
    public class ContactEntry : AtomEntry
    {
        internal EMail PrimaryEmail { get; set; }
    }
}

namespace Google.Contacts
{
    using Google.GData.Contacts;
    using Google.GData.Extensions;

    public class Contact : Entry
    {
        public EMail PrimaryEmail { get { return ((ContactEntry)AtomEntry).PrimaryEmail; } }
    }

    public class ContactsRequest
    {
        private RequestSettings m_settings;

        public ContactsRequest(RequestSettings settings)
        {
            m_settings = settings;
        }

        public Feed<Contact> GetContacts()
        {
            string user = Store.SignIn(m_settings.Credentials);
            return new Feed<Contact>(Store.OtherAccounts(user).Select(a => new Contact { AtomEntry = new ContactEntry { PrimaryEmail = new EMail { Address = a } } }).ToList());
        }
    }
}
