/// <summary>
/// An information window opened from the scan view.
/// </summary>
public class ScanViewInformationNotificationWindow : InformationNotificationWindow
{
}
