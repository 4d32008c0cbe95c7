/*
 * Helps finish an install that needs a restart. AddRunOnceKey stores a command under the machine's
 * RunOnce key so that Windows runs it once at the next logon. RebootComputer enables the shutdown
 * privilege on the process token and asks Windows to restart, logging any failure instead of
 * throwing.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using log4net;
using Microsoft.Win32;

namespace OrionInstallerLib
{
    public static class RebootHelper
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private const string RunOnceKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\RunOnce";
        private const string RunOnceHelper = "InstallHelper.RunOnce.exe";

        private const int TOKEN_ADJUST_PRIVILEGES = 0x0020;
        private const int TOKEN_QUERY = 0x0008;
        private const int SE_PRIVILEGE_ENABLED = 0x0002;
        private const int EWX_REBOOT = 0x0002;
        // SHTDN_REASON_MAJOR_APPLICATION | SHTDN_REASON_MINOR_INSTALLATION | SHTDN_REASON_FLAG_PLANNED
        private const uint ShutdownReason = 0x00040000 | 0x00000002 | 0x80000000;

        /// <summary>
        /// Adds one RunOnce value per call, so Windows runs the command once at the next logon. A
        /// relative fileName is taken from folder; when folder holds InstallHelper.RunOnce.exe the
        /// command is run through it.
        /// </summary>
        public static void AddRunOnceKey(string fileName, string commandLine, string folder)
        {
            // With folder C:\Setup, fileName app.exe and commandLine /S this gives
            // "C:\Setup\app.exe" /S; Trim removes the trailing space when commandLine is empty.
            var command = string.Format("\"{0}\" {1}", Path.Combine(folder, fileName), commandLine).Trim();
            var helper = Path.Combine(folder, RunOnceHelper);
            // When the helper is present, the first command becomes the helper's arguments, as in
            // "C:\Setup\InstallHelper.RunOnce.exe" "C:\Setup\app.exe" /S.
            if (File.Exists(helper))
            {
                command = string.Format("\"{0}\" {1}", helper, command);
            }

            _log.InfoFormat("RunOnce: {0}", command);
            // A new GUID in N format, 32 hex digits, names each value, so several calls never
            // overwrite one another.
            Registry3264.SetValue(RunOnceKey, Guid.NewGuid().ToString("N"), RegistryValueKind.String, command);
        }

        /// <summary>
        /// Asks Windows to restart. Failures, such as a system without these Windows libraries, are
        /// only logged.
        /// </summary>
        public static void RebootComputer()
        {
            try
            {
                IntPtr token;
                // Adjust-privileges access is needed to enable the shutdown privilege, and
                // ExitWindowsEx fails without that privilege.
                if (!NativeMethods.OpenProcessToken(Process.GetCurrentProcess().Handle, TOKEN_ADJUST_PRIVILEGES | TOKEN_QUERY, out token))
                {
                    // The parameterless Win32Exception takes the last Win32 error, which
                    // SetLastError on the imports preserves.
                    throw new System.ComponentModel.Win32Exception();
                }

                var privileges = new NativeMethods.TOKEN_PRIVILEGES { PrivilegeCount = 1, Attributes = SE_PRIVILEGE_ENABLED };
                // Each step runs only if the one before it succeeded: look up the privilege's
                // LUID, enable it on the token, then request the restart.
                if (!NativeMethods.LookupPrivilegeValue(null, "SeShutdownPrivilege", out privileges.Luid) ||
                    !NativeMethods.AdjustTokenPrivileges(token, false, ref privileges, 0, IntPtr.Zero, IntPtr.Zero) ||
                    !NativeMethods.ExitWindowsEx(EWX_REBOOT, ShutdownReason))
                {
                    throw new System.ComponentModel.Win32Exception();
                }
            }
            catch (Exception ex)
            {
                _log.Error("Could not restart the computer.", ex);
            }
        }

        private static class NativeMethods
        {
            /// <summary>
            /// Pack 4 puts Luid at offset 4, right after the count, matching the native layout,
            /// whose LUID is two 4-byte halves.
            /// </summary>
            [StructLayout(LayoutKind.Sequential, Pack = 4)]
            public struct TOKEN_PRIVILEGES
            {
                public int PrivilegeCount;
                public long Luid;
                public int Attributes;
            }

            [DllImport("advapi32.dll", SetLastError = true)]
            public static extern bool OpenProcessToken(IntPtr processHandle, int desiredAccess, out IntPtr tokenHandle);

            [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
            public static extern bool LookupPrivilegeValue(string systemName, string name, out long luid);

            [DllImport("advapi32.dll", SetLastError = true)]
            public static extern bool AdjustTokenPrivileges(IntPtr tokenHandle, bool disableAllPrivileges, ref TOKEN_PRIVILEGES newState, int bufferLength, IntPtr previousState, IntPtr returnLength);

            [DllImport("user32.dll", SetLastError = true)]
            public static extern bool ExitWindowsEx(int flags, uint reason);
        }
    }
}
