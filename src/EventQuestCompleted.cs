/// <summary>
/// Completed-quest event that supplies honor. The gain for a given empire is computed by the quest
/// itself, and the honor interface's empire is the base's.
/// </summary>
public class EventQuestCompleted : EventOnQuestCompleted, IHonorProviderEvent, IHonorGainProvider
{
	public EventQuestCompleted(Cyrotor.Unity.Game.Empire empire, Quest quest) : base(empire, quest)
	{
	}

	public float ComputeHonorGain(global::Empire empire)
	{
		return this.Quest.ComputeHonorGain(empire);
	}

	Cyrotor.Unity.Game.Empire IHonorProviderEvent.Empire
	{
		get
		{
			return base.Empire;
		}
	}
}
