/*
 * Builds install manifests and their files in a temporary folder, loads an InstallChain the way
 * the program does, and runs it. It then checks which scripts ran, what the registry and the
 * installed-product database hold, and what was archived. The constructor redirects the static
 * sub-installer, archive and log folders and initializes the improvement client against a port
 * with nothing listening. Dispose puts back the saved sub-installer folder and deletes the temp
 * folder. Each script appends its name to ran.txt, so Ran gives the order in which the chain
 * started them.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Win32;
using OrionInstallerLib;
using OrionInstallerLib.OrionImprovement;
using OrionInstallerLib.PreInstall;
using OrionInstallerLib.Utils;
using OrionInstallerLib.Variables;
using Xunit;

namespace OrionInstaller.Tests
{
    /// <summary>InstallChain from a manifest, its actions, and bundle manifests, in a temp sub-installers folder.</summary>
    [Collection("WindowsInstaller")]
    public class InstallChainTests : IDisposable
    {
        /// <summary>
        /// Each instance gets its own GUID-named folder under chain-tests, so ran.txt and archives
        /// never carry over from an earlier test.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "chain-tests", Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Read before the constructor overwrites the static folder, so Dispose can put it back.
        /// </summary>
        private readonly string _subInstallers = InstallerSettings.SubInstallersFolder;

        public InstallChainTests()
        {
            Directory.CreateDirectory(_dir);
            InstallerSettings.SubInstallersFolder = _dir;
            InstallerSettings.InstallerArchiveFolder = Path.Combine(_dir, "archive");
            InstallerSettings.InstallerLogFolder = Path.Combine(Path.GetTempPath(), "chain-tests", "logs"); // not deleted: the installer keeps logging there
            Environment.SetEnvironmentVariable("_SWI_UploadServerRoot", "http://127.0.0.1:9/oip/"); // nothing listens there
            // The client is a process-wide singleton; a new id for each instance starts every test
            // with a fresh one.
            OipClient.Initialize(Guid.NewGuid().ToString("N"));
        }

        public void Dispose()
        {
            InstallerSettings.SubInstallersFolder = _subInstallers;
            Directory.Delete(_dir, true);
        }

        /// <summary>
        /// Writes folder/InstallManifest.config around the body ("{dir}" is the temp folder) and its files, in that
        /// folder: "x.sh:3" a script that adds "x" to ran.txt and exits with 3 a moment later, "x.msi" a new package, else a payload.
        /// </summary>
        private string Write(string folder, string body, params string[] files)
        {
            Directory.CreateDirectory(Path.Combine(_dir, folder));
            foreach (var file in files)
            {
                // A spec such as x.sh:3 splits into the file name and the exit code; without a
                // colon the script exits with 0.
                var name = file.Split(':')[0];
                var path = Path.Combine(_dir, folder, name);
                if (name.EndsWith(".sh"))
                {
                    File.WriteAllText(path, string.Format("#!/bin/sh\necho {0} >> {1}/ran.txt\nsleep 0.1\nexit {2}\n", Path.GetFileNameWithoutExtension(name), _dir, file.Contains(':') ? file.Split(':')[1] : "0"));
                    // Waiting for chmod makes sure the execute bit is set before the chain tries
                    // to start the script.
                    Process.Start("chmod", "+x " + path).WaitForExit();
                }
                else
                    File.WriteAllLines(path, name.EndsWith(".msi") ? new[] { "ProductCode", "UpgradeCode", "PackageCode" }.Select(p => p + "=" + Guid.NewGuid().ToString("B").ToUpperInvariant()).Concat(new[] { "ProductVersion=1.0.0", "ProductName=" + name }) : new[] { "payload" });
            }
            var manifest = Path.Combine(_dir, folder, "InstallManifest.config");
            // The type is fixed to Full and the version to 1.0.0. Occurrences of {dir} in the body
            // become the temp folder, so commands can use absolute paths.
            File.WriteAllText(manifest, "<InstallManifest><Settings><Name>Chain</Name><Version>1.0.0</Version><InstallationType>Full</InstallationType><NoLanguageSelection/></Settings>" + body.Replace("{dir}", _dir) + "</InstallManifest>");
            return manifest;
        }

        /// <summary>Loads the chain from a manifest file as Program.CreateWizard does.</summary>
        private static InstallChain Load(string manifest, params string[] args)
        {
            // Same order as the program: settings from the manifest, then command-line switches,
            // then installers and actions from the same root.
            var root = XDocument.Load(manifest).Root;
            var vm = new VariablesManager();
            var settings = new InstallerSettingsProvider().LoadFromXml(root, vm);
            settings.UpdateFromCommandLine(args);
            var chain = new InstallChain(settings, vm, OipClient.Instance);
            chain.LoadFromXml(root);
            return chain;
        }

        private static InstallChain Run(InstallChain chain)
        {
            // StartInstall begins the run and WaitForInstall blocks until it ends, so the
            // assertions see the final state.
            chain.StartInstall();
            chain.WaitForInstall();
            return chain;
        }

        private string[] Ran()
        {
            var log = Path.Combine(_dir, "ran.txt");
            // A missing file means no script ran.
            return File.Exists(log) ? File.ReadAllLines(log) : new string[0];
        }

        [Fact]
        public void Chain_InstallsPackageExecutableAndPayload_WithRisingProgress_RebootCode_ArchiveCopies()
        {
            // Only tools.sh writes to ran.txt. It exits with 3, a reboot code, which sets
            // NeedsReboot without failing the chain. Old is disabled yet archived, like Core,
            // since both set ArchiveInstaller.
            var chain = Load(Write("", @"<Installers>
                <Installer Name='Data' FileName='data.bin' InstallerType='Payload' InstallTickCount='20'/>
                <Installer Name='Core' FileName='Core.msi' InstallTickCount='50' ArchiveInstaller='true'><MsiInstallCondition/></Installer>
                <Installer Name='Tools' FileName='tools.sh' InstallerType='Executable' InstallTickCount='30' ValidExitCodes='0' RebootRequiredExitCodes='3'/>
                <Installer Name='Old' FileName='old.bin' InstallerType='Payload' Enabled='false' ArchiveInstaller='true'/></Installers>",
                "Core.msi", "tools.sh:3", "data.bin", "old.bin"));
            var percents = new System.Collections.Generic.List<int>();
            // Each progress event is recorded so the test can check that percentages never fall
            // and end at 100.
            chain.ProgressUpdate += (s, e) => percents.Add(e.PercentComplete);

            Run(chain);

            Assert.False(chain.InstallFailed);
            Assert.True(chain.NeedsReboot);
            Assert.Equal(new[] { "tools" }, Ran());
            Assert.Equal(percents.OrderBy(p => p), percents);
            Assert.Equal(100, percents.Last());
            // Reads the upgrade code from the package file and checks that a product with that
            // code is now installed.
            Assert.NotNull(MsiDatabaseInfo.FromInstalledProduct(MsiDatabaseInfo.FromMsiFile(Path.Combine(_dir, "Core.msi")).UpgradeCode));
            Assert.Equal(new[] { "Core.msi", "old.bin" }, Directory.GetFiles(InstallerSettings.InstallerArchiveFolder).Select(Path.GetFileName).OrderBy(n => n));
        }

        [Fact]
        public void Chain_FailingExecutable_FailsAndStops_UnlessIgnoreFailure()
        {
            // a exits with 1, but IgnoreFailure lets the chain go on. b exits with 2, outside its
            // ValidExitCodes, so the chain fails and c never runs.
            var chain = Run(Load(Write("", @"<Installers>
                <Installer FileName='a.sh' InstallerType='Executable' ValidExitCodes='0' IgnoreFailure='true'/>
                <Installer FileName='b.sh' InstallerType='Executable' ValidExitCodes='0'/>
                <Installer FileName='c.sh' InstallerType='Executable'/></Installers>", "a.sh:1", "b.sh:2", "c.sh")));

            Assert.True(chain.InstallFailed);
            Assert.Equal(new[] { "a", "b" }, Ran());
        }

        [Fact]
        public void Chain_CancelledBetweenInstallers_RunsNoMore_SavesNoFeature()
        {
            var chain = Load(Write("", "<Installers><Installer FileName='a.sh' InstallerType='Executable'/><Installer FileName='b.sh' InstallerType='Executable'/></Installers>", "a.sh", "b.sh"), "/Features=ChainTestsCancelled");
            // Cancelling at the first InstallerEnd stops the chain before b, and the feature given
            // by /Features is not written.
            chain.InstallerEnd += (s, e) => chain.CancelInstall();

            Run(chain);

            Assert.Equal(new[] { "a" }, Ran());
            // CreateSubKey makes sure the key exists, so GetValue reports the missing value as
            // null instead of the lookup failing on a missing key.
            Assert.Null(Registry.LocalMachine.CreateSubKey(@"SOFTWARE\ValteMex\FreeTools\Features").GetValue("ChainTestsCancelled"));
        }

        [Fact]
        public void Chain_SkipSameVersion_InstallsABuildThatDiffersInTheThirdField()
        {
            var upgradeCode = Guid.NewGuid().ToString("B").ToUpperInvariant();
            var newCode = Guid.NewGuid().ToString("B").ToUpperInvariant();
            // Installs 5.2.1 directly, then asks the chain for 5.2.9 of the same upgrade code with
            // SkipSameVersion. The versions differ only in the third field, and the new product is
            // still installed under its product code.
            File.WriteAllText(Path.Combine(_dir, "old.msi"), WizardHarness.Package(Guid.NewGuid().ToString("B").ToUpperInvariant(), upgradeCode, "5.2.1"));
            Microsoft.Deployment.WindowsInstaller.Installer.InstallProduct(Path.Combine(_dir, "old.msi"), "");
            File.WriteAllText(Path.Combine(_dir, "new.msi"), WizardHarness.Package(newCode, upgradeCode, "5.2.9"));

            Assert.False(Run(Load(Write("", "<Installers><Installer FileName='new.msi' SkipSameVersion='true'/></Installers>"))).InstallFailed);

            Assert.NotNull(Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\" + newCode));
        }

        [Fact]
        public void Chain_PostponedPendingRenames_AreRestoredEvenWhenTheInstallerFails()
        {
            // The two entries, one with a leading !, must come back verbatim after the failing
            // script, so the postponed list is put back on the failure path too. The list is
            // cleared afterwards.
            Registry3264.SavePendingFileRenameOperations(new[] { @"\??\/tmp/a", @"!\??\/tmp/b" });
            var chain = Run(Load(Write("", "<Installers><Installer FileName='a.sh' InstallerType='Executable' ValidExitCodes='0' PostponePendingRenameFilesRegistry='true'/></Installers>", "a.sh:1")));

            Assert.True(chain.InstallFailed);
            Assert.Equal(new[] { @"\??\/tmp/a", @"!\??\/tmp/b" }, (string[])Registry3264.LoadPendingFileRenameOperations());
            Registry3264.SavePendingFileRenameOperations(null);
        }

        [Fact]
        public void PreInstallActions_RunInOrder_AFailingCommandStopsTheStart()
        {
            // Order sorts the commands, so fails.sh (Order 1) runs first and its exit code 5 stops
            // the list. after.sh never runs and the method returns false.
            var chain = Load(Write("", "<PreInstallerActions><Command FileName='{dir}/after.sh' Order='2'/><Command FileName='{dir}/fails.sh' Order='1'/></PreInstallerActions>", "after.sh", "fails.sh:5"));

            Assert.False(chain.ProcessPreInstallerActions(new string[0]));
            Assert.Equal(new[] { "fails" }, Ran());
        }

        [Fact]
        public void PostInstallActions_RunCommandRegistryAndClass_DeferNoWaitCommandToRunOnceWhenRebootPending()
        {
            const string uninstall = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\ChainTestsFix", runOnce = @"SOFTWARE\Microsoft\Windows\CurrentVersion\RunOnce";
            // The data.txt command can't start, yet the later actions still run. The Uninstall
            // entry added by the registry action is removed by RemoveHotFix, whose pattern matches
            // its DisplayName. The no-wait echo goes to RunOnce instead of running.
            var chain = Load(Write("", @"<PostInstallerActions>
                <Command FileName='/bin/echo' CommandLine='{dir}' WaitForCompletion='false' Order='3'/>
                <Command FileName='{dir}/post.sh' Order='2'/>
                <Command FileName='{dir}/data.txt' Order='1'/>
                <Class ClassName='ChainTestsLoaded' MethodName='Run' Order='4'/>
                <Class ClassName='OrionInstallerLib.InstallActionClasses.InstallActionRemoveHotFix' MethodName='RemoveHotFix' Parameters='^ChainTests fix$' Order='2'/>
                <Registry Action='AddOrUpdate' Branch='HKEY_LOCAL_MACHINE\" + uninstall + @"' Name='DisplayName' Type='REG_SZ' Data='ChainTests fix'/>
                <Registry Action='AddOrUpdate' Branch='HKEY_LOCAL_MACHINE\SOFTWARE\ValteMex\ChainTests' Name='Count' Type='REG_DWORD' Data='7'/></PostInstallerActions>", "post.sh", "data.txt")); // data.txt can't be started

            // The last Class action's class is in an assembly with a type that fails to load (its base class's assembly is gone).
            var compiler = new Microsoft.CSharp.CSharpCodeProvider();
            // ChainTestsDerived.dll references ChainTestsBase.dll, which is then deleted. The
            // derived assembly still loads, but its ChainTestsDerived type cannot, and the class
            // action must still find ChainTestsLoaded in it.
            compiler.CompileAssemblyFromSource(new System.CodeDom.Compiler.CompilerParameters { OutputAssembly = Path.Combine(_dir, "ChainTestsBase.dll") }, "public class ChainTestsBase {}");
            compiler.CompileAssemblyFromSource(new System.CodeDom.Compiler.CompilerParameters(new[] { Path.Combine(_dir, "ChainTestsBase.dll") }) { OutputAssembly = Path.Combine(_dir, "ChainTestsDerived.dll") },
                                               "public class ChainTestsDerived : ChainTestsBase {} public class ChainTestsLoaded { public void Run() { System.IO.File.AppendAllText(@\"" + _dir + "/ran.txt\", \"loaded\\n\"); } }");
            File.Delete(Path.Combine(_dir, "ChainTestsBase.dll"));
            // Loading from bytes puts the assembly into the current domain, where the Class action
            // can look up its type by name.
            System.Reflection.Assembly.Load(File.ReadAllBytes(Path.Combine(_dir, "ChainTestsDerived.dll")));

            chain.ProcessPostInstallerActions(false, true, _dir, new string[0]);

            // post.sh runs, and ChainTestsLoaded.Run appends "loaded"; data.txt and the deferred
            // echo add nothing.
            Assert.Equal(new[] { "post", "loaded" }, Ran());
            int count;
            Assert.True(Registry3264.TryGet(RegistryHive.LocalMachine, @"SOFTWARE\ValteMex\ChainTests", "Count", out count) && count == 7);
            Assert.Null(Registry.LocalMachine.OpenSubKey(uninstall));
            using (var key = Registry.LocalMachine.OpenSubKey(runOnce))
                Assert.Contains("\"/bin/echo\" " + _dir, key.GetValueNames().Select(n => (string)key.GetValue(n)));
        }

        [Fact]
        public void Bundle_ModuleManifestsMergeIntoTheCompoundManifest_WhichInstallsTheModules()
        {
            Write("", "<Installers/>");
            // The paths file in the sub-installers folder names two module folders; Merge combines
            // the manifests it finds in them.
            File.WriteAllText(Path.Combine(_dir, ManifestPaths.DefaultPath), "<manifestPaths><manifestPath>core_2020.2</manifestPath><manifestPath>npm_12.5</manifestPath></manifestPaths>");
            Write("core_2020.2", "<Installers><Installer Name='Core' FileName='Core.msi'><MsiInstallCondition/></Installer></Installers><Variables><Variable Name='A'><Constant Value='1'/></Variable></Variables>", "Core.msi");
            Write("npm_12.5", "<Installers><Installer Name='Npm' FileName='npm.sh' InstallerType='Executable'/></Installers>", "npm.sh");

            var combiner = new ManifestCombiner(); // as Program.CreateWizard, whose current folder is not the program's
            combiner.Merge();
            var compound = Path.Combine(_dir, "CompoundInstallManifest.config");
            combiner.Save(compound);
            var chain = Run(Load(compound));

            // Each module's file names come out prefixed with the module's folder, relative to the
            // sub-installers folder.
            Assert.Equal(new[] { "core_2020.2/Core.msi", "npm_12.5/npm.sh" }, chain.AllInstallers.Select(i => i.FileName));
            Assert.False(chain.InstallFailed);
            Assert.Equal(new[] { "npm" }, Ran());
            Assert.NotNull(MsiDatabaseInfo.FromInstalledProduct(MsiDatabaseInfo.FromMsiFile(Path.Combine(_dir, "core_2020.2", "Core.msi")).UpgradeCode));

            // Of two thresholds with one action the stricter stays; elements compare with their duplicates counted.
            Assert.Equal("4", (string)ManifestCombiner.MergeWarnings(XElement.Parse("<Warnings><CpuCount action='warning'>2</CpuCount></Warnings>"),
                                                                     XElement.Parse("<Warnings><CpuCount action='warning'>4</CpuCount></Warnings>")).Single());
            Assert.False(XLinqUtils.DeepEquals(XElement.Parse("<s><a/><a/></s>"), XElement.Parse("<s><a/><b/></s>")));
            // Child order does not matter: a then b equals b then a.
            Assert.True(XLinqUtils.DeepEquals(XElement.Parse("<s><a/><b/></s>"), XElement.Parse("<s><b/><a/></s>")));
        }

        [Fact]
        public void ModuleRepository_ListsAndFindsModulesByTagAndVersion_SkipsBadlyNamedFolders()
        {
            // Folder names follow tag_version. tools_latest has no numeric version and a_b_c
            // doesn't fit the pattern, so neither is listed.
            Write("npm_12.5", "");
            Write("npm_12.5.1", "");
            Write("core_2020.2", "");
            Directory.CreateDirectory(Path.Combine(_dir, "tools_latest"));
            Directory.CreateDirectory(Path.Combine(_dir, "a_b_c"));

            var repository = new ModuleInstallerInfoRepository();
            ModuleInstallerInfo found;

            Assert.Equal("core", repository.GetModuleInstallers().First().ProductTag);
            Assert.Equal(new[] { "core_2020.2", "npm_12.5", "npm_12.5.1" }, repository.GetModuleInstallers().Select(m => m.ModuleInstallFolder).OrderBy(n => n));
            // The tag lookup ignores case, as CORE finds core, and the product name comes from the
            // module manifest's Settings, here Chain.
            Assert.Equal("Chain", repository.GetModuleInstallers("CORE").Single().ProductName);
            Assert.True(repository.HasModule("npm") && !repository.HasModule("tools"));
            Assert.True(repository.TryGetModuleInstaller("npm", new Version(12, 5, 1), out found) && found.ModuleInstallFolder == "npm_12.5.1");
            Assert.True(repository.TryGetModuleInstaller("npm", new Version(12, 5, 0, 7), out found) && found.ModuleInstallFolder == "npm_12.5");
            Assert.False(repository.TryGetModuleInstaller("core", new Version(2020, 3), out found));
        }
    }
}
