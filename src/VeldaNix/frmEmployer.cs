/*
 * Turns the candidate form into one for company contacts. The constructor fills a drop-down from
 * getCompanies, and SaveRecord calls addContact with the chosen company's ID. The base constructor
 * runs first and builds its own controls, so this InitializeComponent can move btnSave and enlarge
 * the form.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace VeldaNix
{
    /// <summary>
    /// Adds or updates the sender of the selected mail as a contact of one of the server's companies.
    /// </summary>
    public class frmEmployer : frmCandidate
    {
        private Label lblCompany;
        private ComboBox cmbCompany;

        public frmEmployer()
        {
            InitializeComponent();

            AddinModule module = (AddinModule)AddinModule.CurrentInstance;
            ConfigParams configParams = module.GetConfigParms()[0];
            object[] args = new object[] { configParams.UserName, module.GetMD5Hash(configParams.Password) };

            // Each company comes as "companyId_companyname".
            foreach (string company in (string[])module.callWebServiceFunction("getCompanies", args))
                cmbCompany.Items.Add(new clsCompanies { id = Convert.ToInt64(company.Split('_')[0]), companyname = company.Substring(company.IndexOf('_') + 1) });
        }

        private void InitializeComponent()
        {
            this.lblCompany = new Label { Text = "Company", Location = new Point(12, 75), AutoSize = true };
            this.cmbCompany = new ComboBox { Name = "cmbCompany", Location = new Point(100, 72), Width = 260, DropDownStyle = ComboBoxStyle.DropDownList };
            this.cmbCompany.DisplayMember = "companyname";
            this.btnSave.Location = new Point(285, 105);

            this.ClientSize = new Size(375, 140);
            this.Controls.AddRange(new Control[] { lblCompany, cmbCompany });
            this.Text = "Add/Update Employer Contact";
        }

        protected override int SaveRecord(AddinModule module, ConfigParams configParams)
        {
            clsCompanies company = (clsCompanies)cmbCompany.SelectedItem;
            // When no company is chosen this returns 0, which btnSave_Click reports as not saved.
            if (company == null)
                return 0;

            // The (int) cast narrows the long ID that was parsed from the company list.
            object[] args = new object[] { configParams.UserName, module.GetMD5Hash(configParams.Password), txtName.Text.Trim(), txtEmail.Text.Trim(), (int)company.id };
            return Convert.ToInt32(module.callWebServiceFunction("addContact", args));
        }
    }
}
