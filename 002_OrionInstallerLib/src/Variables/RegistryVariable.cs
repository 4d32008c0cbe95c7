using System;
using System.Reflection;
using log4net;
using OrionInstallerLib.Utils;

namespace OrionInstallerLib.Variables
{
    /// <summary>
    /// A value read from HKEY_LOCAL_MACHINE on every evaluation. Any failure, a missing key or
    /// value included, gives null, so the next candidate of the same name applies.
    /// </summary>
    internal class RegistryVariable : RegistryBase, IVariable
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public RegistryVariable()
            : base(new RegistryReader())
        {
        }

        public string Value
        {
            get
            {
                try
                {
                    using (var key = GetKey())
                    {
                        return key == null ? null : key.GetValue(RegistryValue);
                    }
                }
                catch (Exception ex)
                {
                    _log.DebugFormat("Could not read registry value '{0}' from '{1}': {2}", RegistryValue, RegistryKeyName, ex.Message);
                    return null;
                }
            }
        }
    }
}
