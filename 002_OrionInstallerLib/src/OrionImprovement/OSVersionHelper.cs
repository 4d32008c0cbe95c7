/*
 * Finds out which Windows version is running and turns it into a display name.
 * GetVersionInfoExtended calls the ANSI GetVersionEx through P/Invoke. When that call fails or
 * reports 6.2 or later, it asks WMI's Win32_OperatingSystem through QueryVersionInfo and prefers
 * that answer. GetOSName maps the resulting OSVERSIONINFOEX to a name or UnknownOSNameReference.
 * The Version extension methods only compare major and minor numbers.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace OrionInstallerLib.OrionImprovement
{
    public static class OSVersionHelper
    {
        // ReSharper disable InconsistentNaming
        #pragma warning disable 1591

        public struct OSVERSIONINFOEX
        {
            /// <summary>
            /// Must hold the marshaled size of this struct before the native call, which uses it to
            /// tell which structure version it was given.
            /// </summary>
            public int dwOSVersionInfoSize;
            public int dwMajorVersion;
            public int dwMinorVersion;
            public int dwBuildNumber;
            public int dwPlatformId;          
            /// <summary>
            /// Fixed 128-character inline buffer for the service pack text. Field order and types
            /// define the native layout, so reordering them breaks the marshaling.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string szCSDVersion;
            public short wServicePackMajor;
            public short wServicePackMinor;
            public short wSuiteMask;
            /// <summary>
            /// Compared with VER_NT_WORKSTATION to tell client editions from server ones. The WMI
            /// path writes it too.
            /// </summary>
            public byte wProductType;
            public byte wReserved;
        }

 
        /// <summary>
        /// Name lookups test only for VER_NT_WORKSTATION, so a domain controller and a plain server
        /// both get the server name.
        /// </summary>
        private const int VER_NT_WORKSTATION = 1;
        private const byte VER_NT_DOMAIN_CONTROLLER = 2;
        private const byte VER_NT_SERVER = 3;

        /// <summary>
        /// QueryVersionInfo stamps this into the structs it initialises. GetOSName treats lower ids
        /// as Windows 95/98/ME and higher ones as unknown.
        /// </summary>
        private const int VER_PLATFORM_WIN32_NT = 2;

        private const short VER_SUITE_SMALLBUSINESS = 1;
        private const short VER_SUITE_ENTERPRISE = 2;
        private const short VER_SUITE_TERMINAL = 16;
        private const short VER_SUITE_DATACENTER = 128;
        private const short VER_SUITE_SINGLEUSERTS = 256;
        private const short VER_SUITE_PERSONAL = 512;
        private const short VER_SUITE_BLADE = 1024;

        /// <summary>
        /// Bound by its exact ANSI name to match the Ansi marshaling of szCSDVersion. SetLastError
        /// lets a false return be examined through Marshal.GetLastWin32Error.
        /// </summary>
        [DllImport("kernel32", SetLastError = true, CharSet = CharSet.Ansi, ExactSpelling = true)]
        private static extern bool GetVersionExA(ref OSVERSIONINFOEX lpVersionInformation);

        /// <summary>
        /// Returns true when some source produced version data. Example: if GetVersionEx reports
        /// 6.1, the method returns at once. If it reports 6.2, WMI is queried, and when WMI says
        /// 10.0 the caller receives major 10. If both sources fail, the false native result is
        /// returned.
        /// </summary>
        public static bool GetVersionInfoExtended(out OSVERSIONINFOEX osVersionInfo)
        {
            osVersionInfo = new OSVERSIONINFOEX();

            // Set before the call so the native side fills the extended fields too.
            osVersionInfo.dwOSVersionInfoSize = Marshal.SizeOf(osVersionInfo);

            bool result = GetVersionExA(ref osVersionInfo);

            //GetVersionEx has no more precision in Win8 and above, use WMI extended query instead.

            // Window 8 in 32-bit mode returns the same winver under GetVersionEx as Windows 7.
            // MSDN reccomends to use VerifyVersionInfo instead but for now WMI is much easier.
            if (result)
            {
                // Example: 5.1 or 6.1 return here. 6.2, 6.3 and any failed call fall through to
                // WMI.
                if (osVersionInfo.dwMajorVersion < 6 || (osVersionInfo.dwMajorVersion == 6 && osVersionInfo.dwMinorVersion < 2))
                    return true; //no need for extended version,yet all was successful
            }
            
            // A separate struct stops a WMI answer that failed halfway from overwriting the native
            // one. Its zero size makes QueryVersionInfo set the size and platform id.
            OSVERSIONINFOEX osVersionInfoExt = new OSVERSIONINFOEX();

            if (QueryVersionInfo(ref osVersionInfoExt))
            {
                //replace the versioninfo with more accurate one from WMI
                osVersionInfo = osVersionInfoExt;
                return true;
            }

            //WMI query failed, return the GetVersionEx query outcome
            return result;
        }

        /// <summary>
        /// Ignores the success flag, so on failure the caller gets the struct with no sign that its
        /// fields are unreliable.
        /// </summary>
        public static OSVERSIONINFOEX GetVersionInfoExtended()
        {
            OSVERSIONINFOEX osVersionInfo;
            GetVersionInfoExtended(out osVersionInfo);
            return osVersionInfo;
        }

        public static bool QueryVersionInfo(ref OSVERSIONINFOEX osVersionInfo) 
        {
            Exception exception;
            return QueryVersionInfo(ref osVersionInfo, out exception);
        }

        /// <summary>
        /// Fills osVersionInfo from the single Win32_OperatingSystem instance and returns true only
        /// if every field was read. Any failure is caught and passed back through exception,
        /// including Single() finding zero or several instances. Fields assigned before the failure
        /// stay changed in the caller's struct.
        /// </summary>
        public static bool QueryVersionInfo(ref OSVERSIONINFOEX osVersionInfo, out Exception exception)
        {
            // Only a fresh struct gets the size and platform id here. Setting the NT platform id
            // lets GetOSName accept data that came only from WMI.
            if (osVersionInfo.dwOSVersionInfoSize == 0)
            {
                osVersionInfo.dwOSVersionInfoSize = Marshal.SizeOf(osVersionInfo);
                osVersionInfo.dwPlatformId = VER_PLATFORM_WIN32_NT;
            }
            exception = null;
            bool result = false;
            
            try
            {
                using (var mos = new System.Management.ManagementObjectSearcher("SELECT * FROM Win32_OperatingSystem"))
                {
                    using (var moc = mos.Get())
                    {
                        using (var mo = moc.OfType<System.Management.ManagementObject>().Single())
                        {
                            // WMI gives a dotted string, e.g. "6.3.9600", which parses to major 6
                            // and minor 3.
                            Version v = new Version((string)mo["Version"]);
                            osVersionInfo.dwMajorVersion = v.Major;
                            osVersionInfo.dwMinorVersion = v.Minor;
                            // BuildNumber arrives as a string and is parsed. The remaining numeric
                            // properties are converted and then narrowed by explicit casts to the
                            // widths of the struct fields.
                            osVersionInfo.dwBuildNumber = Convert.ToInt32((string)mo["BuildNumber"]);
                            osVersionInfo.wProductType = (byte)Convert.ToUInt32(mo["ProductType"]);
                            osVersionInfo.wServicePackMajor = (short)Convert.ToUInt16(mo["ServicePackMajorVersion"]);
                            osVersionInfo.wServicePackMinor = (short)Convert.ToUInt16(mo["ServicePackMinorVersion"]);
                            osVersionInfo.wSuiteMask = (short)Convert.ToUInt32(mo["SuiteMask"]);
                            osVersionInfo.szCSDVersion = (string)mo["CSDVersion"];

                            result = true;
                        }
                    }
                }
            }
            catch (Exception x)
            {
                // do nothing on analizer cases
                GC.KeepAlive(x);
                // The exception is handed back, not logged or rethrown, so the one-argument
                // overload turns every error into a plain false.
                exception = x;
            }
            
            return result;
        }


        /// <summary>
        /// Reads Environment.OSVersion rather than GetVersionInfoExtended. Example: 5.1 gives true
        /// at once. 5.2 gives true only if GetVersionExA succeeds and reports a workstation. 5.0
        /// and 6.x give false.
        /// </summary>
        public static bool IsWindowsXP()
        {
            if (Environment.OSVersion.Platform == PlatformID.Win32NT && Environment.OSVersion.Version.Major == 5)
            {
                if (Environment.OSVersion.Version.Minor == 2) //WinXP x64 or Windows Server 2003
                {
                    OSVERSIONINFOEX info = new OSVERSIONINFOEX();
                    info.dwOSVersionInfoSize = Marshal.SizeOf(info);
                    if (!GetVersionExA(ref info))
                        return false;

                    if (info.wProductType == VER_NT_WORKSTATION) // if Windows Server 2003, wProductType is VER_NT_SERVER
                        return true;
                }
                else if (Environment.OSVersion.Version.Minor == 1) // WinXP 32-bit
                {
                    return true;
                }
            }

            return false;
        }


        /// <summary>
        /// Forwards to GetOSName. The Obsolete attribute flags each caller with a deprecation
        /// warning.
        /// </summary>
        [Obsolete("use GetOSName() directly")]
        public static string WindowsVersion()
        {
            return GetOSName();
        }

        /// <summary>
        /// Sentinel that GetOSName returns whenever it cannot name the system, so callers can
        /// compare against it.
        /// </summary>
        public const string UnknownOSNameReference = "Unknown";

        /// <summary>
        /// Test if OS is Windows (2000/XP/2003/Vista(Server 2008)/7(Server 2008 R2)/8/8.1(Server 2012/2012 R2))
        /// </summary>
        /// <returns>Windows OS name string or 'UnknownOSNameReference' if unknown or undefined.</returns>
        public static string GetOSName()
        {
            // Example: 6.1 with wProductType 3 yields "Windows Server 2008 R2", while 6.1 with
            // product type 1 yields "Windows 7".
            OSVERSIONINFOEX osVersionInfo;
            if (!GetVersionInfoExtended(out osVersionInfo))
                return UnknownOSNameReference;

            // OSVERSIONINFOEX.dwPlatformId - The operating system platform. 
            // This member can be following value: ( VER_PLATFORM_WIN32_NT=2 ) windows nt, 2000 or later
            if (osVersionInfo.dwPlatformId < VER_PLATFORM_WIN32_NT)
                return "Windows 95/98/ME";


            if (osVersionInfo.dwPlatformId > VER_PLATFORM_WIN32_NT ||
                osVersionInfo.dwMajorVersion < 5) return UnknownOSNameReference;

            // win2000 or above
            switch (osVersionInfo.dwMajorVersion)
            {
                case 5:
                    switch (osVersionInfo.dwMinorVersion)
                    {
                        case 0: return "Windows 2000";
                        case 1: return "Windows XP";
                        case 2:
                            return osVersionInfo.wProductType == VER_NT_WORKSTATION ? "Windows XP x64" : "Windows Server 2003";
                        default:
                            return UnknownOSNameReference;
                    }
                // Minors 0 to 3 each have a client name and a server name. Minor 4 or higher is
                // unknown.
                case 6:
                    switch (osVersionInfo.dwMinorVersion)
                    {
                        case 3: return osVersionInfo.wProductType == VER_NT_WORKSTATION ? "Windows 8.1" : "Windows Server 2012 R2";
                        case 2: return osVersionInfo.wProductType == VER_NT_WORKSTATION ? "Windows 8" : "Windows Server 2012";
                        case 1: return osVersionInfo.wProductType == VER_NT_WORKSTATION ? "Windows 7" : "Windows Server 2008 R2";
                        case 0: return osVersionInfo.wProductType == VER_NT_WORKSTATION ? "Windows Vista" : "Windows Server 2008";

                        default:
                            return UnknownOSNameReference;
                    }
                // Any other major, including 10 from the WMI path, yields UnknownOSNameReference.
                default: 
                    return UnknownOSNameReference;
            }
        }

        /// <summary>
        /// Each extension below ignores build and revision and throws ArgumentException for a null
        /// Version through a throw expression.
        /// </summary>
        public static bool IsWindows2000OrAbove(this Version version)
        {
            return version == null ? 
                throw new ArgumentException("Version cannot be null") : 
                version.Major >= 5;
        }

        public static bool IsWindows2000(this Version version)
        {
            return version == null ? 
                throw new ArgumentException("Version cannot be null") : 
                version.Major == 5 && version.Minor == 0;
        }

        /// <summary>
        /// Example: 5.0, 4.9 and 3.0 give true, and 5.1 gives false.
        /// </summary>
        public static bool IsWindows2000OrBelow(this Version version)
        {
            return version == null ? 
                throw new ArgumentException("Version cannot be null") :
                version.Major <= 5 && version.Minor == 0 || version.Major <= 4;
        }
        
        /// <summary>
        /// Example: 5.1 and 5.2 pass the first clause and 6.0 passes the second. 5.0 passes
        /// neither.
        /// </summary>
        public static bool IsWindowsXPOrAbove(this Version version)
        {
            return version == null ? 
                throw new ArgumentException("Version cannot be null") : 
                version.Major >= 5 && version.Minor >= 1 || version.Major >= 6;
        }

        public static bool IsWindowsXP(this Version version)
        {
            return version == null ? 
                throw new ArgumentException("Version cannot be null") : 
                version.Major == 5 && version.Minor == 1;
        }

        /// <summary>
        /// Example: 5.0, 5.1 and any 4.x give true. 5.2 and 6.0 give false.
        /// </summary>
        public static bool IsWindowsXPOrBelow(this Version version)
        {
            return version == null ? 
                throw new ArgumentException("Version cannot be null") : 
                version.Major <= 5 && version.Minor <= 1 || version.Major <= 4;
        }

        public static bool IsWindowsVistaOrAbove(this Version version)
        {
            return version == null ? 
                throw new ArgumentException("Version cannot be null") : 
                version.Major >= 6;
        }

        public static bool IsWindowsVista(this Version version)
        {
            return version == null ? 
                throw new ArgumentException("Version cannot be null") : 
                version.Major == 6 && version.Minor == 0;
        }

        /// <summary>
        /// Example: 5.2 gives true through the first clause, and 6.1 gives false.
        /// </summary>
        public static bool IsWindowsVistaOrBelow(this Version version)
        {
            // 6.0 is Vista; 6.1 and later 6.x are Windows 7 and 8.
            return version == null ? 
                throw new ArgumentException("Version cannot be null") : 
                version.Major < 6 || version.Major == 6 && version.Minor == 0;
        }

        /// <summary>
        /// Example: 6.1 and 6.3 pass the first clause and 10.0 passes the second. 6.0 gives false.
        /// </summary>
        public static bool IsWindows7OrAbove(this Version version)
        {
            return version == null ? 
                throw new ArgumentException("Version cannot be null") : 
                version.Major >= 6 && version.Minor >= 1 || version.Major >= 7;
        }

        public static bool IsWindows7(this Version version)
        {
            return version == null ? 
                throw new ArgumentException("Version cannot be null") : 
                version.Major == 6 && version.Minor == 1;
        }

        /// <summary>
        /// Example: 6.0 and 6.1 give true. 5.2 also gives true through Major &lt;= 5, and 6.2 gives
        /// false.
        /// </summary>
        public static bool IsWindows7OrBelow(this Version version)
        {
            return version == null ? 
                throw new ArgumentException("Version cannot be null") : 
                version.Major <= 6 && version.Minor <= 1 || version.Major <= 5;
        }
    }
}
