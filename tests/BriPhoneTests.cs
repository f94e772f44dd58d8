using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using MailChatHelper;
using Newtonsoft.Json.Linq;
using Tools;
using Xunit;

namespace Tests
{
    /// <summary>The phone box (stand-in device of stubs/qnviccub) opened by the main window.</summary>
    [Collection("program")]
    public class BriPhoneTests : IDisposable
    {
        private readonly MainWindowFixture _fx;
        private readonly BriPhoneFrom _bpf;
        private readonly List<BriPhoneFromSendEventArgs> _lstResults = new List<BriPhoneFromSendEventArgs>();
        private readonly ManualResetEvent _evResult = new ManualResetEvent(false);

        /// <summary>
        /// The device is opened through the main window on its UI thread. The private field
        /// _bpf_BriPhone is then read by reflection, so that field name must not change.
        /// </summary>
        public BriPhoneTests(MainWindowFixture fx)
        {
            _fx = fx;
            _fx.Form.Invoke(new Action(() => _fx.Form.LoadBriChat(BriPhoneFromListenType.Open)));
            _bpf = (BriPhoneFrom)typeof(MainFrom).GetField("_bpf_BriPhone", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(_fx.Form);
            Assert.NotNull(_bpf.DefaultChannel);
            // This handler is added after the one LoadBriChat attached, so it runs second for each
            // result.
            _bpf.SendBriPhoneHandler += OnResult;
        }

        private void OnResult(object sender, BriPhoneFromSendEventArgs e)
        {
            // Results may arrive off the test thread. The lock guards the list, and the event
            // wakes the waiting test.
            lock (_lstResults) _lstResults.Add(e);
            _evResult.Set();
        }

        public void Dispose()
        {
            _bpf.SendBriPhoneHandler -= OnResult;
            // Runs on the UI thread, where the phone window lives.
            _fx.Form.Invoke(new Action(() => _fx.Form.SendCloseMailChat()));
        }

        /// <summary>A dial request as another program sends it: WM_COPYDATA from its window (42) to the phone window.</summary>
        private void Dial(string strDialId)
        {
            Assert.True(_bpf.IsHandleCreated);
            // Goes through DefWndProc on the UI thread. Handle 42 must come back as e.Handle. The
            // dailPhone " 138 0013-8000 " is expected back as "13800138000", with spaces and dash
            // removed.
            _fx.Form.Invoke(new Action(() => MainWindowTests.SendCopyData(_bpf, "DefWndProc", (IntPtr)42,
                "{\"chat\":\"c1\",\"dialId\":\"" + strDialId + "\",\"phone\":\"100\",\"dailPhone\":\" 138 0013-8000 \"}")));
        }

        [Fact]
        public void DialRecordsUploadsAndReportsOnce()
        {
            Dial("d1");
            Assert.True(_evResult.WaitOne(10000));
            // The extra 500 ms lets a second, unwanted result arrive before Assert.Single checks
            // that there is only one.
            Thread.Sleep(500);
            BriPhoneFromSendEventArgs e = Assert.Single(_lstResults);
            Assert.Equal((IntPtr)42, e.Handle);
            JObject jo = e.Data;
            Assert.Equal("c1", jo.GetString("chat"));
            Assert.Equal("d1", jo.GetString("dialId"));
            Assert.Equal("100", jo.GetString("caller"));
            Assert.Equal("13800138000", jo.GetString("called"));
            Assert.Equal((int)CallType.CallOut, jo.GetInt("callType"));
            long lngDuration = jo.GetLong("endTime") - jo.GetLong("startTime");
            // The times are in milliseconds; the dial must last 1.4 to 5 seconds.
            Assert.InRange(lngDuration, 1400, 5000);
            Assert.True(jo.GetBool("recordSucceed"));

            string strKey = jo.GetString("recordFile");
            // OssEndpoint and OssBucket combine into a local path here. The object there must
            // equal the local recording byte for byte.
            byte[] arObject = File.ReadAllBytes(Path.Combine(AppConfig.OssEndpoint, AppConfig.OssBucket, strKey));
            byte[] arRecorded = File.ReadAllBytes(Path.Combine(FileHandle.AppDataDirectory, "Record", Path.GetFileName(strKey)));
            Assert.Equal(arRecorded, arObject);
            Assert.Equal("RIFF", System.Text.Encoding.ASCII.GetString(arObject, 0, 4));
            // After the 44-byte WAV header the data holds at most 16 bytes per ms. For example,
            // 3000 ms must give 32000 to 48000 data bytes.
            Assert.InRange(arObject.Length - 44, (lngDuration - 1000) * 16, lngDuration * 16);
        }

        [Fact]
        public void StopDialDuringADialEndsItWithAResult()
        {
            Dial("d2");
            Thread.Sleep(400);
            // StopDial must deliver the result before it returns, because Assert.Single runs right
            // after it with no wait.
            _bpf.StopDial();
            BriPhoneFromSendEventArgs e = Assert.Single(_lstResults);
            Assert.InRange(e.Data.GetLong("endTime") - e.Data.GetLong("startTime"), 300, 1400);
            // Within 2 s no second result for d2 may appear.
            Thread.Sleep(2000);
            Assert.Single(_lstResults);

            // A dial after a stop must still work and report its own dialId.
            Dial("d3");
            Assert.True(SpinWait.SpinUntil(() => _lstResults.Count == 2, 10000));
            Assert.Equal("d3", _lstResults[1].Data.GetString("dialId"));
        }
    }
}
