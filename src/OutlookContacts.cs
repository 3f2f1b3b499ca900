namespace DrameVia
{
    using MAPI33;
    using MAPI33.Helpers;
    using MAPI33.Helpers.Outlook;
    using MAPI33.MapiRestrictions;
    using MAPI33.MapiTypes;
    using Helpers = MAPI33.Helpers;
    using MapiTypes = MAPI33.MapiTypes;
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Globalization;
    using System.IO;

#pragma warning disable 1591
    
    public class OutlookContacts : IOutlookContacts
    {
        /// <summary>
        /// Raw property tag for the work physical country, which OutlookCommon does not expose.
        /// GetContactsFromFolder and GetExplicitContactFromFolder read it into WorkCountry, and
        /// AddContactMapi and UpdateContactMapi write it from WorkPhysicalAddressCountry. The tag
        /// value is used as given and is not derived anywhere.
        /// </summary>
        private const Tags Business_Address_Tag1 = (Tags)0x3A26001E;
        private const Tags Business_Address_Tag2 = (Tags)0x3A26001F;
        /// <summary>
        /// Raw tag that restrictions compare against the id text "SYSPROContactId: " plus a contact
        /// id. LinkContactToSYSPROMapi writes that same prefixed form into GeneralInfo.User3. The
        /// tag is declared as uint, so each use casts it to Tags before building a Value or a
        /// Compare.
        /// </summary>
        private const uint UserField3_Tag = 0x8074001E;


        /// <summary>
        /// Instantiation of a new OutlookContacts.
        /// </summary>
        public OutlookContacts() { }
        /// <summary>
        /// Returns the display name of the store's default contacts folder, or an empty string when
        /// OpenMsgStore does not succeed. The method opens and closes a full MAPI session only to
        /// read one property, so each call pays the cost of a logon.
        /// </summary>
        public string GetDefaultFolder()
        {
            //Add Logging 
            Helper.LogDetails.LogMessage("OutlookContacts.GetDefaultFolder - Method Started");

            //Initialize MAPI33 and Logon anonymously
            MAPI.Initialize(null);
            // Stays null until LogonEx hands back a session. The finally block tests it before
            // calling Logoff, so cleanup runs only for a session that was actually created.
            IMAPISession mapiSession = null;

            //Try Call Method and Return Result
            try
            {
                List<string> OutlookContactFolders = new List<string>();
                // MAPI_USE_DEFAULT logs on to the default profile without showing a dialog.
                // MAPI_NEW_SESSION asks for a separate session rather than a shared one.
                // MAPI_EXTENDED is needed for Extended MAPI. MAPI_NO_MAIL keeps the session from
                // starting mail delivery. The same flag set is used for every logon in this class.
                MAPI.LogonEx(IntPtr.Zero, null, null, MAPI.FLAGS.MAPI_NEW_SESSION | MAPI.FLAGS.MAPI_EXTENDED | MAPI.FLAGS.MAPI_USE_DEFAULT | MAPI.FLAGS.MAPI_NO_MAIL, out mapiSession);

                IMsgStore openedStore;
                // Helpers.EntryIds.Stores.Private gives the entry id of the session's private
                // store, which is opened with best access. A non-Success result skips the block
                // and leads to the empty-string return below.
                if (mapiSession.OpenMsgStore(IntPtr.Zero, Helpers.EntryIds.Stores.Private(mapiSession), Guid.Empty, MAPISession.FLAGS.MAPI_BEST_ACCESS, out openedStore) == Error.Success)
                {
                    using (IMsgStore msgstore = openedStore)
                    {
                        IMAPIFolder contactsFolder;
                        // Helpers.EntryIds.Folders.Contacts resolves the store's default contacts
                        // folder. OpenEntry returns an untyped IUnknown together with the object
                        // type, and the type is discarded. The object is then cast to IMAPIFolder,
                        // the same open-and-cast pattern that every OpenEntry call in this class
                        // follows.
                        msgstore.OpenEntry(Helpers.EntryIds.Folders.Contacts(msgstore), Guid.Empty, MsgStore.FLAGS.MAPI_BEST_ACCESS, out MAPI.TYPE _, out IUnknown unknown);
                        using (unknown)
                        {
                            contactsFolder = (IMAPIFolder)unknown;
                        }
                        using (contactsFolder)
                        {
                            // GetProps returns one Value for each requested tag, in the order
                            // requested, so index 0 holds PR_DISPLAY_NAME.
                            contactsFolder.GetProps(new Tags[] { Tags.PR_DISPLAY_NAME }, MAPIProp.FLAGS.NONE, out MapiTypes.Value[] contactsFolderName);

                            //Log and return result
                            Helper.LogDetails.LogMessage("OutlookContacts.GetDefaultFolder - Method Complete");
                            // Returning here still runs the using blocks and then finally, so the
                            // folder, the store and the session are all released before the caller
                            // gets the name.
                            return contactsFolderName[0].ToString();             
                        }
                    }

                }

                // Reached only when the private store could not be opened.
                return string.Empty;

            }
            catch (Exception ex)
            {
                //Log failed call
                Helper.LogDetails.LogMessage("OutlookContacts.GetDefaultFolder Error: " + ex.Message);

                // The message is logged before the exception is rethrown, and the finally block
                // still logs off afterwards.
                throw ex;
            }
            finally
            {
                //Cleanup
                if (mapiSession != null)
                {
                    // Teardown order: log off the session, release the session object, then undo
                    // the Initialize that ran before the try. The same order is used in every
                    // finally block in this class.
                    mapiSession.Logoff(IntPtr.Zero, MAPISession.FLAGS.NONE);
                    mapiSession.Dispose();
                    MAPI.Uninitialize();
                }
            }

        }
        /// <summary>
        /// Lists folder display names: first the default contacts folder when IncludeDefault is
        /// true, then each row of its hierarchy table. Callers that walk folders pass false and
        /// feed each name back in as OutlookFolder, where Folders.Get resolves it under the
        /// contacts folder. Example: a contacts folder named Contacts with child folders Suppliers
        /// and Staff gives [Contacts, Suppliers, Staff] with true and [Suppliers, Staff] with
        /// false.
        /// </summary>
        public List<string> GetContactsFolders(bool IncludeDefault)
        {
            //Add Logging 
            Helper.LogDetails.LogMessage("OutlookContacts.GetContactsFolders - Method Started");

            //Initialize MAPI33 and Logon anonymously
            MAPI.Initialize(null);
            IMAPISession mapiSession = null;

            //Try Call Method and Return Result
            try
            {
                //Create new collection to hold results
                List<string> OutlookContactFolders = new List<string>();

                // Same default-profile logon as GetDefaultFolder. The result list was created
                // before the logon, so the method returns an empty list when the store fails to
                // open.
                MAPI.LogonEx(IntPtr.Zero, null, null, MAPI.FLAGS.MAPI_NEW_SESSION | MAPI.FLAGS.MAPI_EXTENDED | MAPI.FLAGS.MAPI_USE_DEFAULT | MAPI.FLAGS.MAPI_NO_MAIL, out mapiSession);

                //Get MAPI Session and open root folder
                IMsgStore openedStore;
                if (mapiSession.OpenMsgStore(IntPtr.Zero, Helpers.EntryIds.Stores.Private(mapiSession), Guid.Empty, MAPISession.FLAGS.MAPI_BEST_ACCESS, out openedStore) == Error.Success)
                {
                    using (IMsgStore msgstore = openedStore)
                    {
                        IMAPIFolder contactsFolder;
                        msgstore.OpenEntry(Helpers.EntryIds.Folders.Contacts(msgstore), Guid.Empty, MsgStore.FLAGS.MAPI_BEST_ACCESS, out MAPI.TYPE _, out IUnknown unknown);
                        using (unknown)
                        {
                            contactsFolder = (IMAPIFolder)unknown;
                        }
                        using (contactsFolder)
                        {
                            //Add main contacts folder display name if required
                            if (IncludeDefault)
                            {
                                // Added first, so when IncludeDefault is true the main folder's
                                // name sits at index 0, ahead of every child folder.
                                contactsFolder.GetProps(new Tags[] { Tags.PR_DISPLAY_NAME }, MAPIProp.FLAGS.NONE, out MapiTypes.Value[] displayName);                             
                                OutlookContactFolders.Add(displayName[0].ToString());
                            }

                            //Create Hierarchy Table and set columns to required fields (Name)
                            IMAPITable hierarchyTable = null;
                            // No depth flag is passed, so the hierarchy table lists the folders
                            // directly below the contacts folder, as standard MAPI does.
                            contactsFolder.GetHierarchyTable(MAPIContainer.FLAGS.NONE, out hierarchyTable);
                            using (IMAPITable table = hierarchyTable)
                            {
                                // The row count is read from the unrestricted table and then used
                                // both as the QueryRows batch size and as the loop bound. This way
                                // every child folder is fetched in a single call.
                                table.GetRowCount(out int rowCount);
                                table.SetColumns(new Tags[] { Tags.PR_DISPLAY_NAME }, MAPITable.FLAGS.NONE);
                                // PR_DISPLAY_NAME is the only column, so in rows[ii, 0] the second
                                // index is always 0.
                                table.QueryRows(rowCount, 0, out MapiTypes.Value[,] rows);

                                //Loop through returned values and add to collection
                                for (int ii = 0; ii < rowCount; ii++)
                                {
                                    // With no child folders, rowCount is 0 and the loop body does
                                    // not run, so only the default name, if requested, is
                                    // returned.
                                    OutlookContactFolders.Add(rows[ii, 0].ToString());
                                }
                            }

                        }
                    }

                }

                //Log and return result
                Helper.LogDetails.LogMessage("OutlookContacts.GetContactsFolders - Method Complete");
                // Also the result when the store did not open; the list is then empty, or holds
                // only what was added before the failure point.
                return OutlookContactFolders;
            }
            catch (Exception ex)
            {
                //Log failed call
                Helper.LogDetails.LogMessage("OutlookContacts.GetContactsFolders - Error - " + ex.Message );

                // Logged with the method name before being rethrown; finally still cleans up the
                // session.
                throw ex;
            }
            finally
            {
                //Cleanup
                if (mapiSession != null)
                {
                    mapiSession.Logoff(IntPtr.Zero, MAPISession.FLAGS.NONE);
                    mapiSession.Dispose();
                    MAPI.Uninitialize();
                }
            }
        }
        /// <summary>
        /// With a null folder, gathers contacts from the main folder and then from each subfolder.
        /// Every pass runs in its own session, and the company filter is applied inside
        /// GetContactsFromFolder. A non-null value, including an empty string, goes to a single
        /// folder, and an empty string there selects the main folder. Contacts are not
        /// de-duplicated across folders.
        /// </summary>
        public List<Contact> GetContacts(string CompanyId, string OutlookFolder)
        {
            //Outlook Folder can be null if we do not want to filter the collection
            if (OutlookFolder == null)
            {
                //Create a new collection to hold contacts
                List<Contact> OutlookContacts = new List<Contact>();
                
                //Add contacts for the main folder
                OutlookContacts.AddRange(GetContactsInternal(CompanyId, string.Empty));

                //Loop through child folder and add contacts to collection
                List<string> SubFolders = GetContactsFolders(false);

                //Loop through additional folders and add
                foreach (string folder in SubFolders)
                {
                    // The names come from GetContactsFolders(false), so the main folder, which was
                    // already read with string.Empty, is not read a second time.
                    OutlookContacts.AddRange(GetContactsInternal(CompanyId, folder));
                }

                //Return result
                return OutlookContacts;
            }
            else
            {
                //Call and returned collection of contacts
                return GetContactsInternal(CompanyId, OutlookFolder);
            }
        }
        /// <summary>
        /// Returns the first contact found, searching the main folder and then the subfolders in
        /// hierarchy-table order; returns null when no folder has one. Each folder is searched by
        /// stored id text first and then by full name and optional email, as
        /// GetExplicitContactFromFolder does.
        /// </summary>
        public Contact GetContactExplicit(string ContactId, string FullName, string Email, string OutlookFolder)
        {
            //Outlook Folder can be null if we do not want to filter the collection
            if (OutlookFolder == null)
            {
                //Check main folder
                Contact TargetContact = GetContactExplicitInternal(ContactId, FullName, Email, string.Empty);
                // A hit in the main folder returns at once, so GetContactsFolders is not called
                // and no subfolder session is opened.
                if (TargetContact != null)
                {
                    return TargetContact;
                }

                //Loop through child folder and add contacts to collection
                List<string> SubFolders = GetContactsFolders(false);

                //Loop through additional folders and add
                foreach (string folder in SubFolders)
                {
                    // Each subfolder costs a full logon and logoff, so the search stops at the
                    // first non-null result.
                    TargetContact = GetContactExplicitInternal(ContactId, FullName, Email, folder);
                    if (TargetContact != null)
                    {
                        return TargetContact;
                    }
                }

                //Did not find target so return default
                return null;
            }
            else
            {
                //Call and returned collection of contacts
                return GetContactExplicitInternal(ContactId, FullName, Email, OutlookFolder);
            }

        }
        /// <summary>
        /// Creates one contact. Unlike the read methods, a null folder does not mean every folder:
        /// it is replaced by an empty string, which selects the main contacts folder. Failures are
        /// rethrown without logging. When the store does not open, nothing is created and nothing
        /// is reported.
        /// </summary>
        public void AddNewContact(Contact NewContact, string OutlookFolder)
        {
            //Check if we are passing a Default Outlook Folder, if true use an empty string
            if (OutlookFolder == null)
            {
                OutlookFolder = string.Empty;
            }

            //Initialize MAPI33 and Logon anonymously
            MAPI.Initialize(null);
            IMAPISession mapiSession = null;

            //Try Call Method and Return Result
            try
            {
                // Logon uses the same default-profile flags as the other methods; see
                // GetDefaultFolder.
                MAPI.LogonEx(IntPtr.Zero, null, null, MAPI.FLAGS.MAPI_NEW_SESSION | MAPI.FLAGS.MAPI_EXTENDED | MAPI.FLAGS.MAPI_USE_DEFAULT | MAPI.FLAGS.MAPI_NO_MAIL, out mapiSession);

                IMsgStore openedStore;
                // A failed OpenMsgStore skips the whole block, so the method returns normally
                // without creating the contact.
                if (mapiSession.OpenMsgStore(IntPtr.Zero, Helpers.EntryIds.Stores.Private(mapiSession), Guid.Empty, MAPISession.FLAGS.MAPI_BEST_ACCESS, out openedStore) == Error.Success)
                {
                    using (IMsgStore msgstore = openedStore)
                    {
                        IMAPIFolder contactsFolder;
                        msgstore.OpenEntry(Helpers.EntryIds.Folders.Contacts(msgstore), Guid.Empty, MsgStore.FLAGS.MAPI_BEST_ACCESS, out MAPI.TYPE _, out IUnknown unknown);
                        using (unknown)
                        {
                            contactsFolder = (IMAPIFolder)unknown;
                        }
                        // The folder choice depends on whether the name is empty, not on whether
                        // it is null, because null was turned into an empty string at the top of
                        // the method.
                        using (contactsFolder)
                        {
                            //Detect where to open to create a new contact
                            if (string.IsNullOrEmpty(OutlookFolder))
                            {
                                //Create add contact to main contacts folder
                                AddContactMapi(NewContact, contactsFolder);
                            }
                            else
                            {
                                //Get Target Folder
                                ENTRYID targetfolderBinary = Helpers.EntryIds.Folders.Get(contactsFolder, '\n', OutlookFolder);

                                //Get handle to Target Folder
                                msgstore.OpenEntry(targetfolderBinary, Guid.Empty, MsgStore.FLAGS.MAPI_BEST_ACCESS, out MAPI.TYPE _, out unknown);
                                // The subfolder's entry id was resolved by name under the contacts
                                // folder and then opened through the store. It is cast and
                                // disposed in the same way as the main folder.
                                IMAPIFolder subfolder = null;
                                using (unknown)
                                {
                                    subfolder = (IMAPIFolder)unknown;
                                }
                                // The new message is created in the subfolder; the main contacts
                                // folder stays open around this block.
                                using(subfolder)
                                {
                                    //Add contact to new folder
                                    AddContactMapi(NewContact, subfolder);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Rethrown as is; AddContactMapi has already wrapped the error with the contact's
                // name.
                throw ex;
            }
            finally
            {
                //Cleanup
                if (mapiSession != null)
                {
                    mapiSession.Logoff(IntPtr.Zero, MAPISession.FLAGS.NONE);
                    mapiSession.Dispose();
                    MAPI.Uninitialize();
                }
            }
        }
        /// <summary>
        /// Batch version of AddNewContact. A single session and a single contents table handle the
        /// whole list, and a null folder again means the main folder only. SyncLinked decides what
        /// happens to contacts whose ContactId is already a key in LinkedContactsLookup;
        /// AddContactsToFolder does the per-contact work.
        /// </summary>
        public void AddNewContacts(List<Contact> NewContact, Dictionary<System.Guid, Contact> LinkedContactsLookup, Contacts.SyncLinked SyncLinked, string OutlookFolder)
        {
            //Check if we are passing a Default Outlook Folder, if true use an empty string
            if (OutlookFolder == null)
            {
                // Turning null into an empty string makes the IsNullOrEmpty test below pick the
                // main folder.
                OutlookFolder = string.Empty;
            }

            //Add Logging 
            Helper.LogDetails.LogMessage("OutlookContacts.AddNewContacts - Method Started");
            
            //Initialize MAPI33 and Logon anonymously
            MAPI.Initialize(null);
            IMAPISession mapiSession = null;

            //Try Call Method and Return Result
            try
            {
                // Logs on with the default profile; if the store then fails to open, the method
                // only writes the completion log and returns.
                MAPI.LogonEx(IntPtr.Zero, null, null, MAPI.FLAGS.MAPI_NEW_SESSION | MAPI.FLAGS.MAPI_EXTENDED | MAPI.FLAGS.MAPI_USE_DEFAULT | MAPI.FLAGS.MAPI_NO_MAIL, out mapiSession);
                
                IMsgStore openedStore;
                if (mapiSession.OpenMsgStore(IntPtr.Zero, Helpers.EntryIds.Stores.Private(mapiSession), Guid.Empty, MAPISession.FLAGS.MAPI_BEST_ACCESS, out openedStore) == Error.Success)
                {
                    using (IMsgStore msgstore = openedStore)
                    {
                        IMAPIFolder contactsFolder;
                        msgstore.OpenEntry(Helpers.EntryIds.Folders.Contacts(msgstore), Guid.Empty, MsgStore.FLAGS.MAPI_BEST_ACCESS, out MAPI.TYPE _, out IUnknown unknown);
                        using (unknown)
                        {
                            contactsFolder = (IMAPIFolder)unknown;
                        }

                        // The contacts folder stays open while a subfolder is resolved beneath it,
                        // because Folders.Get takes it as the starting point.
                        using (contactsFolder)
                        {
                            //Detect where to start looking
                            if (string.IsNullOrEmpty(OutlookFolder))
                            {
                                //Add contacts to main folder
                                AddContactsToFolder(contactsFolder, NewContact, LinkedContactsLookup, SyncLinked);
                            }
                            else
                            {
                                //Get Target Folder
                                ENTRYID targetfolderBinary = Helpers.EntryIds.Folders.Get(contactsFolder, '\n', OutlookFolder);

                                //Get handle to Target Folder
                                msgstore.OpenEntry(targetfolderBinary, Guid.Empty, MsgStore.FLAGS.MAPI_BEST_ACCESS, out MAPI.TYPE _, out unknown);
                                // The list and both lookups are passed through to
                                // AddContactsToFolder unchanged; only the target folder differs
                                // from the main-folder branch.
                                IMAPIFolder subfolder = null;
                                using (unknown)
                                {
                                    subfolder = (IMAPIFolder)unknown;
                                }
                                using (subfolder)
                                {
                                    //Check folder and add contacts
                                    AddContactsToFolder(subfolder, NewContact, LinkedContactsLookup, SyncLinked);
                                }
                            }
                        }
                    }
                }

                //Log result 
                Helper.LogDetails.LogMessage("OutlookContacts.AddNewContacts - Method Complete");
            }
            catch (Exception ex)
            {
                // Rethrown without the logging used in the read methods; finally still logs off.
                throw ex;
            }
            finally
            {
                //Cleanup
                if (mapiSession != null)
                {
                    mapiSession.Logoff(IntPtr.Zero, MAPISession.FLAGS.NONE);
                    mapiSession.Dispose();
                    MAPI.Uninitialize();
                }
            }
        }
        /// <summary>
        /// With a null folder, the whole list is evaluated against the main folder and then against
        /// each subfolder. A contact may therefore be prompted once for every folder; one that no
        /// folder holds is added to the main folder only.
        /// </summary>
        public List<Contact> UpdateContactsPrompt(List<Contact> NewContact, Dictionary<System.Guid, Contact> LinkedContactsLookup, Dictionary<string, List<Contact>> UnlinkedContactsLookup, string OutlookFolder)
        {
            //Outlook Folder can be null if we do not want to filter the collection
            if (OutlookFolder == null)
            {
                //Create a new collection to hold contacts
                List<Contact> OutlookContacts = new List<Contact>();

                //Add contacts from main folder
                OutlookContacts.AddRange(UpdateContactsPromptInternal(NewContact, LinkedContactsLookup, UnlinkedContactsLookup, string.Empty));

                //Loop through child folder and add contacts to collection
                List<string> SubFolders = GetContactsFolders(false);

                //Contacts that no folder holds were added to the main folder
                List<Contact> FolderContacts = NewContact.FindAll(item => LinkedContactsLookup.ContainsKey(item.ContactId) || UnlinkedContactsLookup.ContainsKey(item.FullName));

                //Loop through additional folders and add to collection
                foreach (string folder in SubFolders)
                {
                    // Only contacts already known to one of the lookups reach the subfolders, so a
                    // contact that the main-folder pass created is not created again in each
                    // subfolder. Example: of new contacts A (linked), B (name in the unlinked
                    // lookup) and C (in neither), C was added to the main folder and only A and B
                    // go on to the subfolder passes.
                    OutlookContacts.AddRange(UpdateContactsPromptInternal(FolderContacts, LinkedContactsLookup, UnlinkedContactsLookup, folder));
                }

                //Return result
                return OutlookContacts;
            }
            else
            {
                //Call and returned collection of contacts
                return UpdateContactsPromptInternal(NewContact, LinkedContactsLookup, UnlinkedContactsLookup, OutlookFolder);
            }
        }
        /// <summary>
        /// Writes the link text onto the first contact whose display name matches, trying the main
        /// folder and then each subfolder. It stops at the first folder where LinkContactInFolder
        /// returns true, so at most one message is linked per call. Returns false when no folder
        /// yields a link.
        /// </summary>
        public bool LinkContactToSYSPRO(string Fullname, string EmailAddress, System.Guid ContactId, string SYSPROCompany, string OutlookFolder)
        {
            //Outlook Folder can be null if we do not want to filter the collection
            if (OutlookFolder == null)
            {
                //Call and returned collection of contacts
                bool resultMain = LinkContactToSYSPROInternal(Fullname, EmailAddress, ContactId, SYSPROCompany, string.Empty);
                // Returning here means GetContactsFolders is not called and no subfolder session
                // is opened.
                if (resultMain) { return resultMain; };

                //Loop through child folder and add contacts to collection
                List<string> SubFolders = GetContactsFolders(false);

                //Loop through additional folders and add to collection
                foreach (string folder in SubFolders)
                {
                    // Each folder attempt opens a new session and its own contents table.
                    bool result = LinkContactToSYSPROInternal(Fullname, EmailAddress, ContactId, SYSPROCompany, folder);
                    if (result) { return result; };
                }

                //Return default result
                return false;
            }
            else
            {
                //Call and returned result
                return LinkContactToSYSPROInternal(Fullname, EmailAddress, ContactId, SYSPROCompany, OutlookFolder);
            }
        }
        /// <summary>
        /// Overwrites the message or messages whose stored id text equals
        /// NewContact.ContactIdDescription. The search runs through the main folder and then each
        /// subfolder, and stops after the first folder where UpdateContactMapi changed something.
        /// Returns false if no folder holds that id text.
        /// </summary>
        public bool UpdateContact(Contact NewContact, string OutlookFolder)
        {
            //Outlook Folder can be null if we do not want to filter the collection
            if (OutlookFolder == null)
            {
                //Call and returned collection of contacts
                bool resultMain = UpdateContactInternal(NewContact, string.Empty);
                // A true result means at least one message in the main folder was rewritten, so
                // the subfolders are not searched.
                if (resultMain) { return resultMain; };

                //Loop through child folder and add contacts to collection
                List<string> SubFolders = GetContactsFolders(false);

                //Loop through additional folders and add to collection
                foreach (string folder in SubFolders)
                {
                    // Messages in later subfolders that carry the same id are not updated once an
                    // earlier folder succeeds.
                    bool result = UpdateContactInternal(NewContact, folder);
                    if (result) { return result; };
                }

                //Return default result
                return false;
            }
            else
            {
                //Call and returned collection of contacts
                return UpdateContactInternal(NewContact, OutlookFolder);
            }
        }
        /// <summary>
        /// Sync without prompting. Linked contacts are overwritten when SyncLinked is
        /// CMSToOverwriteOutlook. Unlinked contacts whose name is in the unlinked lookup are linked
        /// by name and then overwritten, and the rest are added. Returns the contacts that shared a
        /// name with more than one unlinked candidate and could not be linked, so the caller can
        /// decide on them later.
        /// </summary>
        public List<Contact> UpdateContacts(List<Contact> NewContact, Dictionary<System.Guid, Contact> LinkedContactsLookup, Dictionary<string, List<Contact>> UnlinkedContactsLookup, Contacts.SyncLinked SyncLinked, string OutlookFolder)
        {
            //Outlook Folder can be null if we do not want to filter the collection
            if (OutlookFolder == null)
            {
                //Create a new collection to hold contacts
                List<Contact> OutlookContacts = new List<Contact>();

                //Add contacts for the main folder
                OutlookContacts.AddRange(UpdateContactsInternal(NewContact, LinkedContactsLookup, UnlinkedContactsLookup, SyncLinked, string.Empty));

                //Loop through child folder and add contacts to collection
                List<string> SubFolders = GetContactsFolders(false);

                //Contacts that no folder holds were added to the main folder
                List<Contact> FolderContacts = NewContact.FindAll(item => LinkedContactsLookup.ContainsKey(item.ContactId) || UnlinkedContactsLookup == null || UnlinkedContactsLookup.ContainsKey(item.FullName));

                //Loop through additional folders and add to collection
                foreach (string folder in SubFolders)
                {
                    // A null UnlinkedContactsLookup lets every contact through the filter above.
                    // In that case UpdateContactInFolderNoPrompt does nothing for unlinked
                    // contacts, so only linked ones have an effect in subfolders. With a non-null
                    // lookup, contacts that the main folder added (neither linked nor named in the
                    // lookup) are left out, so they are not added a second time.
                    OutlookContacts.AddRange(UpdateContactsInternal(FolderContacts, LinkedContactsLookup, UnlinkedContactsLookup,  SyncLinked, folder));
                }

                //Return result
                return OutlookContacts;
            }
            else
            {
                //Call and returned collection of contacts
                return UpdateContactsInternal(NewContact, LinkedContactsLookup, UnlinkedContactsLookup, SyncLinked, OutlookFolder);
            }
        }
        /// <summary>
        /// Blanks GeneralInfo.User3 and User4 on every message in the chosen folder, or in the main
        /// folder and then each subfolder when the folder is null. This removes the id and company
        /// text that the linking, update and company-filter code relies on.
        /// </summary>
        public void ClearSYSPROContactLinks(string OutlookFolder)
        {
            //Outlook Folder can be null if we do not want to filter the collection
            if (OutlookFolder == null)
            {

                //Filter check main folder
                ClearSYSPROContactLinksInternal(string.Empty);

                //Loop through child folder and add contacts to collection
                List<string> SubFolders = GetContactsFolders(false);

                //Loop through additional folders and clear filtering as required
                foreach (string folder in SubFolders)
                {
                    // Each subfolder is cleared in its own session, after the main folder.
                    ClearSYSPROContactLinksInternal(folder);
                }
            }
            else
            {
                //Check folder is required
                ClearSYSPROContactLinksInternal(OutlookFolder);
            }
        }


        
        //Clear System Links
        private void ClearSYSPROContactLinksInternal(string OutlookFolder)
        {
            // From here on the Internal methods call Initialize inside the try and open the store
            // only when LogonEx returned Success. A failed logon therefore ends the method
            // quietly, without an exception.
            IMAPISession mapiSession = null;

            //Try Call Method and Return Result
            try
            {
                //Initialize MAPI33
                Error success = MAPI.Initialize(null);

                //Logon anonymously
                success = MAPI.LogonEx(IntPtr.Zero, null, null, MAPI.FLAGS.MAPI_NEW_SESSION | MAPI.FLAGS.MAPI_EXTENDED | MAPI.FLAGS.MAPI_USE_DEFAULT | MAPI.FLAGS.MAPI_NO_MAIL, out mapiSession);

                //Get MAPI Session and open root folder
                IMsgStore openedStore;
                // The Initialize result is overwritten by LogonEx, so only the logon outcome
                // decides whether the store is opened.
                if (success == Error.Success && mapiSession.OpenMsgStore(IntPtr.Zero, Helpers.EntryIds.Stores.Private(mapiSession), Guid.Empty, MAPISession.FLAGS.MAPI_BEST_ACCESS, out openedStore) == Error.Success)
                {
                    using (IMsgStore msgstore = openedStore)
                    {
                        // Entry id of the private store's default contacts folder; subfolder names
                        // are resolved relative to this folder.
                        ENTRYID contactsfolderBinary = Helpers.EntryIds.Folders.Contacts(msgstore);

                        msgstore.OpenEntry(contactsfolderBinary, Guid.Empty, MsgStore.FLAGS.MAPI_BEST_ACCESS, out MAPI.TYPE _, out IUnknown unknown);
                        IMAPIFolder contactsFolder;
                        using (unknown)
                        {
                            contactsFolder = (IMAPIFolder)unknown;
                        }
                        using (contactsFolder)
                        {
                            //Detect where to start looking
                            if (string.IsNullOrEmpty(OutlookFolder))
                            {
                                //Main contacts folder
                                ClearOutlookFolder(contactsFolder);
                            }
                            else
                            {
                                //Sub contact folder
                                //Get Target Folder
                                ENTRYID targetfolderBinary = Helpers.EntryIds.Folders.Get(contactsFolder, '\n', OutlookFolder);

                                //Get handle to Target Folder
                                msgstore.OpenEntry(targetfolderBinary, Guid.Empty, MsgStore.FLAGS.MAPI_BEST_ACCESS, out MAPI.TYPE _, out unknown);
                                IMAPIFolder subfolder = null;
                                using (unknown)
                                {
                                    subfolder = (IMAPIFolder)unknown;
                                }
                                using (subfolder)
                                {
                                    // Every message in the resolved subfolder has its link fields
                                    // blanked, whatever its company.
                                    ClearOutlookFolder(subfolder);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Rethrown as is; finally still releases the session.
                throw ex;
            }
            finally
            {
                //Cleanup
                if (mapiSession != null)
                {
                    mapiSession.Logoff(IntPtr.Zero, MAPISession.FLAGS.NONE);
                    mapiSession.Dispose();
                    MAPI.Uninitialize();
                }
            }

        }

        //Functions
        private List<Contact> UpdateContactsInternal(List<Contact> NewContact, Dictionary<System.Guid, Contact> LinkedContactsLookup, Dictionary<string, List<Contact>> UnlinkedContactsLookup, Contacts.SyncLinked SyncLinked, string OutlookFolder)
        {
            //New return collection
            List<Contact> ReturnUnlinkedMultipleContacts = new List<Contact>();

            //Add Logging 
            Helper.LogDetails.LogMessage("OutlookContacts.UpdateContacts - Method Started");

            //Initialize MAPI33 and Logon anonymously
            IMAPISession mapiSession = null;

            //Try Call Method and Return Result
            try
            {
                //Initialize MAPI33
                Error success = MAPI.Initialize(null);

                //Logon anonymously
                success = MAPI.LogonEx(IntPtr.Zero, null, null, MAPI.FLAGS.MAPI_NEW_SESSION | MAPI.FLAGS.MAPI_EXTENDED | MAPI.FLAGS.MAPI_USE_DEFAULT | MAPI.FLAGS.MAPI_NO_MAIL, out mapiSession);

                //Get MAPI Session and open root folder
                IMsgStore openedStore;
                // ReturnUnlinkedMultipleContacts is passed by ref to the folder worker, which
                // appends the contacts it could not link. It is returned even when logon or the
                // store failed, and is then empty.
                if (success == Error.Success && mapiSession.OpenMsgStore(IntPtr.Zero, Helpers.EntryIds.Stores.Private(mapiSession), Guid.Empty, MAPISession.FLAGS.MAPI_BEST_ACCESS,out openedStore) == Error.Success)
                {
                    // The store is disposed when this block ends, after the folder worker has
                    // finished all its writes.
                    using(IMsgStore msgstore = openedStore)
                    {
                        ENTRYID contactsfolderBinary = Helpers.EntryIds.Folders.Contacts(msgstore);

                        msgstore.OpenEntry(contactsfolderBinary, Guid.Empty, MsgStore.FLAGS.MAPI_BEST_ACCESS, out MAPI.TYPE _, out IUnknown unknown );
                        IMAPIFolder contactsFolder;
                        using (unknown)
                        {
                            contactsFolder = (IMAPIFolder)unknown;
                        }
                        // Both branches call the same worker with the same lookups; only the
                        // folder differs. Every contact in the list is evaluated against this one
                        // folder.
                        using (contactsFolder)
                        {
                            //Detect where to start looking
                            if (string.IsNullOrEmpty(OutlookFolder))
                            {
                                //Update contacts from main folder
                                UpdateContactInFolderNoPrompt(contactsFolder, NewContact, LinkedContactsLookup, UnlinkedContactsLookup, SyncLinked, ref ReturnUnlinkedMultipleContacts);
                            }
                            else
                            {
                                //Get Target Folder
                                ENTRYID targetfolderBinary = Helpers.EntryIds.Folders.Get(contactsFolder, '\n', OutlookFolder);

                                //Get handle to Target Folder
                                msgstore.OpenEntry(targetfolderBinary, Guid.Empty, MsgStore.FLAGS.MAPI_BEST_ACCESS, out MAPI.TYPE _, out unknown);
                                IMAPIFolder subfolder = null;
                                using (unknown)
                                {
                                    subfolder = (IMAPIFolder)unknown;
                                }
                                using (subfolder)
                                {
                                    //Check folder and update contacts
                                    UpdateContactInFolderNoPrompt(subfolder, NewContact, LinkedContactsLookup, UnlinkedContactsLookup, SyncLinked, ref ReturnUnlinkedMultipleContacts);
                                }
                            }
                        }                      
                    }
                }

                //Log and return result 
                Helper.LogDetails.LogMessage("OutlookContacts.UpdateContacts - Method Complete");
                // Holds only contacts that shared a name with more than one unlinked candidate and
                // were not linked.
                return ReturnUnlinkedMultipleContacts;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                //Cleanup
                if (mapiSession != null)
                {
                    mapiSession.Logoff(IntPtr.Zero, MAPISession.FLAGS.NONE);
                    mapiSession.Dispose();
                    MAPI.Uninitialize();
                }
            }
        }
        /// <summary>
        /// Single-folder session for UpdateContact. Returns what UpdateContactInFolder returns:
        /// true when at least one message carried the contact's id text and was rewritten. Returns
        /// false when logon or the store failed.
        /// </summary>
        private bool UpdateContactInternal(Contact NewContact, string OutlookFolder)
        {
            //Initialize MAPI33 and Logon anonymously
            IMAPISession mapiSession = null;

            //Try Call Method and Return Result
            try
            {
                //Initialize MAPI33
                Error success = MAPI.Initialize(null);

                //Logon anonymously
                success = MAPI.LogonEx(IntPtr.Zero, null, null, MAPI.FLAGS.MAPI_NEW_SESSION | MAPI.FLAGS.MAPI_EXTENDED | MAPI.FLAGS.MAPI_USE_DEFAULT | MAPI.FLAGS.MAPI_NO_MAIL, out mapiSession);

                //Get MAPI Session and open root folder
                IMsgStore openedStore;
                // A failed logon or store open skips to the false return below, so to the caller
                // it looks the same as finding no matching contact.
                if (success == Error.Success && mapiSession.OpenMsgStore(IntPtr.Zero, Helpers.EntryIds.Stores.Private(mapiSession), Guid.Empty, MAPISession.FLAGS.MAPI_BEST_ACCESS, out openedStore) == Error.Success)
                {
                    using (IMsgStore msgstore = openedStore)
                    {
                        ENTRYID contactsfolderBinary = Helpers.EntryIds.Folders.Contacts(msgstore);

                        msgstore.OpenEntry(contactsfolderBinary, Guid.Empty, MsgStore.FLAGS.MAPI_BEST_ACCESS, out MAPI.TYPE _, out IUnknown unknown);
                        IMAPIFolder contactsFolder;
                        using (unknown)
                        {
                            contactsFolder = (IMAPIFolder)unknown;
                        }
                        // Both branches return from inside the using blocks, and the blocks
                        // release the folders before finally logs off.
                        using (contactsFolder)
                        {
                            //Detect where to start looking
                            if (string.IsNullOrEmpty(OutlookFolder))
                            {
                                //Update contacts from main folder
                                return UpdateContactInFolder(contactsFolder, NewContact);
                            }
                            else
                            {
                                //Get Target Folder
                                ENTRYID targetfolderBinary = Helpers.EntryIds.Folders.Get(contactsFolder, '\n', OutlookFolder);

                                //Get handle to Target Folder
                                msgstore.OpenEntry(targetfolderBinary, Guid.Empty, MsgStore.FLAGS.MAPI_BEST_ACCESS, out MAPI.TYPE _, out unknown);
                                IMAPIFolder subfolder = null;
                                using (unknown)
                                {
                                    subfolder = (IMAPIFolder)unknown;
                                }
                                using (subfolder)
                                {
                                    //Check folder and update contact
                                    return UpdateContactInFolder(subfolder, NewContact);
                                }
                            }
                        }
                    }
                }

                //Return default result 
                return false;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                //Cleanup
                if (mapiSession != null)
                {
                    mapiSession.Logoff(IntPtr.Zero, MAPISession.FLAGS.NONE);
                    mapiSession.Dispose();
                    MAPI.Uninitialize();
                }
            }
        }
        /// <summary>
        /// Single-folder session for LinkContactToSYSPRO. The folder's contents table is restricted
        /// by display name inside LinkContactInFolder, and the bool reports whether the link text
        /// was written. Returns false when logon or the store failed.
        /// </summary>
        private bool LinkContactToSYSPROInternal(string Fullname, string EmailAddress, System.Guid ContactId, string SYSPROCompany, string OutlookFolder)
        {
            //Initialize MAPI33 and Logon anonymously
            IMAPISession mapiSession = null;

            //Try Call Method and Return Result
            try
            {
                //Initialize MAPI33
                Error success = MAPI.Initialize(null);

                //Logon anonymously
                success = MAPI.LogonEx(IntPtr.Zero, null, null, MAPI.FLAGS.MAPI_NEW_SESSION | MAPI.FLAGS.MAPI_EXTENDED | MAPI.FLAGS.MAPI_USE_DEFAULT | MAPI.FLAGS.MAPI_NO_MAIL, out mapiSession);

                //Get MAPI Session and open root folder
                IMsgStore openedStore;
                // Opens the store only after a successful logon; otherwise the method returns
                // false.
                if (success == Error.Success && mapiSession.OpenMsgStore(IntPtr.Zero, Helpers.EntryIds.Stores.Private(mapiSession), Guid.Empty, MAPISession.FLAGS.MAPI_BEST_ACCESS, out openedStore) == Error.Success)
                {
                    using (IMsgStore msgstore = openedStore)
                    {
                        ENTRYID contactsfolderBinary = Helpers.EntryIds.Folders.Contacts(msgstore);

                        msgstore.OpenEntry(contactsfolderBinary, Guid.Empty, MsgStore.FLAGS.MAPI_BEST_ACCESS, out MAPI.TYPE _, out IUnknown unknown);
                        IMAPIFolder contactsFolder;
                        using (unknown)
                        {
                            contactsFolder = (IMAPIFolder)unknown;
                        }
                        // The full name, email, id and company pass through unchanged;
                        // LinkContactToSYSPROMapi builds the stored link text from them.
                        using (contactsFolder)
                        {
                            //Detect where to start looking
                            if (string.IsNullOrEmpty(OutlookFolder))
                            {
                                //Update contacts from main folder
                                return LinkContactInFolder(contactsFolder, Fullname, EmailAddress, ContactId, SYSPROCompany);
                            }
                            else
                            {
                                //Get Target Folder
                                ENTRYID targetfolderBinary = Helpers.EntryIds.Folders.Get(contactsFolder, '\n', OutlookFolder);

                                //Get handle to Target Folder
                                msgstore.OpenEntry(targetfolderBinary, Guid.Empty, MsgStore.FLAGS.MAPI_BEST_ACCESS, out MAPI.TYPE _, out unknown);
                                IMAPIFolder subfolder = null;
                                using (unknown)
                                {
                                    subfolder = (IMAPIFolder)unknown;
                                }
                                using (subfolder)
                                {
                                    //Check folder and update contact
                                    return LinkContactInFolder(subfolder, Fullname, EmailAddress, ContactId, SYSPROCompany);
                                }
                            }
                        }
                    }
                }

                //Return default result 
                return false;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                //Cleanup
                if (mapiSession != null)
                {
                    mapiSession.Logoff(IntPtr.Zero, MAPISession.FLAGS.NONE);
                    mapiSession.Dispose();
                    MAPI.Uninitialize();
                }
            }
        }
        /// <summary>
        /// One folder pass for UpdateContactsPrompt. Contacts that are neither linked nor named in
        /// the unlinked lookup are created in the folder straight away. Those that need a decision
        /// are collected and returned, and their count is added to Helper.ContactsRequiringPrompt.
        /// </summary>
        private List<Contact> UpdateContactsPromptInternal(List<Contact> NewContact, Dictionary<System.Guid, Contact> LinkedContactsLookup, Dictionary<string, List<Contact>> UnlinkedContactsLookup, string OutlookFolder)
        {            
            //Add Logging
            Helper.LogDetails.LogMessage("OutlookContacts.UpdateContactsPrompt - Method Started");

            //Initialize MAPI33 and Logon anonymously
            MAPI.Initialize(null);
            // Created before the logon, so it exists for the final count even when the store never
            // opens.
            List<Contact> PromptContacts = new List<Contact>();
            IMAPISession mapiSession = null;

            //Try Call Method and Return Result
            try
            {                
                MAPI.LogonEx(IntPtr.Zero, null, null, MAPI.FLAGS.MAPI_NEW_SESSION | MAPI.FLAGS.MAPI_EXTENDED | MAPI.FLAGS.MAPI_USE_DEFAULT | MAPI.FLAGS.MAPI_NO_MAIL, out mapiSession);

                IMsgStore openedStore;
                if (mapiSession.OpenMsgStore(IntPtr.Zero, Helpers.EntryIds.Stores.Private(mapiSession), Guid.Empty, MAPISession.FLAGS.MAPI_BEST_ACCESS, out openedStore) == Error.Success)
                {
                    using (IMsgStore msgstore = openedStore)
                    {
                        IMAPIFolder contactsFolder;
                        msgstore.OpenEntry(Helpers.EntryIds.Folders.Contacts(msgstore), Guid.Empty, MsgStore.FLAGS.MAPI_BEST_ACCESS, out MAPI.TYPE _, out IUnknown unknown);
                        using (unknown)
                        {
                            contactsFolder = (IMAPIFolder)unknown;
                        }
                        using (contactsFolder)
                        {
                            //Detect where to start looking
                            if (string.IsNullOrEmpty(OutlookFolder))
                            {
                                 // PromptContacts is filled by ref; only its count is used after
                                 // this call.
                                 UpdateContactsInFolder(contactsFolder, NewContact, LinkedContactsLookup, UnlinkedContactsLookup, ref PromptContacts);
                            }
                            else
                            {
                                //Get Target Folder
                                ENTRYID targetfolderBinary = Helpers.EntryIds.Folders.Get(contactsFolder, '\n', OutlookFolder);

                                //Get handle to Target Folder
                                msgstore.OpenEntry(targetfolderBinary, Guid.Empty, MsgStore.FLAGS.MAPI_BEST_ACCESS, out MAPI.TYPE _, out unknown);
                                IMAPIFolder subfolder = null;
                                using (unknown)
                                {
                                    subfolder = (IMAPIFolder)unknown;
                                }
                                using (subfolder)
                                {
                                     // Receives the filtered list from the caller when run for a
                                     // subfolder during a null-folder sync.
                                     UpdateContactsInFolder(subfolder, NewContact, LinkedContactsLookup, UnlinkedContactsLookup, ref PromptContacts);
                                }
                            }
                        }
                    }
                }

                //Log and return result 
                Helper.LogDetails.LogMessage("OutlookContacts.UpdateContactsPrompt - Method Complete");
                // The counter is incremented once per folder pass. A contact that needs a decision
                // in several folders is therefore counted once per folder. An exception skips the
                // increment.
                Helper.ContactsRequiringPrompt += PromptContacts.Count;
                return PromptContacts;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                //Cleanup
                if (mapiSession != null)
                {
                    mapiSession.Logoff(IntPtr.Zero, MAPISession.FLAGS.NONE);
                    mapiSession.Dispose();
                    MAPI.Uninitialize();
                }
            }
        }
        /// <summary>
        /// Single-folder read for GetContacts. Returns what GetContactsFromFolder maps, or the
        /// empty list created above when logon or the store failed.
        /// </summary>
        private List<Contact> GetContactsInternal(string CompanyId, string OutlookFolder)
        {
            //Create a new collection
            List<Contact> ReturnList = new List<Contact>();

            //Add Logging 
            Helper.LogDetails.LogMessage("OutlookContacts.GetContacts - Method Started");

            //Initialize MAPI33 and Logon anonymously
            IMAPISession mapiSession = null;

            //Try Call Method and Return Result
            try
            {
                //Initialize MAPI33
                Error success = MAPI.Initialize(null);

                //Logon anonymously
                success = MAPI.LogonEx(IntPtr.Zero, null, null, MAPI.FLAGS.MAPI_NEW_SESSION | MAPI.FLAGS.MAPI_EXTENDED | MAPI.FLAGS.MAPI_USE_DEFAULT | MAPI.FLAGS.MAPI_NO_MAIL, out mapiSession);

                //Get MAPI Session and open root folder
                IMsgStore openedStore;
                // The store is opened only when LogonEx returned Success; otherwise the empty list
                // is returned.
                if (success == Error.Success && mapiSession.OpenMsgStore(IntPtr.Zero, Helpers.EntryIds.Stores.Private(mapiSession), Guid.Empty, MAPISession.FLAGS.MAPI_BEST_ACCESS, out openedStore) == Error.Success)
                {
                    using (IMsgStore msgstore = openedStore)
                    {
                        ENTRYID contactsfolderBinary = Helpers.EntryIds.Folders.Contacts(msgstore);

                        msgstore.OpenEntry(contactsfolderBinary, Guid.Empty, MsgStore.FLAGS.MAPI_BEST_ACCESS, out MAPI.TYPE _, out IUnknown unknown);
                        IMAPIFolder contactsFolder;
                        using (unknown)
                        {
                            contactsFolder = (IMAPIFolder)unknown;
                        }
                        // ReturnList is replaced, not appended to, so each call returns the
                        // contacts of exactly one folder.
                        using (contactsFolder)
                        {
                            //Detect where to start looking
                            if (string.IsNullOrEmpty(OutlookFolder))
                            {
                                //Get contacts from main folder
                                ReturnList = GetContactsFromFolder(contactsFolder, CompanyId);
                            }
                            else
                            {
                                //Get Target Folder
                                ENTRYID targetfolderBinary = Helpers.EntryIds.Folders.Get(contactsFolder, '\n', OutlookFolder);

                                //Get handle to Target Folder
                                msgstore.OpenEntry(targetfolderBinary, Guid.Empty, MsgStore.FLAGS.MAPI_BEST_ACCESS, out MAPI.TYPE _, out unknown);
                                IMAPIFolder subfolder = null;
                                using (unknown)
                                {
                                    subfolder = (IMAPIFolder)unknown;
                                }
                                using (subfolder)
                                {
                                    ReturnList = GetContactsFromFolder(subfolder, CompanyId);
                                }
                            }
                        }
                    }
                }

                //Log and return result                            
                Helper.LogDetails.LogMessage("OutlookContacts.GetContacts - Method Complete");
                // Returned while the session is still open; finally logs off after the return
                // value is fixed.
                return ReturnList;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                //Cleanup
                if (mapiSession != null)
                {
                    mapiSession.Logoff(IntPtr.Zero, MAPISession.FLAGS.NONE);
                    mapiSession.Dispose();
                    MAPI.Uninitialize();
                }
            }
        }
        /// <summary>
        /// Single-folder search for GetContactExplicit. Returns the first contact found by
        /// GetExplicitContactFromFolder, or null.
        /// </summary>
        private Contact GetContactExplicitInternal(string ContactId, string FullName, string Email, string OutlookFolder)
        {
            //Add Logging 
            Helper.LogDetails.LogMessage("OutlookContacts.GetContacts Filtered - Method Started");

            //Initialize MAPI33 and Logon anonymously
            IMAPISession mapiSession = null;

            //Try Call Method and Return Result
            try
            {
                //Initialize MAPI33
                Error success = MAPI.Initialize(null);

                //Logon anonymously
                success = MAPI.LogonEx(IntPtr.Zero, null, null, MAPI.FLAGS.MAPI_NEW_SESSION | MAPI.FLAGS.MAPI_EXTENDED | MAPI.FLAGS.MAPI_USE_DEFAULT | MAPI.FLAGS.MAPI_NO_MAIL, out mapiSession);

                //Get MAPI Session and open root folder

                IMsgStore openedStore;
                // When logon or the store fails, the method returns null, the same value as "not
                // found".
                if (success == Error.Success && mapiSession.OpenMsgStore(IntPtr.Zero, Helpers.EntryIds.Stores.Private(mapiSession), Guid.Empty, MAPISession.FLAGS.MAPI_BEST_ACCESS, out openedStore) == Error.Success)
                {
                    using (IMsgStore msgstore = openedStore)
                    {
                        ENTRYID contactsfolderBinary = Helpers.EntryIds.Folders.Contacts(msgstore);

                        msgstore.OpenEntry(contactsfolderBinary, Guid.Empty, MsgStore.FLAGS.MAPI_BEST_ACCESS, out MAPI.TYPE _, out IUnknown unknown);
                        IMAPIFolder contactsFolder;
                        using (unknown)
                        {
                            contactsFolder = (IMAPIFolder)unknown;
                        }
                        // The folder lookup searches by id first and then by full name and email.
                        // The first Contact it produces is returned from inside these using
                        // blocks.
                        using (contactsFolder)
                        {
                            //Detect where to start looking
                            if (string.IsNullOrEmpty(OutlookFolder))
                            {
                                //Get contacts from main folder
                                return GetExplicitContactFromFolder(contactsFolder, ContactId, FullName, Email);
                            }
                            else
                            {
                                //Get Target Folder
                                ENTRYID targetfolderBinary = Helpers.EntryIds.Folders.Get(contactsFolder, '\n', OutlookFolder);

                                //Get handle to Target Folder
                                msgstore.OpenEntry(targetfolderBinary, Guid.Empty, MsgStore.FLAGS.MAPI_BEST_ACCESS, out MAPI.TYPE _, out unknown);
                                IMAPIFolder subfolder = null;
                                using (unknown)
                                {
                                    subfolder = (IMAPIFolder)unknown;
                                }
                                using (subfolder)
                                {
                                    return GetExplicitContactFromFolder(subfolder, ContactId, FullName, Email);
                                }
                            }
                        }
                    }
                }

                //Log and return result                            
                Helper.LogDetails.LogMessage("OutlookContacts.GetContacts Filtered - Method Complete");
                // Only the not-found path gets here, because the found paths return earlier; so
                // the completion message is logged only when nothing was found.
                return null;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                //Cleanup
                if (mapiSession != null)
                {
                    mapiSession.Logoff(IntPtr.Zero, MAPISession.FLAGS.NONE);
                    mapiSession.Dispose();
                    MAPI.Uninitialize();
                }
            }

        }

        //Supporting Outlook Functions
        private void ClearOutlookFolder(IMAPIFolder folder)
        {
            // Blanks the link fields on every row of the folder's contents table. No restriction
            // and no column set are applied, so the loop works on whatever default columns the
            // table returns. It picks out the entry-id cell by its tag rather than by its
            // position.
            try
            {
                IMAPITable contactTable;
                // When the contents table cannot be opened, the method returns without changing
                // anything.
                if (folder.GetContentsTable(MAPIContainer.FLAGS.NONE, out contactTable) == Error.Success)
                {
                    using (IMAPITable table = contactTable)
                    {
                        table.GetRowCount(out int rowCount);

                        // The batch size is the full row count, so the whole folder is read in a
                        // single call.
                        table.QueryRows(rowCount, 0, out Value[,] rows);

                        if (rows != null)
                        {
                            // foreach on a two-dimensional array visits every cell row by row.
                            // Only the cell tagged PR_ENTRYID in each row causes the message to be
                            // opened.
                            foreach (Value value in rows)
                            {
                                if (value.PropTag == Tags.PR_ENTRYID)
                                {
                                    // MAPI_MODIFY is requested because the message is saved again
                                    // below.
                                    folder.OpenEntry(ENTRYID.Create(value), Guid.Empty, MAPIContainer.FLAGS.MAPI_MODIFY, out MAPI.TYPE _, out IUnknown unknown);
                                    IMessage ContactMessage;
                                    using (unknown)
                                    {
                                        ContactMessage = (IMessage)unknown;
                                    }
                                    using (ContactMessage)
                                    {
                                        // Loads the message's fields into the wrapper so that Set
                                        // below writes them back unchanged except for the two link
                                        // fields.
                                        OutlookContact mapiContact = (OutlookContact)OutlookCommon.Get(ContactMessage);

                                        // Setting both to null removes the id and company link.
                                        // Afterwards GetContactsFromFolder treats the contact as
                                        // unlinked, so it is returned for any CompanyId.
                                        mapiContact.GeneralInfo.User3 = null;
                                        mapiContact.GeneralInfo.User4 = null;

                                        //Update the values
                                        mapiContact.Set(ContactMessage);

                                        //Commit the changes
                                        ContactMessage.SaveChanges(MAPIProp.FLAGS.KEEP_OPEN_READWRITE);
                                    }
                                }
                            }
                        }

                    }
                }
                    
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Decides for each contact in one folder. A linked contact (ContactId in
        /// LinkedContactsLookup) is overwritten only when SyncLinked is CMSToOverwriteOutlook. An
        /// unlinked contact whose FullName is in the unlinked lookup is linked by name and then
        /// overwritten by id. Any other unlinked contact is added. One contents table is shared by
        /// every lookup, and each restriction replaces the previous one.
        /// </summary>
        private void UpdateContactInFolderNoPrompt(IMAPIFolder folder, List<Contact> NewContact, Dictionary<System.Guid, Contact> LinkedContactsLookup, Dictionary<string, List<Contact>> UnlinkedContactsLookup, Contacts.SyncLinked SyncLinked, ref List<Contact> UnlinkedMultipleProblems)
        {
            try
            {
                IMAPITable contactsTable = null;
                // When the table or its columns cannot be set up, the whole list is skipped for
                // this folder without an error.
                if (folder.GetContentsTable(MAPIContainer.FLAGS.NONE, out contactsTable) == Error.Success)
                {
                    using (contactsTable)
                    {
                        //Set the columns to retrieve
                        Error success = contactsTable.SetColumns(new Tags[] { Tags.PR_ENTRYID, Tags.PR_DISPLAY_NAME }, MAPITable.FLAGS.NONE);

                        //Loop through contacts and add any requried
                        if (success == Error.Success)
                        {
                            // Column 0 is PR_ENTRYID, so rows[i, 0] is the entry id that
                            // LinkContactToSYSPROMapi and UpdateContactMapi open. They rely on
                            // this column order.
                            foreach (Contact NewFolderContact in NewContact)
                            {
                                // The linked check comes first, so a linked contact is not added
                                // again even if its name also appears in the unlinked lookup.
                                if (!LinkedContactsLookup.ContainsKey(NewFolderContact.ContactId))
                                {
                                    //Not a linked contact
                                    if (UnlinkedContactsLookup != null)
                                    {
                                        // With a null unlinked lookup, an unlinked contact is
                                        // neither linked nor added in this folder.
                                        if (UnlinkedContactsLookup.ContainsKey(NewFolderContact.FullName))
                                        {
                                            //I might be one I need to ask about
                                            if (UnlinkedContactsLookup[NewFolderContact.FullName].Count > 1)
                                            {
                                                //Try to find a contact first with matching email using an email lookup                                        
                                                bool FoundContact = LinkContactToSYSPROMapi(NewFolderContact.FullName, NewFolderContact.Workemail, NewFolderContact.ContactId, NewFolderContact.SYSPROCompany, contactsTable, folder);

                                                //Add the Contact to the collection, we will ask what to do in the Synch process at a later stage                                
                                                if (!FoundContact)
                                                {
                                                    // Email is tried first. When that fails,
                                                    // LinkContactToSYSPROMapi itself retries on the name
                                                    // alone, so false here means that no row had the
                                                    // display name, or that the first row's rebuilt full
                                                    // name differed. Example: two unlinked "Ann Lee"
                                                    // entries and no display-name match leads to this
                                                    // contact being returned for a decision.
                                                    UnlinkedMultipleProblems.Add(NewFolderContact);
                                                }
                                            }
                                            else
                                            {
                                                //Link the contacts
                                                LinkContactToSYSPROMapi(NewFolderContact.FullName, null, NewFolderContact.ContactId, NewFolderContact.SYSPROCompany, contactsTable, folder);
                                            }

                                            //Update remaining properties
                                            UpdateContactMapi(NewFolderContact, contactsTable, folder);
                                        }
                                        else
                                        {
                                            //If not then just add it
                                            AddContactMapi(NewFolderContact, folder);
                                        }
                                    }
                                }
                                else
                                {
                                    //Is a linked contact
                                    if (SyncLinked == Contacts.SyncLinked.CMSToOverwriteOutlook)
                                    {
                                        // For any other SyncLinked value, a linked contact is left
                                        // as it is in this folder.
                                        UpdateContactMapi(NewFolderContact, contactsTable, folder);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Sets up the shared table with PR_ENTRYID as column 0 and passes it to UpdateContactMapi.
        /// Returns false when the table or columns fail, or when no message carries the contact's
        /// id text.
        /// </summary>
        private bool UpdateContactInFolder(IMAPIFolder folder, Contact NewContact)
        {
            try
            {
                IMAPITable contactsTable = null;
                if (folder.GetContentsTable(MAPIContainer.FLAGS.NONE, out contactsTable) == Error.Success)
                {
                    using (contactsTable)
                    {
                        //Set the columns to retrieve
                        Error success = contactsTable.SetColumns(new Tags[] { Tags.PR_ENTRYID, Tags.PR_DISPLAY_NAME }, MAPITable.FLAGS.NONE);

                        //Update the contact
                        if (success == Error.Success)
                        {
                            // True when at least one message with the contact's id text was
                            // rewritten.
                            return UpdateContactMapi(NewContact, contactsTable, folder);
                        }
                    }
                }

                // Reached when the table or its columns could not be set up.
                return false;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Links one contact in one folder by display name. The table gets PR_ENTRYID as column 0
        /// because LinkContactToSYSPROMapi opens rows[0, 0]. Returns false when the table cannot be
        /// set up.
        /// </summary>
        private bool LinkContactInFolder(IMAPIFolder folder, string Fullname, string EmailAddress, System.Guid ContactId, string SYSPROCompany)
        {
            try
            {
                bool ResultFirstPass = false;

                IMAPITable contactsTable = null;
                if (folder.GetContentsTable(MAPIContainer.FLAGS.NONE, out contactsTable) == Error.Success)
                {
                    using (contactsTable)
                    {
                        //Set the columns to retrieve
                        Error success = contactsTable.SetColumns(new Tags[] { Tags.PR_ENTRYID, Tags.PR_DISPLAY_NAME }, MAPITable.FLAGS.NONE);

                        //Link the contact
                        if (success == Error.Success)
                        {
                            // The email is a preference here: LinkContactToSYSPROMapi falls back
                            // to the name alone, so a wrong email does not by itself stop the
                            // link.
                            if (LinkContactToSYSPROMapi(Fullname, EmailAddress, ContactId, SYSPROCompany, contactsTable, folder))
                            {
                                ResultFirstPass = true;
                            }
                        }
                    }
                }

                // Stays false unless the link text was saved on a message.
                return ResultFirstPass;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Sorts the incoming contacts for the prompt flow without touching linked messages.
        /// Unlinked contacts that neither lookup knows are added to the folder. Unlinked contacts
        /// whose name is in the unlinked lookup, and linked contacts not InSynch, go into
        /// PromptContacts. Both lookups are dereferenced with ContainsKey, so neither may be null.
        /// </summary>
        private void UpdateContactsInFolder(IMAPIFolder folder, List<Contact> NewContact, Dictionary<System.Guid, Contact> LinkedContactsLookup, Dictionary<string, List<Contact>> UnlinkedContactsLookup,ref List<Contact> PromptContacts)
        {
            try
            {
                foreach (Contact NewFolderContact in NewContact)
                {
                    // The linked check runs first, so a linked contact is not added here, whatever
                    // its name.
                    if (!LinkedContactsLookup.ContainsKey(NewFolderContact.ContactId))
                    {
                        //Not a linked contact
                        if (!UnlinkedContactsLookup.ContainsKey(NewFolderContact.FullName))
                        {
                            //And not in the Unlinked collection then just add it to Outlook
                            AddContactMapi(NewFolderContact, folder);
                        }
                        else
                        {
                            //But is in the Unlinkeded collection, then add it to the collection to ask the user what to do with 
                            PromptContacts.Add(NewFolderContact);
                        }
                    }
                    else
                    {
                        // Linked contacts already InSynch need no decision and are skipped.
                        if (NewFolderContact.LinkedStatus != ContactLinkedStatus.InSynch)
                        {
                            //Is a linked contact not in synch, then add it to the collection to ask the user what to do with 
                            PromptContacts.Add(NewFolderContact);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Adds each business contact to the folder. A contact already in the linked lookup is
        /// overwritten when the setting is CMSToOverwriteOutlook and added again as a separate contact when it is
        /// AddNew. Any other setting leaves it out.
        /// </summary>
        private void AddContactsToFolder(IMAPIFolder folder, List<Contact> NewContact, Dictionary<System.Guid, Contact> LinkedContactsLookup, Contacts.SyncLinked SyncLinked)
        {
            // SetColumns puts PR_ENTRYID in column 0 for the id lookup in UpdateContactMapi. When
            // either the table or the columns fail, no contact in the list is written.
            try
            {
                IMAPITable contactsTable = null;
                Error result = folder.GetContentsTable(MAPIContainer.FLAGS.NONE, out contactsTable);
                if (result == Error.Success)
                {
                    using (contactsTable)
                    {
                        //Check contacts Column
                        result = contactsTable.SetColumns(new Tags[] { Tags.PR_ENTRYID, Tags.PR_DISPLAY_NAME }, MAPITable.FLAGS.NONE);
                        if (result == Error.Success)
                        {
                            //Check contacts against linked contacts
                            foreach (Contact NewFolderContact in NewContact)
                            {
                                // Only ContactId is checked; names are not. An unlinked contact
                                // whose name already exists in the folder is therefore created as
                                // a second message.
                                if (!LinkedContactsLookup.ContainsKey(NewFolderContact.ContactId))
                                {
                                    //Not in linked contacts then add to Outlook folder
                                    AddContactMapi(NewFolderContact, folder);
                                }
                                else
                                {
                                    //Check setting for Linked Contacts                                
                                    if (SyncLinked == Contacts.SyncLinked.CMSToOverwriteOutlook)
                                    {
                                        //Contact exists in CMS linked to target Outlook folder and is to be updated                                
                                        UpdateContactMapi(NewFolderContact, contactsTable, folder);
                                    }
                                    else if(SyncLinked == Contacts.SyncLinked.AddNew)
                                    {
                                        //Contact exists in CMS linked to target Outlook folder and is to be added as a new contact
                                        AddContactMapi(NewFolderContact, folder);
                                    }
                                }
                            }

                        }
                        
                    }
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Reads the messages whose class is exactly IPM.Contact and maps those that have a display
        /// name and either no company link or one for CompanyId. PR_ENTRYID is the only column, so
        /// each message is reopened to read its full data through OutlookCommon, plus four raw
        /// properties fetched with GetProps.
        /// </summary>
        private List<Contact> GetContactsFromFolder(IMAPIFolder folder, string CompanyId)
        {
            try
            {
                //Create a new collection
                List<Contact> OutlookContacts = new List<Contact>();

                //Get handle to the contacts table
                IMAPITable contactTable;
                // When the contents table cannot be opened, an empty list is returned.
                if (folder.GetContentsTable(MAPIContainer.FLAGS.NONE, out contactTable) == Error.Success)
                {
                    using (IMAPITable table = contactTable)
                    {
                        //Set the columns to retrieve
                        Error success = table.SetColumns(new Tags[] { Tags.PR_ENTRYID }, MAPITable.FLAGS.NONE);

                        if (success == Error.Success)
                        {
                            //Get the number of rows in the Contacts table so we can Query them all
                            table.GetRowCount(out int rowCount);

                            //Filter table to Outlook Contacts only
                            Value messageClass = Value.Create(Tags.PR_MESSAGE_CLASS, "IPM.Contact");
                            // Exact match on the message class, so class names that only begin
                            // with IPM.Contact are excluded. The row count was read before
                            // Restrict, so QueryRows asks for at least as many rows as remain.
                            Compare filterRestrictionContacts = new Compare(Tags.PR_MESSAGE_CLASS, Compare.TYPES.EQ, messageClass);


                            //Apply restrictions
                            table.Restrict(filterRestrictionContacts, 0);


                            //Query the values
                            table.QueryRows(rowCount, 0, out Value[,] rows);

                            //Loop through each row
                            if (rows != null)
                            {
                                // Cells whose tag is not PR_ENTRYID are skipped instead of being
                                // opened.
                                foreach (Value row in rows)
                                {
                                    //If there were no issues with the column then...
                                    if (row.PropTag == Tags.PR_ENTRYID)
                                    {
                                        //Open the contact
                                        folder.OpenEntry(ENTRYID.Create(row), Guid.Empty, MAPIContainer.FLAGS.MAPI_BEST_ACCESS, out MAPI.TYPE _, out IUnknown unknown);
                                        IMessage contactMessage;
                                        using (unknown)
                                        {
                                            contactMessage = (IMessage)unknown;
                                        }
                                        using (contactMessage)
                                        {
                                            //Open contact with Outlook Common object
                                            OutlookContact mapiContact = null;
                                            // OutlookCommon.Get builds a wrapper from the message;
                                            // the null check below skips messages it could not
                                            // turn into one.
                                            mapiContact = (OutlookContact)OutlookCommon.Get(contactMessage);

                                            //Check that we managed to open the contact
                                            if (mapiContact != null)
                                            {
                                                MapiTypes.Value[] vals = null;
                                                // Only contacts with no company link, or linked to
                                                // this company, are returned. For example, CompanyId
                                                // 42 matches a User4 of "SYSPROCompany: 42". A
                                                // contact linked to another company is skipped.
                                                if (string.IsNullOrEmpty(mapiContact.GeneralInfo.User4) || mapiContact.GeneralInfo.User4 == "SYSPROCompany: " + CompanyId)
                                                {

                                                    ///Get additional properties not available via OutlookCommon Object that are needed
                                                    //PR_LAST_MODIFICATION_TIME - LastModified date
                                                    //PR_COUNTRY - WorkPhysicalAddressCountry
                                                    //PR_HOME_ADDRESS_COUNTRY - HomePhysicalAddressCountry
                                                    //PR_OTHER_ADDRESS_COUNTRY - WorkPostalAddressCountry
                                                    contactMessage.GetProps(new Tags[] { Tags.PR_LAST_MODIFICATION_TIME, Business_Address_Tag1, Tags.PR_HOME_ADDRESS_COUNTRY, Tags.PR_OTHER_ADDRESS_COUNTRY }, MAPIProp.FLAGS.NONE, out vals);
                                                    // The values follow the order requested: modified
                                                    // time, work country (Business_Address_Tag1), home
                                                    // country, postal country. CreateContactFromMAPI
                                                    // turns the text "NotFound" into an empty string for
                                                    // the three countries.
                                                    string ModifiedDate = vals[0].ToString();
                                                    string WorkCountry = vals[1].ToString();
                                                    string HomeCountry = vals[2].ToString();
                                                    string PostalCountry = vals[3].ToString();
                                                    
                                                    //Map back to a Contacts Object
                                                    if (!string.IsNullOrEmpty(mapiContact.GeneralInfo.DisplayName))
                                                    {
                                                        // Contacts with an empty DisplayName are skipped.
                                                        // User3 and User4 are passed as raw text, prefix
                                                        // included, and become ContactIdDescription and
                                                        // SYSPROCompanyDescription.
                                                        OutlookContacts.Add(CreateContactFromMAPI(mapiContact, mapiContact.GeneralInfo.User3, mapiContact.GeneralInfo.User4, ModifiedDate, WorkCountry, HomeCountry, PostalCountry));
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // Empty when the table or its columns failed, or when no message passed the class,
                // company and name checks.
                return OutlookContacts;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Uses two strategies. First it restricts on the id text "SYSPROContactId: " plus
        /// ContactId and maps the first entry-id cell. If no row matches, it clears the restriction
        /// and scans every message for one whose GetContactFullName result equals FullName and,
        /// when Email is non-empty, whose Email1 display name equals Email. Returns null when
        /// neither strategy finds a contact.
        /// </summary>
        private Contact GetExplicitContactFromFolder(IMAPIFolder folder, string ContactId, string FullName, string Email)
        {
            try
            {
                IMAPITable contactTable;
                if (folder.GetContentsTable(MAPIContainer.FLAGS.NONE, out contactTable) == Error.Success)
                {
                    using (IMAPITable table = contactTable)
                    {
                        //Declare Properties to retrieve
                        Value value = Value.Create(((Tags)(UserField3_Tag)), "SYSPROContactId: " + ContactId);
                        
                        //Find restriction on UserField3 for contact ContactId
                        Compare filterRestrictionContacts = new Compare((Tags)(UserField3_Tag), Compare.TYPES.EQ, value);

                        //Apply restrictions
                        table.Restrict(filterRestrictionContacts, 0);

                        //Get the number of rows in the Contacts table so we can Query them all
                        table.GetRowCount(out int rowCount);

                        //Check if there is already an Outlook contact created for the Target Contact Id to confirm how to link contacts        
                        if (rowCount > 0)
                        {
                            //Query the values
                            table.QueryRows(rowCount, 0, out Value[,] rows);

                            //Loop through each row
                            if (rows != null)
                            {
                                // No columns were set, so cells are picked out by tag; the first
                                // PR_ENTRYID cell returns, and any later duplicates of the id are
                                // not looked at.
                                foreach (Value row in rows)
                                {
                                    //If there were no issues with the column then...
                                    if (row.PropTag == Tags.PR_ENTRYID)
                                    {
                                        MAPI.TYPE ObjType;
                                        //Open the contact
                                        folder.OpenEntry(ENTRYID.Create(row), Guid.Empty, MAPIContainer.FLAGS.MAPI_BEST_ACCESS, out ObjType, out IUnknown unknown );
                                        IMessage contactMessage;
                                        using (unknown)
                                        {
                                            contactMessage = (IMessage)unknown;
                                        }
                                        //Perform all necessary logic on connected contact
                                        using (contactMessage)
                                        {
                                            //Open contact with Outlook Common object
                                            OutlookContact mapiContact = (OutlookContact)OutlookCommon.Get(contactMessage);

                                            MapiTypes.Value[] vals = null;
                                            // The same four extra properties as in
                                            // GetContactsFromFolder, fetched in the same order so
                                            // the indexes below line up.
                                            contactMessage.GetProps(new Tags[] { Tags.PR_LAST_MODIFICATION_TIME, Business_Address_Tag1, Tags.PR_HOME_ADDRESS_COUNTRY, Tags.PR_OTHER_ADDRESS_COUNTRY }, MAPIProp.FLAGS.NONE, out vals);
                                            string ModifiedDate = vals[0].ToString();
                                            string WorkCountry = vals[1].ToString();
                                            string HomeCountry = vals[2].ToString();
                                            string PostalCountry = vals[3].ToString();


                                            //Map back to a Contacts Object
                                            return CreateContactFromMAPI(mapiContact, mapiContact.GeneralInfo.User3, mapiContact.GeneralInfo.User4, ModifiedDate, WorkCountry, HomeCountry, PostalCountry);

                                        }
                                    }
                                }
                            }
                        }
                        else
                        {

                            //This contact does not exist in UserField3 because it had a space in the contactid, so to check full names find all contacts                      
                            table.Restrict(null, 0);

                            //Get the number of rows in the Contacts table so we can Query them all
                            table.GetRowCount(out rowCount);
                            // After Restrict(null) the count and rows cover the whole folder, with
                            // no message-class filter.
                            table.QueryRows(rowCount, 0, out Value[,] rows);
                            if (rows != null)
                            {
                                foreach (Value row in rows)
                                {
                                    // Each qualifying message is opened and its name rebuilt one
                                    // at a time. The scan stops at the first match, so its cost
                                    // grows with the folder's size.
                                    if (row.PropTag == Tags.PR_ENTRYID)
                                    {
                                        MAPI.TYPE ObjType;

                                        //Open the contact
                                        folder.OpenEntry(ENTRYID.Create(row), Guid.Empty, MAPIContainer.FLAGS.MAPI_BEST_ACCESS, out ObjType, out IUnknown unknown);
                                        IMessage contactMessage;
                                        using (unknown)
                                        {
                                            contactMessage = (IMessage)unknown;
                                        }
                                        //Perform all necessary logic on connected contact
                                        using (contactMessage)
                                        {
                                            //Open contact with Outlook Common object
                                            OutlookContact mapiContact = (OutlookContact)OutlookCommon.Get(contactMessage);
                                            // An exact, case-sensitive string comparison, so
                                            // FullName must be built the way GetContactFullName
                                            // builds it: parts joined with single spaces and ends
                                            // trimmed.
                                            string MapiFullName = GetContactFullName(mapiContact.GeneralInfo);

                                            //If the Full Name matches, the return the contact
                                            if (MapiFullName == FullName)
                                            {
                                                //Check email
                                                if (string.IsNullOrEmpty(Email) || mapiContact.ElectronicAddresses.Email1Address.DisplayName == Email)
                                                {
                                                    MapiTypes.Value[] vals = null;
                                                    contactMessage.GetProps(new Tags[] { Tags.PR_LAST_MODIFICATION_TIME, Business_Address_Tag1, Tags.PR_HOME_ADDRESS_COUNTRY, Tags.PR_OTHER_ADDRESS_COUNTRY }, MAPIProp.FLAGS.NONE, out vals);
                                                    string ModifiedDate = vals[0].ToString();
                                                    string WorkCountry = vals[1].ToString();
                                                    string HomeCountry = vals[2].ToString();
                                                    string PostalCountry = vals[3].ToString();


                                                    //Map back to a Contacts Object
                                                    return CreateContactFromMAPI(mapiContact, mapiContact.GeneralInfo.User3, mapiContact.GeneralInfo.User4, ModifiedDate, WorkCountry, HomeCountry, PostalCountry);

                                                }
                                            }

                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                    

                // Reached when the table could not be opened, when the restricted rows held no
                // entry-id cell, or when the full scan found no name and email match.
                return null;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Creates one message in the given folder and fills it from NewContact through
        /// UpdateOutlookContact and OutlookContact.Set. It then writes the three country properties
        /// directly, saves, and adds one to Helper.ContactsAddedToOutlook. Any failure is rethrown
        /// as a new exception that names the contact and keeps only the inner message.
        /// </summary>
        private void AddContactMapi(Contact NewContact, IMAPIFolder folder)
        {

            //Create a new Contact in the Contacts folder
            try
            {
                // Logs the full name before anything is created, so the log shows which contact
                // was being added when a failure follows.
                Helper.LogDetails.LogMessage(string.Format("OutlookContacts.AddContactMapi - Method Started, Contact FullName: \"{0}\"", NewContact.FullName));

                //Create a new Message object in the contacts folder
                folder.CreateMessage(Guid.Empty, MAPIFolder.FLAGS.NONE, out IMessage newContact);
                // The new message is disposed when this block ends, after SaveChanges.
                using (newContact)
                {
                    //Create a new contact from the menu item
                    OutlookContact mapiContact = new OutlookContact();

                    //Update the values
                    UpdateOutlookContact(NewContact, ref mapiContact);

                    //Commit the values
                    mapiContact.Set(newContact);
                    // The picture is written now: free its file and handles.
                    if (mapiContact.GeneralInfo.Picture != null)
                    {
                        mapiContact.GeneralInfo.Picture.Dispose();
                    }


                    ///Set additional properties not available via OutlookCommon Object that are needed
                    //PR_HOME_ADDRESS_COUNTRY - HomePhysicalAddressCountry
                    //PR_OTHER_ADDRESS_COUNTRY - WorkPostalAddressCountry
                    //PR_COUNTRY - WorkPhysicalAddressCountry
                    newContact.SetProps(new Value[] { Value.Create(Tags.PR_HOME_ADDRESS_COUNTRY, NewContact.HomePhysicalAddressCountry) }, out _);
                    // The country properties are set after Set and before SaveChanges, so one save
                    // commits both the wrapper's fields and these three raw properties.
                    newContact.SetProps(new Value[] { Value.Create(Tags.PR_OTHER_ADDRESS_COUNTRY, NewContact.WorkPostalAddressCountry) }, out _);
                    newContact.SetProps(new Value[] { Value.Create(Business_Address_Tag1, NewContact.WorkPhysicalAddressCountry) }, out _);

                    // KEEP_OPEN_READWRITE leaves the message usable after the save; the using
                    // block then releases it.
                    newContact.SaveChanges(MAPIProp.FLAGS.KEEP_OPEN_READWRITE);

                    // Incremented after SaveChanges has been called. An exception before that
                    // point skips the increment.
                    Helper.ContactsAddedToOutlook += 1 ;
                }

                Helper.LogDetails.LogMessage("OutlookContacts.AddContactMapi - Method Complete");

            }
            catch (Exception ex)
            {
                // The original exception object is not attached; only its message is copied into
                // the new one.
                throw new Exception(string.Format("Error adding Outlook contact with FullName \"{0}\": {1}", NewContact.FullName, ex.Message));
            }
        }
        /// <summary>
        /// Restricts the shared table to rows whose PR_DISPLAY_NAME equals FullName and checks only
        /// the first row. If its rebuilt full name matches, and EmailAddress is empty or equals
        /// Email1's display name, the prefixed id and company text is saved and true is returned.
        /// Otherwise, if an email was given, it calls itself once with an empty email, so the email
        /// only narrows the first attempt.
        /// </summary>
        private bool LinkContactToSYSPROMapi(string FullName, string EmailAddress, System.Guid ContactId, string SYSPROCompany, IMAPITable table, IMAPIFolder folder)
        {
            try
            {
                Helper.LogDetails.LogMessage(string.Format("OutlookContacts.LinkContactToSYSPROMapi - Method Started, Contact FullName: \"{0}\"", FullName));
                //Create a Restriction on the FullName column
                MapiTypes.Value value = MapiTypes.Value.Create(Tags.PR_DISPLAY_NAME, FullName);
                // The display-name restriction replaces any earlier restriction on the table, and
                // UpdateContactMapi later replaces it in turn with its own.
                Compare filterRestrictionFullName = new Compare(Tags.PR_DISPLAY_NAME, Compare.TYPES.EQ, value);

                //Apply Restriction to table
                table.Restrict(filterRestrictionFullName, 0);

                //Query the value
                table.QueryRows(1, 0, out Value[,] rows);

                //Get contacts to update if any (QueryRows yields null when no row matches)
                if (rows != null && rows.Length > 0)
                {
                    //Contact to update found
                    folder.OpenEntry(ENTRYID.Create(rows[0, 0]), Guid.Empty, MAPIContainer.FLAGS.MAPI_MODIFY, out MAPI.TYPE _, out IUnknown unknown);
                    // rows[0, 0] is the entry id because every caller sets PR_ENTRYID as the first
                    // column; QueryRows(1) means only that first row is ever looked at.
                    IMessage ContactMessage;
                    using (unknown)
                    {
                        ContactMessage = (IMessage)unknown;
                    }
                    using (ContactMessage)
                    {
                        //Found contact must be a Outlook Contact type even though we did a query
                        OutlookContact mapiContact = (OutlookContact)OutlookCommon.Get(ContactMessage);

                        //Check for full name match
                        if (GetContactFullName(mapiContact.GeneralInfo) == FullName)
                        {

                            //Check email address if passed
                            if (string.IsNullOrEmpty(EmailAddress) || mapiContact.ElectronicAddresses.Email1Address.DisplayName == EmailAddress)
                            {

                                //Update properties
                                mapiContact.GeneralInfo.User3 = "SYSPROContactId: " + ContactId.ToString();
                                // Example: ContactId g and company "EDU" produce User3
                                // "SYSPROContactId: g" and User4 "SYSPROCompany: EDU". This is the
                                // form that UpdateContactMapi and GetExplicitContactFromFolder
                                // search for, and that GetContactsFromFolder compares with
                                // CompanyId.
                                mapiContact.GeneralInfo.User4 = "SYSPROCompany: " + SYSPROCompany;

                                //Update the values
                                mapiContact.Set(ContactMessage);

                                //Commit the changes
                                ContactMessage.SaveChanges(MAPIProp.FLAGS.KEEP_OPEN_READWRITE);
                                Helper.LogDetails.LogMessage("OutlookContacts.LinkContactToSYSPROMapi - Link completed successfully");
                                // True only after SaveChanges; a name or email mismatch falls
                                // through to the retry below.
                                return true;
                            }
                            else
                            {
                                Helper.LogDetails.LogMessage(string.Format("OutlookContacts.LinkContactToSYSPROMapi - No matching Email \"{0}\" and FullName \"{1}\" found. Link Failed.", EmailAddress, FullName));
                            }

                        }
                    }
                }
                else
                {
                    Helper.LogDetails.LogMessage(string.Format("OutlookContacts.LinkContactToSYSPROMapi - No matching FullName \"{1}\" found. Link Failed.", EmailAddress, FullName));
                }

                Helper.LogDetails.LogMessage("OutlookContacts.LinkContactToSYSPROMapi - Method Complete");


                //Just in case we need to search without email
                if (!string.IsNullOrEmpty(EmailAddress))
                {
                    // The recursive call passes an empty string, so it can't recurse again.
                    // Example: a wrong email for an existing "Ann Lee" fails the first pass, and
                    // the second pass links the first "Ann Lee" row.
                    return LinkContactToSYSPROMapi(FullName, string.Empty, ContactId, SYSPROCompany, table, folder);
                }

                return false;
            }
            catch (Exception ex)
            {
                // The wrapped message names the contact, and callers such as
                // UpdateContactInFolderNoPrompt let it propagate to the public method.
                throw new Exception(string.Format("Error linking Outlook contact with FullName \"{0}\": {1}", FullName, ex.Message));
            }
            
        }
        /// <summary>
        /// Finds messages whose id property equals NewContact.ContactIdDescription and fetches at
        /// most 10 of them. It overwrites each one from NewContact plus the three country
        /// properties and adds one to Helper.OutlookContactsOverwrittenWithCMS for each message.
        /// Returns true when at least one match was found. Example: two messages sharing the id
        /// text are both rewritten, and the counter rises by 2.
        /// </summary>
        private bool UpdateContactMapi(Contact NewContact, IMAPITable table, IMAPIFolder folder)
        {
            try
            {
                Helper.LogDetails.LogMessage(string.Format("OutlookContacts.UpdateContactMapi - Method Started, Contact FullName: \"{0}\"", NewContact.FullName));

                //Create a Restriction on the UserField3 column
                MapiTypes.Value value = MapiTypes.Value.Create(((Tags)(UserField3_Tag)), NewContact.ContactIdDescription);
                // The whole stored text is compared, so ContactIdDescription must carry the same
                // "SYSPROContactId: " prefix that linking writes. CreateContactFromMAPI copies it
                // from User3 in exactly that form.
                Compare filterRestrictionUserField = new Compare(((Tags)(UserField3_Tag)), Compare.TYPES.EQ, value);

                //Apply Restriction to table
                table.Restrict(filterRestrictionUserField, 0);

                //Query the value
                table.QueryRows(10, 0, out Value[,] rows);

                //Get number of recodes updated (QueryRows yields null when no row matches)
                int iNoUpdated = rows == null ? 0 : rows.GetLength(0);

                //Get contacts to update if any
                for (int ii = 0; ii < iNoUpdated; ii++)
                {
                    //Contact to update found
                    folder.OpenEntry(ENTRYID.Create(rows[ii, 0]), Guid.Empty, MAPIContainer.FLAGS.MAPI_MODIFY, out MAPI.TYPE _, out IUnknown unknown );
                    // Opened with MAPI_MODIFY because every matching message is written back; the
                    // loop index takes the entry id from column 0 of each row.
                    IMessage ContactMessage;
                    using (unknown)
                    {
                        ContactMessage = (IMessage)unknown;
                    }
                    using (ContactMessage)
                    {
                        //Found contact must be a Outlook Contact type even though we did a query
                        OutlookContact mapiContact = (OutlookContact)OutlookCommon.Get(ContactMessage);

                        //Update any additional columns
                        UpdateOutlookContact(NewContact, ref mapiContact);

                        //Commit the changes
                        mapiContact.Set(ContactMessage);
                        // The picture is written now: free its file and handles.
                        if (mapiContact.GeneralInfo.Picture != null)
                        {
                            mapiContact.GeneralInfo.Picture.Dispose();
                        }

                        ///Set additional properties not available via OutlookCommon Object that are needed
                        //PR_HOME_ADDRESS_COUNTRY - HomePhysicalAddressCountry
                        //PR_OTHER_ADDRESS_COUNTRY - WorkPostalAddressCountry
                        //PR_COUNTRY - WorkPhysicalAddressCountry
                        ContactMessage.SetProps(new Value[] { Value.Create(Tags.PR_HOME_ADDRESS_COUNTRY, NewContact.HomePhysicalAddressCountry) }, out _);
                        // As in AddContactMapi, the country properties are set after Set so that a
                        // single SaveChanges commits everything.
                        ContactMessage.SetProps(new Value[] { Value.Create(Tags.PR_OTHER_ADDRESS_COUNTRY, NewContact.WorkPostalAddressCountry) }, out _);
                        ContactMessage.SetProps(new Value[] { Value.Create(Business_Address_Tag1, NewContact.WorkPhysicalAddressCountry) }, out _);

                        ContactMessage.SaveChanges(MAPIProp.FLAGS.KEEP_OPEN_READWRITE);
                        // One increment per rewritten message, not per contact, so duplicates of
                        // the same id add more than one.
                        Helper.OutlookContactsOverwrittenWithCMS += 1;
                        Helper.LogDetails.LogMessage("OutlookContacts.UpdateContactMapi - Contact found and updated successfully");

                    }
                }

                Helper.LogDetails.LogMessage("OutlookContacts.UpdateContactMapi - Method Complete");

                //Return result
                return iNoUpdated > 0;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Error updating Outlook contact with FullName \"{0}\": {1}", NewContact.FullName, ex.Message));
            }
            
        }
        /// <summary>
        /// Turns any value into text. Null, an empty string and a lone CRLF all become "", and
        /// anything else becomes its ToString() result. Example: Notes holding "\r\n" maps to "",
        /// and a phone number object maps to its string form.
        /// </summary>
        private string GetStringMAPIValue(object InputValue)
        {
            try
            {
                if (InputValue != null)
                {
                    // ToString() is called up to three times here, so the value's string form is
                    // worked out again on each call.
                    if (InputValue.ToString() == "\r\n" || string.IsNullOrEmpty(InputValue.ToString()))
                    {
                        return "";
                    }
                    else
                    {
                        return InputValue.ToString();
                    }

                    
                }

                return "";
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Builds a Contact with Guid.Empty as its id and the status OutlookOnly. The link is
        /// carried only as raw User3 and User4 text in ContactIdDescription and
        /// SYSPROCompanyDescription. The country strings come from the separate GetProps call, not
        /// from the OutlookContact wrapper.
        /// </summary>
        private Contact CreateContactFromMAPI(OutlookContact MAPIContact, string ContactId, string CompanyId, string ModifiedDateStr, string WorkCountry, string HomeCountry, string PostalCountry)
        {
            try
            {
                //MAPI Values
                if (WorkCountry == "NotFound")
                {
                    WorkCountry = "";
                }
                if (HomeCountry == "NotFound")
                {
                    HomeCountry = "";
                }
                if (PostalCountry == "NotFound")
                {
                    PostalCountry = "";
                }

                //Create a contact object
                string FullName = GetContactFullName(MAPIContact.GeneralInfo);


                // The id is left as Guid.Empty here; the stored link text is kept separately in
                // ContactIdDescription.
                Contact NewContact = new Contact(Guid.Empty.ToString(), FullName, ContactLinkedStatus.OutlookOnly);
                NewContact.ContactIdDescription = ContactId;
                // With no company text, SYSPROCompany is set to null. Otherwise only the
                // description is assigned.
                if (string.IsNullOrEmpty(CompanyId))
                {
                    NewContact.SYSPROCompany = null;
                }
                else
                {
                    NewContact.SYSPROCompanyDescription = CompanyId;
                }

                //Map values to object
                NewContact.AssistantName = GetStringMAPIValue(MAPIContact.Job.AssistantName);
                NewContact.Comment = GetStringMAPIValue(MAPIContact.Notes);
                NewContact.PartnerName = GetStringMAPIValue(MAPIContact.GeneralInfo.SpouseName);
                NewContact.ContactImagePath = "";
                if (MAPIContact.GeneralInfo.Birthday != DateTime.MinValue)
                {
                    // Converted to local time before formatting. The yyyy-MM-dd text is a form
                    // that UpdateOutlookContact's exact-parse fallback accepts when the date is
                    // written back. DateTime.MinValue means no birthday and gives an empty string.
                    NewContact.DateOfBirth = MAPIContact.GeneralInfo.Birthday.ToLocalTime().ToString("yyyy-MM-dd");
                }
                else
                {
                    NewContact.DateOfBirth = "";
                }

                NewContact.Department = GetStringMAPIValue(MAPIContact.Job.Department);
                NewContact.FirstName = GetStringMAPIValue(MAPIContact.GeneralInfo.FirstName);
                NewContact.LastName = GetStringMAPIValue(MAPIContact.GeneralInfo.LastName);
                NewContact.FullName = FullName;
                // Takes the first letter of the gender enum's name. Female gives "F" and Male
                // gives "M", which UpdateOutlookContact maps back. Unspecified gives "U", which
                // maps back to Unspecified through its else branch.
                NewContact.Gender = GetStringMAPIValue(MAPIContact.GeneralInfo.Gender.ToString()[0].ToString());
                NewContact.GovernmentId = GetStringMAPIValue(MAPIContact.GeneralInfo.GovernmentId);
                NewContact.JobTitle = GetStringMAPIValue(MAPIContact.Job.JobTitle);

                NewContact.ManagerName = GetStringMAPIValue(MAPIContact.Job.ManagerName);
                NewContact.MiddleName = GetStringMAPIValue(MAPIContact.GeneralInfo.MiddleName);
                NewContact.Office = GetStringMAPIValue(MAPIContact.Job.OfficeLocation);
                NewContact.PreferredLanguage = GetStringMAPIValue(MAPIContact.GeneralInfo.Language);
                NewContact.PreferredName = GetStringMAPIValue(MAPIContact.GeneralInfo.Nickname);

                //Addressing
                NewContact.WorkPhysicalAddressCountry = WorkCountry;
                //Addressing
                if (MAPIContact.Addresses.BusinessAddress != null)
                {
                    // The work physical country was set above from the separate property, whether
                    // or not a BusinessAddress exists. The building field is read from
                    // PostOfficeBox.
                    NewContact.WorkPhysicalAddressBuilding = GetStringMAPIValue(MAPIContact.Addresses.BusinessAddress.PostOfficeBox);
                    NewContact.WorkPhysicalAddressCity = GetStringMAPIValue(MAPIContact.Addresses.BusinessAddress.City);
                    NewContact.WorkPhysicalAddressState = GetStringMAPIValue(MAPIContact.Addresses.BusinessAddress.State);
                    NewContact.WorkPhysicalAddressStreet = GetStringMAPIValue(MAPIContact.Addresses.BusinessAddress.Street);
                    NewContact.WorkPhysicalAddressZip = GetStringMAPIValue(MAPIContact.Addresses.BusinessAddress.PostalCode);

                }
                else
                {
                    NewContact.WorkPhysicalAddressStreet = "";
                    NewContact.WorkPhysicalAddressState = "";
                    NewContact.WorkPhysicalAddressZip = "";
                }

                if (MAPIContact.Addresses.OtherAddress != null)
                {
                    NewContact.WorkPostalAddressBuilding = GetStringMAPIValue(MAPIContact.Addresses.OtherAddress.PostOfficeBox);
                    NewContact.WorkPostalAddressCity = GetStringMAPIValue(MAPIContact.Addresses.OtherAddress.City);
                    // The postal country is kept only when an OtherAddress exists; otherwise the
                    // else branch blanks it together with the other postal fields.
                    NewContact.WorkPostalAddressCountry = PostalCountry;
                    NewContact.WorkPostalAddressState = GetStringMAPIValue(MAPIContact.Addresses.OtherAddress.State);
                    NewContact.WorkPostalAddressZip = GetStringMAPIValue(MAPIContact.Addresses.OtherAddress.PostalCode);
                }
                else
                {
                    NewContact.WorkPostalAddressBuilding = "";
                    NewContact.WorkPostalAddressCity = "";
                    NewContact.WorkPostalAddressCountry = "";
                    NewContact.WorkPostalAddressState = "";
                    NewContact.WorkPostalAddressZip = "";
                }

                if (MAPIContact.Addresses.HomeAddress != null)
                {
                    NewContact.HomePhysicalAddressBuilding = GetStringMAPIValue(MAPIContact.Addresses.HomeAddress.PostOfficeBox);
                    NewContact.HomePhysicalAddressCity = GetStringMAPIValue(MAPIContact.Addresses.HomeAddress.City);
                    // The home country likewise comes from GetProps, but is used only when a
                    // HomeAddress exists.
                    NewContact.HomePhysicalAddressCountry = HomeCountry;
                    NewContact.HomePhysicalAddressState = GetStringMAPIValue(MAPIContact.Addresses.HomeAddress.State);
                    NewContact.HomePhysicalAddressStreet = GetStringMAPIValue(MAPIContact.Addresses.HomeAddress.Street);
                    NewContact.HomePhysicalAddressZip = GetStringMAPIValue(MAPIContact.Addresses.HomeAddress.PostalCode);
                }
                else
                {
                    NewContact.HomePhysicalAddressCity = "";
                    NewContact.HomePhysicalAddressCountry = "";
                    NewContact.HomePhysicalAddressState = "";
                    NewContact.HomePhysicalAddressStreet = "";
                    NewContact.HomePhysicalAddressZip = "";
                }

                //Telephone Numbers
                NewContact.Workphonenumber = ConvertTelephoneNumber(GetStringMAPIValue(ConvertTelephoneNumberOutlook(MAPIContact.Phones.BusinessPhoneNumber)));
                // Each number goes through three steps. ConvertTelephoneNumberOutlook re-parses
                // the stored number and strips codes from LocalNumber. GetStringMAPIValue turns
                // the phone object, or null, into text. ConvertTelephoneNumber then removes the (
                // " and " ) wrappers and trims.
                NewContact.Workfaxnumber = ConvertTelephoneNumber(GetStringMAPIValue(ConvertTelephoneNumberOutlook(MAPIContact.Phones.BusinessFaxNumber)));
                NewContact.Mobilecell = ConvertTelephoneNumber(GetStringMAPIValue(ConvertTelephoneNumberOutlook(MAPIContact.Phones.MobilePhoneNumber)));
                NewContact.Assistantsphonenumber = ConvertTelephoneNumber(GetStringMAPIValue(ConvertTelephoneNumberOutlook(MAPIContact.Phones.AssistantPhoneNumber)));
                // OtherPhoneNumber supplies Partnersphonenumber, the reverse of the mapping in
                // UpdateOutlookContact.
                NewContact.Partnersphonenumber = ConvertTelephoneNumber(GetStringMAPIValue(ConvertTelephoneNumberOutlook(MAPIContact.Phones.OtherPhoneNumber)));
                NewContact.Homephonenumber = ConvertTelephoneNumber(GetStringMAPIValue(ConvertTelephoneNumberOutlook(MAPIContact.Phones.HomePhoneNumber)));
                // Email1's display name serves as the work email; the email matching in
                // LinkContactToSYSPROMapi and GetExplicitContactFromFolder compares the same
                // field.
                NewContact.Workemail = GetStringMAPIValue(MAPIContact.ElectronicAddresses.Email1Address.DisplayName);
                NewContact.Website = GetStringMAPIValue(MAPIContact.ElectronicAddresses.BusinessHomePage);
                //Organizations
                List<String> Organizations = new List<string>();
                // The company list takes precedence. Job.Company is used only when the list is
                // null or empty.
                if (MAPIContact.Companies != null && MAPIContact.Companies.Length > 0)
                {
                    // Every entry is copied in order, so the first company stays first, matching
                    // the Job.Company that UpdateOutlookContact sets from Organizations[0].
                    foreach (string organization in MAPIContact.Companies)
                    {
                        Organizations.Add(organization);
                    }
                }
                else if (MAPIContact.Job.Company != null)
                {
                    Organizations.Add(MAPIContact.Job.Company);
                }
                NewContact.Organizations = Organizations;

                NewContact.Suffix = GetStringMAPIValue(MAPIContact.GeneralInfo.NameSuffix);
                NewContact.Title = GetStringMAPIValue(MAPIContact.GeneralInfo.Title);

                //Check if the modification time has any value to be converted
                if (!string.IsNullOrEmpty(ModifiedDateStr))
                {
                    //Came from a MAPI call, so convert to string representation of time in MAPIContact quickly
                    if (DateTime.TryParse(ModifiedDateStr, out DateTime ModifiedDate))
                    {
                        // A string that cannot be parsed gives an empty DateModified instead of an
                        // exception.
                        ModifiedDate = ModifiedDate.ToLocalTime();
                        // Short date in the current culture, then the time of day as hh:mm:ss,
                        // with fractional seconds when present. Example: 14:05:09 local on a day
                        // prints that day's short date followed by "14:05:09".
                        NewContact.DateModified = ModifiedDate.Date.ToShortDateString() + " " + ModifiedDate.TimeOfDay.ToString();
                    }
                    else
                    {
                        NewContact.DateModified = "";
                    }
                }
                else
                {
                    NewContact.DateModified = "";
                }

                //Return the collected result
                return NewContact;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Copies the mapped Contact fields onto an OutlookContact, changing it in place.
        /// AddContactMapi passes a fresh wrapper and UpdateContactMapi passes one read from the
        /// message. Most fields are assigned whatever the Contact holds, empty or null included.
        /// Picture, Birthday and OtherAddress are changed only under the conditions below.
        /// </summary>
        private void UpdateOutlookContact(Contact NewContact, ref OutlookContact contactsCommon)
        {
            try
            {
                //Picture
                if (!string.IsNullOrEmpty(NewContact.ContactImagePath) && File.Exists(NewContact.ContactImagePath))
                {
                    // Image.FromFile keeps the file open until the image is disposed; the callers
                    // dispose Picture after Set for that reason. Without a readable path, the
                    // picture on the wrapper is left as it was.
                    contactsCommon.GeneralInfo.Picture = Image.FromFile(NewContact.ContactImagePath);
                }
                //Personal
                contactsCommon.GeneralInfo.FirstName = NewContact.FirstName;
                contactsCommon.GeneralInfo.MiddleName = NewContact.MiddleName;
                contactsCommon.GeneralInfo.LastName = NewContact.LastName;
                // File-as is built as "Last, First Middle"; see GetContactFileAs.
                contactsCommon.FileAs = GetContactFileAs(NewContact);
                contactsCommon.GeneralInfo.Title = NewContact.Title;
                contactsCommon.GeneralInfo.NameSuffix = NewContact.Suffix;
                if (!string.IsNullOrEmpty(NewContact.DateOfBirth))
                {
                    //Use French date format
                    DateTime Birthday = DateTime.MinValue;
                    // Parsing with the fr-FR culture comes first, so day-first text such as
                    // 04/05/1980 is read as 4 May. If that fails, the exact yyyy-MM-dd form is
                    // tried. If both fail, Birthday stays DateTime.MinValue, which
                    // CreateContactFromMAPI reads back as no birthday.
                    if (!DateTime.TryParse(NewContact.DateOfBirth, new CultureInfo("fr-FR"), DateTimeStyles.None, out Birthday))
                    {
                        DateTime.TryParseExact(NewContact.DateOfBirth,"yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out Birthday);
                    }

                    contactsCommon.GeneralInfo.Birthday = Birthday;
                }

                //Gender
                if (NewContact.Gender == "F")
                {
                    // Only exact, upper-case "F" and "M" are recognised; any other value,
                    // including lower case or null, becomes Unspecified.
                    contactsCommon.GeneralInfo.Gender = WellKnownValues.PR_GENDER.Female;
                }
                else if (NewContact.Gender == "M")
                {
                    contactsCommon.GeneralInfo.Gender = WellKnownValues.PR_GENDER.Male;
                }
                else
                {
                    contactsCommon.GeneralInfo.Gender = WellKnownValues.PR_GENDER.Unspecified;
                }

                contactsCommon.GeneralInfo.GovernmentId = NewContact.GovernmentId;
                contactsCommon.GeneralInfo.Language = NewContact.PreferredLanguage;
                contactsCommon.GeneralInfo.Nickname = NewContact.PreferredName;
                contactsCommon.GeneralInfo.SpouseName = NewContact.PartnerName;

                //Job
                contactsCommon.Job.AssistantName = NewContact.AssistantName;
                contactsCommon.Job.ManagerName = NewContact.ManagerName;
                contactsCommon.Job.JobTitle = NewContact.JobTitle;
                contactsCommon.Job.Department = NewContact.Department;
                contactsCommon.Job.OfficeLocation = NewContact.Office;

                //Comments
                contactsCommon.GeneralInfo.User3 = NewContact.ContactIdDescription;
                // The link text is written back exactly as held. An overwrite therefore keeps the
                // id and company text in ContactIdDescription and SYSPROCompanyDescription, or
                // replaces it with null if they are null.
                contactsCommon.GeneralInfo.User4 = NewContact.SYSPROCompanyDescription;
                contactsCommon.Notes = NewContact.Comment;
                // Companies receives the whole list and Job.Company its first entry, and
                // CreateContactFromMAPI reads the list before the job company. Organizations is
                // dereferenced here, so it must not be null.
                contactsCommon.Companies = NewContact.Organizations.ToArray();
                if (NewContact.Organizations.Count > 0)
                {
                    contactsCommon.Job.Company = NewContact.Organizations[0];
                }

                //Addressing
                contactsCommon.Addresses.BusinessAddress.PostOfficeBox = NewContact.WorkPhysicalAddressBuilding;
                // Building maps to PostOfficeBox, the reverse of CreateContactFromMAPI; the work
                // country is not part of this wrapper and is written by the callers with SetProps.
                contactsCommon.Addresses.BusinessAddress.City = NewContact.WorkPhysicalAddressCity;                
                contactsCommon.Addresses.BusinessAddress.State = NewContact.WorkPhysicalAddressState;
                contactsCommon.Addresses.BusinessAddress.Street = NewContact.WorkPhysicalAddressStreet;
                contactsCommon.Addresses.BusinessAddress.PostalCode = NewContact.WorkPhysicalAddressZip;
                // OtherAddress holds the work postal address and is filled only when the wrapper
                // already has one.
                if (contactsCommon.Addresses.OtherAddress != null)
                {
                    contactsCommon.Addresses.OtherAddress.PostOfficeBox = NewContact.WorkPostalAddressBuilding;
                    contactsCommon.Addresses.OtherAddress.City = NewContact.WorkPostalAddressCity;
                    contactsCommon.Addresses.OtherAddress.State = NewContact.WorkPostalAddressState;
                    contactsCommon.Addresses.OtherAddress.PostalCode = NewContact.WorkPostalAddressZip;
                }


                // Home address fields are assigned from the Contact; the home country, like the
                // others, is written separately by the callers.
                contactsCommon.Addresses.HomeAddress.PostOfficeBox = NewContact.HomePhysicalAddressBuilding;
                contactsCommon.Addresses.HomeAddress.City = NewContact.HomePhysicalAddressCity;                
                contactsCommon.Addresses.HomeAddress.State = NewContact.HomePhysicalAddressState;
                contactsCommon.Addresses.HomeAddress.Street = NewContact.HomePhysicalAddressStreet;
                contactsCommon.Addresses.HomeAddress.PostalCode = NewContact.HomePhysicalAddressZip;

                //Telephone Numbers
                ConvertTelephoneNumberOutlook(contactsCommon.Phones.BusinessPhoneNumber, NewContact.Workphonenumber);
                // Each call clears the existing number before parsing the new text, so an empty
                // Contact value leaves that number cleared.
                ConvertTelephoneNumberOutlook(contactsCommon.Phones.BusinessFaxNumber, NewContact.Workfaxnumber);
                ConvertTelephoneNumberOutlook(contactsCommon.Phones.MobilePhoneNumber, NewContact.Mobilecell);
                ConvertTelephoneNumberOutlook(contactsCommon.Phones.AssistantPhoneNumber, NewContact.Assistantsphonenumber);
                ConvertTelephoneNumberOutlook(contactsCommon.Phones.OtherPhoneNumber, NewContact.Partnersphonenumber);
                ConvertTelephoneNumberOutlook(contactsCommon.Phones.HomePhoneNumber, NewContact.Homephonenumber);
                // Email1's display name carries the work email, the same field that the email
                // matching reads.
                contactsCommon.ElectronicAddresses.Email1Address.DisplayName = NewContact.Workemail;
                contactsCommon.ElectronicAddresses.BusinessHomePage = NewContact.Website;

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        //Formatting Functions
        private string GetContactFullName(OutlookContact.ContactGeneral GeneralInfo)
        {
            // Joins Title, First, Middle, Last and Suffix with single spaces and trims both ends.
            // An empty middle name is left out, and so is an empty last or first name when the
            // middle name is present. Example: Title "", First "Ann", Middle "", Last "Lee",
            // Suffix "Jr" gives "Ann Lee Jr".
            try
            {
                //Returns the contacts Full Name
                string FullName = string.Empty;

                if(string.IsNullOrEmpty(GeneralInfo.MiddleName))
                {
                    // The first test is an empty middle name, so whenever the middle name is empty
                    // this branch is taken, whatever the first and last names hold.
                    FullName = GeneralInfo.Title + " " + GeneralInfo.FirstName + " " + GeneralInfo.LastName + " " + GeneralInfo.NameSuffix;
                }
                else if(string.IsNullOrEmpty(GeneralInfo.LastName))
                {
                    FullName = GeneralInfo.Title + " " + GeneralInfo.FirstName + " " + GeneralInfo.MiddleName + " " + GeneralInfo.NameSuffix;
                }
                else if (string.IsNullOrEmpty(GeneralInfo.FirstName))
                {
                    FullName = GeneralInfo.Title + " " + GeneralInfo.MiddleName + " " + GeneralInfo.LastName + " " + GeneralInfo.NameSuffix;
                }
                else
                {
                    FullName = GeneralInfo.Title + " " + GeneralInfo.FirstName + " " + GeneralInfo.MiddleName + " " + GeneralInfo.LastName + " " + GeneralInfo.NameSuffix;
                }

                // Trim removes the spaces left by an empty title or suffix at the ends; spaces
                // between parts are kept.
                FullName = FullName.Trim();
              
                return FullName;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Builds the file-as text "Last, First Middle" and trims stray commas and spaces from the
        /// ends.
        /// </summary>
        private string GetContactFileAs(Contact NewContact)
        {
            try
            {
                // Example: Last "Lee", First "Ann", Middle "" gives "Lee, Ann ", which becomes
                // "Lee, Ann". With an empty last name, ", Ann " becomes "Ann", because the comma
                // is trimmed before the spaces.
                string FileAs = string.Format("{0}, {1} {2}", NewContact.LastName, NewContact.FirstName, NewContact.MiddleName);
                // Trim(',') removes commas only at the very ends, so it runs before the whitespace
                // Trim.
                FileAs = FileAs.Trim(new char[] { ',' }).Trim();

                return FileAs;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Removes each occurrence of the two-character pieces ( " and " ) and trims. Null or empty
        /// gives an empty string. Example: ("011") 555 becomes 011 555.
        /// </summary>
        private string ConvertTelephoneNumber(string TelephoneNumber)
        {
            try
            {
                //Returns a stripped telephone number as the base CMS compnay saves number with extra chars

                if (string.IsNullOrEmpty(TelephoneNumber))
                {
                    return string.Empty;
                }

                // Replace works on exact substrings, so a lone parenthesis or quote is left in
                // place.
                return TelephoneNumber.Replace("(\"", "").Replace("\")", "").Trim();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Clears the phone object, parses NumberIn into it with FromString, and then strips from
        /// LocalNumber any leading country code, a leading "(city)" group and a leading extension,
        /// trimming leading spaces after each step. It returns the same object it changed. Example:
        /// if parsing leaves CountryCode "1", CityCode "212" and LocalNumber "1 (212) 555 0100",
        /// the result is "555 0100".
        /// </summary>
        private OutlookContact.ContactPhoneNumbers.ContactPhoneNumber ConvertTelephoneNumberOutlook(OutlookContact.ContactPhoneNumbers.ContactPhoneNumber NumberToSet, string NumberIn)
        {
            try
            {
                //Returns a phone number instance broken into the Cuntry, City and Extension requested
                NumberToSet.Clear();

                //Return the empty value passed if there is no phone number data to convert
                if (string.IsNullOrEmpty(NumberIn))
                {
                    return NumberToSet;
                }

                //Set the phone number AND be carful because sometimes it has spaces at the end
                NumberToSet.FromString(NumberIn);

                //Strip out country code if available (has to be first as it is always supplied in prefix otherwise local number is always wrong)
                if (!string.IsNullOrEmpty(NumberToSet.CountryCode))
                {
                    // The country code is removed only when it sits at the very start; the trim
                    // below runs either way.
                    if (NumberToSet.LocalNumber.StartsWith(NumberToSet.CountryCode))
                    {
                        NumberToSet.LocalNumber = NumberToSet.LocalNumber.Substring(NumberToSet.CountryCode.Length);
                    }
                    NumberToSet.LocalNumber = NumberToSet.LocalNumber.TrimStart();
                }

                //Strip out region/city code if available
                if (!string.IsNullOrEmpty(NumberToSet.CityCode))
                {
                    // The city code is matched only inside parentheses, so a local part starting
                    // with the bare city digits is left unchanged.
                    if (NumberToSet.LocalNumber.StartsWith("(" + NumberToSet.CityCode + ")"))
                    {
                        // Length + 2 skips the two parentheses around the code. Example: "(212)
                        // 555 0100" becomes " 555 0100" before the trim.
                        NumberToSet.LocalNumber = NumberToSet.LocalNumber.Substring(NumberToSet.CityCode.Length + 2);
                    }
                    NumberToSet.LocalNumber = NumberToSet.LocalNumber.TrimStart();
                }

                //Strip out extension if available
                if (!string.IsNullOrEmpty(NumberToSet.Extension))
                {
                    // The extension is checked after the country and city steps, against what is
                    // left at the start of the local part.
                    if (NumberToSet.LocalNumber.StartsWith(NumberToSet.Extension))
                    {
                        NumberToSet.LocalNumber = NumberToSet.LocalNumber.Substring(NumberToSet.Extension.Length);
                    }
                    NumberToSet.LocalNumber = NumberToSet.LocalNumber.TrimStart();
                }

                // The same instance is returned, so a caller holding NumberToSet already sees the
                // changes.
                return NumberToSet;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Re-parses a stored Outlook number from its whole text, country and city codes included.
        /// That string is read before the call clears the object. A null input returns null, which
        /// GetStringMAPIValue turns into empty.
        /// </summary>
        private OutlookContact.ContactPhoneNumbers.ContactPhoneNumber ConvertTelephoneNumberOutlook(OutlookContact.ContactPhoneNumbers.ContactPhoneNumber NumberToSet)
        {
            try
            {
                //Get the Current Value set in Outlook Number
                if (NumberToSet != null)
                {
                    //Call converter and return
                    return ConvertTelephoneNumberOutlook(NumberToSet, NumberToSet.ToString());
                }

                return null;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
