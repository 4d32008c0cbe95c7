/*
 * Builds the installer list from the manifest's Installers element: Load turns each child element
 * into an InstallerInfo in document order, and each of that element's own children into one
 * install condition. Attributes hold the installer's values, and any absent optional attribute
 * gets a fixed default. The two MSI-based conditions open the installer's package and look up the
 * installed product with the package's upgrade code, writing the installed version back onto the
 * InstallerInfo. Conditions that need the installation type or the enabled features take those
 * values when they are built, so they must be set before Load runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using log4net;
using OrionInstallerLib.Variables;

namespace OrionInstallerLib
{
    /// <summary>
    /// Reads the Installers element: one InstallerInfo per child, in document order, with
    /// attributes named after InstallerInfo's properties and child elements named after the
    /// install condition types, whose attributes are named after their properties. No variable is
    /// evaluated here, since the manifest's variables are loaded afterwards.
    /// </summary>
    public class InstallerInfoProvider
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly InstallerSettings _settings;
        private readonly VariablesManager _variablesManager;

        public InstallerInfoProvider(InstallerSettings settings, VariablesManager variablesManager)
        {
            _settings = settings;
            _variablesManager = variablesManager;
        }

        /// <summary>
        /// Copied into each InstallationTypeInstallCondition when it is created, so it must be set
        /// before Load; a later change does not reach conditions already built.
        /// </summary>
        public InstallationType CurrentInstallationType { get; set; }

        public List<InstallerInfo> Load(XElement root)
        {
            var installersElement = root.Element("Installers");
            // A manifest without Installers yields an empty list rather than null, so callers can
            // enumerate the result without a check.
            if (installersElement == null)
            {
                _log.InfoFormat("No Installers elements defined.");
                return new List<InstallerInfo>();
            }
            return installersElement.Elements().Select(CreateInstallerInfo).ToList();
        }

        private InstallerInfo CreateInstallerInfo(XElement element)
        {
            // Defaults for absent attributes: InstallFormatString "{0}", CommandLine empty,
            // InstallTickCount 1, InstallerType WindowsInstaller, Enabled "True",
            // ExpectedDurationInSeconds 0, and false for every flag read through ParseFlag.
            var info = new InstallerInfo
            {
                FileName = (string)element.Attribute("FileName"),
                DisplayName = (string)element.Attribute("DisplayName"),
                InstallFormatString = (string)element.Attribute("InstallFormatString") ?? "{0}",
                CommandLine = (string)element.Attribute("CommandLine") ?? string.Empty,
                Name = (string)element.Attribute("Name"),
                Url = (string)element.Attribute("Url"),
                InstallTickCount = AttributeConverter.ParseIntOrDefault((string)element.Attribute("InstallTickCount"), 1),
                InstallerType = element.Attribute("InstallerType") == null ? InstallerType.WindowsInstaller : AttributeConverter.EnumParse<InstallerType>((string)element.Attribute("InstallerType")),
                Enabled = new InstallationEnabled((string)element.Attribute("Enabled") ?? bool.TrueString),
                ExpectedDurationInSeconds = AttributeConverter.ParseIntOrDefault((string)element.Attribute("ExpectedDurationInSeconds"), 0),
                ValidExitCodes = AttributeConverter.ParseIntList((string)element.Attribute("ValidExitCodes")),
                RebootRequiredExitCodes = AttributeConverter.ParseIntList((string)element.Attribute("RebootRequiredExitCodes")),
                Patch = (string)element.Attribute("Patch"),
                Version = AttributeConverter.ParseVersionOrDefault((string)element.Attribute("Version")),
                ArchiveInstaller = ParseFlag(element, "ArchiveInstaller"),
                SupportsPromotion = ParseFlag(element, "SupportsPromotion"),
                IgnoreFailure = ParseFlag(element, "IgnoreFailure"),
                SkipSameVersion = ParseFlag(element, "SkipSameVersion"),
                SystemInstaller = ParseFlag(element, "SystemInstaller"),
                PostponePendingRenameFilesRegistry = ParseFlag(element, "PostponePendingRenameFilesRegistry"),
            };
            // The conditions are built only after info exists, because the MSI conditions read
            // info.FullPath and set info.VersionInstalled; with two MSI conditions, the last one's
            // installed version is kept.
            info.InstallConditions = element.Elements().Select(x => CreateInstallCondition(x, info)).ToList();
            return info;
        }

        private static bool ParseFlag(XElement element, string name)
        {
            // False is the default passed for a missing attribute.
            return AttributeConverter.ParseBoolOrDefault((string)element.Attribute(name), false);
        }

        private IInstallCondition CreateInstallCondition(XElement element, InstallerInfo info)
        {
            switch (element.Name.LocalName)
            {
                case "MsiInstallCondition":
                    return LoadMsiInfo(new MsiInstallCondition(), info);
                case "CoreMsiInstallCondition":
                    InstallationType.InstallationEnumType previous;
                    // The return value is ignored: when the stored configuration does not parse,
                    // previous keeps the enum's default value.
                    Enum.TryParse(Registry3264.GetCurrentConfiguration(), true, out previous);
                    var core = LoadMsiInfo(new CoreMsiInstallCondition { PreviousInstallationType = previous }, info);
                    // ThisInstallationType has no default and is parsed from the attribute after
                    // the package has been read.
                    core.ThisInstallationType = AttributeConverter.EnumParse<InstallationType.InstallationEnumType>((string)element.Attribute("ThisInstallationType"));
                    return core;
                case "InstallationTypeInstallCondition":
                    var typeCondition = new InstallationTypeInstallCondition(_variablesManager) { CurrentInstallationType = CurrentInstallationType };
                    // The list is comma separated, and blank entries are dropped before each entry
                    // is trimmed, so "Full, ,Express" gives Full and Express.
                    foreach (var type in ((string)element.Attribute("AllowedInstallationTypes")).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                        typeCondition.AllowedInstallationTypes.Add(AttributeConverter.EnumParse<InstallationType.InstallationEnumType>(type.Trim()));
                    return typeCondition;
                case "FeatureInstallCondition":
                    // Holds the EnabledFeatures array as it is now; UpdateFromCommandLine replaces
                    // that array, so it has to run before Load.
                    return new FeatureInstallCondition { FeatureName = (string)element.Attribute("FeatureName"), EnabledFeatures = _settings.EnabledFeatures };
                case "InstallShieldUninstallerInstallCondition":
                    return new InstallShieldUninstallerInstallCondition { UpgradeCode = (string)element.Attribute("UpgradeCode") };
                case "FileVersionInstallCondition":
                    return new FileVersionInstallCondition
                    {
                        FileName = (string)element.Attribute("FileName"),
                        FileLocation = (string)element.Attribute("FileLocation"),
                        MinimumFileVersion = AttributeConverter.ParseVersionOrDefault((string)element.Attribute("MinimumFileVersion"))
                    };
                case "OperatingSystemBitnessInstallCondition":
                    return new OperatingSystemBitnessInstallCondition { RequiredBitness = AttributeConverter.EnumParse<OperatingSystemBitness>((string)element.Attribute("RequiredBitness")) };
                default:
                    // Any element name not listed above stops loading with the condition's and the
                    // installer's names.
                    throw new ApplicationException(string.Format("Unknown install condition '{0}' for installer '{1}'.", element.Name.LocalName, info.Name));
            }
        }

        /// <summary>
        /// Generic so the caller keeps the concrete type, such as CoreMsiInstallCondition, and can
        /// set its own properties without a cast.
        /// </summary>
        private static T LoadMsiInfo<T>(T condition, InstallerInfo info) where T : MsiInstallCondition
        {
            // Throws when the package is missing or unreadable, which aborts loading.
            condition.MsiFileInfo = MsiDatabaseInfo.FromMsiFile(info.FullPath);
            // A null result means no installed product shares the package's upgrade code, so
            // VersionInstalled becomes null.
            condition.InstalledInfo = MsiDatabaseInfo.FromInstalledProduct(condition.MsiFileInfo.UpgradeCode);
            info.VersionInstalled = condition.InstalledInfo == null ? null : condition.InstalledInfo.ProductVersion;
            return condition;
        }
    }
}
