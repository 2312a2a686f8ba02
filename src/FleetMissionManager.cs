/*
 * Keeps every fleet mission in a dictionary keyed by the mission GUID as a ulong, and mirrors each
 * mission into the game entity repository. AssignFleet first takes a fleet out of any other
 * mission. Removing the last fleet from a mission unregisters that mission. On Load, saved
 * missions are registered in the entity repository again. LoadGame then drops missions whose
 * definition did not resolve. After Ignite, destroyed fleets of minor empires are unassigned
 * through the event service.
 */
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using Cyrotor;
using Cyrotor.IO;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;

public class FleetMissionManager : GameAncillary, IFleetMissionManagementService, IFleetMissionRepositoryService, IService, IRepositoryService<FleetMission>, IEnumerable<FleetMission>, System.Collections.IEnumerable
{
	private IEventService eventService;

	/// <summary>
	/// Every lookup casts GameEntityGUID to ulong to match these keys.
	/// </summary>
	private Dictionary<ulong, FleetMission> fleetMissions = new Dictionary<ulong, FleetMission>();

	/// <summary>
	/// Throws for an unknown GUID, whereas the other lookups return null or false.
	/// </summary>
	public FleetMission this[GameEntityGUID guid] => fleetMissions[(ulong)guid];

	public event CollectionChangeEventHandler OnFleetMissionCollectionChanged;

	public bool AssignFleet(GameEntityGUID fleetGUID, GameEntityGUID fleetMissionGUID)
	{
		global::Game.Assert(fleetGUID.IsValid);
		global::Game.Assert(fleetMissionGUID.IsValid);
		// Example: a fleet in mission A assigned to B is first removed from A (A is unregistered
		// if that empties it), then added to B. If B does not exist, the fleet ends up in no
		// mission and false is returned. If the fleet is already in B, nothing is removed and
		// B.AssignFleet returns false.
		FleetMission fleetMission = GetFleetMission(fleetGUID);
		if (fleetMission != null && fleetMission.GUID != fleetMissionGUID)
		{
			UnassignFleet(fleetGUID, fleetMission);
		}
		if (fleetMissions.TryGetValue((ulong)fleetMissionGUID, out FleetMission value))
		{
			return value.AssignFleet(fleetGUID);
		}
		global::Game.LogError("[FleetMissionManager] fleet mission #{0} does not exist", fleetMissionGUID);
		return false;
	}

	/// <summary>
	/// Linear scan over all missions; returns the first one holding the fleet, or null.
	/// </summary>
	public FleetMission GetFleetMission(GameEntityGUID fleetGUID)
	{
		FleetMission result = null;
		foreach (FleetMission value in fleetMissions.Values)
		{
			if (value.IsFleetAssigned(fleetGUID))
			{
				result = value;
				break;
			}
		}
		return result;
	}

	public bool UnassignFleet(GameEntityGUID fleetGUID)
	{
		FleetMission fleetMission = GetFleetMission(fleetGUID);
		if (fleetMission != null)
		{
			return UnassignFleet(fleetGUID, fleetMission);
		}
		return false;
	}

	public bool UnassignFleet(GameEntityGUID fleetGUID, GameEntityGUID fleetMissionGUID)
	{
		global::Game.Assert(fleetGUID.IsValid);
		global::Game.Assert(fleetMissionGUID.IsValid);
		if (fleetMissions.TryGetValue((ulong)fleetMissionGUID, out FleetMission value))
		{
			return UnassignFleet(fleetGUID, value);
		}
		return false;
	}

	/// <summary>
	/// Shared by the public overloads and the fleet-destroyed handler, so every unassignment
	/// unregisters a mission left empty.
	/// </summary>
	private bool UnassignFleet(GameEntityGUID fleetGUID, FleetMission fleetMission)
	{
		if (fleetMission.UnassignFleet(fleetGUID))
		{
			if (fleetMission.IsEmpty())
			{
				Unregister(fleetMission);
			}
			return true;
		}
		return false;
	}

	public IEnumerator<FleetMission> GetEnumerator()
	{
		return ((IEnumerable<FleetMission>)fleetMissions.Values).GetEnumerator();
	}

	public void Register(FleetMission instance)
	{
		// A GUID already present is ignored silently; otherwise the mission goes into both the
		// dictionary and the entity repository before the Add event.
		if (!fleetMissions.ContainsKey((ulong)instance.GUID))
		{
			IGameEntityRepositoryService service = Services.GetService<IGameEntityRepositoryService>();
			global::Game.AssertNotNull(service);
			fleetMissions.Add((ulong)instance.GUID, instance);
			((IRepositoryService<IGameEntity>)service).Register(instance);
			NotifyFleetMissionCollectionChanged(CollectionChangeAction.Add, instance);
		}
	}

