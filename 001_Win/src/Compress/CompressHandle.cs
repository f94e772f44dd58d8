using System;
using System.Windows.Forms;
using System.IO;
using Ionic.Zip;
using System.Linq;

namespace Tools
{
    public class CompressHandle
    {
        /// <summary>
        /// Copies in 1024-byte chunks from src's current position until Read returns 0. It neither
        /// rewinds nor closes either stream.
        /// </summary>
        public static void CopyStream(Stream src, Stream dest)
        {
            byte[] buffer = new byte[1024];
            int bytesRead;

            while ((bytesRead = src.Read(buffer, 0, 1024)) > 0)
            {
                dest.Write(buffer, 0, bytesRead);
            }
        }

        /// <summary>
        /// Reads the archive from msStream's current position and returns the data of the first
        /// entry only; the break stops after it. Any exception gives null. The returned stream is
        /// left positioned after its last byte, so callers must rewind before reading.
        /// </summary>
        public static MemoryStream DeCompress(MemoryStream msStream)
        {
            try
            {
                MemoryStream msStreamOut = new MemoryStream();
                ZipInputStream zipStream = new ZipInputStream(msStream);
                ZipEntry zipEntry;
                while (((zipEntry = zipStream.GetNextEntry()) != null))
                {
                    CopyStream(zipStream, msStreamOut);
                    break;
                }
                zipStream.Close();
                return msStreamOut;
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Writes the whole input as a single entry named "a". ToArray copies the full buffer
        /// whatever the input's Position is.
        /// </summary>
        public static MemoryStream Compress(MemoryStream msDeCompress)
        {
            MemoryStream msCompress = new MemoryStream();
            // The second argument keeps msCompress open when zipStream is closed, which is needed
            // because msCompress is returned.
            ZipOutputStream zipStream = new ZipOutputStream(msCompress, true);
            ZipEntry zipEntry = zipStream.PutNextEntry("a");
            // UTF-8 is used for the entry name only when the default code page cannot represent
            // it.
            zipEntry.AlternateEncoding = System.Text.Encoding.UTF8;
            zipEntry.AlternateEncodingUsage = ZipOption.AsNecessary;
            zipStream.Write(msDeCompress.ToArray(), 0, (int)msDeCompress.Length);
            zipStream.Flush();
            zipStream.Close();
            // Rewound so callers can read the archive from the start.
            msCompress.Position = 0;
            return msCompress;
        }

        /// <summary>
        /// Returns false on any exception instead of throwing.
        /// </summary>
        public static bool Compress(string strDirectory, string strZipPath)
        {
            try
            {
                ZipFile zipFile = new ZipFile();
                zipFile.AlternateEncoding = System.Text.Encoding.UTF8;
                zipFile.AlternateEncodingUsage = ZipOption.AsNecessary;
                zipFile.AddDirectory(strDirectory);
                zipFile.Save(strZipPath);
                return true;
            }
            catch (Exception ex)
            {
            }
            return false;
        }

        public static bool DeCompress(string strZipPath, string strDirectory)
        {
            try
            {
                using (ZipFile zipFile = ZipFile.Read(strZipPath, new ReadOptions { Encoding = System.Text.Encoding.UTF8 }))
                {
                    // Existing files in strDirectory are replaced without prompting.
                    zipFile.ExtractAll(strDirectory, ExtractExistingFileAction.OverwriteSilently);
                }
                return true;
            }
            catch (Exception ex)
            {
            }
            return false;
        }
    }
}
