using Cyrotor;
using Cyrotor.Serialization;
using System;
using System.ComponentModel;
using System.Xml.Serialization;

// Token: 0x020009BC RID: 2492
public class QuestExecutionTreeDecorator_MinorEmpireIntegrated : QuestExecutionTreeDecorator_EmpireEvent<EventMinorEmpireIntegrated>
{
	// Token: 0x1700139E RID: 5022
	// (get) Token: 0x06004788 RID: 18312 RVA: 0x000F8C19 File Offset: 0x000F6E19
	// (set) Token: 0x06004789 RID: 18313 RVA: 0x000F8C21 File Offset: 0x000F6E21
	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_MajorEmpire")]
	[DefaultValue(null)]
	public QuestInputArgument MajorEmpire { get; set; }

	// Token: 0x1700139F RID: 5023
	// (get) Token: 0x0600478A RID: 18314 RVA: 0x000F8C2A File Offset: 0x000F6E2A
	// (set) Token: 0x0600478B RID: 18315 RVA: 0x000F8C32 File Offset: 0x000F6E32
	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_MinorEmpire")]
	[DefaultValue(null)]
	public QuestInputArgument MinorEmpire { get; set; }

	// Token: 0x0600478E RID: 18318 RVA: 0x000F8C3D File Offset: 0x000F6E3D
	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		// Base state is written before this node's inputs, so the element order must stay the same
		// for reading and writing to line up.
		base.SerializeElements(serializer, versionProvider);
		this.MajorEmpire = serializer.SerializeElement<QuestInputArgument>("MajorEmpire", this.MajorEmpire);
		this.MinorEmpire = serializer.SerializeElement<QuestInputArgument>("MinorEmpire", this.MinorEmpire);
	}

	// Token: 0x0600478F RID: 18319 RVA: 0x000F8C74 File Offset: 0x000F6E74
	public override bool Initialize(IQuestInitializationContext context)
	{
		if (!base.Initialize(context))
		{
			return false;
		}
		if (this.MajorEmpire != null)
		{
			// The scripted argument only carries a variable name, so it is rebuilt here around the
			// live quest variable with that name.
			this.MajorEmpire = new QuestInputArgument(this.MajorEmpire.VarName, context.RetrieveQuestVariableByName(this.MajorEmpire.VarName));
			if (!this.MajorEmpire.IsValid)
			{
				return false;
			}
		}
		if (this.MinorEmpire != null)
		{
			this.MinorEmpire = new QuestInputArgument(this.MinorEmpire.VarName, context.RetrieveQuestVariableByName(this.MinorEmpire.VarName));
			if (!this.MinorEmpire.IsValid)
			{
				return false;
			}
		}
		return true;
	}

	// Token: 0x06004790 RID: 18320 RVA: 0x000F8CF8 File Offset: 0x000F6EF8
	protected override QuestExecutionState Execute(IQuestExecutionContext context, EventMinorEmpireIntegrated e)
	{
		Empire empire = e.Empire as Empire;
		MinorEmpire integratedMinorEmpire = e.IntegratedMinorEmpire;
		// A missing input means any major empire matches, and a non-null input narrows the match.
		if (this.MajorEmpire != null)
		{
			Empire inputMajorEmpire = null;
			// A failed lookup is logged, not fatal: inputMajorEmpire stays null, so the comparison
			// below fails and the node keeps waiting.
			if (!this.MajorEmpire.TryGetValue<Empire>(out inputMajorEmpire))
			{
				Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Input_MajorEmpire !", new object[]
				{
					context.QuestDefinition.Name,
					base.GetType().ToString()
				});
			}
			if (empire != inputMajorEmpire)
			{
				return QuestExecutionState.Running;
			}
		}
		// The same rule applies to the minor input: when it is absent, any absorbed minor faction
		// matches.
		if (this.MinorEmpire != null)
		{
			Empire inputMinorEmpire = null;
			if (!this.MinorEmpire.TryGetValue<Empire>(out inputMinorEmpire))
			{
				Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Input_MinorEmpire !", new object[]
				{
					context.QuestDefinition.Name,
					base.GetType().ToString()
				});
			}
			if (integratedMinorEmpire != inputMinorEmpire)
			{
				return QuestExecutionState.Running;
			}
		}
		// All inputs that were set matched, so this event completes the node.
		return QuestExecutionState.Success;
	}
}
