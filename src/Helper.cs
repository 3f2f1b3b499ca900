/*
 * Static helpers and process-wide state. The class holds public counters and flags, reads XML node
 * text by XPath, picks between MAPI and the interop path from the Outlook version in the registry,
 * joins string lists with semicolons, and reads the user's list separator. It also appends
 * timestamped lines to a log file through the nested LogDetails class, which GetOutlookVersion and
 * ListSeperator call. Logging writes nothing until LogDetails.LoggingRequired is true and
 * LogFilePath is set.
 */
using System.IO;
using System;

using System.Collections.Generic;

using Microsoft.Win32;
using System.Xml;

namespace DrameVia
{
    public class Helper
    {
        /// <summary>
        /// These public static counters are shared by the whole process and start at zero. Nothing
        /// in this class updates or resets them.
        /// </summary>
        public static int ContactsAddedToOutlook = 0;
        public static int ContactsAddedToCMS = 0;
        public static int CMSContactsOverwrittenWithOutlook = 0;
        public static int OutlookContactsOverwrittenWithCMS = 0;
        public static int ContactsRequiringPrompt = 0;
        public static int ContactsRequiringResolve = 0;

        public static int ContactsInOutlook = 0;
        public static int ContactsInSYSPRO = 0;
        public static int ContactsOutlookOnly = 0;
        public static int ContactsSYSPROOnly = 0;
        public static int ContactsInSynch = 0;
        public static int ContactsOutOfSynch = 0;
        public static int ContactsUnlinkedMultiple = 0;
        public static int ContactsUnlinked = 0;
        public static int ContactsActionNone = 0;
        public static int ContactsActionSyncToOutlook = 0;
        public static int ContactsActionSyncToCMS = 0;
        public static int ContactsActionAddNewContactToOutlook = 0;
        public static int ContactsActionAddNewContactToCMS = 0;
        public static int ContactsActionPrompt = 0;
        public static int ContactsActionResolve = 0;
        /// <summary>
        /// Starts true. Within this class only GetOutlookVersion changes it, and only to false,
        /// when the registered Outlook version is 14 or higher.
        /// </summary>
        public static bool UseMAPI = true;
        public const string SearchAllFolders = null;

        /// <summary>
        /// Get the inner text for a named Xpath node, throw an exception if the Xpath does not exist
        /// </summary>
        /// <param name="xmlDoc"></param>
        /// <param name="XPath"></param>
        /// <returns></returns>
        public static string GetXmlNodeInnerText(XmlDocument xmlDoc, string XPath)
        {
            try
            {
                // An invalid XPath makes SelectSingleNode throw, and the catch rethrows that
                // exception to the caller.
                if (xmlDoc.SelectSingleNode(XPath) != null)
                {
                    return xmlDoc.SelectSingleNode(XPath).InnerText;
                }

                // A missing node is an error here. GetXmlNodeInnerTextSuppress returns an empty
                // string instead.
                throw new System.Xml.XmlException(string.Format("The node \"{0}\" does not exist in the Xml document.", XPath));
            }
            catch (Exception err)
            {
                throw err;
            }
        }

        /// <summary>
        /// Get the outlook version
        /// </summary>
        public static void GetOutlookVersion()
        {
            try
            {
                LogDetails.LogMessage("GetOutlookVersion");
                // The key is opened read-only. If it is absent, UseMAPI keeps whatever value it
                // already had.
                RegistryKey OutlookVersionKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Classes\\Outlook.Application\\CurVer", false);

                if (OutlookVersionKey != null)
                {
                    LogDetails.LogMessage("GetOutlookVersion - Not Null");
                    // This is the key's default value, in the form "Outlook.Application.15". A
                    // non-string value makes the casts below throw, which the catch logs and
                    // rethrows.
                    object OutlookVerObj = OutlookVersionKey.GetValue("");
                    OutlookVersionKey.Close();
                    LogDetails.LogMessage("GetOutlookVersion - Version - " + (string)OutlookVerObj);

                    // Versions 14 and 15 are matched exactly first. Any other value falls through
                    // to the numeric suffix check.
                    if ((string)OutlookVerObj == "Outlook.Application.14" || (string)OutlookVerObj == "Outlook.Application.15")
                    {
                        LogDetails.LogMessage("GetOutlookVersion - Using PIA");
                        Helper.UseMAPI = false;
                    }
                    else if (!string.IsNullOrEmpty((string)OutlookVerObj) && ((string) OutlookVerObj).LastIndexOf(".") > -1)
                    {
                        int version = 0;
                        // The text after the last dot is parsed, so "Outlook.Application.16" gives
                        // 16, which is at least 14 and sets UseMAPI to false.
                        // "Outlook.Application.12" gives 12 and leaves UseMAPI true. A non-numeric
                        // suffix fails TryParse and changes nothing.
                        string ver = ((string) OutlookVerObj).Substring(((string) OutlookVerObj).LastIndexOf(".") + 1);
                        if (int.TryParse(ver, out version) && version >= 14)
                        {
                            LogDetails.LogMessage("GetOutlookVersion - Using PIA after secondary version check");
                            Helper.UseMAPI = false;
                        }
                    }
                }
            }
            catch (Exception err)
            {
                LogDetails.LogMessage("GetOutlookVersion Error - " + err.Message);
                throw err;
            }
        }        

