/*
 * Uploads a local file to OSS in fixed-size parts. UploadFile builds an AliyunOSSUploadRequest
 * from the OSS settings in AppConfig. Upload then initiates a multipart upload, sends the file
 * part by part from one shared FileStream while collecting each part's ETag, and optionally
 * reports progress after each part. It finally completes the upload with the collected ETags, and
 * any exception along the way is logged and turned into a false result.
 */
using Aliyun.OSS;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;

namespace Tools.AliOss
{
    /// <summary>  
    /// 阿里云OSS分片上传（OSS地址、Bucket和密钥见 AppConfig）
    /// </summary>  
    public static class AliyunOSSUpload
    {
        /// <summary>分片大小.</summary>
        public const long PartSize = 1024 * 1024;

        /// <summary>上传文件.</summary> 
        /// <param name="strFile">文件路径.</param>
        /// <param name="strKey">OSS对象名.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool UploadFile(string strFile, string strKey)
        {
            AliyunOSSUploadRequest request = new AliyunOSSUploadRequest();
            // LogId is a fresh Guid written as 32 hex digits without hyphens.
            request.LogId = Guid.NewGuid().ToString("N");
            request.Client = new OssClient(AppConfig.OssEndpoint, AppConfig.OssAccessKeyId, AppConfig.OssAccessKeySecret);
            request.BucketName = AppConfig.OssBucket;
            request.Key = strKey;
            request.Path = strFile;
            request.PartSize = PartSize;
            return Upload(request);
        }

        /// <summary>分片上传.</summary> 
        /// <param name="request">上传请求.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool Upload(AliyunOSSUploadRequest request)
        {
            try
            {
                request.Length = new FileInfo(request.Path).Length;
                request.UploadId = request.Client.InitiateMultipartUpload(new InitiateMultipartUploadRequest(request.BucketName, request.Key)).UploadId;
                request.PartETags = new List<PartETag>();

                // Ceiling division: a 2,500,000-byte file with 1,048,576-byte parts gives
                // (2,500,000 + 1,048,575) / 1,048,576 = 3 parts; an empty file gives 0, so no part
                // is sent before completing.
                int inPartCount = (int)((request.Length + request.PartSize - 1) / request.PartSize);
                using (FileStream fsFile = File.OpenRead(request.Path))
                {
                    for (int i = 0; i < inPartCount; i++)
                    {
                        // Each part moves the shared stream to its own offset, so a part does not
                        // depend on where the previous read stopped.
                        fsFile.Seek(i * request.PartSize, SeekOrigin.Begin);
                        UploadPartRequest uprPart = new UploadPartRequest(request.BucketName, request.Key, request.UploadId);
                        uprPart.InputStream = fsFile;
                        // Only the last part can be shorter: in the example above it is 2,500,000
                        // - 2 × 1,048,576 = 402,848 bytes.
                        uprPart.PartSize = Math.Min(request.PartSize, request.Length - i * request.PartSize);
                        uprPart.PartNumber = i + 1;
                        request.PartETags.Add(request.Client.UploadPart(uprPart).PartETag);

                        if (request.ProgressChanged)
                        {
                            AliyunOSSUploadProgressChanged e = new AliyunOSSUploadProgressChanged();
                            e.UploadId = request.UploadId;
                            e.PartETags = request.PartETags;
                            // Percent of parts done, e.g. 1 of 3 gives 33.33.
                            e.Progress = (i + 1) * 100.0 / inPartCount;
                            request.OnUploadProgressChanged(e);
                        }
                    }
                }

                CompleteMultipartUploadRequest cmurComplete = new CompleteMultipartUploadRequest(request.BucketName, request.Key, request.UploadId);
                foreach (PartETag partETag in request.PartETags)
                {
                    cmurComplete.PartETags.Add(partETag);
                }
                request.Client.CompleteMultipartUpload(cmurComplete);
                return true;
            }
            catch (Exception ex)
            {
                AppLog.Exception("AliyunOSSUpload", "Upload", ex);
                return false;
            }
        }
    }
}
