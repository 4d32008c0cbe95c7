/*
 * Carries the Windows Installer identity of one installed product and its patches, and ToString
 * renders them as one summary line followed by a Patches line.
 */
using System;
using System.Linq;
using Installer = Microsoft.Deployment.WindowsInstaller.Installer;

namespace OrionInstallerLib.OrionImprovement
{
    public class MsiProduct
    {
        public string ProductCode { get; set; }
        public string PackageCode { get; set; }
        public string UpgradeCode { get; set; }
        public string ProductId { get; set; }
        public Version Version { get; set; }
        public MsiPatch[] Patches { get; set; }

        public override string ToString()
        {
            var result = string.Format("ProductCode: {0}, PackageCode: {1}, UpgradeCode: {2}, ProductId: {3}, Version: {4}",
                ProductCode, PackageCode, UpgradeCode, ProductId, Version);

            // Each patch goes on its own tab-indented line. A null Patches array prints as an
            // empty list.
            var patchesString = (Patches ?? new MsiPatch[0])
                .Aggregate("", (text, patch) => string.Format("{0}\r\n\t{1}", text, patch));
            result += string.Format("\r\nPatches: {0}", patchesString);

            return result;
        }
    }
}
