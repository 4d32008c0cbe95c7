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
        /// IIS 7 came with Windows Vista and Server 2008, version 6.0.
        /// </summary>
        public bool IsPreIIS7OperatingSystem
        {
            get { return Environment.OSVersion.Version.Major < 6; }
        }
    }
}
