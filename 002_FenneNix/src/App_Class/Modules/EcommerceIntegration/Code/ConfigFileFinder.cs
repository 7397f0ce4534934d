/*
 * Maps an id to an XML config path under a fixed root, for example id 7 gives
 * D:\Temp\xml\conf\Config_7.xml, and creates that folder first if it is missing.
 */
using System.IO;
using System.Security;

namespace FenneNix.EcommerceIntegration
{
    internal static class ConfigFileFinder
    {
        internal static string GetConfigFilename(string id)
        {
            var result = Path.Combine(@"D:\Temp\", string.Format(@"xml\conf\Config_{0}.xml", id));

            Directory.CreateDirectory(Path.GetDirectoryName(result));

            return result;
        }
    }
}
