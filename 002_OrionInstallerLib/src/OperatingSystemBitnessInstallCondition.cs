/*
 * Install condition that lets the installer run only when the operating system's bitness equals
 * RequiredBitness.
 */
namespace OrionInstallerLib
{
    internal class OperatingSystemBitnessInstallCondition : IInstallCondition
    {
        public OperatingSystemBitness RequiredBitness { get; set; }

        public bool AllowInstallerToRun
        {
            get
            {
                // Bitness is detected anew on every read of the property.
                OperatingSystemBitness systemBitness = new SystemInformation().Is64BitOS()
                                                           ? OperatingSystemBitness.OperatingSystem64Bit
                                                           : OperatingSystemBitness.OperatingSystem32Bit;

                // For example, requiring 32-bit on a 64-bit system returns false, blocking the
                // installer.
                return RequiredBitness == systemBitness;
            }
        }
    }
}
