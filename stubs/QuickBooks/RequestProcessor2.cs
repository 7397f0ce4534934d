// Stand-in for QuickBooks Desktop's qbXML request processor (COM class QBXMLRP2Lib.RequestProcessor2 of the
// QuickBooks SDK). QuickBooks itself is a Windows host program that can't be had here: this managed class takes
// its place with the members ZALVARIA's QBDWrapper calls. Its "company file" is an XML file of Ret elements
// (SampleCompany.xml beside this assembly (its CodeBase, not a shadow copy), or the file named by QB_COMPANY_FILE, or the one passed to BeginSession).
// It answers XxxQueryRq (filters ListID/TxnID/FullName/RefNumber, ActiveStatus, modified-date range, MaxReturned,
// IncludeRetElement, iterator Start/Continue over several pages) and XxxAddRq (stored back in the company file).
// Failures are COMExceptions, as the real processor raises them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml;
using System.Xml.Linq;

namespace QBXMLRP2Lib
{
    public enum QBFileMode
    {
        qbFileOpenSingleUser = 0,
        qbFileOpenMultiUser = 1,
        qbFileOpenDoNotCare = 2
    }

    public class RequestProcessor2
    {
        private static readonly string[] Versions = { "1.0", "1.1", "2.0", "2.1", "3.0", "4.0", "4.1", "5.0", "6.0", "7.0", "8.0", "9.0", "10.0", "11.0", "12.0", "13.0" };
        private static readonly string[] TxnTypes = { "Invoice", "SalesOrder", "SalesReceipt", "Estimate", "CreditMemo", "PurchaseOrder", "Bill", "ItemReceipt", "VendorCredit", "Check", "ReceivePayment", "Deposit", "JournalEntry", "InventoryAdjustment", "BuildAssembly", "Charge" };

        private bool _connected;
        private string _ticket;
        private string _companyFile;
        private XDocument _company;
        private readonly Dictionary<string, Queue<XElement>> _iterators = new Dictionary<string, Queue<XElement>>();

        /// <summary>The company file QuickBooks "has open": QB_COMPANY_FILE, else SampleCompany.xml beside this assembly.</summary>
        public static string OpenCompanyFile
        {
            get
            {
                string file = Environment.GetEnvironmentVariable("QB_COMPANY_FILE");
                return string.IsNullOrEmpty(file) ? Path.Combine(Path.GetDirectoryName(new Uri(typeof(RequestProcessor2).Assembly.CodeBase).LocalPath), "SampleCompany.xml") : Path.GetFullPath(file);
            }
        }

        public void OpenConnection(string appID, string appName)
        {
            _connected = true;
        }

        public string BeginSession(string qbFileName, QBFileMode reqFileMode)
        {
            if (!_connected) throw Fail(0x80040401, "Could not access QuickBooks: OpenConnection was not called.");
            if (_ticket != null) throw Fail(0x80040404, "A session is already open.");
            string file = string.IsNullOrEmpty(qbFileName) ? OpenCompanyFile : qbFileName;
            if (!File.Exists(file)) throw Fail(0x80040403, "Could not open the specified QuickBooks company data file.");
            _company = XDocument.Load(file);
            _companyFile = file;
            _ticket = "{" + Guid.NewGuid().ToString().ToUpper() + "}";
            return _ticket;
        }

        public string GetCurrentCompanyFileName(string ticket)
        {
            Check(ticket);
            return _companyFile;
        }

        public object get_QBXMLVersionsForSession(string ticket)
        {
            Check(ticket);
            return Versions.Clone();
        }

        public string ProcessRequest(string ticket, string inputRequest)
        {
            Check(ticket);
            XDocument request;
            try { request = XDocument.Parse(inputRequest); }
            catch (XmlException e) { throw Fail(0x80040400, "QuickBooks found an error when parsing the provided XML text stream. " + e.Message); }
            XElement msgs = request.Root == null || request.Root.Name != "QBXML" ? null : request.Root.Element("QBXMLMsgsRq");
            if (msgs == null) throw Fail(0x80040400, "QuickBooks found an error when parsing the provided XML text stream: no QBXML/QBXMLMsgsRq.");

            var rs = new XElement("QBXMLMsgsRs");
            bool stopOnError = (string)msgs.Attribute("onError") == "stopOnError";
            foreach (XElement rq in msgs.Elements())
            {
                XElement answer = Answer(rq);
                rs.Add(answer);
                if (stopOnError && (string)answer.Attribute("statusSeverity") == "Error") break;
            }
            return "<?xml version=\"1.0\" ?>\n" + new XElement("QBXML", rs).ToString();
        }

        public void EndSession(string ticket)
        {
            Check(ticket);
            _ticket = null;
            _company = null;
            _iterators.Clear();
        }

        public void CloseConnection()
        {
            _connected = false;
        }

        private XElement Answer(XElement rq)
        {
            string name = rq.Name.LocalName;
            var rs = new XElement(name.Substring(0, name.Length - 2) + "Rs");
            if (rq.Attribute("requestID") != null) rs.SetAttributeValue("requestID", (string)rq.Attribute("requestID"));
            if (name.EndsWith("QueryRq")) return Query(rq, rs, name.Substring(0, name.Length - "QueryRq".Length));
            if (name.EndsWith("AddRq")) return Add(rq, rs, name.Substring(0, name.Length - "AddRq".Length));
            return Status(rs, 3250, "Error", "The request " + name + " is not supported by the QuickBooks stand-in.");
        }

