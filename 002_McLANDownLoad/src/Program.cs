/*
 * Entry point that lets only one instance run, installs global exception logging, sets app-wide
 * configuration values, and then runs the main form on this STA thread.
 */
using System;
using System.Reflection;
using System.Timers;
using System.Windows;
using System.Windows.Forms;
using System.Diagnostics;
using System.Threading;
using System.Data.SQLite;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using MailChatHelper;
using Tools;

namespace Launcher
{
    static class Program
    {

        [STAThread]
        static void Main()
        {
            try
            {
                bool needShowInstance;
                EventWaitHandle hdlShow;
                // The named auto-reset event doubles as a single-instance check. createdNew is
                // false when a process with the same name already created it, so this process
                // signals that event and exits. The name depends on the process name, so a renamed
                // executable gets its own event.
                hdlShow = new EventWaitHandle(false, EventResetMode.AutoReset, Process.GetCurrentProcess().ProcessName + "Show", out needShowInstance);
                if (!needShowInstance)
                {
                    hdlShow.Set();
                    return;
                }
                // This must be set before any form is created. It routes UI-thread exceptions to
                // Application_ThreadException instead of the default error dialog.
                Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
                Application.ThreadException += new System.Threading.ThreadExceptionEventHandler(Application_ThreadException);
                // Logs exceptions that escape non-UI threads, such as the socket and pool
                // callbacks.
                AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);


                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                Tools.AppConfig.Type = "mc";
                Tools.AppConfig.Name = "MailChatHelper";
                // The DES key and IV are read from the ini file at startup.
                Tools.DESHandle.Key = Tools.AppIni.GetString("DESKey");
                Tools.DESHandle.Iv = Tools.AppIni.GetString("DESIv");
                Tools.AppConfig.Versions = Assembly.GetExecutingAssembly().GetName().Version;
                Tools.AppConfig.Company = "Example Networks";

                Tools.UIThreadHandle.CurrentIsUIThread();
                Application.Run(new MainFrom());
            }

            catch (Exception ex)
            {
                Tools.AppLog.Exception("Program/Main", "Program/Main", ex);
            }
        }
        static void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
        {
            Tools.AppLog.Exception("Program/Application_ThreadException", "Program/Application_ThreadException", e.Exception);
        }
        static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject is typed as object, so it is logged through ToString.
            Tools.AppLog.Exception("Program/CurrentDomain_UnhandledException", "Program/CurrentDomain_UnhandledException", e.ExceptionObject.ToString());
        }


    }
}
