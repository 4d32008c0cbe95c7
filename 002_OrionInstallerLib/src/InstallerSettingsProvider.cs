/*
 * Builds an InstallerSettings object from the "Settings" element of the installer's XML
 * configuration. Simple child elements are read as strings, and some flags are true merely because
 * their element exists. The product name is also published to GlobalVariables. Resource limits get
 * defaults first, and only the "Warnings" entries present override them. Malformed numbers,
 * versions or missing attributes throw, so the caller must be ready for exceptions as well as the
 * ApplicationException for a missing Settings element.
 */
using System;
using System.Linq;
using System.Xml.Linq;

namespace OrionInstallerLib
{
    public class InstallerSettingsProvider
    {
        public InstallerSettings LoadFromXml(XElement root, Variables.VariablesManager variablesManager)
        {
            XElement settingsElement = root.Element("Settings");
            if (settingsElement == null)
            {
                // Without Settings nothing else can be read, so loading stops immediately.
                throw new ApplicationException("Invalid XML Configuration.  Settings element is missing.");
            }

            string productName = (string)settingsElement.Element("Name");

            // This global is set before any later parsing can throw, so it keeps the name even
            // when loading fails afterwards.
            GlobalVariables.ProductName = productName;

            string productVersion = (string)settingsElement.Element("Version");
            string productTag = (string)settingsElement.Element("Tag");
            string eulaFile = (string)settingsElement.Element("EulaFile");
            // Presence alone sets the flag, so an element containing "false" still yields true.
            bool noLanguageSelection = settingsElement.Element("NoLanguageSelection") != null;
            string installationTypeString = (string)settingsElement.Element("InstallationType");
            string minimumCoreVersion = (string)settingsElement.Element("MinimumCoreVersion");
            string minimumCoreVersionErrorMessage = (string)settingsElement.Element("MinimumCoreVersionErrorMessage");
            bool installationCoreOnly = settingsElement.Element("InstallationCoreOnly") != null;
            var installationType = new InstallationType(installationTypeString);
            var settings = new InstallerSettings(productTag, productName, eulaFile, installationType, variablesManager, noLanguageSelection, false);
            // A missing MinimumCoreVersion element gives a null string here, which the converter
            // turns into its default value.
            settings.MinimumCoreVersionOverride = AttributeConverter.ParseVersionOrDefault(minimumCoreVersion);
            settings.MinimumCoreVersionErrorMessage = minimumCoreVersionErrorMessage;
            settings.DownloadFromMain = settingsElement.Element("DownloadFromMain") != null;
            if (!string.IsNullOrEmpty(productVersion))
            {
                // Version throws on text it cannot parse, such as a single number or letters.
                var version = new Version(productVersion);

                // For the "npm" tag the build number is integer-divided by 10000, e.g.
                // "2020.2.10123" gives 10123/10000 = 1 and so "2020.2.1".
                if (productTag != null && productTag.Equals("npm", StringComparison.CurrentCultureIgnoreCase))
                    settings.InstallVersion = $"{version.Major}.{version.Minor}.{version.Build/10000}";
                else if (version.Revision > -1 && version.Build > version.Revision)
                    settings.InstallVersion = version.ToString(2) + "." + version.Revision;
                else
                    settings.InstallVersion = version.ToString(version.Build < 0 ? 2 : 3);
            }

            settings.InstallationCoreOnly = installationCoreOnly;

            string installPath = (string)settingsElement.Element("InstallPath");
            if (!string.IsNullOrEmpty(installPath))
            {
                // Environment variables such as %ProgramFiles% are expanded now, so later code
                // sees a concrete path.
                settings.InstallPath = Environment.ExpandEnvironmentVariables(installPath);

            }

            var servicesToSkip = settingsElement.Element("ServicesToSkip");

            if (servicesToSkip != null)
            {
                // Each ServiceDisplayName child contributes its text, replacing whatever list
                // Services held before.
                settings.Services = servicesToSkip.Elements("ServiceDisplayName")
                    .Select(service => service.Value)
                    .ToList();
            }

            // Defaults are set before reading Warnings, so any limit without an element keeps
            // these block types.
            settings.WarningRamSizeBlock = BlockType.Warning;
            settings.WarningCpuFrequencyBlock = BlockType.Warning;
            settings.WarningCpuCountBlock = BlockType.Warning;
            settings.WarningDiskSpaceBlock = BlockType.TemporaryBlock;

            var warningsElement = settingsElement.Element("Warnings");
            if (warningsElement != null)
            {
                if (warningsElement.Element("RamSize") != null)
                {
                    // The element text must be a non-negative integer; empty text throws
                    // FormatException.
                    settings.WarningRamSize = Convert.ToUInt64((string)warningsElement.Element("RamSize"));
                    settings.WarningRamSizeBlock = BlockType.Parse((string)warningsElement.Element("RamSize").Attribute("action"));
                }

                if (warningsElement.Element("CpuFrequency") != null)
                {
                    settings.WarningCpuFrequency = Convert.ToInt32((string)warningsElement.Element("CpuFrequency"));
                    settings.WarningCpuFrequencyBlock = BlockType.Parse((string)warningsElement.Element("CpuFrequency").Attribute("action"));
                }

                if (warningsElement.Element("CpuCount") != null)
                {
                    settings.WarningCpuCount = Convert.ToInt32((string)warningsElement.Element("CpuCount"));
                    settings.WarningCpuCountBlock = BlockType.Parse((string)warningsElement.Element("CpuCount").Attribute("action"));
                }

                if (warningsElement.Element("OSVersion") != null)
                {
                    settings.WarningOSVersion = (string)warningsElement.Element("OSVersion");
                    settings.WarningOSVersionBlock = BlockType.Parse((string)warningsElement.Element("OSVersion").Attribute("action"));
                    // The nullable cast yields null when the attribute is absent, leaving the
                    // decision to the consumer.
                    settings.WarningOSVersionIgnoreServers = (bool?)warningsElement.Element("OSVersion").Attribute("ignoreserver");
                }

                if (warningsElement.Element("DiskSpace") != null)
                {
                    settings.WarningDiskSpace = Convert.ToUInt64((string)warningsElement.Element("DiskSpace"));
                    settings.WarningDiskSpaceBlock = BlockType.Parse((string)warningsElement.Element("DiskSpace").Attribute("action"));
                }

                // Every OSVersionBlackList element adds one item, so several entries may target
                // different versions.
                foreach (var blackListedVersionsElement in warningsElement.Elements("OSVersionBlackList"))
                {
                    // This default also applies when applyToVersions is missing or holds an
                    // unlisted operator.
                    var versionsCompare = InstallerSettings.VersionsCompare.LessThanOrEqualTo;

                    switch ((string)blackListedVersionsElement.Attribute("applyToVersions"))
                    {
                        case "<=":
                            versionsCompare = InstallerSettings.VersionsCompare.LessThanOrEqualTo;
                            break;
                        case ">=":
                            versionsCompare = InstallerSettings.VersionsCompare.GreaterThanOrEqualTo;
                            break;
                        case ">":
                            versionsCompare = InstallerSettings.VersionsCompare.GreaterThan;
                            break;
                        case "<":
                            versionsCompare = InstallerSettings.VersionsCompare.LessThan;
                            break;
                        case "=":
                        case "==":
                            versionsCompare = InstallerSettings.VersionsCompare.Equal;
                            break;
                    }

                    settings.WarningOSVersionBlackList.Add(new InstallerSettings.WarningOSVersionBlackListItem
                        {
                            Version = (string)blackListedVersionsElement,
                            ApplyToVersions = versionsCompare,
                            Block = BlockType.Parse((string)blackListedVersionsElement.Attribute("action")),
                            IgnoreServers = (bool?) blackListedVersionsElement.Attribute("ignoreserver"),
                            PersonalEdition = (bool?) blackListedVersionsElement.Attribute("personalEdition")
                        });
                }
            }

            var socialIconsElement = settingsElement.Element("SocialIcons");
            if (socialIconsElement != null)
            {
                // Each child must carry both Path and Url attributes; a missing one makes .Value
                // throw NullReferenceException.
                foreach (var element in socialIconsElement.Elements())
                {
                    settings.SocialIcons.Add(new Tuple<string, string>(
                                                 element.Attribute("Path").Value,
                                                 element.Attribute("Url").Value));
                }
            }
            else
            {
                // A single default icon is used only when the SocialIcons element is absent; an
                // empty element yields no icons.
                settings.SocialIcons.Add(
                    new Tuple<string, string>(@"SocialIcons\customer_success.png",
                                              @"https://support.valtemex.com/Success_Center"));
            }

            var supportedLanguages = (string)settingsElement.Element("SupportedLanguages");
            if (supportedLanguages != null)
            {
                // Splitting keeps empty parts, so "en;de;" adds three entries, the last being an
                // empty string.
                settings.SupportedLanguages.AddRange(supportedLanguages.Split(';'));
            }

            return settings;
        }

        /// <summary>
        /// The match is ordinal and case-sensitive: "block" and "tempblock" map to their types, and
        /// anything else, including null or "Block", gives Warning.
        /// </summary>
        private BlockType GetBlockTypeFromString(string blocktype)
        {
            if (string.CompareOrdinal(blocktype, "block") == 0)
            {
                return BlockType.Block;
            }
            else if (string.CompareOrdinal(blocktype, "tempblock") == 0)
            {
                return BlockType.TemporaryBlock;
            }
            else
            {
                return BlockType.Warning;
            }
        }
    }
}
