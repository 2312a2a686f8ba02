/*
 * Completes when an empire event reports a mothership attached to a star system that matches the
 * optional system and system-type filters, and then publishes that system to any output variables.
 * Initialize binds each configured argument to its quest variable, and Execute reads or writes
 * those bound variables for each event. Both filters are checked before any output is written.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using System;
using System.ComponentModel;
using System.Xml.Serialization;

// Token: 0x020009B7 RID: 2487
[SerializationVersion(1u)]
public class QuestExecutionTreeDecorator_MothershipAttached : QuestExecutionTreeDecorator_EmpireEvent<EventMothershipAttached>
{
    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_System")]
    [DefaultValue(null)]
    public QuestInputArgument TargetSystem { get; set; }

    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_SystemType")]
    [DefaultValue(null)]
    public QuestInputArgument SystemType { get; set; }

    [XmlElement(Type = typeof(QuestOutputArgument), ElementName = "Output_StarSystem")]
    [DefaultValue(null)]
    public QuestOutputArgument OutputSystem { get; set; }

    // This added output argument in version 1.
    [XmlElement(Type = typeof(QuestOutputArgument), ElementName = "Output_ColonizedStarSystem")]
    [DefaultValue(null)]
    public QuestOutputArgument OutputColonizedStarSystem { get; set; }

	// Token: 0x06004776 RID: 18294 RVA: 0x000F8504 File Offset: 0x000F6704
	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		this.TargetSystem = serializer.SerializeElement<QuestInputArgument>("SystemName", this.TargetSystem);
		this.SystemType = serializer.SerializeElement<QuestInputArgument>("SystemType", this.SystemType);
		this.OutputSystem = serializer.SerializeElement<QuestOutputArgument>("ColonizedSystem", this.OutputSystem);
		// Data at version 0 has no ColonizedStarSystem element, so that element is only read or
		// written when the version is at least 1. Otherwise the property keeps its current value.
		uint versionNumber = versionProvider.GetVersionNumber();
		if (versionNumber >= 1u)
		{
			this.OutputColonizedStarSystem = serializer.SerializeElement<QuestOutputArgument>("ColonizedStarSystem", this.OutputColonizedStarSystem);
		}
	}

	// Token: 0x06004777 RID: 18295 RVA: 0x000F8580 File Offset: 0x000F6780
	public override bool Initialize(IQuestInitializationContext context)
	{
		if (!base.Initialize(context))
		{
			return false;
		}
		// Inputs and outputs are both rebound by VarName. Any one that resolves to an invalid
		// argument fails initialization, while unset ones stay null and are ignored in Execute.
		if (this.TargetSystem != null)
		{
			this.TargetSystem = new QuestInputArgument(this.TargetSystem.VarName, context.RetrieveQuestVariableByName(this.TargetSystem.VarName));
			if (!this.TargetSystem.IsValid)
			{
				return false;
			}
		}
		if (this.SystemType != null)
		{
			this.SystemType = new QuestInputArgument(this.SystemType.VarName, context.RetrieveQuestVariableByName(this.SystemType.VarName));
			if (!this.SystemType.IsValid)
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
		if (this.OutputColonizedStarSystem != null)
		{
			this.OutputColonizedStarSystem = new QuestOutputArgument(this.OutputColonizedStarSystem.VarName, context.RetrieveQuestVariableByName(this.OutputColonizedStarSystem.VarName));
			if (!this.OutputColonizedStarSystem.IsValid)
			{
				return false;
			}
		}
		return true;
	}

	// Token: 0x06004778 RID: 18296 RVA: 0x000F86AC File Offset: 0x000F68AC
	protected override QuestExecutionState Execute(IQuestExecutionContext context, EventMothershipAttached e)
	{
		ExploitedStarSystem exploitedStarSystem = e.ExploitedStarSystem;
		Game.AssertNotNull(exploitedStarSystem);
		if (this.TargetSystem != null)
		{
			StarSystemNode targetSystemNode = null;
			// If the lookup fails, the error is logged and targetSystemNode stays null, and the
			// comparison below still decides the result.
			if (!this.TargetSystem.TryGetValue<StarSystemNode>(out targetSystemNode))
			{
				Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid target system !", new object[]
				{
					context.QuestDefinition.Name,
					base.GetType().ToString()
				});
			}
			if (exploitedStarSystem.Node != targetSystemNode)
			{
				return QuestExecutionState.Running;
			}
		}
		if (this.SystemType != null)
		{
			string value = null;
			// If the lookup fails, the error is logged and value stays null for the comparison
			// with the node's type.
			if (!this.SystemType.TryGetValue<string>(out value))
			{
				Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid system type !", new object[]
				{
					context.QuestDefinition.Name,
					base.GetType().ToString()
				});
			}
			if (!exploitedStarSystem.Node.Type.Equals(value))
			{
				return QuestExecutionState.Running;
			}
		}
		// Outputs are written only after both filters pass, so a non-matching event leaves earlier
		// output values untouched. OutputSystem gets the system's node, while
		// OutputColonizedStarSystem gets the exploited system itself.
		if (this.OutputSystem != null && this.OutputSystem.IsValid)
		{
			this.OutputSystem.OutputVariable.Object = exploitedStarSystem.Node;
		}
		if (this.OutputColonizedStarSystem != null && this.OutputColonizedStarSystem.IsValid)
		{
			this.OutputColonizedStarSystem.OutputVariable.Object = exploitedStarSystem;
		}
		return QuestExecutionState.Success;
	}
}
