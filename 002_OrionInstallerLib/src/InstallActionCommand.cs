/*
 * Runs an external program as an install step. An optional parser can rewrite the file name and
 * the command line, and environment variables are then expanded in the file name. A file that
 * doesn't exist is skipped with exit code 0. A waiting launch returns the process exit code, while
 * a non-waiting one returns 0 at once. IgnoreFailure turns a thrown exception or a non-zero code
 * into 0.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using log4net;
using OrionInstallerLib.OrionImprovement;

namespace OrionInstallerLib
{
	public class InstallActionCommand : InstallAction
	{
		private static readonly ILog _log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

		public string FileName { get; set; }
		public string CommandLine { get; set; }
		public string ActionName { get; set; }
		public bool WaitForCompletion { get; set; }
		public ICommandLineParser CommandLineParser { get; set; }
		public bool BeforeReboot { get; set; }

		public string ParsedFileName
		{
			// Expansion happens after parsing, so %TEMP%\setup.exe becomes a full path under the
			// temp folder.
			get { return Environment.ExpandEnvironmentVariables(CommandLineParser == null ? FileName : CommandLineParser.Parse(FileName)); }
		}

		public string ParsedCommandLine
		{
			// Unlike ParsedFileName, no environment variables are expanded here.
			get { return CommandLineParser == null ? CommandLine : CommandLineParser.Parse(CommandLine); }
		}

		public override int Execute()
		{
			var pcLogMessage = String.Format("Executing {0} with command line of \"{1}\".", FileName, CommandLine);
			OipClient.Instance.Event(GlobalVariables.ProductName + " Installer", "InstallActionCommand", pcLogMessage, true);

			var shouldWaitLogMessage = String.Format("Action {0} wait for process to complete",
				WaitForCompletion ? "will" : "will not");
			OipClient.Instance.Event(GlobalVariables.ProductName + " Installer", "InstallActionCommand", shouldWaitLogMessage, true);

			var fileName = ParsedFileName;
			var commandLine = ParsedCommandLine;
			var exitCode = 0;

			_log.DebugFormat("Parsed Filename {0} with parsed command line of \"{1}\".", fileName, commandLine);
			if (!File.Exists(fileName))
			{
				var skipLogMessage = String.Format("Skipping actions because file does not exist: {0}", fileName);
				OipClient.Instance.Event(GlobalVariables.ProductName + " Installer", "InstallActionCommand", skipLogMessage, true);

				return exitCode;
			}

			try
			{
				if (WaitForCompletion)
				{
					var launcher = new ApplicationLauncher();
					exitCode = launcher.LaunchModal(null, fileName, commandLine);
					_log.DebugFormat("Return Code was {0}", exitCode);
				}
				else
				{
					// Nothing waits on the process, so its handle is released at once;
					// Process.Start can return null, hence the null-conditional call.
					Process.Start(fileName, commandLine)?.Dispose();
				}
			}
			catch (Exception ex)
			{
				_log.ErrorFormat("`{0} {1}` failed: {2}", fileName, commandLine, ex);

				var message = String.Format("Exception in executing `{0} {1}`: {2}", fileName, commandLine, ex.Message);
				OipClient.Instance.Event(GlobalVariables.ProductName + " Installer", "InstallActionCommand", message, false);

				if (!IgnoreFailure)
					throw;
			}

			if (exitCode != 0 && IgnoreFailure)
			{
				_log.WarnFormat("`{0} {1}` returned {2}", fileName, commandLine, exitCode);
				exitCode = 0;
			}

			return exitCode;
		}
	}
}
