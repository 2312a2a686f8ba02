/*
 * Runs children in order, going on to the next only when the current one succeeds and stopping at
 * any other state, so a later event resumes at the child that stopped the run. That child's index
 * is saved as the Index attribute. With no children, or once past the last one, the sequence
 * reports Success.
 */
using System;
using System.Xml.Serialization;

using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;

using UnityEngine;

public class QuestExecutionTreeController_Sequence : QuestExecutionTreeController
{
	[XmlIgnore]
	private int index;

	public QuestExecutionTreeController_Sequence()
		: base()
	{
	}

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
		index = serializer.SerializeAttribute<int>("Index", index);
	}

	public override QuestExecutionState Execute(IQuestExecutionContext context, GameEvent e)
	{
		QuestExecutionState state = QuestExecutionState.Success;
		if (this.Children != null)
		{
			while (this.index >= 0 && this.index < this.Children.Length)
			{
				state = QuestExecutionTreeCondition.Apply(this.Children[this.index], this.Children[this.index].Execute(context, e));
				if (GameManager.Preferences.QuestVerboseMode)
				{
					StaticString stepName = context.CurrentStepName;
					string eventName = (e == null) ? "no event" : e.ToString();
					Quest.Log("[Quests] {0}'s {1}'s {2} (#{3}) execution for {4} resulted in state {5}", new object[]
					{
						context.QuestDefinition.Name,
						stepName,
						this.Children[this.index].GetType(),
						index,
						eventName,
						state
					});
				}
				// Running or Failure halts the sequence at this child without advancing index.
				if (state != QuestExecutionState.Success)
				{
					break;
				}
				this.index++;
			}
		}
		if (this.MustReset(state))
		{
			this.Reset();
			// After a reset, the sequence restarts from the first child with no event.
			return this.Execute(context, null);
		}
		return state;
	}

	public override void Reset()
	{
		base.Reset();
		this.index = 0;
	}
}
