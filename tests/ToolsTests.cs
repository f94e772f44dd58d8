using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using Tools;
using Xunit;

namespace Tests
{
    public class ToolsTests
    {
        public ToolsTests() { TestEnv.Init(); }

        [Fact]
        public void ZipRoundTripsAStreamAndAFolder()
        {
            byte[] arData = Encoding.UTF8.GetBytes("压缩 data " + new string('x', 5000));
            MemoryStream msZip = CompressHandle.Compress(new MemoryStream(arData));
            // The 5000 repeated x make the data compressible, so the zip must be smaller.
            Assert.True(msZip.ToArray().Length < arData.Length);
            Assert.Equal(arData, CompressHandle.DeCompress(msZip).ToArray());
            byte[] arBroken = CompressHandle.Compress(new MemoryStream(arData)).ToArray();
            // One flipped byte in the middle must make DeCompress return null. Three bytes that
            // are not zip data give an empty stream instead.
            arBroken[arBroken.Length / 2] ^= 0xFF;
            Assert.Null(CompressHandle.DeCompress(new MemoryStream(arBroken)));
            Assert.Empty(CompressHandle.DeCompress(new MemoryStream(new byte[] { 1, 2, 3 })).ToArray());

            string strFrom = TestEnv.NewFolder(), strTo = TestEnv.NewFolder();
            Directory.CreateDirectory(Path.Combine(strFrom, "子目录"));
            File.WriteAllBytes(Path.Combine(strFrom, "子目录", "文件.bin"), arData);
            string strZip = Path.Combine(TestEnv.NewFolder(), "a.zip");
            Assert.True(CompressHandle.Compress(strFrom, strZip));
            Assert.True(CompressHandle.DeCompress(strZip, strTo));
            Assert.Equal(arData, File.ReadAllBytes(Path.Combine(strTo, "子目录", "文件.bin")));
            // A missing archive returns false rather than throwing.
            Assert.False(CompressHandle.DeCompress(Path.Combine(strTo, "missing.zip"), strTo));
        }

        [Fact]
        public void MultipartBodiesFromFieldsAndFromAFile()
        {
            string B = HttpEncode.Boundary;
            var dicFields = new Dictionary<string, string> { { "name", "a b" }, { "城", "x/y" } };
            // Field parts read "key--: value" with URL-encoded text: space becomes +, "/" becomes
            // %2F, and the key 城 becomes %E5%9F%8E.
            Assert.Equal("--" + B + "\r\nname--: a+b\r\n--" + B + "\r\n%E5%9F%8E--: x%2Fy\r\n--" + B + "--\r\n",
                Encoding.Default.GetString(HttpEncode.GetRequestData(dicFields)));
            // An empty value keeps its part, with nothing after ": ".
            Assert.Equal("--" + B + "\r\nempty--: \r\n--" + B + "--\r\n",
                Encoding.Default.GetString(HttpEncode.GetRequestData(new Dictionary<string, string> { { "empty", "" } })));

            string strFile = Path.Combine(TestEnv.NewFolder(), "f.txt");
            File.WriteAllBytes(strFile, new byte[] { 0, 1, 255 });
            byte[] arBody = HttpEncode.GetRequestData(new Dictionary<string, string> { { "k", "v" } }, strFile);
            // The file part's header lines end with Environment.NewLine, while the other lines use
            // \r\n. Only the bare file name f.txt is sent.
            byte[] arExpected = Encoding.UTF8.GetBytes("--" + B + "\r\nk--: v\r\n--" + B + Environment.NewLine + "Content-Disposition: form-data; name=\"file\"; filename=\"f.txt\""
                + Environment.NewLine + "Content-Type: application/octet-stream\r\n\r\n")
                .Concat(new byte[] { 0, 1, 255 }).Concat(Encoding.UTF8.GetBytes("\r\n--" + B + "--\r\n")).ToArray();
            Assert.Equal(arExpected, arBody);
            // A missing file gives null, not an empty body.
            Assert.Null(HttpEncode.GetRequestData(Path.Combine(TestEnv.NewFolder(), "missing.txt")));
        }

        [Fact]
        public void LanguageStringsUnescapeAndFallBackToTheKey()
        {
            string strFile = Path.Combine(TestEnv.NewFolder(), "xx.json");
            // The JSON holds a literal backslash-n, a literal backslash-t and entities for CR and
            // LF. GetString turns all four into control characters.
            File.WriteAllText(strFile, "{\"a\":\"x\\\\ny\\\\tz&#13;&#10;\",\"empty\":\"\"}");
            var lhLang = new LangHandle(strFile);
            Assert.Equal("x\ny\tz\r\n", lhLang.GetString("a"));
            // An empty value, a missing key and a missing file all fall back to the key itself; a
            // null key gives null.
            Assert.Equal("empty", lhLang.GetString("empty"));
            Assert.Equal("missing", lhLang.GetString("missing"));
            Assert.Null(lhLang.GetString(null));
            Assert.Equal("missing", new LangHandle(strFile + ".none").GetString("missing"));
        }

