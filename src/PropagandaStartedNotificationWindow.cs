/*
 * Simple description window with no behavior of its own.
 */
#region

using Cyrotor.Unity.Gui;

#endregion

public class PropagandaStartedNotificationWindow : SimpleDescriptionNotificationWindow
{
    public PropagandaStartedNotificationWindow() {}
}
