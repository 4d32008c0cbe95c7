namespace OrionInstaller
{
    partial class ExpressInstallPage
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
            this.expressInstallRadio = new System.Windows.Forms.RadioButton();
            this.advancedInstallRadio = new System.Windows.Forms.RadioButton();
            this.expressInfo = new System.Windows.Forms.Label();
            this.advancedInfo = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // Banner
            // 
            this.Banner.Size = new System.Drawing.Size(505, 56);
            // 
            // expressInstallRadio
            // 
            this.expressInstallRadio.AutoSize = true;
            this.expressInstallRadio.Checked = true;
            this.expressInstallRadio.Location = new System.Drawing.Point(33, 65);
            this.expressInstallRadio.Name = "expressInstallRadio";
            this.expressInstallRadio.Size = new System.Drawing.Size(173, 17);
            this.expressInstallRadio.TabIndex = 1;
            this.expressInstallRadio.TabStop = true;
            this.expressInstallRadio.Text = "Express Install - Recommended";
            this.expressInstallRadio.UseVisualStyleBackColor = true;
            // 
            // advancedInstallRadio
            // 
            this.advancedInstallRadio.AutoSize = true;
            this.advancedInstallRadio.Location = new System.Drawing.Point(33, 146);
            this.advancedInstallRadio.Name = "advancedInstallRadio";
            this.advancedInstallRadio.Size = new System.Drawing.Size(104, 17);
            this.advancedInstallRadio.TabIndex = 1;
            this.advancedInstallRadio.Text = "Advanced Install";
            this.advancedInstallRadio.UseVisualStyleBackColor = true;
            // 
            // expressInfo
            // 
            this.expressInfo.AutoSize = true;
            this.expressInfo.Location = new System.Drawing.Point(62, 89);
            this.expressInfo.Name = "expressInfo";
            this.expressInfo.Size = new System.Drawing.Size(204, 13);
            this.expressInfo.TabIndex = 2;
            this.expressInfo.Text = "Fully install {Name} as quickly as possible.";
            this.expressInfo.UseMnemonic = false;
            // 
            // advancedInfo
            // 
            this.advancedInfo.Location = new System.Drawing.Point(62, 170);
            this.advancedInfo.Name = "advancedInfo";
            this.advancedInfo.Size = new System.Drawing.Size(378, 127);
            this.advancedInfo.TabIndex = 2;
            this.advancedInfo.Text = "text set in code.";
            this.advancedInfo.UseMnemonic = false;
            // 
            // ExpressInstallPage
            // 
            this.Controls.Add(this.advancedInstallRadio);
            this.Controls.Add(this.expressInstallRadio);
            this.Controls.Add(this.expressInfo);
            this.Controls.Add(this.advancedInfo);
            this.Name = "ExpressInstallPage";
            this.SetActive += new System.ComponentModel.CancelEventHandler(this.ExpressInstallPage_SetActive);
            this.WizardNext += new Wizard.UI.WizardPageEventHandler(this.ExpressInstallPage_WizardNext);
            this.ChangeUiCulture += new Wizard.UI.ChangeUICulture(this.ExpressInstallPage_ChangeUiCulture);
            this.Controls.SetChildIndex(this.advancedInfo, 0);
            this.Controls.SetChildIndex(this.expressInfo, 0);
            this.Controls.SetChildIndex(this.expressInstallRadio, 0);
            this.Controls.SetChildIndex(this.advancedInstallRadio, 0);
            this.Controls.SetChildIndex(this.Banner, 0);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.RadioButton expressInstallRadio;
        private System.Windows.Forms.RadioButton advancedInstallRadio;
        private System.Windows.Forms.Label expressInfo;
        private System.Windows.Forms.Label advancedInfo;
    }
}