        private XElement Query(XElement rq, XElement rs, string type)
        {
            string iterator = (string)rq.Attribute("iterator");
            Queue<XElement> pending;
            string iteratorId = (string)rq.Attribute("iteratorID");
            if (iterator == "Continue")
            {
                if (iteratorId == null || !_iterators.TryGetValue(iteratorId, out pending))
                    return Status(rs, 3120, "Error", "The iterator \"" + iteratorId + "\" cannot be found.");
            }
            else
            {
                pending = new Queue<XElement>(Select(rq, type));
                iteratorId = "{" + Guid.NewGuid().ToString() + "}";
            }

            int max = (int?)rq.Element("MaxReturned") ?? int.MaxValue;
            var include = rq.Elements("IncludeRetElement").Select(e => e.Value).ToList();
            var page = new List<XElement>();
            while (pending.Count > 0 && page.Count < max) page.Add(Shape(pending.Dequeue(), include));

            if (iterator == "Start" || iterator == "Continue")
            {
                if (pending.Count > 0) _iterators[iteratorId] = pending; else _iterators.Remove(iteratorId);
                rs.SetAttributeValue("iteratorRemainingCount", pending.Count);
                rs.SetAttributeValue("iteratorID", iteratorId);
            }
            if (page.Count == 0) return Status(rs, 1, "Info", "A query request did not find a matching object in QuickBooks");
            Status(rs, 0, "Info", "Status OK");
            rs.Add(page);
            return rs;
        }

        private IEnumerable<XElement> Select(XElement rq, string type)
        {
            IEnumerable<XElement> all = _company.Root.Elements().Where(e => IsOfType(e.Name.LocalName, type));
            foreach (string key in new[] { "ListID", "TxnID", "FullName", "RefNumber" })
            {
                var wanted = rq.Elements(key).Select(e => e.Value).ToList();
                if (wanted.Count > 0) return all.Where(e => wanted.Contains((string)e.Element(key) ?? (string)e.Element("Name")));
            }
            string active = (string)rq.Element("ActiveStatus") ?? "ActiveOnly";
            if (active != "All")
                all = all.Where(e => e.Element("IsActive") == null || ((string)e.Element("IsActive") != "false") == (active == "ActiveOnly"));
            XElement from = rq.Descendants("FromModifiedDate").FirstOrDefault(), to = rq.Descendants("ToModifiedDate").FirstOrDefault();
            if (from != null) all = all.Where(e => Modified(e) >= DateTime.Parse(from.Value));
            if (to != null) all = all.Where(e => Modified(e) <= DateTime.Parse(to.Value));
            return all.ToList();
        }

        private XElement Add(XElement rq, XElement rs, string type)
        {
            XElement add = rq.Element(type + "Add");
            if (add == null) return Status(rs, 3000, "Error", "The request has no " + type + "Add element.");
            bool txn = TxnTypes.Contains(type);
            var ret = new XElement(type + "Ret");
            string now = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:sszzz");
            ret.Add(new XElement(txn ? "TxnID" : "ListID", (_company.Root.Elements().Count() + 1).ToString("X") + "-" + DateTimeOffset.UtcNow.ToUnixTimeSeconds()));
            ret.Add(new XElement("TimeCreated", now), new XElement("TimeModified", now), new XElement("EditSequence", DateTimeOffset.UtcNow.ToUnixTimeSeconds()));
            if (!txn && add.Element("Name") != null) ret.Add(new XElement("FullName", add.Element("Name").Value));
            ret.Add(add.Elements());
            _company.Root.Add(ret);
            _company.Save(_companyFile);
            Status(rs, 0, "Info", "Status OK");
            rs.Add(new XElement(ret));
            return rs;
        }

        private static bool IsOfType(string retName, string type)
        {
            if (!retName.EndsWith("Ret")) return false;
            // ItemQueryRq answers with every kind of item (ItemInventoryRet, ItemServiceRet, ...).
            return type == "Item" ? retName.StartsWith("Item") : retName == type + "Ret";
        }

        private static DateTime Modified(XElement e)
        {
            return DateTime.Parse((string)e.Element("TimeModified") ?? (string)e.Element("TimeCreated") ?? "1900-01-01");
        }

        private static XElement Shape(XElement ret, List<string> include)
        {
            var copy = new XElement(ret);
            if (include.Count > 0) copy.Elements().Where(e => !include.Contains(e.Name.LocalName)).Remove();
            return copy;
        }

        private static XElement Status(XElement rs, int code, string severity, string message)
        {
            rs.SetAttributeValue("statusCode", code);
            rs.SetAttributeValue("statusSeverity", severity);
            rs.SetAttributeValue("statusMessage", message);
            // statusCode first, as QuickBooks writes it.
            var attrs = rs.Attributes().OrderBy(a => a.Name.LocalName.StartsWith("status") ? 0 : 1).ToList();
            rs.ReplaceAttributes(attrs);
            return rs;
        }

        private void Check(string ticket)
        {
            if (_ticket == null || ticket != _ticket) throw Fail(0x8004040D, "The ticket parameter is invalid.");
        }

        private static COMException Fail(uint hresult, string message)
        {
            return new COMException(message, unchecked((int)hresult));
        }
    }
}
