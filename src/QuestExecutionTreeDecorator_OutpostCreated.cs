using Cyrotor;
using Cyrotor.Serialization;
using System;
using System.ComponentModel;
using System.Xml.Serialization;

// Token: 0x020009B0 RID: 2480
public class QuestExecutionTreeDecorator_OutpostCreated : QuestExecutionTreeDecorator_EmpireEvent<EventOutpostCreated>
{
	// Token: 0x170012EE RID: 4846
	// (get) Token: 0x06004751 RID: 18257 RVA: 0x000F7956 File Offset: 0x000F5B56
	// (set) Token: 0x06004752 RID: 18258 RVA: 0x000F795E File Offset: 0x000F5B5E
	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Planet")]
	[DefaultValue(null)]
	public QuestInputArgument TargetPlanet { get; set; }

	// Token: 0x170012EF RID: 4847
	// (get) Token: 0x06004753 RID: 18259 RVA: 0x000F7967 File Offset: 0x000F5B67
	// (set) Token: 0x06004754 RID: 18260 RVA: 0x000F796F File Offset: 0x000F5B6F
	[XmlElement(Type = typeof(QuestOutputArgument), ElementName = "Output_StarSystem")]
	[DefaultValue(null)]
	public QuestOutputArgument OutputSystem { get; set; }

	// Token: 0x170012F0 RID: 4848
	// (get) Token: 0x06004755 RID: 18261 RVA: 0x000F7978 File Offset: 0x000F5B78
	// (set) Token: 0x06004756 RID: 18262 RVA: 0x000F7980 File Offset: 0x000F5B80
	[XmlElement(Type = typeof(QuestOutputArgument), ElementName = "Output_Planet")]
	[DefaultValue(null)]
	public QuestOutputArgument OutputPlanet { get; set; }

	// Token: 0x06004757 RID: 18263 RVA: 0x000F7989 File Offset: 0x000F5B89
	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		this.TargetPlanet = serializer.SerializeElement<QuestInputArgument>("TargetPlanet", this.TargetPlanet);
		this.OutputPlanet = serializer.SerializeElement<QuestOutputArgument>("OutputPlanet", this.OutputPlanet);
		this.OutputSystem = serializer.SerializeElement<QuestOutputArgument>("OutputSystem", this.OutputSystem);
	}

	// Token: 0x06004758 RID: 18264 RVA: 0x000F79D0 File Offset: 0x000F5BD0
	public override bool Initialize(IQuestInitializationContext context)
	{
		if (!base.Initialize(context))
		{
			return false;
		}
		if (this.TargetPlanet != null)
		{
			this.TargetPlanet = new QuestInputArgument(this.TargetPlanet.VarName, context.RetrieveQuestVariableByName(this.TargetPlanet.VarName));
			if (!this.TargetPlanet.IsValid)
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
		if (this.OutputPlanet != null)
		{
			this.OutputPlanet = new QuestOutputArgument(this.OutputPlanet.VarName, context.RetrieveQuestVariableByName(this.OutputPlanet.VarName));
			if (!this.OutputPlanet.IsValid)
			{
				return false;
			}
		}
		return true;
	}

	// Token: 0x06004759 RID: 18265 RVA: 0x000F7AD4 File Offset: 0x000F5CD4
	protected override QuestExecutionState Execute(IQuestExecutionContext context, EventOutpostCreated e)
	{
		ColonizedStarSystem colonizedStarSystem = e.ColonizedStarSystem;
		ColonizedPlanet colonizedPlanet = e.ColonizedPlanet;
		// Only the system is asserted non-null. colonizedPlanet is dereferenced below whenever
		// TargetPlanet or OutputPlanet is set.
		Game.AssertNotNull(colonizedStarSystem);
		if (this.TargetPlanet != null)
		{
			Planet targetPlanet = null;
			// If the lookup fails, targetPlanet stays null, so the comparison fails and the node
			// keeps waiting.
			if (!this.TargetPlanet.TryGetValue<Planet>(out targetPlanet))
			{
				Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid target planet !", new object[]
				{
					context.QuestDefinition.Name,
					base.GetType().ToString()
				});
			}
			if (colonizedPlanet.Planet != targetPlanet)
			{
				return QuestExecutionState.Running;
			}
		}
		if (this.OutputSystem != null && this.OutputSystem.IsValid)
		{
			// The output receives the system's node, not the ColonizedStarSystem, to match what
			// the other nodes put in Output_StarSystem.
			this.OutputSystem.OutputVariable.Object = colonizedStarSystem.Node;
		}
		if (this.OutputPlanet != null && this.OutputPlanet.IsValid)
		{
			this.OutputPlanet.OutputVariable.Object = colonizedPlanet.Planet;
		}
		return QuestExecutionState.Success;
	}
}
