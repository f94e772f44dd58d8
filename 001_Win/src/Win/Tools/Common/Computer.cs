/*
 * Reads hardware identifiers through WMI queries. Each method walks all matching objects and keeps
 * the value from the last one that supplies it.
 */
using System;
using System.Management;
using System.Runtime.CompilerServices;

namespace Tools
{
    public static class Computer
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetDiskSerialNumber()
        {
            // Stays null when no physical medium reports a SerialNumber. With several disks, the
            // last reported serial is returned.
            string strProperty = null;
            using (ManagementObjectSearcher moSearcher = new ManagementObjectSearcher("SELECT * FROM Win32_PhysicalMedia"))
            using (ManagementObjectCollection moCollection = moSearcher.Get())
            {
                foreach (ManagementObject device in moCollection)
                {
                    object objSerialNumber = device.GetPropertyValue("SerialNumber");
                    if (objSerialNumber != null)
                    {
                        strProperty = objSerialNumber.ToString();
                    }
                }
            }

            return strProperty;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetMacAddress()
        {
            // Stays empty when no IP-enabled adapter is found. Otherwise it holds the last
            // adapter's address with colons removed, so AA:BB:CC:DD:EE:FF becomes AABBCCDDEEFF.
            string strMacAddress = string.Empty;

            using (ManagementObjectSearcher moSearcher = new System.Management.ManagementObjectSearcher("SELECT * FROM Win32_NetworkAdapterConfiguration WHERE IPEnabled = True"))
            {
                using (ManagementObjectCollection moCollection = moSearcher.Get())
                {
                    foreach (ManagementObject mObject in moCollection)
                    {
                        strMacAddress = mObject["MacAddress"].ToString();
                        strMacAddress = strMacAddress.Replace(":", "");
                    }
                }
            }

            return strMacAddress;
        }
    }
}
