/*
 * Builds and sends HttpWebRequest calls. CreatRequest sets the method and the JSON headers,
 * AddBasicAuth adds a Basic Authorization header, getHttpResponse writes a UTF-8 body and returns
 * the response, and httpPOST reads that response as text. PostSoapReq does an XML POST on its own,
 * with an ASCII-encoded body, and returns the response text. Network and HTTP errors come out of
 * GetResponse as exceptions.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
namespace FenneNix
{
    public class HttpWebRequestHelper
    {
        /// <summary>
        /// Returns the response body as text, or an empty string if the response stream is null.
        /// </summary>
        public static string httpPOST(HttpWebRequest objRequest, string dataParm)
        {
            var encoding = new UTF8Encoding(true, true);
            var bytes = encoding.GetBytes(dataParm);
            string reqResult = string.Empty;
            using (var sw = objRequest.GetRequestStream())
            {
                using (var sr = getHttpResponse(objRequest, dataParm).GetResponseStream())
                {
                    if (sr != null)
                        using (var ssr = new StreamReader(sr))
                            reqResult = ssr.ReadToEnd();
                }
            }
            return reqResult;
        }

        public static HttpWebResponse getHttpResponse(HttpWebRequest objRequest, string dataParm)
        {
            // UTF8Encoding(true, true) throws on invalid characters such as unpaired surrogates,
            // and GetBytes adds no byte-order mark.
            var encoding = new UTF8Encoding(true, true);
            var bytes = encoding.GetBytes(dataParm);
            using (var sw = objRequest.GetRequestStream())
            {
                sw.Write(bytes, 0, bytes.Length);
                return (HttpWebResponse)objRequest.GetResponse();
            }
        }

        /// <summary>
        /// By default it makes a JSON POST, and uri must be absolute or the Uri constructor throws.
        /// </summary>
        public static HttpWebRequest CreatRequest(string uri, string method = "POST", string accepts = "application/json",string contentType= "application/json")
        {
            var request = (HttpWebRequest)HttpWebRequest.Create(new Uri(uri));
            request.Method = method;
            request.Accept = accepts;
            request.ContentType = contentType;
            return request;
        }

        public static void AddBasicAuth(HttpWebRequest request, string username, string password)
        {
            // Joins the name and password with a colon, encodes them as ISO-8859-1 and then
            // Base64, so for example "a:b" becomes "YTpi".
            string auth = Convert.ToBase64String(Encoding.GetEncoding("ISO-8859-1").GetBytes(username + ":" + password));
            request.Headers.Add("Authorization", "Basic " + auth);
        }

        public static string PostSoapReq(string url, string xml, string appstring = "", string soapaction = "")
        {
            try
            {
                string res = null;

                ASCIIEncoding encoding = new ASCIIEncoding();
                byte[] bytes = null;
                HttpWebRequest req = null;
                bytes = encoding.GetBytes(xml);

                //Setup Req
                req = (HttpWebRequest)HttpWebRequest.Create(url);
                req.Method = "POST";
                req.Accept = "text/xml";
                // The content type and SOAPAction header are set only when the arguments are not
                // blank.
                if (!string.IsNullOrEmpty(appstring.Trim()))
                    req.ContentType = appstring;
                if (!string.IsNullOrEmpty(soapaction.Trim()))
                    req.Headers.Add("SOAPAction", soapaction);
                // The body length is declared before the request stream is opened.
                req.ContentLength = bytes.Length;

                //Write Data
                Stream outputStreamsoap = req.GetRequestStream();
                outputStreamsoap.Write(bytes, 0, bytes.Length);
                outputStreamsoap.Close();
                // GetResponse throws WebException for error status codes, and the catch below
                // rethrows it with its stack trace unchanged.
                HttpWebResponse resFromSrvr = (HttpWebResponse)req.GetResponse();

                //Read Response Data
                Stream ReceiveStream = resFromSrvr.GetResponseStream();
                StreamReader sr = new StreamReader(ReceiveStream);

                res = sr.ReadToEnd();
                sr.Close();
                ReceiveStream.Close();
                resFromSrvr.Close();
                return res;
            }
            catch (Exception)
            {
                throw;
            }


        }
    }
}
