/*
 * Lets the user save the sender of the mail selected in Outlook as a record through the CRM web
 * service, then passes that mail to the add-in's new-mail handling. The constructor fills in the
 * name and e-mail from the first selected item. The Save button checks both fields, calls the
 * overridable SaveRecord with the first configuration entry and logs the returned ID. It closes
 * the form only when that ID is not 0. frmEmployer reuses this whole flow and replaces only
 * SaveRecord.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace VeldaNix
{
    /// <summary>
    /// Adds or updates the sender of the selected mail as a candidate, then hands the mail to
    /// app_NewMailEx so that it is commented and tagged. frmEmployer builds on it for contacts.
    /// </summary>
    public class frmCandidate : Form
    {
        private Label lblName;
        private Label lblEmail;
        protected TextBox txtName;
        protected TextBox txtEmail;
        protected Button btnSave;

        private Microsoft.Office.Interop.Outlook.MailItem mail;

        public frmCandidate()
        {
            InitializeComponent();

            Microsoft.Office.Interop.Outlook.Selection selection = ((AddinModule)AddinModule.CurrentInstance).OutlookApp.ActiveExplorer().Selection;
            // Selection is 1-based. When the first item is not a MailItem, mail stays null and the
            // boxes stay empty.
            if (selection.Count > 0)
                mail = selection[1] as Microsoft.Office.Interop.Outlook.MailItem;

            if (mail != null)
            {
                txtName.Text = mail.SenderName;
                txtEmail.Text = mail.SenderEmailAddress;
            }
        }

        private void InitializeComponent()
        {
            this.lblName = new Label { Text = "Name", Location = new Point(12, 15), AutoSize = true };
            this.txtName = new TextBox { Name = "txtName", Location = new Point(100, 12), Width = 260 };
            this.lblEmail = new Label { Text = "E-mail", Location = new Point(12, 45), AutoSize = true };
            this.txtEmail = new TextBox { Name = "txtEmail", Location = new Point(100, 42), Width = 260 };
            this.btnSave = new Button { Name = "btnSave", Text = "Save", Location = new Point(285, 75) };
            this.btnSave.Click += new EventHandler(this.btnSave_Click);

            this.ClientSize = new Size(375, 110);
            this.Controls.AddRange(new Control[] { lblName, txtName, lblEmail, txtEmail, btnSave });
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.Text = "Add/Update Candidate";
        }

        /// <summary>
        /// Saves the record through the web service and returns its ID, 0 when it is not saved.
        /// </summary>
        protected virtual int SaveRecord(AddinModule module, ConfigParams configParams)
        {
            object[] args = new object[] { configParams.UserName, module.GetMD5Hash(configParams.Password), txtName.Text.Trim(), txtEmail.Text.Trim() };
            return Convert.ToInt32(module.callWebServiceFunction("addCandidate", args));
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            if ((txtName.Text.Trim() == string.Empty) || (txtEmail.Text.Trim() == string.Empty))
            {
                MessageBox.Show("Please enter the name and e-mail address.");
                return;
            }

            AddinModule module = (AddinModule)AddinModule.CurrentInstance;
            // GetConfigParms must hold at least one entry at this point.
            int id = SaveRecord(module, module.GetConfigParms()[0]);
            new clsBAL().WriteToLog(DateTime.Now.ToString() + " : " + this.Text + " saved with ID : " + id);

            if (id == 0)
            {
                MessageBox.Show("The record is not saved.");
                return;
            }

            if (mail != null)
                module.app_NewMailEx(mail.EntryID);
            Close();
        }
    }
}
