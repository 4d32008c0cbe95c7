// Part of the stand-in for the Wizard.UI wizard framework (see WizardSheet.cs): the outer page
// (first or last) with a sidebar down its left edge.
using System.Windows.Forms;

namespace Wizard.UI
{
    /// <summary>
    /// A page with a sidebar panel docked along its left edge; the page sets its image and
    /// colour.
    /// </summary>
    public class ExternalWizardPage : WizardPage
    {
        private readonly Panel sidebar;

        public ExternalWizardPage()
        {
            sidebar = new Panel { Dock = DockStyle.Left, Width = 165 };
            Controls.Add(sidebar);
        }

        protected Panel Sidebar
        {
            get { return sidebar; }
        }
    }
}
