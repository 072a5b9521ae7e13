/*
 * Logs in to a remote accounts service over HTTP and then uses the returned ticket to search,
 * insert and update contacts in a CRM service. It also answers whether the registered contact is
 * blocked or its license has expired. Login must run first: it sends the user name and password,
 * and throws unless a response line reads RESULT=TRUE. It then stores the ticket and reference
 * time that the CRM requests and written timestamps use. LoadRegisteredUser gets a search word
 * from DbOperations, finds the contact through SearchForContact and keeps it in m_contact, which
 * the RegisteredContact methods then read. CRM responses are XML read by GetEvdezaContact, and
 * records are sent as XML in a query parameter.
 */
using System;
using System.Text;
using System.Net;
using System.IO;
using System.Xml;
using System.Globalization;

using Utilities;

namespace LicenseManager
{
    /// <summary>
    /// Thrown by Login when no line of the login response reads exactly RESULT=TRUE; it carries no
    /// message of its own.
    /// </summary>
    public class EvdezaAuthorizationException : Exception
    {
        public EvdezaAuthorizationException() : base()
        {
        }
    }

    /// <summary>
    /// Like the other two exception types here, it adds no members and marks the kind of failure
    /// only by its type.
    /// </summary>
    public class EvdezaLicenseBlocked : Exception
    {
        public EvdezaLicenseBlocked()
            : base()
        {

        }
    }

    public class EvdezaLicenseExpired : Exception
    {
        public EvdezaLicenseExpired(): base()
        {

        }
    }

    public class PelteTor
    {
        /// <summary>
        /// Sent as the apikey query parameter on each CRM request. The accounts URL is used only
        /// for login, and the CRM URL for the contact operations.
        /// </summary>
        private static string EVDEZA_API_KEY = "YOUR_API_KEY";
        private static string EVDEZA_SERVICE = "EvdezaCRM";
        private static string EVDEZA_API_URL = "https://accounts.evdeza.com/";
        private static string EVDEZA_CRM_URL = "https://crm.evdeza.com/";
        /// <summary>
        /// Number of days added to m_CRMTime to fill ExpiredOn when a contact is inserted.
        /// </summary>
        private static int TRIAL_PERIOD = 60;
        /// <summary>
        /// Empty until Login succeeds. Every CRM request appends it as the ticket parameter, so CRM
        /// calls made before Login send an empty ticket.
        /// </summary>
        private string m_Ticket { get; set; }
        private string m_UserName { get; set; }
        private string m_Password { get; set; }
        /// <summary>
        /// Reference time for the Last Login, First Login and ExpiredOn values written to the CRM
        /// and for the expiry check. It starts as the construction time, and Login replaces it with
        /// the result of GetCRMTime.
        /// </summary>
        public DateTime m_CRMTime { get; set; }

        private DbOperations m_dbOperations;
        
        /// <summary>
        /// The registered contact found by LoadRegisteredUser. It stays null until a search finds a
        /// record, and the RegisteredContact methods read it without a null check.
        /// </summary>
        private EvdezaTypes.EvdezaContact m_contact;

        public PelteTor(string username, string password, DbOperations dbOperations)
        {
            m_UserName = username;
            m_Password = password;
            m_Ticket = "";
            m_dbOperations = dbOperations;
            m_contact = null;
            m_CRMTime = DateTime.Now;
        }

