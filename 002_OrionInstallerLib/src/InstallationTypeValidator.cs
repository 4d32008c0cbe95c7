/*
 * Decides whether the type of the current installation is compatible with the type of the previous
 * installation.
 */
namespace OrionInstallerLib
{
    public class InstallationTypeValidator
    {
        public InstallationType.InstallationEnumType PreviousInstallationType { get; set; }

        public InstallationType.InstallationEnumType ThisInstallationType { get; set; }

        public bool IsValid
        {
            get
            {
                // With no known previous installation there is nothing to conflict with.
                if(PreviousInstallationType ==  InstallationType.InstallationEnumType.Unknown)
                    return true;

                bool prevWasFull = PreviousInstallationType == InstallationType.InstallationEnumType.Full;
                bool thisIsFull = ThisInstallationType == InstallationType.InstallationEnumType.Full;

                // XOR is true when exactly one side is Full, so Full over non-Full (or the
                // reverse) is invalid, while two non-Full types of any kind pass.
                return !(prevWasFull ^ thisIsFull);
            }
        }
    }
}
