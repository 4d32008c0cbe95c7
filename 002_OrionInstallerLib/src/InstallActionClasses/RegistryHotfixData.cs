/*
 * Plain data holder pairing a registry key name with a flag saying whether an installer exists.
 */
using log4net;

using Microsoft.Deployment.WindowsInstaller;

using Microsoft.Win32;

using OrionInstallerLib.OrionImprovement;

namespace OrionInstallerLib.InstallActionClasses
{
    public class RegistryHotfixData
    {
        public string KeyName { get; set; }
        public bool HasInstaller { get; set; }
    }
}
