using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Collections.Specialized;

namespace Tools
{
    public static class HttpEncode
    {
        /// <summary>
        /// Computed once per process, so every body built here shares one boundary: the
        /// StringHandle prefix plus the tick count in hex.
        /// </summary>
        private static string _boundary = StringHandle.Boundary + DateTimeHandle.Now.Ticks.ToString("x");
        public static string Boundary { get { return _boundary; } }

        /// <summary>
        /// Returns null when the body cannot be built. Bytes are decoded with the system default
        /// code page.
        /// </summary>
        public static string GetRequestString(Dictionary<string, string> dicStringString)
        {
            byte[] bytes = GetRequestData(dicStringString);
            if(bytes == null)
                return null;

            return Encoding.Default.GetString(bytes);
        }

        /// <summary>
        /// Builds "--B\r\nkey--: value" for each pair, with "\r\n--B\r\n" between pairs and
        /// "\r\n--B--\r\n" after the last. Keys and values are URL-encoded UTF-8. Example: {"a":"b
        /// c"} gives "--B\r\na--: b+c\r\n--B--\r\n". An empty dictionary gives an empty array; a
        /// null one gives null.
        /// </summary>
        public static byte[] GetRequestData(Dictionary<string, string> dicStringString)
        {
            try
            { 
                byte[] boundaryBytes = Encoding.Default.GetBytes("\r\n--" + _boundary + "\r\n");
                byte[] endBoundaryBytes = Encoding.Default.GetBytes("\r\n--" + _boundary + "--\r\n");
                byte[] twoHyphens = Encoding.Default.GetBytes("--");
                byte[] colon = Encoding.Default.GetBytes(":");
                byte[] space = Encoding.Default.GetBytes(" ");

                byte[] keyBytes = null;
                byte[] valueBytes = null;
                bool firstItem = true;
                MemoryStream ms = new MemoryStream();
                foreach (KeyValuePair<string, string> kvPair in dicStringString)
                {
                    if (firstItem)
                    {
                        firstItem = false;
                        // Skips the leading "\r\n" so the body starts directly with the boundary
                        // line.
                        ms.Write(boundaryBytes, 2, boundaryBytes.Length - 2);
                    }
                    else
                    {
                        ms.Write(boundaryBytes, 0, boundaryBytes.Length);

                    }
           
                    string key = kvPair.Key ;
                    string value = kvPair.Value;
    
                    keyBytes = String2Bytes(key, Encoding.UTF8);
                    ms.Write(keyBytes, 0, keyBytes.Length);
   
                    ms.Write(twoHyphens, 0, twoHyphens.Length);

                    ms.Write(colon, 0, colon.Length);
                    ms.Write(space, 0, space.Length);

                    valueBytes = String2Bytes(value, Encoding.UTF8);
                    ms.Write(valueBytes, 0, valueBytes.Length);
                }

                // Without pairs no end boundary is written, so the result stays empty.
                if(dicStringString.Count >0)
                { 
                    ms.Write(endBoundaryBytes, 0, endBoundaryBytes.Length);
                }

                byte[] data = ms.ToArray();
                ms.Dispose();
                return data;
            }
            catch(Exception ex)
            {
            }
            return null;
        }

        public static byte[] GetRequestData(string strFilePath)
        {
            return GetRequestData(null, strFilePath);
        }

        /// <summary>
        /// Parameters use the same "key--: value" layout, each opened by "--B\r\n" and closed by
        /// CRLF. A file part with an octet-stream header follows. The closing boundary is always
        /// written, even with no parameters. Any exception gives null.
        /// </summary>
        public static byte[] GetRequestData(Dictionary<string, string> dicParameters, string strFilePath)
        {
            try
            { 
                string boundary = "--" + _boundary;
                string boundaryEndLine = boundary + "--\r\n";
                byte[] boundaryBytes = Encoding.Default.GetBytes(boundary + "\r\n");
                byte[] boundaryEndLineBytes = Encoding.Default.GetBytes("\r\n"+ boundaryEndLine);
                byte[] twoHyphens = Encoding.Default.GetBytes("--");
                byte[] colon = Encoding.Default.GetBytes(":");
                byte[] space = Encoding.Default.GetBytes(" ");
                byte[] newLineBytes = Encoding.Default.GetBytes("\r\n");

                string strFilePathName = System.IO.Path.GetFileName(strFilePath);
                byte[] fileHeaderBytes = null;
                byte[] fileContextBytes = ((MemoryStream)HttpReader.NormalReader(strFilePath, false, false)).ToArray();

                MemoryStream ms = new MemoryStream();
                byte[] keyBytes = null;
                byte[] valueBytes = null;
                if (dicParameters != null)
                {
                    foreach (KeyValuePair<string, string> kvPair in dicParameters)
                    {
                        ms.Write(boundaryBytes, 0, boundaryBytes.Length);

                        string key = kvPair.Key ;
                        string value = kvPair.Value;
                        keyBytes = String2Bytes(key, Encoding.UTF8);
                        ms.Write(keyBytes, 0, keyBytes.Length);

                        ms.Write(twoHyphens, 0, twoHyphens.Length);
                        ms.Write(colon, 0, colon.Length);
                        ms.Write(space, 0, space.Length);

                        valueBytes = String2Bytes(value, Encoding.UTF8);
                        ms.Write(valueBytes, 0, valueBytes.Length);
                        ms.Write(newLineBytes, 0, newLineBytes.Length);
                    }
                }

                if (fileContextBytes != null)
                {
                    // The file name goes in unescaped as UTF-8. On Windows, Environment.NewLine is
                    // the same CRLF the other separators write explicitly.
                    fileHeaderBytes = Encoding.UTF8.GetBytes(string.Format("{0}{2}Content-Disposition: form-data; name=\"file\"; filename=\"{1}\"{2}Content-Type: {3}", boundary, strFilePathName, Environment.NewLine, "application/octet-stream"));
                    ms.Write(fileHeaderBytes, 0, fileHeaderBytes.Length);
                    // The blank line from the second CRLF ends the part headers before the raw
                    // file bytes.
                    ms.Write(newLineBytes, 0, newLineBytes.Length);
                    ms.Write(newLineBytes, 0, newLineBytes.Length);
                    ms.Write(fileContextBytes, 0, fileContextBytes.Length);
                }

                ms.Write(boundaryEndLineBytes, 0, boundaryEndLineBytes.Length);

                byte[] data = ms.ToArray();
                ms.Dispose();
                return data;
            }
            catch (Exception ex)
            {
            }
            return null;
        }

