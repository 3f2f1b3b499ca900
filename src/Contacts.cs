/*
 * Links Outlook contacts with SYSPRO contacts for a host that passes in the path of an XML
 * settings file and reads back a tagged text list file and an XML result string. The entry points
 * that take a settings path read the SyncContacts elements, pick the MAPI or interop Outlook
 * reader from Helper.UseMAPI, and four of them open a SYSPROInstance that a finally block
 * disposes, then delete the settings file unless Helper.IsDevEnvironment is set.
 * GetCompanyContacts fills OutlookContactsList and SYSPROContactsList, and the lookup builder, the
 * list-file writer and both sync-all phases read those lists, so it must run before them.
 * SyncExplicitContacts instead queues contacts into four selection lists and then processes them
 * in a fixed order. Running totals live in static Helper counters that the record writers increase
 * and the summary writers print.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using System.Xml;

namespace DrameVia
{
	/// <summary>
	/// A UserControl with no child controls. A host calls its public methods and gets back the XML
	/// built by CreateOutput. GetContactsFolders is the one public method that rethrows on failure
	/// instead of returning failure XML.
	/// </summary>
	public class Contacts : UserControl
	{
		/// <summary>
		/// Parsed from the integer Action element inside each SyncItem's Values block, so the
		/// declaration order 0 to 5 is the wire format. The two Specific actions are carried out at
		/// once in SyncExplicitContacts. The rest are queued through AddToSyncContactLists, and
		/// their names are written as the SyncAction tag of the result records.
		/// </summary>
		public enum SyncAction
		{
			SpecificToOutlook,
			SpecificToSYSPRO,
			AllToOutlook,
			AllToSYSPRO,
			NewOutlook,
			NewSYSPRO
		}

		/// <summary>
		/// Read from the SyncToOutlook element. In this file AllowSyncAll and UseOrgList lead to
		/// the same Outlook sync path. UseOrgList also makes the SyncToOutlookList text be passed
		/// to SYSPROInstance as its organizations argument.
		/// </summary>
		public enum SYSPROToOutlook
		{
			AllowSyncAll,
			UseOrgList,
			DoNotAllow
		}

		/// <summary>
		/// Read from the SyncToCms element. Only AllowSyncAll (0) lets SyncAll run its SYSPRO phase
		/// or lets CreateContactListFile propose SyncToCMS and AddNewContactToCMS actions.
		/// </summary>
		public enum SyncToCms
		{
			AllowSyncAll,
			NoSyncToSYSPRO
		}

		/// <summary>
		/// The explicit values reverse the usual sense: an XML value of 0 means new contacts may be
		/// created in SYSPRO and 1 forbids it. For example,
		/// &lt;SyncToCmsAllowNew&gt;0&lt;/SyncToCmsAllowNew&gt; casts to Allow.
		/// </summary>
		public enum SyncToCmsAllowNew
		{
			DontAllow = 1,
			Allow = 0
		}

		/// <summary>
		/// As with SyncToCmsAllowNew, 0 means Allow. AllowSyncAllToCMS skips all of its work unless
		/// this is Allow.
		/// </summary>
		public enum SyncToCmsAllowChg
		{
			DontAllow = 1,
			Allow = 0
		}

		/// <summary>
		/// Chooses how AllowSyncAllToOutlook treats SYSPRO contacts whose name matches an unlinked
		/// Outlook contact. CreateContactListFile uses it the same way for contacts marked
		/// Unlinked.
		/// </summary>
		public enum SyncDuplicates
		{
			AllowDuplicatesInOutlook,
			Merge,
			Prompt
		}

		/// <summary>
		/// Only CMSToOverwriteOutlook and OutlookToOverwriteCMS are tested by name in this file.
		/// With DoNothing or AddNew, an out-of-sync linked pair gets action None in the list file.
		/// The value is also passed on to the Outlook reader's AddNewContacts and UpdateContacts.
		/// </summary>
		public enum SyncLinked
		{
			CMSToOverwriteOutlook,
			OutlookToOverwriteCMS,
			DoNothing,
			AddNew
		}

		/// <summary>
		/// Outlook contacts for the company and folder, replaced on every GetCompanyContacts call.
		/// </summary>
		private List<Contact> OutlookContactsList;
		/// <summary>
		/// All SYSPRO contacts returned by SYSPROContacts.GetContacts, replaced on every
		/// GetCompanyContacts call. It is matched against OutlookContactsList by ContactId first
		/// and by FullName second.
		/// </summary>
		private List<Contact> SYSPROContactsList;
		/// <summary>
		/// SYSPRO contacts queued by AllToOutlook items; their data is written into existing
		/// Outlook contacts.
		/// </summary>
		private List<Contact> SelectedSYSPROContacts;
		/// <summary>
		/// Outlook contacts queued by AllToSYSPRO items; their data updates SYSPRO, or creates the
		/// contact there when SYSPRO has no contact with that id.
		/// </summary>
		private List<Contact> SelectedOutlookContacts;
		/// <summary>
		/// SYSPRO contacts queued by NewOutlook items, to be added as new Outlook contacts.
		/// </summary>
		private List<Contact> NewSelSYSPROContacts;
		/// <summary>
		/// Outlook contacts queued by NewSYSPRO items, to be created in SYSPRO and then linked
		/// back.
		/// </summary>
		private List<Contact> NewSelOutlookContacts;
		/// <summary>
		/// Designer container that Dispose releases.
		/// </summary>
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// The control holds no Outlook state of its own, so construction only builds the empty
		/// layout and calls Helper.GetOutlookVersion once.
		/// </summary>
		public Contacts()
		{
			this.InitializeComponent();
			Helper.GetOutlookVersion();
		}

		/// <summary>
		/// Diagnostic entry point. It always turns logging on and logs the full name of every
		/// contact the chosen reader returns for company "0" across Helper.SearchAllFolders. The
		/// contacts themselves are not returned; the caller gets only success or the exception
		/// message.
		/// </summary>
		public string GetOutlookContacts(bool UseMapi)
		{
			try
			{
                // Starts a new log file for this run in the user's temp folder, named CMSSync_
                // followed by the user name, an underscore and the local time in the given format.
                Helper.LogDetails.LogFilePath = Path.GetTempPath() + "CMSSync_" + Environment.UserName +"_"+DateTime.Now.ToString("yyyy-MM-dd  hh-mm-ss") + ".txt";
				Helper.LogDetails.LoggingRequired = true;
				Helper.LogDetails.LogMessage("GetOutlookContacts Started");
				IOutlookContacts outlookContacts = null;
				// Here the reader is chosen by the parameter rather than by Helper.UseMAPI, and
				// Helper.UseMAPI is left untouched.
				if (UseMapi)
				{
					Helper.LogDetails.LogMessage("GetOutlookContacts Using MAPI");
					outlookContacts = new OutlookContacts();
				}
				else
				{
					Helper.LogDetails.LogMessage("GetOutlookContacts using Outlook interop");
					outlookContacts = new OutlookContacts2010();
				}
				Helper.LogDetails.LogMessage("Getting Contacts:");
				List<Contact> contacts = outlookContacts.GetContacts("0", Helper.SearchAllFolders);
			    foreach (Contact contact in contacts)
			    {
			        Helper.LogDetails.LogMessage("Contact: " + contact.FullName);
			    }
				Helper.LogDetails.LogMessage("GetOutlookContacts Completed.");
				return this.CreateOutput("GetOutlookContacts Completed.", true);
			}
			catch (Exception ex)
			{
				return this.CreateOutput(ex.Message, false);
			}
		}

		/// <summary>
		/// Builds the comparison list file. It resets the static counters, reads the settings and
		/// policies, loads both contact lists, and lets CreateContactListFile classify every
		/// contact, choose an action for it and append the summary. The returned XML only reports
		/// success, or the exception message on failure.
		/// </summary>
		public string CreateContactList(string XmlContentPath, string XmlExtendedPath)
		{
			SYSPROInstance MainInstance = null;
			try
			{
				// The Helper counters are static and only grow during a run: GetCompanyContacts
				// adds list sizes, and the record writers increment status and action totals.
				// Zeroing them here keeps this file's summary limited to this call.
				Helper.ContactsInOutlook = 0;
				Helper.ContactsInSYSPRO = 0;
				Helper.ContactsOutlookOnly = 0;
				Helper.ContactsSYSPROOnly = 0;
				Helper.ContactsInSynch = 0;
				Helper.ContactsOutOfSynch = 0;
				Helper.ContactsUnlinkedMultiple = 0;
				Helper.ContactsUnlinked = 0;
				Helper.ContactsActionNone = 0;
				Helper.ContactsActionSyncToOutlook = 0;
				Helper.ContactsActionSyncToCMS = 0;
				Helper.ContactsActionAddNewContactToOutlook = 0;
				Helper.ContactsActionAddNewContactToCMS = 0;
				Helper.ContactsActionPrompt = 0;
				Helper.ContactsActionResolve = 0;
				XmlDocument xmlDocument = new XmlDocument();
				// Without a resolver, DTD and external entity references in the settings file are
				// not fetched.
				xmlDocument.XmlResolver = null;
				xmlDocument.Load(XmlContentPath);
				// GetXmlNodeInnerText throws an XmlException when the element is missing, so every
				// element read this way is required. The catch below turns that into a failure
				// result naming the path.
				string operatorCode = this.GetXmlNodeInnerText(xmlDocument, "//SyncContacts/OperatorCode");
				string networkUserName = this.GetXmlNodeInnerText(xmlDocument, "//SyncContacts/NetworkUserName");
				string companyId = this.GetXmlNodeInnerText(xmlDocument, "//SyncContacts/CompanyId");
				string baseDirectory = this.GetXmlNodeInnerText(xmlDocument, "//SyncContacts/BaseDirectory");
				// bool.Parse accepts only "True" or "False", in any case and with surrounding
				// whitespace. Any other text throws a FormatException, which ends the call with a
				// failure result.
				bool clientServer = bool.Parse(this.GetXmlNodeInnerText(xmlDocument, "//SyncContacts/ClientServer"));
				string servParameter = this.GetXmlNodeInnerText(xmlDocument, "//SyncContacts/ServParameter");
				string ipAddress = this.GetXmlNodeInnerText(xmlDocument, "//SyncContacts/IpAddress");
				string port = this.GetXmlNodeInnerText(xmlDocument, "//SyncContacts/Port");
				string impactIni = this.GetXmlNodeInnerText(xmlDocument, "//SyncContacts/ImpactIni");
				string impwrkIni = this.GetXmlNodeInnerText(xmlDocument, "//SyncContacts/ImpwrkIni");
				bool includeDebug = bool.Parse(this.GetXmlNodeInnerText(xmlDocument, "//SyncContacts/IncludeDebug"));
				string listFileName = this.GetXmlNodeInnerText(xmlDocument, "//SyncContacts/ListFileName");
				// UseMAPI is optional. When the element is absent, the static Helper.UseMAPI keeps
				// whatever an earlier call or its default set.
				if (xmlDocument.SelectSingleNode("//SyncContacts/UseMAPI") != null)
				{
					Helper.UseMAPI = bool.Parse(xmlDocument.SelectSingleNode("//SyncContacts/UseMAPI").InnerText);
				}
				string contactsFolder = null;
				if (xmlDocument.SelectSingleNode("//SyncContacts/ContactsFolder") != null)
				{
					contactsFolder = xmlDocument.SelectSingleNode("//SyncContacts/ContactsFolder").InnerText;
				}
				IOutlookContacts outlookContacts = null;
				if (Helper.UseMAPI)
				{
					outlookContacts = new OutlookContacts();
				}
				else
				{
					outlookContacts = new OutlookContacts2010();
				}
				// When the configured folder equals the reader's default folder, it is replaced by
				// an empty string, so downstream calls receive "" for the default folder. A
				// missing ContactsFolder element leaves null, which stays null unless
				// GetDefaultFolder also returns null.
				if (contactsFolder == outlookContacts.GetDefaultFolder())
				{
					contactsFolder = string.Empty;
				}
				// The cast does not range-check. A number such as 7 becomes an unnamed enum value
				// that matches no case or comparison below, so that policy then takes no action.
				// Non-numeric text makes int.Parse throw.
				Contacts.SYSPROToOutlook sysproToOutlook = (Contacts.SYSPROToOutlook)int.Parse(this.GetXmlNodeInnerText(xmlDocument, "//SyncContacts/SyncToOutlook"));
				Contacts.SyncToCms syncToCms = (Contacts.SyncToCms)int.Parse(this.GetXmlNodeInnerText(xmlDocument, "//SyncContacts/SyncToCms"));
				Contacts.SyncToCmsAllowNew syncToCmsAllowNew = (Contacts.SyncToCmsAllowNew)int.Parse(this.GetXmlNodeInnerText(xmlDocument, "//SyncContacts/SyncToCmsAllowNew"));
				Contacts.SyncToCmsAllowChg syncToCmsAllowChg = (Contacts.SyncToCmsAllowChg)int.Parse(this.GetXmlNodeInnerText(xmlDocument, "//SyncContacts/SyncToCmsAllowChg"));
				Contacts.SyncDuplicates syncDuplicates = (Contacts.SyncDuplicates)int.Parse(this.GetXmlNodeInnerText(xmlDocument, "//SyncContacts/SyncDuplicates"));
				Contacts.SyncLinked syncLinked = (Contacts.SyncLinked)int.Parse(this.GetXmlNodeInnerText(xmlDocument, "//SyncContacts/SyncLinked"));
				string organizations = string.Empty;
				// The organization list is sent to SYSPROInstance only under UseOrgList; for any
				// other SyncToOutlook value the empty string is passed.
				if (sysproToOutlook == Contacts.SYSPROToOutlook.UseOrgList)
				{
					Helper.LogDetails.LogMessage("SyncAll - Setting Organization List");
					if (xmlDocument.SelectSingleNode("//SyncContacts/SyncToOutlookList") != null)
					{
						organizations = xmlDocument.SelectSingleNode("//SyncContacts/SyncToOutlookList").InnerText;
					}
				}

			    // Assigned to the outer variable so the finally block can dispose it. If the
			    // constructor throws, the variable stays null and disposal is skipped.
			    MainInstance = new SYSPROInstance(operatorCode, networkUserName, companyId, baseDirectory, clientServer, ipAddress, servParameter, port, impactIni, impwrkIni, includeDebug, organizations);
				// Fills the two list fields that CreateContactListFile reads.
				this.GetCompanyContacts(MainInstance, contactsFolder);
				// CreateContactListFile needs this only to check whether an Outlook-only contact's
				// organizations are known to SYSPRO.
				SYSPROContacts syspro = new SYSPROContacts(MainInstance);
				this.CreateContactListFile(listFileName, syspro, sysproToOutlook, syncToCms, syncToCmsAllowNew, syncToCmsAllowChg, syncDuplicates, syncLinked);
				return this.CreateOutput("Create Contact List Completed.", true);
			}
			catch (Exception ex)
			{
				Helper.LogDetails.LogMessage("CreateContactList Error: " + ex.ToString());
				return this.CreateOutput(ex.Message, false);
			}
			finally
			{
				// Runs on success and failure alike. The SYSPRO session is released first, then
				// the settings file is removed, so a host cannot read the same settings twice
				// outside the dev environment.
				if (MainInstance != null)
				{
					MainInstance.DisposeSYSPROInstance();
				}
				if (File.Exists(XmlContentPath) && !Helper.IsDevEnvironment)
				{
					File.Delete(XmlContentPath);
				}
			}
		}

		/// <summary>
		/// Performs a full synchronization in two phases, SYSPRO to Outlook and then Outlook to
		/// SYSPRO, each gated by its policy. Results that need attention and a closing summary go
		/// to the list file. Only the six sync-all counters are reset here; the comparison counters
		/// are left as they were.
		/// </summary>
		public string SyncAll(string XmlContentPath, string XmlExtendedPath)
		{
			StreamWriter streamWriter = null;
			SYSPROInstance MainInstance = null;
			try
			{
				Helper.LogDetails.LogMessage("SyncAll - Sync All Started");
				Helper.ContactsAddedToOutlook = 0;
				Helper.ContactsAddedToCMS = 0;
				Helper.CMSContactsOverwrittenWithOutlook = 0;
				Helper.OutlookContactsOverwrittenWithCMS = 0;
				Helper.ContactsRequiringPrompt = 0;
				Helper.ContactsRequiringResolve = 0;
				XmlDocument xmlDocument = new XmlDocument();
				xmlDocument.XmlResolver = null;
				xmlDocument.Load(XmlContentPath);
				string operatorCode = this.GetXmlNodeInnerText(xmlDocument, "//SyncContacts/OperatorCode");
				string networkUserName = this.GetXmlNodeInnerText(xmlDocument, "//SyncContacts/NetworkUserName");
				string companyId = this.GetXmlNodeInnerText(xmlDocument, "//SyncContacts/CompanyId");
				string baseDirectory = this.GetXmlNodeInnerText(xmlDocument, "//SyncContacts/BaseDirectory");
				bool clientServer = bool.Parse(this.GetXmlNodeInnerText(xmlDocument, "//SyncContacts/ClientServer"));
				string servParameter = this.GetXmlNodeInnerText(xmlDocument, "//SyncContacts/ServParameter");
				string ipAddress = this.GetXmlNodeInnerText(xmlDocument, "//SyncContacts/IpAddress");
				string port = this.GetXmlNodeInnerText(xmlDocument, "//SyncContacts/Port");
				string impactIni = this.GetXmlNodeInnerText(xmlDocument, "//SyncContacts/ImpactIni");
				string impwrkIni = this.GetXmlNodeInnerText(xmlDocument, "//SyncContacts/ImpwrkIni");
				bool includeDebug = bool.Parse(this.GetXmlNodeInnerText(xmlDocument, "//SyncContacts/IncludeDebug"));
				string listFileName = this.GetXmlNodeInnerText(xmlDocument, "//SyncContacts/ListFileName");
				if (xmlDocument.SelectSingleNode("//SyncContacts/UseMAPI") != null)
				{
					Helper.UseMAPI = bool.Parse(xmlDocument.SelectSingleNode("//SyncContacts/UseMAPI").InnerText);
				}
				string organizations = string.Empty;
				Contacts.SYSPROToOutlook sysproToOutlook = (Contacts.SYSPROToOutlook)int.Parse(this.GetXmlNodeInnerText(xmlDocument, "//SyncContacts/SyncToOutlook"));
				Contacts.SyncToCms syncToCms = (Contacts.SyncToCms)int.Parse(this.GetXmlNodeInnerText(xmlDocument, "//SyncContacts/SyncToCms"));
				Contacts.SyncToCmsAllowNew syncToCmsAllowNew = (Contacts.SyncToCmsAllowNew)int.Parse(this.GetXmlNodeInnerText(xmlDocument, "//SyncContacts/SyncToCmsAllowNew"));
				Contacts.SyncToCmsAllowChg syncToCmsAllowChg = (Contacts.SyncToCmsAllowChg)int.Parse(this.GetXmlNodeInnerText(xmlDocument, "//SyncContacts/SyncToCmsAllowChg"));
				Contacts.SyncDuplicates syncDuplicates = (Contacts.SyncDuplicates)int.Parse(this.GetXmlNodeInnerText(xmlDocument, "//SyncContacts/SyncDuplicates"));
				Contacts.SyncLinked syncLinked = (Contacts.SyncLinked)int.Parse(this.GetXmlNodeInnerText(xmlDocument, "//SyncContacts/SyncLinked"));
				string contactsFolder = null;
				if (xmlDocument.SelectSingleNode("//SyncContacts/ContactsFolder") != null)
				{
					contactsFolder = xmlDocument.SelectSingleNode("//SyncContacts/ContactsFolder").InnerText;
				}
				IOutlookContacts outlookContacts = null;
				if (Helper.UseMAPI)
				{
					outlookContacts = new OutlookContacts();
				}
				else
				{
					outlookContacts = new OutlookContacts2010();
				}
				if (contactsFolder == outlookContacts.GetDefaultFolder())
				{
					contactsFolder = string.Empty;
				}
				if (sysproToOutlook == Contacts.SYSPROToOutlook.UseOrgList)
				{
					Helper.LogDetails.LogMessage("SyncAll - Setting Organization List");
					if (xmlDocument.SelectSingleNode("//SyncContacts/SyncToOutlookList") != null)
					{
						organizations = xmlDocument.SelectSingleNode("//SyncContacts/SyncToOutlookList").InnerText;
					}
				}

			    MainInstance = new SYSPROInstance(operatorCode, networkUserName, companyId, baseDirectory, clientServer, ipAddress, servParameter, port, impactIni, impwrkIni, includeDebug, organizations);
				Helper.LogDetails.LogMessage(string.Format("SyncAll - StreamWriter created to \"{0}\"", listFileName));
				// The false argument overwrites any existing list file rather than appending to
				// it.
				streamWriter = new StreamWriter(listFileName, false);
				// Every list file begins with these two ';' comment lines; the host's reader is
				// expected to skip them.
				streamWriter.WriteLine("; Temp file from .NET user control");
				streamWriter.WriteLine("; Tag             Text");
				// Both lists are loaded before the Outlook phase, because AllowSyncAllToOutlook
				// builds its lookups from them.
				this.GetCompanyContacts(MainInstance, contactsFolder);
				// AllowSyncAll and UseOrgList run the same method. Any filtering by organization
				// comes only from the organizations given to SYSPROInstance.
				switch (sysproToOutlook)
				{
				case Contacts.SYSPROToOutlook.AllowSyncAll:
					Helper.LogDetails.LogMessage("SyncAll - SyncToOutlook Switch - Sync All SYSPRO to Outlook Selected");
					this.AllowSyncAllToOutlook(MainInstance, syncDuplicates, syncLinked, streamWriter, contactsFolder);
					break;
				case Contacts.SYSPROToOutlook.UseOrgList:
					Helper.LogDetails.LogMessage("SyncAll - SyncToOutlook Switch - Use Org List SYSPRO to Outlook Selected");
					this.AllowSyncAllToOutlook(MainInstance, syncDuplicates, syncLinked, streamWriter, contactsFolder);
					break;
				case Contacts.SYSPROToOutlook.DoNotAllow:
					Helper.LogDetails.LogMessage("SyncAll - SyncToOutlook Switch - Do Not Allow Selected");
					break;
				}
				// Reloaded because the Outlook phase may have added or linked Outlook contacts.
				// The SYSPRO phase must see those new links, or it would treat them as still
				// unlinked.
				this.GetCompanyContacts(MainInstance, contactsFolder);
				// A SyncToCms value outside the enum matches neither case and skips this phase.
				switch (syncToCms)
				{
				case Contacts.SyncToCms.AllowSyncAll:
					Helper.LogDetails.LogMessage("SyncAll - SyncToCms Switch - Allow All Sync Selected");
					this.AllowSyncAllToCMS(MainInstance, syncToCmsAllowNew, syncToCmsAllowChg, syncLinked, streamWriter, contactsFolder);
					break;
				case Contacts.SyncToCms.NoSyncToSYSPRO:
					Helper.LogDetails.LogMessage("SyncAll - SyncToCms Switch - Do Not Allow Selected");
					break;
				}
				Helper.LogDetails.LogMessage("SyncAll - Writing Summary");
				// In the shown code only ContactsRequiringResolve is increased, by the string
				// overload of WriteContactToFile; the other five counters are only reset in this
				// file.
				this.WriteSyncAllSummary(streamWriter);
				return this.CreateOutput("Sync All Contacts To Outlook Completed", true);
			}
			catch (Exception ex)
			{
				return this.CreateOutput(ex.Message, false);
			}
			finally
			{
				if (MainInstance != null)
				{
					MainInstance.DisposeSYSPROInstance();
				}
				// Closing the writer flushes the records buffered so far, so a partial file is
				// still written when a step above throws.
				if (streamWriter != null)
				{
					Helper.LogDetails.LogMessage("SyncAll - Closing StreamWriter");
					streamWriter.Close();
					Helper.LogDetails.LogMessage("SyncAll - StreamWriter closed");
				}
				if (File.Exists(XmlContentPath) && !Helper.IsDevEnvironment)
				{
					File.Delete(XmlContentPath);
				}
			}
		}

		/// <summary>
		/// Applies a caller-chosen list of individual sync actions. Each Item names a contact by
		/// ContactId or FullName, with an optional Email, and holds one or more Values blocks with
		/// an Action and optional property overrides. SpecificToOutlook and SpecificToSYSPRO are
		/// applied immediately. The others are queued and then handled in four passes: Outlook to
		/// SYSPRO, SYSPRO to Outlook, new to Outlook and new to SYSPRO. Every outcome is written as
		/// a result record with an ErrorCode.
		/// </summary>
		public string SyncExplicitContacts(string XmlContentPath, string XmlExtendedPath)
		{
			StreamWriter streamWriter = null;
			SYSPROInstance MainInstance = null;
			string result;
			try
			{
				Helper.LogDetails.LogMessage("SyncExplicitContacts - Started");
				XmlDocument xmlDocument = new XmlDocument();
				xmlDocument.XmlResolver = null;
				xmlDocument.Load(XmlContentPath);
				string operatorCode = this.GetXmlNodeInnerText(xmlDocument, "//SyncContacts/OperatorCode");
				string networkUserName = this.GetXmlNodeInnerText(xmlDocument, "//SyncContacts/NetworkUserName");
				string companyId = this.GetXmlNodeInnerText(xmlDocument, "//SyncContacts/CompanyId");
				string baseDirectory = this.GetXmlNodeInnerText(xmlDocument, "//SyncContacts/BaseDirectory");
				bool clientServer = bool.Parse(this.GetXmlNodeInnerText(xmlDocument, "//SyncContacts/ClientServer"));
				string servParameter = this.GetXmlNodeInnerText(xmlDocument, "//SyncContacts/ServParameter");
				string ipAddress = this.GetXmlNodeInnerText(xmlDocument, "//SyncContacts/IpAddress");
				string port = this.GetXmlNodeInnerText(xmlDocument, "//SyncContacts/Port");
				string impactIni = this.GetXmlNodeInnerText(xmlDocument, "//SyncContacts/ImpactIni");
				string impwrkIni = this.GetXmlNodeInnerText(xmlDocument, "//SyncContacts/ImpwrkIni");
				bool includeDebug = bool.Parse(this.GetXmlNodeInnerText(xmlDocument, "//SyncContacts/IncludeDebug"));
				string listFileName = this.GetXmlNodeInnerText(xmlDocument, "//SyncContacts/ListFileName");
				string organizations = string.Empty;
				// Unlike CreateContactList and SyncAll, the organization list is always sent to
				// SYSPROInstance when present, whatever the SyncToOutlook policy.
				if (xmlDocument.SelectSingleNode("//SyncContacts/SyncToOutlookList") != null)
				{
					organizations = xmlDocument.SelectSingleNode("//SyncContacts/SyncToOutlookList").InnerText;
				}
				string contactsFolder = null;
				if (xmlDocument.SelectSingleNode("//SyncContacts/ContactsFolder") != null)
				{
					contactsFolder = xmlDocument.SelectSingleNode("//SyncContacts/ContactsFolder").InnerText;
				}
				if (xmlDocument.SelectSingleNode("//SyncContacts/UseMAPI") != null)
				{
					Helper.UseMAPI = bool.Parse(xmlDocument.SelectSingleNode("//SyncContacts/UseMAPI").InnerText);
				}
				IOutlookContacts outlookContacts = null;
				if (Helper.UseMAPI)
				{
					outlookContacts = new OutlookContacts();
				}
				else
				{
					outlookContacts = new OutlookContacts2010();
				}
				if (contactsFolder == outlookContacts.GetDefaultFolder())
				{
					contactsFolder = string.Empty;
				}
				Helper.LogDetails.LogMessage("SyncExplicitContacts - GotFolder");
				XmlNodeList syncItems = xmlDocument.SelectNodes("//SyncContacts/SyncItems/Item");
				Helper.LogDetails.LogMessage("SyncExplicitContacts - Connecting to SYSPRO");
				MainInstance = new SYSPROInstance(operatorCode, networkUserName, companyId, baseDirectory, clientServer, ipAddress, servParameter, port, impactIni, impwrkIni, includeDebug, organizations);
				Helper.LogDetails.LogMessage("SyncExplicitContacts - SYSPRO Connected");
				streamWriter = new StreamWriter(listFileName, false);
				streamWriter.WriteLine("; Temp file from .NET user control");
				streamWriter.WriteLine("; Tag             Text");

				Helper.LogDetails.LogMessage("SyncExplicitContacts - Processing SyncItems list");
				// A 1-based position that labels items which identify no contact at all.
				int itemIndex = 0;
				// Recreated on every call so that selections from an earlier call are not
				// processed again. AddToSyncContactLists adds to these lists directly, so they
				// must exist before it runs.
				SelectedOutlookContacts = new List<Contact>();
				SelectedSYSPROContacts = new List<Contact>();
				NewSelOutlookContacts = new List<Contact>();
				NewSelSYSPROContacts = new List<Contact>();
				SYSPROContacts syspro = new SYSPROContacts(MainInstance);

				foreach (XmlNode syncItem in syncItems)
				{
					itemIndex++;
					string contactId = string.Empty;
					string fullName = string.Empty;
					string email = string.Empty;

					if (syncItem.SelectSingleNode("ContactId") != null)
					{
						contactId = syncItem.SelectSingleNode("ContactId").InnerText;
					}
					if (syncItem.SelectSingleNode("FullName") != null)
					{
						fullName = syncItem.SelectSingleNode("FullName").InnerText;
					}
					if (syncItem.SelectSingleNode("Email") != null)
					{
						email = syncItem.SelectSingleNode("Email").InnerText;
					}
					// An item with neither ContactId nor FullName cannot be matched. It is
					// reported with code "7" under a label such as "SyncList Index 3" for the
					// third item, and its Values are not read.
					if (string.IsNullOrEmpty(contactId) && string.IsNullOrEmpty(fullName))
					{
						this.WriteSyncExplicitResult(streamWriter, "SyncList Index " + itemIndex.ToString(), "", "", "", "", "7");
						continue;
					}
					// One item may hold several Values blocks; each is handled as its own action
					// on the same contact.
					foreach (XmlNode values in syncItem.SelectNodes("Values"))
					{
						string action = this.GetXmlNodeInnerText(values, "Action");
						Helper.LogDetails.LogMessage(string.Format("SyncExplicitContacts - Adding Contact {0} {1} with SyncAction {2} to Sync List", contactId, fullName, action));
						string itemOrganizations = string.Empty;
						// The item-level Organizations text is reused for every Values block of
						// the item.
						if (syncItem.SelectSingleNode("Organizations") != null)
						{
							itemOrganizations = syncItem.SelectSingleNode("Organizations").InnerText;
						}
						// A non-numeric Action throws and ends the whole call with a failure
						// result. Records already written stay in the file, because the writer is
						// closed in finally.
						Contacts.SyncAction syncAction = (Contacts.SyncAction)int.Parse(action);
						string errorCode = "10";
						if (syncAction == Contacts.SyncAction.SpecificToOutlook)
						{
							// Code "8" is kept when no ContactId is given: the Specific actions
							// match only by id, and a FullName alone is not enough.
							errorCode = "8";
							if (!string.IsNullOrEmpty(contactId))
							{
								// Code "2" means the id was found on only one side, or on neither.
								List<Contact> selectedContacts = syspro.GetSelectedContacts(null, null, contactId);
								if (selectedContacts.Count == 0)
								{
									errorCode = "2";
								}
								else
								{
									Contact contactExplicit = outlookContacts.GetContactExplicit(contactId, fullName, email, contactsFolder);
									if (contactExplicit == null)
									{
										errorCode = "2";
									}
									else
									{
										// Every child except Action names a property to copy. The
										// SYSPRO value is used unless the child has text of its
										// own, which wins. For example, <Title/> copies SYSPRO's
										// title, while <Department>Sales</Department> sets the
										// Outlook department to "Sales".
										foreach (XmlNode valueNode in values.ChildNodes)
										{
											if (valueNode.Name != "Action")
											{
												string propertyValue = selectedContacts[0].GetNamedProperty(valueNode.Name);
												if (!string.IsNullOrEmpty(valueNode.InnerText))
												{
													propertyValue = valueNode.InnerText;
												}
												contactExplicit.SetNamedProperty(valueNode.Name, propertyValue);
											}
										}
										// The record reports "0" once the properties are copied;
										// the updated contact is then saved back into
										// contactsFolder.
										errorCode = "0";
										outlookContacts.UpdateContact(contactExplicit, contactsFolder);
									}
								}
							}
							this.WriteSyncExplicitResult(streamWriter, contactId, fullName, email, action, itemOrganizations, errorCode);
						}
						else if (syncAction == Contacts.SyncAction.SpecificToSYSPRO)
						{
							errorCode = "8";
							if (!string.IsNullOrEmpty(contactId))
							{
								List<Contact> selectedContacts = syspro.GetSelectedContacts(null, null, contactId);
								if (selectedContacts.Count == 0)
								{
									errorCode = "2";
								}
								else
								{
									Contact contactExplicit = outlookContacts.GetContactExplicit(contactId, fullName, email, contactsFolder);
									if (contactExplicit == null)
									{
										errorCode = "2";
									}
									else
									{
										// The mirror of SpecificToOutlook: the Outlook value is
										// the default, a non-empty child text replaces it, and the
										// first SYSPRO match receives the result.
										foreach (XmlNode valueNode in values.ChildNodes)
										{
											if (valueNode.Name != "Action")
											{
												string propertyValue = contactExplicit.GetNamedProperty(valueNode.Name);
												if (!string.IsNullOrEmpty(valueNode.InnerText))
												{
													propertyValue = valueNode.InnerText;
												}
												selectedContacts[0].SetNamedProperty(valueNode.Name, propertyValue);
											}
										}
										syspro.UpdateSYSPROContact(selectedContacts[0]);
										errorCode = "0";
									}
								}
							}
							this.WriteSyncExplicitResult(streamWriter, contactId, fullName, email, action, itemOrganizations, errorCode);
						}
						else
						{
							// Queued actions write a record now only when queuing fails.
							// Successful ones are reported later, by the pass that processes their
							// list.
							errorCode = this.AddToSyncContactLists(contactId, fullName, email, syncAction, itemOrganizations, MainInstance, contactsFolder);
							if (errorCode != "0")
							{
								this.WriteSyncExplicitResult(streamWriter, contactId, fullName, email, action, itemOrganizations, errorCode);
							}
						}
					}
				}
				Helper.LogDetails.LogMessage("SyncExplicitContacts -  Processing Sync List SYSPRO");
				// Pass one, Outlook to SYSPRO. The contact is looked up in SYSPRO by its own
				// ContactId. With no match, it is created there only when GetOrganizationList
				// yields a non-empty list; otherwise code "4" is reported.
				foreach (Contact contact in this.SelectedOutlookContacts)
				{
				    string organizationsText = string.Empty;
				    organizationsText = Helper.MergeListToString(contact.Organizations);
					if (syspro.GetSelectedContacts(null, null, contact.ContactId.ToString()).Count == 0)
					{
						string organizationList = syspro.GetOrganizationList(contact.Organizations);
						if (!string.IsNullOrEmpty(organizationList))
						{
							string sysproError = string.Empty;
							// AddNewContact returns the new id through ContactIdGuidSetter and any
							// SYSPRO message through sysproError. A non-empty message makes the
							// result record show ErrorCode "11" with ErrorText instead of the "0"
							// passed here.
							contact.ContactIdGuidSetter = syspro.AddNewContact(contact, organizationList, out sysproError);
							contact.SYSPROError = sysproError;
							// Stamps the new SYSPRO id onto the Outlook item, so later runs match
							// it by id rather than by name.
							outlookContacts.LinkContactToSYSPRO(contact.FullName, contact.Workemail, contact.ContactId, MainInstance.CompanyId, contactsFolder);
							// A second update follows only when a real id came back.
							if (contact.ContactId != Guid.Empty)
							{
								syspro.UpdateSYSPROContact(contact);
							}
							this.WriteSyncExplicitResult(streamWriter, contact.ContactId.ToString(), contact.FullName, contact.Workemail, Contacts.SyncAction.AllToSYSPRO.ToString(), organizationsText, "0", contact.SYSPROError);
						}
						else
						{
							this.WriteSyncExplicitResult(streamWriter, contact.ContactId.ToString(), contact.FullName, contact.Workemail, Contacts.SyncAction.AllToSYSPRO.ToString(), organizationsText, "4");
						}
					}
					else
					{
						// SYSPRO knows the id but this Outlook contact carries no id, so its link
						// is found by name in SYSPROContactsList as GetCompanyContacts last loaded
						// it. When two or more SYSPRO contacts share the full name, the work email
						// chooses between them.
						if (contact.ContactId == Guid.Empty)
						{
							Guid linkedContactId = Guid.Empty;
							if (this.SYSPROContactsList.FindAll((Contact item) => item.FullName == contact.FullName).Count > 1)
							{
								linkedContactId = this.SYSPROContactsList.FindAll((Contact item) => item.FullName == contact.FullName).Find((Contact item) => item.Workemail == contact.Workemail).ContactId;
							}
							else
							{
								linkedContactId = this.SYSPROContactsList.Find((Contact item) => item.FullName == contact.FullName).ContactId;
							}
							contact.ContactId = linkedContactId;
							outlookContacts.LinkContactToSYSPRO(contact.FullName, contact.Workemail, contact.ContactId, MainInstance.CompanyId, contactsFolder);
						}
						// Whether linked just now or already, SYSPRO is updated from the Outlook
						// data and the record reports "0".
						syspro.UpdateSYSPROContact(contact);
						this.WriteSyncExplicitResult(streamWriter, contact.ContactId.ToString(), contact.FullName, contact.Workemail, Contacts.SyncAction.AllToSYSPRO.ToString(), organizationsText, "0");
					}
				}
				Helper.LogDetails.LogMessage("SyncExplicitContacts -  Sync List SYSPRO Processed");
				Helper.LogDetails.LogMessage("SyncExplicitContacts -  Processing Sync List Outlook");
				// Pass two, SYSPRO to Outlook. When UpdateContact cannot find the Outlook
				// counterpart, the code first tries to link one by name and email to the SYSPRO id
				// and then updates again. If linking fails, code "1" is reported.
				foreach (Contact selectedContact in this.SelectedSYSPROContacts)
				{
					bool updated = false;
					if (!outlookContacts.UpdateContact(selectedContact, contactsFolder))
					{
						if (outlookContacts.LinkContactToSYSPRO(selectedContact.FullName, selectedContact.Workemail, selectedContact.ContactId, MainInstance.CompanyId, contactsFolder))
						{
							updated = outlookContacts.UpdateContact(selectedContact, contactsFolder);
						}
						else
						{
							this.WriteSyncExplicitResult(streamWriter, selectedContact.ContactId.ToString(), selectedContact.FullName, selectedContact.Workemail, Contacts.SyncAction.AllToOutlook.ToString(), "", "1");
							updated = false;
						}
					}
					if (updated)
					{
					    string organizationsText = string.Empty;
					    organizationsText = Helper.MergeListToString(selectedContact.Organizations);
						this.WriteSyncExplicitResult(streamWriter, selectedContact.ContactId.ToString(), selectedContact.FullName, selectedContact.Workemail, Contacts.SyncAction.AllToOutlook.ToString(), organizationsText, "0");
					}
				}
				Helper.LogDetails.LogMessage("SyncExplicitContacts -  Sync List Outlook Processed");
				Helper.LogDetails.LogMessage("SyncExplicitContacts -  Processing Sync List Add New To Outlook");
				// Pass three: each queued SYSPRO contact is added to the configured folder and
				// reported with code "0".
				foreach (Contact newContact in this.NewSelSYSPROContacts)
				{
					outlookContacts.AddNewContact(newContact, contactsFolder);
					string organizationsText = string.Empty;
					organizationsText = Helper.MergeListToString(newContact.Organizations);
					this.WriteSyncExplicitResult(streamWriter, newContact.ContactId.ToString(), newContact.FullName, newContact.Workemail, Contacts.SyncAction.NewOutlook.ToString(), organizationsText, "0");
				}
				Helper.LogDetails.LogMessage("SyncExplicitContacts -  Add New To Outlook Processed");
				Helper.LogDetails.LogMessage("SyncExplicitContacts -  Processing Sync List Add New To SYSPRO");
				// Pass four, new to SYSPRO. Creation needs a non-empty SYSPRO organization list,
				// otherwise code "4". After creating and linking, the Outlook item is re-read and
				// given the organizations SYSPRO now holds for the contact, so the two sides
				// agree.
				foreach (Contact outlookContact in this.NewSelOutlookContacts)
				{
					string organizationList = syspro.GetOrganizationList(outlookContact.Organizations);
					if (!string.IsNullOrEmpty(organizationList))
					{
						string sysproError = string.Empty;
						outlookContact.ContactIdGuidSetter = syspro.AddNewContact(outlookContact, organizationList, out sysproError);
						outlookContact.SYSPROError = sysproError;
						outlookContacts.LinkContactToSYSPRO(outlookContact.FullName, outlookContact.Workemail, outlookContact.ContactId, MainInstance.CompanyId, contactsFolder);
						Contact outlookContactExplicit = outlookContacts.GetContactExplicit(outlookContact.ContactId.ToString(), outlookContact.FullName, outlookContact.Workemail, contactsFolder);
						List<Contact> sysproContacts = syspro.GetSelectedContacts(outlookContact.FullName, outlookContact.Workemail, outlookContact.ContactId.ToString());
						if (sysproContacts.Count > 0)
						{
							// MergeListToString turns the organization list into the single text
							// value that the named-property setter takes.
							outlookContactExplicit.SetNamedProperty("Organizations", Helper.MergeListToString(sysproContacts[0].Organizations));
							outlookContacts.UpdateContact(outlookContactExplicit, contactsFolder);
						}
						this.WriteSyncExplicitResult(streamWriter, outlookContact.ContactId.ToString(), outlookContact.FullName, outlookContact.Workemail, Contacts.SyncAction.NewSYSPRO.ToString(), Helper.MergeListToString(outlookContact.Organizations), "0", outlookContact.SYSPROError);
					}
					else
					{
						this.WriteSyncExplicitResult(streamWriter, outlookContact.ContactId.ToString(), outlookContact.FullName, outlookContact.Workemail, Contacts.SyncAction.NewSYSPRO.ToString(), "", "4");
					}
				}
				Helper.LogDetails.LogMessage("SyncExplicitContacts -  Add New To SYSPRO Processed");
				Helper.LogDetails.LogMessage("SyncExplicitContacts -  Complete");
				result = this.CreateOutput("Sync Explicit Contacts Completed", true);
			}
			catch (Exception ex)
			{
				Helper.LogDetails.LogMessage("SyncExplicitContacts - Error -" + ex.Message);
				result = this.CreateOutput(ex.Message, false);
			}
			finally
			{
				if (MainInstance != null)
				{
					MainInstance.DisposeSYSPROInstance();
				}
				if (streamWriter != null)
				{
					Helper.LogDetails.LogMessage("SyncExplicitContacts - Closing StreamWriter");
					streamWriter.Close();
					Helper.LogDetails.LogMessage("SyncExplicitContacts - StreamWriter closed");
				}
				if (File.Exists(XmlContentPath) && !Helper.IsDevEnvironment)
				{
					File.Delete(XmlContentPath);
				}
			}
			return result;
		}

		/// <summary>
		/// Writes every SYSPRO contact and the one Outlook contact matching the optional Contact
		/// element's FullName, Email and ContactId, each dumped in full, so the host can show them
		/// side by side. Absent fields are passed as null to both lookups.
		/// </summary>
		public string CreateContactsCompareList(string XmlContentPath, string XmlExtendedPath)
		{
			StreamWriter streamWriter = null;
			SYSPROInstance MainInstance = null;
			string result;
			try
			{
				Helper.LogDetails.LogMessage("GetContactsForCompare - Started");
				XmlDocument xmlDocument = new XmlDocument();
				xmlDocument.XmlResolver = null;
				xmlDocument.Load(XmlContentPath);
				string operatorCode = this.GetXmlNodeInnerText(xmlDocument, "//SyncContacts/OperatorCode");
				string networkUserName = this.GetXmlNodeInnerText(xmlDocument, "//SyncContacts/NetworkUserName");
				string companyId = this.GetXmlNodeInnerText(xmlDocument, "//SyncContacts/CompanyId");
				string baseDirectory = this.GetXmlNodeInnerText(xmlDocument, "//SyncContacts/BaseDirectory");
				bool clientServer = bool.Parse(this.GetXmlNodeInnerText(xmlDocument, "//SyncContacts/ClientServer"));
				string servParameter = this.GetXmlNodeInnerText(xmlDocument, "//SyncContacts/ServParameter");
				string ipAddress = this.GetXmlNodeInnerText(xmlDocument, "//SyncContacts/IpAddress");
				string port = this.GetXmlNodeInnerText(xmlDocument, "//SyncContacts/Port");
				string impactIni = this.GetXmlNodeInnerText(xmlDocument, "//SyncContacts/ImpactIni");
				string impwrkIni = this.GetXmlNodeInnerText(xmlDocument, "//SyncContacts/ImpwrkIni");
				bool includeDebug = bool.Parse(this.GetXmlNodeInnerText(xmlDocument, "//SyncContacts/IncludeDebug"));
				string listFileName = this.GetXmlNodeInnerText(xmlDocument, "//SyncContacts/ListFileName");
				if (xmlDocument.SelectSingleNode("//SyncContacts/UseMAPI") != null)
				{
					Helper.UseMAPI = bool.Parse(xmlDocument.SelectSingleNode("//SyncContacts/UseMAPI").InnerText);
				}
				string organizations = string.Empty;
				if (xmlDocument.SelectSingleNode("//SyncContacts/SyncToOutlookList") != null)
				{
					organizations = xmlDocument.SelectSingleNode("//SyncContacts/SyncToOutlookList").InnerText;
				}
				string contactsFolder = null;
				if (xmlDocument.SelectSingleNode("//SyncContacts/ContactsFolder") != null)
				{
					contactsFolder = xmlDocument.SelectSingleNode("//SyncContacts/ContactsFolder").InnerText;
				}
				IOutlookContacts outlookContacts = null;
				if (Helper.UseMAPI)
				{
					outlookContacts = new OutlookContacts();
				}
				else
				{
					outlookContacts = new OutlookContacts2010();
				}
				if (contactsFolder == outlookContacts.GetDefaultFolder())
				{
					contactsFolder = string.Empty;
				}
				string fullName = null;
				string email = null;
				string contactId = null;
				if (xmlDocument.SelectSingleNode("//SyncContacts/Contact/FullName") != null)
				{
					// The existence check comes first, so the throwing helper cannot fail here.
					fullName = this.GetXmlNodeInnerText(xmlDocument, "//SyncContacts/Contact/FullName");
				}
				if (xmlDocument.SelectSingleNode("//SyncContacts/Contact/Email") != null)
				{
					email = xmlDocument.SelectSingleNode("//SyncContacts/Contact/Email").InnerText;
				}
				if (xmlDocument.SelectSingleNode("//SyncContacts/Contact/ContactId") != null)
				{
					contactId = xmlDocument.SelectSingleNode("//SyncContacts/Contact/ContactId").InnerText;
				}
				streamWriter = new StreamWriter(listFileName, false);
				Helper.LogDetails.LogMessage(string.Format("GetContactsForCompare - StreamWriter created to \"{0}\"", listFileName));
				streamWriter.WriteLine("; Temp file from .NET user control");
				streamWriter.WriteLine("; Tag             Text");
				Helper.LogDetails.LogMessage(string.Format("GetContactsForCompare - With Parameters ContactId: {0}, FullName: {1}, Email: {2}", contactId, fullName, email));
				MainInstance = new SYSPROInstance(operatorCode, networkUserName, companyId, baseDirectory, clientServer, ipAddress, servParameter, port, impactIni, impwrkIni, includeDebug, organizations);
				SYSPROContacts sysproContacts = new SYSPROContacts(MainInstance);
				// Several SYSPRO contacts may match, for example two contacts sharing a name when
				// no id is given; each gets its own SYSPROContact block.
				List<Contact> selectedContacts = sysproContacts.GetSelectedContacts(fullName, email, contactId);
				foreach (Contact contact in selectedContacts)
				{
					this.WriteFullContactToFile(contact, streamWriter, "SYSPRO");
				}
				Contact outlookContact = null;
				// The Outlook reader returns at most one contact; none means no Outlook block is
				// written.
				outlookContact = outlookContacts.GetContactExplicit(contactId, fullName, email, contactsFolder);
				if (outlookContact != null)
				{
					this.WriteFullContactToFile(outlookContact, streamWriter, "Outlook");
				}
				Helper.LogDetails.LogMessage("GetContactsForCompare - Complete");
				result = this.CreateOutput("File Containing Contacts For Compare Created", true);
			}
			catch (Exception ex)
			{
				result = this.CreateOutput(ex.Message, false);
			}
			finally
			{
				// Here the settings file is deleted before the writer is closed; both steps run on
				// success and failure.
				if (MainInstance != null)
				{
					MainInstance.DisposeSYSPROInstance();
				}
				if (File.Exists(XmlContentPath) && !Helper.IsDevEnvironment)
				{
					File.Delete(XmlContentPath);
				}
				if (streamWriter != null)
				{
					streamWriter.Close();
				}
			}
			return result;
		}

		/// <summary>
		/// Writes the names of the Outlook contact folders to the list file, one per line after a
		/// header and a blank line. Logging starts only once the settings are read, and the
		/// IncludeDebug element decides whether messages are written. On failure the exception is
		/// logged and rethrown rather than returned as failure XML, and the settings file is not
		/// deleted.
		/// </summary>
		public string GetContactsFolders(string XmlContentPath, string XmlExtendedPath)
		{
			string result;
			try
			{
				XmlDocument xmlDocument = new XmlDocument();
				xmlDocument.XmlResolver = null;
				xmlDocument.Load(XmlContentPath);
				string listFileName = this.GetXmlNodeInnerText(xmlDocument, "//SyncContacts/ListFileName");
				bool includeDebug = bool.Parse(this.GetXmlNodeInnerText(xmlDocument, "//SyncContacts/IncludeDebug"));
				if (xmlDocument.SelectSingleNode("//SyncContacts/UseMAPI") != null)
				{
					Helper.UseMAPI = bool.Parse(xmlDocument.SelectSingleNode("//SyncContacts/UseMAPI").InnerText);
				}
                Helper.LogDetails.LogFilePath = Path.GetTempPath() + "CMSSync_" + Environment.UserName + "_" + DateTime.Now.ToString("yyyy-MM-dd  hh-mm-ss") + ".txt";
                Helper.LogDetails.LoggingRequired = includeDebug;
				Helper.LogDetails.LogMessage("GetContactsFolders Called");
				Helper.LogDetails.LogMessage("XmlContentPath: " + XmlContentPath);
				Helper.LogDetails.LogMessage("XmlExtendedPath: " + XmlExtendedPath);
				IOutlookContacts outlookContacts = null;
				if (Helper.UseMAPI)
				{
					outlookContacts = new OutlookContacts();
				}
				else
				{
					outlookContacts = new OutlookContacts2010();
				}
				// The using block closes the file even when the folder enumeration throws.
				using (StreamWriter streamWriter = new StreamWriter(listFileName))
				{
					streamWriter.WriteLine("; Temp file from .NET user control");
					streamWriter.WriteLine("; FolderName");
					streamWriter.WriteLine("");
					foreach (string value in outlookContacts.GetContactsFolders(true))
					{
						streamWriter.WriteLine(value);
					}
					streamWriter.Close();
				}
				result = this.CreateOutput("Get Contacts Folders Completed", true);
			}
			catch (Exception ex)
			{
				Helper.LogDetails.LogMessage("Error GetContactsFolders: " + ex.ToString());
				throw ex;
			}
			return result;
		}

		/// <summary>
		/// Replaces both contact lists. Outlook contacts are read for the SYSPRO company and
		/// folder, and SYSPRO contacts come from the open instance. The list sizes are added to the
		/// running totals, so two calls without a reset count twice: 40 Outlook contacts give
		/// ContactsInOutlook 40 after one call and 80 after two, as in SyncAll.
		/// </summary>
		private void GetCompanyContacts(SYSPROInstance MainInstance, string ContactsFolder)
		{
			try
			{
				Helper.LogDetails.LogMessage("GetCompanyContacts - Method Started");
				IOutlookContacts outlookContacts = null;
				if (Helper.UseMAPI)
				{
					outlookContacts = new OutlookContacts();
				}
				else
				{
					outlookContacts = new OutlookContacts2010();
				}
				this.OutlookContactsList = new List<Contact>();
				this.OutlookContactsList = outlookContacts.GetContacts(MainInstance.CompanyId, ContactsFolder);
                Helper.ContactsInOutlook += OutlookContactsList.Count;
                this.SYSPROContactsList = new List<Contact>();
				SYSPROContacts sysproContacts = new SYSPROContacts(MainInstance);
				this.SYSPROContactsList = sysproContacts.GetContacts();
                Helper.ContactsInSYSPRO += SYSPROContactsList.Count;
                Helper.LogDetails.LogMessage("GetCompanyContacts - Method Complete");
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// Builds the reply string, for example
		/// &lt;ContactsResult&gt;&lt;Successful&gt;True&lt;/Successful&gt;&lt;Message&gt;Done&lt;/Message&gt;&lt;/ContactsResult&gt;.
		/// bool.ToString yields "True" or "False".
		/// </summary>
		private string CreateOutput(string Message, bool Successful)
		{
			try
			{
				StringBuilder stringBuilder = new StringBuilder();
				stringBuilder.Append("<ContactsResult>");
				stringBuilder.Append(string.Format("<Successful>{0}</Successful>", Successful.ToString()));
				// SecurityElement.Escape turns &, <, >, quotes and apostrophes into entities, so
				// an exception message such as "a<b" arrives as "a&lt;b" and keeps the reply
				// well-formed.
				stringBuilder.Append(string.Format("<Message>{0}</Message>", System.Security.SecurityElement.Escape(Message)));
				stringBuilder.Append("</ContactsResult>");
				return stringBuilder.ToString();
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// Queues one contact for a later pass and returns a result code: "0" when queued, "2" when
		/// the contact is not found, "3" for AllToSYSPRO with no full name, and "6" when the action
		/// is not handled for how the contact was identified. With an empty ContactId the lookup
		/// goes by name and email; otherwise it goes by id.
		/// </summary>
		private string AddToSyncContactLists(string ContactId, string FullName, string Email, Contacts.SyncAction CurrentAction, string Organizations, SYSPROInstance MainInstance, string ContactsFolder)
		{
			try
			{
				Helper.LogDetails.LogMessage(string.Format("SyncContact - {0} {1} {2} Started", ContactId, FullName, Email));
				IOutlookContacts outlookContacts = null;
				if (Helper.UseMAPI)
				{
					outlookContacts = new OutlookContacts();
				}
				else
				{
					outlookContacts = new OutlookContacts2010();
				}
				SYSPROContacts syspro = new SYSPROContacts(MainInstance);
				if (string.IsNullOrEmpty(ContactId))
				{
					Helper.LogDetails.LogMessage("ContactId is blank so use fullname");
					// Without an id, NewOutlook (and the Specific actions) fall out of this switch
					// and get "6".
					switch (CurrentAction)
					{
					case Contacts.SyncAction.AllToOutlook:
						{
							Contact sysproContact = null;
							// With several SYSPRO matches on name and email, only the first is
							// queued.
							List<Contact> list = syspro.GetSelectedContacts(FullName, Email, null);
							if (list.Count > 0)
							{
								sysproContact = list[0];
							}
							if (sysproContact != null)
							{
								this.SelectedSYSPROContacts.Add(sysproContact);
								return "0";
							}
							return "2";
						}
					case Contacts.SyncAction.AllToSYSPRO:
						{
							if (string.IsNullOrEmpty(FullName))
							{
								return "3";
							}
							Contact outlookContact = outlookContacts.GetContactExplicit(null, FullName, Email, ContactsFolder);
							if (outlookContact == null)
							{
								return "2";
							}
							if (!string.IsNullOrEmpty(Organizations))
							{
								// A semicolon-separated Organizations text replaces the Outlook
								// contact's own list; "A;B" becomes the two entries "A" and "B".
								outlookContact.Organizations = new List<string>(Organizations.Split(new char[]
								{
									';'
								}));
							}
							this.SelectedOutlookContacts.Add(outlookContact);
							return "0";
						}
					case Contacts.SyncAction.NewSYSPRO:
						{
							Helper.LogDetails.LogMessage("NewSYSPRO Action Executing");
							Contact outlookContactToAdd = null;
							// The whole Organizations text is inserted as one first entry, even
							// when it contains semicolons. For example, an existing ["X"] with
							// "A;B" becomes ["A;B", "X"]. A null list is left as it is.
							outlookContactToAdd = outlookContacts.GetContactExplicit(ContactId, FullName, Email, ContactsFolder);
							if (outlookContactToAdd != null)
							{
								Helper.LogDetails.LogMessage("OutlookContactToAdd found...");
								if (outlookContactToAdd.Organizations != null)
								{
									outlookContactToAdd.Organizations.Insert(0, Organizations);
								}
								this.NewSelOutlookContacts.Add(outlookContactToAdd);
								return "0";
							}
							Helper.LogDetails.LogMessage("OutlookContactToAdd is null...");
							return "2";
						}
					}
				}
				else
				{
					Helper.LogDetails.LogMessage("ContactId is not blank so try use it: '" + ContactId + "'");
					// With an id, NewSYSPRO is not handled and returns "6". Here AllToSYSPRO does
					// not apply the item's Organizations.
					switch (CurrentAction)
					{
					case Contacts.SyncAction.AllToOutlook:
						{
							List<Contact> list = syspro.GetSelectedContacts(null, null, ContactId);
							if (list.Count > 0)
							{
								this.SelectedSYSPROContacts.Add(list[0]);
								return "0";
							}
							return "2";
						}
					case Contacts.SyncAction.AllToSYSPRO:
						{
							Contact outlookContact = outlookContacts.GetContactExplicit(ContactId, FullName, Email, ContactsFolder);
							if (outlookContact != null)
							{
								this.SelectedOutlookContacts.Add(outlookContact);
								return "0";
							}
							return "2";
						}
					case Contacts.SyncAction.NewOutlook:
						{
							List<Contact> list = syspro.GetSelectedContacts(null, null, ContactId);
							if (list.Count > 0)
							{
								this.NewSelSYSPROContacts.Add(list[0]);
								return "0";
							}
							return "2";
						}
					}
				}
				// Reached only when the switch for the chosen identification has no case for the
				// action.
				Helper.LogDetails.LogMessage("No contact was found for the given action: Error Code 6 returned.");
				return "6";
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// Classifies every SYSPRO contact against the Outlook lookups, chooses an action from the
		/// policies, and writes one record per contact. It then writes records for Outlook-only
		/// contacts and appends the summary. A SYSPRO id found in the linked lookup gives InSynch
		/// or OutOfSynch, depending on Contact.Compare. A full name found among unlinked Outlook
		/// contacts gives Unlinked, or UnlinkedMultiple when two or more share it. Anything else is
		/// CMSOnly. The status is stamped on the Outlook side as well.
		/// </summary>
		private void CreateContactListFile(string Filename, SYSPROContacts _syspro, Contacts.SYSPROToOutlook SYSPROToOutlook, Contacts.SyncToCms SyncToCms, Contacts.SyncToCmsAllowNew SyncToCmsAllowNew, Contacts.SyncToCmsAllowChg SyncToCmsAllowChg, Contacts.SyncDuplicates SyncDuplicates, Contacts.SyncLinked SyncLinked)
		{
			StreamWriter streamWriter = null;
			try
			{
				Helper.LogDetails.LogMessage("CreateContactListFile - Method Started");
				Dictionary<Guid, Contact> LinkedContactsLookup = null;
				Dictionary<string, List<Contact>> UnlinkedContactsLookup = null;
				this.BuildUpOutlookContactsLookup(out LinkedContactsLookup, out UnlinkedContactsLookup);
				streamWriter = new StreamWriter(Filename, false);
				Helper.LogDetails.LogMessage(string.Format("CreateContactListFile - StreamWriter created to \"{0}\"", Filename));
				streamWriter.WriteLine("; Temp file from .NET user control");
				streamWriter.WriteLine("; Tag             Text");
				foreach (Contact contact in this.SYSPROContactsList)
				{
					if (LinkedContactsLookup.ContainsKey(contact.ContactId))
					{
						if (!contact.Compare(LinkedContactsLookup[contact.ContactId]))
						{
							contact.LinkedStatus = ContactLinkedStatus.OutOfSynch;
							LinkedContactsLookup[contact.ContactId].LinkedStatus = ContactLinkedStatus.OutOfSynch;
						}
						else
						{
							contact.LinkedStatus = ContactLinkedStatus.InSynch;
							LinkedContactsLookup[contact.ContactId].LinkedStatus = ContactLinkedStatus.InSynch;
						}
					}
					else if (UnlinkedContactsLookup.ContainsKey(contact.FullName))
					{
						if (UnlinkedContactsLookup[contact.FullName].Count == 1)
						{
							contact.LinkedStatus = ContactLinkedStatus.Unlinked;
							UnlinkedContactsLookup[contact.FullName][0].LinkedStatus = ContactLinkedStatus.Unlinked;
						}
						else
						{
							contact.LinkedStatus = ContactLinkedStatus.UnlinkedMultiple;
							// When several Outlook contacts share the name, each is marked
							// Unlinked, which keeps them out of the Outlook-only pass below.
							foreach (Contact unlinkedContact in UnlinkedContactsLookup[contact.FullName])
							{
								unlinkedContact.LinkedStatus = ContactLinkedStatus.Unlinked;
							}
						}
					}
					else
					{
						contact.LinkedStatus = ContactLinkedStatus.CMSOnly;
					}
					// Worked example: OutOfSynch with SyncLinked OutlookToOverwriteCMS, SyncToCms
					// 0 and SyncToCmsAllowChg 0 gives SyncToCMS. Changing SyncToCmsAllowChg to 1
					// leaves the action at None.
					ContactAction action = ContactAction.None;
					string resolveReason = null;
					switch (contact.LinkedStatus)
					{
                        case ContactLinkedStatus.InSynch:
                            action = ContactAction.None;
					        break;
					    case ContactLinkedStatus.OutOfSynch:
						{
							if (SyncLinked == Contacts.SyncLinked.OutlookToOverwriteCMS)
							{
								if (Contacts.SyncToCms.AllowSyncAll == SyncToCms && Contacts.SyncToCmsAllowChg.Allow == SyncToCmsAllowChg)
								{
									action = ContactAction.SyncToCMS;
								}
							}
							else if (SyncLinked == Contacts.SyncLinked.CMSToOverwriteOutlook && (Contacts.SYSPROToOutlook.AllowSyncAll == SYSPROToOutlook || Contacts.SYSPROToOutlook.UseOrgList == SYSPROToOutlook))
							{
								action = ContactAction.SyncToOutlook;
							}
							break;
						}
					case ContactLinkedStatus.CMSOnly:
						if (Contacts.SYSPROToOutlook.AllowSyncAll == SYSPROToOutlook || Contacts.SYSPROToOutlook.UseOrgList == SYSPROToOutlook)
						{
							action = ContactAction.AddNewContactToOutlook;
						}
						break;
					case ContactLinkedStatus.OutlookOnly:
						break;
					// A name shared by several Outlook contacts cannot be matched automatically.
					// It is always written as "Resolve3".
					case ContactLinkedStatus.UnlinkedMultiple:
						action = ContactAction.Resolve;
						resolveReason = "3";
						break;
					// When sync to Outlook is allowed, the duplicates policy decides. Merge
					// prefers overwriting Outlook and falls back to SyncToCMS only when SYSPRO
					// changes are allowed. When sync to Outlook is not allowed, SyncToCMS is the
					// only possible action.
					case ContactLinkedStatus.Unlinked:
						if (Contacts.SYSPROToOutlook.AllowSyncAll == SYSPROToOutlook || Contacts.SYSPROToOutlook.UseOrgList == SYSPROToOutlook)
						{
							switch (SyncDuplicates)
							{
							case Contacts.SyncDuplicates.AllowDuplicatesInOutlook:
								action = ContactAction.AddNewContactToOutlook;
								break;
							case Contacts.SyncDuplicates.Merge:
								if (Contacts.SyncLinked.CMSToOverwriteOutlook == SyncLinked)
								{
									action = ContactAction.SyncToOutlook;
								}
								else if (Contacts.SyncToCms.AllowSyncAll == SyncToCms && Contacts.SyncToCmsAllowChg.Allow == SyncToCmsAllowChg)
								{
									action = ContactAction.SyncToCMS;
								}
								break;
							case Contacts.SyncDuplicates.Prompt:
								action = ContactAction.Prompt;
								break;
							}
						}
						else if (Contacts.SyncToCms.AllowSyncAll == SyncToCms && Contacts.SyncToCmsAllowChg.Allow == SyncToCmsAllowChg)
						{
							action = ContactAction.SyncToCMS;
						}
						break;
					}
					this.WriteContactToFile(contact, streamWriter, action, resolveReason);
				}
				// Only Outlook contacts whose status is OutlookOnly are written here; those
				// stamped above are skipped. Adding to SYSPRO needs all three SYSPRO flags at
				// Allow and an organization list that GetOrganizationList resolves. An empty or
				// unresolved list gives "Resolve0", and any flag not at Allow leaves None.
				foreach (List<Contact> unlinkedContacts in UnlinkedContactsLookup.Values)
				{
					foreach (Contact outlookContact in unlinkedContacts)
					{
						if (outlookContact.LinkedStatus == ContactLinkedStatus.OutlookOnly)
						{
							ContactAction outlookAction = ContactAction.None;
							string outlookResolveReason = null;
							if (Contacts.SyncToCms.AllowSyncAll == SyncToCms && Contacts.SyncToCmsAllowChg.Allow == SyncToCmsAllowChg && Contacts.SyncToCmsAllowNew.Allow == SyncToCmsAllowNew)
							{
								if (outlookContact.Organizations.Count == 0)
								{
									outlookAction = ContactAction.Resolve;
									outlookResolveReason = "0";
								}
								else if (string.IsNullOrEmpty(_syspro.GetOrganizationList(outlookContact.Organizations)))
								{
									outlookAction = ContactAction.Resolve;
									outlookResolveReason = "0";
								}
								else
								{
									outlookAction = ContactAction.AddNewContactToCMS;
								}
							}
							this.WriteContactToFile(outlookContact, streamWriter, outlookAction, outlookResolveReason);
						}
					}
				}
				Helper.LogDetails.LogMessage("CreateContactListFile - Writing Summary");
				// The status totals in the summary were counted while the records were written, by
				// IsSYSPROContact, so they match the records in this file.
				this.WriteGetContactsSummary(streamWriter);
				Helper.LogDetails.LogMessage("CreateContactListFile - Method Complete");
			}
			catch (Exception ex)
			{
				throw ex;
			}
			finally
			{
				if (streamWriter != null)
				{
					streamWriter.Close();
				}
				Helper.LogDetails.LogMessage("CreateContactListFile - StreamWriter Closed");
			}
		}

		/// <summary>
		/// Splits the Outlook contacts into two lookups. Contacts whose id exists in SYSPRO are
		/// keyed by that id. Contacts with no id, or with an id SYSPRO lacks, are grouped by full
		/// name. For example, two unlinked "Ann Lee" contacts give one key holding a list of two.
		/// Contacts with a blank full name are only logged.
		/// </summary>
		private void BuildUpOutlookContactsLookup(out Dictionary<Guid, Contact> LinkedContactsLookup, out Dictionary<string, List<Contact>> UnlinkedContactsLookup)
		{
			try
			{
				Helper.LogDetails.LogMessage("BuildUpOutlookContactsLookup - Method Started");
				LinkedContactsLookup = new Dictionary<Guid, Contact>();
				UnlinkedContactsLookup = new Dictionary<string, List<Contact>>();
				List<Guid> sysproContactIds = new List<Guid>();
				foreach (Contact sysproContact in this.SYSPROContactsList)
				{
					sysproContactIds.Add(sysproContact.ContactId);
				}
				foreach (Contact outlookContact in this.OutlookContactsList)
				{
					if (outlookContact.ContactId != Guid.Empty)
					{
						// When a second Outlook contact has an id already in the lookup, it is
						// skipped entirely; it enters neither lookup.
						if (!LinkedContactsLookup.ContainsKey(outlookContact.ContactId))
						{
							if (sysproContactIds.Contains(outlookContact.ContactId))
							{
								LinkedContactsLookup.Add(outlookContact.ContactId, outlookContact);
							}
							else if (!string.IsNullOrEmpty(outlookContact.FullName))
							{
								if (UnlinkedContactsLookup.ContainsKey(outlookContact.FullName))
								{
									UnlinkedContactsLookup[outlookContact.FullName].Add(outlookContact);
								}
								else
								{
									UnlinkedContactsLookup.Add(outlookContact.FullName, new List<Contact>
									{
										outlookContact
									});
								}
							}
							else
							{
								Helper.LogDetails.LogMessage("BuildUpOutlookContactsLookup - Contact with Id " + outlookContact.ContactId.ToString() + " has a blank fullname.");
							}
						}
					}
					else if (!string.IsNullOrEmpty(outlookContact.FullName))
					{
						if (UnlinkedContactsLookup.ContainsKey(outlookContact.FullName))
						{
							UnlinkedContactsLookup[outlookContact.FullName].Add(outlookContact);
						}
						else
						{
							UnlinkedContactsLookup.Add(outlookContact.FullName, new List<Contact>
							{
								outlookContact
							});
						}
					}
					else
					{
						Helper.LogDetails.LogMessage("BuildUpOutlookContactsLookup - Contact has a blank fullname.");
					}
				}
				Helper.LogDetails.LogMessage("BuildUpOutlookContactsLookup - Method Complete");
			}
			catch (Exception ex)
			{
				Helper.LogDetails.LogMessage("BuildUpOutlookContactsLookup ERROR - " + ex.Message);
				throw ex;
			}
		}

		/// <summary>
		/// Record writer used by the sync-all phases. In this layout the Action tag carries the
		/// linked status and the Status tag carries the text passed in. "Resolve" with reason "3"
		/// becomes "Resolve3". Any non-empty reason adds one to ContactsRequiringResolve. No
		/// ContactId line is written.
		/// </summary>
		private void WriteContactToFile(Contact contact, StreamWriter fileWriter, string Status, string ResolveReason)
		{
			try
			{
				fileWriter.WriteLine("");
				// PadRight(18) fixes the tag column at 18 characters, so "Contact" is followed by
				// 11 spaces and then the value.
				fileWriter.WriteLine("Contact".PadRight(18) + contact.FullName);
				// IsSYSPROContact also increases a status counter, so these records add to the
				// comparison totals as well.
				fileWriter.WriteLine("SYSPROContact".PadRight(18) + this.IsSYSPROContact(contact.LinkedStatus));
				fileWriter.WriteLine("OutlookContact".PadRight(18) + this.IsOutlookContact(contact.LinkedStatus));
				fileWriter.WriteLine("Title".PadRight(18) + contact.Title);
				fileWriter.WriteLine("FirstName".PadRight(18) + contact.FirstName);
				fileWriter.WriteLine("LastName".PadRight(18) + contact.LastName);
				fileWriter.WriteLine("Organization".PadRight(18) + Helper.MergeListToString(contact.Organizations));
				fileWriter.WriteLine("WorkPhone".PadRight(18) + contact.Workphonenumber);
				fileWriter.WriteLine("HomePhone".PadRight(18) + contact.Homephonenumber);
				fileWriter.WriteLine("MobileCell".PadRight(18) + contact.Mobilecell);
				fileWriter.WriteLine("Email".PadRight(18) + contact.Workemail);
				fileWriter.WriteLine("Department".PadRight(18) + contact.Department);
				fileWriter.WriteLine("Action".PadRight(18) + contact.LinkedStatus.ToString());
				if (Status == "Resolve")
				{
					Status += ResolveReason;
				}
				if (!string.IsNullOrEmpty(Status))
				{
					fileWriter.WriteLine("Status".PadRight(18) + Status);
				}
				if (!string.IsNullOrEmpty(ResolveReason))
				{
					Helper.ContactsRequiringResolve++;
				}
				fileWriter.WriteLine("End");
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// Record writer for the comparison list. Unlike the string overload, it writes ContactId,
		/// puts the linked status under Status and the action under Action. For example, Resolve
		/// with reason "0" is written "Resolve0" and adds one to ContactsActionResolve.
		/// </summary>
		private void WriteContactToFile(Contact contact, StreamWriter fileWriter, ContactAction action, string ResolveReason)
		{
			try
			{
				fileWriter.WriteLine("");
				fileWriter.WriteLine("Contact".PadRight(18) + contact.FullName);
				fileWriter.WriteLine("ContactId".PadRight(18) + contact.ContactId.ToString());
				fileWriter.WriteLine("SYSPROContact".PadRight(18) + this.IsSYSPROContact(contact.LinkedStatus));
				fileWriter.WriteLine("OutlookContact".PadRight(18) + this.IsOutlookContact(contact.LinkedStatus));
				fileWriter.WriteLine("Title".PadRight(18) + contact.Title);
				fileWriter.WriteLine("FirstName".PadRight(18) + contact.FirstName);
				fileWriter.WriteLine("LastName".PadRight(18) + contact.LastName);
				fileWriter.WriteLine("Organization".PadRight(18) + Helper.MergeListToString(contact.Organizations));
				fileWriter.WriteLine("WorkPhone".PadRight(18) + contact.Workphonenumber);
				fileWriter.WriteLine("HomePhone".PadRight(18) + contact.Homephonenumber);
				fileWriter.WriteLine("MobileCell".PadRight(18) + contact.Mobilecell);
				fileWriter.WriteLine("Email".PadRight(18) + contact.Workemail);
				fileWriter.WriteLine("Department".PadRight(18) + contact.Department);
				fileWriter.WriteLine("Status".PadRight(18) + contact.LinkedStatus.ToString());
				string value = action.ToString();
				if (action == ContactAction.Resolve)
				{
					value += ResolveReason;
				}
				fileWriter.WriteLine("Action".PadRight(18) + value);
				fileWriter.WriteLine("End");
				// Exactly one action counter rises per record. These totals feed the None to
				// NewContactsOutlk lines of WriteGetContactsSummary.
				switch (action)
				{
				case ContactAction.None:
					Helper.ContactsActionNone++;
					break;
				case ContactAction.SyncToOutlook:
					Helper.ContactsActionSyncToOutlook++;
					break;
				case ContactAction.SyncToCMS:
					Helper.ContactsActionSyncToCMS++;
					break;
				case ContactAction.AddNewContactToOutlook:
					Helper.ContactsActionAddNewContactToOutlook++;
					break;
				case ContactAction.AddNewContactToCMS:
					Helper.ContactsActionAddNewContactToCMS++;
					break;
				case ContactAction.Prompt:
					Helper.ContactsActionPrompt++;
					break;
				case ContactAction.Resolve:
					Helper.ContactsActionResolve++;
					break;
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}
		/// <summary>
		/// "Yes" for every status that implies an Outlook item exists; CMSOnly and any unnamed
		/// value give "No". It has no side effects.
		/// </summary>
		private string IsOutlookContact(ContactLinkedStatus status)
		{
			string result;
			try
			{
				switch (status)
				{
				case ContactLinkedStatus.InSynch:
				case ContactLinkedStatus.OutOfSynch:
				case ContactLinkedStatus.OutlookOnly:
				case ContactLinkedStatus.UnlinkedMultiple:
				case ContactLinkedStatus.Unlinked:
					result = "Yes";
					return result;
				}
				result = "No";
			}

			catch(Exception ex)
			{
				throw ex;
			}
			return result;
		}

		/// <summary>
		/// Besides answering whether SYSPRO holds the contact, it increases the matching status
		/// counter. Each call therefore counts once, and it is called once per written record.
		/// OutlookOnly gives "No" but is still counted; unnamed values give "No" and are not
		/// counted.
		/// </summary>
		private string IsSYSPROContact(ContactLinkedStatus status)
		{
			string result;
			try
			{
				switch (status)
				{
				case ContactLinkedStatus.InSynch:
                    Helper.ContactsInSynch++;
					result = "Yes";
					return result;
					
				case ContactLinkedStatus.OutOfSynch:
					Helper.ContactsOutOfSynch++;
					result = "Yes";
					return result;
					
				case ContactLinkedStatus.CMSOnly:
					Helper.ContactsSYSPROOnly++;
					result = "Yes";
					return result;
					
				case ContactLinkedStatus.OutlookOnly:
					Helper.ContactsOutlookOnly++;
					result = "No";
					return result;
					
				case ContactLinkedStatus.UnlinkedMultiple:
					Helper.ContactsUnlinkedMultiple++;
					result = "Yes";
					return result;
					
				case ContactLinkedStatus.Unlinked:
					Helper.ContactsUnlinked++;
					result = "Yes";
					return result;
				}
				result = "No";
			}
			catch(Exception ex)
			{
				throw ex;
			}
			return result;
		}

		/// <summary>
		/// SYSPRO-to-Outlook phase of SyncAll. It builds the lookups from the current lists and
		/// hands the work to the Outlook reader according to the duplicates policy. Contacts that
		/// Merge cannot match are written as "Resolve3", and contacts that Prompt reports are
		/// written with status "Duplicate". A policy value outside the enum does nothing.
		/// </summary>
		private void AllowSyncAllToOutlook(SYSPROInstance MainInstance, Contacts.SyncDuplicates SyncDuplicates, Contacts.SyncLinked SyncLinked, StreamWriter writer, string ContactsFolder)
		{
			try
			{
				Helper.LogDetails.LogMessage("AllowSyncAllToOutlook - Method Started");
				Dictionary<Guid, Contact> LinkedContactsLookup = null;
				Dictionary<string, List<Contact>> UnlinkedContactsLookup = null;
				this.BuildUpOutlookContactsLookup(out LinkedContactsLookup, out UnlinkedContactsLookup);
				IOutlookContacts outlookContacts = null;
				if (Helper.UseMAPI)
				{
					outlookContacts = new OutlookContacts();
				}
				else
				{
					outlookContacts = new OutlookContacts2010();
				}
				switch (SyncDuplicates)
				{
				case Contacts.SyncDuplicates.AllowDuplicatesInOutlook:
					Helper.LogDetails.LogMessage("AllowSyncAllToOutlook - SyncDuplicates Switch - AllowDuplicatesInOutlook Selected");
					outlookContacts.AddNewContacts(this.SYSPROContactsList, LinkedContactsLookup, SyncLinked, ContactsFolder);
					break;
				case Contacts.SyncDuplicates.Merge:
					{
						Helper.LogDetails.LogMessage("AllowSyncAllToOutlook - SyncDuplicates Switch - Merge Selected");
						List<Contact> unresolvedContacts = outlookContacts.UpdateContacts(this.SYSPROContactsList, LinkedContactsLookup, UnlinkedContactsLookup, SyncLinked, ContactsFolder);
						foreach (Contact unresolvedContact in unresolvedContacts)
						{
                            WriteContactToFile(unresolvedContact, writer, "Resolve", "3");
						}
						break;
					}
				case Contacts.SyncDuplicates.Prompt:
					{
						Helper.LogDetails.LogMessage("AllowSyncAllToOutlook - SyncDuplicates Switch - Prompt Selected");
						List<Contact> duplicateContacts = null;
						duplicateContacts = outlookContacts.UpdateContactsPrompt(this.SYSPROContactsList, LinkedContactsLookup, UnlinkedContactsLookup, ContactsFolder);
						if (duplicateContacts.Count > 0)
						{
							foreach (Contact duplicateContact in duplicateContacts)
							{
                                // A null reason means these records do not count toward
                                // ContactsRequiringResolve.
                                WriteContactToFile(duplicateContact, writer, "Duplicate", null);
                            }
						}
						break;
					}
				}
				Helper.LogDetails.LogMessage("AllowSyncAllToOutlook - Method Complete");
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// Outlook-to-SYSPRO phase of SyncAll, run only when SyncToCmsAllowChg is Allow. An
		/// unlinked Outlook contact with a SYSPRO namesake is linked to it. If that SYSPRO id is
		/// already linked, "Resolve2" is written; if linking fails, "Resolve1"; otherwise SYSPRO is
		/// updated from Outlook. A contact with no namesake is created in SYSPRO when new contacts
		/// are allowed and its organizations resolve, else "Resolve1". Linked pairs are then pushed
		/// from Outlook to SYSPRO when SyncLinked is OutlookToOverwriteCMS.
		/// </summary>
		private void AllowSyncAllToCMS(SYSPROInstance MainInstance, Contacts.SyncToCmsAllowNew SyncToCmsAllowNew, Contacts.SyncToCmsAllowChg SyncToCmsAllowChg, Contacts.SyncLinked SyncLinked, StreamWriter writer, string ContactsFolder)
		{
			try
			{
				if (SyncToCmsAllowChg == Contacts.SyncToCmsAllowChg.Allow)
				{
					Helper.LogDetails.LogMessage("AllowSyncAllToCMS - SyncToCmsAllowChg Switch - Allow Selected");
					Dictionary<Guid, Contact> LinkedContactsLookup = null;
					Dictionary<string, List<Contact>> UnlinkedContactsLookup = null;
					this.BuildUpOutlookContactsLookup(out LinkedContactsLookup, out UnlinkedContactsLookup);
					IOutlookContacts outlookContacts = null;
					if (Helper.UseMAPI)
					{
						outlookContacts = new OutlookContacts();
					}
					else
					{
						outlookContacts = new OutlookContacts2010();
					}
					SYSPROContacts syspro = new SYSPROContacts(MainInstance);
					foreach (List<Contact> unlinkedContacts in UnlinkedContactsLookup.Values)
					{
						foreach (Contact contact in unlinkedContacts)
						{
							if (this.SYSPROContactsList.Exists((Contact item) => item.FullName == contact.FullName))
							{
								// A single Outlook contact with this name is linked to the first
								// SYSPRO contact that has the same name.
								if (unlinkedContacts.Count == 1)
								{
									Guid sysproContactId = this.SYSPROContactsList.Find((Contact item) => item.FullName == contact.FullName).ContactId;
									if (!LinkedContactsLookup.ContainsKey(sysproContactId))
									{
										// LinkContactToSYSPRO returns whether the link was made.
										// Success adopts the SYSPRO id; failure sets Guid.Empty,
										// which leads to "Resolve1". No email is passed in this
										// case.
										contact.ContactId = outlookContacts.LinkContactToSYSPRO(contact.FullName, null, sysproContactId, MainInstance.CompanyId, ContactsFolder) ? sysproContactId : Guid.Empty;
										if (contact.ContactId == Guid.Empty)
										{
											this.WriteContactToFile(contact, writer, "Resolve", "1");
										}
										else
										{
											syspro.UpdateSYSPROContact(contact);
										}
									}
									else
									{
										this.WriteContactToFile(contact, writer, "Resolve", "2");
									}
								}
								else
								{
									// When several Outlook contacts share the name, each SYSPRO
									// namesake is tried in turn. One already linked writes
									// "Resolve2" for this Outlook contact; otherwise the link call
									// uses the namesake's own name, email and id.
									List<Contact> matchingContacts = this.SYSPROContactsList.FindAll((Contact item) => item.FullName == contact.FullName);
									foreach (Contact matchingContact in matchingContacts)
									{
										if (!LinkedContactsLookup.ContainsKey(matchingContact.ContactId))
										{
											outlookContacts.LinkContactToSYSPRO(matchingContact.FullName, matchingContact.Workemail, matchingContact.ContactId, MainInstance.CompanyId, ContactsFolder);
											if (contact.ContactId == Guid.Empty)
											{
												this.WriteContactToFile(contact, writer, "Resolve", "1");
											}
											else
											{
												syspro.UpdateSYSPROContact(contact);
											}
										}
										else
										{
											this.WriteContactToFile(contact, writer, "Resolve", "2");
										}
									}
								}
							}
							else if (SyncToCmsAllowNew == Contacts.SyncToCmsAllowNew.Allow)
							{
								Helper.LogDetails.LogMessage("AllowSyncAllToCMS - SyncToCmsAllowNew Switch - Allow Selected");
								string organizationList = syspro.GetOrganizationList(contact.Organizations);
								if (!string.IsNullOrEmpty(organizationList))
								{
									string sysproError = string.Empty;
									// The new SYSPRO id comes back through ContactIdGuidSetter and
									// is then stamped onto the Outlook item by the link call.
									contact.ContactIdGuidSetter = syspro.AddNewContact(contact, organizationList, out sysproError);
									contact.SYSPROError = sysproError;
									outlookContacts.LinkContactToSYSPRO(contact.FullName, contact.Workemail, contact.ContactId, MainInstance.CompanyId, ContactsFolder);
								}
								else
								{
									this.WriteContactToFile(contact, writer, "Resolve", "1");
								}
							}
						}
					}
					// Every linked Outlook contact overwrites its SYSPRO counterpart. The contact
					// is fetched again from OutlookContactsList by id, and that instance is the
					// one sent.
					if (SyncLinked == Contacts.SyncLinked.OutlookToOverwriteCMS)
					{
						Helper.LogDetails.LogMessage("AllowSyncAllToCMS - SyncLinked Switch - OutlookToOverwriteCMS Selected");
						foreach (Contact LinkedContact in LinkedContactsLookup.Values)
						{
							if (LinkedContact.ContactId == Guid.Empty)
							{
								this.WriteContactToFile(LinkedContact, writer, "Resolve", "1");
							}
							else
							{
								syspro.UpdateSYSPROContact(this.OutlookContactsList.Find((Contact item) => item.ContactId == LinkedContact.ContactId));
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
		/// Closing block of the comparison file, from ":Summary" to "SummaryEnd". It prints the
		/// totals gathered since CreateContactList reset them: list sizes, then status counts, then
		/// action counts.
		/// </summary>
		private void WriteGetContactsSummary(StreamWriter writer)
		{
			try
			{
				writer.WriteLine("");
				writer.WriteLine(":Summary");
				writer.WriteLine("TotalOutlook".PadRight(18) + Helper.ContactsInOutlook);
				writer.WriteLine("TotalCMS".PadRight(18) + Helper.ContactsInSYSPRO);
				writer.WriteLine("OutlookOnly".PadRight(18) + Helper.ContactsOutlookOnly);
				writer.WriteLine("CMSOnly".PadRight(18) + Helper.ContactsSYSPROOnly);
				writer.WriteLine("InSync".PadRight(18) + Helper.ContactsInSynch);
				writer.WriteLine("OutOfSync".PadRight(18) + Helper.ContactsOutOfSynch);
				writer.WriteLine("UnlinkedMultiple".PadRight(18) + Helper.ContactsUnlinkedMultiple);
				writer.WriteLine("Unlinked".PadRight(18) + Helper.ContactsUnlinked);
				writer.WriteLine("None".PadRight(18) + Helper.ContactsActionNone);
				writer.WriteLine("Prompt".PadRight(18) + Helper.ContactsActionPrompt);
				writer.WriteLine("Resolve".PadRight(18) + Helper.ContactsActionResolve);
				writer.WriteLine("SyncToCMS".PadRight(18) + Helper.ContactsActionSyncToCMS);
				writer.WriteLine("SyncToOutlook".PadRight(18) + Helper.ContactsActionSyncToOutlook);
				writer.WriteLine("NewContactsCMS".PadRight(18) + Helper.ContactsActionAddNewContactToCMS);
				writer.WriteLine("NewContactsOutlk".PadRight(18) + Helper.ContactsActionAddNewContactToOutlook);
				writer.WriteLine("SummaryEnd");
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// Closing block of the SyncAll file, in the same ":Summary" to "SummaryEnd" layout, with
		/// the six sync-all counters.
		/// </summary>
		private void WriteSyncAllSummary(StreamWriter writer)
		{
			try
			{
				writer.WriteLine("");
				writer.WriteLine(":Summary");
				writer.WriteLine("AddedToOutlook".PadRight(18) + Helper.ContactsAddedToOutlook);
				writer.WriteLine("AddedToCMS".PadRight(18) + Helper.ContactsAddedToCMS);
				writer.WriteLine("OWWithOutlook".PadRight(18) + Helper.CMSContactsOverwrittenWithOutlook);
				writer.WriteLine("OWWithCMS".PadRight(18) + Helper.OutlookContactsOverwrittenWithCMS);
				writer.WriteLine("RequiringPrompt".PadRight(18) + Helper.ContactsRequiringPrompt);
				writer.WriteLine("RequiringResolve".PadRight(18) + Helper.ContactsRequiringResolve);
				writer.WriteLine("SummaryEnd");
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// Writes one SyncExplicitContacts result record. A non-empty SYSPRO error overrides the
		/// given code: the record shows ErrorCode "11" followed by an ErrorText line, even when the
		/// caller passed "0".
		/// </summary>
		private void WriteSyncExplicitResult(StreamWriter writer, string ContactId, string FullName, string Email, string Action, string Organizations, string ErrorCode, string SYSPROError)
		{
			try
			{
				writer.WriteLine("");
				writer.WriteLine("ContactId".PadRight(18) + ContactId);
				writer.WriteLine("FullName".PadRight(18) + FullName);
				writer.WriteLine("Email".PadRight(18) + Email);
				writer.WriteLine("Organizations".PadRight(18) + Organizations);
				writer.WriteLine("SyncAction".PadRight(18) + Action);
				if (string.IsNullOrEmpty(SYSPROError))
				{
					writer.WriteLine("ErrorCode".PadRight(18) + ErrorCode);
				}
				else
				{
					writer.WriteLine("ErrorCode".PadRight(18) + "11");
					writer.WriteLine("ErrorText".PadRight(18) + SYSPROError);
				}
				writer.WriteLine("End");
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// Passes an empty SYSPRO error, so the given ErrorCode is written as it is.
		/// </summary>
		private void WriteSyncExplicitResult(StreamWriter writer, string ContactId, string FullName, string Email, string Action, string Organizations, string ErrorCode)
		{
			try
			{
				this.WriteSyncExplicitResult(writer, ContactId, FullName, Email, Action, Organizations, ErrorCode, string.Empty);
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// Dumps every public property of the contact through reflection under a header such as
		/// "SYSPROContact" or "OutlookContact", with names padded to 40 characters. Properties
		/// whose name contains "Description" are left out, and so is ContactIdGuidSetter.
		/// Organizations is merged into one string. Reflection does not guarantee the order of
		/// properties, so the host should match lines by tag rather than by position.
		/// </summary>
		private void WriteFullContactToFile(Contact contact, StreamWriter fileWriter, string OutlookSYSPRO)
		{
			try
			{
				fileWriter.WriteLine(OutlookSYSPRO + "Contact");
				PropertyInfo[] properties = contact.GetType().GetProperties();
				foreach (PropertyInfo propertyInfo in properties)
				{
					if (!propertyInfo.Name.Contains("Description"))
					{
						if (propertyInfo.Name == "Organizations" )
						{
							fileWriter.WriteLine(propertyInfo.Name.PadRight(40) + Helper.MergeListToString(propertyInfo.GetValue(contact, null) as List<string>));
						}
						else if (propertyInfo.Name != "ContactIdGuidSetter")
						{
							fileWriter.WriteLine(propertyInfo.Name.PadRight(40) + propertyInfo.GetValue(contact, null));
						}
					}
				}
				fileWriter.WriteLine("End");
				fileWriter.WriteLine("");
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// Reads a required element. The XPath is evaluated relative to the node given, which lets
		/// the same helper read "Action" inside a Values block. A missing element raises an
		/// XmlException that names the path, and callers report that text as the failure message.
		/// </summary>
		private string GetXmlNodeInnerText(XmlNode xmlNode, string XPath)
		{
			try
			{
				if (xmlNode.SelectSingleNode(XPath) != null)
				{
					return xmlNode.SelectSingleNode(XPath).InnerText;
				}
				throw new XmlException(string.Format("The node \"{0}\" does not exist in the Xml document.", XPath));
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}
		/// <summary>
		/// Standard control disposal: the designer container is released only when disposing is
		/// true, and the base class always runs.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Gives the control font-based scaling and a fixed 253 by 267 size. No child controls are
		/// added, so the control has no visible content.
		/// </summary>
		private void InitializeComponent()
		{
			base.SuspendLayout();
			base.AutoScaleDimensions = new SizeF(6f, 13f);
			base.AutoScaleMode = AutoScaleMode.Font;
			base.Name = "Contacts";
			base.Size = new Size(253, 267);
			base.ResumeLayout(false);
		}
	}
}
