using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using Microsoft.Deployment.WindowsInstaller;
using OrionInstallerLib.Variables;

namespace OrionInstallerLib
{
    /// <summary>
    /// Settings of one install: from the manifest (InstallerSettingsProvider), then from the
    /// command line and the application configuration. Switches, matched without regard to case:
    /// those the program forwards to child installers (/S, /NoLanguageSelection, /NoTests,
    /// /IgnoreTestResults, /NoConfigWizard, /PseudoLocales, /SessionID=id), and /SkipActions=a,b,
    /// /Features=a,b and /InstallationType=type.
    /// </summary>
    public class InstallerSettings
    {
        private readonly VariablesManager _variablesManager;

        public InstallerSettings(string productTag, string productName, string eulaFile, InstallationType installationType,
                                 VariablesManager variablesManager, bool noLanguageSelection, bool isSilentInstall)
        {
            InstallName = productName;
            InstallationType = installationType;
            _variablesManager = variablesManager;
            IsLanguageSelectionHidden = noLanguageSelection;
            IsSilentInstall = isSilentInstall;
        }

        #region Folders

        /// <summary>
        /// Root of the sub-installers and bundle modules: the program's folder.
        /// </summary>
        public static string SubInstallersFolder { get; set; } = AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>
        /// Archived installer copies; created by the callers when missing.
        /// </summary>
        public static string InstallerArchiveFolder { get; set; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "ValteMex", "Installers");

        /// <summary>
        /// Windows Installer logs; created by the callers when missing.
        /// </summary>
        public static string InstallerLogFolder { get; set; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "ValteMex", "Logs");

        /// <summary>
        /// Every message type of a verbose log.
        /// </summary>
        public static readonly InstallLogModes LogModes =
            InstallLogModes.FatalExit | InstallLogModes.Error | InstallLogModes.Warning | InstallLogModes.User |
            InstallLogModes.Info | InstallLogModes.ResolveSource | InstallLogModes.OutOfDiskSpace |
            InstallLogModes.ActionStart | InstallLogModes.ActionData | InstallLogModes.CommonData;

        #endregion

        #region Manifest

        public string InstallName { get; }
        public string InstallVersion { get; set; }
        public InstallationType InstallationType { get; }

        /// <summary>
        /// The evaluated installation type in upper case, e.g. "FULL".
        /// </summary>
        public string InstallationTypeAsConfigurationString
        {
            get { return InstallationType.Evaluate(_variablesManager).ToString().ToUpperInvariant(); }
        }

        public string InstallPath { get; set; } = string.Empty;
        public Version MinimumCoreVersionOverride { get; set; }
        public string MinimumCoreVersionErrorMessage { get; set; }
        public bool DownloadFromMain { get; set; }
        public bool InstallationCoreOnly { get; set; }

        /// <summary>
        /// Services whose files in use are not reported; null when the manifest names none.
        /// </summary>
        public List<string> Services { get; set; }

        public ulong WarningRamSize { get; set; }
        public BlockType WarningRamSizeBlock { get; set; }
        public int WarningCpuFrequency { get; set; }
        public BlockType WarningCpuFrequencyBlock { get; set; }
        public int WarningCpuCount { get; set; }
        public BlockType WarningCpuCountBlock { get; set; }
        public string WarningOSVersion { get; set; }
        public BlockType WarningOSVersionBlock { get; set; }
        public bool? WarningOSVersionIgnoreServers { get; set; }
        public ulong WarningDiskSpace { get; set; }
        public BlockType WarningDiskSpaceBlock { get; set; }
        public List<WarningOSVersionBlackListItem> WarningOSVersionBlackList { get; } = new List<WarningOSVersionBlackListItem>();

        /// <summary>
        /// Icon path and link URL.
        /// </summary>
        public List<Tuple<string, string>> SocialIcons { get; } = new List<Tuple<string, string>>();

        public List<string> SupportedLanguages { get; } = new List<string>();

        public enum VersionsCompare
        {
            LessThanOrEqualTo,
            GreaterThanOrEqualTo,
            GreaterThan,
            LessThan,
            Equal
        }

