/*
 * Groups fleets, by GUID, under one mission owned by a single empire, with a definition and
 * optional target empires and target entities. A fleet is added only if the game entity repository
 * holds it and it belongs to the owner empire. Every real add or remove clears the cached
 * read-only view and raises OnAssignedFleetsCollectionChanged. GUID and owner are saved as
 * attributes; the definition (as a database reference), the fleets and the targets are saved as
 * elements.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Text;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;

public class FleetMission : ISerializable, IGameEntity
{
	/// <summary>
	/// Built lazily by AssignedFleets and set to null on every change to assignedFleets, so the
	/// next read wraps the list again.
	/// </summary>
	private ReadOnlyCollection<GameEntityGUID> cachedFleets;

	private List<GameEntityGUID> assignedFleets;

	public FleetMissionDefinition Definition
	{
		get;
		private set;
	}

	public GameEntityGUID OwnerEmpireGUID
	{
		get;
		private set;
	}

	public GameEntityGUID GUID
	{
		get;
		private set;
	}

	public GameEntityGUID[] TargetEmpireGUIDs
	{
		get;
		private set;
	}

	public GameEntityGUID[] TargetGUIDs
	{
		get;
		private set;
	}

	public ReadOnlyCollection<GameEntityGUID> AssignedFleets
	{
		get
		{
			if (cachedFleets == null)
			{
				cachedFleets = assignedFleets.AsReadOnly();
			}
			return cachedFleets;
		}
	}

	public event CollectionChangeEventHandler OnAssignedFleetsCollectionChanged;

	/// <summary>
	/// Leaves every member unset; SerializeElements must run before the fleet methods, which all
	/// read assignedFleets.
	/// </summary>
	public FleetMission()
	{
	}

	/// <summary>
	/// Targets default to empty arrays rather than null.
	/// </summary>
	public FleetMission(FleetMissionDefinition definition, GameEntityGUID ownerEmpireGUID, GameEntityGUID guid)
		: this(definition, ownerEmpireGUID, guid, new GameEntityGUID[0], new GameEntityGUID[0])
	{
	}

	public FleetMission(FleetMissionDefinition definition, GameEntityGUID ownerEmpireGUID, GameEntityGUID guid, GameEntityGUID[] targetEmpireGUIDs, GameEntityGUID[] targetGUIDs)
	{
		Definition = definition;
		OwnerEmpireGUID = ownerEmpireGUID;
		GUID = guid;
		TargetEmpireGUIDs = targetEmpireGUIDs;
		TargetGUIDs = targetGUIDs;
		assignedFleets = new List<GameEntityGUID>();
	}

	public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		GUID = serializer.SerializeAttribute("GUID", GUID);
		OwnerEmpireGUID = serializer.SerializeAttribute("OwnerEmpireGUID", OwnerEmpireGUID);
	}

	public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		// The definition is stored as a reference into the FleetMissionDefinition database and
		// resolved from it on load; a result of null is what
		// FleetMissionManager.CheckDataConsistency checks for.
		Definition = (FleetMissionDefinition)serializer.SerializeElement("FleetMissionDefinitionReference", new DatabaseElementSerializer<FleetMissionDefinition>(Definition, Databases.GetDatabase<FleetMissionDefinition>(false)));
		assignedFleets = serializer.SerializeElement("AssignedFleets", assignedFleets);
		TargetEmpireGUIDs = serializer.SerializeElement("TargetEmpireGUIDs", TargetEmpireGUIDs);
		TargetGUIDs = serializer.SerializeElement("TargetGUIDs", TargetGUIDs);
	}

	/// <summary>
	/// Returns true when the fleet is found in the repository, even if an empire mismatch keeps it
	/// out of the list. Example: a fleet of another empire logs an error and returns true with
	/// nothing added. Returns false if the fleet is already assigned or is not in the repository.
	/// </summary>
	public bool AssignFleet(GameEntityGUID fleetGUID)
	{
		bool result = false;
		if (!assignedFleets.Contains(fleetGUID))
		{
			IGameEntityRepositoryService entityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
			Game.AssertNotNull(entityRepositoryService);
			if (entityRepositoryService.TryGetValue(fleetGUID, out Fleet fleet))
			{
				result = true;
				if (fleet.Empire.GUID == OwnerEmpireGUID)
				{
					assignedFleets.Add(fleetGUID);
					cachedFleets = null;
					NotifyAssignedFleetsCollectionChanged(CollectionChangeAction.Add, fleetGUID);
				}
				else
				{
					Game.LogError("[FleetMission] trying to add fleet #{0} to mission, but its empire#{1} does not match with the mission empire#{2}", fleetGUID, fleet.Empire.GUID, OwnerEmpireGUID);
				}
			}
			else
			{
				Game.LogError("[FleetMission] trying to add fleet #{0} to mission, but the entity is not in the repository", fleetGUID);
			}
		}
		return result;
	}

	public bool UnassignFleet(GameEntityGUID fleetGUID)
	{
		// Remove returns false when the GUID is absent, and then no event is raised.
		bool wasRemoved = assignedFleets.Remove(fleetGUID);
		if (wasRemoved)
		{
			cachedFleets = null;
			NotifyAssignedFleetsCollectionChanged(CollectionChangeAction.Remove, fleetGUID);
		}
		return wasRemoved;
	}

	public bool IsEmpty()
	{
		return assignedFleets.Count == 0;
	}

	public bool IsFleetAssigned(GameEntityGUID fleetGUID)
	{
		return assignedFleets.Contains(fleetGUID);
	}

	public override string ToString()
	{
		StringBuilder stringBuilder = new StringBuilder();
		// Produces, for example, "FleetMission 'Name' #guid; Fleets: 12, 15; EmpireGUIDs: 3". Each
		// list section is left out when it is null or empty.
		stringBuilder.AppendFormat("{0} '{1}' #{2}", GetType(), Definition.Name, GUID);
		if (assignedFleets != null && assignedFleets.Count > 0)
		{
			stringBuilder.Append("; Fleets: ");
			for (int i = 0; i < assignedFleets.Count; i++)
			{
				if (i > 0)
				{
					stringBuilder.Append(", ");
				}
				stringBuilder.Append((ulong)assignedFleets[i]);
			}
		}
		if (TargetEmpireGUIDs != null && TargetEmpireGUIDs.Length > 0)
		{
			stringBuilder.Append("; EmpireGUIDs: ");
			for (int j = 0; j < TargetEmpireGUIDs.Length; j++)
			{
				if (j > 0)
				{
					stringBuilder.Append(", ");
				}
				stringBuilder.Append((ulong)TargetEmpireGUIDs[j]);
			}
		}
		if (TargetGUIDs != null && TargetGUIDs.Length > 0)
		{
			stringBuilder.Append("; TargetGUIDs: ");
			for (int k = 0; k < TargetGUIDs.Length; k++)
			{
				if (k > 0)
				{
					stringBuilder.Append(", ");
				}
				stringBuilder.Append((ulong)TargetGUIDs[k]);
			}
		}
		return stringBuilder.ToString();
	}

	private void NotifyAssignedFleetsCollectionChanged(CollectionChangeAction action, GameEntityGUID fleetGUID)
	{
		// The null check skips raising the event when nothing is subscribed.
		if (this.OnAssignedFleetsCollectionChanged != null)
		{
			this.OnAssignedFleetsCollectionChanged(this, new CollectionChangeEventArgs(action, fleetGUID));
		}
	}
}
