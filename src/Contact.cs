/*
 * Holds one contact record as a flat set of mostly string properties and compares two records
 * field by field, logging the field where they first differ. Compare walks name, organization,
 * address, phone, email and website fields in a fixed order. It picks a matcher for each kind of
 * field: exact text, case-insensitive text, digits only, or the address part of an email. The
 * description and setter properties convert between prefixed or raw text and the ContactId Guid
 * and the SYSPROCompany string, and throw an exception naming FullName when parsing fails.
 * SetNamedProperty and GetNamedProperty read and write properties by name through reflection,
 * splitting or joining the Organizations list and cutting Gender down to one character on the way
 * in.
 */
using System;
using System.Collections.Generic;

namespace DrameVia
{
    using System.Reflection;

    public class Contact
    {
        /// <summary>
        /// Text put in front of the company by SYSPROCompanyDescription and removed again by its
        /// setter, so company "Main" reads back as "SYSPROCompany: Main".
        /// </summary>
        public const string SYSPROCompanySuffix = "SYSPROCompany: ";
        /// <summary>
        /// Marker put before the Guid text by ContactIdDescription; its setter strips every
        /// occurrence of it before parsing the rest.
        /// </summary>
        public const string ContactIdSuffix = "SYSPROContactId: ";

        /// <summary>
        /// Starts as an empty string in both constructors; nothing else in this class reads or sets
        /// it.
        /// </summary>
        public string SYSPROError { get; set; }

        public string ContactIdDescription
        {
            get
            {
                return Contact.ContactIdSuffix + this.ContactId.ToString();
            }
            set
            {
                // Any parse failure, such as text that is not a Guid once the marker is gone, is
                // rethrown as a plain Exception whose message names FullName, so the caller can
                // tell which contact held the bad id.
                try
                {
                    // Null or empty text resets the id to Guid.Empty instead of failing.
                    if (string.IsNullOrEmpty(value))
                    {
                        this.ContactId = Guid.Empty;
                    }
                    else
                    {
                        // Replace removes the marker wherever it appears, so text with or without
                        // the marker parses the same way; new Guid accepts the usual forms, such
                        // as hyphenated digits or digits in braces.
                        this.ContactId = new Guid(value.Replace(ContactIdSuffix, ""));
                    }
                }
                catch (Exception Ex)
                {
                    throw new Exception(string.Format("Error parsing contact with FullName \"{0}\": {1}",this.FullName, Ex.Message));
                }
            }

        }

        /// <summary>
        /// Write-only counterpart of ContactIdDescription for a bare Guid string with no marker;
        /// because it has no getter, GetNamedProperty cannot read it by name.
        /// </summary>
        public string ContactIdGuidSetter
        {
            set
            {
                try
                {
                    if(string.IsNullOrEmpty(value))
                    {
                        this.ContactId = Guid.Empty;
                    }
                    else
                    {
                        // No marker is stripped here, so text that still carries the prefix fails
                        // to parse and ends up in the catch below.
                        this.ContactId = new Guid(value);
                    }
                   
                }
                catch (Exception Ex)
                {
                    throw new Exception(string.Format("Error parsing contact with FullName \"{0}\": {1}", this.FullName, Ex.Message));
                }
                
            }
        }

        public Guid ContactId { get; set; }

        public string SYSPROCompanyDescription 
        {
            get
            {
                // When SYSPROCompany is null, concatenation treats it as empty and the result is
                // just the prefix.
                return SYSPROCompanySuffix + SYSPROCompany;                
            }
            set
            {

                //prefix: "SYSPROCompany: " + SYSPROCompany
                if (string.IsNullOrEmpty(value))
                {
                    // Empty input leaves the company null rather than empty; CompareStrs treats
                    // null and empty as equal, so both forms compare the same.
                    this.SYSPROCompany = null;
                    return;
                }

                // Only the prefix is removed, so "SYSPROCompany: Main" becomes "Main"; text
                // without the prefix is stored as it is.
                this.SYSPROCompany = value.Replace(SYSPROCompanySuffix, "");
            }
        }

        public string SYSPROCompany { get; set; }

        // Core Properties Group


        public string FullName { get; set; }

        // Person/Vendor

        public string GovernmentId { get; set; }

