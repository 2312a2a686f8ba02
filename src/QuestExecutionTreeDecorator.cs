using Cyrotor.Unity.Event;

/// <summary>
/// A node that waits for game events of one kind: any other event, or none, leaves it running.
/// </summary>
public abstract class QuestExecutionTreeDecorator<T> : QuestExecutionTreeNode where T : GameEvent
{
	protected QuestExecutionTreeDecorator()
	{
	}

	// Which empires' events the node listens to (see QuestExecutionTreeDecorator_EmpireEvent).
	[System.Xml.Serialization.XmlAttribute("QuestInitiatorFilter")]
	public QuestInitiatorFilter QuestInitiatorFilter { get; set; }

	public override void SerializeAttributes(Cyrotor.Serialization.IAttributesSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
		this.QuestInitiatorFilter = serializer.SerializeAttribute<QuestInitiatorFilter>("QuestInitiatorFilter", this.QuestInitiatorFilter);
	}

	public override QuestExecutionState Execute(IQuestExecutionContext context, GameEvent e)
	{
		T typedEvent = e as T;
		if (typedEvent == null)
		{
			return QuestExecutionState.Running;
		}
		return this.Execute(context, typedEvent);
	}

	protected abstract QuestExecutionState Execute(IQuestExecutionContext context, T e);
}
