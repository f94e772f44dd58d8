/*
 * Serves a stored file over an already accepted TCP socket and defines DialResult, the record of
 * one outgoing call. MCLANTcpDownloadFileConnect maps the request's md5 to a local path, sends the
 * file's bytes and then closes the socket. BriPhoneFrom fills a DialResult during a call, and its
 * ToString renders the result as compact JSON.
 */
using System;
using System.IO;
using System.Net.Sockets;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Tools;

namespace MailChatHelper {
    public class MCLANTcpDownloadFileConnect {
        private Socket mSocket;
        private string mstrFilePath;
        /// <summary>
        /// The socket is owned from here on, and Handle closes it.
        /// </summary>
        public MCLANTcpDownloadFileConnect(Socket socSocket, JObject joData) {
            mSocket = socSocket;
            mstrFilePath = MCLANDownloadFile.GetFilePathFromMd5(joData.GetString("md5"));
        }
        #region Handle
        /// <summary>
        /// A missing file sends nothing, so the peer only sees the stream end. Shutdown lets
        /// pending data go out and signals that no more follows. Close runs in finally, even when
        /// sending throws.
        /// </summary>
        public void Handle() {
            try {
                if (File.Exists(mstrFilePath))
                    mSocket.SendFile(mstrFilePath);
                mSocket.Shutdown(SocketShutdown.Both);
            }
            catch (Exception ex) {
                AppLog.Error(ex.StackTrace, ex.Message);
            }
            finally {
                mSocket.Close();
            }
        }
        #endregion
    }

    /// <summary>
    /// Holds one call's request data, timing and recording outcome; HandleFrom and RecordFileHandle
    /// are used in-process and are not written to the JSON.
    /// </summary>
    public class DialResult {
        private IntPtr mHandleFrom;
        private string mstrChat;
        private string mstrPhone;
        private string mstrDailPhone;
        private string mstrDialId;
        private CallType mctCallType;
        private string mstrCaller;
        private string mstrCalled;
        private Int64 mlngStartTime;
        private Int64 mlngEndTime;
        /// <summary>
        /// RecordFile holds the local WAV path until a successful upload replaces it with the
        /// storage key.
        /// </summary>
        public bool mRecordSucceed;
        public int mRecordFileHandle;
        public string mRecordFile;
        public IntPtr HandleFrom {
            get { return mHandleFrom; }
            set { mHandleFrom = value; }
        }

        public string Chat {
            get { return mstrChat; }
            set { mstrChat = value; }
        }

        public string Phone {
            get { return mstrPhone; }
            set { mstrPhone = value; }
        }

        public string DailPhone {
            get { return mstrDailPhone; }
            set { mstrDailPhone = value; }
        }

        public string DialId {
            get { return mstrDialId; }
            set { mstrDialId = value; }
        }

        public CallType CallType {
            get { return mctCallType; }
            set { mctCallType = value; }
        }

        public string Caller {
            get { return mstrCaller; }
            set { mstrCaller = value; }
        }

        public string Called {
            get { return mstrCalled; }
            set { mstrCalled = value; }
        }

        public Int64 StartTime {
            get { return mlngStartTime; }
            set { mlngStartTime = value; }
        }

        public Int64 EndTime {
            get { return mlngEndTime; }
            set { mlngEndTime = value; }
        }        

        public bool RecordSucceed {
            get { return mRecordSucceed; }
            set { mRecordSucceed = value; }
        }

        public int RecordFileHandle {
            get { return mRecordFileHandle; }
            set { mRecordFileHandle = value; }
        }

        public string RecordFile {
            get { return mRecordFile; }
            set { mRecordFile = value; }
        }

        /// <summary>
        /// Writes eleven keys on one line, with callType as its integer value; startTime and
        /// endTime are the Unix millisecond stamps set by BriPhoneFrom.
        /// </summary>
        public override string ToString() {
            return new JObject {
                { "chat", Chat }, { "dialId", DialId }, { "phone", Phone }, { "dailPhone", DailPhone },
                { "callType", (int)CallType }, { "caller", Caller }, { "called", Called },
                { "startTime", StartTime }, { "endTime", EndTime },
                { "recordSucceed", RecordSucceed }, { "recordFile", RecordFile }
            }.ToString(Formatting.None);
        }
    }
}
