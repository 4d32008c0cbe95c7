/*
 * Sets a Windows service, through P/Invoke into advapi32, so that the Service Control Manager
 * restarts it one minute after each failure. ServiceConfigureRestart is the entry point. It calls
 * SetRestartOnFailure and logs any exception at debug level instead of rethrowing it.
 * SetRestartOnFailure opens the SCM into the static SCManager handle, locks the service database
 * and opens the service. It then marshals three restart actions into unmanaged memory and applies
 * them with ChangeServiceConfig2. Its finally block frees that memory, closes the service handle,
 * releases the lock and closes SCManager, so the static handle lives for only one call.
 */
namespace OrionInstallerLib.InstallActionClasses
{
    using log4net;
    using System;
    using System.ComponentModel;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Security.Permissions;

    public class ServiceRestartConfigurator
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Shared SCM handle, opened by InitServiceControlManager and closed after each configuration.
        /// </summary>
        private static IntPtr SCManager;

        /// <summary>
        /// Returns IntPtr.Zero on failure. SetLastError lets Marshal.GetLastWin32Error read the
        /// cause afterwards.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern IntPtr OpenSCManager(string machineName, string databaseName, ServiceRestartConfigurator.ServiceControlAccessRights desiredAccess);
        /// <summary>
        /// Matches the native layout: a 4-byte action type followed by a 4-byte delay in
        /// milliseconds, 8 bytes in total. The array offsets in SetRestartOnFailure depend on that
        /// size.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct SC_ACTION
        {
            [MarshalAs(UnmanagedType.U4)]
            public SC_ACTION_TYPE Type;
            [MarshalAs(UnmanagedType.U4)]
            public uint Delay;
        };

        public enum SC_ACTION_TYPE : uint
        {
            SC_ACTION_NONE = 0,
            SC_ACTION_RESTART = 1,
            SC_ACTION_REBOOT = 2,
            SC_ACTION_RUN_COMMAND = 3
        };

        /// <summary>
        /// Uses an ANSI layout with LPStr strings; lpsaActions points to cActions consecutive
        /// SC_ACTION entries in unmanaged memory.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 8)]
        public struct SERVICE_FAILURE_ACTIONS
        {
            [MarshalAs(UnmanagedType.U4)]
            public uint dwResetPeriod;
            [MarshalAs(UnmanagedType.LPStr)]
            public string lpRebootMsg;
            [MarshalAs(UnmanagedType.LPStr)]
            public string lpCommand;
            [MarshalAs(UnmanagedType.U4)]
            public uint cActions;
            public IntPtr lpsaActions;
        };

        /// <summary>
        /// Returns zero on failure, and the caller then reads the error through GetLastWin32Error.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern int ChangeServiceConfig2(IntPtr hService, ServiceRestartConfigurator.ServiceConfig2InfoLevel dwInfoLevel, IntPtr lpInfo);
        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern IntPtr OpenService(IntPtr hSCManager, string serviceName, ServiceRestartConfigurator.ServiceAccessRights desiredAccess);

        /// <summary>
        /// Returns a lock handle, or zero if the database could not be locked.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern IntPtr LockServiceDatabase(IntPtr hSCManager);

        /// <summary>
        /// Takes the lock handle returned by LockServiceDatabase, not the SCM handle.
        /// </summary>
        [DllImport("advapi32.dll")]
        public static extern Boolean UnlockServiceDatabase(IntPtr hSCManager);

        /// <summary>
        /// Closes both service handles and the SCM handle.
        /// </summary>
        [DllImport("advapi32.dll")]
        public static extern int CloseServiceHandle(IntPtr hSCObject);

        /// <summary>
        /// Uses the shared SCManager, so InitServiceControlManager must have run first. A zero
        /// handle becomes a Win32Exception that carries the last error.
        /// </summary>
        private static IntPtr OpenService(string serviceName, ServiceRestartConfigurator.ServiceAccessRights desiredAccess)
        {
            IntPtr hServiceHandle = OpenService(SCManager, serviceName, desiredAccess);
            if (hServiceHandle == IntPtr.Zero)
            {
                throw new Win32Exception(Marshal.GetLastWin32Error(), "Unable to open the requested Service.");
            }
            return hServiceHandle;
        }

