/*
 * Implements the same storage operations against Amazon S3, where paths are key prefixes and
 * folders are zero-length objects whose keys end in "/". GetStoragePath builds the key prefix and
 * picks a bucket from the folder's lifecycle: immediate, intermediate or permanent. S3Integration
 * gives the first two buckets automatic expiry. Uploads go through a malware scan first and are
 * refused when the scan does not pass. Each operation opens and disposes its own S3Integration, so
 * calls share no client.
 */
using System;
using System.Linq;
using System.IO;
using System.Net;
using Amazon.S3.Model;


namespace FenneNix
{
    public class S3FileManagement : IFileManagement
    {
        /// <summary>
        /// Every construction runs bucket setup: missing buckets are created and the expiry rules
        /// are applied again.
        /// </summary>
        public S3FileManagement()
        {
            using (var s3 = new S3Integration())
            {
                s3.InitStorageServer();
            }
        }

        public void CreateFolder(StorageModel storageModel)
        {
            using (var s3 = new S3Integration())
            {
                s3.CreateEmptyFolderInBucket(storageModel.BucketName, storageModel.FullPath);
            }
        }

        /// <summary>
        /// Joins the segments with "/" and always ends with one. A single Replace pass collapses
        /// doubled slashes. Example: [5, Temp/] gives 5/Temp// and then 5/Temp/.
        /// </summary>
        public string PathCombineFolders(string[] folders)
        {
            var path = string.Empty;
            foreach (var folder in folders)
            {
                path += String.Format("{0}/", folder);
            }
            return path.Replace(@"//", @"/");
        }


        /// <summary>
        /// Adds no trailing slash. Example: 5/Temp/ and a.txt give 5/Temp//a.txt and then
        /// 5/Temp/a.txt.
        /// </summary>
        public string PathCombine(string folderPath, string fileName)
        {
            return string.Format("{0}/{1}", folderPath, fileName).Replace(@"//", @"/");
        }


        /// <summary>
        /// Returns false without uploading when the scan rejects the file. Otherwise S3Integration
        /// joins FullPath and fileName into the key, for example 5/Temp/a.txt.
        /// </summary>
        public bool UploadFile(StorageModel storageModel, string fileName, Stream fileBytes)
        {
            if (!IsFileSafe(fileBytes, fileName)) return false; //for virus scanning
            using (var s3 = new S3Integration())
            {
                s3.UploadFileToS3Bucket(storageModel.BucketName, storageModel.FullPath, fileName, fileBytes);
            }

            return true;
        }

