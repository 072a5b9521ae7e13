using System;
using System.Windows.Forms;

namespace UILibrary
{
    /// <summary>
    /// The borderless form that is put into the host's task pane window. m_release is raised when
    /// the host or the user closes the pane window, never when CustomActionPane.release() does.
    /// </summary>
    public class ActionPane : Form
    {
        public delegate void releaseFunc();
        public event releaseFunc m_release;

        /// <summary>
        /// Set by CustomActionPane.release(), so that its own close raises no m_release.
        /// </summary>
        internal bool m_released = false;

        public ActionPane()
        {
            this.FormBorderStyle = FormBorderStyle.None;
            this.ShowInTaskbar = false;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && !m_released && m_release != null)
            {
                m_released = true;
                m_release();
            }
            base.Dispose(disposing);
        }
    }
}
