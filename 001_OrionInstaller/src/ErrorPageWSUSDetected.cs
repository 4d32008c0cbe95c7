/*
 * Error wizard page that shows one fixed, localized error message.
 */
namespace OrionInstaller
{
    class ErrorPageWSUSDetected : ErrorPage
    {
        public ErrorPageWSUSDetected(string installName) : base()
        {
            this.ErrorText = TextContent.OINSTDATA_LK0_2;
        }
    }
}
