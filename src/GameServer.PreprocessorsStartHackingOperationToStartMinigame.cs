/*
 * Validates player orders on the server before they run, with one preprocessor each for starting a
 * hacking operation, a hacking program, a marketplace event and a minigame. Each method stops at
 * the first failed check, logs a warning naming the server type and the order type, and returns
 * false; it returns true only when every check passes. Two of them also write into the order:
 * hacking operations and programs get a newly generated entity GUID, and marketplace events get a
 * rolled, speed-scaled duration. Services and definition databases come from the shared Services
 * and Databases registries.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

public partial class GameServer : GameInterface, IServerEncounterRepositoryService, IGameServer, IService, IRepositoryService<ServerEncounter>, IEnumerable<ServerEncounter>, IEnumerable, IGameInterface, IDisposable
{
    /// <summary>
    /// Validates a hacking-operation order. The order is a regular operation when
    /// TracedOperationGUID is invalid, and a trace of an existing operation when it is valid; the
    /// two cases get different checks below before the shared target, path and GUID checks.
    /// </summary>
    private bool StartHackingOperationPreprocessor(OrderStartHackingOperation order)
    {
        IHackingService service = Services.GetService<IHackingService>();
        global::Game.AssertNotNull(service);
        // When hacking is off for this game, the order is rejected before any entity lookup.
        if (!service.IsHackingAvailable)
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Hacking is not available in this game", new object[]
            {
                base.GetType(),
                order.GetType()
            });
            return false;
        }
        IGameEntityRepositoryService gameEntityRepository = Services.GetService<IGameEntityRepositoryService>();
        global::Game.AssertNotNull(gameEntityRepository);
        IHackingOperationStart hackingOperationStart;
        // The start entity must exist and implement IHackingOperationStart; its Empire is the one
        // whose operation count and existing traces are checked below.
        if (!gameEntityRepository.TryGetValue(order.StartGUID, out hackingOperationStart))
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve entity (IHackingOperationStart) #{2}", new object[]
            {
                base.GetType(),
                order.GetType(),
                order.StartGUID
            });
            return false;
        }
        if (!order.TracedOperationGUID.IsValid)
        {
            // Only regular operations count against the cap; traces skip it. The int count is
            // compared with a float property: with count 3 and maximum 3.0 the order is rejected,
            // and with maximum 3.5 a count of 3 passes while 4 fails.
            int emperegularhackingOperationsCount = service.GetEmpireRegularHackingOperationsCount(hackingOperationStart.Empire);
            float propertyValue = hackingOperationStart.Empire.GetPropertyValue(SimulationProperties.Empire.MaximumHackingOperationsCount);
            if (emperegularhackingOperationsCount >= propertyValue)
            {
                Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2} has too many HackingOperations", new object[]
                {
                    base.GetType(),
                    order.GetType(),
                    hackingOperationStart.Empire
                });
                return false;
            }
        }
        else
        {
            // A trace needs three things: the traced operation must exist, must not itself be a
            // trace, and must not already be traced by this empire.
            HackingOperation hackingOperationByGUID = service.GetHackingOperationByGUID(order.TracedOperationGUID);
            if (hackingOperationByGUID == null)
            {
                Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve HackingOperation#{2}", new object[]
                {
                    base.GetType(),
                    order.GetType(),
                    order.TracedOperationGUID
                });
                return false;
            }
            if (hackingOperationByGUID.IsTraceOperation)
            {
                Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: HackingOperation#{2} is already a trace", new object[]
                {
                    base.GetType(),
                    order.GetType(),
                    order.TracedOperationGUID
                });
                return false;
            }
            // A non-null result means this empire already has a trace on the operation, so a
            // second one is refused.
            if (service.GetTraceOperation(order.TracedOperationGUID, hackingOperationStart.Empire) != null)
            {
                Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: HackingOperation#{2} is already being traced by {3}", new object[]
                {
                    base.GetType(),
                    order.GetType(),
                    order.TracedOperationGUID,
                    hackingOperationStart.Empire
                });
                return false;
            }
        }
        IHackingOperationTarget hackingOperationTarget;
        // The target must resolve to an IHackingOperationTarget; its node position is the required
        // end of the path checked below.
        if (!gameEntityRepository.TryGetValue(order.TargetGUID, out hackingOperationTarget))
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve entity (IHackingOperationTarget) #{2}", new object[]
            {
                base.GetType(),
                order.GetType(),
                order.TargetGUID
            });
            return false;
        }
        // The same validity test that chose the branch above tells CanHack whether to judge the
        // start/target pair as a trace.
        bool isTrace = order.TracedOperationGUID.IsValid;
        if (!hackingOperationStart.CanHack(hackingOperationTarget, true, isTrace, GameEntityGUID.Zero, null))
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Cannot hack {2} from {3}", new object[]
            {
                base.GetType(),
                order.GetType(),
                hackingOperationTarget,
                hackingOperationStart
            });
            return false;
        }
        // A path needs at least a start node and an end node, so a null array or a single entry is
        // rejected even if start and target share a node.
        if (order.NodePositions == null || order.NodePositions.Length < 2)
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Invalid NodePositions", new object[]
            {
                base.GetType(),
                order.GetType()
            });
            return false;
        }
        // Only the two ends are compared: the first entry must equal the start's node position and
        // the last must equal the target's. Entries in between are not checked here.
        if (order.NodePositions[0] != hackingOperationStart.NodePosition || order.NodePositions[order.NodePositions.Length - 1] != hackingOperationTarget.NodePosition)
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Invalid start/end positions", new object[]
            {
                base.GetType(),
                order.GetType()
            });
            return false;
        }
        // The GUID is generated only after every other check has passed, so a rejected order never
        // takes one; it is stored on the order for later use, and an invalid result rejects the
        // order.
        order.HackingOperationGUID = gameEntityRepository.GenerateGUID();
        if (!order.HackingOperationGUID.IsValid)
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Failed to generate GUID", new object[]
            {
                base.GetType(),
                order.GetType()
            });
            return false;
        }
        return true;
    }

    /// <summary>
    /// Validates a hacking-program launch order. The initiator GUID must resolve to an Empire, and
    /// the program definition is looked up by name before launch rules are checked.
    /// </summary>
    private bool StartHackingProgramPreprocessor(OrderStartHackingProgram order)
    {
        IHackingService service = Services.GetService<IHackingService>();
        global::Game.AssertNotNull(service);
        if (!service.IsHackingAvailable)
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Hacking is not available in this game", new object[]
            {
                base.GetType(),
                order.GetType()
            });
            return false;
        }
        IGameEntityRepositoryService gameEntityRepository = Services.GetService<IGameEntityRepositoryService>();
        global::Game.AssertNotNull(gameEntityRepository);
        Empire empire;
        if (!gameEntityRepository.TryGetValue(order.InitiatorGUID, out empire))
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve entity (Empire) #{2}", new object[]
            {
                base.GetType(),
                order.GetType(),
                order.InitiatorGUID
            });
            return false;
        }
        // Definitions are keyed by the order's DefinitionName; an unknown name rejects the order.
        IDatabase<HackingProgramDefinition> database = Databases.GetDatabase<HackingProgramDefinition>(false);
        global::Game.AssertNotNull(database);
        HackingProgramDefinition hackingProgramDefinition;
        if (!database.TryGetValue(order.DefinitionName, out hackingProgramDefinition))
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve Definition #{2}", new object[]
            {
                base.GetType(),
                order.GetType(),
                order.DefinitionName
            });
            return false;
        }
        // When the definition's TargetType is 0, no target lookup happens and CanBeLaunched
        // receives a null target. For any other TargetType the TargetGUID must resolve to an
        // IHackingProgramTarget.
        IHackingProgramTarget hackingProgramTarget = null;
        if (hackingProgramDefinition.TargetType != 0 && !gameEntityRepository.TryGetValue(order.TargetGUID, out hackingProgramTarget))
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve entity (IHackingProgramTarget) #{2}", new object[]
            {
                base.GetType(),
                order.GetType(),
                order.TargetGUID
            });
            return false;
        }
        // CanBeLaunched fills this list with the reasons for refusal, which are only used to build
        // the warning text.
        List<FailureInfo> launchFailureInfos = new List<FailureInfo>();
        if (!hackingProgramDefinition.CanBeLaunched(empire, hackingProgramTarget, order.Context, true, launchFailureInfos))
        {
            StringBuilder stringBuilder = new StringBuilder();
            // Entries are joined with a comma and space, with no separator after the last one; for
            // example, two entries A and B give "A, B".
            for (int i = 0; i < launchFailureInfos.Count; i++)
            {
                stringBuilder.Append(launchFailureInfos[i]);
                if (i < launchFailureInfos.Count - 1)
                {
                    stringBuilder.Append(", ");
                }
            }
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Cannot launch the program (failure flags: {2})", new object[]
            {
                base.GetType(),
                order.GetType(),
                stringBuilder
            });
            return false;
        }
        // As with hacking operations, the program GUID is created only after the launch check
        // passes, and an invalid GUID rejects the order.
        order.HackingProgramGUID = gameEntityRepository.GenerateGUID();
        if (!order.HackingProgramGUID.IsValid)
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Failed to generate GUID", new object[]
            {
                base.GetType(),
                order.GetType()
            });
            return false;
        }
        return true;
    }

    /// <summary>
    /// Fills in the Duration of a marketplace event order. The only way it fails is an unknown
    /// event name; otherwise the duration is always set and the method returns true.
    /// </summary>
    private bool StartMarketplaceEventPreprocessor(OrderStartMarketplaceEvent order)
    {
        IDatabase<MarketplaceEventDefinition> database = Databases.GetDatabase<MarketplaceEventDefinition>(false);
        global::Game.AssertNotNull(database);
        MarketplaceEventDefinition marketplaceEventDefinition;
        if (!database.TryGetValue(order.EventName, out marketplaceEventDefinition))
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve MarketplaceEventDefinition {2}", new object[]
            {
                base.GetType(),
                order.GetType(),
                order.EventName
            });
            return false;
        }
        // The generator is seeded with the current turn plus the galaxy seed cast to int.
        Cyrotor.Utilities.Random random = new Cyrotor.Utilities.Random(this.Game.Turn + (int)this.Game.Galaxy.Seed);
        ITradingManagementService service = Services.GetService<ITradingManagementService>();
        global::Game.AssertNotNull(service);
        // The game-speed multiplier is read from the trading service's simulation object, not from
        // any particular empire.
        float propertyValue = service.SimulationObject.GetPropertyValue(SimulationProperties.Empire.GameSpeedMultiplier);
        // The roll is the minimum plus Next applied to the width of the range; for example, with
        // minimum 5 and maximum 10, Next(5) is added to 5.
        int rolledDuration = marketplaceEventDefinition.MinimumDuration + random.Next(marketplaceEventDefinition.MaximumDuration - marketplaceEventDefinition.MinimumDuration);
        // The rolled turns are scaled by game speed and rounded up; for example, 7 turns at a
        // multiplier of 1.5 give 10.5, which becomes 11.
        order.Duration = (int)Math.Ceiling((double)((float)rolledDuration * propertyValue));
        return true;
    }

    /// <summary>
    /// Validates a minigame order. The checks run in this order: the GUID, the definition name, a
    /// non-null position array, the definition lookup, and finally each node position.
    /// </summary>
    private bool StartMinigamePreprocessor(OrderStartMinigame order)
    {
        if (!order.MinigameGUID.IsValid)
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Invalid MinigameGUID", new object[]
            {
                base.GetType(),
                order.GetType()
            });
            return false;
        }
        if (StaticString.IsNullOrEmpty(order.DefinitionName))
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Invalid DefinitionName", new object[]
            {
                base.GetType(),
                order.GetType()
            });
            return false;
        }
        // Only null is rejected here. An empty array passes, and the loop below then checks no
        // positions.
        if (order.NodePositions == null)
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Invalid NodePositions", new object[]
            {
                base.GetType(),
                order.GetType()
            });
            return false;
        }
        IDatabase<MinigameDefinition> database = Databases.GetDatabase<MinigameDefinition>(false);
        global::Game.AssertNotNull(database);
        MinigameDefinition minigameDefinition;
        if (!database.TryGetValue(order.DefinitionName, out minigameDefinition))
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve MinigameDefinition {2}", new object[]
            {
                base.GetType(),
                order.GetType(),
                order.DefinitionName
            });
            return false;
        }
        IPositioningService service = Services.GetService<IPositioningService>();
        global::Game.AssertNotNull(service);
        // Every position must be valid and resolve to a GameNode through the positioning service;
        // the first failing entry rejects the whole order.
        for (int i = 0; i < order.NodePositions.Length; i++)
        {
            if (!order.NodePositions[i].IsValid)
            {
                Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Invalid NodePosition", new object[]
                {
                    base.GetType(),
                    order.GetType(),
                    order.NodePositions[i]
                });
                return false;
            }
            // A position can be valid and still not match a node, so it is also resolved through
            // the positioning service.
            GameNode gameNode = service.GetGameNode(order.NodePositions[i]);
            if (gameNode == null)
            {
                Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve GameNode {2}", new object[]
                {
                    base.GetType(),
                    order.GetType(),
                    order.NodePositions[i]
                });
                return false;
            }
        }
        return true;
    }
}
