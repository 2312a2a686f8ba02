/*
 * Base class for the visual side of encounter entities. Most identity and status queries forward
 * to the abstract EncounterEntity and fall back to defaults when it is null. Each frame,
 * UpdateEntity copies the transform into Position and Rotation, updates alterations and the owned
 * meta formation, and runs destruction while that is flagged. Statuses scheduled for later times
 * feed the time-based validity and tag queries. The IGalaxyTarget members expose cached bounds and
 * a collider pose once InitGalaxyTarget has found the child GalaxyTarget.
 */
#region

using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using UnityEngine;

#endregion

public abstract class GalaxyEncounterEntity : Cyrotor.Unity.Framework.Behaviour, IGalaxyEncounterEntity, IEncounterEntityGroup, IEncounterEntity, IAlterable, IGalaxyTarget, ICameraTarget, IEncounterEntityWithPositionAtTime
{
	public static readonly StaticString DisabledStatusDescriptorName = "EncounterEntityStatusDisabled";

	/// <summary>
	/// Set only through SetUsedByDirector; subclasses read it.
	/// </summary>
	protected bool isUsedByDirector;

	private Bounds innerBounds;

	private Bounds outerBounds;

	/// <summary>
	/// Starts at 0; InitGalaxyTarget polls until the target reports a positive value, and Release
	/// sets it to -1.
	/// </summary>
	private int hxFxColliderIndex;

	/// <summary>
	/// Transform of the child GalaxyTarget. GetPredictedPositionInfo uses it, so that call needs
	/// InitGalaxyTarget to have found the component first.
	/// </summary>
	private Transform colliderTransform;

	protected Transform myTransform;

	/// <summary>
	/// AddIncomingStatus keeps this sorted by Time, which lets GetStatusAtTime stop at the first
	/// later entry.
	/// </summary>
	protected List<IncomingStatus> incomingStatuses = new List<IncomingStatus>();

	public bool HasBeenDestroyed { get; protected set; }

	public bool IsBeingDestroyed { get; protected set; }

	public GameEntityGUID EncounterEntityGUID { get; protected set; }

	public virtual Vector3 Position { get; set; }

	public virtual Quaternion Rotation { get; set; }

	public virtual bool CanOccludeCameraVision
	{
		get
		{
			return false;
		}
	}

	public Bounds LocalBounds { get; protected set; }

	public virtual GameEntityGUID OcclusionGUID
	{
		get
		{
			return this.EncounterEntityGUID;
		}
	}

	public AlterationController AlterationController { get; protected set; }

	/// <summary>
	/// Entities without a simulation entity, such as a salvo, read as Alive.
	/// </summary>
	public EncounterEntityStatus Status
	{
		get
		{
			if (this.EncounterEntity != null)
			{
				return this.EncounterEntity.Status;
			}
			return EncounterEntityStatus.Alive;
		}
	}

	public SimulationObject SimulationObject
	{
		get
		{
			if (this.EncounterEntity != null)
			{
				return this.EncounterEntity.SimulationObject;
			}
			return null;
		}
	}

	public PrerequisiteContext PrerequisiteContext
	{
		get
		{
			if (this.EncounterEntity != null)
			{
				return this.EncounterEntity.PrerequisiteContext;
			}
			return null;
		}
	}

	public virtual IEncounterEntity Parent
	{
		get
		{
			return null;
		}
	}

	public virtual IEnumerable<IEncounterEntity> SubEntities
	{
		get
		{
			yield break;
		}
	}

	public List<IEncounterEntity> SubEntitiesList { get; private set; }

	public virtual StaticString Name
	{
		get
		{
			if (this.EncounterEntity != null)
			{
				return this.EncounterEntity.Name;
			}
			return null;
		}
	}

	public virtual EncounterEntityType Type
	{
		get
		{
			if (this.EncounterEntity != null)
			{
				return this.EncounterEntity.Type;
			}
			return EncounterEntityType.Undefined;
		}
	}

	public GameEntityGUID GroupEncounterGUID
	{
		get
		{
			if (this.EncounterEntity != null)
			{
				return this.EncounterEntity.GroupEncounterGUID;
			}
			return GameEntityGUID.Zero;
		}
	}

	public virtual SquadronMetaFormation OwnedMetaFormation { get; set; }

	public event EventHandler DestructionComplete;

	public event EventHandler Destruction;

	public event EventHandler<GalaxyEncounterEntitySimulationPropertyChangedEventArgs> SimulationPropertyChanged;

	public event EventHandler<GalaxyEncounterEntityDamagedEventArgs> DamageReceived;

	public event EventHandler MotionReseted;

