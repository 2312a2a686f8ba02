/*
 * Watches end-of-turn events and succeeds once an empire has held a guard action for enough turns,
 * optionally limited to a node, fleet, fleet GUID or ship. Initialize binds each supplied argument
 * to the quest variable of the same name, and it must run before Execute reads those bound values.
 * Each turn, Execute scans the empire's labour department for a matching guard action and advances
 * the elapsedTurns counter. SerializeElements saves that counter and Reset clears it. When the
 * counter reaches InputDuration, the guarded node is written to OutputNode and the node succeeds;
 * until then it keeps running.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;
using Cyrotor.Serialization;

public class QuestExecutionTreeDecorator_GuardNode : QuestExecutionTreeDecorator_EndTurn
{
	/// <summary>
	/// These defaults match the DefaultValue attributes below: one guarded turn is enough, and the
	/// turns need not be consecutive.
	/// </summary>
	public QuestExecutionTreeDecorator_GuardNode()
	{
		InputDuration = 1;
		MustBeInARow = false;
	}
	/// <summary>
	/// Counts the turns on which a matching guard action was found. It is saved as "ElapsedTurns"
	/// so progress survives a save, and it returns to zero on Reset or, when MustBeInARow is set,
	/// on a turn without a match.
	/// </summary>
	private int elapsedTurns;
	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		// These element names differ from the XmlElement names on the properties, for example
		// "Duration" here against "Input_Duration" there.
		InputDuration = serializer.SerializeElement<int>("Duration", InputDuration);
		MustBeInARow = serializer.SerializeElement<bool>("MustBeInARow", MustBeInARow);
		InputEmpire = serializer.SerializeElement<QuestInputArgument>("InputEmpire", InputEmpire);
		InputNode = serializer.SerializeElement<QuestInputArgument>("InputNode", InputNode);
		InputFleet = serializer.SerializeElement<QuestInputArgument>("InputFleet", InputFleet);
		InputFleetGUID = serializer.SerializeElement<QuestInputArgument>("InputFleetGUID", InputFleetGUID);
		InputShip = serializer.SerializeElement<QuestInputArgument>("InputShip", InputShip);
		OutputNode = serializer.SerializeElement<QuestOutputArgument>("OutputNode", OutputNode);
		elapsedTurns = serializer.SerializeElement<int>("ElapsedTurns", elapsedTurns);
	}
	[XmlElement(Type = typeof(int), ElementName = "Input_Duration")]
	[DefaultValue(1)]
	public int InputDuration { get; set; }
	[XmlElement(Type = typeof(bool), ElementName = "MustBeInARow")]
	[DefaultValue(false)]
	public bool MustBeInARow { get; set; }
	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Empire")]
	public QuestInputArgument InputEmpire { get; set; }
	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Node")]
	[DefaultValue(null)]
	public QuestInputArgument InputNode { get; set; }
	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_FleetGUID")]
	[DefaultValue(null)]
	public QuestInputArgument InputFleetGUID { get; set; }
	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Fleet")]
	[DefaultValue(null)]
	public QuestInputArgument InputFleet { get; set; }
	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Ship")]
	[DefaultValue(null)]
	public QuestInputArgument InputShip { get; set; }
	[XmlElement(Type = typeof(QuestOutputArgument), ElementName = "Output_Node")]
	[DefaultValue(null)]
	public QuestOutputArgument OutputNode { get; set; }
	public override bool Initialize(IQuestInitializationContext context)
	{
		if (!base.Initialize(context))
		{
			return false;
		}
		// Each optional argument is rebuilt around the quest variable of the same name. The first
		// argument that cannot be resolved fails initialization at once, so later arguments are
		// not checked.
		if (this.InputFleet != null)
		{
			this.InputFleet = new QuestInputArgument(this.InputFleet.VarName, context.RetrieveQuestVariableByName(this.InputFleet.VarName));
			if (!this.InputFleet.IsValid)
			{
				return false;
			}
		}
		if (this.InputFleetGUID != null)
		{
			this.InputFleetGUID = new QuestInputArgument(this.InputFleetGUID.VarName, context.RetrieveQuestVariableByName(this.InputFleetGUID.VarName));
			if (!this.InputFleetGUID.IsValid)
			{
				return false;
			}
		}
		if (this.InputShip != null)
		{
			this.InputShip = new QuestInputArgument(this.InputShip.VarName, context.RetrieveQuestVariableByName(this.InputShip.VarName));
			if (!this.InputShip.IsValid)
			{
				return false;
			}
		}
		if (this.InputNode != null)
		{
			this.InputNode = new QuestInputArgument(this.InputNode.VarName, context.RetrieveQuestVariableByName(this.InputNode.VarName));
			if (!this.InputNode.IsValid)
			{
				return false;
			}
		}
		if (this.OutputNode != null)
		{
			this.OutputNode = new QuestOutputArgument(this.OutputNode.VarName, context.RetrieveQuestVariableByName(this.OutputNode.VarName));
			if (!this.OutputNode.IsValid)
			{
				return false;
			}
		}
		// The empire argument is resolved whether or not it was supplied, and its validity becomes
		// the result of Initialize.
		this.InputEmpire = new QuestInputArgument(this.InputEmpire.VarName, context.RetrieveQuestVariableByName(this.InputEmpire.VarName));
		return this.InputEmpire.IsValid;
	}
	protected override QuestExecutionState Execute(IQuestExecutionContext context, EventEndTurn e)
	{
		GuardEmpireLocalAction matchingGuardAction = null;
		Empire empire;
		if (!this.InputEmpire.TryGetValue<Empire>(out empire))
		{
			Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid input empire !", new object[]
			{
				context.QuestDefinition.Name,
				base.GetType().ToString()
			});
			return QuestExecutionState.Failure;
		}
		DepartmentOfLabour departmentOfLabour = empire.GetAgency<DepartmentOfLabour>();
		// The list is walked from its end, and every match overwrites matchingGuardAction, so the
		// match kept is the one with the lowest index.
		for (int i = departmentOfLabour.EntityActions.Count - 1; i >= 0; i--)
		{
			EntityAction entityAction = departmentOfLabour.EntityActions[i];
			GuardEmpireLocalAction candidateGuardAction = entityAction as GuardEmpireLocalAction;
			if (candidateGuardAction != null)
			{
				// The filter inputs are read inside the loop, so an unreadable input causes
				// Failure only when the empire has at least one guard action; with none, the node
				// simply keeps running.
				if (this.InputNode != null)
				{
					GameNode gameNode;
					if (!this.InputNode.TryGetValue<GameNode>(out gameNode))
					{
						Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid input node !", new object[]
						{
							context.QuestDefinition.Name,
							base.GetType().ToString()
						});
						return QuestExecutionState.Failure;
					}
					if (candidateGuardAction.GameNode != gameNode)
					{
						continue;
					}
				}
				Fleet requiredFleet = null;
				if (this.InputFleet != null)
				{
					if (!this.InputFleet.TryGetValue<Fleet>(out requiredFleet))
					{
						Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid input fleet !", new object[]
						{
							context.QuestDefinition.Name,
							base.GetType().ToString()
						});
						return QuestExecutionState.Failure;
					}
				}
				ulong inputFleetGUID = 0uL;
				if (this.InputFleetGUID != null)
				{
					if (!this.InputFleetGUID.TryGetValue<ulong>(out inputFleetGUID))
					{
						Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid input fleet GUID !", new object[]
						{
							context.QuestDefinition.Name,
							base.GetType().ToString()
						});
						return QuestExecutionState.Failure;
					}
				}
				Ship ship = null;
				if (this.InputShip != null)
				{
					if (!this.InputShip.TryGetValue<Ship>(out ship))
					{
						Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid input ship !", new object[]
						{
							context.QuestDefinition.Name,
							base.GetType().ToString()
						});
						return QuestExecutionState.Failure;
					}
				}
				// Fleets are inspected only if some fleet criterion was supplied. All supplied
				// criteria must hold for one and the same fleet, so a ship that sits in fleet A
				// does not satisfy a fleet filter naming fleet B.
				if (ship != null || requiredFleet != null || inputFleetGUID != 0uL)
				{
					bool hasMatchingFleet = false;
					foreach (Fleet guardingFleet in candidateGuardAction.Fleets)
					{
						if (requiredFleet != null && guardingFleet != requiredFleet)
						{
							continue;
						}
						if (inputFleetGUID != 0uL && guardingFleet.GUID != inputFleetGUID)
						{
							continue;
						}
						if (ship != null && !guardingFleet.Ships.Contains(ship))
						{
							continue;
						}
						hasMatchingFleet = true;
					}
					if (!hasMatchingFleet)
					{
						continue;
					}
				}
				matchingGuardAction = candidateGuardAction;
			}
		}
		if (matchingGuardAction != null)
		{
			// Example with InputDuration 3: if matches occur on turns 1, 2 and 4 with MustBeInARow
			// false, the node succeeds on turn 4. With MustBeInARow true, the miss on turn 3
			// resets the count, so it succeeds only on turn 6 after turns 4, 5 and 6 all match. An
			// InputDuration of 1 or less succeeds on the first matching turn.
			this.elapsedTurns++;
			if (this.elapsedTurns >= this.InputDuration)
			{
				if (this.OutputNode != null && this.OutputNode.IsValid)
				{
					// The node written out belongs to the lowest-index match kept by the scan.
					this.OutputNode.OutputVariable.Object = matchingGuardAction.GameNode;
				}
				return QuestExecutionState.Success;
			}
		}
		else if (this.MustBeInARow)
		{
			// Without MustBeInARow, a turn with no match leaves the count unchanged, so matching
			// turns add up across gaps.
			this.elapsedTurns = 0;
		}
		return QuestExecutionState.Running;
	}
	public override void Reset()
	{
		base.Reset();
		// Clearing the counter lets the node start its duration count again from zero.
		this.elapsedTurns = 0;
	}
}
