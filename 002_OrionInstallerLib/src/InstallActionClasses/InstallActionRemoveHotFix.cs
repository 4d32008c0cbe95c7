/*
 * Deletes Uninstall entries under HKLM whose DisplayName matches a regular expression, searching
 * the 64-bit registry view first and then the 32-bit view. For each view, the code lazily walks
 * every subkey of the Uninstall key and turns each match into RegistryHotfixData. Subkeys that
 * don't match yield null and are filtered out. Once the search has finished, the Uninstall key is
 * reopened writable and each matched subkey tree is deleted.
 */
using Microsoft.Win32;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace OrionInstallerLib.InstallActionClasses
{
    public class InstallActionRemoveHotFix
    {
        const string RegistryDisplayName = "DisplayName";
        const string RegistryWindowsInstaller = "WindowsInstaller";
        private const string RegistryRootPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";

        public void RemoveHotFix(string hotfixToRemove)
        {
            RemoveHotFixInternal(hotfixToRemove, RegistryView.Registry64);
            RemoveHotFixInternal(hotfixToRemove, RegistryView.Registry32);
        }

        private void RemoveHotFixInternal(string hotfixToRemovePattern, RegistryView registryTypeView)
        {
            // ToArray runs the lazy search to the end, which disposes all of its read-only keys,
            // before any deletion starts.
            var foundKeysToBeRemoved = FindHotFixKeys(RegistryRootPath, hotfixToRemovePattern, registryTypeView)
                .Where(hf => hf != null).ToArray();
            foreach (var keyToBeRemoved in foundKeysToBeRemoved)
            {
                RemoveKeyFromRegistry(keyToBeRemoved, registryTypeView);
            }
        }

        private IEnumerable<RegistryHotfixData> FindHotFixKeys(string registryPath, string hotfixToRemovePattern, RegistryView registryTypeView)
        {
            using (var baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, registryTypeView))
            using (var uninstallKey = baseKey.OpenSubKey(registryPath, false))
            {
                // If the Uninstall key doesn't exist in this view, the search yields nothing.
                if (uninstallKey == null)
                    yield break;

                foreach (string productKeyName in uninstallKey.GetSubKeyNames())
                {
                    using (var key = uninstallKey.OpenSubKey(productKeyName, false))
                    {
                        // Every subkey yields exactly one item, null when it doesn't match. The
                        // using closes the subkey only when the iterator is resumed.
                        yield return GetHotFixKeyOrNull(key, productKeyName, hotfixToRemovePattern);
                    }
                }
            }
        }

        private RegistryHotfixData GetHotFixKeyOrNull(RegistryKey key, string keyName, string hotfixToRemovePattern)
        {
            if (key == null)
                return null;
            // Only a value named exactly DisplayName is used, compared ordinally; keys without it
            // are skipped.
            var propertyDisplayName = key.GetValueNames().FirstOrDefault(x => x == RegistryDisplayName);
            if (propertyDisplayName == null)
                return null;
            // The match is unanchored unless the pattern anchors it. For example, the pattern
            // KB123 matches the name Hotfix KB1234.
            var matched = Regex.IsMatch(key.GetValue(propertyDisplayName).ToString(), hotfixToRemovePattern, RegexOptions.CultureInvariant);
            if (!matched)
                return null;
            var propertyWindowsInstaller = key.GetValueNames().FirstOrDefault(x => x == RegistryWindowsInstaller);
            return new RegistryHotfixData
            {
                KeyName = keyName,
                HasInstaller = CheckIfHasInstaller(key, propertyWindowsInstaller)
            };
        }

        private static bool CheckIfHasInstaller(RegistryKey key, string valueName)
        {
            // This is true only when a WindowsInstaller value exists and, unboxed as an int,
            // equals 1, so the value must be stored as a DWORD.
            return !string.IsNullOrEmpty(valueName) && (int)key.GetValue(valueName) == 1;
        }

        private void RemoveKeyFromRegistry(RegistryHotfixData data, RegistryView registryTypeView)
        {
            using (var baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, registryTypeView))
            using (var uninstallKey = baseKey.OpenSubKey(RegistryRootPath, true))
            {
                // The key is opened writable. If it is missing, the deletion is skipped; otherwise
                // the subkey and all of its children are removed.
                uninstallKey?.DeleteSubKeyTree(data.KeyName);
            }
        }
    }
}
