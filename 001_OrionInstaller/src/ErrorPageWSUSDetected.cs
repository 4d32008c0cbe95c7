namespace OrionInstaller
{
    class ErrorPageWSUSDetected : ErrorPage
    {
        public ErrorPageWSUSDetected(string installName) : base()
        {
            // Shown text comes from the localized text table.
            string message = TextContent.OINSTDATA_LK0_2;

            this.ErrorText = message;
        }
    }
}
