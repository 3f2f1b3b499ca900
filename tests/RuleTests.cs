// The rules, branches and error paths that the jobs rest on.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace DrameVia.Tests
{
    public class RuleTests
    {
        /// <summary>
        /// Both contacts share one id and name and differ only in status and the tested field, so
        /// each row checks that field's rule alone; the Title row also shows the status plays no
        /// part. Traced rows: phone "+1 (206) 555-0101" equals "12065550101", so only digits count;
        /// an address inside "(...)" or "[...]" is compared case-insensitively; city ignores case
        /// but FullName does not; null equals "" for Title but not an address for Workemail.
        /// </summary>
        [Theory]
        [InlineData("Title", null, "", true)]
        [InlineData("FullName", "Anna Berg", "anna berg", false)]
        [InlineData("WorkPhysicalAddressCity", "Bayside", "BAYSIDE", true)]
        [InlineData("HomePhysicalAddressStreet", "1 Harbour Rd", "2 harbour rd", false)]
        [InlineData("Workphonenumber", "+1 (206) 555-0101", "12065550101", true)]
        [InlineData("Mobilecell", "082 555 0199", "082 555 0198", false)]
        [InlineData("Workemail", "Anna Berg (anna@bayside.example)", "ANNA@Bayside.example", true)]
        [InlineData("Workemail", "Anna Berg [anna@bayside.example]", "anna@frames.example", false)]
        [InlineData("Workemail", "anna", "anna@bayside.example", false)]
        [InlineData("Workemail", null, "anna@bayside.example", false)]
        public void Compare_AppliesEachFieldsRule(string Field, string Value, string Other, bool Same)
        {
            Contact one = new Contact(Fixture.Id(1), "Anna Berg", ContactLinkedStatus.CMSOnly);
            Contact two = new Contact(Fixture.Id(1), "Anna Berg", ContactLinkedStatus.OutlookOnly);
            // Field must name a public settable string property of Contact, or GetProperty gives
            // null and the row fails with a NullReferenceException rather than an assertion.
            typeof(Contact).GetProperty(Field).SetValue(one, Value);
            typeof(Contact).GetProperty(Field).SetValue(two, Other);
            Assert.Equal(Same, one.Compare(two));
        }

        /// <summary>
        /// The setter accepts the id with or without the "SYSPROContactId: " prefix, and "" yields
        /// Guid.Empty.
        /// </summary>
        [Theory, InlineData("SYSPROContactId: 00000000-0000-0000-0000-000000000001", 1), InlineData("00000000-0000-0000-0000-000000000001", 1), InlineData("", 0)]
        public void ContactIdDescription_TakesTheIdWithOrWithoutItsPrefix(string Text, int Id)
        {
            Contact contact = new Contact(Fixture.Id(9), "Anna Berg", ContactLinkedStatus.OutlookOnly) { ContactIdDescription = Text };
            Assert.Equal(Id == 0 ? Guid.Empty : new Guid(Fixture.Id(Id)), contact.ContactId);
            // The getter always rebuilds the prefix from ContactId, so even the empty row reads
            // back as the prefix plus Guid.Empty.
            Assert.Equal("SYSPROContactId: " + contact.ContactId, contact.ContactIdDescription);
        }

        [Fact]
        public void ContactIdDescription_ABadIdsErrorNamesTheFullName()
        {
            Contact contact = new Contact(Fixture.Id(9), "Anna Berg", ContactLinkedStatus.OutlookOnly);
            // ThrowsAny accepts any exception type; only the message start is fixed, naming the
            // contact's FullName before the parse detail.
            Exception error = Assert.ThrowsAny<Exception>(() => contact.ContactIdDescription = "SYSPROContactId: Anna");
            Assert.StartsWith("Error parsing contact with FullName \"Anna Berg\": ", error.Message);
        }

        [Fact]
        public void SetNamedProperty_CutsGenderToOneLetterAndSplitsOrganizations()
        {
            // Gender "Female" is stored as "F", and Organizations text is split on ';' into a list
            // that GetNamedProperty joins back unchanged.
            Contact contact = new Contact();
            contact.SetNamedProperty("Gender", "Female");
            contact.SetNamedProperty("Organizations", "Bayside Bikes;Frame Makers Ltd");
            Assert.Equal("F", contact.Gender);
            Assert.Equal(new[] { "Bayside Bikes", "Frame Makers Ltd" }, contact.Organizations);
            Assert.Equal("Bayside Bikes;Frame Makers Ltd", contact.GetNamedProperty("Organizations"));
        }

        // ERP: Anna, Ben, Cara, Dan, Eve. Outlook: Anna linked and equal (InSynch), Ben linked with
        // another JobTitle (OutOfSynch), Dan once (Unlinked), Eve twice (UnlinkedMultiple), and the
        // Outlook-only Finn (a known customer), Gus (no organization), Hal (an unknown one). Cara is
        // CMSOnly. Settings: SyncToOutlook SyncToCms SyncToCmsAllowNew SyncToCmsAllowChg SyncDuplicates SyncLinked.
        [Theory]
        [InlineData("0 0 0 0 1 0", "None SyncToOutlook AddNewContactToOutlook SyncToOutlook Resolve3 AddNewContactToCMS Resolve0 Resolve0")]
        [InlineData("0 0 0 0 1 1", "None SyncToCMS AddNewContactToOutlook SyncToCMS Resolve3 AddNewContactToCMS Resolve0 Resolve0")]
        [InlineData("0 0 0 1 1 1", "None None AddNewContactToOutlook None Resolve3 None None None")]
        [InlineData("0 1 0 0 1 1", "None None AddNewContactToOutlook None Resolve3 None None None")]
        [InlineData("0 0 1 0 1 0", "None SyncToOutlook AddNewContactToOutlook SyncToOutlook Resolve3 None None None")]
        [InlineData("2 0 0 0 1 0", "None None None SyncToCMS Resolve3 AddNewContactToCMS Resolve0 Resolve0")]
        [InlineData("0 0 0 0 0 0", "None SyncToOutlook AddNewContactToOutlook AddNewContactToOutlook Resolve3 AddNewContactToCMS Resolve0 Resolve0")]
        [InlineData("0 0 0 0 2 0", "None SyncToOutlook AddNewContactToOutlook Prompt Resolve3 AddNewContactToCMS Resolve0 Resolve0")]
        public void CreateContactList_ChoosesEachStatussActionAsTheSettingsSay(string Settings, string Actions)
        {
            // Five ERP contacts with ids 1 to 5 feed the statuses described above; the Outlook
            // items are added in the order the expected rows list them.
            using (Fixture f = new Fixture(Fixture.ErpContact(1, "Anna", "Berg"), Fixture.ErpContact(2, "Ben", "Okafor"),
                Fixture.ErpContact(3, "Cara", "Lund"), Fixture.ErpContact(4, "Dan", "Moss"), Fixture.ErpContact(5, "Eve", "Ng")))
            {
                f.Outlook("Anna Berg", Fixture.Link(1), Fixture.User4);
                f.Outlook("Ben Okafor", Fixture.Link(2), Fixture.User4, "JobTitle=Chief");
                f.Outlook("Dan Moss");
                f.Outlook("Eve Ng");
                // A second "Eve Ng" with another email makes Eve UnlinkedMultiple; she still
                // appears as one row in the list.
                f.Outlook("Eve Ng", "Email1Address=eve@example.org");
                f.Outlook("Finn Ray", "Companies=Bayside Bikes");
                f.Outlook("Gus Hill");
                f.Outlook("Hal Ives", "Companies=Nowhere Inc");
                string[] names = { "SyncToOutlook", "SyncToCms", "SyncToCmsAllowNew", "SyncToCmsAllowChg", "SyncDuplicates", "SyncLinked" };
                // Each space-separated digit in Settings is paired by position with the six names,
                // e.g. "0 0 0 0 1 0" gives SyncDuplicates=1 and all others 0.
                f.Run("CreateContactList", true, "", Settings.Split(' ').Select((v, i) => names[i] + "=" + v).ToArray());

                // Actions holds one token per contact in the order of the Contact column. Tracing
                // the rows: SyncLinked=1 turns Ben and Dan from SyncToOutlook to SyncToCMS;
                // SyncToCms or SyncToCmsAllowChg set to 1 leaves Ben, Dan and the three
                // Outlook-only contacts at None; SyncDuplicates 0 sends Dan to
                // AddNewContactToOutlook and 2 to Prompt; Eve is Resolve3 and Anna None in every
                // row.
                string[] actions = Actions.Split(' ');
                Assert.Equal(new[] { "Anna Berg", "Ben Okafor", "Cara Lund", "Dan Moss", "Eve Ng", "Finn Ray", "Gus Hill", "Hal Ives" }, f.Values("Contact"));
                Assert.Equal(new[] { "InSynch", "OutOfSynch", "CMSOnly", "Unlinked", "UnlinkedMultiple", "OutlookOnly", "OutlookOnly", "OutlookOnly" }, f.Values("Status"));
                Assert.Equal(actions, f.Values("Action"));
                // StartsWith makes "Resolve" count Resolve3 and Resolve0 together, matching the
                // single Resolve total.
                Func<string, string> count = a => actions.Count(x => x.StartsWith(a)).ToString();
                // TotalOutlook is 8 because Eve's two items both count, while TotalCMS is the five
                // ERP contacts; the action totals follow each row's tokens.
                Assert.Equal(new[] { "8", "5", "3", "1", "1", "1", "1", "1", count("None"), count("Prompt"), count("Resolve"), count("SyncToCMS"),
                    count("SyncToOutlook"), count("AddNewContactToCMS"), count("AddNewContactToOutlook") },
                    new[] { "TotalOutlook", "TotalCMS", "OutlookOnly", "CMSOnly", "InSync", "OutOfSync", "UnlinkedMultiple", "Unlinked", "None", "Prompt",
                        "Resolve", "SyncToCMS", "SyncToOutlook", "NewContactsCMS", "NewContactsOutlk" }.Select(t => f.Values(t).Single()));
            }
        }

        /// <summary>
        /// Traced codes: an item with only an Email gives 7; an unknown ContactId or FullName gives
        /// 2; Gus Hill, known only to Outlook with an organization the ERP lacks, gives 4 for
        /// actions 3 and 5; Anna's real id gives 2 for actions 0 and 1 and 1 for action 2.
        /// </summary>
        [Theory]
        [InlineData("<Item><Email>carla@bayside.example</Email></Item>", "7")]
        [InlineData("<Item><ContactId>00000000-0000-0000-0000-000000000009</ContactId><Values><Action>0</Action></Values></Item>", "2")]
        [InlineData("<Item><ContactId>00000000-0000-0000-0000-000000000009</ContactId><Values><Action>2</Action></Values></Item>", "2")]
        [InlineData("<Item><FullName>Gus Hill</FullName><Values><Action>3</Action></Values></Item>", "4")]
        [InlineData("<Item><FullName>Gus Hill</FullName><Values><Action>5</Action></Values></Item>", "4")]
        [InlineData("<Item><FullName>Zoe Park</FullName><Values><Action>3</Action></Values></Item>", "2")]
        [InlineData("<Item><ContactId>00000000-0000-0000-0000-000000000001</ContactId><Values><Action>0</Action></Values></Item>", "2")]
        [InlineData("<Item><ContactId>00000000-0000-0000-0000-000000000001</ContactId><Values><Action>1</Action><JobTitle>Chief</JobTitle></Values></Item>", "2")]
        [InlineData("<Item><ContactId>00000000-0000-0000-0000-000000000001</ContactId><Values><Action>2</Action></Values></Item>", "1")]
        public void SyncExplicitContacts_WritesTheErrorCodeOfAnItemItCannotSync(string Item, string Code)
        {
            using (Fixture f = new Fixture(Fixture.ErpContact(1, "Anna", "Berg")))
            {
                f.Outlook("Gus Hill", "Companies=Nowhere Inc");
                f.Run("SyncExplicitContacts", true, "<SyncItems>" + Item + "</SyncItems>");
                Assert.Equal(new[] { Code }, f.Values("ErrorCode"));
                // Every row fails, so the ERP still holds only Anna and nothing was added.
                Assert.Equal(new[] { "Anna Berg" }, f.ErpContacts().Keys);
            }
        }

        /// <summary>
        /// Runs once through MAPI and once without, expecting the same result from both paths.
        /// </summary>
        [Theory, InlineData(true), InlineData(false)]
        public void SyncAll_ToTheErpOnly_LinksTheOneOutlookContactOfTheNameAndUpdatesTheErp(bool UseMapi)
        {
            using (Fixture f = new Fixture(Fixture.ErpContact(4, "Dan", "Moss")))
            {
                string dan = f.Outlook("Dan Moss", "JobTitle=Chief");
                // With SyncToOutlook=2 an unlinked ERP contact is synced to the ERP, as the
                // CreateContactList rows show for Dan.
                f.Run("SyncAll", UseMapi, "", "SyncToOutlook=2");
                // Linking writes the prefixed ERP id into the Outlook item's User3 field.
                Assert.Equal("SYSPROContactId: " + Fixture.Id(4), Fixture.Item(dan)["User3"]);
                Assert.Equal("Chief", f.ErpContacts()["Dan Moss"].Element("OrganizationInfo").Element("JobTitle").Value);
                // The one name match is linked directly, so nothing is left to resolve.
                Assert.Equal(new[] { "1", "0" }, new[] { "OWWithOutlook", "RequiringResolve" }.Select(t => f.Values(t).Single()));
            }
        }

        // With no ContactsFolder node every folder is synced, and a new contact goes to the default folder once.
        [Theory, InlineData(true, 1), InlineData(false, 1), InlineData(true, 2), InlineData(false, 2)]
        public void SyncAll_AllFolders_AddsANewContactOnlyToTheDefaultFolder(bool UseMapi, int SyncDuplicates)
        {
            // Anna exists only in the ERP; Ben is already linked and sits in the non-default
            // Clients folder.
            using (Fixture f = new Fixture(Fixture.ErpContact(1, "Anna", "Berg"), Fixture.ErpContact(2, "Ben", "Okafor")))
            {
                f.OutlookIn("Clients", "Ben Okafor", Fixture.Link(2), Fixture.User4);
                // "ContactsFolder" without "=" is the setting the comment above describes as
                // having no ContactsFolder node.
                f.Run("SyncAll", UseMapi, "", "ContactsFolder", "SyncDuplicates=" + SyncDuplicates);
                // Anna lands in the default folder only, and Ben is not copied there, for both
                // SyncDuplicates values.
                Assert.Equal(new[] { "Anna Berg" }, f.Items().Keys);
                Assert.Equal(new[] { "Ben Okafor" }, f.Items("Clients").Keys);
                Assert.Equal("1", f.Values("AddedToOutlook").Single());
            }
        }

        /// <summary>
        /// The first argument is the expected block and the rest are the names; empty and unknown
        /// names add nothing, and the four-name row shows one entry each under Accounts, Customers
        /// and Suppliers, in that order.
        /// </summary>
        [Theory]
        [InlineData("")]
        [InlineData("<Customers><Customer>X</Customer></Customers>", "<Customers><Customer>X</Customer></Customers>", "Bayside Bikes")]
        [InlineData("", "Nowhere Inc", "")]
        [InlineData("<Accounts><Account>ACC001</Account></Accounts><Customers><Customer>000010</Customer></Customers><Suppliers><Supplier>S001</Supplier></Suppliers>",
            "Frame Makers Ltd", "", "Bayside Bikes", "Outdoor Warehouse")]
        public void GetOrganizationList_BuildsTheKeyBlockOfTheNamesTheErpKnows(string Expected, params string[] Names)
        {
            using (Fixture f = new Fixture())
            {
                SYSPROInstance erp = f.Instance();
                string block = new SYSPROContacts(erp).GetOrganizationList(new List<string>(Names));
                // The instance is released before the assertion, after the block has been built.
                erp.DisposeSYSPROInstance();
                Assert.Equal(Expected, block);
            }
        }

        /// <summary>
        /// Each call is given input the business object rejects, and the text of its error
        /// description becomes the exception message unchanged.
        /// </summary>
        [Theory, InlineData(false), InlineData(true)]
        public void SYSPROInstance_RaisesTheTextOfAnErrorDescription(bool Post)
        {
            using (Fixture f = new Fixture())
            {
                SYSPROInstance erp = f.Instance();
                Exception error = Assert.ThrowsAny<Exception>(() => Post
                    ? erp.CallBusinessObjectPost("CMSTCO", "<PostContact><Item><FullName>Dana Fox</FullName></Item></PostContact>", "<PostContact><Parameters><ActionType>X</ActionType></Parameters></PostContact>")
                    : erp.CallBusinessObjectQuery("CMSQRO", "<Query><Key/></Query>"));
                erp.DisposeSYSPROInstance();
                Assert.Equal(Post ? "ActionType 'X' is not known." : "The Key gives neither ReturnAll Y, FullName nor ContactId.", error.Message);
            }
        }

        [Fact]
        public void SYSPROInstance_RefusesABaseDirectoryWithNoRegistryEntry()
        {
            using (Fixture f = new Fixture())
            {
                // A fresh directory under the fixture root has no registry BaseDir entry, so
                // building an instance on it must fail.
                string other = Directory.CreateDirectory(Path.Combine(f.Root, "other")).FullName;
                Exception error = Assert.Throws<InvalidProgramException>(() => f.Instance(other));
                Assert.Equal("SYSPRO CMS Sync is unable to find a valid BaseDir entry in the registry.", error.Message);
            }
        }

        /// <summary>
        /// Items are joined with ';' and no items give ""; with the flag set, "#sep#" inside an
        /// item becomes ", " as in "Smith#sep#Jones".
        /// </summary>
        [Theory, InlineData("", false), InlineData("a;b", false, "a", "b"), InlineData("Smith#sep#Jones;B", true, "Smith, Jones", "B")]
        public void MergeListToString_JoinsWithSemicolons(string Expected, bool ReplaceSeparator, params string[] Items)
        {
            // The one-argument overload is used when ReplaceSeparator is false, so that path is
            // tested as well as the flagged one.
            Assert.Equal(Expected, ReplaceSeparator ? Helper.MergeListToString(new List<string>(Items), true) : Helper.MergeListToString(new List<string>(Items)));
        }
    }
}
