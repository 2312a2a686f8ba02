/*
 * Empire event carrying the queued construction and its queue. Unlike the construction, the queue
 * can be reassigned after creation.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventResearchQueued : EmpireEvent
{
	public EventResearchQueued(Cyrotor.Unity.Game.Empire empire, ConstructionQueue constructionQueue, Construction construction) : base(empire, new object[0])
	{
		this.ConstructionQueue = constructionQueue;
		this.Construction = construction;
	}

	public ConstructionQueue ConstructionQueue { get; set; }

	public Construction Construction { get; private set; }
}
