using Cyrotor.Serialization;

/// <summary>
/// Targets a planet, whose local node is its star system node.
/// </summary>
public class EntityActionContext_Planet : EntityActionContext_IGameEntity, ILocalEntityActionContext
{
	public Planet Planet
	{
		get
		{
			return this.IGameEntity as Planet;
		}
	}


	/**
	 * This constructor should never be called because it's only used to create instances when deserializing the
	 * object.
	 */ 
	public EntityActionContext_Planet()
	{
	}


	public EntityActionContext_Planet(Planet planet) : base(planet)
	{
	}


	public GameNode GetGameNode()
	{
		// Throws until Load has resolved the planet.
		return this.Planet.StarSystemNode;
	}
}
