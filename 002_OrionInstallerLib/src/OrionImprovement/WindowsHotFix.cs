/*
 * Lists installed Windows hotfixes by enumerating WMI Win32_QuickFixEngineering instances and
 * keeping each non-blank HotFixID.
 */
using System;
using System.Linq;
using System.Management;

namespace OrionInstallerLib.OrionImprovement
{
    /// <summary>
    /// https://msdn.microsoft.com/en-us/library/aa394391(VS.85).aspx
    /// </summary>
    public class WindowsHotFix
    {
        public string HotFixID { get; set; }

        public static WindowsHotFix[] CollectWindowsHotFixes()
        {
            using (var managementClass = new ManagementClass(@"Win32_QuickFixEngineering"))
            using (var instances = managementClass.GetInstances())
            {
                // Null ids become empty strings through Convert.ToString and are dropped along
                // with blank ones. Duplicates are kept, in WMI enumeration order.
                return instances
                    .Cast<ManagementBaseObject>()
                    .Select(instance => Convert.ToString(instance.Properties["HotFixID"].Value))
                    .Where(hotfixID => !string.IsNullOrWhiteSpace(hotfixID))
                    .Select(hotfixID => new WindowsHotFix { HotFixID = hotfixID })
                    .ToArray();
            }
        }
    }
}
