/*
 * Moves contact records between Contact objects and the XML that is read and written through a
 * SYSPROInstance's business object calls. Reads first load a response into the shared BOXmlOut
 * field and then parse it. GetContacts takes a full CMSQRO listing when the instance has no
 * organization list; when it has one, it runs a CMSQDL query and merges the returned rows per
 * contact id. AddNewContact and UpdateSYSPROContact build a CMSTCO post from a contact's fields
 * and its fixed address, email, phone and URL lists. Organization names become Account, Customer
 * and Supplier key fragments through COMFND lookups, cached in three name-keyed dictionaries.
 */
namespace DrameVia 
{
using System;
using System.Text;
using System.Xml;
using System.Windows.Forms;
using System.Collections.Generic;
using Microsoft.Win32;

public class SYSPROContacts
    {
        /// <summary>
        /// Supplies every business object call, the CompanyId stamped on parsed contacts and the
        /// OrganizationList that picks the fetch path in GetContacts. The parameterless constructor
        /// leaves it null, so any method that reaches a business object or CompanyId needs the
        /// instance constructor.
        /// </summary>
        private SYSPROInstance MainSYSPROInstance;
        /// <summary>
        /// Holds the most recently loaded response and is replaced by every query or post in this
        /// class. GetContactsInternal and GetContactsInternalOrgList parse whatever it holds at
        /// that moment. No other call that reloads it, such as GetAccountKey, may run between the
        /// fetch and the parse.
        /// </summary>
        private XmlDocument BOXmlOut;

        /// <summary>
        /// The three lookups map an organization name to an XML fragment of its keys, for example
        /// "Acme" to "&lt;Account&gt;A1&lt;/Account&gt;". A name that matched several rows maps to
        /// several concatenated elements, and a name with no match maps to an empty string. They
        /// are filled by GetOrganizationList and by CreateContactFromCMSQRONode, and read back when
        /// GetOrganizationList assembles its result.
        /// </summary>
        private Dictionary<string, string> AccountLookup;
        private Dictionary<string, string> SupplierLookup;
        private Dictionary<string, string> CustomerLookup;

        /// <summary>
        /// Starts with empty lookups and no instance, so only work that needs neither, such as the
        /// GetOrganizationList shortcuts for an empty list or a prebuilt fragment, can run on an
        /// object built this way.
        /// </summary>
        public SYSPROContacts()
        {
                AccountLookup = new Dictionary<string, string>();
                SupplierLookup = new Dictionary<string, string>();
                CustomerLookup = new Dictionary<string, string>();
        }
        /// <summary>
        /// Takes the lookups from the instance's properties instead of creating new ones, so cached
        /// organization keys carry over from what the instance already holds.
        /// </summary>
        public SYSPROContacts(SYSPROInstance MainSYSPROInstance)
        {
            this.MainSYSPROInstance = MainSYSPROInstance;
            AccountLookup = MainSYSPROInstance.AccountLookup;
            SupplierLookup = MainSYSPROInstance.SupplierLookup;
            CustomerLookup = MainSYSPROInstance.CustomerLookup;
        }

        /// <summary>
        /// Picks the fetch path from the instance. With no organization list, it fetches every
        /// contact through CMSQRO and then parses the result. Otherwise it hands the list to
        /// GetContactsOL. In both paths the fetch must run before the parse, because the parse
        /// reads BOXmlOut.
        /// </summary>
        public List<Contact> GetContacts()
        {
            try
            {
                Helper.LogDetails.LogMessage("SYSPROContacts.GetContacts - Method Started");

                // An empty or null OrganizationList means "all contacts". Any other value is
                // treated as an organization filter.
                if (string.IsNullOrEmpty(MainSYSPROInstance.OrganizationList))
                {
                    CallGetContactsFromSYSPRO();
                    return GetContactsInternal();
                }
                else
                    return GetContactsOL(MainSYSPROInstance.OrganizationList);
            }
            catch (Exception ex)
            { 
                throw ex; 
            }
        }

        /// <summary>
        /// Sends the organization list as the key of a CMSQDL query. It then folds the returned
        /// rows into one Contact per contact id through GetContactsInternalOrgList.
        /// </summary>
        private List<Contact> GetContactsOL(string OrganizationList)
        {
            try
            {
                Helper.LogDetails.LogMessage("SYSPROContacts.GetContactsOL - Method Started");

                CallGetContactsFromSYSPRO(OrganizationList);

                Helper.LogDetails.LogMessage("SYSPROContacts.GetContactsOL - Method Complete");

                return GetContactsInternalOrgList();
            }
            catch (Exception ex)
            {
                throw ex; 
            }
        }

        /// <summary>
        /// Posts a new contact and returns the ContactId from the response. If the response has
        /// both a ContactId and an ErrorDescription, the id is returned and the description goes to
        /// ErrorAddingContact. An ErrorDescription without an id becomes an exception. If neither
        /// node is present, an empty string is returned. Every exception is logged and rethrown
        /// with the contact's FullName in its message.
        /// </summary>
        public string AddNewContact(Contact ContactToAdd, string OrganizationList, out string ErrorAddingContact)
        {
            try
            {
                // An out parameter must be assigned before the method returns normally, so it
                // starts empty and is only overwritten when the response carries an
                // ErrorDescription next to a ContactId.
                ErrorAddingContact = string.Empty;
                Helper.LogDetails.LogMessage(String.Format("SYSPROContacts.AddNewContact - Method Started, Contact FullName: \"{0}\"", ContactToAdd.FullName));

                StringBuilder sbBOXmlIn = new StringBuilder();

                #region bouild xml 
                sbBOXmlIn.Append("<PostContact>");
                sbBOXmlIn.Append("<Item>");
                // Free-text values go inside CDATA, so characters such as & or < in a name, for
                // example "Smith & Co", reach the business object as text instead of being parsed
                // as markup.
                sbBOXmlIn.Append("<FullName>" + WrapinCData(ContactToAdd.FullName) + "</FullName>");
                sbBOXmlIn.Append("<Title>" + WrapinCData(ContactToAdd.Title) + "</Title>");
                sbBOXmlIn.Append("<FirstName>" + WrapinCData(ContactToAdd.FirstName) + "</FirstName>");
                sbBOXmlIn.Append("<LastName>" + WrapinCData(ContactToAdd.LastName) + "</LastName>");
                sbBOXmlIn.Append("<Suffix>" + WrapinCData(ContactToAdd.Suffix) + "</Suffix>");
                sbBOXmlIn.Append("<Title>" + WrapinCData(ContactToAdd.Title) + "</Title>");
                sbBOXmlIn.Append("<MiddleName>" + WrapinCData(ContactToAdd.MiddleName) + "</MiddleName>");
                sbBOXmlIn.Append("<GovernmentId>" + WrapinCData(ContactToAdd.GovernmentId) + "</GovernmentId>");
                sbBOXmlIn.Append("<PreferredName>" + WrapinCData(ContactToAdd.PreferredName) + "</PreferredName>");
                // Gender is written without a CDATA wrapper. The readers in this class substitute
                // U for an empty gender, so contacts read back from the business object carry a
                // single-letter value here.
                sbBOXmlIn.Append("<Gender>" + ContactToAdd.Gender + "</Gender>");
                // An empty DateOfBirth is left out entirely rather than sent as an empty element.
                // CreateContactFromCMSQDLNode turns a 0000-00-00 date into an empty string, so
                // such a date is not posted back.
                if (!string.IsNullOrEmpty(ContactToAdd.DateOfBirth))
                    sbBOXmlIn.Append("<DateOfBirth>" + WrapinCData(ContactToAdd.DateOfBirth) + "</DateOfBirth>");
                sbBOXmlIn.Append("<Language>" + WrapinCData(ContactToAdd.PreferredLanguage) + "</Language>");
                sbBOXmlIn.Append("<JobTitle>" + WrapinCData(ContactToAdd.JobTitle) + "</JobTitle>");
                sbBOXmlIn.Append("<Department>" + WrapinCData(ContactToAdd.Department) + "</Department>");
                sbBOXmlIn.Append("<Office>" + WrapinCData(ContactToAdd.Office) + "</Office>");
                sbBOXmlIn.Append("<ManagerName>" + WrapinCData(ContactToAdd.ManagerName) + "</ManagerName>");
                sbBOXmlIn.Append("<AssistantName>" + WrapinCData(ContactToAdd.AssistantName) + "</AssistantName>");
                sbBOXmlIn.Append("<PartnerName>" + WrapinCData(ContactToAdd.PartnerName) + "</PartnerName>");
                
                // ContactImagePath is likewise only sent when the contact has one.
                if (!string.IsNullOrEmpty(ContactToAdd.ContactImagePath))
                    sbBOXmlIn.Append("<ContactImagePath>" + WrapinCData(ContactToAdd.ContactImagePath) + "</ContactImagePath>");
                // OrganizationList is appended verbatim as markup. It is meant to be the
                // Accounts/Customers/Suppliers fragment that GetOrganizationList returns, and an
                // empty string adds nothing to the item.
                sbBOXmlIn.Append(OrganizationList);

                // The four list helpers emit every fixed entry type even when the contact's fields
                // are empty, so the item always carries three addresses, one email, six phones and
                // one URL.
                sbBOXmlIn.Append("<AddressList>");
                sbBOXmlIn.Append(BuildAddresList(ref ContactToAdd));
                sbBOXmlIn.Append("</AddressList>");

                sbBOXmlIn.Append("<EmailList>");
                sbBOXmlIn.Append(BuildEmailList(ref ContactToAdd));
                sbBOXmlIn.Append("</EmailList>");

                sbBOXmlIn.Append("<PhoneList>");
                sbBOXmlIn.Append(BuildPhoneList(ref ContactToAdd));
                sbBOXmlIn.Append("</PhoneList>");

                sbBOXmlIn.Append("<UrlList>");
                sbBOXmlIn.Append(BuildUrlList(ref ContactToAdd));
                sbBOXmlIn.Append("</UrlList>");

                sbBOXmlIn.Append("</Item>");
                sbBOXmlIn.Append("</PostContact>");
                #endregion

                // This parameter document marks the post as an add, with ActionType A,
                // ContactIdType {generate} and AlwaysApplyAll Y. The update call sends ActionType
                // C and AlwaysApplyAll N instead.
                string sBOXmlIn = "<PostContact><Parameters><ActionType>A</ActionType><ContactIdType>{generate}</ContactIdType><AlwaysApplyAll>Y</AlwaysApplyAll></Parameters></PostContact>";

                BOXmlOut = new XmlDocument();
                // The item XML and the parameter XML travel as separate arguments. The response is
                // parsed immediately, so a reply that is not well-formed XML throws here and ends
                // up in the catch below.
                BOXmlOut.LoadXml(MainSYSPROInstance.CallBusinessObjectPost("CMSTCO", sbBOXmlIn.ToString(), sBOXmlIn, false));

                string sXmlParse = string.Empty;
                // "//ContactId" matches the first ContactId anywhere in the response. For example,
                // a reply holding ContactId X and ErrorDescription "warning" returns X and sets
                // the out value to "warning". A reply with only ErrorDescription "bad data"
                // throws, and the catch reports it as: Error adding SYSPRO contact with FullName
                // "Jane": bad data.
                if (BOXmlOut.SelectSingleNode("//ContactId") != null)
                {
                    sXmlParse = BOXmlOut.SelectSingleNode("//ContactId").InnerText;
                    if (BOXmlOut.SelectSingleNode("//ErrorDescription") != null)
                        ErrorAddingContact = BOXmlOut.SelectSingleNode("//ErrorDescription").InnerText.Trim();
                }
                else if(BOXmlOut.SelectSingleNode("//ErrorDescription") != null)
                    throw new Exception(BOXmlOut.SelectSingleNode("//ErrorDescription").InnerText.Trim());
                Helper.LogDetails.LogMessage(String.Format("SYSPROContacts.AddNewContact - Method Complete, ContactId: \"{0}\"", sXmlParse));
                // The counter is incremented on every path that reaches here, which includes the
                // case where the response had neither a ContactId nor an ErrorDescription and an
                // empty id is returned.
                Helper.ContactsAddedToCMS ++;
                return sXmlParse;
            }
            catch (Exception ex)
            {
                Helper.LogDetails.LogMessage(String.Format("SYSPROContacts.AddNewContact - Error: {0}", ex.Message));
                // The rethrown exception carries only the message, prefixed with the FullName, so
                // callers see one uniform error text for any failure during building, posting or
                // parsing.
                throw new Exception(String.Format("Error adding SYSPRO contact with FullName \"{0}\": {1}", ContactToAdd.FullName, ex.Message));
            }
        }

