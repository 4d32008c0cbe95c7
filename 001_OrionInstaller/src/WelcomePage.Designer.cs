namespace OrionInstaller
{
    partial class WelcomePage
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
            this.headerLabel = new System.Windows.Forms.Label();
            this.infoLabel = new System.Windows.Forms.Label();
            this.optInCheckBox = new System.Windows.Forms.CheckBox();
            this.optInLinkLabel = new System.Windows.Forms.LinkLabel();
            this.SuspendLayout();
            // 
            // Sidebar
            // 
            this.Sidebar.Size = new System.Drawing.Size(165, 306);
            // 
            // headerLabel
            // 
            this.headerLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.headerLabel.Location = new System.Drawing.Point(191, 26);
            this.headerLabel.Margin = new System.Windows.Forms.Padding(20, 0, 20, 0);
            this.headerLabel.Name = "headerLabel";
            this.headerLabel.Size = new System.Drawing.Size(294, 36);
            this.headerLabel.TabIndex = 1;
            this.headerLabel.Text = "Welcome to the {Name} Setup Wizard";
            this.headerLabel.UseMnemonic = false;
            // 
            // infoLabel
            // 
            this.infoLabel.Location = new System.Drawing.Point(191, 79);
            this.infoLabel.Margin = new System.Windows.Forms.Padding(20, 0, 20, 0);
            this.infoLabel.Name = "infoLabel";
            this.infoLabel.Size = new System.Drawing.Size(294, 86);
            this.infoLabel.TabIndex = 2;
            this.infoLabel.Text = "The Setup Wizard will install {Name} on your computer. Click Next to continue or Cancel to exit the Setup Wizard.";
            this.infoLabel.UseMnemonic = false;
            // 
            // optInCheckBox
            // 
            this.optInCheckBox.Location = new System.Drawing.Point(191, 218);
            this.optInCheckBox.Name = "optInCheckBox";
            this.optInCheckBox.Size = new System.Drawing.Size(294, 48);
            this.optInCheckBox.TabIndex = 3;
            this.optInCheckBox.UseVisualStyleBackColor = true;
            // 
            // optInLinkLabel
            // 
            this.optInLinkLabel.AutoSize = true;
            this.optInLinkLabel.Location = new System.Drawing.Point(208, 272);
            this.optInLinkLabel.Name = "optInLinkLabel";
            this.optInLinkLabel.Size = new System.Drawing.Size(277, 13);
            this.optInLinkLabel.TabIndex = 4;
            this.optInLinkLabel.TabStop = true;
            this.optInLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.optInLinkLabel_LinkClicked);
            // 
            // WelcomePage
            // 
            this.Controls.Add(this.headerLabel);
            this.Controls.Add(this.infoLabel);
            this.Controls.Add(this.optInCheckBox);
            this.Controls.Add(this.optInLinkLabel);
            this.Name = "WelcomePage";
            this.Size = new System.Drawing.Size(505, 306);
            this.SetActive += new System.ComponentModel.CancelEventHandler(this.WelcomePage_SetActive);
            this.WizardNext += new Wizard.UI.WizardPageEventHandler(this.WelcomePage_WizardNext);
            this.ChangeUiCulture += new Wizard.UI.ChangeUICulture(this.WelcomePage_ChangeUiCulture);
            this.Load += new System.EventHandler(this.WelcomePage_Load);
            this.Controls.SetChildIndex(this.optInLinkLabel, 0);
            this.Controls.SetChildIndex(this.optInCheckBox, 0);
            this.Controls.SetChildIndex(this.infoLabel, 0);
            this.Controls.SetChildIndex(this.headerLabel, 0);
            this.Controls.SetChildIndex(this.Sidebar, 0);
            this.ResumeLayout(false);

        }
        #endregion

        private System.Windows.Forms.Label headerLabel;
        private System.Windows.Forms.Label infoLabel;
        private System.Windows.Forms.CheckBox optInCheckBox;
        private System.Windows.Forms.LinkLabel optInLinkLabel;
    }
}
