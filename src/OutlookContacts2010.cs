/*
 * Reads and writes Outlook contact items in the default contacts folder and its direct subfolders,
 * and maps them to and from Contact objects. Each public wrapper takes a folder name. Null means
 * the default folder followed by each subfolder that GetContactsFolders lists, while an empty
 * string or a name selects a single folder. The wrapper hands that name to an Internal method,
 * which opens its own Outlook.Application, resolves the folder and calls the Primitive methods
 * that find, add, link or update items, releasing COM references in finally blocks. A contact is
 * tied to its business-system record through the User3 and User4 fields, which the link and update
 * primitives write and the Items.Find filters read. Running totals of added, overwritten and
 * prompt-requiring contacts are kept in counters on Helper.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Outlook = Microsoft.Office.Interop.Outlook;
using System.Globalization;

namespace DrameVia
{
    public partial class OutlookContacts2010 : IOutlookContacts
    {
        /// <summary>
        /// Nothing is set up here. Each method shown opens and releases its own
        /// Outlook.Application, so calls on one instance share only the Helper counters and the
        /// Outlook store itself.
        /// </summary>
        public OutlookContacts2010()
        {
        }

        #region "Interface Methods Exposed"

        /// <summary>
        /// Returns only the display name of the default contacts folder, not the folder object, so
        /// callers can compare it with the names that GetContactsFolders yields.
        /// </summary>
        public String GetDefaultFolder()
        {
            Helper.LogDetails.LogMessage("OutlookContacts2010.GetDefaultFolder - Method Started");
            // app starts as null so the finally block can tell whether Outlook was reached before
            // an exception; the release then runs on both the success path and the exception path.
            Outlook.Application app = null;
            try
            {
                app = new Outlook.Application();
                return app.Session.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderContacts).Name;
            }
            catch (System.Exception e)
            {
                throw e;
            }
            finally
            {
                if (app != null)
                {
                    Marshal.ReleaseComObject(app);
                }
            }
        }

        /// <summary>
        /// Used by the null-folder wrappers, which pass false because they process the default
        /// folder themselves first. Only direct children of the default contacts folder are read,
        /// so a folder nested two levels down is never listed. Example: a default folder Contacts
        /// with subfolders A and B gives [Contacts, A, B] with true and [A, B] with false.
        /// </summary>
        public List<String> GetContactsFolders(bool IncludeDefault)
        {
            Helper.LogDetails.LogMessage("OutlookContacts2010.GetContactsFolders - Method Started");
            Outlook.Application app = null;
            try
            {
                List<String> lstFolders = new List<string>();
                app = new Outlook.Application();
                if (IncludeDefault)
                {
                    lstFolders.Add(app.Session.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderContacts).Name);
                }
                // Each name collected here is later passed back to the Folders indexer in the
                // Internal methods, so only the name, not the Folder object, has to outlive this
                // call.
                foreach (Outlook.Folder fldAdded in app.Session.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderContacts).Folders)
                {
                    lstFolders.Add(fldAdded.Name);
                }
                return lstFolders;
            }
            catch (System.Exception e)
            {
                throw e;
            }
            finally
            {
                if (app != null)
                {
                    Marshal.ReleaseComObject(app);
                }
            }
        }

        /// <summary>
        /// With a null folder the result concatenates the default folder's contacts and then each
        /// subfolder's, in the order GetContactsFolders returns them, so a person stored in two
        /// folders appears twice. An empty string reads the default folder only, and any other name
        /// reads that subfolder.
        /// </summary>
        public List<Contact> GetContacts(string CompanyId, string OutlookFolder)
        {
            try
            {
                Helper.LogDetails.LogMessage("OutlookContacts2010.GetContacts - Method Started");
                if (OutlookFolder == null)
                {
                    List<Contact> lstContacts = new List<Contact>();
                    // string.Empty, not null, is passed so that the Internal method selects the
                    // default folder through its IsNullOrEmpty check; at this level null is what
                    // stands for all folders.
                    lstContacts.AddRange(GetContactsInternal(CompanyId, string.Empty));
                    foreach (String strFolder in GetContactsFolders(false))
                    {
                        lstContacts.AddRange(GetContactsInternal(CompanyId, strFolder));
                    }
                    return lstContacts;
                }
                else
                {
                    return GetContactsInternal(CompanyId, OutlookFolder);
                }
            }
            catch (System.Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Folders are searched in order and the first hit is returned, so with a null folder the
        /// default folder wins. Example: a contact present in both the default folder and subfolder
        /// A is read from the default folder, and A is never opened. Every probe uses
        /// GetContactExplicitInternal's three-step match.
        /// </summary>
        public Contact GetContactExplicit(string ContactId, string FullName, string Email, string OutlookFolder)
        {
            try
            {
                Helper.LogDetails.LogMessage("OutlookContacts2010.GetContactExplicit - Method Started");
                if (OutlookFolder == null)
                {
                    Contact cntRetVal = GetContactExplicitInternal(ContactId, FullName, Email, string.Empty);
                    if (cntRetVal != null)
                    {
                        return cntRetVal;
                    }
                    foreach (String strFolder in GetContactsFolders(false))
                    {
                        cntRetVal = GetContactExplicitInternal(ContactId, FullName, Email, strFolder);
                        if (cntRetVal != null)
                        {
                            return cntRetVal;
                        }
                    }
                    // Reached only when GetContactExplicitInternal returned null for the default
                    // folder and for every subfolder.
                    return null;
                }
                else
                {
                    return GetContactExplicitInternal(ContactId, FullName, Email, OutlookFolder);
                }
            }
            catch (System.Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Null and empty both select the default contacts folder. A name that the Folders indexer
        /// cannot resolve throws, and that exception reaches the caller. The contact is always
        /// created as a new item, with no search for an existing match first.
        /// </summary>
        public void AddNewContact(Contact NewContact, string OutlookFolder)
        {
            if (OutlookFolder == null)
            {
                OutlookFolder = string.Empty;
            }
            Outlook.Application app = null;
            try
            {
                Helper.LogDetails.LogMessage("OutlookContacts2010.AddNewContact - Method Started");
                app = new Outlook.Application();
                Outlook.Folder folder = null;
                if (string.IsNullOrEmpty(OutlookFolder))
                {
                    folder = (Outlook.Folder)app.Session.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderContacts);
                }
                else
                {
                    folder = (Outlook.Folder)app.Session.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderContacts).Folders[OutlookFolder];
                }
                AddContactPrimitive(NewContact, folder);
                Helper.LogDetails.LogMessage("OutlookContacts2010.AddNewContact - Method Complete");
            }
            catch (System.Exception e)
            {
                throw e;
            }
            finally
            {
                if (app != null)
                {
                    Marshal.ReleaseComObject(app);
                }
            }
        }

        /// <summary>
        /// Unlinked contacts are always added. Linked ones are overwritten under CMSToOverwriteOutlook,
        /// added again as a second item under AddNew, and skipped for any other SyncLinked value.
        /// </summary>
        public void AddNewContacts(List<Contact> NewContact, Dictionary<Guid, Contact> LinkedContactsLookup, Contacts.SyncLinked SyncLinked, string OutlookFolder)
        {
            if (OutlookFolder == null)
            {
                OutlookFolder = string.Empty;
            }
            Outlook.Application app = null;
            try
            {
                Helper.LogDetails.LogMessage("OutlookContacts2010.AddNewContacts - Method Started");
                app = new Outlook.Application();
                Outlook.Folder folder = null;
                // The folder is resolved once before the loop, so every contact in the list goes
                // to the same folder.
                if (string.IsNullOrEmpty(OutlookFolder))
                {
                    folder = (Outlook.Folder)app.Session.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderContacts);
                }
                else
                {
                    folder = (Outlook.Folder)app.Session.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderContacts).Folders[OutlookFolder];
                }
                foreach (Contact cnt in NewContact)
                {
                    // LinkedContactsLookup must be non-null. A contact counts as linked only when
                    // its ContactId is a key here, whatever its User3 value is in Outlook.
                    if (!LinkedContactsLookup.ContainsKey(cnt.ContactId))
                    {
                        AddContactPrimitive(cnt, folder);
                    }
                    else
                    {
                        if (SyncLinked == Contacts.SyncLinked.CMSToOverwriteOutlook)
                        {
                            // FindAndUpdateOutlookContact matches on User3 alone and does nothing
                            // when no item carries the contact's ContactIdDescription, so a linked
                            // contact absent from this folder is neither updated nor added.
                            FindAndUpdateOutlookContact(cnt, folder);
                        }
                        else
                        {
                            if (SyncLinked == Contacts.SyncLinked.AddNew)
                            {
                                AddContactPrimitive(cnt, folder);
                            }
                        }
                    }
                }
                Helper.LogDetails.LogMessage("OutlookContacts2010.AddNewContacts - Method Complete");
            }
            catch (System.Exception e)
            {
                throw e;
            }
            finally
            {
                if (app != null)
                {
                    Marshal.ReleaseComObject(app);
                }
            }
        }

        /// <summary>
        /// With a null folder the default folder and each direct subfolder are processed in turn,
        /// and their results are concatenated. A contact with no name match is added to the
        /// default folder only.
        /// </summary>
        public List<Contact> UpdateContactsPrompt(List<Contact> NewContact, Dictionary<Guid, Contact> LinkedContactsLookup, Dictionary<String, List<Contact>> UnlinkedContactsLookup, string OutlookFolder)
        {
            try
            {
                Helper.LogDetails.LogMessage("OutlookContacts2010.UpdateContactsPrompt - Method Started");
                if (OutlookFolder == null)
                {
                    List<Contact> lstContacts = new List<Contact>();
                    lstContacts.AddRange(UpdateContactsPromptInternal(NewContact, LinkedContactsLookup, UnlinkedContactsLookup, string.Empty));
                    // Subfolders receive only the contacts that are linked or whose FullName is a
                    // key of UnlinkedContactsLookup, so the add branch of
                    // UpdateContactsPromptInternal never runs outside the default folder. Here the
                    // lookup and each FullName must be non-null. Example: of X (linked), Y (name
                    // known) and Z (unknown), Z is added once to the default folder, and only X
                    // and Y reach each subfolder.
                    List<Contact> folderContacts = NewContact.FindAll(item => LinkedContactsLookup.ContainsKey(item.ContactId) || UnlinkedContactsLookup.ContainsKey(item.FullName));
                    foreach (String strFolder in GetContactsFolders(false))
                    {
                        lstContacts.AddRange(UpdateContactsPromptInternal(folderContacts, LinkedContactsLookup, UnlinkedContactsLookup, strFolder));
                    }
                    // A contact that needs a prompt is returned once per folder processed, so with
                    // two subfolders X appears three times, and Helper.ContactsRequiringPrompt
                    // grows by that same total.
                    return lstContacts;
                }
                else
                {
                    return UpdateContactsPromptInternal(NewContact, LinkedContactsLookup, UnlinkedContactsLookup, OutlookFolder);
                }
            }
            catch (System.Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Stops at the first folder where the linking primitive finds a name match and writes the
        /// link, so the default folder is tried first and at most one item is linked per call.
        /// False is returned only after every folder misses.
        /// </summary>
        public bool LinkContactToSYSPRO(string Fullname, string EmailAddress, Guid ContactId, string SYSPROCompany, string OutlookFolder)
        {
            try
            {
                Helper.LogDetails.LogMessage("OutlookContacts2010.LinkContactToSYSPRO - Method Started");
                if (OutlookFolder == null)
                {
                    bool blRetVal = LinkContactToSYSPROInternal(Fullname, EmailAddress, ContactId, SYSPROCompany, string.Empty);
                    if (blRetVal)
                    {
                        return blRetVal;
                    }
                    foreach (String strFolder in GetContactsFolders(false))
                    {
                        blRetVal = LinkContactToSYSPROInternal(Fullname, EmailAddress, ContactId, SYSPROCompany, strFolder);
                        if (blRetVal)
                        {
                            return blRetVal;
                        }
                    }
                    return false;
                }
                else
                {
                    return LinkContactToSYSPROInternal(Fullname, EmailAddress, ContactId, SYSPROCompany, OutlookFolder);
                }
            }
            catch (System.Exception e)
            {
                Helper.LogDetails.LogMessage("OutlookContacts2010.LinkContactToSYSPRO - Method Started");
                throw e;
            }
        }

        /// <summary>
        /// Updates the first item, searching the default folder and then each subfolder, whose
        /// User3 equals the contact's ContactIdDescription. When no folder holds such an item the
        /// method returns false and adds nothing.
        /// </summary>
        public bool UpdateContact(Contact NewContact, string OutlookFolder)
        {
            try
            {
                Helper.LogDetails.LogMessage("OutlookContacts2010.UpdateContact - Method Started");
                if (OutlookFolder == null)
                {
                    bool blRetVal = UpdateContactInternal(NewContact, string.Empty);
                    if (blRetVal == true)
                    {
                        return blRetVal;
                    }
                    foreach (String strFolder in GetContactsFolders(false))
                    {
                        blRetVal = UpdateContactInternal(NewContact, strFolder);
                        if (blRetVal == true)
                        {
                            return blRetVal;
                        }
                    }
                    return false;
                }
                else
                {
                    return UpdateContactInternal(NewContact, OutlookFolder);
                }
            }
            catch (System.Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// With a null folder every folder is processed and the results are concatenated. A contact
        /// can therefore appear once per folder in which its link failed; one that no folder holds
        /// is added to the default folder only.
        /// </summary>
        public List<Contact> UpdateContacts(List<Contact> NewContact, Dictionary<Guid, Contact> LinkedContactsLookup, Dictionary<String, List<Contact>> UnlinkedContactsLookup, Contacts.SyncLinked SyncLinked, string OutlookFolder)
        {
            try
            {
                Helper.LogDetails.LogMessage("OutlookContacts2010.UpdateContacts - Method Started");
                if (OutlookFolder == null)
                {
                    List<Contact> lstContacts = new List<Contact>();
                    lstContacts.AddRange(UpdateContactsInternal(NewContact, LinkedContactsLookup, UnlinkedContactsLookup, SyncLinked, string.Empty));
                    // Unlike UpdateContactsPrompt, a null UnlinkedContactsLookup is accepted here:
                    // it lets every contact through this filter, and UpdateContactsInternal then
                    // skips the unlinked ones itself. Example: with a null lookup, X (linked) and
                    // Z (unlinked) both reach each subfolder, where X is overwritten only under
                    // CMSToOverwriteOutlook and Z is ignored.
                    List<Contact> folderContacts = NewContact.FindAll(item => LinkedContactsLookup.ContainsKey(item.ContactId) || UnlinkedContactsLookup == null || UnlinkedContactsLookup.ContainsKey(item.FullName));
                    foreach (String strFolder in GetContactsFolders(false))
                    {
                        lstContacts.AddRange(UpdateContactsInternal(folderContacts, LinkedContactsLookup, UnlinkedContactsLookup, SyncLinked, strFolder));
                    }
                    return lstContacts;
                }
                else
                {
                    return UpdateContactsInternal(NewContact, LinkedContactsLookup, UnlinkedContactsLookup, SyncLinked, OutlookFolder);
                }
            }
            catch (System.Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// With a null folder the links are cleared in the default folder and then in each direct
        /// subfolder; an empty string clears the default folder only. Every contact item visited is
        /// saved, including one that had no link.
        /// </summary>
        public void ClearSYSPROContactLinks(string OutlookFolder)
        {
            try
            {
                Helper.LogDetails.LogMessage("OutlookContacts2010.ClearSYSPROContactLinks - Method Started");
                if (OutlookFolder == null)
                {
                    ClearSYSPROContactLinksInternal(string.Empty);
                    foreach (String strFolder in GetContactsFolders(false))
                    {
                        ClearSYSPROContactLinksInternal(strFolder);
                    }
                }
                else
                {
                    ClearSYSPROContactLinksInternal(OutlookFolder);
                }
            }
            catch (System.Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Doubles the single quote, so a value can sit inside a single-quoted Items.Find filter
        /// without ending the literal early. For example, O'Brien becomes O''Brien; a double quote
        /// stays as it is. A null InputString throws here, so callers pass a non-null name.
        /// </summary>
        private String ReplaceWithValidCharacters(string InputString)
        {
            try
            {
                String strRetVal = InputString.Replace("'", "''");

                return strRetVal;
            }
            catch (System.Exception e)
            {
                throw e;
            }
        }

        #endregion
        #region "Outlook Manipulation Primitives"

        /// <summary>
        /// Unlike the other Internal methods, a subfolder name that cannot be resolved is logged
        /// and yields an empty list instead of an exception, so a missing folder contributes
        /// nothing to GetContacts instead of ending it.
        /// </summary>
        public List<Contact> GetContactsInternal(string CompanyId, string OutlookFolder)
        {
            Outlook.Application app = null;
            try
            {
                Helper.LogDetails.LogMessage("OutlookContacts2010.GetContacts - Method Started");

                List<Contact> lstRetVal = new List<Contact>();
                app = new Outlook.Application();
                Outlook.Folder folder = null;
                // In every Internal method, null and an empty string both mean the default
                // contacts folder, and any other value is looked up among its direct subfolders.
                if (string.IsNullOrEmpty(OutlookFolder))
                {
                    folder = (Outlook.Folder)app.Session.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderContacts);
                }
                else
                {
                    try
                    {
                        folder = (Outlook.Folder)app.Session.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderContacts).Folders[OutlookFolder];
                    }
                    catch (System.Exception ex)
                    {
                        Helper.LogDetails.LogMessage("OutlookContacts2010.GetContactsInternal ERROR - " + ex.Message);
                        return new List<Contact>();
                    }
                }

                // folder.Items can hold other item types, and only ContactItem instances are
                // converted. Items with an empty FullName are skipped but still released.
                // CreateContactFromOutlook copies each value into a new Contact before the item is
                // released, so the list holds managed data and no live COM item.
                foreach (object itemCur in folder.Items)
                {
                    if (itemCur is Outlook.ContactItem)
                    {
                        Outlook.ContactItem contItemCur = itemCur as Outlook.ContactItem;
                        if (!string.IsNullOrEmpty(contItemCur.FullName))
                        {
                            lstRetVal.Add(this.CreateContactFromOutlook(contItemCur, app));
                        }
                        Marshal.ReleaseComObject(contItemCur);
                    }
                }
                Helper.LogDetails.LogMessage("OutlookContacts2010.GetContacts - Method Complete");
                return lstRetVal;
            }
            catch (System.Exception e)
            {
                throw e;
            }
            finally
            {
                if (app != null)
                {
                    Marshal.ReleaseComObject(app);
                }
            }
        }

        /// <summary>
        /// Three Items.Find probes run in order and the first hit wins. The first compares User3
        /// with the prefixed id that the linking primitive below stores, so it matches when
        /// ContactId has the text form that Guid.ToString gives. The second compares FullName and
        /// Email1Address, and the third compares FullName alone. Example: an item linked earlier
        /// still matches on its id even after being renamed, while an unlinked Ann with a different
        /// address matches only on the third probe.
        /// </summary>
        public Contact GetContactExplicitInternal(string ContactId, string FullName, string Email, string OutlookFolder)
        {
            Outlook.Application app = null;
            try
            {
                Helper.LogDetails.LogMessage("OutlookContacts2010.GetContactExplicit - Method Started");
                app = new Outlook.Application();
                Outlook.Folder folder = null;
                if (string.IsNullOrEmpty(OutlookFolder))
                {
                    folder = (Outlook.Folder)app.Session.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderContacts);
                }
                else
                {
                    folder = (Outlook.Folder)app.Session.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderContacts).Folders[OutlookFolder];
                }
                object matchingItem = folder.Items.Find(String.Format("[User3] = '{0}'", "SYSPROContactId: " + ContactId));
                if (matchingItem == null)
                {
                    // FullName must be non-null once the id probe misses, because
                    // ReplaceWithValidCharacters throws on null. A null Email is searched as an
                    // empty string.
                    matchingItem = folder.Items.Find(String.Format("[FullName] = '{0}' And [Email1Address] = '{1}'", ReplaceWithValidCharacters(FullName), ReplaceWithValidCharacters(Email ?? string.Empty)));
                    if (matchingItem == null)
                    {
                        matchingItem = folder.Items.Find(String.Format("[FullName] = '{0}'", ReplaceWithValidCharacters(FullName)));
                    }
                }
                Helper.LogDetails.LogMessage("OutlookContacts2010.GetContactExplicit - Method Complete");
                // When all three probes miss, matchingItem is null, the cast passes that null
                // through, and CreateContactFromOutlook returns null for it.
                return this.CreateContactFromOutlook((Outlook.ContactItem)matchingItem, app);
            }
            catch (System.Exception e)
            {
                throw e;
            }
            finally
            {
                if (app != null)
                {
                    Marshal.ReleaseComObject(app);
                }
            }
        }

        /// <summary>
        /// Sorts contacts into three outcomes. An unlinked contact whose FullName is not a key of
        /// UnlinkedContactsLookup is added to the folder at once. An unlinked contact whose name is
        /// a key, and a linked contact whose LinkedStatus is not InSynch, are returned for a
        /// prompt. A linked contact that is InSynch is left alone. Both lookups must be non-null,
        /// and so must each unlinked contact's FullName.
        /// </summary>
        public List<Contact> UpdateContactsPromptInternal(List<Contact> NewContact, Dictionary<Guid, Contact> LinkedContactsLookup, Dictionary<String, List<Contact>> UnlinkedContactsLookup, string OutlookFolder)
        {
            Outlook.Application app = null;
            try
            {
                Helper.LogDetails.LogMessage("OutlookContacts2010.UpdateContactsPrompt - Method Started");
                List<Contact> requiringPrompt = new List<Contact>();
                app = new Outlook.Application();
                Outlook.Folder folder = null;
                if (string.IsNullOrEmpty(OutlookFolder))
                {
                    folder = (Outlook.Folder)app.Session.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderContacts);
                }
                else
                {
                    folder = (Outlook.Folder)app.Session.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderContacts).Folders[OutlookFolder];
                }
                foreach (Contact item in NewContact)
                {
                    if (!LinkedContactsLookup.ContainsKey(item.ContactId))
                    {
                        if (!UnlinkedContactsLookup.ContainsKey(item.FullName))
                        {
                            AddContactPrimitive(item, folder);
                        }
                        else
                        {
                            // Only the Contact is queued; nothing in Outlook changes for it in
                            // this method.
                            requiringPrompt.Add(item);
                        }
                    }
                    else if (item.LinkedStatus != ContactLinkedStatus.InSynch)
                    {
                        requiringPrompt.Add(item);
                    }
                }
                Helper.LogDetails.LogMessage("OutlookContacts2010.UpdateContactsPrompt - Method Complete");

                Helper.LogDetails.LogMessage("OutlookContacts.UpdateContactsPrompt - Method Complete");
                // Helper.ContactsRequiringPrompt is a running total across calls, so a caller that
                // repeats this for each folder adds to it once per folder.
                Helper.ContactsRequiringPrompt += requiringPrompt.Count;

                return requiringPrompt;
            }
            catch (System.Exception e)
            {
                throw e;
            }
            finally
            {
                if (app != null)
                {
                    Marshal.ReleaseComObject(app);
                }
            }
        }

        /// <summary>
        /// Resolves the folder and returns the linking primitive's result unchanged: true when an
        /// item with the name was found and stamped in this folder.
        /// </summary>
        public bool LinkContactToSYSPROInternal(string Fullname, string EmailAddress, Guid ContactId, string SYSPROCompany, string OutlookFolder)
        {
            Outlook.Application app = null;
            try
            {
                Helper.LogDetails.LogMessage("OutlookContacts2010.LinkContactToSYSPRO - Method Started");
                app = new Outlook.Application();
                Outlook.Folder folder = null;
                if (string.IsNullOrEmpty(OutlookFolder))
                {
                    folder = (Outlook.Folder)app.Session.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderContacts);
                }
                else
                {
                    folder = (Outlook.Folder)app.Session.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderContacts).Folders[OutlookFolder];
                }
                Helper.LogDetails.LogMessage("OutlookContacts2010.LinkContactToSYSPRO - Method Complete");
                return LinkContactToSYSPROPrimitive(folder, Fullname, EmailAddress, ContactId, SYSPROCompany);
            }
            catch (System.Exception e)
            {
                throw e;
            }
            finally
            {
                if (app != null)
                {
                    Marshal.ReleaseComObject(app);
                }
            }
        }

        /// <summary>
        /// Returns true only when an item whose User3 matches was found and saved in this folder;
        /// the UpdateContact wrapper uses false to move on to the next folder.
        /// </summary>
        public bool UpdateContactInternal(Contact NewContact, string OutlookFolder)
        {
            Outlook.Application app = null;
            try
            {
                Helper.LogDetails.LogMessage("OutlookContacts2010.UpdateContact - Method Started");
                app = new Outlook.Application();
                Outlook.Folder folder = null;
                if (string.IsNullOrEmpty(OutlookFolder))
                {
                    folder = (Outlook.Folder)app.Session.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderContacts);
                }
                else
                {
                    folder = (Outlook.Folder)app.Session.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderContacts).Folders[OutlookFolder];
                }
                return UpdateContactPrimitive(NewContact, folder);
            }
            catch (System.Exception e)
            {
                throw e;
            }
            finally
            {
                if (app != null)
                {
                    Marshal.ReleaseComObject(app);
                }
            }
        }

        /// <summary>
        /// Unlinked contacts are processed only when UnlinkedContactsLookup is non-null; with a
        /// null lookup they are neither added nor linked. Linked contacts are overwritten only
        /// under CMSToOverwriteOutlook. The returned list holds contacts whose link by name and e-mail
        /// failed.
        /// </summary>
        public List<Contact> UpdateContactsInternal(List<Contact> NewContact, Dictionary<Guid, Contact> LinkedContactsLookup, Dictionary<String, List<Contact>> UnlinkedContactsLookup, Contacts.SyncLinked SyncLinked, string OutlookFolder)
        {
            Outlook.Application app = null;
            try
            {
                Helper.LogDetails.LogMessage("OutlookContacts2010.UpdateContacts - Method Started");
                List<Contact> requiringPrompt = new List<Contact>();
                app = new Outlook.Application();
                Outlook.Folder folder = null;
                if (string.IsNullOrEmpty(OutlookFolder))
                {
                    folder = (Outlook.Folder)app.Session.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderContacts);
                }
                else
                {
                    folder = (Outlook.Folder)app.Session.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderContacts).Folders[OutlookFolder];
                }
                foreach (Contact item in NewContact)
                {
                    // Linked contacts are only ever overwritten here, never added or relinked.
                    if (!LinkedContactsLookup.ContainsKey(item.ContactId))
                    {
                        if (UnlinkedContactsLookup != null)
                        {
                            if (UnlinkedContactsLookup.ContainsKey(item.FullName))
                            {
                                // A name with more than one lookup entry is linked by name and
                                // e-mail, which still falls back to name alone inside the
                                // primitive, so the contact is returned for a prompt only when no
                                // item in the folder has that name at all. A unique name is linked
                                // with a null e-mail, and a miss is ignored. Example: with two
                                // entries named Sam Lee, the Sam Lee item with the matching
                                // address is linked, or else the first Sam Lee found.
                                if (UnlinkedContactsLookup[item.FullName].Count > 1)
                                {
                                    if (!LinkContactToSYSPROPrimitive(folder, item.FullName, item.Workemail, item.ContactId, item.SYSPROCompany))
                                    {
                                        requiringPrompt.Add(item);
                                    }
                                }
                                else
                                {
                                    LinkContactToSYSPROPrimitive(folder, item.FullName, null, item.ContactId, item.SYSPROCompany);
                                }
                                // Runs after either link attempt, whatever it returned. It
                                // overwrites the item whose User3 equals the contact's
                                // ContactIdDescription and does nothing when no item does; its
                                // result is ignored.
                                UpdateContactPrimitive(item, folder);
                            }
                            else
                            {
                                // A name that is not a key of the lookup is created as a new item,
                                // with no search against the folder first.
                                AddContactPrimitive(item, folder);
                            }
                        }
                    }
                    else
                    {
                        // Under any SyncLinked value other than CMSToOverwriteOutlook, a linked
                        // contact is left untouched. That includes AddNew, which here differs from
                        // AddNewContacts, where AddNew adds a second item.
                        if (SyncLinked == Contacts.SyncLinked.CMSToOverwriteOutlook)
                        {
                            UpdateContactPrimitive(item, folder);
                        }
                    }
                }
                Helper.LogDetails.LogMessage("OutlookContacts2010.UpdateContacts - Method Complete");
                return requiringPrompt;
            }
            catch (System.Exception e)
            {
                throw e;
            }
            finally
            {
                if (app != null)
                {
                    Marshal.ReleaseComObject(app);
                }
            }
        }

        /// <summary>
        /// Removes the business-system link (User3 and User4) from every contact item in the folder
        /// and saves each one.
        /// </summary>
        public void ClearSYSPROContactLinksInternal(string OutlookFolder)
        {
            Outlook.Application app = null;
            try
            {
                Helper.LogDetails.LogMessage("OutlookContacts2010.ClearSYSPROContactLinks - Method Started");
                app = new Outlook.Application();
                Outlook.Folder folder = null;
                if (string.IsNullOrEmpty(OutlookFolder))
                {
                    folder = (Outlook.Folder)app.Session.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderContacts);
                }
                else
                {
                    folder = (Outlook.Folder)app.Session.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderContacts).Folders[OutlookFolder];
                }
                // Every ContactItem is saved even when User3 and User4 were already empty; other
                // item types are skipped.
                foreach (object itemCur in folder.Items)
                {
                    if (itemCur is Outlook.ContactItem)
                    {
                        Outlook.ContactItem contItemCur = itemCur as Outlook.ContactItem;
                        contItemCur.User3 = string.Empty;
                        contItemCur.User4 = string.Empty;
                        contItemCur.Save();
                        Marshal.ReleaseComObject(contItemCur);
                    }
                }
                Helper.LogDetails.LogMessage("OutlookContacts2010.ClearSYSPROContactLinks - Method Complete");
            }
            catch (System.Exception e)
            {
                throw e;
            }
            finally
            {
                if (app != null)
                {
                    Marshal.ReleaseComObject(app);
                }
            }
        }

        /// <summary>
        /// The item is found only through User3, so a contact that was never linked or added
        /// through these methods is not found. UpdateOutlookContact rewrites User3 from the same
        /// ContactIdDescription, so the item still matches this filter after the update. The item
        /// is released in finally, including when Save throws.
        /// </summary>
        public bool UpdateContactPrimitive(Contact NewContact, Outlook.Folder folderIn)
        {
            Outlook.ContactItem contItem = null;
            try
            {
                contItem = (Outlook.ContactItem)folderIn.Items.Find(String.Format("[User3] = '{0}'", NewContact.ContactIdDescription));
                if (contItem != null)
                {
                    UpdateOutlookContact(NewContact, ref contItem);
                    contItem.Save();
                    return true;
                }
                return false;
            }
            catch (System.Exception e)
            {
                throw e;
            }
            finally
            {
                if (contItem != null)
                {
                    Marshal.ReleaseComObject(contItem);
                }
            }
        }

        /// <summary>
        /// Creates a fresh item in folderIn and fills it through UpdateOutlookContact, so the new
        /// item carries the contact's ContactIdDescription in User3 and UpdateContactPrimitive can
        /// find it later. ContactsAddedToOutlook is bumped only after Save returns.
        /// </summary>
        private void AddContactPrimitive(Contact NewContact, Outlook.Folder folderIn)
        {
            Outlook.ContactItem contItem = null;
            try
            {
                contItem = (Outlook.ContactItem)folderIn.Items.Add(Outlook.OlItemType.olContactItem);
                this.UpdateOutlookContact(NewContact, ref contItem);
                contItem.Save();
                Helper.ContactsAddedToOutlook += 1;
            }
            catch (System.Exception e)
            {
                throw e;
            }
            finally
            {
                if (contItem != null)
                {
                    Marshal.ReleaseComObject(contItem);
                }
            }
        }

        /// <summary>
        /// Finds an item by FullName and Email1Address, falling back to FullName alone, and stamps
        /// the first match. User3 receives the prefixed contact id that GetContactExplicitInternal
        /// searches for, and User4 receives the prefixed company. Only these two link fields
        /// change. When no item has the name, nothing changes and the method returns false.
        /// Fullname must be non-null, and a null EmailAddress is searched as an empty string.
        /// </summary>
        private bool LinkContactToSYSPROPrimitive(Outlook.Folder folderIn, string Fullname, string EmailAddress, Guid ContactId, string SYSPROCompany)
        {
            try
            {
                Outlook.ContactItem contItem = (Outlook.ContactItem)folderIn.Items.Find(String.Format("[FullName] = '{0}' And [Email1Address] = '{1}'", ReplaceWithValidCharacters(Fullname), ReplaceWithValidCharacters(EmailAddress ?? string.Empty)));
                if (contItem == null)
                {
                    contItem = (Outlook.ContactItem)folderIn.Items.Find(String.Format("[FullName] = '{0}'", ReplaceWithValidCharacters(Fullname)));
                }
                if (contItem != null)
                {
                    contItem.User3 = "SYSPROContactId: " + ContactId.ToString();
                    contItem.User4 = "SYSPROCompany: " + SYSPROCompany;
                    contItem.Save();
                    Marshal.ReleaseComObject(contItem);
                    return true;
                }
                return false;
            }
            catch (System.Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Performs the same User3 match and overwrite as UpdateContactPrimitive but returns
        /// nothing, so a missing item is silently ignored and callers cannot tell whether anything
        /// was written.
        /// </summary>
        private void FindAndUpdateOutlookContact(Contact ContactIn, Outlook.Folder folderIn)
        {
            try
            {
                Outlook.ContactItem contMatch = (Outlook.ContactItem)folderIn.Items.Find(String.Format("[User3] = '{0}'", ContactIn.ContactIdDescription));
                if (contMatch != null)
                {
                    UpdateOutlookContact(ContactIn, ref contMatch);
                    contMatch.Save();
                    Marshal.ReleaseComObject(contMatch);
                }
            }
            catch (System.Exception e)
            {
                throw e;
            }
        }

        #endregion

        #region Contact translation primitives

        /// <summary>
        /// Copies the Contact's fields onto the Outlook item, using the field pairs that
        /// CreateContactFromOutlook reads back. Each listed field is assigned unconditionally, so
        /// an empty value in the Contact replaces what Outlook held; only the picture and the
        /// birthday change on valid input alone. This method never saves, so every caller calls
        /// Save afterwards.
        /// </summary>
        private void UpdateOutlookContact(Contact ContactIn, ref Outlook.ContactItem outlookContactOut)
        {
            try
            {
                outlookContactOut.FullName = ContactIn.FullName;

                outlookContactOut.FirstName = ContactIn.FirstName;
                outlookContactOut.MiddleName = ContactIn.MiddleName;
                outlookContactOut.LastName = ContactIn.LastName;
                outlookContactOut.Suffix = ContactIn.Suffix;
                outlookContactOut.Title = ContactIn.Title;
                outlookContactOut.JobTitle = ContactIn.JobTitle;

                // NickName carries PreferredName and Language carries PreferredLanguage, and
                // CreateContactFromOutlook reads them back from the same two fields.
                outlookContactOut.NickName = ContactIn.PreferredName;
                outlookContactOut.Language = ContactIn.PreferredLanguage;
                outlookContactOut.AssistantName = ContactIn.AssistantName;
                outlookContactOut.AssistantTelephoneNumber = ContactIn.Assistantsphonenumber;
                outlookContactOut.Body = ContactIn.Comment;
                outlookContactOut.Spouse = ContactIn.PartnerName;

                // User3 is rewritten from ContactIdDescription on every add and update, which
                // keeps the item matchable by the User3 Find filters.
                outlookContactOut.User3 = ContactIn.ContactIdDescription;

                // The picture is replaced only when the path is set and the file exists on disk;
                // otherwise the item keeps whatever picture it had.
                if ((!string.IsNullOrEmpty(ContactIn.ContactImagePath)) && (File.Exists(ContactIn.ContactImagePath)))
                {
                    if (outlookContactOut.HasPicture)
                    {
                        outlookContactOut.RemovePicture();
                    }
                    outlookContactOut.AddPicture(ContactIn.ContactImagePath);
                }

                if (!string.IsNullOrEmpty(ContactIn.DateOfBirth))
                {
                    DateTime dtTempVal = DateTime.MinValue;
                    // The text is tried first as a French-culture date (day before month), then as
                    // exact yyyy-MM-dd, the format CreateContactFromOutlook writes. For example,
                    // "03/04/1980" is read as 3 April 1980. If both parses fail, the birthday is
                    // left as it is.
                    if (!DateTime.TryParse(ContactIn.DateOfBirth, new CultureInfo("fr-FR"), DateTimeStyles.None, out dtTempVal))
                    {
                        DateTime.TryParseExact(ContactIn.DateOfBirth, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture, DateTimeStyles.None, out dtTempVal);
                    }
                    // A failed TryParse leaves dtTempVal at MinValue, so this test is what detects
                    // that both parses failed.
                    if (dtTempVal != DateTime.MinValue)
                    {
                        outlookContactOut.Birthday = dtTempVal;
                    }
                }
                outlookContactOut.Department = ContactIn.Department;
                // Gender must be non-null, because ToUpper runs on it directly. Only the first
                // letter counts after upper-casing: "female" and "F" give olFemale, "m" gives
                // olMale, and anything else, including an empty string, gives olUnspecified.
                // CreateContactFromOutlook maps these back to F, M or U.
                if (ContactIn.Gender.ToUpper().StartsWith("F"))
                {
                    outlookContactOut.Gender = Outlook.OlGender.olFemale;
                }
                else if (ContactIn.Gender.ToUpper().StartsWith("M"))
                {
                    outlookContactOut.Gender = Outlook.OlGender.olMale;
                }
                else
                {
                    outlookContactOut.Gender = Outlook.OlGender.olUnspecified;
                }

                outlookContactOut.GovernmentIDNumber = ContactIn.GovernmentId;
                outlookContactOut.HomeTelephoneNumber = ContactIn.Homephonenumber;

                // The Building field goes to the post office box, the same pairing used for the
                // business address and, further down, for the work postal address in Outlook's
                // Other address.
                outlookContactOut.HomeAddressPostOfficeBox = ContactIn.HomePhysicalAddressBuilding;
                outlookContactOut.HomeAddressCity = ContactIn.HomePhysicalAddressCity;
                outlookContactOut.HomeAddressCountry = ContactIn.HomePhysicalAddressCountry;
                outlookContactOut.HomeAddressState = ContactIn.HomePhysicalAddressState;
                outlookContactOut.HomeAddressStreet = ContactIn.HomePhysicalAddressStreet;
                outlookContactOut.HomeAddressPostalCode = ContactIn.HomePhysicalAddressZip;

                outlookContactOut.ManagerName = ContactIn.ManagerName;
                outlookContactOut.MobileTelephoneNumber = ContactIn.Mobilecell;
                outlookContactOut.OfficeLocation = ContactIn.Office;
                string listOfOrganisations = String.Empty;
                // Organizations must be non-null. The first organisation becomes CompanyName, and
                // the whole list, merged by Helper.MergeListToString, goes to Companies. With an
                // empty list CompanyName keeps its old value, while Companies still receives the
                // merged result.
                listOfOrganisations = Helper.MergeListToString(ContactIn.Organizations, true);
                if (ContactIn.Organizations.Count > 0)
                {
                    outlookContactOut.CompanyName = ContactIn.Organizations[0];
                }
                outlookContactOut.Companies = listOfOrganisations;
                // User4 comes from SYSPROCompanyDescription, the same property that
                // CreateContactFromOutlook fills from a non-empty User4.
                outlookContactOut.User4 = ContactIn.SYSPROCompanyDescription;
                outlookContactOut.BusinessHomePage = ContactIn.Website;
                outlookContactOut.Email1Address = ContactIn.Workemail;
                outlookContactOut.BusinessFaxNumber = ContactIn.Workfaxnumber;
                outlookContactOut.BusinessTelephoneNumber = ContactIn.Workphonenumber;
                outlookContactOut.BusinessAddressPostOfficeBox = ContactIn.WorkPhysicalAddressBuilding;
                outlookContactOut.BusinessAddressCity = ContactIn.WorkPhysicalAddressCity;
                outlookContactOut.BusinessAddressCountry = ContactIn.WorkPhysicalAddressCountry;
                outlookContactOut.BusinessAddressState = ContactIn.WorkPhysicalAddressState;
                outlookContactOut.BusinessAddressStreet = ContactIn.WorkPhysicalAddressStreet;
                outlookContactOut.BusinessAddressPostalCode = ContactIn.WorkPhysicalAddressZip;
                outlookContactOut.OtherAddressPostOfficeBox = ContactIn.WorkPostalAddressBuilding;
                outlookContactOut.OtherAddressCity = ContactIn.WorkPostalAddressCity;
                outlookContactOut.OtherAddressCountry = ContactIn.WorkPostalAddressCountry;
                outlookContactOut.OtherAddressState = ContactIn.WorkPostalAddressState;
                outlookContactOut.OtherAddressPostalCode = ContactIn.WorkPostalAddressZip;
                outlookContactOut.BusinessTelephoneNumber = ContactIn.Workphonenumber;
                outlookContactOut.BusinessFaxNumber = ContactIn.Workfaxnumber;
                outlookContactOut.MobileTelephoneNumber = ContactIn.Mobilecell;
                outlookContactOut.AssistantTelephoneNumber = ContactIn.Assistantsphonenumber;
                outlookContactOut.OtherTelephoneNumber = ContactIn.Partnersphonenumber;
                outlookContactOut.HomeTelephoneNumber = ContactIn.Homephonenumber;

                // This counter grows on every call, so contacts added through AddContactPrimitive
                // are counted here as well as in ContactsAddedToOutlook.
                Helper.OutlookContactsOverwrittenWithCMS += 1;
            }
            catch (System.Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Maps null to an empty string and passes every other value through unchanged, so
        /// ConvertTelephoneNumber never receives null from CreateContactFromOutlook.
        /// </summary>
        private String GetValidValue(String InputValue)
        {
            try
            {
                if (InputValue == null)
                {
                    return String.Empty;
                }
                else
                {
                    return InputValue;
                }
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Returns null for a null item, which is how a failed Find in GetContactExplicitInternal
        /// turns into a null result. The new Contact is created with Guid.Empty as its id text and
        /// the OutlookOnly status; the link read from User3 is stored only in ContactIdDescription.
        /// </summary>
        private Contact CreateContactFromOutlook(Outlook.ContactItem OutlookContactIn, Outlook.Application app)
        {
            try
            {
                if (OutlookContactIn != null)
                {
                    Contact retVal = new Contact(Guid.Empty.ToString(), OutlookContactIn.FullName, ContactLinkedStatus.OutlookOnly);
                    retVal.ContactIdDescription = OutlookContactIn.User3;
                    // An empty User4 sets SYSPROCompany to null. Otherwise the whole User4 text
                    // goes to SYSPROCompanyDescription, the property UpdateOutlookContact writes
                    // back to User4.
                    if (String.IsNullOrEmpty(OutlookContactIn.User4))
                    {
                        retVal.SYSPROCompany = null;
                    }
                    else
                    {
                        retVal.SYSPROCompanyDescription = OutlookContactIn.User4;
                    }
                    retVal.AssistantName = OutlookContactIn.AssistantName;
                    retVal.Comment = OutlookContactIn.Body;
                    retVal.PartnerName = OutlookContactIn.Spouse;
                    retVal.ContactImagePath = "";
                    if ((OutlookContactIn.Birthday != DateTime.MinValue) && (OutlookContactIn.Birthday.Year != 4501))
                    {//For some reason, a ridiculous value is returned when there is no birthday
                        // yyyy-MM-dd is the exact format that UpdateOutlookContact falls back to,
                        // so a birthday read here parses again on the way back. Example: 3 April
                        // 1980 is written as 1980-04-03.
                        retVal.DateOfBirth = OutlookContactIn.Birthday.ToString("yyyy-MM-dd");
                    }
                    else
                    {
                        retVal.DateOfBirth = "";
                    }
                    retVal.Department = OutlookContactIn.Department;
                    retVal.FirstName = OutlookContactIn.FirstName;
                    retVal.LastName = OutlookContactIn.LastName;
                    retVal.FullName = OutlookContactIn.FullName;
                    if (OutlookContactIn.Gender == Outlook.OlGender.olFemale)
                    {
                        retVal.Gender = "F";
                    }
                    else if (OutlookContactIn.Gender == Outlook.OlGender.olMale)
                    {
                        retVal.Gender = "M";
                    }
                    else
                    {
                        retVal.Gender = "U";
                    }
                    retVal.GovernmentId = OutlookContactIn.GovernmentIDNumber;
                    retVal.JobTitle = OutlookContactIn.JobTitle;
                    retVal.ManagerName = OutlookContactIn.ManagerName;
                    retVal.MiddleName = OutlookContactIn.MiddleName;
                    retVal.Office = OutlookContactIn.OfficeLocation;
                    retVal.PreferredLanguage = OutlookContactIn.Language;
                    retVal.PreferredName = OutlookContactIn.NickName;

                    // Business address maps to WorkPhysical*, Other address to WorkPostal* and
                    // Home address to HomePhysical*, the reverse of the pairs UpdateOutlookContact
                    // writes. Neither direction carries a street for the Other address.
                    retVal.WorkPhysicalAddressBuilding = OutlookContactIn.BusinessAddressPostOfficeBox;
                    retVal.WorkPhysicalAddressCity = OutlookContactIn.BusinessAddressCity;
                    retVal.WorkPhysicalAddressCountry = OutlookContactIn.BusinessAddressCountry;
                    retVal.WorkPhysicalAddressState = OutlookContactIn.BusinessAddressState;
                    retVal.WorkPhysicalAddressStreet = OutlookContactIn.BusinessAddressStreet;
                    retVal.WorkPhysicalAddressZip = OutlookContactIn.BusinessAddressPostalCode;

                    retVal.WorkPostalAddressBuilding = OutlookContactIn.OtherAddressPostOfficeBox;
                    retVal.WorkPostalAddressCity = OutlookContactIn.OtherAddressCity;
                    retVal.WorkPostalAddressCountry = OutlookContactIn.OtherAddressCountry;
                    retVal.WorkPostalAddressState = OutlookContactIn.OtherAddressState;
                    retVal.WorkPostalAddressZip = OutlookContactIn.OtherAddressPostalCode;

                    retVal.HomePhysicalAddressBuilding = OutlookContactIn.HomeAddressPostOfficeBox;
                    retVal.HomePhysicalAddressCity = OutlookContactIn.HomeAddressCity;
                    retVal.HomePhysicalAddressCountry = OutlookContactIn.HomeAddressCountry;
                    retVal.HomePhysicalAddressState = OutlookContactIn.HomeAddressState;
                    retVal.HomePhysicalAddressStreet = OutlookContactIn.HomeAddressStreet;
                    retVal.HomePhysicalAddressZip = OutlookContactIn.HomeAddressPostalCode;

                    // Each phone field passes through GetValidValue and then
                    // ConvertTelephoneNumber, so a null field becomes an empty string and a
                    // wrapped number is unwrapped.
                    retVal.Workphonenumber = ConvertTelephoneNumber(GetValidValue(OutlookContactIn.BusinessTelephoneNumber));
                    retVal.Workfaxnumber = ConvertTelephoneNumber(GetValidValue(OutlookContactIn.BusinessFaxNumber));
                    retVal.Mobilecell = ConvertTelephoneNumber(GetValidValue(OutlookContactIn.MobileTelephoneNumber));
                    retVal.Assistantsphonenumber = ConvertTelephoneNumber(GetValidValue(OutlookContactIn.AssistantTelephoneNumber));
                    retVal.Partnersphonenumber = ConvertTelephoneNumber(GetValidValue(OutlookContactIn.OtherTelephoneNumber));
                    retVal.Homephonenumber = ConvertTelephoneNumber(GetValidValue(OutlookContactIn.HomeTelephoneNumber));

                    // For an Exchange-type address (EX) the display name is stored instead of
                    // Email1Address; SMTP and every other type use Email1Address.
                    if (OutlookContactIn.Email1AddressType == "EX")
                    {
                        retVal.Workemail = OutlookContactIn.Email1DisplayName;
                    }
                    else if (OutlookContactIn.Email1AddressType == "SMTP")
                    {
                        retVal.Workemail = OutlookContactIn.Email1Address;
                    }
                    else
                    {
                        retVal.Workemail = OutlookContactIn.Email1Address;
                    }

                    retVal.Website = OutlookContactIn.BusinessHomePage;
                    List<String> lstOrganizations = new List<string>();
                    if (!String.IsNullOrEmpty(OutlookContactIn.Companies))
                    {
                        Helper.LogDetails.LogMessage("Splitting Companies: " + OutlookContactIn.Companies);
                        String strCompanies = OutlookContactIn.Companies;
                        // Splits Companies on the separator followed by a space, and turns any
                        // #sep# token inside a piece back into that separator and space. Remove
                        // skips IndexOf plus 2 characters, which drops exactly the separator and
                        // its space only when Helper.ListSeperator is one character long. Example,
                        // if ListSeperator were ';': "A; B; C" gives A, B and C.
                        while (strCompanies.Contains(Helper.ListSeperator + " "))
                        {
                            lstOrganizations.Add(strCompanies.Substring(0, strCompanies.IndexOf(Helper.ListSeperator + " ")).Replace("#sep#", Helper.ListSeperator + " "));
                            strCompanies = strCompanies.Remove(0, (strCompanies.IndexOf(Helper.ListSeperator + " ") + 2));
                        }
                        // The piece after the last separator is always added.
                        lstOrganizations.Add(strCompanies.Replace("#sep#", Helper.ListSeperator + " "));
                    }
                    else if (!String.IsNullOrEmpty(OutlookContactIn.CompanyName))
                    {
                        // CompanyName is read only when Companies is empty, so a single-company
                        // item still yields a one-element list. An item with neither field gives
                        // an empty list, not null.
                        lstOrganizations.Add(OutlookContactIn.CompanyName);
                    }
                    retVal.Organizations = lstOrganizations;
                    retVal.Suffix = OutlookContactIn.Suffix;
                    retVal.Title = OutlookContactIn.Title;
                    // LastModificationTime gets the same no-date checks and the same yyyy-MM-dd
                    // format as Birthday.
                    if ((OutlookContactIn.LastModificationTime != DateTime.MinValue) && (OutlookContactIn.LastModificationTime.Year != 4501))
                    {
                        retVal.DateModified = OutlookContactIn.LastModificationTime.ToString("yyyy-MM-dd");
                    }
                    else
                    {
                        retVal.DateModified = "";
                    }
                    return retVal;
                }
                else
                {
                    return null;
                }
            }
            catch (System.Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Removes every (" and ") marker and trims both ends; other characters, including plain
        /// parentheses, stay. Example: ("555 0100") gives 555 0100, while (012) 345 is unchanged.
        /// Null or empty input gives an empty string.
        /// </summary>
        private String ConvertTelephoneNumber(string TelephoneNumber)
        {
            try
            {
                if (string.IsNullOrEmpty(TelephoneNumber))
                {
                    return string.Empty;
                }
                else
                {
                    return TelephoneNumber.Replace("(\"", "").Replace("\")", "").Trim();
                }
            }
            catch (System.Exception e)
            {
                throw e;
            }
        }

        #endregion
    }
}
