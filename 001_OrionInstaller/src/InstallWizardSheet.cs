/*
 * Builds the installer wizard and steers its navigation. The constructor creates the managers the
 * pages share and copies any previous install path into the settings. It then adds either a single
 * stop page, when the install cannot or need not proceed, or the normal pages in order, skipping
 * those whose condition is false. The finished page is kept in a field so cancel and failure can
 * reuse it in a canceled or failed state. On silent installs, every page activation clicks the
 * accept button to move on without input.
 */
using log4net;
using Microsoft.Win32;
using OrionInstallerLib;
using OrionInstallerLib.OrionImprovement;
using OrionInstallerLib.Variables;
using Wizard.UI;
using System.Reflection;
using System.Windows.Forms;
using System;
using System.Linq;

namespace OrionInstaller
{
    public partial class InstallWizardSheet : WizardSheet
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly InstallChain _chain;
        private readonly FinishedPage _finishedPage;
        private readonly InstallerSettings _settings;

        public InstallWizardSheet(InstallChain chain, InstallerSettings settings, VariablesManager variablesManager)
        {
            _chain = chain;
            _settings = settings;

            InitializeComponent();

            var expressInstallManager = new ExpressInstallManager(_chain, _settings);
            var dpiWinPcapInstallManager = new DPIWinPcapInstallManager(_chain, _settings);
            var upgradeManager = new UpgradeManager(settings.MinimumCoreVersionOverride,
                                                    settings.MinimumCoreVersionErrorMessage,
                                                    chain, settings.CheckMinimalVersionsOnly, Program.ProductName);
            var systemInformation = new OrionInstallerLib.SystemInformation();

            var isIisInstalled = systemInformation.IsIISInstalled;
            // The installation type counts as poller-only when it evaluates to NPMCP or NPMCP_NTA;
            // that case skips the IIS page even when IIS is missing.
            var isPollerOnlyInstall = _settings.InstallationType.Evaluate(variablesManager) == OrionInstallerLib.InstallationType.InstallationEnumType.NPMCP ||
                                      _settings.InstallationType.Evaluate(variablesManager) == OrionInstallerLib.InstallationType.InstallationEnumType.NPMCP_NTA;

            OipEvent($"{Program.ProductName} Installer", "InstallWizardSheet.Initialize", $"InstallWizardSheet constructor. Is IIS Installed: {isIisInstalled} Is Poller Only Install: {isPollerOnlyInstall}", true, 0);

            OipEvent($"{Program.ProductName} Installer", "InstallWizardSheet.Initialize", $"Installer Contains SQL Express(Eval/FullWithSQL): {expressInstallManager.IsExpressInstallAvailable}", true, 0);

            // The path is copied before any page is built, so the pages created below receive
            // settings that already hold it.
            if ( upgradeManager.PreviousInstallPath != null )
            {
                _settings.InstallPath = upgradeManager.PreviousInstallPath;
            }

            // A stop page is the wizard's only page.
            var stopPage = GetStopPage( upgradeManager, variablesManager, expressInstallManager );
            // When a stop page is returned, the constructor ends here and _finishedPage stays
            // null, which OnQueryCancel checks.
            if ( stopPage != null )
            {
                AddPage( stopPage );
                return;
            }

            // Pages are shown in the order they are added. The second AddPage argument decides
            // inclusion: both language pages are left out when IsLanguageSelectionHidden is true,
            // and the IIS page appears only when IIS is missing and the install is not
            // poller-only.
            AddPage( new WelcomePage( _settings ) );
            AddPage( new LanguageSelectionPage( _settings ), !_settings.IsLanguageSelectionHidden );
            AddPage( new LanguageSelectionBlocked( _settings ), !_settings.IsLanguageSelectionHidden );
            AddPage( new EulaPage( _settings ) );
            AddPage( new IISNotInstalledPage(), !isIisInstalled && !isPollerOnlyInstall );

            AddPage( new ChoosePathPage( _settings ), true );
            // After the path page, whose path the express install uses.
            AddPage( new ExpressInstallPage( _settings, _chain, expressInstallManager ), expressInstallManager.IsExpressInstallAvailable );
            // The DPI page is told whether a previous install path exists, and it appears only
            // when its manager asks for a confirmation screen.
            AddPage( new DPIWinPcapInstallPage( dpiWinPcapInstallManager, upgradeManager.PreviousInstallPath != null ), dpiWinPcapInstallManager.ShowConfirmationScreen );

            AddPage( new ReadyToInstallPage( _settings ) );
            AddPage( new InstallProgressPage( _settings, _chain, upgradeManager ) );
            
            // The finished page is also stored in a field so OnQueryCancel and ShowFailurePage can
            // switch it to its canceled or failed form.
            AddPage( _finishedPage = new FinishedPage( _settings, _chain) );
        }

        /// <summary>
        /// Forwards to the shared OipClient telemetry instance.
        /// </summary>
        private void OipEvent(string type, string name, string message, bool success, int durationms)
        {
            OipClient.Instance.Event(type, name, message, success, durationms);
        }

