using System;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using MailChatHelper;
using Newtonsoft.Json.Linq;
using Tools;
using Xunit;

namespace Tests
{
    /// <summary>The main window, started as Program.Main starts it, on a UI thread of its own.</summary>
    public class MainWindowFixture : IDisposable
    {
        public MainFrom Form;

        /// <summary>
        /// The form is started on its own STA thread, as WinForms needs, and the fixture waits up
        /// to 30 s for Shown. An exception from the constructor also releases the wait and is
        /// reported by the assert.
        /// </summary>
        public MainWindowFixture()
        {
            TestEnv.Init();
            var evShown = new ManualResetEvent(false);
            Exception exUI = null;
            var thUI = new Thread(() =>
            {
                try
                {
                    UIThreadHandle.CurrentIsUIThread();
                    Form = new MainFrom();
                    Form.Shown += (s, e) => evShown.Set();
                    Application.Run(Form);
                }
                catch (Exception ex) { exUI = ex; evShown.Set(); }
            });
            thUI.SetApartmentState(ApartmentState.STA);
            // Background, so the test process can exit even if the message loop never ends.
            thUI.IsBackground = true;
            thUI.Start();
            Assert.True(evShown.WaitOne(30000) && exUI == null, "the main window did not open: " + exUI);
        }

        /// <summary>
        /// Runs func on the UI thread and blocks until it returns.
        /// </summary>
        public T OnUI<T>(Func<T> func) { return (T)Form.Invoke(func); }

        /// <summary>
        /// BeginInvoke, so the fixture does not wait for the message loop to end.
        /// </summary>
        public void Dispose() { Form.BeginInvoke(new Action(Application.ExitThread)); }
    }

    /// <summary>
    /// All classes in the "program" collection share one main window and run one after another.
    /// </summary>
    [CollectionDefinition("program")]
    public class ProgramCollection : ICollectionFixture<MainWindowFixture> { }

    [Collection("program")]
    public class MainWindowTests
    {
        private readonly MainWindowFixture _fx;
        public MainWindowTests(MainWindowFixture fx) { _fx = fx; }

        [Fact]
        public void WindowShowsAreaIpAndBroadcast()
        {
            string[] arTexts = _fx.OnUI(() => _fx.Form.Controls.Cast<Control>().Select(c => c.Text).ToArray());
            Assert.Contains("区域IP：10.77.0.1", arTexts);
            Assert.Contains("广播IP端口：10.77.0.255:" + AppConfig.UdpPort, arTexts);
            Assert.StartsWith("MailChatHelper", _fx.OnUI(() => _fx.Form.Text));
        }

        [Fact]
        public void UIThreadExceptionIsLogged()
        {
            string strText = "ui-" + Guid.NewGuid();
            // Calls the private Application_ThreadException handler of Launcher.Program directly,
            // with a null sender.
            typeof(MainFrom).Assembly.GetType("Launcher.Program").GetMethod("Application_ThreadException", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic)
                .Invoke(null, new object[] { null, new ThreadExceptionEventArgs(new Exception(strText)) });
            Assert.Contains(strText, TestEnv.ReadLogs());
        }

