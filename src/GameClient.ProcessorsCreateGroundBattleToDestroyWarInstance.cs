/*
 * Order processors for the game client, written as IEnumerator coroutines that finish on their
 * first MoveNext because they only ever yield break. Each one gets its services from Services,
 * checks the order, resolves entities by GUID or empire index, and then creates, registers or
 * destroys a ground battle, hacking beacon, alliance, war instance, encounter or backdoor. Most
 * failed checks log through Diagnostics or Game.LogError and return before anything changes.
 * Creation processors announce their result through the event service only once setup is complete.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Serialization;
using Cyrotor.Unity.AI;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public partial class GameClient : GameInterface, IGameClient, IGameInterface, IDisposable
{
	/// <summary>
	/// Both the attacker fleet and the defender colony must resolve. If either is missing, the
	/// processor logs the GUID that failed and stops before a battle is built.
	/// </summary>
	private IEnumerator CreateGroundBattleProcessor(OrderCreateGroundBattle order)
    {
        IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
        Game.AssertNotNull(gameEntityRepositoryService);

        Fleet fleet;
        if (gameEntityRepositoryService.TryGetValue<Fleet>(order.AttackerFleetGUID, out fleet) == false)
        {
            Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve game entity #{2}", new object[3]
			{
				base.GetType(),
				order.GetType(),
				order.AttackerFleetGUID
			});
            yield break;
        }

        ColonizedStarSystem colonizedStarSystem;
        if (gameEntityRepositoryService.TryGetValue<ColonizedStarSystem>(order.DefenderColonizedStarSystemGUID, out colonizedStarSystem) == false)
        {
            Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve game entity #{2}", new object[3]
			{
				base.GetType(),
				order.GetType(),
				order.DefenderColonizedStarSystemGUID
			});
            yield break;
        }
        
        Empire replayEmpire;
        // The return value is ignored, so the battle is still built when the replay empire GUID
        // does not resolve, using whatever TryGetValue wrote out.
        gameEntityRepositoryService.TryGetValue(order.ReplayEmpireGUID, out replayEmpire);

        GroundBattle groundBattle = new GroundBattle(order.GroundBattleGUID, fleet, colonizedStarSystem, order.AttackerStrategy, order.DefenderStrategy, replayEmpire, order.HasBeenReplayed);
        // Load runs before the battle is registered or announced, so listeners and the repository
        // never see an unloaded battle.
        groundBattle.Load();

        IGroundBattleRepositoryService groundBattleRepositoryService = Services.GetService<IGroundBattleRepositoryService>();
        Game.AssertNotNull(groundBattleRepositoryService);
        groundBattleRepositoryService.Register(groundBattle);

        Cyrotor.Unity.Event.IEventService eventService = Services.GetService<Cyrotor.Unity.Event.IEventService>();
        Game.AssertNotNull(eventService);
        // Each side's empire gets its own creation event. If both sides belong to the same empire,
        // that empire is notified twice.
        eventService.Notify(new EventGroundBattleCreated(fleet.Empire, groundBattle));
        eventService.Notify(new EventGroundBattleCreated(colonizedStarSystem.Empire, groundBattle));
        // The AI event also carries whether the defended system is a home system.
        eventService.Notify(new AIEventGroundBattleCreated(groundBattle, groundBattle.DefenderColonizedStarSystem.IsHomeSystem));
        yield break;
    }
    
	/// <summary>
	/// Checks run in this order: empire index range, position validity, the hacking service's
	/// placement rule, and a non-negative allocation. Only after all of these does the planet count
	/// decide between creating a beacon and reporting a failure.
	/// </summary>
	private IEnumerator CreateHackingBeaconProcessor(OrderCreateHackingBeacon order)
    {
        IGameService gameService = Services.GetService<IGameService>();
        Game game = gameService.Game as Game;
        Game.AssertNotNull(game);

        // The index must lie in 0..EmpiresCount-1. With 4 empires, index 4 or -1 is rejected.
        if (order.EmpireIndex < 0 || order.EmpireIndex >= game.EmpiresCount)
        {
            Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: the empire index #{2} is invalid", new object[3]
            {
                base.GetType(),
                order.GetType(),
                order.EmpireIndex,
            });
            yield break;
        }

        Empire empire = game.Empires[order.EmpireIndex];
        if ((order.Position.IsValid) == false)
        {
            Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: the node position is invalid", new object[3]
            {
                base.GetType(),
                order.GetType(),
                order.Position,
            });
            yield break;
        }

        IHackingService hackingService = Services.GetService<IHackingService>();
        Game.AssertNotNull(hackingService);

        IPositioningService positioningService = Services.GetService<IPositioningService>();
        Game.AssertNotNull(positioningService);
        // The node is resolved from the position before the placement rule is asked, and that rule
        // receives null as its third argument.
        GameNode gameNode = positioningService.GetGameNode(order.Position);

        if (hackingService.CanBeaconBePlacedOnNode(empire, gameNode, null) == false)
        {
            Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: cannot place beacon on node!", new object[2]
            {
                base.GetType(),
                order.GetType(),
            });
            yield break;
        }

        // Only negative values are rejected. An allocation of 0 passes, while -0.5 stops the
        // order.
        if (order.ProcessingPowerAllocation < 0f)
        {
            Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: processing power allocation must be positive! (value: {2})", new object[3]
            {
                base.GetType(),
                order.GetType(),
                order.ProcessingPowerAllocation,
            });
            yield break;
        }

        // The placement rule is the only filter before this point, so a node that is not a
        // StarSystemNode fails the assertion.
        StarSystemNode starSystemNode = gameNode as StarSystemNode;
        Game.AssertNotNull(starSystemNode);

        // A system with one or more planets never gets a beacon. Instead, a colony there is
        // exposed to the ordering empire, and a creation-failed event is sent.
        if (starSystemNode.Planets.Count > 0)
        {
            IColonizedStarSystemRepositoryService colonizedStarSystemRepositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
            Game.AssertNotNull(colonizedStarSystemRepositoryService);

            ColonizedStarSystem colonizedStarSystem;
            if (colonizedStarSystemRepositoryService.TryGetColony(starSystemNode.NodePosition, out colonizedStarSystem))
            {
                // Visibility is only raised to Exposed, never lowered. An empire that already sees
                // the colony at Exposed or higher keeps its layer.
                if (colonizedStarSystem.Visibility[empire] < EntityVisibility.Layer.Exposed)
                {
                    colonizedStarSystem.Visibility.SetLayer(empire, EntityVisibility.Layer.Exposed, false, false);
                }
            }

            Cyrotor.Unity.Event.IEventService eventService = Services.GetService<Cyrotor.Unity.Event.IEventService>();
            // The event service is null-checked here. If it is missing, the failure notification
            // is skipped and the order still ends without a beacon.
            if (eventService != null)
            {
                eventService.Notify(new EventHackingBeaconCreationFailed(empire, gameNode));
            }

            yield break;
        }

        // A beacon is reached only for a system with zero planets. The service creates it from the
        // order's GUID, turn and allocation.
        HackingBeacon hackingBeacon = hackingService.CreateHackingBeacon(order.GUID, order.EmpireIndex, order.Position, order.CreationTurn, order.ProcessingPowerAllocation);
        yield break;
    }

	/// <summary>
	/// The GUID and the GUI element are checked first, then the alliance is created empty, filled
	/// with empires, refreshed, and given Team relations between every pair.
	/// </summary>
	private IEnumerator CreateTeamProcessor(OrderCreateTeam order)
    {
        IAllianceRepositoryService allianceRepositoryService = Services.GetService<IAllianceRepositoryService>();

        if (order.GUID.IsValid == false)
        {
            Game.LogError("Order processor failed because the GUID is not valid.");
            yield break;
        }

        IDatabase<AllianceGuiElement> database = Databases.GetDatabase<AllianceGuiElement>(false);
        AllianceGuiElement allianceGuiElement = null;
        if (database.TryGetValue(order.AllianceGuiElementName, out allianceGuiElement) == false)
        {
            LogError("Processor failed because the element '{0}' could not be found in database.", order.AllianceGuiElementName);
            yield break;
        }

        // The alliance exists from this point on, even if none of the empire indices below
        // resolve.
        Alliance team = allianceRepositoryService.CreateAlliance(order.GUID, allianceGuiElement, true, true);

        // Each index is tried on its own, and a failure is logged and skipped rather than ending
        // the order. With 4 empires and indices {0, 7}, only empire 0 joins.
        for (int empireIndexCounter = 0; empireIndexCounter < order.EmpireIndices.Length; empireIndexCounter++)
        {
            try
            {
                Empire empire = this.Game.Empires[order.EmpireIndices[empireIndexCounter]];
                team.AddEmpire(empire);
            }
            catch (Exception e)
            {
                LogError("Processor failed because Empire#{0} could not be safely retrieved. {1}", order.EmpireIndices[empireIndexCounter], e);
            }
        }

        // The refresh happens after all members are added and before relations are set.
        allianceRepositoryService.RefreshAlliance(team);

        // Set up the team protocol to be a team by default.
        foreach (AllianceEmpire a in team)
        {
            // Ordered pairs are visited, so each member sets Team toward every other member. Three
            // members make six calls, and skipping a == b avoids a relation with oneself.
            foreach (AllianceEmpire b in team)
            {
                if (a == b)
                {
                    continue;
                }

                DepartmentOfForeignAffairs department = a.Empire.GetAgency<DepartmentOfForeignAffairs>();
                Game.AssertNotNull(department);
                department.SetDiplomaticRelationState(b.Empire, DiplomaticRelationState.Names.Major.Team, false, null);
            }
        }

        yield break;
    }

	/// <summary>
	/// The war is created from the descriptor lists and then adjusted by the order's optional
	/// overrides before the war-started event fires.
	/// </summary>
	private IEnumerator CreateWarInstanceProcessor(OrderCreateWarInstance order)
    {
        if ((order.GUID.IsValid) == false)
        {
            Game.LogError("Order processor failed because the GUID is not valid.");
            yield break;
        }

        IDiplomaticWarRepositoryControl diplomaticWarRepository = Services.GetService<IDiplomaticWarRepositoryService>() as IDiplomaticWarRepositoryControl;
        Game.AssertNotNull(diplomaticWarRepository);

        WarInstance warInstance = diplomaticWarRepository.CreateWarInstance(order.GUID, order.AttackerEmpireDescriptors, order.DefenderEmpireDescriptors);
        // A negative override keeps the duration the repository gave. Zero or more replaces it, so
        // an override of 0 sets the duration to 0.
        if (order.OverrideDuration >= 0)
        {
            warInstance.Duration = order.OverrideDuration;
        }

        // Exhaust is transferred only when its magnitude exceeds float.Epsilon and a group is
        // named. A value of -5 for a named group is still transferred.
        if (Math.Abs(order.InitialWarExhaustValue) > float.Epsilon && order.InitialWarExhaustGroup != WarGroup.Role.None)
        {
            warInstance.TransferWarExhaust(order.InitialWarExhaustGroup, order.InitialWarExhaustValue);
        }

        // The compensation maps are optional. A null map is skipped, and each entry is recorded on
        // the matching side's group.
        if (order.AttackerWarExhaustCompensation != null)
        {
            foreach (var kvp in order.AttackerWarExhaustCompensation)
            {
                warInstance.AttackerGroup.RecordWarExhaustCompensation(kvp.Key, kvp.Value);
            }
        }

        if (order.DefenderWarExhaustCompensation != null)
        {
            foreach (var kvp in order.DefenderWarExhaustCompensation)
            {
                warInstance.DefenderGroup.RecordWarExhaustCompensation(kvp.Key, kvp.Value);
            }
        }

        // Unlike the duration, the truce cooldowns are always copied from the order with no
        // sentinel check.
        warInstance.AttackerGroup.ForceTruceCooldown = order.OverrideAttackerForceTruceCooldown;
        warInstance.DefenderGroup.ForceTruceCooldown = order.OverrideDefenderForceTruceCooldown;

        Cyrotor.Unity.Event.IEventService eventService = Services.GetService<Cyrotor.Unity.Event.IEventService>();
        // The event fires after all overrides are applied, so listeners see the war in its final
        // initial state.
        eventService.Notify(new EventWarStarted(warInstance));

        yield break;
    }

	/// <summary>
	/// An invalid or unknown GUID ends the order silently, with nothing logged.
	/// </summary>
	private IEnumerator DestroyEncounterProcessor(OrderDestroyEncounter order)
    {
        IEncounterRepositoryService encounterRepository = Services.GetService<IEncounterRepositoryService>();
        Game.AssertNotNull(encounterRepository);

        if (order.EncounterGUID.IsValid == false)
        {
            yield break;
        }

        Encounter encounter = null;
        if (encounterRepository.TryGetValue(order.EncounterGUID, out encounter) == false)
        {
            yield break;
        }

        // The encounter is unregistered before it is disposed, so the repository no longer holds
        // it once it is disposed.
        encounterRepository.Unregister(encounter);
        encounter.Dispose();
        yield break;
    }

	/// <summary>
	/// The GUID must be valid and must resolve to a HackingBeacon through the general entity
	/// repository. Removal itself is left to the hacking service.
	/// </summary>
	private IEnumerator DestroyHackingBeaconProcessor(OrderDestroyHackingBeacon order)
    {
        IGameEntityRepositoryService gameEntityRepository = Services.GetService<IGameEntityRepositoryService>();
        Game.AssertNotNull(gameEntityRepository);

        if (order.BeaconGUID.IsValid == false)
        {
            Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: the beacon GUID is invalid", new object[2]
            {
                base.GetType(),
                order.GetType(),
            });
            yield break;
        }

        HackingBeacon hackingBeacon = null;
        if (gameEntityRepository.TryGetValue(order.BeaconGUID, out hackingBeacon) == false)
        {
            Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve HackingBeacon#{2}GUID", new object[3]
            {
                base.GetType(),
                order.GetType(),
                order.BeaconGUID
            });
            yield break;
        }

        IHackingService hackingService = Services.GetService<IHackingService>();
        Game.AssertNotNull(hackingService);

        hackingService.DestroyHackingBeacon(hackingBeacon);
        yield break;
    }

	/// <summary>
	/// The backdoor must resolve by GUID, and the empire comes from the order's index. Both go to
	/// the hacking service along with the Silent flag.
	/// </summary>
	private IEnumerator DestroyHackingOperationBackdoorProcessor(OrderDestroyHackingOperationBackdoor order)
    {
        IGameEntityRepositoryService gameEntityRepository = Services.GetService<IGameEntityRepositoryService>();
        Game.AssertNotNull(gameEntityRepository);

        HackingOperationBackdoor backdoor;
        if (gameEntityRepository.TryGetValue<HackingOperationBackdoor>(order.BackdoorGUID, out backdoor) == false)
        {
            Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve entity #{2}", new object[3]
            {
                base.GetType(),
                order.GetType(),
                order.BackdoorGUID
            });
            yield break;
        }

        Empire empire = this.Game.Empires[order.EmpireIndex];
        Game.AssertNotNull(empire);

        IHackingService hackingService = Services.GetService<IHackingService>();
        Game.AssertNotNull(hackingService);
        hackingService.DestroyHackingOperationBackdoor(backdoor, empire, order.Silent);
        yield break;
    }

	/// <summary>
	/// Because this is an iterator, the ArgumentNullException for a null order is thrown on the
	/// first MoveNext, not when the method is called.
	/// </summary>
	private IEnumerator DestroyWarInstanceProcessor(OrderDestroyWarInstance order)
    {
        if (order == null)
        {
            throw new ArgumentNullException("order");
        }

        if (order.WarInstanceGUID.IsValid == false)
        {
            Game.LogError("Order processor failed because the provided war instance GUID #{0} is not valid.", order.WarInstanceGUID);
            yield break;
        }

        IDiplomaticWarRepositoryService diplomaticWarRepositoryService = Services.GetService<IDiplomaticWarRepositoryService>();

        WarInstance warInstance = null;
        // Lookup goes through the service interface. Destruction needs the control interface,
        // which is reached by casting the same instance.
        if (diplomaticWarRepositoryService.TryGetWarInstance(order.WarInstanceGUID, out warInstance) == false)
        {
            Game.LogError("Order processor failed because the war instance #{0} could not be found in the repository.", order.WarInstanceGUID);
            yield break;
        }

        // The cast throws InvalidCastException if the registered service does not also implement
        // IDiplomaticWarRepositoryControl.
        IDiplomaticWarRepositoryControl diplomaticWarRepositoryControl = (IDiplomaticWarRepositoryControl)diplomaticWarRepositoryService;
        diplomaticWarRepositoryControl.DestroyWarInstance(warInstance, true);
        yield break;
    }
}
