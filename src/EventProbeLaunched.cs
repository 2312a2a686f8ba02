/// <summary>
/// Event on a fleet carrying the launched probe, which stays publicly settable.
/// </summary>
public class EventProbeLaunched : EventOnFleet
{
	public EventProbeLaunched(Empire empire, Fleet fleet, Probe probe) : base(empire, fleet)
	{
		this.Probe = probe;
	}

	public Probe Probe { get; set; }
}
