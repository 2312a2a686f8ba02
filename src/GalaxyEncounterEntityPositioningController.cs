/*
 * Derives a group's visual pose from its sub-entities as a weighted mean of their positions and
 * forward directions, using each entity's VisualWeight property as the weight. The set is either
 * filtered fresh for a given time through a shared static list, or taken from a cached list that
 * RefreshSubEntitiesUsedForPositionning rebuilds. Dispose clears the cache and drops the owner and
 * filter.
 */
#region

using System;
using System.Collections.Generic;
using Cyrotor.Unity.Simulation;
using UnityEngine;

#endregion

public class GalaxyEncounterEntityPositioningController : IDisposable
{
	/// <summary>
	/// Shared by every controller and refilled on each ComputePositionAndRotationAtTime call, so
	/// its contents hold only until the next such call on any instance.
	/// </summary>
	private static List<IGalaxyEncounterEntity> subEntitiesTemporaryList = new List<IGalaxyEncounterEntity>();

	private bool disposed;

	private IGalaxyEncounterEntity owner;

	private EncounterEntityFilterDefinition subEntityFilter;

	private List<IGalaxyEncounterEntity> entitiesUsedForPositionning = new List<IGalaxyEncounterEntity>();

	public GalaxyEncounterEntityPositioningController(IGalaxyEncounterEntity owner, EncounterEntityFilterDefinition subEntityFilter)
	{
		if (owner == null)
		{
			throw new ArgumentNullException("owner");
		}
		this.owner = owner;
		this.subEntityFilter = subEntityFilter;
	}

	public void Dispose()
	{
		this.Dispose(true);
	}

	/// <summary>
	/// Each filtered sub-entity must be an IGalaxyEncounterEntity, since the foreach casts every
	/// item to that type; returns false when none pass the filter.
	/// </summary>
	public bool ComputePositionAndRotationAtTime(double time, out Vector3 position, out Quaternion rotation)
	{
		GalaxyEncounterEntityPositioningController.subEntitiesTemporaryList.Clear();
		foreach (IGalaxyEncounterEntity galaxyEncounterEntity in this.owner.GetFilteredSubEntitiesAtTime(time, this.owner.SubEntities, this.subEntityFilter, this.owner))
		{
			GalaxyEncounterEntityPositioningController.subEntitiesTemporaryList.Add(galaxyEncounterEntity);
		}
		return this.ComputePositionAndRotation(GalaxyEncounterEntityPositioningController.subEntitiesTemporaryList, out position, out rotation);
	}

	public bool ComputePositionAndRotation(out Vector3 position, out Quaternion rotation)
	{
		return this.ComputePositionAndRotation(this.entitiesUsedForPositionning, out position, out rotation);
	}

	/// <summary>
	/// Weight 1 at (0,0,0) and weight 2 at (3,0,0) give the position (2,0,0). Forward vectors are
	/// averaged the same way and turned into a rotation with world up. An empty list returns false
	/// with zero position and identity rotation.
	/// </summary>
	public bool ComputePositionAndRotation(List<IGalaxyEncounterEntity> entitiesList, out Vector3 position, out Quaternion rotation)
	{
		position = Vector3.zero;
		rotation = Quaternion.identity;
		if (entitiesList.Count == 0)
		{
			return false;
		}
		Vector3 forward = Vector3.zero;
		float totalWeight = 0f;
		for (int i = 0; i < entitiesList.Count; i++)
		{
			float weight = 1f;
			// An entity without a VisualWeight property counts with weight 1.
			SimulationProperty property = entitiesList[i].SimulationObject.GetProperty(SimulationProperties.EncounterShip.VisualWeight);
			if (property != null)
			{
				weight = property.Value;
			}
			forward += entitiesList[i].Rotation * Vector3.forward * weight;
			position += entitiesList[i].Position * weight;
			totalWeight += weight;
		}
		position /= totalWeight;
		forward /= totalWeight;
		rotation = Quaternion.LookRotation(forward, Vector3.up);
		return true;
	}

	/// <summary>
	/// ComputePositionAndRotation without a list sees no entities until this has run; it applies
	/// the filter without a time.
	/// </summary>
	public void RefreshSubEntitiesUsedForPositionning()
	{
		this.entitiesUsedForPositionning.Clear();
		foreach (IGalaxyEncounterEntity galaxyEncounterEntity in ((IEncounterEntity)this.owner).GetFilteredSubEntities(this.owner.SubEntities, this.subEntityFilter, (IEncounterEntity)this.owner))
		{
			this.entitiesUsedForPositionning.Add(galaxyEncounterEntity);
		}
	}

	/// <summary>
	/// Repeat calls return at once because of the disposed flag.
	/// </summary>
	private void Dispose(bool disposing)
	{
		if (this.disposed)
		{
			return;
		}
		if (disposing)
		{
			this.entitiesUsedForPositionning.Clear();
			this.owner = null;
			this.subEntityFilter = null;
			this.disposed = true;
		}
	}
}
