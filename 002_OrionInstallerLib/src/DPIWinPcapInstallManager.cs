using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using log4net;
using Microsoft.Win32;

namespace OrionInstallerLib
{
    /// <summary>
    /// Decides whether the Agent installer runs, based on the OS, the installation type and a
    /// choice stored in the registry by an earlier run.
    /// </summary>
    public class DPIWinPcapInstallManager
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        
        /// <summary>
        /// Subkey; should be appended to key `HKEY_LOCAL_MACHINE`
        /// </summary>
        private const string DPISubPath = @"SOFTWARE\ValteMex\Orion\DPI";
        private const string DPIRegistryKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\ValteMex\Orion\DPI";
        private const string InstallLocalProbeRegName = "InstallLocalProbe";
        private readonly InstallerSettings _settings;
        private readonly InstallerInfo _agentInstallerInfo;
        private readonly InstallerInfo _dpiModuleInstallerInfo;

        /// <summary>
        ///   Creates a new instance of <see cref="DPIWinPcapInstallManager" />.
        /// </summary>
        /// <param name="chain"><see cref="InstallChain" /> with all added installers.</param>
        /// <param name="settings"><see cref="InstallerSettings" /></param>
        public DPIWinPcapInstallManager(InstallChain chain, InstallerSettings settings)
        {
            _settings = settings;
            _agentInstallerInfo = chain.GetInstallerByName(NamedInstallers.Agent);
            _dpiModuleInstallerInfo = chain.GetInstallerByName(NamedInstallers.DPIModule);

            bool result;
            bool regKeyExists = Registry3264.TryGet(RegistryHive.LocalMachine, DPISubPath, InstallLocalProbeRegName,
                out result);

            var os = Environment.OSVersion.Version;
            // Windows versions with major number 5 or lower, and any installation type other than
            // "FULL", cannot take the probe.
            var unsupported = os.Major <= 5 || settings.InstallationTypeAsConfigurationString != "FULL";
            // A stored choice also skips the probe, so the user is asked at most once.
            if (unsupported || regKeyExists)
                settings.SkipDPIProbe = true;

            // This branch does not write the registry, so the stored value is kept as it was.
            if (_settings.SkipDPIProbe && regKeyExists)
            {
                // The stored choice stands and stays stored; the agent installs where this run allows it.
                _log.DebugFormat("Stored choice to install the Agent: {0}", result);
                if (_agentInstallerInfo != null)
                    _agentInstallerInfo.Enabled = new InstallationEnabled(result && !unsupported);
            }
            else if (_settings.SkipDPIProbe)
            {
                // Reached when the probe is unsupported and no choice is stored; writing false
                // here records the choice for later runs.
                _log.Debug("Installation of Agent will be skipped");
                SetInstallationEnabled(false);
            }
        }

        /// <summary>
        /// Gets the value indicating that user should confirm BPA Agent installation.
        /// </summary>
        public bool ShowConfirmationScreen
        {
            get
            {
                // The confirmation screen needs a 64-bit OS and both installer files on disk.
                return !_settings.SkipDPIProbe &&
                       Environment.Is64BitOperatingSystem &&
                       _dpiModuleInstallerInfo != null &&
                       File.Exists(_dpiModuleInstallerInfo.FullPath) &&
                       _agentInstallerInfo != null &&
                       File.Exists(_agentInstallerInfo.FullPath);
            }
        }

        /// <summary>
        /// Sets the value indicating that agent should be installed.
        /// </summary>
        /// <param name="enabled">True if installers will be present in chain.</param>
        /// <remarks>
        /// This method updates property <see cref="InstallerInfo.Enabled"/> for installer.
        /// It also updates registry with result of user choices
        /// </remarks>
        public void SetInstallationEnabled(bool enabled)
        {
            _log.Debug(string.Format("Agent will be installed: {0}", enabled));
            if (_agentInstallerInfo != null)
                _agentInstallerInfo.Enabled = new InstallationEnabled(enabled);

            // A failed registry write is only logged; the Enabled flag set above still applies.
            try
            {
                Registry3264.SetValue(DPIRegistryKey, InstallLocalProbeRegName, RegistryValueKind.String,
                    enabled.ToString(CultureInfo.InvariantCulture));
            }
            catch (Exception e)
            {
                _log.ErrorFormat("Writing User choice into registry failed with exception: {0}", e.ToString());
            }
        }
    }
}
