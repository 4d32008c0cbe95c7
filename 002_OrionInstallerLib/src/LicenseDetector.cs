/*
 * Reads the HadLicenseAtSetup registry value and logs it when present. A read failure is logged
 * through the error callback instead of propagating.
 */
namespace OrionInstallerLib
{
    using System.Reflection;

    public static class LicenseDetector
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public static void GetOrSetOipHadLicenseAtSetup()
        {
            log.Info("Starting initialization of registry key HadLicenseAtSetup.");
            // A read failure is logged and the callback returns true (handled), so the result is
            // null.
            var hadLicenseAtStart = Registry3264.GetOrionHadLicenseAtSetup(ex =>
            {
                log.Error("Cannot read registry key HadLicenseAtSetup.", ex);
                return true;
            });

            // Only a stored value is logged here; a missing or unreadable value leaves just the
            // start message in the log.
            if (hadLicenseAtStart.HasValue)
            {
                log.InfoFormat("Registry key HadLicenseAtSetup is already initialized with value {0}", hadLicenseAtStart.Value);
                return;
            }
        }
    }
}