        [SecurityPermissionAttribute(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public static void InitServiceControlManager()
        {
            SCManager = ServiceRestartConfigurator.OpenSCManager(null, null, ServiceRestartConfigurator.ServiceControlAccessRights.SC_MANAGER_ALL_ACCESS);
            if (SCManager == IntPtr.Zero)
            {
                throw new Win32Exception(Marshal.GetLastWin32Error(), "Unable to open Service Control Manager.");
            }
        }
        [SecurityPermissionAttribute(SecurityAction.LinkDemand, UnmanagedCode = true)]
        static void SetRestartOnFailure(string serviceName)
        {
            // All four pointers start at zero so that the finally block releases only what was
            // actually acquired.
            System.IntPtr hServiceHandle = System.IntPtr.Zero;
            System.IntPtr ptrFailActions = System.IntPtr.Zero;
            System.IntPtr ptrActions = System.IntPtr.Zero;
            System.IntPtr ptrScDbLock = System.IntPtr.Zero;

            ServiceRestartConfigurator.InitServiceControlManager();
            // A zero lock handle does not stop the configuration; the finally block then just
            // skips the unlock.
            ptrScDbLock = ServiceRestartConfigurator.LockServiceDatabase(SCManager);

            try
            {
                // SERVICE_START is requested alongside change-config because restart actions
                // require it.
                hServiceHandle = OpenService(serviceName, ServiceAccessRights.SERVICE_CHANGE_CONFIG | ServiceAccessRights.SERVICE_START);

                // Configure the actions to be taken in case of consecutive failures of the service. 

                // 3 actions defines, first failure, second failure and consequent failures.
                ptrActions = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(SC_ACTION)) * 3);
                // One struct is reused for all three slots. StructureToPtr copies it, so changing
                // it later does not touch slots already written.
                SC_ACTION scAction = new SC_ACTION();

                // First failure, restart the service after 60000ms = 1 min.
                scAction.Type = SC_ACTION_TYPE.SC_ACTION_RESTART;
                scAction.Delay = 60000;
                // fDeleteOld is false because the memory is freshly allocated and holds nothing to
                // free.
                Marshal.StructureToPtr(scAction, ptrActions, false);

                //  2nd failure, restart the service after 60000ms = 1 min.
                scAction.Type = SC_ACTION_TYPE.SC_ACTION_RESTART;
                scAction.Delay = 60000;
                // The offset is one element. With 8-byte entries, slot two starts at byte 8 and
                // slot three at byte 16, inside the 24 bytes allocated.
                Marshal.StructureToPtr(scAction, System.IntPtr.Add(ptrActions, Marshal.SizeOf(typeof(SC_ACTION))), false);

                //  Subsequent failures, restart the service after 60000ms = 1 min.
                scAction.Type = SC_ACTION_TYPE.SC_ACTION_RESTART;
                scAction.Delay = 60000;
                Marshal.StructureToPtr(scAction, System.IntPtr.Add(ptrActions, Marshal.SizeOf(typeof(SC_ACTION)) * 2), false);

                // Set the action failure struct.
                SERVICE_FAILURE_ACTIONS actionFail = new SERVICE_FAILURE_ACTIONS();
                // 60 times 60 times 24 is 86400 seconds.
                actionFail.dwResetPeriod = 60 * 60 * 24; // Reset failure count after 1 day.
                // Must equal the three entries written. The SCM repeats the last action for every
                // failure beyond that count.
                actionFail.cActions = 3;
                actionFail.lpsaActions = ptrActions;
                actionFail.lpCommand = null;
                actionFail.lpRebootMsg = null;

                // Set the new config with ChangeServiceConfig2.
                ptrFailActions = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(SERVICE_FAILURE_ACTIONS)));
                Marshal.StructureToPtr(actionFail, ptrFailActions, false);

