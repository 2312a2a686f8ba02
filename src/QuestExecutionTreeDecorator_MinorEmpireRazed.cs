using Cyrotor;
using Cyrotor.Serialization;
using System;
using System.ComponentModel;
using System.Xml.Serialization;

// Token: 0x020009BA RID: 2490
public class QuestExecutionTreeDecorator_MinorEmpireRazed : QuestExecutionTreeDecorator_EmpireEvent<EventMinorEmpireRazed>
{
	// Token: 0x170013A2 RID: 5026
	// (get) Token: 0x0600479C RID: 18332 RVA: 0x000F905C File Offset: 0x000F725C
	// (set) Token: 0x0600479D RID: 18333 RVA: 0x000F9064 File Offset: 0x000F7264
	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_MinorEmpire")]
	[DefaultValue(null)]
	public QuestInputArgument MinorEmpire { get; set; }

	// Token: 0x0600479E RID: 18334 RVA: 0x000F906D File Offset: 0x000F726D
	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		// The element name here is "MinorEmpire", not the XML name "Input_MinorEmpire". Renaming
		// it breaks saved quests.
		this.MinorEmpire = serializer.SerializeElement<QuestInputArgument>("MinorEmpire", this.MinorEmpire);
	}

	// Token: 0x0600479F RID: 18335 RVA: 0x000F9090 File Offset: 0x000F7290
	public override bool Initialize(IQuestInitializationContext context)
	{
		if (!base.Initialize(context))
		{
			return false;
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

	// Token: 0x060047A0 RID: 18336 RVA: 0x000F90F0 File Offset: 0x000F72F0
	protected override QuestExecutionState Execute(IQuestExecutionContext context, EventMinorEmpireRazed e)
	{
		// Only the razed faction is checked. The empire part of the event is left to the base
		// class.
		MinorEmpire minorEmpire = e.MinorEmpire;
		if (this.MinorEmpire != null)
		{
			Empire inputMinorEmpire = null;
			// On a failed lookup the target stays null, so no razed faction can match and the node
			// keeps waiting.
			if (!this.MinorEmpire.TryGetValue<Empire>(out inputMinorEmpire))
			{
				Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Input_MinorEmpire !", new object[]
				{
					context.QuestDefinition.Name,
					base.GetType().ToString()
				});
			}
			if (minorEmpire != inputMinorEmpire)
			{
				return QuestExecutionState.Running;
			}
		}
		// With no Input_MinorEmpire set, the destruction of any minor faction succeeds.
		return QuestExecutionState.Success;
	}
}
