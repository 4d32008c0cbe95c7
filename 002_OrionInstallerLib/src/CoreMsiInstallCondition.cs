/*
 * Decides whether the core MSI package may run. When ValidateProductVersion returns a value, that
 * value is the answer. Otherwise the package runs when the install moves from the Free type to the
 * Poller type, or when its package code differs from the installed one.
 */
using System.Linq;
using Microsoft.Deployment.WindowsInstaller;

namespace OrionInstallerLib
{
	internal class CoreMsiInstallCondition : MsiInstallCondition
	{
		public InstallationType.InstallationEnumType PreviousInstallationType { get; set; }

		public InstallationType.InstallationEnumType ThisInstallationType { get; set; }

		public override bool AllowInstallerToRun
		{
			get
			{
				var preLoadValidation = ValidateProductVersion();
				if (preLoadValidation.HasValue)
					return preLoadValidation.Value;

				// always allow install if we are upgrading from Free to Poller
				var isUpgradingFreeToPoller = PreviousInstallationType == InstallationType.InstallationEnumType.Free
					&& ThisInstallationType == InstallationType.InstallationEnumType.Poller;

				var isCurrentPackageInstalled = MsiFileInfo.PackageCode == InstalledInfo.PackageCode;

				return isUpgradingFreeToPoller || !isCurrentPackageInstalled;
			}
		}
	}
}
