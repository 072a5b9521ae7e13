using System;

using Google.GData.Client;
using Google.GData.Documents;

namespace DataType
{
    /// <summary>
    /// Carries a document between view and connector; only the local path and name are set when it
    /// is built.
    /// </summary>
    public class DocumentInfo : EventArgs
    {
        /// <summary>
        /// which can be found in a Google Doc (Google Cloud) instance
        /// </summary>
        public string m_RemoteId { get; set; }

        /// <summary>
        /// Full path on local machine
        /// (no cloud)
        /// </summary>
        public string m_FullName { get; set; }

        /// <summary>
        /// docuemnt title
        /// </summary>
        public string m_Name { get; set; }

        /// <summary>
        /// google document entry
        /// </summary>
        public DocumentEntry m_DocEntry { get; set; }

        public DocumentInfo(string FullName, string Name)
        {
            this.m_FullName = FullName;
            this.m_Name = Name;
        }
    }
}
