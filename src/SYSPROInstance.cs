/*
 * Wraps a SYSPRO reporting services COM object so callers can run business object Query and Post
 * calls with plain XML. The full constructor stores connection settings and sets the process
 * working directory. It then matches BaseDirectory against registry BaseDir values to get the
 * instance number and opens a session whose string is kept in SYSPROSession. Each call method
 * wraps the caller's XML in a Report envelope carrying user and company credentials and sends it
 * through CallSYSPRO. By default it passes the reply through CheckExceptions, which turns an
 * ErrorDescription element into an exception. Callers construct, make calls, then call
 * DisposeSYSPROInstance to close the session.
 */
using System;
using System.Xml;
using System.Text;
using System.Collections.Generic;
using sysproreportingservices;
using Microsoft.Win32;
namespace DrameVia
{
    public class SYSPROInstance
    {
        /// <summary>
        /// Both constants are inserted into the Logon block of every envelope built by
        /// BuildQueryXml and BuildPostXml, outside any CDATA section.
        /// </summary>
        private const string Product = "SYSPRO Workflow Services";
        private const string Token = "YOUR_ENET_LOGON_TOKEN";
        /// <summary>
        /// Only the full constructor creates this object; after the parameterless constructor it
        /// stays null, so every call method and DisposeSYSPROInstance would throw
        /// NullReferenceException.
        /// </summary>
        private sysproreportingservices.sysproreportingservices SYSPROObject;
        public string OperatorCode { get; set; }
        public string NetworkUserName { get; set; }
        public string CompanyId { get; set; }
        public string BaseDirectory { get; set; }
        public bool ClientServer { get; set; }
        public string IPAddress { get; set; }
        public string ServParameter { get; set; }
        public string Port { get; set; }
        public string ImpactIni { get; set; }
        public string ImpwrkIni { get; set; }
        /// <summary>
        /// Filled by DetermineBaseDirectory and sent as sysproinstance when the session opens: "0"
        /// for a value named exactly BASEDIR, otherwise the eighth character of the value name, so
        /// BaseDir2 gives "2".
        /// </summary>
        public string BaseDirInstance { get; set; }
        /// <summary>
        /// Session string returned by InitializeSession; DisposeSYSPROInstance hands it back to
        /// CloseSession, and the call methods in this class do not pass it.
        /// </summary>
        public string SYSPROSession { get; set; }
        /// <summary>
        /// The three lookups are created empty by the full constructor and are not read or filled
        /// anywhere in this class.
        /// </summary>
        public Dictionary<string, string> AccountLookup;
        public Dictionary<string, string> SupplierLookup;
        public Dictionary<string, string> CustomerLookup;
        public string OrganizationList { get; set; }

        /// <summary>
        /// Sets nothing, so the lookup dictionaries also stay null.
        /// </summary>
        public SYSPROInstance()
        {
        }

