/*
 * Collects a user's details and registers them with the licence server through PelteTor and
 * DbOperations. When Register is clicked, the handler first checks the required fields. It then
 * logs in, finds the contact by e-mail or inserts a new one, records the contact locally, and
 * loads the registered user, refusing a user who is blocked or expired. Each refusal is thrown as
 * an exception, caught at the end of the handler and written to the message label.
 */
using System;
using System.Net;
using System.Windows.Forms;

using LicenseManager;
using Utilities;

namespace UILibrary
{
    /// <summary>
    /// Registers the user with the licence server. The dialog returns OK only when the server has
    /// accepted the registration; every refusal is shown and the dialog stays.
    /// </summary>
    public class Registration : Form
    {
        /// <summary>
        /// Every registration logs in with this fixed pair, whatever the user types.
        /// </summary>
        private static string EVDEZA_LOGIN = "YOUR_LOGIN";
        private static string EVDEZA_PASSWORD = "YOUR_PASSWORD";

        private DbOperations m_dbOperations;

        private TextBox m_firstNameBox;
        private TextBox m_lastNameBox;
        private TextBox m_emailBox;
        private TextBox m_phoneBox;
        private TextBox m_companyBox;
        private Button m_registerButton;
        private Button m_cancelButton;
        private Label m_messageLabel;

        public Registration(DbOperations dbOperations)
        {
            m_dbOperations = dbOperations;
            InitializeComponent();
        }

        /// <summary>
        /// Register has no DialogResult of its own, so clicking it leaves the form open until the
        /// handler sets one. Cancel closes the form with Cancel, and AcceptButton and CancelButton
        /// let Enter and Esc press the two buttons.
        /// </summary>
        private void InitializeComponent()
        {
            this.Text = "Register " + Properties.Resources.AppName;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.ClientSize = new System.Drawing.Size(360, 260);

            FlowLayoutPanel fields = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, WrapContents = false, Padding = new Padding(10) };
            m_firstNameBox = addField(fields, "m_firstNameBox", "First name");
            m_lastNameBox = addField(fields, "m_lastNameBox", "Last name");
            m_emailBox = addField(fields, "m_emailBox", "E-mail");
            m_phoneBox = addField(fields, "m_phoneBox", "Phone");
            m_companyBox = addField(fields, "m_companyBox", "Company");
            m_messageLabel = new Label { Name = "m_messageLabel", AutoSize = true, MaximumSize = new System.Drawing.Size(330, 0) };
            m_registerButton = new Button { Name = "m_registerButton", Text = "Register" };
            m_cancelButton = new Button { Name = "m_cancelButton", Text = "Cancel", DialogResult = DialogResult.Cancel };
            m_registerButton.Click += new EventHandler(m_registerButton_Click);
            FlowLayoutPanel buttons = new FlowLayoutPanel { AutoSize = true };
            buttons.Controls.AddRange(new Control[] { m_registerButton, m_cancelButton });
            fields.Controls.AddRange(new Control[] { m_messageLabel, buttons });

            this.Controls.Add(fields);
            this.AcceptButton = m_registerButton;
            this.CancelButton = m_cancelButton;
        }

        /// <summary>
        /// Each field is a row holding a 100-wide caption and a 200-wide box, added to the top-down
        /// panel, which keeps the rows in the order of the calls.
        /// </summary>
        private TextBox addField(FlowLayoutPanel fields, string name, string caption)
        {
            TextBox box = new TextBox { Name = name, Width = 200 };
            FlowLayoutPanel row = new FlowLayoutPanel { AutoSize = true, Margin = new Padding(0) };
            row.Controls.AddRange(new Control[] { new Label { Text = caption, Width = 100 }, box });
            fields.Controls.Add(row);
            return box;
        }

        /// <summary>
        /// Exceptions other than the five caught below are not handled here and leave this handler.
        /// </summary>
        private void m_registerButton_Click(object sender, EventArgs e)
        {
            try
            {
                // Phone and company may be blank, and a field of whitespace alone counts as blank.
                if (m_firstNameBox.Text.Trim() == "" || m_lastNameBox.Text.Trim() == "" || m_emailBox.Text.Trim() == "")
                {
                    throw new EvdezaUserDataException();
                }

                PelteTor pelteTor = new PelteTor(EVDEZA_LOGIN, EVDEZA_PASSWORD, m_dbOperations);
                pelteTor.Login();
                EvdezaTypes.EvdezaContact contact = pelteTor.SearchForContact(m_emailBox.Text.Trim());
                // A contact found by e-mail is kept as it is, so the names typed here are not sent
                // to the server for it.
                if (contact == null)
                {
                    contact = new EvdezaTypes.EvdezaContact();
                    contact.FirtsName = m_firstNameBox.Text.Trim();
                    contact.LastName = m_lastNameBox.Text.Trim();
                    contact.Email = m_emailBox.Text.Trim();
                    contact.Phone = m_phoneBox.Text.Trim();
                    contact.Company = m_companyBox.Text.Trim();
                    pelteTor.InsertContact(contact);
                }
                // This runs before the blocked and expired checks, so a refused registration has
                // still been recorded.
                m_dbOperations.AddRegisterContact(m_firstNameBox.Text.Trim(), m_lastNameBox.Text.Trim(), m_emailBox.Text.Trim());
                pelteTor.LoadRegisteredUser();
                // Blocked is checked first, so a registration that is both blocked and expired
                // shows the blocked message.
                if (pelteTor.RegisteredContactBlocked())
                {
                    throw new EvdezaLicenseBlocked();
                }
                if (pelteTor.RegisteredLicenseExpired())
                {
                    throw new EvdezaLicenseExpired();
                }
                pelteTor.RegisteredContactUpdate();
                // On a modal form, setting DialogResult closes the form and makes ShowDialog
                // return OK.
                this.DialogResult = DialogResult.OK;
            }
            catch (EvdezaUserDataException)
            {
                m_messageLabel.Text = "Please fill in your first name, last name and e-mail.";
            }
            catch (EvdezaLicenseBlocked)
            {
                m_messageLabel.Text = "This registration is blocked. Please contact GarviLin support.";
            }
            catch (EvdezaLicenseExpired)
            {
                m_messageLabel.Text = "The trial period of this registration has expired.";
            }
            catch (EvdezaAuthorizationException ex)
            {
                TraceWrapper.LogException("Registration error: " + ex.Message, ex);
                m_messageLabel.Text = "The licence server refused the registration.";
            }
            catch (WebException ex)
            {
                TraceWrapper.LogException("Registration error: " + ex.Message, ex);
                // Unlike the authorization refusal above, a network error shows its own message to
                // the user.
                m_messageLabel.Text = "The licence server refused the registration: " + ex.Message;
            }
        }
    }
}
