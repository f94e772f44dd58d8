/*
 * Answers peer requests arriving on the shared UDP channel. The constructor subscribes to
 * MCLANUdp.Instance.ReceiveMessageEvent, and each message is parsed by
 * PhoneApkHandle.TryParseUdpMessage and dispatched by type. WantDownloadFile and DownFileInfo
 * reply to the sender with multicast info for the requested MD5, tagged CanDownloadFile or
 * DownFileInfo. GetFile sends a File message to the requester's address on the port it named.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Net;
using Tools;

namespace MailChatHelper
{
    public class MCLANDownloadFileServer
    {
        public MCLANDownloadFileServer()
        {
            MCLANUdp.Instance.ReceiveMessageEvent += new EventHandler<MCLANUdpReceiveMessageEventArgs>(Instance_ReceiveMessageEvent);
        }

        /// <summary>
        /// UDP服务收到数据
        /// </summary>
        /// <param name="e"></param>
        /// <param name="args"></param>
        void Instance_ReceiveMessageEvent(object e, MCLANUdpReceiveMessageEventArgs args)
        {
            try
            {
                MCLANUdpMessageType clanumType;
                JObject joData;
                // Messages that fail to parse are dropped with no reply.
                if (!PhoneApkHandle.TryParseUdpMessage(args.Message, out clanumType, out joData))
                {
                    return;
                }
                switch (clanumType)
                {
                    case MCLANUdpMessageType.WantDownloadFile:
                        GetDownloadNotice(args.Message.Point, joData.GetString("md5"), MCLANUdpMessageType.CanDownloadFile);
                        break;
                    case MCLANUdpMessageType.GetFile:
                        ReadDownloadFile(args.Message.Point, joData);
                        break;
                    case MCLANUdpMessageType.DownFileInfo:
                        // Here the md5 comes from the raw message JSON rather than the parsed
                        // data; a missing key throws on ToString and is caught below.
                        GetDownloadNotice(args.Message.Point, args.Message.MessageJson["md5"].ToString(), MCLANUdpMessageType.DownFileInfo);
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                // Exceptions are only written to the console, so a bad request simply gets no
                // reply.
                Console.WriteLine(ex.Message);
                Console.WriteLine(ex.StackTrace);
            }

        }


        private void ReadDownloadFile(IPEndPoint e, JObject jo)
        {
            // Both md5 and tcp are required; otherwise nothing is sent.
            if (jo["md5"] != null && jo["tcp"] != null)
            {
                String strMd5 = jo["md5"].ToString();
                // int.Parse throws on a non-numeric tcp value, which the dispatcher's catch
                // absorbs.
                int iTcp = int.Parse(jo["tcp"].ToString());
                JObject joMessage = new JObject();
                joMessage.Add("port", iTcp);
                joMessage.Add("md5", strMd5);
                MCLANUdp.Instance.SendMessage(new IPEndPoint(e.Address, iTcp), MCLANUdpMessageType.File, joMessage);
            }
        }

        private void GetDownloadNotice(IPEndPoint e, string strFileMd5, MCLANUdpMessageType mclumtType)
        {

            JObject joMultCastInfo = LANHelper.FindMulticastInfo(strFileMd5);

            // A null result, meaning no info for this MD5, sends the peer nothing.
            if (joMultCastInfo != null)
            {
                MCLANUdp.Instance.SendMessage(e, mclumtType, joMultCastInfo);

            }

        }

    }


}
