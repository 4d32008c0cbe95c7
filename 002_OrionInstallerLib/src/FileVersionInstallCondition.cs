using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Deployment.WindowsInstaller;

namespace OrionInstallerLib
{
    internal class FileVersionInstallCondition : IInstallCondition
    {
        private string _fileLocation;

        /// <summary>
        /// File looked for in install folder.
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// Minimum version of file named <c>FileName</c> that is acceptable for install.
        /// </summary>
        public Version MinimumFileVersion { get; set; }

        /// <summary>
        /// Location of where to look for the file named <c>FileName</c>
        /// </summary>
        public string ExpandedFileLocation { get; private set; }

        /// <summary>
        /// Location of where to look for the file named <c>FileName</c>
        /// </summary>
        public string FileLocation
        {
            get { return _fileLocation; }
            set
            {
                _fileLocation = value;
                ExpandedFileLocation = PathHelper.ExpandSpecialFolders(_fileLocation);
            }
        }

        /// <summary>
        /// Check if <c>FileName</c> file version at location is >= <c>MinimumFileVersion</c>.
        /// </summary>
        public bool AllowInstallerToRun
        {
            get
            {
                // Throws if FileLocation was never set, since ExpandedFileLocation is then null.
                var file = Path.Combine(ExpandedFileLocation, FileName);

                // Absence of the file permits the install.
                if (!File.Exists(file))
                {
                    return true;
                }

                var pcVersionInfo = FileVersionInfo.GetVersionInfo(file);
                // Built from the numeric file version fields, not the version string, e.g.
                // 2.1.0.5.
                var pcFileVersion = new Version(pcVersionInfo.FileMajorPart, pcVersionInfo.FileMinorPart, pcVersionInfo.FileBuildPart, pcVersionInfo.FilePrivatePart);

                // Despite the summary, install is allowed only when the found file is older than
                // the minimum; with a null minimum this is always false.
                return pcFileVersion < MinimumFileVersion;
            }
        }
    }
}
