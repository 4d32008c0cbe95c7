/*
 * Wizard page where the user picks the install folder, kept in the InstallerSettings object passed
 * to the constructor. The text box and the settings path start equal; Browse updates both at once,
 * while a path typed by hand reaches the settings only when Next passes validation. On Next,
 * InstallPathValidator checks the text box value, and any result other than Ok shows an error box
 * and keeps the wizard on this page. A UI culture change re-translates the banner title, the
 * Browse button and the instructions.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using OrionInstaller.Properties;
using OrionInstallerLib;
using OrionInstallerLib.OrionImprovement;
using Wizard.UI;

namespace OrionInstaller
{
    public partial class ChoosePathPage : InstallerInternalWizardPage
    {
        /// <summary>
        /// Held by reference, so changes made here to InstallPath are seen by every holder of the
        /// same settings object.
        /// </summary>
        private readonly InstallerSettings _settings;

        public ChoosePathPage(InstallerSettings settings)
        {
            _settings = settings;

            // Must run before the lines below, which set text on controls it creates.
            InitializeComponent();

            // English text with the install name filled in; ChangeUiCulture later replaces it with
            // the translated form.
            instructions.Text = String.Format("Setup will install {0} in the following folder.\r\n\r\nTo install to the folder, click <Next>.\r\nTo install to a different folder, click <Browse> and select another folder.", _settings.InstallName);
            installPath.Text = _settings.InstallPath;
        }

        private void browseButton_Click(object sender, EventArgs e)
        {
            using (FolderBrowserDialog dialog = new FolderBrowserDialog())
            {
                dialog.Description = TextContent.OINSTDATA_VB1_82;
                // Opens at the current settings path, so a second Browse starts where the first
                // one ended.
                dialog.SelectedPath = _settings.InstallPath;
                dialog.ShowNewFolderButton = true;
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    // Stored right away, before any check; validation happens only when Next is
                    // pressed.
                    _settings.InstallPath = dialog.SelectedPath;
                    installPath.Text = _settings.InstallPath;
                }
            }
        }

        private void ChoosePathPage_SetActive(object sender, CancelEventArgs e)
        {
            SetWizardButtons(WizardButtons.Back | WizardButtons.Next);
            OipClient.Instance.Event(String.Format("{0} Installer", Program.ProductName), "", "ChoosePathPage activated.", true, 0);
        }

        private void ChoosePathPage_WizardNext(object sender, WizardPageEventArgs e)
        {
            // Validates the text box, not the settings, so a hand-typed path is checked too; a
            // path that gives NcmCoreFolderSame, for example, shows the shared-folder error and
            // sets Cancel.
            switch (ValidatePath(installPath.Text))
            {
                case InstallPathValidatorResult.Ok:
                {
                    // Only this case copies the text into the settings.
                    _settings.InstallPath = installPath.Text;
                    return;
                }
                case InstallPathValidatorResult.NcmCoreFolderSame:
                {
                    MessageBox.Show(Resources.ChoosePathPage_CoreAndNcmSameFolder
                        , Resources.ChoosePathPage_Invalid_folder
                        , MessageBoxButtons.OK
                        , MessageBoxIcon.Error);
                    // Cancel keeps the wizard on this page so the user can correct the path.
                    e.Cancel = true;
                    return;
                }
                case InstallPathValidatorResult.InvalidNonAnsi:
                {
                    MessageBox.Show(Resources.ChoosePathPage_Non_Ansi_Folder
                        , Resources.ChoosePathPage_Invalid_folder
                        , MessageBoxButtons.OK
                        , MessageBoxIcon.Error);
                    e.Cancel = true;
                    return;
                }
                // Any result not named above gets the generic invalid-folder message.
                default:
                {
                    MessageBox.Show(Resources.ChoosePathPage_Folder_not_valid
                        , Resources.ChoosePathPage_Invalid_folder
                        , MessageBoxButtons.OK
                        , MessageBoxIcon.Error);
                    e.Cancel = true;
                    return;
                }
            }
        }

        private static InstallPathValidatorResult ValidatePath(string installPath)
        {
            // A new validator is built on each call, so no state carries over between attempts.
            return new InstallPathValidator(installPath).Validate();
        }

        private void ChoosePathPage_ChangeUiCulture(object sender, UICultureEventArgs e)
        {
            Banner.Title.Text = TextContent.OINSTDATA_VB1_79;
            browseButton.Text = TextContent.OINSTDATA_VB1_80;
            // Only the instructions are formatted again with the install name; the path text box
            // keeps its value.
            instructions.Text = String.Format(TextContent.OINSTDATA_VB1_81, _settings.InstallName);
        }
    }
}
