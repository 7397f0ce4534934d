/*
 * Wraps one Amazon S3 client with the bucket, folder, object, copy and pre-signed URL calls that
 * the storage layer uses. Three bucket name fields define the storage tiers. InitStorageServer
 * creates any missing buckets and gives the immediate and intermediate ones expiry rules of one
 * and five days, while the permanent bucket keeps its objects. Most calls catch AmazonS3Exception,
 * log it to the console and return an empty result or a response with status 500 instead of
 * throwing, so callers check the returned value or status. Instances are used inside using blocks,
 * and Dispose releases the client.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Amazon;
using Amazon.S3.Model;
using Amazon.S3;
using Amazon.S3.Util;

namespace FenneNix
{
    public class S3Integration : IDisposable
    {
        /// <summary>
        /// Created once per instance and released in Dispose.
        /// </summary>
        private readonly IAmazonS3 _s3Client;

        public string PermanentBucket = "numbercruncher-permanent";		//this should be all alphabetic and no _
        public string ImmediateBucket = "numbercruncher-immediate";
        public string IntermediateBucket = "numbercruncher-intermediate";

        public S3Integration()
        {
            // The region is fixed. No credentials are passed, so the SDK's default credential
            // lookup supplies them.
            _s3Client = new AmazonS3Client(RegionEndpoint.USEast1);
        }

        /// <summary>
        /// Buckets are created before their lifecycle rules are put, because a rule needs an
        /// existing bucket. A rule that fails is swallowed, which leaves that bucket without
        /// expiry.
        /// </summary>
        public void InitStorageServer()
        {
            CreateBucket(PermanentBucket);
            CreateBucket(ImmediateBucket);
            CreateBucket(IntermediateBucket);

            PutLifeCycleConfigurationToBucket(ImmediateBucket, LifecycleConfigImmediate());
            PutLifeCycleConfigurationToBucket(IntermediateBucket, LifecycleConfigIntermediate());
        }

        /// <summary>
        /// Get a list of all the buckets that are in the account
        /// return null - for any error.
        /// </summary>
        public List<S3Bucket> ListAmazonS3Buckets()
        {
            try
            {
                var response = _s3Client.ListBuckets();
                List<S3Bucket> buckets = response.Buckets;
                foreach (var bucket in buckets)
                {
                    LogMessage(string.Format("Found bucket name {0} created at {1}", bucket.BucketName, bucket.CreationDate));
                }

                return buckets;
            }
            catch (AmazonS3Exception amazonS3Exception)
            {
                LogMessage("Bucket listing has failed.");
                LogMessage(string.Format("Amazon error code: {0}", string.IsNullOrEmpty(amazonS3Exception.ErrorCode) ? "None" : amazonS3Exception.ErrorCode));
                LogMessage(string.Format("Exception message: {0}", amazonS3Exception.Message));
            }
            // Returns an empty list, not null, when listing fails.
            return new List<S3Bucket>();
        }

        /// <summary>
        /// Note: will get a 403 status code if attempting to create a bucket that exists but is owned by another account.
        /// Note: names need to be all alpha
        /// </summary>
        public PutBucketResponse CreateBucket(string bucketName)
        {
            try
            {
                //Check if Bucket Exists
                if (AmazonS3Util.DoesS3BucketExist(_s3Client, bucketName))
                {
                    // An existing bucket short-circuits with a locally built response carrying
                    // status 302 Found, and no create request is sent.
                    var resp = new PutBucketResponse();
                    resp.HttpStatusCode = HttpStatusCode.Found;
                    return resp;
                }

                var request = new PutBucketRequest
                {
                    BucketName = bucketName,
                    CannedACL = S3CannedACL.BucketOwnerFullControl
                };

                // New buckets get the bucket-owner-full-control canned ACL.
                return _s3Client.PutBucket(request);
            }
            catch (AmazonS3Exception amazonS3Exception)
            {
                LogMessage("Bucket creation has failed.");
                LogMessage(string.Format("Amazon error code: {0}", string.IsNullOrEmpty(amazonS3Exception.ErrorCode) ? "None" : amazonS3Exception.ErrorCode));
                LogMessage(string.Format("Exception message: {0}", amazonS3Exception.Message));
                // Only AmazonS3Exception is caught; any other exception type reaches the caller.
                return new PutBucketResponse() { HttpStatusCode = HttpStatusCode.InternalServerError };
            }
        }

        /// <summary>
        /// Returns a list holding one full-control grant for a single canonical-user grantee.
        /// </summary>
        public List<S3Grant> CreateFullControlGrant()
        {
            /*
              http://docs.amazonwebservices.com/AmazonS3/latest/API/RESTAccessPolicy.html
              Predefined Group || URI
              Authenticated Users || http://acs.amazonaws.com/groups/global/AuthenticatedUsers
              All Users || http://acs.amazonaws.com/groups/global/AllUsers
              Log Delivery write || http://acs.amazonaws.com/groups/s3/LogDelivery
             */

            var g2 = new S3Grantee { CanonicalUser = "Everyone" };
            return new List<S3Grant>() { CreateFullControlGrant(g2) };
        }


        /// <summary>
        /// Any exception is swallowed, so the caller is not told when a bucket is left without its
        /// rule.
        /// </summary>
        private void PutLifeCycleConfigurationToBucket(string bucketName, LifecycleConfiguration configuration)
        {
            try
            {
                var configurationRequest = new PutLifecycleConfigurationRequest
                {
                    BucketName = bucketName,
                    Configuration = configuration
                };

                _s3Client.PutLifecycleConfiguration(configurationRequest);
            }
            catch (Exception ex)
            {
            }
        }

        private LifecycleConfiguration LifecycleConfigImmediate()
        {
            return new LifecycleConfiguration
            {
                Rules = new List<LifecycleRule>
                {
                    new LifecycleRule
                    {
                        // The empty prefix applies the rule to every object in the bucket, so each
                        // object is deleted one day after it is created.
                        Prefix = @"",
                        Expiration = new LifecycleRuleExpiration { Days = 1 },
                        Status = LifecycleRuleStatus.Enabled
                    }
                }
            };
        }

        private LifecycleConfiguration LifecycleConfigIntermediate()
        {
            return new LifecycleConfiguration
            {
                Rules = new List<LifecycleRule>
                {
                    new LifecycleRule
                    {
                        // Same rule as the immediate bucket, with five days before deletion.
                        Prefix = @"",
                        Expiration = new LifecycleRuleExpiration { Days = 5 },
                        Status = LifecycleRuleStatus.Enabled
                    }
                }
            };
        }
        public S3Grant CreateFullControlGrant(S3Grantee grantee)
        {
            return new S3Grant
            {
                Grantee = grantee,
                Permission = S3Permission.FULL_CONTROL
            };
        }

        /// <summary>
        /// This will create an empty object in S3 which serves as the "folder"
        /// </summary>
        public PutObjectResponse CreateEmptyFolderInBucket(string bucketName, string awsFolderPath)
        {
            try
            {
                // Appends "/" and collapses a doubled slash, so 5 and 5/ both give the key 5/. The
                // request has no body, so S3 stores a zero-length marker object.
                var finalPath = awsFolderPath = awsFolderPath + "/";
                finalPath = finalPath.Replace(@"//", @"/");
                var req = new PutObjectRequest
                {
                    BucketName = bucketName,
                    Key = finalPath,
                    StorageClass = S3StorageClass.Standard
                };

                return _s3Client.PutObject(req);
            }
            catch (AmazonS3Exception amazonS3Exception)
            {
                LogMessage("Folder creation has failed.");
                LogMessage(string.Format("Amazon error code: {0}", string.IsNullOrEmpty(amazonS3Exception.ErrorCode) ? "None" : amazonS3Exception.ErrorCode));
                LogMessage(string.Format("Exception message: {0}", amazonS3Exception.Message));
                return new PutObjectResponse() { HttpStatusCode = HttpStatusCode.InternalServerError };
            }
        }

        /// <summary>
        /// Creates a new S3 object with content from a local file.
        /// </summary>
        public PutObjectResponse UploadFileToS3Bucket(string bucketName, string awsFolderPath, string localFilePath)
        {
            var fi = new FileInfo(localFilePath);
            // No separator is inserted, so a non-empty awsFolderPath must already end in "/".
            // Example: 5/Temp/ and C:\in\a.pdf give 5/Temp/a.pdf.
            var key = string.IsNullOrEmpty(awsFolderPath) ? fi.Name : awsFolderPath + fi.Name;
            var type = fi.Extension;

            try
            {
                var req = new PutObjectRequest
                {
                    BucketName = bucketName,
                    Key = key,
                    StorageClass = S3StorageClass.Standard,
                    FilePath = localFilePath
                };

                // Stores the extension, dot included (for example .pdf), as user metadata named
                // type.
                req.Metadata.Add("type", type);

                return _s3Client.PutObject(req);
            }
            catch (AmazonS3Exception amazonS3Exception)
            {
                LogMessage("File creation has failed.");
                LogMessage(string.Format("Amazon error code: {0}", string.IsNullOrEmpty(amazonS3Exception.ErrorCode) ? "None" : amazonS3Exception.ErrorCode));
                LogMessage(string.Format("Exception message: {0}", amazonS3Exception.Message));
                return new PutObjectResponse() { HttpStatusCode = HttpStatusCode.InternalServerError };
            }
        }

        /// <summary>
        /// Creates a new S3 object with a stream.
        /// </summary>
        public PutObjectResponse UploadFileToS3Bucket(string bucketName, string awsFolderPath, string fileName, Stream stream)
        {
            if (!string.IsNullOrEmpty(awsFolderPath))
            {
                // Puts exactly one slash before the file name: 5/Temp and 5/Temp/ with a.txt both
                // give 5/Temp/a.txt. With an empty folder, the key is just the file name.
                awsFolderPath = (awsFolderPath + "/").Replace(@"//", @"/");
            }
            var key = string.IsNullOrEmpty(awsFolderPath) ? fileName : awsFolderPath + fileName;
            try
            {
                var req = new PutObjectRequest
                {
                    BucketName = bucketName,
                    Key = key,
                    StorageClass = S3StorageClass.Standard,
                    InputStream = stream
                };

                return _s3Client.PutObject(req);
            }
            catch (AmazonS3Exception amazonS3Exception)
            {
                LogMessage("File creation has failed.");
                LogMessage(string.Format("Amazon error code: {0}", string.IsNullOrEmpty(amazonS3Exception.ErrorCode) ? "None" : amazonS3Exception.ErrorCode));
                LogMessage(string.Format("Exception message: {0}", amazonS3Exception.Message));
                return new PutObjectResponse() { HttpStatusCode = HttpStatusCode.InternalServerError };
            }

        }

        /// <summary>
        /// Creates a new S3 object with a byte array.
        /// </summary>
        public PutObjectResponse UploadFileToS3Bucket(string bucketName, string awsFolderPath, string fileName, byte[] fileData)
        {
            // The MemoryStream wraps the array without copying it and is handed to the stream
            // overload.
            MemoryStream stream = new MemoryStream(fileData);
            return UploadFileToS3Bucket(bucketName, awsFolderPath, fileName, stream);
        }

        public List<S3Object> ListObjectsFromBucket(string bucketName, string prefix = "")
        {
            try
            {
                // An empty prefix lists the whole bucket. Only one request is made, so only the
                // first page of results comes back, and an S3 page holds at most 1000 keys.
                var request = new ListObjectsRequest { BucketName = bucketName };
                if (!string.IsNullOrEmpty(prefix))
                {
                    request.Prefix = prefix;
                }

                var response = _s3Client.ListObjects(request);
                foreach (var entry in response.S3Objects)
                {
                    LogMessage(string.Format("Found object with key {0}, size {1}, last modification date {2}", entry.Key, entry.Size, entry.LastModified));
                }
                
                return response.S3Objects;
            }
            catch (AmazonS3Exception amazonS3Exception)
            {
                LogMessage("Object listing has failed.");
                LogMessage(string.Format("Amazon error code: {0}", string.IsNullOrEmpty(amazonS3Exception.ErrorCode) ? "None" : amazonS3Exception.ErrorCode));
                LogMessage(string.Format("Exception message: {0}", amazonS3Exception.Message));
            }
            // An error and a prefix with no matches both give an empty list.
            return new List<S3Object>();
        }

        public byte[] DownloadFile(string bucketName, string fileKey)
        {
            try
            {
                var request = new GetObjectRequest()
                {
                    BucketName = bucketName,
                    Key = fileKey
                };

                var response = _s3Client.GetObject(request);
                
                var metadata = response.Metadata;
                foreach (var key in metadata.Keys)
                {
                    LogMessage(string.Format("Metadata key: {0}, value: {1}", key, metadata[key]));
                }
                using (var responseStream = response.ResponseStream)
                {
                    // Reads the whole body into an array sized from the stream length, in blocks
                    // of at most 1000 bytes. Example: a 2500-byte object takes reads of 1000, 1000
                    // and 500. A zero-length object takes a single read of 0 and gives an empty
                    // array.
                    var length = responseStream.Length;
                    byte[] buffer = new byte[length];
                    int remaining = (int)length;
                    int read = 0;
                    do
                    {
                        int blockSize = 1000;
                        if (blockSize > remaining)
                        {
                            blockSize = remaining;
                        }

                        int actuallyRead = responseStream.Read(buffer, read, blockSize);
                        read += actuallyRead;
                        remaining -= actuallyRead;
                    } while (remaining > 0);

                    return buffer;
                }
            }
            catch (AmazonS3Exception amazonS3Exception)
            {
                LogMessage("Object download has failed.");
                LogMessage(string.Format("Amazon error code: {0}", string.IsNullOrEmpty(amazonS3Exception.ErrorCode) ? "None" : amazonS3Exception.ErrorCode));
                LogMessage(string.Format("Exception message: {0}", amazonS3Exception.Message));
                // An S3 error returns an empty array, the same result as an empty object.
                return new byte[0];
            }
        }

        public DeleteObjectResponse DeleteFileByKey(string bucketName, string fileKey)
        {
            try
            {
                var request = new DeleteObjectRequest()
                {
                    BucketName = bucketName,
                    Key = fileKey
                };
                return _s3Client.DeleteObject(request);
            }
            catch (AmazonS3Exception amazonS3Exception)
            {
                LogMessage("Object deletion has failed.");
                LogMessage(string.Format("Amazon error code: {0}", string.IsNullOrEmpty(amazonS3Exception.ErrorCode) ? "None" : amazonS3Exception.ErrorCode));
                LogMessage(string.Format("Exception message: {0}", amazonS3Exception.Message));
                // A failed delete is reported only through the 500 status on the returned
                // response.
                return new DeleteObjectResponse() { HttpStatusCode = HttpStatusCode.InternalServerError };
            }
        }

        /// <summary>
        /// Logs a message to the console.
        /// </summary>
        private void LogMessage(string message)
        {
            // Messages go to standard output only.
            Console.WriteLine(message);
        }

        public void Dispose()
        {
            if (_s3Client != null)
            {
                _s3Client.Dispose();
            }
        }

        /// <summary>
        /// Expires is the local time now plus the given minutes. The SDK signs the URL from the
        /// client's credentials without sending a request to S3.
        /// </summary>
        public string GetPresignedUrl(string bucketName, string objectKey, int minutesUntilExpires)
        {
            GetPreSignedUrlRequest request = new GetPreSignedUrlRequest
            {
                BucketName = bucketName,
                Key = objectKey,
                Expires = DateTime.Now.AddMinutes(minutesUntilExpires)
            };
            return _s3Client.GetPreSignedURL(request);
        }

        /// <summary>
        /// There is no try/catch here, so S3 errors propagate; S3FileManagement.Copy catches them.
        /// </summary>
        public CopyObjectResponse CopyObject(string sourceBucket, string sourceKey, string destinationBucket, string destinationKey)
        {
            CopyObjectRequest request = new CopyObjectRequest
            {
                SourceBucket = sourceBucket,
                SourceKey = sourceKey,
                DestinationBucket = destinationBucket,
                DestinationKey = destinationKey
            };

            return _s3Client.CopyObject(request);
        }
    }
}
