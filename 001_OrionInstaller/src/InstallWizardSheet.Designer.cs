namespace OrionInstaller
{
    partial class InstallWizardSheet
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose( bool disposing )
        {
            if ( disposing && (components != null) )
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager( typeof( InstallWizardSheet ) );
            this.buttonPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // nextButton
            // 
            this.AcceptButton = this.nextButton;
            // 
            // InstallWizardSheet
            // 
            this.ClientSize = new System.Drawing.Size(384, 141);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "InstallWizardSheet";
            this.Text = "ValteMex Orion Installer";
            this.Load += new System.EventHandler(this.InstallWizardSheet_Load);
            this.buttonPanel.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

    }
}