        /// <summary>
        /// Posts a change to an existing contact and returns the ContactId echoed in the response.
        /// The item has the same fields and lists as an add, but it carries ContactId and no
        /// organization fragment. If the response has no ContactId node, reading InnerText on null
        /// throws a NullReferenceException, which is rewrapped with the FullName like any other
        /// failure. ErrorDescription is not inspected on this path.
        /// </summary>
        public string UpdateSYSPROContact(Contact ContactToAdd)
        {
            string ExistingContactId;
            try
            {
                Helper.LogDetails.LogMessage(String.Format("SYSPROContacts.UpdateSYSPROContact - Method Started, Contact FullName: \"{0}\"", ContactToAdd.FullName));
              
                StringBuilder sbBOXmlIn = new StringBuilder();
                #region build xml 
                sbBOXmlIn.Append("<PostContact>");
                sbBOXmlIn.Append("<Item>");
                sbBOXmlIn.Append("<FullName>" + WrapinCData(ContactToAdd.FullName) + "</FullName>");
                sbBOXmlIn.Append("<Title>" + WrapinCData(ContactToAdd.Title) + "</Title>");
                sbBOXmlIn.Append("<FirstName>" + WrapinCData(ContactToAdd.FirstName) + "</FirstName>");
                sbBOXmlIn.Append("<LastName>" + WrapinCData(ContactToAdd.LastName) + "</LastName>");
                sbBOXmlIn.Append("<Suffix>" + WrapinCData(ContactToAdd.Suffix) + "</Suffix>");
                sbBOXmlIn.Append("<Title>" + WrapinCData(ContactToAdd.Title) + "</Title>");
                sbBOXmlIn.Append("<MiddleName>" + WrapinCData(ContactToAdd.MiddleName) + "</MiddleName>");
                sbBOXmlIn.Append("<GovernmentId>" + WrapinCData(ContactToAdd.GovernmentId) + "</GovernmentId>");
                sbBOXmlIn.Append("<PreferredName>" + WrapinCData(ContactToAdd.PreferredName) + "</PreferredName>");
                sbBOXmlIn.Append("<Gender>" + ContactToAdd.Gender + "</Gender>");
                if (!string.IsNullOrEmpty(ContactToAdd.DateOfBirth))
                    sbBOXmlIn.Append("<DateOfBirth>" + WrapinCData(ContactToAdd.DateOfBirth) + "</DateOfBirth>");
                sbBOXmlIn.Append("<Language>" + WrapinCData(ContactToAdd.PreferredLanguage) + "</Language>");
                sbBOXmlIn.Append("<JobTitle>" + WrapinCData(ContactToAdd.JobTitle) + "</JobTitle>");
                sbBOXmlIn.Append("<Department>" + WrapinCData(ContactToAdd.Department) + "</Department>");
                sbBOXmlIn.Append("<Office>" + WrapinCData(ContactToAdd.Office) + "</Office>");
                sbBOXmlIn.Append("<ManagerName>" + WrapinCData(ContactToAdd.ManagerName) + "</ManagerName>");
                sbBOXmlIn.Append("<AssistantName>" + WrapinCData(ContactToAdd.AssistantName) + "</AssistantName>");
                sbBOXmlIn.Append("<PartnerName>" + WrapinCData(ContactToAdd.PartnerName) + "</PartnerName>");
                if (!string.IsNullOrEmpty(ContactToAdd.ContactImagePath))
                   sbBOXmlIn.Append("<ContactImagePath>" + WrapinCData(ContactToAdd.ContactImagePath) + "</ContactImagePath>");

                // ContactId is a Guid, as its use as a Dictionary<Guid, Contact> key shows.
                // Default Guid formatting has no braces, so they are added here to produce text
                // such as {1b4e28ba-2fa1-11d2-883f-0016d3cca427}, the same braced form
                // GetSelectedContacts sends.
                sbBOXmlIn.Append("<ContactId>" + WrapinCData("{" + ContactToAdd.ContactId.ToString() + "}") + "</ContactId>");

                sbBOXmlIn.Append("<AddressList>");
                sbBOXmlIn.Append(BuildAddresList(ref ContactToAdd));
                sbBOXmlIn.Append("</AddressList>");

                sbBOXmlIn.Append("<EmailList>");
                sbBOXmlIn.Append(BuildEmailList(ref ContactToAdd));
                sbBOXmlIn.Append("</EmailList>");

                sbBOXmlIn.Append("<UrlList>");
                sbBOXmlIn.Append(BuildUrlList(ref ContactToAdd));
                sbBOXmlIn.Append("</UrlList>");

                sbBOXmlIn.Append("<PhoneList>");
                sbBOXmlIn.Append(BuildPhoneList(ref ContactToAdd));
                sbBOXmlIn.Append("</PhoneList>");

                sbBOXmlIn.Append("</Item>");
                sbBOXmlIn.Append("</PostContact>");
                #endregion

                // ActionType C with AlwaysApplyAll N is the change form of the parameters, paired
                // with the add form in AddNewContact.
                string sBOXmlIn = "<PostContact><Parameters><ActionType>C</ActionType><AlwaysApplyAll>N</AlwaysApplyAll></Parameters></PostContact>";

                BOXmlOut = new XmlDocument();
                BOXmlOut.LoadXml(MainSYSPROInstance.CallBusinessObjectPost("CMSTCO", sbBOXmlIn.ToString(), sBOXmlIn));

                Helper.LogDetails.LogMessage("SYSPROContacts.UpdateSYSPROContact - Method Complete");
                // The counter is incremented before ContactId is read. A response without that
                // node is therefore counted and then still fails on the next line.
                Helper.CMSContactsOverwrittenWithOutlook ++;
                ExistingContactId = BOXmlOut.SelectSingleNode("//ContactId").InnerText;
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("Error updating SYSPRO contact with FullName \"{0}\": {1}", ContactToAdd.FullName, ex.Message));
            }

            return ExistingContactId;
        }

        /// <summary>
        /// Turns a list of organization names into the fragment
        /// &lt;Accounts&gt;…&lt;/Accounts&gt;&lt;Customers&gt;…&lt;/Customers&gt;&lt;Suppliers&gt;…&lt;/Suppliers&gt;
        /// used by AddNewContact and the CMSQDL query. For example, ["Acme"] where COMFND finds
        /// account A1 and nothing else gives
        /// &lt;Accounts&gt;&lt;Account&gt;A1&lt;/Account&gt;&lt;/Accounts&gt;&lt;Customers&gt;&lt;/Customers&gt;&lt;Suppliers&gt;&lt;/Suppliers&gt;.
        /// An empty list, or names that match nothing in any table, give an empty string.
        /// </summary>
        public string GetOrganizationList(List<string> Organizations)
        {
            try
            {
                Helper.LogDetails.LogMessage("SYSPROContacts.GetOrganizationList - Method Started");
                bool CheckBlank = true;
                string Accounts, Customers, Suppliers;
                Accounts = Customers = Suppliers = string.Empty;
                // An empty list returns before any lookup. A list holding only empty strings
                // reaches the end with CheckBlank still true and also yields an empty string.
                if (Organizations.Count == 0)
                {
                    Helper.LogDetails.LogMessage("SYSPROContacts.GetOrganizationList - Organizations Blank");
                    return string.Empty;
                }

                // A first entry that already contains one of the wrapper tags is treated as a
                // finished fragment and returned unchanged. Only element 0 is checked, and any
                // remaining entries are ignored on this path.
                if (Organizations[0].Contains("<Accounts>") || Organizations[0].Contains("<Customers>") || Organizations[0].Contains("<Suppliers>")) 
                    return Organizations[0];
             

                // Each new name costs three COMFND queries, one per table. The results are cached
                // even when empty, so a name that matched nothing is not queried again. A name
                // listed twice has its keys appended twice, for example ["Acme","Acme"] gives
                // <Account>A1</Account><Account>A1</Account>.
                for (int i = 0; i< Organizations.Count; i++)
                {
                    if (!string.IsNullOrEmpty(Organizations[i]))
                    {
                        if (!AccountLookup.ContainsKey(Organizations[i]))
                            AccountLookup.Add(Organizations[i], GetAccountKey(Organizations[i]));
                        if (!CustomerLookup.ContainsKey(Organizations[i]))
                            CustomerLookup.Add(Organizations[i], GetCustomerKey(Organizations[i]));
                        if (!SupplierLookup.ContainsKey(Organizations[i]))
                            SupplierLookup.Add(Organizations[i], GetSupplierKey(Organizations[i]));
                        if (AccountLookup.ContainsKey(Organizations[i]))
                            Accounts += AccountLookup[Organizations[i]];
                        if (CustomerLookup.ContainsKey(Organizations[i]))
                            Customers += CustomerLookup[Organizations[i]];
                        if (SupplierLookup.ContainsKey(Organizations[i]))
                            Suppliers += SupplierLookup[Organizations[i]];
                        // The accumulated strings only grow, so once any of them is non-empty
                        // CheckBlank stays false for the rest of the loop.
                        if (!string.IsNullOrEmpty(Accounts))
                            CheckBlank = false;
                        if (!string.IsNullOrEmpty(Customers))
                            CheckBlank = false;
                        if (!string.IsNullOrEmpty(Suppliers))
                            CheckBlank = false;
                    }
                }
                Helper.LogDetails.LogMessage("SYSPROContacts.GetOrganizationList - Method Complete");
                if (CheckBlank)
                    return string.Empty;
                return "<Accounts>" + Accounts + "</Accounts>" + "<Customers>" + Customers + "</Customers>" + "<Suppliers>" + Suppliers + "</Suppliers>";
            }
            catch (Exception ex) { throw ex; }
        }

