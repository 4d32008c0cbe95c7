/*
 * Describes one product module that can be serialized with DataContract, and works out whether it
 * is installed, which version users see, and whether it must be upgraded. The installed version
 * comes from a settable override, otherwise from the MSI products related to UpgradeCode,
 * otherwise from a "Version" value under the RegistryEntry key. InstalledVersionToDisplay turns
 * that raw version into a per-module display string, using fixed lookup tables or a choice of
 * version parts. RequiresUpgrade compares that display string, not the raw one, against
 * RequiredVersion and the special supported list. Nothing is cached, so unless an override is set,
 * every read of these properties queries MSI or the registry again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Microsoft.Deployment.WindowsInstaller;
using Microsoft.Win32;
using log4net;

namespace OrionInstallerLib
{
  [DataContract]
   public class ModuleDescription 
  {
      /// <summary>
      /// Logger used only to warn when a related MSI product has no VersionString property.
      /// </summary>
      private static readonly ILog _log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

      /// <summary>
      /// Module identifier; the version properties compare it with fixed keys such as "NPM" or
      /// "IPSLA" by exact, case-sensitive equality.
      /// </summary>
      [DataMember]
      public string Key { get; set; }

      [DataMember]
      public string DisplayName { get; set; }

      /// <summary>
      /// Minimum acceptable version, parsed with Version in RequiresUpgrade and compared against
      /// the display version, not the raw one.
      /// </summary>
      [DataMember]
      public string RequiredVersion { get; set; }

      /// <summary>
      /// Full key name passed to Registry.GetValue, which expects it to begin with a root hive
      /// name; it is only consulted when UpgradeCode is empty.
      /// </summary>
      [DataMember]
      public string RegistryEntry { get; set; }

      /// <summary>
      /// When non-empty, InstalledVersion comes from MSI products related to this code and
      /// RegistryEntry is ignored, even if the MSI lookup finds nothing.
      /// </summary>
      [DataMember]
      public string UpgradeCode { get; set; }

      /// <summary>
      /// Versions accepted even when below RequiredVersion; each is parsed with Version and must
      /// equal the display version exactly, so "10.1" does not match "10.1.0".
      /// </summary>
      [DataMember]
      public IEnumerable<string> SpecialSupportedVersions { get; set; }

      private string _requiredVersionToDisplay = null;
      /// <summary>
      /// Returns the assigned override when there is one, otherwise RequiredVersion.
      /// </summary>
      public string RequiredVersionToDisplay
      {
          get { return _requiredVersionToDisplay ?? RequiredVersion; }
          set { _requiredVersionToDisplay = value; }
      }

      private string _installedVersion = null;
      /// <summary>
      /// Raw installed version string, or null when the module is not found; a null here is what
      /// makes IsInstalled false.
      /// </summary>
      public string InstalledVersion
      {
          get
          {
              // A value assigned through the setter wins over every lookup, so callers can pin the
              // version without touching MSI or the registry.
              if (this._installedVersion != null) return this._installedVersion;

              if (!string.IsNullOrEmpty(this.UpgradeCode))
              {
                  // For installers that don't create the original RegistryEntry key we
                  // can retrieve the version from the associated product vs. the registry
                  return VersionFromUpgradeCode(this.UpgradeCode);
              }

              // Registry.GetValue returns null when the key or the value is absent, and that null
              // flows out as "not installed".
              var version = VersionFromRegistryEntry(this.RegistryEntry, "Version");
              if ((this.Key == "IPSLA" || this.Key == "UDT") && !string.IsNullOrEmpty(version))
              {
                  var installedVer = new Version(version);      
                  return new Version(installedVer.Major, installedVer.Minor, Math.Max(installedVer.Revision, 0), Math.Max(installedVer.Build, 0)).ToString();
              }
              return version;
          }
          set { this._installedVersion = value; }
      }

      /// <summary>
      /// Maps the raw installed version to the string shown to users, using rules chosen by Key.
      /// Keys without a rule, and any module that is not installed, get InstalledVersion unchanged.
      /// Each branch parses InstalledVersion with Version, which throws if it has fewer than two
      /// numeric parts.
      /// </summary>
      public string InstalledVersionToDisplay
      {
          get
          {
              if (Key == "NPM" && IsInstalled)
              {
                  // NPM 10.1 to 10.5 use fixed Build ranges. Other NPM versions follow a general
                  // rule: Build under 10 shows Major.Minor; Build under 10000 with Major below 12
                  // shows Build/10 as the third part; anything else shows Build/10000. So
                  // "11.0.25" gives "11.0.2", "12.0.15000" gives "12.0.1", and a two-part "11.5"
                  // (Build -1) gives "11.5".
                  Version npmVer = new Version(InstalledVersion);
                  if (npmVer.Major == 10 && npmVer.Minor == 1)
                  {
                      // Ranges are tested from the lowest upward, so Build 4 fails the first test
                      // and returns "10.1.1", and any Build above 12 becomes "10.1.3".
                      if (npmVer.Build <= 3)
                          return "10.1";
                      if (npmVer.Build <= 5)
                          return "10.1.1";
                      if (npmVer.Build <= 12)
                          return "10.1.2";
                      return "10.1.3";
                  }
                  else if (npmVer.Major == 10 && npmVer.Minor == 2)
                  {
                      // Builds up to 10 give "10.2", 11 to 20 give "10.2.1", and above 20 give
                      // "10.2.2".
                      if (npmVer.Build <= 20)
                      {
                          if (npmVer.Build <= 10)
                              return "10.2";
                          else
                              return "10.2.1";
                      }
                      else
                          return "10.2.2";
                  }
                  else if (npmVer.Major == 10 && npmVer.Minor == 3)
                  {
                      if (npmVer.Build <= 10)
                          return "10.3.0";
                      else
                          return "10.3.1";
                  }
                  else if (npmVer.Major == 10 && npmVer.Minor == 4)
                  {
                      if (npmVer.Build <= 10)
                          return "10.4.0";
                      if (npmVer.Build <= 20)
                          return "10.4.1";
                      return "10.4.2";
                  }
                  else if (npmVer.Major == 10 && npmVer.Minor == 5)
                  {
                      // Every 10.5 build shows as "10.5", whatever its Build.
                      return "10.5";
                  }

                  // We no longer make it past the initial license agreement screen of the NPM installer when it's out
                  // of date, so there should never be a situation where we're patching say 10.1.1 to 10.1.11.
                  if (npmVer.Build < 10)
                      return string.Format("{0}.{1}", npmVer.Major, npmVer.Minor);
                  else if (npmVer.Build < 10000 && npmVer.Major < 12)
                      return string.Format("{0}.{1}.{2}", npmVer.Major, npmVer.Minor, npmVer.Build / 10);
                  else
                      return string.Format("{0}.{1}.{2}", npmVer.Major, npmVer.Minor, npmVer.Build / 10000);
              }
              else if (Key == "NCM" && IsInstalled)
              {
                  var ncmVer = new Version(InstalledVersion);
                  // NCM maps exact Build numbers within each minor version. A 7.x build not listed
                  // in its branch, such as "7.0.5", leaves the chain without returning and reaches
                  // the final return of the raw InstalledVersion.
                  if (ncmVer.Major == 7 && ncmVer.Minor == 0)
                  {
                      if (ncmVer.Build == 2)
                          return "7.0";
                      else if (ncmVer.Build == 3)
                          return "7.0.1";
                      else if (ncmVer.Build == 4)
                          return "7.0.2";
                  }
                  else if (ncmVer.Major == 7 && ncmVer.Minor == 1)
                  {
                      if (ncmVer.Build == 2)
                          return "7.1.0";
                      else if (ncmVer.Build == 3)
                          return "7.1.1";
                  }
                  else if (ncmVer.Major == 7 && ncmVer.Minor == 2)
                  {
                      if (ncmVer.Build == 3)
                          return "7.2.0";
                      else if (ncmVer.Build == 11)
                          return "7.2.1";
                      else if (ncmVer.Build == 12)
                          return "7.2.2";
                  }
                  else if (ncmVer.Major == 7 && ncmVer.Minor == 3)
                  {
                      if (ncmVer.Build == 3)
                          return "7.3.0";
                      else if (ncmVer.Build == 11)
                          return "7.3.1";
                      else if (ncmVer.Build == 12)
                          return "7.3.2";
                  }
                  else if (ncmVer.Major == 7 && ncmVer.Minor == 4)
                  {
                      if (ncmVer.Build == 2)
                          return "7.4.0";
                      else if (ncmVer.Build == 3)
                          return "7.4.1";
                  }
                  else if (ncmVer.Major == 7 && ncmVer.Minor == 5 && ncmVer.Build == 2) return "7.5.0";
                  else if (ncmVer.Major == 7 && ncmVer.Minor == 6) return "7.6.0";
                  else
                  {
                      // NCM versions outside 7.0 to 7.6, and 7.5 builds other than 2, are shown
                      // raw.
                      return InstalledVersion;
                  }
              }
              else if (Key == "SRM" && IsInstalled)
              {
                  var srmVer = new Version(InstalledVersion);
                  if (srmVer.Major == 6)
                  {
                      if (srmVer.Minor == 0)
                          return "6.0.0";
                      else if (srmVer.Minor == 1 && srmVer.Revision == 2)
                          return "6.1.0";
                      else if (srmVer.Minor == 1 && srmVer.Revision == 11)
                          return "6.1.1";
                      else if (srmVer.Minor == 2 && srmVer.Revision == 0)
                          return "6.2.0";
                      else if (srmVer.Minor == 2 && srmVer.Revision == 1)
                          return "6.2.1";
                      else if (srmVer.Minor == 3 && srmVer.Revision == 0)
                          return "6.3.0";
                  }
                  // Other SRM versions show Major.Minor.Revision, with a missing Revision (-1)
                  // shown as 0, so "6.4.2" becomes "6.4.0".
                  return string.Format("{0}.{1}.{2}", srmVer.Major, srmVer.Minor, Math.Max(srmVer.Revision, 0));
              }
              else if (Key == "SEUM" && IsInstalled)
              {
                  var seumVer = new Version(InstalledVersion);
                  // SEUM uses the same Major.Minor.Revision shape as SRM, without any table.
                  return string.Format("{0}.{1}.{2}", seumVer.Major, seumVer.Minor, Math.Max(seumVer.Revision, 0));
              }
              else if (Key == "EOC" && IsInstalled)
              {
                  var eocVer = new Version(InstalledVersion);
                  // EOC 1.3 and 1.6 map exact Build numbers; unmatched builds and all other
                  // versions show just Major.Minor.
                  if (eocVer.Major == 1 && eocVer.Minor == 3)
                  {
                      if (eocVer.Build == 803)
                          return "1.3.0";
                      else if (eocVer.Build == 1183)
                          return "1.3.1";
                      else if (eocVer.Build == 1552)
                          return "1.3.2";
                  }
                  else if (eocVer.Major == 1 && eocVer.Minor == 6)
                  {
                      if (eocVer.Build == 421)
                          return "1.6.0";
                      else if (eocVer.Build == 31)
                          return "1.6.1";
                      else if (eocVer.Build == 38)
                          return "1.6.2";
                      else if (eocVer.Build == 67)
                          return "1.6.3";
                  }
                  return new Version(InstalledVersion).ToString(2);
              }
              else if (Key == "APM" && IsInstalled)
              {
                  var apmVer = new Version(InstalledVersion);
                  var apmDisplayVer = string.Format("{0}.{1}.{2}", apmVer.Major, apmVer.Minor, Math.Max(apmVer.Revision, 0));
                  // APM 5.2 builds above 2000 show "5.2.1"; every other APM version shows
                  // Major.Minor.Revision.
                  if (apmVer.Major == 5 && apmVer.Minor == 2 && apmVer.Build > 2000)
                      return "5.2.1";
                  return apmDisplayVer;
              }
              else if (Key == "NTA" && IsInstalled)
              {
                  var ntaVer = new Version(InstalledVersion);
                  // NTA 3.x shows Major.Minor. NTA 4.0 to 4.2 map exact Build numbers, and any 4.2
                  // Build above 3105 counts as "4.2.2". Unmatched versions fall through to
                  // Major.Minor at the end.
                  if (ntaVer.Major == 3)
                  {
                      return String.Format("{0}.{1}", ntaVer.Major, ntaVer.Minor);
                  }
                  if (ntaVer.Major == 4)
                  {
                      if (ntaVer.Minor == 0)
                      {
                          if (ntaVer.Build == 2540)
                              return "4.0.0";
                          else if (ntaVer.Build == 2620)
                              return "4.0.1";
                          else if (ntaVer.Build == 3431)
                              return "4.0.2";
                          else if (ntaVer.Build == 3438)
                              return "4.0.3";

                      }
                      else if (ntaVer.Minor == 1)
                      {
                          if (ntaVer.Build == 591)
                              return "4.1.0";
                          else if (ntaVer.Build == 9324)
                              return "4.1.1";
                          else if (ntaVer.Build == 9813)
                              return "4.1.2";
                      }
                      else if (ntaVer.Minor == 2)
                      {
                          if (ntaVer.Build == 1585)
                              return "4.2.0";
                          else if (ntaVer.Build == 2364)
                              return "4.2.1";
                          else if (ntaVer.Build > 3105)
                              return "4.2.2";
                      }

                  }
                  return ntaVer.ToString(2);
              }
              else if (Key == "PM" && IsInstalled)
              {
                  var pmVer = new Version(InstalledVersion);
                  // PM 1.x shows Major.Minor and PM 2.0 shows Major.Minor.Revision. Every other PM
                  // version shows Major.Minor.Build via ToString(3), which throws when the version
                  // has only two parts.
                  if (pmVer.Major == 1)
                  {
                      return String.Format("{0}.{1}", pmVer.Major, pmVer.Minor);
                  }
                  if (pmVer.Major == 2)
                  {
                      if (pmVer.Minor == 0) return string.Format("{0}.{1}.{2}", pmVer.Major, pmVer.Minor, Math.Max(pmVer.Revision, 0));
                      if (pmVer.Minor == 1) return pmVer.ToString(3);
                  }
                  return new Version(InstalledVersion).ToString(3);
              }
              return InstalledVersion;
          }
      }
     
    /// <summary>
    /// True whenever InstalledVersion resolves to a non-null string.
    /// </summary>
    public bool IsInstalled { 
        get { return InstalledVersion != null; }
    }

    /// <summary>
    /// True only when the module is installed, its display version is not one of
    /// SpecialSupportedVersions, and it is below RequiredVersion. For example, required "10.4"
    /// against display "10.3.1" gives true, because minor 3 is below 4.
    /// </summary>
    public bool RequiresUpgrade {
        get {
            if (!IsInstalled) {
                return false; // if the product isn't installed, we don't need to worry about upgrading it
            }

            // RequiredVersion must hold a parseable version whenever the module is installed; a
            // null or malformed value throws here.
            var minimum = new Version(RequiredVersion);
            var installed = new Version(InstalledVersionToDisplay);

            if (this.SpecialSupportedVersions != null)
            {
                 foreach (var supportedVersion in this.SpecialSupportedVersions)
                 {
                     if (new Version(supportedVersion) == installed)
                         return false; // if one of the special supported versions matches what's installed, then don't upgrade
                 }
            }

            // Version comparison ranks a missing part below any present one, so with
            // RequiredVersion "10.4.0" an installed display of "10.4" still needs an upgrade.
            return installed < minimum;
        }
    }

    /// <summary>
    /// Returns the value set for the specified value name in the specified registry location
    /// </summary>
    /// <param name="registryEntry">registry subkey path</param>
    /// <param name="valueName">value name for subkey that contains the version</param>
    /// <returns></returns>
    static string VersionFromRegistryEntry(string registryEntry, string valueName)
    {
        // Returns null when the key does not exist or lacks the value; a value that is not a
        // string would fail the cast.
        return (string)Registry.GetValue(registryEntry, valueName, null);
    }

    /// <summary>
    /// Returns the version set for the installed product matching the upgrade code
    /// </summary>
    /// <param name="upgradeCode">product identifier that is unique to the vendor</param>
    /// <returns></returns>
    static string VersionFromUpgradeCode(string upgradeCode)
    {
        // Walks the related products in enumeration order and returns the first one that exposes a
        // VersionString property; products without it are logged and skipped.
        foreach (ProductInstallation product in ProductInstallation.GetRelatedProducts(upgradeCode))
        {
            try
            {
                return product["VersionString"];
            }
            catch (System.ArgumentOutOfRangeException ex)
            {
                // not all vendors add the version to the product installation
                _log.Warn("VersionString not found for product " + product.ProductName, ex);
            }
        }

        // Null when no related product is installed or none reports a version, which IsInstalled
        // reads as "not installed".
        return null;
    }
  }
}
