/*
 * Succeeds when a finished minigame, identified by a GUID variable, was won by the team named in
 * another variable. Both inputs are required and are bound in Initialize, while the
 * remaining-systems output is optional. Execute returns Running for a different minigame or a
 * different winner. On a match it can copy the event's remaining systems to the output variable
 * before returning Success.
 */
using Cyrotor;
using Cyrotor.Serialization;
using System;
using System.ComponentModel;
using System.Xml.Serialization;

[SerializationVersion(1u)]
public class QuestExecutionTreeDecorator_MinigameWon : QuestExecutionTreeDecorator<EventMinigameFinished>
{
	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_MinigameGUID")]
	[DefaultValue(null)]
	public QuestInputArgument GUID
	{
		get;
		set;
	}

	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_TeamName")]
	[DefaultValue(null)]
	public QuestInputArgument TeamName
	{
		get;
		set;
	}

	[XmlElement(Type = typeof(QuestOutputArgument), ElementName = "Output_RemainingSystems")]
	[DefaultValue(null)]
	public QuestOutputArgument RemainingSystems
	{
		get;
		set;
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		GUID = serializer.SerializeElement<QuestInputArgument>("GUID", GUID);
		TeamName = serializer.SerializeElement<QuestInputArgument>("TeamName", TeamName);
		uint versionNumber = versionProvider.GetVersionNumber();
		// Remaining systems exist only from serialization version 1, so data of an older version
		// does not read this element.
		if (versionNumber >= 1)
		{
			RemainingSystems = serializer.SerializeElement<QuestOutputArgument>("RemainingSystems", RemainingSystems);
		}
	}

	public override bool Initialize(IQuestInitializationContext context)
	{
		if (!base.Initialize(context))
		{
			return false;
		}
		// Both inputs are rebound by name and must be valid; if either fails, initialization
		// fails.
		GUID = new QuestInputArgument(GUID.VarName, context.RetrieveQuestVariableByName(GUID.VarName));
		if (!GUID.IsValid)
		{
			return false;
		}
		TeamName = new QuestInputArgument(TeamName.VarName, context.RetrieveQuestVariableByName(TeamName.VarName));
		if (!TeamName.IsValid)
		{
			return false;
		}
		if (RemainingSystems != null)
		{
			RemainingSystems = new QuestOutputArgument(RemainingSystems.VarName, context.RetrieveQuestVariableByName(RemainingSystems.VarName));
			if (!RemainingSystems.IsValid)
			{
				return false;
			}
		}
		return true;
	}

	protected override QuestExecutionState Execute(IQuestExecutionContext context, EventMinigameFinished e)
	{
		if (!GUID.TryGetValue<ulong>(out var input))
		{
			Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid input GUID !", context.QuestDefinition.Name, GetType().ToString());
			return QuestExecutionState.Running;
		}
		if ((GameEntityGUID)input != e.GUID)
		{
			return QuestExecutionState.Running;
		}
		if (!TeamName.TryGetValue<string>(out var input2))
		{
			Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid input TeamName !", context.QuestDefinition.Name, GetType().ToString());
			return QuestExecutionState.Running;
		}
		// Only the first entry of TeamsInWinningOrder counts as the winner, and an empty list is
		// treated as no match. For example, with teams ordered B then A and a TeamName of A, the
		// result is Running.
		if (e.TeamsInWinningOrder.Count < 1 || e.TeamsInWinningOrder[0].Name != (StaticString)input2)
		{
			return QuestExecutionState.Running;
		}
		if (RemainingSystems != null)
		{
			RemainingSystems.OutputVariable.Object = e.RemainingSystems;
		}
		return QuestExecutionState.Success;
	}
}
