/// <summary>
/// What happened to a construction in a queue.
/// </summary>
public enum ConstructionChangeEventAction
{
	Started,
	Completed,
	Cancelled
}
