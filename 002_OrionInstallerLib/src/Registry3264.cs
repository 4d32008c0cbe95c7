using System;
using System.Collections.Generic;
using System.Globalization;
using Microsoft.Win32;

namespace OrionInstallerLib
{
    /// <summary>
    /// Registry access through the 64-bit view on a 64-bit OS (the only view on a 32-bit one),
    /// whatever the bitness of this process. Members taking onError catch every failure and pass
    /// it on: true means handled, and the member returns null or false; otherwise the exception is
    /// rethrown. Members without onError throw.
    /// </summary>
    public static class Registry3264
    {
        private const string PendingFileRenameKey = @"SYSTEM\CurrentControlSet\Control\Session Manager";
        private const string PendingFileRenameValue = "PendingFileRenameOperations";
        private const string CoreKey = @"SOFTWARE\ValteMex\Orion\Core";
        private const string OipKey = @"SOFTWARE\ValteMex\Orion\OIP";
        private const string LocaleKey = @"SOFTWARE\ValteMex\Orion\Locale";
        private const string FeaturesKey = @"SOFTWARE\ValteMex\FreeTools\Features";
        // Language group 7 (Japanese) is installed with the East Asian language files.
        private const string LanguageGroupsKey = @"SYSTEM\CurrentControlSet\Control\Nls\Language Groups";

        private static readonly Dictionary<string, RegistryHive> Hives = new Dictionary<string, RegistryHive>(StringComparer.OrdinalIgnoreCase)
            {
                {"HKEY_LOCAL_MACHINE", RegistryHive.LocalMachine},
                {"HKEY_CURRENT_USER", RegistryHive.CurrentUser},
                {"HKEY_CLASSES_ROOT", RegistryHive.ClassesRoot},
                {"HKEY_USERS", RegistryHive.Users}
            };

        /// <summary>
        /// True when the value exists; its data is converted to T.
        /// </summary>
        public static bool TryGet<T>(RegistryHive hive, string subKey, string name, out T value)
        {
            var data = GetValue(hive, subKey, name);
            value = data == null ? default(T) : (T)Convert.ChangeType(data, typeof(T), CultureInfo.InvariantCulture);
            return data != null;
        }

        /// <summary>
        /// fullKey starts with the hive's name, e.g. HKEY_LOCAL_MACHINE\SOFTWARE\X; the key is
        /// created when missing. DWord and QWord data are decimal text.
        /// </summary>
        public static void SetValue(string fullKey, string name, RegistryValueKind kind, string data)
        {
            var separator = fullKey.IndexOf('\\');
            var hive = Hives[separator < 0 ? fullKey : fullKey.Substring(0, separator)];
            var subKey = separator < 0 ? string.Empty : fullKey.Substring(separator + 1);
            object value = kind == RegistryValueKind.DWord ? int.Parse(data, CultureInfo.InvariantCulture)
                         : kind == RegistryValueKind.QWord ? (object)long.Parse(data, CultureInfo.InvariantCulture)
                         : data;
            Write(hive, subKey, key => key.SetValue(name, value, kind), null);
        }

        public static bool TrySet<T>(RegistryHive hive, string subKey, string name, T value, Func<Exception, bool> onError)
        {
            return Write(hive, subKey, key => key.SetValue(name, value), onError);
        }

        /// <summary>
        /// Null when no value is stored.
        /// </summary>
        public static object LoadPendingFileRenameOperations()
        {
            return GetValue(RegistryHive.LocalMachine, PendingFileRenameKey, PendingFileRenameValue);
        }

        /// <summary>
        /// Null deletes the value, an empty string leaves an empty list, anything else is stored
        /// as it is (a string[] as a multi-string).
        /// </summary>
        public static void SavePendingFileRenameOperations(object value)
        {
            Write(RegistryHive.LocalMachine, PendingFileRenameKey, key =>
                {
                    if (value == null)
                        key.DeleteValue(PendingFileRenameValue, false);
                    else if (string.Empty.Equals(value))
                        key.SetValue(PendingFileRenameValue, new string[0], RegistryValueKind.MultiString);
                    else
                        key.SetValue(PendingFileRenameValue, value);
                }, null);
        }

