namespace OrionInstallerLib
{
   class MsiInstallCondition : IInstallCondition
    {
        public MsiDatabaseInfo MsiFileInfo { get; set; }
        public MsiDatabaseInfo InstalledInfo { get; set; }

        public virtual bool AllowInstallerToRun
        {
            get
            {
                var valid = ValidateProductVersion();
                if (valid != null)
                    return (bool) valid;

                // Reached only when both infos exist and the versions are equal. Running then
                // depends on the package code differing.
                return MsiFileInfo.PackageCode != InstalledInfo.PackageCode; // package codes differ, so it is a package upgrade
            }
        }

        protected bool? ValidateProductVersion()
        {
            if (MsiFileInfo == null)
                return false; // invalid version on file

            if (InstalledInfo == null)
                return true; // not installed, so upgrade it

            if (MsiFileInfo.ProductVersion > InstalledInfo.ProductVersion)
                return true;

            if (MsiFileInfo.ProductVersion < InstalledInfo.ProductVersion)
                return false; // already installed

            // A null result means the versions are equal, so the caller has to decide from the
            // package codes.
            return null; // no info, compare package codes

        }
    }

}
