using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using Cyrotor.Unity.Game;
using UnityEngine;

/// <summary>
/// View side of a dock (a node where fleets dock): keeps the galaxy entities shown as docked there,
/// docking and undocking the galaxy entity of each entity that docks at or leaves the dock.
/// </summary>
public class DockingController<TEntity, TGalaxyEntity> : MonoBehaviour, IDockingController<TEntity, TGalaxyEntity> where TEntity : class, IGameEntity where TGalaxyEntity : GalaxyEntity
{
	protected List<TGalaxyEntity> dockedGalaxyEntities = new List<TGalaxyEntity>();

	public IDock<TEntity> Dock { get; private set; }

	public virtual IEnumerator Ignite(IDock<TEntity> dock)
	{
		this.Dock = dock;
		dock.OnDockedEntitiesCollectionChanged += this.Dock_DockedEntitiesCollectionChanged;
		yield break;
	}

	public virtual void Release()
	{
		if (this.Dock != null)
		{
			this.Dock.OnDockedEntitiesCollectionChanged -= this.Dock_DockedEntitiesCollectionChanged;
		}

		this.dockedGalaxyEntities.Clear();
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

	// An entity whose galaxy object is not made yet docks as that object ignites.
	private void Dock_DockedEntitiesCollectionChanged(object sender, CollectionChangeEventArgs e)
	{
		TGalaxyEntity galaxyEntity = this.GetGalaxyEntityFromEntity(e.Element as TEntity);
		if (galaxyEntity == null)
		{
			return;
		}

		if (e.Action == CollectionChangeAction.Remove)
		{
			this.UndockGalaxyEntity(galaxyEntity);
		}
		else if (!this.dockedGalaxyEntities.Contains(galaxyEntity))
		{
			this.DockGalaxyEntity(galaxyEntity);
		}
	}
}
