using Cyrotor.Serialization;

/// <summary>
/// Targets a game node, which is itself the local node.
/// </summary>
public class EntityActionContext_GameNode : EntityActionContext_IGameEntity, ILocalEntityActionContext
{
	public GameNode GameNode
	{
		get
		{
			return this.IGameEntity as GameNode;
		}
	}


	/**
	 * This constructor should never be called because it's only used to create instances when deserializing the
	 * object.
	 */ 
	public EntityActionContext_GameNode()
	{
	}


	public EntityActionContext_GameNode(GameNode node) : base(node)
	{
	}


	public GameNode GetGameNode()
	{
		return this.GameNode;
	}
}
