/*
 * Sends and receives JSON-formatted UDP datagrams on the LAN, defaulting to the subnet broadcast
 * address on the configured UDP port. The constructor fixes the local and broadcast endpoints, and
 * InitLANUdp hands off to InitUdpCom to start the client. ReceiveMsg is an asynchronous receive
 * loop: each datagram that LANHelper can parse is wrapped in a message and raised through
 * ReceiveMessageEvent, and the loop re-arms itself after every datagram. The SendMessage overloads
 * funnel into one method that writes the bytes to the target endpoint and, if configured, logs
 * them.
 */
using System;
using System.Net;
using System.Net.Sockets;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Tools;

namespace MailChatHelper
{
    public partial class MCLANUdp
    {


        private UdpClient _UDP_Client;
        private int _i_Port = AppConfig.UdpPort;
        private IPEndPoint _ippt_Local;//本机ip
        private IPEndPoint _ip_UdpBroadcast;//UDP广播的iP
        public IPEndPoint UdpBroadcast
        {
            get
            {
                return _ip_UdpBroadcast;
            }
        }

        private static MCLANUdp _instance = null;
        private static object _instanceLock = new object();
        public static MCLANUdp Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_instanceLock)
                    {
                        if (_instance == null)
                            _instance = new MCLANUdp();
                    }
                }
                return _instance;
            }
        }

        public MCLANUdp()
        {
            // Listens on every local interface at the configured UDP port.
            _ippt_Local = new IPEndPoint(IPAddress.Parse("0.0.0.0"), this._i_Port);


            //设置
            _ip_UdpBroadcast = LANHelper.GetBroadcastAddrss(_i_Port);

        }
        public void InitLANUdp()
        {
            this.InitUdpCom();

        }




        /// <summary>
        /// 收到数据
        /// </summary>
        /// <param name="ar"></param>
        private void ReceiveMsg(IAsyncResult ar)
        {
            try
            {
                // A placeholder that EndReceive overwrites with the sender's address and port.
                IPEndPoint point = new IPEndPoint(0, 0);
                byte[] buffer;
                //point点就是客户端的ip:端口


                try
                {
                    buffer = this._UDP_Client.EndReceive(ar, ref point);
                    //接收客户端传来的数据报
                    string strMessageType;
                    JObject joMeaasge;


                    // Logging settings are copied into LANHelper on every datagram, so a changed
                    // setting takes effect at the next receive.
                    LANHelper.LoggerPath = AppConfig.LogPath;
                    LANHelper.LoggerError = AppLog.Error;
                    LANHelper.IsLANHelperLogger = AppConfig.IsUdpLog;
                    // Empty or unparsable datagrams are dropped without raising the event, but the
                    // receive loop still continues below.
                    if (buffer != null && buffer.Length > 0
                            && LANHelper.TryParseUdpMessage(buffer, out strMessageType, out joMeaasge))
                    {
                        MCLANUdpMessage message = new MCLANUdpMessage(point, buffer);
                        MCLANUdpReceiveMessageEventArgs args = new MCLANUdpReceiveMessageEventArgs(message);

                        // Handlers run on the I/O callback thread, not the UI thread, so form code
                        // must marshal back to the UI itself.
                        this.OnUDPReceiveMessageEvent(args);
                    }

                    // The next receive starts only after handlers return, so datagrams are
                    // processed one at a time in the order they are taken.
                    this._UDP_Client.BeginReceive(new AsyncCallback(ReceiveMsg), this._UDP_Client);
                }
                catch (ObjectDisposedException disx)
                {
                }
                catch (Exception ex)
                {
                    AppLog.Error(ex.StackTrace, ex.Message);
                    // Any other failure is logged and the loop continues. Only a disposed client,
                    // caught above, ends the loop without re-arming.
                    this._UDP_Client.BeginReceive(new AsyncCallback(ReceiveMsg), this._UDP_Client);
                }

            }
            catch (Exception ex)
            {
                AppLog.Error(ex.StackTrace, ex.Message);
            }


        }
        public event EventHandler<MCLANUdpReceiveMessageEventArgs> ReceiveMessageEvent;

        private void OnUDPReceiveMessageEvent(MCLANUdpReceiveMessageEventArgs iiMessage)
        {
            if (ReceiveMessageEvent != null)
            {
                this.ReceiveMessageEvent(this, iiMessage);
            }
        }

        public void SendMessage(MCLANUdpMessageType mclumtType, JObject joData)
        {
            // Without an explicit endpoint, the message goes to the broadcast address.
            SendMessage(this._ip_UdpBroadcast, mclumtType, joData);

        }
        public void SendMessage(IPEndPoint ipepPint, MCLANUdpMessageType mclumtType, JObject joData)
        {

            SendMessage(new MCLANUdpMessage(ipepPint, mclumtType, joData));


        }
        public void SendMessage(MCLANUdpMessage mclumMessage)
        {
            if ((mclumMessage.Point.Address.ToString() == "0.0.0.0"))
            {
                return;
            }
            this._UDP_Client.Send(mclumMessage.MessageBytes, mclumMessage.MessageBytes.Length, mclumMessage.Point);
            if (AppConfig.IsUdpLog)
            {
                AppLog.Write("UDP/SendMessage",
                    LANHelper.GetLogerMessageFormat(AppConfig.Name,
                    mclumMessage.Point.ToString(),
                    mclumMessage.MessageJson));
            }
        }
    }
}
