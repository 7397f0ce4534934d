/*
 * Talks to QuickBooks through the qbXML request processor. OpenCompany opens a connection and
 * session and records a qbXML version; ProcessQueryRq and ProcessRq send requests under that
 * session's ticket; CloseCompany ends the session. OpenCompany must run before any request,
 * because both the ticket and the version come from it. Queries marked with an iterator attribute
 * are re-sent with the returned iterator ID until none remain, and every response page is returned
 * in order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using QBXMLRP2Lib;
using System.Windows.Forms;

namespace ZALVARIA
{
    class QBDWrapper
    {
        RequestProcessor2 objQB;
        string szmTicket;
        private string _qbFile;
        private string _qbVer;

        public QBDWrapper(string qbfile)
        {
            // create the request processor
            objQB = new RequestProcessor2();

            _qbFile = qbfile;
        }

        public void OpenCompany()
        {
            // First close any existing open company
            CloseCompany();

            Array supportedVersions;
            try
            {
                objQB.OpenConnection("", System.Windows.Forms.Application.ProductName);

                // This will open the company that QuickBooks currently has open.
                // The application name is required, QuickBooks will show the application name when it 
                // asks the first time an application tries to communicate with it, 
                // It will also show it under Open Attached applications.
                string opencomp = (Common.QBConfig.UseOpenQuickBooksFile ? "" : _qbFile);
                // When the path is empty, the session uses whichever file is open, and the check
                // below compares that file with _qbFile, ignoring case.
                szmTicket = objQB.BeginSession(opencomp, QBFileMode.qbFileOpenDoNotCare);
                if (string.IsNullOrEmpty(opencomp))
                {
                    // We are using the connected file, but we should check and see that it is
                    // the file we planned to export from
                    string connected = objQB.GetCurrentCompanyFileName(szmTicket);
                    if (!_qbFile.Equals(connected, StringComparison.InvariantCultureIgnoreCase))
                        throw new Exception(string.Format("The QuickBooks company file that is open is {0}, the file expected is {1}.", connected, _qbFile));
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            supportedVersions = (Array)objQB.get_QBXMLVersionsForSession(szmTicket);
            // Takes the last entry of the version array reported for the session; ProcessQueryRq
            // puts this value in each request's qbxml header.
            _qbVer = supportedVersions.GetValue(supportedVersions.Length - 1).ToString();
        }

        public string SDKVersion { get { return _qbVer; } }

        public void CloseCompany()
        {
            try
            {
                // Errors are ignored so this can run before any session exists, as it does on
                // OpenCompany's first call.
                objQB.EndSession(szmTicket);
                objQB.CloseConnection();
            }
            catch { }
            finally
            {
                szmTicket = string.Empty;
            }
        }

        public List<XmlDocument> ProcessQueryRq(XmlNode req)
        {
            List<XmlDocument> retval = new List<XmlDocument>();
            
            XmlDocument request = new XmlDocument();
            XmlDocument response = new XmlDocument();

            request.AppendChild(request.CreateXmlDeclaration("1.0", null, null));
            // Wraps req, which is expected to be the QBXML root element, in a new document with an
            // XML declaration and a qbxml version header. Non-iterator requests get a single
            // response and no status check.
            request.AppendChild(request.CreateProcessingInstruction("qbxml", string.Format("version=\"{0}\"", _qbVer)));
            XmlNode node = request.ImportNode(req, true);
            request.AppendChild(node);

            bool isIterator = RequiresIteration(req);

            string resp = objQB.ProcessRequest(szmTicket, request.OuterXml);
            response.LoadXml(resp);
            retval.Add(response);

            if (isIterator)
            {
                int count = 1;
                string iteratorid = string.Empty;
                while (count != 0)
                {
                    // Skips the document's first child, then takes two first-child steps down to
                    // the first query response element.
                    XmlNode innerNode = response.FirstChild.NextSibling.FirstChild.FirstChild;
                    if (innerNode.Attributes.GetNamedItem("statusCode").InnerText != "0")
                    {
                        // Status 1 ends iteration quietly and keeps the pages collected so far.
                        // Any other nonzero code throws: a node named CustomerQueryRs yields "An
                        // error occurred while trying to export Customer Error message: " followed
                        // by its statusMessage.
                        if (innerNode.Attributes.GetNamedItem("statusCode").InnerText == "1")
                        {
                            count = 0;
                            continue;
                        }
                        else
                        {
                            count = 0;
                            throw new Exception(string.Format("An error occurred while trying to export {0}", innerNode.Name.Replace("QueryRs", " Error message: ")) + innerNode.Attributes.GetNamedItem("statusMessage").InnerText);
                        }
                    }
                    if (count > 0 && innerNode.Attributes.GetNamedItem("iteratorRemainingCount") != null)
                    {
                        // Example: a remaining count of 250 sends a Continue request; if that page
                        // reports 0, the loop ends with two documents. A missing remaining-count
                        // attribute also ends the loop.
                        count = Convert.ToInt32(innerNode.Attributes.GetNamedItem("iteratorRemainingCount").InnerText);
                        if (count > 0 && innerNode.Attributes.GetNamedItem("iteratorID") != null)
                        {
                            iteratorid = innerNode.Attributes.GetNamedItem("iteratorID").InnerText;
                            
                            // Add or update IteratorID attribute
                            XmlAttribute idatt = request.CreateAttribute("iteratorID");
                            XmlNode root = request.SelectSingleNode("/QBXML/QBXMLMsgsRq").FirstChild;

                            idatt.InnerText = iteratorid;
                            // Appending an attribute with an existing name replaces the old one,
                            // so the request keeps one iteratorID. The iterator attribute is known
                            // to exist, because RequiresIteration checked it.
                            root.Attributes.Append(idatt);
                            root.Attributes.GetNamedItem("iterator").InnerText = "Continue";

                            response = new XmlDocument();
                            response.LoadXml(objQB.ProcessRequest(szmTicket, request.OuterXml));
                            retval.Add(response);
                            
                        }
                    }
                    else
                    {
                        count = 0;
                    }
                }
            }
            

            return retval;
        }

        public XmlDocument ProcessRq(XmlDocument doc)
        {
            // Sends the document unchanged, so the caller must supply the qbXML header and
            // version.
            string resp = objQB.ProcessRequest(szmTicket, doc.OuterXml);
            XmlDocument response = new XmlDocument();
            response.LoadXml(resp);
            return response;
        }

        private bool RequiresIteration(XmlNode req)
        {
        	// Despite its name, this variable holds req's grandchild, the first request in the
        	// messages element.
        	XmlNode qbXMLMsgsRq = req.FirstChild.FirstChild;
        	return (qbXMLMsgsRq != null && qbXMLMsgsRq.Attributes.GetNamedItem("iterator") != null);
        }
    }
}
