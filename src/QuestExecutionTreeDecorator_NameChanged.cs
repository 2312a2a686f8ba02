using Cyrotor;
using Cyrotor.Serialization;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;

// Token: 0x020009B9 RID: 2489
public class QuestExecutionTreeDecorator_NameChanged : QuestExecutionTreeDecorator<EventLocalizedNameChanged>
{
	// Token: 0x17001389 RID: 5001
	// (get) Token: 0x0600476A RID: 18282 RVA: 0x000F8184 File Offset: 0x000F6384
	// (set) Token: 0x0600476B RID: 18283 RVA: 0x000F818C File Offset: 0x000F638C
	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Entities")]
	[DefaultValue(null)]
	public QuestInputArgument Entities { get; set; }

	// Token: 0x0600476C RID: 18284 RVA: 0x000F8195 File Offset: 0x000F6395
	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		this.Entities = serializer.SerializeElement<QuestInputArgument>("Entities", this.Entities);
	}

	// Token: 0x0600476D RID: 18285 RVA: 0x000F81B8 File Offset: 0x000F63B8
	public override bool Initialize(IQuestInitializationContext context)
	{
		if (!base.Initialize(context))
		{
			return false;
		}
		if (this.Entities != null)
		{
			this.Entities = new QuestInputArgument(this.Entities.VarName, context.RetrieveQuestVariableByName(this.Entities.VarName));
			if (!this.Entities.IsValid)
			{
				return false;
			}
		}
		return true;
	}

	// Token: 0x0600476E RID: 18286 RVA: 0x000F8218 File Offset: 0x000F6418
	protected override QuestExecutionState Execute(IQuestExecutionContext context, EventLocalizedNameChanged e)
	{
		// With no Entities input, any rename of any entity completes the node.
		if (this.Entities != null)
		{
			IEnumerable<ILocalizedNameProvider> enumerable;
			// Here a failed lookup returns at once, because the loop below needs the list.
			if (!this.Entities.TryGetEnumerableValue<ILocalizedNameProvider>(out enumerable))
			{
				Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Entities !", new object[]
				{
					context.QuestDefinition.Name,
					base.GetType().ToString()
				});
				return QuestExecutionState.Running;
			}
			bool found = false;
			foreach (ILocalizedNameProvider localizedNameProvider in enumerable)
			{
				// Entities are compared by reference, so only the same provider instance counts as
				// a match.
				if (e.LocalizedNameProvider == localizedNameProvider)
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
		return QuestExecutionState.Success;
	}
}
