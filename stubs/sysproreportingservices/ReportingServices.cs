// Stand-in for the ERP's reporting-services COM library (namespace sysproreportingservices); the
// ERP server is not on these machines. It opens sessions and runs the business objects that
// src/SYSPROInstance.cs calls (see BusinessObjects.cs) on one XML data file per company,
// "Company_<CompanyID>.xml", in the directory that is current when InitializeSession is called
// (the ERP base directory).
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;

namespace sysproreportingservices
{
    public enum ClientServer
    {
        Client,
        Local
    }

    public interface ISYSPROReportingServices
    {
        ClientServer ClientServer { get; set; }
        string InitializeSession(string SessionXml);
        string CallSYSPRO(string ParameterXml, string ReportXml);
        void CloseSession(string Session);
    }

    public interface sysproreportingservices : ISYSPROReportingServices
    {
    }

    public class sysproreportingservicesClass : sysproreportingservices
    {
        private string Session;
        private string BaseDirectory;

        public ClientServer ClientServer { get; set; }

        /// <summary>
        /// Opens a session and returns its id. The current directory at this point is taken as
        /// the base directory that holds the company data files.
        /// </summary>
        public string InitializeSession(string SessionXml)
        {
            if (XElement.Parse(SessionXml).Name != "InitializeSession")
                throw new ArgumentException("The session XML has no InitializeSession root.");
            BaseDirectory = Environment.CurrentDirectory;
            Session = Guid.NewGuid().ToString("B");
            return Session;
        }

        public void CloseSession(string Session)
        {
            if (Session == this.Session)
                this.Session = null;
        }

        /// <summary>
        /// Runs the business object that the Report XML names on its company's data file. Every
        /// failure comes back as an ErrorDescription reply. ParameterXml, when given, names a file:
        /// with ObjectDirection i its content is the XmlIn, otherwise the reply is also written to it.
        /// </summary>
        public string CallSYSPRO(string ParameterXml, string ReportXml)
        {
            try
            {
                if (Session == null)
                    throw new InvalidOperationException("There is no open session.");
                XElement Report = XElement.Parse(ReportXml);
                string FileName = null;
                bool Inward = false;
                if (!String.IsNullOrEmpty(ParameterXml))
                {
                    XElement Transfer = XElement.Parse(ParameterXml);
                    if ((string)Transfer.Element("objecttype") == "f")
                    {
                        FileName = (string)Transfer.Element("filename");
                        Inward = (string)Transfer.Element("ObjectDirection") == "i";
                    }
                }
                XElement XmlIn = Inward ? XElement.Load(FileName) : FirstChild(Report, "FunctionData/FunctionXMLIn");
                string CompanyId = BusinessObjects.Text(Report, "FunctionCredentials/CompanyID");
                string DataPath = Path.Combine(BaseDirectory, "Company_" + CompanyId + ".xml");
                if (!File.Exists(DataPath))
                    throw new FileNotFoundException(String.Format("Company '{0}' has no data file {1}.", CompanyId, DataPath));
                BusinessObjects Objects = new BusinessObjects(XDocument.Load(DataPath), DataPath, BaseDirectory);
                string Reply = Objects.Call(BusinessObjects.Text(Report, "FunctionInformation/FunctionMethod"),
                    BusinessObjects.Text(Report, "FunctionInformation/FunctionObject"), XmlIn,
                    FirstChild(Report, "FunctionData/FunctionParameterXmlIn")).ToString();
                if (FileName != null && !Inward)
                    File.WriteAllText(FileName, Reply);
                return Reply;
            }
            catch (Exception ex)
            {
                return new XElement("ErrorDescription", ex.Message).ToString();
            }
        }

        private static XElement FirstChild(XElement Parent, string Path)
        {
            XElement Holder = Parent.XPathSelectElement(Path);
            return Holder == null ? null : Holder.Elements().FirstOrDefault();
        }
    }
}
