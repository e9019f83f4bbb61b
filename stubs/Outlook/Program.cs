// Stand-in for Outlook as the host program: `Outlook.exe ADDIN.dll MAILBOX.xml` loads the mailbox,
// creates the add-in class whose ProgId is "VeldaNix.AddinModule", hands it the Application, raises
// AfterAddinInitialize and shows an Explorer window with the "standard" bar's buttons.
using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using System.Xml.Linq;
using AddinExpress.MSO;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;
using Application = Microsoft.Office.Interop.Outlook.Application;

namespace OutlookHost
{
    public static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            Application application = LoadMailbox(args[1]);
            ADXAddinModule module = Connect(args[0], application);
            System.Windows.Forms.Application.Run(new ExplorerWindow(application, module));
        }

        public static ADXAddinModule Connect(string addinPath, Application application)
        {
            // The add-in is found by loading the given file and taking the first type with the
            // "VeldaNix.AddinModule" ProgId, then connected directly; real Outlook instead finds
            // COM add-ins through their registration and never takes an assembly path.
            Type type = Assembly.LoadFrom(addinPath).GetTypes().First(t => t.GetCustomAttributes(typeof(ProgIdAttribute), false)
                                                                           .Any(a => ((ProgIdAttribute)a).Value == "VeldaNix.AddinModule"));
            ADXAddinModule module = (ADXAddinModule)Activator.CreateInstance(type);
            module.Connect(application);
            return module;
        }

        // Mailbox file: exchangeUser (id, address, smtp); store (name) holding rules (from, folder) and
        // nested folders (name) of mails; incoming mails for Send/Receive. A mail has from, name,
        // subject, received and categories, a body element with its HTML and attachment elements.
        public static Application LoadMailbox(string path)
        {
            Application application = new Application();
            NameSpace session = application.Session;
            XElement root = XElement.Load(path);
            foreach (XElement e in root.Elements("exchangeUser"))
                session.AddressEntries.Add(new AddressEntry
                {
                    ID = (string)e.Attribute("id"),
                    Address = (string)e.Attribute("address"),
                    User = new ExchangeUser { PrimarySmtpAddress = (string)e.Attribute("smtp") }
                });
            foreach (XElement e in root.Elements("store"))
            {
                MAPIFolder top = LoadFolder(e, "\\", session);
                Store store = new Store();
                foreach (XElement r in e.Elements("rule"))
                {
                    Rule rule = new Rule { Target = top.Tree().First(f => f.Name == (string)r.Attribute("folder")) };
                    rule.Conditions.From.Recipients.Add(new Recipient { Name = (string)r.Attribute("from") });
                    store.Rules.Add(rule);
                }
                session.Folders.Add(top);
                session.Stores.Add(store);
            }
            session.Incoming.AddRange(root.Elements("incoming").Elements("mail").Select(LoadMail));
            return application;
        }

        static MAPIFolder LoadFolder(XElement e, string parentPath, NameSpace session)
        {
            MAPIFolder folder = new MAPIFolder((string)e.Attribute("name"), parentPath, session);
            foreach (XElement f in e.Elements("folder"))
                folder.Folders.Add(LoadFolder(f, folder.FolderPath, session));
            foreach (XElement m in e.Elements("mail"))
                folder.Add(LoadMail(m));
            return folder;
        }

        static MailItem LoadMail(XElement e)
        {
            MailItem mail = new MailItem
            {
                SenderEmailAddress = (string)e.Attribute("from"),
                SenderName = (string)e.Attribute("name"),
                Subject = (string)e.Attribute("subject"),
                ReceivedTime = (DateTime?)e.Attribute("received") ?? DateTime.Now,
                Categories = (string)e.Attribute("categories"),
                HTMLBody = (string)e.Element("body")
            };
            foreach (XElement a in e.Elements("attachment"))
                mail.Attachments.Add(new Attachment { FileName = (string)a.Attribute("name"), Content = Encoding.UTF8.GetBytes(a.Value) });
            return mail;
        }
    }

    class ExplorerWindow : Form
    {
        readonly Application application;
        readonly ToolStrip toolStrip = new ToolStrip();
        readonly ListView list = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, MultiSelect = false, HideSelection = false };

        public ExplorerWindow(Application application, ADXAddinModule module)
        {
            this.application = application;
            Text = "Outlook";
            Size = new Size(1000, 400);
            Explorer explorer = application.ActiveExplorer();
            toolStrip.Items.Add("Send/Receive", null, (s, e) => { application.Session.SendAndReceive(false); ShowMails(); });
            foreach (CommandBarButton button in explorer.CommandBars["standard"].Controls.OfType<CommandBarButton>())
                toolStrip.Items.Add(button.Caption, null, (s, e) => { button.Execute(); ShowButtons(); }).Tag = button;
            foreach (string column in new[] { "Folder", "From", "Subject", "Received", "Categories" })
                list.Columns.Add(column, 190);
            list.SelectedIndexChanged += (s, e) =>
            {
                explorer.ClearSelection();
                if (list.SelectedItems.Count > 0)
                    explorer.AddToSelection(list.SelectedItems[0].Tag);
                ShowButtons();
            };
            Controls.Add(list);
            Controls.Add(toolStrip);
            MailItem.Changed += ShowMails;
            FormClosed += (s, e) => module.UninstallControls();
            ShowMails();
        }

        void ShowMails()
        {
            object selected = list.SelectedItems.Count > 0 ? list.SelectedItems[0].Tag : null;
            list.Items.Clear();
            foreach (MAPIFolder folder in application.Session.Folders.SelectMany(f => f.Tree()))
                foreach (MailItem mail in folder.Items.OfType<MailItem>())
                    list.Items.Add(new ListViewItem(new[] { folder.Name, mail.SenderName + " <" + mail.SenderEmailAddress + ">", mail.Subject,
                                                            mail.ReceivedTime.ToString(), mail.Categories }) { Tag = mail }).Selected = mail == selected;
            ShowButtons();
        }

        void ShowButtons()
        {
            foreach (ToolStripItem item in toolStrip.Items)
                if (item.Tag is CommandBarButton button)
                    item.Enabled = button.Enabled;
        }
    }
}
