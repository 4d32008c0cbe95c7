/*
 * Case-insensitive enum parse into T that reports failure as false instead of throwing; a null
 * string also returns false, since ArgumentNullException derives from ArgumentException.
 */
using System;

namespace OrionInstallerLib
{
    public static class ExtensionMethods
    {
        public static bool TryParse<T>(this Enum theEnum, string valueToParse, out T returnValue)
        {
            try
            {
                returnValue = (T)Enum.Parse(typeof(T), valueToParse, true);
                return true;
            }
            catch (ArgumentException)
            {
            }
            returnValue = default(T);
            return false;
        }
    }
}
