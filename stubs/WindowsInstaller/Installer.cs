// Stands in for the Windows Installer service and its managed wrapper
// (Microsoft.Deployment.WindowsInstaller), which this machine lacks. It has only the types and
// members the installer code calls. A package is a text file of Name=Value lines: ProductCode,
// ProductName, ProductVersion, UpgradeCode, PackageCode; _Storages names the embedded transforms
// (';'-separated); RebootRequired=1 asks for a reboot; FilesInUse lists the processes holding
// files, ';'-separated, each "process" or "process|window title". An install records the product
// under HKLM\SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{ProductCode}.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace Microsoft.Deployment.WindowsInstaller
{
    public delegate MessageResult ExternalUIRecordHandler(InstallMessage messageType, Record messageRecord,
        MessageButtons buttons, MessageIcon icon, MessageDefaultButton defaultButton);

    public static class Installer
    {
        internal const string UninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";

        // Registry values of an installed product, copied from the package.
        private static readonly string[] RecordValues = { "UpgradeCode", "ProductVersion", "PackageCode", "ProductName" };

        private static InstallUIOptions _internalUI;
        private static ExternalUIRecordHandler _externalUI;
        private static InstallLogModes _externalUIModes;
        private static InstallLogModes _logModes;
        private static string _logFile;
        private static bool _logAppend;
        private static bool _logFlush;

        /// <summary>
        /// Set from the last install: the package asked for a reboot and REBOOT=ReallySuppress
        /// held it back (RebootRequired) or did not (RebootInitiated; the stand-in restarts nothing).
        /// </summary>
        public static bool RebootRequired { get; private set; }

        public static bool RebootInitiated { get; private set; }

        /// <summary>
        /// The stand-in shows no UI of its own, so the setting is only kept.
        /// </summary>
        public static InstallUIOptions SetInternalUI(InstallUIOptions uiOptions)
        {
            var previous = _internalUI;
            _internalUI = uiOptions;
            return previous;
        }

        /// <summary>
        /// One handler for the process; it gets only the message types in messageFilter.
        /// </summary>
        public static ExternalUIRecordHandler SetExternalUI(ExternalUIRecordHandler uiHandler, InstallLogModes messageFilter)
        {
            var previous = _externalUI;
            _externalUI = uiHandler;
            _externalUIModes = messageFilter;
            return previous;
        }

        /// <summary>
        /// Later installs write each message type in logModes as a line of logFile.
        /// </summary>
        public static void EnableLog(InstallLogModes logModes, string logFile, bool append, bool flushEveryLine)
        {
            _logModes = logModes;
            _logFile = logFile;
            _logAppend = append;
            _logFlush = flushEveryLine;
        }

        public static Session OpenPackage(string packagePath, bool ignoreMachineState)
        {
            return new Session(ReadPackage(packagePath));
        }

        public static Session OpenProduct(string productCode)
        {
            return new Session(ReadProductOrThrow(productCode));
        }

        public static void InstallProduct(string packagePath, string commandLine)
        {
            Run(ReadPackage(packagePath), commandLine);
        }

        /// <summary>
        /// Runs the installed product's record again as its package; the install level and state
        /// change nothing in the stand-in.
        /// </summary>
        public static void ConfigureProduct(string productCode, int installLevel, InstallState installState, string commandLine)
        {
            Run(ReadProductOrThrow(productCode), commandLine);
        }

        internal static Dictionary<string, string> ReadPackage(string packagePath)
        {
            var package = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            try
            {
                foreach (var line in File.ReadAllLines(packagePath).Where(l => l.Trim().Length > 0))
                {
                    int split = line.IndexOf('=');
                    if (split <= 0)
                    {
                        throw new InstallerException(1620, "This installation package could not be opened: " + packagePath);
                    }
                    package[line.Substring(0, split).Trim()] = line.Substring(split + 1).Trim();
                }
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException || ex is NotSupportedException)
            {
                throw new InstallerException(1619, "This installation package could not be opened: " + packagePath);
            }
            if (!package.ContainsKey("ProductCode"))
            {
                throw new InstallerException(1620, "This installation package has no ProductCode: " + packagePath);
            }
            return package;
        }

        /// <summary>
        /// The installed product's registry values with its ProductCode, or null when it is not installed.
        /// </summary>
        internal static Dictionary<string, string> ReadProduct(string productCode)
        {
            using (var key = Registry.LocalMachine.OpenSubKey(UninstallKey + "\\" + productCode))
            {
                if (key == null)
                {
                    return null;
                }
                var product = key.GetValueNames().ToDictionary(n => n, n => Convert.ToString(key.GetValue(n)), StringComparer.OrdinalIgnoreCase);
                product["ProductCode"] = productCode;
                return product;
            }
        }

        private static Dictionary<string, string> ReadProductOrThrow(string productCode)
        {
            var product = ReadProduct(productCode);
            if (product == null)
            {
                throw new InstallerException(1605, "This action is only valid for products that are currently installed: " + productCode);
            }
            return product;
        }

        private static void Run(Dictionary<string, string> package, string commandLine)
        {
            var properties = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (Match m in Regex.Matches(commandLine ?? "", @"([\w.]+)=(?:""([^""]*)""|(\S*))"))
            {
                properties[m.Groups[1].Value] = m.Groups[2].Success ? m.Groups[2].Value : m.Groups[3].Value;
            }

            var values = RecordValues.Where(package.ContainsKey).ToDictionary(n => n, n => package[n]);
            string installDir;
            if (properties.TryGetValue("INSTALLDIR", out installDir))
            {
                values["InstallLocation"] = installDir;
            }

            string value;
            bool rebootAsked = package.TryGetValue("RebootRequired", out value) && value == "1";
            bool rebootSuppressed = properties.TryGetValue("REBOOT", out value) && value.Equals("ReallySuppress", StringComparison.OrdinalIgnoreCase);
            RebootRequired = RebootInitiated = false;

            using (var log = _logFile == null ? null : new StreamWriter(_logFile, _logAppend) { AutoFlush = _logFlush })
            {
                try
                {
                    Send(log, InstallMessage.Initialize, new Record("Initialize"));
                    Send(log, InstallMessage.ActionStart, new Record("Action: [1]. [2]", "RegisterProduct", "Registering product"));
                    if (package.TryGetValue("FilesInUse", out value))
                    {
                        // Fields after the template come in pairs of process name and window title.
                        var fields = new List<object> { "The following applications should be closed before continuing the install:" };
                        foreach (var entry in value.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                        {
                            var parts = entry.Split('|');
                            fields.Add(parts[0]);
                            fields.Add(parts.Length > 1 ? parts[1] : "");
                        }
                        // The files are reported once: any answer but Cancel goes on.
                        Send(log, InstallMessage.FilesInUse, new Record(fields.ToArray()), MessageButtons.AbortRetryIgnore, MessageIcon.Warning);
                    }

                    // One tick per registry value written.
                    Send(log, InstallMessage.Progress, new Record(null, 0, values.Count, 0, 0));
                    for (int i = 0; i < values.Count; i++)
                    {
                        Send(log, InstallMessage.Progress, new Record(null, 2, 1, 0));
                    }

                    using (var key = Registry.LocalMachine.CreateSubKey(UninstallKey + "\\" + package["ProductCode"]))
                    {
                        foreach (var pair in values)
                        {
                            key.SetValue(pair.Key, pair.Value);
                        }
                    }
                    RebootRequired = rebootAsked && rebootSuppressed;
                    RebootInitiated = rebootAsked && !rebootSuppressed;
                }
                finally
                {
                    Send(log, InstallMessage.Terminate, new Record("Terminate"));
                }
            }
        }

        /// <summary>
        /// Logs the message and hands it to the external UI handler; a Cancel answer before
        /// Terminate stops the install.
        /// </summary>
        private static MessageResult Send(StreamWriter log, InstallMessage type, Record record,
            MessageButtons buttons = MessageButtons.OK, MessageIcon icon = MessageIcon.None)
        {
            var mode = (InstallLogModes)(1 << (int)type);
            if (log != null && (_logModes & mode) != 0)
            {
                log.WriteLine("{0}: {1}", type, record);
            }
            var result = _externalUI != null && (_externalUIModes & mode) != 0
                ? _externalUI(type, record, buttons, icon, MessageDefaultButton.Button1)
                : MessageResult.None;
            if (result == MessageResult.Cancel && type != InstallMessage.Terminate)
            {
                throw new InstallerException(1602, "User cancelled installation.");
            }
            return result;
        }
    }

    public sealed class Session : IDisposable
    {
        private readonly IDictionary<string, string> _properties;

        internal Session(IDictionary<string, string> properties)
        {
            _properties = properties;
        }

        /// <summary>
        /// An unset property reads as an empty string.
        /// </summary>
        public string this[string property]
        {
            get
            {
                string value;
                return _properties.TryGetValue(property, out value) ? value : "";
            }
        }

        public void Dispose()
        {
        }
    }

    public sealed class Database : IDisposable
    {
        private const string StoragesQuery = "SELECT `Name` FROM `_Storages`";

        private readonly IDictionary<string, string> _package;

        public Database(string filePath, DatabaseOpenMode mode)
        {
            _package = Installer.ReadPackage(filePath);
        }

        /// <summary>
        /// Answers only the query for the embedded storage names.
        /// </summary>
        public System.Collections.IList ExecuteQuery(string sql)
        {
            if (sql != StoragesQuery)
            {
                throw new InstallerException(1615, "Unsupported query: " + sql);
            }
            string names;
            return _package.TryGetValue("_Storages", out names)
                ? names.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(n => n.Trim()).ToList()
                : new List<string>();
        }

        public void Dispose()
        {
        }
    }

    public class ProductInstallation
    {
        // Product properties the indexer knows, by the registry value that holds them.
        private static readonly Dictionary<string, string> PropertyValues = new Dictionary<string, string>
        {
            { "VersionString", "ProductVersion" },
            { "UpgradeCode", "UpgradeCode" }
        };

        private readonly IDictionary<string, string> _values;

        private ProductInstallation(IDictionary<string, string> values)
        {
            _values = values;
        }

        public string ProductCode => Value("ProductCode");
        public string ProductName => Value("ProductName");
        public string InstallLocation => Value("InstallLocation");
        public string AdvertisedPackageCode => Value("PackageCode");
        public string ProductId => Value("ProductID");

        public Version ProductVersion
        {
            get
            {
                Version version;
                return Version.TryParse(Value("ProductVersion"), out version) ? version : null;
            }
        }

        /// <summary>
        /// Throws ArgumentOutOfRangeException for a property the product does not have.
        /// </summary>
        public string this[string property]
        {
            get
            {
                string name, value;
                if (!PropertyValues.TryGetValue(property, out name) || !_values.TryGetValue(name, out value))
                {
                    throw new ArgumentOutOfRangeException("property", property, "Unknown product property.");
                }
                return value;
            }
        }

        /// <summary>
        /// The installed products with this upgrade code; empty when none is installed.
        /// </summary>
        public static IEnumerable<ProductInstallation> GetRelatedProducts(string upgradeCode)
        {
            using (var uninstall = Registry.LocalMachine.OpenSubKey(Installer.UninstallKey))
            {
                if (uninstall == null)
                {
                    return new ProductInstallation[0];
                }
                return uninstall.GetSubKeyNames().Select(Installer.ReadProduct)
                    .Where(p => p != null && p.TryGetValue("UpgradeCode", out var code) && string.Equals(code, upgradeCode, StringComparison.OrdinalIgnoreCase))
                    .Select(p => new ProductInstallation(p)).ToList();
            }
        }

        /// <summary>
        /// The installed product with this code, if any; every product of the stand-in is per-machine.
        /// </summary>
        public static IEnumerable<ProductInstallation> GetProducts(string productCode, string userSid, UserContexts context)
        {
            var product = Installer.ReadProduct(productCode);
            return product == null ? new ProductInstallation[0] : new[] { new ProductInstallation(product) };
        }

        private string Value(string name)
        {
            string value;
            return _values.TryGetValue(name, out value) ? value : null;
        }
    }

    /// <summary>
    /// The stand-in applies no patches, so none is ever found.
    /// </summary>
    public class PatchInstallation
    {
        private PatchInstallation()
        {
        }

        public string DisplayName { get; private set; }
        public string PatchCode { get; private set; }
        public PatchStates State { get; private set; }
        public bool Uninstallable { get; private set; }

        public static IEnumerable<PatchInstallation> GetPatches(string patchCode, string targetProductCode, string userSid, UserContexts context, PatchStates states)
        {
            return new PatchInstallation[0];
        }
    }

    public class InstallerException : Exception
    {
        internal InstallerException(int errorCode, string message) : base(message)
        {
            ErrorCode = errorCode;
        }

        public int ErrorCode { get; private set; }

        public Record GetErrorRecord()
        {
            return new Record("Error [1]. [2]", ErrorCode, Message);
        }
    }
}
