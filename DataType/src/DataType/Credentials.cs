/*
 * Carries a login through events as EventArgs: the user name and password are wrapped in
 * GDataCredentials, the password is also kept separately, and remember starts false.
 */
using System;

using Google.GData.Client;

namespace DataType
{
    public class Credentials : EventArgs
    {
        public bool m_remember { get; set; }
        public GDataCredentials m_Cred { get; private set; }
        
        public String m_password { get; set; }

        public Credentials(string UserName, string Password)
        {
            m_Cred = new GDataCredentials(UserName, Password);
            m_remember = false;
            m_password = Password;
        }
    }
}
