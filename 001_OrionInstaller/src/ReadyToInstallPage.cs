/*
 * Wizard page shown right before installation starts. When activated, it enables the Back and Next
 * buttons and records a telemetry event. When the UI culture changes, it reloads its banner title
 * from the resources.
 */
using System.ComponentModel;
using OrionInstallerLib;
using OrionInstallerLib.OrionImprovement;
using Wizard.UI;

namespace OrionInstaller
{
    public class ReadyToInstallPage : InstallerInternalWizardPage
    {
        private readonly InstallerSettings _settings;
        private IContainer components;
        private System.Windows.Forms.Label label1;

        /// <summary>
        /// The settings are stored before the designer code builds the controls.
        /// </summary>
        public ReadyToInstallPage(InstallerSettings settings)
        {
            _settings = settings;
            InitializeComponent();
        }

        private void ReadyToInstallPage_SetActive(object sender, CancelEventArgs e)
        {
            SetWizardButtons(WizardButtons.Back | WizardButtons.Next);
            OipClient.Instance.Event(Program.ProductName + " Installer", "", "ReadyToInstallPage activated.", true, 0L);
        }

        private void ReadyToInstallPage_ChangeUiCulture(object sender, UICultureEventArgs e)
        {
            // Only the banner title is refreshed. The label keeps the text it received from the
            // resources in InitializeComponent.
            Banner.Title.Text = TextContent.OINSTDATA_VB1_7;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The label text comes from the page's resources. The SetActive and ChangeUiCulture
        /// handlers are attached here, so they must stay in this method to keep working.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ReadyToInstallPage));
            this.label1 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // Banner
            // 
            this.Banner.Size = new System.Drawing.Size(505, 56);
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(19, 77);
            this.label1.Margin = new System.Windows.Forms.Padding(20, 0, 20, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(465, 75);
            this.label1.TabIndex = 1;
            this.label1.Text = resources.GetString("label1.Text");
            // 
            // ReadyToInstallPage
            // 
            this.Controls.Add(this.label1);
            this.Name = "ReadyToInstallPage";
            this.SetActive += new CancelEventHandler(this.ReadyToInstallPage_SetActive);
            this.ChangeUiCulture += new ChangeUICulture(this.ReadyToInstallPage_ChangeUiCulture);
            this.Controls.SetChildIndex(this.label1, 0);
            this.Controls.SetChildIndex(this.Banner, 0);
            this.ResumeLayout(false);
        }
    }
}