        /// <summary>
        /// True only when the chain holds an installer with exactly this display name, both its
        /// Version and VersionInstalled are known, and its Version is not newer than the installed
        /// one. For example, 12.0 against an installed 12.0 or 12.1 gives true. GetStopPage then
        /// shows the nothing-to-do page.
        /// </summary>
        private bool IsOlderNPMInstallation
        {
            get
            {
                //use  InstallerInfo x.DisplayName == "ValteMex Orion Network Performance Monitor" versus string.Equal as DisplayName might be localized.
                var npmInstaller = _chain.AllInstallers.FirstOrDefault(x => x.DisplayName == "ValteMex Orion Network Performance Monitor");
                return npmInstaller != null && npmInstaller.Version != null && npmInstaller.VersionInstalled != null
                       && npmInstaller.Version <= npmInstaller.VersionInstalled;
            }
        }

        /// <summary>
        /// Returns the "nothing to do" page when no installer needs to run or NPM is already
        /// current, an error page when the installed core product is older than the minimum, the
        /// machine's FIPS policy is on or WSUS is installed, and null otherwise.
        /// </summary>
        private WizardPage GetStopPage(UpgradeManager upgradeManager,
                                       VariablesManager variablesManager,
                                       ExpressInstallManager expressInstallManager)
        {
            // The checks run in this order and the first match wins; each one logs a failed OIP
            // event naming the page it returns.
            if (!_chain.HasInstallersToRun || IsOlderNPMInstallation)
            {
                OipEvent("Initializing", "InstallWizardSheet", $"ErrorPageNothingToDo: Has Installers to Run: {_chain.HasInstallersToRun} IsOlderNPMInstallation: {IsOlderNPMInstallation}", false, 0);
                return new ErrorPageNothingToDo( _settings.InstallName );
            }

            if (upgradeManager.IsCoreVersionTooOld)
            {
                OipEvent("Initializing", "InstallWizardSheet", "ErrorPage: " + upgradeManager.MinimumCoreVersionErrorMessage, false, 0);
                return new ErrorPage { ErrorText = upgradeManager.MinimumCoreVersionErrorMessage };
            }

            var systemInformation = new OrionInstallerLib.SystemInformation();
            if (systemInformation.IsFipsEnabled)
            {
                OipEvent("Initializing", "InstallWizardSheet", "ErrorPageFipsNotSupported", false, 0);
                return new ErrorPageFipsNotSupported( _settings.InstallName );
            }

            if (systemInformation.IsWsusInstalled)
            {
                OipEvent("Initializing", "InstallWizardSheet", "ErrorPageWSUSDetected", false, 0);
                return new ErrorPageWSUSDetected( _settings.InstallName );
            }

            return null;
        }

        private void AddPage( WizardPage page )
        {
            AddPage( page, true );
        }

        private void AddPage( WizardPage page, bool allowPageToBeAdded )
        {
            if ( allowPageToBeAdded )
            {
                Pages.Add( page );
            }
        }

        #region Overrides

        /// <summary>
        /// On the finished page, or a stop page, cancel simply closes the wizard; anywhere else the
        /// user is asked to confirm first, with No as the default.
        /// </summary>
        protected override void OnQueryCancel( System.ComponentModel.CancelEventArgs e )
        {
            // Returning without setting e.Cancel lets the cancel go ahead.
            if ( GetActivePage() == _finishedPage || _finishedPage == null )
            {
                return;
            }

            OipEvent($"{Program.ProductName} Installer", "Cancel Requested", "The Installer has been requested to cancel by the user.", false, 0);

            string message = string.Format( TextContent.OINSTDATA_VB1_1, _settings.InstallName );
            if ( MessageBox.Show( this, message, Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2 ) 
                 == DialogResult.No )
            {
                e.Cancel = true;
                return;
            }
            // After the user confirms, the base handler can still veto the cancel. If it does not,
            // e.Cancel is set anyway, so the wizard stays open and shows the finished page in its
            // canceled state instead of closing.
            base.OnQueryCancel( e );
            if ( e.Cancel )
            {
                return;
            }
            e.Cancel = true;

            _finishedPage.SetCanceledPage();
            OipEvent($"{Program.ProductName} Installer", "Canceled", "The Installer has been canceled by the user.", false, 0);
            SetActivePage( _finishedPage.Name );
        }

        /// <summary>
        /// Called by InstallProgressPage when the install fails. _finishedPage is set whenever that
        /// page exists, because both are added on the same path.
        /// </summary>
        public void ShowFailurePage()
        {
            _finishedPage.SetFailurePage();
            SetActivePage( _finishedPage.Name );
        }

        #endregion Overrides

        #region Event Handlers

        private void InstallWizardSheet_Load( object sender, System.EventArgs e )
        {
            // The caption is built from the localized format TextContent.OINSTDATA_VB1_2 with the
            // install name.
            Text = String.Format( TextContent.OINSTDATA_VB1_2, _settings.InstallName );
        }

        /// <summary>
        /// The base activation runs first. AcceptButton is the designer's next button, so on a
        /// silent install each page activation presses it and the wizard advances without input.
        /// </summary>
        protected override void SetActivePage( WizardPage newPage )
        {
            base.SetActivePage( newPage );
            
            if ( _settings.IsSilentInstall )
            {
                // automatically "click" Accept/OK/Next/Finish on silent install
                var acceptButton = AcceptButton as Button;
                if ( acceptButton != null )
                {
                    acceptButton.PerformClick();
                }
            }
        }

        /// <summary>
        /// Recomputes the caption after the base update, using the same format as Load.
        /// </summary>
        public override void UpdateTextInControls()
        {
            base.UpdateTextInControls();
            Text = String.Format( TextContent.OINSTDATA_VB1_2, _settings.InstallName );
        }

        #endregion
    }
}
