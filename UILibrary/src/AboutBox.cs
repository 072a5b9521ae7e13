/*
 * A fixed-size dialog that shows the application name from the resources and the version
 * Utilities.CommonOperations reports.
 */
using System;
using System.Windows.Forms;

namespace UILibrary
{
    /// <summary>
    /// Shows the application's name and its installed version.
    /// </summary>
    public class AboutBox : Form
    {
        private Label m_nameLabel;
        private Label m_versionLabel;
        private Button m_okButton;

        public AboutBox()
        {
            this.Text = "About " + Properties.Resources.AppName;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ClientSize = new System.Drawing.Size(300, 120);

            m_nameLabel = new Label { Name = "m_nameLabel", Text = Properties.Resources.AppName, Left = 20, Top = 20, AutoSize = true };
            // The version is read once, when the box is built.
            m_versionLabel = new Label { Name = "m_versionLabel", Text = "Version " + Utilities.CommonOperations.GetInstalledVersion(), Left = 20, Top = 45, AutoSize = true };
            // Setting DialogResult on the button closes a dialog opened with ShowDialog and
            // returns OK, with no click handler needed.
            m_okButton = new Button { Name = "m_okButton", Text = "OK", Left = 200, Top = 80, DialogResult = DialogResult.OK };

            this.Controls.AddRange(new Control[] { m_nameLabel, m_versionLabel, m_okButton });
            // Pressing Enter presses OK.
            this.AcceptButton = m_okButton;
        }
    }
}
