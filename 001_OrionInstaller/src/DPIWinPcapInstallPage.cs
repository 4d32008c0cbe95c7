/*
 * Wizard page where the user chooses to enable QoE traffic monitoring now or later, and the choice
 * is handed to the install manager when the user moves forward. Wizard events drive the page. When
 * the page becomes active, it offers Next and Back and logs an activation event. When the culture
 * changes, it reloads all visible texts from localized resources. When the user presses Next, it
 * passes the state of the install-now option to the manager. The page defaults to installing now.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using OrionInstallerLib;
using OrionInstallerLib.OrionImprovement;
using Wizard.UI;

namespace OrionInstaller
{
	public class DPIWinPcapInstallPage : InstallerInternalWizardPage
	{
		/// <summary>
		/// Supplied by the caller; the page only writes the user's choice into it, on Next.
		/// </summary>
		private readonly DPIWinPcapInstallManager _winPcapInstallManager;
		private IContainer components;
		private Label lblDPIDescription;
		private RadioButton rbInstallNow;
		private RadioButton rbInstallLater;
		private Label lblInstallNowDescription;
		private Label lblInstallLaterDescription;
		private LinkLabel lnkLearnMore;
		private FlowLayoutPanel flowLayoutPanel1;

		public DPIWinPcapInstallPage(DPIWinPcapInstallManager winPcapInstallManager, bool isUpgrade)
		{
			_winPcapInstallManager = winPcapInstallManager;

			InitializeComponent();

			// Making install-now the default means that pressing Next without touching the options
			// enables installation.
			rbInstallNow.Checked = true;
			rbInstallLater.Checked = false;
		}

		private void lnkLearnMore_Click(object sender, EventArgs e)
		{
			// The current help language is put into the query string so the help opens in the
			// matching language.
			string helpUrl = string.Format("http://www.docs.example/documentation/helpLoader.aspx?lang={0}&topic=OrionDPIIntroduction.htm", TextContent.CurrentHelpLanguage);
			OpenUrlLink(helpUrl, false);
		}

		private void DPIWinPcapInstallPage_SetActive(object sender, CancelEventArgs e)
		{
			// Either option is a valid answer, so both buttons are enabled with no check before
			// moving on.
			SetWizardButtons(WizardButtons.Next | WizardButtons.Back);

			OipClient.Instance.Event(String.Format("{0} Installer", Program.ProductName), "", "DPIWinPcapInstallPage activated.", true, 0);
		}

		private void DPIWinPcapInstallPage_WizardNext(object sender, WizardPageEventArgs e)
		{
			// Both radio buttons share one parent panel, so WinForms keeps them exclusive;
			// install-later checked yields false here.
			_winPcapInstallManager.SetInstallationEnabled(rbInstallNow.Checked);
		}

		private void DPIWinPcapInstallPage_ChangeUiCulture(object sender, UICultureEventArgs e)
		{
			// Localizable text

			lblDPIDescription.Text = TextContent.DPIPage_Description;
			rbInstallNow.Text = TextContent.DPIPage_InstallNow;
			rbInstallLater.Text = TextContent.DPIPage_InstallLater;
			lblInstallNowDescription.Text = TextContent.DPIPage_InstallNow_Description;
			lblInstallLaterDescription.Text = TextContent.DPIPage_InstallLater_Description;
			lnkLearnMore.Text = TextContent.DPIPage_LearnMore;
		}

		protected override void Dispose(bool disposing)
		{
			// Components are released only on explicit disposal, and only if the container exists.
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.lblDPIDescription = new System.Windows.Forms.Label();
			this.rbInstallNow = new System.Windows.Forms.RadioButton();
			this.rbInstallLater = new System.Windows.Forms.RadioButton();
			this.lblInstallNowDescription = new System.Windows.Forms.Label();
			this.lblInstallLaterDescription = new System.Windows.Forms.Label();
			this.lnkLearnMore = new System.Windows.Forms.LinkLabel();
			this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
			this.flowLayoutPanel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// Banner
			// 
			this.Banner.Size = new System.Drawing.Size(505, 56);
			// 
			// lblDPIDescription
			// 
			this.lblDPIDescription.AutoSize = true;
			this.lblDPIDescription.Location = new System.Drawing.Point(11, 10);
			this.lblDPIDescription.Name = "lblDPIDescription";
			this.lblDPIDescription.Size = new System.Drawing.Size(471, 13);
			this.lblDPIDescription.TabIndex = 3;
			this.lblDPIDescription.Text = "The new QoE feature allows you to monitor and analyze application traffic and ind" +
    "etify bottlenecks.";
			// 
			// rbInstallNow
			// 
			this.rbInstallNow.AutoSize = true;
			this.rbInstallNow.Checked = true;
			this.rbInstallNow.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.rbInstallNow.Location = new System.Drawing.Point(11, 64);
			this.rbInstallNow.Margin = new System.Windows.Forms.Padding(3, 18, 3, 3);
			this.rbInstallNow.Name = "rbInstallNow";
			this.rbInstallNow.Size = new System.Drawing.Size(337, 17);
			this.rbInstallNow.TabIndex = 4;
			this.rbInstallNow.TabStop = true;
			this.rbInstallNow.Text = "Enable QoE traffic monitoring now on your Orion server";
			this.rbInstallNow.UseVisualStyleBackColor = true;
			// 
			// rbInstallLater
			// 
			this.rbInstallLater.AutoSize = true;
			this.rbInstallLater.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.rbInstallLater.Location = new System.Drawing.Point(11, 128);
			this.rbInstallLater.Margin = new System.Windows.Forms.Padding(3, 18, 3, 3);
			this.rbInstallLater.Name = "rbInstallLater";
			this.rbInstallLater.Size = new System.Drawing.Size(296, 17);
			this.rbInstallLater.TabIndex = 5;
			this.rbInstallLater.Text = "Enable QoE later, after Orion has been installed";
			this.rbInstallLater.UseVisualStyleBackColor = true;
			// 
			// lblInstallNowDescription
			// 
			this.lblInstallNowDescription.AutoSize = true;
			this.lblInstallNowDescription.BackColor = System.Drawing.Color.Transparent;
			this.lblInstallNowDescription.ForeColor = System.Drawing.SystemColors.GrayText;
			this.lblInstallNowDescription.Location = new System.Drawing.Point(28, 84);
			this.lblInstallNowDescription.Margin = new System.Windows.Forms.Padding(20, 0, 3, 0);
			this.lblInstallNowDescription.Name = "lblInstallNowDescription";
			this.lblInstallNowDescription.Size = new System.Drawing.Size(457, 26);
			this.lblInstallNowDescription.TabIndex = 6;
			this.lblInstallNowDescription.Text = "Installs an agent that gathers QoE traffic data on your Orion server. The agent i" +
    "s limited so it will not affect Orion\'s performance. Recommended for eval and te" +
    "st deployment.";
			// 
			// lblInstallLaterDescription
			// 
			this.lblInstallLaterDescription.AutoSize = true;
			this.lblInstallLaterDescription.BackColor = System.Drawing.Color.Transparent;
			this.lblInstallLaterDescription.ForeColor = System.Drawing.SystemColors.GrayText;
			this.lblInstallLaterDescription.Location = new System.Drawing.Point(28, 148);
			this.lblInstallLaterDescription.Margin = new System.Windows.Forms.Padding(20, 0, 3, 0);
			this.lblInstallLaterDescription.Name = "lblInstallLaterDescription";
			this.lblInstallLaterDescription.Size = new System.Drawing.Size(464, 26);
			this.lblInstallLaterDescription.TabIndex = 7;
			this.lblInstallLaterDescription.Text = "Advanced configuration for QoE traffic monitoring. Deploy QoE via an agent to a W" +
    "indows server to monitor traffic locally, or on a dedicated node monitoring a SP" +
    "AN / mirror interface.";
			// 
			// lnkLearnMore
			// 
			this.lnkLearnMore.AutoSize = true;
			this.lnkLearnMore.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lnkLearnMore.LinkBehavior = System.Windows.Forms.LinkBehavior.NeverUnderline;
			this.lnkLearnMore.Location = new System.Drawing.Point(11, 28);
			this.lnkLearnMore.Margin = new System.Windows.Forms.Padding(3, 5, 3, 5);
			this.lnkLearnMore.Name = "lnkLearnMore";
			this.lnkLearnMore.Size = new System.Drawing.Size(123, 13);
			this.lnkLearnMore.TabIndex = 8;
			this.lnkLearnMore.TabStop = true;
			this.lnkLearnMore.Text = "» Learn more about QoE";
			this.lnkLearnMore.Click += new System.EventHandler(this.lnkLearnMore_Click);
			// 
			// flowLayoutPanel1
			// 
			this.flowLayoutPanel1.Controls.Add(this.lblDPIDescription);
			this.flowLayoutPanel1.Controls.Add(this.lnkLearnMore);
			this.flowLayoutPanel1.Controls.Add(this.rbInstallNow);
			this.flowLayoutPanel1.Controls.Add(this.lblInstallNowDescription);
			this.flowLayoutPanel1.Controls.Add(this.rbInstallLater);
			this.flowLayoutPanel1.Controls.Add(this.lblInstallLaterDescription);
			this.flowLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.flowLayoutPanel1.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
			this.flowLayoutPanel1.Location = new System.Drawing.Point(0, 56);
			this.flowLayoutPanel1.Name = "flowLayoutPanel1";
			this.flowLayoutPanel1.Padding = new System.Windows.Forms.Padding(8, 10, 8, 10);
			this.flowLayoutPanel1.Size = new System.Drawing.Size(505, 250);
			this.flowLayoutPanel1.TabIndex = 9;
			this.flowLayoutPanel1.WrapContents = false;
			// 
			// DPIWinPcapInstallPage
			// 
			this.Controls.Add(this.flowLayoutPanel1);
			this.Name = "DPIWinPcapInstallPage";
			this.SetActive += new System.ComponentModel.CancelEventHandler(this.DPIWinPcapInstallPage_SetActive);
			this.WizardNext += new Wizard.UI.WizardPageEventHandler(this.DPIWinPcapInstallPage_WizardNext);
			this.ChangeUiCulture += new Wizard.UI.ChangeUICulture(this.DPIWinPcapInstallPage_ChangeUiCulture);
			this.Controls.SetChildIndex(this.Banner, 0);
			this.Controls.SetChildIndex(this.flowLayoutPanel1, 0);
			this.flowLayoutPanel1.ResumeLayout(false);
			this.flowLayoutPanel1.PerformLayout();
			this.ResumeLayout(false);

		}
		#endregion
	}
}