        /// <summary>
        /// Order matters here. Settings and logging are set first, then DetermineBaseDirectory
        /// fills BaseDirInstance, which BuildSYSPROSessionInfo needs. The client or local mode is
        /// set on the COM object before InitializeSession.
        /// </summary>
        public SYSPROInstance(string OperatorCode, string NetworkUserName, string CompanyId, string BaseDirectory,
            bool ClientServer, string IPAddress, string ServParameter, string Port, string ImpactIni, string ImpwrkIni
            , bool LoggingRequired, string OrganizationList)
        {
            this.AccountLookup = new Dictionary<string, string>();
            this.SupplierLookup = new Dictionary<string, string>();
            this.CustomerLookup = new Dictionary<string, string>();

            this.OperatorCode = OperatorCode; this.NetworkUserName = NetworkUserName;
            this.CompanyId = CompanyId; this.BaseDirectory = BaseDirectory;
            this.ClientServer = ClientServer; this.IPAddress = IPAddress;
            this.ServParameter = ServParameter; this.Port = Port;
            this.ImpactIni = ImpactIni; this.ImpwrkIni = ImpwrkIni;
            this.OrganizationList = OrganizationList;

            // An empty network user name falls back to the operator code; a null one is not equal
            // to String.Empty, so it stays null and is written as an empty UserName by the
            // envelope builders.
            if (this.NetworkUserName == String.Empty)
                this.NetworkUserName = this.OperatorCode;

            //logging
            Helper.LogDetails.LogFilePath = System.IO.Path.GetTempPath() + "CMSSync" + "_" + System.Environment.UserName + "_" + System.DateTime.Now.ToString("yyyy-MM-dd  hh-mm-ss") + ".txt";
            Helper.LogDetails.LoggingRequired = LoggingRequired;

            // Changes the working directory of the whole process before the COM object is created;
            // this sits outside the try, so a missing directory fails here before any registry
            // lookup.
            Environment.CurrentDirectory = BaseDirectory;
            try
            {
                DetermineBaseDirectory();
                Helper.LogDetails.LogMessage("CreateNewSYSPROReportingServices");
                SYSPROObject = new sysproreportingservicesClass();
                Helper.LogDetails.LogMessage("SetSYSPROReportingServicesClientServer");
                // The same flag is also sent as ClientServer 1 or 0 in the session XML, so the
                // object's mode and the session info agree.
                if (this.ClientServer)
                    (SYSPROObject as ISYSPROReportingServices).ClientServer = sysproreportingservices.ClientServer.Client;
                else
                    (SYSPROObject as ISYSPROReportingServices).ClientServer = sysproreportingservices.ClientServer.Local;
                Helper.LogDetails.LogMessage("InitializeSYSPROReportingServicesSession");
                // InitializeSession receives the XML from BuildSYSPROSessionInfo, and the string
                // it returns is the only record of the session kept here.
                this.SYSPROSession = ((SYSPROObject as ISYSPROReportingServices).InitializeSession(BuildSYSPROSessionInfo()));
            }
            catch (Exception ex)
            { throw ex; }
        }

        /// <summary>
        /// An empty first argument to CallSYSPRO means no file transfer. The reply is returned only
        /// if CheckExceptions finds no error; otherwise its description is thrown.
        /// </summary>
        public string CallBusinessObjectQuery(string BusinessObjectName, string XmlInstance)
        {
            try
            {
                Helper.LogDetails.LogMessage(String.Format("Call business object query '{0}' with Xml '{1}'", BusinessObjectName, XmlInstance));
                return CheckExceptions((SYSPROObject as ISYSPROReportingServices).CallSYSPRO(String.Empty,
                    BuildQueryXml(BusinessObjectName, XmlInstance)));
            }
            catch (Exception ex)
            { throw ex; }
        }

        /// <summary>
        ///  Return file to the PC that is running the SYSPRO task (CMS Sync/API program)
        /// </summary>
        public string CallBusinessObjectQueryFileToClient(string BusinessObjectName, string XmlInstance, string FullPathToLocalFile)
        {
            try
            {
                Helper.LogDetails.LogMessage(String.Format("Call business object query file to client '{0}' with XmlParameter '{1}'",  BusinessObjectName, XmlInstance));
                // Unlike CallBusinessObjectPostFileToServer, this parameter has no ObjectDirection
                // element. The path goes inside CDATA, so characters like & need no escaping.
                String ReportingServiceParameter = String.Format("<?xml version='1.0' encoding='Windows-1252'?><test><filename><![CDATA[{0}]]></filename><objecttype>f</objecttype></test>", FullPathToLocalFile);
                return CheckExceptions((SYSPROObject as ISYSPROReportingServices).CallSYSPRO(ReportingServiceParameter, BuildQueryXml(BusinessObjectName, XmlInstance)));
            }
            catch (Exception ex)
            { throw ex; }
        }

        /// <summary>
        /// Asks the COMQER business object to translate an error number and returns the
        /// TranslatedMessage text, or an empty string when the reply has no such node.
        /// MessageNumber is inserted without CDATA, so it must be XML-safe.
        /// </summary>
        public string GetTranslatedMessage(string MessageNumber)
        {
            try
            {
                String XmlInstance = String.Format("<Query><ErrorMessage><ErrorCode>{0}</ErrorCode></ErrorMessage></Query>", MessageNumber);
                Helper.LogDetails.LogMessage(String.Format("Call business object '{0}' with Xml '{1}'", "COMQER", XmlInstance));
                
                XmlDocument xmldoc = new XmlDocument();
                xmldoc.LoadXml(CheckExceptions((SYSPROObject as ISYSPROReportingServices).CallSYSPRO(String.Empty, BuildQueryXml("COMQER", XmlInstance))));
                if (xmldoc.SelectSingleNode("//TranslatedMessages/MessageDetails/TranslatedMessage") != null)
                    return xmldoc.SelectSingleNode("//TranslatedMessages/MessageDetails/TranslatedMessage").InnerText;
                else
                    return String.Empty;
            }
            catch (Exception ex)
            { throw ex; }
        }

