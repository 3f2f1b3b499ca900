// Stand-in for the ERP's business objects CMSQRO, CMSQDL, COMFND, CMSTCO and COMQER (the ERP
// server is not on these machines). They work on one company data file, whose root holds
// CrmAccount, ArCustomer and ApSupplier records (their columns as attributes), Message records
// (Number attribute, text with %1..%3 for the parameters) and Contact elements in the form
// CMSQRO returns, each linked to organizations by Organizations/Organization
// (OrganizationType A, C or S and OrganizationCode).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using System.Xml.XPath;

namespace sysproreportingservices
{
    internal class BusinessObjects
    {
        // Organization type: its table, code column and name column.
        private static readonly Dictionary<string, string[]> Organizations = new Dictionary<string, string[]>
        {
            { "A", new[] { "CrmAccount", "Account", "Name" } },
            { "C", new[] { "ArCustomer", "Customer", "Name" } },
            { "S", new[] { "ApSupplier", "Supplier", "SupplierName" } }
        };

        // A contact's lists: list, entry, type element, the type element's name in a CMSTCO Item,
        // and the fields every entry of the reply carries.
        private static readonly string[][] Lists =
        {
            new[] { "AddressList", "SingleAddress", "AddressType", "AddressType", "Building Street City State Country Zip" },
            new[] { "PhoneList", "SinglePhone", "PhoneType", "TelephoneType", "Telephone" },
            new[] { "EmailList", "SingleEmail", "EmailType", "EmailType", "Email" },
            new[] { "UrlList", "SingleUrl", "UrlType", "UrlType", "Url" }
        };

        // CMSQDL list columns Table.Kind.Field: the list entry that holds them.
        private static readonly Dictionary<string, string> ListColumns = new Dictionary<string, string>
        {
            { "CrmAddress.WorkPhysical", "AddressList/SingleAddress[AddressType='1']" },
            { "CrmAddress.WorkPostal", "AddressList/SingleAddress[AddressType='2']" },
            { "CrmAddress.HomePhysical", "AddressList/SingleAddress[AddressType='3']" },
            { "CrmAddress.HomePostal", "AddressList/SingleAddress[AddressType='4']" },
            { "CrmTelephone.Work", "PhoneList/SinglePhone[PhoneType='1']" },
            { "CrmTelephone.Home", "PhoneList/SinglePhone[PhoneType='2']" },
            { "CrmTelephone.Mobile", "PhoneList/SinglePhone[PhoneType='3']" },
            { "CrmTelephone.WorkFax", "PhoneList/SinglePhone[PhoneType='4']" },
            { "CrmTelephone.Assistant", "PhoneList/SinglePhone[PhoneType='7']" },
            { "CrmTelephone.Manager", "PhoneList/SinglePhone[PhoneType='8']" },
            { "CrmTelephone.Partner", "PhoneList/SinglePhone[PhoneType='9']" },
            { "CrmEmail.Work", "EmailList/SingleEmail[EmailType='1']" },
            { "CrmUrl.Website", "UrlList/SingleUrl[UrlType='1']" }
        };

        // CMSTCO Item field: where the contact keeps it.
        private static readonly Dictionary<string, string> ItemFields = new Dictionary<string, string>
        {
            { "FullName", "PersonalInfo/FullName" },
            { "Title", "PersonalInfo/Title" },
            { "FirstName", "PersonalInfo/FirstName" },
            { "MiddleName", "PersonalInfo/MiddleName" },
            { "LastName", "PersonalInfo/LastName" },
            { "Suffix", "PersonalInfo/Suffix" },
            { "GovernmentId", "PersonalInfo/GovernmentId" },
            { "PreferredName", "PersonalInfo/PreferredName" },
            { "Gender", "PersonalInfo/Gender" },
            { "DateOfBirth", "PersonalInfo/DateOfBirth" },
            { "Language", "PersonalInfo/PreferredLanguage" },
            { "PartnerName", "PersonalInfo/PartnerName" },
            { "JobTitle", "OrganizationInfo/JobTitle" },
            { "Department", "OrganizationInfo/Department" },
            { "Office", "OrganizationInfo/Office" },
            { "ManagerName", "OrganizationInfo/ManagerName" },
            { "AssistantName", "OrganizationInfo/AssistantName" },
            { "ContactImagePath", "ContactImagePath/ImagePath" }
        };

        private readonly XDocument Data;
        private readonly string DataPath;
        private readonly string BaseDirectory;

