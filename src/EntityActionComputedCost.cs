using Cyrotor;
using Cyrotor.Serialization;

/// <summary>
/// A cost an entity action computed when it started (a resource and an amount), kept so that the
/// action pays or refunds the same amount later.
/// </summary>
public class EntityActionComputedCost : ISerializable
{
	public EntityActionComputedCost()
	{
	}

	public EntityActionComputedCost(StaticString resourceName, float value)
	{
		this.ResourceName = resourceName;
		this.Value = value;
	}

	public StaticString ResourceName { get; private set; }

	public float Value { get; private set; }

	public virtual void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		string resourceName = serializer.SerializeAttribute<string>("ResourceName", (this.ResourceName != null) ? this.ResourceName.ToString() : null);
		this.ResourceName = (resourceName != null) ? new StaticString(resourceName) : null;
		this.Value = serializer.SerializeAttribute<float>("Value", this.Value);
	}

	public virtual void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
	}
}
