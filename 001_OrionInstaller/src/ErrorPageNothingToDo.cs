/*
 * Information page set up as the wizard's last step, telling the user the product is already
 * installed and offering a button that opens the Windows Programs and Features panel. Its message
 * is translated text in which the {InstallName} placeholder is replaced by the name passed in.
 * Opening the panel is reported through OipClient whether it succeeds or fails.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using OrionInstaller.Properties;
using OrionInstallerLib.OrionImprovement;
using Wizard.UI;

namespace OrionInstaller
{
    public partial class ErrorPageNothingToDo : InstallerInternalWizardPage
    {
        private string installName;

        public ErrorPageNothingToDo(string installName)
        {
            InitializeComponent();
            errorIcon.Image = SystemIcons.Information.ToBitmap();
            // The translated text replaces the designer text and must be set before the
            // substitution below; a text with no placeholder is left unchanged by Replace.
            errorMessage.Text = TextContent.OINSTDATA_VB1_40;
            showARPButton.Text = TextContent.OINSTDATA_VB1_41;

            // inject the current instance install name in to the string
            errorMessage.Text = errorMessage.Text.Replace("{InstallName}", installName);
        }

        private void ErrorPageNothingToDo_SetActive(object sender, CancelEventArgs e)
        {
            // Same end-page setup as ErrorPage: Finish only, Cancel disabled, splash screen
            // hidden.
            SetWizardButtons(WizardButtons.Finish);
            EnableCancelButton(false);
            Program.HideSplashScreen();
        }

        private void showARPButton_Click(object sender, EventArgs e)
        {
            try
            {
                // Starts the Control Panel applet by file name through the shell.
                Process.Start(new ProcessStartInfo("Appwiz.cpl"));
                OipClient.Instance.Event(String.Format("{0} Installer", Program.ProductName), "ErrorPageNothingToDo",
                    "Opened 'Program and Features' manager", true, 0);
            }
            catch (Exception)
            {
                // A launch failure is only logged, so the page stays open and Finish still works.
                OipClient.Instance.Event(String.Format("{0} Installer", Program.ProductName), "ErrorPageNothingToDo",
                    "Failed to open 'Program and Features' manager", true, 0);
            }
            
        }
    }
}
