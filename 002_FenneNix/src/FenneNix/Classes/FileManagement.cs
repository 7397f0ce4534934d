/*
 * Stores tenant files on the local or mapped file system and picks which IFileManagement backend
 * the rest of the program gets. GetStoragePath turns a tenant id and subfolder into a
 * StorageModel, and the folder, upload and copy methods then work from that model's FullPath. The
 * read, existence and delete methods instead take a full file path that the caller has already
 * built. FileManagementFactory returns this class or S3FileManagement, depending on
 * SystemVariables.IsAWSHosted.
 */
using System;
using System.IO;
using System.Web;

namespace FenneNix
{
    public class FileManagement : IFileManagement
    {
        /// <summary>
        /// Creates the folder and any missing parent folders, and leaves an existing folder as it
        /// is.
        /// </summary>
        private void CreateFolder(string folderPath)
        {
            if (!Directory.Exists(folderPath))
                Directory.CreateDirectory(folderPath);
        }

        public void CreateFolder(StorageModel storageModel)
        {
            CreateFolder(storageModel.FullPath);
        }


        public string PathCombine(string folderPath, string fileName)
        {
            return Path.Combine(folderPath, fileName);
        }

        /// <summary>
        /// Resolves fileName against the folder and throws ArgumentException unless the result lies
        /// inside it. Both paths are made absolute first, so "..\" segments and rooted names are
        /// resolved before the check. The prefix gets a trailing separator so that a sibling such
        /// as C:\store2 does not pass for C:\store. Example: folder C:\store and name ..\x.txt give
        /// C:\x.txt, which fails the check. A null or empty folder means the current directory, and
        /// the match ignores case.
        /// </summary>
        private static string CombineWithinFolder(string folderPath, string fileName)
        {
            var basePath = Path.GetFullPath(string.IsNullOrEmpty(folderPath) ? "." : folderPath);
            var fullPath = Path.GetFullPath(Path.Combine(basePath, fileName));
            var prefix = basePath.EndsWith(Path.DirectorySeparatorChar.ToString()) ? basePath : basePath + Path.DirectorySeparatorChar;
            if (!fullPath.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                throw new ArgumentException("The file name must refer to a location inside the storage folder.", "fileName");
            return fullPath;
        }

        public string PathCombineFolders(string[] folders)
        {
            return Path.Combine(folders);
        }

        /// <summary>
        /// filePath must already be a full path, because it is not combined with the model's
        /// folder.
        /// </summary>
        public void DeleteIfExists(StorageModel storageModel, string filePath)
        {
            if (File.Exists(filePath))
                File.Delete(filePath);
        }

        /// <summary>
        /// Removes the file and then its immediate parent folder. Directory.Delete is not recursive
        /// here, so it throws IOException if anything else is left in that folder. A missing file
        /// is not an error and still returns true.
        /// </summary>
        public bool DeleteFileAndFolder(StorageModel storageModel, string path)
        {
            if (File.Exists(path))
            {
                //Delete it and its folder
                File.Delete(path);
                var parentFolder = Path.GetDirectoryName(path);
                if (!string.IsNullOrEmpty(parentFolder))
                {
                    Directory.Delete(parentFolder);
                }
            }
            return true;
        }


        /// <summary>
        /// Builds &lt;tenantPath&gt;\&lt;tenantId&gt; plus four subfolders, using backslash
        /// separators. Example: D:\data and tenant 7 give D:\data\7, D:\data\7\ItemImage, and so
        /// on.
        /// </summary>
        public void CreateTenantDefaults(int tenantId, string tenantPath)
        {
            tenantPath = tenantPath + "\\" + tenantId.ToString();
            CreateFolder(tenantPath);
            CreateFolder(tenantPath + "\\ItemImage");
            CreateFolder(tenantPath + "\\Imports");
            CreateFolder(tenantPath + "\\Attachments");
            CreateFolder(tenantPath + "\\Temp");
        }

        public StorageModel GetStoragePath(int? tenantId, string subdirectory, string dbServerName = "")
        {
            if (SystemVariables.IsSaaS)
            {
                // A tenant id of 0 counts as no tenant, so the path gets no tenant segment.
                if (tenantId == 0)
                {
                    tenantId = null;
                }
                string root = tenantId.HasValue ? "\\" + tenantId.Value : "";

                // When no server name is passed, the tenant's license info comes from the cache,
                // or is loaded and cached on a miss. The name of its storage server then becomes
                // the base of the path.
                if (dbServerName == "" && tenantId.HasValue)
                {
                    var cacheKey = CacheManager.ConstructKey((int)tenantId, RecordTypeEnum.None, "LicenseInfo");
                    var licenseInfo = (Master.LicenseInfo)CacheManager.GetCache(cacheKey);
                    if (licenseInfo == null)
                    {
                        var tenantService = new Master.TenantService();
                        licenseInfo = tenantService.LoadLicenseInfo((int)tenantId);
                        CacheManager.SetCache(cacheKey, licenseInfo, 0);
                    }
                        dbServerName = new Master.StorageServerService().Load(licenseInfo.StorageServerId).Name;
                       
                }
                // Leading backslashes are stripped so that Path.Combine does not treat the segment
                // as rooted and drop the server part. Example: server S, tenant 5 and subdirectory
                // \Attachments give S\5\Attachments.
                root = root.TrimStart(new char[] {'\\'});
                string fullPath = Path.Combine(dbServerName, root);
                subdirectory = subdirectory.TrimStart(new char[] { '\\' });
                fullPath = Path.Combine(fullPath, subdirectory);
                // Only the Imports path gets a trailing backslash.
                if (subdirectory == "Imports")
                {
                    fullPath = fullPath + "\\";
                }

                return new StorageModel()
                {
                    StorageLifecycle = StorageLifecycleEnum.None,
                    FullPath = fullPath,
                    RootFolderName = root,
                    FolderName = subdirectory
                };
            }
            else
            {
                // Outside SaaS, the folder sits under the web application root through MapPath, so
                // this branch needs a current HttpContext.
                return new StorageModel()
                {
                    StorageLifecycle = StorageLifecycleEnum.None,
                    FullPath = HttpContext.Current.Server.MapPath("~/" + subdirectory + "/"),
                    RootFolderName = "",
                    FolderName = subdirectory
                };
            }
        }

        /// <summary>
        /// CombineWithinFolder checks the target path. The folder itself must already exist.
        /// </summary>
        public bool UploadFile(StorageModel storageModel, string fileName, byte[] fileBytes)
        {
            string path = CombineWithinFolder(storageModel.FullPath, fileName);
            if (File.Exists(path))
            {
                File.Delete(path);
            }
            FileStream sourceFile = new FileStream(path, FileMode.Create, FileAccess.ReadWrite);
            sourceFile.Write(fileBytes, 0, fileBytes.Length);
            sourceFile.Close();
            return true;
        }

        /// <summary>
        /// The caller's stream is copied from its current position and is then closed here.
        /// </summary>
        public bool UploadFile(StorageModel storageModel, string fileName, Stream fileBytes)
        {
            string path = CombineWithinFolder(storageModel.FullPath, fileName);
            if (File.Exists(path))
            {
                File.Delete(path);
            }
            FileStream sourceFile = new FileStream(path, FileMode.Create, FileAccess.ReadWrite);
            fileBytes.CopyTo(sourceFile);
            fileBytes.Close();
            sourceFile.Close();
            return true;
        }

        /// <summary>
        /// A MemoryStream argument binds to this overload rather than the Stream one. It copies
        /// from the stream's current position, so the caller rewinds the stream first, and the
        /// stream is left open.
        /// </summary>
        public void UploadFile(StorageModel storageModel, string fileName, MemoryStream fileBytes)
        {
            using (var fileStream = new FileStream(CombineWithinFolder(storageModel.FullPath, fileName), FileMode.Create, FileAccess.Write))
            {
                fileBytes.CopyTo(fileStream);
            }
        }

        public bool FileExists(StorageModel storageModel, string filePath)
        {
            return File.Exists(filePath);
        }

        /// <summary>
        /// searchPrefix is treated as a full file path. FileInfo.Length throws
        /// FileNotFoundException if the file is absent, and the length is cast to int.
        /// </summary>
        public int GetObjectSize(StorageModel storageModel, string searchPrefix)
        {
            var fileInfo = new FileInfo(searchPrefix);
            return (int)fileInfo.Length;
        }

        public byte[] GetFileBytes(StorageModel storageModel, string filePath)
        {
            return File.ReadAllBytes(filePath);
        }

        /// <summary>
        /// Copies one file from source.FullPath to destination.FullPath without overwriting. An
        /// existing destination, like any other exception, gives false.
        /// </summary>
        public bool Copy(StorageModel source, StorageModel destination)
        {
            try
            {
                File.Copy(source.FullPath, destination.FullPath);
                return true;
            }
            catch (Exception)
            {
            }

            return false;
        }
    }

    public static class FileManagementFactory
    {
        /// <summary>
        /// Each call returns a new instance. The S3 variant's constructor contacts S3 to make sure
        /// its buckets exist.
        /// </summary>
        public static IFileManagement GetFileManagement()
        {
            IFileManagement fileManagement;
            if (!SystemVariables.IsAWSHosted)
            {
                fileManagement = new FileManagement();
            }
            else
            {
                fileManagement = new S3FileManagement();
            }
            return fileManagement;
        }
    }
}
