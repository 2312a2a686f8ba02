/*
 * Event data type that adds no fields to EventArgs.
 */
using System;
public class GroundBattleViewerDisplayRequestedEventArgs : EventArgs
{
	public GroundBattleViewerDisplayRequestedEventArgs()
	{
	}
}
