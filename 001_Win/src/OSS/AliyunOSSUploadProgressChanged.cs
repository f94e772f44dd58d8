/*
 * Event arguments for upload progress, used by AliyunOSSUploadRequest's UploadProgressChanged
 * event. They carry the multipart upload id, a list of part ETags, a progress value, and a speed
 * with a remaining time. These are plain settable fields with no derived values.
 */
using Aliyun.OSS;
using System;
using System.Collections.Generic;

namespace Tools
{
    public class AliyunOSSUploadProgressChanged : EventArgs
    {
        private string _uploadId;
        public string UploadId
        {
            get { return _uploadId; }
            set { _uploadId = value; }
        }

        private List<PartETag> _partETags;
        public List<PartETag> PartETags
        {
            get { return _partETags; }
            set { _partETags = value; }
        }

        private double _progress;
        public double Progress
        {
            get { return _progress; }
            set { _progress = value; }
        }

        /// <summary>
        /// Starts false, so a new instance marks Speek and RemainingTime as not yet meaningful
        /// until a sender sets it to true.
        /// </summary>
        private bool _speekValid = false;
        public bool SpeekValid
        {
            get { return _speekValid; }
            set { _speekValid = value; }
        }

        private long _speek;
        public long Speek
        {
            get { return _speek; }
            set { _speek = value; }
        }

        private long _remainingTime;
        public long RemainingTime
        {
            get { return _remainingTime; }
            set { _remainingTime = value; }
        }
    }
}
