/*
 * Describes a value under HKEY_LOCAL_MACHINE by view, key path and value name, and opens the key
 * through the injected IRegistryReader. The key name must be the full path, starting with the hive
 * name.
 */
using System;
using Microsoft.Win32;

namespace OrionInstallerLib.Utils
{
    internal class RegistryBase
    {
        private const string _hklm = "HKEY_LOCAL_MACHINE";

        private readonly IRegistryReader _registryReader;

        public RegistryView RegistryView { get; set; }
        public string RegistryKeyName { get; set; }
        public string RegistryValue { get; set; }

        public RegistryBase(IRegistryReader reader)
        {
            _registryReader = reader;
        }

        protected IRegistryKey2 GetKey()
        {
            var keyName = RegistryKeyName;

            if (!keyName.StartsWith(_hklm, StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException("Registry Key Name does not start with HKEY_LOCAL_MACHINE: " + keyName);
            }

            // Removes the hive name and the separator after it, so "HKEY_LOCAL_MACHINE\SOFTWARE\X"
            // becomes "SOFTWARE\X". A name that is exactly the hive name, with nothing after it,
            // makes Substring throw ArgumentOutOfRangeException.
            keyName = keyName.Substring(_hklm.Length + 1);

            return _registryReader.GetKey(RegistryHive.LocalMachine, RegistryView, keyName);
        }
    }
}
