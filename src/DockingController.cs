using System.Collections;
using System.Collections.Generic;
using Cyrotor.Unity.Game;
using UnityEngine;

/// <summary>
/// View side of a dock (a node where fleets dock): keeps the galaxy entities shown as docked there.
/// </summary>
public class DockingController<TEntity, TGalaxyEntity> : MonoBehaviour, IDockingController<TEntity, TGalaxyEntity> where TEntity : class, IGameEntity where TGalaxyEntity : GalaxyEntity
{
	protected List<TGalaxyEntity> dockedGalaxyEntities = new List<TGalaxyEntity>();

	public IDock<TEntity> Dock { get; private set; }

	public virtual IEnumerator Ignite(IDock<TEntity> dock)
	{
		this.Dock = dock;
		yield break;
	}

	public virtual void Release()
	{
		this.dockedGalaxyEntities.Clear();
		this.Dock = null;
	}

	public virtual void DockGalaxyEntity(TGalaxyEntity entity)
	{
		if (entity != null && !this.dockedGalaxyEntities.Contains(entity))
		{
			this.dockedGalaxyEntities.Add(entity);
		}
	}

	public virtual void UndockGalaxyEntity(TGalaxyEntity entity)
	{
		this.dockedGalaxyEntities.Remove(entity);
	}

	protected TGalaxyEntity GetGalaxyEntityFromEntity(TEntity entity)
	{
		return GalaxyEntity.GetGalaxyEntity(entity) as TGalaxyEntity;
	}
}
