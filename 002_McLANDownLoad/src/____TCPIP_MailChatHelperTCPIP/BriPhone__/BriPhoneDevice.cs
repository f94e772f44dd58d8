using Newtonsoft.Json.Linq;
using Tools;

namespace MailChatHelper
{
    public enum BriDialType
    {
        DTMF,//dtmf方式拨号
        FSK,//来电显示
    }
    public enum BriPhoneHookHangState
    {
        None,

        Hook,
        Hang,
    }
}
