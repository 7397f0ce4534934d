using System;
using System.IO;
using System.Web;

namespace ELVODEX
{
    public static class FileHelper
    {
        /// <summary>The MIME type for a file name, from its extension.</summary>
        public static string GetContentType(string path)
        {
            return MimeMapping.GetMimeMapping(Path.GetFileName(path));
        }

        /// <summary>True for a path on this server's disk, false for a URL (S3 etc.).</summary>
        public static bool IsLocalPath(string path)
        {
            if (string.IsNullOrEmpty(path))
                return false;
            Uri uri;
            if (Uri.TryCreate(path, UriKind.Absolute, out uri) && !string.IsNullOrEmpty(uri.Scheme) && uri.Scheme.Length > 1)
                return uri.IsFile;
            return Path.IsPathRooted(path);
        }
    }
}
