/*
 * Runs a TCP listener on a port the operating system picks, and hands each incoming connection to
 * a file sender on the thread pool. InitLANTcp starts a background thread whose loop calls
 * InitPort whenever no listening socket exists and at least one area IP is configured. InitPort
 * binds the socket, records the assigned port in TcpPort, sends a UDP announcement, and starts the
 * asynchronous accept chain that AcceptConnection keeps re-arming. _socketWatch is the shared
 * state: non-null means a listener is up, and InitPort sets it back to null on failure so the loop
 * tries again.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Tools;

namespace MailChatHelper
{
    public class MCLANTcp
    {



        private Socket _socketWatch = null;
        public int TcpPort { get { return _i_Port; } }
        private int _i_Port = AppConfig.WebOpenPort;
        IPEndPoint _ipLocal;
        /// <summary>
        /// Lazily created singleton. The second null check inside the lock stops two threads that
        /// both saw null from each creating an instance.
        /// </summary>
        private static MCLANTcp _instance = null;
        private static object _instanceLock = new object();
        public static MCLANTcp Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_instanceLock)
                    {
                        if (_instance == null)
                            _instance = new MCLANTcp();
                    }
                }
                return _instance;
            }
        }

        public MCLANTcp()
        {


        }

        public void InitLANTcp()
        {


            // A background thread, so this endless loop does not keep the process alive after the
            // main form closes.
            Thread treadTcp = new Thread(new ThreadStart(delegate { this.InitPortInfo(); }));
            treadTcp.IsBackground = true;
            treadTcp.Name = "InitPortInfo";
            treadTcp.Start();
        }

        /// <summary>
        /// 监听
        /// </summary>
        public void InitPort()
        {
            try
            {
                //创建一个监听套接字

                _socketWatch = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                //获取ip地址
                IPAddress ip = IPAddress.Parse("0.0.0.0");

                //创建对象并将其绑定至ip地址
                _ipLocal = new IPEndPoint(ip, 0);

                // Binding to port 0 lets the operating system choose a free port, which is read
                // back below.
                _socketWatch.Bind(_ipLocal);

                // Up to 10 pending connections may queue before they are accepted.
                _socketWatch.Listen(10);
                // This runs before the UDP announcement, so TcpPort returns the bound port rather
                // than the configured default.
                this._i_Port = (_socketWatch.LocalEndPoint as IPEndPoint).Port;
                MCLANUdp.Instance.SendStartFileServerMessage();


                // The listening socket is passed as the async state so the callback can end this
                // accept and begin the next one.
                _socketWatch.BeginAccept(new AsyncCallback(AcceptConnection), _socketWatch);
            }
            catch (Exception ex)
            {
                AppLog.Error(ex.StackTrace, ex.Message);
                _socketWatch?.Close();
                _socketWatch = null;
            }
        }

        private void AcceptConnection(IAsyncResult iar)
        {
            try
            {
                Socket oldserver = (Socket)iar.AsyncState;
                Socket clientSocket = oldserver.EndAccept(iar);
                IPEndPoint ipRemote = (IPEndPoint)clientSocket.RemoteEndPoint;

                MCLANDownloadFileSender fileSender = new MCLANDownloadFileSender(ipRemote, clientSocket);
                WaitCallback waitCallBack = new WaitCallback(fileSender.DoStratSendFile);
                // Each client is served on a pool thread, so a long transfer does not delay
                // accepting the next connection.
                ThreadPool.QueueUserWorkItem(waitCallBack, clientSocket);

                //异步启动监听
                oldserver.BeginAccept(new AsyncCallback(AcceptConnection), oldserver);
            }
            catch (Exception ex)
            {
                AppLog.Error(ex.StackTrace, ex.Message);
            }
        }

        private void InitPortInfo()
        {
            while (true)
            {
                // Polls every 2 seconds while a listener exists or no area IP is known. After an
                // attempt it waits 20 seconds before checking again.
                if (_socketWatch != null || AppConfig.GetAreaIp().Length == 0)
                {
                    Thread.Sleep(2000);
                    continue;
                }
                this.InitPort();
                Thread.Sleep(20000);
            }
        }
    }
}
