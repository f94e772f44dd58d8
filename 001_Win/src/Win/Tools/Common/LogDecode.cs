/*
 * Turns an encoded log file into plain text log files in an output directory. The input is a
 * marker byte followed by GZip data. After decompression the bytes may be reversed, and the UTF-8
 * text is then split into entries that each start with a 19-character timestamp. Each entry is
 * appended to a file named after its day, or after its hour once the day file has grown past 1
 * MiB.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Tools
{
    /// <summary>  
	/// 日志解码类
	/// </summary>  
	public class LogDecode
    {
        /// <summary>解码.</summary> 
        /// <param name="strEncodeFile">需要解码的文件路径.</param>
        /// <param name="strDecodeFile">解码后的文件目录.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Decode(String strEncodeFile, String strDecodeFile)
        {
            // Reads the whole file in one go, so the file must hold at least the marker byte.
            // FileShare.None keeps other openers out while it is read.
            using (var Streams = new FileStream(strEncodeFile, FileMode.Open, FileAccess.Read, FileShare.None, 1024))
            {
                byte[] ArByte = new byte[Streams.Length];
                Streams.Read(ArByte, 0, ArByte.Length);

                int inMark = ArByte[0];
                // Everything after the marker byte is the GZip payload.
                ArByte = ArByte.SubArByte(1, ArByte.Length - 1);

                byte[] ArBytes;
                using (var stCompressed = new MemoryStream(ArByte))
                using (var gzStream = new GZipStream(stCompressed, CompressionMode.Decompress))
                using (var stDecompressed = new MemoryStream())
                {
                    gzStream.CopyTo(stDecompressed);
                    ArBytes = stDecompressed.ToArray();
                }

                // A marker of 0x00 means the decompressed bytes were stored back to front. Any
                // other marker uses the bytes in their stored order.
                if (inMark == 0x00)
                {
                    ArBytes = ArBytes.ReverseByte();
                }

                Stream stTxtStreamData = null;
                try
                {
                    stTxtStreamData = new MemoryStream(ArBytes, 0, ArBytes.Length);
                    using (var txtStreamReader = new StreamReader(stTxtStreamData, Encoding.UTF8))
                    {
                        List<String> lstText = new List<string>();
                        String strAppend = null;
                        while (true)
                        {
                            String strText = txtStreamReader.ReadLine();
                            if (strText == null)
                            {
                                break;
                            }

                            // A line opens a new entry only when its first 19 characters parse as
                            // a date and time, such as "yyyy-MM-dd HH:mm:ss", and the previous
                            // entry is then flushed to the list. Other lines join the current
                            // entry with CRLF. Lines before the first timestamp are dropped.
                            if (strText.Length >= 19 && DateTime.TryParse(strText.Substring(0, 19), out DateTime dtTime))
                            {
                                if (strAppend != null)
                                {
                                    lstText.Add(strAppend);
                                }
                                strAppend = strText;
                            }
                            else if (strAppend != null)
                            {
                                strAppend += "\r\n" + strText;
                            }
                        }
                        // Flushes the final entry, since no later timestamp line exists to push it
                        // out.
                        if (strAppend != null)
                        {
                            lstText.Add(strAppend);
                        }

                        foreach (String strText in lstText)
                        {
                            String strTime = strText.Substring(0, 19);
                            // This parse succeeds for every entry, because only lines whose first
                            // 19 characters already parsed became entries.
                            DateTime dtTime = DateTime.Parse(strTime);
                            String strLogsFile = Path.Combine(strDecodeFile, dtTime.ToString("yyyy-MM-dd") + ".log");
                            int inLength = 0;
                            if (File.Exists(strLogsFile))
                            {
                                inLength = File.ReadAllBytes(strLogsFile).Length;
                            }
                            // Once the day file is larger than 1,048,576 bytes, further entries
                            // for that day go to an hourly file, so an entry at 14:05 lands in the
                            // day's _14.log. The size is read again for each entry.
                            if (inLength > 1024 * 1024 * 1)//1M
                            {
                                strLogsFile = Path.Combine(strDecodeFile, dtTime.ToString("yyyy-MM-dd_HH") + ".log");

                                File.AppendAllText(strLogsFile, strText + "\r\n");
                                continue;
                            }

                            File.AppendAllText(strLogsFile, strText + "\r\n");

                        }
                    }

                }
                catch (Exception ex)
                {
                    // A failure while splitting or writing is logged and skips all remaining
                    // entries. Errors in reading or decompressing happen before this try block and
                    // reach the caller.
                    Tools.AppLog.Exception("LogDecode", "Decode", ex);
                }
                finally
                {
                    if (null != stTxtStreamData)
                    {
                        stTxtStreamData.Dispose();
                    }
                }
            }
        }
    }
}
