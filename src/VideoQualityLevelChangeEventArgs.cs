/*
 * Event data holding one quality level, set once at construction.
 */
using System;

public class VideoQualityLevelChangeEventArgs : EventArgs
{
	public VideoQualityLevelChangeEventArgs(int qualityLevel)
	{
		this.QualityLevel = qualityLevel;
	}

	public int QualityLevel { get; private set; }
}
