/*
 * Event data with no fields, passed to handlers of a viewer's OnExited event when that viewer
 * exits.
 */
using System;

public class GroundBattleViewerExitedEventArgs : EventArgs
{
    public GroundBattleViewerExitedEventArgs()
    {
    }
}
