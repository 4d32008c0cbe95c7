/*
 * Holds one update found in the registry: the program key it sits under, the update subkey name,
 * and its package name and version values.
 */
using Microsoft.Deployment.WindowsInstaller;
using Microsoft.Win32;
using Installer = Microsoft.Deployment.WindowsInstaller.Installer;

namespace OrionInstallerLib.OrionImprovement
{
    public class InstalledUpdate
    {
        public string ProgramName { get; set; }
        public string Name { get; set; }
        public string PackageName { get; set; }
        public string PackageVersion { get; set; }
    }
}
