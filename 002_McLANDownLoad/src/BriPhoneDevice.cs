/*
 * Enums and delegates for a phone device: dialing mode, hook state, call direction and listen
 * outcome, plus a send-event handler signature.
 */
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
    public enum CallType
    {
        /// <summary>
        /// None is zero, so an unassigned CallType defaults to it.
        /// </summary>
        None = 0,
        CallIn = 1,//来电
        CallOut = 2,//去电
    }
    public enum BriPhoneFromListenType
    {
        None,
        Open,
        Timeout,
    }
    public delegate T FuncDelegate<T>();
    public delegate void BriPhoneFromSendEventHandler(object sender, BriPhoneFromSendEventArgs e);
}
