/*
 * Applies incoming orders to the client's game state. Each processor gets the services it needs
 * and resolves the entities the order names, by GUID, node position or empire index. It checks
 * them and then writes the new value. The processors are iterators that never yield a value, so
 * all their work happens in the first MoveNext call and each yield break acts as an early return.
 * A failed lookup or check either logs through Diagnostics or stops silently; in the contender and
 * visibility loops, entries handled before the failing one keep their new values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.IO;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public partial class GameClient : GameInterface, IGameClient, IGameInterface, IDisposable
{
    /// <summary>
    /// Records which empire is planning an encounter on a game node, found by GUID in the entity
    /// repository. If the lookup fails, it logs an error and leaves the node unchanged.
    /// </summary>
    private IEnumerator SetEmpirePlanningEncounterProcessor(OrderSetEmpirePlanningEncounter order)
    {
        IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
        global::Game.AssertNotNull(gameEntityRepositoryService);
        GameNode gameNode;
        if (!gameEntityRepositoryService.TryGetValue<GameNode>(order.NodeGUID, out gameNode))
        {
            Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve entity #{2}", new object[]
            {
                base.GetType(),
                order.GetType(),
                order.NodeGUID
            });
            yield break;
        }
        // The empire index is copied as given, with no range check against the game's empires.
        gameNode.EmpirePlanningEncounterIndex = order.EmpireIndex;
        yield break;
    }

    /// <summary>
    /// Sets the encounter mode of listed contenders and keeps the encounter's own mode in step with
    /// the active player's contender. It stops silently if the repository is missing, the GUID is
    /// invalid or the encounter is not found.
    /// </summary>
    private IEnumerator SetEncounterContendersModeProcessor(OrderSetEncounterContendersMode order)
    {
        IEncounterRepositoryService encounterRepositoryService = Services.GetService<IEncounterRepositoryService>();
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
        // A Retreat order puts the whole encounter into Retreat before the loop. This also keeps
        // the loop from later overwriting the encounter mode with the active player's mode.
        if (order.EncounterMode == EncounterMode.Retreat)
        {
            encounter.EncounterMode = EncounterMode.Retreat;
        }
        IPlayerControllerRepositoryService playerControllerRepositoryService = Services.GetService<IPlayerControllerRepositoryService>();
        for (int index = 0; index < order.ContendersData.Count; index++)
        {
            OrderSetEncounterContendersMode.EncounterContenderData encounterContenderData = order.ContendersData[index];
            // A group index outside 0..Groups.Length-1, for example 3 when there are 3 groups,
            // ends processing. Contenders already updated earlier in the list keep their new mode.
            if (0 > encounterContenderData.GroupIndex || encounterContenderData.GroupIndex >= encounter.Groups.Length)
            {
                yield break;
            }
            EncounterGroup encounterGroup = encounter.Groups[encounterContenderData.GroupIndex];
            EncounterContender contenderByEmpireIndex = encounterGroup.GetContenderByEmpireIndex(encounterContenderData.EmpireIndex);
            if (contenderByEmpireIndex == null)
            {
                yield break;
            }
            contenderByEmpireIndex.EncounterMode = order.EncounterMode;
            // The encounter mirrors the active player's contender mode only while the encounter is
            // not in Retreat. Example: with the encounter in some other mode and order mode X, the
            // active player's contender gets X and so does the encounter. With order mode Retreat,
            // the encounter is already Retreat and this branch is skipped.
            if (encounter.EncounterMode != EncounterMode.Retreat && contenderByEmpireIndex.Empire.Index == playerControllerRepositoryService.ActivePlayerController.Empire.Index)
            {
                encounter.EncounterMode = order.EncounterMode;
            }
        }
        yield break;
    }

    /// <summary>
    /// Applies one contender state to every listed contender. It uses the same lookups and silent
    /// stops as the mode processor: a bad group index or a missing empire in the group ends the
    /// loop, and earlier contenders stay changed.
    /// </summary>
    private IEnumerator SetEncounterContendersStateProcessor(OrderSetEncounterContendersState order)
    {
        IEncounterRepositoryService encounterRepositoryService = Services.GetService<IEncounterRepositoryService>();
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
        for (int index = 0; index < order.ContendersData.Count; index++)
        {
            OrderSetEncounterContendersState.EncounterContenderData encounterContenderData = order.ContendersData[index];
            if (0 > encounterContenderData.GroupIndex || encounterContenderData.GroupIndex >= encounter.Groups.Length)
            {
                yield break;
            }
            EncounterGroup encounterGroup = encounter.Groups[encounterContenderData.GroupIndex];
            EncounterContender contenderByEmpireIndex = encounterGroup.GetContenderByEmpireIndex(encounterContenderData.EmpireIndex);
            if (contenderByEmpireIndex == null)
            {
                yield break;
            }
            contenderByEmpireIndex.SetState(order.ContenderState);
        }
        yield break;
    }

    /// <summary>
    /// Passes the phase durations and battle timing from the order straight to the encounter, once
    /// the encounter is found. If any lookup fails, it returns without a log.
    /// </summary>
    private IEnumerator SetEncounterPhasesDurationProcessor(OrderSetEncounterPhasesDuration order)
    {
        IEncounterRepositoryService encounterRepositoryService = Services.GetService<IEncounterRepositoryService>();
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
        encounter.SetPhasesDuration(order.PhasesDuration, order.BattlePhasesStartTime, order.BattlePhasesTotalDuration);
        yield break;
    }

    /// <summary>
    /// Sets the encounter state. Entering Replay also clears ReplayEmpire, and that happens after
    /// SetState has run.
    /// </summary>
    private IEnumerator SetEncounterStateProcessor(OrderSetEncounterState order)
    {
        IEncounterRepositoryService encounterRepositoryService = Services.GetService<IEncounterRepositoryService>();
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
        encounter.SetState(order.State);
        if (order.State == EncounterState.Replay)
        {
            encounter.ReplayEmpire = null;
        }
        yield break;
    }

    /// <summary>
    /// Puts a fleet into a named team of a minigame. The fleet, the minigame and the team must all
    /// resolve, in that order. Each failure logs which one was missing and stops before the fleet
    /// is touched.
    /// </summary>
    private IEnumerator SetFleetMinigameTeamProcessor(OrderSetFleetMinigameTeam order)
    {
        IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
        global::Game.AssertNotNull(gameEntityRepositoryService);
        Fleet fleet;
        if (!gameEntityRepositoryService.TryGetValue<Fleet>(order.FleetGUID, out fleet))
        {
            Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve entity #{2}", new object[]
            {
                base.GetType(),
                order.GetType(),
                order.FleetGUID
            });
            yield break;
        }
        Minigame minigame;
        if (!gameEntityRepositoryService.TryGetValue<Minigame>(order.MinigameGUID, out minigame))
        {
            Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve entity #{2}", new object[]
            {
                base.GetType(),
                order.GetType(),
                order.MinigameGUID
            });
            yield break;
        }
        MinigameTeam team = minigame.GetTeam(order.TeamName);
        if (team == null)
        {
            Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: {2} has no team '{3}'", new object[]
            {
                base.GetType(),
                order.GetType(),
                minigame,
                order.TeamName
            });
            yield break;
        }
        fleet.SetMinigameTeam(order.MinigameGUID, team);
        yield break;
    }

    /// <summary>
    /// Marks target entities as invisible or visible for a set of empires. If the repository is
    /// missing, it only logs an error.
    /// </summary>
    private IEnumerator SetInvisibilityProcessor(OrderSetInvisibility order)
    {
        IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
        if (gameEntityRepositoryService == null)
        {
            Diagnostics.LogError(Diagnostics.Flags.Game, "The game entity repository cannot be found");
        }
        else
        {
            Cyrotor.Unity.Game.IGameService gameService = Services.GetService<Cyrotor.Unity.Game.IGameService>();
            Game game = gameService.Game as Game;
            // Every empire index is checked against EmpiresCount before any target is changed, so
            // one bad index, such as -1 or EmpiresCount itself, rejects the whole order.
            for (int checkedEmpireSlot = 0; checkedEmpireSlot < order.EmpireIndexes.Length; ++checkedEmpireSlot)
            {
                int listedEmpireIndex = order.EmpireIndexes[checkedEmpireSlot];
                if (listedEmpireIndex < 0 || listedEmpireIndex >= game.EmpiresCount)
                {
                    Diagnostics.LogError(Diagnostics.Flags.Game, "empire index {0} is invalid", listedEmpireIndex);
                    yield break;
                }
            }
            // Targets are checked and changed one at a time. A bad GUID, a missing entity or an
            // entity that is not an IVisibleEntity stops the loop, and targets handled before it
            // keep their new visibility.
            for (int targetSlot = 0; targetSlot < order.Targets.Length; ++targetSlot)
            {
                GameEntityGUID target = order.Targets[targetSlot];
                if (!target.IsValid)
                {
                    Diagnostics.LogError(Diagnostics.Flags.Game, "One of the targets has an invalid GUID #{0}.", target);
                    yield break;
                }
                IGameEntity gameEntity = null;
                if (!gameEntityRepositoryService.TryGetValue(target, out gameEntity))
                {
                    Diagnostics.LogError(Diagnostics.Flags.Game, "The entity #{0} could not be found in the repository", target);
                    yield break;
                }
                IVisibleEntity entity = gameEntity as IVisibleEntity;
                if (entity == null)
                {
                    Diagnostics.LogError(Diagnostics.Flags.Game, "The entity #{0} is not a visible entity", target);
                    yield break;
                }
                for (int targetEmpireSlot = 0; targetEmpireSlot < order.EmpireIndexes.Length; ++targetEmpireSlot)
                {
                    Empire empire = game.Empires[order.EmpireIndexes[targetEmpireSlot]];
                    entity.Visibility.SetInvisible(empire.Index, order.Invisible);
                    // Flagging the visibility as dirty after each change marks it for refresh by
                    // whatever reads VisibilityDirty.
                    entity.VisibilityDirty = true;
                }
            }
        }
    }

    /// <summary>
    /// Sets or clears the marketplace owner. Any index outside 0..Empires.Length-1, for example -1,
    /// or 4 when there are 4 empires, clears the owner instead of failing.
    /// </summary>
    private IEnumerator SetMarketplaceOwnerProcessor(OrderSetMarketplaceOwner order)
    {
        ITradingManagementService tradingManagementService = Services.GetService<ITradingManagementService>();
        global::Game.AssertNotNull(tradingManagementService);
        if (order.EmpireIndex < 0 || order.EmpireIndex >= this.Game.Empires.Length)
        {
            tradingManagementService.Owner = null;
        }
        else
        {
            Empire owner = this.Game.Empires[order.EmpireIndex];
            tradingManagementService.Owner = owner;
        }
        yield break;
    }

    /// <summary>
    /// Updates the marketplace tax rate and, when an empire is named, charges that empire the
    /// order's cost in empire money.
    /// </summary>
    private IEnumerator SetMarketplaceTaxRateProcessor(OrderSetMarketplaceTaxRate order)
    {
        ITradingManagementService tradingManagementService = Services.GetService<ITradingManagementService>();
        global::Game.AssertNotNull(tradingManagementService);
        tradingManagementService.OwnerTaxRate = order.TaxRate;
        // An EmpireIndex of -1 means no empire pays. Any other value is used directly as an index
        // into Empires.
        if (order.EmpireIndex != -1)
        {
            Empire empire = this.Game.Empires[order.EmpireIndex];
            DepartmentOfTheTreasury agency = empire.GetAgency<DepartmentOfTheTreasury>();
            global::Game.AssertNotNull(agency);
            // The cost is passed as a negative transfer. For example, a Cost of 50 moves -50 money
            // for the empire. If the treasury refuses, an error is logged and the processor stops.
            if (!agency.TryTransferResources(empire, DepartmentOfTheTreasury.Resources.EmpireMoney, -order.Cost))
            {
                Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Cannot afford", new object[]
                {
                    base.GetType(),
                    order.GetType(),
                    order.Cost,
                    DepartmentOfTheTreasury.Resources.EmpireMoney
                });
                yield break;
            }
        }
        yield break;
    }

    /// <summary>
    /// Sets ownership on a list of colonized star systems, all or nothing. If the repository is
    /// missing, it only logs an error.
    /// </summary>
    private IEnumerator SetOwnershipProcessor(OrderSetOwnership order)
    {
        IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
        if (gameEntityRepositoryService == null)
        {
            Diagnostics.LogError(Diagnostics.Flags.Game, "The game entity repository cannot be found");
        }
        else
        {
            // All GUIDs are resolved into this array first, and ownership is only applied after
            // every one has been validated. An invalid GUID, a missing entity or a wrong type
            // therefore leaves every system unchanged.
            ColonizedStarSystem[] set = new ColonizedStarSystem[order.ColonizedStarSystemGUIDs.Length];
            for (int resolvedSystemSlot = 0; resolvedSystemSlot < order.ColonizedStarSystemGUIDs.Length; ++resolvedSystemSlot)
            {
                GameEntityGUID colonizedStarSystemGuid = order.ColonizedStarSystemGUIDs[resolvedSystemSlot];
                if (!colonizedStarSystemGuid.IsValid)
                {
                    Diagnostics.LogError(Diagnostics.Flags.Game, "One of the targets has an invalid GUID #{0}.", colonizedStarSystemGuid);
                    yield break;
                }
                IGameEntity gameEntity = null;
                if (!gameEntityRepositoryService.TryGetValue(colonizedStarSystemGuid, out gameEntity))
                {
                    Diagnostics.LogError(Diagnostics.Flags.Game, "The entity #{0} could not be found in the repository", colonizedStarSystemGuid);
                    yield break;
                }
                ColonizedStarSystem colonizedStarSystem = gameEntity as ColonizedStarSystem;
                if (!(gameEntity is ColonizedStarSystem))
                {
                    Diagnostics.LogError(Diagnostics.Flags.Game, "The entity #{0} is not a colonized star system", colonizedStarSystemGuid);
                    yield break;
                }
                set[resolvedSystemSlot] = colonizedStarSystem;
            }
            for (int index = 0; index < set.Length; ++index)
            {
                ColonizedStarSystem colonizedStarSystem = set[index];
                // The same ownership value is applied to each system, always with false as the
                // second argument.
                colonizedStarSystem.SetOwnership(order.OwnershipValue, false);
            }
        }
    }

    /// <summary>
    /// Binds the roots on the game node at the order's position to an empire, or unbinds them. The
    /// node is found through the positioning service rather than by GUID.
    /// </summary>
    private IEnumerator SetRootsOwnerProcessor(OrderSetRootsOwner order)
    {
        IPositioningService positioningService = Services.GetService<IPositioningService>();
        global::Game.AssertNotNull(positioningService);
        GameNode gameNode = positioningService.GetGameNode(order.NodePosition);
        if (gameNode == null)
        {
            Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve GameNode#{2}", new object[]
            {
                base.GetType(),
                order.GetType(),
                order.NodePosition
            });
            yield break;
        }
        global::Game.AssertNotNull(gameNode.Roots);
        // An EmpireIndex of -1 unbinds the roots. Any other value is used directly as an index
        // into Empires, and the roots are bound to that empire and completed.
        if (order.EmpireIndex == -1)
        {
            gameNode.Roots.Unbind();
        }
        else
        {
            Empire empire = this.Game.Empires[order.EmpireIndex];
            gameNode.Roots.BindAndComplete(empire);
        }
        yield break;
    }
}
