using Cyrotor;
using Cyrotor.Path;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;

/// <summary>
/// The garrison a star system or another entity keeps its docked ships in.
/// </summary>
public class Hangar : Garrison, ILocalManpowerHolder
{
	private float localManpowerStock;

	// For the serializer, which reads the GUID.
	private Hangar() : this(GameEntityGUID.Zero)
	{
	}

	public Hangar(GameEntityGUID guid) : base(guid, new StaticString("Hangar#" + guid), ModifierForwardType.Default)
	{
	}

	public SimulationObjectWrapper OwnerEntity { get; set; }

	public float GetLocalManpowerStock()
	{
		return this.localManpowerStock;
	}

	// As in a fleet, the ships' manpower bounds the stock.
	public float GetMaximumLocalManpower()
	{
		return this.GetPropertyValue(SimulationProperties.Fleet.ShipManpowerStock);
	}

	public void SetLocalManpowerStock(float localManpower)
	{
		this.localManpowerStock = System.Math.Max(0f, System.Math.Min(localManpower, this.GetMaximumLocalManpower()));
	}
}
