/*
 * Writes registry values: a machine-wide FIPS algorithm policy flag, and a per-user Run entry that
 * starts this executable at logon under the name AppConfig.Name. Removing the entry deletes only
 * that named value.
 */
using System.Runtime.ConstrainedExecution;
using System.Security.Permissions;
using System.Web;
using Microsoft.Win32;
using System.Runtime.CompilerServices;

namespace Tools
{
	public class RegistryHandle
    {
        /// <summary>当前用户的自动启动项.</summary>
        public const string RunKey = @"Software\Microsoft\Windows\CurrentVersion\Run";

        /// <summary>启用联邦信息处理标准.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void FipsAlgorithmPolicyEnabled()
        {
            // This writes under HKEY_LOCAL_MACHINE, which needs administrator rights; without them
            // Registry.SetValue throws.
            Registry.SetValue(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\Lsa\FipsAlgorithmPolicy", "Enabled", 1, RegistryValueKind.DWord);
        }

        /// <summary>添加自动启动服务器（Auto running server）.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void AddAutoRun()
        {
            // CreateSubKey opens the Run key writable, creating it if absent. An existing value of
            // the same name is overwritten with the current path.
            using (RegistryKey rkRun = Registry.CurrentUser.CreateSubKey(RunKey))
            {
                rkRun.SetValue(AppConfig.Name, System.Windows.Forms.Application.ExecutablePath);
            }
        }

        /// <summary>删除自动启动服务器（Auto running server）.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void RemoveAutoRun()
        {
            using (RegistryKey rkRun = Registry.CurrentUser.CreateSubKey(RunKey))
            {
                // The false argument makes deleting a missing value a no-op instead of an
                // exception.
                rkRun.DeleteValue(AppConfig.Name, false);
            }
        }
    }
}
