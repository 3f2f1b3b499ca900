// One test a job of ../shared/notes/jobs.md, called as example/Program.cs calls it, asserting on
// what the job writes (list file, log file, store, company data file) or returns.
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace DrameVia.Tests
{
    /// <summary>
    /// Each test makes its own Fixture, a temporary folder holding the company data file and the
    /// contact store, and runs a job through Fixture.Run, which asserts that the job reported
    /// success before the test checks what the job wrote. Most tests run twice, with UseMapi true
    /// and false, so the OutlookContacts and OutlookContacts2010 back-ends must give the same
    /// result.
    /// </summary>
    public class JobTests
    {
        /// <summary>
        /// ERP contact 1, linked to customer 000010 (Bayside Bikes), with a job title and an email
        /// of type 1; tests that give the Outlook copy the same values expect the pair to count as
        /// in sync.
        /// </summary>
        private static readonly string Anna = Fixture.ErpContact(1, "Anna", "Berg", "C 000010",
            "<OrganizationInfo><JobTitle>Buyer</JobTitle></OrganizationInfo><EmailList><SingleEmail><EmailType>1</EmailType><Email>anna@bayside.example</Email></SingleEmail></EmailList>");
        /// <summary>
        /// ERP contact 2 is linked to supplier S001 and account ACC001, and most tests give it no
        /// Outlook copy, so jobs see it as existing only in the ERP.
        /// </summary>
        private static readonly string Ben = Fixture.ErpContact(2, "Ben", "Okafor", "S S001,A ACC001");

        [Theory, InlineData(true), InlineData(false)]
        public void GetOutlookContacts_LogsTheContactsOfEveryFolder(bool UseMapi)
        {
            using (Fixture f = new Fixture())
            {
                // One contact goes in the default folder and one in a subfolder, so the log proves
                // that subfolders are walked too.
                f.Outlook("Anna Berg");
                f.OutlookIn("Clients", "Ben Okafor");
                f.Run("GetOutlookContacts", UseMapi);
                string log = File.ReadAllText(Helper.LogDetails.LogFilePath);
                // The log file is deleted once read, so a later test that reads the process-wide
                // LogFilePath sees only its own entries.
                File.Delete(Helper.LogDetails.LogFilePath);
                Assert.Contains("Contact: Anna Berg", log);
                Assert.Contains("Contact: Ben Okafor", log);
            }
        }

        [Theory, InlineData(true), InlineData(false)]
        public void GetContactsFolders_ListsTheDefaultFolderThenItsSubfolders(bool UseMapi)
        {
            using (Fixture f = new Fixture())
            {
                // The subfolders are created out of alphabetical order, yet the expected list has
                // Clients before Suppliers.
                f.OutlookIn("Suppliers", "Ben Okafor");
                f.OutlookIn("Clients", "Anna Berg");
                f.Run("GetContactsFolders", UseMapi);
                // The list file's first three lines are skipped, so only the folder names are
                // compared: the default folder first, then its subfolders.
                Assert.Equal(new[] { "Contacts", "Clients", "Suppliers" }, File.ReadAllLines(f.ListFile).Skip(3));
            }
        }

        [Theory, InlineData(true), InlineData(false)]
        public void CreateContactList_AllContacts_WritesStatusActionAndSummary(bool UseMapi)
        {
            using (Fixture f = new Fixture(Anna, Ben))
            {
                // Anna's Outlook copy has the User3 link to ERP contact 1, the User4 company
                // marker, and the same company, title and email as the ERP record, so the job
                // should report InSynch with action None.
                f.Outlook("Anna Berg", Fixture.Link(1), Fixture.User4, "Companies=Bayside Bikes", "JobTitle=Buyer", "Email1Address=anna@bayside.example");
                // Carla has no link and an empty Companies value, so her organization has to come
                // from CompanyName (checked at index 2, since rows follow the order Anna, Ben,
                // Carla).
                f.Outlook("Carla Diaz", "Companies=", "CompanyName=Bayside Bikes");
                f.Run("CreateContactList", UseMapi);
                Assert.Equal(new[] { "Anna Berg", "Ben Okafor", "Carla Diaz" }, f.Values("Contact"));
                Assert.Equal(new[] { "InSynch", "CMSOnly", "OutlookOnly" }, f.Values("Status"));
                Assert.Equal(new[] { "None", "AddNewContactToOutlook", "AddNewContactToCMS" }, f.Values("Action"));
                Assert.Equal("Bayside Bikes", f.Values("Organization")[2]);
                // Two Outlook items (Anna, Carla) and two ERP contacts (Anna, Ben) give one
                // contact in sync, one only in Outlook and one only in the ERP.
                Assert.Equal(new[] { "2", "2", "1", "1", "1" }, new[] { "TotalOutlook", "TotalCMS", "OutlookOnly", "CMSOnly", "InSync" }.Select(t => f.Values(t).Single()));
            }
        }

        [Theory, InlineData(true), InlineData(false)]
        public void CreateContactList_OrganizationList_TakesTheListedOrganizationsContacts(bool UseMapi)
        {
            // Cara has no organization and Anna's customer 000010 is not in the list file, so only
            // Ben should be selected.
            using (Fixture f = new Fixture(Anna, Ben, Fixture.ErpContact(3, "Cara", "Lund")))
            {
                // The file name matches the SyncToOutlookList setting, and each line uses the same
                // "Type Code" form as ErpContact's Orgs argument.
                File.WriteAllLines(Path.Combine(f.Erp, "orglist.txt"), new[] { "S S001", "A ACC001" });
                // With SyncToOutlook=1 the job takes only the listed organizations' contacts, not
                // all of them.
                f.Run("CreateContactList", UseMapi, "", "SyncToOutlook=1");
                Assert.Equal(new[] { "Ben Okafor" }, f.Values("Contact"));
                // Ben's two organization names are joined with ';' in the order of his
                // Organizations element.
                Assert.Equal(new[] { "Frame Makers Ltd;Outdoor Warehouse" }, f.Values("Organization"));
                Assert.Equal(new[] { "AddNewContactToOutlook" }, f.Values("Action"));
                Assert.Equal("1", f.Values("TotalCMS").Single());
            }
        }

        [Theory, InlineData(true), InlineData(false)]
        public void SyncAll_AddsErpContactsToOutlookAndOutlookContactsToTheErp(bool UseMapi)
        {
            using (Fixture f = new Fixture(Anna, Ben))
            {
                f.Outlook("Carla Diaz", "Email1Address=carla@bayside.example", "Companies=Bayside Bikes");
                f.Run("SyncAll", UseMapi);
                // Both ERP contacts reach Outlook, and the one unlinked Outlook contact reaches
                // the ERP.
                Assert.Equal(new[] { "2", "1" }, new[] { "AddedToOutlook", "AddedToCMS" }.Select(t => f.Values(t).Single()));
                var store = f.Items();
                Assert.Equal("SYSPROContactId: " + Fixture.Id(1), store["Anna Berg"]["User3"]);
                Assert.Equal("SYSPROContactId: " + Fixture.Id(2), store["Ben Okafor"]["User3"]);
                Assert.Equal("SYSPROCompany: DEMO", store["Ben Okafor"]["User4"]);
                XElement carla = f.ErpContacts()["Carla Diaz"];
                // Carla's Companies value, Bayside Bikes, must be matched by name to customer
                // 000010.
                Assert.Equal("000010", carla.Element("Organizations").Element("Organization").Element("OrganizationCode").Value);
                // ErpContact stores ids in braces, and Guid.Parse followed by string formatting
                // drops them, so User3 is expected to hold the bare form.
                Assert.Equal("SYSPROContactId: " + Guid.Parse(carla.Element("ContactId").Value), store["Carla Diaz"]["User3"]);

                f.Run("CreateContactList", UseMapi);
                // A second list run after the sync shows all three contacts as InSynch, so the
                // links written in both directions are recognized.
                Assert.Equal(new[] { "InSynch", "InSynch", "InSynch" }, f.Values("Status"));
            }
        }

        [Theory, InlineData(true), InlineData(false)]
        public void SyncExplicitContacts_AllToSysproSendsANamedOutlookContactToTheErp(bool UseMapi)
        {
            // Customer 000020's name contains '&', written as &amp; in the data file, so name
            // matching has to work on the unescaped text.
            using (Fixture f = new Fixture(Anna, "<ArCustomer Customer='000020' Name='Smith &amp; Sons'/>"))
            {
                string carla = f.Outlook("Carla Diaz", "Email1Address=carla@bayside.example");
                // The back-end the settings choose, not the one an earlier call left.
                Helper.UseMAPI = !UseMapi;
                // Action 3 is expected to appear as SyncAction AllToSYSPRO, and IncludeDebug=true
                // makes the job log the method names checked below.
                f.Run("SyncExplicitContacts", UseMapi, "<SyncItems><Item><FullName>Carla Diaz</FullName><Email>carla@bayside.example</Email>"
                    + "<Organizations>Bayside Bikes;Smith &amp; Sons</Organizations><Values><Action>3</Action></Values></Item></SyncItems>", "IncludeDebug=true");
                string log = File.ReadAllText(Helper.LogDetails.LogFilePath);
                File.Delete(Helper.LogDetails.LogFilePath);
                // Helper.UseMAPI was set to the opposite value, so this passes only if the job
                // takes the back-end from the UseMAPI setting.
                Assert.Contains(UseMapi ? "OutlookContacts.LinkContactToSYSPROMapi" : "OutlookContacts2010.LinkContactToSYSPRO", log);
                XElement added = f.ErpContacts()["Carla Diaz"];
                string id = Guid.Parse(added.Element("ContactId").Value).ToString();
                Assert.Equal(new[] { id, "Carla Diaz", "Bayside Bikes;Smith & Sons", "AllToSYSPRO", "0" },
                    new[] { "ContactId", "FullName", "Organizations", "SyncAction", "ErrorCode" }.Select(t => f.Values(t).Single()));
                // Both names in the ';'-separated Organizations value resolve to customers, in the
                // order given.
                Assert.Equal(new[] { "000010", "000020" }, added.Element("Organizations").Elements().Select(o => o.Element("OrganizationCode").Value));
                Assert.Equal("carla@bayside.example", added.Element("EmailList").Elements().Single(e => e.Element("EmailType").Value == "1").Element("Email").Value);
                // The Outlook file itself gets the link to the new ERP contact.
                Assert.Equal("SYSPROContactId: " + id, Fixture.Item(carla)["User3"]);
            }
        }

        [Theory, InlineData(true), InlineData(false)]
        public void CreateContactsCompareList_WritesTheErpAndTheOutlookVersion(bool UseMapi)
        {
            using (Fixture f = new Fixture(Anna))
            {
                // The Outlook copy differs from the ERP record in JobTitle and adds a birthday.
                f.Outlook("Anna Berg", Fixture.Link(1), Fixture.User4, "JobTitle=Head Buyer", "Birthday=1980-04-03");
                // West of UTC, where a local date taken for UTC falls on the day before.
                Environment.SetEnvironmentVariable("TZ", "America/New_York");
                // ClearCachedData makes TimeZoneInfo re-read the local zone, so the TZ change
                // takes effect for the job.
                TimeZoneInfo.ClearCachedData();
                try
                {
                    f.Run("CreateContactsCompareList", UseMapi, "<Contact><ContactId>" + Fixture.Id(1) + "</ContactId><FullName>Anna Berg</FullName></Contact>");
                }
                finally
                {
                    // The zone is restored in finally, so later tests do not run in New York time
                    // even if Run throws.
                    Environment.SetEnvironmentVariable("TZ", null);
                    TimeZoneInfo.ClearCachedData();
                }
                string[] list = File.ReadAllLines(f.ListFile);
                // The list holds a SYSPROContact section at index 2 and an OutlookContact section
                // after it; each line is a property name padded to 40 characters, followed by its
                // value.
                int outlook = Array.IndexOf(list, "OutlookContact");
                Assert.Equal(2, Array.IndexOf(list, "SYSPROContact"));
                Assert.True(outlook > 2);
                Assert.Contains("JobTitle".PadRight(40) + "Buyer", list.Take(outlook));
                Assert.Contains("JobTitle".PadRight(40) + "Head Buyer", list.Skip(outlook));
                // Under UTC-5, a local date wrongly read as UTC would print 1980-04-02 here
                // instead of 1980-04-03.
                Assert.Contains("DateOfBirth".PadRight(40) + "1980-04-03", list.Skip(outlook));
                // FullName appears once in each of the two sections.
                Assert.Equal(2, list.Count(l => l == "FullName".PadRight(40) + "Anna Berg"));
            }
        }

        /// <summary>
        /// A null folder means the links are cleared in every folder.
        /// </summary>
        [Theory, InlineData(true, null), InlineData(false, null), InlineData(true, "Clients"), InlineData(false, "Clients")]
        public void ClearSYSPROContactLinks_ClearsTheLinksOfOneFolderOrAll(bool UseMapi, string Folder)
        {
            using (Fixture f = new Fixture())
            {
                string anna = f.Outlook("Anna Berg", Fixture.Link(1), Fixture.User4);
                string ben = f.OutlookIn("Clients", "Ben Okafor", Fixture.Link(2), Fixture.User4);
                // The back-end is built directly, since ClearSYSPROContactLinks takes only the
                // folder name.
                IOutlookContacts outlook = UseMapi ? (IOutlookContacts)new OutlookContacts() : new OutlookContacts2010();
                outlook.ClearSYSPROContactLinks(Folder);
                foreach (string link in new[] { "User3", "User4" })
                {
                    // The Clients item loses both links in every case; a missing property counts
                    // as cleared.
                    Assert.Equal("", Fixture.Item(ben).TryGetValue(link, out string value) ? value : "");
                    // The default-folder item is cleared only when no folder is named.
                    Assert.Equal(Folder == null, !Fixture.Item(anna).TryGetValue(link, out value) || value == "");
                }
                // Clearing the links leaves the item's other properties in place.
                Assert.Equal("Ben Okafor", Fixture.Item(ben)["FullName"]);
            }
        }

        /// <summary>
        /// Message 100001 in the fixture data holds %1, %2 and %3; each extra argument fills the
        /// next placeholder, and unfilled placeholders stay as written.
        /// </summary>
        [Theory, InlineData(0, "Contact %1 was added to %2 by %3"), InlineData(1, "Contact Anna was added to %2 by %3"),
         InlineData(2, "Contact Anna was added to Bayside Bikes by %3"), InlineData(3, "Contact Anna was added to Bayside Bikes by ADMIN")]
        public void GetTranslatedMessage_FillsInUpToThreeParameters(int Parameters, string Expected)
        {
            using (Fixture f = new Fixture())
            {
                SYSPROInstance erp = f.Instance();
                string text = Parameters == 0 ? erp.GetTranslatedMessage("100001") : Parameters == 1 ? erp.GetTranslatedMessage("100001", "Anna")
                    : Parameters == 2 ? erp.GetTranslatedMessage("100001", "Anna", "Bayside Bikes") : erp.GetTranslatedMessage("100001", "Anna", "Bayside Bikes", "ADMIN");
                // The session is closed before the assertion, so it is released even when the
                // assertion fails.
                erp.DisposeSYSPROInstance();
                Assert.Equal(Expected, text);
            }
        }

        [Fact]
        public void CallBusinessObjectQueryFileToClient_WritesTheReplyToTheLocalFile()
        {
            using (Fixture f = new Fixture())
            {
                // The name contains a space and '&', which must be escaped when the path goes into
                // the parameter XML that the session parses.
                string file = Path.Combine(f.Root, "reply & result.xml");
                SYSPROInstance erp = f.Instance();
                // The query selects the customer named Bayside Bikes, and the reply goes to the
                // client-side file as well as back to the caller.
                string reply = erp.CallBusinessObjectQueryFileToClient("COMFND", "<Query><TableName>ArCustomer</TableName><Columns><Column>Customer</Column></Columns>"
                    + "<Where><Expression><Column>Name</Column><Condition>EQ</Condition><Value>Bayside Bikes</Value></Expression></Where></Query>", file);
                erp.DisposeSYSPROInstance();
                Assert.Equal("000010", XElement.Load(file).Element("Row").Element("Customer").Value);
                // Both sides are reparsed, so only the XML content is compared, not its
                // formatting.
                Assert.Equal(XElement.Load(file).ToString(), XElement.Parse(reply).ToString());
            }
        }

        [Fact]
        public void CallBusinessObjectPostFileToServer_PostsTheLocalFileAsInput()
        {
            using (Fixture f = new Fixture())
            {
                string file = Path.Combine(f.Root, "contact.xml");
                File.WriteAllText(file, "<PostContact><Item><FullName>Dana Fox</FullName><Customers><Customer>000010</Customer></Customers></Item></PostContact>");
                SYSPROInstance erp = f.Instance();
                // ContactIdType {generate} asks for a new id, so the reply's ContactId must match
                // the one stored with Dana's record.
                string reply = erp.CallBusinessObjectPostFileToServer("CMSTCO", "<PostContact><Parameters><ActionType>A</ActionType><ContactIdType>{generate}</ContactIdType></Parameters></PostContact>", file);
                erp.DisposeSYSPROInstance();
                XElement dana = f.ErpContacts()["Dana Fox"];
                Assert.Equal(dana.Element("ContactId").Value, XElement.Parse(reply).Element("ContactId").Value);
                Assert.Equal("000010", dana.Element("Organizations").Element("Organization").Element("OrganizationCode").Value);
            }
        }
    }
}
