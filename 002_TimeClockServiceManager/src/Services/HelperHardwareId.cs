/*
 * Builds a machine identifier string from WMI. It takes the first processor's ProcessorId plus a
 * fixed suffix, then a slash, the first CIM_Card serial number and a second fixed suffix. Each
 * query has its own try with an empty catch, so a query that fails or yields nothing just leaves
 * out its part, and the method still returns a string.
 */
using System;
using System.Management;

namespace TimeClockServiceManager.Services
{
    public static class HelperHardwareId
    {
        private static string _Placeholder1 = "T57K";
        private static string _Placeholder2 = "3C8U";
        public static string GetHardwareId()
        {
            string uniqueMachineId = "";

            try
            {
                ManagementObjectSearcher mos = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_Processor");

                foreach (ManagementObject mo in mos.Get())
                {
                    // Get Processor ID
                    uniqueMachineId = uniqueMachineId + mo["ProcessorId"].ToString().Trim() + _Placeholder1;
                    // Only the first processor instance is used, so a machine with several
                    // processors still yields one ProcessorId.
                    break;
                }
            }
            catch { }

            try
            {
                ManagementObjectSearcher mos2 = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM CIM_Card");

                foreach (ManagementObject mo2 in mos2.Get())
                {
                    // Get Card Serial Number
                    uniqueMachineId = uniqueMachineId + "/" + mo2["SerialNumber"].ToString().Trim() + _Placeholder2;
                    break;
                }
            }
            catch { }

            // If both queries fail, the result is empty. If only the processor query fails, the
            // result starts with "/".
            return uniqueMachineId;
        }
    }
}
