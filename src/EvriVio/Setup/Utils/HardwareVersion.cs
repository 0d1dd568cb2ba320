/*
 * Reads machine details for reports: a WMI query for the disk device id, and the OS version string
 * from the runtime.
 */
using System;
using System.Management;

namespace EvriVio.Setup.Utils
{
    public static class HardwareVersion
    {
        /// <summary>
        /// 第一块硬盘的 PNPDeviceID；查询失败时返回空字符串
        /// </summary>
        public static string GetDiskDrivePNPDeviceID()
        {
            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT PNPDeviceID FROM Win32_DiskDrive"))
                {
                    foreach (ManagementBaseObject disk in searcher.Get())
                    {
                        // Returns on the first disk enumerated, so with several drives only one id
                        // is used, in the order WMI gives them; no disks falls through to the
                        // empty string.
                        return disk["PNPDeviceID"]?.ToString() ?? "";
                    }
                }
            }
            catch (Exception)
            { }
            return "";
        }

        public static string GetSystemVersion()
        {
            return Environment.OSVersion.VersionString;
        }
    }
}
