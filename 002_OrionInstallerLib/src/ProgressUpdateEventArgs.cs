/*
 * Event data that carries a progress percentage, set once at construction and read-only
 * afterwards.
 */
using System;

namespace OrionInstallerLib
{
    public class ProgressUpdateEventArgs : EventArgs 
    {
    	public ProgressUpdateEventArgs(int percent)
    	{
    		PercentComplete = percent;
    	}

    	public int PercentComplete { get; private set; }
    }
}