        /// <summary>
        /// Looks up contacts through CMSQRO by FullName, by ContactId, or by both. It throws before
        /// any call if neither is given. The reply is parsed with the same node reader as the full
        /// listing, so each returned contact also feeds the organization lookups.
        /// </summary>
        public List<Contact> GetSelectedContacts(string FullName, string Email, string ContactId)
        {
            try
            {
                StringBuilder sbBOXmlIn = new StringBuilder();

                sbBOXmlIn.Append("<Query><Key>");

                bool IsParameterSet = false;

                if (!string.IsNullOrEmpty(FullName))
                {
                    // The name goes inside CDATA so characters such as & in a full name do not
                    // break the query.
                    sbBOXmlIn.Append("<FullName><![CDATA[" + FullName + "]]></FullName>");
                    IsParameterSet = true;
                }
                if (!string.IsNullOrEmpty(ContactId))
                {
                    // The caller passes bare Guid text, and it is braced here to match the
                    // ContactId form used in the update post. It is not wrapped in CDATA.
                    sbBOXmlIn.Append("<ContactId>{" + ContactId + "}</ContactId>");
                    IsParameterSet = true;
                }
                if (!IsParameterSet)
                    throw new Exception("Not enough parameters were passed to determine the contact to compare.");

                sbBOXmlIn.Append("</Key></Query>");

                BOXmlOut = new XmlDocument();
                BOXmlOut.LoadXml(MainSYSPROInstance.CallBusinessObjectQuery("CMSQRO", sbBOXmlIn.ToString()));

                // The path is relative to the document, so the response root must be ContactQuery.
                // Any other root gives an empty node list and therefore an empty result rather
                // than an error.
                XmlNodeList xnContacts = BOXmlOut.SelectNodes("ContactQuery/Contact");

                List<Contact> ReturnedList = new List<Contact>();

                foreach (XmlNode TheNode in xnContacts)
                {
                    ReturnedList.Add(CreateContactFromCMSQRONode(TheNode));
                }
                return ReturnedList;
            }
            catch (Exception ex)
            {   
                throw ex; 
            }
        }

        #region GetContacts Helper Method(s)

        /// <summary>
        /// Asks CMSQRO for every contact with ReturnAll set to Y and leaves the reply in BOXmlOut,
        /// where GetContactsInternal reads it. Nothing is returned directly.
        /// </summary>
        private void CallGetContactsFromSYSPRO()
        {
          
            try
            {
                StringBuilder sbBOXmlIn = new StringBuilder();
               
                sbBOXmlIn.Append("<Query>");
                sbBOXmlIn.Append("<Key><ReturnAll>Y</ReturnAll></Key>");
                sbBOXmlIn.Append("</Query>");

                BOXmlOut = new XmlDocument();
                BOXmlOut.LoadXml(MainSYSPROInstance.CallBusinessObjectQuery("CMSQRO", sbBOXmlIn.ToString()));
            }
            catch (Exception ex)
            { 
                throw ex; 
            }
        }

        /// <summary>
        /// Builds the filtered CMSQDL query and leaves the reply in BOXmlOut for
        /// GetContactsInternalOrgList. The organization list is inserted into FileName without
        /// escaping, so the Accounts/Customers/Suppliers fragment becomes child elements of that
        /// key. The tab characters are only whitespace between elements.
        /// </summary>
        private void CallGetContactsFromSYSPRO(string OrganizationList)
        {
            try
            {
                StringBuilder sbBOXmlIn = new StringBuilder();
                sbBOXmlIn.Append("<Query>");
                sbBOXmlIn.Append("\t<Key>");
                sbBOXmlIn.Append(string.Format("<FileName>{0}</FileName>", OrganizationList));
                sbBOXmlIn.Append("\t</Key>");

                #region Columns for the query
                // The column names come back as element names in each OrganizationItem row.
                // CreateContactFromCMSQDLNode reads most of them with InnerText and no null check.
                // A column removed here while it is still read there makes every row throw, and a
                // field read there must appear in this list.
                sbBOXmlIn.Append("\t<ColumnsToInclude>");
                sbBOXmlIn.Append("\t\t<Column>CrmAccount.Name</Column>");
                sbBOXmlIn.Append("\t\t<Column>ArCustomer.Name</Column>\t");
                sbBOXmlIn.Append("\t\t<Column>ApSupplier.SupplierName</Column>\t");
                sbBOXmlIn.Append("\t\t<Column>CrmContact.FullName</Column>");
                sbBOXmlIn.Append("\t   <Column>CrmContact.FirstName</Column>");
                sbBOXmlIn.Append("\t   <Column>CrmContact.LastName</Column>");
                sbBOXmlIn.Append("\t   <Column>CrmContact.MiddleName</Column>");
                sbBOXmlIn.Append("\t\t<Column>CrmContact.JobTitle</Column>");
                sbBOXmlIn.Append("\t   <Column>CrmContact.Title</Column>");
                sbBOXmlIn.Append("\t   <Column>CrmContact.AssistantName</Column>");
                sbBOXmlIn.Append("\t   <Column>CrmContact.GovernmentId</Column>"); 
                sbBOXmlIn.Append("\t   <Column>CrmContact.PartnerName</Column>");
                sbBOXmlIn.Append("\t   <Column>CrmContact.Suffix</Column>");
                sbBOXmlIn.Append("\t   <Column>CrmContact.Gender</Column>");
                sbBOXmlIn.Append("\t   <Column>CrmContact.DateOfBirth</Column>");
                sbBOXmlIn.Append("\t   <Column>CrmContact.PreferredLanguage</Column>");
                sbBOXmlIn.Append("\t   <Column>CrmContact.Department</Column>");
                sbBOXmlIn.Append("\t   <Column>CrmContact.Office</Column>");
                sbBOXmlIn.Append("\t   <Column>CrmContact.ManagerName</Column>");
                sbBOXmlIn.Append("\t   <Column>CrmContact.Comment</Column>");
                sbBOXmlIn.Append("\t   <Column>CrmContact.LastChangedDate</Column>");
                sbBOXmlIn.Append("\t   <Column>CrmContact.CreatedDate</Column>");
                sbBOXmlIn.Append("\t   <Column>CrmContact.PreferredName</Column>");
                sbBOXmlIn.Append("\t   <Column>CrmContact.ImagePath</Column>");
                sbBOXmlIn.Append("\t   <Column>CrmEmail.Work.Email</Column>");
                sbBOXmlIn.Append("\t   <Column>CrmAddress.WorkPhysical.Building</Column>");
                sbBOXmlIn.Append("\t\t<Column>CrmAddress.WorkPhysical.Street</Column>");
                sbBOXmlIn.Append("\t\t<Column>CrmAddress.WorkPhysical.City</Column>");
                sbBOXmlIn.Append("\t\t<Column>CrmAddress.WorkPhysical.Locality</Column>");
                sbBOXmlIn.Append("\t\t<Column>CrmAddress.WorkPhysical.State</Column>");
                sbBOXmlIn.Append("\t\t<Column>CrmAddress.WorkPhysical.Country</Column>");
                sbBOXmlIn.Append("\t\t<Column>CrmAddress.WorkPhysical.Zip</Column>");
                sbBOXmlIn.Append("\t\t<Column>CrmAddress.WorkPostal.Building</Column>");
                sbBOXmlIn.Append("\t\t<Column>CrmAddress.WorkPostal.Street</Column>");
                sbBOXmlIn.Append("\t\t<Column>CrmAddress.WorkPostal.City</Column>");
                sbBOXmlIn.Append("\t\t<Column>CrmAddress.WorkPostal.Locality</Column>");
                sbBOXmlIn.Append("\t\t<Column>CrmAddress.WorkPostal.State</Column>");
                sbBOXmlIn.Append("\t\t<Column>CrmAddress.WorkPostal.Country</Column>");
                sbBOXmlIn.Append("\t\t<Column>CrmAddress.WorkPostal.Zip</Column>");
                sbBOXmlIn.Append("\t\t<Column>CrmAddress.HomePhysical.Building</Column>");
                sbBOXmlIn.Append("\t\t<Column>CrmAddress.HomePhysical.Street</Column>");
                sbBOXmlIn.Append("\t\t<Column>CrmAddress.HomePhysical.City</Column>");
                sbBOXmlIn.Append("\t\t<Column>CrmAddress.HomePhysical.Locality</Column>");
                sbBOXmlIn.Append("\t\t<Column>CrmAddress.HomePhysical.State</Column>");
                sbBOXmlIn.Append("\t\t<Column>CrmAddress.HomePhysical.Country</Column>");
                sbBOXmlIn.Append("\t\t<Column>CrmAddress.HomePhysical.Zip</Column>");
                sbBOXmlIn.Append("\t\t<Column>CrmAddress.HomePostal.Building</Column>");
                sbBOXmlIn.Append("\t\t<Column>CrmAddress.HomePostal.Street</Column>");
                sbBOXmlIn.Append("\t\t<Column>CrmAddress.HomePostal.City</Column>");
                sbBOXmlIn.Append("\t\t<Column>CrmAddress.HomePostal.Locality</Column>");
                sbBOXmlIn.Append("\t\t<Column>CrmAddress.HomePostal.State</Column>");
                sbBOXmlIn.Append("\t\t<Column>CrmAddress.HomePostal.Country</Column>");
                sbBOXmlIn.Append("\t\t<Column>CrmAddress.HomePostal.Zip</Column>");
                sbBOXmlIn.Append("\t\t<Column>CrmTelephone.Work.Number</Column>");
                sbBOXmlIn.Append("\t\t<Column>CrmTelephone.Work.Ext</Column>");
                sbBOXmlIn.Append("\t\t<Column>CrmTelephone.Work.FaxNumber</Column>");
                sbBOXmlIn.Append("\t\t<Column>CrmTelephone.Work.FaxExt</Column>");
                sbBOXmlIn.Append("\t\t<Column>CrmTelephone.Home.Number</Column>");
                sbBOXmlIn.Append("\t\t<Column>CrmTelephone.Home.Ext</Column>");
                sbBOXmlIn.Append("\t\t<Column>CrmTelephone.Mobile.Number</Column>");
                sbBOXmlIn.Append("\t\t<Column>CrmTelephone.Assistant.Number</Column>");
                sbBOXmlIn.Append("\t\t<Column>CrmTelephone.Assistant.Ext</Column>");
                sbBOXmlIn.Append("\t\t<Column>CrmTelephone.Manager.Number</Column>");
                sbBOXmlIn.Append("\t\t<Column>CrmTelephone.Manager.Ext</Column>");
                sbBOXmlIn.Append("\t\t<Column>CrmTelephone.Partner.Number</Column>");
                sbBOXmlIn.Append("\t\t<Column>CrmTelephone.Partner.Ext</Column>");
                sbBOXmlIn.Append("\t\t<Column>CrmUrl.Website.Url</Column>");
                sbBOXmlIn.Append("\t</ColumnsToInclude>");
                #endregion

                sbBOXmlIn.Append("</Query>");

                BOXmlOut = new XmlDocument();
                // CMSQDL is a different business object from the CMSQRO call in the other
                // overload, and its rows have a flat layout that only CreateContactFromCMSQDLNode
                // understands.
                BOXmlOut.LoadXml(MainSYSPROInstance.CallBusinessObjectQuery("CMSQDL", sbBOXmlIn.ToString()));
            }
            catch (Exception ex)
            {
                throw ex; 
            }
        }

