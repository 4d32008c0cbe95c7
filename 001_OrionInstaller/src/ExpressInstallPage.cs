/*
 * Lets the user pick express or advanced install and hands that choice to ExpressInstallManager
 * when Next is pressed. The two description labels get InstallName substituted, first from English
 * text in the constructor and again from localized TextContent strings on each culture change.
 * Back and Next are both enabled on activation, because one of the two radios is always checked.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Wizard.UI;
using OrionInstallerLib;
using OrionInstallerLib.OrionImprovement;

namespace OrionInstaller
{
    public partial class ExpressInstallPage : InstallerInternalWizardPage
    {
        private readonly InstallerSettings _settings;
        private readonly InstallChain _installChain;
        private readonly ExpressInstallManager _expressInstallManager;

        public ExpressInstallPage(InstallerSettings settings, InstallChain installChain, ExpressInstallManager expressInstallManager)
        {
            _settings = settings;
            _installChain = installChain;
            _expressInstallManager = expressInstallManager;

            InitializeComponent();

            // The designer text carries a {Name} placeholder; with InstallName "Demo" it reads
            // "Fully install Demo as quickly as possible."
            expressInfo.Text = expressInfo.Text.Replace("{Name}", _settings.InstallName);

            // All three {0} slots are filled with the same InstallName.
            advancedInfo.Text = String.Format("Install {0} for use with an existing SQL Server database.\r\n\r\nNote: Advanced Install requires an existing SQL Server database for use with {0}.  If you do not already have a SQL Server database to use with {0}, select Express Install.", _settings.InstallName);
        }

        private void ExpressInstallPage_SetActive(object sender, CancelEventArgs e)
        {
            // The designer checks the express radio at start, so a choice always exists and Next
            // needs no gating.
            SetWizardButtons(WizardButtons.Back | WizardButtons.Next);

            OipClient.Instance.Event(Program.ProductName + " Installer", "", "ExpressInstallPage activated.", true);
        }

        private void ExpressInstallPage_WizardNext(object sender, WizardPageEventArgs e)
        {
            // Only the express radio is read; false means advanced, since the two radios sit in
            // the same container and exclude each other.
            _expressInstallManager.SetExpressInstallMode(expressInstallRadio.Checked);
        }

        private void ExpressInstallPage_ChangeUiCulture(object sender, UICultureEventArgs e)
        {
            expressInstallRadio.Text = TextContent.OINSTDATA_VB1_32;
            advancedInstallRadio.Text = TextContent.OINSTDATA_VB1_33;

            expressInfo.Text = TextContent.OINSTDATA_VB1_34;
            // If the localized string has no {Name}, Replace leaves it unchanged.
            expressInfo.Text = expressInfo.Text.Replace("{Name}", _settings.InstallName);

            // The localized format receives InstallName as its {0} argument, the same way the
            // constructor builds the English text.
            advancedInfo.Text = String.Format(TextContent.OINSTDATA_VB1_35, _settings.InstallName);   
        }
    }
}
