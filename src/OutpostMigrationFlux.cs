/*
 * Models one outpost's migration link as a simulation child of the destination system. The naming
 * constructor applies the class descriptor, Load attaches the object under its destination,
 * Release detaches it, and EndTurn adds the net growth to the stock. The properties read modified
 * values but write base values, so a value just set can read back differently once modifiers
 * apply.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

/// <summary>
/// The growth an outpost receives from the colony it migrates from: a child of the outpost's
/// simulation object that stocks the net migration growth each turn.
/// </summary>
public class OutpostMigrationFlux : SimulationObjectWrapper
{
	public static readonly StaticString ClassOutpostMigrationFlux = new StaticString("ClassOutpostMigrationFlux");

	public OutpostMigrationFlux(ColonizedStarSystem destination)
		: base(new StaticString("OutpostMigrationFlux#" + destination.GUID))
	{
		this.Destination = destination;
		SimulationDescriptor classDescriptor;
		IDatabase<SimulationDescriptor> database = Databases.GetDatabase<SimulationDescriptor>(false);
		// The class descriptor is added only when the database holds it; otherwise construction
		// still completes without it.
		if (database != null && database.TryGetValue(OutpostMigrationFlux.ClassOutpostMigrationFlux, out classDescriptor))
		{
			this.AddDescriptor(classDescriptor, true);
		}
	}

	public OutpostMigrationFlux()
	{
	}

	public ColonizedStarSystem Source { get; private set; }

	public ColonizedStarSystem Destination { get; private set; }

	public float TurnsBeforeAutomatedShipRequest
	{
		get
		{
			return this.GetPropertyValue(SimulationProperties.OutpostMigrationFlux.TurnsBeforeAutomatedShipRequest);
		}

		set
		{
			this.SetPropertyBaseValue(SimulationProperties.OutpostMigrationFlux.TurnsBeforeAutomatedShipRequest, value);
		}
	}

	public float SystemOutpostMigrationGrowthStock
	{
		get
		{
			return this.GetPropertyValue(SimulationProperties.OutpostMigrationFlux.SystemOutpostMigrationGrowthStock);
		}

		set
		{
			this.SetPropertyBaseValue(SimulationProperties.OutpostMigrationFlux.SystemOutpostMigrationGrowthStock, value);
		}
	}

	public void Load(ColonizedStarSystem source, ColonizedStarSystem destination)
	{
		// Detaching from a previous, different destination first keeps the object from staying a
		// child of the old one.
		if (this.Destination != null && this.Destination != destination)
		{
			this.Destination.RemoveChild(this);
		}

		this.Source = source;
		this.Destination = destination;
		if (destination != null)
		{
			destination.AddChild(this);
			// The destination is refreshed at once so its values take in the new child.
			destination.Refresh(false);
		}
	}

	public void Release()
	{
		if (this.Destination != null)
		{
			this.Destination.RemoveChild(this);
		}

		this.Source = null;
		this.Destination = null;
	}

	// Stocks this turn's net migration growth.
	public void EndTurn()
	{
		// The stock's base value is read, not its modified value, so modifiers on the stock are
		// not folded into it. For example, base 4 plus net growth 1.5 stores 5.5.
		float stock = this.GetPropertyBaseValue(SimulationProperties.OutpostMigrationFlux.SystemOutpostMigrationGrowthStock);
		float growth = this.GetPropertyValue(SimulationProperties.OutpostMigrationFlux.NetSystemOutpostMigrationGrowth);
		this.SetPropertyBaseValue(SimulationProperties.OutpostMigrationFlux.SystemOutpostMigrationGrowthStock, stock + growth);
		this.Refresh(false);
	}
}