        /// <summary>
        /// Maps each ContactQuery/Contact node in BOXmlOut to one Contact, in document order. A
        /// response with no such nodes gives an empty list. As a side effect, the organization
        /// lookups are filled from each contact's Organizations element.
        /// </summary>
        private List<Contact> GetContactsInternal()
        {
            try
            {
                List<Contact> ReturnContactsList = new List<Contact>();

                // BOXmlOut must still hold the CMSQRO reply at this point. Any intervening call
                // that reloads it would be parsed here instead.
                XmlNodeList xnContacts = BOXmlOut.SelectNodes("ContactQuery/Contact");

                foreach (XmlNode TheNode in xnContacts)
                {
                    Contact _clsCo = CreateContactFromCMSQRONode(TheNode);
                    ReturnContactsList.Add(_clsCo);
                }
                return ReturnContactsList;
            }
            catch (Exception ex)
            { 
                throw ex; 
            }
        }

        /// <summary>
        /// CMSQDL returns rows that can repeat a contact, once per linked organization. Rows are
        /// merged by ContactId: the first row for an id supplies all personal fields, and later
        /// rows only add their Organizations. For example, rows (G, customer Acme) and (G, account
        /// Acme Ltd) give one contact G with Organizations ["Acme", "Acme Ltd"].
        /// </summary>
        private List<Contact> GetContactsInternalOrgList()
        {
            try
            {
                Dictionary<Guid, Contact> ContactHolder = new Dictionary<Guid, Contact>();

                XmlNodeList xnContacts = BOXmlOut.SelectNodes("Query/OrganizationItem");

                foreach (XmlNode TheNode in xnContacts)
                {
                    // Rows with an empty ContactId are skipped, since they cannot be merged under
                    // a Guid key. Every row must still contain a ContactId element, or reading
                    // InnerText on null throws.
                    if (!string.IsNullOrEmpty(TheNode.SelectSingleNode("ContactId").InnerText))
                    {
                        Contact _clsCo = CreateContactFromCMSQDLNode(TheNode);
                        if (!ContactHolder.ContainsKey(_clsCo.ContactId))
                            ContactHolder.Add(_clsCo.ContactId, _clsCo);
                        else
                            ContactHolder[_clsCo.ContactId].Organizations.AddRange(_clsCo.Organizations);
                    }
                }

                List<Contact> ReturnContactsList = new List<Contact>();

                foreach (Contact Item in ContactHolder.Values)
                {
                    ReturnContactsList.Add(Item);
                }
                return ReturnContactsList;
            }
            catch (Exception ex)
            {
                throw ex; 
            }
        }

        /// <summary>
        /// Fills a contact from ContactInformation/ContactInfo entries, where
        /// ContactInformationType 1, 2, 3 and 5 carry an address, phone, email and URL. Address,
        /// email and website fields are cleared first, so anything missing from the data ends up
        /// empty. Phone fields are not cleared, so phone types absent from the data keep their
        /// prior values. A later entry of the same subtype overwrites an earlier one.
        /// </summary>
        private void SetupAddressInformation(XmlNodeList xnContactInfos, Contact _clsCo)
        {
            try
            {
                InitializeAddressVariables(ref _clsCo);

                foreach (XmlNode xnNode in xnContactInfos)
                {
                    // ContactInformationType is read without a null check, so every ContactInfo
                    // entry must have it. Address entries must also have AddressType and all the
                    // fields read below it.
                    if (xnNode.SelectSingleNode("ContactInformationType").InnerText == "1") //Address
                    {
                        switch (xnNode.SelectSingleNode("AddressType").InnerText)
                        {
                            case "1": //<AddressDescription>Work physical address</AddressDescription>

                                _clsCo.WorkPhysicalAddressBuilding = xnNode.SelectSingleNode("Building").InnerText;
                                _clsCo.WorkPhysicalAddressStreet = xnNode.SelectSingleNode("Street").InnerText;
                                _clsCo.WorkPhysicalAddressCity = xnNode.SelectSingleNode("City").InnerText;
                                _clsCo.WorkPhysicalAddressState = xnNode.SelectSingleNode("State").InnerText;
                                _clsCo.WorkPhysicalAddressCountry = xnNode.SelectSingleNode("Country").InnerText;
                                _clsCo.WorkPhysicalAddressZip = xnNode.SelectSingleNode("Zip").InnerText;
                                break;
                            // The work postal address has no Street here, matching
                            // BuildAddresList, which sends no Street for type 2.
                            case "2": //<AddressDescription>Work postal address</AddressDescription>

                                _clsCo.WorkPostalAddressBuilding = xnNode.SelectSingleNode("Building").InnerText;
                                _clsCo.WorkPostalAddressCity = xnNode.SelectSingleNode("City").InnerText;
                                _clsCo.WorkPostalAddressState = xnNode.SelectSingleNode("State").InnerText;
                                _clsCo.WorkPostalAddressCountry = xnNode.SelectSingleNode("Country").InnerText;
                                _clsCo.WorkPostalAddressZip = xnNode.SelectSingleNode("Zip").InnerText;
                                break;
                            case "3": // <AddressDescription />
                                _clsCo.HomePhysicalAddressBuilding = xnNode.SelectSingleNode("Building").InnerText;
                                _clsCo.HomePhysicalAddressStreet = xnNode.SelectSingleNode("Street").InnerText;
                                _clsCo.HomePhysicalAddressCity = xnNode.SelectSingleNode("City").InnerText;
                                _clsCo.HomePhysicalAddressState = xnNode.SelectSingleNode("State").InnerText;
                                _clsCo.HomePhysicalAddressCountry = xnNode.SelectSingleNode("Country").InnerText;
                                _clsCo.HomePhysicalAddressZip = xnNode.SelectSingleNode("Zip").InnerText;
                                break;
                        }
                    }

                    // PhoneType values not listed below are ignored, and the same subtypes 1, 2,
                    // 3, 4, 7 and 9 are the ones BuildPhoneList writes.
                    if (xnNode.SelectSingleNode("ContactInformationType").InnerText == "2")   //Phone
                    {
                        switch (xnNode.SelectSingleNode("PhoneType").InnerText)
                        {
                            case "1":  //<PhoneDescription>Work phone number</PhoneDescription>
                                _clsCo.Workphonenumber = xnNode.SelectSingleNode("Telephone").InnerText;
                                break;
                            case "2":  //<PhoneDescription />
                                _clsCo.Homephonenumber = xnNode.SelectSingleNode("Telephone").InnerText;
                                break;
                            case "3":  //<PhoneDescription />
                                _clsCo.Mobilecell = xnNode.SelectSingleNode("Telephone").InnerText;
                                break;
                            case "4":  //<PhoneDescription>Work fax number</PhoneDescription>
                                _clsCo.Workfaxnumber = xnNode.SelectSingleNode("Telephone").InnerText;
                                break;
                            case "7":  //<PhoneDescription />
                                _clsCo.Assistantsphonenumber = xnNode.SelectSingleNode("Telephone").InnerText;
                                break;
                            case "9":  //<PhoneDescription />
                                _clsCo.Partnersphonenumber = xnNode.SelectSingleNode("Telephone").InnerText;
                                break;
                        }
                    }

                    if (xnNode.SelectSingleNode("ContactInformationType").InnerText == "3")   //Email
                    {
                        // Only an email entry with EmailType 1, the work email, is kept. Other
                        // email types, or entries without EmailType, are skipped.
                        if (xnNode.SelectSingleNode("EmailType") != null && xnNode.SelectSingleNode("EmailType").InnerText == "1")  //<EmailDescription>Work email address</EmailDescription>
                            _clsCo.Workemail = xnNode.SelectSingleNode("Email").InnerText;
                    }

                    if (xnNode.SelectSingleNode("ContactInformationType").InnerText == "5")   //Url
                        if (xnNode.SelectSingleNode("Url") != null)
                            _clsCo.Website = xnNode.SelectSingleNode("Url").InnerText;
                }
            }
            catch (Exception ex)
            {
                throw ex; 
            }
        }

