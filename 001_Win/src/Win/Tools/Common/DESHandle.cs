/*
 * Holds a DES key and IV as strings assigned by other code.
 */
namespace Tools
{
    /// <summary>  
    /// DES 密钥（由启动程序设置）
    /// </summary>  
    public static class DESHandle
    {
        public static string Key { get; set; }
        public static string Iv { get; set; }
    }
}
