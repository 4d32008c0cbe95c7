/*
 * Wizard end page that shows an error icon beside a read-only rich text message, which callers and
 * subclasses fill in through ErrorText.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Wizard.UI;

namespace OrionInstaller
{
    /// <summary>
    /// Display even wizard error page.
    /// </summary>
    public partial class ErrorPage : InstallerInternalWizardPage
    {
        public ErrorPage()
        {
            InitializeComponent();
            errorIcon.Image = SystemIcons.Error.ToBitmap();
        }

        private void ErrorPage_SetActive(object sender, CancelEventArgs e)
        {
            // Finish is the only wizard button and Cancel is disabled, so this page ends the
            // wizard.
            SetWizardButtons(WizardButtons.Finish);
            EnableCancelButton(false);
            Program.HideSplashScreen();
        }

        public string ErrorText
        {
            get { return errorMessage.Text; }
            set
            {
                errorMessage.Text = value;
            }
        }

        protected PictureBox Icon
        {
            get { return errorIcon; }
        }

        private void errorMessage_LinkClicked(object sender, LinkClickedEventArgs e)
        {
            // Links the rich text box finds in the message open through the page's OpenUrlLink
            // helper, using the clicked link text.
            OpenUrlLink(e.LinkText, false);
        }
    }
}
