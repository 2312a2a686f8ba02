/*
 * Ties a curiosity to a colonized system for the construction queue. The curiosity supplies the
 * identity, while the empire, categories, stock and simulation objects all come from the system.
 */
using Cyrotor;
using Cyrotor.Unity.Game;

/// <summary>
/// Where a planet curiosity expedition is built: the colonized system it is paid from and the
/// curiosity it searches.
/// </summary>
public class PlanetCuriosityExpeditionContext : IConstructibleContext
{
	public PlanetCuriosityExpeditionContext(ColonizedStarSystem colonizedStarSystem, Curiosity curiosity)
	{
		this.ColonizedStarSystem = colonizedStarSystem;
		this.Curiosity = curiosity;
	}

	public ColonizedStarSystem ColonizedStarSystem { get; private set; }

	public Curiosity Curiosity { get; private set; }

	public Empire Empire
	{
		get
		{
			return this.ColonizedStarSystem.Empire;
		}
	}

	/// <summary>
	/// The context's GUID is the curiosity's, not the system's.
	/// </summary>
	public GameEntityGUID GUID
	{
		get
		{
			return this.Curiosity.GUID;
		}
	}

	public StaticString[] ConstructibleCategories
	{
		get
		{
			// The categories are those the system reports through its IConstructibleContext view.
			return ((IConstructibleContext)this.ColonizedStarSystem).ConstructibleCategories;
		}
	}

	public IGameEntity StockLocation
	{
		get
		{
			return this.ColonizedStarSystem;
		}
	}

	public Cyrotor.Unity.Simulation.SimulationObject SimulationObject
	{
		get
		{
			return this.ColonizedStarSystem.SimulationObject;
		}
	}

	/// <summary>
	/// Stock is read from the same system simulation object that SimulationObject returns.
	/// </summary>
	public Cyrotor.Unity.Simulation.SimulationObject StockLocationSimulationObject
	{
		get
		{
			return this.ColonizedStarSystem.SimulationObject;
		}
	}
}
