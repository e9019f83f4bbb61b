/*
 * Outlook add-in that files incoming mail against records held by a remote SOAP service. A new
 * mail's sender is looked up first as a candidate and then as a contact. When a record is found,
 * the mail body and attachments are posted to that record and the mail is tagged with a green or
 * blue category. Mails from senders named in an Outlook rule are not posted at once; they are
 * queued in lstMail. A timer later re-finds each queued mail with Advanced Search, and the
 * completion handler posts it. All paths share the g* fields as the context of the mail being
 * processed: ProcessMail reads gType and gId and sets gServerStatus, and each caller checks
 * gServerStatus and gType afterwards to choose the tag. The service proxy is built on the first
 * call by downloading the WSDL and compiling it in memory.
 */
#pragma warning disable 1591
namespace VeldaNix
{
  using System;
  using System.Linq;
  using System.Windows.Forms;
  using AddinExpress.MSO;
  using System.Runtime.InteropServices;
  using System.ComponentModel;
  using exc = AddinExpress.MSO.ADXExceptions;

  /// <summary>
  ///   Add-in Express Add-in Module
  /// </summary>
  [ProgId("VeldaNix.AddinModule")]
  [Guid("3DA91974-AF82-4859-90AF-AC1090D54434")]
  public partial class AddinModule : ADXAddinModule
  {
    /// <summary>
    /// Host application and explorer captured at initialization; exp is the explorer whose
    /// selection drives the enabling of the add buttons.
    /// </summary>
    Microsoft.Office.Interop.Outlook.Application app = null;
    Microsoft.Office.Interop.Outlook.Explorer exp = null;
    
    /// <summary>
    /// Compiled SOAP proxy instance, null until the first callWebServiceFunction builds it, then
    /// reused for every later call.
    /// </summary>
    object wsvcClass = null;

    /// <summary>
    /// Holds zero or one entry read from the credentials file; web-service code reads index 0, so
    /// an empty list makes those calls throw.
    /// </summary>
    System.Collections.Generic.List<ConfigParams> objConfigParams;
    /// <summary>
    /// Helper used here for logging, password decryption, stripping the HTML body and saving and
    /// uploading attachments.
    /// </summary>
    clsBAL objBAL = null;
    
    /// <summary>
    /// The four toolbar buttons are kept in fields for the add-in's lifetime, because a COM button
    /// wrapper that is only referenced locally can be collected, which detaches its Click handler.
    /// </summary>
    Microsoft.Office.Core.CommandBarButton AddCandidateButton = null;
    Microsoft.Office.Core.CommandBarButton AddEmployerContactButton = null;
    Microsoft.Office.Core.CommandBarButton UnsubscribeButton = null;
    Microsoft.Office.Core.CommandBarButton ConfigurationButton = null;

    /// <summary>
    /// Ticks about once a second; timerValue counts ticks since the last queue pass or the last new
    /// mail, and a pass runs at 10.
    /// </summary>
    Timer timer1;
    int timerValue = 0;

    /// <summary>
    /// Queue of rule-matched mails; ServerStatus 0 means the comment is not yet posted and 1 means
    /// it is, so the timer only retries entries at 0.
    /// </summary>
    System.Collections.Generic.List<clsMail> lstMail;

    /// <summary>
    /// Context of the mail currently being processed, filled either by app_NewMailEx or from a
    /// queue entry by timer1_Tick; gReceivedTime is what Application_AdvancedSearchComplete matches
    /// results against.
    /// </summary>
    string gEntryID = string.Empty;
    string gSenderEmail = string.Empty;
    string gSubject = string.Empty;
    DateTime gReceivedTime = DateTime.Now;

    /// <summary>
    /// gType 0 means candidate and 1 means contact; gServerStatus 0 means the comment has not been
    /// posted, and ProcessMail does nothing unless it is 0.
    /// </summary>
    int gType = 0;
    int gId = 0;
    int gCompId = 0;
    int gServerStatus = 0;
    bool firstTime = false;


    private IContainer components = null;
    
    /// <summary>
    ///   AddinModule Constructor: adds Add-in Express events handlers
    /// </summary>
    public AddinModule()
    {
      // Creates the timer and sets the host application; AfterAddinInitialize is hooked afterwards
      // so the Outlook-specific setup runs once the host is connected.
      InitializeComponent();

      // Add-in Express events
      this.AfterAddinInitialize += new System.EventHandler(this.AddinModule_AfterAddinInitialize);
    }
      
    #region "Component Designer generated code"
    /// <summary> 
    ///   Required by the Component Designer 
    /// </summary>
    private void InitializeComponent()
    {
      this.components = new Container();
      timer1 = new System.Windows.Forms.Timer(components);
      timer1.Enabled = true;
      timer1.Interval = 999;
      timer1.Tick += new EventHandler(timer1_Tick);

      this.AddinName = "VeldaNix";
      this.SupportedApps = AddinExpress.MSO.ADXOfficeHostApp.ohaOutlook;
    }
    /// <summary>
    ///   Required by the Component Designer 
    /// </summary>
    public override System.ComponentModel.IContainer GetContainer()
    {
      // Created lazily so the container exists even if this is called before InitializeComponent
      // has set it.
      if (this.components == null)
        this.components = new System.ComponentModel.Container();
      return this.components;
    }
    #endregion

    #region "Add-in Express automatic code"

    // Required by Add-in Express - do not modify
    // the methods within this region

    [System.Runtime.InteropServices.ComRegisterFunction()]
    public static void AddinRegister(System.Type t)
    {
        ADXAddinModule.ADXRegister(t);
    }

    [System.Runtime.InteropServices.ComUnregisterFunction()]
    public static void AddinUnregister(System.Type t)
    {
        ADXAddinModule.ADXUnregister(t);
    }

