/*
 * Empire event that stores the affinity of the population involved, passing no arguments to the
 * base.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventPopulationAssimilated : EmpireEvent
{
	public EventPopulationAssimilated(Cyrotor.Unity.Game.Empire empire, StaticString populationAffinity) : base(empire, new object[0])
	{
		this.PopulationAffinity = populationAffinity;
	}

	public StaticString PopulationAffinity { get; private set; }
}
