/*
 * Succeeds when the tutorial keys carried by a keys-changed event compare as matching the
 * configured Keys, in the direction that Composition selects. PostDeserialization runs after
 * loading. For tutorial definitions it adds the configured keys to the tutorial's required keys;
 * for any other quest definition it logs an error and registers nothing.
 */
using System.Xml.Serialization;
using Cyrotor.Serialization;

public class QuestExecutionTreeDecorator_HasTutorialKeys : QuestExecutionTreeDecorator<EventTutorialKeysChanged>
{
	public enum TagsComposition
	{
		InputKeysIncludedInTutorialKeys,
		TutorialKeysIncludedInInputKeys
	}
	public QuestExecutionTreeDecorator_HasTutorialKeys()
	{
	}
	[XmlElement("Key")]
	public TutorialKey[] Keys { get; set; }
	[XmlAttribute]
	public QuestExecutionTreeDecorator_HasTutorialKeys.TagsComposition Composition { get; set; }
	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		this.Keys = serializer.SerializeElement<TutorialKey>("Keys", this.Keys);
		this.Composition = serializer.SerializeElement<QuestExecutionTreeDecorator_HasTutorialKeys.TagsComposition>("Composition", this.Composition);
	}
	public override bool Initialize(IQuestInitializationContext context)
	{
		return base.Initialize(context);
	}
	public override void PostDeserialization(QuestDefinition questDefinition, QuestStepDefinition stepDefinition, QuestObjectiveSetDefinition objectiveSetDefinition)
	{
		base.PostDeserialization(questDefinition, stepDefinition, objectiveSetDefinition);
		TutorialDefinition tutorialDefinition = questDefinition as TutorialDefinition;
		if (tutorialDefinition == null)
		{
			Data.LogError("QuestDefinition '{0}' uses a tutorial-only decorator!", new object[]
			{
				questDefinition.Name
			});
			return;
		}
		// A missing key list is only logged, and nothing is added to the tutorial's required keys.
		if (this.Keys == null)
		{
			Data.LogError("[Quests] in quest {0}, step {1}, a {2} node should provide at least one Key!", new object[]
			{
				questDefinition.Name,
				stepDefinition.Name,
				base.GetType().ToString()
			});
		}
		else
		{
			tutorialDefinition.RequiredTutorialKeys.AddRange(this.Keys);
		}
	}
	protected override QuestExecutionState Execute(IQuestExecutionContext context, EventTutorialKeysChanged e)
	{
		TutorialKey[] keys = e.GetKeys();
		bool keysMatch = false;
		// Both modes call the same comparison with the arguments swapped.
		// InputKeysIncludedInTutorialKeys passes the event's keys first;
		// TutorialKeysIncludedInInputKeys passes the configured keys first. Any other Composition
		// value leaves keysMatch false, so the node keeps running.
		switch (this.Composition)
		{
		case QuestExecutionTreeDecorator_HasTutorialKeys.TagsComposition.InputKeysIncludedInTutorialKeys:
			keysMatch = TutorialKey.CompareKeys(keys, this.Keys);
			break;
		case QuestExecutionTreeDecorator_HasTutorialKeys.TagsComposition.TutorialKeysIncludedInInputKeys:
			keysMatch = TutorialKey.CompareKeys(this.Keys, keys);
			break;
		}
		if (keysMatch)
		{
			return QuestExecutionState.Success;
		}
		return QuestExecutionState.Running;
	}
}
