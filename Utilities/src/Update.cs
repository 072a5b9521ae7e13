/*
 * Checks for a newer build of the program and installs it. checkForUpdates starts an Updater
 * thread that downloads an XML manifest to the temp folder, reads this application's
 * AvailableVersion from it and compares that with the running assembly's version. If the manifest
 * version is newer and the user agrees, a Downloader thread fetches the installer named by
 * ApplicationUrl into the temp folder, and the completion callback launches it.
 */
using System;
using System.Net;
using System.Xml;
using System.IO;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;

namespace Utilities
{
    public delegate void DownloadCompleteEventHandler(String appPath);
    class UpdateUtilities
    {
        /// <summary>
        /// Returns the open response stream, which the caller then owns; DoSaveContent closes it
        /// after copying. On a WebException, any error response is closed before the exception is
        /// rethrown.
        /// </summary>
        public Stream loadFromWeb(String url)
        {
            HttpWebRequest webRequest = (HttpWebRequest)HttpWebRequest.Create(url);
            HttpWebResponse webResponse;
            try
            {
                webResponse = (HttpWebResponse)webRequest.GetResponse();
            }
            catch (WebException wex)
            {
                Utilities.TraceWrapper.LogException("loadManifest error: " + wex.Message, wex);
                if (wex.Response == null)
                    throw;
                HttpWebResponse httpResponse = (HttpWebResponse)wex.Response;
                if (httpResponse.StatusCode == HttpStatusCode.NotModified)
                {
                    wex.Response.Close();
                    throw;
                }
                else
                {
                    wex.Response.Close();
                    throw;
                }
            }
            return webResponse.GetResponseStream();
        }

        public String parseLocalManifest(String localManifest, String appName, String tagName)
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                // With no resolver, loading does not fetch external DTDs or entities.
                doc.XmlResolver = null;
                doc.Load(localManifest);
                XmlNodeList nodeList = doc.GetElementsByTagName("ApplicationName");
                foreach(XmlNode node in nodeList)
                {
                    foreach (XmlAttribute att in node.Attributes)
                    {
                        if (att.InnerText == appName)
                        {
                            foreach (XmlNode repositoryElement in node.ChildNodes)
                            {
                                if (repositoryElement.Name == tagName)
                                {
                                    return repositoryElement.InnerXml;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                Utilities.TraceWrapper.LogException("parseManifest error: " + exp.Message, exp);

            }
            // Returned when nothing matches or loading fails. A missing or unreadable manifest
            // then compares as no newer than any real version, so no update is offered.
            return "0.0.0.0";
        }
    }

    class Updater
    {
        private Downloader m_downloader;
        private Thread m_updateThread;
        private String m_appName;
        private UpdateUtilities m_util = new UpdateUtilities();
        public Updater(String appName)
        {
            m_appName = appName;
        }
        public void loadManifest(String url, String localPath)
        {
            Stream responseStream = m_util.loadFromWeb(url);
            Utilities.CommonOperations.DoSaveContent(responseStream, localPath);
        }

        public bool isNewVersionExist(String localManifest, String appName, Version currentVersion)
        {
            String availableVersionString = m_util.parseLocalManifest(localManifest, appName, "AvailableVersion");
            Version availableVersion = new Version(availableVersionString);

            return availableVersion > currentVersion;
        }

        public void downloadNewVersion(String url, String localPath, DownloadCompleteEventHandler completedCb)
        {
            m_downloader = new Downloader(url, localPath, completedCb);
            m_downloader.Start();
        }

        void runInstall(String appPath)
        {
            Process.Start(appPath);
        }

        private void RunThread()
        {
            try
            {
                String manifestUrl = "http://www.updates.example/downloads/UpdateManifest.xml";
                // System.IO.Path is written out because Utilities.Path hides it here. The file
                // name is the last segment of the URL, so the manifest is saved in the temp folder
                // as UpdateManifest.xml.
                String tempFilePath = System.IO.Path.GetTempPath() + System.IO.Path.GetFileName(manifestUrl);
                
                loadManifest(manifestUrl, tempFilePath);

                // The version compared is that of the assembly holding this class, which may
                // differ from the entry assembly read by CommonOperations.GetInstalledVersion.
                if (isNewVersionExist(tempFilePath, m_appName, System.Reflection.Assembly.GetExecutingAssembly().GetName().Version))
                {
                    // The dialog is shown from this background thread and blocks it until the user
                    // answers.
                    DialogResult ret = MessageBox.Show("The new version of Office in Cloud available. Do you want to install it?", "Office in Cloud", MessageBoxButtons.YesNo);
                    if(ret == DialogResult.Yes)
                    {
                        String downloadPath = m_util.parseLocalManifest(tempFilePath, m_appName, "ApplicationUrl");
                        String localDownloadPath = System.IO.Path.GetTempPath() + System.IO.Path.GetFileName(downloadPath);
                        // runInstall is later called on the Downloader's thread with the saved
                        // file's path and starts that file as a process.
                        DownloadCompleteEventHandler OnDownloadComplete = new DownloadCompleteEventHandler(runInstall);
                        downloadNewVersion(downloadPath, localDownloadPath, OnDownloadComplete);
                    }
                }
            }
            catch(Exception e)
            {
                Utilities.TraceWrapper.LogException("checkForUpdates error: " + e.Message, e);
            }
        }

        public void Start()
        {
            m_updateThread = new Thread(new ThreadStart(RunThread));
            m_updateThread.Name = "Updater Thread";
            if (!m_updateThread.IsAlive)
                m_updateThread.Start();
        }
    }

    class Downloader
    {
        private Thread m_downloadThread;
        private String m_url;
        private String m_localPath;
        public event DownloadCompleteEventHandler onDownloadComplete;
        public Downloader(String _url, String localPath, DownloadCompleteEventHandler completedCb)
        {
            m_url = _url;
            m_localPath = localPath;
            onDownloadComplete = completedCb;
        }

        /// <summary>
        /// The callback runs only after the whole file has been written and closed. On any failure
        /// the exception is handed to LogException and the installer is not started.
        /// </summary>
        private void RunThread()
        {
            try
            {
                UpdateUtilities util = new UpdateUtilities();
                Stream responseStream = util.loadFromWeb(m_url);
                Utilities.CommonOperations.DoSaveContent(responseStream, m_localPath);
                onDownloadComplete(m_localPath);
            }
            catch (Exception e)
            {
                Utilities.TraceWrapper.LogException("downloadNewVersion error: " + e.Message, e);
            }
        }

        public void Start()
        {
            m_downloadThread = new Thread(new ThreadStart(RunThread));
            m_downloadThread.Name = "Downloader Thread";
            if (!m_downloadThread.IsAlive)
                m_downloadThread.Start();
        }
    }

    public class Update
    {
        private Updater m_updater;
        public void checkForUpdates(String appName)
        {
            m_updater = new Updater(appName);
            m_updater.Start();
        }
    }
}
