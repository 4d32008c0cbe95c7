using System.Windows.Forms;
using OrionInstaller.Properties;
using Wizard.UI;

namespace OrionInstaller
{
    /// <summary>
    /// Error page which is used for unsatisfied FIPS
    /// </summary>
    internal class ErrorPageFipsNotSupported : ErrorPage
    {
        public ErrorPageFipsNotSupported(string installName)
        {
            // Sets the message shown by the base ErrorPage.
            ErrorText = TextContent.OINSTDATA_VB1_53;
        }
    }
}
