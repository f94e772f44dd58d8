/*
 * Encodes LAN messages as five ASCII type characters followed by UTF-8 JSON and parses them back,
 * logging parse failures through LoggerError when IsLANHelperLogger is set. It also builds a
 * broadcast endpoint for a given port. When a file with the given MD5 exists locally, it builds
 * the reply data that names the TCP port of the file service.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Tools;

namespace MailChatHelper
{
    /// <summary>
    /// 局域网消息：五位数字的消息类型，后接数据的UTF-8 JSON
    /// </summary>
    public static class LANHelper
    {
        public static string LoggerPath { get; set; }
        public static Action<string, string> LoggerError { get; set; }
        public static bool IsLANHelperLogger { get; set; }

        public static IPEndPoint GetBroadcastAddrss(int iPort)
        {
            return new IPEndPoint(AppConfig.GetBroadcastIPEndPoint().Address, iPort);
        }

        public static bool TryParseUdpMessage(byte[] arMessage, out string strType, out JObject joData)
        {
            strType = null;
            joData = null;
            try
            {
                // A buffer of exactly five bytes passes this check but fails JSON parsing and
                // returns false, with strType already set.
                if (arMessage == null || arMessage.Length < 5)
                    return false;
                strType = Encoding.ASCII.GetString(arMessage, 0, 5);
                joData = JObject.Parse(Encoding.UTF8.GetString(arMessage, 5, arMessage.Length - 5));
                return true;
            }
            catch (Exception ex)
            {
                if (IsLANHelperLogger && LoggerError != null)
                    LoggerError("LANHelper/TryParseUdpMessage", ex.Message);
                return false;
            }
        }

        public static string GetLogerMessageFormat(string strName, string strPoint, JObject joMessage)
        {
            return strName + " " + strPoint + " " + joMessage.ToString(Formatting.None);
        }

        /// <summary>
        /// 本机有该MD5的文件时，返回文件服务的信息 {md5, tcp}
        /// </summary>
        public static JObject FindMulticastInfo(string strMd5)
        {
            string strFilePath = MCLANDownloadFile.GetFilePathFromMd5(strMd5);
            if (String.IsNullOrEmpty(strFilePath) || !File.Exists(strFilePath))
                return null;
            return new JObject { { "md5", strMd5 }, { "tcp", MCLANTcp.Instance.TcpPort } };
        }
    }
}