        private void SetupMisc(XmlNode xnContact, Contact _clsCo)
        {
        }

        /// <summary>
        /// Blanks the seventeen address fields of the three address kinds plus Workemail and
        /// Website. It gives the readers a known empty starting point, so values from earlier data
        /// do not survive when the new data lacks them.
        /// </summary>
        private void InitializeAddressVariables(ref Contact _clsCo)
        {
            try
            {
                _clsCo.WorkPhysicalAddressBuilding = "";
                _clsCo.WorkPhysicalAddressStreet = "";
                _clsCo.WorkPhysicalAddressCity = "";
                _clsCo.WorkPhysicalAddressState = "";
                _clsCo.WorkPhysicalAddressCountry = "";
                _clsCo.WorkPhysicalAddressZip = "";

                _clsCo.WorkPostalAddressBuilding = "";
                _clsCo.WorkPostalAddressCity = "";
                _clsCo.WorkPostalAddressState = "";
                _clsCo.WorkPostalAddressCountry = "";
                _clsCo.WorkPostalAddressZip = "";

                _clsCo.HomePhysicalAddressBuilding = "";
                _clsCo.HomePhysicalAddressStreet = "";
                _clsCo.HomePhysicalAddressCity = "";
                _clsCo.HomePhysicalAddressState = "";
                _clsCo.HomePhysicalAddressCountry = "";
                _clsCo.HomePhysicalAddressZip = "";

                _clsCo.Workemail = "";
                _clsCo.Website = "";
            }
            catch (Exception ex)
            { 
                throw ex; 
            }

        }

        #endregion

        #region AddNewContact Helper Methods(s)

        /// <summary>
        /// Emits a single URL entry of type 1 holding the contact's Website. The value is inserted
        /// as raw text, without CDATA.
        /// </summary>
        private string BuildUrlList(ref Contact ContactToAdd)
        {
            try
            {
                StringBuilder sbBOXmlUrls = new StringBuilder();

                sbBOXmlUrls.Append("<SingleUrl>");
                sbBOXmlUrls.Append("<UrlType>1</UrlType>");
                sbBOXmlUrls.Append("<UrlDescription>Web site</UrlDescription>");
                sbBOXmlUrls.Append("<Url>" + ContactToAdd.Website + "</Url>");
                sbBOXmlUrls.Append("</SingleUrl>");

                return sbBOXmlUrls.ToString();
            }
            catch (Exception ex)
            { 
                throw ex; 
            }
        }

        /// <summary>
        /// Emits three address entries of types 1, 2 and 3 in that order, whatever the fields
        /// contain. Type 2 carries no Street and type 3 no AddressDescription, matching the fields
        /// the readers take for each type. Values are inserted as raw text, without CDATA.
        /// </summary>
        private string BuildAddresList(ref Contact ContactToAdd)
        {
            StringBuilder sbBOXmlAddressList = new StringBuilder();

            try
            {
                sbBOXmlAddressList.Append("<SingleAddress>");
                sbBOXmlAddressList.Append("<AddressType>1</AddressType>");
                sbBOXmlAddressList.Append("<AddressDescription>Work physical address</AddressDescription>");
                sbBOXmlAddressList.Append("<Building>" + ContactToAdd.WorkPhysicalAddressBuilding + "</Building>");
                sbBOXmlAddressList.Append("<Street>" + ContactToAdd.WorkPhysicalAddressStreet + "</Street>");
                sbBOXmlAddressList.Append("<City>" + ContactToAdd.WorkPhysicalAddressCity + "</City>");
                sbBOXmlAddressList.Append("<State>" + ContactToAdd.WorkPhysicalAddressState + "</State>");
                sbBOXmlAddressList.Append("<Country>" + ContactToAdd.WorkPhysicalAddressCountry + "</Country>");
                sbBOXmlAddressList.Append("<Zip>" + ContactToAdd.WorkPhysicalAddressZip + "</Zip>");
                sbBOXmlAddressList.Append("</SingleAddress>");

                sbBOXmlAddressList.Append("<SingleAddress>");
                sbBOXmlAddressList.Append("<AddressType>2</AddressType>");
                sbBOXmlAddressList.Append("<AddressDescription>Work postal address</AddressDescription>");
                sbBOXmlAddressList.Append("<Building>" + ContactToAdd.WorkPostalAddressBuilding + "</Building>");
                sbBOXmlAddressList.Append("<City>" + ContactToAdd.WorkPostalAddressCity + "</City>");
                sbBOXmlAddressList.Append("<State>" + ContactToAdd.WorkPostalAddressState + "</State>");
                sbBOXmlAddressList.Append("<Country>" + ContactToAdd.WorkPostalAddressCountry + "</Country>");
                sbBOXmlAddressList.Append("<Zip>" + ContactToAdd.WorkPostalAddressZip + "</Zip>");
                sbBOXmlAddressList.Append("</SingleAddress>");

                sbBOXmlAddressList.Append("<SingleAddress>");
                sbBOXmlAddressList.Append("<AddressType>3</AddressType>");
                sbBOXmlAddressList.Append("<Building>" + ContactToAdd.HomePhysicalAddressBuilding + "</Building>");
                sbBOXmlAddressList.Append("<Street>" + ContactToAdd.HomePhysicalAddressStreet + "</Street>");
                sbBOXmlAddressList.Append("<City>" + ContactToAdd.HomePhysicalAddressCity + "</City>");
                sbBOXmlAddressList.Append("<State>" + ContactToAdd.HomePhysicalAddressState + "</State>");
                sbBOXmlAddressList.Append("<Country>" + ContactToAdd.HomePhysicalAddressCountry + "</Country>");
                sbBOXmlAddressList.Append("<Zip>" + ContactToAdd.HomePhysicalAddressZip + "</Zip>");
                sbBOXmlAddressList.Append("</SingleAddress>");

                return sbBOXmlAddressList.ToString();
            }
            catch (Exception ex)
            { 
                throw ex; 
            }
        }

        /// <summary>
        /// Emits one work email entry of type 1 holding Workemail as raw text. This is the only
        /// email type the readers keep.
        /// </summary>
        private string BuildEmailList(ref Contact ContactToAdd)
        {
            try
            {
                StringBuilder sbBOXmlEmailList = new StringBuilder();
                sbBOXmlEmailList.Append("<SingleEmail>");
                sbBOXmlEmailList.Append("<EmailType>1</EmailType>");
                sbBOXmlEmailList.Append("<EmailDescription>Work email address </EmailDescription>");
                sbBOXmlEmailList.Append("<Email>" + ContactToAdd.Workemail + "</Email>");
                sbBOXmlEmailList.Append("</SingleEmail>");
                return sbBOXmlEmailList.ToString();
            }
            catch (Exception ex)
            {
                throw ex; 
            }
        }

        /// <summary>
        /// Emits six phone entries with subtypes 1, 2, 3, 4, 7 and 9, each with its description and
        /// number. This mirrors the subtypes the readers map back to the contact's phone fields.
        /// </summary>
        private string BuildPhoneList(ref Contact ContactToAdd)
        {
            try
            {
                StringBuilder sbBOXmlPhoneList = new StringBuilder();

                sbBOXmlPhoneList.Append("<SinglePhone>");
                sbBOXmlPhoneList.Append("<TelephoneType>1</TelephoneType>");
                sbBOXmlPhoneList.Append("<PhoneDescription>Work phone number</PhoneDescription>");
                sbBOXmlPhoneList.Append("<Telephone>" + ContactToAdd.Workphonenumber + "</Telephone>");
                sbBOXmlPhoneList.Append("</SinglePhone>");

                sbBOXmlPhoneList.Append("<SinglePhone>");
                sbBOXmlPhoneList.Append("<TelephoneType>2</TelephoneType>");
                sbBOXmlPhoneList.Append("<PhoneDescription>Home phone number</PhoneDescription>");
                sbBOXmlPhoneList.Append("<Telephone>" + ContactToAdd.Homephonenumber + "</Telephone>");
                sbBOXmlPhoneList.Append("</SinglePhone>");

                sbBOXmlPhoneList.Append("<SinglePhone>");
                sbBOXmlPhoneList.Append("<TelephoneType>3</TelephoneType>");
                sbBOXmlPhoneList.Append("<PhoneDescription>Mobile/cell</PhoneDescription>");
                sbBOXmlPhoneList.Append("<Telephone>" + ContactToAdd.Mobilecell + "</Telephone>");
                sbBOXmlPhoneList.Append("</SinglePhone>");

                sbBOXmlPhoneList.Append("<SinglePhone>");
                sbBOXmlPhoneList.Append("<TelephoneType>4</TelephoneType>");
                sbBOXmlPhoneList.Append("<PhoneDescription>Work fax number</PhoneDescription>");
                sbBOXmlPhoneList.Append("<Telephone>" + ContactToAdd.Workfaxnumber + "</Telephone>");
                sbBOXmlPhoneList.Append("</SinglePhone>");

                sbBOXmlPhoneList.Append("<SinglePhone>");
                sbBOXmlPhoneList.Append("<TelephoneType>7</TelephoneType>");
                sbBOXmlPhoneList.Append("<PhoneDescription>Assistants phone number</PhoneDescription>");
                sbBOXmlPhoneList.Append("<Telephone>" + ContactToAdd.Assistantsphonenumber + "</Telephone>");
                sbBOXmlPhoneList.Append("</SinglePhone>");

                sbBOXmlPhoneList.Append("<SinglePhone>");
                sbBOXmlPhoneList.Append("<TelephoneType>9</TelephoneType>");
                sbBOXmlPhoneList.Append("<PhoneDescription>Partners phone number</PhoneDescription>");
                sbBOXmlPhoneList.Append("<Telephone>" + ContactToAdd.Partnersphonenumber + "</Telephone>");
                sbBOXmlPhoneList.Append("</SinglePhone>");

                return sbBOXmlPhoneList.ToString();
            }
            catch (Exception ex)
            { 
                throw ex; 
            }
        }