        /// <summary>
        /// A file passes only when the scanner returns false. A result of true (flagged), null (no
        /// verdict) or any exception rejects it. On anything other than Windows with major version
        /// 10 no scan runs and the file passes.
        /// </summary>
        private bool IsFileSafe(byte[] fileBytes, string fileName)
        {
            AMSIWrapper scan = new AMSIWrapper("FenneNix");
            try
            {
                OperatingSystem os = System.Environment.OSVersion;
                if (os.Platform == PlatformID.Win32NT && os.Version.Major == 10)
                {
                    int result = 0;
                    bool? f = scan.ScanBytes(fileBytes, fileName, out result);
                    if (f != null && (bool)f == true)
                    {
                        return false;
                    }
                    else if (f == null)
                    {
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                return false;
            }

            return true;
        }

        private bool IsFileSafe(Stream fileStream, string fileName)
        {
            AMSIWrapper scan = new AMSIWrapper("FenneNix");
            // Setting Position needs a seekable stream. This line sits outside the try, so a
            // failure here reaches the caller instead of returning false.
            fileStream.Position = 0;
            try
            {
                OperatingSystem os = System.Environment.OSVersion;
                if (os.Platform == PlatformID.Win32NT && os.Version.Major == 10)
                {
                    int result = 0;
                    bool? f = scan.ScanStream(fileStream, fileName, out result);
                    if (f != null && (bool)f == true)
                    {
                        return false;
                    }
                    else if (f == null)
                    {
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                return false;
            }
            // The stream is rewound again after the scan so that the upload reads it from the
            // start.
            fileStream.Position = 0;
            return true;
        }


        /// <summary>
        /// This is a prefix match: any key that starts with filePath counts, including a folder
        /// marker or a longer name such as a.txt2 for a.txt.
        /// </summary>
        public bool FileExists(StorageModel storageModel, string filePath)
        {
            using (var s3 = new S3Integration())
            {
                return s3.ListObjectsFromBucket(storageModel.BucketName, filePath).Any();
            }
        }

        public byte[] GetFileBytes(StorageModel storageModel, string filePath)
        {
            using (var s3 = new S3Integration())
            {
                // Downloads the first key listed under the prefix. With no match, an empty key is
                // passed on.
                var list = s3.ListObjectsFromBucket(storageModel.BucketName, filePath);
                var fileKey = list.Any() ? list[0].Key : string.Empty;
                return s3.DownloadFile(storageModel.BucketName, fileKey);
            }
        }

        /// <summary>
        /// Returns the size of the first object under the prefix, or 0 when none is listed.
        /// </summary>
        public int GetObjectSize(StorageModel storageModel, string searchPrefix)
        {
            using (var s3 = new S3Integration())
            {
                var list = s3.ListObjectsFromBucket(storageModel.BucketName, searchPrefix);
                if (!list.Any())
                {
                    return 0;
                }
                return (int)list[0].Size;
            }
        }

        public void DeleteIfExists(StorageModel storageModel, string filePath)
        {
            using (var s3 = new S3Integration())
            {
                var list = s3.ListObjectsFromBucket(storageModel.BucketName, filePath);
                // Matches either the exact key or its folder marker (the key plus "/"), and
                // deletes only that one object. Other keys under the prefix remain.
                var match = list.FirstOrDefault(o => o.Key == filePath || o.Key == filePath + "/");
                if (match != null)
                {
                    s3.DeleteFileByKey(storageModel.BucketName, match.Key);
                }
            }
        }

        /// <summary>
        /// path must contain "/". The parent is everything before the last slash. Example:
        /// 5/Attachments/12/a.pdf gives 5/Attachments/12, whose marker 5/Attachments/12/ is then
        /// deleted. Without a "/", Substring gets a length of -1 and throws. Otherwise the method
        /// returns true.
        /// </summary>
        public bool DeleteFileAndFolder(StorageModel storageModel, string path)
        {
            DeleteIfExists(storageModel, path);
            //Also delete the parent folder
            var pathToParent = path.Substring(0, path.LastIndexOf(@"/"));
            DeleteIfExists(storageModel, pathToParent);
            return true;
        }
        /// <summary>
        /// The prefix is always "&lt;tenantId&gt;/", whatever tenantPath holds. Tenant markers go
        /// to the permanent and intermediate buckets. Each subfolder goes to the bucket its record
        /// type maps to: ItemImage and Attachments to permanent, Imports and Temp to intermediate.
        /// These match the buckets GetStoragePath picks for the same folder names.
        /// </summary>
        public void CreateTenantDefaults(int tenantId, string tenantPath)
        {
            using (var s3 = new S3Integration())
            {
                tenantPath = tenantId + "/";
                s3.CreateEmptyFolderInBucket(s3.PermanentBucket, tenantPath);
                s3.CreateEmptyFolderInBucket(s3.IntermediateBucket, tenantPath);
                s3.CreateEmptyFolderInBucket(GetTenantBucketNameByRecordType(RecordTypeEnum.ItemImage), tenantPath + "ItemImage/");
                s3.CreateEmptyFolderInBucket(GetTenantBucketNameByRecordType(RecordTypeEnum.Attachment), tenantPath + "Attachments/");
                s3.CreateEmptyFolderInBucket(GetTenantBucketNameByRecordType(RecordTypeEnum.ImportJob), tenantPath + "Imports/");
                s3.CreateEmptyFolderInBucket(GetTenantBucketNameByRecordType(RecordTypeEnum.None), tenantPath + "Temp/");
            }
        }

        /// <summary>
        /// The key prefix depends only on tenantId and subdirectory. Example: tenant 5 and Imports
        /// give FullPath 5/Imports/, the Intermediate lifecycle and the intermediate bucket. No
        /// tenant and Temp give Temp/ in the immediate bucket. No tenant and no subdirectory give
        /// an empty FullPath. Tenant 0 is kept as the prefix 0/.
        /// </summary>
        public StorageModel GetStoragePath(int? tenantId, string subdirectory, string dbServerName = "")
        {
            var root = tenantId.HasValue ? tenantId.Value.ToString() : string.Empty;
            if (!string.IsNullOrEmpty(subdirectory))
            {
                if (!string.IsNullOrEmpty(root))
                {
                    root = root + "/" + subdirectory;
                }
                else
                {
                    root = subdirectory;
                }
               
                root = root.Replace(@"//", @"/");
            }
            if (!string.IsNullOrEmpty(root))
            {
                root = root + "/";
            }

            // subdirectory must not be null here, because both lifecycle helpers call Equals on
            // it.
            var lifeCycle = tenantId.HasValue ? GetTenantLifecycle(subdirectory) : GetRootLifecycle(subdirectory);
            return new StorageModel()
            {
                RootFolderName = tenantId.HasValue ? tenantId.Value.ToString() : string.Empty,
                FolderName = subdirectory,
                FullPath = root,
                StorageLifecycle = lifeCycle,
                BucketName = GetBucketNameByLifecycle(lifeCycle)
            };
        }

        /// <summary>
        /// Scans first and returns false without uploading if the scan rejects the file.
        /// </summary>
        public bool UploadFile(StorageModel storageModel, string fileName, byte[] fileBytes)
        {
            if (!IsFileSafe(fileBytes, fileName)) return false; //for virus scanning
            using (var s3 = new S3Integration())
            {
                var updatedPath = string.Format("{0}/{1}", storageModel.FullPath, fileName);
                updatedPath = updatedPath.Replace(@"//", @"/");
                s3.UploadFileToS3Bucket(storageModel.BucketName, updatedPath, fileName, fileBytes);
            }
            return true;
        }

        /// <summary>
        /// Copies the first object under the source prefix. If an object already exists under the
        /// destination prefix, its key is overwritten; otherwise destination.FullPath becomes the
        /// key. Success means HTTP 200. No source object, or any exception, gives false.
        /// </summary>
        public bool Copy(StorageModel source, StorageModel destination)
        {
            try
            {
                using (var s3 = new S3Integration())
                {
                    var originalObjects = s3.ListObjectsFromBucket(source.BucketName, source.FullPath);
                    if (!originalObjects.Any())
                    {
                        return false;
                    }
                    var duplicatedObjects = s3.ListObjectsFromBucket(destination.BucketName, destination.FullPath);
                    var destinationKey = duplicatedObjects.Any() ? duplicatedObjects[0].Key : destination.FullPath;

                    return s3.CopyObject(source.BucketName, originalObjects[0].Key, destination.BucketName, destinationKey).HttpStatusCode == HttpStatusCode.OK;

                }
            }
            catch (Exception ex)
            {
            }
            return false;
        }

        /// <summary>
        /// The default, Company, maps to the permanent bucket.
        /// </summary>
        private string GetTenantBucketNameByRecordType(RecordTypeEnum recordType = RecordTypeEnum.Company)
        {
            return GetBucketNameByLifecycle(GetTenantLifecycle(recordType));
        }

        /// <summary>
        /// Opens a client only to read the bucket name fields. None, and any other value, fall back
        /// to the permanent bucket.
        /// </summary>
        private string GetBucketNameByLifecycle(StorageLifecycleEnum storageLifecycle)
        {
            using (var s3 = new S3Integration())
            {
                switch (storageLifecycle)
                {
                    case StorageLifecycleEnum.Immediate:
                        return s3.ImmediateBucket;
                    case StorageLifecycleEnum.Intermediate:
                        return s3.IntermediateBucket;
                    case StorageLifecycleEnum.Permanent:
                        return s3.PermanentBucket;
                    default:
                        return s3.PermanentBucket;
                }
            }
        }
        /// <summary>
        /// Names are matched case-sensitively. Temp and Imports expire, and every other tenant
        /// folder is permanent.
        /// </summary>
        private StorageLifecycleEnum GetTenantLifecycle(string folderName)
        {
            if (folderName.Equals("Temp") || folderName.Equals("Imports"))
            {
                return StorageLifecycleEnum.Intermediate;
            }
            else if (folderName.Equals("Attachments") || folderName.Equals("ItemImage") || folderName.Equals("DatabaseBackups"))
            {
                return StorageLifecycleEnum.Permanent;
            }

            return StorageLifecycleEnum.Permanent;
        }

        /// <summary>
        /// Temp outside a tenant goes to the one-day bucket, and every other root folder goes to
        /// the five-day bucket.
        /// </summary>
        private StorageLifecycleEnum GetRootLifecycle(string folderName)
        {
            if (folderName.Equals("Temp"))
            {
                return StorageLifecycleEnum.Immediate;
            }
            else if (folderName.Equals("NewCustomerDatabases") || folderName.Equals("DbBackup"))
            {
                return StorageLifecycleEnum.Intermediate;
            }
            return StorageLifecycleEnum.Intermediate;
        }



        /// <summary>
        /// The record-type version of the folder mapping: ImportJob and None (which the Temp folder
        /// uses) are Intermediate, and every other type is Permanent.
        /// </summary>
        private StorageLifecycleEnum GetTenantLifecycle(RecordTypeEnum type = RecordTypeEnum.Company)
        {
            if (type == RecordTypeEnum.ImportJob || type == RecordTypeEnum.None)
            {
                return StorageLifecycleEnum.Intermediate;
            }
            else if (type == RecordTypeEnum.Attachment)
            {
                return StorageLifecycleEnum.Permanent;
            }
            return StorageLifecycleEnum.Permanent;
        }
    }
}
