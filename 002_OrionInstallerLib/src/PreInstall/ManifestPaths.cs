/*
 * Saves the list of module installer folders as a small XML file and rebuilds ModuleInstallerInfo
 * objects from it. Save writes a manifestPaths root with one manifestPath child per installer,
 * holding only its ModuleInstallFolder. Load reads every manifestPath element at any depth,
 * combines its text with InstallerSettings.SubInstallersFolder, and passes that path to
 * ModuleInstallerInfo.Create. Product name and version are therefore re-read from each folder's
 * own manifest rather than stored here.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace OrionInstallerLib.PreInstall
{
    public class ManifestPaths
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Relative path, so it resolves against the process's current directory.
        /// </summary>
        public static readonly string DefaultPath = "InstallManifestPaths.config";

        private const string ManifestPathTag = "manifestPath";
        private const string ManifestPathsTagName = "manifestPaths";

        public static void Save(IEnumerable<ModuleInstallerInfo> installerInfos)
        {
            Save(installerInfos, ManifestPaths.DefaultPath);
        }

        public static void Save(IEnumerable<ModuleInstallerInfo> installerInfos, string filename)
        {
            if (filename == null) throw new ArgumentNullException("filename");
            log.DebugFormat("Saving installerinfos to: '{0}'", filename);
            // FileMode.Create truncates an existing file, and Flush(true) pushes the data to disk
            // before the stream is disposed.
            using (var fileStream = new FileStream(filename, FileMode.Create, FileAccess.ReadWrite))
            {
                Save(installerInfos, fileStream);
                fileStream.Flush(true);
            }
        }

        internal static void Save(IEnumerable<ModuleInstallerInfo> installerInfos, Stream stream)
        {
            if (installerInfos == null) throw new ArgumentNullException("installerInfos");
            if (stream == null) throw new ArgumentNullException("stream");
            if (log.IsDebugEnabled)
            {
                // Guarded so the list is joined through each item's ToString only when debug
                // logging is on.
                log.DebugFormat("Saving installerInfos: {0}", string.Join(";", installerInfos));
            }
            var xDoc = new XDocument();
            xDoc.Add(new XElement(ManifestPathsTagName));
            foreach (var moduleInstaller in installerInfos)
            {
                var xEl = new XElement(ManifestPathTag);
                // Stores just the folder name; for example, "core_2.0" is written as the element
                // text.
                xEl.SetValue(moduleInstaller.ModuleInstallFolder);
                xDoc.Root.Add(xEl);
            }
            xDoc.Save(stream);
        }

        public static IEnumerable<ModuleInstallerInfo> Load()
        {
            return Load(DefaultPath);
        }

        public static IEnumerable<ModuleInstallerInfo> Load(string filename)
        {
            // FileMode.Open throws if the file is missing. The inner Load materialises its list,
            // so the result is complete before this stream is disposed.
            using (var fileStream = new FileStream(filename, FileMode.Open))
            {
                return Load(fileStream);
            }
        }

        public static IEnumerable<ModuleInstallerInfo> Load(Stream stream)
        {
            // note: Breaks FP; reading all the way through the stream then closing the steam (on the filename vs. passing a stream method)
            var installerInfos = XDocument.Load(stream)
                .Descendants(ManifestPathTag)
                .Select(el => ModuleInstallerInfo.Create(Path.Combine(InstallerSettings.SubInstallersFolder, (string)el)))
                .ToList();
            if (log.IsDebugEnabled)
            {
                log.DebugFormat("Installer infos: {0}", string.Join(", ", installerInfos));
            }
            return installerInfos;
        }
    }
}
