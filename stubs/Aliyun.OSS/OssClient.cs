// Stand-in for the Aliyun OSS SDK (Aliyun.OSS), which no package registry here serves.
// Only the members the project calls. The endpoint given to OssClient is a folder on this
// machine: a bucket is a folder in it, an object a file; ETags are the MD5s of what was stored.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;

namespace Aliyun.OSS
{
    public class OssClient
    {
        private readonly string _endpoint;

        /// <summary>
        /// The key id and secret are ignored and the endpoint is treated as a local folder, whereas
        /// the real OssClient sends signed requests to the OSS service at that endpoint URL.
        /// </summary>
        public OssClient(string endpoint, string accessKeyId, string accessKeySecret)
        {
            _endpoint = endpoint;
        }

        private string UploadFolder(string bucketName, string uploadId)
        {
            return Path.Combine(_endpoint, bucketName, ".uploads", uploadId);
        }

        public InitiateMultipartUploadResult InitiateMultipartUpload(InitiateMultipartUploadRequest request)
        {
            string uploadId = Guid.NewGuid().ToString("N");
            Directory.CreateDirectory(UploadFolder(request.BucketName, uploadId));
            return new InitiateMultipartUploadResult { UploadId = uploadId };
        }

        public UploadPartResult UploadPart(UploadPartRequest request)
        {
            byte[] part = new byte[request.PartSize];
            int read = 0, n;
            while (read < part.Length && (n = request.InputStream.Read(part, read, part.Length - read)) > 0)
                read += n;
            Array.Resize(ref part, read);
            File.WriteAllBytes(Path.Combine(UploadFolder(request.BucketName, request.UploadId), request.PartNumber.ToString()), part);
            return new UploadPartResult { PartETag = new PartETag(request.PartNumber, Md5(part)) };
        }

        /// <summary>
        /// Returns nothing here; the real method returns a CompleteMultipartUploadResult.
        /// </summary>
        public void CompleteMultipartUpload(CompleteMultipartUploadRequest request)
        {
            string folder = UploadFolder(request.BucketName, request.UploadId);
            string objectPath = Path.Combine(_endpoint, request.BucketName, request.Key);
            Directory.CreateDirectory(Path.GetDirectoryName(objectPath));
            using (FileStream output = File.Create(objectPath))
            {
                foreach (PartETag partETag in request.PartETags.OrderBy(p => p.PartNumber))
                {
                    byte[] part = File.ReadAllBytes(Path.Combine(folder, partETag.PartNumber.ToString()));
                    // The real SDK signals a bad part with an OssException, not
                    // InvalidOperationException.
                    if (Md5(part) != partETag.ETag)
                        throw new InvalidOperationException("InvalidPart: " + partETag.PartNumber);
                    output.Write(part, 0, part.Length);
                }
            }
            Directory.Delete(folder, true);
        }

        private static string Md5(byte[] data)
        {
            using (MD5 md5 = MD5.Create())
                return BitConverter.ToString(md5.ComputeHash(data)).Replace("-", "");
        }
    }

    public class InitiateMultipartUploadRequest
    {
        public InitiateMultipartUploadRequest(string bucketName, string key) { BucketName = bucketName; Key = key; }
        public string BucketName { get; set; }
        public string Key { get; set; }
    }

    public class InitiateMultipartUploadResult
    {
        public string UploadId { get; set; }
    }

    public class UploadPartRequest
    {
        public UploadPartRequest(string bucketName, string key, string uploadId) { BucketName = bucketName; Key = key; UploadId = uploadId; }
        public string BucketName { get; set; }
        public string Key { get; set; }
        public string UploadId { get; set; }
        public Stream InputStream { get; set; }
        public long PartSize { get; set; }
        public int PartNumber { get; set; }
    }

    public class UploadPartResult
    {
        public PartETag PartETag { get; set; }
    }

    public class CompleteMultipartUploadRequest
    {
        public CompleteMultipartUploadRequest(string bucketName, string key, string uploadId) { BucketName = bucketName; Key = key; UploadId = uploadId; }
        public string BucketName { get; set; }
        public string Key { get; set; }
        public string UploadId { get; set; }
        public IList<PartETag> PartETags { get; } = new List<PartETag>();
    }

    public class PartETag
    {
        public PartETag(int partNumber, string eTag) { PartNumber = partNumber; ETag = eTag; }
        public int PartNumber { get; set; }
        public string ETag { get; set; }
    }
}
