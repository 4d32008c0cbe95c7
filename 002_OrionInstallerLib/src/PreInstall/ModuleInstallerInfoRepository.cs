/*
 * Keeps an in-memory list of module installers found in the subfolders of a base folder and
 * answers lookups by product tag and version. The constructor loads the list immediately. Reload
 * builds a fresh list and swaps it in with Interlocked.Exchange, so a reader sees either the old
 * list or the new one as a whole. Tags are compared case-insensitively, and entries tagged "core"
 * are ordered first.
 */
using log4net;
using OrionInstallerLib.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace OrionInstallerLib.PreInstall
{
    public class ModuleInstallerInfoRepository : IModuleInstallerInfoRepository
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public ModuleInstallerInfoRepository()
            : this(InstallerSettings.SubInstallersFolder)
        {
        }

        private readonly string baseFolder = string.Empty;
        /// <summary>
        /// Replaced as a whole by Reload rather than edited in place.
        /// </summary>
        private List<ModuleInstallerInfo> items = new List<ModuleInstallerInfo>();


        public ModuleInstallerInfoRepository(string baseFolder)
        {
            if (string.IsNullOrEmpty(baseFolder)) throw new ArgumentNullException("baseFolder");
            this.baseFolder = baseFolder;
            Reload();
        }

        private static List<ModuleInstallerInfo> ReadItems(string baseFolder)
        {
            var items = new List<ModuleInstallerInfo>();

            // A missing base folder yields an empty list instead of an error.
            if (!Directory.Exists(baseFolder))
            {
                return items;
            }

            var rootDi = new DirectoryInfo(baseFolder);
            // Only folders containing an underscore are considered; those the constructor cannot
            // parse into a tag and a version are skipped.
            var installFoldersInfo = rootDi.GetDirectories("*_*");
            foreach (var dirInstallFolder in installFoldersInfo)
            {
                var moduleInstallerInfo = ModuleInstallerInfo.Create(dirInstallFolder.FullName);
                if (moduleInstallerInfo.ProductTag != null)
                {
                    items.Add(moduleInstallerInfo);
                }
            }
            // OrderBy is stable, so "core" entries move to the front while the others keep
            // directory order. For example, sam_1.0, core_2.0, npm_3.0 becomes core_2.0, sam_1.0,
            // npm_3.0.
            return items.OrderBy(n => string.Equals(n.ProductTag, "core", StringComparison.OrdinalIgnoreCase) ? 1 : 2).ToList();
        }

        public void Reload()
        {
            var items = ReadItems(baseFolder);
            // Readers that already hold the previous list keep iterating it unchanged.
            Interlocked.Exchange(ref this.items, items);
        }

        public bool HasModule(string productTag)
        {
            if (string.IsNullOrEmpty(productTag)) throw new ArgumentNullException("productTag");
            return items.FirstOrDefault(n => productTag.Equals(n.ProductTag, StringComparison.OrdinalIgnoreCase)) != null;
        }

        public bool TryGetModuleInstaller(string productTag, Version productInternalVersion, out ModuleInstallerInfo moduleInstallerInfo)
        {
            if (string.IsNullOrEmpty(productTag)) throw new ArgumentNullException("productTag");
            log.InfoFormat("TryGetModuleInstaller for {0} - {1}", productTag, productInternalVersion);
            for (int fieldCount = 4; fieldCount > 0; fieldCount--) // Should be ModuleInstallerInfo.ProductVersion.Parse.Fields but is not exposed (2014.10)
            {
                string versionToCompare;
                try
                {
                    versionToCompare = productInternalVersion.ToString(fieldCount);
                }
                catch (ArgumentException)
                {
                    // when passed 4 and version is 1.0.0; it's 3 fields
                    // when passed 3 and version is 1.0; it's 2 fields
                    // when passed 2 and version is 1; it's 1 field
                    continue;
                }
                moduleInstallerInfo = items.FirstOrDefault(n => productTag.Equals(n.ProductTag, StringComparison.OrdinalIgnoreCase)
                                                                && versionToCompare == n.ProductVersionInternal.ToString());
                if (moduleInstallerInfo != null)
                {
                    log.InfoFormat("TryGetModuleInstaller for {0} - {1} => {2}", productTag, productInternalVersion, moduleInstallerInfo);
                    return true;
                }
            }
            moduleInstallerInfo = null;
            return false;
        }

        public IEnumerable<ModuleInstallerInfo> GetModuleInstallers(string productTag)
        {
            if (string.IsNullOrEmpty(productTag)) throw new ArgumentNullException("productTag");
            // The filter runs over the list that was current when this method was called.
            return items.Where(n => productTag.Equals(n.ProductTag, StringComparison.OrdinalIgnoreCase));
        }

        public IEnumerable<ModuleInstallerInfo> GetModuleInstallers()
        {
            // Returns the current list instance; a later Reload swaps in a new list and leaves
            // this one unchanged.
            return items;
        }
    }
}