        // Name Group
        public string Title { get; set; }
        /// <summary>
        /// The name fields checked in Compare go through CompareStrs, so they must match exactly,
        /// case included.
        /// </summary>
        public string FirstName { get; set; }
        public string MiddleName { get; set; }
        public string LastName { get; set; }
        public string Suffix { get; set; }
        public string PreferredName { get; set; }
        /// <summary>
        /// SetNamedProperty keeps only the first character of a longer string, so "Female" is
        /// stored as "F".
        /// </summary>
        public string Gender { get; set; }

        // DateTime
        public string DateOfBirth { get; set; }

        // Detail Group

        public string PreferredLanguage { get; set; }

        // Organization Group

        public string JobTitle { get; set; }
        public string Department { get; set; }
        public string Office { get; set; }
        public string ManagerName { get; set; }
        public string AssistantName { get; set; }
        public string PartnerName { get; set; }

        // Companies / Affiliations

        public List<string> Organizations { get; set; }

        // Comment Group

        public string Comment { get; set; }

        // Image Group

        public string ContactImagePath { get; set; }

        // Date Modified (Not Compared)

        public string DateModified { get; set; }

        // Linked Status between CRM and System

        public ContactLinkedStatus LinkedStatus { get; set; }

        // -----------------------------------------------
        // Address Integration
        // -----------------------------------------------

        // Work Physical Address

        public string WorkPhysicalAddressBuilding { get; set; }
        /// <summary>
        /// The address parts checked in Compare use CompareStrsIgnoreCase, so "main st" matches
        /// "MAIN ST".
        /// </summary>
        public string WorkPhysicalAddressStreet { get; set; }
        public string WorkPhysicalAddressCity { get; set; }
        public string WorkPhysicalAddressState { get; set; }
        public string WorkPhysicalAddressCountry { get; set; }
        public string WorkPhysicalAddressZip { get; set; }

        // Work Postal Address

        public string WorkPostalAddressBuilding { get; set; }
        public string WorkPostalAddressZip { get; set; }
        public string WorkPostalAddressState { get; set; }
        public string WorkPostalAddressCity { get; set; }
        public string WorkPostalAddressCountry { get; set; }

        // Home Physical Address

        public string HomePhysicalAddressBuilding { get; set; }
        public string HomePhysicalAddressStreet { get; set; }
        public string HomePhysicalAddressCity { get; set; }
        public string HomePhysicalAddressState { get; set; }
        public string HomePhysicalAddressCountry { get; set; }
        public string HomePhysicalAddressZip { get; set; }



        // Phone/Email Integration

        // Work Phone

        public string Workphonenumber { get; set; }

        // Home Phone

        public string Homephonenumber { get; set; }

        // Mobile Phone

        public string Mobilecell { get; set; }

        // Assistant Phone

        public string Assistantsphonenumber { get; set; }

        // Partner Phone

        public string Partnersphonenumber { get; set; }

        // Fax Number

        public string Workfaxnumber { get; set; }

        // Email Address

        public string Workemail { get; set; }

        // Website

        public string Website { get; set; }

        // -----------------------------------------------
        // End Address Integration
        // -----------------------------------------------

        public Contact(string ContactId, string FullName, ContactLinkedStatus LinkedStatus)
        {
            // The id text is parsed before FullName is assigned, so if parsing fails the wrapped
            // message shows FullName as empty quotes; a null id throws ArgumentNullException and
            // malformed text throws FormatException, and both are wrapped.
            try
            {
                this.ContactId = new Guid(ContactId);
                this.LinkedStatus = LinkedStatus;
                this.FullName = FullName;
                // Organizations starts as an empty list, so Compare and GetNamedProperty have a
                // list to merge even when no organization was set.
                this.Organizations = new List<string>(); // For compare
                this.SYSPROError = string.Empty;
            }
            catch (Exception Ex)
            {
                throw new Exception(string.Format("Error parsing contact with FullName \"{0}\": {1}", this.FullName, Ex.Message));
            }
        }

        public Contact()
        {
            try
            {
                // The parameterless form leaves ContactId at Guid.Empty and the text fields null;
                // only the error text and the organizations list are set.
                this.SYSPROError = string.Empty;
                this.Organizations = new List<string>(); // For compare
            }
            catch (Exception Ex)
            {
                throw new Exception(string.Format("Error parsing contact with FullName \"{0}\": {1}", this.FullName, Ex.Message));
            }
        }