        /// <summary>
        /// Throws EvdezaAuthorizationException on a rejected login. Network and HTTP errors from
        /// GetResponse propagate as WebException because nothing here catches them.
        /// </summary>
        public void Login()
        {
            // Credentials are escaped with EscapeDataString, and a null name or password is sent
            // as an empty value.
            string sUrl = EVDEZA_API_URL + "login?servicename=" + EVDEZA_SERVICE +
                "&FROM_AGENT=true&LOGIN_ID=" + Uri.EscapeDataString(m_UserName ?? "") +
                "&PASSWORD=" + Uri.EscapeDataString(m_Password ?? "");
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(sUrl);
            request.Credentials = CredentialCache.DefaultCredentials;
            request.Method = "GET";
            HttpWebResponse response = (HttpWebResponse)request.GetResponse();
            Stream stream1 = response.GetResponseStream();
            StreamReader oReader = new StreamReader(stream1, Encoding.UTF8);
            string Result = oReader.ReadToEnd();
            response.Close();
            oReader.Close();

            // The plain-text response holds one KEY=VALUE per line. Splitting on both CR and LF
            // leaves empty entries between CRLF pairs, which the helpers pass over because they
            // match no prefix.
            char[] splitter = {'\n', '\r'};
            string[] responseValues = Result.Split(splitter);
            if (!GetLoginResult(responseValues))
            {
                throw new EvdezaAuthorizationException();
            }

            // The ticket and time are stored only after the result check, so a rejected login
            // keeps any previous ticket and time.
            m_Ticket = GetLoginTicket(responseValues);
            m_CRMTime = GetCRMTime(responseValues);
        }

        public void Logout()
        {
        }

        /// <summary>
        /// If the lookup throws, the error is logged and m_contact keeps its previous value; if the
        /// lookup finds nothing, m_contact becomes null.
        /// </summary>
        public void LoadRegisteredUser()
        {
            try
            {
                // Whatever LookForContact returns is passed on as the search word for
                // SearchForContact.
                string sUrl = m_dbOperations.LookForContact();
                m_contact = SearchForContact(sUrl);
            }
            catch (Exception e)
            {
                TraceWrapper.LogException("RegisteredContactUpdate error:" + e.Message, e);
            }
             
        }

        /// <summary>
        /// Returns null when the request fails with a WebException or when the response holds no
        /// contact id. XML, date or bool parse errors are not caught here and reach the caller.
        /// </summary>
        public EvdezaTypes.EvdezaContact SearchForContact(string email)
        {
            EvdezaTypes.EvdezaContact contact = null;

            try
            {
                // The search word is escaped, and a null email becomes an empty search word.
                string sUrl = EVDEZA_CRM_URL + "crm/private/xml/Contacts/getAllSearchRecords" +
                    "?apikey=" + EVDEZA_API_KEY + "&ticket=" + m_Ticket + "&searchWord=" + Uri.EscapeDataString(email ?? "");
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(sUrl);
                request.Credentials = CredentialCache.DefaultCredentials;
                request.Method = "GET";
                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                Stream stream1 = response.GetResponseStream();

                XmlTextReader reader = new XmlTextReader(stream1);
                // With XmlResolver set to null, the reader does not fetch external resources
                // referenced by the response.
                reader.XmlResolver = null;
                // If several rows come back, GetEvdezaContact keeps the last value seen for each
                // field, so the result can mix fields from different rows.
                contact = GetEvdezaContact(reader);

                // Close the streams.
                response.Close();
                stream1.Close();
            }
            catch (WebException)
            {
            }

            
            return contact;
        }

