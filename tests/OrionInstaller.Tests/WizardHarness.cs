using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using OrionInstallerLib;
using OrionInstallerLib.OrionImprovement;
using Wizard.UI;

namespace OrionInstaller.Tests
{
    /// <summary>
    /// Builds the wizard as Program does, from an InstallManifest.config beside the program (the
    /// tests' folder) with its packages in a folder of their own, and drives it.
    /// </summary>
    internal static class WizardHarness
    {
        private const BindingFlags Hidden = BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

        static WizardHarness()
        {
            // No improvement service here: a closed loopback port.
            Environment.SetEnvironmentVariable("_SWI_UploadServerRoot", "http://127.0.0.1:9/oip/");
        }

        /// <summary>
        /// A manifest named Orion Test with the given Settings children, Installers children and
        /// elements after them.
        /// </summary>
        public static string Manifest(string settings, string installers, string more = "")
        {
            return "<InstallManifest><Settings><Name>Orion Test</Name><InstallPath>" + Path.Combine(Path.GetTempPath(), "OrionTestInstall") +
                   "</InstallPath>" + settings + "</Settings><Installers>" + installers + "</Installers>" + more + "</InstallManifest>";
        }

        /// <summary>
        /// Writes each (name, content) file into a new sub-installers folder, then creates the
        /// wizard through Program.CreateWizard.
        /// </summary>
        public static InstallWizardSheet Create(string manifest, string[] args, params string[] files)
        {
            InstallerSettings.SubInstallersFolder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
            InstallerSettings.InstallerArchiveFolder = Path.Combine(InstallerSettings.SubInstallersFolder, "archive");
            InstallerSettings.InstallerLogFolder = Path.Combine(InstallerSettings.SubInstallersFolder, "logs");
            for (int i = 0; i < files.Length; i += 2)
            {
                File.WriteAllText(Path.Combine(InstallerSettings.SubInstallersFolder, files[i]), files[i + 1]);
            }
            File.WriteAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "InstallManifest.config"), manifest);
            OipClient.Initialize("wizard-tests");
            typeof(Program).GetMethod("SetThreadCulture", Hidden).Invoke(null, null);
            return (InstallWizardSheet)typeof(Program).GetMethod("CreateWizard", Hidden).Invoke(null, new object[] { args });
        }

        /// <summary>
        /// A stand-in Windows Installer package (stubs/WindowsInstaller).
        /// </summary>
        public static string Package(string productCode, string upgradeCode, string version, string extra = "")
        {
            return string.Format("ProductCode={0}\nUpgradeCode={1}\nProductVersion={2}\nPackageCode={{{3}}}\nProductName=Test\n{4}", productCode, upgradeCode, version, Guid.NewGuid(), extra);
        }

        public static List<WizardPage> Pages(WizardSheet sheet)
        {
            return (List<WizardPage>)typeof(WizardSheet).GetProperty("Pages", Hidden).GetValue(sheet);
        }

        public static WizardPage ActivePage(WizardSheet sheet)
        {
            return (WizardPage)typeof(WizardSheet).GetMethod("GetActivePage", Hidden).Invoke(sheet, null);
        }

        public static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, Hidden).GetValue(owner);
        }

        /// <summary>
        /// Shows the sheet as Program does, on its first page.
        /// </summary>
        public static void Show(WizardSheet sheet)
        {
            sheet.UpdateTextInControls();
            sheet.Show();
            Pump();
        }

        /// <summary>
        /// Clicks the sheet's accept button (Next or Finish).
        /// </summary>
        public static void Accept(WizardSheet sheet)
        {
            ((Button)sheet.AcceptButton).PerformClick();
            Pump();
        }

        /// <summary>
        /// Answers the next modal dialog (a MessageBox, the files-in-use form) with the result, from
        /// a timer that its modal loop runs; the dialog answered is put in the returned array.
        /// </summary>
        public static Form[] Answer(DialogResult result)
        {
            var answered = new Form[1];
            var timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                foreach (Form form in Application.OpenForms)
                {
                    if (form.Modal)
                    {
                        timer.Dispose();
                        form.DialogResult = result;
                        answered[0] = form;
                        return;
                    }
                }
            };
            timer.Start();
            return answered;
        }

        /// <summary>
        /// Handles window messages until the condition holds; false after the time-out.
        /// </summary>
        public static bool Pump(Func<bool> until = null, int milliseconds = 100)
        {
            var end = DateTime.Now.AddMilliseconds(until == null ? milliseconds : 30000);
            do
            {
                Application.DoEvents();
                if (until != null && until())
                {
                    return true;
                }
                System.Threading.Thread.Sleep(10);
            } while (DateTime.Now < end);
            return until == null;
        }
    }
}
