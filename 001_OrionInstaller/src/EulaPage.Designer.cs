namespace OrionInstaller
{
    partial class EulaPage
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
            this.checkAccept = new System.Windows.Forms.CheckBox();
            this.linkLabelEula = new System.Windows.Forms.LinkLabel();
            this.linkLabelPrivacyNotice = new System.Windows.Forms.LinkLabel();
            this.label2 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // Banner
            // 
            this.Banner.Size = new System.Drawing.Size(505, 56);
            // 
            // checkAccept
            // 
            this.checkAccept.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.checkAccept.AutoSize = true;
            this.checkAccept.Location = new System.Drawing.Point(21, 251);
            this.checkAccept.Name = "checkAccept";
            this.checkAccept.Padding = new System.Windows.Forms.Padding(0, 5, 0, 0);
            this.checkAccept.Size = new System.Drawing.Size(344, 22);
            this.checkAccept.TabIndex = 0;
            this.checkAccept.Text = "I &agree to the End User License Agreement  and the Privacy Notice";
            this.checkAccept.UseVisualStyleBackColor = true;
            this.checkAccept.CheckedChanged += new System.EventHandler(this.checkAccept_CheckedChanged);
            // 
            // linkLabelEula
            // 
            this.linkLabelEula.AutoSize = true;
            this.linkLabelEula.Location = new System.Drawing.Point(103, 268);
            this.linkLabelEula.Name = "linkLabelEula";
            this.linkLabelEula.Size = new System.Drawing.Size(145, 13);
            this.linkLabelEula.TabIndex = 6;
            this.linkLabelEula.TabStop = true;
            this.linkLabelEula.Text = "End User License Agreement";
            this.linkLabelEula.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelEula_LinkClicked);
            // 
            // linkLabelPrivacyNotice
            // 
            this.linkLabelPrivacyNotice.AutoSize = true;
            this.linkLabelPrivacyNotice.Location = new System.Drawing.Point(286, 268);
            this.linkLabelPrivacyNotice.Name = "linkLabelPrivacyNotice";
            this.linkLabelPrivacyNotice.Size = new System.Drawing.Size(79, 13);
            this.linkLabelPrivacyNotice.TabIndex = 7;
            this.linkLabelPrivacyNotice.TabStop = true;
            this.linkLabelPrivacyNotice.Text = "Privacy Notice.";
            this.linkLabelPrivacyNotice.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelPrivacyNotice_LinkClicked);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(19, 77);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(343, 39);
            this.label2.TabIndex = 9;
            this.label2.Text = "End User License Agreement and Privacy Notice have to be accepted.\r\n\r\nIf you agre" +
    "e, please accept the EULA and Privacy Notice to proceed.";
            // 
            // EulaPage
            // 
            this.Controls.Add(this.label2);
            this.Controls.Add(this.linkLabelPrivacyNotice);
            this.Controls.Add(this.linkLabelEula);
            this.Controls.Add(this.checkAccept);
            this.Name = "EulaPage";
            this.SetActive += new System.ComponentModel.CancelEventHandler(this.EulaPage_SetActive);
            this.WizardNext += new Wizard.UI.WizardPageEventHandler(this.EulaPage_WizardNext);
            this.ChangeUiCulture += new Wizard.UI.ChangeUICulture(this.EulaPage_ChangeUiCulture);
            this.Controls.SetChildIndex(this.checkAccept, 0);
            this.Controls.SetChildIndex(this.Banner, 0);
            this.Controls.SetChildIndex(this.linkLabelEula, 0);
            this.Controls.SetChildIndex(this.linkLabelPrivacyNotice, 0);
            this.Controls.SetChildIndex(this.label2, 0);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

        private System.Windows.Forms.CheckBox checkAccept;
        private System.Windows.Forms.LinkLabel linkLabelEula;
        private System.Windows.Forms.LinkLabel linkLabelPrivacyNotice;
        private System.Windows.Forms.Label label2;




    }
}
