namespace OrionInstaller
{
    partial class InstallProgressPage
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
            if( disposing && (components != null) )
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
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.descriptionLabel = new System.Windows.Forms.Label();
            this.backgroundWorker = new System.ComponentModel.BackgroundWorker();
            this.panelSocialIcons = new System.Windows.Forms.Panel();
            this.SuspendLayout();
            // 
            // Banner
            // 
            this.Banner.Size = new System.Drawing.Size( 505, 56 );
            // 
            // progressBar
            // 
            this.progressBar.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left ) | System.Windows.Forms.AnchorStyles.Right ) );
            this.progressBar.Location = new System.Drawing.Point( 21, 147 );
            this.progressBar.Margin = new System.Windows.Forms.Padding( 20, 3, 20, 3 );
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size( 465, 23 );
            this.progressBar.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
            this.progressBar.TabIndex = 1;
            // 
            // descriptionLabel
            // 
            this.descriptionLabel.AutoSize = true;
            this.descriptionLabel.Location = new System.Drawing.Point( 20, 121 );
            this.descriptionLabel.Margin = new System.Windows.Forms.Padding( 3, 0, 3, 10 );
            this.descriptionLabel.Name = "descriptionLabel";
            this.descriptionLabel.Size = new System.Drawing.Size( 57, 13 );
            this.descriptionLabel.TabIndex = 2;
            this.descriptionLabel.Text = "Installing...";
            this.descriptionLabel.UseMnemonic = false;
            // 
            // backgroundWorker
            // 
            this.backgroundWorker.WorkerReportsProgress = true;
            this.backgroundWorker.WorkerSupportsCancellation = true;
            this.backgroundWorker.DoWork += new System.ComponentModel.DoWorkEventHandler( this.backgroundWorker_DoWork );
            this.backgroundWorker.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler( this.backgroundWorker_ProgressChanged );
            this.backgroundWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler( this.backgroundWorker_RunWorkerCompleted );
            // 
            // panelSocialIcons
            // 
            this.panelSocialIcons.Location = new System.Drawing.Point(3, 171);
            this.panelSocialIcons.Name = "panelSocialIcons";
            this.panelSocialIcons.Size = new System.Drawing.Size(482, 134);
            this.panelSocialIcons.TabIndex = 3;
            this.panelSocialIcons.Visible = true;
            // 
            // InstallProgressPage
            // 
            this.Controls.Add( this.progressBar );
            this.Controls.Add( this.panelSocialIcons );
            this.Controls.Add( this.descriptionLabel );
            this.Name = "InstallProgressPage";
            this.Size = new System.Drawing.Size( 505, 305 );
            this.SetActive += new System.ComponentModel.CancelEventHandler( this.InstallProgressPage_SetActive );
            this.QueryCancel += new System.ComponentModel.CancelEventHandler( this.InstallProgressPage_QueryCancel );
            this.ChangeUiCulture += new Wizard.UI.ChangeUICulture( this.InstallProgressPage_ChangeUiCulture );
            this.Controls.SetChildIndex( this.descriptionLabel, 0 );
            this.Controls.SetChildIndex( this.panelSocialIcons, 0 );
            this.Controls.SetChildIndex( this.progressBar, 0 );
            this.Controls.SetChildIndex( this.Banner, 0 );
            this.ResumeLayout( false );
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.ProgressBar progressBar;
        private System.Windows.Forms.Label descriptionLabel;
        private System.ComponentModel.BackgroundWorker backgroundWorker;
        private System.Windows.Forms.Panel panelSocialIcons;
    }
}
