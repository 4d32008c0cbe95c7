using System;
using System.Drawing;
using System.Windows.Forms;
using OrionInstaller.Properties;
using Wizard.UI;

namespace OrionInstaller
{
    /// <summary>
    /// Message box to show detailed error message or show internal exceptions
    /// </summary>
    public partial class ErrorMessageBox : Form
    {
        private bool windowExpanded;

        /// <summary>
        /// Create instance of error message box and translate it's content
        /// </summary>
        public ErrorMessageBox()
        {
            // required for initialize components
            InitializeComponent();

            // Fill in translated strings
            messageTitleLabel.Text = TextContent.OINSTDATA_VB1_64;
            knowledgeBaseLink.Text = String.Format(TextContent.OINSTDATA_VB1_65, TextContent.OINSTDATA_VB1_66);
            lblOr.Text = TextContent.OINSTDATA_VB1_67;
            // The link starts at the inserted name's length plus 2 characters before the end of
            // the formatted text, so the format string must place the name near its end. For
            // example, a 60-character text with a 14-character name starts the link at 44.
            knowledgeBaseLink.LinkArea = new LinkArea(knowledgeBaseLink.Text.Length - TextContent.OINSTDATA_VB1_66.Length - 2, knowledgeBaseLink.Text.Length);
            supportLink.Text = TextContent.OINSTDATA_VB1_68;
            supportLink.LinkArea = new LinkArea(0, supportLink.Text.Length);
            closeButton.Text = TextContent.OINSTDATA_VB1_69;
            detailsButton.Text = TextContent.OINSTDATA_VB1_70;
            Text = TextContent.OINSTDATA_VB1_71;

            // Subscribed after InitializeComponent, so the handler also runs when the static Show
            // methods fill in the details text after construction.
            messageDetailsTextBox.TextChanged += messageDetailsTextBox_TextChanged;

            supportLink.LinkClicked += LinkClicked;
            knowledgeBaseLink.LinkClicked += LinkClicked;

            // Guard against an empty Links collection before indexing the first link.
            if (supportLink.Links.Count > 0)
                supportLink.Links[0].LinkData = TextContent.ErrorMessageBox_SupportUrl;
            if (knowledgeBaseLink.Links.Count > 0)
                knowledgeBaseLink.Links[0].LinkData = String.Format(TextContent.ErrorMessageBox_KnowledgeBaseUrl, TextContent.CurrentHelpLanguage);



            // set default state
            SetWindowExpanded(false);

            // load system icon
            pictureBox.Image = SystemIcons.Error.ToBitmap();
        }

        /// <summary>
        /// Set window to expanded or not expanded state
        /// </summary>
        /// <param name="expand">window is expanded</param>
        private void SetWindowExpanded(bool expand)
        {
            this.SuspendLayout();
            // Both heights come from the designer's MinimumSize and MaximumSize, so changing
            // either changes what is hidden when collapsed.
            this.Height = expand ? this.MaximumSize.Height : this.MinimumSize.Height;
            detailsButton.Text = expand ? Resources.ErrorMessageBox_HideDetails : Resources.ErrorMessageBox_ShowDetails;

            windowExpanded = expand;
            this.ResumeLayout();
        }

        /// <summary>
        /// Change TextBox scroll bars viz based on puting content width = just tho to verify if scroll bars shoudl be visible
        /// </summary>
        private void messageDetailsTextBox_TextChanged(object sender, EventArgs e)
        {
            // Text is measured with word wrapping inside the box's display area, so only its
            // height can overflow and only a vertical scroll bar is ever shown.
            var textSize = TextRenderer.MeasureText(messageDetailsTextBox.Text, messageDetailsTextBox.Font, messageDetailsTextBox.DisplayRectangle.Size, TextFormatFlags.WordBreak);

            messageDetailsTextBox.ScrollBars = textSize.Height > messageDetailsTextBox.Height ? ScrollBars.Vertical : ScrollBars.None;
        }

        /// <summary>
        /// Open url links
        /// </summary>
        private void LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // LinkData stays null if no URL was assigned, and then the click does nothing.
            if (e.Link != null && e.Link.LinkData != null)
            {
                WizardPage.OpenUrlLink(e.Link.LinkData.ToString(), this, false);
            }
        }

        /// <summary>
        /// Button handler expand/collapse window.
        /// </summary>
        private void detailsButton_Click(object sender, EventArgs e)
        {
            SetWindowExpanded(!windowExpanded);
        }

        /// <summary>
        /// Close window
        /// </summary>
        private void closeButton_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Show exception message and details
        /// </summary>
        /// <param name="exception">Exception to display</param>
        /// <returns>Dialog result</returns>
        public static DialogResult Show(Exception exception)
        {
            using (ErrorMessageBox messageBox = new ErrorMessageBox())
            {
                // A null exception shows empty details instead of throwing.
                messageBox.messageDetailsTextBox.Text = exception != null ? exception.ToString() : String.Empty;
                if (messageBox.knowledgeBaseLink.Links.Count > 0 && exception != null)
                    messageBox.knowledgeBaseLink.Links[0].LinkData = String.Format(TextContent.ErrorMessageBox_KnowledgeBaseUrl, TextContent.CurrentHelpLanguage);

                // Modal, so this returns only after the box is closed.
                return messageBox.ShowDialog();
            }
        }

        /// <summary>
        /// Show the details text mesage
        /// </summary>
        /// <param name="details">Message to display</param>
        /// <returns>Dialog result</returns>
        public static DialogResult Show(string details)
        {
            using (var messageBox = new ErrorMessageBox())
            {
                messageBox.messageDetailsTextBox.Text = details;
                return messageBox.ShowDialog();
            }
        }
    }
}
