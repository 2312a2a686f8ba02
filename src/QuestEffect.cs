/*
 * Holds one running quest effect: the definition it applies, the quest instance that started it,
 * and a turn countdown seeded from the definition's duration. Saving splits into attributes for
 * the ids and turns and one element for the definition, stored through the definition database.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;

/// <summary>
/// A running quest effect: its definition, the quest instance that started it and the turns left.
/// </summary>
public class QuestEffect : IGameEntity, ISerializable
{
	/// <summary>
	/// Leaves the GUID, ids and turns at their defaults until deserialization fills them.
	/// </summary>
	public QuestEffect()
	{
	}

	public QuestEffect(GameEntityGUID guid, ulong questInstanceID, QuestEffectDefinition effectDefinition)
	{
		this.GUID = guid;
		this.QuestInstanceID = questInstanceID;
		this.EffectDefinition = effectDefinition;
		// Example: a Duration of 3 gives 3 turns left; no definition gives 0.
		this.RemainingTurns = (effectDefinition != null) ? effectDefinition.Duration : 0;
	}

	public GameEntityGUID GUID { get; private set; }

	public ulong QuestInstanceID { get; private set; }

	public QuestEffectDefinition EffectDefinition { get; private set; }

	public int RemainingTurns { get; set; }

	public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		this.GUID = serializer.SerializeAttribute<GameEntityGUID>("GUID", this.GUID);
		this.QuestInstanceID = serializer.SerializeAttribute<ulong>("QuestInstanceID", this.QuestInstanceID);
		this.RemainingTurns = serializer.SerializeAttribute<int>("RemainingTurns", this.RemainingTurns);
	}

	public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		// Kept as a database reference to the definition instead of its full content.
		this.EffectDefinition = serializer.SerializeElement<DatabaseElementSerializer<QuestEffectDefinition>>("EffectDefinition", new DatabaseElementSerializer<QuestEffectDefinition>(this.EffectDefinition, Databases.GetDatabase<QuestEffectDefinition>(false)));
	}

	public override string ToString()
	{
		// A missing definition prints as "?" instead of throwing.
		return string.Format("{0} #{1}", (this.EffectDefinition != null) ? this.EffectDefinition.Name.ToString() : "?", this.GUID);
	}
}
