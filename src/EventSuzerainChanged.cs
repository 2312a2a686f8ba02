using Cyrotor.Unity.Event;

/// <summary>
/// A minor empire passed under another suzerain; either owner may be null.
/// </summary>
public class EventSuzerainChanged : EmpireEvent
{
	public EventSuzerainChanged(Empire empire, MinorEmpire minorEmpire, Empire previousOwner, Empire newOwner) : base(empire, minorEmpire, previousOwner, newOwner)
	{
		this.MinorEmpire = minorEmpire;
		this.PreviousOwner = previousOwner;
		this.NewOwner = newOwner;
	}

	public MinorEmpire MinorEmpire { get; private set; }

	public Empire PreviousOwner { get; private set; }

	public Empire NewOwner { get; private set; }
}
