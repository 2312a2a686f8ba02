/*
 * A quest tree action that starts a minigame at most once per reset: the first run with both names
 * readable and a usable fleet posts all the orders and sets the started flag. After that, every
 * run succeeds at once. The started flag is saved with the node, and Reset clears it. If no
 * participant has a fleet, or the first fleet found has no valid position, the node returns
 * Running and tries again on the next event.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;

/// <summary>
/// Starts a minigame of the definition for the quest's empires, once: its objective lies where
/// the first empire's first fleet stands, the empires make the team of that name and their fleets
/// play for it. The minigame's GUID is put out for the nodes that wait for its end.
/// </summary>
public class QuestExecutionTreeAction_StartMinigame : QuestExecutionTreeNode
{
	/// <summary>
	/// Set once the orders are posted. It is saved as the Started attribute, so a quest loaded from
	/// a save does not start a second minigame.
	/// </summary>
	private bool started;

	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_DefinitionName")]
	public QuestInputArgument DefinitionName { get; set; }

	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_TeamName")]
	public QuestInputArgument TeamName { get; set; }

	[XmlElement(Type = typeof(QuestOutputArgument), ElementName = "Output_MinigameGUID")]
	public QuestOutputArgument MinigameGUID { get; set; }

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
		this.started = serializer.SerializeAttribute<bool>("Started", this.started);
	}

	// The arguments are saved by their variables' names; Initialize binds them again once loaded.
	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		this.DefinitionName = serializer.SerializeElement<QuestInputArgument>("DefinitionName", this.DefinitionName);
		this.TeamName = serializer.SerializeElement<QuestInputArgument>("TeamName", this.TeamName);
		this.MinigameGUID = serializer.SerializeElement<QuestOutputArgument>("MinigameGUID", this.MinigameGUID);
	}

	public override bool Initialize(IQuestInitializationContext context)
	{
		// Initialize fails when any of the three arguments is missing from the data.
		if (!base.Initialize(context) || this.DefinitionName == null || this.TeamName == null || this.MinigameGUID == null)
		{
			return false;
		}
		// Each argument is rebuilt around the quest variable of the same name, which
		// RetrieveQuestVariableByName creates empty when needed. This also binds arguments read
		// from a save, which carry only a name.
		this.DefinitionName = new QuestInputArgument(this.DefinitionName.VarName, context.RetrieveQuestVariableByName(this.DefinitionName.VarName));
		this.TeamName = new QuestInputArgument(this.TeamName.VarName, context.RetrieveQuestVariableByName(this.TeamName.VarName));
		this.MinigameGUID = new QuestOutputArgument(this.MinigameGUID.VarName, context.RetrieveQuestVariableByName(this.MinigameGUID.VarName));
		return true;
	}

	public override QuestExecutionState Execute(IQuestExecutionContext context, GameEvent e)
	{
		if (this.started)
		{
			return QuestExecutionState.Success;
		}
		string definitionName;
		string teamName;
		// Both values are read as strings. TryConvert turns a string-typed read into text through
		// ChangeType or ToString, so this fails when a variable is unset, null or holds
		// QuestVariable.Null.
		if (!this.DefinitionName.TryGetValue(out definitionName) || !this.TeamName.TryGetValue(out teamName))
		{
			Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid definition or team name !", context.QuestDefinition.Name, this.GetType().ToString());
			return QuestExecutionState.Failure;
		}
		List<Fleet> fleets = new List<Fleet>();
		int[] empireIndexes = new int[context.Participants.Length];
		for (int index = 0; index < context.Participants.Length; index++)
		{
			empireIndexes[index] = context.Participants[index].Index;
			DepartmentOfDefense departmentOfDefense = context.Participants[index].GetAgency<DepartmentOfDefense>();
			if (departmentOfDefense != null)
			{
				fleets.AddRange(departmentOfDefense.Fleets);
			}
		}
		IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
		// Fleets are gathered in participant order, so fleets[0] is the first fleet of the first
		// participant that has any. Returning Running rather than Failure keeps the step alive,
		// and the next event runs this node again.
		if (fleets.Count == 0 || !fleets[0].NodePosition.IsValid || gameEntityRepositoryService == null)
		{
			return QuestExecutionState.Running;
		}
		// A fresh GUID is drawn on each attempt that gets this far. Only the GUID of the attempt
		// that posts its orders is written to the output.
		GameEntityGUID minigameGUID = gameEntityRepositoryService.GenerateGUID();
		context.Orders.Add(new OrderStartMinigame(minigameGUID, definitionName, new NodePosition[] { fleets[0].NodePosition }));
		// The team is built from every participant index, including empires that own no fleet.
		context.Orders.Add(new OrderBuildMinigameTeam(empireIndexes, minigameGUID, teamName, true));
		for (int index = 0; index < fleets.Count; index++)
		{
			context.Orders.Add(new OrderSetFleetMinigameTeam(fleets[index].GUID, minigameGUID, teamName));
		}
		// Stored as a ulong, which is IConvertible, so QuestExecutable keeps it when it saves
		// plain variable values.
		this.MinigameGUID.OutputVariable.Object = (ulong)minigameGUID;
		this.started = true;
		return QuestExecutionState.Success;
	}

	/// <summary>
	/// Clearing the flag lets the node start a new minigame when it is run again after a reset, for
	/// example under a controller with Repeat set.
	/// </summary>
	public override void Reset()
	{
		base.Reset();
		this.started = false;
	}
}