	public virtual bool IsTrackedByDirector
	{
		get
		{
			return true;
		}
	}

	public virtual bool CanPositionBeAnticipatedByDirector
	{
		get
		{
			return true;
		}
	}

	/// <summary>
	/// Subclasses return their simulation counterpart or null; every forwarding property above
	/// tolerates null.
	/// </summary>
	public abstract EncounterEntity EncounterEntity { get; }

	/// <summary>
	/// The list is re-sorted after every add, so it stays in time order: adding statuses at 8 and
	/// then 5 leaves the one at 5 first.
	/// </summary>
	public void AddIncomingStatus(double time, EncounterEntityStatus status)
	{
		this.incomingStatuses.Add(new IncomingStatus(time, status));
		this.incomingStatuses.Sort();
	}

	public virtual void SetUsedByDirector(bool used)
	{
		this.isUsedByDirector = used;
	}

	public bool IsValid()
	{
		return this.Status == EncounterEntityStatus.Alive;
	}

	public bool IsValidAtTime(double time)
	{
		return this.GetStatusAtTime(time) == EncounterEntityStatus.Alive;
	}

	/// <summary>
	/// The base version ignores time and returns the current cached pose; overrides can supply a
	/// real prediction.
	/// </summary>
	public virtual void GetPositionAndRotationAtTime(double time, out Vector3 position, out Quaternion rotation, bool ignoreAlterations = false, uint actionId = 0u)
	{
		position = this.Position;
		rotation = this.Rotation;
	}

	/// <summary>
	/// The offset is in the entity's local frame: with a rotation of 90 degrees about Y, an offset
	/// of (0,0,1) adds (1,0,0) to the position.
	/// </summary>
	public virtual void GetPositionAndRotationAtTimeWithOffset(double time, Vector3 offset, out Vector3 position, out Quaternion rotation)
	{
		this.GetPositionAndRotationAtTime(time, out position, out rotation, false, 0u);
		position += rotation * offset;
	}

	/// <summary>
	/// Starts from the current Status and applies each scheduled status whose Time is at or before
	/// time. With entries of Deactivated at 5 and Destroyed at 8, time 6 gives Deactivated, time 9
	/// gives Destroyed, and time 4 gives the current Status.
	/// </summary>
	protected EncounterEntityStatus GetStatusAtTime(double time)
	{
		EncounterEntityStatus status = this.Status;
		for (int i = 0; i < this.incomingStatuses.Count; i++)
		{
			if (this.incomingStatuses[i].Time > time)
			{
				break;
			}
			status = this.incomingStatuses[i].Status;
		}
		return status;
	}

	/// <summary>
	/// Maps the status at time to Alive or Deactivated, with any other status counting as
	/// Destroyed, then adds the simulation entity's tags for referenceEntity. EncounterEntity must
	/// not be null here.
	/// </summary>
	public EncounterEntityTags GetEntityTagsAtTime(double time, IEncounterEntity referenceEntity)
	{
		EncounterEntityTags encounterEntityTags = EncounterEntityTags.None;
		EncounterEntityStatus statusAtTime = this.GetStatusAtTime(time);
		if (statusAtTime == EncounterEntityStatus.Alive)
		{
			encounterEntityTags |= EncounterEntityTags.Alive;
		}
		else if (statusAtTime == EncounterEntityStatus.Deactivated)
		{
			encounterEntityTags |= EncounterEntityTags.Deactivated;
		}
		else
		{
			encounterEntityTags |= EncounterEntityTags.Destroyed;
		}
		return encounterEntityTags | this.EncounterEntity.GetEntityTags(referenceEntity);
	}

	public EncounterEntityTags GetEntityTags(IEncounterEntity referenceEntity)
	{
		if (this.EncounterEntity != null)
		{
			return global::EncounterEntity.GetEntityTags(this.EncounterEntity, referenceEntity);
		}
		return EncounterEntityTags.None;
	}

	/// <summary>
	/// Climbs the parent chain recursively and returns the nearest ancestor that passes the filter,
	/// or null once the chain ends without a match.
	/// </summary>
	public IEncounterEntity GetFilteredParent(EncounterEntityFilterDefinition filterDefinition, IEncounterEntity referenceEntity)
	{
		if (this.Parent != null)
		{
			EncounterEntityTags entityTags = global::EncounterEntity.GetEntityTags(this.Parent, referenceEntity);
			if (filterDefinition.IsEntityValid(this.Parent.Type, entityTags, this.Parent.PrerequisiteContext))
			{
				return this.Parent;
			}
			return this.Parent.GetFilteredParent(filterDefinition, referenceEntity);
		}
		return null;
	}

