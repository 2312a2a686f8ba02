/*
 * Applies creation orders to the client's game state. Each processor is an iterator that checks
 * the order's GUIDs, indices and database names and returns early on the first failed check. It
 * then builds and registers the alliance, encounter, coordination request, diplomatic contract or
 * fleet mission that the order describes. The processors share the service lookups, the databases
 * and the Game.Empires array. None of them yields a value: all their work runs on the first step
 * of enumeration and ends at a yield break.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

public partial class GameClient : GameInterface, IGameClient, IGameInterface, IDisposable
{
	/// <summary>
	/// Checks the order, destroys the listed wars, creates the alliance, adds each listed empire to
	/// it and then notifies every non-eliminated major empire that the alliance was created.
	/// </summary>
	private IEnumerator CreateAllianceProcessor(OrderCreateAlliance order)
	{
		IAllianceRepositoryService allianceRepositoryService = Services.GetService<IAllianceRepositoryService>();
		if (!order.GUID.IsValid)
		{
			Game.LogError("Order processor failed because the GUID is not valid.");
			yield break;
		}
		IDatabase<AllianceGuiElement> database = Databases.GetDatabase<AllianceGuiElement>(false);
		AllianceGuiElement allianceGuiElement = null;
		if (!database.TryGetValue(order.AllianceGuiElementName, out allianceGuiElement))
		{
			LogWarning("Processor failed because the element '{0}' could not be found in database.", new object[]
			{
				order.AllianceGuiElementName
			});
			yield break;
		}
		IDiplomaticWarRepositoryService diplomaticWarRepositoryService = Services.GetService<IDiplomaticWarRepositoryService>();
		// Every war instance is looked up before any is destroyed, so one unknown GUID aborts the
		// order with no war destroyed. A null or empty array skips war destruction entirely.
		if (order.WarInstancesToDestroyGUIDs != null && order.WarInstancesToDestroyGUIDs.Length > 0)
		{
			List<WarInstance> warInstances = new List<WarInstance>();
			for (int i = 0; i < order.WarInstancesToDestroyGUIDs.Length; i++)
			{
				WarInstance warInstanceToDestroy = null;
				if (!diplomaticWarRepositoryService.TryGetWarInstance(order.WarInstancesToDestroyGUIDs[i], out warInstanceToDestroy))
				{
					Game.LogError("Order processor failed because the war instance #{0} could not be found in the repository.", new object[]
					{
						order.WarInstancesToDestroyGUIDs[i]
					});
					yield break;
				}
				warInstances.Add(warInstanceToDestroy);
			}
			for (int j = 0; j < warInstances.Count; j++)
			{
				WarInstance warInstance = warInstances[j];
				// DestroyWarInstance lives on the control interface, so the repository service is
				// cast to it; the explicit cast throws InvalidCastException if the service does
				// not implement that interface.
				IDiplomaticWarRepositoryControl diplomaticWarRepositoryControl = (IDiplomaticWarRepositoryControl)diplomaticWarRepositoryService;
				diplomaticWarRepositoryControl.DestroyWarInstance(warInstance, true);
			}
		}
		Alliance alliance = allianceRepositoryService.CreateAlliance(order.GUID, allianceGuiElement, false, true);
		IEventService eventService = Services.GetService<IEventService>();
		int k = 0;
		// Each index is used directly into Game.Empires and must lie in its range. Each member
		// empire's foreign affairs agency has its alliance-order wait flag cleared as it joins.
		while (k < order.EmpireIndices.Length)
		{
			Empire empire = this.Game.Empires[(int)order.EmpireIndices[k]];
			Game.AssertNotNull(empire);
			DepartmentOfForeignAffairs agency = empire.GetAgency<DepartmentOfForeignAffairs>();
			Game.AssertNotNull(agency);
			agency.IsWaitingForAllianceOrder = false;
			alliance.AddEmpire(empire);
			k++;
		}
		// The alliance is refreshed once, after every member has been added, and the creation
		// events are sent only after that refresh.
		allianceRepositoryService.RefreshAlliance(alliance);
		foreach (MajorEmpire empire2 in this.Game.EnumerableNonEliminatedMajorEmpires)
		{
			eventService.Notify(new EventAllianceCreated(empire2, alliance));
		}
		yield break;
	}

	/// <summary>
	/// Runs the same arena checks as CreateEncounterProcessor, then adds the contenders, the group
	/// setups and the battle-setup events. Every failure returns silently without logging.
	/// </summary>
	private IEnumerator CreateAndInitEncounterProcessor(OrderCreateAndInitEncounter order)
	{
		IEncounterRepositoryService service = Services.GetService<IEncounterRepositoryService>();
		Game.AssertNotNull(service);
		if (!order.EncounterGUID.IsValid)
		{
			yield break;
		}
		IGameEntityRepositoryService service2 = Services.GetService<IGameEntityRepositoryService>();
		if (service2 == null)
		{
			yield break;
		}
		IGameEntity gameEntity = null;
		if (!service2.TryGetValue(order.OrbitGUID, out gameEntity))
		{
			yield break;
		}
		GameNode encounterNode = gameEntity as GameNode;
		if (encounterNode == null)
		{
			yield break;
		}
		IDatabase<EncounterArenaDefinition> database = Databases.GetDatabase<EncounterArenaDefinition>(false);
		if (database == null)
		{
			yield break;
		}
		EncounterArenaDefinition encounterArenaDefinition = null;
		if (!database.TryGetValue(order.EncounterArenaDefinitionName, out encounterArenaDefinition))
		{
			yield break;
		}
		// The orbit node receives the arena definition before the encounter is built on that node.
		encounterNode.EncounterArenaDefinition = encounterArenaDefinition;
		Encounter encounter = new Encounter(order.EncounterGUID, encounterNode, encounterArenaDefinition, null, order.ParentEncounterGUID);
		encounter.SetupTimeLimit = order.SetupTimeLimit;
		service.Register(encounter);
		// The encounter is already registered at this point. If the contender data fails to parse,
		// it stays registered, but no group setup is applied and no event is sent.
		if (!ParseEncounterContendersJoinData(encounter, order.ContendersJoinData))
		{
			yield break;
		}
		// Only the first group with each role receives a setup. A missing group or a null setup in
		// the order leaves that side unchanged.
		EncounterGroup firstGroupByRole = encounter.GetFirstGroupByRole(EncounterGroupRole.Attacker);
		if (firstGroupByRole != null && order.AttackingGroupSetup != null)
		{
			firstGroupByRole.SetInitialSetup(order.AttackingGroupSetup);
		}
		EncounterGroup firstGroupByRole2 = encounter.GetFirstGroupByRole(EncounterGroupRole.Defender);
		if (firstGroupByRole2 != null && order.DefendingGroupSetup != null)
		{
			firstGroupByRole2.SetInitialSetup(order.DefendingGroupSetup);
		}
		IEventService eventService = Services.GetService<IEventService>();
		// Sends one EventBattleSetup per contender, addressed to that contender's empire, then a
		// single AIEventBattleSetup for the whole encounter. No event is sent if the event service
		// is absent.
		if (eventService != null)
		{
			foreach (EncounterContender encounterContender in encounter.GetContenders())
			{
				eventService.Notify(new EventBattleSetup(encounterContender.Empire, encounter));
			}
			eventService.Notify(new AIEventBattleSetup(encounter));
		}
		yield break;
	}

	/// <summary>
	/// EmpireIndex is used without a range check, so an index outside Game.Empires throws instead
	/// of returning.
	/// </summary>
	private IEnumerator CreateCoordinationRequestProcessor(OrderCreateCoordinationRequest order)
	{
		Empire empire = this.Game.Empires[order.EmpireIndex];
		ICoordinationRequestRepositoryService coordinationRequestRepositoryService = Services.GetService<ICoordinationRequestRepositoryService>();
		Game.AssertNotNull(coordinationRequestRepositoryService);
		coordinationRequestRepositoryService.CreateCoordinationRequest(order.CoordinationRequestGUID, empire, order.RequestType, order.GalaxyPosition, order.Message, true);
		yield break;
	}

	/// <summary>
	/// Logs the whole order first, so rejected contracts still leave a trace of their contents.
	/// </summary>
	private IEnumerator CreateDiplomaticContractProcessor(OrderCreateDiplomaticContract order)
	{
		Diagnostics.Log(order.ToString());
		if (!order.ContractGUID.IsValid)
		{
			Diagnostics.LogError("Contract GUID is not valid.");
			yield break;
		}
		// Both indices must lie in [0, Empires.Length). For example, with 8 empires, index 8 or -1
		// on either side logs the error and ends the order.
		if (order.EmpireWhichInitiatedIndex < 0 || order.EmpireWhichInitiatedIndex >= this.Game.Empires.Length || order.EmpireWhichReceivesIndex < 0 || order.EmpireWhichReceivesIndex >= this.Game.Empires.Length)
		{
			Diagnostics.LogError("Invalid empires index (initiator: {0}, reveiver: {1}).", new object[]
			{
				order.EmpireWhichInitiatedIndex,
				order.EmpireWhichReceivesIndex
			});
			yield break;
		}
		Empire empireWhichInitiated = this.Game.Empires[order.EmpireWhichInitiatedIndex];
		Empire empireWhichReceives = this.Game.Empires[order.EmpireWhichReceivesIndex];
		DiplomaticContract diplomaticContract = new DiplomaticContract(order.ContractGUID, empireWhichInitiated, empireWhichReceives, order.Options);
		diplomaticContract.EmpireWhichProposesEmpirePointInvestment = order.EmpireWhichProposesEmpirePointInvestment;
		diplomaticContract.EmpireWhichReceivesEmpirePointInvestment = order.EmpireWhichReceivesEmpirePointInvestment;
		// The same contract object is registered in the general entity repository and then in the
		// contract repository through its control interface.
		IGameEntityRepositoryService service = Services.GetService<IGameEntityRepositoryService>();
		service.Register(diplomaticContract);
		IDiplomaticContractRepositoryControl diplomaticContractRepositoryControl = (IDiplomaticContractRepositoryControl)Services.GetService<IDiplomaticContractRepositoryService>();
		diplomaticContractRepositoryControl.Register(diplomaticContract);
		yield break;
	}

	/// <summary>
	/// Builds an encounter on the orbit node with no contenders and no parent, which is why
	/// GameEntityGUID.Zero is passed.
	/// </summary>
	private IEnumerator CreateEncounterProcessor(OrderCreateEncounter order)
	{
		IEncounterRepositoryService service = Services.GetService<IEncounterRepositoryService>();
		Game.AssertNotNull(service);
		if (!order.EncounterGUID.IsValid)
		{
			yield break;
		}
		IGameEntityRepositoryService service2 = Services.GetService<IGameEntityRepositoryService>();
		if (service2 == null)
		{
			yield break;
		}
		IGameEntity gameEntity = null;
		if (!service2.TryGetValue(order.OrbitGUID, out gameEntity))
		{
			yield break;
		}
		GameNode encounterNode = gameEntity as GameNode;
		if (encounterNode == null)
		{
			yield break;
		}
		IDatabase<EncounterArenaDefinition> database = Databases.GetDatabase<EncounterArenaDefinition>(false);
		if (database == null)
		{
			yield break;
		}
		EncounterArenaDefinition encounterArenaDefinition = null;
		if (!database.TryGetValue(order.EncounterArenaDefinitionName, out encounterArenaDefinition))
		{
			yield break;
		}
		encounterNode.EncounterArenaDefinition = encounterArenaDefinition;
		Empire replayEmpire = null;
		// The result of the replay-empire lookup is not checked, so a missing replay empire does
		// not stop the order.
		service2.TryGetValue<Empire>(order.ReplayEmpireGUID, out replayEmpire);
		Encounter encounter = new Encounter(order.EncounterGUID, encounterNode, encounterArenaDefinition, replayEmpire, GameEntityGUID.Zero);
		encounter.SetupTimeLimit = order.SetupTimeLimit;
		service.Register(encounter);
		yield break;
	}

	/// <summary>
	/// Checks the fleet, the targets and the mission definition. It then moves the fleet from any
	/// current mission to a newly registered one.
	/// </summary>
	private IEnumerator CreateFleetMissionProcessor(OrderCreateFleetMission order)
	{
		IGameEntityRepositoryService service = Services.GetService<IGameEntityRepositoryService>();
		if (service == null)
		{
			Diagnostics.LogError(Diagnostics.Flags.Order, "The game entity repository cannot be found");
			yield break;
		}
		if (!order.MissionGUID.IsValid)
		{
			Diagnostics.LogError(Diagnostics.Flags.Order, "The guid generation failed");
			yield break;
		}
		if (!order.FleetGUID.IsValid)
		{
			Diagnostics.LogError(Diagnostics.Flags.Order, "The fleet guid is invalid");
			yield break;
		}
		// The gameEntity variable is reused as the out target of the later lookups. The fleet
		// reference is taken before those lookups run.
		IGameEntity gameEntity;
		if (!service.TryGetValue(order.FleetGUID, out gameEntity))
		{
			Diagnostics.LogError(Diagnostics.Flags.Order, "The fleet game entity #{0} is not in the repository", new object[]
			{
				order.FleetGUID
			});
			yield break;
		}
		Fleet fleet = gameEntity as Fleet;
		if (fleet == null)
		{
			Diagnostics.LogError(Diagnostics.Flags.Order, "The game entity #{0} is not a fleet", new object[]
			{
				order.FleetGUID
			});
			yield break;
		}
		if (order.TargetEmpiresGUIDs == null)
		{
			Diagnostics.LogError(Diagnostics.Flags.Order, "Missing target empires array");
			yield break;
		}
		if (order.TargetGUIDs == null)
		{
			Diagnostics.LogError(Diagnostics.Flags.Order, "Missing targets array");
			yield break;
		}
		// Each target only has to exist in the entity repository; its type is not checked. An
		// empty array passes, so a mission may have no targets.
		if (order.TargetEmpiresGUIDs.Length > 0)
		{
			for (int i = 0; i < order.TargetEmpiresGUIDs.Length; i++)
			{
				if (!service.TryGetValue(order.TargetEmpiresGUIDs[i], out gameEntity))
				{
					Diagnostics.LogError(Diagnostics.Flags.Order, "The target empire game entity #{0} is not in the repository", new object[]
					{
						order.TargetEmpiresGUIDs[i]
					});
					yield break;
				}
			}
		}
		if (order.TargetGUIDs.Length > 0)
		{
			for (int j = 0; j < order.TargetGUIDs.Length; j++)
			{
				if (!service.TryGetValue(order.TargetGUIDs[j], out gameEntity))
				{
					Diagnostics.LogError(Diagnostics.Flags.Order, "The target game entity #{0} is not in the repository", new object[]
					{
						order.TargetGUIDs[j]
					});
					yield break;
				}
			}
		}
		IDatabase<FleetMissionDefinition> database = Databases.GetDatabase<FleetMissionDefinition>(false);
		Game.AssertNotNull(database);
		FleetMissionDefinition fleetMissionDefinition = null;
		if (!database.TryGetValue(order.FleetMissionName, out fleetMissionDefinition))
		{
			Diagnostics.LogError(Diagnostics.Flags.Order, "The fleet mission definition is not in the database", new object[]
			{
				order.FleetMissionName
			});
			yield break;
		}
		IFleetMissionManagementService service2 = Services.GetService<IFleetMissionManagementService>();
		Game.AssertNotNull(service2);
		IFleetMissionRepositoryService service3 = Services.GetService<IFleetMissionRepositoryService>();
		Game.AssertNotNull(service3);
		// The mission belongs to the fleet's own empire. The fleet is unassigned first and the
		// mission is registered before the fleet is assigned to the new mission's GUID.
		FleetMission fleetMission = new FleetMission(fleetMissionDefinition, fleet.Empire.GUID, order.MissionGUID, order.TargetEmpiresGUIDs, order.TargetGUIDs);
		service2.UnassignFleet(fleet.GUID);
		service3.Register(fleetMission);
		service2.AssignFleet(fleet.GUID, fleetMission.GUID);
		yield break;
	}
}
