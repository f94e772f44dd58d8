/*
 * Keeps settings as key=value lines in AppConfig.ini in the user data folder. The file is loaded
 * into a dictionary on first access, and later reads are served from memory. Each write updates
 * the dictionary and rewrites the whole file, and all of this runs under one lock.
 */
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
        private static Dictionary<string, string> _dicValues;

        private static string IniFile
        {
            get { return Path.Combine(FileHandle.AppDataDirectory, "AppConfig.ini"); }
        }

        /// <summary>设置（第一次使用时从文件读取，之后保存在内存中）.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Dictionary<string, string> Read()
        {
            // Read takes no lock itself; it is only called inside _objLock, so loading happens
            // once.
            if (_dicValues != null)
            {
                return _dicValues;
            }
            _dicValues = new Dictionary<string, string>();
            if (File.Exists(IniFile))
            {
                foreach (string strLine in File.ReadAllLines(IniFile))
                {
                    int inIndex = strLine.IndexOf('=');
                    // Lines without '=' or starting with it are skipped; the value keeps any later
                    // '=', and a repeated key keeps its last value.
                    if (inIndex > 0)
                    {
                        _dicValues[strLine.Substring(0, inIndex).Trim()] = strLine.Substring(inIndex + 1).Trim();
                    }
                }
            }
            return _dicValues;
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
                // The rewrite keeps only parsed pairs, so skipped lines from the old file are
                // lost.
                File.WriteAllLines(IniFile, dicValues.Select(kv => kv.Key + "=" + kv.Value));
            }
        }
    }
}
