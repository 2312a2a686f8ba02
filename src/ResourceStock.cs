using Cyrotor;

/// <summary>
/// An amount of a resource, named by the property that holds it.
/// </summary>
public class ResourceStock : IStock
{
	public ResourceStock(StaticString propertyName, float stock)
	{
		this.PropertyName = propertyName;
		this.Stock = stock;
	}

	public StaticString PropertyName { get; private set; }

	public StaticString ResourceName
	{
		get
		{
			return this.PropertyName;
		}
	}

	public float Stock { get; set; }
}
