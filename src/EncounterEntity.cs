/*
 * Base class for encounter entities. It wraps a simulation object, tracks a status together with
 * the first status ever assigned, keeps a backup copy of the simulation object for restoring, and
 * computes relationship tags against a reference entity. Filtering walks the hierarchy upward
 * through GetFilteredParent and downward through the GetFilteredSubEntities variants, descending
 * while the filter's type is greater than the level's SubEntityType. Subclasses call
 * BuildSimulationObject in their constructors after setting whatever
 * GetSimulationObjectToBuildUpon reads. Parents should build before their children, so each
 * child's backup can be attached under the parent's backup.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using UnityEngine;

public class EncounterEntity : SimulationObjectWrapper, IEncounterEntity, IEncounterEntityGroup
	{
		public delegate void StatusChangedDelegate(EncounterEntity entity);

		/// <summary>
		/// Created lazily by the PrerequisiteContext getter and torn down in Dispose.
		/// </summary>
		protected PrerequisiteContext prerequisiteContext;

		/// <summary>
		/// Snapshot taken on the first BuildSimulationObject call only. RestoreToInitialState and
		/// GetInitialPropertyValue read it, and SetPropertyBaseValue writes to it when
		/// forwardToBackup is true.
		/// </summary>
		private SimulationObject initialSimulationObject;

		/// <summary>
		/// Captures the first status ever assigned. The constructor assigns Alive first, so this
		/// becomes Alive at construction.
		/// </summary>
		private EncounterEntityStatus initialStatus = EncounterEntityStatus.Unset;

		private EncounterEntityStatus status = EncounterEntityStatus.Unset;

		public EncounterEntity(GameEntityGUID encounterEntityGUID, IEncounterEntity parent)
		{
			this.EncounterEntityGUID = encounterEntityGUID;
			// Going through the property setter records Alive as the initial status;
			// OnStatusChanged is not raised here.
			this.Status = EncounterEntityStatus.Alive;
			this.Parent = parent;

			// The List-based GetFilteredSubEntities overload descends through SubEntitiesList,
			// while the enumerable overloads descend through SubEntities.
			SubEntitiesList = new List<IEncounterEntity>();
		}

		/// <summary>
		/// Raised only by SetStatus and RestoreToInitialState, not by assigning Status directly.
		/// </summary>
		public event EncounterEntity.StatusChangedDelegate OnStatusChanged;

		public GameEntityGUID EncounterEntityGUID
		{
			get;
			private set;
		}

		public GameEntityGUID GroupEncounterGUID
		{
			get;
			protected set;
		}

		public EncounterEntityStatus Status
		{
			get
			{
				return this.status;
			}
			protected set
			{
				this.status = value;
				// Only the first assignment is recorded; later changes leave initialStatus alone.
				if (this.initialStatus == EncounterEntityStatus.Unset)
				{
					this.initialStatus = this.status;
				}
			}
		}

		/// <summary>
		/// Determines the type of the encounter entity.
		/// </summary>
		public virtual EncounterEntityType Type
		{
			get { return EncounterEntityType.Undefined; }
		}

		/// <summary>
		/// Determines the type of default sub encounter entity.
		/// </summary>
		public virtual EncounterEntityType SubEntityType
		{
			get { return EncounterEntityType.Undefined; }
		}

		public virtual StaticString SimulationObjectDefaultDescriptor
		{
			get { return null; }
		}

		public PrerequisiteContext PrerequisiteContext
		{
			get
			{
				// Returns null until a simulation object exists. After that it is built once and
				// registers the simulation object under InterpreterContext.ContextName, so
				// prerequisites can reach it.
				if (this.prerequisiteContext == null && this.SimulationObject != null)
				{
					this.prerequisiteContext = new PrerequisiteContext(this.SimulationObject);
					this.prerequisiteContext.Register(InterpreterContext.ContextName, this.SimulationObject);
				}
				return this.prerequisiteContext;
			}
		}

		public IEncounterEntity Parent
		{
			get;
			protected set;
		}

		public virtual IEnumerable<IEncounterEntity> SubEntities
		{
			get
			{
				// The base level has no sub entities; subclasses override this to feed the
				// enumerable filter overloads.
				yield break;
			}
		}

		public List<IEncounterEntity> SubEntitiesList
		{
			get;
			private set;
		}

		public virtual SquadronMetaFormation OwnedMetaFormation
		{
			get;
			set;
		}


		/// <summary>
		/// Combines exactly one status tag with the relationship tags. Alive, Deactivated and
		/// Destroyed map to their own tags, and any other status, Unset included, maps to Inactive.
		/// Example: an alive entity checked against itself, with a matching group GUID, yields
		/// Alive | Me | SameGroup.
		/// </summary>
		public static EncounterEntityTags GetEntityTags(IEncounterEntity entity, IEncounterEntity referenceEntity)
		{
			// Get entity's status tag.
			EncounterEntityTags result = EncounterEntityTags.None;
			if (entity.Status == EncounterEntityStatus.Alive)
			{
				result |= EncounterEntityTags.Alive;
			}
			else if (entity.Status == EncounterEntityStatus.Deactivated)
			{
				result |= EncounterEntityTags.Deactivated;
			}
			else if (entity.Status == EncounterEntityStatus.Destroyed)
			{
				result |= EncounterEntityTags.Destroyed;
			}
			else
			{
				result |= EncounterEntityTags.Inactive;
			}

			// Virtual instance call, so derived levels add their citadel, flotilla, ship or module
			// tags on top of Me/Other and group tags.
			result |= entity.GetEntityTags(referenceEntity);

			return result;
		}

		/// <summary>
		/// Copies the values of sealed properties from this object onto the target as base values,
		/// then refreshes the target once. The copy is skipped with a warning unless this object's
		/// tags contain the target's tags. Null target or simulation objects throw
		/// ArgumentNullException.
		/// </summary>
		public virtual void ApplySimulationChanges(SimulationObjectWrapper target)
		{
			if (target == null)
			{
				throw new ArgumentNullException("target", string.Format("Exception when applying simulation changes on EncounterEntity#{0}", this.EncounterEntityGUID));
			}
			if (target.SimulationObject == null)
			{
				throw new ArgumentNullException("target.SimulationObject", string.Format("Exception when applying simulation changes on EncounterEntity#{0}", this.EncounterEntityGUID));
			}
			if (this.SimulationObject == null)
			{
				throw new ArgumentNullException("this.SimulationObject", string.Format("Exception when applying simulation changes on EncounterEntity#{0}", this.EncounterEntityGUID));
			}
			if (!this.SimulationObject.Tags.Contains(target.SimulationObject.Tags))
			{
				Encounter.LogWarning("The simulation object '{0}' is not compatible with the simulation object '{1}'", new object[]
					{
						target.Name, 
						this.SimulationObject.Name
					});
				return;
			}
			for (int i = 0; i < this.SimulationObject.Properties.Count; i++)
			{
				SimulationProperty simulationProperty = this.SimulationObject.Properties.Data[i];
				// Null slots in Properties.Data are skipped. The current Value, not the base
				// value, is what becomes the target's base value.
				if (simulationProperty != null && simulationProperty.PropertyDescriptor.IsSealed)
				{
					target.SetPropertyBaseValue(simulationProperty.Name, simulationProperty.Value);
				}
			}
			target.Refresh(false);
		}


		/// <summary>
		/// Restores EncounterEntity's SimulationObject values back to their initial state.
		/// </summary>
		public void RestoreToInitialState()
		{
			// Without a backup there is nothing to restore to, so it logs and leaves the entity
			// unchanged.
			if (initialSimulationObject == null)
			{
				Diagnostics.LogError("EncounterEntity '{0} #{1}' cannot be restore without a backup simulation object", this.Name, this.EncounterEntityGUID);
				return;
			}

			if (initialStatus == EncounterEntityStatus.Unset)
			{
				Diagnostics.LogWarning("EncounterEntity '{0} #{1}' initial status is unset", this.Name, this.EncounterEntityGUID);
				initialStatus = EncounterEntityStatus.Alive;
			}

			// Unset any quarter descriptor
			for (int i = this.SimulationObject.Tags.Length - 1; i > 0; i--)
			{
				StaticString tag = this.SimulationObject.Tags[i];
				if (initialSimulationObject.Tags.Contains(tag) == false)
				{
					this.SimulationObject.RemoveDescriptorByName(tag);
				}
			}
			// Refreshing after the removals makes the base-value reads below see the object
			// without those descriptors.
			this.SimulationObject.Refresh();

			// Only properties whose base value differs from the backup are written. Example:
			// backup base 100, current base 40, so it is set back to 100, while an equal value is
			// left untouched.
			for (int i = 0; i < initialSimulationObject.Properties.Count; i++)
			{
				SimulationProperty simulationProperty = initialSimulationObject.Properties.Data[i];
				float value = this.SimulationObject.GetPropertyBaseValue(simulationProperty.Name);
				if (value != simulationProperty.BaseValue)
				{
					this.SimulationObject.SetPropertyBaseValue(simulationProperty.Name, simulationProperty.BaseValue);
				}
			}
			this.SimulationObject.Refresh();
			// SetStatus is used rather than the Status setter so that listeners of OnStatusChanged
			// are notified.
			SetStatus(this.initialStatus);
		}

		/// <summary>
		/// Assigns status and then notifies listeners; the first assignment ever also becomes the
		/// initial status.
		/// </summary>
		public void SetStatus(EncounterEntityStatus status)
		{
			this.Status = status;
			if (this.OnStatusChanged != null)
			{
				this.OnStatusChanged(this);
			}
		}

		/// <summary>
		/// Sets the base value and refreshes this object. When forwardToBackup is true it writes
		/// the same value into the backup, which must exist by then, so a later restore keeps it.
		/// It then refreshes an EncounterEntity parent so values derived from children update.
		/// </summary>
		public virtual void SetPropertyBaseValue(StaticString propertyName, float newValue, float deltaValue, double reportTime, bool forwardToBackup = false)
		{
			this.SetPropertyBaseValue(propertyName, newValue);
			this.Refresh(false);

			if (forwardToBackup)
			{
				initialSimulationObject.SetPropertyBaseValue(propertyName, newValue);
			}

			// Parents that implement IEncounterEntity but are not EncounterEntity are not
			// refreshed.
			if (this.Parent != null && this.Parent is EncounterEntity)
			{
				var parentEncounterEntity = this.Parent as EncounterEntity;
				parentEncounterEntity.Refresh(false);
			}
		}

		/// <summary>
		/// Reads the computed property value of the backup, not its base value, and returns 0 when
		/// no backup has been built.
		/// </summary>
		public float GetInitialPropertyValue(StaticString propertyName)
		{
			if (this.initialSimulationObject == null)
			{
				return 0f;
			}
			return this.initialSimulationObject.GetPropertyValue(propertyName);
		}

		public EncounterEntityTags GetEntityTagsAtTime(double time, IEncounterEntity referenceEntity)
		{
			// Computes tags from the current status and relations through the static
			// GetEntityTags.
			return GetEntityTags(this, referenceEntity);
		}

		/// <summary>
		/// With a null reference the result is None. Otherwise Me or Other is chosen by GUID, and
		/// SameGroup or OtherGroup is added only when the reference implements
		/// IEncounterEntityGroup.
		/// </summary>
		public virtual EncounterEntityTags GetEntityTags(IEncounterEntity referenceEntity)
		{
			EncounterEntityTags result = EncounterEntityTags.None;
			if (referenceEntity != null)
			{
				if (referenceEntity.EncounterEntityGUID == this.EncounterEntityGUID)
				{
					result |= EncounterEntityTags.Me;
				}
				else
				{
					result |= EncounterEntityTags.Other;
				}

				if (referenceEntity is IEncounterEntityGroup)
				{
					IEncounterEntityGroup referenceEntityGroup = referenceEntity as IEncounterEntityGroup;
					if (referenceEntityGroup.GroupEncounterGUID == this.GroupEncounterGUID)
					{
						result |= EncounterEntityTags.SameGroup;
					}
					else
					{
						result |= EncounterEntityTags.OtherGroup;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Recursively walks up the parent chain and returns the nearest ancestor that passes the
		/// filter, with tags computed against referenceEntity. It returns null once it reaches an
		/// entity with no parent. filterDefinition must be non-null.
		/// </summary>
		public IEncounterEntity GetFilteredParent(EncounterEntityFilterDefinition filterDefinition, IEncounterEntity referenceEntity)
		{
			if (this.Parent != null)
			{
				// Checks if the entity is valid
				EncounterEntityTags entityTags = EncounterEntity.GetEntityTags(this.Parent, referenceEntity);

				if (filterDefinition.IsEntityValid(this.Parent.Type, entityTags, this.Parent.PrerequisiteContext))
				{
					return this.Parent;
				}

				return this.Parent.GetFilteredParent(filterDefinition, referenceEntity);
			}

			return null;
		}

		/// <summary>
		/// Gets the sub entities corresponding to the filter definition.
		/// The sub entities are filtered in order to keep only needed entities that satisfy the requirements.
		/// </summary>
		/// <param name="filterDefinition">The filter definition to apply.</param>
		/// <param name="referenceEntity">The reference entity to compare the filter to.</param>
		public IEnumerable<IEncounterEntity> GetFilteredSubEntitiesAtTime(double time, IEnumerable<IEncounterEntity> subEntities, EncounterEntityFilterDefinition filterDefinition, IEncounterEntity referenceEntity)
		{
			// Levels with no defined sub entity type yield nothing at all, even with a null
			// filter.
			if (this.SubEntityType == EncounterEntityType.Undefined)
			{
				yield break;
			}

			// A larger EncounterEntityType value is treated as a deeper level. A null filter or a
			// matching type filters this level; a filter type above SubEntityType descends into
			// each sub entity's own SubEntities; a smaller filter type yields nothing. Since this
			// is an iterator, none of it runs until enumeration.
			if (filterDefinition == null || filterDefinition.EntityType == this.SubEntityType)
			{
				foreach (IEncounterEntity subEntity in this.GetFilteredSubEntitiesInternalAtTime(time, subEntities, filterDefinition, referenceEntity))
				{
					yield return subEntity;
				}
			}
			else if (filterDefinition.EntityType > this.SubEntityType)
			{
				// Go deeper in order to find specific entity
				foreach (IEncounterEntity encounterEntity in subEntities)
				{
					foreach (IEncounterEntity filteredSubEntity in encounterEntity.GetFilteredSubEntitiesAtTime(time, encounterEntity.SubEntities, filterDefinition, referenceEntity))
					{
						yield return filteredSubEntity;
					}
				}
			}
		}


		/// <summary>
		/// Gets the sub entities corresponding to the filter definition.
		/// The sub entities are filtered in order to keep only needed entities that satisfy the requirements.
		/// </summary>
		/// <param name="filterDefinition">The filter definition to apply.</param>
		/// <param name="referenceEntity">The reference entity to compare the filter to.</param>
		public virtual IEnumerable<IEncounterEntity> GetFilteredSubEntities(IEnumerable<IEncounterEntity> subEntities, EncounterEntityFilterDefinition filterDefinition, IEncounterEntity referenceEntity)
		{
			if (this.SubEntityType == EncounterEntityType.Undefined)
			{
				yield break;
			}

			// Same branching as the time-based variant, but with tags from the static
			// GetEntityTags.
			if (filterDefinition == null || filterDefinition.EntityType == this.SubEntityType)
			{
				foreach (IEncounterEntity subEntity in this.GetFilteredSubEntitiesInternal(subEntities, filterDefinition, referenceEntity))
				{
					yield return subEntity;
				}
			}
			else if (filterDefinition.EntityType > this.SubEntityType)
			{
				// Go deeper in order to find specific entity
				foreach (IEncounterEntity encounterEntity in subEntities)
				{
					foreach (IEncounterEntity filteredSubEntity in encounterEntity.GetFilteredSubEntities(encounterEntity.SubEntities, filterDefinition, referenceEntity))
					{
						yield return filteredSubEntity;
					}
				}
			}
		}

		/// <summary>
		/// Appends matches into result instead of yielding, and descends through SubEntitiesList.
		/// result must be non-null and is never cleared here, so repeated calls accumulate entries.
		/// </summary>
		public virtual void GetFilteredSubEntities(List<IEncounterEntity> subEntities, EncounterEntityFilterDefinition filterDefinition, IEncounterEntity referenceEntity, ref List<IEncounterEntity> result)
		{
			if (this.SubEntityType == EncounterEntityType.Undefined)
			{
				return;
			}

			if (filterDefinition == null || filterDefinition.EntityType == this.SubEntityType)
			{
				this.GetFilteredSubEntitiesInternal(subEntities, filterDefinition, referenceEntity, ref result);
			}
			else if (filterDefinition.EntityType > this.SubEntityType)
			{
				// Go deeper in order to find specific entity
				for (int i = 0; i < subEntities.Count; i++)
				{
					IEncounterEntity encounterEntity = subEntities[i];
					encounterEntity.GetFilteredSubEntities(encounterEntity.SubEntitiesList, filterDefinition, referenceEntity, ref result);
				}
			}
		}

		protected IEnumerable<IEncounterEntity> GetFilteredSubEntitiesInternalAtTime(double time, IEnumerable<IEncounterEntity> subEntities, EncounterEntityFilterDefinition filterDefinition, IEncounterEntity referenceEntity)
		{
			// With a null filter, each sub entity is yielded followed by its descendants, depth
			// first. Example: children A (with grandchild B) and C give A, B, C. With a filter,
			// only direct sub entities that pass are yielded and there is no descent.
			if (filterDefinition == null)
			{
				foreach (IEncounterEntity subEntity in subEntities)
				{
					yield return subEntity;

					foreach (IEncounterEntity subSubEntity in subEntity.GetFilteredSubEntitiesAtTime(time, subEntity.SubEntities, filterDefinition, referenceEntity))
					{
						yield return subSubEntity;
					}
				}
			}
			else
			{
				foreach (IEncounterEntity subEntity in subEntities)
				{
					EncounterEntityTags subEntityTags = subEntity.GetEntityTagsAtTime(time, referenceEntity);
					if (filterDefinition.IsEntityValid(subEntity.Type, subEntityTags, subEntity.PrerequisiteContext))
					{
						yield return subEntity;
					}
				}
			}
		}

		protected IEnumerable<IEncounterEntity> GetFilteredSubEntitiesInternal(IEnumerable<IEncounterEntity> subEntities, EncounterEntityFilterDefinition filterDefinition, IEncounterEntity referenceEntity)
		{
			if (filterDefinition == null)
			{
				foreach (IEncounterEntity subEntity in subEntities)
				{
					yield return subEntity;

					foreach (IEncounterEntity subSubEntity in subEntity.GetFilteredSubEntities(subEntity.SubEntities, filterDefinition, referenceEntity))
					{
						yield return subSubEntity;	
					}
				}
			}
			else
			{
				foreach (IEncounterEntity subEntity in subEntities)
				{
					EncounterEntityTags subEntityTags = GetEntityTags(subEntity, referenceEntity);
					if (filterDefinition.IsEntityValid(subEntity.Type, subEntityTags, subEntity.PrerequisiteContext))
					{
						yield return subEntity;
					}
				}
			}
		}

		protected void GetFilteredSubEntitiesInternal(List<IEncounterEntity> subEntities, EncounterEntityFilterDefinition filterDefinition, IEncounterEntity referenceEntity, ref List<IEncounterEntity> result)
		{
			// Same order as the enumerable version: each entity is added before its descendants,
			// and with a filter only direct sub entities that pass are added.
			if (filterDefinition == null)
			{
				for (int i = 0; i < subEntities.Count; i++)
				{
					IEncounterEntity encounterEntity = subEntities[i];
					result.Add(encounterEntity);
					encounterEntity.GetFilteredSubEntities(encounterEntity.SubEntitiesList, filterDefinition, referenceEntity, ref result);
				}
			}
			else
			{
				for (int i = 0; i < subEntities.Count; i++)
				{
					IEncounterEntity encounterEntity = subEntities[i];
					EncounterEntityTags subEntityTags = EncounterEntity.GetEntityTags(encounterEntity, referenceEntity);
					if (filterDefinition.IsEntityValid(encounterEntity.Type, subEntityTags, encounterEntity.PrerequisiteContext))
					{
						result.Add(encounterEntity);
					}
				}
			}
		}

		/// <summary>
		/// Duplicates the base object, or creates an empty one when there is none, then adds the
		/// default descriptor and refreshes. The backup is taken after those steps so it includes
		/// the descriptor. Example: name "X" gives a backup named "X_Backup".
		/// </summary>
		protected virtual void BuildSimulationObject(StaticString name)
		{
			SimulationObject simulationObject = this.GetSimulationObjectToBuildUpon();
			if (simulationObject != null)
			{
				this.SimulationObject = simulationObject.DuplicateFlat(name);
			}
			else
			{
				this.SimulationObject = new SimulationObject(name);
			}

			this.AddDefaultDescriptor();
			this.Refresh(false);

			// Later calls rebuild SimulationObject but keep the first backup, so restores return
			// to the state from the first build.
			if (this.initialSimulationObject == null)
			{
				this.initialSimulationObject = this.SimulationObject.DuplicateFlat(name + "_Backup");

				EncounterEntity encounterEntityParent = this.Parent as EncounterEntity;
				// The backup is attached under the parent's backup only if the parent already
				// built its own.
				if (encounterEntityParent != null && encounterEntityParent.initialSimulationObject != null)
				{
					encounterEntityParent.initialSimulationObject.AddChild(this.initialSimulationObject);
				}
			}
		}

		protected virtual SimulationObject GetSimulationObjectToBuildUpon()
		{
			// Null makes BuildSimulationObject start from a new, empty simulation object.
			return null;
		}

		/// <summary>
		/// Adds the default descriptor, or removes it when add is false. It does nothing when no
		/// default descriptor name is given or the database has no entry for it.
		/// </summary>
		protected virtual void AddDefaultDescriptor(bool add = true)
		{
			if(this.SimulationObjectDefaultDescriptor == null)
			{
				return;
			}

			IDatabase<SimulationDescriptor> database = Databases.GetDatabase<SimulationDescriptor>(false);
			Encounter.AssertNotNull(database);

			SimulationDescriptor simulationCasterDescriptor = null;
			if (database.TryGetValue(this.SimulationObjectDefaultDescriptor, out simulationCasterDescriptor))
			{
                if (add)
                {
				    this.AddDescriptor(simulationCasterDescriptor, false);
                }
                else
                {
                    this.RemoveDescriptor(simulationCasterDescriptor);
                }
			}
		}

		protected override void Dispose(bool disposing)
		{
			// The disposed flag makes repeated calls no-ops; base.Dispose runs before the backup
			// and prerequisite context are released.
			if (this.disposed)
			{
				return;
			}
			base.Dispose(disposing);

			if (disposing)
			{
				if (this.initialSimulationObject != null)
				{
					this.initialSimulationObject.Dispose();
				}

				this.Parent = null;

				if (this.prerequisiteContext != null)
				{
					this.prerequisiteContext.InterpreterContext.Clear();
					this.prerequisiteContext.SimulationObject = null;
					this.prerequisiteContext = null;
				}

				this.disposed = true;
			}
		}

		/// <summary>
		/// Exposes the wrapped simulation object through the IEncounterEntity interface.
		/// </summary>
		SimulationObject IEncounterEntity.SimulationObject
		{
			get
			{
				return this.SimulationObject;
			}
		}
	}
