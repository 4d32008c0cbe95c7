using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Microsoft.Deployment.WindowsInstaller;
using Microsoft.Win32;
using log4net;

namespace OrionInstallerLib
{
  /// <summary>
  /// Describes one installable module: what version it needs, and where to look up the installed
  /// version (an upgrade code first, then a registry entry).
  /// </summary>
  [DataContract]
   public class ModuleDescription 
  {
      private static readonly ILog _log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

      [DataMember]
      public string Key { get; set; }

      [DataMember]
      public string DisplayName { get; set; }

      [DataMember]
      public string RequiredVersion { get; set; }

      [DataMember]
      public string RegistryEntry { get; set; }

      [DataMember]
      public string UpgradeCode { get; set; }

      [DataMember]
      public IEnumerable<string> SpecialSupportedVersions { get; set; }

      /// <summary>
      /// Null means "show RequiredVersion"; setting a value overrides only the displayed text, not
      /// the version compared in RequiresUpgrade.
      /// </summary>
      private string _requiredVersionToDisplay = null;
      public string RequiredVersionToDisplay
      {
          get { return _requiredVersionToDisplay ?? RequiredVersion; }
          set { _requiredVersionToDisplay = value; }
      }

      /// <summary>
      /// A non-null value set here wins over any lookup, so the getter never queries the machine
      /// once it is set.
      /// </summary>
      private string _installedVersion = null;
      public string InstalledVersion
      {
          get
          {
              if (this._installedVersion != null) return this._installedVersion;

              // When UpgradeCode is set the registry entry is never read, even if the related
              // product reports no version.
              if (!string.IsNullOrEmpty(this.UpgradeCode))
              {
                  // For installers that don't create the original RegistryEntry key we
                  // can retrieve the version from the associated product vs. the registry
                  return VersionFromUpgradeCode(this.UpgradeCode);
              }

              var version = VersionFromRegistryEntry(this.RegistryEntry, "Version");
              // The Version constructor throws on a malformed registry value, so only these two
              // keys can fail here; other keys return the raw string.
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
      /// Maps the installed version to a marketed release number per module key; RequiresUpgrade
      /// parses this result, so every branch must return a string that Version can parse.
      /// </summary>
      public string InstalledVersionToDisplay
      {
          get
          {
              // Each branch parses InstalledVersion, which throws FormatException if the stored
              // string is not a dotted version.
              if (Key == "NPM" && IsInstalled)
              {
                  Version nPMver = new Version(InstalledVersion);
                  if (nPMver.Major == 10 && nPMver.Minor == 1)
                  {
                      if (nPMver.Build <= 3)
                          return "10.1";
                      if (nPMver.Build <= 5)
                          return "10.1.1";
                      if (nPMver.Build <= 12)
                          return "10.1.2";
                      return "10.1.3";
                  }
                  else if (nPMver.Major == 10 && nPMver.Minor == 2)
                  {
                      if (nPMver.Build <= 20)
                      {
                          if (nPMver.Build <= 10)
                              return "10.2";
                          else
                              return "10.2.1";
                      }
                      else
                          return "10.2.2";
                  }
                  else if (nPMver.Major == 10 && nPMver.Minor == 3)
                  {
                      if (nPMver.Build <= 10)
                          return "10.3.0";
                      else
                          return "10.3.1";
                  }
                  else if (nPMver.Major == 10 && nPMver.Minor == 4)
                  {
                      if (nPMver.Build <= 10)
                          return "10.4.0";
                      if (nPMver.Build <= 20)
                          return "10.4.1";
                      return "10.4.2";
                  }
                  else if (nPMver.Major == 10 && nPMver.Minor == 5)
                  {
                      return "10.5";
                  }

                  // We no longer make it past the initial license agreement screen of the NPM installer when it's out
                  // of date, so there should never be a situation where we're patching say 10.1.1 to 10.1.11.
                  if (nPMver.Build < 10)
                      return string.Format("{0}.{1}", nPMver.Major, nPMver.Minor);
                  else if (nPMver.Build < 10000 && nPMver.Major < 12)
                      return string.Format("{0}.{1}.{2}", nPMver.Major, nPMver.Minor, nPMver.Build / 10);
                  else
                      return string.Format("{0}.{1}.{2}", nPMver.Major, nPMver.Minor, nPMver.Build / 10000);
              }
              else if (Key == "NCM" && IsInstalled)
              {
                  var nCMver = new Version(InstalledVersion);
                  // Unlisted builds inside a matched major/minor fall out of the if chain and
                  // return nothing here, ending at the final return of the raw InstalledVersion.
                  if (nCMver.Major == 7 && nCMver.Minor == 0)
                  {
                      if (nCMver.Build == 2)
                          return "7.0";
                      else if (nCMver.Build == 3)
                          return "7.0.1";
                      else if (nCMver.Build == 4)
                          return "7.0.2";
                  }
                  else if (nCMver.Major == 7 && nCMver.Minor == 1)
                  {
                      if (nCMver.Build == 2)
                          return "7.1.0";
                      else if (nCMver.Build == 3)
                          return "7.1.1";
                  }
                  else if (nCMver.Major == 7 && nCMver.Minor == 2)
                  {
                      if (nCMver.Build == 3)
                          return "7.2.0";
                      else if (nCMver.Build == 11)
                          return "7.2.1";
                      else if (nCMver.Build == 12)
                          return "7.2.2";
                  }
                  else if (nCMver.Major == 7 && nCMver.Minor == 3)
                  {
                      if (nCMver.Build == 3)
                          return "7.3.0";
                      else if (nCMver.Build == 11)
                          return "7.3.1";
                      else if (nCMver.Build == 12)
                          return "7.3.2";
                  }
                  else if (nCMver.Major == 7 && nCMver.Minor == 4)
                  {
                      if (nCMver.Build == 2)
                          return "7.4.0";
                      else if (nCMver.Build == 3)
                          return "7.4.1";
                  }
                  else if (nCMver.Major == 7 && nCMver.Minor == 5 && nCMver.Build == 2) return "7.5.0";
                  else if (nCMver.Major == 7 && nCMver.Minor == 6) return "7.6.0";
                  else
                  {
                      return InstalledVersion;
                  }
              }
              else if (Key == "SRM" && IsInstalled)
              {
                  var sRMver = new Version(InstalledVersion);
                  // SRM uses Revision, not Build, as its third display part; 6.1.x.2 shows as
                  // "6.1.0".
                  if (sRMver.Major == 6)
                  {
                      if (sRMver.Minor == 0)
                          return "6.0.0";
                      else if (sRMver.Minor == 1 && sRMver.Revision == 2)
                          return "6.1.0";
                      else if (sRMver.Minor == 1 && sRMver.Revision == 11)
                          return "6.1.1";
                      else if (sRMver.Minor == 2 && sRMver.Revision == 0)
                          return "6.2.0";
                      else if (sRMver.Minor == 2 && sRMver.Revision == 1)
                          return "6.2.1";
                      else if (sRMver.Minor == 3 && sRMver.Revision == 0)
                          return "6.3.0";
                  }
                  return string.Format("{0}.{1}.{2}", sRMver.Major, sRMver.Minor, Math.Max(sRMver.Revision, 0));
              }
              else if (Key == "SEUM" && IsInstalled)
              {
                  var sEUMver = new Version(InstalledVersion);
                  return string.Format("{0}.{1}.{2}", sEUMver.Major, sEUMver.Minor, Math.Max(sEUMver.Revision, 0));
              }
              else if (Key == "EOC" && IsInstalled)
              {
                  var eOCver = new Version(InstalledVersion);
                  if (eOCver.Major == 1 && eOCver.Minor == 3)
                  {
                      if (eOCver.Build == 803)
                          return "1.3.0";
                      else if (eOCver.Build == 1183)
                          return "1.3.1";
                      else if (eOCver.Build == 1552)
                          return "1.3.2";
                  }
                  else if (eOCver.Major == 1 && eOCver.Minor == 6)
                  {
                      if (eOCver.Build == 421)
                          return "1.6.0";
                      else if (eOCver.Build == 31)
                          return "1.6.1";
                      else if (eOCver.Build == 38)
                          return "1.6.2";
                      else if (eOCver.Build == 67)
                          return "1.6.3";
                  }
                  // Unlisted EOC versions show only Major.Minor.
                  return new Version(InstalledVersion).ToString(2);
              }
              else if (Key == "APM" && IsInstalled)
              {
                  var aPMVer = new Version(InstalledVersion);
                  var aPMDisplayVer = string.Format("{0}.{1}.{2}", aPMVer.Major, aPMVer.Minor, Math.Max(aPMVer.Revision, 0));
                  // Any 5.2 build above 2000 is shown as 5.2.1 regardless of its revision.
                  if (aPMVer.Major == 5 && aPMVer.Minor == 2 && aPMVer.Build > 2000)
                      return "5.2.1";
                  return aPMDisplayVer;
              }
              else if (Key == "NTA" && IsInstalled)
              {
                  var nTAVer = new Version(InstalledVersion);
                  if (nTAVer.Major == 3)
                  {
                      return String.Format("{0}.{1}", nTAVer.Major, nTAVer.Minor);
                  }
                  if (nTAVer.Major == 4)
                  {
                      if (nTAVer.Minor == 0)
                      {
                          if (nTAVer.Build == 2540)
                              return "4.0.0";
                          else if (nTAVer.Build == 2620)
                              return "4.0.1";
                          else if (nTAVer.Build == 3431)
                              return "4.0.2";
                          else if (nTAVer.Build == 3438)
                              return "4.0.3";

                      }
                      else if (nTAVer.Minor == 1)
                      {
                          if (nTAVer.Build == 591)
                              return "4.1.0";
                          else if (nTAVer.Build == 9324)
                              return "4.1.1";
                          else if (nTAVer.Build == 9813)
                              return "4.1.2";
                      }
                      else if (nTAVer.Minor == 2)
                      {
                          if (nTAVer.Build == 1585)
                              return "4.2.0";
                          else if (nTAVer.Build == 2364)
                              return "4.2.1";
                          else if (nTAVer.Build > 3105)
                              return "4.2.2";
                      }

                  }
                  return nTAVer.ToString(2);
              }
              else if (Key == "PM" && IsInstalled)
              {
                  var pMVer = new Version(InstalledVersion);
                  if (pMVer.Major == 1)
                  {
                      return String.Format("{0}.{1}", pMVer.Major, pMVer.Minor);
                  }
                  if (pMVer.Major == 2)
                  {
                      // For 2.0 the third part is Revision, while 2.1 and later use Build via
                      // ToString(3).
                      if (pMVer.Minor == 0) return string.Format("{0}.{1}.{2}", pMVer.Major, pMVer.Minor, Math.Max(pMVer.Revision, 0));
                      if (pMVer.Minor == 1) return pMVer.ToString(3);
                  }
                  // ToString(3) throws if the installed version has only two parts.
                  return new Version(InstalledVersion).ToString(3);
              }
              return InstalledVersion;
          }
      }
     
    /// <summary>
    /// Installed exactly when a version string was found or set; an empty string still counts as
    /// installed.
    /// </summary>
    public bool IsInstalled { 
        get { return InstalledVersion != null; }
    }

    /// <summary>
    /// True when the installed version, as mapped for display, is below RequiredVersion and matches
    /// no special supported version.
    /// </summary>
    public bool RequiresUpgrade {
        get {
            if (!IsInstalled) {
                return false; // if the product isn't installed, we don't need to worry about upgrading it
            }

            var minimum = new Version(RequiredVersion);
            // The display form is compared, not the raw one, so RequiredVersion must use the same
            // numbering as InstalledVersionToDisplay.
            var installed = new Version(InstalledVersionToDisplay);

            if (this.SpecialSupportedVersions != null)
            {
                 foreach (var supportedVersion in this.SpecialSupportedVersions)
                 {
                     // Version equality counts parts: "10.1" does not equal "10.1.0".
                     if (new Version(supportedVersion) == installed)
                         return false; // if one of the special supported versions matches what's installed, then don't upgrade
                 }
            }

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
        // Returns null if the key or value is missing; a non-string value makes the cast throw.
        return (string)Registry.GetValue(registryEntry, valueName, null);
    }

    /// <summary>
    /// Returns the version set for the installed product matching the upgrade code
    /// </summary>
    /// <param name="upgradeCode">product identifier that is unique to the vendor</param>
    /// <returns></returns>
    static string VersionFromUpgradeCode(string upgradeCode)
    {
        // Returns the version of the first related product that has one; products without it are
        // logged and skipped.
        foreach (ProductInstallation product in ProductInstallation.GetRelatedProducts(upgradeCode))
        {
            try
            {
                // ProductInstallation property lookup throws ArgumentOutOfRangeException when the
                // property is absent, which is caught below.
                return product["VersionString"];
            }
            catch (System.ArgumentOutOfRangeException ex)
            {
                // not all vendors add the version to the product installation
                _log.Warn("VersionString not found for product " + product.ProductName, ex);
            }
        }

        return null;
    }
  }
}
