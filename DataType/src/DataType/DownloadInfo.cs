/*
 * Event arguments for a download: the document to fetch and the format wanted. m_Stream starts
 * null and stays null until something assigns it.
 */
using System;
using System.IO;

using Google.GData.Client;
using Google.GData.Documents;

namespace DataType
{
    public class DownloadInfo : EventArgs
    {
        public Google.Documents.Document m_Doc { get; set; }
        public Google.Documents.Document.DownloadType m_type { get; set; }
        public Stream m_Stream { get; set; }

        public DownloadInfo(Google.Documents.Document Doc, Google.Documents.Document.DownloadType Type)
        {
            this.m_Doc = Doc;
            this.m_type = Type;
            this.m_Stream = null;
        }
    }
}
