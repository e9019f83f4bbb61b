/*
 * Edits the settings that the add-in reads through GetConfigParms. The constructor fills the boxes
 * from the first entry. Save overwrites Credentials.txt under LocalApplicationData\ThreeHats with
 * one comma-separated line of URL, user name and encrypted password, then logs and closes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace VeldaNix
{
    /// <summary>
    /// Shows the CRM URL, user name and password, and saves them to ThreeHats\Credentials.txt, the
    /// file that AddinModule.GetConfigParms reads; the password is kept encrypted.
    /// </summary>
    public class frmConfigrations : Form
    {
        private Label lblURL;
        private Label lblUserName;
        private Label lblPassword;
        private TextBox txtURL;
        private TextBox txtUserName;
        private TextBox txtPassword;
        private Button btnSave;

        public frmConfigrations()
        {
            InitializeComponent();

            System.Collections.Generic.List<ConfigParams> configParams = ((AddinModule)AddinModule.CurrentInstance).GetConfigParms();
            if (configParams.Count > 0)
            {
                txtURL.Text = configParams[0].URL;
                txtUserName.Text = configParams[0].UserName;
                txtPassword.Text = configParams[0].Password;
            }
        }

        private void InitializeComponent()
        {
            this.lblURL = new Label { Text = "URL", Location = new Point(12, 15), AutoSize = true };
            this.txtURL = new TextBox { Name = "txtURL", Location = new Point(100, 12), Width = 260 };
            this.lblUserName = new Label { Text = "User name", Location = new Point(12, 45), AutoSize = true };
            this.txtUserName = new TextBox { Name = "txtUserName", Location = new Point(100, 42), Width = 260 };
            this.lblPassword = new Label { Text = "Password", Location = new Point(12, 75), AutoSize = true };
            this.txtPassword = new TextBox { Name = "txtPassword", Location = new Point(100, 72), Width = 260, UseSystemPasswordChar = true };
            this.btnSave = new Button { Name = "btnSave", Text = "Save", Location = new Point(285, 105) };
            this.btnSave.Click += new EventHandler(this.btnSave_Click);

            this.ClientSize = new Size(375, 140);
            this.Controls.AddRange(new Control[] { lblURL, txtURL, lblUserName, txtUserName, lblPassword, txtPassword, btnSave });
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.Text = "Configuration";
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            // Only the password is left untrimmed, so leading or trailing spaces stay part of it.
            if ((txtURL.Text.Trim() == string.Empty) || (txtUserName.Text.Trim() == string.Empty) || (txtPassword.Text == string.Empty))
            {
                MessageBox.Show("Please enter the URL, user name and password.");
                return;
            }

            clsBAL objBAL = new clsBAL();
            string folder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\ThreeHats";
            System.IO.Directory.CreateDirectory(folder);
            // Encrypt with useHashing true keys Triple DES with the MD5 of clsBAL's fixed key, so
            // Decrypt with true reads the password back.
            System.IO.File.WriteAllText(folder + @"\Credentials.txt",
                                        txtURL.Text.Trim() + "," + txtUserName.Text.Trim() + "," + objBAL.Encrypt(txtPassword.Text, true));

            objBAL.WriteToLog(DateTime.Now.ToString() + " : Configuration saved");
            Close();
        }
    }
}
