/*
 * Declares the action and link-status enumerations used in contact synchronisation, and an
 * interface for reading, adding, updating and linking Outlook Contact items in a named folder. The
 * interface holds signatures only. Its bulk add and update members take lookup dictionaries keyed
 * by Guid and by string, along with the folder name.
 */
using System;
using System.Collections.Generic;
using Microsoft.Office.Interop.Outlook;


namespace DrameVia
{
        #region Enums

    public enum ContactAction
    {
        None,
        SyncToOutlook,
        SyncToCMS,
        AddNewContactToOutlook,
        AddNewContactToCMS,
        Prompt,
        Resolve
    }

    /// <summary>
    /// Members carry explicit values 300 to 305, so casting one to int yields those numbers rather
    /// than 0 to 5; ContactAction members keep the default 0 to 6.
    /// </summary>
    public enum ContactLinkedStatus
    {
        InSynch = 300,
        OutOfSynch = 301,
        CMSOnly = 302,
        OutlookOnly = 303,
        UnlinkedMultiple = 304,
        Unlinked = 305
    }

    #endregion

    public interface IOutlookContacts
    {
        String GetDefaultFolder();
        List<String> GetContactsFolders(Boolean IncludeDefault);
        List<Contact> GetContacts(String CompanyId, String OutlookFolder);
        Contact GetContactExplicit(String ContactId, String FullName, String Email, String OutlookFolder);
        void AddNewContact(Contact NewContact, String OutlookFolder);
        void AddNewContacts(List<Contact> NewContact, Dictionary<Guid, Contact> LinkedContactsLookup, Contacts.SyncLinked SyncLinked, String OutlookFolder);
        List<Contact> UpdateContactsPrompt(List<Contact> NewContact, Dictionary<Guid, Contact> LinkedContactsLookup, Dictionary<String, List<Contact>> UnlinkedContactsLookup, String OutlookFolder);
        Boolean LinkContactToSYSPRO(String Fullname, String EmailAddress, Guid ContactId, String SYSPROCompany, String OutlookFolder);
        Boolean UpdateContact(Contact NewContact, String OutlookFolder);
        List<Contact> UpdateContacts(List<Contact> NewContact, Dictionary<Guid, Contact> LinkedContactsLookup, Dictionary<String, List<Contact>> UnlinkedContactsLookup, Contacts.SyncLinked SyncLinked, String OutlookFolder);
        void ClearSYSPROContactLinks(String OutlookFolder);


    }
}