        /// <summary>
        /// Sends only Last Login and Last Name for the contact's ID. A null contact throws
        /// NullReferenceException while the XML is built, before any request is made.
        /// </summary>
        public void UpdateContact(EvdezaTypes.EvdezaContact contact)
        {
            StringBuilder xmlData = new StringBuilder();
            xmlData.AppendLine();
            xmlData.AppendLine("<Contacts>");
            xmlData.Append("<row no=");
            xmlData.Append('"');
            xmlData.Append('1');
            xmlData.Append('"');
            xmlData.Append(">");
            xmlData.AppendLine();
            xmlData.Append("<fieldlabel value=");
            xmlData.Append('"');
            xmlData.Append("Last Login");
            xmlData.Append('"');
            xmlData.Append(">");
            // Last Login is written one minute after the reference time, so a reference of
            // 09:30:00 is sent as 09:31:00, in yyyy-MM-dd HH:mm:ss form.
            xmlData.Append(m_CRMTime.AddMinutes(1).ToString("yyyy-MM-dd HH:mm:ss") + "</fieldlabel>");
            xmlData.AppendLine();
            xmlData.Append("<fieldlabel value=");
            xmlData.Append('"');
            xmlData.Append("Last Name");
            xmlData.Append('"');
            xmlData.Append(">");
            xmlData.Append(contact.LastName + "</fieldlabel>");
            xmlData.AppendLine();
            xmlData.AppendLine("</row>");
            xmlData.AppendLine("</Contacts>");

            // The XML travels escaped in the xmlData query parameter rather than in a request
            // body, and the contact ID is appended after it.
            string sUrl = EVDEZA_CRM_URL + "crm/private/xml/Contacts/updateRecords" +
                "?apikey=" + EVDEZA_API_KEY + "&ticket=" + m_Ticket + "&xmlData=" + Uri.EscapeDataString(xmlData.ToString()) +
                "&id=" + contact.ID;
            try
            {
                HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(sUrl);
                request.Credentials = CredentialCache.DefaultCredentials;
                request.Method = "POST";
                // The response body is read and discarded. Only a WebException is swallowed, and
                // the outcome of the update is not reported to the caller.
                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                Stream stream1 = response.GetResponseStream();
                StreamReader oReader = new StreamReader(stream1, Encoding.UTF8);
                string Result = oReader.ReadToEnd();
                response.Close();
                oReader.Close();
            }
            catch (WebException)
            {
                
            }

        }

        /// <summary>
        /// Creates a CRM contact from the given names, email, phone and company. When the response
        /// yields an ID, it is written back into the passed contact; otherwise the contact keeps
        /// its old ID.
        /// </summary>
        public void InsertContact(EvdezaTypes.EvdezaContact contact)
        {
            StringBuilder xmlData = new StringBuilder();
            xmlData.AppendLine();
            xmlData.AppendLine("<Contacts>");
            xmlData.AppendLine();
            xmlData.Append("<row no=");
            xmlData.Append('"');
            xmlData.Append('1');
            xmlData.Append('"');
            xmlData.Append(">");
            xmlData.AppendLine();
            xmlData.Append("<fieldlabel value=");
            xmlData.Append('"');
            xmlData.Append("First Name");
            xmlData.Append('"');
            xmlData.Append(">");
            xmlData.Append(contact.FirtsName + "</fieldlabel>");
            xmlData.AppendLine();
            xmlData.Append("<fieldlabel value=");
            xmlData.Append('"');
            xmlData.Append("Email");
            xmlData.Append('"');
            xmlData.Append(">");
            xmlData.Append(contact.Email + "</fieldlabel>");
            xmlData.AppendLine();
            xmlData.Append("<fieldlabel value=");
            xmlData.Append('"');
            xmlData.Append("Phone");
            xmlData.Append('"');
            xmlData.Append(">");
            xmlData.Append(contact.Phone + "</fieldlabel>");
            xmlData.AppendLine();
            xmlData.Append("<fieldlabel value=");
            xmlData.Append('"');
            xmlData.Append("Last Login");
            xmlData.Append('"');
            xmlData.Append(">");
            // First Login and Last Login both get the reference time, and ExpiredOn gets it plus
            // TRIAL_PERIOD days. A reference of 10:00 on some day gives an expiry of 10:00 sixty
            // days later.
            xmlData.Append(m_CRMTime.ToString("yyyy-MM-dd HH:mm:ss") + "</fieldlabel>");
            xmlData.AppendLine();
            xmlData.Append("<fieldlabel value=");
            xmlData.Append('"');
            xmlData.Append("First Login");
            xmlData.Append('"');
            xmlData.Append(">");
            xmlData.Append(m_CRMTime.ToString("yyyy-MM-dd HH:mm:ss") + "</fieldlabel>");
            xmlData.AppendLine();
            xmlData.Append("<fieldlabel value=");
            xmlData.Append('"');
            xmlData.Append("ExpiredOn");
            xmlData.Append('"');
            xmlData.Append(">");
            xmlData.Append(m_CRMTime.AddDays(TRIAL_PERIOD).ToString("yyyy-MM-dd HH:mm:ss") + "</fieldlabel>");
            xmlData.AppendLine();
            xmlData.Append("<fieldlabel value=");
            xmlData.Append('"');
            xmlData.Append("Last Name");
            xmlData.Append('"');
            xmlData.Append(">");
            xmlData.Append(contact.LastName + "</fieldlabel>");
            xmlData.AppendLine();
            xmlData.AppendLine();
            xmlData.Append("<fieldlabel value=");
            xmlData.Append('"');
            xmlData.Append("Company");
            xmlData.Append('"');
            xmlData.Append(">");
            xmlData.Append(contact.Company + "</fieldlabel>");
            xmlData.AppendLine();
            xmlData.AppendLine("</row>");
            xmlData.AppendLine("</Contacts>");
            // As in the update, the record is sent escaped in the xmlData query parameter of a
            // POST.
            string sUrl = EVDEZA_CRM_URL + "crm/private/xml/Contacts/insertRecords" +
                "?apikey=" + EVDEZA_API_KEY + "&ticket=" + m_Ticket + "&xmlData=" + Uri.EscapeDataString(xmlData.ToString());
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(sUrl);
                request.Credentials = CredentialCache.DefaultCredentials;
                request.Method = "POST";
                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                Stream stream1 = response.GetResponseStream();
                XmlTextReader reader = new XmlTextReader(stream1);
                reader.XmlResolver = null;
                // The insert response goes through the same parser as search results, so a
                // CONTACTID or Id field in it supplies the new ID.
                EvdezaTypes.EvdezaContact c = GetEvdezaContact(reader);
                if (c != null)
                {
                    contact.ID = c.ID;
                }

                response.Close();
                stream1.Close();
            }
            catch (WebException)
            {
                
            }
        }

