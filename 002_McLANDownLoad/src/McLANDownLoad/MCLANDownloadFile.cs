/*
 * Entry point for LAN file sharing. InitLANDownloadFile creates the server object that answers UDP
 * requests. GetCanDownloads runs a client lookup of peers for an MD5, and GetFilePathFromMd5 maps
 * an MD5 to the save path recorded in the local database. Incoming requests get answers only once
 * InitLANDownloadFile has created the server, because its constructor does the event subscription.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Tools;

namespace MailChatHelper
{
    public class MCLANDownloadFile
    {



        /// <summary>
        /// Set by InitLANDownloadFile; each call replaces it with a newly subscribed server.
        /// </summary>
        MCLANDownloadFileServer _downloadFileServer = null;

        private static MCLANDownloadFile _instatce = null;
        private static object _objInstanceLock = new object();
        public static MCLANDownloadFile Instance
        {
            get
            {
                if (_instatce == null)
                {
                    lock (_objInstanceLock)
                    {
                        if (_instatce == null)
                            _instatce = new MCLANDownloadFile();
                    }
                }
                return _instatce;
            }
        }
        public MCLANDownloadFile()
        {


        }

        public void InitLANDownloadFile()
        {
            _downloadFileServer = new MCLANDownloadFileServer();
        }

        public List<IPEndPoint> GetCanDownloads(string strFileMd5)
        {
            MCLANDownloadFileClient _fileClient = new MCLANDownloadFileClient(strFileMd5);
            // Downloads is read only after GetDownloads returns, so the list reflects what that
            // call gathered.
            _fileClient.GetDownloads();
            return _fileClient.Downloads;
        }


        public static string GetFilePathFromMd5(string strMd5)
        {
            string strFilePath = string.Empty;
            if (!String.IsNullOrEmpty(strMd5))
            {
                // Disposing here closes the shared connection after the lookup; the singleton
                // stays usable because SelectFileData17 reopens it.
                using (MCDatabase db = MCDatabase.Instance)
                {
                    try
                    {
                        DataTable dt = db.SelectFileData17(strMd5);
                        // A null table or no rows leaves the result empty; with several rows, only
                        // the first row's cSavePath is used.
                        if (dt != null && dt.Rows.Count > 0)
                        {
                            strFilePath = dt.Rows[0]["cSavePath"].ToString();
                        }
                    }
                    catch (Exception ex)
                    {
                        // Errors are logged and swallowed, so callers get an empty string both for
                        // an unknown MD5 and for a failed query.
                        AppLog.Exception("MCLANDownloadFile/GetFilePathFromMd5", ex.StackTrace, ex);
                    }
                }
            }
            return strFilePath;
        }

    }



}