                // The throw happens inside try, so the finally block still frees the memory and
                // handles.
                if (ChangeServiceConfig2(hServiceHandle, ServiceConfig2InfoLevel.SERVICE_CONFIG_FAILURE_ACTIONS, ptrFailActions) == 0)
                    throw new Win32Exception(Marshal.GetLastWin32Error(), "Unable to change the Service configuration.");
            }
            finally
            {
                // Destroy the structure of the service actions.
                if (ptrFailActions != System.IntPtr.Zero)
                {
                    // DestroyStructure releases any unmanaged copies of the struct's string fields
                    // before the block itself is freed.
                    Marshal.DestroyStructure(ptrFailActions, typeof(ServiceRestartConfigurator.SERVICE_FAILURE_ACTIONS));
                    Marshal.FreeHGlobal(ptrFailActions);
                }
                if(ptrActions != System.IntPtr.Zero)
                {
                    Marshal.DestroyStructure(ptrActions, typeof(ServiceRestartConfigurator.SC_ACTION));
                    Marshal.FreeHGlobal(ptrActions);
                }

                // close open handles (service)
                if (hServiceHandle != System.IntPtr.Zero)
                {
                    ServiceRestartConfigurator.CloseServiceHandle(hServiceHandle);
                    // The handle is zeroed after closing so it cannot be closed twice.
                    hServiceHandle = System.IntPtr.Zero;
                }

                // release service database lock.
                if (ptrScDbLock != System.IntPtr.Zero)
                {
                    ServiceRestartConfigurator.UnlockServiceDatabase(ptrScDbLock);
                }

                // SCManager is closed and zeroed on every path through try, so every call opens
                // its own SCM handle.
                ServiceRestartConfigurator.CloseServiceHandle(SCManager);
                SCManager = System.IntPtr.Zero;
            }
        }

        /// <summary>
        /// Change the restart on failure action for the service.
        /// </summary>
        /// <param name="service">Service Name</param>
        public static void ServiceConfigureRestart(string service)
        {
            // Every exception is caught and only logged at debug level, so callers can't tell
            // whether the configuration succeeded.
            try
            {
                log.Debug("Updating configuration for service " + service);
                SetRestartOnFailure(service);
            }
            catch (Exception ex)
            {
                log.Debug("ServiceConfigureRestart failed, ex: " + ex);
            }
        }

        /// <summary>
        /// Flags values combine with |, as in the rights requested when opening the service.
        /// </summary>
        [Flags]
        public enum ServiceAccessRights
        {
            SERVICE_QUERY_CONFIG = 0x00000001,
            SERVICE_CHANGE_CONFIG = 0x00000002,
            SERVICE_QUERY_STATUS = 0x00000004,
            SERVICE_ENUMERATE_DEPENDENTS = 0x00000008,
            SERVICE_START = 0x00000010,
            SERVICE_STOP = 0x00000020,
            SERVICE_PAUSE_CONTINUE = 0x00000040,
            SERVICE_INTERROGATE = 0x00000080,
            SERVICE_USER_DEFINED_CONTROL = 0x00000100,
            SERVICE_ALL_ACCESS = (0x000f0000 | SERVICE_QUERY_CONFIG | SERVICE_CHANGE_CONFIG | SERVICE_QUERY_STATUS | SERVICE_ENUMERATE_DEPENDENTS | SERVICE_START | SERVICE_STOP | SERVICE_PAUSE_CONTINUE | SERVICE_INTERROGATE | SERVICE_USER_DEFINED_CONTROL)
        }

        [Flags]
        public enum ServiceControlAccessRights
        {
            SC_MANAGER_CONNECT = 0x00000001,
            SC_MANAGER_CREATE_SERVICE = 0x00000002,
            SC_MANAGER_ENUMERATE_SERVICE = 0x00000004,
            SC_MANAGER_LOCK = 0x00000008,
            SC_MANAGER_QUERY_LOCK_STATUS = 0x0000010,
            SC_MANAGER_MODIFY_BOOT_CONFIG = 0x0000020,
            SC_MANAGER_ALL_ACCESS = (0x000f0000 | SC_MANAGER_CONNECT | SC_MANAGER_CREATE_SERVICE | SC_MANAGER_ENUMERATE_SERVICE | SC_MANAGER_LOCK | SC_MANAGER_QUERY_LOCK_STATUS | SC_MANAGER_MODIFY_BOOT_CONFIG)
        }

        /// <summary>
        /// Info levels for ChangeServiceConfig2; only SERVICE_CONFIG_FAILURE_ACTIONS is used here.
        /// </summary>
        public enum ServiceConfig2InfoLevel
        {
            SERVICE_CONFIG_DESCRIPTION = 1,
            SERVICE_CONFIG_FAILURE_ACTIONS = 2
        }
    }
}
