/*
 * Two install conditions that InstallChain checks before an installer may run. One allows an
 * installer only for listed installation types, comparing them with the current type evaluated
 * against the shared variables. The other allows it only when an installed product related to a
 * given upgrade code also has an InstallShield uninstall key in HKLM.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using OrionInstallerLib.Variables;
using log4net;
using Microsoft.Deployment.WindowsInstaller;
using Microsoft.Win32;

namespace OrionInstallerLib
{
    /// <summary>
    /// CurrentInstallationType must be set before AllowInstallerToRun is read, or reading it
    /// throws; with an empty allowed list the installer never runs.
    /// </summary>
    class InstallationTypeInstallCondition : IInstallCondition
    {
        private readonly VariablesManager _variablesManager;
	    public InstallationTypeInstallCondition(VariablesManager variablesManager)
	    {
	        _variablesManager = variablesManager;
	        AllowedInstallationTypes = new List<InstallationType.InstallationEnumType>();
	    }

        public ICollection<InstallationType.InstallationEnumType> AllowedInstallationTypes { get; private set; }

        public InstallationType CurrentInstallationType { get; set; }

        public bool AllowInstallerToRun
        {
            get
            {
                // Evaluated on each read, so a change to the variables can change the answer.
                return AllowedInstallationTypes.Contains(CurrentInstallationType.Evaluate(_variablesManager));
            }
        }
    }

    /// <summary>
    /// Empty or missing UpgradeCode means the installer never runs.
    /// </summary>
    class InstallShieldUninstallerInstallCondition : IInstallCondition
    {
        static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public string UpgradeCode { get; set; }

        public bool AllowInstallerToRun
        {
            get
            {
                if (string.IsNullOrEmpty(UpgradeCode))
                    return false;

                // Returns true as soon as one related product has the InstallShield uninstall key.
                return ProductInstallation.GetRelatedProducts(UpgradeCode)
                    .Any(product => IsInstallShieldProductInstalled(product));
            }
        }

        private static bool IsInstallShieldProductInstalled(ProductInstallation product)
        {
            // The key name is the product code appended to the InstallShield_ prefix under the
            // Uninstall branch.
            var installShieldKeyName = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\InstallShield_" +
                                       product.ProductCode;
            using (var subKey = Registry.LocalMachine.OpenSubKey(installShieldKeyName))
            {
                if (subKey == null)
                {
                    _log.DebugFormat("Product Code does not look to be an InstallShield installer. Nothing to do.");
                    return false;
                }

                _log.DebugFormat("Product with code {0} is an InstallShield installer.", product.ProductCode);
                return true;
            }
        }
    }
}
