using System;
using System.Collections.Generic;
using System.Linq;

namespace OrionInstallerLib
{
    /// <summary>
    /// Describes one component package: where its file is, how to launch it, when to install it,
    /// and how to read its exit code.
    /// </summary>
    public class InstallerInfo : IInstallerInfo
    {
        #region Download
        /// <summary>
        /// this may have a special folder variable in it if it starts with [programfolder] or [cacheFolder] or other special folders
        /// </summary>
        public string FileName { get; set; }

        public string FullPath
        {
            get
            {
                // A name carrying a special folder variable is expanded in place and never joined
                // to SubInstallersFolder; any other name is treated as relative to
                // SubInstallersFolder.
                if (PathHelper.ContainsSpecialFolderVariable(this.FileName))
                {
                    return PathHelper.ExpandSpecialFolders(this.FileName);
                }
                // Path.Combine returns FileName unchanged when it is already rooted, and it throws
                // if FileName is null.
                return System.IO.Path.Combine(InstallerSettings.SubInstallersFolder, this.FileName);
            }
        }

        public string DisplayName { get; set; }

        public string InstallFormatString { get; set; }

        public string CommandLine { get; set; }

        /// <summary>
        /// name is actually the installer's descriptive name as entered by the user in the XML file
        /// </summary>
        public string Name { get; set; }

        public string Url { get; set; }

        public IEnumerable<IInstallCondition> InstallConditions { get; set; }
        
        public int InstallTickCount { get; set; }
        public InstallerType InstallerType { get; set; }
        public bool ArchiveInstaller { get; set; }

        /// <summary>
        /// if true, then the installer supports the promote command line parameter
        /// </summary>
        public bool SupportsPromotion { get; set; }

        public bool IgnoreFailure { get; set; }
        
        /// <summary>
        /// don't try to install or uninstall if the product already exists of the same version number
        /// </summary>
        public bool SkipSameVersion { get; set; }

        /// <summary>
        /// whether this installer is enabled. If not, don't let the user install
        /// </summary>
        public InstallationEnabled Enabled { get; set; }

        /// <summary>
        /// how long the installer should take to install in seconds
        /// </summary>
        public int ExpectedDurationInSeconds { get; set; }

        /// <summary>
        /// the exit codes that the installed process/script/executable will have upon a successful install
        /// </summary>
        public IEnumerable<int> ValidExitCodes { get; set; }

        /// <summary>
        /// exit codes that cause a reboot
        /// </summary>
        public IEnumerable<int> RebootRequiredExitCodes { get; set; }

        /// <summary>
        /// specifies that the installed product goes in program files or it is for all users
        /// </summary>
        public bool SystemInstaller { get; set; }

        /// <summary>
        /// OIP installers use a program that allows us to write to this section of the regisry
        /// instead of writing it ourselves because we don't always have access to write to it
        /// </summary>
        public bool PostponePendingRenameFilesRegistry { get; set; }
        
        /// <summary>
        /// Together with BytesToDownload this tracks download progress, for example 2500000 of
        /// 10000000 bytes is 25 percent; a zero total must be checked before dividing.
        /// </summary>
        public long DownloadedBytes { get; set; }
        public long BytesToDownload { get; set; }

        /// <summary>
        /// the InstallerDefinition.InstallerVersion which is the version number contained in the file name i.e., Installer_Core_2020.4.0.1487.exe = 2020.4.0.1487
        /// </summary>
        public Version Version { get; set; }

        /// <summary>
        /// if InstallerType is PatchUsingOrionInstallerLibDLL, then Version is used to store the patched version number of
        /// the product being patched. VersionInstalled is used to store the version number of the product being patched and is
        /// read from the registry to determine whether the patch should be run or not.
        /// </summary>
        public Version VersionInstalled { get; set; }
        /// <summary>
        /// patchname of the OIP installer to install
        /// </summary>
        public string Patch { get; set; }
        /// <summary>
        /// full path of the OIP installer to install.
        /// </summary>
        public string PatchFullPath
        {
            get
            {
                // An unset patch gives an empty string rather than the bare SubInstallersFolder
                // path, so callers can test for empty to tell that there is no patch.
                if (string.IsNullOrEmpty(Patch))
                    return string.Empty;
                return System.IO.Path.Combine(InstallerSettings.SubInstallersFolder, Patch);
            }
        }

        #endregion
        
        /// <summary>
        /// Returns true when no valid codes are configured, whether the list is null or empty, so a
        /// package that declares no codes accepts any exit code, including nonzero ones.
        /// </summary>
        public bool IsValidExitCode(int exitCode)
        {
            if (ValidExitCodes == null) return true;
            if (!ValidExitCodes.Any()) return true;
            if (ValidExitCodes.Contains(exitCode)) return true;
            // A reboot-required code counts as success even if it is absent from ValidExitCodes,
            // so the reboot codes do not have to be listed twice.
            if (ExitCodeRequiresReboot(exitCode)) return true;
            return false;
        }

        public bool ExitCodeRequiresReboot(int exitCode)
        {
            // With no reboot codes configured, no exit code ever requests a reboot.
            if (RebootRequiredExitCodes == null) return false;
            return RebootRequiredExitCodes.Contains(exitCode);
        }
    }
}