        // Used for compare
        public bool CompareStrs(string a, string b, string FieldName)
        {
            // String == compares content ordinally, so identical text or two nulls match at once.
            if (a==b)
            {
                return true;
            }

            if (a != b)
            {
                // A null and an empty string count as the same value, so a field missing on one
                // side and blank on the other is not reported.
                if(a==null && b == string.Empty)
                {
                    return true;
                }

                if (a == string.Empty && b == null)
                {
                    return true;
                }


                // A mismatch writes one log line naming the field, both values and this contact's
                // FullName, then returns false.
                Helper.LogDetails.LogMessage(string.Format("Compare Field Mismatch for Contact '{3}': '{0}' - Value1: '{1}' - Value2: '{2}'", FieldName, a, b, this.FullName));
                return false;
            }

            Helper.LogDetails.LogMessage(string.Format("Compare Field Mismatch for Contact '{3}': '{0}' - Value1: '{1}' - Value2: '{2}'", FieldName, a, b, this.FullName));

            return false; // We shouldn't get here
        }

        // Used for compare
        public bool CompareStrsIgnoreCase(string a, string b, string FieldName)
        {
            if (a == b)
            {
                return true;
            }

            if (a != b)
            {
                // As in CompareStrs, null and empty are treated as the same value.
                if (a == null && b == string.Empty)
                {
                    return true;
                }

                if (a == string.Empty && b == null)
                {
                    return true;
                }

                if (a != null && b != null)
                {
                    // Both values are upper-cased with the current culture and compared, so "Cape
                    // Town" and "CAPE TOWN" both become "CAPE TOWN"; this result is returned
                    // directly, so a mismatch found here writes no log line.
                    string UpperA = a.ToUpper();
                    string UpperB = b.ToUpper();

                    return (UpperA == UpperB);
                }

                // Reached only when one side is null and the other is non-empty text.
                Helper.LogDetails.LogMessage(string.Format("Compare Field (Ignore Case) Mismatch for Contact '{3}': '{0}' - Value1: '{1}' - Value2: '{2}'", FieldName, a, b, this.FullName));
                return false;

            }

            Helper.LogDetails.LogMessage(string.Format("Compare Field (Ignore Case) Mismatch for Contact '{3}': '{0}' - Value1: '{1}' - Value2: '{2}'", FieldName, a, b, this.FullName));

            return false; // We shouldn't get here
        }

        // Used for compare
        public bool CompareNumber(string a, string b, string FieldName)
        {
            // Identical text, including two nulls, matches without any stripping.
            if (a == b)
            {
                return true;
            }

            // Compare just the numbers

            if (RemoveNonNumerics(a) == RemoveNonNumerics(b))
            {
                // Only digits are kept on each side, so "(011) 555-1234" and "011 555 1234" both
                // reduce to "0115551234" and match; null, empty and text with no digits all reduce
                // to empty and so match each other.
                return true;
            }

            Helper.LogDetails.LogMessage(string.Format("Compare Number Mismatch for Contact '{3}': '{0}' - Value1: '{1}' - Value2: '{2}'", FieldName, a, b, this.FullName));
            return false;
        }

        /// <summary>
        /// Builds the result by appending each character that char.IsNumber accepts, which includes
        /// Unicode numeric characters beyond 0-9; null or empty input returns an empty string.
        /// </summary>
        private static string RemoveNonNumerics(string InputString)
        {
            try
            {
                string ReturnVal = string.Empty;

                if (string.IsNullOrEmpty(InputString))
                {
                    return string.Empty;
                }

                foreach(char CurrentChar in InputString)
                {
                    if (char.IsNumber(CurrentChar))
                    {
                        ReturnVal += CurrentChar;
                    }
                }
                return ReturnVal;
            }
            catch (Exception ex)
            {
                
                throw ex;
            }
        }

