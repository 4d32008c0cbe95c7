/*
 * Runs a sequence of installer packages on one worker thread and reports progress, messages and
 * the outcome to subscribers through events. LoadFromXml must be called first: it fills the
 * installer list, the pre- and post-install actions and the variables, and every later step reads
 * them. StartInstall then runs ThreadProc, which runs each enabled, allowed installer in order
 * through ExecuteInstaller. Each installer gets a slice of a shared tick range, so its own 0–100
 * percent becomes one overall percentage. The caller runs the pre- and post-install actions
 * through separate public methods. The actions, the installers and the command-line parsing all
 * share one VariablesManager.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml.Linq;
using Microsoft.Deployment.WindowsInstaller;
using Microsoft.Win32;
using log4net;
using OrionInstallerLib.Variables;

namespace OrionInstallerLib
{
    /// <summary>
    /// Each instance runs its chain once. State is written by the worker thread and read by the
    /// caller through InstallFailed and NeedsReboot.
    /// </summary>
    public class InstallChain
    {
        #region Fields
        
        /// <summary>
        /// One logger for the class, named after the declaring type and shared by the static
        /// helpers below.
        /// </summary>
        static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private List<InstallerInfo> _allInstallers;

        private IEnumerable<InstallerInfo> _installersAllowedToRun; // don't init, since it can be null
        private IEnumerable<InstallerInfo> _installersNotAllowedToRun; // don't init, since it can be null

        /// <summary>
        /// Set by CancelInstall and polled by the worker, both between installers and through the
        /// MSI executor's QueryCancel callback.
        /// </summary>
        readonly ManualResetEvent _cancelEvent = new ManualResetEvent(false);
        /// <summary>
        /// Stays set once StartInstall has run, which is what makes a second StartInstall throw.
        /// </summary>
        private Thread _thread;

        private readonly InstallerSettings _settings;
        /// <summary>
        /// Highest overall percentage reported so far. ExecuteInstaller resets it to -1 so the
        /// first report of each installer is always raised.
        /// </summary>
        private int _lastProgress;

        /// <summary>
        /// The constructor replaces this instance with the one passed in, so variables are shared
        /// with the caller.
        /// </summary>
        private readonly VariablesManager _variablesManager = new VariablesManager();

        /// <summary>
        /// Every event starts with an empty handler, so raising it needs no null check; all of them
        /// except the variable loading are raised on the worker thread.
        /// </summary>
        public event EventHandler ChainBegin = (b, e) => { };

        public event EventHandler ChainEnd = (b, e) => { };

        public event EventHandler<InstallerInfoEventArgs> InstallerBegin = (b, e) => { };

        public event EventHandler<InstallerInfoEventArgs> InstallerEnd = (b, e) => { };

        public event EventHandler<ProgressUpdateEventArgs> ProgressUpdate = (b, e) => { };

        public event EventHandler<MsiMessageEventArgs> InstallMessage = (b, e) => { };

        public event EventHandler<FilesInUseEventArgs> InstallFilesInUse = (b, e) => { };

        /// <summary>
        /// Filled by LoadFromXml; the Process*InstallerActions methods run them sorted by their
        /// Order value.
        /// </summary>
        private List<InstallAction> _postInstallActions;
        private List<InstallAction> _preInstallActions;

        private readonly OrionImprovement.OipClient _oip;

        #endregion

        #region constructors, initializers

        public InstallChain(InstallerSettings settings, VariablesManager variablesManager, OrionImprovement.OipClient oip)
        {
            _settings = settings;
            _variablesManager = variablesManager;
            _oip = oip;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Reset at the start of each run and set only when an installer failure escapes
        /// ThreadProc's outer catch.
        /// </summary>
        public bool InstallFailed { get; private set; }

        /// <summary>
        /// Raised by installers that need a restart; UpdateFromCommandLine and LoadFromXml
        /// overwrite it.
        /// </summary>
        public bool NeedsReboot { get; set; }

        public InstallationType InstallationType { get { return _settings.InstallationType; } }

        #endregion

        #region LoadFromXML

        /// <summary>
        /// Replaces everything read from the XML and clears the cached allowed/not-allowed lists,
        /// the failure flag and the reboot flag. Call it before UpdateFromCommandLine, or it
        /// discards a -REBOOT flag set earlier. Variables are loaded last into the shared manager,
        /// and conditions and command lines evaluated later read them.
        /// </summary>
        public void LoadFromXml(XElement root)
        {
            var infoProvider = new InstallerInfoProvider(_settings,_variablesManager) { CurrentInstallationType = InstallationType };
            _allInstallers = infoProvider.Load(root);
            _installersAllowedToRun = null; // remove so it can be reevaluated
            _installersNotAllowedToRun = null;
            InstallFailed = false;
            NeedsReboot = false;

            _postInstallActions = new PostInstallActionProvider().Load(root);
            _preInstallActions = new PreInstallActionProvider().Load(root);

            var varFactory = new VariableFactory();
            varFactory.LoadVariables(root, _variablesManager);
        }

        #endregion

        #region Command Line

        /// <summary>
        /// Sets the flag to false when -REBOOT is absent, so an earlier value is lost. The match
        /// ignores case.
        /// </summary>
        public void UpdateFromCommandLine(string[] args)
        {
            NeedsReboot = args.Any(x => x.Equals("-REBOOT", StringComparison.OrdinalIgnoreCase));
        }

        #endregion

        #region Installers Info

        /// <summary>
        /// Null until LoadFromXml has run; the filtered lists below then throw because they
        /// enumerate it.
        /// </summary>
        public IEnumerable<InstallerInfo> AllInstallers { get { return _allInstallers; } }

        public IEnumerable<InstallerInfo> InstallersAllowedToRun
        {
            get
            {
                // The result is cached on first use; LoadFromXml clears it.
                return _installersAllowedToRun ??
                       (_installersAllowedToRun =
                        _allInstallers.Where(x => x.InstallConditions.All(y => y.AllowInstallerToRun)).ToList());
            }
        }

        /// <summary>
        /// Complement of InstallersAllowedToRun: an installer with at least one condition that
        /// refuses to run. An installer with no conditions is always allowed, because All over an
        /// empty list is true. Cached the same way.
        /// </summary>
        public IEnumerable<InstallerInfo> InstallersNotAllowedToRun
        {
            get
            {
                return _installersNotAllowedToRun ??
                       (_installersNotAllowedToRun =
                        _allInstallers.Where(x => !x.InstallConditions.All(y => y.AllowInstallerToRun)).ToList());
            }
        }

        public bool HasInstallersToRun
        {
            get
            {
                // true only if one of the installers allowed to run is a type that needs to be installed
                return InstallersAllowedToRun.Any(x => !x.SystemInstaller && x.InstallerType != InstallerType.Payload && x.Enabled.Evaluate(_variablesManager));
            }
        }

        /// <summary>
        /// Case-insensitive match on Name; returns null when nothing matches.
        /// </summary>
        public InstallerInfo GetInstallerByName(string name)
        {
            return AllInstallers.FirstOrDefault(x => string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        #endregion

        #region variable accessors

        /// <summary>
        /// Wraps the string in a ConstantVariable, so it is stored as a fixed value rather than one
        /// evaluated later.
        /// </summary>
        public void AddInstallerVariable(string variableName, string value)
        {
            _variablesManager.Add(variableName, new ConstantVariable(){Value = value});
        }

        public void AddInstallerVariable(string variableName, IVariable variable)
        {
            _variablesManager.Add(variableName, variable);
        }

        public void SetInstallerVariable(string variableName, string value)
        {
            _variablesManager.Set(variableName, new ConstantVariable() { Value = value });
        }

        public void SetInstallerVariable(string variableName, IVariable variable)
        {
            _variablesManager.Set(variableName, variable);
        }
        
        #endregion


        #region Execution
        
        /// <summary>
        /// Starts ThreadProc and returns at once; completion is signalled by ChainEnd or observed
        /// with WaitForInstall. The cancel event is reset before the thread starts, so a cancel
        /// left over from before does not stop the new run.
        /// </summary>
        public void StartInstall()
        {
            if(_thread != null)
                throw new InvalidOperationException("Installer Chain is already running.");
            _thread = new Thread(ThreadProc);
            _cancelEvent.Reset();
            _thread.Start();
        }

        /// <summary>
        /// Only signals. The installer that is running finishes unless it is an MSI that honours
        /// QueryCancel; the loop then stops before the next installer.
        /// </summary>
        public void CancelInstall()
        {
            if(_thread != null)
                _cancelEvent.Set();
        }

        /// <summary>
        /// Does nothing before StartInstall. With a finite timeout it may return while the chain is
        /// still running.
        /// </summary>
        public void WaitForInstall(int millisecondsTimeout = Timeout.Infinite)
        {
            if(_thread != null)
                _thread.Join(millisecondsTimeout);
        }

        /// <summary>
        /// Installer failures do not escape: the outer catch logs them, sets InstallFailed and
        /// skips archiving and saving features, and ChainEnd is still raised. An installer marked
        /// IgnoreFailure can fail without stopping the chain.
        /// </summary>
        protected void ThreadProc()
        {
            InstallFailed = false;
            ChainBegin(this, EventArgs.Empty);

            var sw = Stopwatch.StartNew();

            _oip.Event(GlobalVariables.ProductName + " Installer", "", "InstallChain::ThreadProc called.", true, 0);

            try
            {
                // Enabled is evaluated once here, against the variables as they are when the
                // thread starts.
                var installersToRun = InstallersAllowedToRun.Where(x => x.Enabled.Evaluate(_variablesManager)).ToList();
                // Sum of all tick weights: the denominator for overall progress. Example: weights
                // 100, 50 and 150 give 300.
                var overallTotalTickCount = installersToRun.Sum(i => i.InstallTickCount);

                int startingTick = 0;
                bool cancelled = false;

                foreach (var installer in installersToRun)
                {
                    // Zero-timeout check, so the loop never blocks; a set event ends the loop
                    // before the next installer starts.
                    if (_cancelEvent.WaitOne(TimeSpan.Zero, false))
                    {
                        _oip.Event(GlobalVariables.ProductName + " Installer", "", "InstallChain::ThreadProc cancel event triggered.", true, 0);
                        cancelled = true;
                        break; // exit foreach loop
                    }
                    
                    _log.DebugFormat("Starting installer {0}", installer.DisplayName);
                    _log.DebugFormat("Installer fullpath: {0}", installer.FullPath);
                    _oip.Event(GlobalVariables.ProductName + " Installer", "", "InstallChain::ThreadProc starting installer: " + installer.DisplayName + " with path: " + installer.FullPath, true, 0);
                    InstallerBegin(this, new InstallerInfoEventArgs(installer));

                    var installerSW = Stopwatch.StartNew();

                    try
                    {
                        // Any exception from this installer is swallowed when IgnoreFailure is
                        // set, and the loop carries on with the next one.
                        ExecuteInstaller(installer, startingTick, overallTotalTickCount);
                    }
                    catch (Exception ex)
                    {
                        if(!installer.IgnoreFailure)
                        {
                            throw ex;
                        }
                    }

                    installerSW.Stop();
                    var message = string.Format("Finished installer {0}.  Install took {1} seconds.", installer.DisplayName, (int) installerSW.Elapsed.TotalSeconds);
                    _oip.Event(GlobalVariables.ProductName + " Installer", "", message, true, installerSW.ElapsedMilliseconds);
                    _log.Debug(message);
                    InstallerEnd(this, new InstallerInfoEventArgs(installer));
                    // Moves the progress window. With weights 100, 50 and 150, the second
                    // installer starts at tick 100 and the third at 150.
                    startingTick += installer.InstallTickCount;
                } //EOF loop
            

                // process archived installers
                foreach (var installer in AllInstallers.Except(installersToRun))
                {
                    // Installers that were not run only get their package copied, and an existing
                    // copy is kept because overwrite is false.
                    if (installer.ArchiveInstaller)
                        ArchiveInstaller(installer.FullPath, false);
                }


                // After a cancel the remaining installers never ran, so no feature is saved as installed.
                if (!cancelled && _settings.EnabledFeatures.Any())
                {
                    // Each enabled feature is stored as its own registry value.
                    SaveToRegistryInstalledFeatures(_settings.EnabledFeatures);
                }

                sw.Stop();
                _oip.Event(GlobalVariables.ProductName + " Installer", "", "InstallChain::ThreadProc finished.", true, sw.ElapsedMilliseconds);
            }
            catch (Exception ex)
            {
                _log.Error(ex);
                sw.Stop();
                _oip.Event(GlobalVariables.ProductName + " Installer", "", "InstallChain::ThreadProc error: " + ex.Message, false, sw.ElapsedMilliseconds);
                InstallFailed = true;
            }

            // Raised after success, cancel or failure alike; read InstallFailed to tell them
            // apart.
            ChainEnd(this, EventArgs.Empty);
        }

        /// <summary>
        /// Writes each feature name as a value set to true under a fixed HKLM key through
        /// Registry3264.TrySet. The debug line is written only when TrySet reports success; the
        /// callback logs a warning for a failed write.
        /// </summary>
        private static void SaveToRegistryInstalledFeatures(string[] features)
        {
            foreach (string feature in features)
            {
                if (Registry3264.TrySet(RegistryHive.LocalMachine,
                                        "SOFTWARE\\ValteMex\\FreeTools\\Features",
                                        feature,
                                        true,
                                        (ex) =>
                                        {
                                            _log.WarnFormat(
                                                "Could not save to registry feature installed state for '{0}'.",
                                                feature);
                                            return true;
                                        }))
                {
                    _log.DebugFormat("Saved to registry feature installed state for '{0}'.", feature);
                }
            }
        }

        /// <summary>
        /// Runs a single package according to its InstallerType. startingTick and totalTickCount
        /// place its own progress inside the overall bar. It throws on failure so that ThreadProc
        /// can decide whether to go on.
        /// </summary>
        private void ExecuteInstaller(InstallerInfo info, int startingTick, int totalTickCount)
        {
            _log.DebugFormat("Start Tick: {0}    Total Ticks: {1}    Install Range: {2}", startingTick, totalTickCount, info.InstallTickCount);
            // Lets the first progress report of this installer through, even when it is lower than
            // the previous installer's last value.
            _lastProgress = -1; // reset

            var parser = new CommandLineParser(_variablesManager);
            var fullPath = info.FullPath;
            var patchFullPath = info.PatchFullPath;

            // Archived installers run from their copy in the archive folder, which is overwritten
            // here; a patch is copied only when Patch is set.
            if (info.ArchiveInstaller)
            {
                fullPath = ArchiveInstaller(fullPath, true);
                if (!string.IsNullOrEmpty(info.Patch))
                    patchFullPath = ArchiveInstaller(patchFullPath, true);
            }

            // The pending rename list is cleared before the package runs and restored afterwards,
            // also when the package throws.
            object pendingRegistry = string.Empty;
            if (info.PostponePendingRenameFilesRegistry)
            {
                _log.DebugFormat("HKEY_LOCAL_MACHINE\\SYSTEM\\CurrentControlSet\\Control\\Session Manager\\PendingFileRenameOperations");
                // A null result is kept and is what the finally block writes back.
                pendingRegistry = Registry3264.LoadPendingFileRenameOperations();
                if (pendingRegistry == null)
                    _log.WarnFormat("Pending registry content returned null!");
                else
                    _log.DebugFormat("Returned: {0}", pendingRegistry.GetType());
                Registry3264.SavePendingFileRenameOperations(string.Empty);
            }

            try
            {
                switch (info.InstallerType)
                {
                    case InstallerType.WindowsInstaller:
                        // The executor's events are forwarded as this chain's events. Progress is
                        // remapped into the overall range.
                        var executor = new MsiExecutor(fullPath);
                        executor.MsiMessage += (s, e) => InstallMessage(this, e);
                        executor.FilesInUse += (s, e) => InstallFilesInUse(this, e);
                        executor.ProgressChanged += (s, e) => ProgressChangedHandler(e.Percent, startingTick, info.InstallTickCount, totalTickCount);
                        // Cancel is polled without waiting each time the MSI engine asks.
                        executor.QueryCancel += (s, e) => e.Cancel = _cancelEvent.WaitOne(0, false);

                        var commandLine = parser.Parse(info.CommandLine);

                        var newDatabaseInfo = MsiDatabaseInfo.FromMsiFile(fullPath);
                        // Looks up an installed product sharing the new package's UpgradeCode;
                        // null means nothing related is installed, which the helpers below treat
                        // as a fresh install.
                        var installedDatabaseInfo = MsiDatabaseInfo.FromInstalledProduct(newDatabaseInfo.UpgradeCode);

                        // With SkipSameVersion, a package whose upgrade code and first three
                        // version fields match the installed one is not run: no progress is
                        // reported and NeedsReboot is left unchanged.
                        if (info.SkipSameVersion && IsVersionEqual(newDatabaseInfo, installedDatabaseInfo))
                        {
                            _log.DebugFormat("Skipping same version.");
                        }
                        else
                        {
                            if (IsMsiSmallUpdateOrMinorUpgrade(newDatabaseInfo, installedDatabaseInfo))
                            {
                                // needed to make MSI believe that we have a different version than the installed one, so it can overwrite or modify it
                                commandLine += " REINSTALL=ALL REINSTALLMODE=vamus ";
                            }

                            // Suppresses any restart by Windows Installer itself; the need for one
                            // is read back from executor.RebootRequired below.
                            commandLine += " REBOOT=ReallySuppress ";

                            var culture = _variablesManager.Evaluate("InstallerCulture");
                            _log.DebugFormat("InstallerCulture is '{0}'",culture);
                            // Adds an embedded transform for a non-English InstallerCulture, or an
                            // empty string when none applies.
                            commandLine += GetTransformsString(fullPath, culture, GetEmbeddedTransforms);

                            // The flag's value is appended to the command line as it is, with no
                            // added separator.
                            if (!string.IsNullOrEmpty(_variablesManager.Evaluate("PseudoLocalesEnabledFlag")))
                            {
                                commandLine += _variablesManager.Evaluate("PseudoLocalesEnabledFlag");
                                _log.DebugFormat("PseudoLocalesEnabledFlag is '{0}'",
                                                 _variablesManager.Evaluate("PseudoLocalesEnabledFlag"));
                            }

                            // Uses the archived patch path when the installer was archived.
                            if (!string.IsNullOrEmpty(info.PatchFullPath))
                                commandLine += string.Format(" PATCH=\"{0}\" ",  patchFullPath);
                        
                            // True only when promotion is supported and the very same package
                            // (equal product and package codes) is already installed. After it
                            // runs, the stored configuration is brought in line with the current
                            // installation type.
                            var shouldUpdateInstallationType = info.SupportsPromotion && installedDatabaseInfo != null && newDatabaseInfo.ProductCode == installedDatabaseInfo.ProductCode && newDatabaseInfo.PackageCode == installedDatabaseInfo.PackageCode;
                        
                            executor.Execute(commandLine, shouldUpdateInstallationType);
                            if (shouldUpdateInstallationType)
                            {
                                var currentConfiguration = Registry3264.GetCurrentConfiguration();
                                var configuration = InstallationType.Evaluate(_variablesManager).ToString();
                                // The comparison ignores case, and the value is written in upper
                                // case only when it differs.
                                if (!configuration.Equals(currentConfiguration, StringComparison.OrdinalIgnoreCase))
                                {
                                    Registry3264.SetConfiguration(configuration.ToUpper(), null);
                                }
                            }

                            // Combined with OR, so one package asking for a reboot keeps the flag
                            // set for the rest of the chain.
                            NeedsReboot |= executor.RebootRequired;
                            _log.DebugFormat("Needs Reboot: {0}", NeedsReboot);
                        }
                        break;

                    case InstallerType.Executable:
                        var exeExecutor = new ExecutableInstallerExecutor(fullPath);
                        exeExecutor.ProgressChanged += (s, e) => ProgressChangedHandler(e.Percent, startingTick, info.InstallTickCount, totalTickCount);
                        var parsedCommandLine = parser.Parse(info.CommandLine);
                        exeExecutor.Execute(parsedCommandLine, info.ExpectedDurationInSeconds);
                        // Throws on an exit code that is not listed, so the reboot check below
                        // sees only valid codes.
                        ValidateExitCode(info, exeExecutor.ExitCode);

                        // Whether a valid exit code means a restart is decided by the installer's
                        // own configuration.
                        NeedsReboot |= info.ExitCodeRequiresReboot(exeExecutor.ExitCode);
                        _log.DebugFormat("Needs Reboot: {0}", NeedsReboot);
                        break;
                    // Payloads run nothing; they only go through the archive copy above.
                    case InstallerType.Payload:
                        break;

                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
            finally
            {
                if (info.PostponePendingRenameFilesRegistry)
                {
                    _log.DebugFormat("Setting HKEY_LOCAL_MACHINE\\SYSTEM\\CurrentControlSet\\Control\\Session Manager\\PendingFileRenameOperations content back.");
                    Registry3264.SavePendingFileRenameOperations(pendingRegistry);
                }
            }
        }

        /// <summary>
        /// Gets locale specific transform. If no locale specific transform is found string.Empty is returned.
        /// </summary>
        internal static string GetTransformsString(string installerFullPath,string locale, Func<string,IEnumerable<string>> GetEmbeddedTransformsFunc)
        {
            // Example: locale "de-DE" is lower-cased to "de-de" and, when the package embeds
            // "de-de.mst", the result is " TRANSFORMS=:de-de.mst ". The leading colon tells
            // Windows Installer that the transform is stored inside the package. A null or blank
            // locale, any locale starting with "en", a failed read or a missing transform all
            // return an empty string. The reader is passed in, so other code can supply its own
            // list of names.
            if(!string.IsNullOrWhiteSpace(locale))
            {
                locale = locale.ToLowerInvariant();
                if(!locale.StartsWith("en")) //if any transform work for English is not required
                {
                    var transformName = string.Format("{0}.mst", locale);
                    _log.DebugFormat("Checking '{0}' transform for installer '{1}'", transformName, installerFullPath);
                    var embeddedTransforms = GetEmbeddedTransformsFunc.Invoke(installerFullPath);
                    if(embeddedTransforms != null)
                    {
                        var hasTransform = embeddedTransforms.Any(s =>
                            transformName.Equals(s, StringComparison.OrdinalIgnoreCase));
                        _log.DebugFormat("embedded transforms:{0}", string.Join(";", embeddedTransforms));
                        if (!hasTransform)
                        {
                            return string.Empty;
                        }
                        return string.Format(" TRANSFORMS=:{0} ", transformName); //we have checked that transform exists, so we add it to extend msi
                    }
                    return string.Empty; //cannot find embedded transform
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Gets list of embedded transforms inside msi database.
        /// </summary>
        /// <param name="path">full path to msi database.</param>
        private static IEnumerable<string> GetEmbeddedTransforms(string path)
        {
            try
            {
                // The _Storages table lists the sub-storages embedded in the package. On any error
                // the exception is logged and null is returned, which GetTransformsString treats
                // as no transform.
                using (var db = new Database(path, DatabaseOpenMode.ReadOnly))
                {
                    return db.ExecuteQuery("SELECT `Name` FROM `_Storages`").Cast<string>(); //storage supports transforms and patches
                }
            }
            catch (Exception e)
            {
                _log.Error("Error occured on attempt to read embedded transforms.",e);
            }
            return null;
        }

        /// <summary>
        /// Only the revision field is dropped, so a change there alone counts as a small update
        /// once the package codes differ.
        /// </summary>
        private static bool IsMsiSmallUpdateOrMinorUpgrade(MsiDatabaseInfo fileDatabaseInfo, MsiDatabaseInfo installedDatabaseInfo)
        {
            if (installedDatabaseInfo == null)
                return false; // not installed

            var fileVersion = CloneWithoutRevision(fileDatabaseInfo.ProductVersion);
            var installedVersion = CloneWithoutRevision(installedDatabaseInfo.ProductVersion);


            if (fileDatabaseInfo.ProductCode == installedDatabaseInfo.ProductCode)
            {
                // same product code, compare only 3 number version
                if (fileVersion == installedVersion)
                {
                    // same version, so check package code, if they differ, then we are upgrading with
                    // another, small update
                    if (fileDatabaseInfo.PackageCode != installedDatabaseInfo.PackageCode)
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Unlike the check above, this one matches on the upgrade code, so a new product code with
        /// the same three version fields still counts as equal.
        /// </summary>
        private static bool IsVersionEqual(MsiDatabaseInfo fileDatabaseInfo, MsiDatabaseInfo installedDatabaseInfo)
        {
            if (installedDatabaseInfo == null)
                return false; // not installed

            var fileVersion = CloneWithoutRevision(fileDatabaseInfo.ProductVersion);
            var installedVersion = CloneWithoutRevision(installedDatabaseInfo.ProductVersion);

            if (fileDatabaseInfo.UpgradeCode == installedDatabaseInfo.UpgradeCode)
            {
                // The first three fields are compared, so 5.2.1 and 5.2.9 differ for SkipSameVersion.
                if (fileVersion == installedVersion)
                    return true;
            }

            return false;
        }
        /// <summary>
        /// Reads both sides itself, from the package file and from the installed product found by
        /// its upgrade code.
        /// </summary>
        private static bool IsMsiSmallUpdateOrMinorUpgrade(string installerFullPath)
        {
            var fileDatabaseInfo = MsiDatabaseInfo.FromMsiFile(installerFullPath);
            var installedDatabaseInfo = MsiDatabaseInfo.FromInstalledProduct(fileDatabaseInfo.UpgradeCode);

            return IsMsiSmallUpdateOrMinorUpgrade(fileDatabaseInfo, installedDatabaseInfo);
        }

        private static Version CloneWithoutRevision(Version original)
        {
            return new Version(original.Major, original.Minor, original.Build > 0 ? original.Build : 0, 0);
        }

        /// <summary>
        /// Reports a readable error through InstallMessage, then throws with the valid codes
        /// listed, so the failure reaches ThreadProc's IgnoreFailure handling.
        /// </summary>
        private void ValidateExitCode(InstallerInfo info, int exitCode)
        {
            if (!info.IsValidExitCode(exitCode))
            {
                string message;
                // This named installer gets a specific message for one known exit code; any other
                // invalid code gets the generic text.
                if (info.Name == NamedInstallers.SqlExpress && exitCode == -2053898239)
                {
                    // .NET 3.5 SP1 install has returned an error. The usual culprit is that Windows Update would like to reboot
                    // we give a specific warning for this scenario
                    message =
                        "Installation of SQL Server Express failed while installing .NET 3.5. Ensure that Windows Update does not require you to restart the computer. See Knowledge Base article http://www.valtemex.com/documentation/kbLoader.aspx?lang=en&kb=MT69737 to resolve this issue.";
                }
                else
                {
                    message = string.Format("Installation of {0} failed.  Invalid exit code: {1}.", info.DisplayName, exitCode);
                }
                InstallMessage(this, new MsiMessageEventArgs() { Message = message, MessageType = MsiMessageType.Error });

                var validExitCodes = string.Join(", ", info.ValidExitCodes.Select(x => x.ToString()).ToArray());
                message = string.Format("Exit code ({0}) is not one of the valid exit code for this installer. Valid Exit Codes are: {1}.", exitCode, validExitCodes);
                throw new ApplicationException(message);
            }            
        }

        /// <summary>
        /// Copies the package into the shared archive folder, keyed by file name only, and returns
        /// the new path. Packages with the same file name from different folders therefore share
        /// one archive path.
        /// </summary>
        private static string ArchiveInstaller(string originalPath, bool overwriteExisting)
        {
            var zipFolder = InstallerSettings.InstallerArchiveFolder;

            if (!Directory.Exists(zipFolder))
            {
                _log.DebugFormat("Creating installer directory at {0}", zipFolder);
                Directory.CreateDirectory(zipFolder);
            }

            var fileName = Path.GetFileName(originalPath);

            var newLocation = Path.Combine(zipFolder, fileName);

            if (overwriteExisting || !File.Exists(newLocation))
            {
                _log.DebugFormat("Copying {0} to new location of {1}", fileName, newLocation);
                File.Copy(originalPath, newLocation, true);
            }
            else
            {
                _log.DebugFormat("File {0} already exists at {1}", fileName, newLocation);
            }

            return newLocation;
        }

        /// <summary>
        /// Reports only increases, so a package that goes back in its own percentage never moves
        /// the overall bar backwards.
        /// </summary>
        private void ProgressChangedHandler(int installPercentage, int startingTick, int tickCount, int overallTotalTickCount)
        {
            var calculatedPercentage = CalculatePercentage(installPercentage, startingTick, tickCount, overallTotalTickCount);

            if (calculatedPercentage > _lastProgress)
            {
                _lastProgress = calculatedPercentage;
                ProgressUpdate(this, new ProgressUpdateEventArgs(calculatedPercentage));
            }
        }

        /// <summary>
        /// Example: weight 50 at 40 percent, starting tick 100 and total 300 gives (50*0.4 + 100) /
        /// 300 * 100 = 40. The result is truncated toward zero by the int cast.
        /// </summary>
        private static int CalculatePercentage(int installPercentage, int startingTick, int tickCount, int overallTotalTickCount)
        {
            return (int) ((((tickCount*(installPercentage/100.00)) + startingTick)/overallTotalTickCount*100));
        }

        /// <summary>
        /// Runs the pre-install actions sorted by Order. A command whose ActionName is in
        /// skipActionNames is skipped. The first command with a non-zero exit code stops the run
        /// and makes this return false. Other actions are executed without any result being
        /// checked. Requires LoadFromXml first.
        /// </summary>
        public bool ProcessPreInstallerActions(string[] skipActionNames)
        {

            var parser = new CommandLineParser(_variablesManager);

            foreach (var action in _preInstallActions.OrderBy(x=>x.Order))
            {
                var command = action as InstallActionCommand;

                
                // command actions need arguments parsed, they may have error codes to deal with
                if(command != null)
                {
                    // Commands evaluate their arguments with this parser, which reads the shared
                    // variables.
                    command.CommandLineParser = parser;

                    if (!String.IsNullOrEmpty(command.ActionName) && skipActionNames.Contains(command.ActionName))
                    {
                        continue;
                    }

                    OrionImprovement.OipClient.Instance.Event(GlobalVariables.ProductName + " Installer", "ProcessPreInstallActions", command.ActionName, true, 0);
                    var exitCode = command.Execute();
                    if (exitCode != 0)
                    {
                        OrionImprovement.OipClient.Instance.Event(GlobalVariables.ProductName + " Installer", "ProcessPreInstallActions Failed", string.Format("exit code {0}", exitCode), false, 0);
                        return false;
                    }
                    continue;
                } //EOF command actions are special

                // just execute whatever we need to do..
                action.Execute();
            }

            return true;
        }

        /// <summary>
        /// Runs the post-install actions sorted by Order. Commands are filtered by their
        /// BeforeReboot phase, while other actions have no phase and run on every call. A failing
        /// command is only reported and never stops the loop.
        /// </summary>
        public void ProcessPostInstallerActions(bool beforeReboot, bool rebootAtEnd, string installPath, string[] skipActions)
        {

            var parser = new CommandLineParser(_variablesManager);

            foreach (var action in _postInstallActions.OrderBy(x=>x.Order))
            {
                var command = action as InstallActionCommand;
                // command actions need arguments parsed, they may have error codes to deal with
                if(command != null)
                {
                    if (beforeReboot == command.BeforeReboot)
                    {
                        command.CommandLineParser = parser;

                        // A command runs now unless the chain reboots at the end and the command
                        // does not wait for completion, or its name is in skipActions. In both
                        // cases it is registered as a RunOnce entry instead.
                        if ((!rebootAtEnd || command.WaitForCompletion) && !skipActions.Contains(command.ActionName))
                        {
                            OrionImprovement.OipClient.Instance.Event(GlobalVariables.ProductName + " Installer", "ProcessPostInstallActions", command.ActionName, true, 0);
                            int exitCode;
                            try
                            {
                                exitCode = command.Execute();
                            }
                            catch (Exception ex)
                            {
                                // A command that can't be started fails like one with a non-zero exit code.
                                _log.Error(ex);
                                exitCode = -1;
                            }
                            if (exitCode != 0)
                            {
                                OrionImprovement.OipClient.Instance.Event(GlobalVariables.ProductName + " Installer", "ProcessPostInstallActions Failed", string.Format("exit code {0}", exitCode), false, 0);
                            }
                        }
                        else
                        {
                            // Uses the file name and arguments the parser produced, with
                            // installPath passed along.
                            _log.InfoFormat("Adding Run Once Key for command: {0}  arguments: {1}", command.ParsedFileName, command.ParsedCommandLine);
                            RebootHelper.AddRunOnceKey(command.ParsedFileName, command.ParsedCommandLine, installPath);
                        }
                    }
                    continue;
                } //EOF command actions are special

                // just execute whatever we need to do..
                action.Execute();
            }
        }

        #endregion
    }
}
