/*
 * Serves one accepted TCP connection by reading bytes until they form a whole message of a
 * five-character type and JSON. When the type is DownloadFile it passes the socket and JSON to
 * MCLANTcpDownloadFileConnect; otherwise it closes the socket. Errors and timeouts are logged and
 * close the socket.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Newtonsoft.Json.Linq;
using Tools;

namespace MailChatHelper
{
    /// <summary>
    /// 读取TCP连接的请求（五位数字的类型 + JSON），交给对应的处理
    /// </summary>
    public class MCLANDownloadFileSender
    {
        private IPEndPoint _ip_Remote;
        private Socket _socket;

        public MCLANDownloadFileSender(IPEndPoint ipRemote, Socket socSocket)
        {
            _ip_Remote = ipRemote;
            _socket = socSocket;
        }

        public void DoStratSendFile(object objState)
        {
            try
            {
                byte[] arBuffer = new byte[4096];
                List<byte> lstRequest = new List<byte>();
                string strType;
                JObject joData;
                // Receive throws after 10 s without data, which lands in the catch below.
                _socket.ReceiveTimeout = 10000;
                // Each pass re-parses everything received so far; an incomplete JSON fails to
                // parse and the loop keeps reading.
                do
                {
                    int iRead = _socket.Receive(arBuffer);
                    if (iRead <= 0)
                    {
                        _socket.Close();
                        return;
                    }
                    lstRequest.AddRange(arBuffer.Take(iRead));
                } while (!LANHelper.TryParseUdpMessage(lstRequest.ToArray(), out strType, out joData));

                if (EnumHandle.TryParse(strType, out MCLANTcpConnectType mctcType) && mctcType == MCLANTcpConnectType.DownloadFile)
                {
                    // The socket is not closed here; the connection handler takes it over.
                    new MCLANTcpDownloadFileConnect(_socket, joData).Handle();
                }
                else
                {
                    _socket.Close();
                }
            }
            catch (Exception ex)
            {
                AppLog.Error(ex.StackTrace, ex.Message);
                _socket.Close();
            }
        }
    }
}