        /// <summary>
        /// The installation type of the installed product in upper case; null when none is stored.
        /// </summary>
        public static string GetCurrentConfiguration()
        {
            return Read(CoreKey, "Configuration", Convert.ToString, null);
        }

        public static void SetConfiguration(string configuration, Func<Exception, bool> onError)
        {
            Write(RegistryHive.LocalMachine, CoreKey, key => key.SetValue("Configuration", configuration), onError);
        }

        public static bool? GetOrionHadLicenseAtSetup(Func<Exception, bool> onError)
        {
            return Read(OipKey, "HadLicenseAtSetup", ToBool, onError);
        }

        public static string GetHklmUserMailAddress(Func<Exception, bool> onError)
        {
            return Read(OipKey, "EmailAddress", Convert.ToString, onError);
        }

        public static string GetOrionImprovementCustomerId(Func<Exception, bool> onError)
        {
            return Read(OipKey, "CustomerID", Convert.ToString, onError);
        }

        public static bool? GetOrionImprovementStopCollecting(Func<Exception, bool> onError)
        {
            return Read(OipKey, "StopCollecting", ToBool, onError);
        }

        public static string GetOrionImprovementUserID(Func<Exception, bool> onError)
        {
            return Read(OipKey, "UserID", Convert.ToString, onError);
        }

        public static void SetOrionImprovementUserID(string userID, Func<Exception, bool> onError)
        {
            Write(RegistryHive.LocalMachine, OipKey, key => key.SetValue("UserID", userID), onError);
        }

        /// <summary>
        /// The locale chosen for the installed product; null when none is stored.
        /// </summary>
        public static string LoadLocaleConfiguration()
        {
            return Read(LocaleKey, "Locale", Convert.ToString, null);
        }

        public static void SaveLocaleReserveConfiguration(string locale)
        {
            Write(RegistryHive.LocalMachine, LocaleKey, key => key.SetValue("ReserveLocale", locale), null);
        }

        public static bool IsEastAsianLanguageSupported()
        {
            return Read(LanguageGroupsKey, "7", Convert.ToString, null) == "1";
        }

        /// <summary>
        /// The features a finished install chain has saved; empty when none.
        /// </summary>
        public static string[] GetInstalledFeatures()
        {
            using (var baseKey = OpenBaseKey(RegistryHive.LocalMachine))
            using (var key = baseKey.OpenSubKey(FeaturesKey))
            {
                return key == null ? new string[0] : key.GetValueNames();
            }
        }

        private static bool? ToBool(object data)
        {
            return Convert.ToBoolean(data, CultureInfo.InvariantCulture);
        }

        private static RegistryKey OpenBaseKey(RegistryHive hive)
        {
            return RegistryKey.OpenBaseKey(hive, RegistryView.Registry64);
        }

        private static object GetValue(RegistryHive hive, string subKey, string name)
        {
            using (var baseKey = OpenBaseKey(hive))
            using (var key = baseKey.OpenSubKey(subKey))
            {
                return key == null ? null : key.GetValue(name);
            }
        }

        private static T Read<T>(string subKey, string name, Func<object, T> convert, Func<Exception, bool> onError)
        {
            try
            {
                var data = GetValue(RegistryHive.LocalMachine, subKey, name);
                return data == null ? default(T) : convert(data);
            }
            catch (Exception ex) when (onError != null && onError(ex))
            {
                return default(T);
            }
        }

        private static bool Write(RegistryHive hive, string subKey, Action<RegistryKey> write, Func<Exception, bool> onError)
        {
            try
            {
                using (var baseKey = OpenBaseKey(hive))
                using (var key = baseKey.CreateSubKey(subKey))
                {
                    write(key);
                }
                return true;
            }
            catch (Exception ex) when (onError != null && onError(ex))
            {
                return false;
            }
        }
    }
}
