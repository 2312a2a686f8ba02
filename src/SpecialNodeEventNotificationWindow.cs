/// <summary>
/// Adds no behaviour; the notifications about special nodes (discovered, owned, lost) share this
/// window type.
/// </summary>
public class SpecialNodeEventNotificationWindow : SimpleDescriptionNotificationWindow
{
}
