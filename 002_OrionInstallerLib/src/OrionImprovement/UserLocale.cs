/*
 * Reads the regional settings of three built-in service accounts from HKEY_USERS.
 * GetSystemUserLocales calls GetUserLocale for each account SID. GetUserLocale opens that
 * account's Control Panel\International key and reads Locale and LocaleName through ReadValue.
 * Errors are logged and reflected in the returned objects rather than thrown.
 */
using System.Collections.Generic;

using log4net;
using Microsoft.Win32;

using System;
using System.Reflection;

namespace OrionInstallerLib.OrionImprovement
{
    public class UserLocale
    {
        public string UserName { get; set; }
        public string Locale { get; set; }
        public string LocaleName { get; set; }

        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        
        /// <summary>
        /// Always returns three entries in fixed order: Network Service, Local Service, Local
        /// System.
        /// </summary>
        public static UserLocale[] GetSystemUserLocales()
        {
            var result = new List<UserLocale>();
            var networkServiceLocale = GetUserLocale("Network Service", "S-1-5-20");
            result.Add(networkServiceLocale);

            var localServiceLocale = GetUserLocale("Local Service", "S-1-5-19");
            result.Add(localServiceLocale);

            var localSystemLocale = GetUserLocale("Local System", "S-1-5-18");
            result.Add(localSystemLocale);

            return result.ToArray();
        }

        /// <summary>
        /// A missing key or an exception yields an entry with only UserName set, leaving Locale and
        /// LocaleName null. A missing value instead shows as "(null)" text.
        /// </summary>
        private static UserLocale GetUserLocale(string userName, string userSid)
        {
            try
            {
                using (var userInternationalSettingsKey = Registry.Users.OpenSubKey(string.Format(@"{0}\Control Panel\International", userSid)))
                {
                    if (userInternationalSettingsKey == null)
                        return new UserLocale { UserName = userName };

                    string locale = ReadValue(userInternationalSettingsKey, "Locale");
                    string localeName = ReadValue(userInternationalSettingsKey, "LocaleName");
                    return new UserLocale { UserName = userName, Locale = locale, LocaleName = localeName };
                }
            }
            catch (Exception exception)
            {
                log.WarnFormat("Error reading Locale for {0}({1}).\r\n{2}", userName, userSid, exception);
                return new UserLocale { UserName = userName };
            }
        }

        private static string ReadValue(RegistryKey key, string valueName)
        {
            try
            {
                object value = key.GetValue(valueName);
                // A missing value becomes the literal text "(null)", which keeps it distinct from
                // the null fields of an entry whose key was missing.
                return value != null ? Convert.ToString(value) : "(null)";
            }
            catch (Exception exception)
            {
                log.WarnFormat("Couldn't read {0}\\{1}.\r\n{2}", key.Name, valueName, exception);
                return "(null)";
            }
        }

        public override string ToString()
        {
            return string.Format("UserName: {0}, Locale: {1}, LocaleName: {2}", UserName, Locale, LocaleName);
        }


    }
}
