using Tools;

namespace MailChatHelper
{
    public enum MCLANUdpMessageType
    {
        None,
        WantDownloadFile = 11001,
        CanDownloadFile = 11002,
    }
    public enum MCLANTcpConnectType
    {
        None,
        DownloadFile = 2101,
    }
}
