using System.Collections;
using System.Collections.Generic;
using Cyrotor.Unity.Game;
using UnityEngine;

/// <summary>
/// Base of the components that show a game entity in the galaxy view; an ignited entity can be found
/// again from its game entity until it is released.
/// </summary>
public class GalaxyEntity : MonoBehaviour
{
	private static readonly Dictionary<GameEntityGUID, GalaxyEntity> galaxyEntities = new Dictionary<GameEntityGUID, GalaxyEntity>();

	public enum UnbindType
	{
		Destroy,
		Recycle
	}

	public IGameEntity GameEntity { get; private set; }

	public static GalaxyEntity GetGalaxyEntity(IGameEntity gameEntity)
	{
		GalaxyEntity galaxyEntity;
		if (gameEntity == null || !GalaxyEntity.galaxyEntities.TryGetValue(gameEntity.GUID, out galaxyEntity))
		{
			return null;
		}

		return galaxyEntity;
	}

	public virtual IEnumerator Ignite(IGameEntity gameEntity)
	{
		this.GameEntity = gameEntity;
		if (gameEntity != null)
		{
			GalaxyEntity.galaxyEntities[gameEntity.GUID] = this;
		}

		yield break;
	}

	public virtual void Release(UnbindType unbindType)
	{
		GalaxyEntity registered;
		if (this.GameEntity != null && GalaxyEntity.galaxyEntities.TryGetValue(this.GameEntity.GUID, out registered) && registered == this)
		{
			GalaxyEntity.galaxyEntities.Remove(this.GameEntity.GUID);
		}

		this.GameEntity = null;
	}

	protected virtual void Awake()
	{
	}

	protected virtual void OnDestroy()
	{
		if (this.GameEntity != null)
		{
			this.Release(UnbindType.Destroy);
		}
	}

	protected virtual void OnDrawGizmosSelected()
	{
	}
}
