using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Threading;
using System.Data.SQLite;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Tools;
using Tools.AliOss;
using QnvInterop;

namespace MailChatHelper {
    public class BriPhoneFrom : Form {
        private IntPtr mHandle;
        public List<BriChannel> mChannelList;

        private bool mOpenDeviceSucceedState = false;
        private object mLockObject;
        private DialResult mDialResult;

        private SafeQueue<QnvNative.NativeEventData> mEventQueue;
        private AutoResetEvent mEvent;
        private BriPhoneFromSendEventHandler mSendEvent;
        private System.ComponentModel.IContainer components;
        public BriChannel DefaultChannel { get { return BriChannel.Default; } }

        public List<BriChannel> ChannelList { get { return mChannelList; } set { mChannelList = value; } }

        public BriPhoneFrom() {}

        protected override void OnLoad(EventArgs e) {}

        private bool LoadDevice() { return true; }
        private bool InitChannels() { return true; }

        private bool CheckDevice() { return true; }

        #region OpenDevice
        public bool OpenDevice() { return true; }
        #endregion

        #region CloseDevice
        public bool CloseDevice() { return true; }
        #endregion

        #region
        private bool CheckDeviceVersion(int inChannel, out bool blnResult) { blnResult = false; return true; }
        #endregion

        #region
        private int InvokeFunc(FuncDelegate<int> predicate) { return 0; }
        #endregion

        #region
        private bool TryInvokeFunc(FuncDelegate<int> predicate, out bool blnSucceed) { blnSucceed = false; return true; }
        #endregion

        #region
        public void StartDial(DialResult drResult) {}

        private string FormatPhone(string strPhone) { return null; }
        #endregion

        #region
        public void StartDial(BriChannel bcChannel, DialResult drDialResult) {}
        #endregion

        private void PrepareChannel(BriChannel bcChannel) {}
        private void DialChannel(BriChannel bcChannel) {}
        private void HangUpChannel(BriChannel bcChannel) {}

        #region
        public void StopDial() {}
        #endregion

        #region
        public void StopDial(BriChannel bcChannel) {}
        #endregion

        #region
        protected override void DefWndProc(ref Message m) {
        }
        #endregion

        #region
        private void HandleEvent(QnvNative.NativeEventData eventData, string strEventValue) {}
        #endregion

        #region 
        public string FromUnicodeByteArray(byte[] characters) { return null; }
        #endregion

        #region
        public string FromASCIIByteArray(byte[] characters) { return null; }
        #endregion

        #region
        public void AcceptBriPhone(IntPtr handleFrom, JObject joData) { }
        #endregion

        #region Dialer Driver
        public void Driver() { }
        #endregion

        #region Dialer Phone
        public void Dial(IntPtr handleFrom, string strChat, string strDialId, string strPhone, string strDailPhone) {}
        #endregion

        #region Dialer Result
        public void SendBriPhoneResult(DialResult drResult) {}
        #endregion

        public event BriPhoneFromSendEventHandler SendBriPhoneHandler { add { } remove { } }
        #region 
        public void SendBriPhone(IntPtr handleTo, JObject joData) {}
        #endregion

        #region
        public bool UploadRecrodFile(string strFile, out string strKey) { strKey = null; return true; }
        #endregion

        protected override void Dispose(bool disposing) {}
        private void InitializeComponent() {}
    }

    public class BriChannel {
        private static BriChannel mDefault;
        private short mId;
        private BriDialType mDialType;
        private BriPhoneHookHangState mHookHangState;
        public static BriChannel Default { get { return mDefault; } }
        public short Id { get { return mId; } set { mId = value; } }

        public BriDialType DialType { get { return mDialType; } set { mDialType = value; } }

        public BriPhoneHookHangState HookHangState { get { return mHookHangState; } set { mHookHangState = value; } }
    }

    public class BriPhoneFromSendEventArgs : EventArgs {
        private IntPtr mHandle;
        private JObject mData;
        public IntPtr Handle { get { return mHandle; } set { mHandle = value; } }
        public JObject Data { get { return mData; } set { mData = value; } }
    }
}
