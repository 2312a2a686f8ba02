/*
 * Holds one resource amount and serializes both values as attributes, converting the name between
 * StaticString and string.
 */
using Cyrotor;
using Cyrotor.Serialization;

/// <summary>
/// An amount of one resource per turn.
/// </summary>
public class ResourceIncomeItem : ISerializable
{
	public ResourceIncomeItem(StaticString resourceDefinitionName, float amount)
	{
		this.ResourceDefinitionName = resourceDefinitionName;
		this.Amount = amount;
	}

	// For serialization
	public ResourceIncomeItem()
	{
	}

	public StaticString ResourceDefinitionName { get; private set; }

	public float Amount { get; set; }

	public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		// Null maps to null in both directions, so a missing name is never turned into a
		// StaticString.
		string name = (this.ResourceDefinitionName == null) ? null : this.ResourceDefinitionName.ToString();
		name = serializer.SerializeAttribute<string>("Resource", name);
		this.ResourceDefinitionName = (name == null) ? null : new StaticString(name);
		this.Amount = serializer.SerializeAttribute<float>("Amount", this.Amount);
	}

	public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
	}
}
