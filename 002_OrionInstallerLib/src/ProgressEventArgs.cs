/*
 * Carries the rounded install progress percentage raised with ProgressChanged.
 */
using System;

namespace OrionInstallerLib
{
    public class ProgressEventArgs : EventArgs
    {
        public int Percent { get; set; }
    }
}
