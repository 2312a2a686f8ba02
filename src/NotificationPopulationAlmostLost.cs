/// <summary>
/// Tells that populations of the empire are about to be lost.
/// </summary>
public class NotificationPopulationAlmostLost : NotificationPopulationChange
{
	public NotificationPopulationAlmostLost()
	{
	}
}
