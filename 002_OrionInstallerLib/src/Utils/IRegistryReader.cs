/*
 * Declares registry access behind interfaces, with their own 32/64-bit view enum and disposable
 * keys whose values come back as strings.
 */
using Microsoft.Win32;

namespace OrionInstallerLib.Utils
{
    public enum RegistryView
    {
        Key32Bit,
        Key64Bit
    }

    public interface IRegistryKey2 : System.IDisposable
    {
        string GetValue(string valueName);
    }

    internal interface IRegistryReader
    {
        IRegistryKey2 GetKey(RegistryHive registryHive, RegistryView registryView, string registryKeyName);
    }
}