        [Fact]
        public void AppLogWritesIntoTheLogsFolder()
        {
            string strText = "line-" + Guid.NewGuid();
            AppLog.Log("Test", "Write", strText);
            AppLog.Error("Test/Error", strText + "-error");
            string strLogs = TestEnv.ReadLogs();
            // The level is padded to five characters ("INFO ", "FATAL"). Error prefixes the name
            // with "Default/".
            Assert.Contains("INFO [Tools.LogHandle] Test/Write:" + strText, strLogs);
            Assert.Contains("FATAL[Tools.LogHandle] Default/Test/Error:" + strText + "-error", strLogs);
        }

        private static void WriteEncodedLog(string strFile, byte bMark, string strText)
        {
            byte[] arText = Encoding.UTF8.GetBytes(strText);
            // Mark 0 means the text is stored reversed; mark 1 stores it as is. In both cases the
            // mark byte comes before the gzip data.
            if (bMark == 0)
                arText = arText.Reverse().ToArray();
            using (var fs = File.Create(strFile))
            {
                fs.WriteByte(bMark);
                using (var gz = new GZipStream(fs, CompressionMode.Compress))
                    gz.Write(arText, 0, arText.Length);
            }
        }

        [Theory]
        [InlineData(0)]
        [InlineData(1)]
        public void LogDecodeSplitsEntriesByDay(byte bMark)
        {
            string strFile = Path.Combine(TestEnv.NewFolder(), "log.bin"), strOut = TestEnv.NewFolder();
            // A continuation line stays in the file of the day on which its entry began.
            WriteEncodedLog(strFile, bMark, "2026-12-10 10:00:00.1 INFO a\r\nmore of a\r\n2026-12-11 09:00:00.2 INFO b\r\n");
            LogDecode.Decode(strFile, strOut);
            Assert.Equal("2026-12-10 10:00:00.1 INFO a\r\nmore of a\r\n", File.ReadAllText(Path.Combine(strOut, "2026-12-10.log")));
            Assert.Equal("2026-12-11 09:00:00.2 INFO b\r\n", File.ReadAllText(Path.Combine(strOut, "2026-12-11.log")));
        }

