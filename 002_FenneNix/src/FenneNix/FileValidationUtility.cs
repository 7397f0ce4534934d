/*
 * Checks an upload before it is accepted. The file's extension chooses the leading bytes its
 * stream must start with, and the upload must be no larger than 25 MB. The SessionInfo overload
 * also throttles uploads by keeping a timestamp in the session. ValidateFileExtension reads from
 * the stream and rewinds it to 0 only on success, so callers that read the stream afterwards rely
 * on that path.
 */
using System;
using System.Linq;
using System.Web;
using System.IO;

namespace FenneNix
{
    public static class FileValidationUtility
    {
        public static bool ValidateFileUpload(HttpPostedFileBase file, SessionInfo session)
        {
            if (!ValidateFileExtension(file.FileName, file.InputStream))
                return false;
            // 25 * 1024 * 1024 = 26,214,400 bytes, and a file of exactly that size still passes.
            if (file.ContentLength > 25 * 1024 * 1024)
                return false;
            // The timestamp changes only after both checks above pass. For example, uploads at t=0
            // s and t=0.5 s reject the second one and move the stamp to t=60.5 s. A try at t=10 s
            // then gives a difference of -50,500 ms, which is at most 1000, so it is rejected too
            // and each rejected try pushes the lockout further out.
            if (!session.LastUploadDateTime.HasValue)
                session.LastUploadDateTime = DateTime.UtcNow;
            else if ((DateTime.UtcNow - session.LastUploadDateTime.Value).TotalMilliseconds <= 1000)
            {
                session.LastUploadDateTime = DateTime.UtcNow.AddMinutes(1);  // this disables upload for 1 minute if too many successive uploads
                return false;
            }
            else
                session.LastUploadDateTime = DateTime.UtcNow;
            return true;
        }

        /// <summary>
        /// Applies only the extension and size checks, with no per-session throttling.
        /// </summary>
        public static bool ValidateFileUpload(HttpPostedFileBase file, HttpSessionStateBase httpSession)
        {
            if (!ValidateFileExtension(file.FileName, file.InputStream))
                return false;
            if (file.ContentLength > 25 * 1024 * 1024)
                return false;

            return true;
        }
        internal static bool ValidateFileExtension(string fileName, Stream fileData)
        {
            // Lowercased so ".PDF" and ".pdf" reach the same case, and an extension not listed in
            // the switch falls through and is accepted.
            var fileExtension = Path.GetExtension(fileName).ToLower();

            // Allowable file types & their corresponding binary file headers
            switch (fileExtension)
            {
                case ".pdf":
                    var pdfHeader = new Byte[4];
                    fileData.Read(pdfHeader, 0, 4);
                    // BitConverter.ToString gives uppercase hex pairs joined by dashes, such as
                    // "25-50-44-46", and removing the dashes gives the string compared here.
                    if (BitConverter.ToString(pdfHeader).Replace("-", string.Empty) != "25504446") return false;
                    break;

                case ".jpeg":
                case ".jpg":
                case ".jpe":
                    var jpgHeader = new Byte[2];
                    fileData.Read(jpgHeader, 0, 2);
                    if (BitConverter.ToString(jpgHeader).Replace("-", string.Empty) != "FFD8") return false;
                    break;

                case ".png":
                    var pngHeader = new Byte[8];
                    fileData.Read(pngHeader, 0, 8);
                    if (BitConverter.ToString(pngHeader).Replace("-", string.Empty) != "89504E470D0A1A0A") return false;
                    break;

                // These three types share the same first 8 bytes, so the type is told apart by the
                // 8 bytes at offset 512, and that needs a seekable stream.
                case ".doc":
                case ".ppt":
                case ".xls":
                    byte[] compoundFileBinaryHeader = new Byte[8];
                    fileData.Read(compoundFileBinaryHeader, 0, 8);

                    string[] compoundFileBinaryFormatHeader = new string[] { "D0CF11E0A1B11AE1" };

                    string temp1 = BitConverter.ToString(compoundFileBinaryHeader).Replace("-", string.Empty);

                    if (!compoundFileBinaryFormatHeader.Contains(temp1))
                        return false;

                    byte[] compoundFileBinaryHeader2 = new Byte[8];
                    fileData.Position = 512;
                    fileData.Read(compoundFileBinaryHeader2, 0, 8);

                    string temp2 = BitConverter.ToString(compoundFileBinaryHeader2).Replace("-", string.Empty);

                    string[] pptHeaders = new string[] { "006E1EF0", "0F00E803", "A0461DF0", "FDFFFFFFnnnn0000" };
                    string[] xlsHeaders = new string[] { "0908100000060500", "FDFFFFFFnn00", "FDFFFFFFnn02", "FDFFFFFF20000000" };

                    // A .doc file is matched on the first 4 bytes at offset 512, which is 8 hex
                    // characters.
                    if (fileExtension == ".doc")
                        if (temp2.Substring(0, 8) != "ECA5C100")
                            return false;

                    // A .ppt file passes if either its first 4 bytes or all 8 bytes at offset 512
                    // match an entry.
                    if (fileExtension == ".ppt")
                        if (!pptHeaders.Contains(temp2.Substring(0, 8)) && !pptHeaders.Contains(temp2))
                            return false;

                    // A .xls file is compared on 6 bytes (12 hex characters) or on all 8.
                    if (fileExtension == ".xls")
                        if (!xlsHeaders.Contains(temp2.Substring(0, 12)) && !xlsHeaders.Contains(temp2))
                            return false;
                    break;

                case ".zip":
                    var zipHeader = new Byte[4];
                    fileData.Read(zipHeader, 0, 4);

                    // Zip Headers.
                    string[] zipFormatHeaders = new string[] { "504B0304", "504B0506", "504B0708" };

                    string temp = BitConverter.ToString(zipHeader).Replace("-", string.Empty);

                    if (!zipFormatHeaders.Contains(temp))
                        return false;
                    break;


                // A .docx file must match 8 bytes, which is stricter than the 4 bytes checked for
                // .zip.
                case ".docx":
                    var docxHeader = new Byte[8];
                    fileData.Read(docxHeader, 0, 8);

                    string docxHeaderString = BitConverter.ToString(docxHeader).Replace("-", string.Empty);

                    if (docxHeaderString != "504B030414000600")
                        return false;
                    break;
            }

            // Rewinds so later reads start at byte 0, while a rejection returns earlier and leaves
            // the stream where the reading stopped.
            fileData.Position = 0;
            return true;
        }

    }

}
