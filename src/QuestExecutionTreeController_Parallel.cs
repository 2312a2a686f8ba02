/*
 * Runs each child that hasn't yet succeeded on every event and merges their states by
 * CompletionPolicy. RunningNodes, saved with the quest, marks the children still to run;
 * Initialize fills it when absent and Reset restores it. First returns the first settled child's
 * state, Any succeeds on any success, and All fails on any failure. Without such a verdict the
 * controller succeeds once every child has succeeded, ignoring failure conditions that never held,
 * and MustReset may restart all children and run them again.
 */
using System.Xml.Serialization;

using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;

using UnityEngine;

public class QuestExecutionTreeController_Parallel : QuestExecutionTreeController
{
	[XmlIgnore]
	public bool[] RunningNodes { get; set; }

	[XmlAttribute("CompletionPolicy")]
	public QuestExecutionTreeCompletionPolicy CompletionPolicy { get; set; }

	public QuestExecutionTreeController_Parallel()
		: base()
	{
	}

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);

		CompletionPolicy = serializer.SerializeAttribute<QuestExecutionTreeCompletionPolicy>("CompletionPolicy", CompletionPolicy);
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);

		RunningNodes = serializer.SerializeElement<bool>("RunningNodes", RunningNodes);
	}

	public override bool Initialize(IQuestInitializationContext context)
	{
		// A saved array is kept so progress survives a reload; a fresh one marks every child as
		// running.
		if (RunningNodes == null || RunningNodes.Length == 0)
		{
			if (Children != null)
			{
				RunningNodes = new bool[Children.Length];
				for (int i = 0; i < RunningNodes.Length; i++)
				{
					RunningNodes[i] = true;
				}
			}
		}
		return base.Initialize(context);
	}

	public override QuestExecutionState Execute(IQuestExecutionContext context, GameEvent e)
	{
		QuestExecutionState state = QuestExecutionState.Running;
		if (Children != null)
		{
			for (int i = 0; i < Children.Length; i++)
			{
				if (this.RunningNodes[i])
				{
					// Apply turns the child's raw state into its verdict, so a failure condition
					// that doesn't hold yields Running.
					QuestExecutionState childState = QuestExecutionTreeCondition.Apply(this.Children[i], this.Children[i].Execute(context, e));
					if (childState == QuestExecutionState.Success)
					{
						// A succeeded child is skipped on later events, while a failed one stays
						// marked and runs again.
						this.RunningNodes[i] = false;
					}
					// Under First, the loop stops at the first child that isn't Running, and that
					// state becomes the controller's.
					if (this.CompletionPolicy == QuestExecutionTreeCompletionPolicy.First && childState != QuestExecutionState.Running)
					{
						state = childState;
						break;
					}
					if (this.CompletionPolicy == QuestExecutionTreeCompletionPolicy.Any && childState == QuestExecutionState.Success)
					{
						state = QuestExecutionState.Success;
					}
					else if (this.CompletionPolicy == QuestExecutionTreeCompletionPolicy.All && childState == QuestExecutionState.Failure)
					{
						state = QuestExecutionState.Failure;
					}
				}
			}
			if (state == QuestExecutionState.Running)
			{
				bool allSucceeded = true;
				// Example: child A has succeeded and child B is a failure condition still marked;
				// A is false and B is skipped, so the controller succeeds.
				for (int i = 0; i < RunningNodes.Length; i++)
				{
					// A failure condition that never held does not hold the objective back.
					if (RunningNodes[i] && !QuestExecutionTreeCondition.IsFailureConditionNode(this.Children[i]))
					{
						allSucceeded = false;
						break;
					}
				}
				if (allSucceeded)
				{
					state = QuestExecutionState.Success;
				}
			}
			if (this.MustReset(state))
			{
				this.Reset();
				// After the reset, the children run again with no event.
				return this.Execute(context, null);
			}
		}
		else
		{
			state = QuestExecutionState.Success;
		}
		return state;
	}

	public override void Reset()
	{
		// Children and RunningNodes must be non-null and of the same length here.
		for (int i = 0; i < this.Children.Length; i++)
		{
			this.Children[i].Reset();
			RunningNodes[i] = true;
		}
	}
}
