/*
 * Server-side preprocessors check an incoming order before it runs and, for some orders, write
 * values decided on the server into the order. Each method gets the services it needs through
 * Services.GetService and checks that the GUIDs, entities and empires named by the order exist. On
 * the first failed check it logs an error or warning and returns false; otherwise it returns true.
 * Orders can come back carrying a replay time limit, fleet GUIDs to create, resource costs, pirate
 * spawn data, a mission GUID or ship GUIDs. The methods share no state of their own, only the
 * services they query.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public partial class GameServer : GameInterface, IServerEncounterRepositoryService, IGameServer, IService, IRepositoryService<ServerEncounter>, IEnumerable<ServerEncounter>, IEnumerable, IGameInterface, IDisposable
{
    // Methods

    private bool ReportEncounterPreprocessor(OrderReportEncounter order)
    {
        // Checks run in this order: the encounter repository is present, the GUID is valid, and
        // the encounter is registered. The first check that fails ends the method.
        IEncounterRepositoryService service = Services.GetService<IEncounterRepositoryService>();
        if (service == null)
        {
            Diagnostics.LogError(Diagnostics.Flags.Session, "The game entity repository cannot be found");
            return false;
        }
        if (!order.EncounterGUID.IsValid)
        {
            Diagnostics.LogError(Diagnostics.Flags.Session, "The encounter GUID is not valid");
            return false;
        }
        Encounter encounter = null;
        if (!service.TryGetValue(order.EncounterGUID, out encounter))
        {
            Diagnostics.LogError(Diagnostics.Flags.Session, "The encounter with GUID {0} is not registered", order.EncounterGUID);
            return false;
        }
        // Being registered in the encounter repository is not enough. A GUID must also be
        // registered in the server encounter repository, or the order is rejected.
        IServerEncounterRepositoryService serverEncounterRepository = Services.GetService<IServerEncounterRepositoryService>();
        global::Game.AssertNotNull(serverEncounterRepository);
        ServerEncounter registeredServerEncounter = null;
        if (!serverEncounterRepository.TryGetValue(order.EncounterGUID, out registeredServerEncounter))
        {
            Diagnostics.LogError(Diagnostics.Flags.Session, "The server encounter with GUID {0} is not registered", order.EncounterGUID);
            return false;
        }
        // If there is no session service or no session, ReplayTimeLimit is left untouched and the
        // order still passes.
        ISessionService lobbySessionService = Services.GetService<ISessionService>();
        if ((lobbySessionService != null) && (lobbySessionService.Session != null))
        {
            bool battleOutcomeTimerEnabled = lobbySessionService.Session.GetLobbyData<bool>(LobbyData.GameSettings.BattleOutcomeTimer, false);
            if (battleOutcomeTimerEnabled)
            {
                // The limit is an absolute game time, not a duration. For example, Game.Time 120
                // with a lobby duration of 30 gives 150. If the duration setting is absent it
                // falls back to 0, so the limit equals the current time.
                order.ReplayTimeLimit = global::Game.Time + lobbySessionService.Session.GetLobbyData<float>(LobbyData.GameSettings.BattleOutcomeTimerDuration, 0f);
            }
        }
        return true;
    }

    private bool ReportValidatedEncounterPreprocessor(OrderReportValidatedEncounter order)
    {
        IEncounterRepositoryService service = Services.GetService<IEncounterRepositoryService>();
        if (service == null)
        {
            Diagnostics.LogError(Diagnostics.Flags.Session, "The game entity repository cannot be found");
            return false;
        }
        if (!order.EncounterGUID.IsValid)
        {
            Diagnostics.LogError(Diagnostics.Flags.Session, "The encounter GUID is not valid");
            return false;
        }
        Encounter encounter = null;
        if (!service.TryGetValue(order.EncounterGUID, out encounter))
        {
            Diagnostics.LogError(Diagnostics.Flags.Session, "The encounter with GUID {0} is not registered", order.EncounterGUID);
            return false;
        }
        // Each empire reward holder applies its rewards on the server here, during preprocessing.
        // No later step in this method returns false, so once this loop is reached the order
        // always passes.
        using (IEnumerator<IEncounterEmpireRewardHolder> rewardHolderEnumerator = encounter.GetEmpireRewardHolders().GetEnumerator())
        {
            while (rewardHolderEnumerator.MoveNext())
            {
                IEncounterEmpireRewardHolder rewardHolder = rewardHolderEnumerator.Current;
                rewardHolder.ServerApplyRewards(encounter);
            }
        }
        IGameEntityRepositoryService gameEntityRepository = Services.GetService<IGameEntityRepositoryService>();
        Encounter.AssertNotNull(gameEntityRepository);
        // Groups are scanned by index. A group that has a deactivated, non-hero ship that can be
        // captured registers a new fleet GUID under the Index of its enemy group. For example, if
        // group 0 has such a ship, the enemy group found by GetEnemyGroup(0) gets one GUID.
        for (int i = 0; i < encounter.Groups.Length; i++)
        {
            EncounterGroup group = encounter.Groups[i];
            using (IEnumerator<EncounterShip> shipEnumerator = group.GetNonHeroEncounterShips().GetEnumerator())
            {
                while (shipEnumerator.MoveNext())
                {
                    EncounterShip encounterShip = shipEnumerator.Current;
                    if ((encounterShip.Status == EncounterEntityStatus.Deactivated) && encounterShip.Ship.CanBeCapturedAfterEncounter)
                    {
                        EncounterGroup enemyGroup = encounter.GetEnemyGroup(i);
                        if (enemyGroup != null)
                        {
                            order.RegisterFleetToCreateForGroup(enemyGroup.Index, gameEntityRepository.GenerateGUID());
                        }
                        else
                        {
                            // A missing enemy group is only logged; the order still passes,
                            // without a fleet for that group.
                            Encounter.LogError("We were not able to find an enemy group for {0} led by {1}", new object[] { group.Index, group.Leader.Empire.Index });
                        }
                        // The break leaves the ship loop after the first qualifying ship, whether
                        // or not an enemy group was found. Each group therefore causes at most one
                        // fleet registration, however many of its ships qualify.
                        break;
                    }
                }
            }
        }
        return true;
    }

    /// <summary>
    /// Only checks that the encounter exists; the order is not modified.
    /// </summary>
    private bool ResolveEncounterPlayStatusesPreprocessor(OrderResolveEncounterPlayStatuses order)
    {
        IEncounterRepositoryService service = Services.GetService<IEncounterRepositoryService>();
        if (service == null)
        {
            Diagnostics.LogError(Diagnostics.Flags.Session, "The game entity repository cannot be found");
            return false;
        }
        if (!order.EncounterGUID.IsValid)
        {
            Diagnostics.LogError(Diagnostics.Flags.Session, "The encounter GUID is not valid");
            return false;
        }
        Encounter encounter = null;
        if (!service.TryGetValue(order.EncounterGUID, out encounter))
        {
            Diagnostics.LogError(Diagnostics.Flags.Session, "The encounter with GUID {0} is not registered", order.EncounterGUID);
            return false;
        }
        return true;
    }

    private bool RespondToContextualDiplomaticExchangePreprocessor(OrderRespondToContextualDiplomaticExchange order)
    {
        IContextualDiplomacyService service = Services.GetService<IContextualDiplomacyService>();
        global::Game.AssertNotNull(service);
        // Conditions checked in sequence: the exchange exists, it still has a current term, the
        // order answers that same term, the named choice exists, the choice is available, and the
        // active empire can afford its costs.
        ContextualDiplomaticExchange exchangeByGUID = service.GetExchangeByGUID(order.GUID);
        if (exchangeByGUID == null)
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve ContextualDiplomaticExchange {2}", new object[] { base.GetType(), order.GetType(), order.GUID });
            return false;
        }
        if (exchangeByGUID.CurrentTermDefinition == null)
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: ContextualDiplomaticExchange {2} is already over.", new object[] { base.GetType(), order.GetType(), order.GUID });
            return false;
        }
        // The order carries the name of the term it answers. If the exchange has moved to another
        // term, the response is rejected instead of being applied to the new term.
        if (exchangeByGUID.CurrentTermName != order.CurrentTermName)
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: ContextualDiplomaticExchange {2} is no longer on term {3}.", new object[] { base.GetType(), order.GetType(), order.GUID, order.CurrentTermName });
            return false;
        }
        ContextualDiplomaticTermChoice choice = exchangeByGUID.CurrentTermDefinition.GetChoice(order.ChoiceName);
        if (choice == null)
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: ContextualDiplomaticExchange {2} does not have a choice '{3}'.", new object[] { base.GetType(), order.GetType(), order.GUID, order.ChoiceName });
            return false;
        }
        // firstEmpire is whichever empire is currently active, in either slot, and reactingEmpire
        // is the other one.
        Empire firstEmpire = exchangeByGUID.FirstEmpireIsActive ? exchangeByGUID.FirstEmpire : exchangeByGUID.SecondEmpire;
        Empire reactingEmpire = exchangeByGUID.FirstEmpireIsActive ? exchangeByGUID.SecondEmpire : exchangeByGUID.FirstEmpire;
        IGameEntity context = exchangeByGUID.GetContext();
        // The prerequisite context is built around the active empire's simulation object, which is
        // registered both under the context name and as "StockLocation". The active empire's
        // diplomatic simulation object toward the reacting empire is registered as "Relation".
        PrerequisiteContext prerequisiteContext = new PrerequisiteContext(firstEmpire.SimulationObject);
        prerequisiteContext.InterpreterContext.Register(InterpreterContext.ContextName, firstEmpire.SimulationObject);
        prerequisiteContext.InterpreterContext.Register("StockLocation", firstEmpire.SimulationObject);
        DepartmentOfForeignAffairs department = firstEmpire.GetAgency<DepartmentOfForeignAffairs>();
        global::Game.AssertNotNull(department);
        SimulationObjectWrapper diplomaticEmpireSimulationObject = department.GetDiplomaticEmpireSimulationObject(reactingEmpire.Index);
        global::Game.AssertNotNull(diplomaticEmpireSimulationObject);
        prerequisiteContext.InterpreterContext.Register("Relation", diplomaticEmpireSimulationObject.SimulationObject);
        // IsAvailable fills this list. When the choice is unavailable, its entries are formatted
        // into the warning.
        List<FailureInfo> failures = new List<FailureInfo>();
        if (!choice.IsAvailable(exchangeByGUID, firstEmpire, reactingEmpire, context, prerequisiteContext, failures))
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2}", new object[] { base.GetType(), order.GetType(), Gui.FormatFailureInfos(string.Empty, failures, Gui.Rounding.None) });
            return false;
        }
        // This uses the same test as firstEmpire, so the empire that pays is the active empire.
        Empire empireThatCanPay = exchangeByGUID.FirstEmpireIsActive ? exchangeByGUID.FirstEmpire : exchangeByGUID.SecondEmpire;
        // Costs are stored on the order before affordability is checked. A rejected order
        // therefore still holds the costs it was given.
        order.Costs = choice.GetCostsAsResourceStocks(empireThatCanPay);
        DepartmentOfTheTreasury agency = empireThatCanPay.GetAgency<DepartmentOfTheTreasury>();
        global::Game.AssertNotNull(agency);
        for (int i = 0; i < order.Costs.Length; i++)
        {
            StaticString resourceName = order.Costs[i].ResourceName;
            // Each cost's Stock is negated before the transfer check. For example, a Stock of 50
            // gives totalAmount -50. totalAmount is passed by ref, and the warning prints its
            // negation after the call.
            float totalAmount = -order.Costs[i].Stock;
            if (!agency.IsTransferOfResourcePossible(empireThatCanPay, resourceName, ref totalAmount))
            {
                Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Cannot afford {2} {3}.", new object[] { base.GetType(), order.GetType(), -totalAmount, resourceName });
                return false;
            }
        }
        return true;
    }

    private bool RetrofitPirateFleetPreprocessor(OrderRetrofitPirateFleet order)
    {
        IGameEntityRepositoryService service = Services.GetService<IGameEntityRepositoryService>();
        global::Game.AssertNotNull(service);
        Fleet fleet;
        // The fleet named by the order must exist, because its current ships supply the first ship
        // GUIDs below.
        if (!service.TryGetValue<Fleet>(order.FleetGUID, out fleet))
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve entity #{2}", new object[] { base.GetType(), order.GetType(), order.FleetGUID });
            return false;
        }
        IPiratesManagementService piratesService = Services.GetService<IPiratesManagementService>();
        global::Game.AssertNotNull(piratesService);
        Dictionary<StaticString, int> shipAmountsByName;
        StaticString[] descriptorNames;
        int newShipCount;
        // The pirates service estimates the spawn from the order's reinforcement stock. It returns
        // ship amounts by name, descriptor names and the number of ships the retrofitted fleet
        // will have.
        if (!piratesService.TryGetEstimatedSpawn(order.ReinforcementsStock, out shipAmountsByName, out descriptorNames, out newShipCount))
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Failed to generate spawn data", new object[] { base.GetType(), order.GetType() });
            return false;
        }
        order.ShipAmountsByName = shipAmountsByName;
        order.DescriptorNames = descriptorNames;
        global::Game.AssertNotNull(piratesService.SelectedPowerLevelDefinition);
        global::Game.AssertNotNull(piratesService.SelectedPowerLevelDefinition.FleetMissionDefinition);
        // The mission name comes from the currently selected pirate power level, and a fresh
        // mission GUID is generated for it.
        order.MissionName = piratesService.SelectedPowerLevelDefinition.FleetMissionDefinition.Name;
        order.MissionGUID = service.GenerateGUID();
        if (!order.MissionGUID.IsValid)
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: GUID generation failed", new object[] { base.GetType(), order.GetType() });
            return false;
        }
        // ShipGUIDs has one entry per ship of the resulting fleet, and existing ship GUIDs are
        // reused in order. For example, with 3 ships in the fleet and newShipCount 5, entries 0 to
        // 2 copy the fleet's GUIDs and entries 3 and 4 are new. If newShipCount is smaller than
        // the fleet, the extra ships get no entry.
        order.ShipGUIDs = new GameEntityGUID[newShipCount];
        for (int i = 0; i < newShipCount; i++)
        {
            if (i < fleet.Ships.Count)
            {
                order.ShipGUIDs[i] = fleet.Ships[i].GUID;
            }
            else
            {
                order.ShipGUIDs[i] = service.GenerateGUID();
                // An invalid generated GUID rejects the order. Fields already written, such as
                // spawn data and earlier GUIDs, stay on it.
                if (!order.ShipGUIDs[i].IsValid)
                {
                    Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: GUID generation failed", new object[] { base.GetType(), order.GetType() });
                    return false;
                }
            }
        }
        return true;
    }

    private bool RevealEntitiesPreprocessor(OrderRevealEntities order)
    {
        IGameEntityRepositoryService service = Services.GetService<IGameEntityRepositoryService>();
        if (service == null)
        {
            Diagnostics.LogError(Diagnostics.Flags.Session, "The game entity repository cannot be found");
            return false;
        }
        IGameService activeGameService = Services.GetService<IGameService>();
        Game game = activeGameService.Game as Game;
        // Every empire index must lie in the range 0 to EmpiresCount minus 1. With 4 empires, -1
        // and 4 are rejected and 0 to 3 pass. Empty index or target arrays pass the checks.
        for (int i = 0; i < order.EmpireIndexes.Length; i++)
        {
            int empireIndex = order.EmpireIndexes[i];
            if ((empireIndex < 0) || (empireIndex >= game.EmpiresCount))
            {
                Diagnostics.LogError(Diagnostics.Flags.Session, "empire index {0} is invalid", empireIndex);
                return false;
            }
        }
        // Each target must have a valid GUID, exist in the game entity repository, and implement
        // IExplorableEntity. The first target that fails rejects the whole order; the order itself
        // is not modified.
        for (int j = 0; j < order.Targets.Length; j++)
        {
            GameEntityGUID targetGUID = order.Targets[j];
            if (!targetGUID.IsValid)
            {
                Diagnostics.LogError(Diagnostics.Flags.Session, "One of the targets has an invalid GUID #{0}.", targetGUID);
                return false;
            }
            IGameEntity entity = null;
            if (!service.TryGetValue(targetGUID, out entity))
            {
                Diagnostics.LogError(Diagnostics.Flags.Session, "The entity #{0} could not be found in the repository", targetGUID);
                return false;
            }
            if (!(entity is IExplorableEntity))
            {
                Diagnostics.LogError(Diagnostics.Flags.Session, "The entity #{0} is not an explorable entity", targetGUID);
                return false;
            }
        }
        return true;
    }
}
