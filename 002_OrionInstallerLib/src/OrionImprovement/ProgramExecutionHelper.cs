/*
 * Builds diagnostic text listing the process chain that led to the current process.
 * GetAssemblyExecutionChainInfo gives two callbacks to EnumerateExecutionChainInfo, which walks
 * upward through parent processes using WMI Win32_Process queries. It calls back once per process
 * found, or once with the exception if the walk fails. Both callbacks append to one shared
 * StringBuilder, so entries appear in walk order, starting with the current process at index 0.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Reflection;
using System.Text;

namespace OrionInstallerLib.OrionImprovement
{
    public class ProgramExecutionHelper
    {
        public static string GetAssemblyLocationInfo()
        {
            return $"Executed by: '{Assembly.GetEntryAssembly().Location}' command as assembly: '{Assembly.GetExecutingAssembly().Location}'";
        }

        public static string GetAssemblyExecutionChainInfo()
        {
            try
            {
                var result = new StringBuilder("InstallerExecutingChain = ");
                result.AppendLine("[");
                EnumerateExecutionChainInfo( (index, process, path, cmd) =>
                    {
                        // A null or missing path, e.g. when WMI cannot read ExecutablePath, yields
                        // "unknown" because File.Exists returns false for it.
                        var version = File.Exists(path) ? FileVersionInfo.GetVersionInfo(path) : null;
                        var versionString = version != null ? version.FileVersion : "unknown";

                        result.AppendFormat("{{ 'index': {0}, 'path': '{1}', 'version': '{2}', cmd: '{3}' }},", index, path, versionString, cmd);
                        result.AppendLine();
                    }, exception =>
                    {
                        // An error during the walk becomes the last entry, after the ones already
                        // written.
                        result.AppendFormat("{{ 'exeption': '{0}' }},", exception);
                        result.AppendLine();
                    });
                result.AppendLine("];");
                return result.ToString();
            }
            catch (Exception exception)
            {
                // Catches anything the callbacks or the formatting throw, so collecting
                // diagnostics does not abort the caller.
                return $"Unhandled Excetion: {exception}";
            }
        }

        /// <summary>
        /// Returns false if WMI returned no collection or an exception was passed to errorHandler,
        /// and true otherwise. The walk stops when the queried process is no longer running, when a
        /// parent id was already visited, or after 100 steps.
        /// </summary>
        private static bool EnumerateExecutionChainInfo(Action<int, Process, string, string> infoBuilder, Action<Exception> errorHandler)
        {
            try
            {
                var currentProcessId = Process.GetCurrentProcess().Id;
                // A parent id already in this list ends the walk, so parent ids that form a loop
                // cannot be followed forever.
                var processed = new List<int> {currentProcessId};
                for (int index = 0; index < 100; ++index)
                {
                    using (var processSearcher = new ManagementObjectSearcher($"SELECT ProcessId, ExecutablePath, CommandLine, ParentProcessId FROM Win32_Process WHERE ProcessId = {currentProcessId}"))
                    {
                        using (var managementObjectCollection = processSearcher.Get())
                        {
                            if (managementObjectCollection == null)
                                return false;

                            // Joining with the live process list supplies a Process object. If the
                            // process has exited, the join is empty and the walk ends with true.
                            var parentIdentity = Process.GetProcesses().Join(managementObjectCollection.Cast<ManagementObject>(),
                                process => process.Id,
                                managementObject => (int) (uint) managementObject["ProcessId"],
                                (process, managementObject) =>
                                    new
                                    {
                                        Process = process,
                                        Path = (string) managementObject["ExecutablePath"],
                                        CommandLine = (string) managementObject["CommandLine"],
                                        ParentProcessId = (int) (uint) managementObject["ParentProcessId"]
                                    }).FirstOrDefault();

                            if (parentIdentity == null)
                                return true;

                            infoBuilder(index, parentIdentity.Process, parentIdentity.Path, parentIdentity.CommandLine);

                            if (processed.Contains(parentIdentity.ParentProcessId))
                                return true;

                            // Example: process 10 with parent 8 is reported at index 0, then id 8
                            // is queried at index 1.
                            currentProcessId = parentIdentity.ParentProcessId;
                            processed.Add(currentProcessId);
                        }
                    }
                }
                return true;
            }
            catch (Exception exception)
            {
                errorHandler(exception);
                return false;
            }
        }
    }
}
