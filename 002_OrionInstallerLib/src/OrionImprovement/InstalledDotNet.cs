/*
 * Lists installed .NET Framework versions by walking the local machine's NDP setup key in the
 * registry. GetInstalledVersions opens that key and visits each subkey whose name starts with "v".
 * For each one, FindNetFwVersions records the key if it has a Version value; otherwise, and only
 * at the top level, it descends one level into the child keys. ReadNetFwVersion turns a key into
 * an instance, taking Name and Kind from the key's path. If the root key cannot be opened or is
 * absent, an empty array is returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using log4net;
using Microsoft.Win32;

namespace OrionInstallerLib.OrionImprovement
{
    public class InstalledDotNet
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public string Name { get; set; }
        public string Version { get; set; }
        public string ServicePack { get; set; }
        public string Kind { get; set; }
        public string Release { get; set; }

        public static InstalledDotNet[] GetInstalledVersions()
        {
            RegistryKey rk;
            try
            {
                // An empty machine name opens the local machine's hive. The base key is disposed
                // right after the subkey is opened, and rk is disposed separately below.
                using (var baseKey = RegistryKey.OpenRemoteBaseKey(RegistryHive.LocalMachine, ""))
                {
                    rk = baseKey.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\");
                }
            }
            catch (Exception ex)
            {
                log.WarnFormat("Could not open SOFTWARE\\Microsoft\\NET Framework Setup\\NDP\\.\r\n{0}", ex);
                return new InstalledDotNet[0];
            }
            if (rk == null)
            {
                return new InstalledDotNet[0];
            }

            var list = new List<InstalledDotNet>();
            using (rk)
            {
                // The match is case-sensitive, so names such as "v4" and "v3.5" pass, while names
                // without a leading lowercase "v" are skipped.
                foreach (var topVerKey in rk.GetSubKeyNames().Where(x => x.StartsWith("v")).ToArray())
                {
                    using (var subkey = rk.OpenSubKey(topVerKey))
                    {
                        FindNetFwVersions(subkey, list, true);
                    }
                }
            }

            return list.ToArray();
        }

        private static void FindNetFwVersions(RegistryKey versionKey, List<InstalledDotNet> list, bool isTopLevel)
        {
            // A top-level key is read without a kind; a child key gets its parent's name as Name
            // and its own name as Kind.
            var net = ReadNetFwVersion(versionKey, !isTopLevel);
            if (net != null)
            {
                list.Add(net);
            }
            else if (isTopLevel)
            {
                // Children are searched with isTopLevel false, so the recursion never goes deeper
                // than one level. A top-level key that has its own Version is not descended at
                // all.
                foreach (var subVerKey in versionKey.GetSubKeyNames())
                {
                    using (var subkey = versionKey.OpenSubKey(subVerKey))
                    {
                        FindNetFwVersions(subkey, list, false);
                    }
                }
            }
        }

        private static InstalledDotNet ReadNetFwVersion(RegistryKey versionKey, bool addFwKind)
        {
            // Missing values fall back to "", and a key with an empty or whitespace Version
            // produces no entry.
            var version = (string)versionKey.GetValue("Version", "");
            var sp = versionKey.GetValue("SP", "").ToString();
            var release = versionKey.GetValue("Release", "").ToString();
            if (string.IsNullOrWhiteSpace(version))
            {
                return null;
            }

            // For example, the path "HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\NET Framework
            // Setup\NDP\v4\Full" gives Name "v4" and Kind "Full" for a child key. A top-level key
            // such as "...\NDP\v3.5" gives Name "v3.5" and an empty Kind.
            var keyPath = versionKey.Name.Split(new[] {"\\"}, StringSplitOptions.RemoveEmptyEntries);
            var name = keyPath.Last();
            var kind = "";
            if (addFwKind)
            {
                name = keyPath[keyPath.Length - 2];
                kind = keyPath.Last();
            }

            return new InstalledDotNet()
            {
                Name = name,
                Kind = kind,
                Version = version,
                ServicePack = sp,
                Release = release
            };
        }

        public override string ToString()
        {
            return string.Format(
                "Name: {0}, Version: {1}, ServicePack: {2}, Kind: {3}, Release: {4}",
                Name, Version, ServicePack, Kind, Release);
        }
    }
}
