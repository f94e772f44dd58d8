/*
 * Drives a telephone box through the qnviccub native library from a Windows Forms window, placing
 * one outgoing call at a time, recording it and reporting the outcome as JSON. WM_COPYDATA
 * requests are parsed in DefWndProc and pass through AcceptBriPhone, Dial and StartDial, which
 * prepares the channel, starts a WAV recording and dials. A background driver thread polls each
 * channel and also drains events posted to the window. A remote hang-up or busy signal ends the
 * call in HangUpChannel, which stops recording, uploads the file and raises SendBriPhoneHandler.
 * Native calls are serialized on mLockObject, and a non-null mDialResult marks a call in progress.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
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

        /// <summary>
        /// Set true only after OpenDevice fully succeeds; the driver loop runs while it stays true,
        /// and Dial refuses requests while it is false.
        /// </summary>
        private bool mOpenDeviceSucceedState = false;
        /// <summary>
        /// Serializes native calls made through InvokeFunc and guards mDialResult; C# lock is
        /// reentrant, so StartDial can hold it while InvokeFunc locks again.
        /// </summary>
        private object mLockObject;
        /// <summary>
        /// The call in progress, or null when idle; Dial treats non-null as busy, and the swap in
        /// HangUpChannel hands it to a single caller.
        /// </summary>
        private DialResult mDialResult;

        /// <summary>
        /// Filled both by the window message handler and by the driver's polling, but drained only
        /// on the driver thread.
        /// </summary>
        private SafeQueue<QnvNative.NativeEventData> mEventQueue;
        /// <summary>
        /// Wakes the driver early from its 50 ms wait when a window event arrives or CloseDevice
        /// runs.
        /// </summary>
        private AutoResetEvent mEvent;
        private Thread mDriverThread;
        private BriPhoneFromSendEventHandler mSendEvent;
        private System.ComponentModel.IContainer components;
        public BriChannel DefaultChannel { get { return BriChannel.Default; } }

        public List<BriChannel> ChannelList { get { return mChannelList; } set { mChannelList = value; } }

        #region 设备常量（qnviccub SDK）
        /// <summary>
        /// WM_USER (0x400) plus 2000, the message DefWndProc treats as a native event notification;
        /// the BriEvent_ values below are matched against param1 in HandleEvent.
        /// </summary>
        private const int BRI_EVENT_MESSAGE = 0x400 + 2000;
        private const int BriEvent_PhoneHook = 1;
        private const int BriEvent_PhoneHang = 2;
        private const int BriEvent_RemoteHang = 17;
        private const int BriEvent_Busy = 18;
        private const int BriEvent_DevErr = 199;
        /// <summary>
        /// Minimum version for CheckDeviceVersion; a lower value is only logged.
        /// </summary>
        private const int DLL_VERSION = 0x106;
        #endregion

        /// <summary>
        /// Reading Handle forces the window handle to be created now, so DefWndProc can receive
        /// messages before the form is ever shown.
        /// </summary>
        public BriPhoneFrom() {
            InitializeComponent();
            mHandle = this.Handle;
            mLockObject = new object();
            mChannelList = new List<BriChannel>();
            mEventQueue = new SafeQueue<QnvNative.NativeEventData>();
            mEvent = new AutoResetEvent(false);
        }

        protected override void OnLoad(EventArgs e) { base.OnLoad(e); }

        private bool LoadDevice() { return InvokeFunc(() => QnvNative.OpenDevice(0, 0, "")) > 0; }
        /// <summary>
        /// Creates one BriChannel for each unit of the count from GetDeviceInfo(0, 7), with ids 0
        /// to count-1, in DTMF mode and hung up. A count of 2 gives channels 0 and 1, with 0 as
        /// default. A count of zero or less leaves the list empty, Default null and the result
        /// false.
        /// </summary>
        private bool InitChannels() {
            int inCount = InvokeFunc(() => QnvNative.GetDeviceInfo(0, 7));
            mChannelList = new List<BriChannel>();
            for (short i = 0; i < inCount; i++)
                mChannelList.Add(new BriChannel { Id = i, DialType = BriDialType.DTMF, HookHangState = BriPhoneHookHangState.Hang });
            BriChannel.Default = mChannelList.FirstOrDefault();
            return BriChannel.Default != null;
        }

        /// <summary>
        /// Every channel must give a positive value for query 9, the same query CheckDeviceVersion
        /// reads as a version.
        /// </summary>
        private bool CheckDevice() { return mChannelList.All(bc => InvokeFunc(() => QnvNative.GetDeviceInfo(bc.Id, 9)) > 0); }

        #region OpenDevice
        /// <summary>
        /// Returns true at once after an earlier success. The three checks short-circuit in order;
        /// any failure logs, closes with 0xFF and returns false. An old version does not block
        /// opening. The flag is set before the thread starts because Driver exits immediately while
        /// it is false. Exceptions, such as DllNotFoundException at the first native call, are
        /// logged and give false.
        /// </summary>
        public bool OpenDevice() {
            if (mOpenDeviceSucceedState) return true;
            try {
                if (!LoadDevice() || !InitChannels() || !CheckDevice()) {
                    AppLog.Error("BriPhoneFrom/OpenDevice", "no phone box");
                    TryInvokeFunc(() => QnvNative.CloseDevice(0xFF, 0), out bool blnClosed);
                    return false;
                }
                CheckDeviceVersion(BriChannel.Default.Id, out bool blnCurrent);
                mOpenDeviceSucceedState = true;
                mDriverThread = new Thread(Driver);
                mDriverThread.IsBackground = true;
                mDriverThread.Name = "BriPhoneDriver";
                mDriverThread.Start();
                return true;
            }
            catch (Exception ex) {
                AppLog.Exception("BriPhoneFrom", "OpenDevice", ex);
                return false;
            }
        }
        #endregion

        #region CloseDevice
        /// <summary>
        /// Clearing the flag and setting mEvent lets the driver leave both its loop and its wait;
        /// Join waits at most 2 seconds, and the device is closed either way. True only when the
        /// native close neither threw nor returned zero or less.
        /// </summary>
        public bool CloseDevice() {
            if (!mOpenDeviceSucceedState) return true;
            mOpenDeviceSucceedState = false;
            mEvent.Set();
            mDriverThread.Join(2000);
            return TryInvokeFunc(() => QnvNative.CloseDevice(0xFF, 0), out bool blnSucceed) && blnSucceed;
        }
        #endregion

        #region
        /// <summary>
        /// Returns whether any positive version came back; blnResult says whether it reaches
        /// DLL_VERSION, so 0x105 gives true with blnResult false and logs "105".
        /// </summary>
        private bool CheckDeviceVersion(int inChannel, out bool blnResult) {
            int inVersion = InvokeFunc(() => QnvNative.GetDeviceInfo((short)inChannel, 9));
            blnResult = inVersion >= DLL_VERSION;
            if (!blnResult)
                AppLog.Log("BriPhoneFrom", "CheckDeviceVersion", "old qnviccub.dll version " + inVersion.ToString("x"));
            return inVersion > 0;
        }
        #endregion

        #region
        /// <summary>
        /// Every native call goes through here, so calls from the UI thread and the driver thread
        /// never overlap.
        /// </summary>
        private int InvokeFunc(FuncDelegate<int> predicate) { lock (mLockObject) { return predicate(); } }
        #endregion

        #region
        /// <summary>
        /// Returns false only when the call throws (and logs it); otherwise blnSucceed reports a
        /// positive native result. Most callers ignore both, so one failed control step does not
        /// stop the sequence.
        /// </summary>
        private bool TryInvokeFunc(FuncDelegate<int> predicate, out bool blnSucceed) {
            try {
                blnSucceed = InvokeFunc(predicate) > 0;
                return true;
            }
            catch (Exception ex) {
                AppLog.Exception("BriPhoneFrom", "TryInvokeFunc", ex);
                blnSucceed = false;
                return false;
            }
        }
        #endregion

        #region
        public void StartDial(DialResult drResult) { StartDial(BriChannel.Default, drResult); }

        /// <summary>
        /// Keeps only digits, '*' and '#': "12-34 *5#" becomes "1234*5#", and null gives an empty
        /// string.
        /// </summary>
        private string FormatPhone(string strPhone) { return new string((strPhone ?? "").Where(c => char.IsDigit(c) || c == '*' || c == '#').ToArray()); }
        #endregion

        #region
        /// <summary>
        /// Holding the lock for the whole setup keeps a concurrent hang-up from interleaving with
        /// it. StartTime is Unix milliseconds and also names the recording, so it must be set
        /// before PrepareChannel, which reads mDialResult.
        /// </summary>
        public void StartDial(BriChannel bcChannel, DialResult drDialResult) {
            lock (mLockObject) {
                mDialResult = drDialResult;
                drDialResult.CallType = CallType.CallOut;
                drDialResult.Caller = drDialResult.Phone;
                drDialResult.Called = FormatPhone(drDialResult.DailPhone);
                drDialResult.StartTime = DateTimeOffset.Now.ToUnixTimeMilliseconds();
                PrepareChannel(bcChannel);
                DialChannel(bcChannel);
            }
        }
        #endregion

        /// <summary>
        /// Sets control 2 to 1 and control 3 to 0, marks the channel as Hook, then records to
        /// AppData/Record/{DialId}_{StartTime}.wav, for example "d7_1234.wav". A positive
        /// RecordFile return is the handle later used to stop recording.
        /// </summary>
        private void PrepareChannel(BriChannel bcChannel) {
            TryInvokeFunc(() => QnvNative.SetDeviceControl(bcChannel.Id, 2, 1), out bool blnHook);
            TryInvokeFunc(() => QnvNative.SetDeviceControl(bcChannel.Id, 3, 0), out bool blnCut);
            bcChannel.HookHangState = BriPhoneHookHangState.Hook;

            string strRecordDirectory = Path.Combine(FileHandle.AppDataDirectory, "Record");
            Directory.CreateDirectory(strRecordDirectory);
            mDialResult.RecordFile = Path.Combine(strRecordDirectory, mDialResult.DialId + "_" + mDialResult.StartTime + ".wav");
            mDialResult.RecordFileHandle = InvokeFunc(() => QnvNative.RecordFile(bcChannel.Id, 1, 0, 0, mDialResult.RecordFile));
            mDialResult.RecordSucceed = mDialResult.RecordFileHandle > 0;
        }
        /// <summary>
        /// When the native dial fails or throws, the call is ended at once, so the requester still
        /// receives a result.
        /// </summary>
        private void DialChannel(BriChannel bcChannel) {
            TryInvokeFunc(() => QnvNative.General(bcChannel.Id, 1, 0, FormatPhone(mDialResult.DailPhone)), out bool blnSucceed);
            if (!blnSucceed) HangUpChannel(bcChannel);
        }
        /// <summary>
        /// Reached from StopDial, a failed dial, or a remote-hang or busy event on the driver
        /// thread. Swapping mDialResult to null under the lock lets only the first caller finish;
        /// later ones return. Controls 3 and 2 are reset in the reverse order of PrepareChannel. If
        /// the upload succeeds, RecordFile becomes the storage key. If it fails, RecordSucceed
        /// turns false and the local path stays.
        /// </summary>
        private void HangUpChannel(BriChannel bcChannel) {
            DialResult drResult;
            lock (mLockObject) drResult = Interlocked.Exchange(ref mDialResult, null);
            if (drResult == null) return;
            if (drResult.RecordSucceed)
                TryInvokeFunc(() => QnvNative.RecordFile(bcChannel.Id, 9, drResult.RecordFileHandle, 0, ""), out bool blnStop);
            TryInvokeFunc(() => QnvNative.SetDeviceControl(bcChannel.Id, 3, 1), out bool blnJoin);
            TryInvokeFunc(() => QnvNative.SetDeviceControl(bcChannel.Id, 2, 0), out bool blnHang);
            bcChannel.HookHangState = BriPhoneHookHangState.Hang;
            drResult.EndTime = DateTimeOffset.Now.ToUnixTimeMilliseconds();

            if (drResult.RecordSucceed) {
                drResult.RecordSucceed = UploadRecrodFile(drResult.RecordFile, out string strKey);
                if (drResult.RecordSucceed) drResult.RecordFile = strKey;
            }
            SendBriPhoneResult(drResult);
        }

        #region
        public void StopDial() { StopDial(BriChannel.Default); }
        #endregion

        #region
        /// <summary>
        /// Issues General operation 4, then hangs up; with no active call HangUpChannel sends
        /// nothing.
        /// </summary>
        public void StopDial(BriChannel bcChannel) {
            TryInvokeFunc(() => QnvNative.General(bcChannel.Id, 4, 0, ""), out bool blnSucceed);
            HangUpChannel(bcChannel);
        }
        #endregion

        #region
        /// <summary>
        /// Event messages carry a NativeEventData at LParam, copied into the queue before the
        /// driver is woken. For WM_COPYDATA, WParam is kept as the window to reply to, and JSON
        /// that fails to parse is dropped. Every message still reaches the base handler.
        /// </summary>
        protected override void DefWndProc(ref Message m) {
            if (m.Msg == BRI_EVENT_MESSAGE) {
                mEventQueue.Enqueue((QnvNative.NativeEventData)Marshal.PtrToStructure(m.LParam, typeof(QnvNative.NativeEventData)));
                mEvent.Set();
            }
            else if (m.Msg == MainFrom.WM_COPYDATA) {
                MainFrom.CopyDataStruct cds = (MainFrom.CopyDataStruct)Marshal.PtrToStructure(m.LParam, typeof(MainFrom.CopyDataStruct));
                if (JsonHandle.TryParse(cds.lpData, out JObject joData))
                    AcceptBriPhone(m.WParam, joData);
            }
            base.DefWndProc(ref m);
        }
        #endregion

        #region
        /// <summary>
        /// An unknown channel id falls back to the default channel. Hook and hang events only
        /// update state, while remote hang-up and busy end the call. Device errors are logged with
        /// the payload text, and other codes are ignored.
        /// </summary>
        private void HandleEvent(QnvNative.NativeEventData eventData, string strEventValue) {
            BriChannel bcChannel = mChannelList.Find(bc => bc.Id == eventData.channelId) ?? BriChannel.Default;
            switch (eventData.param1) {
                case BriEvent_PhoneHook:
                    bcChannel.HookHangState = BriPhoneHookHangState.Hook;
                    break;
                case BriEvent_PhoneHang:
                    bcChannel.HookHangState = BriPhoneHookHangState.Hang;
                    break;
                case BriEvent_RemoteHang:
                case BriEvent_Busy:
                    HangUpChannel(bcChannel);
                    break;
                case BriEvent_DevErr:
                    AppLog.Error("BriPhoneFrom/HandleEvent", "device error " + strEventValue);
                    break;
            }
        }
        #endregion

        #region 
        /// <summary>
        /// Decodes UTF-16 and keeps text up to the first NUL; with no NUL the whole text is
        /// returned.
        /// </summary>
        public string FromUnicodeByteArray(byte[] characters) { return Encoding.Unicode.GetString(characters).Split('\0')[0]; }
        #endregion

        #region
        public string FromASCIIByteArray(byte[] characters) { return Encoding.ASCII.GetString(characters).Split('\0')[0]; }
        #endregion

        #region
        public void AcceptBriPhone(IntPtr handleFrom, JObject joData) {
            Dial(handleFrom, joData.GetString("chat"), joData.GetString("dialId"), joData.GetString("phone"), joData.GetString("dailPhone"));
        }
        #endregion

        #region Dialer Driver
        /// <summary>
        /// Each pass polls every channel until PollEvent returns zero or less, then handles all
        /// queued events, then waits up to 50 ms or until mEvent is set. Splitting into at most
        /// five parts keeps commas in the last field: "0,17,0,0,a,b" gives channel 0, param1 17
        /// (remote hang) and payload "a,b".
        /// </summary>
        public void Driver() {
            StringBuilder sbEvent = new StringBuilder(1024);
            while (mOpenDeviceSucceedState) {
                foreach (BriChannel bcChannel in mChannelList) {
                    while (mOpenDeviceSucceedState && InvokeFunc(() => QnvNative.PollEvent(bcChannel.Id, 2, 0, "", sbEvent, sbEvent.Capacity)) > 0) {
                        string[] arEvent = sbEvent.ToString().Split(new char[] { ',' }, 5);
                        QnvNative.NativeEventData eventData = new QnvNative.NativeEventData();
                        eventData.channelId = short.Parse(arEvent[0]);
                        eventData.param1 = int.Parse(arEvent[1]);
                        eventData.param2 = int.Parse(arEvent[2]);
                        eventData.param3 = int.Parse(arEvent[3]);
                        eventData.payload = new byte[600];
                        // At most 599 bytes go into the 600-byte payload, so at least one zero
                        // byte remains for FromASCIIByteArray to stop at.
                        Encoding.ASCII.GetBytes(arEvent.Length > 4 ? arEvent[4] : "").Take(599).ToArray().CopyTo(eventData.payload, 0);
                        mEventQueue.Enqueue(eventData);
                    }
                }
                while (mEventQueue.TryDequeue(out QnvNative.NativeEventData eventData)) {
                    // A throwing handler is logged so one bad event does not end the driver
                    // thread.
                    try { HandleEvent(eventData, FromASCIIByteArray(eventData.payload)); }
                    catch (Exception ex) { AppLog.Exception("BriPhoneFrom", "Driver", ex); }
                }
                mEvent.WaitOne(50);
            }
        }
        #endregion

        #region Dialer Phone
        /// <summary>
        /// A request while the device is closed or a call is active is only logged; no result is
        /// sent for it.
        /// </summary>
        public void Dial(IntPtr handleFrom, string strChat, string strDialId, string strPhone, string strDailPhone) {
            if (!mOpenDeviceSucceedState || mDialResult != null) {
                AppLog.Error("BriPhoneFrom/Dial", "phone box not open or busy: " + strDialId);
                return;
            }
            DialResult drResult = new DialResult();
            drResult.HandleFrom = handleFrom;
            drResult.Chat = strChat;
            drResult.DialId = strDialId;
            drResult.Phone = strPhone;
            drResult.DailPhone = strDailPhone;
            StartDial(drResult);
        }
        #endregion

        #region Dialer Result
        /// <summary>
        /// Round-trips the result through its JSON text and sends the JObject to the window that
        /// asked for the call.
        /// </summary>
        public void SendBriPhoneResult(DialResult drResult) { SendBriPhone(drResult.HandleFrom, JObject.Parse(drResult.ToString())); }
        #endregion

        public event BriPhoneFromSendEventHandler SendBriPhoneHandler { add { mSendEvent += value; } remove { mSendEvent -= value; } }
        #region 
        /// <summary>
        /// A throwing subscriber is logged and not rethrown.
        /// </summary>
        public void SendBriPhone(IntPtr handleTo, JObject joData) {
            try {
                if (mSendEvent != null)
                    mSendEvent(this, new BriPhoneFromSendEventArgs { Handle = handleTo, Data = joData });
            }
            catch (Exception ex) {
                AppLog.Exception("BriPhoneFrom", "SendBriPhone", ex);
            }
        }
        #endregion

        #region
        public bool UploadRecrodFile(string strFile, out string strKey) {
            strKey = "record/" + DateTime.Now.ToString("yyyyMMdd") + "/" + Path.GetFileName(strFile);
            return AliyunOSSUpload.UploadFile(strFile, strKey);
        }
        #endregion

        /// <summary>
        /// Closes the device first, so the driver thread is stopped before the window is destroyed.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing) {
                CloseDevice();
                if (components != null) components.Dispose();
            }
            base.Dispose(disposing);
        }
        private void InitializeComponent() {
            components = new System.ComponentModel.Container();
            this.Text = "BriPhoneFrom";
            this.ShowInTaskbar = false;
        }
    }

    /// <summary>
    /// The static Default is shared by all instances; InitChannels sets it to the first channel, or
    /// null when there are none.
    /// </summary>
    public class BriChannel {
        private static BriChannel mDefault;
        private short mId;
        private BriDialType mDialType;
        private BriPhoneHookHangState mHookHangState;
        public static BriChannel Default { get { return mDefault; } set { mDefault = value; } }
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
