/*
 * Event data listing the applications that hold files in use, plus the installer response the
 * subscriber chooses.
 */
using Microsoft.Deployment.WindowsInstaller;
using System;
using System.Collections.Generic;

namespace OrionInstallerLib
{
    public class FilesInUseEventArgs : EventArgs
    {
        public string Message { get; set; }
        public IEnumerable<string> FilesInUse { get; set; }
        public MessageResult Result { get; set; }
    }
}