        /// <summary>
        /// Same as the one-argument form but adds Parameter1 in CDATA; the two- and three-parameter
        /// overloads below extend the query the same way with Parameter2 and Parameter3.
        /// </summary>
        public string GetTranslatedMessage(string MessageNumber, string Parameter1)
        {
            try
            {
                String XmlInstance = String.Format("<Query><ErrorMessage><ErrorCode>{0}</ErrorCode><Parameter1><![CDATA[{1}]]></Parameter1></ErrorMessage></Query>", MessageNumber, Parameter1);
                Helper.LogDetails.LogMessage(String.Format("Call business object '{0}' with Xml '{1}'", "COMQER", XmlInstance));
                
                XmlDocument xmldoc = new XmlDocument();
                xmldoc.LoadXml(CheckExceptions((SYSPROObject as ISYSPROReportingServices).CallSYSPRO(String.Empty, BuildQueryXml("COMQER", XmlInstance))));
                if (xmldoc.SelectSingleNode("//TranslatedMessages/MessageDetails/TranslatedMessage") != null)
                    return xmldoc.SelectSingleNode("//TranslatedMessages/MessageDetails/TranslatedMessage").InnerText;
                else
                    return String.Empty;
            }
            catch (Exception ex)
            { throw ex; }
        }

        public string GetTranslatedMessage(string MessageNumber, string Parameter1, string Parameter2)
        {
            try
            {
                String XmlInstance = String.Format("<Query><ErrorMessage><ErrorCode>{0}</ErrorCode><Parameter1><![CDATA[{1}]]></Parameter1><Parameter2><![CDATA[{2}]]></Parameter2></ErrorMessage></Query>", MessageNumber, Parameter1, Parameter2);
                Helper.LogDetails.LogMessage(String.Format("Call business object '{0}' with Xml '{1}'", "COMQER", XmlInstance));
                
                XmlDocument xmldoc = new XmlDocument();
                xmldoc.LoadXml(CheckExceptions((SYSPROObject as ISYSPROReportingServices).CallSYSPRO(String.Empty, BuildQueryXml("COMQER", XmlInstance))));
                if (xmldoc.SelectSingleNode("//TranslatedMessages/MessageDetails/TranslatedMessage") != null)
                    return xmldoc.SelectSingleNode("//TranslatedMessages/MessageDetails/TranslatedMessage").InnerText;
                else
                    return String.Empty;
            }
            catch (Exception ex)
            { throw ex; }
        }

        public string GetTranslatedMessage(string MessageNumber, string Parameter1, string Parameter2, string Parameter3)
        {
            try
            {
                String XmlInstance = String.Format("<Query><ErrorMessage><ErrorCode>{0}</ErrorCode><Parameter1><![CDATA[{1}]]></Parameter1><Parameter2><![CDATA[{2}]]></Parameter2><Parameter3><![CDATA[{3}]]></Parameter3></ErrorMessage></Query>", MessageNumber, Parameter1, Parameter2, Parameter3);
                Helper.LogDetails.LogMessage(String.Format("Call business object '{0}' with Xml '{1}'", "COMQER", XmlInstance));
                
                XmlDocument xmldoc = new XmlDocument();
                xmldoc.LoadXml(CheckExceptions((SYSPROObject as ISYSPROReportingServices).CallSYSPRO(String.Empty, BuildQueryXml("COMQER", XmlInstance))));
                if (xmldoc.SelectSingleNode("//TranslatedMessages/MessageDetails/TranslatedMessage") != null)
                    return xmldoc.SelectSingleNode("//TranslatedMessages/MessageDetails/TranslatedMessage").InnerText;
                else
                    return String.Empty;
            }
            catch (Exception ex)
            { throw ex; }
        }

