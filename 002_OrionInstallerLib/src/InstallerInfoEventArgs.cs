/*
 * Event data that carries an InstallerInfo, set once when the arguments are constructed.
 */
using System;

namespace OrionInstallerLib
{
	public class InstallerInfoEventArgs : EventArgs
	{
		public InstallerInfoEventArgs(InstallerInfo info)
		{
			InstallerInfo = info;
		}

		public InstallerInfo InstallerInfo { get; private set; }
	}
}
