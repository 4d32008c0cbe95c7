// Part of the stand-in for the Windows Installer managed wrapper (see Installer.cs).
using System;

namespace Microsoft.Deployment.WindowsInstaller
{
    /// <summary>
    /// Numbered 0 to 17 in this stub; the library puts each message number in the top byte (Error
    /// is 0x01000000) and numbers RMFilesInUse onward from 0x19000000.
    /// </summary>
    public enum InstallMessage
    {
        FatalExit,
        Error,
        Warning,
        User,
        Info,
        FilesInUse,
        ResolveSource,
        OutOfDiskSpace,
        ActionStart,
        ActionData,
        Progress,
        CommonData,
        Initialize,
        Terminate,
        ShowDialog,
        RMFilesInUse,
        InstallStart,
        InstallEnd
    }

    /// <summary>
    /// One flag per InstallMessage: 1 shifted left by the message's number.
    /// </summary>
    [Flags]
    public enum InstallLogModes
    {
        FatalExit = 1 << InstallMessage.FatalExit,
        Error = 1 << InstallMessage.Error,
        Warning = 1 << InstallMessage.Warning,
        User = 1 << InstallMessage.User,
        Info = 1 << InstallMessage.Info,
        FilesInUse = 1 << InstallMessage.FilesInUse,
        ResolveSource = 1 << InstallMessage.ResolveSource,
        OutOfDiskSpace = 1 << InstallMessage.OutOfDiskSpace,
        ActionStart = 1 << InstallMessage.ActionStart,
        ActionData = 1 << InstallMessage.ActionData,
        Progress = 1 << InstallMessage.Progress,
        CommonData = 1 << InstallMessage.CommonData,
        Initialize = 1 << InstallMessage.Initialize,
        Terminate = 1 << InstallMessage.Terminate,
        ShowDialog = 1 << InstallMessage.ShowDialog,
        /// <summary>
        /// These three flags are bits 15 to 17 here, but bits 25 to 27 in the library.
        /// </summary>
        RMFilesInUse = 1 << InstallMessage.RMFilesInUse,
        InstallStart = 1 << InstallMessage.InstallStart,
        InstallEnd = 1 << InstallMessage.InstallEnd
    }

    [Flags]
    public enum InstallUIOptions
    {
        Silent = 1,
        SourceResolutionOnly = 2
    }

    public enum InstallState
    {
        Local
    }

    public enum DatabaseOpenMode
    {
        ReadOnly
    }

    public enum UserContexts
    {
        Machine
    }

    public enum PatchStates
    {
        All
    }

    /// <summary>
    /// Numbered as System.Windows.Forms.DialogResult.
    /// </summary>
    public enum MessageResult
    {
        None = 0,
        OK = 1,
        Cancel = 2,
        Abort = 3,
        Retry = 4,
        Ignore = 5
    }

    /// <summary>
    /// Numbered as System.Windows.Forms.MessageBoxButtons.
    /// </summary>
    public enum MessageButtons
    {
        OK = 0,
        AbortRetryIgnore = 2
    }

    /// <summary>
    /// Numbered as System.Windows.Forms.MessageBoxIcon.
    /// </summary>
    public enum MessageIcon
    {
        None = 0,
        Warning = 48
    }

    /// <summary>
    /// Numbered as System.Windows.Forms.MessageBoxDefaultButton.
    /// </summary>
    public enum MessageDefaultButton
    {
        Button1 = 0
    }
}
