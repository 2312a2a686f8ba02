/// <summary>
/// Tells that the empire gained populations.
/// </summary>
public class NotificationPopulationGained : NotificationPopulationChange
{
	public NotificationPopulationGained()
	{
	}
}
