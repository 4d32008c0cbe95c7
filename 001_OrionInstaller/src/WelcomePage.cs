using System;
using System.ComponentModel;
using System.Configuration;
using System.Threading.Tasks;
using System.Windows.Forms;
using Wizard.UI;
using OrionInstallerLib;
using OrionInstallerLib.OrionImprovement;

namespace OrionInstaller
{
    /// <summary>
    /// First page: greets the user and asks for the improvement program opt-in.
    /// </summary>
    public partial class WelcomePage : ExternalWizardPage
    {
        private readonly InstallerSettings _settings;

        public WelcomePage(InstallerSettings settings)
        {
            _settings = settings;

            InitializeComponent();

            // Without the setting the client keeps its own default address. The request runs off
            // the UI thread: its completion must not wait for this thread's message loop.
            var address = ConfigurationManager.AppSettings["GeoLocationServiceUrl"];
            var client = new GeoLocationClient(string.IsNullOrEmpty(address) ? null : new Uri(address), TimeSpan.FromSeconds(5));
            optInCheckBox.Checked = Task.Run(() => client.GetDefaultOptIn()).Result;
        }

        private void WelcomePage_Load(object sender, EventArgs e)
        {
            Sidebar.BackgroundImage = Images.sidebar;
            Sidebar.BackColor = System.Drawing.Color.FromArgb(0, 106, 113);
            Sidebar.BackgroundImageLayout = ImageLayout.None;
        }

        private void WelcomePage_SetActive(object sender, CancelEventArgs e)
        {
            SetWizardButtons(WizardButtons.Next);
            OipClient.Instance.Event(Program.ProductName + " Installer", "", "WelcomePage activated.", true);
        }

        private void WelcomePage_WizardNext(object sender, WizardPageEventArgs e)
        {
            OipClient.Instance.ApplyOptInFromUser(optInCheckBox.Checked);
            // Program asked for it before the choice was known; the client collects it once.
            if (optInCheckBox.Checked)
            {
                OipClient.Instance.CollectSystemDescription();
            }
        }

        private void WelcomePage_ChangeUiCulture(object sender, UICultureEventArgs e)
        {
            headerLabel.Text = headerLabel.Text.Replace("{Name}", _settings.InstallName);
            infoLabel.Text = infoLabel.Text.Replace("{Name}", _settings.InstallName);
            optInCheckBox.Text = TextContent.OrionImprovementOptIn_CheckBox_Text;
            optInLinkLabel.Text = TextContent.OrionImprovementOptIn_Link_Text;
        }

        private void optInLinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            WizardPage.OpenUrlLink("https://www.vendor.example/legal/privacy", this);
        }
    }
}
