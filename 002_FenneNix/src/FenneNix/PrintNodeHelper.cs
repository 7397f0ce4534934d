/*
 * Talks to the PrintNode REST API through WebClient to list computers and printers, pick a paper
 * size and submit base64 PDF print jobs, and to create, look up and delete child accounts.
 * Per-user calls authenticate with api_key_production, which the five-argument constructor fills
 * from an encrypted cache entry and, on a miss, from the whoami endpoint. Account-management calls
 * use a fixed parent credential instead. Every request builds its address with BuilUrl, and
 * failures are rethrown as a plain Exception whose message comes from GetException. Responses are
 * parsed with JsonHelper, either into the nested DTO classes or as dynamic arrays that
 * FormatPrinter and FormatComputer flatten into id/name or id/address pairs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using FenneNix.Resources;
using System.Web;

namespace FenneNix
{
    public class PrintNodeHelper
    {
        /// <summary>
        /// Shape of the client-download response; GetClients reads only its url field.
        /// </summary>
        private class Clients
        {
            public string url { get; set; }
        }

        /// <summary>
        /// Account response from the whoami and account endpoints; only the nested key pair is
        /// read, to choose the development or production key.
        /// </summary>
        private class AccountPrintNode
        {

            public ApiKeys ApiKeys { get; set; }
        }

        private class ApiKeys
        {
            public string development { get; set; }
            public string production { get; set; }
        }

        /// <summary>
        /// Sent as the basic-auth user name, with an empty password, on every per-user call; the
        /// parameterless constructor leaves it unassigned.
        /// </summary>
        public string api_key_production { get; set; }

        public PrintNodeHelper()
        {



        }
        public PrintNodeHelper(int tenantId,int userId, String email, String name, String lastname)
        {

            // Resolves the key once, at construction. A cache hit is decrypted. A miss triggers a
            // whoami request for the email's child account and caches the result, so construction
            // itself may make a network call and throw.
            api_key_production = GetPrintNodeKeyFromCache(tenantId, userId, email, name, lastname);


        }


        /// <summary>
        /// Deserialization target for the printers/{id} response; GetPrinterCapabities reads only
        /// capabilities.papers.
        /// </summary>
        public class Printer {
            public Capabilities capabilities { get; set; } 
        }

        public class Capabilities
        {
            /// <summary>
            /// Maps each paper name reported by the printer to its dimension array;
            /// GetBestPaperToPrint reads index 0 as width and index 1 as height.
            /// </summary>
            public Dictionary<string, int[]> papers { get; set; }
        }

        /// <summary>
        /// Flattened form of one papers entry, produced by GetPrinterCapabities and consumed by
        /// GetBestPaperToPrint.
        /// </summary>
        public class Papers
        {
            public string Name { get; set; }

            public int[] Dimension { get; set; }

        }
        #region Printer
        /// <summary>
        /// Get the printers related to printnode (computer)
        /// </summary>
        /// <returns></returns>
        public List<KeyValuePair<string, string>> GetPrintersList()
        {

            // Pairs of PrintNode computer id and inet address. The lookup below takes the key of
            // the first computer whose inet equals this machine's IPv4; when none matches, the
            // default pair gives id 0, which still goes into the request path.
            List<KeyValuePair<int, string>> computers = GetComputers();
            // validation 
            if (computers.Count == 0)
                throw new PrintNodeException(ValidationErrors.PNClienteRequired);
            // get the IPV4 from this computer
            String ip = GetIPv4();
            //find the computerID in printnode related to this IP
            int id = computers.Where(comp => comp.Value == ip).FirstOrDefault().Key;
            WebClient c = new WebClient();
            
            // Basic authentication: the PrintNode key is the user name and the password is empty.
            c.Credentials = new NetworkCredential(api_key_production, string.Empty);
            // execute the api
            String url = string.Format("computers/{0}/printers", id);
            using (c)
            {
                try
                {
                    // The response is a JSON array of printers. ToList runs the lazy FormatPrinter
                    // iterator inside the try, so errors while reading the dynamic objects are
                    // wrapped as well.
                    return FormatPrinter(JsonHelper.ToObject<dynamic[]>(c.DownloadString(BuilUrl(url)))).ToList();
                }
                catch (Exception e)
                {

                    // Any failure becomes a plain Exception carrying the mapped status message or
                    // the original message; the original exception is not attached as an inner
                    // exception.
                    throw new Exception(GetException(e));

                }
            }
        }
        #region PrintNodeAPI


        /// <summary>
        /// Get all the computers connected to the account PrintNode
        /// </summary>
        /// <returns></returns>
        public List<KeyValuePair<int, string>> GetComputers()
        {


            //New Client
            WebClient c = new WebClient();
            //Auth
            c.Credentials = new NetworkCredential(api_key_production, string.Empty);
            
            using (c)
            {
                try
                {

                    // Yields computer id as int and its inet address string, consumed by
                    // GetPrintersList.
                    return FormatComputer(JsonHelper.ToObject<dynamic[]>(c.DownloadString(BuilUrl("computers")))).ToList();





                }
                catch (WebException e)
                {

                    // Only WebException is caught here, so other errors, such as JSON parse
                    // failures, propagate unchanged.
                    throw new Exception(GetException(e));

                }
            }
        }
        #endregion

        /// <summary>
        /// Build the uri path 
        /// </summary>
        /// <param name="endpoint"></param>
        /// <returns></returns>
        private Uri BuilUrl(String endpoint)
        {
            // The PrintNodeApiUrl app setting overrides the built-in base address, and the
            // endpoint is appended after a slash, so "computers" becomes the base followed by
            // "/computers".
            return new Uri(string.Format((System.Configuration.ConfigurationManager.AppSettings["PrintNodeApiUrl"] ?? "https://api.printnode.com") + "/{0}", endpoint));
        }


        /// <summary>
        /// Covert the list of printers to a IEnumerable
        /// </summary>
        /// <param name="printers"></param>
        /// <returns></returns>
        private IEnumerable<KeyValuePair<String, string>> FormatPrinter(dynamic[] printers)
        {

            // Declared outside both loops and reset only after a pair is yielded.
            string key = string.Empty;
            string value = string.Empty;


            foreach (dynamic printer in printers)
            {

                // Each printer object is enumerated as attribute key/value pairs. An "id"
                // attribute fills key; any other attribute named "name" fills value. Once both are
                // non-empty, the pair is yielded and the inner loop breaks, skipping the printer's
                // remaining attributes.
                foreach (var att in printer)
                {

                    if (att.Key == "id")
                        key = att.Value.ToString();


                    else
                    {
                        if (att.Key == "name")
                            value = att.Value.ToString();




                        // The check runs only on non-id attributes, so with attributes ordered id,
                        // name it fires on name; if name comes first, the pair is emitted at the
                        // next attribute after id.
                        if (!string.IsNullOrEmpty(key) && !string.IsNullOrEmpty(value))
                        {
                            yield return new KeyValuePair<String, string>(key, value);
                            // Cleared so the next printer's pair is built from its own attributes.
                            key = string.Empty;
                            value = string.Empty;
                            break;
                        }
                    }



                }
            }

        }
        /// <summary>
        /// Covert the list of computer to a IEnumerable
        /// </summary>
        /// <param name="computers"></param>
        /// <returns></returns>
        private IEnumerable<KeyValuePair<int, string>> FormatComputer(dynamic[] computers)
        {

            // Zero means no id has been seen yet, so the emit check below waits until key is
            // non-zero.
            int key = 0;
            string value = string.Empty;


            foreach (dynamic printer in computers)
            {

                foreach (var att in printer)
                {

                    if (att.Key == "id")
                        key = att.Value;


                    else
                    {
                        // "inet" holds the computer's address string, which GetPrintersList
                        // compares against GetIPv4.
                        if (att.Key == "inet")
                            value = att.Value.ToString();




                        // Same rule as FormatPrinter: emit only on a non-id attribute once both
                        // parts are set, then reset and move to the next computer.
                        if (key != 0 && !string.IsNullOrEmpty(value))
                        {
                            yield return new KeyValuePair<int, string>(key, value);
                            key = 0;
                            value = string.Empty;
                            break;
                        }
                    }



                }
            }

        }
        #endregion
        #region PrintJob
        /// <summary>
        /// Send a pdf (base64 content) to print
        /// </summary>
        /// <param name="printerId"></param>
        /// <param name="file"></param>
        /// <param name="pair"></param>
        /// <param name="labelmodel"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public int PrintJobs(int printerId, String file, dynamic pair, LabelEditModel labelmodel, String content)
        {
            // new http client
            WebClient c = new WebClient();

            // auth

            c.Credentials = new NetworkCredential(api_key_production, string.Empty);

            // pair is dynamic: its Key goes into the title and its Value must expose DocNo.
            var p = pair.Value;

            // The POST body is the JSON payload. The response body is parsed as an integer, the id
            // PrintNode assigns to the created job.
            using (c)
            {
                // try to send it to print
                try
                {


                    // The title joins key, document number and file with underscores; for example,
                    // key "Lbl", DocNo 42 and file "a.pdf" give "Lbl_42_a.pdf". Building the
                    // payload also fetches the printer's papers and picks the closest fit, which
                    // is null when none is large enough.
                    var payload =

                        new
                        {
                            printerId =  printerId.ToString(),
                            title = string.Concat(pair.Key, "_",  p.DocNo, "_", file),
                            contentType = "pdf_base64",
                            content = content,
                            source = "AO_LabelTemplate",
                            options = new
                            {
                                fit_to_page = true,
                                paper = GetBestPaperToPrint(labelmodel.Container.PageWidth, labelmodel.Container.PageHeight, labelmodel.Container.UnitOfMeasurement, GetPrinterCapabities(printerId.ToString()).ToList())
                            }
                        };
                    
                    // send it
                    return Convert.ToInt32(Encoding.UTF8.GetString(c.UploadData(BuilUrl("printjobs"), "POST", Encoding.UTF8.GetBytes(JsonHelper.ToJSONAuto<object>(payload)))));


                }
                catch (Exception e)
                {

                    // An exception already wrapped by GetPrinterCapabities is a plain Exception,
                    // so HandleException finds no WebException and its message passes through
                    // unchanged.
                    throw new Exception(GetException(e));

                }
            }
        }




        /// <summary>
        /// Get the papers supported by the printer
        /// </summary>
        /// <returns></returns>
        public IEnumerable<Papers> GetPrinterCapabities(String printerId)
        {


            // GetPrinterCapabities is an iterator: nothing, including this request, runs until the
            // result is enumerated, which PrintJobs does through ToList.
            WebClient c = new WebClient();

            c.Credentials = new NetworkCredential(api_key_production, string.Empty);
            List<Printer> printer = null;
            // execute the api
            using (c)
            {
                try
                {
                    // printers/{id} answers with a JSON array, hence List<Printer>; SelectMany
                    // below merges the papers of every returned printer.
                    printer = JsonHelper.ToObject<List<Printer>>(c.DownloadString(BuilUrl(string.Format("printers/{0}",printerId))));


                }
                catch (WebException e)
                {

                    throw new Exception(GetException(e));

                }
            }

            // Each dictionary entry becomes one Papers item holding its name and raw dimension
            // array.
            foreach(var pap in printer.SelectMany(p => p.capabilities.papers))
            {
               
                yield return new Papers()
                {
                    Name = pap.Key,
                    Dimension = pap.Value
                };
            }
        }




        /// <summary>
        /// Returns the name of the smallest paper that fits the label. The label size is converted
        /// to tenths of a millimetre and compared directly with the printer's paper dimensions, so
        /// those are taken to be in the same unit.
        /// </summary>
        private String GetBestPaperToPrint(decimal pWidth, decimal pHeight, UnitOfMeasurementEnum UOM, List<Papers> papers)
        {


            Papers pFinal = null;
            
            // to tenths of a millimetre the dimension of the paper to print
            if(UOM == UnitOfMeasurementEnum.CM)
            {
                // One centimetre is 100 tenths of a millimetre, so a 5 cm width becomes 500.
                pWidth = pWidth * 10 * 10; 
                pHeight = pHeight * 10 * 10;
                
            }
            else
            {

                // Any unit other than CM is treated as inches: one inch is 254 tenths, so 4 in
                // becomes 1016.
                pWidth = pWidth * (decimal)25.4* 10;
                pHeight = pHeight * (decimal)25.4* 10;
            }

            // roudn it
            decimal w = Math.Round(pWidth); 
            // Math.Round uses its default midpoint-to-even rule, so 1016.5 becomes 1016.
            decimal h = Math.Round(pHeight);

            // this will have the smallest difference
            decimal? diffW = null, diffH = null;
            // The first paper at least as large in both dimensions sets the baseline. A later
            // fitting paper replaces it when its combined excess is less than or equal, so ties go
            // to the later paper. Example: target 1000x1500; A 1050x1500 has excess 50, then B
            // 1000x1520 has excess 20, so B is chosen. Smaller papers are never chosen.
            foreach(Papers p in papers)
            {
                //if we dont have the differences, try first set it
                if(!diffW.HasValue && !diffH.HasValue)
                {
                    //if the value (componment) is higher than the one we want, we can select it
                    if (p.Dimension.Count() > 0 && p.Dimension[0] >= w && p.Dimension[1] >= h)
                    {
                        // Baseline excess for the first fitting paper, later compared against
                        // other candidates.
                        diffW = p.Dimension[0] - w;
                        diffH = p.Dimension[1] - h;
                        pFinal = p;
                    }

                }
                // check the if component is higher than we want
                else if (p.Dimension.Count() > 0 && p.Dimension[0] >= w && p.Dimension[1] >= h)
                {
                    // this will be the differences
                    decimal wF, hF;
                    // Excess of this candidate over the target in each dimension, both zero or
                    // more.
                    wF = p.Dimension[0] - w;
                    hF = p.Dimension[1] - h;
                    // if both together are less than the other paper's differences, save them
                    if (wF + hF <= diffW + diffH)
                    {
                        
                        diffW = wF;
                        diffH = hF;
                        pFinal = p;
                    }
                    

                }



            }

            // Null when the list is empty or no paper fits both dimensions; PrintJobs sends that
            // value as the paper option.
            return pFinal == null ? null : pFinal.Name;

        }

        #endregion
        #region Helpers

        /// <summary>
        /// Get the IpV4 from this computer
        /// </summary>
        /// <returns></returns>
        private String GetIPv4()
        {

            // An empty host name resolves the local machine; the first IPv4 address in resolver
            // order is returned as dotted text.
            return Dns.GetHostEntry(string.Empty).AddressList.ToList().FindAll(a => a.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork).FirstOrDefault().ToString();

        }

        /// <summary>
        /// All known webservice execeptions
        /// </summary>
        /// <param name="ex"></param>
        /// <returns></returns>
        private string HandleException(Exception ex)
        {
            // Maps HTTP status codes to messages, and several codes share one: 503 uses the 500
            // message, 410 the 405 message, and 403 and 429 the 404 message. Any other code, a
            // missing HTTP response or a non-web exception gives an empty string.
            if (ex is WebException)
            {
                var webException = (WebException)ex;

                if (webException.Response is HttpWebResponse)
                {
                    var response = (HttpWebResponse)webException.Response;

                    if (response.StatusCode == HttpStatusCode.BadRequest)
                        return "Unable to send the data (400), please contact support";


                    else if (response.StatusCode == HttpStatusCode.Unauthorized)
                        return "Unauthorized (401), please contact support";

                    else if (response.StatusCode == HttpStatusCode.InternalServerError || response.StatusCode == HttpStatusCode.ServiceUnavailable)
                        return "Internal Server Error (500) , please contact support";

                    else if (response.StatusCode == HttpStatusCode.MethodNotAllowed || response.StatusCode == HttpStatusCode.Gone)
                        return "Method Not Allowed (405) , please contact support";

                    else if (response.StatusCode == HttpStatusCode.Forbidden || response.StatusCode == HttpStatusCode.NotFound || (int)response.StatusCode == 429)
                        return "Server Not Found (404) , please contact support";

                    else if (response.StatusCode == HttpStatusCode.Conflict)
                        return "Conflict with the server (409), we can not create an account at this moment, please contact support";

                    else return string.Empty;
                }

                return string.Empty;
            }

            return string.Empty;
        }
        /// <summary>
        /// Get the message to show for the exception
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
        private String GetException(Exception e)
        {

            var msj = HandleException(e);

            // The empty string from HandleException means no mapping exists, so the exception's
            // own message is used.
            if (string.IsNullOrEmpty(msj))
                return e.Message;

            return msj;

        }
        #endregion
        #region Cache

        private string ConstructKeyForPrintNodeKey(int tenantId, int userId, string email, string name, string lastname)
        {

            // For example, tenant 3 and user 7 give "3-7-" followed by the email, name and
            // lastname joined by hyphens.
            return String.Format("{0}-{1}-{2}-{3}-{4}", tenantId, userId, email, name, lastname);
        }

        private void SavePrintNodeKeyInCache(int tenantId, int userId, string email, string name, string lastname, string api_key)
        {

            String key = ConstructKeyForPrintNodeKey(tenantId, userId, email, name, lastname);

            // GetPrintNodeKeyFromCache decrypts with the same second argument, so both calls must
            // stay identical.
            String key_encrypt = CryptoHelper.EncryptData(api_key, "YOUR_PRINTNODE_API_KEY");


            // The value 60 goes to CacheManager as the entry's lifetime; once the entry is gone,
            // the next lookup calls the API again.
            CacheManager.SetCache(key, key_encrypt, 60);


        }

        private string GetPrintNodeKeyFromCache(int tenantId, int userId, string email, string name, string lastname)
        {

            String key = ConstructKeyForPrintNodeKey(tenantId, userId, email, name, lastname);


            var cached = CacheManager.GetCache(key);

            //In case the item not exists or has been expired

            if (cached == null)
            {

                // On a cache miss, the key is fetched, stored encrypted, and returned in plain
                // form to the constructor.
                var key_of_printnode = GetKeyFromPrintNodeAPI(email);

                SavePrintNodeKeyInCache(tenantId, userId, email, name, lastname, key_of_printnode);

                return key_of_printnode;
            }



            // On a cache hit, the stored string is decrypted back to the API key.
            return CryptoHelper.DecryptData(cached.ToString(), "YOUR_PRINTNODE_API_KEY");
        }

        /// <summary>
        /// Uses the parent credential plus the X-Child-Account-By-Email header, so whoami describes
        /// the child account for that email and returns its keys.
        /// </summary>
        private string GetKeyFromPrintNodeAPI(string email)
        {
            //New Client
            WebClient c = new WebClient();
            //Auth
            c.Credentials = new NetworkCredential("YOUR_PRINTNODE_API_KEY", string.Empty);

            //Add http header
            c.Headers.Add("X-Child-Account-By-Email", email);

            using (c)
            {
                try
                {

                    var printNodeUser = JsonHelper.ToObjectAuto<AccountPrintNode>(c.DownloadString(BuilUrl("whoami")));

                    // IsDebug selects the development key and otherwise the production key;
                    // CreateAccount applies the same rule.
                    if (SystemVariables.IsDebug)
                        return printNodeUser.ApiKeys.development;



                    return printNodeUser.ApiKeys.production;
                }
                catch (Exception e)
                {


                    throw new Exception(GetException(e));

                }
            }

        }
        #endregion

        /// <summary>
        /// Create a subccount for every single tenantuser, userId, name, lastname
        /// </summary>
        /// <param name="email"></param>
        /// <param name="password"></param>
        /// <param name="name"></param>
        /// <param name="lastname"></param>
        public void CreateAccount(String email, String password, String name, string lastname, int tenantId, int userId, int teId)
        {

            //New Client
            WebClient c = new WebClient();
            //Auth
            c.Credentials = new NetworkCredential("YOUR_PRINTNODE_API_KEY", string.Empty);

            // The body is JSON, and the UTF8 encoding setting below applies to the client's string
            // operations.
            c.Headers.Add(HttpRequestHeader.ContentType, "application/json");

            
            //Default is ISO-8859-1
            c.Encoding = Encoding.UTF8;

            using (c)
            {


                try
                {

                    // The person's first and last names are fixed to "-", and the username is the
                    // lowercased name and lastname joined by a dot, so "Name" and "Last" give
                    // "name.last". ApiKeys requests both keys so either mode can use the new
                    // account.
                    String payload = JsonHelper.ToJSONAuto<object>(
                                      new
                                      {
                                          person = new { firstName = "-", lastName = "-", email = email, password = password, username = name.ToLower() + "." + lastname.ToLower() },
                                          ApiKeys = new string[] { "development", "production" }

                                      }
                                  );

                    // The response is read as UTF-8 and deserialized to AccountPrintNode to get
                    // the new keys.
                    AccountPrintNode account = JsonHelper.ToObjectAuto<AccountPrintNode>(Encoding.UTF8.GetString(c.UploadData(BuilUrl("account"), "POST", Encoding.UTF8.GetBytes(payload))));

                    String key = string.Empty;

                    if (SystemVariables.IsDebug)
                    {

                        key = account.ApiKeys.development;

                    }

                    else
                    {
                        key = account.ApiKeys.production;
                    }



                    // The entry is keyed with teId in the tenant position, so it is found by a
                    // PrintNodeHelper later constructed with that value as tenantId, sparing that
                    // helper a whoami call.
                    SavePrintNodeKeyInCache(teId, userId, email, name, lastname, key);




                }
                catch (Exception e)
                {

                    throw new Exception(GetException(e));

                }
            }
        }

        /// <summary>
        /// Delete the account printnode child
        /// </summary>
        /// <param name="email"></param>
        public void DeleteAccount(String email)
        {

            //New Client
            WebClient c = new WebClient();
            //Auth
            c.Credentials = new NetworkCredential("YOUR_PRINTNODE_API_KEY", string.Empty);

            // The header selects which child account the DELETE removes.
            c.Headers.Add("X-Child-Account-By-Email", email);

            using (c)
            {

                try
                {

                    // UploadValues is used here only to send a DELETE with an empty form body; the
                    // response is not read.
                    c.UploadValues(BuilUrl("account"), "DELETE", new System.Collections.Specialized.NameValueCollection());

                }

                catch (Exception e)
                {

                    throw new Exception(GetException(e));

                }
            }
        }
        /// <summary>
        /// gets the list of PrintNode clients - default address to Windows and OSX applications for PrintNode.
        /// </summary>
        public List<String> GetClients()
        {



            // Makes two GET requests, Windows then OSX, each answering with a url, so the returned
            // list holds those two download addresses in that order.
            WebClient c = new WebClient();
            //Auth
            c.Credentials = new NetworkCredential("YOUR_PRINTNODE_API_KEY", string.Empty);

            List<String> applications = new List<String>();

            using (c)
            {

                try
                {

                    // The Windows client address is added first.
                    Clients clients = JsonHelper.ToObject<Clients>(c.DownloadString(BuilUrl("download/client/windows")));
                    applications.Add(clients.url);

                }
                catch (WebException e)
                {

                    throw new Exception(GetException(e));

                }
            }

            using (c)
            {

                try
                {

                    // The OSX client address is added second.
                    Clients clients = JsonHelper.ToObject<Clients>(c.DownloadString(BuilUrl("download/client/osx")));
                    applications.Add(clients.url);

                }
                catch (WebException e)
                {

                    throw new Exception(GetException(e));

                }
            }

            return applications;
        }
    }
}
