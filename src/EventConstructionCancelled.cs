/*
 * Reports a cancelled construction to an empire, reading the element and context from the
 * construction each time they are asked for.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventConstructionCancelled : EmpireEvent
{
	public EventConstructionCancelled(Empire empire, Construction construction) : base(empire, construction)
	{
		this.CurrentConstruction = construction;
	}

	public Construction CurrentConstruction { get; private set; }

	public IConstructible ConstructibleElement
	{
		get
		{
			// A null construction throws here, not in the constructor.
			return this.CurrentConstruction.ConstructibleElement;
		}
	}

	public IConstructibleContext Context
	{
		get
		{
			return this.CurrentConstruction.ConstructionContext;
		}
	}
}
