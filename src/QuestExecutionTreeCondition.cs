using System.ComponentModel;
using System.Xml.Serialization;

using Cyrotor.Extensions;
using Cyrotor.Serialization;

using UnityEngine;

/// <summary>
/// Base for leaf nodes that test a game condition. Inverted and IsFailureCondition are only stored
/// and saved here.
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

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		// Does not call the base serializer, so only these two attributes are written for a
		// condition.
		this.Inverted = serializer.SerializeAttribute<bool>("Inverted", this.Inverted);
		this.IsFailureCondition = serializer.SerializeAttribute<bool>("IsFailureCondition", this.IsFailureCondition);
	}
}
