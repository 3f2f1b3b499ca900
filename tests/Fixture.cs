// The one shared helper of the tests: a temporary folder per test holding the ERP base directory
// (company data file, registry value BASEDIR pointing at it), the Outlook store (OUTLOOK_STORE),
// the settings file and the list file; and the call of a Contacts method as example/Program.cs
// makes it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Win32;
using Xunit;

// Helper's counters, Helper.UseMAPI and the current directory are process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DrameVia.Tests
{
    internal sealed class Fixture : IDisposable
    {
        public const string Company = "DEMO";
        public const string User4 = "User4=SYSPROCompany: " + Company;
        public readonly string Root, Erp, Store, DataFile, SettingsFile, ListFile;
        private readonly string directory = Environment.CurrentDirectory;
        private int items;

        /// <summary>Organizations A ACC001, C 000010, S S001, message 100001, and the given ERP contacts.</summary>
        public Fixture(params string[] ErpContacts)
        {
            Root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "contacts-test-" + Guid.NewGuid().ToString("N"))).FullName;
            Erp = Directory.CreateDirectory(Path.Combine(Root, "erp")).FullName;
            Store = Directory.CreateDirectory(Path.Combine(Root, "store", "Contacts")).FullName;
            DataFile = Path.Combine(Erp, "Company_" + Company + ".xml");
            SettingsFile = Path.Combine(Root, "settings.xml");
            ListFile = Path.Combine(Root, "list.txt");
            File.WriteAllText(DataFile, "<CompanyData><CrmAccount Account='ACC001' Name='Outdoor Warehouse'/><ArCustomer Customer='000010' Name='Bayside Bikes'/>"
                + "<ApSupplier Supplier='S001' SupplierName='Frame Makers Ltd'/><Message Number='100001'>Contact %1 was added to %2 by %3</Message>"
                + string.Concat(ErpContacts) + "</CompanyData>");
            Registry.LocalMachine.CreateSubKey(@"Software\SYSPRO\e.net solutions").SetValue("BASEDIR", Erp);
            Environment.SetEnvironmentVariable("OUTLOOK_STORE", Path.GetDirectoryName(Store));
        }

        public static string Id(int n)
        {
            return "00000000-0000-0000-0000-" + n.ToString("D12");
        }

        /// <summary>An ERP contact; Orgs as "C 000010,S S001"; More is added XML (lists, OrganizationInfo).</summary>
        public static string ErpContact(int n, string First, string Last, string Orgs = "", string More = "")
        {
            string links = string.Concat(Orgs.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(o => string.Format(
                "<Organization><OrganizationType>{0}</OrganizationType><OrganizationCode>{1}</OrganizationCode></Organization>", o.Split(' ')[0], o.Split(' ')[1])));
            return string.Format("<Contact><ContactId>{{{0}}}</ContactId><Organizations>{1}</Organizations><PersonalInfo><FullName>{2} {3}</FullName>"
                + "<FirstName>{2}</FirstName><LastName>{3}</LastName></PersonalInfo>{4}</Contact>", Id(n), links, First, Last, More);
        }

        /// <summary>The User3 link to ERP contact n.</summary>
        public static string Link(int n)
        {
            return "User3=SYSPROContactId: " + Id(n);
        }

        /// <summary>Writes an Outlook contact "First Last" into the default folder or a subfolder; returns its file.</summary>
        public string Outlook(string Name, params string[] Properties)
        {
            return OutlookIn(null, Name, Properties);
        }

        public string OutlookIn(string Folder, string Name, params string[] Properties)
        {
            string folder = Directory.CreateDirectory(Folder == null ? Store : Path.Combine(Store, Folder)).FullName;
            string file = Path.Combine(folder, "item" + (++items).ToString("D3") + ".contact");
            string[] names = Name.Split(' ');
            File.WriteAllLines(file, new[] { "MessageClass=IPM.Contact", "FullName=" + Name, "FirstName=" + names[0], "LastName=" + names[1] }.Concat(Properties));
            return file;
        }

        /// <summary>A contact file's properties.</summary>
        public static Dictionary<string, string> Item(string File)
        {
            return System.IO.File.ReadAllLines(File).Select(l => l.Split(new[] { '=' }, 2)).ToDictionary(p => p[0], p => p[1]);
        }

        /// <summary>The properties of each contact in the default folder (or a subfolder), by FullName.</summary>
        public Dictionary<string, Dictionary<string, string>> Items(string Folder = null)
        {
            return Directory.GetFiles(Folder == null ? Store : Path.Combine(Store, Folder), "*.contact").Select(Item).ToDictionary(i => i["FullName"]);
        }

        /// <summary>The ERP's contacts now in the company data file, by FullName.</summary>
        public Dictionary<string, XElement> ErpContacts()
        {
            return XDocument.Load(DataFile).Root.Elements("Contact").ToDictionary(c => (string)c.Element("PersonalInfo").Element("FullName"));
        }

        /// <summary>
        /// Writes the settings file (example/settings.xml's nodes; Values as "Node=value" override
        /// them, a bare "Node" leaves it out, More is XML added at the end) and calls Method on a
        /// new Contacts control.
        /// </summary>
        public string Run(string Method, bool UseMapi, string More = "", params string[] Values)
        {
            Dictionary<string, string> nodes = new Dictionary<string, string>
            {
                { "OperatorCode", "ADMIN" }, { "NetworkUserName", "" }, { "CompanyId", Company }, { "BaseDirectory", Erp },
                { "ClientServer", "false" }, { "ServParameter", "" }, { "IpAddress", "" }, { "Port", "0" }, { "ImpactIni", "" },
                { "ImpwrkIni", "" }, { "IncludeDebug", "false" }, { "ListFileName", ListFile }, { "UseMAPI", UseMapi.ToString().ToLower() },
                { "ContactsFolder", "" }, { "SyncToOutlook", "0" }, { "SyncToOutlookList", "orglist.txt" }, { "SyncToCms", "0" },
                { "SyncToCmsAllowNew", "0" }, { "SyncToCmsAllowChg", "0" }, { "SyncDuplicates", "1" }, { "SyncLinked", "0" }
            };
            foreach (string value in Values)
                if (value.Contains("="))
                    nodes[value.Split('=')[0]] = value.Split('=')[1];
                else
                    nodes.Remove(value);
            new XElement("SyncContacts", nodes.Select(n => new XElement(n.Key, n.Value)), XElement.Parse("<x>" + More + "</x>").Elements()).Save(SettingsFile);
            using (Contacts contacts = new Contacts())
            {
                object[] parameters = Method == "GetOutlookContacts" ? new object[] { UseMapi } : new object[] { SettingsFile, string.Empty };
                string result = (string)typeof(Contacts).GetMethod(Method).Invoke(contacts, parameters);
                Assert.StartsWith("<ContactsResult><Successful>True</Successful>", result);
                return result;
            }
        }

        /// <summary>The list file's values of one tag, in order.</summary>
        public List<string> Values(string Tag)
        {
            return File.ReadAllLines(ListFile).Where(l => l.StartsWith(Tag.PadRight(18))).Select(l => l.Substring(18)).ToList();
        }

        /// <summary>A session on this company, as the jobs open it.</summary>
        public SYSPROInstance Instance(string BaseDirectory = null)
        {
            return new SYSPROInstance("ADMIN", "", Company, BaseDirectory ?? Erp, false, "", "", "0", "", "", false, "");
        }

        public void Dispose()
        {
            Environment.CurrentDirectory = directory;
            Helper.LogDetails.LoggingRequired = false;
            Directory.Delete(Root, true);
        }
    }
}
