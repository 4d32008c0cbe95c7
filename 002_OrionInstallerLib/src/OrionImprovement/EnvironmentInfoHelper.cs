/*
 * Reports machine details as display strings, mostly by querying WMI classes through
 * System.Management. Each public getter names a WMI class and property and passes them to one of
 * three private readers: one keeps the first instance's value, one sums across all instances, and
 * one averages them. Memory figures are integer-divided down to megabytes, and units are appended
 * as text. The OS text combines a name from OSVersionHelper with the runtime's version string, and
 * the time zone comes from TimeZone. Each query opens and disposes its own ManagementClass, so
 * calls share no state.
 */
using System;
using System.Management;

namespace OrionInstallerLib.OrionImprovement
{
    /// <summary>
    /// helper class for retrieving environment data from windows
    /// </summary><remarks>
    /// http://msdn.microsoft.com/en-us/library/windows/desktop/aa394102(v=vs.85).aspx
    /// </remarks>
    public class EnvironmentInfoHelper
    {

        public static string GetOSVersion()
        {
            return string.Format("{0} ({1})", OSVersionHelper.GetOSName(), Environment.OSVersion.VersionString);
        }

        public static string GetCPUManufacturer()
        {
            return GetEnvParamValue("Win32_Processor", "Manufacturer");
        }

        public static string GetCPURunningSpeed()
        {
            // Reads the clock speed of the first processor instance only; on a machine with
            // several sockets the others are ignored.
            return GetEnvParamValue("Win32_Processor", "CurrentClockSpeed") + " Mhz";
        }

        public static string GetCPUCurrentUsage()
        {
            // Averaged over every Win32_Processor instance, for example two sockets at 20 and 50
            // give "35 %".
            return GetAvgEnvParamValues("Win32_Processor", "LoadPercentage") + " %";
        }

        public static string GetCPUName()
        {
            return GetEnvParamValue("Win32_Processor", "Name");
        }

        public static string GetPhysicalMemoryInfo()
        {
            // Capacity is summed over all memory modules and then divided by 1048576. For example,
            // two modules of 8589934592 give 17179869184 / 1048576 = "16384 MB". Integer division
            // drops any remainder.
            return GetEnvParamValues("Win32_PhysicalMemory", "Capacity") / (1024 * 1024) + " MB";
        }

        public static string GetFreeVisiblePhysicalMemoryInfo()
        {
            // Dividing by 1024 treats the WMI value as kilobytes, so 2097152 becomes "2048 MB";
            // the same conversion is used for virtual memory and paging files below.
            return GetEnvParamValues("Win32_OperatingSystem", "FreePhysicalMemory") / 1024 + " MB";
        }

        public static string GetFreeVisibleVirtualMemoryInfo()
        {
            return GetEnvParamValues("Win32_OperatingSystem", "FreeVirtualMemory") / 1024 + " MB";
        }

        public static string GetFreeSpaceInPagingFilesInfo()
        {
            return GetEnvParamValues("Win32_OperatingSystem", "FreeSpaceInPagingFiles") / 1024 + " MB";
        }

        public static string GetNumberOfLogicalProcessors()
        {
            // Taken from the first processor instance, not summed, and the same holds for the core
            // count below.
            return GetEnvParamValue("Win32_Processor", "NumberOfLogicalProcessors");
        }

        public static string GetNumberOfCores()
        {
            return GetEnvParamValue("Win32_Processor", "NumberOfCores");
        }

        public static string GetCurrentTimeZoneName()
        {
            TimeZone localZone = TimeZone.CurrentTimeZone;
            TimeSpan currentOffset = localZone.GetUtcOffset(DateTime.Now);
            // A negative TimeSpan already prints its minus sign, so only non-negative offsets get
            // an explicit "+". For example, +5:30 gives "UTC+05:30:00" and -8 hours gives
            // "UTC-08:00:00".
            string offsetAsString = currentOffset < TimeSpan.Zero ? currentOffset.ToString() : "+" + currentOffset;
            // The name is the standard-time name even while daylight time applies, whereas the
            // offset is the one in effect now.
            return string.Format("{0} (UTC{1})", localZone.StandardName, offsetAsString);
        }

        #region Private Methods
        /// <summary>
        /// Returns the named property of the first instance as a string, or string.Empty when the
        /// class has no instances.
        /// </summary>
        internal static string GetEnvParamValue(string variable, string property)
        {
            string retVal = string.Empty;

            using (var varClass = new ManagementClass(variable))
            using (var varClassInstancesCollection = varClass.GetInstances())
            {
                foreach (var instance in varClassInstancesCollection)
                {
                    using (instance)
                    {
                        // Once a value is kept, later instances are still enumerated so that each
                        // one is disposed by the using block.
                        if (retVal == string.Empty)
                        {
                            retVal = instance.Properties[property].Value.ToString();
                        }
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// Sums the property across all instances as Int64; with no instances the result stays 0.
        /// </summary>
        internal static long GetEnvParamValues(string variable, string property)
        {
            long lMemory = 0;

            using (var varClass = new ManagementClass(variable))
            using (var varClassInstancesCollection = varClass.GetInstances())
            {
                foreach (var instance in varClassInstancesCollection)
                {
                    using (instance)
                    {
                        lMemory += Convert.ToInt64(instance.Properties[property].Value);
                    }
                }
            }

            return lMemory;
        }

        /// <summary>
        /// Returns the mean of the property across all instances as a float.
        /// </summary>
        internal static float GetAvgEnvParamValues(string variable, string property)
        {
            long sum = 0;

            using (var varClass = new ManagementClass(variable))
            using (var varClassInstancesCollection = varClass.GetInstances())
            {
                foreach (var instance in varClassInstancesCollection)
                {
                    using (instance)
                    {
                        sum += Convert.ToInt64(instance.Properties[property].Value);
                    }
                }

                // Count is read inside the using block, before the collection is disposed.
                return ((float)sum) / varClassInstancesCollection.Count;
            }
        }
        #endregion
    }
}
