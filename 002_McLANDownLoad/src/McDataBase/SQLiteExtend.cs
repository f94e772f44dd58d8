/*
 * Adds an extension method that runs a SQL text on a caller-owned SQLiteConnection and copies all
 * result rows into a DataTable.
 */
using System.Data;
using System.Data.SQLite;

namespace MailChatHelper
{
    public static class SQLiteExtend
    {
        /// <summary>
        /// 执行SQL，返回结果表
        /// </summary>
        public static DataTable ExecuteDataTable(this SQLiteConnection dbcon, string strSql)
        {
            // The connection must already be open, and it is left open afterwards.
            using (SQLiteCommand cmd = new SQLiteCommand(strSql, dbcon))
            using (SQLiteDataReader reader = cmd.ExecuteReader())
            {
                DataTable dt = new DataTable();
                dt.Load(reader);
                return dt;
            }
        }
    }
}
