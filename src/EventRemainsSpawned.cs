/// <summary>
/// Event placed on the star system node of the remains' planet.
/// </summary>
public class EventRemainsSpawned: EventOnGameNode
{
	public EventRemainsSpawned(Empire empire, Remains remains) : base(empire, remains.Planet.StarSystemNode)
	{
		// Keeps the remains themselves, since the base only sees their node.
		this.Remains = remains;
	}

	public Remains Remains { get; private set; }
}