        /// <summary>
        /// Finds up to ten ApSupplier rows whose SupplierName equals the given name through COMFND.
        /// It returns their codes as concatenated &lt;Supplier&gt; elements, or an empty string
        /// when nothing matches. For example, two suppliers named "Acme" with codes S1 and S2 give
        /// &lt;Supplier&gt;S1&lt;/Supplier&gt;&lt;Supplier&gt;S2&lt;/Supplier&gt;. The call reloads
        /// BOXmlOut.
        /// </summary>
        public string GetSupplierKey(string SupName)
        {
            StringBuilder sbBOXmlInQuery;
            
            string SupKeys;

            try
            {
                sbBOXmlInQuery = new StringBuilder();
                sbBOXmlInQuery.Append("<Query>");
                sbBOXmlInQuery.Append("<TableName>ApSupplier</TableName><ReturnRows>10</ReturnRows>");
                sbBOXmlInQuery.Append("<Columns><Column>Supplier</Column><Column>SupplierName</Column></Columns>");
                sbBOXmlInQuery.Append("<Where><Expression><OpenBracket>(</OpenBracket><Column>SupplierName</Column>");
                // The name is wrapped in CDATA so a value such as "A & B" stays text inside the
                // Value element.
                sbBOXmlInQuery.Append("<Condition>EQ</Condition><Value>" + WrapinCData(SupName) + "</Value><CloseBracket>)</CloseBracket></Expression></Where>");
                sbBOXmlInQuery.Append("</Query>");

                BOXmlOut = new XmlDocument();
                BOXmlOut.LoadXml(MainSYSPROInstance.CallBusinessObjectQuery("COMFND", sbBOXmlInQuery.ToString()));

                // "//Row" picks up rows at any depth of the reply. Each row must contain a
                // Supplier element, or reading InnerText on null throws.
                XmlNodeList xnSuppliers = BOXmlOut.SelectNodes("//Row");
                SupKeys = string.Empty;
                foreach (XmlNode TheNode in xnSuppliers)
                    SupKeys += "<Supplier>" + TheNode.SelectSingleNode("Supplier").InnerText + "</Supplier>";
                sbBOXmlInQuery = null;
                return SupKeys;
            }
            catch (Exception ex)
            { 
                throw ex;
            }
        }

