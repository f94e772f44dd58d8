/*
 * Reads a whole file into a MemoryStream, then optionally runs it through CompressHandle.Compress
 * and afterwards CompressHandle.DeCompress; with both flags set, both steps run in that order on
 * the compressed result.
 */
using System.IO;
using System.Runtime.CompilerServices;

namespace Tools
{
    public static class HttpReader
    {
        /// <summary>读取文件为内存流.</summary> 
        /// <param name="strFilePath">文件路径.</param>
        /// <param name="blnCompress">是否压缩.</param>
        /// <param name="blnDeCompress">是否解压.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Stream NormalReader(string strFilePath, bool blnCompress, bool blnDeCompress)
        {
            // The file is loaded fully into memory in one read.
            MemoryStream msFile = new MemoryStream(File.ReadAllBytes(strFilePath));
            if (blnCompress)
            {
                msFile = CompressHandle.Compress(msFile);
            }
            if (blnDeCompress)
            {
                msFile = CompressHandle.DeCompress(msFile);
            }
            return msFile;
        }
    }
}
