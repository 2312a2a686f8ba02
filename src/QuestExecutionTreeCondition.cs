using System.ComponentModel;
using System.Xml.Serialization;

using Cyrotor.Extensions;
using Cyrotor.Serialization;

using UnityEngine;

/// <summary>
/// Base for leaf nodes that test a game condition. Inverted turns the test over; a failure
/// condition fails its objective while it holds and keeps it running otherwise.
/// </summary>
public abstract class QuestExecutionTreeCondition : QuestExecutionTreeNode
{
	[XmlAttribute("Inverted")]
	[DefaultValue(false)]
	public bool Inverted { get; set; }

	[XmlAttribute("IsFailureCondition")]
	[DefaultValue(false)]
	public bool IsFailureCondition { get; set; }

	protected QuestExecutionTreeCondition()
		: base()
	{
	}

	/// <summary>
	/// The state a controller takes from the child: the test's own state with Inverted and
	/// IsFailureCondition applied; other nodes' states are left as they are.
	/// </summary>
	public static QuestExecutionState Apply(QuestExecutionTreeNode node, QuestExecutionState state)
	{
		QuestExecutionTreeCondition condition = node as QuestExecutionTreeCondition;
		if (condition == null || state == QuestExecutionState.Running)
		{
			return state;
		}
		bool holds = (state == QuestExecutionState.Success) != condition.Inverted;
		if (condition.IsFailureCondition)
		{
			return holds ? QuestExecutionState.Failure : QuestExecutionState.Running;
		}
		return holds ? QuestExecutionState.Success : QuestExecutionState.Failure;
	}

	public static bool IsFailureConditionNode(QuestExecutionTreeNode node)
	{
		QuestExecutionTreeCondition condition = node as QuestExecutionTreeCondition;
		return condition != null && condition.IsFailureCondition;
	}

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		// Does not call the base serializer, so only these two attributes are written for a
		// condition.
		this.Inverted = serializer.SerializeAttribute<bool>("Inverted", this.Inverted);
		this.IsFailureCondition = serializer.SerializeAttribute<bool>("IsFailureCondition", this.IsFailureCondition);
	}
}
