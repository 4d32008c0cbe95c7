/*
 * Runs an external program and blocks the caller until it exits, returning its exit code. The
 * owner control, when given, is disabled during the run, then re-enabled and brought to the
 * foreground. A failure to start is rethrown on the caller's thread only after that restore.
 */
using System;
using System.Diagnostics;
using System.Runtime.ExceptionServices;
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
            Exception error = null;
            // The process runs on a worker thread, and Join below keeps the calling thread waiting
            // until it finishes, so exitCode and error are read only after the worker has written
            // them.
            Thread t = new Thread(new ThreadStart(
                () =>
                {
                    ProcessStartInfo psi = new ProcessStartInfo()
                    {
                        FileName = processName,
                        Arguments = arguments
                    };
                    try
                    {
                        using (Process p = new Process() { StartInfo = psi })
                        {
                            p.Start();
                            p.WaitForExit();
                            exitCode = p.ExitCode;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Handed to the caller's thread below, after the owner is enabled again.
                        error = ex;
                    }
                }
            ));
            t.Start();
            t.Join();
            if (owner != null)
            {
                owner.Enabled = true;
                SetForegroundWindow(owner.Handle);
            }
            if (error != null)
            {
                // Capture and Throw keep the original stack trace of the start failure.
                ExceptionDispatchInfo.Capture(error).Throw();
            }
            return exitCode;
        }
    }
}
