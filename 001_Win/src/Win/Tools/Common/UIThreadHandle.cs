/*
 * Remembers the thread that called CurrentIsUIThread as the UI thread; a later call replaces it.
 */
using System.Threading;
using System.Runtime.CompilerServices;

namespace Tools
{
    /// <summary>  
    /// UI线程
    /// </summary>  
    public static class UIThreadHandle
    {
        /// <summary>
        /// Null until CurrentIsUIThread runs.
        /// </summary>
        private static Thread _UIThread;

        /// <summary>记住当前线程为UI线程.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void CurrentIsUIThread()
        {
            _UIThread = Thread.CurrentThread;
        }
    }
}
