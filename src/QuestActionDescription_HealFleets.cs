using Cyrotor;

/// <summary>
/// A quest action that heals fleets.
/// </summary>
public class QuestActionDescription_HealFleets : QuestActionDescription
{
	public QuestActionDescription_HealFleets(StaticString description, int duration)
		: base(description, duration)
	{
	}
}
