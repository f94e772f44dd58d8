/*
 * Finds LAN peers that can serve a file. GetDownloads subscribes to the UDP receiver, broadcasts a
 * WantDownloadFile request with the MD5, blocks three seconds, then unsubscribes. Each
 * CanDownloadFile reply with the same MD5 and a tcp port adds the sender's address and that port
 * to Downloads once.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using Newtonsoft.Json.Linq;
using Tools;

namespace MailChatHelper
{
    /// <summary>
    /// 广播要下载的文件MD5，收集能提供下载的文件服务
    /// </summary>
    public class MCLANDownloadFileClient
    {
        private string _str_FileMd5;
        private List<IPEndPoint> _downloads = new List<IPEndPoint>();
        public List<IPEndPoint> Downloads { get { return _downloads; } }

        public MCLANDownloadFileClient(string strFileMd5)
        {
            _str_FileMd5 = strFileMd5;
        }

        public void GetDownloads()
        {
            MCLANUdp.Instance.ReceiveMessageEvent += Instance_ReceiveMessageEvent;
            try
            {
                MCLANUdp.Instance.SendMessage(MCLANUdpMessageType.WantDownloadFile, new JObject { { "md5", _str_FileMd5 } });
                // Replies arriving after these 3000 ms are ignored.
                Thread.Sleep(3000);
            }
            finally
            {
                // Unsubscribes even if sending throws.
                MCLANUdp.Instance.ReceiveMessageEvent -= Instance_ReceiveMessageEvent;
            }
        }

        void Instance_ReceiveMessageEvent(object e, MCLANUdpReceiveMessageEventArgs args)
        {
            // This parse also records the sender as a known peer.
            if (PhoneApkHandle.TryParseUdpMessage(args.Message, out MCLANUdpMessageType clanumType, out JObject joData)
                && clanumType == MCLANUdpMessageType.CanDownloadFile
                && joData.GetString("md5") == _str_FileMd5 && joData.TryGetInt("tcp", out int iTcp))
            {
                IPEndPoint ipDownload = new IPEndPoint(args.Message.Point.Address, iTcp);
                lock (_downloads)
                {
                    // IPEndPoint equality compares address and port, so repeated replies add
                    // nothing.
                    if (!_downloads.Contains(ipDownload))
                        _downloads.Add(ipDownload);
                }
            }
        }
    }
}
