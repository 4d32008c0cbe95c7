/*
 * Opens registry keys read-only through advapi32 calls and reads REG_SZ and REG_DWORD values as
 * strings. OpenSubkey returns an instance, or null when the key cannot be opened. GetValue asks
 * the registry for the type and size first and then reads the data with the overload that matches
 * that type. The handle is closed when Dispose runs or when the safe handle is released.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;

namespace OrionInstallerLib.Utils
{
    /// <summary>
    /// This is to replace Microsoft.Win32.RegistryKey since it's not usable in WiX v3.8.1+ custom actions
    /// </summary>
    public class RegistryKey2 : IRegistryKey2
    {
        /// <summary>
        /// Read-only access. The WOW64 flag picks the 32- or 64-bit view: Key32Bit opens the 32-bit
        /// view, Key64Bit the 64-bit one.
        /// </summary>
        private const int KEY_QUERY_VALUE = 0x0001;
        private const int KEY_WOW64_32KEY = 0x0200;
        private const int KEY_WOW64_64KEY = 0x0100;

        private const int REG_NONE = 0;
        private const int REG_SZ = 1;
        private const int REG_DWORD = 4;

        private SafeRegistryHandle _handle;

        private RegistryKey2(SafeRegistryHandle handle)
        {
            _handle = handle;
        }

        public static RegistryKey2 OpenSubkey(RegistryHive registryHive, RegistryView registryView, string keyName)
        {
            // RegistryHive values equal the predefined root-key handles. The cast through uint
            // keeps the high bit from being sign-extended when widened to a pointer.
            var hKey = new UIntPtr(unchecked((uint)registryHive));

            SafeRegistryHandle handle;
            // Any view other than Key32Bit, including Default, opens the 64-bit view.
            var registrySam = KEY_QUERY_VALUE | (registryView == RegistryView.Key32Bit ? KEY_WOW64_32KEY : KEY_WOW64_64KEY);

            // A non-zero result is a Win32 error code. It is turned into null rather than an
            // exception, so callers must check for null.
            if (NativeMethods.RegOpenKeyEx(hKey, keyName, 0, registrySam, out handle) != 0 || handle.IsInvalid)
            {
                return null;
            }

            return new RegistryKey2(handle);
        }

        public string GetValue(string valueName)
        {
            if (_handle.IsInvalid)
            {
                throw new InvalidOperationException("Registry Key is not open.");
            }

            int type;
            var regValueSize = 0;

            // first get the type and byte size which will be returned in regValueSize
            if (NativeMethods.RegQueryValueEx(_handle, valueName, REG_NONE, out type, (byte[])null, ref regValueSize) != 0)
            {
                return null;
            }

            // A value stored with type REG_NONE is reported the same way as a missing value.
            if (type == REG_NONE)
            {
                return null;
            }

            // REG_SZ - string
            if (type == REG_SZ)
            {
                // Capacity comes from the byte size reported by the first call, and that size is
                // passed back in as the buffer length.
                var sb = new System.Text.StringBuilder(regValueSize);

                if (NativeMethods.RegQueryValueEx(_handle, valueName, REG_NONE, out type, sb, ref regValueSize) != 0)
                {
                    throw new ApplicationException("Unable to get value, although it was already determined that '" + valueName + "' is REG_SZ.");
                }

                return sb.ToString();
            }

            // REG_DWORD - return as a string
            if (type == REG_DWORD)
            {
                int value;
                if (NativeMethods.RegQueryValueEx(_handle, valueName, REG_NONE, out type, out value, ref regValueSize) != 0)
                {
                    throw new ApplicationException("Unable to get value, although it was already determined that '" + valueName + "' is REG_DWORD.");
                }

                // The DWORD is read into a signed int, so 1 becomes "1" and 0xFFFFFFFF becomes
                // "-1".
                return value.ToString();
            }

            // other registry types are not supported
            throw new ArgumentException("Unsupported registry type.  Only REG_SZ and REG_DWORD are supported. " +
                                        valueName + " reports a type of " + type);
        }

        /// <summary>
        /// Repeated calls are harmless because the handle field is cleared after the first one.
        /// </summary>
        public void Dispose()
        {
            if (_handle != null)
            {
                _handle.Dispose();
                _handle = null;
            }
        }

        /// <summary>
        /// Owns the native key handle (base(true)). The public parameterless constructor lets the
        /// interop marshaller create it for the out parameter of RegOpenKeyEx.
        /// </summary>
        private class SafeRegistryHandle : SafeHandleZeroOrMinusOneIsInvalid
        {
            public SafeRegistryHandle()
                : base(true)
            {
            }

            protected override bool ReleaseHandle()
            {
                // Release counts as successful only when RegCloseKey returns zero.
                return NativeMethods.RegCloseKey(handle) == 0;
            }
        }

        /// <summary>
        /// The three RegQueryValueEx overloads differ only in the data buffer: a byte array for the
        /// size query, a StringBuilder for strings and an int for DWORDs.
        /// </summary>
        private static class NativeMethods
        {
            [DllImport("advapi32.dll", SetLastError = true)]
            public static extern Int32 RegCloseKey(IntPtr hKey);

            [DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
            public static extern Int32 RegOpenKeyEx(UIntPtr hKey, [MarshalAs(UnmanagedType.LPWStr)] String subKey,
                uint options, Int32 sam, out SafeRegistryHandle phkResult);

            [DllImport("advapi32.dll", SetLastError = true)]
            public static extern Int32 RegQueryValueEx(SafeRegistryHandle hKey, String lpValueName,
                Int32 lpReserved, out Int32 lpType,
                System.Text.StringBuilder lpData, ref Int32 lpcbData);

            [DllImport("advapi32.dll", SetLastError = true)]
            public static extern Int32 RegQueryValueEx(SafeRegistryHandle hKey, String lpValueName,
                Int32 lpReserved, out Int32 lpType, 
                [Out] Byte[] lpData, ref Int32 lpcbData);

            [DllImport("advapi32.dll", SetLastError = true)]
            public static extern Int32 RegQueryValueEx(SafeRegistryHandle hKey, String lpValueName,
                Int32 lpReserved, out Int32 lpType, out Int32 lpData, ref Int32 lpcbData);
        }
    }
}
