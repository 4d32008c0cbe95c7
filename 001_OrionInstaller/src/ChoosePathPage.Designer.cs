using System.Windows.Forms;

namespace OrionInstaller
{
    partial class ChoosePathPage 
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
            this.instructions = new System.Windows.Forms.Label();
            this.browseButton = new System.Windows.Forms.Button();
            this.installPath = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // Banner
            // 
            this.Banner.Size = new System.Drawing.Size(505, 56);
            // 
            // instructions
            // 
            this.instructions.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.instructions.Location = new System.Drawing.Point(19, 77);
            this.instructions.Margin = new System.Windows.Forms.Padding(20, 5, 20, 0);
            this.instructions.Name = "instructions";
            this.instructions.Size = new System.Drawing.Size(465, 111);
            this.instructions.TabIndex = 1;
            this.instructions.Text = "instructions filled in by code";
            this.instructions.UseMnemonic = false;
            // 
            // browseButton
            // 
            this.browseButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.browseButton.Location = new System.Drawing.Point(396, 249);
            this.browseButton.Name = "browseButton";
            this.browseButton.Size = new System.Drawing.Size(90, 23);
            this.browseButton.TabIndex = 1;
            this.browseButton.Text = "B&rowse";
            this.browseButton.UseVisualStyleBackColor = true;
            this.browseButton.Click += new System.EventHandler(this.browseButton_Click);
            // 
            // installPath
            // 
            this.installPath.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.installPath.Location = new System.Drawing.Point(19, 250);
            this.installPath.Name = "installPath";
            this.installPath.Size = new System.Drawing.Size(368, 20);
            this.installPath.TabIndex = 3;
            this.installPath.Text = "Path/to/install/to";
            // 
            // ChoosePathPage
            // 
            this.Controls.Add(this.instructions);
            this.Controls.Add(this.installPath);
            this.Controls.Add(this.browseButton);
            this.Name = "ChoosePathPage";
            this.Size = new System.Drawing.Size(505, 305);
            this.SetActive += new System.ComponentModel.CancelEventHandler(this.ChoosePathPage_SetActive);
            this.WizardNext += new Wizard.UI.WizardPageEventHandler(this.ChoosePathPage_WizardNext);
            this.ChangeUiCulture += new Wizard.UI.ChangeUICulture(this.ChoosePathPage_ChangeUiCulture);
            this.Controls.SetChildIndex(this.browseButton, 0);
            this.Controls.SetChildIndex(this.installPath, 0);
            this.Controls.SetChildIndex(this.instructions, 0);
            this.Controls.SetChildIndex(this.Banner, 0);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private Label instructions;

        private Button browseButton;

        private TextBox installPath;
    }
}
