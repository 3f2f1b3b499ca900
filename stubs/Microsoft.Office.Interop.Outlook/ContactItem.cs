// Stand-in for Outlook's ContactItem (Microsoft.Office.Interop.Outlook): one contact file of
// OutlookStore, each property kept under its own name there, so the MAPI33 stand-in reads the same
// data. Text never set reads as null, a date never set as DateTime.MinValue; a date reads as the
// local time with DateTimeKind.Unspecified, as a COM date arrives.
using System;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using OutlookStore;

namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>
    /// A COM object to Mono (see ComBase.il), so Marshal.ReleaseComObject takes it and leaves it usable.
    /// </summary>
    public class ContactItem : ComBase
    {
        internal const string ContactClass = "IPM.Contact";
        private readonly StoreItem item;

        static ContactItem()
        {
            ExtensibleClassFactory.RegisterObjectCreationCallback(a => Marshal.GetIUnknownForObject(new object()));
        }

        internal ContactItem(StoreItem Item)
        {
            item = Item;
        }

        internal static bool IsContact(StoreItem Item)
        {
            return Item["MessageClass"] == ContactClass;
        }

        /// <summary>
        /// Writes the contact to its folder and stamps LastModificationTime.
        /// </summary>
        public void Save()
        {
            item.Save();
        }

        public DateTime LastModificationTime
        {
            get
            {
                string text = item["LastModificationTime"];
                return text == null ? DateTime.MinValue : DateTime.SpecifyKind(DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind).ToLocalTime(), DateTimeKind.Unspecified);
            }
        }

        /// <summary>
        /// Stored as yyyy-MM-dd; DateTime.MinValue means no birthday and removes it.
        /// </summary>
        public DateTime Birthday
        {
            get
            {
                string text = item["Birthday"];
                // A birthday that was never set reads as DateTime.MinValue in this stub, while
                // Outlook gives 1 January 4501 as its "no date" value.
                return text == null ? DateTime.MinValue : DateTime.ParseExact(text, "yyyy-MM-dd", CultureInfo.InvariantCulture);
            }
            set { item["Birthday"] = value == DateTime.MinValue ? null : value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture); }
        }

        /// <summary>
        /// Stored as Female, Male or Unspecified; absent reads as olUnspecified.
        /// </summary>
        public OlGender Gender
        {
            get
            {
                string text = item["Gender"];
                return text == "Female" ? OlGender.olFemale : text == "Male" ? OlGender.olMale : OlGender.olUnspecified;
            }
            set { item["Gender"] = value == OlGender.olFemale ? "Female" : value == OlGender.olMale ? "Male" : "Unspecified"; }
        }

        /// <summary>
        /// Set as the names joined by ';' (as stored); read as the names joined by the list separator
        /// and a space.
        /// </summary>
        public string Companies
        {
            get
            {
                string text = item["Companies"];
                return text == null ? null : text.Replace(";", ListSeparator + " ");
            }
            set { item["Companies"] = value; }
        }

        /// <summary>
        /// The list separator of the regional settings (sList under HKEY_CURRENT_USER\Control Panel\International), ',' without one.
        /// </summary>
        private static char ListSeparator
        {
            get
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey("Control Panel\\International", false))
                {
                    string separator = key == null ? null : key.GetValue("sList") as string;
                    return string.IsNullOrEmpty(separator) ? ',' : separator[0];
                }
            }
        }

        public bool HasPicture
        {
            get { return !string.IsNullOrEmpty(item["Picture"]); }
        }

        /// <summary>
        /// Copies the picture into the contact's folder as its entry id plus ".png" and keeps that path.
        /// </summary>
        public void AddPicture(string Path)
        {
            // The picture is kept as a copied file beside the contact, and the Picture property
            // holds that file's path; Outlook instead stores a contact's picture as an attachment
            // of the item.
            string copy = System.IO.Path.Combine(item.Folder.Path, item.EntryId + ".png");
            File.Copy(Path, copy, true);
            item["Picture"] = copy;
        }

        public void RemovePicture()
        {
            if (HasPicture)
            {
                File.Delete(item["Picture"]);
                item["Picture"] = null;
            }
        }

        public string FullName { get { return item["FullName"]; } set { item["FullName"] = value; } }
        public string FirstName { get { return item["FirstName"]; } set { item["FirstName"] = value; } }
        public string MiddleName { get { return item["MiddleName"]; } set { item["MiddleName"] = value; } }
        public string LastName { get { return item["LastName"]; } set { item["LastName"] = value; } }
        public string Suffix { get { return item["Suffix"]; } set { item["Suffix"] = value; } }
        public string Title { get { return item["Title"]; } set { item["Title"] = value; } }
        public string NickName { get { return item["NickName"]; } set { item["NickName"] = value; } }
        public string Language { get { return item["Language"]; } set { item["Language"] = value; } }
        public string Spouse { get { return item["Spouse"]; } set { item["Spouse"] = value; } }
        public string GovernmentIDNumber { get { return item["GovernmentIDNumber"]; } set { item["GovernmentIDNumber"] = value; } }
        public string User3 { get { return item["User3"]; } set { item["User3"] = value; } }
        public string User4 { get { return item["User4"]; } set { item["User4"] = value; } }
        public string Body { get { return item["Body"]; } set { item["Body"] = value; } }
        public string JobTitle { get { return item["JobTitle"]; } set { item["JobTitle"] = value; } }
        public string Department { get { return item["Department"]; } set { item["Department"] = value; } }
        public string OfficeLocation { get { return item["OfficeLocation"]; } set { item["OfficeLocation"] = value; } }
        public string ManagerName { get { return item["ManagerName"]; } set { item["ManagerName"] = value; } }
        public string AssistantName { get { return item["AssistantName"]; } set { item["AssistantName"] = value; } }
        public string CompanyName { get { return item["CompanyName"]; } set { item["CompanyName"] = value; } }

        public string BusinessAddressPostOfficeBox { get { return item["BusinessAddressPostOfficeBox"]; } set { item["BusinessAddressPostOfficeBox"] = value; } }
        public string BusinessAddressStreet { get { return item["BusinessAddressStreet"]; } set { item["BusinessAddressStreet"] = value; } }
        public string BusinessAddressCity { get { return item["BusinessAddressCity"]; } set { item["BusinessAddressCity"] = value; } }
        public string BusinessAddressState { get { return item["BusinessAddressState"]; } set { item["BusinessAddressState"] = value; } }
        public string BusinessAddressPostalCode { get { return item["BusinessAddressPostalCode"]; } set { item["BusinessAddressPostalCode"] = value; } }
        public string BusinessAddressCountry { get { return item["BusinessAddressCountry"]; } set { item["BusinessAddressCountry"] = value; } }
        public string HomeAddressPostOfficeBox { get { return item["HomeAddressPostOfficeBox"]; } set { item["HomeAddressPostOfficeBox"] = value; } }
        public string HomeAddressStreet { get { return item["HomeAddressStreet"]; } set { item["HomeAddressStreet"] = value; } }
        public string HomeAddressCity { get { return item["HomeAddressCity"]; } set { item["HomeAddressCity"] = value; } }
        public string HomeAddressState { get { return item["HomeAddressState"]; } set { item["HomeAddressState"] = value; } }
        public string HomeAddressPostalCode { get { return item["HomeAddressPostalCode"]; } set { item["HomeAddressPostalCode"] = value; } }
        public string HomeAddressCountry { get { return item["HomeAddressCountry"]; } set { item["HomeAddressCountry"] = value; } }
        public string OtherAddressPostOfficeBox { get { return item["OtherAddressPostOfficeBox"]; } set { item["OtherAddressPostOfficeBox"] = value; } }
        public string OtherAddressCity { get { return item["OtherAddressCity"]; } set { item["OtherAddressCity"] = value; } }
        public string OtherAddressState { get { return item["OtherAddressState"]; } set { item["OtherAddressState"] = value; } }
        public string OtherAddressPostalCode { get { return item["OtherAddressPostalCode"]; } set { item["OtherAddressPostalCode"] = value; } }
        public string OtherAddressCountry { get { return item["OtherAddressCountry"]; } set { item["OtherAddressCountry"] = value; } }

        public string BusinessTelephoneNumber { get { return item["BusinessTelephoneNumber"]; } set { item["BusinessTelephoneNumber"] = value; } }
        public string BusinessFaxNumber { get { return item["BusinessFaxNumber"]; } set { item["BusinessFaxNumber"] = value; } }
        public string MobileTelephoneNumber { get { return item["MobileTelephoneNumber"]; } set { item["MobileTelephoneNumber"] = value; } }
        public string AssistantTelephoneNumber { get { return item["AssistantTelephoneNumber"]; } set { item["AssistantTelephoneNumber"] = value; } }
        public string OtherTelephoneNumber { get { return item["OtherTelephoneNumber"]; } set { item["OtherTelephoneNumber"] = value; } }
        public string HomeTelephoneNumber { get { return item["HomeTelephoneNumber"]; } set { item["HomeTelephoneNumber"] = value; } }

        public string Email1Address { get { return item["Email1Address"]; } set { item["Email1Address"] = value; } }
        public string Email1AddressType { get { return item["Email1AddressType"]; } set { item["Email1AddressType"] = value; } }
        public string Email1DisplayName { get { return item["Email1DisplayName"]; } set { item["Email1DisplayName"] = value; } }
        public string BusinessHomePage { get { return item["BusinessHomePage"]; } set { item["BusinessHomePage"] = value; } }
    }
}
