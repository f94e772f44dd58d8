/*
 * Gives the program's name, type, version and company, which the starting code assigns. It also
 * gives the settings, each read through AppIni on every access, with a fixed default when the key
 * is missing or empty. It lists the machine's IPv4 addresses on connected non-loopback interfaces
 * and derives the broadcast endpoint of the first one, paired with the configured UDP port.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;

namespace Tools
{
    /// <summary>  
    /// 程序配置类：程序信息由启动程序设置，其余从 AppIni 读取（未设置时为默认值）
    /// </summary>  
    public static class AppConfig
    {
        #region 程序信息
        public static string Type { get; set; }
        public static string Name { get; set; }
        public static Version Versions { get; set; }
        public static string Company { get; set; }
        #endregion

        #region 设置
        /// <summary>
        /// The default path calls FileHandle.AppDataDirectory, which needs Name set and creates the
        /// data folder.
        /// </summary>
        public static string DBPath { get { return GetString("DBPath", Path.Combine(FileHandle.AppDataDirectory, Name + ".db")); } }
        public static string DBKey { get { return GetString("DBKey", ""); } }
        /// <summary>
        /// int.Parse throws if the stored text is not an integer; a missing key gives 11000.
        /// </summary>
        public static int UdpPort { get { return int.Parse(GetString("UdpPort", "11000")); } }
        public static int WebOpenPort { get { return int.Parse(GetString("WebOpenPort", "0")); } }
        public static string LogPath { get { return GetString("LogPath", FileHandle.LogsDirectory); } }
        /// <summary>
        /// bool.Parse accepts only true or false, in any letter case, and throws on other text.
        /// </summary>
        public static bool IsUdpLog { get { return bool.Parse(GetString("IsUdpLog", "false")); } }
        public static string OssEndpoint { get { return GetString("OssEndpoint", Path.Combine(FileHandle.AppDataDirectory, "OSS")); } }
        public static string OssBucket { get { return GetString("OssBucket", "record"); } }
        public static string OssAccessKeyId { get { return GetString("OssAccessKeyId", ""); } }
        public static string OssAccessKeySecret { get { return GetString("OssAccessKeySecret", ""); } }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string GetString(string strKey, string strDefault)
        {
            string strValue = AppIni.GetString(strKey);
            // An empty value counts as unset, so a setting cannot be overridden with an empty
            // string.
            return string.IsNullOrEmpty(strValue) ? strDefault : strValue;
        }
        #endregion

        #region 网络
        /// <summary>已连接的非回环网卡的IPv4地址.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static UnicastIPAddressInformation[] GetAreaAddresses()
        {
            return NetworkInterface.GetAllNetworkInterfaces()
                .Where(ni => ni.OperationalStatus == OperationalStatus.Up && ni.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .SelectMany(ni => ni.GetIPProperties().UnicastAddresses)
                .Where(ua => ua.Address.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(ua.Address))
                .ToArray();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string[] GetAreaIp()
        {
            return GetAreaAddresses().Select(ua => ua.Address.ToString()).ToArray();
        }

        /// <summary>第一个区域IP的广播地址和UDP端口，没有时为0.0.0.0.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IPEndPoint GetBroadcastIPEndPoint()
        {
            // The first address is the first match in the order NetworkInterface returns
            // interfaces.
            UnicastIPAddressInformation uaAddress = GetAreaAddresses().FirstOrDefault();
            if (uaAddress == null || uaAddress.IPv4Mask == null)
            {
                return new IPEndPoint(IPAddress.Any, UdpPort);
            }
            byte[] arAddress = uaAddress.Address.GetAddressBytes();
            byte[] arMask = uaAddress.IPv4Mask.GetAddressBytes();
            for (int i = 0; i < arAddress.Length; i++)
            {
                arAddress[i] = (byte)(arAddress[i] | ~arMask[i]);
            }
            return new IPEndPoint(new IPAddress(arAddress), UdpPort);
        }
        #endregion
    }
}
