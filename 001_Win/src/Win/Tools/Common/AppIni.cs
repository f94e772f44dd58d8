using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Tools
{
    /// <summary>  
    /// 设置类：用户数据目录下的 key=value 文件
    /// </summary>  
    public static class AppIni
    {
        private static readonly object _objLock = new object();

        private static string IniFile
        {
            get { return Path.Combine(FileHandle.AppDataDirectory, "AppConfig.ini"); }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Dictionary<string, string> Read()
        {
            Dictionary<string, string> dicValues = new Dictionary<string, string>();
            if (File.Exists(IniFile))
            {
                foreach (string strLine in File.ReadAllLines(IniFile))
                {
                    int inIndex = strLine.IndexOf('=');
                    if (inIndex > 0)
                    {
                        dicValues[strLine.Substring(0, inIndex).Trim()] = strLine.Substring(inIndex + 1).Trim();
                    }
                }
            }
            return dicValues;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetString(string strKey)
        {
            lock (_objLock)
            {
                Read().TryGetValue(strKey, out string strValue);
                return strValue;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SetString(string strKey, string strValue)
        {
            lock (_objLock)
            {
                Dictionary<string, string> dicValues = Read();
                dicValues[strKey] = strValue;
                File.WriteAllLines(IniFile, dicValues.Select(kv => kv.Key + "=" + kv.Value));
            }
        }
    }
}
