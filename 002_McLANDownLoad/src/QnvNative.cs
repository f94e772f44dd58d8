/*
 * Declares the P/Invoke bindings for qnviccub.dll and the event structure the library posts to a
 * window. Each method maps one exported QNV_ function by name and returns an int, which
 * BriPhoneFrom reads as success when positive or as a count, handle or version. BriPhoneFrom calls
 * OpenDevice, CloseDevice, SetDeviceControl, RecordFile, PollEvent, General and GetDeviceInfo. The
 * rest are declared with positional parameter names.
 */
using System;
using System.ComponentModel.Design;
using System.Runtime.InteropServices;
using System.Text;

namespace QnvInterop {
    /// <summary>
    /// Internal, so the bindings are visible only inside this assembly; the DLL is loaded at the
    /// first call to one of them, and a missing DLL surfaces there as DllNotFoundException.
    /// </summary>
    internal class QnvNative {
        #region QNV_OpenDevice
        /// <summary>
        /// BriPhoneFrom passes 0, 0 and an empty string and treats a positive return as an opened
        /// device.
        /// </summary>
        [DllImport("qnviccub.dll", EntryPoint = "QNV_OpenDevice")]
        public static extern int OpenDevice(uint deviceType, uint value, string parameter);
        #endregion

        #region QNV_CloseDevice
        /// <summary>
        /// Called with 0xFF both after a failed open and from BriPhoneFrom.CloseDevice.
        /// </summary>
        [DllImport("qnviccub.dll", EntryPoint = "QNV_CloseDevice")]
        public static extern int CloseDevice(uint deviceType, uint value);
        #endregion

        #region QNV_SetDevCtrl
        /// <summary>
        /// Takes a channel id, a control number and its value; BriPhoneFrom sets controls 2 and 3
        /// at call start and resets them at hang-up.
        /// </summary>
        [DllImport("qnviccub.dll", EntryPoint = "QNV_SetDevCtrl")]
        public static extern int SetDeviceControl(Int16 channel, uint control, int value);
        #endregion

        #region QNV_GetDevCtrl
        [DllImport("qnviccub.dll", EntryPoint = "QNV_GetDevCtrl")]
        public static extern int GetDeviceControl(Int16 p0, uint p1);
        #endregion

        #region QNV_SetParam
        [DllImport("qnviccub.dll", EntryPoint = "QNV_SetParam")]
        public static extern int SetParam(Int16 p0, uint p1, int p2);
        #endregion

        #region QNV_GetParam
        [DllImport("qnviccub.dll", EntryPoint = "QNV_GetParam")]
        public static extern int GetParam(Int16 p0, uint p1);
        #endregion

        #region QNV_PlayFile
        [DllImport("qnviccub.dll", EntryPoint = "QNV_PlayFile")]
        public static extern int PlayFile(Int16 p0, uint p1, int p2, int p3, string p4);
        #endregion

        #region QNV_PlayBuf
        [DllImport("qnviccub.dll", EntryPoint = "QNV_PlayBuf")]
        public static extern int PlayBuffer(Int16 p0, uint p1, int p2, int p3, string p4);
        #endregion

        #region QNV_PlayMultiFile
        [DllImport("qnviccub.dll", EntryPoint = "QNV_PlayMultiFile")]
        public static extern int PlayMultiFile(Int16 p0, uint p1, int p2, int p3, string p4);
        #endregion

        #region QNV_PlayString
        [DllImport("qnviccub.dll", EntryPoint = "QNV_PlayString")]
        public static extern int PlayString(Int16 p0, uint p1, int p2, int p3, string p4);
        #endregion

        #region QNV_RecordFile
        /// <summary>
        /// BriPhoneFrom starts recording with operation 1 and a file path, keeping a positive
        /// return as the handle. It stops with operation 9, that handle and an empty path.
        /// </summary>
        [DllImport("qnviccub.dll", EntryPoint = "QNV_RecordFile")]
        public static extern int RecordFile(Int16 channel, uint operation, int value, int mask, string file);
        #endregion

        #region QNV_RecordBuf
        [DllImport("qnviccub.dll", EntryPoint = "QNV_RecordBuf")]
        public static extern int RecordBuffer(Int16 p0, uint p1, int p2, int p3, string p4);
        #endregion

        #region QNV_Conference
        [DllImport("qnviccub.dll", EntryPoint = "QNV_Conference")]
        public static extern int Conference(Int16 p0, int p1, uint p2, int p3, string p4);
        #endregion

        #region QNV_Broadcast
        [DllImport("qnviccub.dll", EntryPoint = "QNV_Broadcast")]
        public static extern int Broadcast(Int16 p0, uint p1, int p2, string p3);
        #endregion

