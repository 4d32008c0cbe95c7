using OrionInstallerLib;

namespace OrionInstaller
{
    /// <summary>
    /// Error page for a SQL Server version that isn't valid
    /// </summary>
    public class ErrorPageInvalidSqlServerVersion : ErrorPage
    {
        /// <summary>
        /// The base constructor builds the page and error icon. The message comes only from
        /// ErrorText.
        /// </summary>
        public ErrorPageInvalidSqlServerVersion(InstallerSettings settings)
        {
        }
    }
}
