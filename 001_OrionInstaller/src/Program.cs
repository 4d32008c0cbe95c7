/*
 * Entry point of a Windows Forms installer. Main sets up logging, a session ID, the telemetry
 * client and the UI culture, then registers crash handlers. CreateWizard reads the install
 * manifest, merging a bundle manifest first when one is present, and builds settings and an
 * install chain from it. If the chain needs a reboot, or the pre-install actions fail, no wizard
 * is returned and no GUI runs. Otherwise the chain is built a second time and the wizard runs on
 * the UI thread. Telemetry events are sent on every path and flushed when Main finishes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml.Linq;
using log4net;
using OrionInstallerLib;
using OrionInstallerLib.OrionImprovement;
using OrionInstallerLib.PreInstall;
using OrionInstallerLib.Utils;
using OrionInstallerLib.Variables;

namespace OrionInstaller
{
    /// <summary>
    /// Holds the values the whole installer run shares: the chosen UI culture, the session ID and
    /// the product name.
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// The logger is named after the declaring type, read through reflection.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Set at the end of SetThreadCulture to the culture name the thread ends up with,
        /// including the en-US fallback.
        /// </summary>
        public static string CurrentUIculture;
        /// <summary>
        /// Filled in Main before CreateWizard runs, then copied into the settings and passed on as
        /// the /SessionID= variable.
        /// </summary>
        private static string _sessionID;
        /// <summary>
        /// Stays null until CreateWizard loads the settings. Events sent before that get the
        /// category " Installer", because concatenating null adds nothing.
        /// </summary>
        public static string ProductName { get; set; }

        [STAThread]
        private static void Main(string[] args)
        {
            // Taken before any setup, so the elapsed time reported at the end covers
            // configuration, wizard creation and the whole GUI session.
            DateTime startTime = DateTime.Now;
            try
            {
                LogConfiguration.LoadLogConfig();
                log.DebugFormat("Program start");
                if (log.IsDebugEnabled)
                {
                    log.DebugFormat("Command Line: {0}", string.Join(", ", args));
                }

                // Without a session ID on the command line, a fresh GUID in "N" format (32 hex
                // digits, no hyphens) is used, so telemetry always has an ID to group events.
                _sessionID = InstallerSettings.ReadSessionID(args);
                if (string.IsNullOrWhiteSpace(_sessionID))
                {
                    _sessionID = Guid.NewGuid().ToString("N");
                    log.WarnFormat("No Session ID provided in command line, generating a new Session ID: '{0}'.", _sessionID);
                }

                // The client must be initialised here, before any other OipClient.Instance call,
                // including those in the exception handlers.
                OipClient.Initialize(_sessionID);
                OipClient.Instance.CollectSystemDescription();
                string startedMessage = string.Format("The Installer has been initiated. UTC Time: {0:u}, Local Time: {1:u}.", startTime.ToUniversalTime(), startTime.ToLocalTime());
                string version = Assembly.GetExecutingAssembly().GetName().Version.ToString();

                // The culture is set before the wizard is built, so manifest error messages and
                // page text load in the chosen language.
                SetThreadCulture();
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                // All three handlers are registered before the wizard is created, so failures
                // during wizard creation and inside the message loop are logged and reported.
                AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
                TaskScheduler.UnobservedTaskException += OnUnobservedTaskException;
                Application.ThreadException += Application_ThreadException;

                // Returns null when a reboot is needed, when the pre-install actions fail, or when
                // an exception was already reported. In all three cases no GUI starts.
                InstallWizardSheet wizard = CreateWizard(args);
                OipClient.Instance.Event(ProductName + " Installer", "Version", version, true, 0L);
                OipClient.Instance.Event(ProductName + " Installer", "Started", startedMessage, true, 0L);
                OipClient.Instance.Event(ProductName + " Installer", "AssemblyLocationInfo", ProgramExecutionHelper.GetAssemblyLocationInfo(), true, 0L);
                OipClient.Instance.Event(ProductName + " Installer", "EnumerateExecutionChainInfo", ProgramExecutionHelper.GetAssemblyExecutionChainInfo(), true, 0L);

                if (wizard != null)
                {
                    wizard.UpdateTextInControls();
                    log.DebugFormat("Starting GUI");
                    Application.Run(wizard);
                }
            }
            catch (Exception ex)
            {
                string message = "Exception: " + ex.Message;
                log.Fatal(message, ex);
                OipClient.Instance.Event(ProductName + " Installer", "", message, false, 0L);
                ProcessInstallerException(ex);
            }

            // Runs after both normal and failed runs. For example, a start at 10:00:00 and an end
            // at 10:05:30 report an elapsed time of 0:05:30.
            DateTime endTime = DateTime.Now;
            TimeSpan elapsed = endTime - startTime;
            string completedMessage = string.Format("The Installer has completed. UTC Time: {0:u}, Local Time: {1:u}, Elapsed Time: {2:g}.", endTime.ToUniversalTime(), endTime.ToLocalTime(), elapsed);
            OipClient.Instance.Event(ProductName + " Installer", "Completed", completedMessage, true, 0L);
            // Sends any queued events. It is the last call of the process.
            OipClient.Instance.FinishEventsTransmission();
        }

        /// <summary>
        /// Picks the UI culture. The order is the saved locale, then the thread's current UI
        /// culture, then the first installed satellite locale that the chosen name starts with, and
        /// finally en-US.
        /// </summary>
        private static void SetThreadCulture()
        {
            try
            {
                // A non-empty saved locale is also written back as a reserve setting before it is
                // used.
                string savedLocale = Registry3264.LoadLocaleConfiguration();
                if (!string.IsNullOrEmpty(savedLocale))
                {
                    Registry3264.SaveLocaleReserveConfiguration(savedLocale);
                }

                string locale = savedLocale ?? Thread.CurrentThread.CurrentUICulture.TextInfo.CultureName;
                log.DebugFormat("Orion Preferred Locale: {0}", locale);
                // The comparison is a prefix match that ignores case. A preferred "de-AT" matches
                // an installed "de" folder. With several matches, the first folder in directory
                // enumeration order wins.
                string matchingLocale = GetInstalledLocales().FirstOrDefault(installedLocale => locale.StartsWith(installedLocale, StringComparison.OrdinalIgnoreCase));
                log.DebugFormat("Installed Locale Matching Preferred Local: {0}", matchingLocale);
                CultureInfo culture = !string.IsNullOrEmpty(matchingLocale) ? new CultureInfo(matchingLocale) : new CultureInfo("en-US");
                log.DebugFormat("The default locale to us (until user picks one): {0}", culture.Name);
                Thread.CurrentThread.CurrentUICulture = culture;
            }
            catch (Exception ex)
            {
                log.Error("Unable to set the culture.  Defaulting to en-US.", ex);
                Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");
            }

            CurrentUIculture = Thread.CurrentThread.CurrentUICulture.TextInfo.CultureName;
        }

        /// <summary>
        /// Sets a manual-reset named event. It stays signalled, so any process that waits on a
        /// system-wide event with the same name is released even if it starts waiting later. The
        /// 500 ms sleep pauses the caller after signalling.
        /// </summary>
        public static void HideSplashScreen()
        {
            EventWaitHandle signalInstallerReady = new EventWaitHandle(false, EventResetMode.ManualReset, "OrionInstallerReady_60ABABEA-3013-4F46-9E08-A1BF2D16A969");
            signalInstallerReady.Set();
            Thread.Sleep(500);
        }

        /// <summary>
        /// Builds the wizard, or returns null. Settings are loaded from the manifest and then
        /// changed, in order, by command line arguments, by the app config and by the session ID.
        /// Pre-install actions run between two builds of the install chain.
        /// </summary>
        private static InstallWizardSheet CreateWizard(string[] args)
        {
            try
            {
                string manifestPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "InstallManifest.config");
                string bundleManifestPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ManifestPaths.DefaultPath);
                bool isBundle = false;
                // When the bundle manifest file exists, the combiner merges the manifests and
                // saves the result as CompoundInstallManifest.config, which is loaded instead of
                // InstallManifest.config. The bundle case also limits settings to minimal version
                // checks.
                if (File.Exists(bundleManifestPath))
                {
                    log.DebugFormat("Found {0}. Assuming this is AP bundle installation.", ManifestPaths.DefaultPath);
                    ManifestCombiner combiner = new ManifestCombiner();
                    combiner.Merge();
                    manifestPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CompoundInstallManifest.config");
                    combiner.Save(manifestPath);
                    isBundle = true;
                }

                log.DebugFormat("Loading manifest from {0}", manifestPath);
                XDocument doc = XDocument.Load(manifestPath);
                // An empty document with no root element cannot describe an install, so this is
                // reported and thrown. The catch below turns it into an error box and a null
                // result.
                if (doc.Root == null)
                {
                    string message = "Invalid install manifest. Unable to read root node from " + manifestPath;
                    log.Fatal(message);
                    OipClient.Instance.Event("FreeTool Standalone Installer", "Failure", message, false, 0L);
                    throw new ApplicationException(string.Format(TextContent.ErrorMessageBox_InvalidInstallerManifest, manifestPath));
                }

                VariablesManager variablesManager = new VariablesManager();
                InstallerSettings settings = new InstallerSettingsProvider().LoadFromXml(doc.Root, variablesManager);
                ProductName = settings.InstallName;
                // Starts a background DNS lookup that sets IsConnectedToInternet later. The flag
                // can still hold its initial value while the following steps run.
                CheckInternetConnectionAsync(settings);
                settings.UpdateFromCommandLine(args);
                settings.UpdateFromAppConfig();
                settings.SessionID = _sessionID;
                settings.CheckMinimalVersionsOnly = isBundle;

                // Unless pseudo locales are enabled, a UI culture that appears in the
                // pseudo-locale list is replaced with en-US.
                if (!settings.IsPseudoLocalesEnabled && InstallerSettings.PseudoLocales.Contains(Thread.CurrentThread.CurrentUICulture.TextInfo.CultureName))
                {
                    log.Info("Installer running on locale that was used for pseudolocales, swtching to en-US.");
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");
                }

                if (settings.IsSilentInstall)
                {
                    string message = "Install running in silent mode";
                    log.Info(message);
                    OipClient.Instance.Event(ProductName + " Installer", "", message, true, 0L);
                }

                if (settings.IsPseudoLocalesEnabled)
                {
                    log.Info("Install running with pseudo locales enabled");
                }

                // This first chain is used only to check for a pending reboot and to run the
                // pre-install actions.
                InstallChain installChain = CreateInstallChain(args, variablesManager, settings, doc);
                if (installChain.NeedsReboot)
                {
                    HideSplashScreen();
                    // args[0] is passed as the executable to run again after the reboot.
                    SetupRestartOnReboot(settings.InstallName, args[0]);
                    string message = "Install restarting from reboot";
                    log.Info(message);
                    OipClient.Instance.Event(ProductName + " Installer", "", message, true, 0L);
                    return null;
                }

                log.InfoFormat("Running PreInstall Actions");
                // A false result ends setup with no wizard. The splash screen is still hidden so
                // it does not stay on screen.
                if (!installChain.ProcessPreInstallerActions(settings.SkipActions))
                {
                    HideSplashScreen();
                    string message = "Running PreInstall Actions failed";
                    log.InfoFormat(message);
                    OipClient.Instance.Event(ProductName + " Installer", "", message, true, 0L);
                    return null;
                }

                // The chain is built again from the same manifest after the pre-install actions
                // have run. The wizard gets this second chain, and the install type is updated
                // from the command line only afterwards.
                installChain = CreateInstallChain(args, variablesManager, settings, doc);
                settings.UpdateInstallTypeFromCommandLine(args);

                // Only with debug logging on, the installer counts and each allowed installer's
                // enabled state and versions are both logged and sent as telemetry.
                if (log.IsDebugEnabled)
                {
                    string message = string.Format("{0} Installers found in Install Chain.", installChain.AllInstallers.Count());
                    log.Debug(message);
                    OipClient.Instance.Event(ProductName + " Installer", "", message, true, 0L);
                    message = string.Format("{0} Installers in Install Chain are allowed to run.", installChain.InstallersAllowedToRun.Count());
                    log.Debug(message);
                    OipClient.Instance.Event(ProductName + " Installer", "", message, true, 0L);
                    foreach (InstallerInfo installer in installChain.InstallersAllowedToRun)
                    {
                        string msiVersion = installer.Version == null ? string.Empty : string.Format(", MSI ver.: {0}", installer.Version);
                        string installedVersion = installer.VersionInstalled == null ? string.Empty : string.Format(", installed ver.: {0}", installer.VersionInstalled);
                        message = string.Format("   {0} (enabled: {1}{2}{3})", installer.DisplayName, installer.Enabled.Evaluate(variablesManager), msiVersion, installedVersion);
                        log.Debug(message);
                        OipClient.Instance.Event(ProductName + " Installer", "", message, true, 0L);
                    }
                }

                // The splash screen is hidden only after the wizard object exists, just before it
                // is returned to Main.
                InstallWizardSheet wizard = new InstallWizardSheet(installChain, settings, variablesManager);
                HideSplashScreen();
                return wizard;
            }
            catch (Exception ex)
            {
                string message = "Exception: " + ex.Message;
                log.Fatal(message, ex);
                OipClient.Instance.Event(ProductName + " Installer", "", message, false, 0L);
                ProcessInstallerException(ex);
            }

            // Reached only when the catch block has already shown the error.
            return null;
        }

        /// <summary>
        /// Builds a chain from the manifest root and the command line, then sets the switches that
        /// the chain's installers can reference. Each switch is its command-line text when the
        /// setting is on, or an empty string when off. For example, a silent install sets
        /// SilentInstallFlag to "/S".
        /// </summary>
        private static InstallChain CreateInstallChain(string[] args, VariablesManager variablesManager, InstallerSettings settings, XDocument doc)
        {
            InstallChain installChain = new InstallChain(settings, variablesManager, OipClient.Instance);
            installChain.LoadFromXml(doc.Root);
            installChain.UpdateFromCommandLine(args);
            installChain.SetInstallerVariable("SilentInstallFlag", settings.IsSilentInstall ? "/S" : string.Empty);
            installChain.SetInstallerVariable("PseudoLocalesEnabledFlag", settings.IsPseudoLocalesEnabled ? " PSEUDOLOCALES=TRUE " : string.Empty);
            installChain.SetInstallerVariable("LanguageSelectionHiddenFlag", settings.IsLanguageSelectionHidden ? "/NoLanguageSelection" : string.Empty);
            installChain.SetInstallerVariable("ADTestsDisabled", settings.IsADTestsDisabled ? "/NoTests" : string.Empty);
            installChain.SetInstallerVariable("ADTestsIgnored", settings.IsADTestsIgnored ? "/IgnoreTestResults" : string.Empty);
            installChain.SetInstallerVariable("NoConfigWizard", settings.DontExecuteConfigurationWizardVariable ? "/NoConfigWizard" : string.Empty);
            installChain.SetInstallerVariable("SessionID", string.Format("/SessionID={0}", settings.SessionID));
            installChain.AddInstallerVariable("InstallerArchiveFolder", InstallerSettings.InstallerArchiveFolder);
            return installChain;
        }

        /// <summary>
        /// Runs the check on a thread-pool task without waiting. The continuation runs only when
        /// the task faults (it excludes both completion and cancellation) and logs the exception,
        /// so nothing is left unobserved.
        /// </summary>
        private static void CheckInternetConnectionAsync(InstallerSettings settings)
        {
            Task.Factory.StartNew(() => IsConnectedToInternet(settings))
                .ContinueWith(task => log.InfoFormat("Error checking internet connection.\r\n{0}", task.Exception),
                    TaskContinuationOptions.NotOnRanToCompletion | TaskContinuationOptions.NotOnCanceled | TaskContinuationOptions.ExecuteSynchronously);
        }

        /// <summary>
        /// A lookup that returns at least one address counts as connected. A failed lookup is
        /// logged at debug level and counts as not connected.
        /// </summary>
        private static void IsConnectedToInternet(InstallerSettings settings)
        {
            try
            {
                IPHostEntry hostEntry = Dns.GetHostEntry("www.vendor.example");
                settings.IsConnectedToInternet = hostEntry.AddressList.Any();
            }
            catch (Exception ex)
            {
                log.DebugFormat("Could not resolve '{0}'.\r\n{1}", "www.vendor.example", ex);
                settings.IsConnectedToInternet = false;
            }

            log.InfoFormat(settings.IsConnectedToInternet ? "Current machine is connected to internet." : "Current machine is not connected to internet, some functionality will be disabled.");
        }

        /// <summary>
        /// Copies the RunOnce helper into a folder under the common application data folder,
        /// overwriting any older copy. It then registers the installer executable to run once at
        /// the next logon and asks the user whether to restart now.
        /// </summary>
        private static void SetupRestartOnReboot(string installName, string selfExtractingExeInstaller)
        {
            log.InfoFormat("The -REBOOT flag was passed in.  We need to reboot before we continue.");
            string installersFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "ValteMex\\Installers");
            if (!Directory.Exists(installersFolder))
            {
                Directory.CreateDirectory(installersFolder);
            }

            string sourceHelper = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "InstallHelper.RunOnce.exe");
            string targetHelper = Path.Combine(installersFolder, "InstallHelper.RunOnce.exe");
            log.DebugFormat("Copying {0} to {1}.", sourceHelper, targetHelper);
            File.Copy(sourceHelper, targetHelper, true);

            log.DebugFormat("Set up Run on Reboot to call {0}", selfExtractingExeInstaller);
            RebootHelper.AddRunOnceKey(selfExtractingExeInstaller, string.Empty, installersFolder);
            // The default button is the second one (No), so pressing Enter does not reboot.
            // Answering No leaves the RunOnce entry in place for a later restart.
            if (MessageBox.Show(string.Format(TextContent.Message_MustRestart, installName), installName, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
            {
                RebootHelper.RebootComputer();
            }
        }

        /// <summary>
        /// Marks the exception as observed, so the runtime's unobserved-task-exception policy
        /// cannot end the process. The exception is still logged and reported.
        /// </summary>
        [SecurityCritical]
        [HandleProcessCorruptedStateExceptions]
        private static void OnUnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs args)
        {
            log.ErrorFormat("Caught Unobserved Task Exception in application handler, setting it to Observed to prevent it from killing the process.\r\n{0}", args.Exception);
            args.SetObserved();
            string message = "Unhandled Task Exception: " + args.Exception.Message;
            OipClient.Instance.Event(ProductName + " Installer", "", message, false, 0L);
        }

        /// <summary>
        /// ExceptionObject can be something other than an Exception. In that case it is wrapped in
        /// a new Exception whose message records the object and whether the runtime is terminating,
        /// so the shared handler always receives an Exception.
        /// </summary>
        [SecurityCritical]
        [HandleProcessCorruptedStateExceptions]
        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Exception appError = e.ExceptionObject as Exception;
            if (appError == null)
            {
                appError = new Exception(string.Format("Application is terminating: {0}, got non-exception error object: {1}", e.IsTerminating, e.ExceptionObject));
            }

            OnUnhandledException(appError);
        }

        /// <summary>
        /// Catches exceptions thrown on the Windows Forms UI thread and sends them through the same
        /// path as AppDomain-level failures.
        /// </summary>
        private static void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
        {
            OnUnhandledException(e.Exception);
        }

        /// <summary>
        /// Events are flushed before the error box is shown. A transmission failure is only logged,
        /// so the box still appears.
        /// </summary>
        private static void OnUnhandledException(Exception appError)
        {
            log.ErrorFormat("Unhandled Exception.\r\n{0}", appError);
            string message = "Unhandled Exception: " + appError.Message;
            OipClient.Instance.Event(ProductName + " Installer", "", message, false, 0L);
            try
            {
                OipClient.Instance.FinishEventsTransmission();
            }
            catch (Exception ex)
            {
                log.ErrorFormat("Couldn't transmit OIP events.\r\n{0}", ex);
            }

            ProcessInstallerException(appError);
        }

        private static void ProcessInstallerException(Exception ex)
        {
            ErrorMessageBox.Show(ex);
        }

        /// <summary>
        /// Lists the subfolders of the base directory whose names are valid culture names and that
        /// contain the entry assembly's satellite resource DLL. An empty list makes
        /// SetThreadCulture fall back to en-US.
        /// </summary>
        private static IEnumerable<string> GetInstalledLocales()
        {
            string resourceFileName = Assembly.GetEntryAssembly().GetName().Name + ".resources.dll";
            string baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
            List<string> locales = new List<string>();
            log.DebugFormat("Available Installed Locales found at ({0}):", baseDirectory);
            foreach (string directory in Directory.GetDirectories(baseDirectory))
            {
                DirectoryInfo directoryInfo = new DirectoryInfo(directory);
                if (IsValidLocale(directoryInfo.Name) && directoryInfo.GetFiles(resourceFileName).Length != 0)
                {
                    locales.Add(directoryInfo.Name);
                    log.DebugFormat("    {0}", directoryInfo.Name);
                }
            }

            return locales;
        }

        /// <summary>
        /// An empty name is rejected before the lookup, because an empty string would resolve to
        /// the invariant culture. A name the runtime cannot resolve throws, and the exception is
        /// turned into false.
        /// </summary>
        private static bool IsValidLocale(string locale)
        {
            if (string.IsNullOrEmpty(locale))
            {
                return false;
            }

            try
            {
                CultureInfo.GetCultureInfo(locale);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
