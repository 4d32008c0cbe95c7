/*
 * Builds one install manifest from a template manifest and any number of module manifests. The
 * constructors load the template and queue each module's InstallManifest.config, read from
 * baseFolder/ModuleInstallFolder, together with its folder. Merge then folds the queued manifests
 * into the template's root, in the order they were added: settings, installers, pre-installer
 * actions, post-installer actions, then variables. Merge changes the template document in place
 * and nothing is rolled back, so a failing step leaves the earlier merges applied. Save writes
 * that same template document, so it shows merged content only after Merge.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

using log4net;

using OrionInstallerLib.Exceptions;
using OrionInstallerLib.PreInstall;

namespace OrionInstallerLib.Utils
{
    public class ManifestCombiner
    {
        /// <summary>
        /// The template and the module list both come from InstallerSettings.SubInstallersFolder,
        /// which is also used as baseFolder.
        /// </summary>
        public ManifestCombiner() : this(Path.Combine(InstallerSettings.SubInstallersFolder, TemplateInstallmanifestConfig), InstallerSettings.SubInstallersFolder, ManifestPaths.Load(Path.Combine(InstallerSettings.SubInstallersFolder, ManifestPaths.DefaultPath)))
        {
        }

        public ManifestCombiner(string templateManifest, IEnumerable<ModuleInstallerInfo> infos)
            : this(templateManifest, InstallerSettings.SubInstallersFolder, infos)
        {
        }


        /// <summary>
        /// The chained constructor gets no template base path, so templateInfo.Item2 is null on
        /// this path.
        /// </summary>
        public ManifestCombiner(string templateManifest, string baseFolder, IEnumerable<ModuleInstallerInfo> infos) 
            : this(XDocument.Load(templateManifest))
        {
            this.baseFolder = baseFolder;
            foreach (var info in infos)
            {
                var moduleFolder = info.ModuleInstallFolder;
                // Example: baseFolder "Sub" and module folder "Mod" load
                // Sub\Mod\InstallManifest.config. "Mod" alone becomes the base path for that
                // module's FileName attributes.
                var moduleManifestDoc = XDocument.Load(Path.Combine(baseFolder, moduleFolder, TemplateInstallmanifestConfig));
                
                AddManifest(moduleManifestDoc,moduleFolder);
            }
        }

        /// <summary>
        /// Queued module manifests with their base paths, merged in insertion order.
        /// </summary>
        private readonly IList<Tuple<XDocument, string>> manifestInfos = new List<Tuple<XDocument, string>>();
        /// <summary>
        /// Stays "." when the internal constructor is used directly, so Merge then keeps the
        /// current directory where it is.
        /// </summary>
        private readonly string baseFolder = ".";

        #region Constructors
        // keep constructors very simple, no heavy lifting
        internal ManifestCombiner(XDocument template, string templateBasePath = null)
        {
            if (template == null)
            {
                throw new ArgumentNullException("template");
            }

            templateRoot = template.Root;
            if (templateRoot == null)
            {
                throw new ArgumentException("Template document has no root node.", "template");
            }
            // Item1 is the document that Save writes; templateRoot is its root, which every merge
            // step adds to.
            templateInfo = Tuple.Create(template, templateBasePath);

            log.DebugFormat("Template base path: '{0}'", templateBasePath);
        }
        #endregion Constructors

        #region Public Methods

        internal void AddManifest(XDocument manifestDoc, string basePath)
        {
            log.DebugFormat("Adding manifest with base path:'{0}'", basePath);
            manifestInfos.Add(Tuple.Create(manifestDoc, basePath));
        }

        public void Merge()
        {
            log.Debug("Merging manifests.");

            var originalCurrentDirectory = Directory.GetCurrentDirectory();

            // The process-wide current directory points at baseFolder during the merge, and the
            // original is restored afterwards, also when a merge step throws.
            Directory.SetCurrentDirectory(baseFolder);

            try
            {
                // Later manifests append their installers, actions and variables after those of
                // earlier ones.
                foreach (var manifestInfo in manifestInfos)
                {
                    MergeInternal(manifestInfo);
                }
            }
            finally
            {
                Directory.SetCurrentDirectory(originalCurrentDirectory);
            }
        }

        public void Save()
        {
            Save(InstallmanifestConfig);
        }

        public void Save(string filename)
        {
            log.DebugFormat("Saving compound manifest to '{0}'.", filename);

            // FileMode.Create truncates an existing file. Flush(true) pushes the bytes to disk
            // before the stream is closed.
            using (var f = new FileStream(filename, FileMode.Create, FileAccess.ReadWrite))
            {
                Save(f);
                f.Flush(flushToDisk: true);
            }
        }

        public void Save(Stream stream)
        {
            templateInfo.Item1.Save(stream);
        }
        #endregion Public Methods

        private readonly Tuple<XDocument, string> templateInfo;
        private readonly XElement templateRoot;

        /// <summary>
        /// The template and the output share one file name; Save() writes it in the current
        /// directory.
        /// </summary>
        private const string TemplateInstallmanifestConfig = "InstallManifest.config";
        private const string InstallmanifestConfig = "InstallManifest.config";
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// The steps run in a fixed order. A throw in a later step leaves the earlier steps'
        /// changes in the template.
        /// </summary>
        private void MergeInternal(Tuple<XDocument, string> manifestInfo)
        {
            log.Info("MergeInternal");
            MergeSettings(templateRoot, manifestInfo.Item1);
            MergeInstallers(templateRoot, manifestInfo);
            MergePreInstallerActions(templateRoot, manifestInfo);
            MergePostInstallerActions(templateRoot, manifestInfo);
            MergeVariables(templateRoot, manifestInfo);
        }

        /// <summary>
        /// The template must have Settings/InstallationType, or the method throws before touching
        /// anything. Every Settings child in the module, found anywhere in the document, must be
        /// one of the listed names. The listed identity and version settings are ignored.
        /// ServicesToSkip and Warnings are merged, and any other name throws
        /// OrionInstallerLibException.
        /// </summary>
        internal static void MergeSettings(XElement templateRoot, XDocument moduleDocument)
        {
            log.Info("Merging Settings.");
            var templateSettings = templateRoot.Element("Settings");

            if (templateSettings == null)
            {
                throw new InvalidOperationException("Settings element was not found in manifest template.");
            }

            var templateInstallationType = templateSettings.Element("InstallationType");
            log.InfoFormat("Template installation type: \"{0}\".", templateInstallationType);
            if (templateInstallationType == null)
            {
                throw new InvalidOperationException("InstallationType is missing in Settings element in manifest template.");
            }

            foreach (var setting in moduleDocument.Descendants("Settings").Elements())
            {
                var settingName = setting.Name.LocalName;
                log.InfoFormat("Merging setting \"{0}\"", settingName);

                switch (settingName)
                {
                    case "Name":
                    case "EulaFile":
                    case "MinimumCoreVersion":
                    case "MinimumCoreVersionErrorMessage":
                    case "SupportedLanguages":
                    case "NoLanguageSelection":
                    case "Version":
                    case "InstallationType":
                    case "Tag":
                    case "VersionInternal":
                    case "InstallPath":
                    case "SocialIcons":
                        log.InfoFormat("Ignoring setting \"{0}\".", settingName);
                        break;
                    case "ServicesToSkip":
                        log.Info("Merging ServicesToSkip.");

                    var ts = templateSettings.Element("ServicesToSkip");

                    if (ts == null)
                    {
                        // The template has no list yet, so the module's element is added whole.
                        // LINQ to XML copies an element that already has a parent.
                        templateSettings.Add(setting);
                    }
                    else
                    {
                        // MergeServices returns a materialised list, so clearing ts on the next
                        // line does not empty it. Only ServiceDisplayName children survive the
                        // rebuild; any other children of the template element are dropped.
                        var mergedServices = MergeServices(ts, setting);
                        ts.RemoveNodes();
                        if (mergedServices.Count > 0)
                        {
                            ts.Add(mergedServices);
                        }
                    }

                        break;
                    case "Warnings":
                    {
                        log.Info("Merging Warnings.");
                        var tw = templateSettings.Element("Warnings");
                        if (tw == null)
                        {
                            templateSettings.Add(setting);
                        }
                        else
                        {
                            // The rebuilt Warnings keeps one winner for each of the five named
                            // thresholds plus the OSVersionBlackList entries. Other children of
                            // the template's Warnings are dropped.
                            var adjustedWarning = MergeWarnings(tw, setting);
                            tw.RemoveNodes();
                            if (adjustedWarning.Count > 0)
                            {
                                tw.Add(adjustedWarning);
                            }
                        }
                        break;
                    }
                    default:
                        throw new OrionInstallerLibException("Unknown setting type:" + settingName);
                }
            }
            log.Info("Merging Settings Done.");
        }

        /// <summary>
        /// Every module manifest must have an Installers section, unlike the action and variable
        /// sections, which are optional. The template gets an empty Installers element if it has
        /// none.
        /// </summary>
        internal static void MergeInstallers(XElement templateRoot, Tuple<XDocument, string> manifestInfo)
        {
            var mergedInstallers = templateRoot.Element("Installers");

            var installersElement = manifestInfo.Item1.Descendants("Installers").FirstOrDefault();
            if (installersElement == null)
            {
                throw new MissingSectionException("Module manifest has no defined installers.");
            }

            if (mergedInstallers == null)
            {
                mergedInstallers = new XElement("Installers");
                templateRoot.Add(mergedInstallers);
            }

            AddElementsAndResolveFileName(mergedInstallers, installersElement, manifestInfo.Item2);
        }



        /// <summary>
        /// Does nothing when the module has no PreInstallerActions. The template section is created
        /// on first use.
        /// </summary>
        internal static void MergePreInstallerActions(XElement templateRoot, Tuple<XDocument, string> manifestInfo)
        {
            var mergedActions = templateRoot.Element("PreInstallerActions");

            var moduleActions = manifestInfo.Item1.Descendants("PreInstallerActions").FirstOrDefault();
            if (moduleActions == null)
            {
                return;
            }

            if (mergedActions == null)
            {
                mergedActions = new XElement("PreInstallerActions");
                templateRoot.Add(mergedActions);
            }

            AddElementsAndResolveFileName(mergedActions, moduleActions, manifestInfo.Item2);
        }

        internal static void MergePostInstallerActions(XElement templateRoot, Tuple<XDocument, string> manifestInfo)
        {
            var templateActions = templateRoot.Element("PostInstallerActions");

            var moduleActions = manifestInfo.Item1.Descendants("PostInstallerActions").FirstOrDefault();
            if (moduleActions == null)
            {
                return;
            }

            if (templateActions == null)
            {
                templateActions = new XElement("PostInstallerActions");
                templateRoot.Add(templateActions);
            }

            AddElementsAndResolveFileName(templateActions, moduleActions, manifestInfo.Item2);
        }

        /// <summary>
        /// Every child of the module's Variables must have a Name attribute. A name that already
        /// belongs to a Variable element in the template's Variables throws ArgumentException. The
        /// check sees elements added earlier in this loop, so a name repeated inside one module is
        /// also rejected.
        /// </summary>
        internal static void MergeVariables(XElement templateRoot, Tuple<XDocument, string> manifestInfo)
        {
            var templateNode = templateRoot.Element("Variables");

            var moduleNode = manifestInfo.Item1.Descendants("Variables").FirstOrDefault();
            if (moduleNode == null)
            {
                return;
            }

            if (templateNode == null)
            {
                templateNode = new XElement("Variables");
                templateRoot.Add(templateNode);
            }

            foreach (var element in moduleNode.Elements())
            {
                var variableName = element.Attribute("Name").Value;
                if (templateNode.Elements().FirstOrDefault(n => "Variable".Equals(n.Name.ToString()) && variableName.Equals(n.Attribute("Name").Value)) != null)
                {
                    throw new ArgumentException(string.Format("Duplicate variable [{1}] in {0}", manifestInfo.Item2, variableName));
                }

                templateNode.Add(element);
            }
        }

        /// <summary>
        /// Each element's FileName attribute is rewritten in the module document itself before the
        /// element is appended. Elements without FileName are appended unchanged.
        /// </summary>
        internal static void AddElementsAndResolveFileName(XElement leftElement, XElement rightElement, string basePath )
        {
            foreach (var moduleElement in rightElement.Elements())
            {
                var fileNameAttr = moduleElement.Attribute("FileName");
                if (fileNameAttr != null)
                {
                    var fileName = ResolveFileName(basePath, fileNameAttr.Value);
                    fileNameAttr.SetValue(fileName);
                }

                leftElement.Add(moduleElement);
            }
        }

        /// <summary>
        /// Note the argument order of PathHelper.AddBase: the file name first, then the base path.
        /// </summary>
        private static string ResolveFileName(string basePath, string fileName)
        {
            var path = PathHelper.AddBase(fileName, basePath);
            log.DebugFormat("Resolved file path:\"{0}\"", path);
            return path;
        }

        /// <summary>
        ///     Find services that are not already in the list of services and add them.
        /// </summary>
        /// <param name="rServices"> Result Services </param>
        /// <param name="mServices">
        ///     Module Services
        /// </param>
        /// <returns> Merged Services </returns>
        internal static ICollection<XElement> MergeServices(XElement rServices, XElement mServices)
        {
            if (rServices == null)
            {
                throw new ArgumentNullException("rServices");
            }
            if (mServices == null)
            {
                throw new ArgumentNullException("mServices");
            }

            // The template's services are copied first and keep their order. Module services that
            // XLinqUtils.ContainsElement does not find in the list are appended after them.
            var services = new List<XElement>();

            var resultServices = rServices.Elements("ServiceDisplayName");
            var moduleServices = mServices.Elements("ServiceDisplayName");

            services.AddRange(resultServices);

            var newServices = from moduleService in moduleServices
                              where !XLinqUtils.ContainsElement(services, moduleService)
                              select moduleService;

            services.AddRange(newServices);

            return services;
        }

        /// <summary>
        /// The output order is CpuCount, CpuFrequency, DiskSpace, OSVersion, RamSize, then all
        /// blacklist entries from w1 followed by those from w2. Blacklist entries are not
        /// de-duplicated. Threshold values are parsed only when both sides carry the same warning
        /// with the same action, so a bad value can pass through unparsed otherwise.
        /// </summary>
        internal static ICollection<XElement> MergeWarnings(XElement w1, XElement w2)
        {
            var warnings = new List<XElement>();
            var mergedWarning = GetMoreImportantWarning(w1, w2, "CpuCount", Convert.ToInt32);
            if (mergedWarning != null)
            {
                warnings.Add(mergedWarning);
            }
            mergedWarning = GetMoreImportantWarning(w1, w2, "CpuFrequency", Convert.ToInt32);
            if (mergedWarning != null)
            {
                warnings.Add(mergedWarning);
            }
            mergedWarning = GetMoreImportantWarning(w1, w2, "DiskSpace", Convert.ToUInt64);
            if (mergedWarning != null)
            {
                warnings.Add(mergedWarning);
            }
            mergedWarning = GetMoreImportantWarning(w1, w2, "OSVersion", Version.Parse);
            if (mergedWarning != null)
            {
                warnings.Add(mergedWarning);
            }
            mergedWarning = GetMoreImportantWarning(w1, w2, "RamSize", Convert.ToUInt64);
            if (mergedWarning != null)
            {
                warnings.Add(mergedWarning);
            }

            var oslist1 = w1.Elements("OSVersionBlackList");
            var oslist2 = w2.Elements("OSVersionBlackList");

            warnings.AddRange(oslist1);
            warnings.AddRange(oslist2);

            return warnings;
        }

        /// <summary>
        /// When only one side has the warning, that element wins with no parsing. The action
        /// attribute is parsed only when both sides have it.
        /// </summary>
        internal static XElement GetMoreImportantWarning<T>(XElement w1, XElement w2, string warningName, Func<string, T> convert)
        {
            log.InfoFormat("GetMoreImportantWarning: \"{0}\"", warningName);
            var warning1 = w1.Element(warningName);
            var warning2 = w2.Element(warningName);

            if (warning1 == null && warning2 == null)
            {
                return null;
            }
            if (warning1 == null)
            {
                return warning2;
            }
            if (warning2 == null)
            {
                return warning1;
            }

            var blockType1 = BlockType.Parse((string)w1.Element(warningName).Attribute("action"));

            var blockType2 = BlockType.Parse((string)w2.Element(warningName).Attribute("action"));

            // With equal actions the larger, stricter threshold wins, with ties going to w1. Example:
            // CpuCount 2 against 4 keeps 4. Otherwise the action that compares lower wins.
            if (blockType1 == blockType2)
            {
                // The text is parsed with the given converter, so OSVersion compares as a Version:
                // "10.0" beats "6.1", where a string comparison would pick "6.1".
                var warningValue1 = convert((string)w1.Element(warningName));
                var warningValue2 = convert((string)w2.Element(warningName));
                return Comparer<T>.Default.Compare(warningValue1, warningValue2) >= 0 ? warning1 : warning2;
            }

            return blockType1 <= blockType2 ? warning1 : warning2;
        }


    }
}
