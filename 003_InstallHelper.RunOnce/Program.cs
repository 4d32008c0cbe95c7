using System.Diagnostics;
using System.Linq;

namespace InstallHelper.RunOnce
{
    /// <summary>
    /// Registered under RunOnce before a restart: runs the file it is given, with the arguments
    /// that follow it, and returns the file's exit code.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            var arguments = string.Join(" ", args.Skip(1).Select(x => x.Contains(" ") ? "\"" + x + "\"" : x));
            using (var process = Process.Start(new ProcessStartInfo(args[0], arguments) { UseShellExecute = false }))
            {
                process.WaitForExit();
                return process.ExitCode;
            }
        }
    }
}
