// Stand-in for the recruitment CRM's SOAP web service: `CrmServer.exe PORT DATA.xml` serves
// http://127.0.0.1:PORT/.../ws/server.php (WSDL on GET ?wsdl, SOAP 1.1 document/literal on POST)
// and .../ws/upload.php, keeps its records in DATA.xml, rewritten after each change, and uploaded
// files in an "uploads" folder beside it. Passwords travel as MD5 hex and are kept so.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Web.Services;
using System.Web.Services.Description;
using System.Xml.Linq;

namespace CrmServer
{
    public static class Program
    {
        static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";

        static void Main(string[] args)
        {
            Start(int.Parse(args[0]), args[1]);
            Console.WriteLine("CRM stand-in listening on http://127.0.0.1:" + args[0] + "/");
            Thread.Sleep(Timeout.Infinite);
        }

        public static HttpListener Start(int port, string dataFile)
        {
            CrmService service = new CrmService(dataFile);
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = listener.GetContext(); }
                    catch (HttpListenerException) { return; }
                    try { Handle(context, service); }
                    catch (Exception e) { Reply(context, 500, "text/plain", e.ToString()); }
                }
            }) { IsBackground = true }.Start();
            return listener;
        }

        static void Handle(HttpListenerContext context, CrmService service)
        {
            HttpListenerRequest request = context.Request;
            string path = request.Url.AbsolutePath;
            if (path.EndsWith("/ws/server.php") && request.HttpMethod == "GET")
            {
                ServiceDescriptionReflector reflector = new ServiceDescriptionReflector();
                reflector.Reflect(typeof(CrmService), request.Url.GetLeftPart(UriPartial.Path));
                MemoryStream wsdl = new MemoryStream();
                reflector.ServiceDescriptions[0].Write(wsdl);
                Reply(context, 200, "text/xml; charset=utf-8", Encoding.UTF8.GetString(wsdl.ToArray()));
            }
            else if (path.EndsWith("/ws/server.php"))
            {
                XElement call = XDocument.Load(request.InputStream).Root.Element(Soap + "Body").Elements().First();
                MethodInfo method = typeof(CrmService).GetMethod(call.Name.LocalName);
                object[] arguments = method.GetParameters().Select(p => Convert.ChangeType((string)call.Element(CrmService.Ns + p.Name),
                                                                                          p.ParameterType, CultureInfo.InvariantCulture)).ToArray();
                object result = method.Invoke(service, arguments);
                XElement response = new XElement(CrmService.Ns + (method.Name + "Response"), new XElement(CrmService.Ns + (method.Name + "Result"),
                    result is string[] ? ((string[])result).Select(s => new XElement(CrmService.Ns + "string", s)) : result));
                Reply(context, 200, "text/xml; charset=utf-8", new XDocument(new XElement(Soap + "Envelope", new XElement(Soap + "Body", response))).ToString());
            }
            else if (path.EndsWith("/ws/upload.php"))
            {
                // WebClient.UploadFile sends one multipart/form-data part; its content lies between the
                // part's headers and the closing boundary. Latin-1 keeps every byte as one char.
                Encoding latin1 = Encoding.GetEncoding(28591);
                string body = latin1.GetString(new BinaryReader(request.InputStream).ReadBytes((int)request.ContentLength64));
                string boundary = request.ContentType.Substring(request.ContentType.IndexOf("boundary=") + 9);
                int start = body.IndexOf("\r\n\r\n") + 4;
                byte[] content = latin1.GetBytes(body.Substring(start, body.IndexOf("\r\n--" + boundary, start) - start));
                var q = request.QueryString;
                bool saved = service.Upload(q["username"], q["password"], int.Parse(q["id"]), int.Parse(q["type"]), q["fileName"], content);
                Reply(context, saved ? 200 : 403, "text/plain", saved ? "1" : "0");
            }
            else
                Reply(context, 404, "text/plain", "Not found");
        }

        static void Reply(HttpListenerContext context, int status, string contentType, string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            context.Response.StatusCode = status;
            context.Response.ContentType = contentType;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }
    }

    /// <summary>
    /// The CRM's operations. Records (user, candidate, company, contact) are elements of the data
    /// file; comments and uploads are kept inside the candidate or contact they belong to.
    /// </summary>
    [WebService(Namespace = "urn:crm")]
    public class CrmService
    {
        public static readonly XNamespace Ns = "urn:crm";

        readonly string dataFile;
        readonly XDocument data;

        public CrmService(string dataFile)
        {
            this.dataFile = dataFile;
            data = XDocument.Load(dataFile);
        }

        [WebMethod]
        public int searchCandidate(string email)
        {
            XElement candidate = Find("candidate", email);
            return candidate == null ? 0 : (int)candidate.Attribute("id");
        }

        [WebMethod]
        public string searchContact(string email)
        {
            XElement contact = Find("contact", email);
            return contact == null ? "0_0" : contact.Attribute("id").Value + "_" + contact.Attribute("companyId").Value;
        }

        [WebMethod]
        public bool addComment(string username, string password, string subject, string comments, int id, int type)
        {
            XElement record = Record(type, id);
            if (!Allowed(username, password) || record == null)
                return false;
            record.Add(new XElement("comment", new XAttribute("subject", subject ?? ""), comments));
            data.Save(dataFile);
            return true;
        }

        [WebMethod]
        public string unsubscribe(string username, string password, string email)
        {
            if (!Allowed(username, password))
                return "Wrong user name or password.";
            XElement record = Find("candidate", email) ?? Find("contact", email);
            if (record == null)
                return email + " is not found.";
            record.SetAttributeValue("unsubscribed", "true");
            data.Save(dataFile);
            return email + " is unsubscribed.";
        }

        [WebMethod]
        public int addCandidate(string username, string password, string name, string email)
        {
            return Allowed(username, password) ? Save("candidate", name, email, null) : 0;
        }

        [WebMethod]
        public string[] getCompanies(string username, string password)
        {
            return Allowed(username, password)
                ? data.Root.Elements("company").Select(c => c.Attribute("id").Value + "_" + c.Attribute("name").Value).ToArray()
                : new string[0];
        }

        [WebMethod]
        public int addContact(string username, string password, string name, string email, int companyID)
        {
            if (!Allowed(username, password) || !data.Root.Elements("company").Any(c => (int)c.Attribute("id") == companyID))
                return 0;
            return Save("contact", name, email, companyID);
        }

        internal bool Upload(string username, string password, int id, int type, string fileName, byte[] content)
        {
            XElement record = Record(type, id);
            if (!Allowed(username, password) || record == null)
                return false;
            string folder = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(dataFile)), "uploads");
            Directory.CreateDirectory(folder);
            string file = Path.Combine(folder, Guid.NewGuid().ToString("N") + "_" + Path.GetFileName(fileName));
            File.WriteAllBytes(file, content);
            record.Add(new XElement("upload", new XAttribute("file", file)));
            data.Save(dataFile);
            return true;
        }

        bool Allowed(string username, string password)
        {
            return data.Root.Elements("user").Any(u => (string)u.Attribute("name") == username && (string)u.Attribute("password") == password);
        }

        XElement Find(string kind, string email)
        {
            return data.Root.Elements(kind).FirstOrDefault(e => string.Equals((string)e.Attribute("email"), email, StringComparison.OrdinalIgnoreCase));
        }

        // Type 6 is a candidate, 3 a contact.
        XElement Record(int type, int id)
        {
            return data.Root.Elements(type == 6 ? "candidate" : type == 3 ? "contact" : "none").FirstOrDefault(e => (int)e.Attribute("id") == id);
        }

        // Updates the name (and company) of the record with that e-mail, or adds one with the next
        // free ID; answers its ID.
        int Save(string kind, string name, string email, object companyId)
        {
            XElement record = Find(kind, email);
            if (record == null)
            {
                int id = data.Root.Elements(kind).Select(e => (int)e.Attribute("id")).DefaultIfEmpty().Max() + 1;
                data.Root.Add(record = new XElement(kind, new XAttribute("id", id), new XAttribute("email", email)));
            }
            record.SetAttributeValue("name", name);
            record.SetAttributeValue("companyId", companyId);
            data.Save(dataFile);
            return (int)record.Attribute("id");
        }
    }
}
