/*
 * Shows a modal warning box with one OK button, captioned with AppConfig.Name, and returns when it
 * is closed.
 */
using System.Windows.Forms;
using System.Runtime.CompilerServices;

namespace Tools
{
    /// <summary>  
    /// 对话框
    /// </summary>  
    public static class Dialog
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Warning(string strText)
        {
            MessageBox.Show(strText, AppConfig.Name, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }
    }
}
