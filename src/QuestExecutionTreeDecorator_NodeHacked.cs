using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;

// Token: 0x020009B6 RID: 2486
[SerializationVersion(1u)]
public class QuestExecutionTreeDecorator_NodeHacked : QuestExecutionTreeDecorator_EmpireEvent<EventHackingOperationNodeStepComplete>
{
	// Token: 0x06004768 RID: 18280 RVA: 0x000F7E0A File Offset: 0x000F600A
	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
		// The node filter has no version gate. The operation filter exists only from version 1 on,
		// so older data keeps the None default.
		this.FilteringRule = serializer.SerializeAttribute<QuestExecutionTreeDecorator_NodeHacked.NodeFilteringRule>("FilteringRule", this.FilteringRule);
		uint versionNumber = versionProvider.GetVersionNumber();
		if (versionNumber >= 1u)
		{
			this.OperationFilteringRule = serializer.SerializeAttribute<HackingOperationFilteringRule>("OperationFilteringRule", this.OperationFilteringRule);
		}
	}

	// Token: 0x170012F6 RID: 4854
	// (get) Token: 0x06004769 RID: 18281 RVA: 0x000F7E3E File Offset: 0x000F603E
	// (set) Token: 0x0600476A RID: 18282 RVA: 0x000F7E46 File Offset: 0x000F6046
	[XmlAttribute(Type = typeof(QuestExecutionTreeDecorator_NodeHacked.NodeFilteringRule), AttributeName = "NodeFilter")]
	[DefaultValue(QuestExecutionTreeDecorator_NodeHacked.NodeFilteringRule.None)]
	public QuestExecutionTreeDecorator_NodeHacked.NodeFilteringRule FilteringRule { get; set; }

	// Token: 0x170012F7 RID: 4855
	// (get) Token: 0x0600476B RID: 18283 RVA: 0x000F7E4F File Offset: 0x000F604F
	// (set) Token: 0x0600476C RID: 18284 RVA: 0x000F7E57 File Offset: 0x000F6057
	[XmlAttribute(Type = typeof(HackingOperationFilteringRule), AttributeName = "HackingOperationFilter")]
	[DefaultValue(HackingOperationFilteringRule.None)]
	public HackingOperationFilteringRule OperationFilteringRule { get; set; }

	// Token: 0x170012F8 RID: 4856
	// (get) Token: 0x0600476D RID: 18285 RVA: 0x000F7E60 File Offset: 0x000F6060
	// (set) Token: 0x0600476E RID: 18286 RVA: 0x000F7E68 File Offset: 0x000F6068
	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Nodes")]
	[DefaultValue(null)]
	public QuestInputArgument TargetNodes { get; set; }

	// Token: 0x170012F9 RID: 4857
	// (get) Token: 0x0600476F RID: 18287 RVA: 0x000F7E71 File Offset: 0x000F6071
	// (set) Token: 0x06004770 RID: 18288 RVA: 0x000F7E79 File Offset: 0x000F6079
	[XmlElement(Type = typeof(QuestOutputArgument), ElementName = "Output_ColonizedStarSystem")]
	[DefaultValue(null)]
	public QuestOutputArgument OutputColonizedStarSystem { get; set; }

	// Token: 0x170012FA RID: 4858
	// (get) Token: 0x06004771 RID: 18289 RVA: 0x000F7E82 File Offset: 0x000F6082
	// (set) Token: 0x06004772 RID: 18290 RVA: 0x000F7E8A File Offset: 0x000F608A
	[XmlElement(Type = typeof(QuestOutputArgument), ElementName = "Output_ColonyEmpire")]
	[DefaultValue(null)]
	public QuestOutputArgument OutputColonyEmpire { get; set; }

	// Token: 0x06004773 RID: 18291 RVA: 0x000F7E93 File Offset: 0x000F6093
	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		this.TargetNodes = serializer.SerializeElement<QuestInputArgument>("TargetNode", this.TargetNodes);
		this.OutputColonizedStarSystem = serializer.SerializeElement<QuestOutputArgument>("OutputColonizedStarSystem", this.OutputColonizedStarSystem);
		this.OutputColonyEmpire = serializer.SerializeElement<QuestOutputArgument>("ColonyEmpire", this.OutputColonyEmpire);
	}

	// Token: 0x06004777 RID: 18295 RVA: 0x000F7EE0 File Offset: 0x000F60E0
	public override bool Initialize(IQuestInitializationContext context)
	{
		if (!base.Initialize(context))
		{
			return false;
		}
		if (this.TargetNodes != null)
		{
			this.TargetNodes = new QuestInputArgument(this.TargetNodes.VarName, context.RetrieveQuestVariableByName(this.TargetNodes.VarName));
			if (!this.TargetNodes.IsValid)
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
		if (this.OutputColonyEmpire != null)
		{
			this.OutputColonyEmpire = new QuestOutputArgument(this.OutputColonyEmpire.VarName, context.RetrieveQuestVariableByName(this.OutputColonyEmpire.VarName));
			if (!this.OutputColonyEmpire.IsValid)
			{
				return false;
			}
		}
		return true;
	}

	// Token: 0x06004778 RID: 18296 RVA: 0x000F8010 File Offset: 0x000F6210
	protected override QuestExecutionState Execute(IQuestExecutionContext context, EventHackingOperationNodeStepComplete e)
	{
		GameNode gameNode = e.GameNode;
		Game.AssertNotNull(gameNode);
		if (this.TargetNodes != null)
		{
			IEnumerable<GameNode> enumerable;
			// If the lookup fails, the event is ignored and the decorator keeps running.
			if (!this.TargetNodes.TryGetEnumerableValue<GameNode>(out enumerable))
			{
				Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Input_Nodes !", new object[]
				{
					context.QuestDefinition.Name,
					base.GetType().ToString()
				});
				return QuestExecutionState.Running;
			}
			bool found = false;
			foreach (GameNode targetNode in enumerable)
			{
				if (targetNode == gameNode)
				{
					found = true;
					break;
				}
			}
			if (!found)
			{
				return QuestExecutionState.Running;
			}
		}
		// OnlyHackTarget accepts only the operation's final target node, and OnlyHackWaypoint
		// accepts only the intermediate nodes. None accepts both.
		switch (this.FilteringRule)
		{
		case QuestExecutionTreeDecorator_NodeHacked.NodeFilteringRule.OnlyHackTarget:
			if (gameNode.NodePosition != e.TargetNodePosition)
			{
				return QuestExecutionState.Running;
			}
			break;
		case QuestExecutionTreeDecorator_NodeHacked.NodeFilteringRule.OnlyHackWaypoint:
			if (gameNode.NodePosition == e.TargetNodePosition)
			{
				return QuestExecutionState.Running;
			}
			break;
		}
		// The trace flag divides operations into regular and trace, and None accepts both kinds.
		switch (this.OperationFilteringRule)
		{
		case HackingOperationFilteringRule.OnlyRegular:
			if (e.IsTraceOperation)
			{
				return QuestExecutionState.Running;
			}
			break;
		case HackingOperationFilteringRule.OnlyTrace:
			if (!e.IsTraceOperation)
			{
				return QuestExecutionState.Running;
			}
			break;
		}
		if (this.OutputColonyEmpire != null && this.OutputColonyEmpire.IsValid)
		{
			IColonizedStarSystemRepositoryService service = Services.GetService<IColonizedStarSystemRepositoryService>();
			Game.AssertNotNull(service);
			ColonizedStarSystem colonizedStarSystem;
			// A hacked node with no colony at its position still succeeds, and the output is
			// simply left unset.
			if (service.TryGetColony(gameNode.NodePosition, out colonizedStarSystem))
			{
				this.OutputColonyEmpire.OutputVariable.Object = colonizedStarSystem.Empire;
			}
		}
		if (this.OutputColonizedStarSystem != null && this.OutputColonizedStarSystem.IsValid)
		{
			IColonizedStarSystemRepositoryService service2 = Services.GetService<IColonizedStarSystemRepositoryService>();
			Game.AssertNotNull(service2);
			ColonizedStarSystem colonizedStarSystem2;
			if (service2.TryGetColony(gameNode.NodePosition, out colonizedStarSystem2))
			{
				this.OutputColonizedStarSystem.OutputVariable.Object = colonizedStarSystem2;
			}
		}
		return QuestExecutionState.Success;
	}

	// Token: 0x020009B7 RID: 2487
	public enum NodeFilteringRule
	{
		// Token: 0x04002AE8 RID: 10984
		None,
		// Token: 0x04002AE9 RID: 10985
		OnlyHackTarget,
		// Token: 0x04002AEA RID: 10986
		OnlyHackWaypoint
	}
}
