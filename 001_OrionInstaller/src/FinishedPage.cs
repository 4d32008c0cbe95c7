/*
 * Final wizard page that shows success text by default, or cancel or failure text if
 * SetCanceledPage or SetFailurePage ran first. Those two methods clear _hasFinishedSuccessfully,
 * which also stops culture changes from overwriting their text. When Finish is pressed after a
 * success, the page hides the wizard and runs the chain's post-install actions in two passes, each
 * on a worker thread that is joined at once. Between the passes it asks about rebooting if the
 * chain needs one, and it reboots at the end if the user agreed. With AutoCloseWizard set,
 * activation presses Finish itself.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Wizard.UI;
using OrionInstallerLib;
using System.Threading;
using log4net;
using System.Reflection;
using OrionInstallerLib.OrionImprovement;

namespace OrionInstaller
{
    public partial class FinishedPage : ExternalWizardPage
    {
        private readonly InstallerSettings _settings;
        private readonly InstallChain _chain;
        /// <summary>
        /// Starts true in the constructor; only SetCanceledPage and SetFailurePage set it to false.
        /// </summary>
        private bool _hasFinishedSuccessfully;
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public FinishedPage(InstallerSettings settings, InstallChain chain)
        {
            _settings = settings;
            _chain = chain;

            _hasFinishedSuccessfully = true;

            InitializeComponent();

            headerLabel.Text = headerLabel.Text.Replace("{Name}", _settings.InstallName);
        }

        private void FinishedPage_Load(object sender, EventArgs e)
        {
            Sidebar.BackgroundImage = Images.sidebar;

            // With ImageLayout.None the image is drawn unscaled at the top-left, and this color
            // fills the rest of the sidebar.
            Sidebar.BackColor = System.Drawing.Color.FromArgb(0, 106, 113);
            Sidebar.BackgroundImageLayout = ImageLayout.None;
        }

        public InstallWizardSheet GetWizardSheet()
        {
            // Returns null when the parent form is not an InstallWizardSheet.
            return ParentForm as InstallWizardSheet;
        }

        private void FinishedPage_SetActive(object sender, CancelEventArgs e)
        {
            // Finish is the only button left, and Cancel is disabled.
            SetWizardButtons(WizardButtons.Finish);
            EnableCancelButton(false);

            OipClient.Instance.Event(Program.ProductName + " Installer", "", "FinishedPage activated.", true);

            if (_settings.AutoCloseWizard)
            {
                _log.Debug("Auto Close Wizard is true.  Simulate pressing the finish button.");

                // Runs FinishedPage_WizardFinish as if the user had clicked Finish.
                PressButton(WizardButtons.Finish);
            }
        }

        public void SetCanceledPage()
        {
            _hasFinishedSuccessfully = false;

            headerLabel.Text = String.Format(TextContent.OINSTDATA_VB1_20, _settings.InstallName);
            infoLabel.Text = String.Format(TextContent.OINSTDATA_VB1_21, _settings.InstallName);
        }

        public void SetFailurePage()
        {
            _hasFinishedSuccessfully = false;

            headerLabel.Text = String.Format(TextContent.OINSTDATA_VB1_22, _settings.InstallName);
            infoLabel.Text = String.Format(TextContent.OINSTDATA_VB1_23, _settings.InstallName);
        }

        private void FinishedPage_WizardFinish(object sender, CancelEventArgs e)
        {
            // After cancel or failure, the event is reported and the page returns without
            // post-install actions or a reboot.
            if (!_hasFinishedSuccessfully)
            {
                OipClient.Instance.Event(Program.ProductName + " Installer", "", "FinishedPage indicates the install was not successful.", false);
                return;
            }

            OipClient.Instance.Event(Program.ProductName + " Installer", "", "FinishedPage indicates the install was successful.", true);

            GetWizard().Visible = false;

            // The first pass always passes false for the reboot argument; Join blocks the UI
            // thread until the pass completes, so the passes run strictly one after another.
            Thread firstPass = new Thread(delegate()
            {
                _chain.ProcessPostInstallerActions(true, false, _settings.InstallPath, _settings.SkipActions);
            });

            firstPass.Start();
            firstPass.Join();

            // NeedsReboot is read only after the first pass has completed.
            bool rebootAtEnd = AskToRebootIfNeeded(_chain.NeedsReboot);

            // Reapplies Program.CurrentUIculture to the UI thread before the second pass starts.
            Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(Program.CurrentUIculture);

            Thread secondPass = new Thread(delegate()
            {
                // The second pass receives the user's reboot decision.
                _chain.ProcessPostInstallerActions(false, rebootAtEnd, _settings.InstallPath, _settings.SkipActions);
            });

            secondPass.Start();
            secondPass.Join();

            OipClient.Instance.Event(Program.ProductName + " Installer", "", "FinishedPage rebootAtEnd: " + rebootAtEnd, true);

            if (rebootAtEnd)
            {
                _log.Info("Starting Reboot");

                // Reached only after the second pass has finished and the user answered Yes.
                RebootHelper.RebootComputer();
            }
        }

        /// <summary>
        /// Gives the user a chance to reboot the machine now, if needed.
        /// </summary>
        /// <returns>
        /// True if the user wants to reboot at the end of this wizard.
        /// </returns>
        private bool AskToRebootIfNeeded(bool needsReboot)
        {
            // No reboot is needed, so the user is not prompted.
            if (!needsReboot)
            {
                return false;
            }

            // Button2 (No) is the default, so pressing Enter declines; only Yes returns true.
            return (MessageBox.Show(string.Format(TextContent.OINSTDATA_VB1_24, _settings.InstallName), _settings.InstallName, MessageBoxButtons.YesNo, MessageBoxIcon.Question,
                    MessageBoxDefaultButton.Button2) == DialogResult.Yes);
        }

        private void FinishedPage_ChangeUiCulture(object sender, UICultureEventArgs e)
        {
            // Keeps the cancel or failure text, which the success strings below would otherwise
            // overwrite.
            if (!_hasFinishedSuccessfully)
            {
                return;
            }

            headerLabel.Text = TextContent.OINSTDATA_VB1_18;
            infoLabel.Text = TextContent.OINSTDATA_VB1_19;

            // Only the header is given the name; in the designer text, only the header has a
            // {Name} placeholder.
            headerLabel.Text = headerLabel.Text.Replace("{Name}", _settings.InstallName);
        }
    }
}
