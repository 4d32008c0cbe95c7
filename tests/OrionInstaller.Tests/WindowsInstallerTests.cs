/*
 * Tests the Windows Installer wrapper layer. MsiExecutor runs a generated package and reports
 * progress, reboot, cancel and files in use through events and properties. MsiDatabaseInfo reads a
 * package file or the installed product found by upgrade code, the install-condition classes
 * decide from versions and package codes whether a package runs, InstallChain picks a culture
 * transform, and ProgressCounter turns progress records into a fraction. Each package is a text
 * file of Property=value lines that Package writes into one temporary folder per run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Deployment.WindowsInstaller;
using OrionInstallerLib;
using OrionInstallerProgressCounter;
using Xunit;
using EnumType = OrionInstallerLib.InstallationType.InstallationEnumType;
using Record = Microsoft.Deployment.WindowsInstaller.Record;

namespace OrionInstaller.Tests
{
    // The installer's external UI handler is process-wide: tests that run installs share this collection.
    [Collection("WindowsInstaller")]
    public class WindowsInstallerTests
    {
        /// <summary>
        /// Static, so every test instance in a run shares one GUID-named folder; the constructor's
        /// CreateDirectory does nothing once it exists.
        /// </summary>
        private static readonly string Dir = Path.Combine(Path.GetTempPath(), "wi-tests", Guid.NewGuid().ToString("N"));

        public WindowsInstallerTests()
        {
            Directory.CreateDirectory(Dir);
            // The log folder is a static setting, so each test points it back into Dir before
            // anything installs.
            InstallerSettings.InstallerLogFolder = Path.Combine(Dir, "logs");
        }

        /// <summary>
        /// Fresh product, upgrade and package codes keep one test's installs from matching
        /// another's installed product. Extra lines follow the four fixed properties, and an empty
        /// string adds only a blank line.
        /// </summary>
        private static (string Path, string ProductCode, string UpgradeCode) Package(params string[] lines)
        {
            string product = Guid.NewGuid().ToString("B").ToUpperInvariant(), upgrade = Guid.NewGuid().ToString("B");
            var path = Path.Combine(Dir, product + ".msi");
            File.WriteAllLines(path, new[] { "ProductCode=" + product, "UpgradeCode=" + upgrade, "PackageCode=" + Guid.NewGuid().ToString("B"), "ProductName=Test" }.Concat(lines));
            return (path, product, upgrade);
        }

        [Fact]
        public void Execute_TwoPackages_ProgressRisesTo100_RebootReported_ProductFoundInstalled()
        {
            // The first pass installs 2.1.3 without a reboot flag and the second installs 2.1.7
            // with one. Each pass has its own upgrade code, so the second install does not upgrade
            // the first.
            foreach (var reboot in new[] { false, true })
            {
                var package = Package("ProductVersion=2.1." + (reboot ? 7 : 3), reboot ? "RebootRequired=1" : "");
                var executor = new MsiExecutor(package.Path);
                var percents = new List<int>();
                executor.ProgressChanged += (s, e) => percents.Add(e.Percent);

                // The reboot is suppressed on the command line, yet the second pass still expects
                // RebootRequired, so suppression does not hide the need.
                executor.Execute(" REBOOT=ReallySuppress ");

                // Comparing the list with its sorted copy proves the percentages never went down.
                Assert.Equal(percents.OrderBy(p => p), percents);
                Assert.Equal(100, percents.Last());
                Assert.Equal(reboot, executor.RebootRequired);
                Assert.Equal(new Version(2, 1, reboot ? 7 : 3), MsiDatabaseInfo.FromInstalledProduct(package.UpgradeCode).ProductVersion);
            }
        }

        [Fact]
        public void Execute_CancelledByQueryCancelOrOneShotFlag_RecordsNothing()
        {
            var package = Package("ProductVersion=1.0");
            var executor = new MsiExecutor(package.Path);
            // Starts true, so the first Execute is cancelled through the QueryCancel event and
            // fails with 1602, the Windows Installer user-exit code.
            bool chainCancelled = true;
            executor.QueryCancel += (s, e) => e.Cancel = chainCancelled;

            Assert.Equal(1602, Assert.Throws<InstallerException>(() => executor.Execute()).ErrorCode);
            // A cancelled install leaves no product registered under the upgrade code.
            Assert.Null(MsiDatabaseInfo.FromInstalledProduct(package.UpgradeCode));

            chainCancelled = false;
            executor.Cancel = true;
            Assert.Throws<InstallerException>(() => executor.Execute());
            // Only one Execute fails after Cancel is set, so the flag is cleared once it has been
            // used.
            executor.Execute(); // the Cancel request was used up
            Assert.NotNull(MsiDatabaseInfo.FromInstalledProduct(package.UpgradeCode));
        }

        [Fact]
        public void Execute_FilesInUse_ListsWindowsElseProcessesWithoutOwnProcess_AbortCancels()
        {
            // Entries are process|window pairs separated by ';'. The expected list keeps the
            // window title where one is given, falls back to the process name (svchost), and drops
            // the OrionInstaller entry.
            var package = Package("FilesInUse=notepad|readme.txt - Notepad;OrionInstaller|Orion Setup;svchost");
            var executor = new MsiExecutor(package.Path);
            FilesInUseEventArgs seen = null;
            // Answering Abort ends the install the same way a cancel does, with 1602.
            executor.FilesInUse += (s, e) => { seen = e; e.Result = MessageResult.Abort; };

            Assert.Equal(1602, Assert.Throws<InstallerException>(() => executor.Execute()).ErrorCode);
            Assert.Equal(new[] { "readme.txt - Notepad", "svchost" }, seen.FilesInUse);
            Assert.NotEmpty(seen.Message);
        }

        [Fact]
        public void MsiDatabaseInfo_ReadsPackage_DefaultsVersion_ConfigureNeedsInstalledProduct()
        {
            var package = Package("ProductVersion=3.1.4");
            var info = MsiDatabaseInfo.FromMsiFile(package.Path);

            Assert.Equal((package.ProductCode, package.UpgradeCode, new Version(3, 1, 4)), (info.ProductCode, info.UpgradeCode, info.ProductVersion));
            // A package with no ProductVersion line reads as version 1.0.
            Assert.Equal(new Version(1, 0), MsiDatabaseInfo.FromMsiFile(Package().Path).ProductVersion);
            Assert.Throws<ApplicationException>(() => MsiDatabaseInfo.FromMsiFile(package.Path + ".missing"));
            // Execute with true on a package that was never installed fails with 1605, the Windows
            // Installer unknown-product code.
            Assert.Equal(1605, Assert.Throws<InstallerException>(() => new MsiExecutor(package.Path).Execute("", true)).ErrorCode);
        }

        /// <summary>
        /// Columns are file version, file package code, installed version and package code (null
        /// means nothing installed), the Free-to-Poller switch, then the expected results. Example:
        /// in the sixth row, 1.0/A against 1.0/A is blocked for the plain condition but runs for
        /// the core condition.
        /// </summary>
        [Theory]
        [InlineData("2.0", "A", "1.0", "A", false, true, true)]   // newer
        [InlineData("1.0", "A", "2.0", "B", false, false, false)] // older
        [InlineData("1.0", "B", "1.0", "A", false, true, true)]   // same version, other package
        [InlineData("1.0", "A", "1.0", "A", false, false, false)] // same package
        [InlineData("1.0", "A", null, null, false, true, true)]   // not installed
        [InlineData("1.0", "A", "1.0", "A", true, false, true)]   // same package, Free to Poller
        [InlineData("1.0", "A", "2.0", "A", true, false, false)]  // older, Free to Poller
        public void MsiConditions_DecideFromVersionsAndPackageCodes(string fileVersion, string filePackage, string installedVersion, string installedPackage,
            bool freeToPoller, bool msiRuns, bool coreRuns)
        {
            var file = new MsiDatabaseInfo { ProductVersion = new Version(fileVersion), PackageCode = filePackage };
            var installed = installedVersion == null ? null : new MsiDatabaseInfo { ProductVersion = new Version(installedVersion), PackageCode = installedPackage };
            // PreviousInstallationType is always Free. Rows that are not Free-to-Poller use Full,
            // and in them the core condition gives the same answer as the plain one.
            var core = new CoreMsiInstallCondition { MsiFileInfo = file, InstalledInfo = installed, PreviousInstallationType = EnumType.Free, ThisInstallationType = freeToPoller ? EnumType.Poller : EnumType.Full };

            Assert.Equal(msiRuns, new MsiInstallCondition { MsiFileInfo = file, InstalledInfo = installed }.AllowInstallerToRun);
            Assert.Equal(coreRuns, core.AllowInstallerToRun);
        }

        /// <summary>
        /// Only de-de.mst is embedded among these cultures. The leading ':' is Windows Installer's
        /// syntax for a transform stored inside the package, and cultures with no matching storage
        /// give an empty string.
        /// </summary>
        [Theory]
        [InlineData("de-DE", " TRANSFORMS=:de-de.mst ")]
        [InlineData("fr-FR", "")]
        [InlineData("en-GB", "")]
        public void GetTransformsString_PicksEmbeddedTransformForCulture(string culture, string expected)
        {
            var package = Package("_Storages=ja-jp.mst;de-de.mst");
            // GetEmbeddedTransforms is private static, so reflection binds it to a delegate and
            // the real reader is passed in. CreateDelegate throws if its signature changes.
            var embedded = (Func<string, IEnumerable<string>>)Delegate.CreateDelegate(typeof(Func<string, IEnumerable<string>>),
                typeof(InstallChain).GetMethod("GetEmbeddedTransforms", BindingFlags.NonPublic | BindingFlags.Static));

            Assert.Equal(expected, InstallChain.GetTransformsString(package.Path, culture, embedded));
        }

        [Fact]
        public void ProgressCounter_WeighsScriptPhase_StepsOnActionData_Clamps()
        {
            // 0.25 is the weight of the script-generation phase; execution fills the remaining
            // 0.75.
            var counter = new ProgressCounter(0.25);
            // Field 0 is set to null, so the given values land in fields 1 to n, as in Windows
            // Installer progress records.
            void Progress(params object[] fields) => counter.ProcessMessage(InstallMessage.Progress, new Record(new object[] { null }.Concat(fields).ToArray()));

            Progress(0, 4, 0, 1); // script generation, 4 ticks
            Progress(2, 2);
            // Two of four script ticks make 2/4 × 0.25 = 0.125.
            Assert.Equal(0.125, counter.Progress, 6);
            Progress(0, 10, 0, 0); // execution, 10 ticks
            Progress(1, 5, 1); // each ActionData adds 5
            counter.ProcessMessage(InstallMessage.ActionData, new Record("file"));
            // One ActionData step adds 5 of 10 execution ticks: 0.25 + 5/10 × 0.75 = 0.625.
            Assert.Equal(0.625, counter.Progress, 6);
            counter.ProcessMessage(InstallMessage.ActionStart, new Record("next"));
            counter.ProcessMessage(InstallMessage.ActionData, new Record("file"));
            // ActionStart resets the per-ActionData step, so the later ActionData adds nothing.
            Assert.Equal(0.625, counter.Progress, 6);
            Progress(2, 20);
            // 5 + 20 ticks exceed the total of 10, and the value is clamped to 1.0.
            Assert.Equal(1.0, counter.Progress, 6);
        }
    }
}