        /// <summary>Delivers a WM_COPYDATA message from the window hFrom to a window's message path (strPath: WndProc or DefWndProc), on its thread.</summary>
        internal static void SendCopyData(Form fmTo, string strPath, IntPtr hFrom, string strJson)
        {
            // cbData counts the string plus one terminator, e.g. "{}" gives 3.
            var cds = new MainFrom.CopyDataStruct { dwData = (IntPtr)100, lpData = strJson, cbData = strJson.Length + 1 };
            IntPtr lParam = Marshal.AllocHGlobal(Marshal.SizeOf(cds));
            Marshal.StructureToPtr(cds, lParam, false);
            var m = Message.Create(fmTo.Handle, MainFrom.WM_COPYDATA, hFrom, lParam);
            // Calls the protected WndProc or DefWndProc by reflection instead of SendMessage, so
            // the message skips the queue and runs on the calling thread.
            typeof(Form).GetMethod(strPath, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .Invoke(fmTo, new object[] { m });
        }

        private void SendCopyData(string strJson) { SendCopyData(_fx.Form, "WndProc", IntPtr.Zero, strJson); }

        [Fact]
        public void CopyDataSwitchWarnsWithoutPeerThenHidesWindow()
        {
            Assert.Equal("请先在局域网内连接手机，并关闭交易窗口后再切换。", MCMessageWindow.Warning);

            // No peer heard yet: a warning box opens (closed here) and the window stays shown.
            IAsyncResult iar = _fx.Form.BeginInvoke(new Action(() => SendCopyData("{\"switch\":\"true\"}")));
            Form fmWarning = null;
            // Polls for up to 10 s (100 × 100 ms) for any form other than the main one.
            for (int i = 0; i < 100 && fmWarning == null; i++)
            {
                Thread.Sleep(100);
                fmWarning = _fx.OnUI(() => Application.OpenForms.Cast<Form>().FirstOrDefault(f => f != _fx.Form));
            }
            Assert.NotNull(fmWarning);
            Assert.Equal(AppConfig.Name, _fx.OnUI(() => fmWarning.Text));
            _fx.Form.Invoke(new Action(fmWarning.Close));
            Assert.True(iar.AsyncWaitHandle.WaitOne(10000));
            Assert.True(_fx.OnUI(() => _fx.Form.Visible));

            // A peer at another address of the LAN is heard: the same message hides the window.
            using (var ucPeer = new UdpClient(new IPEndPoint(IPAddress.Parse("10.77.0.2"), 0)))
            {
                // Code 11001 (WantDownloadFile) is followed directly by the JSON, with no
                // separator.
                byte[] arMessage = Encoding.UTF8.GetBytes("11001{\"md5\":\"none\"}");
                ucPeer.Send(arMessage, arMessage.Length, new IPEndPoint(IPAddress.Parse("10.77.0.1"), AppConfig.UdpPort));
            }
            for (int i = 0; i < 50 && PhoneApkHandle.PhoneHasConnection() == 0; i++)
                Thread.Sleep(100);
            Assert.Equal(1, PhoneApkHandle.PhoneHasConnection());
            // Invoke is used here because with a peer no modal box opens, so the call returns.
            _fx.Form.Invoke(new Action(() => SendCopyData("{\"switch\":\"true\"}")));
            Assert.False(_fx.OnUI(() => _fx.Form.Visible));
            // A second switch shows the window again.
            _fx.Form.Invoke(new Action(() => SendCopyData("{\"switch\":\"true\"}")));
            Assert.True(_fx.OnUI(() => _fx.Form.Visible));
        }
    }

    [Collection("program")]
    public class LanFileSharingTests
    {
        private static readonly string _strFile;
        private static readonly string _strMd5;
        private static readonly byte[] _arContent;

        public LanFileSharingTests(MainWindowFixture fx) { }

        /// <summary>A file of this peer's, mapped by its MD5 in Table17.</summary>
        static LanFileSharingTests()
        {
            // A fixed seed gives the same 200000 bytes on every run.
            _arContent = new byte[200000];
            new Random(7).NextBytes(_arContent);
            _strFile = Path.Combine(TestEnv.NewFolder(), "shared.bin");
            File.WriteAllBytes(_strFile, _arContent);
            using (MD5 md5 = MD5.Create())
                _strMd5 = BitConverter.ToString(md5.ComputeHash(_arContent)).Replace("-", "").ToLowerInvariant();
            using (var dbcon = new SQLiteConnection("Data Source=" + AppConfig.DBPath + ";"))
            {
                dbcon.Open();
                dbcon.ExecuteDataTable("insert into Table17 (cFileMd5, cSavePath) values ('" + _strMd5 + "', '" + _strFile + "')");
            }
        }