        public BusinessObjects(XDocument Data, string DataPath, string BaseDirectory)
        {
            this.Data = Data;
            this.DataPath = DataPath;
            this.BaseDirectory = BaseDirectory;
        }

        public XElement Call(string Method, string Name, XElement XmlIn, XElement Parameters)
        {
            if (XmlIn == null)
                throw new FormatException("The request has no XmlIn.");
            switch (Method + " " + Name)
            {
                case "Query CMSQRO":
                    return QueryContacts(XmlIn);
                case "Query CMSQDL":
                    return QueryOrganizationList(XmlIn);
                case "Query COMFND":
                    return Find(XmlIn);
                case "Query COMQER":
                    return TranslateMessage(XmlIn);
                case "Post CMSTCO":
                    return PostContact(XmlIn, Parameters);
                default:
                    throw new InvalidOperationException(String.Format("Business object '{0}' with method '{1}' is not known.", Name, Method));
            }
        }

        public static string Text(XElement Parent, string Path)
        {
            XElement Node = Parent.XPathSelectElement(Path);
            return Node == null ? "" : Node.Value;
        }

        /// <summary>
        /// CMSQRO: ReturnAll Y gives every contact, otherwise the contacts that match each of the
        /// keys FullName and ContactId that is given.
        /// </summary>
        private XElement QueryContacts(XElement XmlIn)
        {
            string FullName = Text(XmlIn, "Key/FullName");
            string ContactId = Text(XmlIn, "Key/ContactId");
            IEnumerable<XElement> Found = Data.Root.Elements("Contact");
            if (Text(XmlIn, "Key/ReturnAll") != "Y")
            {
                if (FullName == "" && ContactId == "")
                    throw new FormatException("The Key gives neither ReturnAll Y, FullName nor ContactId.");
                Guid Id = ContactId == "" ? Guid.Empty : Guid.Parse(ContactId);
                Found = Found.Where(c => (FullName == "" || Text(c, "PersonalInfo/FullName") == FullName)
                    && (ContactId == "" || ParseId(Text(c, "ContactId")) == Id));
            }
            return new XElement("ContactQuery", Found.Select(ReplyContact));
        }

        private XElement ReplyContact(XElement Contact)
        {
            XElement Reply = new XElement(Contact);
            foreach (XElement Organization in Reply.XPathSelectElements("Organizations/Organization"))
            {
                string[] Table;
                XElement Record = OrganizationRecord(Text(Organization, "OrganizationType"), Text(Organization, "OrganizationCode"), out Table);
                Organization.SetElementValue("OrganizationName", Record == null ? "" : (string)Record.Attribute(Table[2]) ?? "");
            }
            foreach (string[] List in Lists)
                foreach (XElement Entry in Reply.XPathSelectElements(List[0] + "/" + List[1]))
                    foreach (string Field in List[4].Split(' '))
                        if (Entry.Element(Field) == null)
                            Entry.Add(new XElement(Field, ""));
            return Reply;
        }

        /// <summary>
        /// CMSQDL: Key/FileName names a file (relative to the base directory) with one organization
        /// a line, "type code", for example "C 000010". Each gives a row per linked contact, or one
        /// row with an empty ContactId, holding the ColumnsToInclude.
        /// </summary>
        private XElement QueryOrganizationList(XElement XmlIn)
        {
            string FileName = Text(XmlIn, "Key/FileName").Trim();
            if (FileName == "")
                throw new FormatException("The Key has no FileName.");
            List<string> Columns = XmlIn.XPathSelectElements("ColumnsToInclude/Column").Select(c => c.Value.Trim()).ToList();
            XElement Reply = new XElement("Query");
            foreach (string Line in File.ReadAllLines(Path.Combine(BaseDirectory, FileName)))
            {
                string[] Parts = Line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (Parts.Length == 0)
                    continue;
                if (Parts.Length != 2 || !Organizations.ContainsKey(Parts[0]))
                    throw new FormatException(String.Format("'{0}' in {1} is not an organization type (A, C or S) and code.", Line, FileName));
                string[] Table;
                XElement Record = OrganizationRecord(Parts[0], Parts[1], out Table);
                List<XElement> Linked = Data.Root.Elements("Contact").Where(c => c.XPathSelectElements("Organizations/Organization").Any(
                    o => Text(o, "OrganizationType") == Parts[0] && Text(o, "OrganizationCode") == Parts[1])).ToList();
                if (Linked.Count == 0)
                    Linked.Add(null);
                foreach (XElement Contact in Linked)
                    Reply.Add(new XElement("OrganizationItem",
                        new XElement("ContactId", Contact == null ? "" : Text(Contact, "ContactId")),
                        new XElement("OrganizationType", Parts[0]),
                        Columns.Select(c => new XElement(c, ColumnValue(c, Table, Record, Contact)))));
            }
            return Reply;
        }