        [Fact]
        public void JsonGettersOnStringsNumbersAndMissingKeys()
        {
            string strJson = "{\"s\":\"x\",\"n\":5,\"ns\":\"7\",\"d\":\"1.5\",\"b\":\"true\",\"bn\":false,\"o\":{\"i\":1},\"a\":[1,2]}";
            JObject jo = JObject.Parse(strJson);
            // Getters convert across types: number 5 reads as the string "5", and the string "7"
            // reads as int 7.
            Assert.Equal("5", jo.GetString("n"));
            Assert.Equal("dflt", jo.GetString("none", "dflt"));
            Assert.Equal(7, jo.GetInt("ns"));
            Assert.False(jo.TryGetInt("s", out int _));
            Assert.Equal(3, jo.GetInt("none", 3));
            Assert.Equal(5L, jo.GetLong("n"));
            Assert.Equal(1.5, jo.GetDouble("d"));
            Assert.Equal(1.5f, jo.GetFloat("d"));
            Assert.True(jo.GetBool("b"));
            // A stored false wins over the default true.
            Assert.False(jo.GetBool("bn", true));
            Assert.Equal(1, jo.GetJObject("o").GetInt("i"));
            Assert.Equal(2, jo.GetJArray("a").Count);
            Assert.Null(jo.GetJObject("none"));

            Assert.Equal("x", JsonHandle.GetString(strJson, "s"));
            // Text that is not JSON returns the default instead of throwing.
            Assert.Equal(9, JsonHandle.GetInt("not json", "n", 9));
            Assert.False(JsonHandle.TryGetBool("{", "b", out bool _));
            Assert.Equal(5L, JsonHandle.GetLong(strJson, "n", 0));
            // Matches the "value" field of each element, here ignoring case.
            Assert.True(JArray.Parse("[{\"value\":\"Ab\"}]").ExistString("ab", StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// One item is an exact version, and "-" leaves one side open. Two bounds may come in
        /// either order, so "2.0,1.0" accepts 1.5. A bad item, or more than two items, never
        /// matches.
        /// </summary>
        [Theory]
        [InlineData("1.2", "1.2", true)]
        [InlineData("1.2", "1.3", false)]
        [InlineData("-,2.0", "1.9", true)]
        [InlineData("-,2.0", "2.1", false)]
        [InlineData("3.0,-", "3.0", true)]
        [InlineData("3.0,-", "2.9", false)]
        [InlineData("1.0,2.0", "1.5", true)]
        [InlineData("1.0,2.0", "2.5", false)]
        [InlineData("2.0,1.0", "1.5", true)]
        [InlineData("2.0,1.0", "0.5", false)]
        [InlineData("x,1.0", "0.5", false)]
        [InlineData("1,2,3", "2.0", false)]
        public void ExistVersionRanges(string strRange, string strVersion, bool blnExpected)
        {
            Assert.Equal(blnExpected, new JArray(strRange).ExistVersion(new Version(strVersion)));
        }

        [Fact]
        public void ByteConversions()
        {
            // From index 2 only one byte remains, so a count of 2 gives an empty array, not a
            // short one.
            Assert.Equal(new byte[] { 2, 3 }, new byte[] { 1, 2, 3 }.SubArByte(1, 2));
            Assert.Empty(new byte[] { 1, 2, 3 }.SubArByte(2, 2));
            // Reads big-endian: {1,2,3} is 0x010203 = 66051.
            Assert.Equal(0x010203L, ByteHandle.ArByteToLong(new byte[] { 1, 2, 3 }));
            Assert.Equal(0x0102030405060708L, ByteHandle.BytesToLong(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 }));
            // Writes little-endian and drops high zero bytes. A length pads with zeros up to that
            // length, yet 0 with length 4 still gives {0}.
            Assert.Equal(new byte[] { 2, 1 }, ByteHandle.IntToArByte(0x0102));
            Assert.Equal(new byte[] { 2, 1, 0 }, ByteHandle.IntToArByte(0x0102, 3));
            Assert.Equal(new byte[] { 0 }, ByteHandle.IntToArByte(0, 4));
            Assert.Equal(new byte[] { 0x08, 0x07, 0x06, 0x05, 0x04 }, ByteHandle.LongToArByte(0x0405060708L));
            Assert.Equal(new byte[] { 97, 98 }, ByteHandle.StringToArByte("ab"));
            Assert.Equal(new byte[] { 65 }, ByteHandle.CharToArByte('A'));
            Assert.Equal(new byte[] { 3, 2, 1 }, new byte[] { 1, 2, 3 }.ReverseByte());
        }

        [Fact]
        public void EnumAndVersionParsingFailures()
        {
            Assert.True(EnumHandle.TryParse("monday", out DayOfWeek dow));
            Assert.Equal(DayOfWeek.Monday, dow);
            // Case is ignored. An empty string, an unknown name or a non-enum type fails.
            Assert.False(EnumHandle.TryParse("", out dow));
            Assert.False(EnumHandle.TryParse("Someday", out dow));
            Assert.False(EnumHandle.TryParse("1", out int _));

            Assert.True(VersionHandle.TryParse("1.2.3", out Version ver));
            Assert.Equal(new Version(1, 2, 3), ver);
            Assert.False(VersionHandle.TryParse("one", out ver));
            // A failed parse leaves null. Parse(null) falls back to the OS version.
            Assert.Null(ver);
            Assert.Equal(Environment.OSVersion.Version, VersionHandle.Parse(null));
        }

        [Fact]
        public void ExampleStatisticsCountsDownToZero()
        {
            string strClass = "Cls" + Guid.NewGuid().ToString("N");
            ExampleStatistics.AddExample(strClass);
            ExampleStatistics.AddExample(strClass);
            ExampleStatistics.RemoveExample(strClass);
            ExampleStatistics.PrintExampleStatistics();
            Assert.Contains("ExampleStatistics/" + strClass + ":1", TestEnv.ReadLogs());

            ExampleStatistics.RemoveExample(strClass);
            // Removing below zero stays at 0 and never reaches -1.
            ExampleStatistics.RemoveExample(strClass);
            ExampleStatistics.PrintExampleStatistics();
            Assert.Contains("ExampleStatistics/" + strClass + ":0", TestEnv.ReadLogs());
            Assert.DoesNotContain(strClass + ":-1", TestEnv.ReadLogs());
        }

        [Fact]
        public void AppIniValuesArePersisted()
        {
            // The value may contain '=': the line "TestKey=c=d" reads back as c=d. Setting a key
            // again replaces its value.
            AppIni.SetString("TestKey", "a=b");
            AppIni.SetString("Other", "1");
            AppIni.SetString("TestKey", "c=d");
            Assert.Equal("c=d", AppIni.GetString("TestKey"));
            Assert.Contains("TestKey=c=d", File.ReadAllLines(Path.Combine(FileHandle.AppDataDirectory, "AppConfig.ini")));
            Assert.Equal("1", AppIni.GetString("Other"));
            Assert.Null(AppIni.GetString("NoSuchKey"));
        }

        [Fact]
        public void RegistryAddsAndRemovesAutoRun()
        {
            // Writes to the current user's Run key; the test removes the entry again below.
            RegistryHandle.AddAutoRun();
            using (RegistryKey rk = Registry.CurrentUser.OpenSubKey(RegistryHandle.RunKey))
                Assert.Equal(System.Windows.Forms.Application.ExecutablePath, rk.GetValue(AppConfig.Name));
            RegistryHandle.RemoveAutoRun();
            using (RegistryKey rk = Registry.CurrentUser.OpenSubKey(RegistryHandle.RunKey))
                Assert.Null(rk.GetValue(AppConfig.Name));
        }
    }
}
