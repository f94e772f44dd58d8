/*
 * Keeps one lazily opened SQLite connection behind a process-wide instance and looks up stored
 * save paths by file MD5. The connection string is built once from AppConfig.DBPath and, when
 * non-empty, AppConfig.DBKey. Every connection access goes through _objLock. InitDatabase opens
 * the connection and creates Table17 if needed, and SelectFileData17 calls it first. Dispose
 * closes the connection but keeps the instance, so a later query reopens it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SQLite;
using System.IO;
using Tools;

namespace MailChatHelper
{
    public class MCDatabase : IDisposable
    {

        private readonly string _str_ConnectString = string.Empty;

        /// <summary>
        /// Null until InitDatabase opens it and again after Dispose; read or replaced only while
        /// holding _objLock.
        /// </summary>
        private SQLiteConnection _dbconTrueDB = null;

        #region Instance
        private static MCDatabase _instance = null;
        /// <summary>
        /// Guards both the one-time creation in Instance and every connection access; C# lock is
        /// reentrant, so SelectFileData17 can hold it while calling InitDatabase, which takes it
        /// again.
        /// </summary>
        private static readonly object _objLock = new object();
        public static MCDatabase Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_objLock)
                    {
                        // The second check inside the lock means two threads that both saw null
                        // still create only one instance.
                        if (_instance == null)
                            _instance = new MCDatabase();
                    }
                }
                return _instance;
            }
        }



        #endregion
        #region Construct
        private MCDatabase()
        {


            // Example: path P with an empty DBKey gives "Data Source=P;"; with a key, a
            // "Password=...;" part is appended.
            _str_ConnectString = "Data Source=" + AppConfig.DBPath + ";" + (string.IsNullOrEmpty(AppConfig.DBKey) ? "" : "Password=" + AppConfig.DBKey + ";");
        }

        /// <summary>
        /// Closes the shared connection but leaves the instance alive; callers that wrap Instance
        /// in using depend on InitDatabase reopening it on the next query.
        /// </summary>
        public void Dispose()
        {
            lock (_objLock)
            {
                if (_dbconTrueDB != null)
                {
                    _dbconTrueDB.Close();
                    _dbconTrueDB.Dispose();
                    // Resetting to null is how InitDatabase tells a closed connection from an open
                    // one.
                    _dbconTrueDB = null;
                }
            }
        }


        /// <summary>
        /// 用户登录，第一次登陆时，初始化数据库
        /// </summary>
        /// <returns></returns>
        public bool InitDatabase()
        {
            lock (_objLock)
            {
                // Opening only when null lets every query call this first without reconnecting;
                // because the create uses "if not exists", reopening an existing file keeps its
                // rows.
                if (_dbconTrueDB == null)
                {
                    _dbconTrueDB = new SQLiteConnection(_str_ConnectString);
                    _dbconTrueDB.Open();
                    _dbconTrueDB.ExecuteDataTable("create table if not exists Table17 (cFileMd5 text, cSavePath text)");
                }
            }
            // Returns true on every path that does not throw; open or create failures surface as
            // exceptions.
            return true;
        }
        #endregion

        #region File Handle
        /// <summary>
        /// 根据文件的MD5，查询文件的传输状态
        /// </summary>
        /// <param name="strMD5"></param>
        /// <returns></returns>
        public DataTable SelectFileData17(string strMD5)
        {
            lock (_objLock)
            {
                // Needed after Dispose has closed the connection, since the singleton is reused.
                InitDatabase();
                // A null MD5 becomes an empty string, and each single quote is doubled so the
                // value stays one SQL string literal; e.g. ab'c queries cFileMd5='ab''c'.
                return _dbconTrueDB.ExecuteDataTable(@"select * from Table17 where cFileMd5='" + (strMD5 ?? string.Empty).Replace("'", "''") + "'");
            }
        }
        #endregion

        #region SQLite Base

        private string GetWithAttributes(string strTableName, Dictionary<string, object> dicKeyValue)
        {
            string strAttributes = string.Empty;

            foreach (String strKey in dicKeyValue.Keys)
            {
                object objValue = dicKeyValue[strKey];
                if (objValue is Int32 || objValue is Int64)
                {
                    strAttributes += strKey + " = " + objValue.ToString() + ",";
                }
                else
                {
                    strAttributes += strKey + " = '" + objValue.ToString().Replace("'", "''") + "',";
                }
            }
            strAttributes = strAttributes.Substring(0, strAttributes.Length - 1);
            return String.Format("Update {0} set {1}", strTableName, strAttributes);
        }

        private string GetInsertAttributes(string strTableName, Dictionary<string, object> dicKeyValue, string strWhere)
        {
            string strAttributes = string.Empty;

            foreach (String strKey in dicKeyValue.Keys)
            {
                object objValue = dicKeyValue[strKey];
                if (objValue is Int32 || objValue is Int64)
                {
                    strAttributes += strKey + ",";
                }
                else
                {
                    strAttributes += strKey + "',";
                }
            }
            strAttributes = strAttributes.Substring(0, strAttributes.Length - 1);
            return String.Format("Select count(*) as numCount from {0}  where {2}", strTableName, strAttributes, strWhere);
        }
        #endregion
    }
}
