/*
 * Sends System.Diagnostics.Trace output to the log file named by Path.logPath, so
 * CommonOperations.initPaths must have run before initTraceListener.
 */
using System;
using System.IO;
using System.Diagnostics;

namespace Utilities
{
    public class TraceWrapper
    {
        public void traceSystemInfo(string vs)
        {
            return;
        }

        TextWriterTraceListener m_traceListener;
        FileStream m_traceLog;
        public void initTraceListener()
        {
            // Adds to the end of an existing log instead of replacing it. FileShare.Write lets
            // other writers open the file at the same time.
            m_traceLog = new FileStream(Path.logPath, FileMode.Append, FileAccess.Write, FileShare.Write);
            m_traceListener = new TextWriterTraceListener(m_traceLog);
            Trace.Listeners.Add(m_traceListener);
        }

        public void shutdownTraceListener()
        {
            // Flushes before closing the file so buffered trace text is written. It then removes
            // the listener so later Trace calls do not reach a closed stream.
            m_traceListener.Flush();
            m_traceLog.Close();
            Trace.Listeners.Remove(m_traceListener);
        }

        public static void LogException(string msg, Exception e)
        {
            return;
        }

        public static void LogCurrentStack()
        {
            StackTrace st = new StackTrace(true);
            for (int i = 0; i < st.FrameCount; i++)
            {
                st.GetFrame(i);
            }

            for (int i = 0; i < st.FrameCount; i++)
            {

            }
        }
    }
}
