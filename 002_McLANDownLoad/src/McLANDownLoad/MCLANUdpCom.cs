/*
 * Sets up the UDP side: a UdpClient with address reuse and broadcast enabled is bound to
 * _ippt_Local and starts receiving asynchronously into ReceiveMsg, and failures are only logged.
 * It also announces the file service's TCP port.
 */
using System;
using System.Net;
using System.Net.Sockets;
using Newtonsoft.Json.Linq;
using Tools;

namespace MailChatHelper
{
    public partial class MCLANUdp
    {
        /// <summary>
        /// 绑定本机UDP端口，开始接收
        /// </summary>
        private void InitUdpCom()
        {
            try
            {
                this._UDP_Client = new UdpClient();
                // Reuse must be set before Bind to take effect, letting other sockets share the
                // port.
                this._UDP_Client.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                this._UDP_Client.EnableBroadcast = true;
                this._UDP_Client.Client.Bind(_ippt_Local);
                this._UDP_Client.BeginReceive(new AsyncCallback(ReceiveMsg), this._UDP_Client);
            }
            catch (Exception ex)
            {
                AppLog.Error(ex.StackTrace, ex.Message);
            }
        }

        /// <summary>
        /// 广播文件服务已启动 {tcp}
        /// </summary>
        public void SendStartFileServerMessage()
        {
            SendMessage(MCLANUdpMessageType.CanDownloadFile, new JObject { { "tcp", MCLANTcp.Instance.TcpPort } });
        }
    }
}
