/*
 * The base class for nodes that hold child nodes. Clone, Initialize and Reset each walk the
 * Children array, which may be null, and Repeat is saved with the node's attributes. Subclasses
 * pass a child's result to MustReset to learn whether to start over.
 */
using System.ComponentModel;
using System.Xml.Serialization;
using Cyrotor.Serialization;

/// <summary>
/// A node that runs child nodes. With Repeat set, it starts over each time its children succeed.
/// </summary>
public abstract class QuestExecutionTreeController : QuestExecutionTreeNode
{
	protected QuestExecutionTreeController()
	{
	}

	[XmlElement("Node")]
	public QuestExecutionTreeNode[] Children { get; set; }

	[XmlAttribute("Repeat")]
	[DefaultValue(false)]
	public bool Repeat { get; set; }

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
		this.Repeat = serializer.SerializeAttribute<bool>("Repeat", this.Repeat);
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		this.Children = serializer.SerializeElement<QuestExecutionTreeNode>("Children", this.Children);
	}

	public override QuestExecutionTreeNode Clone()
	{
		QuestExecutionTreeController clone = (QuestExecutionTreeController)base.Clone();
		if (this.Children != null)
		{
			// Each child is cloned in turn, because the MemberwiseClone in the base class would
			// otherwise share the Children array with the definition's tree.
			clone.Children = System.Array.ConvertAll(this.Children, child => child.Clone());
		}
		return clone;
	}

	public override bool Initialize(IQuestInitializationContext context)
	{
		if (!base.Initialize(context))
		{
			return false;
		}
		if (this.Children != null)
		{
			for (int index = 0; index < this.Children.Length; index++)
			{
				// Stops at the first child that fails, so the children after it stay unbound.
				if (!this.Children[index].Initialize(context))
				{
					return false;
				}
			}
		}
		return true;
	}

	public override void Reset()
	{
		base.Reset();
		if (this.Children != null)
		{
			for (int index = 0; index < this.Children.Length; index++)
			{
				this.Children[index].Reset();
			}
		}
	}

	protected bool MustReset(QuestExecutionState state)
	{
		// Running and Failure never ask for a reset, even with Repeat set.
		return this.Repeat && state == QuestExecutionState.Success;
	}
}
