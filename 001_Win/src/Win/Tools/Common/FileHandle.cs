/*
 * Resolves the program's folders: the Lang folder beside the executable, and a per-user data
 * folder named after AppConfig.Name that holds the Logs folder. It also reports whether a debugger
 * is attached.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace Tools
{
    /// <summary>  
    /// 程序目录类
    /// </summary>  
    public static class FileHandle
    {
        /// <summary>语言目录（程序目录下的Lang）.</summary>
        public static string LangDirectory
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Lang"); }
        }

        /// <summary>用户数据目录（设置、数据库、日志），在用户的应用数据目录下的AppConfig.Name中.</summary>
        public static string AppDataDirectory
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // Path.Combine throws if AppConfig.Name is still null, so Name must be set first.
                string strDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), AppConfig.Name);
                // Runs on every read: creates the folder when missing and does nothing when it
                // exists.
                Directory.CreateDirectory(strDirectory);
                return strDirectory;
            }
        }

        /// <summary>日志目录.</summary>
        public static string LogsDirectory
        {
            // Only builds the path; the Logs folder itself is not created here.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return Path.Combine(AppDataDirectory, "Logs"); }
        }

        /// <summary>开发模式（调试器附加时）.</summary>
        public static bool DevelopMode
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return Debugger.IsAttached; }
        }
    }
}
