/*
 * Shows a blocking error page when Japanese is the chosen installer language but the machine lacks
 * East Asian language support. Otherwise the page passes straight through. Each time the page
 * becomes active it records the chosen culture. It then either moves the wizard on in the
 * direction it came from, or switches the UI to en-US and offers Back and Retry. Retry repeats the
 * same check, so installing the support and retrying lets the user continue.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using log4net;
using OrionInstallerLib;
using Wizard.UI;

namespace OrionInstaller
{
    internal class LanguageSelectionBlocked : InstallerInternalWizardPage
    {
        #region fields

        private RichTextBox     errorMessage;
        private PictureBox      errorIcon;
        private LinkLabel linkLabelKB;
        /// <summary>
        /// Shared with the other wizard pages; SwitchCulture writes the chosen culture back into
        /// it.
        /// </summary>
        private readonly InstallerSettings _settings;
        /// <summary>
        /// The culture in effect when this page was activated. It is kept so it can be restored
        /// after the UI is forced to en-US, and it picks the help link's language.
        /// </summary>
        private string previousAsianCulture;

        #endregion

        #region constructor
        public LanguageSelectionBlocked(InstallerSettings settings)
        {
            _settings = settings;
            InitializeComponent();
            
            // Set after InitializeComponent because the picture box only exists once that has run.
            errorIcon.Image = SystemIcons.Error.ToBitmap();
        }
        #endregion constructor
        
        #region private methods

        private void InitializeComponent()
        {
            this.errorMessage = new System.Windows.Forms.RichTextBox();
            this.errorIcon = new System.Windows.Forms.PictureBox();
            this.linkLabelKB = new System.Windows.Forms.LinkLabel();
            ((System.ComponentModel.ISupportInitialize)(this.errorIcon)).BeginInit();
            this.SuspendLayout();
            // 
            // errorMessage
            // 
            this.errorMessage.BackColor = System.Drawing.SystemColors.Control;
            this.errorMessage.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.errorMessage.Location = new System.Drawing.Point(65, 72);
            this.errorMessage.Margin = new System.Windows.Forms.Padding(3, 3, 30, 3);
            this.errorMessage.Name = "errorMessage";
            this.errorMessage.ReadOnly = true;
            this.errorMessage.Size = new System.Drawing.Size(410, 60);
            this.errorMessage.TabIndex = 4;
            this.errorMessage.Text = "";
            // 
            // errorIcon
            // 
            this.errorIcon.Location = new System.Drawing.Point(20, 70);
            this.errorIcon.Margin = new System.Windows.Forms.Padding(20, 10, 10, 10);
            this.errorIcon.Name = "errorIcon";
            this.errorIcon.Size = new System.Drawing.Size(32, 32);
            this.errorIcon.TabIndex = 3;
            this.errorIcon.TabStop = false;
            // 
            // linkLabelKB
            // 
            this.linkLabelKB.AutoSize = true;
            this.linkLabelKB.Location = new System.Drawing.Point(65, 135);
            this.linkLabelKB.Name = "linkLabelKB";
            this.linkLabelKB.Size = new System.Drawing.Size(275, 13);
            this.linkLabelKB.TabIndex = 5;
            this.linkLabelKB.TabStop = true;
            this.linkLabelKB.Text = "Help me install East Asian language support for Windows";
            this.linkLabelKB.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelKB_LinkClicked);
            // 
            // LanguageSelectionBlocked
            // 
            this.Controls.Add(this.linkLabelKB);
            this.Controls.Add(this.errorMessage);
            this.Controls.Add(this.errorIcon);
            this.Name = "LanguageSelectionBlocked";
            this.SetActive += new System.ComponentModel.CancelEventHandler(this.LanguageSelectionBlocked_SetActive);
            this.WizardRetry += new Wizard.UI.WizardPageEventHandler(this.LanguageSelectionBlocked_WizardRetry);
            this.WizardBack += new Wizard.UI.WizardPageEventHandler(this.LanguageSelectionBlocked_WizardBack);
            this.ChangeUiCulture += new Wizard.UI.ChangeUICulture(this.LanguageSelectionBlocked_ChangeUiCulture);
            this.Load += new System.EventHandler(this.LanguageSelectionBlocked_Load);
            this.Controls.SetChildIndex(this.Banner, 0);
            this.Controls.SetChildIndex(this.errorIcon, 0);
            this.Controls.SetChildIndex(this.errorMessage, 0);
            this.Controls.SetChildIndex(this.linkLabelKB, 0);
            ((System.ComponentModel.ISupportInitialize)(this.errorIcon)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private bool BlockInstallation()
        {
            // Blocks only for cultures starting with "ja", such as "ja-JP", and only while the
            // support is missing; every other language passes.
            return previousAsianCulture.StartsWith("ja") && !Registry3264.IsEastAsianLanguageSupported();
        }

        private void SwitchCulture(string culture)
        {
            // The setting is written before the thread culture, so it holds even if building the
            // CultureInfo fails.
            _settings.InstallerCulture = culture;

            try
            { 
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo(culture);
            }
            catch (Exception)
            {    
                _log.ErrorFormat("Current UI culture can not be setted");

            }

            // Refreshes visible texts only when the page is hosted in the install wizard sheet.
            if (this.FindForm() is InstallWizardSheet wizardSheet)
            {
                wizardSheet.UpdateTextInControls();
            }
        }

        /// <summary>
        /// Action on page load.
        /// Sets the variables to the appropriate values.
        /// </summary>
        private void LanguageSelectionBlocked_Load(object sender, EventArgs e)
        {
            errorMessage.Text = "Before installing this ValteMex product in Japanese, you must first install East Asian language support on this machine.";
        }

        private void LanguageSelectionBlocked_WizardBack(Object sender, CancelEventArgs e)
        {
            if (BlockInstallation())
            {
                // Leaving backwards while blocked keeps the stored culture at en-US, so the
                // language page reselects English.
                SwitchCulture("en-US");
            }
        }

        private void LanguageSelectionBlocked_WizardRetry(Object sender, CancelEventArgs e)
        {
            BlockOrJumpInWizardChain();
        }

        private void LanguageSelectionBlocked_SetActive(Object sender, CancelEventArgs e)
        {
            // Captured before the check because a blocked check overwrites the setting with en-US.
            previousAsianCulture = _settings.InstallerCulture;
            BlockOrJumpInWizardChain();
        }

        private void LanguageSelectionBlocked_ChangeUiCulture(Object sender, UICultureEventArgs e)
        {
            // Before a language is chosen or loaded, the program's culture stands in, as on the
            // language page.
            if (String.IsNullOrEmpty(previousAsianCulture))
            {
                previousAsianCulture = _settings.InstallerCulture ?? Program.CurrentUIculture;
            }

            if (linkLabelKB.Links.Count > 0)
            {
                // For "ja-JP" this gives "ja"; the culture needs at least two characters.
                string lang = previousAsianCulture.Substring(0, 2).ToLowerInvariant();
                linkLabelKB.Links[0].LinkData = $"http://docs.example/documentation/kbLoader.aspx?lang={lang}&kb=3715";
            }
        }

        private void linkLabelKB_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                OpenUrlLink(e.Link.LinkData.ToString(), true);

            }
            catch (Exception ex)
            {

                _log.ErrorFormat("Opening URL {0} failed with exception: {1}", e.Link.LinkData, ex);

            }
        }


        #endregion

        #region private methods

        private void BlockOrJumpInWizardChain()
        {
            if (!BlockInstallation())
            {
                SetWizardButtons(WizardButtons.Back | WizardButtons.Next);

                // The page picks its pass-through direction from the page that was active before
                // it.
                switch (GetWizard().GetOldActivePageIndex())
                {
                    case 1:
                        // Arriving forward from index 1 restores the recorded culture, which an
                        // earlier block may have replaced with en-US, and then moves on.
                        SwitchCulture(previousAsianCulture);
                        PressButton(WizardButtons.Next);
                        break;
                    case 3:
                        // Arriving backward from index 3 skips back over this page.
                        PressButton(WizardButtons.Back);
                        break;
                    default:
                        _log.ErrorFormat("LanguageSelectionBlock is in unexpected index in InstallChain");
                        throw new Exception("LanguageSelectionBlock is in unexpected index in InstallChain");
                }

                return;
            }

            // Blocked: the UI falls back to en-US and only Back and Retry are offered; Retry runs
            // this method again.
            SwitchCulture("en-US");
            SetWizardButtons(WizardButtons.Back | WizardButtons.Retry);
        }

        #endregion

        #region private fields
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        #endregion
    }
}
