/*
 * Drives the add-in end to end through AddinSession. Each test builds its own session and acts as
 * Outlook or the user would: Send/Receive, selecting a mail, executing a bar button or filling a
 * form. It then checks the CRM data file, the mail's categories and flag, the text of the message
 * shown and the log. Subjects, addresses and ids come from mailbox.xml and crm.xml beside the
 * tests, so the expected values follow those files.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using Microsoft.Office.Interop.Outlook;
using Xunit;

namespace VeldaNix.Tests
{
    public class JobTests
    {
        [Fact]
        public void StartUpPutsTheFourButtonsOnTheStandardBar()
        {
            using (AddinSession session = new AddinSession())
            {
                string[] captions = { "Add/Update Candidate", "Add/Update Employer Contact", "Unsubscribe", "Configuration" };
                // Checks the caption order on the bar, not just that the captions are present.
                Assert.Equal(captions, session.App.ActiveExplorer().CommandBars["standard"].Controls.Select(c => c.Caption));
                Assert.All(captions, c => Assert.Equal(c, session.Button(c).Caption));
                // The single line in Credentials.txt written by AddinSession gives the count of 1.
                Assert.Contains("Add-in initialized, 1 configuration(s) read", session.Log());
            }
        }

        [Fact]
        public void SelectingATaggedMailDisablesTheAddUpdateButtons()
        {
            using (AddinSession session = new AddinSession())
            {
                // With Interview selected, only Unsubscribe stays enabled; selecting Open
                // application afterwards must re-enable both Add/Update buttons, so the enabled
                // state has to follow each new selection.
                session.Select("Interview");
                Assert.False(session.Button("Add/Update Candidate").Enabled);
                Assert.False(session.Button("Add/Update Employer Contact").Enabled);
                Assert.True(session.Button("Unsubscribe").Enabled);

                session.Select("Open application");
                Assert.True(session.Button("Add/Update Candidate").Enabled);
                Assert.True(session.Button("Add/Update Employer Contact").Enabled);
            }
        }

        [Fact]
        public void NewMailFromKnownSendersIsCommentedAndTagged()
        {
            using (AddinSession session = new AddinSession())
            {
                // Delivers the mailbox's incoming mails, which the add-in is expected to process
                // without any button.
                session.App.Session.SendAndReceive(false);

                XElement piet = session.Record("piet.jansen@example.com");
                // Both mails from the same candidate become comments in the order given, each
                // holding the mail's HTML body.
                Assert.Equal(new[] { "Certificates", "Availability" }, piet.Elements("comment").Select(c => (string)c.Attribute("subject")));
                Assert.Equal("<p>My certificates are attached.</p>", piet.Element("comment").Value);
                // The stub builds attachment bytes from the element text as UTF-8, so the uploaded
                // file must hold exactly that text.
                Assert.Equal("First aid, 2025.", File.ReadAllText((string)piet.Element("upload").Attribute("file")));
                Assert.Equal("Green Category", session.Mail("Certificates").Categories);
                Assert.Equal(OlFlagStatus.olFlagComplete, session.Mail("Certificates").FlagStatus);
                Assert.Equal("Green Category", session.Mail("Availability").Categories);

                // A known employer contact gets the comment too but a Blue category, where
                // candidates get Green.
                Assert.Equal("Night shift confirmed", (string)session.Record("marc@acme.example").Element("comment").Attribute("subject"));
                Assert.Equal("Blue Category", session.Mail("Night shift confirmed").Categories);

                // An unknown sender is left untagged, logged, and never added to the CRM file.
                Assert.Null(session.Mail("Weekly offers").Categories);
                Assert.Contains("Contact is not found", session.Log());
                Assert.DoesNotContain("news@shop.example", File.ReadAllText(session.DataFile));
            }
        }

        [Fact]
        public void MailUnderARuleIsProcessedOnTheTimersPassAfterTheMove()
        {
            using (AddinSession session = new AddinSession())
            {
                session.App.Session.SendAndReceive(false);
                MailItem mail = session.Mail("References");
                // A rule moves this mail to Candidates, and right after Send/Receive it is still
                // untagged.
                Assert.Equal("Candidates", ((MAPIFolder)mail.Parent).Name);
                Assert.Null(mail.Categories);

                DateTime until = DateTime.Now.AddSeconds(20);
                // Pumps messages for up to 20 seconds so the add-in's timer can tick and tag the
                // moved mail.
                while (mail.Categories == null && DateTime.Now < until)
                    System.Windows.Forms.Application.DoEvents();

                Assert.Equal("Green Category", mail.Categories);
                Assert.Equal("References", (string)session.Record("lisa.smit@example.com").Element("comment").Attribute("subject"));
            }
        }

        [Fact]
        public void UnsubscribeSendsTheSelectedSenderAndShowsTheAnswer()
        {
            using (AddinSession session = new AddinSession())
            {
                session.Select("Application nurse");
                string shown = AddinSession.MessageShownBy(() => session.Button("Unsubscribe").Execute());

                Assert.Equal("lisa.smit@example.com is unsubscribed.", shown);
                Assert.Equal("true", (string)session.Record("lisa.smit@example.com").Attribute("unsubscribed"));
            }
        }

        [Fact]
        public void ConfigurationFormSavesWhatGetConfigParmsReadsAndRefusesAnEmptyField()
        {
            using (AddinSession session = new AddinSession())
            {
                session.Button("Configuration").Execute();
                Form form = AddinSession.OpenForm<frmConfigrations>();
                // The form starts with the values read back from Credentials.txt, including the
                // decrypted default password.
                Assert.Equal("recruiter", form.Controls["txtUserName"].Text);
                Assert.Equal("secret", form.Controls["txtPassword"].Text);

                form.Controls["txtUserName"].Text = "";
                // With the user name empty, Save shows the prompt and leaves the old line, with
                // ",recruiter,", on disk.
                Assert.Equal("Please enter the URL, user name and password.",
                             AddinSession.MessageShownBy(() => ((Button)form.Controls["btnSave"]).PerformClick()));
                Assert.Contains(",recruiter,", File.ReadAllText(Path.Combine(session.Home, "ThreeHats", "Credentials.txt")));

                form.Controls["txtURL"].Text = "http://127.0.0.1:1/";
                form.Controls["txtUserName"].Text = "boss";
                // The comma in the password would split a plain comma-separated line; it must
                // still come back whole, as "n3w, pass", from GetConfigParms.
                form.Controls["txtPassword"].Text = "n3w, pass";
                ((Button)form.Controls["btnSave"]).PerformClick();

                ConfigParams saved = session.Module.GetConfigParms()[0];
                Assert.Equal(new[] { "http://127.0.0.1:1/", "boss", "n3w, pass" }, new[] { saved.URL, saved.UserName, saved.Password });
                // The new password must not appear in the file as plain text.
                Assert.DoesNotContain("n3w", File.ReadAllText(Path.Combine(session.Home, "ThreeHats", "Credentials.txt")));
            }
        }

        [Fact]
        public void CandidateFormSavesTheSenderAndTagsTheMail()
        {
            using (AddinSession session = new AddinSession())
            {
                session.Select("Open application");
                session.Mail("Open application").HTMLBody = "<p>I would\v like\u0001 to work for you.</p>";
                session.Button("Add/Update Candidate").Execute();
                Form form = AddinSession.OpenForm<frmCandidate>();
                Assert.Equal("Jan Bakker", form.Controls["txtName"].Text);
                Assert.Equal("jan.bakker@example.com", form.Controls["txtEmail"].Text);

                // A name of only whitespace counts as empty, and nothing is written for the
                // sender.
                form.Controls["txtName"].Text = " ";
                Assert.Equal("Please enter the name and e-mail address.",
                             AddinSession.MessageShownBy(() => ((Button)form.Controls["btnSave"]).PerformClick()));
                Assert.DoesNotContain("jan.bakker", File.ReadAllText(session.DataFile));

                form.Controls["txtName"].Text = "Jan Bakker";
                ((Button)form.Controls["btnSave"]).PerformClick();

                XElement jan = session.Record("jan.bakker@example.com");
                // A new candidate element is created with id 3 and the name from the form.
                Assert.Equal(new[] { "candidate", "3", "Jan Bakker" }, new[] { jan.Name.LocalName, (string)jan.Attribute("id"), (string)jan.Attribute("name") });
                Assert.Equal("<p>I would like to work for you.</p>", jan.Element("comment").Value);
                Assert.Equal("Green Category", session.Mail("Open application").Categories);
            }
        }

        [Fact]
        public void EmployerFormListsTheCompaniesSavesTheContactAndTagsTheMailBlue()
        {
            using (AddinSession session = new AddinSession())
            {
                session.Select("Open application");
                session.Button("Add/Update Employer Contact").Execute();
                frmEmployer form = AddinSession.OpenForm<frmEmployer>();
                ComboBox companies = (ComboBox)form.Controls["cmbCompany"];
                // The company box lists the CRM's companies in the order shown.
                Assert.Equal(new[] { "Acme Care", "Bouw & Co" }, companies.Items.Cast<object>().Select(companies.GetItemText));

                // Saving with no company selected is refused with this message.
                Assert.Equal("The record is not saved.", AddinSession.MessageShownBy(() => ((Button)form.Controls["btnSave"]).PerformClick()));

                // Index 1 is Bouw & Co, which the record must store as companyId 2.
                companies.SelectedIndex = 1;
                ((Button)form.Controls["btnSave"]).PerformClick();

                XElement jan = session.Record("jan.bakker@example.com");
                Assert.Equal(new[] { "contact", "2", "2" }, new[] { jan.Name.LocalName, (string)jan.Attribute("id"), (string)jan.Attribute("companyId") });
                Assert.Equal("Blue Category", session.Mail("Open application").Categories);
            }
        }

        [Fact]
        public void AWrongPasswordGetsNoCommentLeavesTheMailUntaggedAndIsLogged()
        {
            // The session is built with a password that the CRM server rejects.
            using (AddinSession session = new AddinSession("wrong"))
            {
                session.App.Session.SendAndReceive(false);

                // No comment or other child element may be written for either known sender.
                Assert.Empty(session.Record("piet.jansen@example.com").Elements());
                Assert.Empty(session.Record("marc@acme.example").Elements());
                Assert.Null(session.Mail("Certificates").Categories);
                Assert.Null(session.Mail("Night shift confirmed").Categories);
                // The failed sender lookup shows up only in the log.
                Assert.Contains("Exception on getSenderStatus Function", session.Log());
            }
        }
    }
}
