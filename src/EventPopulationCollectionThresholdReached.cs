/*
 * Empire event that records which population affinity was involved; the base receives an empty
 * argument array.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventPopulationCollectionThresholdReached : EmpireEvent
{
	public EventPopulationCollectionThresholdReached(Cyrotor.Unity.Game.Empire empire, StaticString populationAffinity) : base(empire, new object[0])
	{
		this.PopulationAffinity = populationAffinity;
	}

	public StaticString PopulationAffinity { get; private set; }
}
