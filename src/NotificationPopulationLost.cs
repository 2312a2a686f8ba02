/// <summary>
/// Tells that the empire lost populations.
/// </summary>
public class NotificationPopulationLost : NotificationPopulationChange
{
	public NotificationPopulationLost()
	{
	}
}
