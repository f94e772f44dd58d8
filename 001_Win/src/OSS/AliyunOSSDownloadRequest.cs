/*
 * Holds the state for downloading one Aliyun OSS object: the OssClient, bucket and key, an
 * expected MD5 and length, a local path, a part size, a list of part indexes and a SafeQueue of
 * AliyunOSSDownloadPartStream items. Properties are plain get/set wrappers with no checks, so
 * every value must be set by the caller before use. Progress goes through a private delegate.
 * Listeners subscribe through the event, ProgressChanged tells whether any are attached, and
 * OnDownloadProgressChanged raises it.
 */
using Aliyun.OSS;
using System;
using System.Collections.Generic;

namespace Tools
{
    public class AliyunOSSDownloadRequest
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

        private string _md5;
        public string MD5
        {
            get { return _md5; }
            set { _md5 = value; }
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
        /// Each index here is the same kind of number that an AliyunOSSDownloadPartStream carries
        /// in PartIndex.
        /// </summary>
        private List<int> _partIndexs;
        public List<int> PartIndexs
        {
            get { return _partIndexs; }
            set { _partIndexs = value; }
        }
        private SafeQueue<AliyunOSSDownloadPartStream> _partStream;
        public SafeQueue<AliyunOSSDownloadPartStream> PartStream
        {
            get { return _partStream; }
            set { _partStream = value; }
        }

        /// <summary>
        /// Backing field for the custom event accessors, kept so this class can test it for null
        /// and invoke it directly.
        /// </summary>
        private EventHandler<AliyunOSSDownloadProgressChanged> _downloadProgressChanged;

        public event EventHandler<AliyunOSSDownloadProgressChanged> DownloadProgressChanged
        {
            add { _downloadProgressChanged += value; }
            remove { _downloadProgressChanged -= value; }
        }

        /// <summary>
        /// True only while at least one handler is attached, so callers can skip building progress
        /// arguments nobody will read.
        /// </summary>
        public bool ProgressChanged
        {
            get 
            {
                if (_downloadProgressChanged != null)
                    return true;
                return false; 
            }
        }

        /// <summary>
        /// Does nothing when no handler is attached; otherwise the handlers are called with a null
        /// sender, so they get all data from e.
        /// </summary>
        public void OnDownloadProgressChanged(AliyunOSSDownloadProgressChanged e)
        {
            if (_downloadProgressChanged != null)
                _downloadProgressChanged(null, e);
        }
    }
}
