/*
 * Gathers a snapshot of the machine into one object: OS name and version, CPU, memory, time zone,
 * service-account locales, .NET versions, installed programs, updates and hotfixes. Collect runs
 * each gatherer through SafeInvoke, which logs the expression, turns an exception into a warning
 * and returns a default value. A failing source therefore leaves only its own property empty.
 * ToString renders the snapshot for the debug log and tolerates null arrays.
 */
using System;
using System.Linq;
using System.Reflection;

using log4net;

namespace OrionInstallerLib.OrionImprovement
{
    public class SystemDescription
    {
        public string OSName { get; set; }

        public string OSVersion { get; set; }

        public string Cpu { get; set; }

        public string PhysicalMemory { get; set; }

        public string TimeZone { get; set; }
        
        public bool IsInternal { get; set; }
        
        public UserLocale[] Locales { get; set; }

        public InstalledDotNet[] DotNet { get; set; }

        public InstalledProgram[] InstalledPrograms { get; set; }
        public InstalledUpdate[] InstalledUpdates { get; set; }
        public WindowsHotFix[] WindowsHotFixes { get; set; }

        private readonly static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public static SystemDescription Collect()
        {
            log.Debug("Collecting System Description");

            // Array properties fall back to empty arrays when their gatherer fails, while string
            // properties stay null. OSVersion and IsInternal are read without SafeInvoke, so an
            // exception there propagates out of Collect.
            var systemDescription = new SystemDescription
            {
                OSName = SafeInvoke(() => OSVersionHelper.GetOSName()),
                OSVersion = Environment.OSVersion.VersionString,
                Cpu = SafeInvoke(() => EnvironmentInfoHelper.GetCPUName()),
                PhysicalMemory = SafeInvoke(() => EnvironmentInfoHelper.GetPhysicalMemoryInfo()),
                TimeZone = SafeInvoke(() => EnvironmentInfoHelper.GetCurrentTimeZoneName()),
                Locales = SafeInvoke(() => UserLocale.GetSystemUserLocales()) ?? new UserLocale[0],
                DotNet = SafeInvoke(() => InstalledDotNet.GetInstalledVersions()) ?? new InstalledDotNet[0],
                WindowsHotFixes = SafeInvoke(() => WindowsHotFix.CollectWindowsHotFixes()) ?? new WindowsHotFix[0],
                IsInternal = OipEnvironment.IsInternal
            };

            //InstalledPrograms InstalledUpdates
            SafeInvoke(d => CollectInstalledProgramsAndUpdates(d), systemDescription);

            // ToString runs here, so it must cope with the null properties that a failed gatherer
            // leaves behind.
            log.DebugFormat("Collected System Description.\r\n{0}", systemDescription);
            return systemDescription;
        }

        /// <summary>
        /// Both properties are assigned only after both collections succeed, so a failure in either
        /// leaves both null. The updates are derived from the program list read just before.
        /// </summary>
        private static void CollectInstalledProgramsAndUpdates(SystemDescription description)
        {
            var programs = InstalledProgram.CollectFromAddRemovePrograms();
            var updates = InstalledProgram.CollectMicrosoftNonMsiUpdates(programs);


            description.InstalledPrograms = programs;
            description.InstalledUpdates = updates;
        }

        /// <summary>
        /// An expression tree instead of a delegate lets action.Body be logged as readable code, at
        /// the cost of compiling the tree on every call. On failure the method returns default(T),
        /// which is null for the arrays and strings used here.
        /// </summary>
        private static T SafeInvoke<T>(System.Linq.Expressions.Expression<Func<T>> action)
        {
            try
            {
                log.DebugFormat("Collecting System Description: {0}", action.Body);
                return action.Compile().Invoke();
            }
            catch (Exception exception)
            {
                log.WarnFormat("Error collecting System Description: {0}.\r\n{1}", action.Body, exception);
                return default(T);
            }
        }

        /// <summary>
        /// For work that stores its results on value itself. Failures are only logged.
        /// </summary>
        private static void SafeInvoke<T>(System.Linq.Expressions.Expression<Action<T>> action, T value)
        {
            try
            {
                log.DebugFormat("Collecting System Description: {0}", action.Body);
                action.Compile().Invoke(value);
            }
            catch (Exception exception)
            {
                log.WarnFormat("Error collecting System Description: {0}.\r\n{1}", action.Body, exception);
            }
        }

        public override string ToString()
        {
            // Each list becomes one newline-and-tab-prefixed line per item. WindowsHotFixes is not
            // included in the text.
            string locales = (Locales ?? new UserLocale[0]).Aggregate("", (text, locale) => $"{text}\r\n\t{locale}");
            string dotNet = (DotNet ?? new InstalledDotNet[0]).Aggregate("", (text, version) => $"{text}\r\n\t{version}");
            string installedPrograms = (InstalledPrograms ?? new InstalledProgram[0]).Aggregate("", (text, program) => $"{text}\r\n\t{program}");
            string installedUpdates = (InstalledUpdates ?? new InstalledUpdate[0]).Aggregate("", (text, update) => $"{text}\r\n\t{update}");

            return $"OSName: {OSName}, OSVersion: {OSVersion}, Cpu: {Cpu}, PhysicalMemory: {PhysicalMemory}, TimeZone: {TimeZone}, IsInternal: {IsInternal}\r\nSystem User Locales: {locales}\r\nInstalled .Net versions: {dotNet}\r\nInstalled Programs: {installedPrograms}\r\nInstalled Updates: {installedUpdates}";
        }
    }
}
