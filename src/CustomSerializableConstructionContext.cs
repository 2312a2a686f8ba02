using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;

/// <summary>
/// A construction context that stands for another one (a colonized star system) while naming the entity the
/// construction is for (a planet, ...): costs and stocks are those of the inner context, the GUID is the
/// target's (the completion handlers look the planet up by the construction context's GUID).
/// </summary>
public class CustomSerializableConstructionContext : IConstructibleContext
{
	public CustomSerializableConstructionContext(IConstructibleContext context, IGameEntity target)
	{
		this.Context = context;
		this.Target = target;
	}

	public IConstructibleContext Context { get; private set; }

	public IGameEntity Target { get; private set; }

	public GameEntityGUID GUID
	{
		get
		{
			return this.Target.GUID;
		}
	}

	public StaticString[] ConstructibleCategories
	{
		get
		{
			return this.Context.ConstructibleCategories;
		}
	}

	public Empire Empire
	{
		get
		{
			return this.Context.Empire;
		}
	}

	public SimulationObject SimulationObject
	{
		get
		{
			return this.Context.SimulationObject;
		}
	}

	public SimulationObject StockLocationSimulationObject
	{
		get
		{
			return this.Context.StockLocationSimulationObject;
		}
	}

	public IGameEntity StockLocation
	{
		get
		{
			return this.Context.StockLocation;
		}
	}
}
