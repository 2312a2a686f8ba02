using Cyrotor;
using Cyrotor.Serialization;

/// <summary>
/// Targets a curiosity and exposes its node for local checks.
/// </summary>
public class EntityActionContext_Curiosity : EntityActionContext_IGameEntity, ILocalEntityActionContext
{
	public Curiosity Curiosity
	{
		get
		{
			return this.IGameEntity as Curiosity;
		}
	}

	/**
	 * This constructor should never be called because it's only used to create instances when deserializing the
	 * object.
	 */ 
	public EntityActionContext_Curiosity()
	{
	}


	public EntityActionContext_Curiosity(Curiosity curiosity) : base(curiosity)
	{
	}


	public GameNode GetGameNode()
	{
		// Asserts that the cast succeeded before dereferencing.
		Game.AssertNotNull(this.Curiosity);
		return this.Curiosity.GetNode();
	}
}
