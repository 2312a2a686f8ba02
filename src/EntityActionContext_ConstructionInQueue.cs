using Cyrotor.Serialization;

/// <summary>
/// Targets a construction in a queue. The GUID is resolved by the base Load.
/// </summary>
public class EntityActionContext_ConstructionInQueue : EntityActionContext_IGameEntity
{
	public Construction Construction
	{
		get
		{
			return this.IGameEntity as Construction;
		}
	}

	/**
	 * This constructor should never be called because it's only used to create instances when deserializing the
	 * object.
	 */ 
	public EntityActionContext_ConstructionInQueue()
	{
	}


	public EntityActionContext_ConstructionInQueue(Construction construction) : base(construction)
	{
	}
}
