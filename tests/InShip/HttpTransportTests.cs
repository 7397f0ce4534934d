using System;
using System.Text;
using MimeCore;
using Xunit;

namespace Tests.InShip
{
    // The HTTP client the Shiprequest sessions rest on: HttpConnection writing its own request over the socket transport
    // (TransportBase) and reading status line, headers and body back.
    public class HttpTransportTests
    {
        [Fact]
        public void Post_OverTheSocketTransport_SendsBodyAndReadsReply()
        {
            using (var server = new CarrierServer())
            {
                server.ReplyBody = "<Reply><Status>OK</Status></Reply>";
                var connection = new HttpConnection(null, new object());
                connection.SetContentType("text/xml");
                connection.SetPostData(Encoding.ASCII.GetBytes("<Request>ping</Request>"));

                connection.Post(server.Url + "submit");

                Assert.Equal("POST", server.LastMethod);
                Assert.Equal("/submit", server.LastPath);
                Assert.Equal("<Request>ping</Request>", server.LastBody);
                Assert.StartsWith("HTTP/1.1 200", connection.GetStatusLine());
                Assert.Equal(server.ReplyBody, Encoding.ASCII.GetString(connection.GetTransferredData()));
            }
        }
    }
}
