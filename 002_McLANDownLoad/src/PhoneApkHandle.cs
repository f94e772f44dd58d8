/*
 * Tracks which LAN peers have sent a valid message. The parser records the sender's IP once the
 * type and JSON both parse, and PhoneHasConnection counts recorded IPs that are not this machine's
 * own. Two small static holders follow, one for a trade-window flag and one for a localized
 * warning text.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Tools;

namespace MailChatHelper
{
    /// <summary>
    /// 局域网中的手机（对端）
    /// </summary>
    public static class PhoneApkHandle
    {
        private static readonly HashSet<string> _hs_Peers = new HashSet<string>();

        /// <summary>
        /// 收到过消息的对端数（不含本机的区域IP）
        /// </summary>
        public static int PhoneHasConnection()
        {
            // Read outside the lock; messages from the machine's own addresses stay recorded but
            // are not counted.
            string[] arAreaIp = AppConfig.GetAreaIp();
            lock (_hs_Peers)
            {
                return _hs_Peers.Count(strPeer => !arAreaIp.Contains(strPeer));
            }
        }

        public static bool TryParseUdpMessage(MCLANUdpMessage mclumMessage, out MCLANUdpMessageType mclumtType, out JObject joData)
        {
            mclumtType = MCLANUdpMessageType.None;
            // On failure no peer is recorded.
            if (!LANHelper.TryParseUdpMessage(mclumMessage.MessageBytes, out string strType, out joData)
                || !EnumHandle.TryParse(strType, out mclumtType))
            {
                return false;
            }
            lock (_hs_Peers)
            {
                _hs_Peers.Add(mclumMessage.Point.Address.ToString());
            }
            return true;
        }
    }

    public static class TradeWindow
    {
        /// <summary>交易窗口是否打开</summary>
        public static bool IsTradeOpen { get; set; }
    }

    public static class MCMessageWindow
    {
        public static string Warning { get { return AppLang.GetString("MCMessageWindow_Warning"); } }
    }
}
