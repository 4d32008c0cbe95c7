/*
 * Converts attribute strings into enums, integers, booleans, versions and integer lists, falling
 * back to a default, null or an empty list where the text is missing or does not parse.
 */
using System;
using System.Collections.Generic;

namespace OrionInstallerLib
{
    internal class AttributeConverter
    {
        /// <summary>
        /// Case-sensitive; a null, empty or unknown name throws rather than falling back.
        /// </summary>
        public static T EnumParse<T>(string attributeValue)
        {
            return (T)Enum.Parse(typeof(T), attributeValue);
        }

        public static int ParseIntOrDefault(string attributeValue, int defaultValue)
        {
            if (string.IsNullOrEmpty(attributeValue))
            {
                return defaultValue;
            }
            int value;
            // "42" gives 42, while "42x" or a value beyond the int range gives defaultValue.
            if (Int32.TryParse(attributeValue, out value))
            {
                return value;
            }
            return defaultValue;
        }

        public static bool ParseBoolOrDefault(string attributeValue, bool defaultValue)
        {
            if (string.IsNullOrEmpty(attributeValue))
            {
                return defaultValue;
            }
            bool value;
            if (Boolean.TryParse(attributeValue, out value))
            {
                return value;
            }
            return defaultValue;
        }

        public static Version ParseVersionOrDefault(string attributeValue)
        {
            try
            {
                if (!String.IsNullOrEmpty(attributeValue))
                {
                    // Malformed text such as "1" or "a.b" throws here and is swallowed, so the
                    // caller gets null.
                    return new Version(attributeValue);
                }
            }
            catch
            {
            }

            return null;
        }

        public static IEnumerable<int> ParseIntList(string attributeValue)
        {
            List<int> ids = new List<int>();
            if (attributeValue == null)
            {
                return ids;
            }
            // Empty entries are dropped and unparsable ones skipped: "1,,x, 3" yields 1 and 3.
            string[] idsStr = attributeValue.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var idStr in idsStr)
            {
                int id;
                if (Int32.TryParse(idStr, out id))
                {
                    ids.Add(id);
                }
            }

            return ids;
        }
    }
}
