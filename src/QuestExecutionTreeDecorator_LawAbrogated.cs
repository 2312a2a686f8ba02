/*
 * Filters an empire's law-abrogation events, optionally by law name. Initialize binds the name
 * argument to its quest variable when one is configured. With no name set, Execute returns Success
 * for any abrogated law; otherwise it succeeds only when the law definition's name equals the
 * variable's value.
 */
using Cyrotor;
using Cyrotor.Serialization;
using System;
using System.ComponentModel;
using System.Xml.Serialization;

public class QuestExecutionTreeDecorator_LawAbrogated : QuestExecutionTreeDecorator_EmpireEvent<EventLawAbrogated>
{
	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_LawName")]
	[DefaultValue(null)]
	public QuestInputArgument LawName
	{
		get;
		set;
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		LawName = serializer.SerializeElement("LawName", LawName);
	}

	public override bool Initialize(IQuestInitializationContext context)
	{
		if (!base.Initialize(context))
		{
			return false;
		}
		if (LawName != null)
		{
			LawName = new QuestInputArgument(LawName.VarName, context.RetrieveQuestVariableByName(LawName.VarName));
			if (!LawName.IsValid)
			{
				return false;
			}
		}
		return true;
	}

	protected override QuestExecutionState Execute(IQuestExecutionContext context, EventLawAbrogated e)
	{
		LawDefinition lawDefinition = e.LawDefinition;
		Game.AssertNotNull(lawDefinition);
		if (LawName != null)
		{
			if (!LawName.TryGetValue<string>(out var input))
			{
				Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid law name!", context.QuestDefinition.Name, GetType().ToString());
			}
			// The name is compared with Equals against the string from the variable, and any other
			// name leaves the node Running.
			if (!lawDefinition.Name.Equals(input))
			{
				return QuestExecutionState.Running;
			}
		}
		return QuestExecutionState.Success;
	}
}
