/*
 * Storage operations over a StorageModel location: creating folders, combining paths, uploading,
 * checking existence, reading bytes, sizing, deleting and copying.
 */
using System.IO;

namespace FenneNix
{
    public interface IFileManagement
    {
		void CreateFolder(StorageModel storageModel);
		string PathCombine(string folderPath, string fileName);
		string PathCombineFolders(string[] folders);
		void DeleteIfExists(StorageModel storageModel, string filePath);
        bool DeleteFileAndFolder(StorageModel storageModel, string path);
        void CreateTenantDefaults(int tenantId, string tenantPath);
        /// <summary>
        /// Builds the StorageModel the other members take. tenantId is nullable, and dbServerName
        /// is optional with an empty default.
        /// </summary>
        StorageModel GetStoragePath(int? tenantId, string subdirectory, string dbServerName = "");
        bool UploadFile(StorageModel storageModel, string fileName, byte[] fileBytes);
        /// <summary>
        /// Stream overload of UploadFile, for callers that hold a stream rather than a byte array.
        /// </summary>
        bool UploadFile(StorageModel storageModel, string fileName, Stream fileBytes);
        bool FileExists(StorageModel storageModel, string filePath);
        int GetObjectSize(StorageModel storageModel, string searchPrefix);
        byte[] GetFileBytes(StorageModel storageModel, string filePath);
        /// <summary>
        /// Copy takes two StorageModel values, a source and a destination, rather than file paths.
        /// </summary>
        bool Copy(StorageModel source, StorageModel destination);
    }
}
