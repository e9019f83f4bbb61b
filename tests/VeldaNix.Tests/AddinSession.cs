using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;
using VeldaNix;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VeldaNix.Tests
{
    /// <summary>
    /// The add-in as Outlook.exe joins it: the sample mailbox, the CRM stand-in with a copy of its
    /// sample data on a free loopback port, and a configuration file pointing at it, all under a
    /// fresh LocalApplicationData.
    /// </summary>
    public sealed class AddinSession : IDisposable
    {
        /// <summary>
        /// Folder of the test assembly, where crm.xml and mailbox.xml are expected to sit.
        /// </summary>
        static readonly string Here = AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>
        /// A new GUID per session, so no two sessions share files; the directory itself is created
        /// by the CreateDirectory call in the constructor.
        /// </summary>
        public readonly string Home = Path.Combine(Path.GetTempPath(), "veldanix-" + Guid.NewGuid().ToString("N"));
        public readonly string DataFile;
        public readonly Microsoft.Office.Interop.Outlook.Application App;
        public readonly AddinModule Module;
        readonly HttpListener server;

        public AddinSession(string password = "secret")
        {
            Directory.CreateDirectory(Path.Combine(Home, "ThreeHats"));
            // On Unix, LocalApplicationData is taken from XDG_DATA_HOME, so the add-in's ThreeHats
            // and AlsaLia folders land under Home.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Home);
            DataFile = Path.Combine(Home, "crm.xml");
            // The server and Record both work on this copy, so one test's writes never reach the
            // next test.
            File.Copy(Path.Combine(Here, "crm.xml"), DataFile);
            // Binding port 0 lets the OS pick a free port; the probe is stopped so the CRM server
            // can bind that same number.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            server = CrmServer.Program.Start(port, DataFile);
            // One configuration line in the form URL,user,encrypted password; the tests look for
            // ",recruiter," to tell whether this line is still there.
            File.WriteAllText(Path.Combine(Home, "ThreeHats", "Credentials.txt"),
                              "http://127.0.0.1:" + port + "/,recruiter," + new clsBAL().Encrypt(password, true));
            App = OutlookHost.Program.LoadMailbox(Path.Combine(Here, "mailbox.xml"));
            Module = (AddinModule)OutlookHost.Program.Connect(typeof(AddinModule).Assembly.Location, App);
        }

        public MailItem Mail(string subject)
        {
            // Searches only the folders one level below each top folder, not the top folders
            // themselves or anything deeper; Single throws when no mail or several mails have the
            // subject.
            return App.Session.Folders.SelectMany(f => f.Folders).SelectMany(f => f.Items.OfType<MailItem>()).Single(m => m.Subject == subject);
        }

        public CommandBarButton Button(string tag)
        {
            // Looks the button up by its Tag alone; the tests pass captions here, so they expect
            // each tag to equal its caption.
            return (CommandBarButton)App.ActiveExplorer().CommandBars["standard"].FindControl(Type.Missing, Type.Missing, tag, Type.Missing, Type.Missing);
        }

        public void Select(string subject)
        {
            App.ActiveExplorer().ClearSelection();
            App.ActiveExplorer().AddToSelection(Mail(subject));
        }

        public XElement Record(string email)
        {
            // Reloads the file on each call so it sees the server's latest writes; throws unless
            // exactly one element has that email.
            return XDocument.Load(DataFile).Root.Elements().Single(e => (string)e.Attribute("email") == email);
        }

        public string Log()
        {
            // Throws if the add-in has not created its log yet.
            return File.ReadAllText(Path.Combine(Home, "AlsaLia", "Log.txt"));
        }

        /// <summary>Runs the action, closes the message box it shows and returns its text (null: none).</summary>
        public static string MessageShownBy(Action action)
        {
            string text = null;
            // A WinForms timer ticks only while messages are pumped, which a modal message box
            // does inside action; a dialog is found by its type name and its private text field,
            // both matched as strings. With several boxes, the text of the last one closed is
            // returned.
            using (Timer timer = new Timer { Interval = 200 })
            {
                timer.Tick += (s, e) =>
                {
                    Form box = System.Windows.Forms.Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "MessageBoxForm");
                    if (box == null)
                        return;
                    text = (string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
                    box.Close();
                };
                timer.Start();
                action();
            }
            return text;
        }

        public static T OpenForm<T>() where T : Form
        {
            // Throws unless exactly one form of type T is open.
            return System.Windows.Forms.Application.OpenForms.OfType<T>().Single();
        }

        public void Dispose()
        {
            // The module's container is disposed before the forms are closed and before the server
            // stops.
            Module.GetContainer().Dispose();
            foreach (Form form in System.Windows.Forms.Application.OpenForms.Cast<Form>().ToList())
                form.Close();
            server.Stop();
        }
    }
}
