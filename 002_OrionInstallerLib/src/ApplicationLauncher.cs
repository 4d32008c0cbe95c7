using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace OrionInstallerLib
{
    public class ApplicationLauncher
    {
        [DllImport("user32.dll")]
        static extern bool SetForegroundWindow(IntPtr hWnd);

        public int LaunchModal(System.Windows.Forms.Control owner, string processName, string arguments)
        {
            int exitCode = 0;
            if (owner != null)
            {
                owner.Enabled = false;
            }
            Thread t = new Thread(new ThreadStart(
                () =>
                {
                    ProcessStartInfo psi = new ProcessStartInfo()
                    {
                        FileName = processName,
                        Arguments = arguments
                    };
                    Process p = new Process() { StartInfo = psi };
                    p.Start();
                    p.WaitForExit();
                    exitCode = p.ExitCode;
                }
            ));
            t.Start();
            t.Join();
            if (owner != null)
            {
                owner.Enabled = true;
                SetForegroundWindow(owner.Handle);
            }
            return exitCode;
        }
    }
}