        /// <summary>
        /// Posts with CheckSYSPROException set to true, so error replies throw.
        /// </summary>
        public string CallBusinessObjectPost(string BusinessObjectName, string XmlInstance, String XmlParameterInstance)
        {
            try
            {
                return CallBusinessObjectPost(BusinessObjectName, XmlInstance, XmlParameterInstance, true);
            }
            catch (Exception ex)
            { throw ex; }
        }

        /// <summary>
        /// With CheckSYSPROException false, the raw reply is returned even if it holds an
        /// ErrorDescription or is empty, leaving the caller to inspect it. The reply is logged in
        /// both cases.
        /// </summary>
        public string CallBusinessObjectPost(string BusinessObjectName, string XmlInstance, String XmlParameterInstance, bool CheckSYSPROException)
        {
            try
            {
                Helper.LogDetails.LogMessage(String.Format("Call business object post '{0}' with XmlIn '{2}' - XmlParameter '{1}'", BusinessObjectName, XmlParameterInstance, XmlInstance));
                string result =  (SYSPROObject as ISYSPROReportingServices).CallSYSPRO(String.Empty,
                    BuildPostXml(BusinessObjectName, XmlInstance, XmlParameterInstance));
                if (CheckSYSPROException)
                    result = CheckExceptions(result); 
                Helper.LogDetails.LogMessage(String.Format("Called business object post '{0}': XmlOut '{1}'", BusinessObjectName, result));
                return result;
            }
            catch (Exception ex)
            { throw ex; }
        }

        
        /// <summary>
        /// Send file to the server that is running ReportingServices and spawning the COMBO object
        /// </summary>
        public string CallBusinessObjectPostFileToServer(string BusinessObjectName, string XmlInstance,
            string FullPathToLocalFile)
        {
            try
            {
                Helper.LogDetails.LogMessage(String.Format("Call business object post file to server '{0}' with XmlParameter '{1}'", BusinessObjectName, XmlInstance));
                // ObjectDirection i marks the file as sent to the server. The caller's XmlInstance
                // goes to BuildPostXml as the parameter XML, and the XmlIn section is left empty.
                String ReportingServiceParameter = String.Format("<?xml version='1.0' encoding='Windows-1252'?><test><filename><![CDATA[{0}]]></filename><objecttype>f</objecttype><ObjectDirection>i</ObjectDirection></test>", FullPathToLocalFile);
                return CheckExceptions((SYSPROObject as ISYSPROReportingServices).CallSYSPRO(ReportingServiceParameter, BuildPostXml(BusinessObjectName, String.Empty, XmlInstance)));
            }
            catch (Exception ex)
            { throw ex; }
        }

        /// <summary>
        /// Closes the session opened by the constructor. The COM object itself is kept, and no
        /// method in this class opens a new session, so further calls have no open session behind
        /// them.
        /// </summary>
        public void DisposeSYSPROInstance()
        {
            try
            {
                Helper.LogDetails.LogMessage("CloseSYSPROReportingServicesSession");
                (SYSPROObject as ISYSPROReportingServices).CloseSession(this.SYSPROSession);
            }
            catch (Exception ex)
            { throw ex; }
        }

