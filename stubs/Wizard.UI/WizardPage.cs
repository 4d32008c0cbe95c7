// Part of the stand-in for the Wizard.UI wizard framework (see WizardSheet.cs): the page base
// class and the types its events use.
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Reflection;
using System.Windows.Forms;
using log4net;

namespace Wizard.UI
{
    [Flags]
    public enum WizardButtons
    {
        None = 0,
        Back = 1,
        Next = 2,
        Finish = 4,
        Retry = 8
    }

    /// <summary>
    /// Setting Cancel in a WizardNext or WizardBack handler keeps the current page.
    /// </summary>
    public class WizardPageEventArgs : CancelEventArgs
    {
    }

    public delegate void WizardPageEventHandler(object sender, WizardPageEventArgs e);

    public class UICultureEventArgs : EventArgs
    {
    }

    public delegate void ChangeUICulture(object sender, UICultureEventArgs e);

    /// <summary>
    /// A page of a <see cref="WizardSheet"/>. The sheet raises its events; the protected helpers
    /// act on the sheet that hosts it.
    /// </summary>
    public class WizardPage : UserControl
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>Raised each time the page becomes the active page.</summary>
        public event CancelEventHandler SetActive;
        public event WizardPageEventHandler WizardNext;
        public event WizardPageEventHandler WizardBack;
        public event WizardPageEventHandler WizardRetry;
        /// <summary>Raised by Finish; the sheet closes afterwards whatever Cancel holds.</summary>
        public event CancelEventHandler WizardFinish;
        /// <summary>Raised through the sheet's OnQueryCancel while this page is active.</summary>
        public event CancelEventHandler QueryCancel;
        /// <summary>Raised by the sheet's UpdateTextInControls.</summary>
        public event ChangeUICulture ChangeUiCulture;

        /// <summary>
        /// The sheet hosting this page, or null while the page has not been shown.
        /// </summary>
        protected WizardSheet GetWizard()
        {
            return FindForm() as WizardSheet;
        }

        protected void SetWizardButtons(WizardButtons buttons)
        {
            GetWizard().SetWizardButtons(buttons);
        }

        protected void EnableCancelButton(bool enable)
        {
            GetWizard().EnableCancelButton(enable);
        }

        protected void PressButton(WizardButtons buttons)
        {
            GetWizard().PressButton(buttons);
        }

        /// <summary>
        /// Opens <paramref name="url"/> in the default browser; a failure is logged.
        /// </summary>
        public static void OpenUrlLink(string url, Control owner)
        {
            OpenUrlLink(url, owner, false);
        }

        /// <summary>
        /// Opens <paramref name="url"/> in the default browser. A failure reaches the caller when
        /// <paramref name="throwOnError"/> is true and is logged otherwise.
        /// </summary>
        public static void OpenUrlLink(string url, Control owner, bool throwOnError)
        {
            try
            {
                Process.Start(url);
            }
            catch (Exception ex) when (!throwOnError)
            {
                log.Error(string.Format("Opening URL {0} from {1} failed.", url, owner.Name), ex);
            }
        }

        protected void OpenUrlLink(string url, bool throwOnError)
        {
            OpenUrlLink(url, this, throwOnError);
        }

        internal void RaiseSetActive(CancelEventArgs e)
        {
            SetActive?.Invoke(this, e);
        }

        internal void RaiseWizardNext(WizardPageEventArgs e)
        {
            WizardNext?.Invoke(this, e);
        }

        internal void RaiseWizardBack(WizardPageEventArgs e)
        {
            WizardBack?.Invoke(this, e);
        }

        internal void RaiseWizardRetry(WizardPageEventArgs e)
        {
            WizardRetry?.Invoke(this, e);
        }

        internal void RaiseWizardFinish(CancelEventArgs e)
        {
            WizardFinish?.Invoke(this, e);
        }

        internal void RaiseQueryCancel(CancelEventArgs e)
        {
            QueryCancel?.Invoke(this, e);
        }

        internal void RaiseChangeUiCulture(UICultureEventArgs e)
        {
            ChangeUiCulture?.Invoke(this, e);
        }
    }
}
