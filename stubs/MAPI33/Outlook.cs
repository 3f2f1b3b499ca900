// Stand-in for the MAPI33 library's Outlook helpers (OutlookCommon, OutlookContact), which read
// and write Outlook contact items through MAPI. This one reads and writes the items of the shared
// Outlook store on disk (stubs/OutlookStore) under the property names of Outlook's ContactItem.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using OutlookStore;

namespace MAPI33.Helpers.Outlook
{
    public static class WellKnownValues
    {
        public enum PR_GENDER
        {
            Unspecified = 0,
            Female = 1,
            Male = 2
        }
    }

    public abstract class OutlookCommon
    {
        /// <summary>The item as an OutlookContact when it is a contact ("IPM.Contact"), else null.</summary>
        public static OutlookCommon Get(IMessage message)
        {
            StoreItem item = ((Message)message).Item;
            return item["MessageClass"] == OutlookContact.MessageClass ? OutlookContact.Read(item) : null;
        }
    }

    public class OutlookContact : OutlookCommon
    {
        internal const string MessageClass = "IPM.Contact";

        public ContactGeneral GeneralInfo { get; private set; } = new ContactGeneral();
        public ContactJob Job { get; private set; } = new ContactJob();
        public string Notes { get; set; }
        public string FileAs { get; set; }
        public string[] Companies { get; set; }
        public ContactAddresses Addresses { get; private set; } = new ContactAddresses();
        public ContactPhoneNumbers Phones { get; private set; } = new ContactPhoneNumbers();
        public ContactElectronicAddresses ElectronicAddresses { get; private set; } = new ContactElectronicAddresses();

