/*
 * Coroutine processors in the game client each carry out one kind of order. Each looks up the
 * services, entities or database definitions it needs, and on the first failed lookup it usually
 * logs an error and stops with yield break. Steps already applied are not undone. None of them
 * yields a value, so one enumeration step runs the whole order. They cover retrofitting a pirate
 * fleet, revealing map areas or entities to empires, scaling an encounter's speed, choosing a
 * hacking operation outcome and passing an encounter phase report to its encounter.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public partial class GameClient : GameInterface, IGameClient, IGameInterface, IDisposable
{
    #region RetrofitPirateFleetProcessor

    /// <summary>
    /// Rebuilds a fleet to match the order. It resizes the ship list to order.ShipGUIDs.Length and
    /// binds ship designs by the counts in ShipAmountsByName. It then moves the fleet to a new
    /// mission, replaces its descriptors and refreshes the fleet and its empire. The order is kept:
    /// ships are resized, then designed, then added to the fleet.
    /// </summary>
    private IEnumerator RetrofitPirateFleetProcessor(OrderRetrofitPirateFleet order)
    {
        var gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
        global::Game.AssertNotNull(gameEntityRepositoryService);
        Fleet fleet;
        if (!gameEntityRepositoryService.TryGetValue(order.FleetGUID, out fleet))
        {
            Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve entity #{2}",
                GetType(), order.GetType(), order.FleetGUID);
            yield break;
        }

        var departmentOfDefense = fleet.Empire.GetAgency<DepartmentOfDefense>();
        global::Game.AssertNotNull(departmentOfDefense);

        // adjust ship count
        List<Ship> shipToInitialize = null;
        List<Ship> ships;
        if (fleet.Ships.Count > order.ShipGUIDs.Length)
        {
            // Removes ships from the end down to the target count. With 5 ships and 3 GUIDs, i
            // runs 4 then 3. The third argument to RemoveShip is true for index 4 and false only
            // for the last removal, at index 3. Each removed ship is unregistered before it is
            // disposed.
            for (var i = fleet.Ships.Count - 1; i >= order.ShipGUIDs.Length; i--)
            {
                var ship = fleet.Ships[i];
                gameEntityRepositoryService.Unregister(ship);
                fleet.RemoveShip(ship, false, i != order.ShipGUIDs.Length);
                ship.Dispose();
            }

            // Only the ships that survived the trim remain in the list used to bind designs.
            ships = new List<Ship>(fleet.Ships);
        }
        else if (fleet.Ships.Count < order.ShipGUIDs.Length)
        {
            // Existing ships come first and new empty ships follow, each using the GUID at its own
            // index. With 2 ships and 5 GUIDs, ships are created from GUIDs[2], GUIDs[3] and
            // GUIDs[4].
            ships = new List<Ship>(order.ShipGUIDs.Length);
            ships.AddRange(fleet.Ships);
            shipToInitialize = new List<Ship>(order.ShipGUIDs.Length - fleet.Ships.Count);
            for (var i = fleet.Ships.Count; i < order.ShipGUIDs.Length; i++)
            {
                // New ships are only created here; they join the fleet after their designs are
                // bound.
                var ship = departmentOfDefense.CreateEmptyShip(order.ShipGUIDs[i]);
                shipToInitialize.Add(ship);
            }

            ships.AddRange(shipToInitialize);
        }
        else
        {
            ships = new List<Ship>(fleet.Ships);
        }

        // index walks across the whole ships list in the order the pairs are enumerated. For {A:2,
        // B:1}, ships[0] and ships[1] get design A and ships[2] gets design B. The amounts must
        // add up to no more than ships.Count, or the list indexer throws. Ships past the total
        // keep their current design.
        var index = 0;
        foreach (var pair in order.ShipAmountsByName)
        {
            var shipDesign = DepartmentOfDefense.GetShipDesignByDefinitionName(departmentOfDefense.AvailableShipDesigns, pair.Key);
            for (var j = 0; j < pair.Value; j++)
            {
                var ship = ships[index];
                ship.BindShipDesign(shipDesign, false);
                index++;
            }
        }

        // add ship to the fleet
        if (shipToInitialize != null)
        {
            // The second argument to AddShip is true for every ship except the last one added.
            for (var i = 0; i < shipToInitialize.Count; i++)
            {
                fleet.AddShip(shipToInitialize[i], i != (shipToInitialize.Count - 1));
            }
        }

        // current fleet mission
        var staticStrings = Databases.GetDatabase<FleetMissionDefinition>(false);
        // This lookup runs after the ships have changed, so a missing mission name leaves the
        // resized fleet without the new mission or descriptors.
        global::Game.AssertNotNull(staticStrings);
        FleetMissionDefinition fleetMissionDefinition = null;
        if (!staticStrings.TryGetValue(order.MissionName, out fleetMissionDefinition))
        {
            Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve FleetMissionDefinition '{2}'",
                GetType(), order.GetType(), order.MissionName);
            yield break;
        }

        var fleetMissionManagementService = Services.GetService<IFleetMissionManagementService>();
        global::Game.AssertNotNull(fleetMissionManagementService);
        var fleetMissionRepositoryService = Services.GetService<IFleetMissionRepositoryService>();
        global::Game.AssertNotNull(fleetMissionRepositoryService);

        // The new mission is created for the fleet's empire with the GUID carried by the order.
        var fleetMission = new FleetMission(fleetMissionDefinition, fleet.Empire.GUID, order.MissionGUID);
        // The fleet is unassigned from its current mission first. The new mission is then
        // registered before the fleet is assigned to it by GUID.
        fleetMissionManagementService.UnassignFleet(fleet.GUID);
        fleetMissionRepositoryService.Register(fleetMission);
        fleetMissionManagementService.AssignFleet(fleet.GUID, fleetMission.GUID);

        // descriptors
        fleet.RemoveDescriptorByType(PirateFleetReinforcement.DescriptorType);
        // Pirate reinforcement descriptors were removed just before this, so the fleet gets only
        // the descriptors named in the order. If a name is missing, the loop stops and the
        // descriptors added before it stay on the fleet.
        var simulationDescriptorDatabase = Databases.GetDatabase<SimulationDescriptor>(false);
        global::Game.AssertNotNull(simulationDescriptorDatabase);
        for (var i = 0; i < order.DescriptorNames.Length; i++)
        {
            SimulationDescriptor simulationDescriptor;
            if (!simulationDescriptorDatabase.TryGetValue(order.DescriptorNames[i], out simulationDescriptor))
            {
                Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve SimulationDescriptor '{2}'",
                    GetType(), order.GetType(), order.DescriptorNames[i]);
                yield break;
            }

            fleet.AddDescriptor(simulationDescriptor, false);
        }

        // refresh
        fleet.OnCompositionChanged();
        fleet.Refresh(false);
        fleet.Empire.Refresh(false);
    }

    #endregion
    #region RevealAroundProcessor 

    /// <summary>
    /// Reveals an area for one empire. The visibility service reveals around the position first.
    /// Then every galaxy node that reaches into the range and is not marked invisible for that
    /// empire is set to the Exposed layer and flagged dirty.
    /// </summary>
    private IEnumerator RevealAroundProcessor(OrderRevealAround order)
    {
        var visibilityService = Services.GetService<IVisibilityService>();
        View.AssertNotNull(visibilityService);
        visibilityService.RevealAround((Vector2)order.Position, order.Range, order.EmpireIndex);

        var galaxy = this.Game.Galaxy;
        global::Game.AssertNotNull(galaxy);
        var colonizedStarSystemRepositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
        global::Game.AssertNotNull(colonizedStarSystemRepositoryService);
        foreach (var gameNode in galaxy.GameNodes)
        {
            if (gameNode.Visibility.IsInvisible(order.EmpireIndex))
            {
                continue;
            }

            // A node's own VisibilityRadius is subtracted from its distance, so nodes whose edge
            // reaches the range also count. At distance 10 with radius 3 and range 8, the value 7
            // is within range and the node is exposed.
            var distance = GalaxyPosition.Distance(order.Position, gameNode.GalaxyPosition) - gameNode.VisibilityRadius;
            if (distance > order.Range)
            {
                continue;
            }

            gameNode.Visibility.SetLayer(order.EmpireIndex, EntityVisibility.Layer.Exposed, false, false);
            gameNode.VisibilityDirty = true;
            if (order.RevealHiddenSystems)
            {
                // When RevealHiddenSystems is set, every colonized star system at the node's
                // position is exposed too.
                foreach (var colonizedStarSystem in colonizedStarSystemRepositoryService.GetValues(gameNode.NodePosition))
                {
                    colonizedStarSystem.Visibility.SetLayer(order.EmpireIndex, EntityVisibility.Layer.Exposed, false, false);
                }
            }
        }

        yield break;
    }

    #endregion
    #region RevealEntitiesProcessor

    /// <summary>
    /// Sets the exploration state of each target entity for each listed empire. When the state is
    /// above Identified, it also makes the entity visible to those empires.
    /// </summary>
    private IEnumerator RevealEntitiesProcessor(OrderRevealEntities order)
    {
        var gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
        if (gameEntityRepositoryService == null)
        {
            Diagnostics.LogError((Diagnostics.Flags)128, "The game entity repository cannot be found");
            yield break;
        }

        var gameService = Services.GetService<IGameService>();
        var game = (gameService.Game as Game);
        // All empire indexes are checked before any entity is touched, so a bad index changes
        // nothing.
        for (var index = 0; index < order.EmpireIndexes.Length; index++)
        {
            var revealedToEmpireIndex = order.EmpireIndexes[index];
            if (revealedToEmpireIndex < 0 || revealedToEmpireIndex >= game.EmpiresCount)
            {
                Diagnostics.LogError((Diagnostics.Flags)128, "empire index {0} is invalid", revealedToEmpireIndex);
                yield break;
            }
        }

        // Targets are checked one at a time inside the update loop. A bad GUID or non-explorable
        // entity stops processing, but targets before it have already been updated.
        for (var index = 0; index < order.Targets.Length; index++)
        {
            var gameEntityGUID = order.Targets[index];
            if (!gameEntityGUID.IsValid)
            {
                Diagnostics.LogError((Diagnostics.Flags)128, "One of the targets has an invalid GUID #{0}.", gameEntityGUID);
                yield break;
            }

            IGameEntity gameEntity = null;
            if (!gameEntityRepositoryService.TryGetValue(gameEntityGUID, out gameEntity))
            {
                Diagnostics.LogError((Diagnostics.Flags)128, "The entity #{0} could not be found in the repository", gameEntityGUID);
                yield break;
            }

            var explorableEntity = (gameEntity as IExplorableEntity);
            if (explorableEntity == null)
            {
                Diagnostics.LogError((Diagnostics.Flags)128, "The entity #{0} is not an explorable entity", gameEntityGUID);
                yield break;
            }

            for (var index2 = 0; index2 < order.EmpireIndexes.Length; index2++)
            {
                var empire = game.Empires[order.EmpireIndexes[index2]];
                explorableEntity.Exploration.SetState(empire, order.ExplorationState);
                var visibleEntity = (explorableEntity as IVisibleEntity);
                // Visibility only goes up: the layer is raised to Visible when it is lower and is
                // never lowered. Any invisibility flag for that empire is cleared, and each change
                // marks the entity dirty.
                if (order.ExplorationState > EntityExploration.State.Identified && visibleEntity != null)
                {
                    if (visibleEntity.Visibility[empire] < EntityVisibility.Layer.Visible)
                    {
                        visibleEntity.Visibility.SetLayer(empire, EntityVisibility.Layer.Visible, false, false);
                        visibleEntity.VisibilityDirty = true;
                    }

                    if (visibleEntity.Visibility.IsInvisible(empire))
                    {
                        visibleEntity.Visibility.SetInvisible(empire.Index, false);
                        visibleEntity.VisibilityDirty = true;
                    }
                }
            }
        }
    }

    #endregion
    #region ScaleEncounterSpeedProcessor

    /// <summary>
    /// Sets the speed scale factor of one registered encounter after checking the repository, the
    /// GUID and the lookup in turn. Each failure is logged.
    /// </summary>
    private IEnumerator ScaleEncounterSpeedProcessor(OrderScaleEncounterSpeed order)
    {
        var encounterRepositoryService = Services.GetService<IEncounterRepositoryService>();
        if (encounterRepositoryService == null)
        {
            Diagnostics.LogError((Diagnostics.Flags)128, "The encounter repository cannot be found");
            yield break;
        }

        if (!order.EncounterGUID.IsValid)
        {
            Diagnostics.LogError((Diagnostics.Flags)128, "The encounter GUID is not valid");
            yield break;
        }

        Encounter encounter = null;
        if (!encounterRepositoryService.TryGetValue(order.EncounterGUID, out encounter))
        {
            Diagnostics.LogError((Diagnostics.Flags)128, "The encounter with GUID {0} is not registered", order.EncounterGUID);
            yield break;
        }

        encounter.SpeedScaleFactor = order.SpeedScaleFactor;
    }

    #endregion
    #region SelectHackingOperationOutcomeProcessor

    /// <summary>
    /// Records the chosen outcome on a hacking operation. When the order asks for validation, it
    /// also applies that outcome on the client.
    /// </summary>
    private IEnumerator SelectHackingOperationOutcomeProcessor(OrderSelectHackingOperationOutcome order)
    {
        var gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
        global::Game.AssertNotNull(gameEntityRepositoryService);
        HackingOperation hackingOperation;
        if (!gameEntityRepositoryService.TryGetValue<HackingOperation>(order.HackingOperationGUID, out hackingOperation))
        {
            Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve entity#{2}", GetType(), order.GetType(), order.HackingOperationGUID);
            yield break;
        }
        var hackingOperationOutcomeDefinitionDatabase = Databases.GetDatabase<HackingOperationOutcomeDefinition>(false);
        global::Game.AssertNotNull(hackingOperationOutcomeDefinitionDatabase);
        HackingOperationOutcomeDefinition hackingOperationOutcomeDefinition;
        if (!hackingOperationOutcomeDefinitionDatabase.TryGetValue(order.OutcomeDefinitionName, out hackingOperationOutcomeDefinition))
        {
            Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve HackingOperationOutcomeDefinition '{2}'", GetType(), order.GetType(), order.OutcomeDefinitionName);
            yield break;
        }
        // Outcomes marked Hidden cannot be chosen, and the operation is left unchanged.
        if (hackingOperationOutcomeDefinition.Hidden)
        {
            Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: '{2}' is hidden and cannot be selected",
                new object[]
                {
                    GetType(), order.GetType(), order.OutcomeDefinitionName
                });
            yield break;
        }
        // The outcome name is stored whether or not Validate is set. Effects run only when
        // Validate is set.
        hackingOperation.SelectedOutcomeDefinitionName = order.OutcomeDefinitionName;
        if (order.Validate)
        {
            var colonyOnTargetNode = hackingOperation.GetColonyOnTargetNode();
            // The applied-outcome event is sent only when a colony is on the target node and the
            // operation is not a trace operation.
            if (colonyOnTargetNode != null && !hackingOperation.IsTraceOperation)
            {
                var eventService = Services.GetService<IEventService>();
                global::Game.AssertNotNull(eventService);
                eventService.Notify(new EventHackingOperationOutcomeApplied(colonyOnTargetNode.Empire, colonyOnTargetNode.Node, hackingOperation));
            }
            var gameNode = hackingOperation.TargetNode;
            global::Game.AssertNotNull(gameNode);
            var empire = hackingOperation.Start.Empire;
            global::Game.AssertNotNull(empire);
            // The trace flag is read before ClientApplyEffects runs, so the node is notified with
            // the value held before the effects.
            var isTraceOperation = hackingOperation.IsTraceOperation;
            hackingOperationOutcomeDefinition.ClientApplyEffects(hackingOperation, order.Parameter);
            gameNode.NotifyHackingOperationOutcomeApplied(empire, hackingOperationOutcomeDefinition, isTraceOperation);
            // Scan notifications tied to this operation are dismissed after the outcome is
            // applied.
            Gui.GuiNotificationService.DismissScanNotificationsRelatedToOperation(hackingOperation);
        }
    }

    #endregion
    #region SendEncounterPhaseReportProcessor

    /// <summary>
    /// Passes the order's phase report to its encounter. Unlike the other processors, a missing
    /// repository, an invalid GUID or an unregistered encounter ends it silently without logging.
    /// </summary>
    private IEnumerator SendEncounterPhaseReportProcessor(OrderSendEncounterPhaseReport order)
    {
        var encounterRepositoryService = Services.GetService<IEncounterRepositoryService>();
        if (encounterRepositoryService == null)
        {
            yield break;
        }

        if (!order.EncounterGUID.IsValid)
        {
            yield break;
        }

        Encounter encounter = null;
        if (!encounterRepositoryService.TryGetValue(order.EncounterGUID, out encounter))
        {
            yield break;
        }

        encounter.OnPhaseReportReceived(order.PhaseReport);
    }

    #endregion
}
