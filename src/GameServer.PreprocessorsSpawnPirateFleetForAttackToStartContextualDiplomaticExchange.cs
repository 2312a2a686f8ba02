/*
 * Server-side preprocessors for six kinds of order: pirate attack fleets, pirate fleet waves,
 * pirate lairs, planet remains, ground battle stand-by and contextual diplomatic exchanges. Each
 * checks the order against current game state, which it reads through services taken from
 * Services, the Game and the databases. Most then write server-made data into the order, such as
 * GUIDs, spawn tables or a randomly chosen droppable. Each returns true to let the order go on and
 * false to reject it, usually after logging a warning. The methods keep no state of their own and
 * do not call one another.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.IO;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Steam;
using Cyrotor.Utilities;
using UnityEngine;

public partial class GameServer : GameInterface, IServerEncounterRepositoryService, IGameServer, IService, IRepositoryService<ServerEncounter>, IEnumerable<ServerEncounter>, System.Collections.IEnumerable, IGameInterface, IDisposable
{
    /// <summary>
    /// Fills an attack order with an estimated pirate spawn and fresh GUIDs, but only while the
    /// empire's active pirate mark is the one the order names.
    /// </summary>
    private bool SpawnPirateFleetForAttackPreprocessor(OrderSpawnPirateFleetForAttack order)
    {
        IPiratesManagementService service = Services.GetService<IPiratesManagementService>();
        Game.AssertNotNull(service);
        AttackSystemPirateDiplomaticAction activePirateMark = service.GetActivePirateMark(order.EmpireIndex);
        // A missing mark and a mark whose Id differs from order.ActionId are both treated as
        // stale, so an order for a replaced or finished action is dropped before any spawn data is
        // made.
        if (activePirateMark == null || activePirateMark.Id != order.ActionId)
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: The action is no longer valid.", new object[]
            {
                base.GetType(),
                order.GetType()
            });
            return false;
        }
        Dictionary<StaticString, int> estimatedShipAmounts;
        StaticString[] descriptorNames;
        int estimatedShipCount;
        // The estimate is drawn from the service's PirateReinforcementsStock; estimatedShipCount
        // is used below only to size the ship GUID array, while the amounts and descriptor names
        // go straight into the order.
        if (!service.TryGetEstimatedSpawn(service.PirateReinforcementsStock, out estimatedShipAmounts, out descriptorNames, out estimatedShipCount))
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Failed to generate spawn data", new object[]
            {
                base.GetType(),
                order.GetType()
            });
            return false;
        }
        order.ShipAmountsByName = estimatedShipAmounts;
        order.DescriptorNames = descriptorNames;
        IGameEntityRepositoryService service2 = Services.GetService<IGameEntityRepositoryService>();
        Game.AssertNotNull(service2);
        // Four GUID requests follow: one for the fleet, estimatedShipCount for the ships (one call
        // returning a batch) and one for the mission. Nothing on the order is written until both
        // checks above have passed.
        order.FleetGUID = service2.GenerateGUID();
        order.ShipGUIDs = service2.GenerateGUID(estimatedShipCount);
        order.MissionGUID = service2.GenerateGUID();
        return true;
    }

    /// <summary>
    /// Hands all fleet spawn data to the pirate service in one call and copies its nine outputs
    /// unchanged onto the order. No check is made here on the array lengths.
    /// </summary>
    private bool SpawnPirateFleetsPreprocessor(OrderSpawnPirateFleets order)
    {
        IPiratesManagementService service = Services.GetService<IPiratesManagementService>();
        Game.AssertNotNull(service);
        Dictionary<GameEntityGUID, int> dictionary;
        GameEntityGUID[] lairGUIDs;
        GameEntityGUID[] fleetGUIDs;
        GameEntityGUID[] missionGUIDs;
        GameEntityGUID[] shipGUIDs;
        StaticString[] descriptorNames;
        StaticString missionName;
        StaticString nextFleetSpawnPowerLevelName;
        int nextFleetSpawnIndex;
        // When generation fails the order is left untouched and rejected; the warning goes to the
        // server channel rather than Order.LogFlags.
        if (!service.ServerGenerateFleetSpawnData(out dictionary, out lairGUIDs, out fleetGUIDs, out missionGUIDs, out shipGUIDs, out descriptorNames, out missionName, out nextFleetSpawnPowerLevelName, out nextFleetSpawnIndex))
        {
            Diagnostics.LogWarning(Diagnostics.Channel.Server, "The Pirate service failed to generate fleet spawn data.", new object[0]);
            return false;
        }
        order.ShipAmountsByGUID = dictionary;
        order.LairGUIDs = lairGUIDs;
        order.FleetGUIDs = fleetGUIDs;
        order.MissionGUIDs = missionGUIDs;
        order.ShipGUIDs = shipGUIDs;
        order.DescriptorNames = descriptorNames;
        order.MissionName = missionName;
        order.NextFleetSpawnPowerLevelName = nextFleetSpawnPowerLevelName;
        order.NextFleetSpawnIndex = nextFleetSpawnIndex;
        return true;
    }

    /// <summary>
    /// Accepts a lair only on a valid, ordinary star system node, then reserves two GUIDs, one for
    /// the lair and one for its hangar.
    /// </summary>
    private bool SpawnPirateLairPreprocessor(OrderSpawnPirateLair order)
    {
        if (!order.NodePosition.IsValid)
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: NodePosition is invalid", new object[]
            {
                base.GetType(),
                order.GetType()
            });
            return false;
        }
        IPositioningService service = Services.GetService<IPositioningService>();
        Game.AssertNotNull(service);
        // The as cast yields null both when no node exists at the position and when the node is of
        // another type; the one null check below covers both cases.
        StarSystemNode starSystemNode = service.GetGameNode(order.NodePosition) as StarSystemNode;
        if (starSystemNode == null)
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Failed to retrieve StarSystemNode #{2}", new object[]
            {
                base.GetType(),
                order.GetType(),
                order.NodePosition
            });
            return false;
        }
        // SpecialNode is a kind of StarSystemNode, so it passes the cast above and has to be
        // excluded on its own.
        if (starSystemNode is SpecialNode)
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: StarSystemNode #{2} is a SpecialNode", new object[]
            {
                base.GetType(),
                order.GetType(),
                order.NodePosition
            });
            return false;
        }
        IGameEntityRepositoryService service2 = Services.GetService<IGameEntityRepositoryService>();
        Game.AssertNotNull(service2);
        // The lair GUID is created and checked before the hangar GUID. If the hangar step fails,
        // order.LairGUID keeps its value even though the method returns false.
        order.LairGUID = service2.GenerateGUID();
        if (!order.LairGUID.IsValid)
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: LairGUID generation failed", new object[]
            {
                base.GetType(),
                order.GetType()
            });
            return false;
        }
        order.HangarGUID = service2.GenerateGUID();
        if (!order.HangarGUID.IsValid)
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: HangarGUID generation failed", new object[]
            {
                base.GetType(),
                order.GetType()
            });
            return false;
        }
        return true;
    }

    /// <summary>
    /// Checks the planet and the remains definition, reserves a GUID for the remains, and for small
    /// element counts picks one droppable by seeded random rolls.
    /// </summary>
    private bool SpawnRemainsPreprocessor(OrderSpawnRemains order)
    {
        IGameEntityRepositoryService service = Services.GetService<IGameEntityRepositoryService>();
        Game.AssertNotNull(service);
        Planet planet;
        if (!service.TryGetValue(order.PlanetGUID, out planet))
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve entity #{2}", new object[]
            {
                base.GetType(),
                order.GetType(),
                order.PlanetGUID
            });
            return false;
        }
        RemainsDefinition remainsDefinition = RemainsDefinition.GetRemainsDefinition(order.RemainsDefinitionName);
        if (remainsDefinition == null)
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve RemainsDefinition {2}", new object[]
            {
                base.GetType(),
                order.GetType(),
                order.RemainsDefinitionName
            });
            return false;
        }
        // RemainsGUID is set before the element count check, so it is present on both success
        // paths and also when no droppable is found below.
        order.RemainsGUID = service.GenerateGUID();
        int elementsCount = remainsDefinition.GetElementsCount(planet, order.Value);
        // With three or more elements the method returns at once, so DroppableName and
        // CuriosityGUID stay unset and no random rolls are made.
        if (elementsCount >= 3)
        {
            return true;
        }
        // The seed adds the current turn to the planet GUID converted through ulong to int.
        // Repeated orders for one planet within one turn therefore start from the same seed.
        int seed = this.Game.Turn + (int)(ulong)planet.GUID;
        Cyrotor.Utilities.Random random = new Cyrotor.Utilities.Random(seed);
        RemainsDroppable remainsDroppable = null;
        // Droplists are tried in array order, and the first droppable that passes ends the whole
        // search. A droplist that passes but yields no droppable lets the search go on to the next
        // list.
        for (int i = 0; i < remainsDefinition.Droplists.Length; i++)
        {
            RemainsDroplist remainsDroplist = remainsDefinition.Droplists[i];
            // A minimum of zero or less means no threshold. Otherwise order.Value must be at least
            // the minimum; for example a minimum of 5 passes for Value 5 and fails for Value 4.
            if (remainsDroplist.MinimumParameterValue <= 0 || remainsDroplist.MinimumParameterValue <= order.Value)
            {
                // A probability of 1 or more passes without drawing a number, so only lower
                // probabilities take a NextDouble. That changes which draws later rolls get.
                // Example: with probability 0.3 and a draw of 0.5, 0.3 > 0.5 is false and the list
                // is skipped.
                if (remainsDroplist.Probability >= 1f || remainsDroplist.Probability > random.NextDouble())
                {
                    // Droppables use the same minimum and probability tests as their lists. The
                    // first one that passes is kept, and the break leaves only this inner loop.
                    for (int j = 0; j < remainsDroplist.Droppables.Length; j++)
                    {
                        RemainsDroppable remainsDroppable2 = remainsDroplist.Droppables[j];
                        if (remainsDroppable2.MinimumParameterValue <= 0 || remainsDroppable2.MinimumParameterValue <= order.Value)
                        {
                            if (remainsDroppable2.Probability >= 1f || remainsDroppable2.Probability > random.NextDouble())
                            {
                                remainsDroppable = remainsDroppable2;
                                break;
                            }
                        }
                    }
                    if (remainsDroppable != null)
                    {
                        break;
                    }
                }
            }
        }
        // If no droplist yields a droppable, the order is rejected without a log. Unlike the
        // earlier failures, this one comes after RemainsGUID was assigned.
        if (remainsDroppable == null)
        {
            return false;
        }
        order.DroppableName = remainsDroppable.Name;
        // Only curiosity droppables get an extra entity GUID; other droppable types leave
        // CuriosityGUID unset.
        if (remainsDroppable.DroppableType == RemainsDroppable.Type.Curiosity)
        {
            order.CuriosityGUID = service.GenerateGUID();
        }
        return true;
    }

    /// <summary>
    /// Puts a server ground battle into stand-by after checking that the battle is registered in
    /// both repositories and that no replay is pending. The order itself is not changed.
    /// </summary>
    private bool StandByServerGroundBattlePreprocessor(OrderStandByServerGroundBattle order)
    {
        IGroundBattleRepositoryService service = Services.GetService<IGroundBattleRepositoryService>();
        Game.AssertNotNull(service);
        GroundBattle groundBattle = null;
        if (!service.TryGetValue(order.ServerGroundBattleGUID, out groundBattle))
        {
            Diagnostics.LogError(Diagnostics.Channel.Server, "The GroundBattle with GUID {0} is not registered", new object[]
            {
                order.ServerGroundBattleGUID
            });
            return false;
        }
        // A replay counts as pending when the battle can be replayed, has a positive time limit,
        // and its ReplayEmpire is a different object from the attacker empire. In that case
        // stand-by is refused.
        if (groundBattle.CanBeReplayed && groundBattle.ReplayTimeLimit > 0.0 && !object.ReferenceEquals(groundBattle.ReplayEmpire, groundBattle.AttackerEmpire))
        {
            Diagnostics.LogWarning(Diagnostics.Channel.Server, "GroundBattle#{0}'s replay is pending", new object[]
            {
                order.ServerGroundBattleGUID
            });
            return false;
        }
        IServerGroundBattleRepositoryService service2 = Services.GetService<IServerGroundBattleRepositoryService>();
        Game.AssertNotNull(service2);
        ServerGroundBattle serverGroundBattle = null;
        // The same GUID is looked up in the server-side repository. If the battle is found in the
        // first repository but not in this one, the order is rejected as an error.
        if (!service2.TryGetValue(order.ServerGroundBattleGUID, out serverGroundBattle))
        {
            Diagnostics.LogError(Diagnostics.Channel.Server, "The server serverGroundBattle with GUID {0} is not registered", new object[]
            {
                order.ServerGroundBattleGUID
            });
            return false;
        }
        // StandBy runs here, inside the preprocessor, so the battle changes state as soon as the
        // checks pass.
        serverGroundBattle.StandBy();
        return true;
    }

    /// <summary>
    /// Checks both empires, the term definition, the optional context entity, the term's context
    /// rules, its cooldown and whether it is already active. Only if all of these pass does the
    /// exchange get a new GUID.
    /// </summary>
    private bool StartContextualDiplomaticExchangePreprocessor(OrderStartContextualDiplomaticExchange order)
    {
        IGameEntityRepositoryService service = Services.GetService<IGameEntityRepositoryService>();
        Game.AssertNotNull(service);
        // The self-interaction test runs before the range checks, so two equal indices are
        // reported as self-interaction even when they are out of range.
        if (order.FirstEmpireIndex == order.SecondEmpireIndex)
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Empire #{2} cannot interact with itself", new object[]
            {
                base.GetType(),
                order.GetType(),
                order.FirstEmpireIndex
            });
            return false;
        }
        // Each index is bounds-checked against Game.Empires before it is used to read the array,
        // and each empire found must not be eliminated.
        if (order.FirstEmpireIndex < 0 || order.FirstEmpireIndex >= this.Game.Empires.Length)
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Invalid FirstEmpireIndex {2}", new object[]
            {
                base.GetType(),
                order.GetType(),
                order.FirstEmpireIndex
            });
            return false;
        }
        Empire empire = this.Game.Empires[order.FirstEmpireIndex];
        if (empire.HasBeenEliminated)
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2} has been eliminated.", new object[]
            {
                base.GetType(),
                order.GetType(),
                empire
            });
            return false;
        }
        if (order.SecondEmpireIndex < 0 || order.SecondEmpireIndex >= this.Game.Empires.Length)
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Invalid SecondEmpireIndex {2}", new object[]
            {
                base.GetType(),
                order.GetType(),
                order.SecondEmpireIndex
            });
            return false;
        }
        Empire empire2 = this.Game.Empires[order.SecondEmpireIndex];
        if (empire2.HasBeenEliminated)
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2} has been eliminated.", new object[]
            {
                base.GetType(),
                order.GetType(),
                empire2
            });
            return false;
        }
        IDatabase<ContextualDiplomaticTermDefinition> database = Databases.GetDatabase<ContextualDiplomaticTermDefinition>(false);
        Game.AssertNotNull(database);
        ContextualDiplomaticTermDefinition contextualDiplomaticTermDefinition;
        // The definition is looked up by order.DefinitionName in the contextual term database
        // opened by GetDatabase with false.
        if (!database.TryGetValue(order.DefinitionName, out contextualDiplomaticTermDefinition))
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Invalid SecondEmpireIndex {2}", new object[]
            {
                base.GetType(),
                order.GetType(),
                order.SecondEmpireIndex
            });
            return false;
        }
        // Subterms are refused here; only top-level terms can start an exchange through this
        // order.
        if (contextualDiplomaticTermDefinition.IsSubterm)
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2} is a subterm.", new object[]
            {
                base.GetType(),
                order.GetType(),
                order.DefinitionName
            });
            return false;
        }
        IGameEntity gameEntity = null;
        // ContextGUID is optional. An invalid GUID skips the lookup and passes a null entity to
        // CheckContext, while a valid GUID that resolves to nothing rejects the order.
        if (order.ContextGUID.IsValid && !service.TryGetValue(order.ContextGUID, out gameEntity))
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve entity #{2}", new object[]
            {
                base.GetType(),
                order.GetType(),
                order.ContextGUID
            });
            return false;
        }
        // The third argument, false, and order.DynamicContexts are passed to the definition's own
        // context rules unchanged.
        if (!contextualDiplomaticTermDefinition.CheckContext(empire, empire2, false, gameEntity, order.DynamicContexts))
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: '{2}' cannot be executed between {3} and {4} with given parameters in current situation.", new object[]
            {
                base.GetType(),
                order.GetType(),
                order.DefinitionName,
                empire,
                empire2
            });
            return false;
        }
        IContextualDiplomacyService service2 = Services.GetService<IContextualDiplomacyService>();
        Game.AssertNotNull(service2);
        // Cooldown and the already-active test both take the pair of empires and the raw
        // ContextGUID. Cooldown is checked first, so a term that is both cooling down and active
        // logs only the cooldown.
        if (service2.IsTermCoolingDown(order.DefinitionName, empire, empire2, order.ContextGUID))
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Term is cooling down", new object[]
            {
                base.GetType(),
                order.GetType()
            });
            return false;
        }
        if (service2.IsContextActive(contextualDiplomaticTermDefinition, empire, empire2, order.ContextGUID))
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Term is already active between {2} and {3} with context {4}", new object[]
            {
                base.GetType(),
                order.GetType(),
                empire,
                empire2,
                order.ContextGUID
            });
            return false;
        }
        // The exchange GUID is made last, so a rejected order never uses up a GUID.
        order.GUID = service.GenerateGUID();
        return true;
    }
}
