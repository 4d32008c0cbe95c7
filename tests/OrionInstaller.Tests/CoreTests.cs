/*
 * Checks the settings, variable and registry layers directly, with no install run. Each test
 * parses a small manifest into XML and loads it into a VariablesManager and InstallerSettings, or
 * into an InstallChain. Command-line arguments are applied on top, and the resulting properties,
 * evaluated conditions or installer lists are asserted. Registry3264 calls write to the process's
 * registry store, which later reads in the same run also see, so each test uses its own value
 * names and restores what it changes.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Win32;
using OrionInstallerLib;
using OrionInstallerLib.Variables;
using Xunit;
using Kind = OrionInstallerLib.InstallationType.InstallationEnumType;

namespace OrionInstaller.Tests
{
    /// <summary>Settings, variables and Registry3264 (Mono's file registry, MONO_REGISTRY_PATH).</summary>
    public class CoreTests
    {
        /// <summary>
        /// Puts the body inside a manifest root. Its Settings block has a fixed name and version
        /// and takes the installation type from the InstallationType variable, so each test decides
        /// the type through Variables or the command line.
        /// </summary>
        private static XElement Manifest(string body)
        {
            return XElement.Parse("<InstallManifest><Settings><Name>Orion</Name><Version>2020.2</Version><InstallationType>$(InstallationType)</InstallationType><NoLanguageSelection/></Settings>" + body + "</InstallManifest>");
        }

        [Fact]
        public void SettingsComeFromTheManifestThenTheCommandLine()
        {
            var root = Manifest("<Variables><Variable Name='InstallationType'><Constant Value='Full'/></Variable></Variables>");
            var vm = new VariablesManager();
            var settings = new InstallerSettingsProvider().LoadFromXml(root, vm);
            new VariableFactory().LoadVariables(root, vm); // as InstallChain.LoadFromXml does
            // The settings were loaded before the variable existed, yet report FULL, so the type
            // is resolved through the VariablesManager when the property is read, not when the
            // settings load.
            Assert.Equal("FULL", settings.InstallationTypeAsConfigurationString);
            Assert.Equal("2020.2", settings.InstallVersion);
            Assert.False(settings.IsSilentInstall);

            // The first element is the program path, as in Main's array. After both update calls,
            // /NoTests sets only the tests-disabled flag, not the ignored one, and the comma list
            // splits into Stop and Start.
            var args = new[] { "setup.exe", "/s", "/NoTests", "/SessionID=abc", "/SkipActions=Stop,Start", "/InstallationType=Poller" };
            settings.UpdateFromCommandLine(args);
            settings.UpdateInstallTypeFromCommandLine(args);
            Assert.True(settings.IsSilentInstall && settings.IsADTestsDisabled && settings.IsLanguageSelectionHidden);
            Assert.False(settings.IsADTestsIgnored || settings.DontExecuteConfigurationWizardVariable || settings.IsPseudoLocalesEnabled);
            Assert.Equal("abc", settings.SessionID);
            Assert.Equal(new[] { "Stop", "Start" }, settings.SkipActions);
            Assert.Equal("POLLER", settings.InstallationTypeAsConfigurationString);
            // With no /SessionID= argument, ReadSessionID returns null; an upper-case /S is not
            // read as a session.
            Assert.Null(InstallerSettings.ReadSessionID(new[] { "/S" }));
        }

        [Fact]
        public void SavedAndCommandLineFeaturesEnableTheirInstallers()
        {
            // The value a finished chain writes for each enabled feature.
            Assert.True(Registry3264.TrySet(RegistryHive.LocalMachine, @"SOFTWARE\ValteMex\FreeTools\Features", "CoreTestsSaved", true, null));
            // Saved is enabled by the registry value written above, Given by the /Features switch
            // despite its lower case, and Other by neither. Mixed needs both Saved and Other, and
            // it stays out, so all of an installer's feature conditions must hold.
            var root = Manifest("<Installers>" + string.Concat(new[] { "Saved", "Given", "Other" }.Select(f =>
                string.Format("<Installer Name='{0}' FileName='{0}' InstallerType='Payload'><FeatureInstallCondition FeatureName='CoreTests{0}'/></Installer>", f))) +
                "<Installer Name='Mixed' FileName='Mixed' InstallerType='Payload'><FeatureInstallCondition FeatureName='CoreTestsSaved'/><FeatureInstallCondition FeatureName='CoreTestsOther'/></Installer></Installers>");
            var vm = new VariablesManager();
            var settings = new InstallerSettingsProvider().LoadFromXml(root, vm);
            settings.UpdateFromCommandLine(new[] { "/Features=coretestsgiven" });
            var chain = new InstallChain(settings, vm, null);
            chain.LoadFromXml(root);
            Assert.Equal(new[] { "Saved", "Given" }, chain.InstallersAllowedToRun.Select(i => i.Name));
            Assert.Equal(new[] { "Other", "Mixed" }, chain.InstallersNotAllowedToRun.Select(i => i.Name));
            // Loading a manifest with no installers replaces the earlier lists instead of adding
            // to them.
            chain.LoadFromXml(Manifest("<Installers/>"));
            Assert.Empty(chain.InstallersNotAllowedToRun);
        }

        [Fact]
        public void VariablesResolveThroughTheirCandidatesOnEveryEvaluation()
        {
            var vm = new VariablesManager();
            // Mode lists an empty constant before Poller and resolves to Poller, so an empty
            // candidate also falls through to the next one.
            new VariableFactory().LoadVariables(XElement.Parse(@"<Variables>
                <Variable Name='Dir'><Registry Key='HKEY_LOCAL_MACHINE\SOFTWARE\ValteMex\Orion' ValueName='InstallDir' RegistryView='Key64Bit'/><Constant Value='/opt/orion'/></Variable>
                <Variable Name='Mode'><Constant/><Constant Value='Poller'/></Variable></Variables>"), vm);
            // The registry candidate needs the Windows API, so under Mono it yields to the constant.
            Assert.Equal("/opt/orion/bin", vm.ReplaceVariablesWithValues("$(Dir)/bin"));

            // One condition names the variable; the other goes through $(On) substitution. On is
            // not defined yet, and still the boolean condition evaluates true.
            var byName = new InstallationType("Mode");
            var bySubstitution = new InstallationEnabled("$(On)");
            Assert.Equal(Kind.Poller, byName.Evaluate(vm));
            Assert.True(bySubstitution.Evaluate(vm));
            // The variables are replaced after the conditions were built. The next Evaluate picks
            // up WebOnly and false, so the conditions keep names, not cached results.
            vm.Set("Mode", new ConstantVariable { Value = "WebOnly" });
            vm.Set("On", new ConstantVariable { Value = "false" });
            Assert.Equal(Kind.WebOnly, byName.Evaluate(vm));
            Assert.False(bySubstitution.Evaluate(vm));
            // An undefined variable name gives Unknown; a condition built from an enum value
            // returns that value.
            Assert.Equal(Kind.Unknown, new InstallationType("Nothing").Evaluate(vm));
            Assert.Equal(Kind.Free, new InstallationType(Kind.Free).Evaluate(vm));
        }

        [Fact]
        public void Registry3264KeepsWhatItWrites()
        {
            int count;
            // SetValue takes the full hive path and a text value stored as a DWORD. TryGet reads
            // it back as an int and returns false for a value name that was never written.
            Registry3264.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\ValteMex\CoreTests", "Count", RegistryValueKind.DWord, "42");
            Assert.True(Registry3264.TryGet(RegistryHive.LocalMachine, @"SOFTWARE\ValteMex\CoreTests", "Count", out count));
            Assert.Equal(42, count);
            Assert.False(Registry3264.TryGet(RegistryHive.LocalMachine, @"SOFTWARE\ValteMex\CoreTests", "Missing", out count));

            // GetCurrentConfiguration reads back the string that SetConfiguration just stored,
            // with null as its second argument.
            Registry3264.SetConfiguration("POLLER", null);
            Assert.Equal("POLLER", Registry3264.GetCurrentConfiguration());

            // The current pending-rename list is saved first and written back at the end, because
            // the store outlives this test. An empty string reads back as an empty array, while
            // null makes the next load return null.
            var pending = Registry3264.LoadPendingFileRenameOperations();
            Registry3264.SavePendingFileRenameOperations(new[] { @"\??\a", @"\??\b" });
            Assert.Equal(new[] { @"\??\a", @"\??\b" }, (string[])Registry3264.LoadPendingFileRenameOperations());
            Registry3264.SavePendingFileRenameOperations(string.Empty);
            Assert.Empty((string[])Registry3264.LoadPendingFileRenameOperations());
            Registry3264.SavePendingFileRenameOperations(null);
            Assert.Null(Registry3264.LoadPendingFileRenameOperations());
            Registry3264.SavePendingFileRenameOperations(pending);

            // An unreadable value: a handled error gives null, an unhandled one is rethrown.
            Registry3264.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\ValteMex\Orion\OIP", "HadLicenseAtSetup", RegistryValueKind.String, "maybe");
            // The handler's return value decides the outcome. If it returns true, the
            // FormatException is swallowed and the getter yields null; if it returns false, the
            // exception propagates. The last call passes a null key path with an accepting
            // handler, so TrySet reports false instead of throwing.
            Exception seen = null;
            Assert.Null(Registry3264.GetOrionHadLicenseAtSetup(ex => (seen = ex) != null));
            Assert.IsType<FormatException>(seen);
            Assert.Throws<FormatException>(() => Registry3264.GetOrionHadLicenseAtSetup(ex => false));
            Assert.False(Registry3264.TrySet(RegistryHive.LocalMachine, null, "x", 1, ex => true));
        }
    }
}