        /// <summary>
        /// Scans every line for RESULT= and returns true on the first line whose remainder is
        /// exactly TRUE, case-sensitive. A RESULT=FALSE line is skipped rather than ending the
        /// scan, and no match gives false.
        /// </summary>
        private bool GetLoginResult(string[] responseValues)
        {
            foreach (string response in responseValues)
            {
                if (response.StartsWith("RESULT="))
                {
                    // 7 is the length of the RESULT= prefix, so RESULT=TRUE leaves TRUE.
                    string result = response.Substring(7);
                    if (result.Equals("TRUE"))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Lines beginning with # are parsed in a fixed weekday, month, day, time, PDT, year form,
        /// and a line that does not fit throws FormatException out of Login. Otherwise the method
        /// returns the current local time.
        /// </summary>
        private DateTime GetCRMTime(string[] responseValues)
        {
            foreach (string response in responseValues)
            {
                if (response.StartsWith("#"))
                {
                    if (response.Length > 1)
                    {
                        DateTime t = DateTime.ParseExact(response.Substring(1), "ddd MMM dd HH:mm:ss 'PDT' yyyy",
                            CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal);
                    }
                }
            }

            return DateTime.Now;
        }
        /// <summary>
        /// Returns the text after the first TICKET= line, or an empty string when there is none,
        /// which Login then stores as the ticket.
        /// </summary>
        private string GetLoginTicket(string[] responseValues)
        {
            string ticket = "";
            foreach (string response in responseValues)
            {
                if (response.StartsWith("TICKET="))
                {
                    ticket = response.Substring(7);
                    return ticket;
                }
            }

            return ticket;
        }

        /// <summary>
        /// Walks the whole XML stream once, matching fieldlabel elements by their value attribute
        /// and taking the next node's value as the field's value. A contact is built only when a
        /// CONTACTID or Id field gave a non-empty id; otherwise null is returned.
        /// </summary>
        private EvdezaTypes.EvdezaContact GetEvdezaContact(XmlTextReader reader)
        {
            EvdezaTypes.EvdezaContact contact = null;
            string firstName = "";
            string lastName = "";
            string id = "";
            // These early defaults remain when a date field is absent or its text is the literal
            // null.
            DateTime lastLogin = new DateTime(1899, 1, 1);
            DateTime firstLogin = new DateTime(1899, 1, 1);
            DateTime expiredOn = new DateTime(1899, 1, 1);
            string email = "";
            string phone = "";
            bool blocked = false;
            string company = "";
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element && reader.Name == "fieldlabel" && reader.HasAttributes)
                {
                    if (reader.GetAttribute("value").Equals("CONTACTID") || reader.GetAttribute("value").Equals("Id"))
                    {
                        // Read moves from the start tag to the node right after it, which holds
                        // the field text when the element has any.
                        reader.Read();
                        id = reader.Value;
                    }
                    else if (reader.GetAttribute("value").Equals("First Name"))
                    {
                        reader.Read();
                        firstName = reader.Value;
                    }
                    else if (reader.GetAttribute("value").Equals("Last Name"))
                    {
                        reader.Read();
                        lastName = reader.Value;
                    }
                    else if (reader.GetAttribute("value").Equals("Email"))
                    {
                        reader.Read();
                        email = reader.Value;
                    }
                    else if (reader.GetAttribute("value").Equals("Phone"))
                    {
                        reader.Read();
                        phone = reader.Value;
                    }
                    else if (reader.GetAttribute("value").Equals("Last Login"))
                    {
                        reader.Read();
                        if (!reader.Value.Equals("null"))
                        {
                            // DateTime.Parse uses the current culture, and a value it cannot read
                            // throws FormatException to the caller.
                            lastLogin = DateTime.Parse(reader.Value);
                        }
                    }
                    else if (reader.GetAttribute("value").Equals("First Login"))
                    {
                        reader.Read();
                        if (!reader.Value.Equals("null"))
                        {
                            firstLogin = DateTime.Parse(reader.Value);
                        }
                    }
                    else if (reader.GetAttribute("value").Equals("ExpiredOn"))
                    {
                        reader.Read();
                        if (!reader.Value.Equals("null"))
                        {
                            expiredOn = DateTime.Parse(reader.Value);
                        }
                    }
                    else if (reader.GetAttribute("value").Equals("Blocked"))
                    {
                        reader.Read();
                        if (!reader.Value.Equals("null"))
                        {
                            // bool.Parse accepts true or false in any letter case and throws on
                            // anything else.
                            blocked = bool.Parse(reader.Value);
                        }
                    }
                    else if (reader.GetAttribute("value").Equals("Company"))
                    {
                        reader.Read();
                        company = reader.Value;
                    }
                }
            }
            if (id != "")
            {
                contact = new EvdezaTypes.EvdezaContact();
                contact.ID = id;
                contact.FirtsName = firstName;
                contact.LastName = lastName;
                contact.LastLogin = lastLogin;
                contact.FirstLogin = firstLogin;
                contact.ExpiredOn = expiredOn;
                contact.Email = email;
                contact.Phone = phone;
                contact.Company = company;
                contact.Blocked = blocked;
            }
            return contact;
        }

        /// <summary>
        /// Writes the stored contact's Last Login back to the CRM. Any exception, including one
        /// from a null m_contact, is logged instead of thrown.
        /// </summary>
        public void RegisteredContactUpdate()
        {
            try
            {
                UpdateContact(m_contact);
            }
            catch (Exception e)
            {
                TraceWrapper.LogException("RegisteredContactUpdate error:" + e.Message, e);
            }
           
        }

        /// <summary>
        /// Needs a contact loaded by LoadRegisteredUser; with m_contact null, this throws
        /// NullReferenceException.
        /// </summary>
        public bool RegisteredContactBlocked()
        {
            return m_contact.Blocked;
        }

        /// <summary>
        /// TimeSpan.Days truncates toward zero, so expiry is reported only once the reference time
        /// is a full day past ExpiredOn. Eighteen hours past gives Days 0 and false; twenty-five
        /// hours past gives Days -1 and true.
        /// </summary>
        public bool RegisteredLicenseExpired()
        {
            if (m_contact.ExpiredOn.Subtract(m_CRMTime).Days < 0)
            {
                return true;
            }
            return false;
        }


    }
}
