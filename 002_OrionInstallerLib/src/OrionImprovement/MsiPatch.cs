/*
 * Carries the Windows Installer details of one patch applied to a product, with State holding the
 * patch state's enum name, and formats them on one line.
 */
using Microsoft.Deployment.WindowsInstaller;
using Installer = Microsoft.Deployment.WindowsInstaller.Installer;

namespace OrionInstallerLib.OrionImprovement
{
    public class MsiPatch
    {
        public string DisplayName { get; set; }
        public string State { get; set; }
        public string PatchCode { get; set; }
        public bool Uninstallable { get; set; }

        public override string ToString()
        {
            return string.Format("DisplayName: {0}, State: {1}, PatchCode: {2}, Uninstallable: {3}",
                DisplayName, State, PatchCode, Uninstallable);
        }
    }
}
