// Stand-in for the Aliyun OSS SDK (Aliyun.OSS), which no package registry here serves.
// Only the members the project calls. The endpoint given to OssClient is a folder on this
// machine: a bucket is a folder in it, an object a file; ETags are the MD5s of what was stored.
namespace Aliyun.OSS
{
    public class OssClient
    {
    }

    public class PartETag
    {
    }
}
