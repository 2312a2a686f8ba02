/*
 * Counts ground battle outcomes that match a set of optional filters and succeeds once the count
 * reaches InputCount. Initialize binds each configured argument to its quest variable. Execute
 * checks the defending system (as an object, a GUID or a node type), the attacking and defending
 * empires, and the kind of outcome, and it returns Running on any mismatch. Each matching event
 * increments a counter that persists across calls, is serialized with the node and is cleared by
 * Reset. On the completing event, the defending system and the defending empire can be written to
 * output variables.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using System;
using System.ComponentModel;
using System.Xml.Serialization;

[SerializationVersion(1u)]
public class QuestExecutionTreeDecorator_InvadeSystem : QuestExecutionTreeDecorator<EventGroundBattleOutcomeApplied>
{
	/// <summary>
	/// Chooses which outcome definitions count in Execute. Any skips the check, Capture accepts
	/// capture or ghost-creation outcomes, CaptureOrRaze accepts anything but a loot outcome, and
	/// Pillage accepts only a loot outcome.
	/// </summary>
	public enum GroundBattleOutcomeType
	{
		Any,
		Capture,
		CaptureOrRaze,
		Pillage
	}

	/// <summary>
	/// Number of matching invasions seen so far. It is persisted as CurrentCount so progress
	/// survives saving and loading, and Reset sets it back to zero.
	/// </summary>
	private int invasionsCount;

	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_System")]
	[DefaultValue(null)]
	public QuestInputArgument InputSystem
	{
		get;
		set;
	}

	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_SystemGUID")]
	[DefaultValue(null)]
	public QuestInputArgument InputSystemGUID
	{
		get;
		set;
	}

	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_NodeType")]
	[DefaultValue(null)]
	public QuestInputArgument InputNodeType
	{
		get;
		set;
	}

	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_AttackerEmpire")]
	[DefaultValue(null)]
	public QuestInputArgument InputAttackerEmpire
	{
		get;
		set;
	}

	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_VictimEmpire")]
	[DefaultValue(null)]
	public QuestInputArgument InputVictimEmpire
	{
		get;
		set;
	}

	[XmlElement(Type = typeof(int), ElementName = "Input_Count")]
	[DefaultValue(1)]
	public int InputCount
	{
		get;
		set;
	}

	[XmlElement(Type = typeof(GroundBattleOutcomeType), ElementName = "Input_GroundBattleOutcomeType")]
	[DefaultValue(GroundBattleOutcomeType.Any)]
	public GroundBattleOutcomeType InputGroundBattleOutcomeType
	{
		get;
		set;
	}

	[XmlElement(Type = typeof(QuestOutputArgument), ElementName = "Output_StarSystem")]
	[DefaultValue(null)]
	public QuestOutputArgument OutputSystem
	{
		get;
		set;
	}

	[XmlElement(Type = typeof(QuestOutputArgument), ElementName = "Output_VictimEmpire")]
	[DefaultValue(null)]
	public QuestOutputArgument OutputVictimEmpire
	{
		get;
		set;
	}

	/// <summary>
	/// These defaults match the DefaultValue attributes: a single invasion with any outcome
	/// completes the node.
	/// </summary>
	public QuestExecutionTreeDecorator_InvadeSystem()
	{
		this.InputCount = 1;
		this.InputGroundBattleOutcomeType = GroundBattleOutcomeType.Any;
	}

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
		// The outcome filter is stored as an attribute named InputOutcome rather than as an
		// element.
		this.InputGroundBattleOutcomeType = serializer.SerializeAttribute<GroundBattleOutcomeType>("InputOutcome", this.InputGroundBattleOutcomeType);
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		this.InputSystem = serializer.SerializeElement<QuestInputArgument>("InputSystem", this.InputSystem);
		this.InputNodeType = serializer.SerializeElement<QuestInputArgument>("InputNodeType", this.InputNodeType);
		this.InputVictimEmpire = serializer.SerializeElement<QuestInputArgument>("InputVictimEmpire", this.InputVictimEmpire);
		this.InputCount = serializer.SerializeElement<int>("InputCount", this.InputCount);
		this.OutputSystem = serializer.SerializeElement<QuestOutputArgument>("OutputSystem", this.OutputSystem);
		this.OutputVictimEmpire = serializer.SerializeElement<QuestOutputArgument>("OutputVictimEmpire", this.OutputVictimEmpire);
		this.invasionsCount = serializer.SerializeElement<int>("CurrentCount", this.invasionsCount);
		// The system GUID and attacker empire elements exist only from serialization version 1.
		// Data of version 0 does not read them, so they keep their default null, which disables
		// their filters.
		uint versionNumber = versionProvider.GetVersionNumber();
		if (versionNumber >= 1u)
		{
			this.InputSystemGUID = serializer.SerializeElement<QuestInputArgument>("InputSystemGUID", this.InputSystemGUID);
			this.InputAttackerEmpire = serializer.SerializeElement<QuestInputArgument>("InputAttackerEmpire", this.InputAttackerEmpire);
		}
	}

	public override bool Initialize(IQuestInitializationContext context)
	{
		if (!base.Initialize(context))
		{
			return false;
		}
		// Every argument is optional. Each one that is present is rebound to its quest variable by
		// name, and any one that fails to bind makes initialization fail.
		if (this.InputSystem != null)
		{
			this.InputSystem = new QuestInputArgument(this.InputSystem.VarName, context.RetrieveQuestVariableByName(this.InputSystem.VarName));
			if (!this.InputSystem.IsValid)
			{
				return false;
			}
		}
		if (this.InputSystemGUID != null)
		{
			this.InputSystemGUID = new QuestInputArgument(this.InputSystemGUID.VarName, context.RetrieveQuestVariableByName(this.InputSystemGUID.VarName));
			if (!this.InputSystemGUID.IsValid)
			{
				return false;
			}
		}
		if (this.InputNodeType != null)
		{
			this.InputNodeType = new QuestInputArgument(this.InputNodeType.VarName, context.RetrieveQuestVariableByName(this.InputNodeType.VarName));
			if (!this.InputNodeType.IsValid)
			{
				return false;
			}
		}
		if (this.InputAttackerEmpire != null)
		{
			this.InputAttackerEmpire = new QuestInputArgument(this.InputAttackerEmpire.VarName, context.RetrieveQuestVariableByName(this.InputAttackerEmpire.VarName));
			if (!this.InputAttackerEmpire.IsValid)
			{
				return false;
			}
		}
		if (this.InputVictimEmpire != null)
		{
			this.InputVictimEmpire = new QuestInputArgument(this.InputVictimEmpire.VarName, context.RetrieveQuestVariableByName(this.InputVictimEmpire.VarName));
			if (!this.InputVictimEmpire.IsValid)
			{
				return false;
			}
		}
		if (this.OutputVictimEmpire != null)
		{
			this.OutputVictimEmpire = new QuestOutputArgument(this.OutputVictimEmpire.VarName, context.RetrieveQuestVariableByName(this.OutputVictimEmpire.VarName));
			if (!this.OutputVictimEmpire.IsValid)
			{
				return false;
			}
		}
		if (this.OutputSystem != null)
		{
			this.OutputSystem = new QuestOutputArgument(this.OutputSystem.VarName, context.RetrieveQuestVariableByName(this.OutputSystem.VarName));
			if (!this.OutputSystem.IsValid)
			{
				return false;
			}
		}
		return true;
	}

	protected override QuestExecutionState Execute(IQuestExecutionContext context, EventGroundBattleOutcomeApplied e)
	{
		// Each configured filter below compares against the defending system. The first mismatch
		// returns Running, so the event is not counted.
		StarSystemNode defenderNode = e.GroundBattle.DefenderNode;
		Game.AssertNotNull(defenderNode);
		if (InputSystem != null)
		{
			StarSystemNode input = null;
			// The system variable may hold either a StarSystemNode or a ColonizedStarSystem; a
			// ColonizedStarSystem is reduced to its node before the comparison.
			if (!InputSystem.TryGetValue<StarSystemNode>(out input))
			{
				if (!InputSystem.TryGetValue<ColonizedStarSystem>(out var input2))
				{
					Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid input system !", context.QuestDefinition.Name, GetType().ToString());
					return QuestExecutionState.Running;
				}
				input = input2.Node;
			}
			if (defenderNode != input)
			{
				return QuestExecutionState.Running;
			}
		}
		if (InputSystemGUID != null)
		{
			if (!InputSystemGUID.TryGetValue<ulong>(out var input3))
			{
				Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid input system guid !", context.QuestDefinition.Name, GetType().ToString());
				return QuestExecutionState.Running;
			}
			IGameEntityRepositoryService service = Services.GetService<IGameEntityRepositoryService>();
			Game.AssertNotNull(service);
			// The GUID is resolved to a StarSystemNode through the entity repository. An unknown
			// GUID is logged and treated as a non-match.
			if (!service.TryGetValue<StarSystemNode>((GameEntityGUID)input3, out var result))
			{
				Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid input system guid !", context.QuestDefinition.Name, GetType().ToString());
				return QuestExecutionState.Running;
			}
			if (defenderNode != result)
			{
				return QuestExecutionState.Running;
			}
		}
		if (InputNodeType != null)
		{
			if (!InputNodeType.TryGetValue<string>(out var input4))
			{
				Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid system type !", context.QuestDefinition.Name, GetType().ToString());
			}
			if (!defenderNode.Type.Equals(input4))
			{
				return QuestExecutionState.Running;
			}
		}
		if (InputAttackerEmpire != null)
		{
			if (!InputAttackerEmpire.TryGetValue<Empire>(out var input5))
			{
				Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid attacker empire!", context.QuestDefinition.Name, GetType().ToString());
			}
			// The attacker filter compares against the event's empire, while the victim filter
			// below compares against the battle's defender empire.
			if (!e.Empire.Equals(input5))
			{
				return QuestExecutionState.Running;
			}
		}
		if (InputVictimEmpire != null)
		{
			if (!InputVictimEmpire.TryGetValue<Empire>(out var input6))
			{
				Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid system type !", context.QuestDefinition.Name, GetType().ToString());
			}
			if (!e.GroundBattle.DefenderEmpire.Equals(input6))
			{
				return QuestExecutionState.Running;
			}
		}
		switch (this.InputGroundBattleOutcomeType)
		{
		case GroundBattleOutcomeType.Capture:
			// Types are compared exactly, so subclasses of these outcome definitions do not match.
			// A null outcome fails Capture and Pillage but passes CaptureOrRaze.
			if (e.GroundBattleOutcomeDefinition == null || (e.GroundBattleOutcomeDefinition.GetType() != typeof(GroundBattleOutcomeCaptureDefinition) && e.GroundBattleOutcomeDefinition.GetType() != typeof(GroundBattleOutcomeCreateGhostDefinition)))
			{
				return QuestExecutionState.Running;
			}
			break;
		case GroundBattleOutcomeType.CaptureOrRaze:
			if (e.GroundBattleOutcomeDefinition != null && e.GroundBattleOutcomeDefinition.GetType() == typeof(GroundBattleOutcomeLootDefinition))
			{
				return QuestExecutionState.Running;
			}
			break;
		case GroundBattleOutcomeType.Pillage:
			if (e.GroundBattleOutcomeDefinition == null || e.GroundBattleOutcomeDefinition.GetType() != typeof(GroundBattleOutcomeLootDefinition))
			{
				return QuestExecutionState.Running;
			}
			break;
		}
		// The counter advances only after every filter passes. With an InputCount of 3, the first
		// two matching invasions return Running and the third returns Success. An InputCount of 0
		// or 1 succeeds on the first match.
		invasionsCount++;
		if (invasionsCount < InputCount)
		{
			return QuestExecutionState.Running;
		}
		// Outputs are written only on the completing invasion, and they take that invasion's
		// defender node and empire.
		if (OutputSystem != null && OutputSystem.IsValid)
		{
			OutputSystem.OutputVariable.Object = defenderNode;
		}
		if (OutputVictimEmpire != null && OutputVictimEmpire.IsValid)
		{
			// This stores the defender empire, the same empire that the victim filter above compares
			// against.
			OutputVictimEmpire.OutputVariable.Object = e.GroundBattle.DefenderEmpire;
		}
		return QuestExecutionState.Success;
	}

	public override void Reset()
	{
		// Clearing the counter means the node needs InputCount new matching invasions after a
		// reset.
		base.Reset();
		this.invasionsCount = 0;
	}
}
