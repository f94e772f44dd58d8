using System.Runtime.ConstrainedExecution;
using System.Security.Permissions;
using System.Web;
using Microsoft.Win32;
using System.Runtime.CompilerServices;

namespace Tools
{
	public class RegistryHandle
    {
        /// <summary>启用联邦信息处理标准.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void FipsAlgorithmPolicyEnabled()
        {
        }

        /// <summary>添加自动启动服务器（Auto running server）.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void AddAutoRun()
        {
        }

        /// <summary>删除自动启动服务器（Auto running server）.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void RemoveAutoRun()
        {
        }
    }
}
