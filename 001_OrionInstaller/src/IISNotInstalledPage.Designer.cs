using System.Windows.Forms;
namespace OrionInstaller
{
    partial class IISNotInstalledPage
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.instructionLabel = new System.Windows.Forms.Label();
            this.recommendedRadio = new RadioButton();
            this.otherRadio = new RadioButton();
            this.howToInstallLink = new LinkLabel();
            this.SuspendLayout();
            // 
            // instructionLabel
            // 
            this.instructionLabel.Location = new System.Drawing.Point(30, 70);
            this.instructionLabel.Margin = new System.Windows.Forms.Padding(30,10,3,0);
            this.instructionLabel.Name = "instructionLabel";
            this.instructionLabel.Size = new System.Drawing.Size(454, 35);
            this.instructionLabel.TabIndex = 1;
            this.instructionLabel.Text = "Instruction Text filled in code";
            // 
            // recommendedRadio
            // 
            this.recommendedRadio.AutoSize = true;
            this.recommendedRadio.Checked = true;
            this.recommendedRadio.Location = new System.Drawing.Point(33, 108);
            this.recommendedRadio.Name = "recommendedRadio";
            this.recommendedRadio.Size = new System.Drawing.Size(85, 17);
            this.recommendedRadio.TabIndex = 2;
            this.recommendedRadio.TabStop = true;
            this.recommendedRadio.Text = "radioButton1";
            this.recommendedRadio.UseVisualStyleBackColor = true;
            this.recommendedRadio.CheckedChanged += new System.EventHandler(recommendedRadio_CheckedChanged);
            // 
            // otherRadio
            // 
            this.otherRadio.AutoSize = true;
            this.otherRadio.Location = new System.Drawing.Point(33, 131);
            this.otherRadio.Name = "otherRadio";
            this.otherRadio.Size = new System.Drawing.Size(85, 17);
            this.otherRadio.TabIndex = 2;
            this.otherRadio.Text = "radioButton1";
            this.otherRadio.UseVisualStyleBackColor = true;
            // 
            // howToInstallLink
            // 
            this.howToInstallLink.AutoSize = true;
            this.howToInstallLink.Location = new System.Drawing.Point(30, 273);
            this.howToInstallLink.Name = "howToInstallLink";
            this.howToInstallLink.Size = new System.Drawing.Size(145, 13);
            this.howToInstallLink.TabIndex = 3;
            this.howToInstallLink.TabStop = true;
            this.howToInstallLink.Text = "howToInstallLink";
            this.howToInstallLink.VisitedLinkColor = System.Drawing.Color.Blue;
            this.howToInstallLink.LinkClicked += new LinkLabelLinkClickedEventHandler(howToInstallLink_LinkClicked);
            // 
            // IISNotInstalledPage
            // 
            this.Controls.Add(this.instructionLabel);
            this.Controls.Add(this.recommendedRadio);
            this.Controls.Add(this.howToInstallLink);
            this.Controls.Add(this.otherRadio);
            this.Name = "IISNotInstalledPage";
            this.SetActive += new System.ComponentModel.CancelEventHandler(this.IISNotInstalledPage_SetActive);
            this.WizardFinish += new System.ComponentModel.CancelEventHandler(this.IISNotInstalledPage_WizardFinish);
            this.ChangeUiCulture += IISNotInstalledPage_ChangeUiCulture;
            this.Controls.SetChildIndex(this.otherRadio, 0);
            this.Controls.SetChildIndex(this.howToInstallLink, 0);
            this.Controls.SetChildIndex(recommendedRadio, 0);
            this.Controls.SetChildIndex(instructionLabel, 0);
            this.Controls.SetChildIndex(Banner, 0);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Label instructionLabel;
        private System.Windows.Forms.RadioButton recommendedRadio;
        private RadioButton otherRadio;
        private LinkLabel howToInstallLink;
    }
}