        internal static OutlookContact Read(StoreItem item)
        {
            OutlookContact contact = new OutlookContact();
            ContactGeneral general = contact.GeneralInfo;
            general.DisplayName = item["FullName"];
            general.FirstName = item["FirstName"];
            general.MiddleName = item["MiddleName"];
            general.LastName = item["LastName"];
            general.Title = item["Title"];
            general.NameSuffix = item["Suffix"];
            DateTime birthday;
            if (DateTime.TryParseExact(item["Birthday"], "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out birthday))
            {
                general.Birthday = DateTime.SpecifyKind(birthday, DateTimeKind.Local);
            }
            general.Gender = item["Gender"] == "Female" ? WellKnownValues.PR_GENDER.Female : item["Gender"] == "Male" ? WellKnownValues.PR_GENDER.Male : WellKnownValues.PR_GENDER.Unspecified;
            general.GovernmentId = item["GovernmentIDNumber"];
            general.Language = item["Language"];
            general.Nickname = item["NickName"];
            general.SpouseName = item["Spouse"];
            general.User3 = item["User3"];
            general.User4 = item["User4"];
            string picture = item["Picture"];
            if (picture != null && File.Exists(picture))
            {
                general.Picture = Image.FromStream(new MemoryStream(File.ReadAllBytes(picture)));
            }

            contact.Job.JobTitle = item["JobTitle"];
            contact.Job.Department = item["Department"];
            contact.Job.OfficeLocation = item["OfficeLocation"];
            contact.Job.ManagerName = item["ManagerName"];
            contact.Job.AssistantName = item["AssistantName"];
            contact.Job.Company = item["CompanyName"];
            contact.Notes = item["Body"];
            contact.FileAs = item["FileAs"];
            string companies = item["Companies"];
            contact.Companies = companies == null ? null : companies.Length == 0 ? new string[0] : companies.Split(';');

            contact.Addresses.BusinessAddress.Read(item, "BusinessAddress");
            contact.Addresses.OtherAddress.Read(item, "OtherAddress");
            contact.Addresses.HomeAddress.Read(item, "HomeAddress");

            // A stored number comes back whole in LocalNumber.
            contact.Phones.BusinessPhoneNumber.LocalNumber = item["BusinessTelephoneNumber"];
            contact.Phones.BusinessFaxNumber.LocalNumber = item["BusinessFaxNumber"];
            contact.Phones.MobilePhoneNumber.LocalNumber = item["MobileTelephoneNumber"];
            contact.Phones.AssistantPhoneNumber.LocalNumber = item["AssistantTelephoneNumber"];
            contact.Phones.OtherPhoneNumber.LocalNumber = item["OtherTelephoneNumber"];
            contact.Phones.HomePhoneNumber.LocalNumber = item["HomeTelephoneNumber"];

            contact.ElectronicAddresses.Email1Address.DisplayName = item["Email1Address"];
            contact.ElectronicAddresses.BusinessHomePage = item["BusinessHomePage"];
            return contact;
        }

        /// <summary>
        /// Writes every field into the item and makes it a contact; a null field removes its
        /// property. The display name becomes the full name composed from the name parts. A
        /// picture is saved beside the item as "entry id.png". The item is stored on SaveChanges.
        /// </summary>
        public void Set(IMessage message)
        {
            StoreItem item = ((Message)message).Item;
            ContactGeneral general = GeneralInfo;
            general.DisplayName = ComposeFullName(general);
            item["MessageClass"] = MessageClass;
            item["FullName"] = general.DisplayName;
            item["FirstName"] = general.FirstName;
            item["MiddleName"] = general.MiddleName;
            item["LastName"] = general.LastName;
            item["Title"] = general.Title;
            item["Suffix"] = general.NameSuffix;
            item["Birthday"] = general.Birthday == DateTime.MinValue ? null : general.Birthday.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
            item["Gender"] = general.Gender.ToString();
            item["GovernmentIDNumber"] = general.GovernmentId;
            item["Language"] = general.Language;
            item["NickName"] = general.Nickname;
            item["Spouse"] = general.SpouseName;
            item["User3"] = general.User3;
            item["User4"] = general.User4;
            item["Picture"] = null;
            if (general.Picture != null)
            {
                string picture = Path.Combine(item.Folder.Path, item.EntryId + ".png");
                general.Picture.Save(picture, ImageFormat.Png);
                item["Picture"] = picture;
            }

            item["JobTitle"] = Job.JobTitle;
            item["Department"] = Job.Department;
            item["OfficeLocation"] = Job.OfficeLocation;
            item["ManagerName"] = Job.ManagerName;
            item["AssistantName"] = Job.AssistantName;
            item["CompanyName"] = Job.Company;
            item["Body"] = Notes;
            item["FileAs"] = FileAs;
            item["Companies"] = Companies == null ? null : string.Join(";", Companies);

            Addresses.BusinessAddress.Write(item, "BusinessAddress");
            Addresses.OtherAddress.Write(item, "OtherAddress");
            Addresses.HomeAddress.Write(item, "HomeAddress");

            // Each number is stored as its one text.
            item["BusinessTelephoneNumber"] = Phones.BusinessPhoneNumber.Text;
            item["BusinessFaxNumber"] = Phones.BusinessFaxNumber.Text;
            item["MobileTelephoneNumber"] = Phones.MobilePhoneNumber.Text;
            item["AssistantTelephoneNumber"] = Phones.AssistantPhoneNumber.Text;
            item["OtherTelephoneNumber"] = Phones.OtherPhoneNumber.Text;
            item["HomeTelephoneNumber"] = Phones.HomePhoneNumber.Text;

            item["Email1Address"] = ElectronicAddresses.Email1Address.DisplayName;
            item["BusinessHomePage"] = ElectronicAddresses.BusinessHomePage;
        }

        /// <summary>Title, first, middle and last names and suffix, joined as OutlookContacts.GetContactFullName joins them.</summary>
        private static string ComposeFullName(ContactGeneral name)
        {
            string fullName;
            if (string.IsNullOrEmpty(name.MiddleName))
            {
                fullName = name.Title + " " + name.FirstName + " " + name.LastName + " " + name.NameSuffix;
            }
            else if (string.IsNullOrEmpty(name.LastName))
            {
                fullName = name.Title + " " + name.FirstName + " " + name.MiddleName + " " + name.NameSuffix;
            }
            else if (string.IsNullOrEmpty(name.FirstName))
            {
                fullName = name.Title + " " + name.MiddleName + " " + name.LastName + " " + name.NameSuffix;
            }
            else
            {
                fullName = name.Title + " " + name.FirstName + " " + name.MiddleName + " " + name.LastName + " " + name.NameSuffix;
            }
            return fullName.Trim();
        }

        public class ContactGeneral
        {
            public string FirstName { get; set; }
            public string MiddleName { get; set; }
            public string LastName { get; set; }
            public string DisplayName { get; set; }
            public string Title { get; set; }
            public string NameSuffix { get; set; }
            /// <summary>DateTime.MinValue when there is none.</summary>
            public DateTime Birthday { get; set; } = DateTime.MinValue;
            public WellKnownValues.PR_GENDER Gender { get; set; }
            public string GovernmentId { get; set; }
            public string Language { get; set; }
            public string Nickname { get; set; }
            public string SpouseName { get; set; }
            public string User3 { get; set; }
            public string User4 { get; set; }
            public Image Picture { get; set; }
        }

        public class ContactJob
        {
            public string JobTitle { get; set; }
            public string Department { get; set; }
            public string OfficeLocation { get; set; }
            public string ManagerName { get; set; }
            public string AssistantName { get; set; }
            public string Company { get; set; }
        }

        public class ContactAddresses
        {
            public ContactAddress BusinessAddress { get; private set; } = new ContactAddress();
            public ContactAddress OtherAddress { get; private set; } = new ContactAddress();
            public ContactAddress HomeAddress { get; private set; } = new ContactAddress();

            public class ContactAddress
            {
                public string PostOfficeBox { get; set; }
                public string Street { get; set; }
                public string City { get; set; }
                public string State { get; set; }
                public string PostalCode { get; set; }

                internal void Read(StoreItem item, string prefix)
                {
                    PostOfficeBox = item[prefix + "PostOfficeBox"];
                    Street = item[prefix + "Street"];
                    City = item[prefix + "City"];
                    State = item[prefix + "State"];
                    PostalCode = item[prefix + "PostalCode"];
                }

                internal void Write(StoreItem item, string prefix)
                {
                    item[prefix + "PostOfficeBox"] = PostOfficeBox;
                    item[prefix + "Street"] = Street;
                    item[prefix + "City"] = City;
                    item[prefix + "State"] = State;
                    item[prefix + "PostalCode"] = PostalCode;
                }
            }
        }

        public class ContactElectronicAddresses
        {
            public ContactEmailAddress Email1Address { get; private set; } = new ContactEmailAddress();
            public string BusinessHomePage { get; set; }

            public class ContactEmailAddress
            {
                public string DisplayName { get; set; }
            }
        }

        public class ContactPhoneNumbers
        {
            public ContactPhoneNumber BusinessPhoneNumber { get; private set; } = new ContactPhoneNumber();
            public ContactPhoneNumber BusinessFaxNumber { get; private set; } = new ContactPhoneNumber();
            public ContactPhoneNumber MobilePhoneNumber { get; private set; } = new ContactPhoneNumber();
            public ContactPhoneNumber AssistantPhoneNumber { get; private set; } = new ContactPhoneNumber();
            public ContactPhoneNumber OtherPhoneNumber { get; private set; } = new ContactPhoneNumber();
            public ContactPhoneNumber HomePhoneNumber { get; private set; } = new ContactPhoneNumber();

            /// <summary>A number written as "+country (city) local x extension"; any part may be missing.</summary>
            public class ContactPhoneNumber
            {
                private static readonly Regex Form = new Regex(@"^\s*(?<country>\+\d+)?\s*(\((?<city>[^)]*)\))?\s*(?<local>.*?)\s*(?<extension>[xX]\s*\d+)?\s*$", RegexOptions.Singleline);

                /// <summary>With the leading "+".</summary>
                public string CountryCode { get; set; }
                /// <summary>Without the parentheses.</summary>
                public string CityCode { get; set; }
                public string LocalNumber { get; set; }
                /// <summary>
                /// With its "x", as in "x 12", so that OutlookContacts' StartsWith(Extension) test
                /// never takes leading digits off a local number.
                /// </summary>
                public string Extension { get; set; }

                public void Clear()
                {
                    CountryCode = null;
                    CityCode = null;
                    LocalNumber = null;
                    Extension = null;
                }

                public void FromString(string text)
                {
                    Match parts = Form.Match(text);
                    CountryCode = parts.Groups["country"].Value;
                    CityCode = parts.Groups["city"].Value;
                    LocalNumber = parts.Groups["local"].Value;
                    Extension = Regex.Replace(parts.Groups["extension"].Value, @"^[xX]\s*", "x ");
                }

                /// <summary>The number as stored: its text, or null when it has none.</summary>
                internal string Text
                {
                    get
                    {
                        string text = ToString();
                        return text.Length == 0 ? null : text;
                    }
                }

                public override string ToString()
                {
                    List<string> parts = new List<string>();
                    if (!string.IsNullOrEmpty(CountryCode))
                    {
                        parts.Add(CountryCode);
                    }
                    if (!string.IsNullOrEmpty(CityCode))
                    {
                        parts.Add("(" + CityCode + ")");
                    }
                    if (!string.IsNullOrEmpty(LocalNumber))
                    {
                        parts.Add(LocalNumber);
                    }
                    if (!string.IsNullOrEmpty(Extension))
                    {
                        parts.Add(Extension);
                    }
                    return string.Join(" ", parts);
                }
            }
        }
    }
}
