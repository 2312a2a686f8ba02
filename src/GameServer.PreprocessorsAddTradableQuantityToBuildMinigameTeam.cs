/*
 * These methods check orders against current game state and return whether each order may proceed.
 * They fetch services through Services.GetService and definitions through Databases.GetDatabase.
 * Each check stops at the first failure, logs a warning or error, and returns false, so at most
 * one problem is reported per order. Two methods also write data onto the order when it passes:
 * ApplyNodeEffectPreprocessor assigns a GUID if the order lacks one, and
 * ApplyStarSystemDefinitionPreprocessor allocates GUID blocks for each target node.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using System;
using System.Collections.Generic;

public partial class GameServer : GameInterface, IServerEncounterRepositoryService, IGameServer, Cyrotor.Unity.Framework.IService, IRepositoryService<ServerEncounter>, IEnumerable<ServerEncounter>, System.Collections.IEnumerable, IGameInterface, IDisposable
{
    /// <summary>
    /// Log flags shared by the descriptor, node effect and quest effect preprocessors, which log
    /// under these flags rather than Order.LogFlags.
    /// </summary>
    private const Diagnostics.Flags EffectPreprocessorLogFlags = (Diagnostics.Flags)128;

    /// <summary>
    /// Succeeds only when the tradable exists, is a TradableResource, and the increased quantity
    /// stays within its maximum.
    /// </summary>
    private bool AddTradableQuantityPreprocessor(OrderAddTradableQuantity order)
    {
        ITradingManagementService tradingManagementService = Services.GetService<ITradingManagementService>();
        // The service is only asserted, not null-checked with a logged failure like the repository
        // lookups further down.
        Game.AssertNotNull(tradingManagementService);
        Tradable tradable;
        if (!tradingManagementService.TryGetTradableByUID(order.TradableUID, out tradable))
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve Tradable #{2}", new object[]
            {
                base.GetType(),
                order.GetType(),
                order.TradableUID
            });
            return false;
        }
        // Only resources can have their quantity raised; any other kind of tradable is rejected
        // even when it exists.
        if (!(tradable is TradableResource))
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Cannot increase quantity of {2}", new object[]
            {
                base.GetType(),
                order.GetType(),
                tradable
            });
            return false;
        }
        // The limit is inclusive: with Quantity 8 and MaximumQuantity 10, an order adding 2
        // reaches exactly 10 and passes, while adding 5 gives 13 and fails.
        if (tradable.Quantity + order.Quantity > tradable.MaximumQuantity)
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Cannot increase quantity of {2} by {3}", new object[]
            {
                base.GetType(),
                order.GetType(),
                tradable,
                order.Quantity
            });
            return false;
        }
        return true;
    }

    /// <summary>
    /// Accepts an answer to a forced truce only when the war exists, has a forced truce pending,
    /// and that truce allows the requested state change.
    /// </summary>
    private bool AnswerForceTrucePreprocessor(OrderAnswerForceTruce order)
    {
        Game.Assert(order != null);
        // The GUID is checked before any lookup, so the repository is never queried with an
        // invalid key.
        if (!order.WarInstanteGUID.IsValid)
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: WarInstanteGUID is invalid", new object[]
            {
                base.GetType(),
                order.GetType()
            });
            return false;
        }
        IDiplomaticWarRepositoryService service = Services.GetService<IDiplomaticWarRepositoryService>();
        WarInstance warInstance;
        if (!service.TryGetWarInstance(order.WarInstanteGUID, out warInstance))
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve entity #{2}", new object[]
            {
                base.GetType(),
                order.GetType(),
                order.WarInstanteGUID
            });
            return false;
        }
        // This null check must come before the transition check below, which dereferences
        // ForceTruce.
        if (warInstance.ForceTruce == null)
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: WarInstance has no pending ForceTruce", new object[]
            {
                base.GetType(),
                order.GetType()
            });
            return false;
        }
        // The truce object itself decides which state changes are legal; this method only asks it
        // about the requested NewState.
        if (!warInstance.ForceTruce.IsTransitionValid(order.NewState))
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: WarInstance already has a truce running which cannot go from state '{2}' to '{3}'", new object[]
            {
                base.GetType(),
                order.GetType(),
                warInstance.ForceTruce.CurrentState,
                order.NewState
            });
            return false;
        }
        return true;
    }

    /// <summary>
    /// Checks that the named descriptor exists and that every target resolves to an entity backed
    /// by a simulation object. The order is not modified.
    /// </summary>
    private bool ApplyDescriptorPreprocessor(OrderApplyDescriptor order)
    {
        IGameEntityRepositoryService service = Services.GetService<IGameEntityRepositoryService>();
        if (service == null)
        {
            Diagnostics.LogError(EffectPreprocessorLogFlags, "The game entity repository cannot be found");
            return false;
        }
        if (StaticString.IsNullOrEmpty(order.DescriptorName))
        {
            Diagnostics.LogError(EffectPreprocessorLogFlags, "No descriptor name is specified in the order.");
            return false;
        }
        IDatabase<SimulationDescriptor> database = Databases.GetDatabase<SimulationDescriptor>(false);
        if (!database.ContainsKey(order.DescriptorName))
        {
            Diagnostics.LogError(EffectPreprocessorLogFlags, "There is no descriptor named {0} in the database.", order.DescriptorName);
            return false;
        }
        // A null target array is rejected, but an empty one passes because the loop below never
        // runs.
        if (order.Targets == null)
        {
            Diagnostics.LogError(EffectPreprocessorLogFlags, "No targets are defined in the order to apply descriptor {0}", order.DescriptorName);
            return false;
        }
        // One bad target rejects the whole order; no partial application is validated.
        for (int i = 0; i < order.Targets.Length; i++)
        {
            GameEntityGUID gameEntityGUID = order.Targets[i];
            if (!gameEntityGUID.IsValid)
            {
                Diagnostics.LogError(EffectPreprocessorLogFlags, "One of the targets has an invalid GUID. Order {0}", new object[]
                {
                    order
                });
                return false;
            }
            IGameEntity gameEntity = null;
            if (!service.TryGetValue(gameEntityGUID, out gameEntity))
            {
                Diagnostics.LogError(EffectPreprocessorLogFlags, "The entity with GUID {0} could not be found in the repository. Order {1}", new object[]
                {
                    gameEntityGUID,
                    order
                });
                return false;
            }
            // The simulation object can come from two sources: the entity may be a
            // SimulationObjectWrapper, or it may implement ISimulationObjectProvider. The wrapper
            // is tried first.
            SimulationObject simulationObject = null;
            SimulationObjectWrapper simulationObjectWrapper = gameEntity as SimulationObjectWrapper;
            if (simulationObjectWrapper != null)
            {
                simulationObject = simulationObjectWrapper.SimulationObject;
            }
            else
            {
                ISimulationObjectProvider simulationObjectProvider = gameEntity as ISimulationObjectProvider;
                if (simulationObjectProvider != null)
                {
                    simulationObject = simulationObjectProvider.SimulationObject;
                }
            }
            // This also rejects a wrapper or provider whose SimulationObject property is null, not
            // only entities of neither kind.
            if (simulationObject == null)
            {
                Diagnostics.LogError(EffectPreprocessorLogFlags, "The entity#{0} is not a simulation object. Order{1}", new object[]
                {
                    gameEntityGUID,
                    order
                });
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Besides validating, this method may write a newly generated GUID into the order, so later
    /// handling of the order sees that GUID.
    /// </summary>
    private bool ApplyNodeEffectPreprocessor(OrderApplyNodeEffect order)
    {
        IGameEntityRepositoryService entityRepository = Services.GetService<IGameEntityRepositoryService>();
        if (entityRepository == null)
        {
            Diagnostics.LogError(EffectPreprocessorLogFlags, "The game entity repository cannot be found");
            return false;
        }
        INodeEffectRepositoryService nodeEffectRepository = Services.GetService<INodeEffectRepositoryService>();
        if (nodeEffectRepository == null)
        {
            Diagnostics.LogError(EffectPreprocessorLogFlags, "The node effect repository cannot be found");
            return false;
        }
        // An order that arrives without a valid GUID gets one from the entity repository here.
        if (!order.GUID.IsValid)
        {
            order.GUID = entityRepository.GenerateGUID();
        }
        // Checked again because generation itself may yield an invalid GUID.
        if (!order.GUID.IsValid)
        {
            Diagnostics.LogError(EffectPreprocessorLogFlags, "The GUID generation failed.");
            return false;
        }
        IDatabase<NodeEffectDefinition> database = Databases.GetDatabase<NodeEffectDefinition>(false);
        if (!database.ContainsKey(order.DefinitionName))
        {
            Diagnostics.LogError(EffectPreprocessorLogFlags, "There is no NodeEffectDefinition named {0} in the database.", order.DefinitionName);
            return false;
        }
        // Each target must be found in the repository as a GameNode. The typed TryGetValue fails
        // both for an unknown GUID and for an entity of another type, which is why the log message
        // covers both cases.
        for (int i = 0; i < order.Targets.Length; i++)
        {
            GameEntityGUID gameEntityGUID = order.Targets[i];
            if (!gameEntityGUID.IsValid)
            {
                Diagnostics.LogError(EffectPreprocessorLogFlags, "One of the targets has an invalid GUID.");
                return false;
            }
            GameNode gameNode = null;
            if (!entityRepository.TryGetValue<GameNode>(gameEntityGUID, out gameNode))
            {
                Diagnostics.LogError(EffectPreprocessorLogFlags, "The entity could not be found in the repository or is not a game node.");
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Unlike the node effect check, an invalid GUID is rejected here instead of generated. The
    /// definition is fetched only to confirm that EffectName exists.
    /// </summary>
    private bool ApplyQuestEffectPreprocessor(OrderApplyQuestEffect order)
    {
        if (!order.GUID.IsValid)
        {
            Diagnostics.LogWarning(EffectPreprocessorLogFlags, "The GUID is not valid", new object[0]);
            return false;
        }
        IDatabase<QuestEffectDefinition> database = Databases.GetDatabase<QuestEffectDefinition>(false);
        Game.AssertNotNull(database);
        QuestEffectDefinition questEffectDefinition = null;
        if (!database.TryGetValue(order.EffectName, out questEffectDefinition))
        {
            Diagnostics.LogWarning(EffectPreprocessorLogFlags, "The quest effect named {0} is not in the database.", new object[]
            {
                order.EffectName
            });
            return false;
        }
        return true;
    }

    /// <summary>
    /// Validates the definition name and every target node, then reserves GUIDs on the order for
    /// what the definition will create on each node.
    /// </summary>
    private bool ApplyStarSystemDefinitionPreprocessor(OrderApplyStarSystemDefinition order)
    {
        // NodeGUIDs must be non-null for the node loop and the GUIDs allocation below.
        if (order.NodeGUIDs == null)
        {
            Game.LogWarning("Preprocessor failed because the GUID is not valid.", new object[0]);
            return false;
        }
        if (StaticString.IsNullOrEmpty(order.DefinitionName))
        {
            Game.LogWarning("Preprocessor failed because the definition name is null or empty.", new object[0]);
            return false;
        }
        IGameEntityRepositoryService service = Services.GetService<IGameEntityRepositoryService>();
        if (service == null)
        {
            Game.LogWarning("Preprocessor failed because the game entity repository could not be found.", new object[0]);
            return false;
        }
        IDatabase<StarSystemNodeDefinition> database = Databases.GetDatabase<StarSystemNodeDefinition>(false);
        if (database == null)
        {
            Game.LogWarning("Preprocessor failed because the StarSystemNodeDefinition database could not be found.", new object[0]);
            return false;
        }
        StarSystemNodeDefinition starSystemNodeDefinition;
        if (!database.TryGetValue(order.DefinitionName, out starSystemNodeDefinition))
        {
            Game.LogWarning("Preprocessor failed because the StarSystemNodeDefinition '{0}' could not be found.", new object[]
            {
                order.DefinitionName
            });
            return false;
        }
        // Every node must resolve as a StarSystemNode before any GUIDs are reserved, so a failing
        // order generates none.
        for (int i = 0; i < order.NodeGUIDs.Length; i++)
        {
            StarSystemNode starSystemNode;
            if (!service.TryGetValue<StarSystemNode>(order.NodeGUIDs[i], out starSystemNode))
            {
                Game.LogWarning("Preprocessor failed because the star system node #{0} could not be found.", new object[]
                {
                    order.NodeGUIDs[i]
                });
                return false;
            }
        }
        // A jagged array with one row per target node, filled at the end of this method.
        order.GUIDs = new GameEntityGUID[order.NodeGUIDs.Length][];
        // Counts one GUID per planet plus one per curiosity on that planet. For example, two
        // planets, the first with 3 curiosities and the second with none, give 1 + 3 + 1 = 5 GUIDs
        // per node. A definition with no planets gives 0.
        int guidsPerNode = 0;
        if (starSystemNodeDefinition.PlanetDefinitions != null && starSystemNodeDefinition.PlanetDefinitions.Length > 0)
        {
            for (int j = 0; j < starSystemNodeDefinition.PlanetDefinitions.Length; j++)
            {
                guidsPerNode++;
                StarSystemNodeDefinition.PlanetDefinition planetDefinition = starSystemNodeDefinition.PlanetDefinitions[j];
                if (planetDefinition.CuriosityDefinitions != null)
                {
                    for (int k = 0; k < planetDefinition.CuriosityDefinitions.Length; k++)
                    {
                        guidsPerNode++;
                    }
                }
            }
        }
        // Each node gets its own block, requested from the repository with guidsPerNode as the
        // count. With 3 nodes and 5 per node, this makes three calls for 5 GUIDs each.
        for (int l = 0; l < order.GUIDs.Length; l++)
        {
            order.GUIDs[l] = service.GenerateGUID(guidsPerNode);
        }
        return true;
    }

    /// <summary>
    /// Checks that the empire indexes, minigame and team name in the order all refer to existing
    /// game state.
    /// </summary>
    private bool BuildMinigameTeamPreprocessor(OrderBuildMinigameTeam order)
    {
        if (order.Empires == null)
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Invalid Empire indexes", new object[]
            {
                base.GetType(),
                order.GetType()
            });
            return false;
        }
        // Each index must lie in [0, EmpiresCount). With 4 empires, indexes 0 to 3 pass, and -1 or
        // 4 fail. An empty array passes.
        for (int i = 0; i < order.Empires.Length; i++)
        {
            if (order.Empires[i] < 0 || order.Empires[i] >= base.Game.EmpiresCount)
            {
                Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Invalid EmpireIndex", new object[]
                {
                    base.GetType(),
                    order.GetType()
                });
                return false;
            }
        }
        if (!order.MinigameGUID.IsValid)
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Invalid MinigameGUID", new object[]
            {
                base.GetType(),
                order.GetType()
            });
            return false;
        }
        IMinigamesManagementService service = Services.GetService<IMinigamesManagementService>();
        Game.AssertNotNull(service);
        // A null result means no minigame has this GUID. That case is handled next, since the call
        // itself does not fail.
        Minigame minigameByGUID = service.GetMinigameByGUID(order.MinigameGUID);
        if (minigameByGUID == null)
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve entity #{2}", new object[]
            {
                base.GetType(),
                order.GetType(),
                order.MinigameGUID
            });
            return false;
        }
        // The team name is resolved within the minigame found above, so a name that exists in
        // another minigame still fails.
        MinigameTeam team = minigameByGUID.GetTeam(order.TeamName);
        if (team == null)
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2} is an invalid team name", new object[]
            {
                base.GetType(),
                order.GetType(),
                order.TeamName
            });
            return false;
        }
        return true;
    }
}