	/// <summary>
	/// Yields nothing when there is no simulation entity; otherwise it lazily streams the
	/// simulation entity's filtered result.
	/// </summary>
	public IEnumerable<IEncounterEntity> GetFilteredSubEntitiesAtTime(double time, IEnumerable<IEncounterEntity> subEntities, EncounterEntityFilterDefinition filterDefinition, IEncounterEntity referenceEntity)
	{
		if (this.EncounterEntity != null)
		{
			foreach (IEncounterEntity encounterEntitySubEntity in this.EncounterEntity.GetFilteredSubEntitiesAtTime(time, subEntities, filterDefinition, referenceEntity))
			{
				yield return encounterEntitySubEntity;
			}
		}
		yield break;
	}

	public IEnumerable<IEncounterEntity> GetFilteredSubEntities(IEnumerable<IEncounterEntity> subEntities, EncounterEntityFilterDefinition filterDefinition, IEncounterEntity referenceEntity)
	{
		if (this.EncounterEntity != null)
		{
			foreach (IEncounterEntity encounterEntitySubEntity in this.EncounterEntity.GetFilteredSubEntities(subEntities, filterDefinition, referenceEntity))
			{
				yield return encounterEntitySubEntity;
			}
		}
		yield break;
	}

	/// <summary>
	/// With no simulation entity, result is left untouched.
	/// </summary>
	public void GetFilteredSubEntities(List<IEncounterEntity> subEntities, EncounterEntityFilterDefinition filterDefinition, IEncounterEntity referenceEntity, ref List<IEncounterEntity> result)
	{
		if (this.EncounterEntity != null)
		{
			// Filtering uses the list passed in.
			this.EncounterEntity.GetFilteredSubEntities(subEntities, filterDefinition, referenceEntity, ref result);
		}
	}

	public void OnMotionReseted()
	{
		if (this.MotionReseted != null)
		{
			this.MotionReseted(this, null);
		}
	}

	/// <summary>
	/// Flags the entity as being destroyed, which makes UpdateEntity call UpdateDestruction every
	/// frame, then raises Destruction; destructionDuration is not used here.
	/// </summary>
	public virtual void OnDestruction(double destructionDuration)
	{
		this.IsBeingDestroyed = true;
		if (this.Destruction != null)
		{
			this.Destruction(this, new EventArgs());
		}
	}

	/// <summary>
	/// Marks destruction as finished and raises DestructionComplete.
	/// </summary>
	public virtual void OnDestructionComplete()
	{
		this.HasBeenDestroyed = true;
		if (this.DestructionComplete != null)
		{
			this.DestructionComplete(this, new EventArgs());
		}
	}

	public virtual void OnEntityEnabled(bool enabled)
	{
	}

	public virtual void OnUpdateSimulationProperty(StaticString propertyName, float newValue, float deltaValue)
	{
		if (this.SimulationPropertyChanged != null)
		{
			this.SimulationPropertyChanged(this, new GalaxyEncounterEntitySimulationPropertyChangedEventArgs(this, propertyName, newValue, deltaValue));
		}
	}

	/// <summary>
	/// Health loss becomes positive damage: a drop from 100 to 80 gives a deltaHealth of -20 and a
	/// DamageReceived value of 20.
	/// </summary>
	public virtual void OnUpdateHealth(float newHealth, float deltaHealth, float newHealthRatio)
	{
		this.OnDamageReceived(-deltaHealth);
	}

	public virtual void OnDamageReceived(float damageValue)
	{
		if (this.DamageReceived != null)
		{
			this.DamageReceived(this, new GalaxyEncounterEntityDamagedEventArgs(this, damageValue));
		}
	}

	/// <summary>
	/// Has no effect before the alteration controller is built or after Release.
	/// </summary>
	public virtual void OnTimeScaleChanged(float timeScaleFactor)
	{
		if (this.AlterationController != null)
		{
			this.AlterationController.DeltaTimeScaleFactor = timeScaleFactor;
		}
	}

	/// <summary>
	/// The controller is released and nulled, so later updates and time-scale changes skip it.
	/// Collider data is reset, so the IGalaxyTarget members need InitGalaxyTarget to run again.
	/// </summary>
	public virtual void Release()
	{
		if (this.AlterationController != null)
		{
			this.AlterationController.Release();
			this.AlterationController = null;
		}
		this.IGalaxyTargetRelease();
	}

	public virtual void PreUpdateEntity(double currentTime)
	{
	}