        /// <summary>
        /// Get the inner text for a named Xpath node, return blank if the node does not exist
        /// </summary>
        /// <param name="xmlDoc"></param>
        /// <param name="XPath"></param>
        /// <returns></returns>
        public static string GetXmlNodeInnerTextSuppress(System.Xml.XmlNode xmlDoc, string XPath)
        {
            try
            {
                // The parameter is any XmlNode, so the XPath may be relative to that node rather
                // than to the document root.
                if (xmlDoc.SelectSingleNode(XPath) != null)
                {
                    return xmlDoc.SelectSingleNode(XPath).InnerText;
                }

                return "";
            }
            catch (Exception err)
            {
                throw err;
            }
        }

        /// <summary>
        /// Merge a list of string elements to string, delimited with a ;
        /// </summary>
        /// <param name="listInput"></param>
        /// <returns></returns>
        public static string MergeListToString(List<string> listInput)
        {
            string strOutput = String.Empty;

            try
            {
                // Passing false joins the items unchanged.
                strOutput = MergeListToString(listInput, false);
            }
            catch (Exception err)
            {
                throw err;
            }


            return strOutput;
        }

        /// <summary>
        /// Merge a list of string elements to string, delimited with a ;
        /// </summary>
        /// <param name="listInput"></param>
        /// <param name="ReplaceSeperator"></param>
        /// <returns></returns>
        public static string MergeListToString(List<string> listInput, bool ReplaceSeperator)
        {
            string ElementI, strOutput;

            try
            {
                strOutput = String.Empty;

                foreach (string item in listInput)
                {
                    ElementI = item;

                    //check that we're not replacing the default list seperator
                    if (ReplaceSeperator && ElementI.Contains(ListSeperator + " "))
                    {
                        ElementI = ElementI.Replace(ListSeperator + " ", "#sep#");
                    }

                    strOutput += ElementI + ";";
                }

                // Removes the single trailing semicolon. An empty list gives an empty string, and
                // ["a", ""] gives "a;". A null list throws at the foreach.
                if (strOutput.EndsWith(";"))
                {
                    strOutput = strOutput.Remove(strOutput.Length - 1);
                }
            }
            catch (Exception err)
            {
                throw err;
            }


            return strOutput;
        }

        /// <summary>
        /// Property that detects the list seperator character based on the local machine
        /// </summary>
        public static char ListSeperator
        {
            get
            {

                try
                {                    //Open the registry subkey containing the regional settings
                    // The value is read from the current user's regional settings, and only its
                    // first character is returned.
                    RegistryKey RegKey = Registry.CurrentUser.OpenSubKey("Control Panel\\International", false);

                    //check that the registry key exist
                    if (RegKey != null)
                    {
                        //Read the list separator value
                        object RegData = RegKey.GetValue("sList");
                        RegKey.Close();

                        // A missing sList value (null) or an empty one throws on indexing here.
                        // The catch below then turns that into the ',' fallback.
                        LogDetails.LogMessage("ListSeperator Detected: " + ((string)RegData)[0]);

                        return ((string)RegData)[0];
                    }
                    else
                    {
                        LogDetails.LogMessage("ListSeperator Not Detected: ,");
                        return ',';
                    }
                }
                catch (Exception)
                {
                    LogDetails.LogMessage("ListSeperator Detected (Exception): ,");
                    return ',';
                }
            }
        }

        /// <summary>
        /// Defaults to true and is not read anywhere in this class.
        /// </summary>
        public static bool IsDevEnvironment = true;

        public static class LogDetails
        {

            /// <summary>
            /// Off by default, so LogMessage returns at once. When it is on, an empty LogFilePath
            /// makes StreamWriter throw, and the exception is rethrown.
            /// </summary>
            public static bool LoggingRequired = false;
            public static string LogFilePath = string.Empty;

            public static void LogMessage(string Message1)
            {
                if (!LoggingRequired) return;

                try
                {
                    // The file is opened in append mode for each message, created if it does not
                    // exist, and closed after one line.
                    StreamWriter sw = new StreamWriter(LogFilePath, true);
                    // Each line has the local time with four fractional-second digits and an AM/PM
                    // designator after the 24-hour clock, then four spaces, then the message.
                    sw.WriteLine(String.Format("{0}    {1}", DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss:ffff tt"), Message1));
                    sw.Close();
                }
                catch (Exception err)
                {
                    throw err;
                }
            }
        }

    }
}
