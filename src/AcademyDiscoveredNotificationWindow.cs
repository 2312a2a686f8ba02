/// <summary>
/// Reuses SimpleDescriptionNotificationWindow unchanged, adding no members or behavior of its own.
/// </summary>
public class AcademyDiscoveredNotificationWindow : SimpleDescriptionNotificationWindow
{
}