        /// <summary>
        /// Reads the SYSPRO e.net solutions key under HKEY_LOCAL_MACHINE and derives
        /// BaseDirInstance; a null BaseDirectory throws on ToUpper once a BASEDIR name is met.
        /// </summary>
        private void DetermineBaseDirectory()
        {
            try
            {
                Helper.LogDetails.LogMessage("DetermineBaseDirectory");
                // OpenSubKey returns null when the key is absent, so on a machine without it the
                // ValueCount access throws NullReferenceException rather than the
                // InvalidProgramException below.
                RegistryKey rkApp = Registry.LocalMachine.OpenSubKey("Software\\SYSPRO\\e.net solutions");
                String[] KeyValues = new String[rkApp.ValueCount];
                KeyValues = rkApp.GetValueNames(); Boolean KeyFound = false;
                foreach (string value in KeyValues)
                {
                    // A value matches when its name starts with BASEDIR and its data equals
                    // BaseDirectory, both compared in upper case, so C:\SYSPRO\BASE matches
                    // c:\syspro\base. The loop does not stop at a match, so if several names
                    // match, the last one read wins.
                    if (value.Length >= 7 && value.Substring(0, 7).ToUpper() == "BASEDIR" && 
                        rkApp.GetValue(value).ToString().ToUpper() == this.BaseDirectory.ToUpper())
                    {
                        KeyFound = true;
                        // Only one character after BASEDIR is kept, so BaseDir12 would give "1".
                        if (value.Length == 7)
                            this.BaseDirInstance = "0";
                        else
                            this.BaseDirInstance = value.Substring(7, 1);
                    }
                }
                rkApp.Close();
                // Thrown after the key is closed; the constructor lets it propagate, so no COM
                // object or session is created.
                if (!KeyFound)
                    throw new InvalidProgramException("SYSPRO CMS Sync is unable to find a valid BaseDir entry in the registry.");
                
                Helper.LogDetails.LogMessage("ProcessedDetermineBaseDirectory");
                
            }
            catch (Exception ex)
            { throw ex; }
        }

        /// <summary>
        /// Builds the InitializeSession XML from the stored settings. Values sit in CDATA, so &amp;
        /// and &lt; need no escaping, but a value containing ]]&gt; would end its section early.
        /// TimeOut is always sent empty.
        /// </summary>
        private string BuildSYSPROSessionInfo()
        {
            try
            {
                StringBuilder sb = new StringBuilder();
                sb.Append("<InitializeSession>");
                sb.Append("<sysproinstance><![CDATA[" + this.BaseDirInstance + "]]></sysproinstance>");
                sb.Append("<IMPWRK><![CDATA[" + this.ImpwrkIni + "]]></IMPWRK>");
                sb.Append("<IMPACTINI><![CDATA[" + this.ImpactIni + "]]></IMPACTINI>");
                sb.Append("<TimeOut></TimeOut>");
                sb.Append("<PortNumber><![CDATA[" + this.Port + "]]></PortNumber>");
                if (this.ClientServer)
                    sb.Append("<ClientServer>1</ClientServer>");
                else
                    sb.Append("<ClientServer>0</ClientServer>");
                sb.Append("<IPAddress><![CDATA[" + this.IPAddress + "]]></IPAddress>");
                sb.Append("<Serv><![CDATA[" + this.ServParameter + "]]></Serv>");
                sb.Append("</InitializeSession>");
                
                return sb.ToString();
            }
            catch (Exception ex)
            { throw ex; }
        }

        /// <summary>
        /// Builds the Xml to call the Query method on the SYSPRO business object
        /// </summary>
        private string BuildQueryXml(string BusinessObjectName, string XmlInstance)
        {
            try
            {
                // The template keeps {0} and {1} for String.Format, but the user name, company and
                // token are concatenated in first, so a brace in any of them makes String.Format
                // throw FormatException.
                StringBuilder sb = new StringBuilder();
                sb.Append("<Report>");
                sb.Append("<FunctionInformation>");
                sb.Append("<FunctionMethod>Query</FunctionMethod>");
                sb.Append("<FunctionObject>{0}</FunctionObject>");
                sb.Append("</FunctionInformation>");
                sb.Append("<FunctionCredentials>");
                sb.Append("<UserName><![CDATA[" + this.NetworkUserName + "]]></UserName>");
                sb.Append("<Password/>");
                sb.Append("<CompanyID><![CDATA[" + this.CompanyId + "]]></CompanyID>");
                sb.Append("<CompanyPassword/>");
                sb.Append("<LanguageCode/>");
                sb.Append("<LogLevel/>");
                sb.Append("<ServiceAccount/>");
                sb.Append("<ExtendedData>");
                sb.Append("<Logon><Product>" + Product + "</Product>");
                sb.Append("<Token>" + Token + "</Token>");
                sb.Append("</Logon>");
                sb.Append("</ExtendedData>");
                sb.Append("</FunctionCredentials>");
                sb.Append("<FunctionRequest><Printer/><Schema/>");
                sb.Append("<RouteTo><Person>ADMIN</Person></RouteTo>");
                sb.Append("<ReportName>Customer Query</ReportName>");
                sb.Append("<ReportExtractType/>");
                sb.Append("</FunctionRequest>");
                sb.Append("<FunctionData>");
                // Queries always send this fixed parameter element; only posts take
                // caller-supplied parameter XML.
                sb.Append("<FunctionParameterXmlIn><D>try</D></FunctionParameterXmlIn>");
                // XmlInstance is inserted raw, not in CDATA, so it becomes child elements of
                // FunctionXMLIn and must be well-formed XML.
                sb.Append("<FunctionXMLIn>{1}</FunctionXMLIn></FunctionData></Report>");

                return String.Format(sb.ToString(), BusinessObjectName, XmlInstance);
            }
            catch (Exception ex)
            { throw ex; }
        }

