/*
 * Offers the choice to suspend or continue the install when IIS is missing, with the recommended
 * option depending on whether the operating system predates IIS 7. That flag is read once in the
 * constructor and then used by the button logic and the culture handler. The selected radio and
 * the flag decide whether Back is paired with Next or Finish. Finish opens the how-to-install
 * link, whose target is filled in when the UI culture changes.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using log4net;
using OrionInstallerLib;

namespace OrionInstaller
{
    public partial class IISNotInstalledPage : InstallerInternalWizardPage
    {
        private static readonly ILog _log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        private readonly bool _havePreIIS7;

        public IISNotInstalledPage()
        {
            InitializeComponent();

            // Fixed for the page's lifetime, so the two branches below and in the culture handler
            // always agree on which option is the recommended one.
            _havePreIIS7 = new OrionInstallerLib.SystemInformation().IsPreIIS7OperatingSystem;

            if (_havePreIIS7)
            {
                instructionLabel.Text = @"Orion requires Internet Information Services (IIS), but IIS is not currently
installed. Do you want to suspend installation to manually install IIS?";
                recommendedRadio.Text = @"Suspend installation to manually install IIS. (Recommended)";
                otherRadio.Text = @"Continue with Orion installation.";
                howToInstallLink.Visible = true;
            }
            else
            {
                instructionLabel.Text = @"Orion requires Internet Information Services (IIS), but IIS is not currently installed.
After completing installation the Orion Configuration Wizard can install IIS automatically.";
                recommendedRadio.Text = @"Continue with Orion installation. (Recommended)";
                otherRadio.Text = @"Suspend installation to manually install IIS.";
                howToInstallLink.Visible = false;
            }
        }

        private void IISNotInstalledPage_SetActive(object sender, System.ComponentModel.CancelEventArgs e)
        {
            UpdateWizardButtons();
            OrionInstallerLib.OrionImprovement.OipClient.Instance.Event(Program.ProductName + " Installer", "", "IISNotInstalledPage activated. " + instructionLabel.Text, true, 0L);
        }

        private void recommendedRadio_CheckedChanged(object sender, EventArgs e)
        {
            // Only this radio is wired, but both radios sit in the same container, so selecting
            // either one flips this one's Checked state and raises this event.
            UpdateWizardButtons();
        }

        private void UpdateWizardButtons()
        {
            Wizard.UI.WizardButtons buttons = Wizard.UI.WizardButtons.Back;

            if (_havePreIIS7)
            {
                // For example, on a pre-IIS 7 system with the recommended radio checked, the
                // buttons become Back and Finish, and Finish means suspend and open the help page.
                buttons |= (recommendedRadio.Checked ? Wizard.UI.WizardButtons.Finish : Wizard.UI.WizardButtons.Next);
            }
            else
            {
                buttons |= (recommendedRadio.Checked ? Wizard.UI.WizardButtons.Next : Wizard.UI.WizardButtons.Finish);
            }

            SetWizardButtons(buttons);
        }

        private void IISNotInstalledPage_WizardFinish(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Runs in either mode whenever Finish is used, and reads the link data that the
            // culture handler stores on the first link.
            LaunchHowToInstallUrl(howToInstallLink.Links[0].LinkData.ToString());
        }

        private void howToInstallLink_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            LaunchHowToInstallUrl(e.Link.LinkData.ToString());
        }

        private void LaunchHowToInstallUrl(string url)
        {
            try
            {
                this.OpenUrlLink(url, true);
            }
            catch (Exception ex)
            {
                // The exception is logged and not rethrown, so a failed browser launch doesn't
                // interrupt the wizard.
                _log.ErrorFormat("Opening URL " + url + " failed with exception: " + ex);
            }
        }
        
        private void IISNotInstalledPage_ChangeUiCulture(object sender, Wizard.UI.UICultureEventArgs e)
        {
            howToInstallLink.Text = TextContent.OINSTDATA_JM0_1;

            // Takes the first two letters of the culture name, so "de-DE" becomes "de".
            string language = Thread.CurrentThread.CurrentUICulture.TextInfo.CultureName.Substring(0, 2).ToLowerInvariant();
            string howToInstallLinkLocation = "http://www.docs-portal.example/documentation/kbLoader.aspx?lang=" + language + "&kb=1309";
            // Stores the address on the first link so that both the click handler and the Finish
            // handler open the same target.
            howToInstallLink.Links[0].LinkData = howToInstallLinkLocation;

            if (_havePreIIS7)
            {
                instructionLabel.Text = TextContent.OINSTDATA_VB1_12;
                recommendedRadio.Text = TextContent.OINSTDATA_VB1_13;
                otherRadio.Text = TextContent.OINSTDATA_VB1_14;
                howToInstallLink.Visible = true;
            }
            else
            {
                instructionLabel.Text = TextContent.OINSTDATA_VB1_15;
                recommendedRadio.Text = TextContent.OINSTDATA_VB1_16;
                otherRadio.Text = TextContent.OINSTDATA_VB1_17;
                howToInstallLink.Visible = false;
            }
        }
    }
}
