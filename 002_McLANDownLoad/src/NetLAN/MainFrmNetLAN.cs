/*
 * Sends text to other top-level windows through WM_COPYDATA, registers and parses a global hotkey,
 * and allows the switch action only after phone-connection and trade checks.
 * SendMessageToAllClient collects windows of two window classes through FindAllWindowEx and sends
 * the same string to each distinct handle. Hotkey strings such as "Ctrl+Alt+F7" are split on '+',
 * the modifiers are summed, and the remaining part is parsed as a Keys value before RegisterHotKey
 * is called. SetControlsData and ChangeHotKey disable the hotkey controls, and UITimer_DoAction
 * re-enables them on each tick.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Tools;

namespace MailChatHelper
{
    public partial class MainFrom
    {
        [DllImport("User32.dll", EntryPoint = "FindWindow")]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("User32.dll", EntryPoint = "FindWindowEx", SetLastError = true)]
        public static extern IntPtr FindWindowEx(IntPtr hwndParent, IntPtr hwndChildAfter, string lpszClass, string lpszWindow);

        [DllImport("User32.dll", EntryPoint = "SendMessage")]
        private static extern int SendMessage(IntPtr hWnd, int msg, int wParam, ref CopyDataStruct lParam);
        /// <summary>
        /// The layout passed as lParam of WM_COPYDATA. lpData is marshalled as a null-terminated
        /// ANSI string.
        /// </summary>
        public struct CopyDataStruct
        {
            public IntPtr dwData;
            public int cbData;
            [MarshalAs(UnmanagedType.LPStr)]
            public string lpData;
        }
        public const int WM_COPYDATA = 0x4A;


        /// <summary>
        /// Walks the top-level windows that match the class and title by passing the previous
        /// handle as hwndChildAfter, until FindWindowEx returns zero. A null argument matches any
        /// value.
        /// </summary>
        public static List<IntPtr> FindAllWindowEx(string lpszClass, string lpszWindow)
        {
            List<IntPtr> l = new List<IntPtr>();
            IntPtr hWnd = FindWindowEx(IntPtr.Zero, IntPtr.Zero, lpszClass, lpszWindow);
            while (hWnd != IntPtr.Zero)
            {
                var processId = GetWindowThreadProcessId(hWnd);
                // Windows whose owning process ID is not positive are skipped.
                if (processId > 0)
                {
                    var process = Process.GetProcessById(processId);
                    if (process != null)
                    {
                        l.Add(hWnd);
                    }
                }
                hWnd = FindWindowEx(IntPtr.Zero, hWnd, lpszClass, lpszWindow);
            }
            return l;
        }
        /// <summary>
        /// 将消息发送到应用程序其他窗口
        /// </summary>
        /// <param name="hwnd"></param>
        /// <param name="strMsg"></param>
        public void SendMessage(IntPtr hwnd, string strMsg)
        {
            // cbData counts the ANSI bytes plus one for the terminating null. For example, "abc"
            // gives 3 bytes and a cbData of 4.
            byte[] sarr = System.Text.Encoding.Default.GetBytes(strMsg);
            int len = sarr.Length;
            CopyDataStruct cds;
            cds.dwData = (IntPtr)100;
            cds.lpData = strMsg;
            cds.cbData = len + 1;
            // SendMessage blocks until the target window has processed the message, so each send
            // waits on the receiver.
            SendMessage(hwnd, WM_COPYDATA, 0, ref cds);
        }
        public void SendMessageToAllClient(string strMessage)
        {
            var hwnds = FindAllWindowEx("ConsoleWindowClass", null);
            hwnds = hwnds.Concat(FindAllWindowEx("PuTTYConfigBox", null)).ToList();

            var exitHeds = new List<IntPtr>();
            foreach (var hwnd in hwnds)
            {
                // Skips handles already sent to, so no window receives the string twice.
                if (exitHeds.Contains(hwnd)) continue;
                exitHeds.Add(hwnd);
                SendMessage(hwnd, strMessage);
            }
        }
        #region 热键,m.Msg == Define.WM_HOTKEY

        private void CommandAddControl()
        {
            this.RegisterShowHotKey();
            this.InitSpeed();
        }



        private void InitSpeed()
        {
            cbSpeed.SelectedIndex = 2;

        }
        public void RegisterShowHotKey()
        {
            // An error while removing a previous registration is ignored, so registering
            // Ctrl+Alt+F7 always goes ahead. Afterwards _i_SwitchMailChat is reset to 0.
            try
            {
                UnregisterHotKey(Handle, Define.HOTKEYACTIONID);
            }
            catch (Exception ex) { }
            RefreshHotKey(Define.HOTKEYACTIONID, "Ctrl+Alt+F7");
            _i_SwitchMailChat = 0;
        }

        private void CommandSwitchMailChat()
        {
            try
            {
                // Each check shows the same warning and returns. SwitchMailChat runs only when a
                // phone is connected and no trade window is open.
                if (PhoneApkHandle.PhoneHasConnection() == 0)
                {
                    Tools.Dialog.Warning(MCMessageWindow.Warning);
                    return;
                }
                if (TradeWindow.IsTradeOpen)
                {
                    Tools.Dialog.Warning(MCMessageWindow.Warning);
                    return;
                }
                SwitchMailChat();

            }
            catch (Exception EEx)
            {
                AppLog.Exception("MainFrm/SwitchMailChat", "", EEx);
            }
        }
        public void SendSwitchMailChat()
        {
            this.CommandSwitchMailChat();
        }
        private void OnSwitchMailChat(JObject joData)
        {
            if (joData == null) return;
            // Only the exact text "true" under the "switch" key triggers a switch.
            if (joData["switch"].ToString() == "true")
                this.SendSwitchMailChat();
        }
        public void SendOpenMailChat()
        {
            this.LoadBriChat(BriPhoneFromListenType.Open);
        }
        public void SendCloseMailChat()
        {
            this.LoadBriChat(BriPhoneFromListenType.Timeout);
        }

        /// <summary>
        /// Runs on the UI timer. It refreshes the hotkey controls and re-enables the button and
        /// combo boxes that ChangeHotKey and SetControlsData disabled.
        /// </summary>
        private void UITimer_DoAction(object sender, EventArgs e)
        {
            RefreshHotKeyControls();
            if (!btnHotKey.Enabled)
                btnHotKey.Enabled = true;
            if (cbHotKeyShow.Enabled == false)
                cbHotKeyShow.Enabled = true;
            if (cbHotkeyType.Enabled == false)
                cbHotkeyType.Enabled = true;
        }

        /// <summary>
        /// 重新注册快捷键
        /// </summary>
        /// <param name="inHotKeyId"></param>
        /// <param name="strKey"></param>
        public void RefreshHotKey(int inHotKeyId, string strKey)
        {
            try
            {
                // The existing id is unregistered first so that registering the same id again does
                // not clash. An id of 0 skips this step.
                if (inHotKeyId != 0)//如果原来已经注册过，先卸载掉
                {
                    UnregisterHotKey(Handle, inHotKeyId);
                }
                if (string.IsNullOrWhiteSpace(strKey))
                {
                    return;
                }
                // Example: "Ctrl+Alt+F7" gives Define.MOD_CONTROL + Define.MOD_ALT as the
                // modifiers and Keys.F7 as the key. If several non-modifier parts appear, the last
                // one wins.
                String[] strKeyInfo = strKey.Split(new char[] { '+' }, StringSplitOptions.RemoveEmptyEntries);
                int inModifiers = 0;

                Keys key = Keys.None;
                for (int i = 0; i < strKeyInfo.Length; i++)
                {
                    switch (strKeyInfo[i])
                    {
                        case "Ctrl":
                            inModifiers = inModifiers + Define.MOD_CONTROL;
                            break;
                        case "Shift":
                            inModifiers = inModifiers + Define.MOD_SHIFT;
                            break;
                        case "Alt":
                            inModifiers = inModifiers + Define.MOD_ALT;
                            break;
                        default:
                            // Parsing ignores case. An unknown name throws, and the empty catch
                            // below leaves the hotkey unregistered and _str_HotKey unchanged.
                            key = (Keys)Enum.Parse(typeof(Keys), strKeyInfo[i], true);
                            break;
                    }
                }
                // _str_HotKey is updated only when the system accepts the registration.
                if (RegisterHotKey(Handle, inHotKeyId, inModifiers, (int)key))
                    _str_HotKey = strKey;
            }
            catch { }
        }
        public void UnregisterHotKey(int inHotKeyId)
        {
            // Skips the call when the id is 0 or the hotkey button shows no text.
            if (inHotKeyId != 0 && !string.IsNullOrWhiteSpace(btnHotKey.Text))//如果原来已经注册过，先卸载掉
            {
                UnregisterHotKey(Handle, inHotKeyId);
            }
        }
        /// <summary>
        /// Parses the string the same way as RefreshHotKey and returns true once every part has
        /// parsed. A part that is neither a modifier nor a Keys name makes Enum.Parse throw to the
        /// caller.
        /// </summary>
        public bool CanHotKey(string strKey)
        {

            Keys key = Keys.None;
            String[] strKeyInfo = strKey.Split(new char[] { '+' }, StringSplitOptions.RemoveEmptyEntries);
            int inModifiers = 0;
            for (int i = 0; i < strKeyInfo.Length; i++)
            {
                switch (strKeyInfo[i])
                {
                    case "Ctrl":
                        inModifiers = inModifiers + Define.MOD_CONTROL;
                        break;
                    case "Shift":
                        inModifiers = inModifiers + Define.MOD_SHIFT;
                        break;
                    case "Alt":
                        inModifiers = inModifiers + Define.MOD_ALT;
                        break;
                    default:
                        key = (Keys)Enum.Parse(typeof(Keys), strKeyInfo[i], true);
                        break;
                }
            }
            return true;
        }
        #endregion


        private void SetControlsData()
        {
            // Moves the button 5 pixels right on every call, so calling this twice moves it 10
            // pixels.
            btnAreaIP.Location = new System.Drawing.Point(btnAreaIP.Location.X + 5, btnAreaIP.Location.Y);
            btnAreaIP.Text = "区域IP：" + string.Join(" ", AppConfig.GetAreaIp());
            btnBroadIP.Text = "广播IP端口：" + AppConfig.GetBroadcastIPEndPoint().ToString();
            // These stay disabled until UITimer_DoAction enables them.
            cbHotKeyShow.Enabled = false;
            cbHotkeyType.Enabled = false;
            SetAppTitle();
        }

        /// <summary>
        /// 更改热键
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ChangeHotKey(object sender, EventArgs e)
        {
            btnHotKey.Enabled = false;
        }

    }
}