        /// <summary>
        /// Builds the Xml to call the Post method on the SYSPRO business object
        /// </summary>
        private string BuildPostXml(string BusinessObjectName, string XmlInstance, String XmlParameterInstance)
        {
            try
            {
                // Same envelope as BuildQueryXml, except the method is Post and {2} places the
                // caller's parameter XML raw in FunctionParameterXmlIn. The same brace rule
                // applies to the concatenated credentials.
                StringBuilder sb = new StringBuilder();
                sb.Append("<Report>");
                sb.Append("<FunctionInformation>");
                sb.Append("<FunctionMethod>Post</FunctionMethod>");
                sb.Append("<FunctionObject>{0}</FunctionObject>");
                sb.Append("</FunctionInformation>");
                sb.Append("<FunctionCredentials>");
                sb.Append("<UserName><![CDATA[" + this.NetworkUserName + "]]></UserName>");
                sb.Append("<Password/>");
                sb.Append("<CompanyID><![CDATA[" + this.CompanyId + "]]></CompanyID>");
                sb.Append("<CompanyPassword/>");
                sb.Append("<LanguageCode/>");
                sb.Append("<LogLevel/>");
                sb.Append("<ServiceAccount/>");
                sb.Append("<ExtendedData>");
                sb.Append("<Logon><Product>" + Product + "</Product>");
                sb.Append("<Token>" + Token + "</Token>");
                sb.Append("</Logon>");
                sb.Append("</ExtendedData>");
                sb.Append("</FunctionCredentials>");
                sb.Append("<FunctionRequest><Printer/><Schema/>");
                sb.Append("<RouteTo><Person>ADMIN</Person></RouteTo>");
                sb.Append("<ReportName>Customer Query</ReportName>");
                sb.Append("<ReportExtractType/>");
                sb.Append("</FunctionRequest>");
                sb.Append("<FunctionData>");
                sb.Append("<FunctionParameterXmlIn>{2}</FunctionParameterXmlIn>");
                sb.Append("<FunctionXMLIn>{1}</FunctionXMLIn></FunctionData></Report>");

                return String.Format(sb.ToString(), BusinessObjectName, XmlInstance, XmlParameterInstance);
            }
            catch (Exception ex)
            { throw ex; }
        }

        /// <summary>
        /// Null or empty replies throw a generic exception. The cheap Contains test avoids parsing
        /// replies that cannot hold an error. When a reply is parsed, malformed XML throws
        /// XmlException, and a reply whose text mentions ErrorDescription without such an element
        /// is returned unchanged.
        /// </summary>
        private string CheckExceptions(string XmlFromBusinessObject)
        {
            try
            {
                if (!String.IsNullOrEmpty(XmlFromBusinessObject))
                {
                    if (XmlFromBusinessObject.Contains("ErrorDescription"))
                    {
                        XmlDocument xmldoc = new XmlDocument();
                        xmldoc.LoadXml(@XmlFromBusinessObject);
                        if (xmldoc.SelectSingleNode("//ErrorDescription") != null)
                            throw new Exception(xmldoc.SelectSingleNode("//ErrorDescription").InnerText.Trim());
                    }
                    return XmlFromBusinessObject;
                }
                else
                    throw new Exception("Error on call to business object");
            }
            catch (Exception ex)
            { throw ex; }
        }
    }
}
