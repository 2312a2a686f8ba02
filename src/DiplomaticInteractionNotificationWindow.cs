/// <summary>
/// Shows a diplomatic event between two empires with its title and description.
/// </summary>
public class DiplomaticInteractionNotificationWindow : SimpleDescriptionNotificationWindow
{
}