        #region QNV_Speech
        [DllImport("qnviccub.dll", EntryPoint = "QNV_Speech")]
        public static extern int Speech(Int16 p0, uint p1, int p2, string p3);
        #endregion

        #region QNV_Fax
        [DllImport("qnviccub.dll", EntryPoint = "QNV_Fax")]
        public static extern int Fax(Int16 p0, uint p1, int p2, string p3);
        #endregion

        #region QNV_Event
        /// <summary>
        /// BriPhoneFrom passes the builder's Capacity as resultSize and, while the return is
        /// positive, parses result as comma-separated fields: channel, three parameters, then
        /// payload text.
        /// </summary>
        [DllImport("qnviccub.dll", EntryPoint = "QNV_Event")]
        public static extern int PollEvent(Int16 channel, uint operation, int value, string parameter, [Out, MarshalAs(UnmanagedType.LPTStr)] StringBuilder result, int resultSize);
        #endregion

        #region QNV_General
        /// <summary>
        /// BriPhoneFrom dials with operation 1 and the cleaned digits, and uses operation 4 in
        /// StopDial.
        /// </summary>
        [DllImport("qnviccub.dll", EntryPoint = "QNV_General")]
        public static extern int General(Int16 channel, uint operation, int value, string parameter);
        #endregion

        #region QNV_CallLog
        [DllImport("qnviccub.dll", EntryPoint = "QNV_CallLog")]
        public static extern int CallLog(Int16 p0, uint p1, string p2, int p3);
        #endregion

        #region QNV_DevInfo
        /// <summary>
        /// Info 7 on channel 0 is read as the channel count and info 9 on each channel as a
        /// version; a non-positive result fails OpenDevice.
        /// </summary>
        [DllImport("qnviccub.dll", EntryPoint = "QNV_DevInfo")]
        public static extern int GetDeviceInfo(Int16 channel, uint infoType);
        #endregion

        #region QNV_Tool
        [DllImport("qnviccub.dll", EntryPoint = "QNV_Tool")]
        public static extern int RunTool(uint p0, int p1, string p2, string p3, [Out, MarshalAs(UnmanagedType.LPTStr)] StringBuilder p4, int p5);
        #endregion

        #region QNV_Storage
        [DllImport("qnviccub.dll", EntryPoint = "QNV_Storage")]
        public static extern int StorageOperation(uint p0, int p1, int p2, string p3, string p4, int p5);
        #endregion

        #region QNV_Remote
        [DllImport("qnviccub.dll", EntryPoint = "QNV_Remote")]
        public static extern int RemoteControl(uint p0, int p1, string p2, string p3, [Out, MarshalAs(UnmanagedType.LPTStr)] StringBuilder p4, int p5);
        #endregion

        #region
        [DllImport("qnviccub.dll", EntryPoint = "QNV_CCCtrl")]
        public static extern int CcControl(uint p0, string p1, int p2);
        #endregion

        #region
        [DllImport("qnviccub.dll", EntryPoint = "QNV_CCCtrl_Call")]
        public static extern int CcControlCall(uint p0, int p1, string p2, int p3);
        #endregion

        #region
        [DllImport("qnviccub.dll", EntryPoint = "QNV_CCCtrl_Msg")]
        public static extern int CcControlMessage(uint p0, string p1, string p2, string p3, int p4);
        #endregion

        #region
        [DllImport("qnviccub.dll", EntryPoint = "QNV_CCCtrl_Contact")]
        public static extern int CcControlContact(uint p0, string p1, string p2);
        #endregion

        #region
        [DllImport("qnviccub.dll", EntryPoint = "QNV_CCCtrl_CCInfo")]
        public static extern int CcControlInfo(uint p0, string p1, [Out, MarshalAs(UnmanagedType.LPTStr)] StringBuilder p2, int p3);
        #endregion

        #region QNV_Socket_Client
        [DllImport("qnviccub.dll", EntryPoint = "QNV_Socket_Client")]
        public static extern int SocketClient(uint p0, uint p1, uint p2, string p3, int p4);
        #endregion

        #region
        /// <summary>
        /// Default sequential layout makes field order matter for Marshal.PtrToStructure in
        /// DefWndProc. Two bytes, a short and four ints take 20 bytes, followed by the 600- and
        /// 32-byte inline arrays, 652 bytes in all. Events built by Driver fill only channelId,
        /// param1 to param3 and payload.
        /// </summary>
        public struct NativeEventData {
            public Byte eventType;
            public Byte eventCode;
            public Int16 channelId;
            public Int32 param1;
            public Int32 param2;
            public Int32 param3;
            public Int32 param4;

            /// <summary>
            /// Driver allocates exactly 600 bytes to match this size and leaves the last byte zero.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 600)]
            public byte[] payload;
            /// <summary>
            /// Driver never sets this, so polled events leave it null.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public byte[] extraData;
        }
        #endregion
    }
}
