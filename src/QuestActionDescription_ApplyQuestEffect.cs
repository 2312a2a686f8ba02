using Cyrotor;

/// <summary>
/// A quest action that applies a quest effect, after its definition.
/// </summary>
public class QuestActionDescription_ApplyQuestEffect : QuestActionDescription
{
	public QuestActionDescription_ApplyQuestEffect(StaticString description, int duration, QuestEffectDefinition effectDefinition)
		: base(description, duration)
	{
		this.EffectDefinition = effectDefinition;
	}

	public QuestEffectDefinition EffectDefinition { get; private set; }
}
