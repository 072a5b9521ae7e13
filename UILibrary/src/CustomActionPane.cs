using System;
using System.Runtime.InteropServices;

namespace UILibrary
{
    /// <summary>
    /// Hosts an ActionPane inside a task pane window of the host application.
    /// </summary>
    public class CustomActionPane
    {
        [StructLayout(LayoutKind.Sequential)]
        private struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        [DllImport("user32.dll", EntryPoint = "SetParent")]
        private static extern IntPtr SetParent(IntPtr hWndChild, IntPtr hWndNewParent);

        [DllImport("user32.dll", EntryPoint = "GetClientRect")]
        private static extern bool GetClientRect(IntPtr hWnd, out RECT lpRect);

        [DllImport("user32.dll", EntryPoint = "MoveWindow")]
        private static extern bool MoveWindow(IntPtr hWnd, int X, int Y, int nWidth, int nHeight, bool bRepaint);

        private IntPtr m_hAppWnd;
        private IntPtr m_hPaneWnd;

        public ActionPane m_actionPane;

        public CustomActionPane(IntPtr hAppWnd, IntPtr hPaneWnd)
        {
            m_hAppWnd = hAppWnd;
            m_hPaneWnd = hPaneWnd;
        }

        /// <summary>
        /// Creates the pane, puts it into the task pane window, sizes it to that window and shows it.
        /// </summary>
        public void buildActionPane()
        {
            m_actionPane = new ActionPane();
            SetParent(m_actionPane.Handle, m_hPaneWnd);
            RECT rect;
            GetClientRect(m_hPaneWnd, out rect);
            MoveWindow(m_actionPane.Handle, 0, 0, rect.Right - rect.Left, rect.Bottom - rect.Top, true);
            m_actionPane.Show();
        }

        public void release()
        {
            m_actionPane.m_released = true;
            m_actionPane.Close();
            m_actionPane.Dispose();
        }
    }
}
