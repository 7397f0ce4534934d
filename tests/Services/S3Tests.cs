using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using FenneNix;
using Stubs.Services;
using Xunit;

namespace Tests.Services
{
    // Starts the S3 stand-in on a free 127.0.0.1 port and points AWSSDK.S3 at it through AWS_ENDPOINT_URL_S3, as the README's run does.
    public sealed class S3StandInFixture : IDisposable
    {
        public readonly S3StandIn Server = new S3StandIn(HttpStandIn.FreePort());

        public S3StandInFixture()
        {
            Server.Start();
            Environment.SetEnvironmentVariable("AWS_ENDPOINT_URL_S3", Server.Endpoint);
            Environment.SetEnvironmentVariable("AWS_ACCESS_KEY_ID", "test");
            Environment.SetEnvironmentVariable("AWS_SECRET_ACCESS_KEY", "test");
            Environment.SetEnvironmentVariable("AWS_EC2_METADATA_DISABLED", "true");
        }

        public void Dispose() { Server.Dispose(); }
    }

    // The AWS-hosted storage job: S3FileManagement sets up the buckets, stores an import file, finds it, reads it back, deletes it.
    public class S3Tests : IClassFixture<S3StandInFixture>
    {
        private readonly S3StandInFixture _fx;
        public S3Tests(S3StandInFixture fx) { _fx = fx; }

        [Fact]
        public void ImportFile_StoredInS3_IsFoundReadBackAndDeleted()
        {
            var files = new S3FileManagement();
            var s3 = new S3Integration();
            Assert.Contains(s3.ListAmazonS3Buckets(), b => b.BucketName == s3.ImmediateBucket);
            var place = new StorageModel { BucketName = s3.PermanentBucket, FullPath = files.PathCombineFolders(new[] { "17", "Imports" }) };
            byte[] csv = Encoding.UTF8.GetBytes("Item,Qty\nWIDGET,12\n");

            Assert.True(files.UploadFile(place, "orders.csv", new MemoryStream(csv)));
            string key = files.PathCombine(place.FullPath, "orders.csv");
            Assert.True(files.FileExists(place, key));
            Assert.Equal(csv, files.GetFileBytes(place, key));

            files.DeleteIfExists(place, key);
            Assert.False(files.FileExists(place, key));
        }

        [Fact]
        public void PresignedUrl_ServesTheObjectWithoutCredentials_UntilItExpires()
        {
            var s3 = new S3Integration();
            s3.CreateBucket(s3.IntermediateBucket);
            s3.UploadFileToS3Bucket(s3.IntermediateBucket, "17/Reports", "sales.pdf", Encoding.ASCII.GetBytes("%PDF-1.4"));

            // AWSSDK signs pre-signed URLs for https whatever the service URL's scheme; the stand-in serves plain http.
            var url = new Uri(s3.GetPresignedUrl(s3.IntermediateBucket, "17/Reports/sales.pdf", 5));
            Assert.Equal("/" + s3.IntermediateBucket + "/17/Reports/sales.pdf", url.AbsolutePath);
            var expires = System.Web.HttpUtility.ParseQueryString(url.Query)["Expires"];
            Assert.InRange(long.Parse(expires) - DateTimeOffset.UtcNow.ToUnixTimeSeconds(), 290, 310);
            Assert.Equal("%PDF-1.4", new WebClient().DownloadString(_fx.Server.Endpoint + url.PathAndQuery));

            string expired = url.PathAndQuery.Replace("Expires=" + expires, "Expires=" + (long.Parse(expires) - 600));
            var e = Assert.Throws<WebException>(() => new WebClient().DownloadString(_fx.Server.Endpoint + expired));
            Assert.Equal(HttpStatusCode.Forbidden, ((HttpWebResponse)e.Response).StatusCode);
        }
    }
}
