using System.Collections.Generic;

namespace OrionInstallerLib
{
    /// <summary>
    /// The explicit numeric values matter if the type is stored or compared as an integer.
    /// </summary>
    public enum InstallerType
    {
        // Windows Installer
        WindowsInstaller = 0,
        // Executable
        Executable = 1,
        // Payload only
        Payload = 2,
    };

    public interface IInstallerInfo
    {
        // file name as used in file system
        string FileName { get; }

        // display name, used for display names
        string DisplayName { get; }

        /// <summary>
        /// Install conditions
        /// </summary>
        IEnumerable<IInstallCondition> InstallConditions { get; }

        /// <summary>
        /// Total amount of ticks in install progress bar represented by this module.
        /// </summary>
        int InstallTickCount { get; }
    }

    public interface IInstallCondition
    {
        /// <summary>
        /// True if conditions are satisfied and installation should proceed
        /// False if module should be skipped during installation
        /// </summary>
        bool AllowInstallerToRun { get; }
    }

    /// <summary>
    /// Values are fixed at 0 and 1 for code that stores or compares the raw number.
    /// </summary>
    public enum OperatingSystemBitness
    {
        OperatingSystem32Bit = 0,
        OperatingSystem64Bit = 1
    };

    public enum InstallPathValidatorResult
    {
        Ok,
        Invalid,
        InvalidNonAnsi,
        NcmCoreFolderSame,
    }

    public enum InstallPathScreenBehaviorType
    {
        Default,
        Skip,
        Show
    }

    /// <summary>
    /// Numbering runs 0 to 5 in order of severity, from Fatal down to Log.
    /// </summary>
    public enum MsiMessageType
    {
        Fatal      = 0,
        Error      = 1,
        Warning    = 2,
        User       = 3,
        Display    = 4,
        Log        = 5
    };

    public interface ICommandLineParser
    {
        string Parse(string commandLine);
    }
}
