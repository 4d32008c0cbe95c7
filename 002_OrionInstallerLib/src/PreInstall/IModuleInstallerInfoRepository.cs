/*
 * Declares a repository of module installer descriptions keyed by product tag. It offers lookups
 * by tag, and by tag plus internal version, along with full listings and a Reload of its package
 * sources.
 */
using System.Collections.Generic;

namespace OrionInstallerLib.PreInstall
{
    public interface IModuleInstallerInfoRepository
    {
        /// <summary>
        /// Reloads All Added Packages Repositories
        /// </summary>
        void Reload();

        bool HasModule(string productTag);
        bool TryGetModuleInstaller(string productTag, System.Version productInternalVersion, out ModuleInstallerInfo moduleInstallerInfo);
        IEnumerable<ModuleInstallerInfo> GetModuleInstallers(string productTag);
        IEnumerable<ModuleInstallerInfo> GetModuleInstallers();
    }
}
