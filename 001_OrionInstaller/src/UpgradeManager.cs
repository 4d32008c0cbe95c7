using System;
using System.Linq;
using System.Reflection;
using log4net;
using Microsoft.Deployment.WindowsInstaller;
using OrionInstallerLib;
using Installer = Microsoft.Deployment.WindowsInstaller.Installer;

namespace OrionInstaller
{
    /// <summary>
    /// Looks at what the chain's Windows Installer packages find already installed: where an
    /// earlier install of this product lives, and whether the installed core product is older than
    /// the minimum this install needs.
    /// </summary>
    public class UpgradeManager
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// The chain installer whose package is the core product.
        /// </summary>
        private const string CoreInstallerName = "Core";

        private readonly Version _minimumCoreVersion;
        private readonly string _minimumCoreVersionErrorMessage;
        private readonly string _productName;
        private readonly InstallChain _chain;

        public UpgradeManager(Version minimumCoreVersionOverride, string minimumCoreVersionErrorMessage, InstallChain chain, bool checkMinimalVersionsOnly, string productName)
        {
            _minimumCoreVersion = minimumCoreVersionOverride;
            _minimumCoreVersionErrorMessage = minimumCoreVersionErrorMessage;
            _chain = chain;
            _productName = productName;

            PreviousInstallPath = _chain.AllInstallers
                .Where(x => x.InstallerType == InstallerType.WindowsInstaller)
                .Select(x => GetUpgradeCode(x.FullPath))
                .Where(x => x != null)
                .SelectMany(ProductInstallation.GetRelatedProducts)
                .Select(x => x.InstallLocation)
                .FirstOrDefault(x => !string.IsNullOrEmpty(x));
            log.DebugFormat("Previous install path: {0}", PreviousInstallPath);
        }

        /// <summary>
        /// The install location of an earlier install of this product, null when none is found.
        /// </summary>
        public string PreviousInstallPath { get; private set; }

        /// <summary>
        /// True when the installed core product is older than the minimum core version.
        /// </summary>
        public bool IsCoreVersionTooOld
        {
            get
            {
                var core = _chain.GetInstallerByName(CoreInstallerName);
                if (_minimumCoreVersion == null || core == null)
                    return false;
                return new ModuleDescription { UpgradeCode = GetUpgradeCode(core.FullPath), RequiredVersion = _minimumCoreVersion.ToString() }.RequiresUpgrade;
            }
        }

        public string MinimumCoreVersionErrorMessage
        {
            get
            {
                return _minimumCoreVersionErrorMessage ??
                       string.Format("{0} requires version {1} or later of the core product. Upgrade the core product first, then run this installer again.", _productName, _minimumCoreVersion);
            }
        }

        private static string GetUpgradeCode(string packagePath)
        {
            try
            {
                using (var session = Installer.OpenPackage(packagePath, true))
                {
                    return session["UpgradeCode"];
                }
            }
            catch (InstallerException ex)
            {
                log.Warn("Cannot read the upgrade code of " + packagePath, ex);
                return null;
            }
        }
    }
}
