// This replaces the Wizard.UI WinForms wizard framework, which no package registry serves. It is
// written from the program's calls (001_OrionInstaller/src) and holds only what they use: a sheet
// that shows one page at a time above Back, Next, Finish, Retry and Cancel buttons, and the page
// classes it shows.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Wizard.UI
{
    /// <summary>
    /// A form that shows the pages of <see cref="Pages"/> one at a time in its page area, with
    /// the button row below.
    /// </summary>
    public class WizardSheet : Form
    {
        protected Button nextButton;
        protected Panel buttonPanel;

        private readonly Button backButton;
        private readonly Button finishButton;
        private readonly Button retryButton;
        private readonly Button cancelButton;
        private readonly Panel pagePanel;
        private readonly List<WizardPage> pages = new List<WizardPage>();
        private WizardPage activePage;
        private int oldActivePageIndex = -1;
        // Set by Finish, so the close it makes does not ask OnQueryCancel.
        private bool finishing;

        public WizardSheet()
        {
            pagePanel = new Panel { Dock = DockStyle.Fill };

            // Right to left: Cancel at the right edge, then Next/Finish (one place, one shown),
            // Back and Retry.
            buttonPanel = new FlowLayoutPanel
            {
                Dock = DockStyle.Bottom,
                Height = 46,
                FlowDirection = FlowDirection.RightToLeft,
                Padding = new Padding(0, 12, 8, 0)
            };
            buttonPanel.Paint += buttonPanel_Paint;

            cancelButton = CreateButton("Cancel", new Padding(8, 0, 0, 0), cancelButton_Click);
            finishButton = CreateButton("&Finish", Padding.Empty, finishButton_Click);
            nextButton = CreateButton("&Next >", Padding.Empty, nextButton_Click);
            backButton = CreateButton("< &Back", Padding.Empty, backButton_Click);
            retryButton = CreateButton("&Retry", new Padding(0, 0, 8, 0), retryButton_Click);

            finishButton.Visible = false;
            retryButton.Visible = false;
            backButton.Enabled = false;

            // The page area is added first, so the docked button row is laid out before it.
            Controls.Add(pagePanel);
            Controls.Add(buttonPanel);
        }

        /// <summary>
        /// The pages in the order Next walks them. The first is shown when the sheet loads.
        /// </summary>
        protected List<WizardPage> Pages
        {
            get { return pages; }
        }

        protected WizardPage GetActivePage()
        {
            return activePage;
        }

        /// <summary>
        /// The index in <see cref="Pages"/> of the page that was active before the current one,
        /// or -1 when the current page was the first shown.
        /// </summary>
        public int GetOldActivePageIndex()
        {
            return oldActivePageIndex;
        }

        /// <summary>
        /// Shows the page whose Name is <paramref name="pageName"/>.
        /// </summary>
        public void SetActivePage(string pageName)
        {
            SetActivePage(pages.Find(page => page.Name == pageName));
        }

        /// <summary>
        /// Every page change comes here. The previous index is kept and the new page is shown
        /// before its SetActive handlers run, so they may change the page again.
        /// </summary>
        protected virtual void SetActivePage(WizardPage newPage)
        {
            WizardPage oldPage = activePage;
            oldActivePageIndex = pages.IndexOf(oldPage);

            if (newPage.Parent != pagePanel)
            {
                newPage.Dock = DockStyle.Fill;
                pagePanel.Controls.Add(newPage);
            }

            activePage = newPage;
            newPage.Visible = true;
            if (oldPage != null && oldPage != newPage)
            {
                oldPage.Visible = false;
            }

            newPage.RaiseSetActive(new CancelEventArgs());
        }

        /// <summary>
        /// Raises ChangeUiCulture on every page, so each one reloads its texts.
        /// </summary>
        public virtual void UpdateTextInControls()
        {
            foreach (WizardPage page in pages)
            {
                page.RaiseChangeUiCulture(new UICultureEventArgs());
            }
        }

        /// <summary>
        /// Asked before Cancel or the close box closes the sheet; setting e.Cancel keeps it open.
        /// The base raises QueryCancel on the active page.
        /// </summary>
        protected virtual void OnQueryCancel(CancelEventArgs e)
        {
            if (activePage != null)
            {
                activePage.RaiseQueryCancel(e);
            }
        }

        /// <summary>
        /// Fits the sheet to the largest page and shows the first page.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            if (pages.Count > 0)
            {
                int width = 0;
                int height = 0;
                foreach (WizardPage page in pages)
                {
                    width = Math.Max(width, page.Width);
                    height = Math.Max(height, page.Height);
                }
                ClientSize = new Size(width, height + buttonPanel.Height);
            }

            base.OnLoad(e);

            if (pages.Count > 0)
            {
                SetActivePage(pages[0]);
            }
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            if (!finishing)
            {
                OnQueryCancel(e);
            }
            base.OnFormClosing(e);
        }

        /// <summary>
        /// Back is enabled per flag. Finish replaces Next and becomes the accept button;
        /// otherwise Next is shown, enabled per flag, and is the accept button. Retry is shown
        /// only with its flag.
        /// </summary>
        internal void SetWizardButtons(WizardButtons buttons)
        {
            backButton.Enabled = (buttons & WizardButtons.Back) != 0;

            if ((buttons & WizardButtons.Finish) != 0)
            {
                finishButton.Visible = true;
                nextButton.Visible = false;
                AcceptButton = finishButton;
            }
            else
            {
                finishButton.Visible = false;
                nextButton.Visible = true;
                nextButton.Enabled = (buttons & WizardButtons.Next) != 0;
                AcceptButton = nextButton;
            }

            retryButton.Visible = (buttons & WizardButtons.Retry) != 0;
        }

        internal void EnableCancelButton(bool enable)
        {
            cancelButton.Enabled = enable;
        }

        /// <summary>
        /// Clicks Finish, Next or Back, the first of them in <paramref name="buttons"/>.
        /// </summary>
        internal void PressButton(WizardButtons buttons)
        {
            if ((buttons & WizardButtons.Finish) != 0)
            {
                finishButton.PerformClick();
            }
            else if ((buttons & WizardButtons.Next) != 0)
            {
                nextButton.PerformClick();
            }
            else if ((buttons & WizardButtons.Back) != 0)
            {
                backButton.PerformClick();
            }
        }

        private Button CreateButton(string text, Padding margin, EventHandler click)
        {
            var button = new Button { Text = text, Size = new Size(75, 23), Margin = margin, UseVisualStyleBackColor = true };
            button.Click += click;
            buttonPanel.Controls.Add(button);
            return button;
        }

        private void buttonPanel_Paint(object sender, PaintEventArgs e)
        {
            // The etched line that parts the page area from the buttons.
            ControlPaint.DrawBorder3D(e.Graphics, 0, 0, buttonPanel.Width, 2, Border3DStyle.Etched, Border3DSide.Top);
        }

        private void backButton_Click(object sender, EventArgs e)
        {
            WizardPage page = activePage;
            var args = new WizardPageEventArgs();
            page.RaiseWizardBack(args);

            int index = pages.IndexOf(page);
            if (!args.Cancel && index > 0)
            {
                SetActivePage(pages[index - 1]);
            }
        }

        private void nextButton_Click(object sender, EventArgs e)
        {
            WizardPage page = activePage;
            var args = new WizardPageEventArgs();
            page.RaiseWizardNext(args);

            int index = pages.IndexOf(page);
            if (!args.Cancel && index + 1 < pages.Count)
            {
                SetActivePage(pages[index + 1]);
            }
        }

        private void retryButton_Click(object sender, EventArgs e)
        {
            activePage.RaiseWizardRetry(new WizardPageEventArgs());
        }

        /// <summary>
        /// Finish closes the sheet whatever the handlers leave in Cancel.
        /// </summary>
        private void finishButton_Click(object sender, EventArgs e)
        {
            activePage.RaiseWizardFinish(new CancelEventArgs());
            finishing = true;
            Close();
        }

        private void cancelButton_Click(object sender, EventArgs e)
        {
            // The close asks OnQueryCancel (OnFormClosing), as the close box does.
            Close();
        }
    }
}
