using Cyrotor;

/// <summary>
/// A quest action that gives experience to fleets.
/// </summary>
public class QuestActionDescription_AddExperienceToFleets : QuestActionDescription
{
	public QuestActionDescription_AddExperienceToFleets(StaticString description, int duration, float experience)
		: base(description, duration)
	{
		this.Experience = experience;
	}

	public float Experience { get; private set; }
}
