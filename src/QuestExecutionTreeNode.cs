using Cyrotor.Serialization;
using Cyrotor.Unity.Event;

/// <summary>
/// A node of a quest's execution tree: bound to the quest's variables once, then run on the game
/// events until it succeeds or fails.
/// </summary>
public abstract class QuestExecutionTreeNode : ISerializable
{
	protected QuestExecutionTreeNode()
	{
	}

	public virtual void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
	}

	public virtual void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
	}

	public virtual bool Initialize(IQuestInitializationContext context)
	{
		return true;
	}

	// A copy for one running quest: the definition's nodes stay as they were read.
	public virtual QuestExecutionTreeNode Clone()
	{
		return (QuestExecutionTreeNode)this.MemberwiseClone();
	}

	// The event is null when the tree is run outside of an event.
	public abstract QuestExecutionState Execute(IQuestExecutionContext context, GameEvent e);

	public virtual void Reset()
	{
	}

	// Checks the node once its quest definition is read; the set is null outside of an objective set.
	public virtual void PostDeserialization(QuestDefinition questDefinition, QuestStepDefinition stepDefinition, QuestObjectiveSetDefinition objectiveSetDefinition = null)
	{
	}
}