    public override void UninstallControls()
    {
      base.UninstallControls();
    }
    
    #endregion
    #region "Class Wrappers For Hosting Applications"
    /// <summary>
    ///   The Add-ins connectivity object Outlook 2007 
    /// </summary>
    public Microsoft.Office.Interop.Outlook._Application OutlookApp
    {
      // Cast with "as", so this is null rather than throwing when the host is not Outlook.
      get { return this.HostApplication as Microsoft.Office.Interop.Outlook._Application; }
    }
    #endregion

    #region " My Module Code"
    
    #region "Events Operation"
    /// <summary>
    /// Order matters: objBAL must exist before GetConfigParms because decryption goes through it,
    /// and lstMail must exist before the mail events are hooked.
    /// </summary>
    private void AddinModule_AfterAddinInitialize(object sender, EventArgs e)
    {
      objBAL = new clsBAL();
      lstMail = new System.Collections.Generic.List<clsMail>();
      objConfigParams = GetConfigParms();

      // Hard cast, so initialization throws if the host is not Outlook.
      app = (Microsoft.Office.Interop.Outlook.Application)HostApplication;
      exp = app.ActiveExplorer();

      // Buttons go only onto the "standard" bar of the explorer active at startup, and
      // SelectionChange is tracked only on that explorer.
      Microsoft.Office.Core.CommandBar standardBar = exp.CommandBars["standard"];
      AddCandidateButton = AddButton(standardBar, "Add/Update Candidate", candidateButton_Click);
      AddEmployerContactButton = AddButton(standardBar, "Add/Update Employer Contact", employerContactButton_Click);
      UnsubscribeButton = AddButton(standardBar, "Unsubscribe", unsubscribeButton_Click);
      ConfigurationButton = AddButton(standardBar, "Configuration", configrationsButton_Click);

      // Events are hooked last so no handler can fire before the config, queue and buttons are
      // ready.
      app.NewMailEx += new Microsoft.Office.Interop.Outlook.ApplicationEvents_11_NewMailExEventHandler(app_NewMailEx);
      app.AdvancedSearchComplete += new Microsoft.Office.Interop.Outlook.ApplicationEvents_11_AdvancedSearchCompleteEventHandler(Application_AdvancedSearchComplete);
      exp.SelectionChange += new Microsoft.Office.Interop.Outlook.ExplorerEvents_10_SelectionChangeEventHandler(exp_SelectionChange);

      // The count is 0 when the credentials file is missing and 1 otherwise.
      objBAL.WriteToLog(DateTime.Now.ToString() + " : Add-in initialized, " + objConfigParams.Count + " configuration(s) read");
    }

    /// <summary>
    /// The fifth argument of Controls.Add is Temporary=true, so Outlook drops the button when it
    /// closes and each session adds it afresh.
    /// </summary>
    private Microsoft.Office.Core.CommandBarButton AddButton(Microsoft.Office.Core.CommandBar commandBar, string caption,
      Microsoft.Office.Core._CommandBarButtonEvents_ClickEventHandler clickHandler)
    {
      // The Tag is what ButtonsEnable's FindControl looks for.
      Microsoft.Office.Core.CommandBarButton btn = (Microsoft.Office.Core.CommandBarButton)
            commandBar.Controls.Add(Type.Missing, Type.Missing, Type.Missing, Type.Missing, true);
      btn.Caption = caption;
      btn.Tag = caption;
      btn.Click += clickHandler;
      return btn;
    }

    /// <summary>
    /// Enables the two add buttons only when the first selected item is a mail whose Categories is
    /// exactly neither green nor blue; "Green Category, Other" therefore still counts as untagged.
    /// A non-mail or empty selection leaves the buttons as they were.
    /// </summary>
    void exp_SelectionChange()
    {
      try
      {
        if (exp.Selection.Count > 0)
        {
          if (exp.Selection[1] is Microsoft.Office.Interop.Outlook.MailItem)
          {
            Microsoft.Office.Interop.Outlook.MailItem objMail = (Microsoft.Office.Interop.Outlook.MailItem)exp.Selection[1];

            if ((objMail.Categories != "Green Category") && (objMail.Categories != "Blue Category"))
              ButtonsEnable(true);
            else
              ButtonsEnable(false);
          }
        }
      }
      catch (Exception ex)
      {
        objBAL.WriteToLog(DateTime.Now.ToString() + " : Exception on exp_SelectionChange Function : " + ex.Message.ToString());
      }
    }

    /// <summary>
    /// Only the candidate and employer-contact buttons are toggled; Unsubscribe and Configuration
    /// stay enabled. The lookup goes through the explorer that is active now, which may differ from
    /// exp.
    /// </summary>
    private void ButtonsEnable(bool enableStatus)
    {
      // Buttons are located by Tag on the "standard" command bar, so changing a tag breaks this
      // lookup silently (null is skipped).
      Microsoft.Office.Core.CommandBarButton btn = (Microsoft.Office.Core.CommandBarButton)
            app.ActiveExplorer().CommandBars["standard"].FindControl(Type.Missing, Type.Missing, "Add/Update Candidate", Type.Missing, Type.Missing);
      if (btn != null)
        btn.Enabled = enableStatus;

      btn = (Microsoft.Office.Core.CommandBarButton)
          app.ActiveExplorer().CommandBars["standard"].FindControl(Type.Missing, Type.Missing, "Add/Update Employer Contact", Type.Missing, Type.Missing);
      if (btn != null)
        btn.Enabled = enableStatus;
    }

