// Part of the stand-in for the Wizard.UI wizard framework (see WizardSheet.cs): the inner page
// with a banner across its top.
using System.Drawing;
using System.Windows.Forms;

namespace Wizard.UI
{
    /// <summary>
    /// A page with a <see cref="WizardBanner"/> docked along its top edge.
    /// </summary>
    public class InternalWizardPage : WizardPage
    {
        private readonly WizardBanner banner;

        public InternalWizardPage()
        {
            banner = new WizardBanner { Dock = DockStyle.Top };
            Controls.Add(banner);
        }

        protected WizardBanner Banner
        {
            get { return banner; }
        }
    }

    /// <summary>
    /// The banner of an <see cref="InternalWizardPage"/>: an image with the page title on it.
    /// </summary>
    public class WizardBanner : Panel
    {
        private readonly Label title;

        public WizardBanner()
        {
            Height = 56;
            BackColor = SystemColors.Window;

            // Sized to its text on the banner's colour: Mono does not paint a transparent label's
            // text over a background image.
            title = new Label
            {
                AutoSize = true,
                Location = new Point(15, 21),
                UseMnemonic = false
            };
            title.Font = new Font(title.Font, FontStyle.Bold);
            Controls.Add(title);
        }

        public Label Title
        {
            get { return title; }
        }

        /// <summary>
        /// Draws <paramref name="image"/> once at the banner's top-left corner.
        /// </summary>
        public void SetImage(Image image)
        {
            BackgroundImageLayout = ImageLayout.None;
            BackgroundImage = image;
        }
    }
}