	/// <summary>
	/// Position and Rotation are refreshed first, then alterations update, then the owned meta
	/// formation; destruction runs only while IsBeingDestroyed is set.
	/// </summary>
	public virtual void UpdateEntity(double currentTime)
	{
		this.UpdatePositionAndRotation(currentTime);
		if (this.AlterationController != null)
		{
			this.AlterationController.Update();
		}
		this.UpdateOwnedMetaFormation();
		if (this.IsBeingDestroyed)
		{
			this.UpdateDestruction();
		}
	}

	public virtual void UpdatePositionAndRotation(double currentTime)
	{
		if (this.myTransform != null)
		{
			this.Position = this.myTransform.position;
			this.Rotation = this.myTransform.rotation;
		}
	}

	/// <summary>
	/// Alterations are added in BuildAlterations before the controller is ignited.
	/// </summary>
	protected IEnumerator BuildAlterationController()
	{
		this.AlterationController = new AlterationController(this);
		this.BuildAlterations();
		yield return this.AlterationController.Ignite();
		yield break;
	}

	protected virtual void BuildAlterations()
	{
	}

	Bounds IGalaxyTarget.GetInnerBounds(float time)
	{
		return this.innerBounds;
	}

	Bounds IGalaxyTarget.GetOuterBounds(float time)
	{
		return this.outerBounds;
	}

	int IGalaxyTarget.GetSectionId(string sectionName)
	{
		return -2;
	}

	IGalaxyModuleSection IGalaxyTarget.GetSection(int sectionId)
	{
		return null;
	}

	/// <summary>
	/// colliderMatrix is the collider's pose relative to this entity. Multiplying it by the
	/// entity's predicted pose at absoluteTime, with unit scale, gives the collider's predicted
	/// world transform; relativeTime is not used.
	/// </summary>
	Matrix4x4 IGalaxyTarget.GetPredictedPositionInfo(float absoluteTime, float relativeTime)
	{
		Matrix4x4 colliderMatrix = this.myTransform.worldToLocalMatrix * this.colliderTransform.localToWorldMatrix;
		Quaternion rotation;
		Vector3 position;
		this.GetPositionAndRotationAtTime(absoluteTime, out position, out rotation, false, 0u);
		Matrix4x4 transformMatrix = Matrix4x4.TRS(position, rotation, new Vector3(1f, 1f, 1f));
		return transformMatrix * colliderMatrix;
	}

	int IGalaxyTarget.HxFxColliderIndex()
	{
		return this.hxFxColliderIndex;
	}

	bool IGalaxyTarget.StillAlive(float time)
	{
		return true;
	}

	/// <summary>
	/// Caches the collider transform and bounds sampled at time 0 from the first GalaxyTarget in
	/// this object or its children, then waits one frame at a time until the collider index is
	/// positive. With no GalaxyTarget, it only logs a warning.
	/// </summary>
	protected IEnumerator InitGalaxyTarget()
	{
		GalaxyTarget componentModel = base.GetComponentInChildren<GalaxyTarget>();
		IGalaxyTarget model = componentModel;
		if (model != null)
		{
			this.colliderTransform = componentModel.transform;
			this.innerBounds = model.GetInnerBounds(0f);
			this.outerBounds = model.GetOuterBounds(0f);
			while (this.hxFxColliderIndex <= 0)
			{
				this.hxFxColliderIndex = model.HxFxColliderIndex();
				yield return null;
			}
		}
		else
		{
			Diagnostics.LogWarning("GalaxyTarget component not found in {0}", new object[]
			{
				this.Name
			});
		}
		yield break;
	}

	private void IGalaxyTargetRelease()
	{
		this.colliderTransform = null;
		this.hxFxColliderIndex = -1;
	}

	/// <summary>
	/// Caches the transform that UpdatePositionAndRotation and GetPredictedPositionInfo read;
	/// without it, UpdatePositionAndRotation skips its copy.
	/// </summary>
	protected override void Awake()
	{
		this.myTransform = base.transform;
	}

	protected virtual void UpdateOwnedMetaFormation()
	{
		if (this.OwnedMetaFormation != null)
		{
			this.OwnedMetaFormation.Update();
		}
	}

	protected virtual void UpdateDestruction()
	{
	}

	/// <summary>
	/// A status that takes effect at Time; CompareTo orders by Time, so List.Sort puts these in
	/// ascending time order.
	/// </summary>
	public struct IncomingStatus : IComparable<IncomingStatus>
	{
		public double Time;

		public EncounterEntityStatus Status;

		public IncomingStatus(double time, EncounterEntityStatus status)
		{
			this.Time = time;
			this.Status = status;
		}

		public int CompareTo(IncomingStatus other)
		{
			return this.Time.CompareTo(other.Time);
		}
	}
}
