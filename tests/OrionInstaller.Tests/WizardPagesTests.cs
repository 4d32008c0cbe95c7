/*
 * Checks which pages InstallWizardSheet builds for a given manifest and machine state by reading
 * the sheet's private page list right after WizardHarness.Create. Each stop condition (nothing to
 * install, an installed core below the minimum, FIPS policy, WSUS) yields a wizard with a single
 * page. A command-line flag hides the language pages, and the Express and DPI pages, once
 * accepted, switch installers on or off in the chain. Registry keys that the tests create are
 * removed in finally blocks, so a failure does not leave them behind for later tests.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Deployment.WindowsInstaller;
using Microsoft.Win32;
using OrionInstallerLib;
using OrionInstallerLib.Variables;
using Xunit;

namespace OrionInstaller.Tests
{
    /// <summary>The pages InstallWizardSheet adds, from manifests and registry states made for them.</summary>
    public class WizardPagesTests
    {
        /// <summary>
        /// Tests that use Tool also pass "tool.sh" with empty content, so the file exists in the
        /// sub-installers folder.
        /// </summary>
        private const string Tool = "<Installer Name='Tool' DisplayName='Tool' FileName='tool.sh' InstallerType='Executable'/>";
        private static readonly string[] NoArgs = new string[0];

        private static bool IsEnabled(InstallWizardSheet sheet, string installer)
        {
            // Evaluates the installer's Enabled condition against a newly made VariablesManager.
            return WizardHarness.Field<InstallChain>(sheet, "_chain").GetInstallerByName(installer).Enabled.Evaluate(new VariablesManager());
        }

        [Fact]
        public void NothingToInstallOpensOnlyTheNothingToDoPage()
        {
            // Only a Payload installer is listed, and it counts as nothing to install.
            var sheet = WizardHarness.Create(WizardHarness.Manifest("", "<Installer Name='Data' FileName='data.bin' InstallerType='Payload'/>"), NoArgs);
            Assert.IsType<ErrorPageNothingToDo>(Assert.Single(WizardHarness.Pages(sheet)));
        }

        [Fact]
        public void EachStopConditionOpensOnlyItsPage()
        {
            var upgradeCode = "{" + Guid.NewGuid() + "}";
            var oldCore = System.IO.Path.GetTempFileName();
            System.IO.File.WriteAllText(oldCore, WizardHarness.Package("{" + Guid.NewGuid() + "}", upgradeCode, "1.0"));
            // Installs version 1.0 under the upgrade code that core.msi shares. 1.0 is below the
            // 2.0 minimum, even though the new package is 2.5, so only the error page is built.
            Installer.InstallProduct(oldCore, "");
            var core = "<Installer Name='Core' FileName='core.msi' InstallerType='WindowsInstaller'/>";
            var sheet = WizardHarness.Create(WizardHarness.Manifest("<MinimumCoreVersion>2.0</MinimumCoreVersion>", core), NoArgs,
                                             "core.msi", WizardHarness.Package("{" + Guid.NewGuid() + "}", upgradeCode, "2.5"));
            Assert.Contains("Orion Test", Assert.IsType<ErrorPage>(Assert.Single(WizardHarness.Pages(sheet))).ErrorText);

            const string fipsKey = @"SYSTEM\CurrentControlSet\Control\Lsa\FipsAlgorithmPolicy";
            // A DWORD of 1 turns on the FIPS policy, which yields the FIPS page.
            Registry.LocalMachine.CreateSubKey(fipsKey).SetValue("Enabled", 1, RegistryValueKind.DWord);
            try
            {
                sheet = WizardHarness.Create(WizardHarness.Manifest("", Tool), NoArgs, "tool.sh", "");
                Assert.IsType<ErrorPageFipsNotSupported>(Assert.Single(WizardHarness.Pages(sheet)));
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(fipsKey);
            }

            const string wsusKey = @"SOFTWARE\Microsoft\Update Services\Server\Setup";
            // The key only needs to exist; it holds no values.
            Registry.LocalMachine.CreateSubKey(wsusKey).Close();
            try
            {
                sheet = WizardHarness.Create(WizardHarness.Manifest("", Tool), NoArgs, "tool.sh", "");
                Assert.IsType<ErrorPageWSUSDetected>(Assert.Single(WizardHarness.Pages(sheet)));
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(wsusKey);
            }
        }

        [Fact]
        public void HiddenLanguageSelectionLeavesBothLanguagePagesOut()
        {
            var shown = WizardHarness.Pages(WizardHarness.Create(WizardHarness.Manifest("", Tool), NoArgs, "tool.sh", ""));
            // Without the flag, index 0 holds another page, and the two language pages come next.
            Assert.IsType<LanguageSelectionPage>(shown[1]);
            Assert.IsType<LanguageSelectionBlocked>(shown[2]);

            // /NoLanguageSelection removes both language pages, so Welcome and Eula open the list.
            var hidden = WizardHarness.Pages(WizardHarness.Create(WizardHarness.Manifest("", Tool), new[] { "/NoLanguageSelection" }, "tool.sh", ""));
            Assert.IsType<WelcomePage>(hidden[0]);
            Assert.IsType<EulaPage>(hidden[1]);
            Assert.DoesNotContain(hidden, page => page is LanguageSelectionPage || page is LanguageSelectionBlocked);
        }

        [Fact]
        public void ExpressChoiceEnablesOrDisablesSqlExpress()
        {
            var sheet = WizardHarness.Create(WizardHarness.Manifest("<NoLanguageSelection/>", Tool + "<Installer Name='SQLExpress' FileName='sql.sh' InstallerType='Executable'/>"),
                                             NoArgs, "tool.sh", "", "sql.sh", "");
            var page = WizardHarness.Pages(sheet).OfType<ExpressInstallPage>().Single();
            WizardHarness.Show(sheet);
            // Advanced is tried first, then Express; each pass returns to the page and clicks
            // Next, so the latest choice sets SQLExpress.
            foreach (var express in new[] { false, true })
            {
                sheet.SetActivePage(page.Name);
                WizardHarness.Field<RadioButton>(page, express ? "expressInstallRadio" : "advancedInstallRadio").Checked = true;
                WizardHarness.Accept(sheet);
                Assert.Equal(express, IsEnabled(sheet, "SQLExpress"));
            }
            sheet.Dispose();
        }

        [Fact]
        public void DpiChoiceEnablesOrDisablesTheAgentAndIsSaved()
        {
            // The value is cleared first, so the value read later must have been written by this
            // run; passing false keeps DeleteValue from throwing when the value is absent.
            Registry.LocalMachine.CreateSubKey(@"SOFTWARE\ValteMex\Orion\DPI").DeleteValue("InstallLocalProbe", false);
            var sheet = WizardHarness.Create(WizardHarness.Manifest("<NoLanguageSelection/><InstallationType>Full</InstallationType>",
                                                                    Tool + "<Installer Name='Agent' FileName='agent.sh' InstallerType='Executable'/><Installer Name='DPIModule' FileName='dpi.sh' InstallerType='Executable'/>"),
                                             NoArgs, "tool.sh", "", "agent.sh", "", "dpi.sh", "");
            var page = WizardHarness.Pages(sheet).OfType<DPIWinPcapInstallPage>().Single();
            WizardHarness.Show(sheet);
            foreach (var now in new[] { false, true })
            {
                sheet.SetActivePage(page.Name);
                WizardHarness.Field<RadioButton>(page, now ? "rbInstallNow" : "rbInstallLater").Checked = true;
                WizardHarness.Accept(sheet);
                Assert.Equal(now, IsEnabled(sheet, "Agent"));
                // The choice is saved as a bool's ToString, "False" or "True".
                Assert.Equal(now.ToString(), Registry.LocalMachine.OpenSubKey(@"SOFTWARE\ValteMex\Orion\DPI").GetValue("InstallLocalProbe"));
            }
            sheet.Dispose();
        }
    }
}
