using Cyrotor.Serialization;

/// <summary>
/// Targets a colonized star system. It resolves through the stored entity, so the typed property is
/// null until Load has run.
/// </summary>
public class EntityActionContext_ColonizedStarSystem : EntityActionContext_IGameEntity, ILocalEntityActionContext
{
	public ColonizedStarSystem ColonizedStarSystem
	{
		get
		{
			return this.IGameEntity as ColonizedStarSystem;
		}
	}

	/**
	 * This constructor should never be called because it's only used to create instances when deserializing the
	 * object.
	 */ 
	public EntityActionContext_ColonizedStarSystem()
	{
	}


	public EntityActionContext_ColonizedStarSystem(ColonizedStarSystem colonizedStarSystem) : base(colonizedStarSystem)
	{
	}


	public GameNode GetGameNode()
	{
		// Throws if the entity is missing or is not a ColonizedStarSystem.
		return this.ColonizedStarSystem.Node;
	}
}
