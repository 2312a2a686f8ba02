using Cyrotor;
using Cyrotor.Unity.Simulation;

/// <summary>
/// An amount of one resource put into a construction (or an operation), and the object it was
/// taken from when known.
/// </summary>
public class ConstructionResourceStock : IStock
{
	public ConstructionResourceStock(StaticString propertyName, float stock)
	{
		this.PropertyName = propertyName;
		this.Stock = stock;
	}

	public ConstructionResourceStock(StaticString propertyName, SimulationObjectWrapper owner)
	{
		this.PropertyName = propertyName;
		this.Owner = owner;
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

	/// <summary>
	/// The object the stock was taken from (e.g. the empire paying), when there is one.
	/// </summary>
	public SimulationObjectWrapper Owner { get; private set; }
}
