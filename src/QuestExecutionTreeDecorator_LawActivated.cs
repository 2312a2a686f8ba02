/*
 * Filters law-activation events to those of major empires, optionally by politics name and by a
 * minimum support level. Initialize binds each configured argument to its quest variable. Execute
 * returns Running at the first filter that fails and Success when all of them pass.
 */
using Cyrotor;
using Cyrotor.Serialization;
using System;
using System.ComponentModel;
using System.Xml.Serialization;

public class QuestExecutionTreeDecorator_LawActivated : QuestExecutionTreeDecorator_EmpireEvent<EventLawActivated>
{
	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Politics")]
	[DefaultValue(null)]
	public QuestInputArgument Politics
	{
		get;
		set;
	}

	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_RequiredSupport")]
	[DefaultValue(null)]
	public QuestInputArgument RequiredSupport
	{
		get;
		set;
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		Politics = serializer.SerializeElement<QuestInputArgument>("Politics", Politics);
		RequiredSupport = serializer.SerializeElement<QuestInputArgument>("RequiredSupport", RequiredSupport);
	}

	public override bool Initialize(IQuestInitializationContext context)
	{
		if (!base.Initialize(context))
		{
			return false;
		}
		if (Politics != null)
		{
			Politics = new QuestInputArgument(Politics.VarName, context.RetrieveQuestVariableByName(Politics.VarName));
			if (!Politics.IsValid)
			{
				return false;
			}
		}
		if (RequiredSupport != null)
		{
			RequiredSupport = new QuestInputArgument(RequiredSupport.VarName, context.RetrieveQuestVariableByName(RequiredSupport.VarName));
			if (!RequiredSupport.IsValid)
			{
				return false;
			}
		}
		return true;
	}

	protected override QuestExecutionState Execute(IQuestExecutionContext context, EventLawActivated e)
	{
		// Events from an empire that is not a MajorEmpire never complete this node.
		if (!(e.Empire is MajorEmpire))
		{
			return QuestExecutionState.Running;
		}
		if (Politics != null)
		{
			if (!Politics.TryGetValue<string>(out var input))
			{
				Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Politics !", context.QuestDefinition.Name, GetType().ToString());
				return QuestExecutionState.Running;
			}
			// The variable's string is cast to StaticString so it can be compared with the law's
			// politics name.
			if (e.LawDefinition.Politics.Name != (StaticString)input)
			{
				return QuestExecutionState.Running;
			}
		}
		if (RequiredSupport != null)
		{
			int input2;
			if (!RequiredSupport.TryGetValue<int>(out input2))
			{
				Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid RequiredSupport !", context.QuestDefinition.Name, GetType().ToString());
				return QuestExecutionState.Running;
			}
			// Every SupportPrerequisite must have a level of at least the required value. For
			// example, with a required support of 2, prerequisites at levels 3 and 1 fail because
			// 1 is below 2. A law whose prerequisites include no support prerequisite passes,
			// while a null prerequisite array fails.
			if (e.LawDefinition.Prerequisites != null)
			{
				for (int i = 0; i < e.LawDefinition.Prerequisites.Length; i++)
				{
					SupportPrerequisite supportPrerequisite = e.LawDefinition.Prerequisites[i] as SupportPrerequisite;
					if (supportPrerequisite != null && supportPrerequisite.SupportLevel < input2)
					{
						return QuestExecutionState.Running;
					}
				}
			}
			else
			{
				return QuestExecutionState.Running;
			}
		}
		return QuestExecutionState.Success;
	}
}
