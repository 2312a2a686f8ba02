/// <summary>
/// Forced-law notification; adds nothing to NotificationSimpleLaw.
/// </summary>
public class NotificationForcedLawActivated : NotificationSimpleLaw
{
    public NotificationForcedLawActivated()
    {
    }
}