    /// <summary>
    /// Resolves the entry ID to a MailItem; a non-mail item fails the cast and ends in the catch
    /// below. The contact search runs only when the candidate search returns 0 or less.
    /// </summary>
    public void app_NewMailEx(string EntryIDCollection)
    {
      // Each new mail restarts the timer's countdown, so queued mails are retried only after 10
      // ticks without new mail.
      timerValue = 0;

      string currDateTime = DateTime.Now.ToString();
      
      try
      {
        Microsoft.Office.Interop.Outlook.MailItem mail = (Microsoft.Office.Interop.Outlook.MailItem)app.Session.GetItemFromID(EntryIDCollection, null);
        string entryID = mail.EntryID;
        string subject = mail.Subject;
        
        // Exchange senders carry an internal address beginning with /O rather than an SMTP
        // address; the service is searched by SMTP address, so the Exchange user's primary SMTP
        // address is used instead.
        string senderEmail = string.Empty;
        
        //If mail is from Exchange server
        if (mail.SenderEmailAddress.StartsWith("/O"))
          senderEmail = app.Session.GetAddressEntryFromID(mail.Sender.ID).GetExchangeUser().PrimarySmtpAddress;
        else
          senderEmail = mail.SenderEmailAddress;

        // Stored as a culture-formatted string; the queue code later parses it back with
        // Convert.ToDateTime in the same culture.
        string dateTime = mail.ReceivedTime.ToString();

        objBAL.WriteToLog(currDateTime + " : New Mail Event Fired - " + subject + System.Environment.NewLine +
                          currDateTime + " : Calling searchCandidate web-service function, Email : " + senderEmail);
        
        int value = 0;
        
        object[] args = new object[] { senderEmail };
        // searchCandidate returns a record ID; any value above 0 means the sender is a known
        // candidate.
        value = Convert.ToInt32(callWebServiceFunction("searchCandidate", args));
        
        if (value > 0)
        {
          objBAL.WriteToLog(currDateTime + " : Record is available (Candidate) in database with ID : " + value);
          
          // Senders matched by any Outlook rule are queued with ServerStatus 0 and left for the
          // timer and Advanced Search path instead of being posted here.
          if (GetRules(senderEmail, mail.SenderName))
          {
            objBAL.WriteToLog(DateTime.Now.ToString() + " : Current Mail is under Rule");
            
            AddMailToList(entryID, senderEmail, subject, dateTime, 0, value, 0, 0);
          }
          else
          {
            //Flag on initial attempt
            gServerStatus = 0;
            // gServerStatus must be reset to 0 first, or ProcessMail would skip the mail.
            gType = 0;
            gId = value;
            
            ProcessMail(mail);

            objBAL.WriteToLog(DateTime.Now.ToString() + " : Going for Flag Update");
            // Green marks a candidate mail, blue a contact mail. A mail whose comment was not added
            // (gServerStatus still 0) stays untagged.
            if ((gServerStatus == 1) && (gType == 0))
              SetFlag(mail, "Green");
            else if (gServerStatus == 1)
              SetFlag(mail, "Blue");            
          }
        }
        else
        {
          objBAL.WriteToLog(currDateTime + " Candidate is not found" + System.Environment.NewLine + 
                            currDateTime + " : Calling searchContact web-service function, Email : " + senderEmail);

          // searchContact returns "contactID_companyID", for example "42_7" giving contact 42 and
          // company 7; both must be above 0. A reply without an underscore makes index 1 throw,
          // which is logged by the catch below.
          string recordList = callWebServiceFunction("searchContact", args).ToString();
          string[] recordListSplit = recordList.Split('_');
          int contactPersonID = Convert.ToInt32(recordListSplit[0]);
          int companyID = Convert.ToInt32(recordListSplit[1]);

          if ((contactPersonID > 0) && (companyID > 0))
          {
            objBAL.WriteToLog(currDateTime + " : Record is available (Contact) in database with ID : " + contactPersonID);

            if (GetRules(senderEmail, mail.SenderName))
            {
              objBAL.WriteToLog(DateTime.Now.ToString() + " : Current Mail is under Rule");

              AddMailToList(entryID, senderEmail, subject, dateTime, 1, contactPersonID, companyID, 0);
            }
            else
            {
              //Flag on initial attempt 
              gServerStatus = 0;
              // gType 1 makes ProcessMail send 3 instead of 6 as the last addComment argument.
              gType = 1;
              gId = contactPersonID;
              gCompId = companyID;

              ProcessMail(mail);

              objBAL.WriteToLog(DateTime.Now.ToString() + " : Going for Flag Update");
              // gType is still 1 here unless ProcessMail changed it, so a successful post gives
              // Blue.
              if ((gServerStatus == 1) && (gType == 0))                
                SetFlag(mail, "Green");
              else if (gServerStatus == 1)                
                SetFlag(mail, "Blue");              
            }                        
          }
          else
            objBAL.WriteToLog(currDateTime + " : Contact is not found");
        }

      }
      catch (Exception ex)
      {
        // On any failure the mail is left untagged and is not queued, so it is not retried.
        objBAL.WriteToLog(currDateTime + " : Exception on app_NewMailEx Function : " + ex.Message.ToString() + System.Environment.NewLine +
                          "Stack Trace : " + ex.StackTrace);
      }
    }

    private void bw_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
    {
      
    }

    private void bw_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
    {
      
    }

