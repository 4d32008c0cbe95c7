/*
 * Drives the whole wizard built by WizardHarness through install flows: silent run, cancel,
 * failing installer, social icons, files in use and the -REBOOT switch. Installers are Executable
 * entries that run /bin/sh scripts, and effects are checked through marker files or registry keys.
 * StartInstall shows the sheet and jumps to the progress page, and EndInstall pumps messages until
 * the work stops and the finished page shows, then returns its header, whose text names the
 * outcome. WizardHarness.Answer must be armed before the step that opens a modal dialog, because
 * it answers that dialog from a timer.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace OrionInstaller.Tests
{
    /// <summary>The wizard's flows through the program's own pages: silent, cancel, failure, files in use, -REBOOT.</summary>
    public class WizardFlowsTests
    {
        /// <summary>
        /// Passed as the wizard's arguments to keep the language pages out.
        /// </summary>
        private static readonly string[] NoLanguage = { "/NoLanguageSelection" };

        /// <summary>An executable installer that runs the shell script.</summary>
        private static string Shell(string name, string script)
        {
            // The script goes inside &quot; in an XML attribute, so it cannot hold double quotes
            // or XML special characters. Because ValidExitCodes is 0, any other exit code counts
            // as a failure.
            return string.Format("<Installer Name='{0}' DisplayName='{0}' FileName='/bin/sh' InstallerType='Executable' ValidExitCodes='0' CommandLine='-c &quot;{1}&quot;'/>", name, script);
        }

        private static string Marker()
        {
            // A unique path that is not created here; a test checks whether a script created it.
            return Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        }

        /// <summary>Shows the sheet and makes its progress page active, which starts the install.</summary>
        private static InstallProgressPage StartInstall(InstallWizardSheet sheet)
        {
            WizardHarness.Show(sheet);
            var page = WizardHarness.Pages(sheet).OfType<InstallProgressPage>().Single();
            sheet.SetActivePage(page.Name);
            return page;
        }

        /// <summary>Waits for the install to end and returns the finished page's header.</summary>
        private static string EndInstall(InstallWizardSheet sheet, InstallProgressPage page)
        {
            var finished = WizardHarness.Field<FinishedPage>(sheet, "_finishedPage");
            // Both conditions must hold, so the header is read only after the worker has stopped
            // and the finished page is active. Pump gives up after 30 s and the assert then fails.
            Assert.True(WizardHarness.Pump(() => !WizardHarness.Field<BackgroundWorker>(page, "backgroundWorker").IsBusy && WizardHarness.ActivePage(sheet) == finished));
            return WizardHarness.Field<Label>(finished, "headerLabel").Text;
        }

        [Fact]
        public void SilentInstallWalksEveryPageAndEndsOnItsOwn()
        {
            var marker = Marker();
            // /S runs silently. The post-installer command creates the marker, so its presence
            // proves the actions after the installers ran.
            var sheet = WizardHarness.Create(WizardHarness.Manifest("", Shell("Tool", "true"),
                                                                    "<PostInstallerActions><Command FileName='/bin/sh' CommandLine='-c &quot;touch " + marker + "&quot;'/></PostInstallerActions>"),
                                             new[] { "/S" });
            WizardHarness.Show(sheet);
            // No button is clicked here; the sheet must walk its pages and dispose itself.
            Assert.True(WizardHarness.Pump(() => sheet.IsDisposed));
            Assert.IsType<FinishedPage>(WizardHarness.ActivePage(sheet));
            Assert.True(File.Exists(marker));
        }

        [Fact]
        public void CancelOnTheProgressPageShowsTheCancelledPageAndRunsNoLaterInstaller()
        {
            var marker = Marker();
            // Slow sleeps 2 s so the cancel lands while it runs; Later would create the marker if
            // it ever ran.
            var sheet = WizardHarness.Create(WizardHarness.Manifest("", Shell("Slow", "sleep 2") + Shell("Later", "touch " + marker)), NoLanguage);
            var page = StartInstall(sheet);
            // The default 100 ms pump lets the install begin before the sheet is closed.
            WizardHarness.Pump();
            // Armed before Close, so Yes answers the modal prompt raised while closing.
            WizardHarness.Answer(DialogResult.Yes);
            sheet.Close();
            Assert.Equal(string.Format(TextContent.OINSTDATA_VB1_20, "Orion Test"), EndInstall(sheet, page));
            // No marker means Later never ran after the cancel.
            Assert.False(File.Exists(marker));
            sheet.Dispose();
        }

        [Fact]
        public void FailingInstallerShowsTheFailurePage()
        {
            // Exit code 3 is not in ValidExitCodes, so the installer fails; OK answers the dialog
            // shown for it.
            var sheet = WizardHarness.Create(WizardHarness.Manifest("", Shell("Bad", "exit 3")), NoLanguage);
            var message = WizardHarness.Answer(DialogResult.OK);
            Assert.Equal(string.Format(TextContent.OINSTDATA_VB1_22, "Orion Test"), EndInstall(sheet, StartInstall(sheet)));
            // A non-null entry proves a modal dialog was shown and answered.
            Assert.NotNull(message[0]);
            sheet.Dispose();

            // The page's work throws (its chain was started already): the failure page, not the finished one.
            sheet = WizardHarness.Create(WizardHarness.Manifest("", Shell("Tool", "true")), NoLanguage);
            var chain = WizardHarness.Field<OrionInstallerLib.InstallChain>(sheet, "_chain");
            // Running the chain to its end before the page starts makes the page's own start of
            // the chain throw.
            chain.StartInstall();
            chain.WaitForInstall();
            Assert.Equal(string.Format(TextContent.OINSTDATA_VB1_22, "Orion Test"), EndInstall(sheet, StartInstall(sheet)));
            sheet.Dispose();
        }

        [Fact]
        public void ProgressPageShowsTheSocialIconsWhenConnected()
        {
            // A blank 465×104 PNG is written to a temporary path and used as the icon file.
            var icon = Marker() + ".png";
            using (var bitmap = new System.Drawing.Bitmap(465, 104))
                bitmap.Save(icon, System.Drawing.Imaging.ImageFormat.Png);
            // The memory appender shows when the program has logged the result of its connection
            // check.
            var memory = new log4net.Appender.MemoryAppender();
            log4net.Config.BasicConfigurator.Configure(memory);
            var sheet = WizardHarness.Create(WizardHarness.Manifest("<SocialIcons><Icon Path='" + icon + "' Url='http://127.0.0.1:9/'/></SocialIcons>", Shell("Tool", "sleep 1")), NoLanguage);
            // The program's own connection check has ended: no internet here, so the test sets it.
            Assert.True(WizardHarness.Pump(() => memory.GetEvents().Any(e => e.RenderedMessage.Contains("connected to internet"))));
            ((log4net.Repository.Hierarchy.Hierarchy)log4net.LogManager.GetRepository()).Root.RemoveAppender(memory);
            // Set only after the check has logged, so the check's own result comes first and
            // cannot overwrite this value.
            WizardHarness.Field<OrionInstallerLib.InstallerSettings>(sheet, "_settings").IsConnectedToInternet = true;
            var page = StartInstall(sheet);
            var panel = WizardHarness.Field<Panel>(page, "panelSocialIcons");
            Assert.True(panel.Visible);
            // Exactly one PictureBox must lie wholly inside the panel's client area.
            Assert.True(panel.ClientRectangle.Contains(Assert.IsType<PictureBox>(Assert.Single(panel.Controls.Cast<Control>())).Bounds));
            // Waits for the install to end before disposing; the header is not checked.
            EndInstall(sheet, page);
            sheet.Dispose();
        }

        [Fact]
        public void IgnoreOnFilesInUseLetsTheInstallGoOn()
        {
            // Kept to check later that the product's Uninstall key exists.
            var productCode = "{" + Guid.NewGuid() + "}";
            // The files-in-use record lists "Job Engine v2", and Job Engine is a service to skip;
            // the test expects that entry to be left out of the list.
            var sheet = WizardHarness.Create(WizardHarness.Manifest("<ServicesToSkip><ServiceDisplayName>Job Engine</ServiceDisplayName></ServicesToSkip>",
                                                                    "<Installer Name='Core' FileName='core.msi' InstallerType='WindowsInstaller'/>"), NoLanguage,
                                             "core.msi", WizardHarness.Package(productCode, "{" + Guid.NewGuid() + "}", "1.0", "FilesInUse=app|App Window;je|Job Engine v2"));
            // Ignore answers the FilesInUseForm, so the install goes on.
            var dialog = WizardHarness.Answer(DialogResult.Ignore);
            // This header uses a {Name} placeholder replaced by text, not a string.Format slot.
            Assert.Equal(TextContent.OINSTDATA_VB1_18.Replace("{Name}", "Orion Test"), EndInstall(sheet, StartInstall(sheet)));
            Assert.Equal(new[] { "App Window" }, WizardHarness.Field<ListBox>(Assert.IsType<FilesInUseForm>(dialog[0]), "_list").Items.Cast<string>());
            // The Uninstall key proves the package finished installing after Ignore.
            Assert.NotNull(Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\" + productCode));
            sheet.Dispose();
        }

        [Fact]
        public void RebootSwitchRegistersTheRunOnceHelperAndShowsNoWizard()
        {
            // The setup path sits in a folder that is never created; it is used only as text in
            // the RunOnce value.
            var setup = Path.Combine(Marker(), "setup.exe");
            var helper = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "ValteMex\\Installers", "InstallHelper.RunOnce.exe");
            // Deleted first, so File.Exists below proves the helper was written again.
            File.Delete(helper);
            WizardHarness.Answer(DialogResult.No);
            // With -REBOOT, CreateWizard returns no sheet.
            Assert.Null(WizardHarness.Create(WizardHarness.Manifest("", Shell("Tool", "true")), new[] { setup, "-REBOOT" }));
            var runOnce = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\RunOnce");
            // Every RunOnce value is searched, since its name is not checked; it must hold the
            // quoted helper path and then the quoted setup path.
            Assert.Contains(string.Format("\"{0}\" \"{1}\"", helper, setup), runOnce.GetValueNames().Select(name => runOnce.GetValue(name)));
            Assert.True(File.Exists(helper));
        }
    }
}
