/// <summary>
/// A notification about a fleet.
/// </summary>
public interface INotificationOnFleet
{
	Fleet Fleet { get; }
}