        private string ColumnValue(string Column, string[] Table, XElement Record, XElement Contact)
        {
            string[] Parts = Column.Split('.');
            if (Parts.Length == 2 && Parts[0] == "CrmContact")
                return Contact == null ? "" : Text(Contact, "*/" + Parts[1]);
            if (Parts.Length == 2 && Organizations.Values.Any(t => t[0] == Parts[0]))
                return Parts[0] == Table[0] && Record != null ? (string)Record.Attribute(Parts[1]) ?? "" : "";
            if (Parts.Length == 3)
            {
                string Kind = Parts[0] + "." + Parts[1];
                string Field = Parts[2];
                if (Field.StartsWith("Fax"))
                {
                    Kind += "Fax";
                    Field = Field.Substring(3);
                }
                Field = Field == "Number" ? "Telephone" : Field == "Ext" ? "Extension" : Field;
                string Entry;
                if (ListColumns.TryGetValue(Kind, out Entry))
                    return Contact == null ? "" : Text(Contact, Entry + "/" + Field);
            }
            throw new FormatException(String.Format("Column '{0}' is not known.", Column));
        }

        /// <summary>
        /// COMFND: up to ReturnRows records of TableName, with the asked Columns, that match the
        /// Where expression (condition EQ only).
        /// </summary>
        private XElement Find(XElement XmlIn)
        {
            string Table = Text(XmlIn, "TableName").Trim();
            if (!Organizations.Values.Any(t => t[0] == Table))
                throw new FormatException(String.Format("Table '{0}' is not known.", Table));
            List<string> Columns = XmlIn.XPathSelectElements("Columns/Column").Select(c => c.Value.Trim()).ToList();
            string Rows = Text(XmlIn, "ReturnRows").Trim();
            IEnumerable<XElement> Found = Data.Root.Elements(Table);
            // This stub reads only the first Where expression and accepts only the EQ condition,
            // while the ERP's COMFND takes several expressions joined by AndOr, along with other
            // conditions.
            XElement Expression = XmlIn.XPathSelectElement("Where/Expression");
            if (Expression != null)
            {
                if (Text(Expression, "Condition").Trim() != "EQ")
                    throw new FormatException("Only the condition EQ is known.");
                string Column = Text(Expression, "Column").Trim();
                string Value = Text(Expression, "Value");
                Found = Found.Where(r => ((string)r.Attribute(Column) ?? "") == Value);
            }
            return new XElement("COMFND", Found.Take(Rows == "" ? int.MaxValue : int.Parse(Rows)).Select(
                r => new XElement("Row", Columns.Select(c => new XElement(c, (string)r.Attribute(c) ?? "")))));
        }

        /// <summary>
        /// COMQER: the stored text of ErrorCode with %1..%3 replaced by Parameter1..3 where given.
        /// An unknown number gives no MessageDetails.
        /// </summary>
        private XElement TranslateMessage(XElement XmlIn)
        {
            XElement Request = XmlIn.Element("ErrorMessage");
            if (Request == null)
                throw new FormatException("The query has no ErrorMessage.");
            string Code = Text(Request, "ErrorCode").Trim();
            XElement Message = Data.Root.Elements("Message").FirstOrDefault(m => ((string)m.Attribute("Number") ?? "").Trim() == Code);
            XElement Reply = new XElement("TranslatedMessages");
            if (Message != null)
                Reply.Add(new XElement("MessageDetails", new XElement("ErrorCode", Code), new XElement("TranslatedMessage",
                    Regex.Replace(Message.Value, "%([1-3])", m => Request.Element("Parameter" + m.Groups[1].Value) == null ? m.Value : Request.Element("Parameter" + m.Groups[1].Value).Value))));
            return Reply;
        }

