/*
 * Carries a single flag, IsEnabled, which is off by default.
 */
using System.Xml.Schema;
using System.Xml.XPath;
using System.IO.Compression;
using System.Security.Cryptography;

namespace MimeCore {
internal sealed class RequestOptions {

    public bool IsEnabled = false;

}

}
