/*
 * Gates the wizard's Next button on the acceptance checkbox, enabling Next only while the box is
 * ticked. Every page activation and every checkbox change recompute the buttons. A silent install
 * ticks the box on activation, so it can proceed without user input. The two link labels open
 * fixed addresses through WizardPage.OpenUrlLink, and a culture change swaps in localized banner
 * and checkbox text.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Wizard.UI;
using OrionInstallerLib;
using log4net;
using OrionInstallerLib.OrionImprovement;

namespace OrionInstaller
{
    public partial class EulaPage : InstallerInternalWizardPage
    {
        private readonly InstallerSettings _settings;

        public EulaPage(InstallerSettings settings)
        {
            _settings = settings;
            InitializeComponent();
        }

        /// <summary>
        /// Nothing is checked here; leaving the page depends on the Next button state that
        /// UpdateNextButton sets.
        /// </summary>
        private void EulaPage_WizardNext(object sender, WizardPageEventArgs e)
        {
        }

        private void EulaPage_SetActive(object sender, CancelEventArgs e)
        {
            if (_settings.IsSilentInstall)
            {
                // This raises CheckedChanged only if the box was unticked; the explicit call below
                // covers the case where it was already ticked and no event fires.
                checkAccept.Checked = true;
            }

            OipClient.Instance.Event(Program.ProductName + " Installer", "", "EulaPage activated.", true);

            UpdateNextButton();
        }

        private void checkAccept_CheckedChanged(object sender, EventArgs e)
        {
            UpdateNextButton();
        }

        private void UpdateNextButton()
        {
            // Back is always offered: unchecked gives Back alone, checked gives Back | Next.
            var buttons = WizardButtons.Back;
            if (checkAccept.Checked)
            {
                buttons = buttons | WizardButtons.Next;
            }
            SetWizardButtons(buttons);
        }

        /// <summary>
        /// Only the banner title and checkbox text are replaced; the link labels and label2 keep
        /// their designer text.
        /// </summary>
        private void EulaPage_ChangeUiCulture(object sender, UICultureEventArgs e)
        {
            Banner.Title.Text = TextContent.OINSTDATA_VB1_36;
            checkAccept.Text = TextContent.OINSTDATA_VB1_38;
        }

        private void linkLabelEula_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            WizardPage.OpenUrlLink(
                "https://www.vendor.example/legal/eula", this);
        }

        private void linkLabelPrivacyNotice_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            WizardPage.OpenUrlLink(
                "https://www.vendor.example/legal/privacy", this);
        }
    }
}
