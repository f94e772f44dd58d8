/*
 * Holds the state for one multipart upload to Aliyun OSS: the OssClient, bucket and key, the
 * upload id, the local file path, the length and part size, and the list of PartETag values. Every
 * property is a bare get/set wrapper with no checks or defaults, so the caller fills each one in.
 * Progress reporting works as in the download request. A private delegate sits behind the
 * UploadProgressChanged event, ProgressChanged reports whether any listener exists, and
 * OnUploadProgressChanged raises it with AliyunOSSUploadProgressChanged arguments.
 */
using Aliyun.OSS;
using System;
using System.Collections.Generic;

namespace Tools
{
    public class AliyunOSSUploadRequest
    {
        private string _logId;
        public string LogId
        {
            get { return _logId; }
            set { _logId = value; }
        }

        private OssClient _client;
        public OssClient Client
        {
            get { return _client; }
            set { _client = value; }
        }

        private string _bucketName;
        public string BucketName
        {
            get { return _bucketName; }
            set { _bucketName = value; }
        }

        private string _key;
        public string Key
        {
            get { return _key; }
            set { _key = value; }
        }

        /// <summary>
        /// Identifies the multipart upload; the same value type is carried in
        /// AliyunOSSUploadProgressChanged.UploadId.
        /// </summary>
        private string _uploadId;
        public string UploadId
        {
            get { return _uploadId; }
            set { _uploadId = value; }
        }

        private string _path;
        public string Path
        {
            get { return _path; }
            set { _path = value; }
        }

        private long _length;
        public long Length
        {
            get { return _length; }
            set { _length = value; }
        }

        private long _partSize;
        public long PartSize
        {
            get { return _partSize; }
            set { _partSize = value; }
        }

        /// <summary>
        /// Not created here, so it stays null until a caller assigns a list.
        /// </summary>
        private List<PartETag> _partETags;
        public List<PartETag> PartETags
        {
            get { return _partETags; }
            set { _partETags = value; }
        }

        /// <summary>
        /// Backing field for the custom event accessors, which lets this class check for listeners
        /// and invoke them directly.
        /// </summary>
        private EventHandler<AliyunOSSUploadProgressChanged> _uploadProgressChanged;

        public event EventHandler<AliyunOSSUploadProgressChanged> UploadProgressChanged
        {
            add { _uploadProgressChanged += value; }
            remove { _uploadProgressChanged -= value; }
        }

        /// <summary>
        /// True only when at least one handler is subscribed.
        /// </summary>
        public bool ProgressChanged
        {
            get 
            {
                if (_uploadProgressChanged != null)
                    return true;
                return false; 
            }
        }

        /// <summary>
        /// Does nothing when no handler is attached; otherwise the handlers are called with a null
        /// sender, so they must read everything from e.
        /// </summary>
        public void OnUploadProgressChanged(AliyunOSSUploadProgressChanged e)
        {
            if (_uploadProgressChanged != null)
                _uploadProgressChanged(null, e);
        }
    }
}
