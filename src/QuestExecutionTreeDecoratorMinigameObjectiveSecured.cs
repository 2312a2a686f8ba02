/*
 * Decides whether an objective-secured minigame event belongs to the minigame named by a quest
 * variable and, optionally, was won by a given team. Initialize binds each configured argument to
 * its quest variable by name. Execute then filters each incoming event: it reports Running for an
 * event that does not match and Success for one that does. On a match it can also write the
 * objective's game node to an output variable. The minigame GUID is required, while the team name
 * and the system output may be absent.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using System;
using System.ComponentModel;
using System.Xml.Serialization;

public class QuestExecutionTreeDecoratorMinigameObjectiveSecured : QuestExecutionTreeDecorator<EventMinigameObjectiveSecured>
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

	[XmlElement(Type = typeof(QuestOutputArgument), ElementName = "Output_System")]
	[DefaultValue(null)]
	public QuestOutputArgument System
	{
		get;
		set;
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		GUID = serializer.SerializeElement<QuestInputArgument>("GUID", GUID);
		TeamName = serializer.SerializeElement<QuestInputArgument>("TeamName", TeamName);
		System = serializer.SerializeElement<QuestOutputArgument>("System", System);
	}

	public override bool Initialize(IQuestInitializationContext context)
	{
		if (!base.Initialize(context))
		{
			return false;
		}
		// Serialized arguments carry only a variable name, so this rebinds each one to the live
		// quest variable of that name. The GUID is treated as required here.
		GUID = new QuestInputArgument(GUID.VarName, context.RetrieveQuestVariableByName(GUID.VarName));
		if (TeamName != null)
		{
			TeamName = new QuestInputArgument(TeamName.VarName, context.RetrieveQuestVariableByName(TeamName.VarName));
			if (!TeamName.IsValid)
			{
				return false;
			}
		}
		if (System != null)
		{
			System = new QuestOutputArgument(System.VarName, context.RetrieveQuestVariableByName(System.VarName));
			if (!System.IsValid)
			{
				return false;
			}
		}
		// Invalid optional arguments fail early, so the required GUID's validity becomes the final
		// result.
		return GUID.IsValid;
	}

	protected override QuestExecutionState Execute(IQuestExecutionContext context, EventMinigameObjectiveSecured e)
	{
		if (!GUID.TryGetValue<ulong>(out var input))
		{
			Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid input GUID !", context.QuestDefinition.Name, GetType().ToString());
			return QuestExecutionState.Running;
		}
		// The stored ulong is cast to GameEntityGUID so it can be compared with the objective's
		// minigame GUID.
		if ((GameEntityGUID)input != e.Objective.MinigameGUID)
		{
			return QuestExecutionState.Running;
		}
		if (TeamName != null)
		{
			if (!TeamName.TryGetValue<string>(out var input2))
			{
				Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid input TeamName !", context.QuestDefinition.Name, GetType().ToString());
				return QuestExecutionState.Running;
			}
			if ((StaticString)input2 != e.Objective.Winner)
			{
				return QuestExecutionState.Running;
			}
		}
		if (System != null)
		{
			// When the objective holds no game node, the node is looked up from the objective's
			// position through the positioning service.
			GameNode gameNode = e.Objective.GameNode;
			if (gameNode == null)
			{
				IPositioningService service = Services.GetService<IPositioningService>();
				Game.AssertNotNull(service);
				gameNode = service.GetGameNode(e.Objective.NodePosition);
				Game.AssertNotNull(gameNode);
			}
			System.OutputVariable.Object = gameNode;
		}
		return QuestExecutionState.Success;
	}
}
