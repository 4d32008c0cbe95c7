/*
 * Default IRegistryReader that opens keys with RegistryKey2.OpenSubkey, returning null when a key
 * cannot be opened.
 */
using Microsoft.Win32;

namespace OrionInstallerLib.Utils
{
    internal class RegistryReader : IRegistryReader
    {
        public IRegistryKey2 GetKey(RegistryHive registryHive, RegistryView registryView, string registryKeyName)
        {
            return RegistryKey2.OpenSubkey(registryHive, registryView, registryKeyName);
        }
    }
}
