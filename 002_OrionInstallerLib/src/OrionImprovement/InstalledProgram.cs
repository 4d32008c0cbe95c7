/*
 * Reads the machine-wide Add/Remove Programs uninstall keys from both the 64-bit and 32-bit
 * registry views, and keeps only entries whose publisher or display name matches a fixed set of
 * substrings. CollectFromAddRemovePrograms builds the list. CollectMsiInfo then fills MsiInfo for
 * entries flagged as Windows Installer products. CollectMicrosoftNonMsiUpdates attaches updates
 * read from a separate Updates registry tree and returns the ones that match no collected program.
 * Both enrichment steps change the programs passed in, so they run after collection, and ToString
 * flattens a program, its MSI details and its updates into multi-line text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Deployment.WindowsInstaller;
using Microsoft.Win32;
using Installer = Microsoft.Deployment.WindowsInstaller.Installer;

namespace OrionInstallerLib.OrionImprovement
{
    /// <summary>
    /// Snapshot of one Add/Remove Programs entry, kept only for ValteMex-published or
    /// known-interesting programs, with optional Windows Installer details and updates added later.
    /// </summary>
    public class InstalledProgram
    {
        /// <summary>
        /// Holds the uninstall subkey name, which CollectMsiInfo passes to Windows Installer as the
        /// product code.
        /// </summary>
        public string Id { get; private set; }
        public string DisplayName { get; private set; }
        public string DisplayVersion { get; private set; }
        public string Publisher { get; private set; }
        /// <summary>
        /// True only when the entry's WindowsInstaller value converts to the string "1". Only such
        /// entries are looked up by CollectMsiInfo.
        /// </summary>
        public bool IsWindowsInstaller { get; private set; }
        /// <summary>
        /// Stays null until CollectMsiInfo finds a matching machine-context product for this entry.
        /// </summary>
        public MsiProduct MsiInfo { get; private set; }
        /// <summary>
        /// Set only by CollectMicrosoftNonMsiUpdates, and only for programs whose display name
        /// matches an updates subkey. Otherwise it stays null, which ToString prints as an empty
        /// list.
        /// </summary>
        public InstalledUpdate[] Updates { get; set; }

        /// <summary>
        /// The same uninstall key in the 64-bit and then the 32-bit view. Results are appended in
        /// this order, 64-bit entries first, with no de-duplication across views.
        /// </summary>
        private static readonly IEnumerable<RegistryPath> GlobalUninstallRegPaths = new[]
        {
            new RegistryPath { Key = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\", Hive = RegistryHive.LocalMachine, View = RegistryView.Registry64 },
            new RegistryPath { Key = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\", Hive = RegistryHive.LocalMachine, View = RegistryView.Registry32 }
        };

        public override string ToString()
        {
            // Each update is prefixed with a line break and a tab, so updates U1 and U2 give
            // "\r\n\tU1\r\n\tU2". A null Updates array yields an empty string.
            var updatesString = (Updates ?? new InstalledUpdate[0])
                .Aggregate("", (text, update) => string.Format("{0}\r\n\t{1}", text, update));
            
            return string.Format("Id: {0}, DisplayName: {1}, DisplayVersion: {2}, Publisher: {3}, IsWindowsInstaller: {4}\r" +
                                 "\nMsiInfo: {5}\r\nUpdates: {6}",
                Id, DisplayName, DisplayVersion, Publisher, IsWindowsInstaller, MsiInfo, updatesString);
        }

        public static InstalledProgram[] CollectFromAddRemovePrograms()
        {
            var products = new List<InstalledProgram>();

            foreach (var pathInfo in GlobalUninstallRegPaths)
            {
                // OpenSubKey returns null when the key does not exist in this view, and the check
                // below skips that view.
                using (var key = RegistryKey.OpenBaseKey(pathInfo.Hive, pathInfo.View).OpenSubKey(pathInfo.Key))
                {
                    if (key == null)
                    {
                        continue;
                    }

                    foreach (var keyName in key.GetSubKeyNames())
                    {
                        using (var productKey = key.OpenSubKey(keyName))
                        {
                            // A name listed by GetSubKeyNames can still open as null, for example
                            // if it is removed in between, so such entries are skipped.
                            if (productKey == null)
                            {
                                continue;
                            }

                            // Convert.ToString turns a missing value into an empty string, so the
                            // string properties set below are never null. Entries without a usable
                            // name are dropped here.
                            var displayName = Convert.ToString(productKey.GetValue("DisplayName"));
                            if (string.IsNullOrWhiteSpace(displayName))
                            {
                                continue;
                            }

                            var systemComponent = Convert.ToString(productKey.GetValue("SystemComponent"));
                            if ("1".Equals(systemComponent)) // Won't be visible in Add/Remove Programs.
                            {
                                continue;
                            }

                            var parentKeyName = Convert.ToString(productKey.GetValue("ParentKeyName"));
                            if (!string.IsNullOrWhiteSpace(parentKeyName)) // Has a parent product.
                            {
                                continue;
                            }

                            // Missing version or publisher values become empty strings rather than
                            // null.
                            var displayVersion = Convert.ToString(productKey.GetValue("DisplayVersion"));
                            var publisher = Convert.ToString(productKey.GetValue("Publisher"));

                            var product = new InstalledProgram
                            {
                                Id = keyName,
                                DisplayName = displayName,
                                DisplayVersion = displayVersion,
                                Publisher = publisher
                            };

                            var isWindowsInstaller = Convert.ToString(productKey.GetValue("WindowsInstaller"));
                            product.IsWindowsInstaller = "1".Equals(isWindowsInstaller);

                            // The filter runs after the object is built because both checks read
                            // its properties. For example, an entry with a blank publisher but a
                            // display name containing one of the known substrings is still kept.
                            if (!(product.IsPublisherValteMex() || product.IsKnownInterestingProgram()))
                            {
                                continue;
                            }

                            products.Add(product);
                        }
                    }
                }
            }

            return products.ToArray();
        }

        /// <summary>
        /// Switches Windows Installer's internal UI to silent for the whole process. Then, for each
        /// Windows Installer entry, it looks up the machine-context product whose code equals the
        /// entry's Id and records its codes, version, upgrade code and every patch. A null
        /// collection throws ArgumentNullException, and entries with no matching product keep a
        /// null MsiInfo.
        /// </summary>
        public static void CollectMsiInfo(ICollection<InstalledProgram> programs)
        {
            if (programs == null)
            {
                throw new ArgumentNullException("programs");
            }

            Installer.SetInternalUI(InstallUIOptions.Silent); // Set the UI mode.

            foreach (var program in programs.Where(x => x.IsWindowsInstaller))
            {
                // FirstOrDefault takes the first product reported. Null means the Id is not a
                // product code installed per machine.
                var product = ProductInstallation.GetProducts(program.Id, null, UserContexts.Machine)
                                                 .FirstOrDefault();
                if (product == null)
                {
                    continue;
                }

                program.MsiInfo = new MsiProduct
                {
                    ProductCode = product.ProductCode,
                    PackageCode = product.AdvertisedPackageCode,
                    ProductId = product.ProductId,
                    Version = product.ProductVersion,
                    UpgradeCode = product["UpgradeCode"]
                };

                // A null patch code and null user SID, together with PatchStates.All, list every
                // machine-context patch of this product, whatever its state.
                var allPatches = PatchInstallation.GetPatches(null, product.ProductCode, null, 
                                                              UserContexts.Machine, PatchStates.All)
                                                  .ToArray();
                var patches = allPatches.Select(x => new MsiPatch
                {
                    DisplayName = x.DisplayName,
                    PatchCode = x.PatchCode,
                    State = x.State.ToString(),
                    Uninstallable = x.Uninstallable
                });
                // Once MsiInfo exists, Patches is always set, possibly to an empty array.
                program.MsiInfo.Patches = patches.ToArray();
            }
        }

        /// <summary>
        /// Reads every known-program updates subkey into a case-insensitive map keyed by subkey
        /// name. Each map entry whose key equals a program's DisplayName is moved onto that
        /// program, and the updates of all leftover entries are returned. Example: with update
        /// subkeys "A" and "B" and one program named "a", the program gets A's updates and B's are
        /// returned. Programs need non-null display names, because ContainsKey throws on null. If
        /// two programs share a name, only the first gets the updates, because the entry is removed
        /// after matching.
        /// </summary>
        public static InstalledUpdate[] CollectMicrosoftNonMsiUpdates(ICollection<InstalledProgram> programs)
        {
            if (programs == null)
            {
                throw new ArgumentNullException("programs");
            }

            // OrdinalIgnoreCase makes name matching case-insensitive, both when merging the two
            // registry views and when matching program names.
            var updatesByProgram = new Dictionary<string, List<InstalledUpdate>>(StringComparer.OrdinalIgnoreCase);
            CollectUpdatesByProgramName(updatesByProgram);

            foreach (var program in programs)
            {
                if (updatesByProgram.ContainsKey(program.DisplayName))
                {
                    var updates = updatesByProgram[program.DisplayName];
                    updatesByProgram.Remove(program.DisplayName);
                    program.Updates = updates.ToArray();
                }
            }

            // Updates from all unmatched keys are flattened into one array.
            return updatesByProgram.SelectMany(x => x.Value).ToArray();
        }

        /// <summary>
        /// Scans the Updates key in both registry views into the shared map. A product present in
        /// both views accumulates updates from both into one list.
        /// </summary>
        private static void CollectUpdatesByProgramName(Dictionary<string, List<InstalledUpdate>> updatesByProgram)
        {
            var updatesRegistryPaths = new[]
            {
                new RegistryPath { Key = @"SOFTWARE\Microsoft\Updates\", Hive = RegistryHive.LocalMachine, View = RegistryView.Registry64 },
                new RegistryPath { Key = @"SOFTWARE\Microsoft\Updates\", Hive = RegistryHive.LocalMachine, View = RegistryView.Registry32 }
            };

            foreach (var pathInfo in updatesRegistryPaths)
            {
                using (var key = RegistryKey.OpenBaseKey(pathInfo.Hive, pathInfo.View).OpenSubKey(pathInfo.Key))
                {
                    if (key == null)
                    {
                        continue;
                    }
                    CollectUpdatesByProgramName(key, updatesByProgram);
                }
            }
        }

        /// <summary>
        /// Reads only subkeys whose names pass the same substring test as
        /// IsKnownInterestingProgram. The list for a name is created the first time that name is
        /// seen and reused when the other view has the same name.
        /// </summary>
        private static void CollectUpdatesByProgramName(RegistryKey updatesKey, Dictionary<string, List<InstalledUpdate>> updatesByProgram)
        {
            foreach (var productKeyName in updatesKey.GetSubKeyNames())
            {
                if (!IsKnownInterestingProgram(productKeyName))
                {
                    continue;
                }

                using (var productKey = updatesKey.OpenSubKey(productKeyName))
                {
                    if (productKey == null)
                    {
                        continue;
                    }

                    List<InstalledUpdate> updates;
                    if (updatesByProgram.ContainsKey(productKeyName))
                    {
                        updates = updatesByProgram[productKeyName];
                    }
                    else
                    {
                        updates = new List<InstalledUpdate>();
                        updatesByProgram[productKeyName] = updates;
                    }

                    CollectUpdatesForProgram(productKey, productKeyName, updates);
                }
            }
        }

        /// <summary>
        /// Each update subkey becomes one InstalledUpdate named after the subkey. Missing
        /// PackageName or PackageVersion values become empty strings.
        /// </summary>
        private static void CollectUpdatesForProgram(RegistryKey productKey, string programName, List<InstalledUpdate> updates)
        {
            foreach (var updateKeyName in productKey.GetSubKeyNames())
            {
                using (var key = productKey.OpenSubKey(updateKeyName))
                {
                    if (key == null)
                    {
                        continue;
                    }

                    var update = new InstalledUpdate
                    {
                        Name = updateKeyName,
                        ProgramName = programName,
                        PackageName = Convert.ToString(key.GetValue("PackageName")),
                        PackageVersion = Convert.ToString(key.GetValue("PackageVersion"))
                    };
                    updates.Add(update);
                }
            }
        }

        /// <summary>
        /// Case-insensitive substring test against five fixed names: a name containing any of them,
        /// in any letter case, matches. It is used for both Add/Remove Programs display names and
        /// update subkey names. A null name throws, but the collection path never passes one
        /// because blank names are filtered out first.
        /// </summary>
        private static bool IsKnownInterestingProgram(string displayName)
        {
            if (displayName == null)
            {
                throw new ArgumentNullException("displayName");
            }

            bool isIIS = displayName.IndexOf("IIS", StringComparison.OrdinalIgnoreCase) != -1;
            bool isSqlServer = displayName.IndexOf("Sql Server", StringComparison.OrdinalIgnoreCase) != -1;
            bool isVisualCPP = displayName.IndexOf("Visual C++", StringComparison.OrdinalIgnoreCase) != -1;
            bool isDotNetFramework = displayName.IndexOf(".NET Framework", StringComparison.OrdinalIgnoreCase) != -1;
            bool isWinPcap = displayName.IndexOf("WinPcap", StringComparison.OrdinalIgnoreCase) != -1;

            return isIIS || isSqlServer || isVisualCPP || isDotNetFramework || isWinPcap;
        }

        private bool IsKnownInterestingProgram()
        {
            return IsKnownInterestingProgram(DisplayName);
        }

        /// <summary>
        /// Case-insensitive substring match on a fixed publisher name. A blank or missing publisher
        /// never matches.
        /// </summary>
        private bool IsPublisherValteMex()
        {
            if (string.IsNullOrWhiteSpace(Publisher))
            {
                return false;
            }
            return Publisher.IndexOf("ValteMex", StringComparison.OrdinalIgnoreCase) != -1;
        }

        /// <summary>
        /// Bundles a hive, view and subkey path so the scanning loops can open the same key in each
        /// registry view.
        /// </summary>
        private class RegistryPath
        {
            public RegistryHive Hive { get; set; }
            public RegistryView View { get; set; }
            public string Key { get; set; }
        }
    }
}