        /// <summary>
        /// Writes one CRLF-terminated "key--: value" line per key with no boundaries. Keys use the
        /// default code page unescaped; values are URL-encoded in that code page.
        /// </summary>
        public static byte[] CollectionToBytes(NameValueCollection dict)
        {
            byte[] twoHyphens = Encoding.Default.GetBytes("--");
            byte[] colon = Encoding.Default.GetBytes(":");
            byte[] space = Encoding.Default.GetBytes(" ");
            byte[] newLineBytes = Encoding.Default.GetBytes("\r\n");

            MemoryStream ms = new MemoryStream();
            byte[] keyBytes = null;
            byte[] valueBytes = null;
            foreach (string key in dict.AllKeys)
            {
                keyBytes = Encoding.Default.GetBytes(key);
                ms.Write(keyBytes, 0, keyBytes.Length);

                ms.Write(twoHyphens, 0, twoHyphens.Length);

                ms.Write(colon, 0, colon.Length);
                ms.Write(space, 0, space.Length);

                valueBytes = Encoding.Default.GetBytes(UrlEncode(dict[key], Encoding.Default));
                ms.Write(valueBytes, 0, valueBytes.Length);
                ms.Write(newLineBytes, 0, newLineBytes.Length);
            }

            byte[] data = ms.ToArray();
            ms.Dispose();
            return data;
        }

        /// <summary>
        /// Out-of-range offset or count gives null. Space becomes '+', safe characters pass
        /// through, and every other byte becomes "%XX" with uppercase hex.
        /// </summary>
        private static byte[] UrlEncodeToBytes(byte[] bytes, int offset, int count, bool alwaysCreateNewReturnValue)
        {
            if (bytes != null)
            {
                if ((offset < 0) || (offset > bytes.Length))
                {
                    return null;
                }

                if ((count < 0) || ((offset + count) > bytes.Length))
                {
                    return null;
                }
            }

            // The first pass counts the bytes that expand to three, so the buffer is sized
            // exactly: "a b/" (4 bytes, 1 unsafe) needs 6 and yields "a+b%2F".
            int unsafeCount = 0;
            for (int i = 0; i < count; i++)
            {
                byte b = bytes[offset + i];
                if (b != 0x20 && !isValidChar((char)b))
                {
                    unsafeCount++;
                }
            }

            byte[] buffer = new byte[count + (unsafeCount * 2)];
            int index = 0;
            for (int j = 0; j < count; j++)
            {
                byte current = bytes[offset + j];
                if (current == 0x20)
                {
                    buffer[index++] = 0x2b;
                }
                else if (isValidChar((char)current))
                {
                    buffer[index++] = current;
                }
                else
                {
                    buffer[index++] = 0x25;
                    buffer[index++] = (byte)IntToHex(current >> 4);
                    buffer[index++] = (byte)IntToHex(current & 15);
                }
            }
            return buffer;
        }

        /// <summary>
        /// Null or empty input gives an empty array, so an empty key or value writes nothing. Other
        /// failures give null.
        /// </summary>
        private static byte[] String2Bytes(string strData, Encoding contentEncoding)
        {
            try
            { 
                if (strData == null || strData.Length <= 0)
                    return new byte[0];

                byte[] bytes = contentEncoding.GetBytes(strData);
                bytes = UrlEncodeToBytes(bytes, 0, bytes.Length, false);

                if (bytes.Length > 0)
                    return bytes;
            }
            catch (Exception ex)
            {

            }
            return null;
        }

        private static string UrlEncode(string strData)
        {
            return UrlEncode(strData, Encoding.UTF8);
        }

        private static string UrlEncode(string strData, Encoding contentEncoding)
        {
            if (strData == null)
                return null;

            byte[] bytes = contentEncoding.GetBytes(strData);
            // The output holds only ASCII bytes, so decoding it as ASCII loses nothing.
            return Encoding.ASCII.GetString(UrlEncodeToBytes(bytes, 0, bytes.Length, false));
        }

        /// <summary>
        /// Expects 0 to 15 and returns '0'-'9' or uppercase 'A'-'F'.
        /// </summary>
        private static char IntToHex(int i)
        {
            if (i < 10)
            {
                return (char) (i + 0x30);
            }
            return (char) ((i - 10) + 0x41);
        }

        /// <summary>
        /// Only ASCII letters, digits and "()*-._" count as safe. Bytes from 0x80 upward fall
        /// outside every range and are escaped.
        /// </summary>
        private static bool isValidChar(char ch)
        {
            if (((('a' > ch) || (ch > 'z')) && (('A' > ch) || (ch > 'Z'))) && (('0' > ch) || (ch > '9')))
            {
                switch (ch)
                {
                    case '(':
                    case ')':
                    case '*':
                    case '-':
                    case '.':
                    case '_':
                        return true;
                }
                return false;
            }
            return true;
        }
    }
}
