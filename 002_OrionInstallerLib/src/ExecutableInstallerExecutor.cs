/*
 * Runs an installer executable as a hidden child process, logs its standard output, and raises
 * start, progress and end events around the run. Progress is estimated from elapsed time against
 * an expected duration rather than read from the process. The public Execute catches every
 * failure, records the exit code, and reports success or failure with the elapsed milliseconds
 * through OipClient. Callers therefore learn the outcome from ExitCode rather than from an
 * exception.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using log4net;
using OrionInstallerLib.OrionImprovement;

namespace OrionInstallerLib
{
    internal class ExecutableInstallerExecutor
    {
        /// <summary>
        /// Reset to 0 at each run; int.MinValue after a failure means no exit code could be read.
        /// </summary>
        public int ExitCode { get; private set; }

        readonly string _installerFullPath;

        /// <summary>
        /// Last percentage sent through ProgressChanged, so an unchanged value is not raised again.
        /// </summary>
        int _lastPercentComplete;

        /// <summary>
        /// Each event starts with an empty handler, so raising it needs no null check.
        /// </summary>
        public event EventHandler<ProgressEventArgs> ProgressChanged = delegate { };
        public event EventHandler InstallStart = delegate { };
        public event EventHandler InstallEnd = delegate { };

        public ExecutableInstallerExecutor(
            string installerFullPath)
        {
            _installerFullPath = installerFullPath;
            _lastPercentComplete = 0;
            this.ExitCode = 0;
        }

        public void Execute(string commandLine, int expectedDurationInSeconds)
        {
            log.DebugFormat("Installing {0}", _installerFullPath);
            ExitCode = 0;
            InstallStart(this, EventArgs.Empty);

            // UseShellExecute must be false for standard output to be redirected.
            ProcessStartInfo processStartInfo = new ProcessStartInfo
            {
                Arguments = commandLine,
                CreateNoWindow = true,
                FileName = _installerFullPath,
                UseShellExecute = false,
                RedirectStandardOutput = true
            };

            var sw = Stopwatch.StartNew();
            using (Process process = new Process { StartInfo = processStartInfo })
            {
                try
                {
                    Execute(process, expectedDurationInSeconds);
                    sw.Stop();
                    string msg = string.Format(
                        "Process `{0} {1}` executed successfully.",
                        processStartInfo.FileName,
                        processStartInfo.Arguments);
                    OipClient.Instance.Event(GlobalVariables.ProductName + " Installer", "ExecutableInstallerExecutor", msg, true, sw.ElapsedMilliseconds);
                }
                catch (Exception ex)
                {
                    string optionsDumped = Dump(processStartInfo);
                    ExitCode = GetExitCode(process);
                    sw.Stop();
                    string msg = string.Format(
                        "Failed to execute process.\r\nStart Info:\r\n{0}\r\nExit Code: {1}\r\n{2}",
                        optionsDumped,
                        ExitCode,
                        ex);

                    OipClient.Instance.Event(GlobalVariables.ProductName + " Installer", "ExecutableInstallerExecutor", msg, false, sw.ElapsedMilliseconds);
                    log.Error(msg);
                }
            }
            // Raised after success and failure alike, since the catch above does not rethrow.
            InstallEnd(this, EventArgs.Empty);
        }

        /// <summary>
        /// Reading ExitCode throws InvalidOperationException when the process never started or has
        /// not exited; that case maps to int.MinValue.
        /// </summary>
        static int GetExitCode(Process process)
        {
            try
            {
                return process.ExitCode;
            }
            catch (InvalidOperationException)
            {
                return int.MinValue;
            }
        }

        /// <summary>
        /// Renders the start settings and the Path variable as tab-indented lines of the form Key:
        /// 'value', for the failure message.
        /// </summary>
        static string Dump(ProcessStartInfo startInfo)
        {
            return new[]
            {
                new {Key = "FileName", Value = (object)startInfo.FileName},
                new {Key = "Arguments", Value = (object)startInfo.Arguments},
                new {Key = "CreateNoWindow", Value = (object)startInfo.CreateNoWindow},
                new {Key = "UseShellExecute", Value = (object)startInfo.UseShellExecute},
                new {Key = "RedirectStandardOutput", Value = (object)startInfo.RedirectStandardOutput},
                new {Key = "ENV:Path", Value = (object)startInfo.EnvironmentVariables["Path"]}
            }
                .Aggregate(new StringBuilder(), (builder, pair) => builder.AppendFormat("\t{0}: '{1}',\r\n", pair.Key, pair.Value))
                .ToString();
        }

        private void Execute(Process process, int expectedDurationInSeconds)
        {
            log.DebugFormat("Filename: {0}, Cmdline: {1}", process.StartInfo.FileName, process.StartInfo.Arguments);

            var stdout = new StringBuilder();
            // At end of stream the handler receives null Data, which adds one empty line.
            process.OutputDataReceived += (s, e) => stdout.AppendLine(e.Data);

            DateTime startTime = DateTime.Now;
            process.Start();
            // Asynchronous reading keeps a full stdout pipe from stalling the child while this
            // loop waits.
            process.BeginOutputReadLine();
            while (!process.HasExited)
            {
                // Waits at most one second per pass, so progress is recomputed about once a second
                // until exit.
                process.WaitForExit((int)TimeSpan.FromSeconds(1).TotalMilliseconds);
                TimeSpan timeElapsed = DateTime.Now - startTime;
                // Without an expected duration only the final 100 is reported.
                int percentComplete = expectedDurationInSeconds > 0 ? (int)((timeElapsed.TotalSeconds / expectedDurationInSeconds) * 100) : 0;
                // For example, 30 s elapsed of an expected 120 s gives 25; past 120 s the value is
                // capped at 100.
                percentComplete = Math.Min(percentComplete, 100);
                if (_lastPercentComplete != percentComplete)
                {
                    ProgressChanged(this, new ProgressEventArgs { Percent = percentComplete });
                    _lastPercentComplete = percentComplete;
                }
            }
            // Sent even if the time estimate has not reached 100.
            ProgressChanged(this, new ProgressEventArgs { Percent = 100 });
            ExitCode = process.ExitCode; // exception in this line is handled by the calling Execute method
            log.DebugFormat("Standard Output of executable installer:\n{0}", stdout);
        }

        private static readonly ILog log =
            LogManager.GetLogger(
                System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

    }
}