        [Fact]
        public void UdpMessageSurvivesSendAndReceive()
        {
            MCLANUdpMessage mclumReceived = null;
            var evReceived = new ManualResetEvent(false);
            EventHandler<MCLANUdpReceiveMessageEventArgs> handler = (s, e) =>
            {
                // The failing message is sent first. The probe must still arrive, so a throwing
                // handler must not stop receiving.
                if (e.Message.MessageJson["fail"] != null) throw new InvalidOperationException("a handler fails");
                if (e.Message.MessageJson["probe"] != null) { mclumReceived = e.Message; evReceived.Set(); }
            };
            MCLANUdp.Instance.ReceiveMessageEvent += handler;
            try
            {
                // A handler that fails on one message does not stop the receiving of the next.
                MCLANUdp.Instance.SendMessage(new IPEndPoint(IPAddress.Parse("10.77.0.1"), AppConfig.UdpPort),
                    MCLANUdpMessageType.GetFile, new JObject { { "fail", 1 } });
                MCLANUdp.Instance.SendMessage(new IPEndPoint(IPAddress.Parse("10.77.0.1"), AppConfig.UdpPort),
                    MCLANUdpMessageType.GetFile, new JObject { { "probe", "数据 1" } });
                Assert.True(evReceived.WaitOne(5000));
            }
            finally { MCLANUdp.Instance.ReceiveMessageEvent -= handler; }

            // The first five bytes are the ASCII type code, 11003 for GetFile.
            Assert.Equal("11003", Encoding.ASCII.GetString(mclumReceived.MessageBytes, 0, 5));
            Assert.True(PhoneApkHandle.TryParseUdpMessage(mclumReceived, out MCLANUdpMessageType type, out JObject joData));
            Assert.Equal(MCLANUdpMessageType.GetFile, type);
            Assert.Equal("数据 1", joData.GetString("probe"));
            // Only four digits come before the brace, so parsing must fail.
            Assert.False(PhoneApkHandle.TryParseUdpMessage(new MCLANUdpMessage(mclumReceived.Point, mclumReceived.MessageBytes) { MessageBytes = Encoding.UTF8.GetBytes("1100{") }, out type, out joData));
        }

        [Fact]
        public void DiscoveryFindsThisPeerOnlyForAKnownMd5()
        {
            // This peer answers its own discovery request, at 10.77.0.1.
            var lstFound = MCLANDownloadFile.Instance.GetCanDownloads(_strMd5);
            IPEndPoint ipFound = Assert.Single(lstFound);
            Assert.Equal(IPAddress.Parse("10.77.0.1"), ipFound.Address);
            Assert.True(ipFound.Port > 0);

            // An MD5 absent from Table17 gets no answer.
            Assert.Empty(MCLANDownloadFile.Instance.GetCanDownloads("0123456789abcdef0123456789abcdef"));
        }

        private static byte[] Fetch(int iPort, string strRequest)
        {
            using (var tcp = new TcpClient("127.0.0.1", iPort))
            using (var ms = new MemoryStream())
            {
                byte[] arRequest = Encoding.UTF8.GetBytes(strRequest);
                tcp.GetStream().Write(arRequest, 0, arRequest.Length);
                // CopyTo reads until the server closes the connection, so the server must close
                // after sending the body.
                tcp.GetStream().CopyTo(ms);
                return ms.ToArray();
            }
        }

        [Fact]
        public void TcpDownloadReturnsTheFilesBytes()
        {
            for (int i = 0; i < 50 && MCLANTcp.Instance.TcpPort == 0; i++)
                Thread.Sleep(100);
            // The request is a five-digit type code followed by JSON; 02101 is DownloadFile with a
            // leading zero.
            Assert.Equal(_arContent, Fetch(MCLANTcp.Instance.TcpPort, "02101{\"md5\":\"" + _strMd5 + "\"}"));
            // An unknown MD5, or an unknown type code, is answered by closing with no bytes.
            Assert.Empty(Fetch(MCLANTcp.Instance.TcpPort, "02101{\"md5\":\"unknown\"}"));
            Assert.Empty(Fetch(MCLANTcp.Instance.TcpPort, "09999{\"md5\":\"" + _strMd5 + "\"}"));

            // One listener for the program's life: InitPortInfo's 20 s loop opens no other one.
            int iPort = MCLANTcp.Instance.TcpPort;
            // 21 s covers one full pass of the 20 s loop.
            Thread.Sleep(21000);
            Assert.Equal(iPort, MCLANTcp.Instance.TcpPort);
        }

        [Fact]
        public void FilePathFromMd5WorksTwiceInARow()
        {
            // Called twice so that state left behind by the first lookup would show.
            Assert.Equal(_strFile, MCLANDownloadFile.GetFilePathFromMd5(_strMd5));
            Assert.Equal(_strFile, MCLANDownloadFile.GetFilePathFromMd5(_strMd5));
        }
    }
}
