/*
 * Event data that carries whether scan view mode is on; the value is set only by the constructor.
 */
using System;

public class ScanViewSwitchedEventArgs : EventArgs
{
    public ScanViewSwitchedEventArgs(bool inScanViewMode)
    {
        this.InScanViewMode = inScanViewMode;
    }

    public bool InScanViewMode
	{
		get; 
		private set;
	}
}
