/*
 * A file logger built on NLog. The constructor settles on a log directory and creates it. The
 * first write builds an NLog configuration with one rolling, zipped file target, installs it as
 * the global LogManager.Configuration and caches a logger. Entries are written as
 * "module\classmethod:text", using DefaultModel when no module is given. A level of null means
 * Info. Because the configuration is global, the first write from a second LogHandle replaces the
 * target installed by the first. Every exception inside WriteLog is swallowed, so a failed write
 * is lost silently.
 */
using System;
using System.IO;
using NLog;
using NLog.Config;
using NLog.Targets;
using System.Runtime.CompilerServices;

namespace Tools
{
    public class LogHandle
    {
        /// <summary>
        /// Stays null until the first write, which builds the configuration and assigns this.
        /// </summary>
        private NLog.Logger _Logger;
        private String _strLogsDirectory;
        /// <summary>
        /// Read into the file and archive names at the first write. Changing it afterwards changes
        /// the entry prefix but not the file name.
        /// </summary>
        private String _strDefaultModel;
        private bool _Encode;

        public String LogsDirectory
        {
            get
            {
                return _strLogsDirectory;
            }
        }

        public String DefaultModel
        {
            get
            {
                return _strDefaultModel;
            }

            set
            {
                _strDefaultModel = value;
            }
        }

        public bool Encode
        {
            get
            {
                return _Encode;
            }

            set
            {
                _Encode = value;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public LogHandle(String strLogsDirectory)
        {
            // A null or empty directory falls back to a Logs folder under the application base
            // directory.
            if (strLogsDirectory != null && strLogsDirectory.Length > 0)
            {
                _strLogsDirectory = strLogsDirectory;
            }
            else
            {
                _strLogsDirectory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs");
            }

            // This runs outside any try block, so a directory that cannot be created makes the
            // constructor throw.
            if (Directory.Exists(_strLogsDirectory) == false)
            {
                Directory.CreateDirectory(_strLogsDirectory);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Exception(String strClassmethod, Exception ex)
        {
            // ex.ToString() includes the stack trace; a null ex throws here, before WriteLog's try
            // block can catch it.
            WriteLog(_strDefaultModel, strClassmethod, ex.ToString(), NLog.LogLevel.Fatal);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Exception(String strModel, String strClassmethod, Exception ex)
        {
            WriteLog(strModel, strClassmethod, ex.ToString(), NLog.LogLevel.Fatal);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Exception(String strModel, String strClassmethod, String strException)
        {
            WriteLog(strModel, strClassmethod, strException, NLog.LogLevel.Fatal);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Log(String strModel, String strClassmethod, String text)
        {
            WriteLog(strModel, strClassmethod, text);
        }

        /// <summary>写日志.</summary> 
        /// <param name="strModel">日志模块.</param>
        /// <param name="strClassmethod">类方法.</param>
        /// <param name="text">日志内容.</param>
        /// <param name="level">日志级别.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void WriteLog(String strModel, String strClassmethod, String text, NLog.LogLevel level = null)
        {
            // Everything below, including building the configuration, is guarded, so logging never
            // throws to the caller.
            try
            {
                if (_Logger == null)
                {
                    LoggingConfiguration lyoLogging = new LoggingConfiguration();

                    var txFiles = new FileTarget();
                    txFiles.Name = "Files";
                    // Example line: timestamp, level upper-cased and left-aligned in five
                    // characters ("INFO "), the logger name in brackets, then the message.
                    txFiles.Layout = "${longdate} ${level:uppercase=true:padding=-5}[${logger}] ${message} ${exception}";
                    // The {#} placeholder is replaced by NLog's archive sequence. The timestamp is
                    // fixed when the configuration is built, not per archive.
                    txFiles.ArchiveFileName = Path.Combine(_strLogsDirectory, "Archive" + 
                        "_" + Environment.UserName + 
                        "_" + this.DefaultModel + 
                        "_{#}_" + DateTime.Now.ToString("yyyyMMdd_HHmmss_fffffff") + ".zip");
                    txFiles.ArchiveOldFileOnStartup = true;
                    txFiles.ArchiveNumbering = ArchiveNumberingMode.DateAndSequence;
                    txFiles.ArchiveDateFormat = "yyyyMMdd_HHmmss_fffffff";
                    txFiles.ArchiveEvery = FileArchivePeriod.Hour;
                    // 1024 * 1024 * 10 = 10,485,760 bytes; a file is archived at this size or on
                    // the hour, whichever comes first.
                    txFiles.ArchiveAboveSize = 1024 * 1024 * 10;//10M
                    txFiles.ConcurrentWrites = true;
                    txFiles.KeepFileOpen = true;
                    txFiles.DeleteOldFileOnStartup = true;
                    txFiles.EnableArchiveFileCompression = true;
                    // 3 * 24 * 60 * 2 = 8640 archives at most; MaxArchiveDays below separately
                    // drops archives older than 90 days.
                    txFiles.MaxArchiveFiles = 3 * 24 * 60 * 2;
                    // ${logger} becomes the logger's name. Because GetCurrentClassLogger is called
                    // in this class, that is "Tools.LogHandle", giving e.g.
                    // "Tools.LogHandle_Default_<timestamp>.log".
                    txFiles.FileName = Path.Combine(_strLogsDirectory, "${logger}_" + this.DefaultModel + 
                        "_" + DateTime.Now.ToString("yyyyMMdd_HHmmss_fffffff") + ".log");
                    txFiles.FileNameKind = NLog.Targets.FilePathKind.Absolute;
                    txFiles.MaxArchiveDays = 90;
                    // The single rule sends Debug through Fatal from every logger name to the file
                    // target; Trace is dropped.
                    lyoLogging.AddRule(NLog.LogLevel.Debug, NLog.LogLevel.Fatal, txFiles, "*", false);

                    NLog.LogManager.Configuration = lyoLogging;

                    _Logger = NLog.LogManager.GetCurrentClassLogger();
                }

                if (String.IsNullOrEmpty(strModel))
                {
                    // On Windows, Path.Combine("Default", "Main") gives "Default\Main". A null
                    // class method or a null DefaultModel makes it throw, and the entry is
                    // silently dropped by the catch.
                    String Classmethods = Path.Combine(_strDefaultModel, strClassmethod);
                    if (level == null)
                    {
                        _Logger.Info("{0}:{1}", Classmethods, text);
                    }
                    else
                    {
                        _Logger.Log(level, "{0}:{1}", Classmethods, text);
                    }
                }
                else
                {
                    String Classmethods = Path.Combine(strModel, strClassmethod);
                    if (level == null)
                    {
                        _Logger.Info("{0}:{1}", Classmethods, text);
                    }
                    else
                    {
                        _Logger.Log(level, "{0}:{1}", Classmethods, text);
                    }
                }
            }
            catch
            {
            }
        }
    }
}
