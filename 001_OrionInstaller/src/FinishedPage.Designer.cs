namespace OrionInstaller
{
    partial class FinishedPage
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
            this.headerLabel.Text = "Completed the {Name} Setup Wizard";
            this.headerLabel.UseMnemonic = false;
            // 
            // infoLabel
            // 
            this.infoLabel.Location = new System.Drawing.Point(191, 79);
            this.infoLabel.Margin = new System.Windows.Forms.Padding(20, 0, 20, 0);
            this.infoLabel.Name = "infoLabel";
            this.infoLabel.Size = new System.Drawing.Size(294, 86);
            this.infoLabel.TabIndex = 2;
            this.infoLabel.Text = "Click the Finish button to exit the setup wizard.";
            this.infoLabel.UseMnemonic = false;
            // 
            // FinishedPage
            // 
            this.Controls.Add(this.headerLabel);
            this.Controls.Add(this.infoLabel);
            this.Name = "FinishedPage";
            this.Size = new System.Drawing.Size(505, 306);
            this.SetActive += new System.ComponentModel.CancelEventHandler(this.FinishedPage_SetActive);
            this.WizardFinish += new System.ComponentModel.CancelEventHandler(this.FinishedPage_WizardFinish);
            this.ChangeUiCulture += new Wizard.UI.ChangeUICulture(this.FinishedPage_ChangeUiCulture);
            this.Load += new System.EventHandler(this.FinishedPage_Load);
            this.Controls.SetChildIndex(this.infoLabel, 0);
            this.Controls.SetChildIndex(this.headerLabel, 0);
            this.Controls.SetChildIndex(this.Sidebar, 0);
            this.ResumeLayout(false);

        }
        #endregion

        private System.Windows.Forms.Label headerLabel;
        private System.Windows.Forms.Label infoLabel;


    }
}
