using System;
using Microsoft.Win32;

namespace OrionInstallerLib
{
    public class SystemInformation
    {
        public bool Is64BitOS()
        {
            return Environment.Is64BitOperatingSystem;
        }

        /// <summary>
        /// IIS setup registers its version under InetStp.
        /// </summary>
        public bool IsIISInstalled
        {
            get
            {
                int majorVersion;
                return Registry3264.TryGet(RegistryHive.LocalMachine, @"SOFTWARE\Microsoft\InetStp", "MajorVersion", out majorVersion);
            }
        }

        /// <summary>
        /// The machine's FIPS policy: FipsAlgorithmPolicy's Enabled value is 1.
        /// </summary>
        public bool IsFipsEnabled
        {
            get
            {
                int enabled;
                return Registry3264.TryGet(RegistryHive.LocalMachine, @"SYSTEM\CurrentControlSet\Control\Lsa\FipsAlgorithmPolicy", "Enabled", out enabled) && enabled == 1;
            }
        }

        /// <summary>
        /// WSUS setup registers itself under Update Services.
        /// </summary>
        public bool IsWsusInstalled
        {
            get
            {
                using (var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Update Services\Server\Setup"))
                {
                    return key != null;
                }
            }
        }

        /// <summary>
        /// IIS 7 came with Windows Vista and Server 2008, version 6.0.
        /// </summary>
        public bool IsPreIIS7OperatingSystem
        {
            get { return Environment.OSVersion.Version.Major < 6; }
        }
    }
}
