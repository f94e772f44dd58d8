using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Tools;

namespace MailChatHelper
{
    public partial class MainFrom : Form
    {
        #region 控件
        private ComboBox cbSpeed;
        private Button btnHotKey;
        private CheckBox cbHotKeyShow;
        private ComboBox cbHotkeyType;
        private Button btnAreaIP;
        private Button btnBroadIP;
        private Timer UITimer;
        #endregion

        /// <summary>
        /// The first switch hides the window, because this starts at 0.
        /// </summary>
        private int _i_SwitchMailChat;//0 显示，1 隐藏
        private string _str_HotKey;//已注册的热键
        private BriPhoneFrom _bpf_BriPhone;

        #region User32
        [DllImport("User32.dll", EntryPoint = "RegisterHotKey")]
        public static extern bool RegisterHotKey(IntPtr hWnd, int id, int fsModifiers, int vk);

        [DllImport("User32.dll", EntryPoint = "UnregisterHotKey")]
        public static extern bool UnregisterHotKey(IntPtr hWnd, int id);

        [DllImport("User32.dll", EntryPoint = "GetWindowThreadProcessId")]
        private static extern int GetWindowThreadProcessId(IntPtr hWnd, out int lpdwProcessId);

        /// <summary>窗口所属的进程ID</summary>
        public static int GetWindowThreadProcessId(IntPtr hWnd)
        {
            // The thread id returned by the API is dropped; only the process id is kept.
            GetWindowThreadProcessId(hWnd, out int inProcessId);
            return inProcessId;
        }
        #endregion

        public MainFrom()
        {
            InitializeComponent();
            CommandAddControl();
            SetControlsData();

            // The LAN services start only after the controls exist, in this order: database, UDP,
            // download, TCP.
            MCDatabase.Instance.InitDatabase();
            MCLANUdp.Instance.InitLANUdp();
            MCLANDownloadFile.Instance.InitLANDownloadFile();
            MCLANTcp.Instance.InitLANTcp();
        }

        /// <summary>
        /// Controls are built in code. The one-second UITimer starts here, so ticks begin before
        /// the window is first shown.
        /// </summary>
        private void InitializeComponent()
        {
            cbSpeed = new ComboBox { Location = new Point(12, 12), Width = 120, DropDownStyle = ComboBoxStyle.DropDownList };
            cbSpeed.Items.AddRange(new object[] { "慢速", "中速", "快速" });
            btnHotKey = new Button { Location = new Point(140, 10), Width = 120 };
            btnHotKey.Click += new EventHandler(ChangeHotKey);
            cbHotKeyShow = new CheckBox { Location = new Point(12, 44), Width = 120, Text = "显示热键", Checked = true };
            cbHotkeyType = new ComboBox { Location = new Point(140, 44), Width = 120, DropDownStyle = ComboBoxStyle.DropDownList };
            cbHotkeyType.Items.Add("显示/隐藏");
            cbHotkeyType.SelectedIndex = 0;
            btnAreaIP = new Button { Location = new Point(12, 80), AutoSize = true };
            btnBroadIP = new Button { Location = new Point(12, 108), AutoSize = true };
            UITimer = new Timer { Interval = 1000 };
            UITimer.Tick += new EventHandler(UITimer_DoAction);

            Controls.AddRange(new Control[] { cbSpeed, btnHotKey, cbHotKeyShow, cbHotkeyType, btnAreaIP, btnBroadIP });
            ClientSize = new Size(380, 140);
            UITimer.Start();
        }

        protected override void WndProc(ref Message m)
        {
            // Only this program's hotkey id toggles the window; other WM_HOTKEY ids fall through.
            if (m.Msg == Define.WM_HOTKEY && m.WParam.ToInt32() == Define.HOTKEYACTIONID)
            {
                CommandSwitchMailChat();
            }
            else if (m.Msg == WM_COPYDATA)
            {
                CopyDataStruct cds = (CopyDataStruct)Marshal.PtrToStructure(m.LParam, typeof(CopyDataStruct));
                // A payload that is not JSON is ignored without an error.
                if (JsonHandle.TryParse(cds.lpData, out JObject jo))
                {
                    OnSwitchMailChat(jo);
                }
            }
            // Every message, handled or not, still reaches the base window procedure.
            base.WndProc(ref m);
        }

        /// <summary>
        /// 显示/隐藏窗口
        /// </summary>
        private void SwitchMailChat()
        {
            // The stored flag, not the form's Visible state, decides whether to hide or show.
            if (_i_SwitchMailChat == 0)
            {
                this.Hide();
                _i_SwitchMailChat = 1;
            }
            else
            {
                this.Show();
                // Activate after Show brings the window to the front and gives it focus.
                this.Activate();
                _i_SwitchMailChat = 0;
            }
        }

        private void SetAppTitle()
        {
            this.Text = AppConfig.Name + " " + AppConfig.Versions;
        }

        private void RefreshHotKeyControls()
        {
            btnHotKey.Text = _str_HotKey;
        }

        /// <summary>
        /// Open creates the phone window once and reuses it. Timeout only closes the device and
        /// keeps the window. Other values do nothing.
        /// </summary>
        public void LoadBriChat(BriPhoneFromListenType bpfltType)
        {
            switch (bpfltType)
            {
                case BriPhoneFromListenType.Open:
                    if (_bpf_BriPhone == null)
                    {
                        _bpf_BriPhone = new BriPhoneFrom();
                        // The handler is attached only when the window is created, so repeated
                        // Open calls do not forward each result twice.
                        _bpf_BriPhone.SendBriPhoneHandler += (sender, e) => SendMessage(e.Handle, e.Data.ToString(Formatting.None));
                    }
                    _bpf_BriPhone.OpenDevice();
                    break;
                case BriPhoneFromListenType.Timeout:
                    if (_bpf_BriPhone != null)
                    {
                        _bpf_BriPhone.CloseDevice();
                    }
                    break;
            }
        }
    }

    public static class Define
    {
        /// <summary>
        /// Matched against WParam in WndProc to recognise this program's hotkey.
        /// </summary>
        public const int HOTKEYACTIONID = 0x1001;
        /// <summary>
        /// Modifier flags combine with bitwise OR, e.g. MOD_CONTROL | MOD_ALT = 3.
        /// </summary>
        public const int MOD_ALT = 1;
        public const int MOD_CONTROL = 2;
        public const int MOD_SHIFT = 4;
        public const int WM_HOTKEY = 0x312;
    }
}