        public class WarningOSVersionBlackListItem
        {
            public string Version { get; set; }
            public VersionsCompare ApplyToVersions { get; set; }
            public BlockType Block { get; set; }
            public bool? IgnoreServers { get; set; }
            public bool? PersonalEdition { get; set; }
        }

        #endregion

        #region Command line

        public static readonly ICollection<string> PseudoLocales = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "qps-ploc", "qps-ploca", "qps-plocm" };

        public bool IsSilentInstall { get; set; }
        public bool IsLanguageSelectionHidden { get; set; }
        public bool IsADTestsDisabled { get; set; }
        public bool IsADTestsIgnored { get; set; }
        public bool DontExecuteConfigurationWizardVariable { get; set; }
        public bool IsPseudoLocalesEnabled { get; set; }
        public string SessionID { get; set; }
        public string[] SkipActions { get; private set; } = new string[0];

        /// <summary>
        /// Features installed by earlier chains and those given with /Features; a chain that is not
        /// cancelled saves them when it ends.
        /// </summary>
        public string[] EnabledFeatures { get; private set; } = new string[0];

        /// <summary>
        /// The text after /SessionID=; null when absent.
        /// </summary>
        public static string ReadSessionID(string[] args)
        {
            return ReadSwitchValue(args, "/SessionID=");
        }

        public void UpdateFromCommandLine(string[] args)
        {
            IsSilentInstall |= HasSwitch(args, "/S");
            IsLanguageSelectionHidden |= HasSwitch(args, "/NoLanguageSelection");
            IsADTestsDisabled |= HasSwitch(args, "/NoTests");
            IsADTestsIgnored |= HasSwitch(args, "/IgnoreTestResults");
            DontExecuteConfigurationWizardVariable |= HasSwitch(args, "/NoConfigWizard");
            IsPseudoLocalesEnabled |= HasSwitch(args, "/PseudoLocales");
            SessionID = ReadSessionID(args);
            SkipActions = ReadSwitchList(args, "/SkipActions=");
            EnabledFeatures = Registry3264.GetInstalledFeatures()
                .Union(ReadSwitchList(args, "/Features="), StringComparer.OrdinalIgnoreCase).ToArray();
        }

        /// <summary>
        /// /InstallationType=type sets the InstallationType variable, replacing the manifest's
        /// candidates; it applies where the manifest's installation type refers to that variable.
        /// </summary>
        public void UpdateInstallTypeFromCommandLine(string[] args)
        {
            var installationType = ReadSwitchValue(args, "/InstallationType=");
            if (installationType != null)
            {
                _variablesManager.Set("InstallationType", new ConstantVariable { Value = installationType });
            }
        }

        private static bool HasSwitch(string[] args, string name)
        {
            return args.Any(x => x.Equals(name, StringComparison.OrdinalIgnoreCase));
        }

        private static string ReadSwitchValue(string[] args, string prefix)
        {
            var arg = args.LastOrDefault(x => x.StartsWith(prefix, StringComparison.OrdinalIgnoreCase));
            return arg == null ? null : arg.Substring(prefix.Length);
        }

        private static string[] ReadSwitchList(string[] args, string prefix)
        {
            var list = ReadSwitchValue(args, prefix);
            return list == null ? new string[0] : list.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
        }

        #endregion

        #region Application configuration

        /// <summary>
        /// VolumeInstaller comes from the appSettings key of that name; null when absent.
        /// </summary>
        public void UpdateFromAppConfig()
        {
            VolumeInstaller = ConfigurationManager.AppSettings["VolumeInstaller"];
        }

        public string VolumeInstaller { get; set; }

        #endregion

        #region Wizard state

        /// <summary>
        /// Null until a culture is chosen or loaded.
        /// </summary>
        public string InstallerCulture { get; set; }
        public bool InstallerCultureSelectedByUser { get; set; }
        public bool AutoCloseWizard { get; set; }
        public bool SkipDPIProbe { get; set; }
        public bool CheckMinimalVersionsOnly { get; set; }
        public volatile bool IsConnectedToInternet;

        #endregion
    }
}
