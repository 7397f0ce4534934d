/*
 * Carries one resolved storage location between the storage backends: its path, tenant root,
 * folder, lifecycle and S3 bucket.
 */
namespace FenneNix
{
    public class StorageModel
    {
        public StorageLifecycleEnum StorageLifecycle { get; set; }
        public string RootFolderName { get; set; }
        public string FolderName { get; set; }
        public string FullPath { get; set; }
        public string BucketName { get; set; }
    }
    
}