    /// <summary>
    /// Acts only when gServerStatus is 0. It strips the HTML body into the comment text and calls
    /// addComment with the user name, the MD5 hex of the password, the subject, the comment and
    /// gId. On true it marks the matching queue entry and sets gServerStatus to 1. Attachments are
    /// uploaded whatever addComment returned.
    /// </summary>
    private void ProcessMail(Microsoft.Office.Interop.Outlook.MailItem mailItem)
    {
      var dtStamp = DateTime.Now.ToString();

      if (gServerStatus == 0)
      {
        try
        {
          #region "Step-1"

          try
          {
            string sender = string.Empty;
            //If mail is from Exchange server
            if (mailItem.SenderEmailAddress.StartsWith("/O"))
              sender = app.Session.GetAddressEntryFromID(mailItem.Sender.ID).GetExchangeUser().PrimarySmtpAddress;
            else
              sender = mailItem.SenderEmailAddress;

            string subject = mailItem.Subject;
            string comments = string.Empty;
            string dateTime = mailItem.ReceivedTime.ToString();

            objBAL.WriteToLog(dtStamp + " : Processing Current Mail (Sender - " + sender + ", Subject - " + subject + ", DateReceived - " + dateTime + ")");

            // The HTML body, not the plain-text body, is the source of the posted comment.
            comments = objBAL.RemoveSpecialCharacters(mailItem.HTMLBody);
                        
            object[] args;

            // The two branches differ only in the trailing value passed to addComment and
            // SendAttachment: 6 for candidates and 3 for contacts.
            if (gType == 0)
            {
              args = new object[] { 
                                      objConfigParams[0].UserName, 
                                      GetMD5Hash(objConfigParams[0].Password), 
                                      subject, 
                                      comments, 
                                      gId, 
                                      6 
                                  };

              objBAL.WriteToLog(dtStamp + " : Calling addComment web-service function");
              bool value = Convert.ToBoolean(callWebServiceFunction("addComment", args));

              if (value)
              {
                // Mails handled directly in app_NewMailEx were never queued, so for them this
                // finds nothing and changes nothing.
                MarkMailProcessed(sender, mailItem.Subject, mailItem.ReceivedTime);

                objBAL.WriteToLog(dtStamp + " : addComment web-service function returns as " + value);

                gServerStatus = 1;
                firstTime = false;
              }

              #region "Attachments"
              // Each attachment is saved by GetDocumentFile; an empty returned name skips it. The
              // upload path is the local-app-data temp folder joined with that name.
              if (mailItem.Attachments != null)
              {
                objBAL.WriteToLog(dtStamp + " : Temp. saving attachments");
                string folderNamePath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData) + "\\AlsaLia\\Temp";
                
                foreach (Microsoft.Office.Interop.Outlook.Attachment olAttach in mailItem.Attachments)
                {
                  string fileName = objBAL.GetDocumentFile(olAttach);

                  if (!string.IsNullOrEmpty(fileName))
                  {
                    objBAL.WriteToLog(dtStamp + " : Uploading attachment with file name as " + fileName);
                    // Each upload passes the record ID as a string, 0, and the same type value as
                    // addComment.
                    objBAL.SendAttachment(objConfigParams[0].URL,
                                          objConfigParams[0].UserName,
                                          GetMD5Hash(objConfigParams[0].Password),
                                          gId.ToString(),
                                          0,
                                          6,
                                          folderNamePath + "\\" + fileName,
                                          fileName);

                    objBAL.WriteToLog(dtStamp + " : Successfully Uploaded attachment with file name as " + fileName);
                  }
                }
              }
              #endregion
            }
            else
            {
              args = new object[] { 
                                      objConfigParams[0].UserName, 
                                      GetMD5Hash(objConfigParams[0].Password), 
                                      subject, 
                                      comments, 
                                      gId, 
                                      3 
                                  };

              objBAL.WriteToLog(dtStamp + " : Calling addComment web-service function");
              bool value = Convert.ToBoolean(callWebServiceFunction("addComment", args));

              if (value)
              {
                MarkMailProcessed(sender, mailItem.Subject, mailItem.ReceivedTime);

                objBAL.WriteToLog(dtStamp + " : addComment web-service function returns as " + value);

                gServerStatus = 1;
                firstTime = false;
              }

              #region "Attachments"
              if (mailItem.Attachments != null)
              {
                objBAL.WriteToLog(dtStamp + " : Temp. saving attachments");
                string folderNamePath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData) + "\\AlsaLia\\Temp";

                foreach (Microsoft.Office.Interop.Outlook.Attachment olAttach in mailItem.Attachments)
                {
                  string fileName = objBAL.GetDocumentFile(olAttach);

                  if (!string.IsNullOrEmpty(fileName))
                  {
                    objBAL.WriteToLog(dtStamp + " : Uploading attachment with file name as " + fileName);
                    objBAL.SendAttachment(objConfigParams[0].URL,
                                          objConfigParams[0].UserName,
                                          GetMD5Hash(objConfigParams[0].Password),
                                          gId.ToString(),
                                          0,
                                          3,
                                          folderNamePath + "\\" + fileName,
                                          fileName);

                    objBAL.WriteToLog(dtStamp + " : Successfully Uploaded attachment with file name as " + fileName);
                  }
                }
              }
              #endregion
            }

          }
          catch (Exception ex)
          {
            // A failure anywhere in the step leaves gServerStatus at 0, even an attachment upload
            // after addComment succeeded, so the caller does not tag the mail.
            gServerStatus = 0;

            objBAL.WriteToLog(dtStamp + " : Exception on getSenderStatus Function : " + ex.Message.ToString() + System.Environment.NewLine +
                              "Stack Trace : " + ex.StackTrace);
          }
          #endregion
        }
        finally
        {
          
        }
      }
    }

    /// <summary>
    /// Checks whether the mail already exist in the list or not
    /// </summary>
    /// <param name="senderEmail"></param>
    /// <param name="subject"></param>
    /// <param name="datetime"></param>
    /// <returns></returns>
    private bool MailExistInList(string senderEmail, string subject, DateTime datetime)
    {
      bool bStatus = false;

      try
      {
        // Received times match within one minute either side: a mail received 10:00:30 matches
        // queue entries from 09:59:30 up to 10:01:30.
        // Stored times are strings, so an unparsable one throws and the method returns false.
        var lstMailNew = lstMail.Where(items => items.Sender == senderEmail &&
                                         items.Subject == subject &&
                                         (Convert.ToDateTime(items.ReceivedTime) >= datetime.AddMinutes(-1) &&
                                         Convert.ToDateTime(items.ReceivedTime) <= datetime.AddMinutes(1)));

        // Any matching entry counts, whether its ServerStatus is 0 or 1.
        if (lstMailNew.Count() > 0)
          bStatus = true;
      }
      catch
      {

      }

      return bStatus;
    }

    /// <summary>
    /// Appends mail to the list
    /// </summary>
    /// <param name="entryID"></param>
    /// <param name="senderEmail"></param>
    /// <param name="subject"></param>
    /// <param name="datetime"></param>
    /// <param name="type"></param>
    /// <param name="id"></param>
    /// <param name="compID"></param>
    /// <param name="serverStatus"></param>
    private void AddMailToList(string entryID, string senderEmail, string subject, string datetime,
      int type, int id, int compID, int serverStatus)
    {
      // Entries are appended without a duplicate check; every call shown passes serverStatus 0.
      lstMail.Add(new clsMail
      {
        EntryID = entryID,
        Sender = senderEmail,
        Subject = subject,
        ReceivedTime = datetime,
        Type = type,
        ID = id,
        CompID = compID,
        ServerStatus = serverStatus
      });
    }

    /// <summary>
    /// Builds the proxy on first use, then looks up the named method by reflection and invokes it,
    /// returning its boxed result for the caller to convert. An unknown method name gives a null
    /// MethodInfo and the Invoke call throws.
    /// </summary>
    public object callWebServiceFunction(string methodName, object[] args)
    {
      // A process-wide setting: POST bodies are sent without waiting for an HTTP 100-Continue
      // reply.
      System.Net.ServicePointManager.Expect100Continue = false;

      System.Reflection.MethodInfo method;

      if (this.wsvcClass != null)
      {
        method = wsvcClass.GetType().GetMethod(methodName);
        return method.Invoke(wsvcClass, args);
      }
      else
      {
        // If CallWebService generated no code, wsvcClass stays null and the GetType call on the
        // next line throws.
        CallWebService(objConfigParams[0].URL + "\\ws\\server.php", "hellowsdl");

        method = wsvcClass.GetType().GetMethod(methodName);
        return method.Invoke(wsvcClass, args);
      }
    }

    /// <summary>
    /// Function to consume the Webservice on the fly
    /// </summary>
    /// <param name="webServiceAsmxUrl"></param>
    /// <param name="serviceName"></param>
    [System.Security.Permissions.SecurityPermissionAttribute(System.Security.Permissions.SecurityAction.Demand, Unrestricted = true)]
    private void CallWebService(string webServiceAsmxUrl, string serviceName)
    {
      // Downloads the service's WSDL, imports it into a CodeDOM tree as a SOAP 1.1 client,
      // compiles it with five framework references and instantiates the generated
      // SoapHttpClientProtocol subclass into wsvcClass.
      System.Net.WebClient client = new System.Net.WebClient();
      
      // Connect To the web service
      System.IO.Stream stream = client.OpenRead(webServiceAsmxUrl + "?wsdl");
      
      // Now read the WSDL file describing a service.
      System.Web.Services.Description.ServiceDescription description = System.Web.Services.Description.ServiceDescription.Read(stream);
      // The description is fully read by now, so the stream and client can be released before the
      // import.
      stream.Close();
      client.Dispose();

      ///// LOAD THE DOM /////////
      
      // Initialize a service description importer.
      System.Web.Services.Description.ServiceDescriptionImporter importer = new System.Web.Services.Description.ServiceDescriptionImporter();
      importer.ProtocolName = "Soap"; // Use SOAP 1.1.
      importer.AddServiceDescription(description, null, null);
      
      // Generate a proxy client.
      importer.Style = System.Web.Services.Description.ServiceDescriptionImportStyle.Client;
      
      // Generate properties to represent primitive values.
      importer.CodeGenerationOptions = System.Xml.Serialization.CodeGenerationOptions.GenerateProperties;
      
      // Initialize a Code-DOM tree into which we will import the service.
      System.CodeDom.CodeNamespace nmspace = new System.CodeDom.CodeNamespace();
      // The compile unit holds the single namespace that the importer fills with the proxy
      // classes.
      System.CodeDom.CodeCompileUnit unit = new System.CodeDom.CodeCompileUnit();
      unit.Namespaces.Add(nmspace);
      
      // Import the service into the Code-DOM tree. This creates proxy code
      // that uses the service.
      System.Web.Services.Description.ServiceDescriptionImportWarnings warning = importer.Import(nmspace, unit);
      
      // The proxy is only compiled and wsvcClass only assigned when the import generated code;
      // other warnings, such as ignored optional extensions, still give a usable proxy.
      if ((warning & System.Web.Services.Description.ServiceDescriptionImportWarnings.NoCodeGenerated) == 0)
      {
        // Generate the proxy code in C#.
        System.CodeDom.Compiler.CodeDomProvider provider1 = System.CodeDom.Compiler.CodeDomProvider.CreateProvider("CSharp");
        
        // Compile the assembly proxy with the appropriate references
        string[] assemblyReferences = new string[5] { "System.dll", "System.Web.Services.dll", "System.Web.dll", "System.Xml.dll", "System.Data.dll" };
        
        System.CodeDom.Compiler.CompilerParameters parms = new System.CodeDom.Compiler.CompilerParameters(assemblyReferences);
        
        System.CodeDom.Compiler.CompilerResults results = provider1.CompileAssemblyFromDom(parms, unit);
        
        // Check For Errors
        if (results.Errors.Count > 0)
        {
          // Compiler errors go only to the debug output; the thrown exception is what callers'
          // catch blocks log.
          foreach (System.CodeDom.Compiler.CompilerError oops in results.Errors)
          {
            System.Diagnostics.Debug.WriteLine("========Compiler error============");
            System.Diagnostics.Debug.WriteLine(oops.ErrorText);
          }
          
          throw new System.Exception("Compile Error Occured calling webservice. Check Debug ouput window.");
        }
        
        System.Type proxyType = null;
        // If several generated types derive from SoapHttpClientProtocol, the last one wins; if
        // none does, proxyType stays null and the CreateInstance line throws.
        System.Type[] compiledTypes = results.CompiledAssembly.GetTypes();
        
        foreach (System.Type compiledType in compiledTypes)
        {
          if (compiledType.BaseType == typeof(System.Web.Services.Protocols.SoapHttpClientProtocol))
          {
            System.Console.WriteLine(compiledType.ToString());
            proxyType = compiledType;
          }
        }
        
        // The proxy's Url defaults to the address written in the WSDL's service element, not to
        // the configured URL.
        wsvcClass = results.CompiledAssembly.CreateInstance(proxyType.ToString());
      }
    }

    /// <summary>
    /// Hashes the UTF-8 bytes of the input and renders the 16-byte digest as 32 lowercase hex
    /// characters; for example, "abc" gives 900150983cd24fb0d6963f7d28e17f72. A null input makes
    /// GetBytes throw.
    /// </summary>
    public string GetMD5Hash(string input)
    {
      System.Security.Cryptography.MD5CryptoServiceProvider md5Hasher = new System.Security.Cryptography.MD5CryptoServiceProvider();
      byte[] data = System.Text.Encoding.UTF8.GetBytes(input);
      data = md5Hasher.ComputeHash(data);
      System.Text.StringBuilder sBuilder = new System.Text.StringBuilder();
      foreach (byte b in data)
      {
        sBuilder.Append(b.ToString("x2").ToLower());
      }

      return sBuilder.ToString();
    }

    /// <summary>
    /// Each click opens a new modeless form, so several can be open at once.
    /// </summary>
    public void DisplayCandidateForm()
    {
      frmCandidate f1 = new frmCandidate();
      f1.Show();
    }

    public void DisplayEmployerForm()
    {
      frmEmployer f1 = new frmEmployer();
      f1.Show();
    }
    #endregion
    #region "Button Events"
    public void candidateButton_Click(Microsoft.Office.Core.CommandBarButton ctrl, ref bool cancel)
    {
      DisplayCandidateForm();
    }

    public void employerContactButton_Click(Microsoft.Office.Core.CommandBarButton ctrl, ref bool cancel)
    {      
      DisplayEmployerForm();
    }

    /// <summary>
    /// Sends the user name, the password hash and the first selected mail's sender SMTP address to
    /// the unsubscribe operation, and shows whatever string it returns. A non-mail or empty
    /// selection does nothing.
    /// </summary>
    public void unsubscribeButton_Click(Microsoft.Office.Core.CommandBarButton ctrl, ref bool cancel)
    {
      // Re-read on every click so credentials saved from the configuration form take effect
      // without a restart.
      objConfigParams = GetConfigParms();

      Microsoft.Office.Interop.Outlook.Explorer explorer = app.ActiveExplorer();

      if (explorer.Selection.Count > 0)
      {
        if (explorer.Selection[1] is Microsoft.Office.Interop.Outlook.MailItem)
        {
          Microsoft.Office.Interop.Outlook.MailItem mItem = (Microsoft.Office.Interop.Outlook.MailItem)explorer.Selection[1];

          //Check whether mail is from Exchange server
          string senderMailID = string.Empty;
          if (mItem.SenderEmailAddress.StartsWith("/O"))
            senderMailID = app.Session.GetAddressEntryFromID(mItem.Sender.ID).GetExchangeUser().PrimarySmtpAddress;
          else
            senderMailID = mItem.SenderEmailAddress;

          string message = string.Empty;
          
          object[] args = new object[] { objConfigParams[0].UserName, GetMD5Hash(objConfigParams[0].Password), senderMailID };
          
          message = callWebServiceFunction("unsubscribe", args).ToString();

          MessageBox.Show(message);
        }
      }
    }
        
    public void configrationsButton_Click(Microsoft.Office.Core.CommandBarButton ctrl, ref bool cancel)
    {
      frmConfigrations f1 = new frmConfigrations();
      f1.Show();
    }
    #endregion

    #region "General"
    /// <summary>
    /// Setting the flag
    /// </summary>
    /// <param name="mItem"></param>
    /// <param name="flagStatus"></param>
    public void SetFlag(Microsoft.Office.Interop.Outlook.MailItem mItem, string flagStatus)
    {
      try
      {
        if (flagStatus == "Green")
          mItem.Categories = "Green Category";
        else if (flagStatus == "Blue")
          mItem.Categories = "Blue Category";
        else if (flagStatus == "Black") //Not in use
          mItem.Categories = "Black Category";
        else //Not in use
          mItem.Categories = "Red Category";

        mItem.FlagStatus = Microsoft.Office.Interop.Outlook.OlFlagStatus.olFlagComplete;
        // Without Save the category and flag changes would not be persisted to the store.
        mItem.Save();

        objBAL.WriteToLog(DateTime.Now.ToString() + " : Flag successfully updated");
      }
      catch (Exception ex)
      {
        objBAL.WriteToLog(DateTime.Now.ToString() + " : Exception on SetFlag Function : " + ex.Message.ToString() + System.Environment.NewLine +
                          "Stack Trace : " + ex.StackTrace);
      }
    }
    /// <summary>
    /// To get the configuration parameters
    /// </summary>
    /// <returns></returns>
    public System.Collections.Generic.List<ConfigParams> GetConfigParms()
    {
      // Reads only the first line of the file as "URL,user,encryptedPassword"; for example,
      // "u,n,p" gives URL u, user n and Password Decrypt(p). A field containing a comma shifts the
      // split. A missing file returns an empty list.
      System.Collections.Generic.List<ConfigParams> configParams = new System.Collections.Generic.List<ConfigParams>();
      
      string appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\ThreeHats\Credentials.txt";

      if (System.IO.File.Exists(appDataPath) == true)
      {
        System.IO.StreamReader streamReader = System.IO.File.OpenText(appDataPath);

        string fileContents = streamReader.ReadLine();
        streamReader.Close();

        string[] sSplit = fileContents.Split(',');

        ConfigParams cp = new ConfigParams();
        cp.URL = sSplit[0];
        cp.UserName = sSplit[1];
        cp.Password = objBAL.Decrypt(sSplit[2], true);

        configParams.Add(cp);
      }

      return configParams;
    }
    #endregion
    #endregion

    #region "New _MailEvent"
    /// <summary>
    /// Uses Advanced Search for tracking
    /// </summary>
    /// <param name="entryID"></param>
    /// <param name="sender"></param>
    /// <param name="subject"></param>
    /// <param name="receivedTime"></param>
    private void UseAdvancedSearch(string entryID, string sender, string subject, DateTime receivedTime)
    {
      // Builds a DASL filter on received date, subject and sender, with single quotes doubled, and
      // starts one asynchronous search per top-level folder including subfolders; results arrive
      // in Application_AdvancedSearchComplete. The date window runs from the day before the
      // received date to two days after, as short date strings.
      bool status = false;

      string strFilter = "(urn:schemas:httpmail:datereceived >= '" + receivedTime.AddDays(-1).ToShortDateString() +
                         "' And urn:schemas:httpmail:datereceived <= '" + receivedTime.AddDays(2).ToShortDateString() +
                         "' And urn:schemas:httpmail:subject Like '" + (subject ?? string.Empty).Replace("'", "''") +
                         "' And urn:schemas:httpmail:fromemail Like '" + (sender ?? string.Empty).Replace("'", "''") +
                         "' And urn:schemas:httpmail:textdescription <> '')";

      // Session.Folders yields one root folder per open store, and its path is quoted as the
      // search scope.
      foreach (Microsoft.Office.Interop.Outlook.MAPIFolder folder in app.Session.Folders)
      {
        try
        {
          string folderPath = "'" + folder.FolderPath + "'";
          app.AdvancedSearch(folderPath, strFilter, true, null);
        }
        catch (Exception)
        {
          // Any folder whose search cannot start switches on the direct fallback below, even if
          // other searches did start.
          status = true;
        }        
      }

      //Last resort
      if (status)
      {
        // The fallback reopens the mail by entry ID and posts it only if it is not in Sent Items
        // or Junk E-mail, has no categories and gServerStatus is still 0.
        Microsoft.Office.Interop.Outlook.MailItem mail = (Microsoft.Office.Interop.Outlook.MailItem)app.Session.GetItemFromID(entryID, null);
        if ((mail.Body != null) && (((Microsoft.Office.Interop.Outlook.MAPIFolder)mail.Parent).Name != "Sent Items") &&
            (((Microsoft.Office.Interop.Outlook.MAPIFolder)mail.Parent).Name != "Junk E-mail") &&
            ((mail.Categories == null) && (gServerStatus == 0)))
        {
          objBAL.WriteToLog(DateTime.Now.ToString() + " : Processing Mail as Exception one under UseAdvancedSearch");

          ProcessMail(mail);

          objBAL.WriteToLog(DateTime.Now.ToString() + " : Going for Flag Update");
          if ((gServerStatus == 1) && (gType == 0))
            SetFlag(mail, "Green");
          else if (gServerStatus == 1)
            SetFlag(mail, "Blue");
        }
      }
    }

    /// <summary>
    /// Called once per completed search, so once per root folder. Only results whose received time,
    /// compared as strings to the second, equals gReceivedTime are considered, along with the
    /// Sent/Junk, no-category and gServerStatus 0 checks. After one result is posted, gServerStatus
    /// is 1 and every later result is skipped.
    /// </summary>
    private void Application_AdvancedSearchComplete(Microsoft.Office.Interop.Outlook.Search searchObject)
    {
      // Each result is cast to MailItem by the foreach, so a non-mail result throws inside this
      // handler.
      foreach (Microsoft.Office.Interop.Outlook.MailItem mail in searchObject.Results)
      {
        //Checked for below for if, is last entered one
        if((mail.Body != null) && (((Microsoft.Office.Interop.Outlook.MAPIFolder)mail.Parent).Name != "Sent Items") &&
           (((Microsoft.Office.Interop.Outlook.MAPIFolder)mail.Parent).Name != "Junk E-mail") &&
           ((mail.Categories == null) && ((gServerStatus == 0) && (gReceivedTime.ToString() == mail.ReceivedTime.ToString()))))
        {
          objBAL.WriteToLog(DateTime.Now.ToString() + " : Checking Rule");
          
          string senderMailID = string.Empty;
          //If mail is from Exchange server
          if (mail.SenderEmailAddress.StartsWith("/O"))
            senderMailID = app.Session.GetAddressEntryFromID(mail.Sender.ID).GetExchangeUser().PrimarySmtpAddress;
          else
            senderMailID = mail.SenderEmailAddress;

          // For a rule-matched sender, a copy still in Inbox is skipped and only a copy in another
          // folder is posted; other senders are posted from any folder.
          if (GetRules(senderMailID, mail.SenderName))
          {
            objBAL.WriteToLog(DateTime.Now.ToString() + " : Current Mail is under Rule");
                                                
            if (((Microsoft.Office.Interop.Outlook.MAPIFolder)mail.Parent).Name == "Inbox")
            {
              objBAL.WriteToLog(DateTime.Now.ToString() + " : Current Folder is Inbox, so skipped");
              continue;
            }
            else
            {
              objBAL.WriteToLog(DateTime.Now.ToString() + " : Current Folder is not Inbox, so processing...");
            }
          }
          else
          {
            objBAL.WriteToLog(DateTime.Now.ToString() + " : Current Mail is not under Rule");
          }

          ProcessMail(mail);

          objBAL.WriteToLog(DateTime.Now.ToString() + " : Going for Flag Update");
          if ((gServerStatus == 1) && (gType == 0))
            SetFlag(mail, "Green");
          else if (gServerStatus == 1)
            SetFlag(mail, "Blue");
        }
      }
    }

    /// <summary>
    /// Checks whether the current sender is under rule or not
    /// </summary>
    /// <param name="email"></param>
    /// <returns></returns>
    private bool GetRules(string email, string name)
    {
      // Returns true at the first store whose rules match; a store whose rules cannot be read is
      // skipped rather than failing the check.
      bool status = false;

      //Returns rule in all the opened folders
      foreach (Microsoft.Office.Interop.Outlook.Store s in app.Session.Stores)
      {
        try
        {
          if (RulesMatch(s.GetRules(), email, name))
          {
            status = true;
            break;
          }
        }
        catch { }
      }

      return status;
    }

    /// <summary>
    /// Compares only the first recipient of each rule's From condition, by exact case-sensitive
    /// equality, with either the SMTP address or the display name. Rules with no From recipients
    /// are skipped.
    /// </summary>
    private bool RulesMatch(Microsoft.Office.Interop.Outlook.Rules rules, string email, string name)
    {
      bool status = false;

      foreach (Microsoft.Office.Interop.Outlook.Rule rule in rules)
      {
        if (rule.Conditions.From.Recipients.Count > 0)
        {
          if ((rule.Conditions.From.Recipients[1].Name == email) ||
              (rule.Conditions.From.Recipients[1].Name == name))
          {
            status = true;
            break;
          }
        }
      }

      return status;
    }

    /// <summary>
    /// With a 999 ms interval, 10 ticks is about 10 seconds between queue passes.
    /// </summary>
    private void timer1_Tick(object sender, EventArgs e)
    {
      timerValue += 1;

      //For 10 seconds
      if (timerValue < 10)
        return;

      timerValue = 0;

      // Each pass handles only the first pending entry because of the break below; an entry keeps
      // being retried every pass until MarkMailProcessed sets it to 1. If an entry throws, it is
      // logged and the loop goes on to the next pending one.
      var lstMailNew = lstMail.Where(items => items.ServerStatus == 0);

      foreach (clsMail mail in lstMailNew)
      {
        try
        {
          gEntryID = mail.EntryID;
          gSenderEmail = mail.Sender;
          gSubject = mail.Subject;
          // Parsed with the current culture, matching how app_NewMailEx formatted it.
          gReceivedTime = Convert.ToDateTime(mail.ReceivedTime);
          gType = mail.Type;
          gId = mail.ID;
          gCompId = mail.CompID;
          gServerStatus = mail.ServerStatus;

          UseAdvancedSearch(gEntryID, gSenderEmail, gSubject, gReceivedTime);
          break;
        }
        catch (Exception ex)
        {
          objBAL.WriteToLog(DateTime.Now.ToString() + " : Exception on Timer1 Function : " + ex.Message.ToString() + System.Environment.NewLine +
                            "Stack Trace : " + ex.StackTrace);
        }
      }
    }

    /// <summary>
    /// Marks the mail as serverstatus 1 in the list
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="subject"></param>
    /// <param name="receivedTime"></param>
    private void MarkMailProcessed(string sender, string subject, DateTime receivedTime)
    {
      // Sets the first pending entry with the same sender and subject and a received time within
      // one minute either side to 1, so the timer stops retrying it. Parse failures are swallowed
      // and nothing is marked.
      try
      {
        var lstMailNew = lstMail.Where(items => items.Sender == sender &&
                                                items.Subject == subject &&
                                                (Convert.ToDateTime(items.ReceivedTime) >= receivedTime.AddMinutes(-1) &&
                                                Convert.ToDateTime(items.ReceivedTime) <= receivedTime.AddMinutes(1)) &&
                                                items.ServerStatus == 0).ToList();

        if (lstMailNew.Count() > 0)
        {
          lstMailNew[0].ServerStatus = 1;
        }
      }
      catch
      {

      }
    }

    /// <summary>
    /// Deletes the mail from the list, if it is successfully processed
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="subject"></param>
    /// <param name="receivedTime"></param>
    private void DeleteMailFromList(string sender, string subject, DateTime receivedTime)
    {
      try
      {
        // Unlike MarkMailProcessed, this removes the first match whatever its status.
        var lstMailNew = lstMail.Where(items => items.Sender == sender &&
                                                items.Subject == subject &&
                                                (Convert.ToDateTime(items.ReceivedTime) >= receivedTime.AddMinutes(-1) &&
                                                Convert.ToDateTime(items.ReceivedTime) <= receivedTime.AddMinutes(1))).ToList();

        if (lstMailNew.Count() > 0)
        {
          lstMail.Remove(lstMailNew[0]);

          // lstMailNew still holds the removed entry, so its subject can be logged after removal.
          objBAL.WriteToLog(DateTime.Now.ToString() + " : Deleted the processed mail : Subject (" + lstMailNew[0].Subject + ")");
          objBAL.WriteToLog(DateTime.Now.ToString() + " : Flag Update Successfully Done");
        }
      }
      catch
      {

      }
    }
    #endregion
  }
}
#pragma warning restore 1591
