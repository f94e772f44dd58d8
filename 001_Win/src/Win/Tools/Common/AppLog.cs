/*
 * A process-wide logging entry point backed by one LogHandle that writes into
 * FileHandle.LogsDirectory. The static constructor sets "Default" as the default module and turns
 * Encode off in develop mode. It also hooks NLog shutdown to process exit and domain unload. The
 * public methods pass straight through. The Exception and Error paths log at Fatal, while Log and
 * Write log at Info. Error and Write pass a null module, which LogHandle replaces with the default
 * module.
 */
using System;
using System.Runtime.CompilerServices;

namespace Tools
{
    /// <summary>  
	/// 日志类
	/// </summary>  
	public class AppLog
    {
        private static LogHandle _LogHandle;

        /// <summary>  
        /// 静态构造方法
	    /// </summary>  
	    [MethodImpl(MethodImplOptions.NoInlining)]
        static AppLog()
        {
            _LogHandle = new LogHandle(FileHandle.LogsDirectory);
            _LogHandle.DefaultModel = "Default";
            // Encode is true unless FileHandle reports develop mode; it is only stored on the
            // handle.
            _LogHandle.Encode = !FileHandle.DevelopMode;

            LoggingConfigurationAppDomainStop(FileHandle.LogsDirectory);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void LoggingConfigurationAppDomainStop(String strLogsDirectory)
        {
            // Shutdown flushes and closes NLog targets, which matters because the file target
            // keeps its file open; both events are hooked so either way of ending the domain
            // closes it.
            AppDomain.CurrentDomain.ProcessExit += (sender, e) => NLog.LogManager.Shutdown();
            AppDomain.CurrentDomain.DomainUnload += (sender, e) => NLog.LogManager.Shutdown();
        }

        /// <summary>错误日志.</summary> 
        /// <param name="strModel">日志模块.</param>
        /// <param name="strClassmethod">类方法.</param>
        /// <param name="ex">异常类.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Exception(string strModel, string strClassmethod, Exception ex)
        {
            // The module name is forwarded as given; a null or empty one falls back to "Default"
            // inside LogHandle.
            _LogHandle.Exception(strModel, strClassmethod, ex);
        }

        /// <summary>错误日志.</summary> 
        /// <param name="strModel">日志模块.</param>
        /// <param name="strClassmethod">类方法.</param>
        /// <param name="strException">异常.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Exception(string strModel, string strClassmethod, string strException)
        {
            _LogHandle.Exception(strModel, strClassmethod, strException);
        }

        /// <summary>日志.</summary> 
        /// <param name="strModel">日志模块.</param>
        /// <param name="strClassmethod">类方法.</param>
        /// <param name="text">文本.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Log(string strModel, string strClassmethod, string text)
        {
            _LogHandle.Log(strModel, strClassmethod, text);
        }

        /// <summary>错误日志（默认模块）.</summary> 
        /// <param name="strClassmethod">类方法.</param>
        /// <param name="text">文本.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Error(string strClassmethod, string text)
        {
            // Goes through the string Exception overload, so a default-module error is logged at
            // Fatal, not Info.
            _LogHandle.Exception(null, strClassmethod, text);
        }

        /// <summary>日志（默认模块）.</summary> 
        /// <param name="strClassmethod">类方法.</param>
        /// <param name="text">文本.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Write(string strClassmethod, string text)
        {
            // Passes no level, so LogHandle writes it at Info under the "Default" module, e.g.
            // "Default\Main:started".
            _LogHandle.Log(null, strClassmethod, text);
        }
    }
}
