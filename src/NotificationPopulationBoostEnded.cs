/// <summary>
/// Tells that a population boost of the empire ended.
/// </summary>
public class NotificationPopulationBoostEnded : NotificationPopulationChange
{
	public NotificationPopulationBoostEnded()
	{
	}
}
