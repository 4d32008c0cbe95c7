using System.Drawing;
using Wizard.UI;

namespace OrionInstaller
{
    /// <summary>
    /// Base class for the installer pages. It applies the installer banner image and the 505x306
    /// page size set in InitializeComponent.
    /// </summary>
    public class InstallerInternalWizardPage : InternalWizardPage
    {
        public InstallerInternalWizardPage()
        {
            InitializeComponent();

            // Every page derived from this class shows this banner image.
            Banner.SetImage(Images.banner);            
        }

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
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // Banner
            // 
            this.Banner.Size = new System.Drawing.Size(505, 56);
            // 
            // InstallerInternalWizardPage
            // 
            this.Name = "InstallerInternalWizardPage";
            this.Size = new System.Drawing.Size(505, 306);
            this.ResumeLayout(false);
        }
        #endregion
    }
}
