using System.IO;

namespace OrionInstallerLib.Utils
{
    internal static class Utils
    {
        /// <summary>
        /// Shifts earlier copies of directory\fileName up by one: fileName.(keep-1) becomes
        /// fileName.keep (the oldest is dropped) ... and fileName becomes fileName.1. Missing files
        /// are skipped.
        /// </summary>
        public static void RollFilenames(string directory, string fileName, int keep)
        {
            var path = Path.Combine(directory, fileName);
            for (int i = keep; i > 0; i--)
            {
                var source = i == 1 ? path : path + "." + (i - 1);
                var target = path + "." + i;
                if (File.Exists(source))
                {
                    File.Delete(target);
                    File.Move(source, target);
                }
            }
        }
    }
}
