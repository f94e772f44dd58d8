/*
 * Fixed numeric codes for LAN download UDP messages and TCP connection types.
 */
using Tools;

namespace MailChatHelper
{
    public enum MCLANUdpMessageType
    {
        /// <summary>
        /// None stays zero, outside the 11001-11005 message range.
        /// </summary>
        None,
        WantDownloadFile = 11001,
        CanDownloadFile = 11002,
        GetFile = 11003,
        DownFileInfo = 11004,
        File = 11005,
    }
    public enum MCLANTcpConnectType
    {
        None,
        DownloadFile = 2101,
    }
}
