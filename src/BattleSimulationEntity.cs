/*
 * Base for every battle-simulation entity. A subclass calls Initialize with the encounter entity
 * it stands for, builds its children, then calls PostInitialize; the phase methods run only after
 * that. Every status change goes through SetStatus, which records an EntityStatus instruction and
 * raises StatusChanged. Destruction has two stages: Destroy stamps the start time and sets
 * Destroyed, and UpdateDestruction later raises DestructionComplete once DestructionDuration has
 * passed. The filter helpers check entities against a filter definition, either walking up the
 * Parent chain or down the sub-entity tree.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using UnityEngine;

/// <summary>
/// An entity of the server's battle simulation, built from the encounter entity it stands for: it
/// works on a copy of that entity's values, records what happens to it as report instructions, and
/// takes DestructionDuration to disappear once destroyed.
/// </summary>
public abstract class BattleSimulationEntity : SimulationObjectWrapper, IBattleSimulationEntity
{
	/// <summary>
	/// Set once by Destroy. UpdateDestruction adds DestructionDuration to it to find the moment
	/// destruction completes.
	/// </summary>
	protected double destructionStartTime;

	/// <summary>
	/// Built lazily by the PrerequisiteContext getter and cleared by Dispose.
	/// </summary>
	private PrerequisiteContext prerequisiteContext;

	/// <summary>
	/// Initialize replaces this with the reference entity's status, turning Unset into Alive.
	/// Afterwards it changes only through SetStatus, so each change is reported.
	/// </summary>
	private EncounterEntityStatus status = EncounterEntityStatus.Alive;

	protected BattleSimulationEntity()
	{
		// Both lists exist from construction, so AddBattleAction and the sub-entity walks work
		// even before Initialize.
		this.SubEntitiesList = new List<IEncounterEntity>();
		this.BattleActions = new List<BattleActionDefinition>();
	}

	public event EventHandler<BattleSimulationEntityDestructionCompleteEventArgs> DestructionComplete;

	public event EventHandler<BattleSimulationEntityStatusChangedEventArgs> StatusChanged;

	public List<BattleActionDefinition> BattleActions { get; protected set; }

	/// <summary>
	/// Whose battle actions answer this entity's events; entities that act for another (a salvo for
	/// its weapon) take their launcher's.
	/// </summary>
	public BattleSimulationEntity BattleSimulationEventController { get; protected set; }

	/// <summary>
	/// At zero, UpdateDestruction completes destruction on the first update whose time has reached
	/// destructionStartTime. Subclasses override this to keep a wreck longer.
	/// </summary>
	public virtual double DestructionDuration
	{
		get
		{
			return 0.0;
		}
	}

	public GameEntityGUID EncounterEntityGUID { get; protected set; }

	public GameEntityGUID GroupEncounterGUID { get; protected set; }

	public bool HasBeenFullyDestroyed { get; private set; }

	/// <summary>
	/// Hides the base Name with a virtual property so subclasses can override it. By default it
	/// returns the base value.
	/// </summary>
	public new virtual StaticString Name
	{
		get
		{
			return base.Name;
		}
	}

	/// <summary>
	/// Null here, which ends the upward walk of GetFilteredParent. Ships, sections and flotillas
	/// override it to return their owner.
	/// </summary>
	public virtual IEncounterEntity Parent
	{
		get
		{
			return null;
		}
	}

	public virtual Vector3 Position { get; set; }

	public PrerequisiteContext PrerequisiteContext
	{
		get
		{
			// Before Initialize there is no SimulationObject, so this returns null and tries again
			// on a later call.
			if (this.prerequisiteContext == null && this.SimulationObject != null)
			{
				this.prerequisiteContext = new PrerequisiteContext(this.SimulationObject);
			}

			return this.prerequisiteContext;
		}
	}

	public EncounterEntity ReferenceEntity { get; private set; }

	public virtual Quaternion Rotation { get; set; }

	public BattleSimulation Simulation { get; private set; }

	public EncounterEntityStatus Status
	{
		get
		{
			return this.status;
		}
	}

	public virtual IEnumerable<IEncounterEntity> SubEntities
	{
		get
		{
			return this.SubEntitiesList;
		}
	}

	public List<IEncounterEntity> SubEntitiesList { get; private set; }

	public virtual EncounterEntityType SubEntityType
	{
		get
		{
			// Falls back to Undefined before Initialize, and after Dispose has cleared
			// ReferenceEntity.
			return (this.ReferenceEntity != null) ? this.ReferenceEntity.SubEntityType : EncounterEntityType.Undefined;
		}
	}

	public virtual EncounterEntityType Type
	{
		get
		{
			return (this.ReferenceEntity != null) ? this.ReferenceEntity.Type : EncounterEntityType.Undefined;
		}
	}

	public void AddBattleAction(BattleActionDefinition battleAction)
	{
		// Null and duplicate actions are ignored, so an action is registered with the simulation
		// at most once.
		if (battleAction != null && !this.BattleActions.Contains(battleAction))
		{
			this.BattleActions.Add(battleAction);
			// Without a simulation (before Initialize or after Dispose) the action is only stored
			// in the list.
			if (this.Simulation != null)
			{
				this.Simulation.RegisterBattleActionForEntity(this, battleAction);
			}
		}
	}

	/// <summary>
	/// Adds the descriptor and records it as an instruction of the container, so clients replay it.
	/// </summary>
	public void AddDescriptor(SimulationDescriptor descriptor, IEncounterReportInstructionsContainer instructionsContainer)
	{
		this.AddDescriptor(descriptor, false);
		// The descriptor is added even when no container is given. The instruction carries only
		// the descriptor's name, stamped with the container's last instruction start time.
		if (instructionsContainer != null && descriptor != null)
		{
			instructionsContainer.AddInstruction(new EncounterReportInstruction_Descriptor(instructionsContainer.LastInstructionStartTime, this.EncounterEntityGUID, descriptor.Name, EncounterReportInstruction_Descriptor.ActionType.Add));
		}
	}

	public void RemoveDescriptor(SimulationDescriptor descriptor, IEncounterReportInstructionsContainer instructionsContainer)
	{
		// Mirrors AddDescriptor, recording a Remove action instead of an Add.
		this.RemoveDescriptor(descriptor);
		if (instructionsContainer != null && descriptor != null)
		{
			instructionsContainer.AddInstruction(new EncounterReportInstruction_Descriptor(instructionsContainer.LastInstructionStartTime, this.EncounterEntityGUID, descriptor.Name, EncounterReportInstruction_Descriptor.ActionType.Remove));
		}
	}

	public virtual EncounterEntityTags GetEntityTags(IEncounterEntity referenceEntity)
	{
		// The Me/Other tag is always set for a non-null reference; a group tag is added only when
		// the reference is an IEncounterEntityGroup. Example: asking about itself gives Me plus
		// SameGroup, and a flotilla of another group gives Other plus OtherGroup.
		EncounterEntityTags result = EncounterEntityTags.None;
		if (referenceEntity == null)
		{
			return result;
		}

		result |= (referenceEntity.EncounterEntityGUID == this.EncounterEntityGUID) ? EncounterEntityTags.Me : EncounterEntityTags.Other;
		IEncounterEntityGroup referenceEntityGroup = referenceEntity as IEncounterEntityGroup;
		if (referenceEntityGroup != null)
		{
			result |= (referenceEntityGroup.GroupEncounterGUID == this.GroupEncounterGUID) ? EncounterEntityTags.SameGroup : EncounterEntityTags.OtherGroup;
		}

		return result;
	}

	public EncounterEntityTags GetEntityTagsAtTime(double time, IEncounterEntity referenceEntity)
	{
		// The time argument is unused. The tags come from the static
		// EncounterEntity.GetEntityTags, not from this class's virtual GetEntityTags.
		return EncounterEntity.GetEntityTags(this, referenceEntity);
	}

	public IEncounterEntity GetFilteredParent(EncounterEntityFilterDefinition filterDefinition, IEncounterEntity referenceEntity)
	{
		IEncounterEntity parent = this.Parent;
		if (parent == null)
		{
			return null;
		}

		// Returns the first ancestor that passes the filter, with tags taken relative to
		// referenceEntity. This entity itself is never tested, and null comes back when the top is
		// reached.
		if (filterDefinition.IsEntityValid(parent.Type, EncounterEntity.GetEntityTags(parent, referenceEntity), parent.PrerequisiteContext))
		{
			return parent;
		}

		return parent.GetFilteredParent(filterDefinition, referenceEntity);
	}

	/// <summary>
	/// Without a filter, every descendant; with one, the sub-entities of the filter's type, looked for
	/// as deep as that type lies.
	/// </summary>
	public IEnumerable<IEncounterEntity> GetFilteredSubEntities(IEnumerable<IEncounterEntity> subEntities, EncounterEntityFilterDefinition filterDefinition, IEncounterEntity referenceEntity)
	{
		List<IEncounterEntity> result = new List<IEncounterEntity>();
		// Copies the input into a list so the recursive overload can index it. Matches collect in
		// result in depth-first order.
		this.GetFilteredSubEntities(new List<IEncounterEntity>(subEntities), filterDefinition, referenceEntity, ref result);
		return result;
	}

	public void GetFilteredSubEntities(List<IEncounterEntity> subEntities, EncounterEntityFilterDefinition filterDefinition, IEncounterEntity referenceEntity, ref List<IEncounterEntity> result)
	{
		for (int i = 0; i < subEntities.Count; i++)
		{
			IEncounterEntity subEntity = subEntities[i];
			// With no filter, every entity is added and its whole subtree follows.
			if (filterDefinition == null)
			{
				result.Add(subEntity);
				subEntity.GetFilteredSubEntities(new List<IEncounterEntity>(subEntity.SubEntities), null, referenceEntity, ref result);
			}
			else if (filterDefinition.EntityType == subEntity.Type)
			{
				// On a type match the entity is kept only if it also passes the tag and
				// prerequisite test. Its sub-entities are not searched in either case.
				if (filterDefinition.IsEntityValid(subEntity.Type, EncounterEntity.GetEntityTags(subEntity, referenceEntity), subEntity.PrerequisiteContext))
				{
					result.Add(subEntity);
				}
			}
			else if (filterDefinition.EntityType > subEntity.Type)
			{
				// The search descends only while the wanted type's enum value is greater than the
				// current entity's. An entity with a greater type than the one wanted is skipped
				// together with its subtree.
				subEntity.GetFilteredSubEntities(new List<IEncounterEntity>(subEntity.SubEntities), filterDefinition, referenceEntity, ref result);
			}
		}
	}

	public IEnumerable<IEncounterEntity> GetFilteredSubEntitiesAtTime(double time, IEnumerable<IEncounterEntity> subEntities, EncounterEntityFilterDefinition filterDefinition, IEncounterEntity referenceEntity)
	{
		// The time argument is unused; the filter runs on the current state.
		return this.GetFilteredSubEntities(subEntities, filterDefinition, referenceEntity);
	}

	public virtual void GetPositionAndRotationAtTime(double time, out Vector3 position, out Quaternion rotation)
	{
		// Returns the current values whatever the time. Ships and sections override this to follow
		// their parent.
		position = this.Position;
		rotation = this.Rotation;
	}

	public virtual void PhaseEnd(BattleSimulation simulation)
	{
	}

	public virtual void PhaseStart(BattleSimulation simulation)
	{
	}

	public virtual void PhaseUpdate(BattleSimulation simulation)
	{
	}

	/// <summary>
	/// Records the new status as an instruction of the container and tells the listeners.
	/// </summary>
	public void SetStatus(EncounterEntityStatus newStatus, IEncounterReportInstructionsContainer instructionsContainer, bool raisedEvent)
	{
		// Setting the status it already has does nothing: no instruction is recorded and no event
		// is raised.
		if (this.status == newStatus)
		{
			return;
		}

		EncounterEntityStatus oldStatus = this.status;
		// The field is updated before the event is raised, so handlers that read Status see the
		// new value.
		this.status = newStatus;
		if (instructionsContainer != null)
		{
			instructionsContainer.AddInstruction(new EncounterReportInstruction_EntityStatus(instructionsContainer.LastInstructionStartTime, this.EncounterEntityGUID, newStatus));
		}

		if (this.StatusChanged != null)
		{
			this.StatusChanged(this, new BattleSimulationEntityStatusChangedEventArgs(oldStatus, newStatus, instructionsContainer, raisedEvent));
		}
	}

	/// <summary>
	/// Checks whether the entity's values say it is gone; the plain entity never is.
	/// </summary>
	public virtual void UpdateStatus(IEncounterReportInstructionsContainer instructionsContainer)
	{
	}

	protected virtual void Destroy(IEncounterReportInstructionsContainer instructionsContainer)
	{
		// A second call keeps the first destructionStartTime.
		if (this.status == EncounterEntityStatus.Destroyed)
		{
			return;
		}

		// The start time comes from the container's last instruction time if one is given, else
		// the simulation clock, else 0.
		this.destructionStartTime = (instructionsContainer != null) ? instructionsContainer.LastInstructionStartTime : ((this.Simulation != null) ? this.Simulation.CurrentTime : 0.0);
		this.SetStatus(EncounterEntityStatus.Destroyed, instructionsContainer, false);
	}

	protected override void Dispose(bool disposing)
	{
		if (this.disposed)
		{
			return;
		}

		base.Dispose(disposing);
		if (disposing)
		{
			// Clearing the events drops all subscribers, so a disposed entity raises nothing more.
			this.SubEntitiesList.Clear();
			this.BattleActions.Clear();
			this.ReferenceEntity = null;
			this.Simulation = null;
			this.prerequisiteContext = null;
			this.StatusChanged = null;
			this.DestructionComplete = null;
		}
	}

	/// <summary>
	/// Takes the reference entity's identity and a copy of its values.
	/// </summary>
	protected void Initialize(BattleSimulation simulation, EncounterEntity referenceEntity)
	{
		this.Simulation = simulation;
		this.ReferenceEntity = referenceEntity;
		// referenceEntity must not be null; its GUIDs become this entity's identity.
		this.EncounterEntityGUID = referenceEntity.EncounterEntityGUID;
		this.GroupEncounterGUID = referenceEntity.GroupEncounterGUID;
		this.status = (referenceEntity.Status == EncounterEntityStatus.Unset) ? EncounterEntityStatus.Alive : referenceEntity.Status;
		// Keeps a controller a subclass set beforehand; otherwise the entity answers its own
		// events.
		if (this.BattleSimulationEventController == null)
		{
			this.BattleSimulationEventController = this;
		}

		if (referenceEntity.SimulationObject != null)
		{
			// The new object is named after the reference object with a "_Simulation" suffix.
			// Without a reference object it is named from the GUID, e.g. Simulation#42 for GUID
			// 42.
			this.SimulationObject = referenceEntity.SimulationObject.DuplicateFlat(referenceEntity.SimulationObject.Name + "_Simulation");
		}
		else
		{
			this.SimulationObject = new SimulationObject(string.Format("Simulation#{0}", (ulong)this.EncounterEntityGUID));
		}
	}

	protected void OnDestructionComplete(IEncounterReportInstructionsContainer instructionsContainer)
	{
		// The flag is set before the event is raised, so UpdateDestruction never fires it twice
		// and handlers already see it set.
		this.HasBeenFullyDestroyed = true;
		if (this.DestructionComplete != null)
		{
			this.DestructionComplete(this, new BattleSimulationEntityDestructionCompleteEventArgs(instructionsContainer));
		}
	}

	protected void PostInitialize()
	{
		// Subclasses call this at the end of Ignite, after their children are added and
		// registered.
		this.Refresh(false);
	}

	/// <summary>
	/// Once destroyed, the entity is fully gone DestructionDuration after its destruction began.
	/// </summary>
	protected virtual void UpdateDestruction(BattleSimulation simulation)
	{
		// Only an entity that is Destroyed but not yet complete goes on to the time check.
		if (this.HasBeenFullyDestroyed || this.status != EncounterEntityStatus.Destroyed)
		{
			return;
		}

		// Example: destroyed at 12.0 with DestructionDuration 3.0, it completes on the first
		// update where CurrentTime is at least 15.0. The simulation itself is passed on as the
		// instructions container.
		if (simulation.CurrentTime >= this.destructionStartTime + this.DestructionDuration)
		{
			this.OnDestructionComplete(simulation);
		}
	}
}