        public string GetStartOfEmail(string emailIn)
        {
            try
            {
                int IndOfEmail = 0;
                // The address starts after the last space or bracket before the '@'.
                IndOfEmail = emailIn.LastIndexOfAny(new char[] { ' ', '(', '[' }, emailIn.IndexOf("@")) + 1;

                // Throws when there is no '@', because IndexOf returns -1. CompareEmails only
                // calls this after checking both values contain '@'.
                string startEmail = emailIn.Substring(IndOfEmail, emailIn.IndexOf("@") - IndOfEmail);
                // Lower-casing lets CompareEmails match addresses that differ only in case.
                startEmail = startEmail.ToLower();

                return startEmail;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public string GetEndOfEmail(string emailIn)
        {
            try
            {
                int IndOfEnd = 0;
                int IndEndOfEmail = 0;
                // The domain starts just past the first '@'; if there is no '@', IndexOf gives -1
                // and the start becomes 0.
                IndEndOfEmail = emailIn.IndexOf("@") + 1;
                IndOfEnd = emailIn.IndexOfAny(new char[] { ' ', ')', ']' }, IndEndOfEmail);

                if (IndOfEnd == -1)
                {
                    IndOfEnd = emailIn.Length;
                }

                string endEmail = emailIn.Substring(IndEndOfEmail, IndOfEnd - IndEndOfEmail);
                endEmail = endEmail.ToLower();

                return endEmail;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        // Used for compare
        public bool CompareEmails(string a, string b, string FieldName)
        {
            try
            {
                

                // Equal strings, including two nulls, match before any parsing.
                if (a == b)
                {
                    return true;
                }
                
                if (a != b)
                {
                    if (a == null && b == string.Empty)
                    {
                        return true;
                    }

                    if (a == string.Empty && b == null)
                    {
                        return true;
                    }

                    // If one side is null and the other is non-empty text, Contains throws
                    // NullReferenceException, which the catch below logs and turns into false.
                    if (a.Contains("@") && b.Contains("@"))
                    {
                        if (GetStartOfEmail(a) == GetStartOfEmail(b) && GetEndOfEmail(a) == GetEndOfEmail(b))
                        {
                            return true;
                        }      
                    }
                    else // One of the emails is invalid - no use in continuing
                    {
                        Helper.LogDetails.LogMessage(string.Format("Compare Email Mismatch for Contact '{3}': '{0}' - Value1: '{1}' - Value2: '{2}'", FieldName, a, b, this.FullName));
                        return false;
                    }


                    Helper.LogDetails.LogMessage(string.Format("Compare Email Mismatch for Contact '{3}': '{0}' - Value1: '{1}' - Value2: '{2}'", FieldName, a, b, this.FullName));
                    return false;

                }
                Helper.LogDetails.LogMessage(string.Format("Compare Email Mismatch for Contact '{3}': '{0}' - Value1: '{1}' - Value2: '{2}'", FieldName, a, b, this.FullName));
                return false; // We shouldn't get here
            }
            catch (Exception ex)
            {
                // Any exception raised while splitting the addresses is logged and counted as a
                // mismatch instead of reaching the caller.
                Helper.LogDetails.LogMessage("Compare Email Mismatch Error - " + ex.Message);

                Helper.LogDetails.LogMessage(string.Format("Compare Email Mismatch for Contact '{3}': '{0}' - Value1: '{1}' - Value2: '{2}'", FieldName, a, b, this.FullName));
                return false;
            }
        }

        public bool Compare(Contact Contact)
        {
            try
            {
                // Fields are checked in a fixed order and the first mismatch returns false, so
                // later fields are neither examined nor logged; the argument must not be null,
                // because reading its fields would throw and the catch below would wrap the error.
                if (!CompareStrs(this.Title, Contact.Title, "Title"))
                {
                    return false;
                }

                if (!CompareStrs(this.SYSPROCompany, Contact.SYSPROCompany, "SYSPROCompany"))
                {
                    return false;
                }

                if (!CompareStrs(this.FullName, Contact.FullName, "FullName"))
                {
                    return false;
                }

                if (!CompareStrs(this.GovernmentId, Contact.GovernmentId, "GovernmentId"))
                {
                    return false;
                }

                if (!CompareStrs(this.FirstName, Contact.FirstName, "FirstName"))
                {
                    return false;
                }

                if (!CompareStrs(this.LastName, Contact.LastName, "LastName"))
                {
                    return false;
                }

                if (!CompareStrs(this.MiddleName, Contact.MiddleName, "MiddleName"))
                {
                    return false;
                }

                if (!CompareStrs(this.Suffix, Contact.Suffix, "Suffix"))
                {
                    return false;
                }

                if (!CompareStrs(this.PreferredName, Contact.PreferredName, "PreferredName"))
                {
                    return false;
                }

                if (!CompareStrs(this.Gender, Contact.Gender, "Gender"))
                {
                    return false;
                }

                if (!CompareStrs(this.DateOfBirth, Contact.DateOfBirth, "DateOfBirth"))
                {
                    return false;
                }

                if (!CompareStrs(this.PreferredLanguage, Contact.PreferredLanguage, "PreferredLanguage"))
                {
                    return false;
                }

                if (!CompareStrs(this.Department, Contact.Department, "Department"))
                {
                    return false;
                }

                if (!CompareStrs(this.ManagerName, Contact.ManagerName, "ManagerName"))
                {
                    return false;
                }

                if (!CompareStrs(this.AssistantName, Contact.AssistantName, "AssistantName"))
                {
                    return false;
                }

                if (!CompareStrs(this.PartnerName, Contact.PartnerName, "PartnerName"))
                {
                    return false;
                }

                if (!CompareStrs(this.JobTitle, Contact.JobTitle, "JobTitle"))
                {
                    return false;
                }

                // Belongs to
                if (Helper.MergeListToString(this.Organizations) != Helper.MergeListToString(Contact.Organizations))
                {
                    // Organizations are compared by merging each list into one string with
                    // Helper.MergeListToString; a difference here returns false without this
                    // method writing a mismatch line.
                    return false;
                }



                // ####################################################
                // Address Integration
                // ####################################################

                // Work Physical Address


                if (!CompareStrsIgnoreCase(this.WorkPhysicalAddressBuilding, Contact.WorkPhysicalAddressBuilding, "WorkPhysicalAddressBuilding"))
                {
                    return false;
                }

                if (!CompareStrsIgnoreCase(this.WorkPhysicalAddressStreet, Contact.WorkPhysicalAddressStreet, "WorkPhysicalAddressStreet"))
                {
                    return false;
                }


                if (!CompareStrsIgnoreCase(this.WorkPhysicalAddressCity, Contact.WorkPhysicalAddressCity, "WorkPhysicalAddressCity"))
                {
                    return false;
                }

                if (!CompareStrsIgnoreCase(this.WorkPhysicalAddressState, Contact.WorkPhysicalAddressState, "WorkPhysicalAddressState"))
                {
                    return false;
                }

                if (!CompareStrsIgnoreCase(this.WorkPhysicalAddressCountry, Contact.WorkPhysicalAddressCountry, "WorkPhysicalAddressCountry"))
                {
                    return false;
                }

                if (!CompareStrsIgnoreCase(this.WorkPhysicalAddressZip, Contact.WorkPhysicalAddressZip, "WorkPhysicalAddressZip"))
                {
                    return false;
                }

                // Work Postal Address

                if (!CompareStrsIgnoreCase(this.WorkPostalAddressBuilding, Contact.WorkPostalAddressBuilding, "WorkPostalAddressBuilding"))
                {
                    return false;
                }

                if (!CompareStrsIgnoreCase(this.WorkPostalAddressZip, Contact.WorkPostalAddressZip, "WorkPostalAddressZip"))
                {
                    return false;
                }

                if (!CompareStrsIgnoreCase(this.WorkPostalAddressState, Contact.WorkPostalAddressState, "WorkPostalAddressState"))
                {
                    return false;
                }

                if (!CompareStrsIgnoreCase(this.WorkPostalAddressCity, Contact.WorkPostalAddressCity, "WorkPostalAddressCity"))
                {
                    return false;
                }

                // Home Physical Address


                if (!CompareStrsIgnoreCase(this.HomePhysicalAddressBuilding, Contact.HomePhysicalAddressBuilding, "HomePhysicalAddressBuilding"))
                {
                    return false;
                }

                if (!CompareStrsIgnoreCase(this.HomePhysicalAddressStreet, Contact.HomePhysicalAddressStreet, "HomePhysicalAddressStreet"))
                {
                    return false;
                }


                if (!CompareStrsIgnoreCase(this.HomePhysicalAddressCity, Contact.HomePhysicalAddressCity, "HomePhysicalAddressCity"))
                {
                    return false;
                }

                if (!CompareStrsIgnoreCase(this.HomePhysicalAddressState, Contact.HomePhysicalAddressState, "HomePhysicalAddressState"))
                {
                    return false;
                }

                if (!CompareStrsIgnoreCase(this.HomePhysicalAddressZip, Contact.HomePhysicalAddressZip, "HomePhysicalAddressZip"))
                {
                    return false;
                }

                // ####################################################
                // Phone / Email Integration
                // ####################################################

                // Items of type "Phone"

                if (!CompareNumber(this.Workphonenumber, Contact.Workphonenumber, "Workphonenumber"))
                {
                    // Phone and fax fields go through CompareNumber, so only their digits matter.
                    return false;
                }

                if (!CompareNumber(this.Homephonenumber, Contact.Homephonenumber, "Homephonenumber"))
                {
                    return false;
                }

                if (!CompareNumber(this.Mobilecell, Contact.Mobilecell, "Mobilecell"))
                {
                    return false;
                }

                if (!CompareNumber(this.Assistantsphonenumber, Contact.Assistantsphonenumber, "Assistantsphonenumber"))
                {
                    return false;
                }

                if (!CompareNumber(this.Partnersphonenumber, Contact.Partnersphonenumber, "Partnersphonenumber"))
                {
                    return false;
                }

                if (!CompareNumber(this.Workfaxnumber, Contact.Workfaxnumber, "Workfaxnumber"))
                {
                    return false;
                }

                // Work Email

                if (!CompareEmails(this.Workemail, Contact.Workemail, "Workemail"))
                {
                    // The work email uses CompareEmails, which ignores case and any display text
                    // around the address.
                    return false;
                }

                // Website

                if (!CompareStrs(this.Website, Contact.Website, "Website"))
                {
                    // The website is compared exactly, case included, unlike the address fields.
                    return false;
                }


                // ####################################################
                // End Address Integration
                // ####################################################

                return true;

                
            }
            catch (Exception Ex)
            {
                // Any exception from a comparison, such as one caused by a null argument, is
                // rethrown with this contact's FullName in the message.
                throw new Exception(string.Format("Error parsing contact with FullName \"{0}\": {1}", this.FullName, Ex.Message));
            }
        }
        
        public void SetNamedProperty(string NamedProp, object Value)
        {
            try
            {
                // GetProperty matches a public property by its exact, case-sensitive name and
                // returns null when none exists; the SetValue call below then throws, and the
                // error is wrapped with FullName.
                PropertyInfo PI = typeof(Contact).GetProperty(NamedProp);

                // Handle special conditions
                // Gender needs to be a single char
                if(NamedProp == "Gender" && Value is string && ((Value as string).Length > 1))
                {
                    // For example, "Male" becomes "M"; a one-character or empty string is kept as
                    // given.
                    Value = (Value as string)[0].ToString();
                    
                }

                if(NamedProp == "Organizations" && Value is string)
                {
                    // A semicolon-separated string becomes a list, so "A;B" gives two entries; no
                    // trimming is done, and an empty string gives one empty entry.
                    List<string> SeparatedOrgs = new List<string>((Value as string).Split(new char[] { ';' }));
                    Value = SeparatedOrgs;
                }

                // Apart from the Organizations conversion above, the value must already match the
                // property's type, or SetValue throws; setting a description or setter property by
                // name also runs its parsing.
                PI.SetValue(this, Value, null);
            }
            catch (Exception Ex)
            {
                throw new Exception(string.Format("Error parsing contact with FullName \"{0}\": {1}", this.FullName, Ex.Message));
            }
        }

        public string GetNamedProperty(string NamedProp)
        {
            try
            {
                PropertyInfo PI = typeof(Contact).GetProperty(NamedProp);

                // Organizations is the one list property, so it is merged back into a single
                // string with Helper.MergeListToString.
                if(NamedProp == "Organizations")
                {
                    return Helper.MergeListToString(PI.GetValue(this, null) as List<string>);
                }

                // The as cast yields null for non-string properties such as ContactId or
                // LinkedStatus, so those read as null; a write-only property such as
                // ContactIdGuidSetter makes GetValue throw, and the error is wrapped.
                return PI.GetValue(this, null) as string;
            }
            catch (Exception Ex)
            {
                throw new Exception(string.Format("Error parsing contact with FullName \"{0}\": {1}", this.FullName, Ex.Message));
            }
        }
    }
}
