/*
 * Reads the ProductCode, ProductVersion, PackageCode and UpgradeCode properties from an MSI
 * session. The session is opened either on a package file or on an already installed product found
 * by its upgrade code. Both entry points first switch the installer's internal UI to silent, a
 * setting that stays in effect after they return. Both share LoadFromSession to build the result.
 */
using System;
using System.Linq;
using Microsoft.Deployment.WindowsInstaller;
using log4net;

namespace OrionInstallerLib
{

    internal class MsiDatabaseInfo
    {
        private static readonly ILog _log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public string ProductCode { get; set; }

        public Version ProductVersion { get; set; }

        public string PackageCode { get; set; }

        public string UpgradeCode { get; set; }

        /// <summary>
        /// Opens an MSI database file and pulls out the key product information.
        /// </summary>
        /// <param name="msiFileName">Full path to the .msi database file.</param>
        /// <returns>Product information for the database file</returns>
        public static MsiDatabaseInfo FromMsiFile(string msiFileName)
        {
            try
            {
                Installer.SetInternalUI(InstallUIOptions.Silent);
                // The second argument opens the package while ignoring machine state. Only
                // InstallerException is wrapped in an ApplicationException; other exceptions pass
                // through unchanged.
                using (var session = Installer.OpenPackage(msiFileName, true))
                {
                    return LoadFromSession(session);
                }
            }
            catch (InstallerException ex)
            {
                throw new ApplicationException("Unable to load MSI database inforamtion from " + msiFileName, ex);
            }
        }

        public static MsiDatabaseInfo FromInstalledProduct(string upgradeCode)
        {
            Installer.SetInternalUI(InstallUIOptions.Silent);
            var products = ProductInstallation.GetRelatedProducts(upgradeCode);
            // Counting enumerates the related products once just for this warning; the list is
            // then read again to take its first entry.
            if (_log.IsWarnEnabled)
            {
                int count = products.Count();
                if (count > 1)
                {
                    _log.WarnFormat("Found {0} installed products that match the upgrade code of {1}.  Only the first one will be used.",
                                    count, upgradeCode);
                }
            }
            var product = products.FirstOrDefault();
            if (product == null)
            {
                return null; // None of the related files matched the Upgrade Code
            }
            _log.InfoFormat("Found related product \"{0}\" v{1} already installed.", product.ProductName, product.ProductVersion);
            // Opens a session on the installed product by its product code and disposes it once
            // the properties are read.
            using (var session = Installer.OpenProduct(product.ProductCode))
            {
                return LoadFromSession(session);
            }
        }

        private static MsiDatabaseInfo LoadFromSession(Session session)
        {
            if (session == null)
            {
                return null;
            }
            // A ProductVersion that does not parse becomes 1.0, so a built result never has a null
            // ProductVersion.
            var productVersion = AttributeConverter.ParseVersionOrDefault(session["ProductVersion"]);
            return new MsiDatabaseInfo
                       {
                           ProductCode = session["ProductCode"],
                           ProductVersion = productVersion ?? new Version(1, 0),
                           PackageCode = session["PackageCode"],
                           UpgradeCode = session["UpgradeCode"]
                       };
        }
    }
}