	public void Unregister(FleetMission instance)
	{
		Unregister(instance.GUID);
	}

	public void Unregister(GameEntityGUID guid)
	{
		// Unknown GUIDs do nothing and raise no event.
		if (fleetMissions.TryGetValue((ulong)guid, out FleetMission value))
		{
			IGameEntityRepositoryService service = Services.GetService<IGameEntityRepositoryService>();
			global::Game.AssertNotNull(service);
			service.Unregister(guid);
			fleetMissions.Remove((ulong)guid);
			NotifyFleetMissionCollectionChanged(CollectionChangeAction.Remove, value);
		}
	}

	System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
	{
		return fleetMissions.Values.GetEnumerator();
	}

	private void NotifyFleetMissionCollectionChanged(CollectionChangeAction action, FleetMission fleetMission)
	{
		if (this.OnFleetMissionCollectionChanged != null)
		{
			this.OnFleetMissionCollectionChanged(this, new CollectionChangeEventArgs(action, fleetMission));
		}
	}

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		// Replaces the map on load; these missions reach the entity repository only in Load.
		fleetMissions = serializer.SerializeElement("FleetMissions", fleetMissions);
	}

	public override System.Collections.IEnumerator BindServices(IServiceContainer serviceContainer)
	{
		global::Game.AssertNotNull(serviceContainer);
		yield return base.BindServices(serviceContainer);
		serviceContainer.AddService<IFleetMissionManagementService>(this);
		serviceContainer.AddService<IFleetMissionRepositoryService>(this);
	}

	public override void UnbindServices(IServiceContainer serviceContainer)
	{
		global::Game.AssertNotNull(serviceContainer);
		serviceContainer.RemoveService<IFleetMissionManagementService>();
		serviceContainer.RemoveService<IFleetMissionRepositoryService>();
		base.UnbindServices(serviceContainer);
	}

	public override System.Collections.IEnumerator Ignite(IServiceContainer serviceContainer)
	{
		yield return base.Ignite(serviceContainer);
		eventService = Services.GetService<IEventService>();
		global::Game.AssertNotNull(eventService);
		// Removed again in Releasing.
		eventService.EventRaised += EventService_EventRaised;
	}

	public override System.Collections.IEnumerator Load(Archive archive)
	{
		yield return base.Load(archive);
		IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
		global::Game.AssertNotNull(gameEntityRepositoryService);
		foreach (FleetMission value in fleetMissions.Values)
		{
			((IRepositoryService<IGameEntity>)gameEntityRepositoryService).Register(value);
		}
	}

	public override System.Collections.IEnumerator LoadGame(Game game)
	{
		yield return base.LoadGame(game);
		CheckDataConsistency();
	}

	protected override void Releasing()
	{
		if (eventService != null)
		{
			eventService.EventRaised -= EventService_EventRaised;
			eventService = null;
		}
		// Clears the map without unregistering missions from the entity repository and without
		// raising events.
		fleetMissions.Clear();
		base.Releasing();
	}

	private void CheckDataConsistency()
	{
		if (fleetMissions == null)
		{
			return;
		}
		// Iterates over a copy because Unregister removes entries from the dictionary, which would
		// break enumeration of its Values.
		List<FleetMission> list = new List<FleetMission>(fleetMissions.Values);
		for (int i = 0; i < list.Count; i++)
		{
			FleetMission fleetMission = list[i];
			if (fleetMission.Definition == null)
			{
				global::Game.LogWarning("[FleetMissionManager] fleet mission data was corrupted on loading, removing mission.");
				Unregister(fleetMission);
			}
		}
	}

	private void EventService_EventRaised(object sender, EventRaisedEventArgs e)
	{
		// Only minor-empire fleets are handled here; destroyed fleets of other empires keep their
		// assignment.
		if (e.RaisedEvent is EventFleetDestroyed eventFleetDestroyed && eventFleetDestroyed.Empire is MinorEmpire)
		{
			Fleet fleet = eventFleetDestroyed.Fleet;
			FleetMission fleetMission = GetFleetMission(fleet.GUID);
			if (fleetMission != null)
			{
				UnassignFleet(fleet.GUID, fleetMission);
			}
		}
	}
}
