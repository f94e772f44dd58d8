/*
 * Pairs a part's index with that part's bytes, the item type held in the download request's
 * PartStream queue.
 */
namespace Tools
{
    public class AliyunOSSDownloadPartStream
    {
        private int _partIndex;
        public int PartIndex
        {
            get { return _partIndex; }
            set { _partIndex = value; }
        }

        private byte[] _partBytes;
        public byte[] PartBytes
        {
            get { return _partBytes; }
            set { _partBytes = value; }
        }
    }
}