        /// <summary>
        /// CMSTCO: ActionType A adds the Item as a new contact linked to its Accounts, Customers
        /// and Suppliers codes; C changes the contact with the Item's ContactId. Fields and list
        /// entries the Item carries replace the stored ones; the data file is written back.
        /// </summary>
        private XElement PostContact(XElement XmlIn, XElement Parameters)
        {
            XElement Item = XmlIn.Element("Item");
            if (Parameters == null || Item == null)
                throw new FormatException("The post needs Parameters and an Item.");
            if (Text(Item, "FullName").Trim() == "")
                throw new FormatException("The Item has no FullName.");
            string Action = Text(Parameters, "Parameters/ActionType").Trim();
            List<string> Warnings = new List<string>();
            XElement Contact;
            if (Action == "A")
            {
                string Id = Text(Parameters, "Parameters/ContactIdType").Trim() == "{generate}" ? Guid.NewGuid().ToString("B") : Text(Item, "ContactId").Trim();
                if (ParseId(Id) == Guid.Empty || FindContact(Id) != null)
                    throw new InvalidOperationException(String.Format("ContactId '{0}' is not a new contact id.", Id));
                Contact = new XElement("Contact", new XElement("ContactId", Id), new XElement("Organizations"));
                foreach (KeyValuePair<string, string[]> Type in Organizations)
                    foreach (XElement CodeNode in Item.XPathSelectElements(Type.Value[1] + "s/" + Type.Value[1]))
                    {
                        string Code = CodeNode.Value.Trim();
                        string[] Table;
                        if (Code == "")
                            continue;
                        if (OrganizationRecord(Type.Key, Code, out Table) == null)
                            Warnings.Add(String.Format("{0} '{1}' was not found, so the contact is not linked to it.", Type.Value[1], Code));
                        else
                            Contact.Element("Organizations").Add(new XElement("Organization",
                                new XElement("OrganizationType", Type.Key), new XElement("OrganizationCode", Code)));
                    }
                Data.Root.Add(Contact);
            }
            else if (Action == "C")
            {
                Contact = FindContact(Text(Item, "ContactId"));
                if (Contact == null)
                    throw new InvalidOperationException(String.Format("Contact '{0}' was not found.", Text(Item, "ContactId")));
            }
            else
                throw new FormatException(String.Format("ActionType '{0}' is not known.", Action));

            foreach (KeyValuePair<string, string> Field in ItemFields)
                if (Item.Element(Field.Key) != null)
                {
                    string[] Path = Field.Value.Split('/');
                    Group(Contact, Path[0]).SetElementValue(Path[1], Item.Element(Field.Key).Value);
                }
            foreach (string[] List in Lists)
                foreach (XElement ItemEntry in Item.XPathSelectElements(List[0] + "/" + List[1]))
                {
                    XElement Entry = new XElement(ItemEntry);
                    XElement TypeNode = Entry.Element(List[3]);
                    if (TypeNode == null)
                        throw new FormatException(String.Format("A {0} has no {1}.", List[1], List[3]));
                    TypeNode.Remove();
                    Entry.AddFirst(new XElement(List[2], TypeNode.Value));
                    XElement Stored = Group(Contact, List[0]);
                    Stored.Elements(List[1]).Where(e => Text(e, List[2]) == TypeNode.Value).Remove();
                    Stored.Add(Entry);
                }
            string Stamp = Action == "A" ? "Created" : "LastChanged";
            Group(Contact, "ContactHistoryInfo").SetElementValue(Stamp + "Date", DateTime.Now.ToString("yyyy-MM-dd"));
            Group(Contact, "ContactHistoryInfo").SetElementValue(Stamp + "Time", DateTime.Now.ToString("HH:mm:ss"));
            Data.Save(DataPath);
            return new XElement("PostContact", new XElement("ContactId", Text(Contact, "ContactId")),
                Warnings.Count == 0 ? null : new XElement("ErrorDescription", String.Join(" ", Warnings)));
        }

        private XElement OrganizationRecord(string Type, string Code, out string[] Table)
        {
            if (!Organizations.TryGetValue(Type, out Table))
                return null;
            string CodeColumn = Table[1];
            return Data.Root.Elements(Table[0]).FirstOrDefault(r => (string)r.Attribute(CodeColumn) == Code);
        }

        private XElement FindContact(string ContactId)
        {
            Guid Id = ParseId(ContactId);
            return Id == Guid.Empty ? null : Data.Root.Elements("Contact").FirstOrDefault(c => ParseId(Text(c, "ContactId")) == Id);
        }

        private static Guid ParseId(string ContactId)
        {
            Guid Id;
            return Guid.TryParse(ContactId.Trim(), out Id) ? Id : Guid.Empty;
        }

        private static XElement Group(XElement Contact, string Name)
        {
            if (Contact.Element(Name) == null)
                Contact.Add(new XElement(Name));
            return Contact.Element(Name);
        }
    }
}