        /// <summary>
        /// Same pattern as GetSupplierKey against ArCustomer, matching the Name column. It returns
        /// up to ten codes as &lt;Customer&gt; elements, or an empty string, and reloads BOXmlOut.
        /// </summary>
        public string GetCustomerKey(string CusName)
        {
            StringBuilder sbBOXmlInQuery;
           
            string CusKeys;

            try
            {
                sbBOXmlInQuery = new StringBuilder();
                sbBOXmlInQuery.Append("<Query>");
                sbBOXmlInQuery.Append("<TableName>ArCustomer</TableName><ReturnRows>10</ReturnRows>");
                sbBOXmlInQuery.Append("<Columns><Column>Customer</Column><Column>Name</Column></Columns>");
                sbBOXmlInQuery.Append("<Where><Expression><OpenBracket>(</OpenBracket><Column>Name</Column>");
                sbBOXmlInQuery.Append("<Condition>EQ</Condition><Value>" + WrapinCData(CusName) + "</Value><CloseBracket>)</CloseBracket></Expression></Where>");
                sbBOXmlInQuery.Append("</Query>");

                BOXmlOut = new XmlDocument();
                BOXmlOut.LoadXml(MainSYSPROInstance.CallBusinessObjectQuery("COMFND", sbBOXmlInQuery.ToString()));

                XmlNodeList xnCustomers = BOXmlOut.SelectNodes("//Row");
                CusKeys = string.Empty;
                foreach (XmlNode TheNode in xnCustomers)
                    CusKeys += "<Customer>" + TheNode.SelectSingleNode("Customer").InnerText + "</Customer>";
                sbBOXmlInQuery = null;
                return CusKeys;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Same pattern against CrmAccount, matching Name. It returns up to ten codes as
        /// &lt;Account&gt; elements, or an empty string, and reloads BOXmlOut.
        /// </summary>
        public string GetAccountKey(string AccName)
        {
            StringBuilder sbBOXmlInQuery;
           
            string AccountKeys;

            try
            {
                sbBOXmlInQuery = new StringBuilder();
                sbBOXmlInQuery.Append("<Query>");
                sbBOXmlInQuery.Append("<TableName>CrmAccount</TableName><ReturnRows>10</ReturnRows>");
                sbBOXmlInQuery.Append("<Columns><Column>Account</Column><Column>Name</Column></Columns>");
                sbBOXmlInQuery.Append("<Where><Expression><OpenBracket>(</OpenBracket><Column>Name</Column>");
                sbBOXmlInQuery.Append("<Condition>EQ</Condition><Value>" + WrapinCData(AccName) + "</Value><CloseBracket>)</CloseBracket></Expression></Where>");
                sbBOXmlInQuery.Append("</Query>");

                BOXmlOut = new XmlDocument();
                BOXmlOut.LoadXml(MainSYSPROInstance.CallBusinessObjectQuery("COMFND", sbBOXmlInQuery.ToString()));

                XmlNodeList xnAccounts = BOXmlOut.SelectNodes("//Row");
                AccountKeys = string.Empty;
                foreach (XmlNode TheNode in xnAccounts)
                    AccountKeys += "<Account>" + TheNode.SelectSingleNode("Account").InnerText + "</Account>";
                sbBOXmlInQuery = null;
                return AccountKeys;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        #endregion

        /// <summary>
        /// For example, "Jane &amp; Co" becomes &lt;![CDATA[Jane &amp; Co]]&gt;. string.Concat
        /// treats null as empty, so a null field produces &lt;![CDATA[]]&gt; instead of throwing.
        /// </summary>
        private string WrapinCData(string myString)
        {
            return string.Concat("<![CDATA[", myString, "]]>");
        }

        #region QRO Methods

        /// <summary>
        /// Reads a contact whose fields are direct child elements. Every field read with InnerText
        /// must be present, or a NullReferenceException is rethrown; only the date parts go through
        /// GetXmlNodeInnerTextSuppress. Organizations are gathered from supplier, account and
        /// customer names under ClassificationInfo, in that order, and the rest comes from
        /// ContactInformation/ContactInfo.
        /// </summary>
        private Contact CreateContactFromNode(XmlNode xnContact)
        {
            try
            {
                Contact _clsCo = new Contact(xnContact.SelectSingleNode("ContactId").InnerText, xnContact.SelectSingleNode("FullName").InnerText, ContactLinkedStatus.CMSOnly);

                _clsCo.FirstName = xnContact.SelectSingleNode("FirstName").InnerText;
                _clsCo.LastName = xnContact.SelectSingleNode("LastName").InnerText;
                _clsCo.SYSPROCompany = MainSYSPROInstance.CompanyId;

                _clsCo.Title = xnContact.SelectSingleNode("Title").InnerText;
                _clsCo.AssistantName = xnContact.SelectSingleNode("AssistantName").InnerText;
                _clsCo.PartnerName = xnContact.SelectSingleNode("PartnerName").InnerText;
                _clsCo.FullName = xnContact.SelectSingleNode("FullName").InnerText;
                _clsCo.GovernmentId = xnContact.SelectSingleNode("GovernmentId").InnerText;
                _clsCo.MiddleName = xnContact.SelectSingleNode("MiddleName").InnerText;
                _clsCo.Suffix = xnContact.SelectSingleNode("Suffix").InnerText;
                _clsCo.PreferredName = xnContact.SelectSingleNode("PreferredName").InnerText;
                _clsCo.Gender = xnContact.SelectSingleNode("Gender").InnerText;
                // An empty gender becomes U, the same default the other two node readers apply.
                if (string.IsNullOrEmpty(_clsCo.Gender))
                    _clsCo.Gender = "U";  
                _clsCo.DateOfBirth = xnContact.SelectSingleNode("DateOfBirth").InnerText;
                _clsCo.PreferredLanguage = xnContact.SelectSingleNode("PreferredLanguage").InnerText;
                _clsCo.JobTitle = xnContact.SelectSingleNode("JobTitle").InnerText;
                _clsCo.Department = xnContact.SelectSingleNode("Department").InnerText;
                _clsCo.Office = xnContact.SelectSingleNode("Office").InnerText;
                _clsCo.ManagerName = xnContact.SelectSingleNode("ManagerName").InnerText;
                _clsCo.Comment = xnContact.SelectSingleNode("Comment").InnerText;
                _clsCo.ContactImagePath = xnContact.SelectSingleNode("ContactImagePath").InnerText;


                // The date and time are joined with one space. Only when both are empty is the
                // result exactly " ", which falls back to the created date and time. For example,
                // date D and time T give "D T", while an empty date with time T gives " T" and
                // keeps it.
                _clsCo.DateModified = Helper.GetXmlNodeInnerTextSuppress(xnContact, "LastChangedDate") + " " + Helper.GetXmlNodeInnerTextSuppress(xnContact, "LastChangedTime");
                if (_clsCo.DateModified == " ")
                    _clsCo.DateModified = Helper.GetXmlNodeInnerTextSuppress(xnContact, "CreatedDate") + " " + Helper.GetXmlNodeInnerTextSuppress(xnContact, "CreatedTime");


                // The list is created here only if the Contact constructor left it null. Otherwise
                // names are appended to whatever it already holds.
                if (_clsCo.Organizations == null)
                    _clsCo.Organizations = new List<string>();
                foreach (XmlNode TheNode in xnContact.SelectNodes("ClassificationInfo/Suppliers/Supplier/SupplierName"))
                    _clsCo.Organizations.Add(TheNode.InnerText);

                foreach (XmlNode TheNode in xnContact.SelectNodes("ClassificationInfo/Accounts/Account/AccountName"))
                    _clsCo.Organizations.Add(TheNode.InnerText);
                foreach (XmlNode TheNode in xnContact.SelectNodes("ClassificationInfo/Customers/Customer/CustomerName"))
                    _clsCo.Organizations.Add(TheNode.InnerText);

                SetupAddressInformation(xnContact.SelectNodes("ContactInformation/ContactInfo"), _clsCo);

                return _clsCo;
            }
            catch (Exception ex)
            {
                throw ex; 
            }
        }

        /// <summary>
        /// Reads one CMSQDL OrganizationItem row, whose element names are the column names
        /// requested in CallGetContactsFromSYSPRO. Each row yields at most one organization, chosen
        /// by OrganizationType: C gives ArCustomer.Name, A gives CrmAccount.Name, S gives
        /// ApSupplier.SupplierName, and any other value adds an empty string.
        /// GetContactsInternalOrgList merges the rows into whole contacts.
        /// </summary>
        private Contact CreateContactFromCMSQDLNode(XmlNode xnContact)
    {
        try
        {
            Contact _clsCo = new Contact(xnContact.SelectSingleNode("ContactId").InnerText, xnContact.SelectSingleNode("CrmContact.FullName").InnerText, ContactLinkedStatus.CMSOnly);

            _clsCo.FirstName = xnContact.SelectSingleNode("CrmContact.FirstName").InnerText;
            _clsCo.LastName = xnContact.SelectSingleNode("CrmContact.LastName").InnerText;
            _clsCo.SYSPROCompany = MainSYSPROInstance.CompanyId;

            _clsCo.Title = xnContact.SelectSingleNode("CrmContact.Title").InnerText;
            _clsCo.AssistantName = xnContact.SelectSingleNode("CrmContact.AssistantName").InnerText;
            _clsCo.PartnerName = xnContact.SelectSingleNode("CrmContact.PartnerName").InnerText;
            _clsCo.FullName = xnContact.SelectSingleNode("CrmContact.FullName").InnerText;
            _clsCo.GovernmentId = xnContact.SelectSingleNode("CrmContact.GovernmentId").InnerText;
            _clsCo.MiddleName = xnContact.SelectSingleNode("CrmContact.MiddleName").InnerText;
            _clsCo.Suffix = xnContact.SelectSingleNode("CrmContact.Suffix").InnerText;
            _clsCo.PreferredName = xnContact.SelectSingleNode("CrmContact.PreferredName").InnerText;
            _clsCo.Gender = xnContact.SelectSingleNode("CrmContact.Gender").InnerText;
            if (string.IsNullOrEmpty(_clsCo.Gender))
                _clsCo.Gender = "U";
            // A 0000-00-00 date of birth is treated as "no date" and stored as empty.
            // AddNewContact and UpdateSYSPROContact then leave the DateOfBirth element out.
            if (xnContact.SelectSingleNode("CrmContact.DateOfBirth").InnerText == "0000-00-00")
                _clsCo.DateOfBirth = string.Empty;
            else
                _clsCo.DateOfBirth = xnContact.SelectSingleNode("CrmContact.DateOfBirth").InnerText;
            _clsCo.PreferredLanguage = xnContact.SelectSingleNode("CrmContact.PreferredLanguage").InnerText;
            _clsCo.JobTitle = xnContact.SelectSingleNode("CrmContact.JobTitle").InnerText;
            _clsCo.Department = xnContact.SelectSingleNode("CrmContact.Department").InnerText;
            _clsCo.Office = xnContact.SelectSingleNode("CrmContact.Office").InnerText;
            _clsCo.ManagerName = xnContact.SelectSingleNode("CrmContact.ManagerName").InnerText;
            _clsCo.Comment = xnContact.SelectSingleNode("CrmContact.Comment").InnerText;
            _clsCo.ContactImagePath = xnContact.SelectSingleNode("CrmContact.ImagePath").InnerText;
            _clsCo.DateModified = Helper.GetXmlNodeInnerTextSuppress(xnContact, "CrmContact.LastChangedDate") + " " + Helper.GetXmlNodeInnerTextSuppress(xnContact, "CrmContact.LastChangedTime");
            if (_clsCo.DateModified == " ")
                _clsCo.DateModified = Helper.GetXmlNodeInnerTextSuppress(xnContact, "CrmContact.CreatedDate") + " " + Helper.GetXmlNodeInnerTextSuppress(xnContact, "CrmContact.CreatedTime");

            if (_clsCo.Organizations == null)
                _clsCo.Organizations = new List<string>();

            // A row without OrganizationType adds nothing. A row whose organization name element
            // is missing for its type also adds nothing, since each branch checks for it first.
            if (xnContact.SelectSingleNode("OrganizationType") != null)
            {
                if (xnContact.SelectSingleNode("OrganizationType").InnerText == "C")
                {
                    if (xnContact.SelectSingleNode("ArCustomer.Name") != null)
                        _clsCo.Organizations.Add(xnContact.SelectSingleNode("ArCustomer.Name").InnerText);
                }
                else if (xnContact.SelectSingleNode("OrganizationType").InnerText == "A")
                {
                    if (xnContact.SelectSingleNode("CrmAccount.Name") != null)
                        _clsCo.Organizations.Add(xnContact.SelectSingleNode("CrmAccount.Name").InnerText);
                }
                else if (xnContact.SelectSingleNode("OrganizationType").InnerText == "S")
                {
                    if (xnContact.SelectSingleNode("ApSupplier.SupplierName") != null)
                        _clsCo.Organizations.Add(xnContact.SelectSingleNode("ApSupplier.SupplierName").InnerText);
                } 
                else
                    _clsCo.Organizations.Add("");
            }

            // These address and phone columns are read without null checks, so each must be in the
            // requested column list. The work postal address has no Street, as with the other
            // readers.
            _clsCo.WorkPhysicalAddressBuilding = xnContact.SelectSingleNode("CrmAddress.WorkPhysical.Building").InnerText;
            _clsCo.WorkPhysicalAddressStreet = xnContact.SelectSingleNode("CrmAddress.WorkPhysical.Street").InnerText;
            _clsCo.WorkPhysicalAddressCity = xnContact.SelectSingleNode("CrmAddress.WorkPhysical.City").InnerText;
            _clsCo.WorkPhysicalAddressState = xnContact.SelectSingleNode("CrmAddress.WorkPhysical.State").InnerText;
            _clsCo.WorkPhysicalAddressCountry = xnContact.SelectSingleNode("CrmAddress.WorkPhysical.Country").InnerText;
            _clsCo.WorkPhysicalAddressZip = xnContact.SelectSingleNode("CrmAddress.WorkPhysical.Zip").InnerText;

            _clsCo.WorkPostalAddressBuilding = xnContact.SelectSingleNode("CrmAddress.WorkPostal.Building").InnerText;
            _clsCo.WorkPostalAddressCity = xnContact.SelectSingleNode("CrmAddress.WorkPostal.City").InnerText;
            _clsCo.WorkPostalAddressState = xnContact.SelectSingleNode("CrmAddress.WorkPostal.State").InnerText;
            _clsCo.WorkPostalAddressCountry = xnContact.SelectSingleNode("CrmAddress.WorkPostal.Country").InnerText;
            _clsCo.WorkPostalAddressZip = xnContact.SelectSingleNode("CrmAddress.WorkPostal.Zip").InnerText;

            _clsCo.HomePhysicalAddressBuilding = xnContact.SelectSingleNode("CrmAddress.HomePhysical.Building").InnerText;
            _clsCo.HomePhysicalAddressStreet = xnContact.SelectSingleNode("CrmAddress.HomePhysical.Street").InnerText;
            _clsCo.HomePhysicalAddressCity = xnContact.SelectSingleNode("CrmAddress.HomePhysical.City").InnerText;
            _clsCo.HomePhysicalAddressState = xnContact.SelectSingleNode("CrmAddress.HomePhysical.State").InnerText;
            _clsCo.HomePhysicalAddressCountry = xnContact.SelectSingleNode("CrmAddress.HomePhysical.Country").InnerText;
            _clsCo.HomePhysicalAddressZip = xnContact.SelectSingleNode("CrmAddress.HomePhysical.Zip").InnerText;

            _clsCo.Workphonenumber = xnContact.SelectSingleNode("CrmTelephone.Work.Number").InnerText;
            _clsCo.Homephonenumber = xnContact.SelectSingleNode("CrmTelephone.Home.Number").InnerText;
            _clsCo.Mobilecell = xnContact.SelectSingleNode("CrmTelephone.Mobile.Number").InnerText;
            // The fax column is the only phone read that is null-checked. When it is absent,
            // Workfaxnumber keeps whatever value the Contact already had.
            if (xnContact.SelectSingleNode("CrmTelephone.Work.FaxNumber") != null)
                _clsCo.Workfaxnumber = xnContact.SelectSingleNode("CrmTelephone.Work.FaxNumber").InnerText;
            _clsCo.Assistantsphonenumber = xnContact.SelectSingleNode("CrmTelephone.Assistant.Number").InnerText;
            _clsCo.Partnersphonenumber = xnContact.SelectSingleNode("CrmTelephone.Partner.Number").InnerText;

            _clsCo.Workemail = xnContact.SelectSingleNode("CrmEmail.Work.Email").InnerText;
            _clsCo.Website = xnContact.SelectSingleNode("CrmUrl.Website.Url").InnerText;


            return _clsCo;
        }
        catch (Exception ex)
        {
            throw ex; 
        }
    }
        /// <summary>
        /// Reads a CMSQRO contact in its nested layout (PersonalInfo, OrganizationInfo,
        /// ClassificationInfo, ContactHistoryInfo), mostly through GetXmlNodeInnerTextSuppress.
        /// ContactId is the one value read directly and so must be present. Along the way it
        /// records each organization's code in the matching lookup, which lets GetOrganizationList
        /// build fragments for those names without COMFND queries.
        /// </summary>
        private Contact CreateContactFromCMSQRONode(XmlNode xnContact)
    {
        try
        {
            string sFullName = Helper.GetXmlNodeInnerTextSuppress(xnContact, "PersonalInfo/FullName");

            Contact _clsCo = new Contact(xnContact.SelectSingleNode("ContactId").InnerText, sFullName, ContactLinkedStatus.CMSOnly);

            _clsCo.FirstName = Helper.GetXmlNodeInnerTextSuppress(xnContact, "PersonalInfo/FirstName");
            _clsCo.LastName = Helper.GetXmlNodeInnerTextSuppress(xnContact, "PersonalInfo/LastName");
            _clsCo.SYSPROCompany = MainSYSPROInstance.CompanyId;
            _clsCo.Title = Helper.GetXmlNodeInnerTextSuppress(xnContact, "PersonalInfo/Title");
            _clsCo.AssistantName = Helper.GetXmlNodeInnerTextSuppress(xnContact, "OrganizationInfo/AssistantName");
            _clsCo.FullName = sFullName;
            _clsCo.GovernmentId = Helper.GetXmlNodeInnerTextSuppress(xnContact, "PersonalInfo/GovernmentId");
            _clsCo.MiddleName = Helper.GetXmlNodeInnerTextSuppress(xnContact, "PersonalInfo/MiddleName");
            _clsCo.PartnerName = Helper.GetXmlNodeInnerTextSuppress(xnContact, "PersonalInfo/PartnerName");
            _clsCo.Suffix = Helper.GetXmlNodeInnerTextSuppress(xnContact, "PersonalInfo/Suffix");
            _clsCo.PreferredName = Helper.GetXmlNodeInnerTextSuppress(xnContact, "PersonalInfo/PreferredName");
            _clsCo.Gender = Helper.GetXmlNodeInnerTextSuppress(xnContact, "PersonalInfo/Gender");
            if (string.IsNullOrEmpty(_clsCo.Gender))
                _clsCo.Gender = "U";
            _clsCo.DateOfBirth = Helper.GetXmlNodeInnerTextSuppress(xnContact, "PersonalInfo/DateOfBirth");
            _clsCo.PreferredLanguage = Helper.GetXmlNodeInnerTextSuppress(xnContact, "PersonalInfo/PreferredLanguage");
            _clsCo.JobTitle = Helper.GetXmlNodeInnerTextSuppress(xnContact, "OrganizationInfo/JobTitle");
            _clsCo.Department = Helper.GetXmlNodeInnerTextSuppress(xnContact, "OrganizationInfo/Department");
            _clsCo.Office = Helper.GetXmlNodeInnerTextSuppress(xnContact, "OrganizationInfo/Office");
            _clsCo.ManagerName = Helper.GetXmlNodeInnerTextSuppress(xnContact, "OrganizationInfo/ManagerName");
            _clsCo.Comment = Helper.GetXmlNodeInnerTextSuppress(xnContact, "ClassificationInfo/Comment");
            _clsCo.ContactImagePath = Helper.GetXmlNodeInnerTextSuppress(xnContact, "ContactImagePath/ImagePath");
            _clsCo.DateModified = Helper.GetXmlNodeInnerTextSuppress(xnContact, "ContactHistoryInfo/LastChangedDate") + " " + Helper.GetXmlNodeInnerTextSuppress(xnContact, "ContactHistoryInfo/LastChangedTime");
            // Worked case: LastChangedDate D with an empty LastChangedTime gives "D ", which is
            // not a lone space and is kept. Only two empty parts trigger the created-date
            // fallback.
            if (_clsCo.DateModified == " ") //this means LastChanged was empty
                _clsCo.DateModified = Helper.GetXmlNodeInnerTextSuppress(xnContact, "ContactHistoryInfo/CreatedDate") + " " + Helper.GetXmlNodeInnerTextSuppress(xnContact, "ContactHistoryInfo/CreatedTime");

            if (_clsCo.Organizations == null)
                _clsCo.Organizations = new List<string>();

            // Every organization name is added to the contact, whatever its type. Each
            // Organization must have OrganizationName and OrganizationType, and OrganizationCode
            // is read only for types S, A and C.
            foreach (XmlNode TheNode in xnContact.SelectNodes("Organizations/Organization"))
            {
                string OrgName = TheNode.SelectSingleNode("OrganizationName").InnerText;
                _clsCo.Organizations.Add(OrgName);
                if (TheNode.SelectSingleNode("OrganizationType").InnerText == "S")
                {
                    // For example, name "Acme", type S and code S01 store <Supplier>S01</Supplier>
                    // under "Acme". An existing entry is never replaced, so the first code seen
                    // for a name wins. That includes an empty fragment cached earlier by
                    // GetOrganizationList.
                    if(!SupplierLookup.ContainsKey(OrgName))
                        SupplierLookup.Add(OrgName, "<Supplier>" + TheNode.SelectSingleNode("OrganizationCode").InnerText + "</Supplier>");
                }
                else if (TheNode.SelectSingleNode("OrganizationType").InnerText == "A")
                {
                    if (!AccountLookup.ContainsKey(OrgName))
                        AccountLookup.Add(OrgName, "<Account>" + TheNode.SelectSingleNode("OrganizationCode").InnerText + "</Account>");
                }
                else if (TheNode.SelectSingleNode("OrganizationType").InnerText == "C")
                {
                    if (!CustomerLookup.ContainsKey(OrgName))
                        CustomerLookup.Add(OrgName, "<Customer>" + TheNode.SelectSingleNode("OrganizationCode").InnerText + "</Customer>");
                }
            }

            SetupAddressInformationCMSQRO(xnContact, _clsCo);

            return _clsCo;
        }
        catch (Exception ex)
        { 
            throw ex; 
        }
    }

        /// <summary>
        /// Reads the same AddressList, PhoneList, EmailList and UrlList layout that the CMSTCO
        /// posts are built with. Address, email and website fields are cleared first, so missing
        /// entries leave them empty, while phone fields are not cleared. Unknown subtypes are
        /// ignored, and a later entry of the same subtype overwrites an earlier one.
        /// </summary>
        private void SetupAddressInformationCMSQRO(XmlNode xnNode, Contact _clsCo)
        {
            try
            {
                InitializeAddressVariables(ref _clsCo);

                XmlNodeList xnElements = xnNode.SelectNodes("AddressList/SingleAddress");
                foreach (XmlNode TheNode in xnElements)
                {
                    // Every SingleAddress must carry AddressType, and the type 1 to 3 cases need
                    // each field they read. A missing element throws a NullReferenceException,
                    // which is rethrown.
                    switch (TheNode.SelectSingleNode("AddressType").InnerText)
                    {
                        case "1": //<AddressDescription>Work physical address</AddressDescription>

                            _clsCo.WorkPhysicalAddressBuilding = TheNode.SelectSingleNode("Building").InnerText;
                            _clsCo.WorkPhysicalAddressStreet = TheNode.SelectSingleNode("Street").InnerText;
                            _clsCo.WorkPhysicalAddressCity = TheNode.SelectSingleNode("City").InnerText;
                            _clsCo.WorkPhysicalAddressState = TheNode.SelectSingleNode("State").InnerText;
                            _clsCo.WorkPhysicalAddressCountry = TheNode.SelectSingleNode("Country").InnerText;
                            _clsCo.WorkPhysicalAddressZip = TheNode.SelectSingleNode("Zip").InnerText;
                            break;
                        case "2": //<AddressDescription>Work postal address</AddressDescription>

                            _clsCo.WorkPostalAddressBuilding = TheNode.SelectSingleNode("Building").InnerText;
                            _clsCo.WorkPostalAddressCity = TheNode.SelectSingleNode("City").InnerText;
                            _clsCo.WorkPostalAddressState = TheNode.SelectSingleNode("State").InnerText;
                            _clsCo.WorkPostalAddressCountry = TheNode.SelectSingleNode("Country").InnerText;
                            _clsCo.WorkPostalAddressZip = TheNode.SelectSingleNode("Zip").InnerText;
                            break;
                        case "3": // <AddressDescription />
                            _clsCo.HomePhysicalAddressBuilding = TheNode.SelectSingleNode("Building").InnerText;
                            _clsCo.HomePhysicalAddressStreet = TheNode.SelectSingleNode("Street").InnerText;
                            _clsCo.HomePhysicalAddressCity = TheNode.SelectSingleNode("City").InnerText;
                            _clsCo.HomePhysicalAddressState = TheNode.SelectSingleNode("State").InnerText;
                            _clsCo.HomePhysicalAddressCountry = TheNode.SelectSingleNode("Country").InnerText;
                            _clsCo.HomePhysicalAddressZip = TheNode.SelectSingleNode("Zip").InnerText;
                            break;

                    }
                }

                // Phone subtypes map as the descriptions show: 1 work, 2 home, 3 mobile, 4 work
                // fax, 7 assistant, 9 partner. Any other value is skipped.
                xnElements = xnNode.SelectNodes("PhoneList/SinglePhone");
                foreach (XmlNode TheNode in xnElements)
                {
                    switch (TheNode.SelectSingleNode("PhoneType").InnerText)
                    {
                        case "1":  //<PhoneDescription>Work phone number</PhoneDescription>
                            _clsCo.Workphonenumber = TheNode.SelectSingleNode("Telephone").InnerText;
                            break;
                        case "2":  //<PhoneDescription />
                            _clsCo.Homephonenumber = TheNode.SelectSingleNode("Telephone").InnerText;
                            break;
                        case "3":  //<PhoneDescription />
                            _clsCo.Mobilecell = TheNode.SelectSingleNode("Telephone").InnerText;
                            break;
                        case "4":  //<PhoneDescription>Work fax number</PhoneDescription>
                            _clsCo.Workfaxnumber = TheNode.SelectSingleNode("Telephone").InnerText;
                            break;
                        case "7":  //<PhoneDescription />
                            _clsCo.Assistantsphonenumber = TheNode.SelectSingleNode("Telephone").InnerText;
                            break;
                        case "9":  //<PhoneDescription />
                            _clsCo.Partnersphonenumber = TheNode.SelectSingleNode("Telephone").InnerText;
                            break;
                    }
                }

                // Only EmailType 1, the work email, is kept, and entries without EmailType are
                // skipped.
                xnElements = xnNode.SelectNodes("EmailList/SingleEmail");
                foreach (XmlNode TheNode in xnElements)
                {
                    if (TheNode.SelectSingleNode("EmailType") != null && TheNode.SelectSingleNode("EmailType").InnerText == "1")  //<EmailDescription>Work email address</EmailDescription>
                        _clsCo.Workemail = TheNode.SelectSingleNode("Email").InnerText;
                }

                // Only UrlType 1 with a Url element sets Website. Otherwise Website stays at the
                // empty string set by InitializeAddressVariables.
                xnElements = xnNode.SelectNodes("UrlList/SingleUrl");
                foreach (XmlNode TheNode in xnElements)
                {
                    if (TheNode.SelectSingleNode("UrlType") != null && TheNode.SelectSingleNode("UrlType").InnerText == "1")  //<UrlDescription>Web site</UrlDescription>
                        if (TheNode.SelectSingleNode("Url") != null)
                            _clsCo.Website = TheNode.SelectSingleNode("Url").InnerText;
                }

               
            }
            catch (Exception ex)
            { 
                throw ex; 
            }
        }

        #endregion
    }
}
