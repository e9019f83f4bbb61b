// Stand-in for Outlook's object model (Microsoft.Office.Interop.Outlook): an in-memory mailbox with
// only the members that the add-in calls, under their real names, plus what the host part needs to
// deliver mail, select mails and press buttons. Collections are 1-based, as in Outlook.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Microsoft.Office.Interop.Outlook
{
    public delegate void ApplicationEvents_11_NewMailExEventHandler(string EntryIDCollection);
    public delegate void ApplicationEvents_11_AdvancedSearchCompleteEventHandler(Search SearchObject);
    public delegate void ExplorerEvents_10_SelectionChangeEventHandler();

    public enum OlFlagStatus { olNoFlag = 0, olFlagComplete = 1, olFlagMarked = 2 }

    public class OneBased<T> : List<T>
    {
        public new T this[int index] { get { return base[index - 1]; } }
    }

    public class Folders : OneBased<MAPIFolder> { }
    public class Items : OneBased<object> { }
    public class Selection : OneBased<object> { }
    public class Results : OneBased<object> { }
    public class Attachments : OneBased<Attachment> { }
    public class Stores : OneBased<Store> { }
    public class Rules : OneBased<Rule> { }
    public class Recipients : OneBased<Recipient> { }

    public interface _Application
    {
        Explorer ActiveExplorer();
    }

    public class Application : _Application
    {
        readonly Explorer explorer = new Explorer();

        public Application() { Session = new NameSpace(this); }

        public NameSpace Session { get; }

        public event ApplicationEvents_11_NewMailExEventHandler NewMailEx;
        public event ApplicationEvents_11_AdvancedSearchCompleteEventHandler AdvancedSearchComplete;

        public Explorer ActiveExplorer() { return explorer; }

        // Evaluates the DASL filter (conditions joined by And) over the scope folder, and its
        // subfolders when asked, then raises AdvancedSearchComplete. An unknown scope throws.
        public Search AdvancedSearch(string Scope, object Filter, object SearchSubFolders, object Tag)
        {
            MAPIFolder scope = Session.Folders.SelectMany(f => f.Tree()).First(f => "'" + f.FolderPath + "'" == Scope);
            MatchCollection conditions = Regex.Matches((string)Filter, @"urn:schemas:httpmail:(\w+) (>=|<=|Like|<>) '((?:[^']|'')*)'");
            Search search = new Search();
            foreach (MailItem mail in (Equals(SearchSubFolders, true) ? scope.Tree() : new[] { scope }).SelectMany(f => f.Items.OfType<MailItem>()))
                if (conditions.Cast<Match>().All(c => Holds(mail, c.Groups[1].Value, c.Groups[2].Value, c.Groups[3].Value.Replace("''", "'"))))
                    search.Results.Add(mail);
            // Outlook runs AdvancedSearch asynchronously and raises AdvancedSearchComplete later.
            // This stub finishes the search and raises the event before returning, so handlers run
            // inside the call.
            AdvancedSearchComplete?.Invoke(search);
            return search;
        }

        static bool Holds(MailItem mail, string field, string op, string value)
        {
            switch (field)
            {
                case "datereceived":
                    return op == ">=" ? mail.ReceivedTime >= DateTime.Parse(value) : mail.ReceivedTime <= DateTime.Parse(value);
                case "textdescription":
                    // A textdescription condition is always tested as not equal to the whole plain
                    // body, whatever operator it names. Outlook applies the operator given.
                    return (mail.Body ?? "") != value;
                case "subject":
                case "fromemail":
                    string actual = field == "subject" ? mail.Subject : mail.SenderEmailAddress;
                    // The operator is ignored here too: Like, <> and the rest all test a
                    // case-insensitive whole-value match with % as wildcard, so <> includes
                    // matches instead of excluding them, unlike Outlook.
                    return Regex.IsMatch(actual ?? "", "^" + Regex.Escape(value).Replace("%", ".*") + "$", RegexOptions.IgnoreCase);
                default:
                    throw new ArgumentException("Unknown property " + field);
            }
        }

        internal void RaiseNewMailEx(string entryID) { NewMailEx?.Invoke(entryID); }
    }

    public class NameSpace
    {
        internal readonly List<AddressEntry> AddressEntries = new List<AddressEntry>();
        internal readonly List<MailItem> Incoming = new List<MailItem>();

        internal NameSpace(Application application) { Application = application; }

        public Application Application { get; }
        public Folders Folders { get; } = new Folders();
        public Stores Stores { get; } = new Stores();

        public object GetItemFromID(string EntryIDItem, object EntryIDStore)
        {
            // EntryIDStore is ignored here; every folder of the session is searched.
            return Folders.SelectMany(f => f.Tree()).SelectMany(f => f.Items.OfType<MailItem>()).First(m => m.EntryID == EntryIDItem);
        }

        public AddressEntry GetAddressEntryFromID(string ID)
        {
            return AddressEntries.First(a => a.ID == ID);
        }

        // Delivers the incoming mails into the first Inbox, raises NewMailEx for each, then runs
        // every store's rules over them.
        public void SendAndReceive(bool showProgressDialog)
        {
            List<MailItem> delivered = new List<MailItem>(Incoming);
            Incoming.Clear();
            MAPIFolder inbox = Folders.SelectMany(f => f.Tree()).First(f => f.Name == "Inbox");
            foreach (MailItem mail in delivered)
            {
                mail.ReceivedTime = DateTime.Now;
                inbox.Add(mail);
                Application.RaiseNewMailEx(mail.EntryID);
            }
            foreach (MailItem mail in delivered)
                foreach (Rule rule in Stores.SelectMany(s => s.GetRules()))
                    if (rule.Conditions.From.Recipients.Any(r => string.Equals(r.Name, mail.SenderEmailAddress, StringComparison.OrdinalIgnoreCase) ||
                                                                 string.Equals(r.Name, mail.SenderName, StringComparison.OrdinalIgnoreCase)))
                    {
                        mail.Move(rule.Target);
                        break;
                    }
        }
    }

    public class MAPIFolder
    {
        internal MAPIFolder(string name, string parentPath, NameSpace session)
        {
            Name = name;
            FolderPath = parentPath + "\\" + name;
            Session = session;
        }

        public string Name { get; }
        public string FolderPath { get; }
        public NameSpace Session { get; }
        public Folders Folders { get; } = new Folders();
        public Items Items { get; } = new Items();

        internal IEnumerable<MAPIFolder> Tree()
        {
            return new[] { this }.Concat(Folders.SelectMany(f => f.Tree()));
        }

        internal void Add(MailItem mail)
        {
            Items.Add(mail);
            mail.Parent = this;
        }
    }

    public class MailItem
    {
        // Raised when a mail is saved or moved, so that the host's window can show it.
        public static event Action Changed;

        public string EntryID { get; } = Guid.NewGuid().ToString("N").ToUpper();
        public string Subject { get; set; }
        public string SenderName { get; internal set; }
        public string SenderEmailAddress { get; internal set; }
        public DateTime ReceivedTime { get; internal set; }
        public string HTMLBody { get; set; }
        /// <summary>
        /// Only tags are stripped, so entities such as &amp;amp; stay as written in the HTML,
        /// unlike Outlook's own plain-text Body.
        /// </summary>
        public string Body { get { return HTMLBody == null ? null : Regex.Replace(HTMLBody, "<[^>]*>", ""); } }
        public string Categories { get; set; }
        public OlFlagStatus FlagStatus { get; set; }
        public Attachments Attachments { get; } = new Attachments();
        public object Parent { get; internal set; }

        public AddressEntry Sender
        {
            get
            {
                return ((MAPIFolder)Parent).Session.AddressEntries.FirstOrDefault(a => a.Address == SenderEmailAddress) ??
                       new AddressEntry { ID = SenderEmailAddress, Address = SenderEmailAddress };
            }
        }

        public void Save() { Changed?.Invoke(); }

        public object Move(MAPIFolder DestFldr)
        {
            ((MAPIFolder)Parent).Items.Remove(this);
            DestFldr.Add(this);
            Changed?.Invoke();
            return this;
        }
    }

    public class Attachment
    {
        internal byte[] Content;

        public string FileName { get; internal set; }

        public void SaveAsFile(string Path) { File.WriteAllBytes(Path, Content); }
    }

    public class AddressEntry
    {
        internal ExchangeUser User;

        public string ID { get; internal set; }
        public string Address { get; internal set; }

        public ExchangeUser GetExchangeUser() { return User; }
    }

    public class ExchangeUser
    {
        public string PrimarySmtpAddress { get; internal set; }
    }

    public class Search
    {
        public Results Results { get; } = new Results();
    }

    public class Store
    {
        internal readonly Rules Rules = new Rules();

        public Rules GetRules() { return Rules; }
    }

    public class Rule
    {
        internal MAPIFolder Target;

        public RuleConditions Conditions { get; } = new RuleConditions();
    }

    public class RuleConditions
    {
        public ToOrFromRuleCondition From { get; } = new ToOrFromRuleCondition();
    }

    public class ToOrFromRuleCondition
    {
        public Recipients Recipients { get; } = new Recipients();
    }

    public class Recipient
    {
        public string Name { get; internal set; }
    }

    public class Explorer
    {
        public event ExplorerEvents_10_SelectionChangeEventHandler SelectionChange;

        public Microsoft.Office.Core.CommandBars CommandBars { get; } =
            new Microsoft.Office.Core.CommandBars { new Microsoft.Office.Core.CommandBar { Name = "Standard" } };
        public Selection Selection { get; } = new Selection();

        public void ClearSelection()
        {
            Selection.Clear();
            SelectionChange?.Invoke();
        }

        public void AddToSelection(object Item)
        {
            Selection.Add(Item);
            SelectionChange?.Invoke();
        }
    }
}
