/*
 * A leaf condition that succeeds when two quest variables hold the same value and fails otherwise.
 * Initialize replaces each serialized argument, which carries only a variable name, with one bound
 * to the quest variable of that name, so Initialize must run before Execute compares live values.
 */
using System.ComponentModel;
using System.Xml.Serialization;

using Cyrotor.Serialization;
using Cyrotor.Unity.Event;

using UnityEngine;

public class QuestExecutionTreeCondition_AreVariablesEqual : QuestExecutionTreeCondition
{
	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Variable1")]
	public QuestInputArgument Variable1 { get; set; }

	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Variable2")]
	[DefaultValue(null)]
	public QuestInputArgument Variable2 { get; set; }

	public QuestExecutionTreeCondition_AreVariablesEqual()
		: base()
	{
	}

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);

		Variable1 = serializer.SerializeElement<QuestInputArgument>("Variable1", Variable1);
		Variable2 = serializer.SerializeElement<QuestInputArgument>("Variable2", Variable2);
	}

	public override bool Initialize(IQuestInitializationContext context)
	{
		if (base.Initialize(context) == false)
		{
			return false;
		}

		// Both arguments are dereferenced without a null check, so both elements must be present
		// in the quest data.
		Variable1 = new QuestInputArgument(Variable1.VarName, context.RetrieveQuestVariableByName(Variable1.VarName));
		Variable2 = new QuestInputArgument(Variable2.VarName, context.RetrieveQuestVariableByName(Variable2.VarName));

		return Variable1.IsValid && Variable2.IsValid;
	}

	public override QuestExecutionState Execute(IQuestExecutionContext context, GameEvent e)
	{
		// Inverted and IsFailureCondition are not applied here; the controller passes this raw
		// state through Apply.
		if (!Variable1.HasSameValue(Variable2))
		{
			return QuestExecutionState.Failure;
		}

		return QuestExecutionState.Success;
	}
}
