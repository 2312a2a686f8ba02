/// <summary>
/// An event or notification about a fleet.
/// </summary>
public interface IEventOnFleet
{
	Fleet Fleet { get; }
}
