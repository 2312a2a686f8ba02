/// <summary>
/// Adds nothing to SimpleDescriptionNotificationWindow; all display comes from that base.
/// </summary>
public class InformationNotificationWindow : SimpleDescriptionNotificationWindow
	{
	}
