using log4net;
using OrionInstallerLib.Variables;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace OrionInstallerLib.PreInstall
{
    /// <summary>
    /// Helper class describing Orion module installer packages
    /// </summary>
    public class ModuleInstallerInfo
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Never returns null. A missing manifest still yields an entry with an empty name and
        /// version. A manifest with no root throws.
        /// </summary>
        public static ModuleInstallerInfo Create(string moduleInstallPath)
        {
            log.InfoFormat("Creating ModuleInstallerInfo from {0}", moduleInstallPath);
            var manifestPath = Path.Combine(moduleInstallPath, "InstallManifest.config");

            var productName = string.Empty;
            var productVersion = "";
            // The last path segment is the folder name, which the constructor splits into tag and
            // internal version.
            var moduleInstallFolder = Path.GetFileName(moduleInstallPath);

            if (!File.Exists(manifestPath))
            {
                log.WarnFormat("Missing manifest file {0}", manifestPath);
            }
            else
            {
                // NOTE: This code does not use the OipEngine because something about
                // loading an engine, even if temporarily, creates partially submitted
                // expectations which created false reporting events until that session
                // timed out.
                var manifest = XDocument.Load(manifestPath);
                if (manifest.Root == null)
                {
                    log.ErrorFormat("Invalid install manifest. Unable to read root node from {0}", manifestPath);
                    throw new ApplicationException(manifestPath);
                }
                // Load install settings from manifest file
                var vars = new VariablesManager();
                InstallerSettings settings = new InstallerSettingsProvider().LoadFromXml(manifest.Root, vars);
                productName = settings.InstallName;
                productVersion = settings.InstallVersion;
            }

            return new ModuleInstallerInfo(moduleInstallFolder, productName, productVersion);
        }

        /// <summary>
        /// Produces the folder name the constructor parses back. For example, "core" and 1.2.3 give
        /// "core_1.2.3".
        /// </summary>
        public static string CreateFolderName(string productTag, Version productInternalVersion)
        {
            return string.Format("{0}_{1}", productTag, productInternalVersion);
        }

        public ModuleInstallerInfo(string moduleInstallFolder, string productName, string productVersion)
        {
            if (string.IsNullOrEmpty(moduleInstallFolder)) throw new ArgumentNullException("moduleInstallFolder");
            ModuleInstallFolder = moduleInstallFolder;
            ProductName = productName;
            ProductVersion = productVersion;
            // Exactly one underscore and a version of at least major.minor are required. A name
            // like "a_b_c" or "core_1" leaves ProductTag and ProductVersionInternal null while the
            // object stays usable.
            var parsed = moduleInstallFolder.Split(new[] { '_' });
            Version version;
            if (parsed.Length != 2 || !Version.TryParse(parsed[1], out version))
            {
                log.ErrorFormat("Invalid format of installer folder {0}", moduleInstallFolder);
                return;
            }
            ProductTag = parsed[0];
            ProductVersionInternal = version;
        }

        public Version ProductVersionInternal { get; private set; }

        public string ProductTag { get; private set; }

        public string ProductVersion { get; private set; }

        public string ProductName { get; private set; }

        public string ModuleInstallFolder { get; private set; }

        public override string ToString()
        {
            return "{Folder:" + ModuleInstallFolder + "}";
        }
    }
    
}
