using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using log4net;

namespace OrionInstallerLib
{
    /// <summary>
    /// Switches the chain between SQL Server Express and advanced database setup through installer
    /// variables.
    /// </summary>
    public class ExpressInstallManager
    {
        /// <summary>
        /// Creates a new instance of <see cref="ExpressInstallManager"/>.
        /// </summary>
        /// <param name="chain"><see cref="InstallChain"/> with all added installers.</param>
        /// <param name="settings"><see cref="InstallerSettings"/></param>
        public ExpressInstallManager(
            InstallChain chain,
            InstallerSettings settings)
        {
            _chain = chain;
            _settings = settings;
            // Both variables are set to empty at construction, so they exist before any mode is
            // chosen.
            this.SetEvalInstallType(string.Empty);
            this.SetExpressInstallFlag(false);
        }

        /// <summary>
        /// Gets the value indicating that installer for SQL Server Express is available.
        /// </summary>
        public bool IsExpressInstallAvailable
        {
            get
            {
                InstallerInfo info = _chain.GetInstallerByName(NamedInstallers.SqlExpress);
                if (info == null)
                {
                    return false;
                }
                return File.Exists(info.FullPath);
            }
        }


        /// <summary>
        /// Sets the value indicating whether to install SQL Express.
        /// WARNING: this function also sets related database parameters which are displayed on database screen to
        /// SQL Server Express (1 instance only). Call this function only to ensure this function do not overwirte values set by user.
        /// </summary>
        /// <param name="useExpressMode">True to install SQL Server Express; false for advanced install.</param>
        public void SetExpressInstallMode(bool useExpressMode)
        {

            string mode = useExpressMode ? "Simple" : "Advanced";
            // EvalInstallType is set even when the chain has no SQL Express installer. Nothing
            // after the null check is set in that case.
            SetEvalInstallType(mode);


            InstallerInfo expressInstaller = _chain.GetInstallerByName(NamedInstallers.SqlExpress);
            if (expressInstaller == null)
            {
                return;
            }
            expressInstaller.Enabled = new InstallationEnabled(useExpressMode);

            string installDir = Path.Combine(_settings.InstallPath, @"SQLExpress");
            string accountName = GetSystemAccountName();
            _log.DebugFormat("SQL Express Install Directory: {0}", installDir);
            _log.DebugFormat("SQL Express Account Name: {0}", accountName);


            _chain.AddInstallerVariable("sql.InstallDir", installDir);//install directory value ultimately used
            _chain.AddInstallerVariable("sql.DataDir", installDir);//this value must be configured even though we do not use it
            _chain.AddInstallerVariable("sql.AccountName", accountName);
            // A new 20-character password is generated on each call.
            _chain.AddInstallerVariable("sql.SaPassword", GeneratePassword(20));
            // The first two letters of the culture pick the collation. "ja-JP" gives
            // Japanese_CI_AS, while any other culture, or none, gives
            // SQL_Latin1_General_CP1_CI_AS.
            if ((_settings.InstallerCulture != null) && (_settings.InstallerCulture.Length >= 2))
            {
                string lang = _settings.InstallerCulture.Substring(0, 2).ToUpperInvariant();
                if (lang == "JA")
                {
                    _chain.AddInstallerVariable("sql.Collation", "Japanese_CI_AS");
                } else
                {
                    _chain.AddInstallerVariable("sql.Collation", "SQL_Latin1_General_CP1_CI_AS");
                }
            }
            else {
                _chain.AddInstallerVariable("sql.Collation", "SQL_Latin1_General_CP1_CI_AS");
            }

            SetExpressInstallFlag(useExpressMode);

            _settings.AutoCloseWizard = true;//let it close!
        }

        private void SetEvalInstallType(string evalInstallType) {
            _chain.SetInstallerVariable(@"EvalInstallType", evalInstallType);
        }

        private void SetExpressInstallFlag(bool useExpressMode)
        {
            _chain.SetInstallerVariable(@"ExpressInstallFlag", (useExpressMode) ? "/Express" : string.Empty);
        }

        /// <summary>
        /// Translating the well-known SID yields the localized account name on non-English systems;
        /// the English name is the fallback.
        /// </summary>
        internal static string GetSystemAccountName()
        {
            try
            {

                var localSystemSid = new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null);
                return localSystemSid.Translate(typeof(NTAccount)).ToString();
            }
            catch (Exception ex)
            {
                _log.Warn(
                    "Unable to calculate the Local System account name.  Default to NT AUTHORITY\\SYSTEM.",
                    ex);
            }
            return @"NT AUTHORITY\SYSTEM";
        }

        internal static string GeneratePassword(int length)
        {
            // Generate a password satisfying a complex policy requiring an uppercase,
            // lowercase, numeric character and a special character.
            //
            // For simplicity, we'll generate:
            //   characters 1-8  - numeric, lower, upper, special, repeated twice.
            //   remaining characters - random; any of the above
            //
            // Use RNGCryptoServiceProvider here since System.Random might not produce evenly 
            // distributed characters.

            var str = new List<byte>();
            var random = new byte[4]; // 4 bytes for uint
            var rng = new RNGCryptoServiceProvider();
            for (int i = 0; i < length; i++)
            {
                rng.GetBytes(random);
                // Positions 0-7 take classes 0,1,2,3,0,1,2,3, so any length of 8 or more holds
                // each class at least twice. Lengths below 4 miss the later classes.
                uint type = i < 8 ? ((uint)i % 4) : (BitConverter.ToUInt32(random, 0) % 4);
                switch (type)
                {
                    case 0:
                        // Case 0 draws from the 10 digits and cases 1 and 2 from the 26 lower- and
                        // upper-case letters. Case 3 draws from the 13 ASCII characters starting
                        // at 0x23.
                        str.Add((byte)(BitConverter.ToUInt32(random, 0) % (10) + 0x30));
                        break;
                    case 1:
                        str.Add((byte)(BitConverter.ToUInt32(random, 0) % (26) + 0x61));
                        break;
                    case 2:
                        str.Add((byte)(BitConverter.ToUInt32(random, 0) % (26) + 0x41));
                        break;
                    case 3:
                        str.Add((byte)(BitConverter.ToUInt32(random, 0) % (13) + 0x23));
                        break;
                    default:
                        break;
                }
            }

            // Every byte is below 0x80, so ASCII decoding keeps one character per byte and the
            // length equals the argument.
            return Encoding.ASCII.GetString(str.ToArray());
        }

        private readonly InstallChain _chain;
        private readonly InstallerSettings _settings;
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
