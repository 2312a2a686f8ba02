/*
 * Server-side preprocessors for encounter and hacking-operation orders. Each one fetches the
 * service or database it needs, runs its checks in a fixed order, and stops at the first failure
 * by logging a warning or error and returning false. Only two of them change anything.
 * ScaleEncounterSpeed writes the requested factor onto the server encounter.
 * SelectHackingOperationOutcome, when its Validate flag is set, applies the chosen outcome's
 * effects and posts a terminate order. The other preprocessors only look up entities and compare
 * order fields against them before returning true.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using System;

public partial class GameServer
{
    /// <summary>
    /// Looks up the encounter in the server encounter repository rather than the plain encounter
    /// repository used by the preprocessors below. Checks then run in this order: service present,
    /// GUID valid, encounter registered, factor within range. The factor is stored only if every
    /// check passes.
    /// </summary>
    private bool ScaleEncounterSpeedPreprocessor(OrderScaleEncounterSpeed order)
    {
        IServerEncounterRepositoryService service = Services.GetService<IServerEncounterRepositoryService>();
        if (service == null)
        {
            Diagnostics.LogWarning(Diagnostics.Flags.Server, "The server encounter repository cannot be found", new object[0]);
            return false;
        }
        if (!order.EncounterGUID.IsValid)
        {
            Diagnostics.LogWarning(Diagnostics.Flags.Server, "The encounter GUID is not valid", new object[0]);
            return false;
        }
        ServerEncounter encounter = null;
        if (!service.TryGetValue(order.EncounterGUID, out encounter))
        {
            Diagnostics.LogWarning(Diagnostics.Flags.Server, "The server encounter with GUID {0} is not registered", new object[] { order.EncounterGUID });
            return false;
        }
        // Zero is not negative, so a factor of 0 passes this check.
        if (order.SpeedScaleFactor < 0f)
        {
            Diagnostics.LogWarning(Diagnostics.Flags.Server, "The speed scale factor can't be negative (requested value={0})", new object[] { order.SpeedScaleFactor });
            return false;
        }
        // The comparison is strict, so a factor exactly equal to GalaxyEncounter.MaximumSpeedScale
        // is accepted. Together with the check above, the accepted range is 0 to that maximum
        // inclusive.
        if (order.SpeedScaleFactor > GalaxyEncounter.MaximumSpeedScale)
        {
            Diagnostics.LogWarning(Diagnostics.Flags.Server, "The speed scale factor can't exceed 4 (requested value={0})", new object[] { order.SpeedScaleFactor });
            return false;
        }
        // This is the only write in the method. Any rejected order leaves the encounter's current
        // factor unchanged.
        encounter.SpeedScaleFactor = order.SpeedScaleFactor;
        return true;
    }

    /// <summary>
    /// Checks that the operation exists, then, when Validate is set, that nothing is delaying its
    /// outcome. It then checks that the named outcome definition exists, has its required
    /// parameter, is valid for the operation and is not hidden. The Validate flag gates both the
    /// delay checks and the final application. Without Validate, an order that passes the
    /// definition checks returns true and changes nothing.
    /// </summary>
    private bool SelectHackingOperationOutcomePreprocessor(OrderSelectHackingOperationOutcome order)
    {
        IGameEntityRepositoryService service = Services.GetService<IGameEntityRepositoryService>();
        // Unlike the encounter preprocessors, a missing service here has no logging branch that
        // returns false; the method relies on this assertion instead.
        global::Game.AssertNotNull(service);
        HackingOperation operation;
        if (!service.TryGetValue<HackingOperation>(order.HackingOperationGUID, out operation))
        {
            Diagnostics.LogWarning(Cyrotor.Unity.Game.Orders.Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve entity#{2}", new object[] { base.GetType(), order.GetType(), order.HackingOperationGUID });
            return false;
        }
        // Delay checks come before the definition lookup, so a delayed operation is rejected even
        // if the outcome name is also unknown.
        if (order.Validate)
        {
            // Refused when another hacking operation delays this outcome; that operation's GUID is
            // included in the log.
            if (operation.IsOtherActionDelayingOutcome)
            {
                Diagnostics.LogWarning(Cyrotor.Unity.Game.Orders.Order.LogFlags, "[{0}] {1} preprocessor failed: {2}'s outcome is delayed by another Hacking operation (#{3})", new object[] { base.GetType(), order.GetType(), operation, operation.HackingOperationDelayingOutcome.GUID });
                return false;
            }
            // Refused when traces against the operation delay its outcome.
            if (operation.IsTraceDelayingOutcome)
            {
                Diagnostics.LogWarning(Cyrotor.Unity.Game.Orders.Order.LogFlags, "[{0}] {1} preprocessor failed: {2}'s outcome is delayed by traces against it", new object[] { base.GetType(), order.GetType(), operation });
                return false;
            }
        }
        IDatabase<HackingOperationOutcomeDefinition> database = Databases.GetDatabase<HackingOperationOutcomeDefinition>(false);
        global::Game.AssertNotNull(database);
        HackingOperationOutcomeDefinition definition;
        if (!database.TryGetValue(order.OutcomeDefinitionName, out definition))
        {
            Diagnostics.LogWarning(Cyrotor.Unity.Game.Orders.Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve HackingOperationOutcomeDefinition '{2}'", new object[] { base.GetType(), order.GetType(), order.OutcomeDefinitionName });
            return false;
        }
        // Tested before IsValid so that a missing parameter gets its own message. An empty
        // parameter counts as missing, just as null does.
        if (definition.RequiresParameter && StaticString.IsNullOrEmpty(order.Parameter))
        {
            Diagnostics.LogWarning(Cyrotor.Unity.Game.Orders.Order.LogFlags, "[{0}] {1} preprocessor failed: '{2}' requires a parameter, and none was provided", new object[] { base.GetType(), order.GetType(), order.OutcomeDefinitionName });
            return false;
        }
        // The parameter may still be null or empty here when the definition does not require one.
        // The two branches differ only in whether the parameter appears in the log message.
        if (!definition.IsValid(operation, order.Parameter, null))
        {
            if (StaticString.IsNullOrEmpty(order.Parameter))
            {
                Diagnostics.LogWarning(Cyrotor.Unity.Game.Orders.Order.LogFlags, "[{0}] {1} preprocessor failed: '{2}' is not valid for {3}", new object[] { base.GetType(), order.GetType(), order.OutcomeDefinitionName, operation });
                return false;
            }
            Diagnostics.LogWarning(Cyrotor.Unity.Game.Orders.Order.LogFlags, "[{0}] {1} preprocessor failed: '{2}' is not valid for {3} with parameter {4}", new object[] { base.GetType(), order.GetType(), order.OutcomeDefinitionName, operation, order.Parameter });
            return false;
        }
        // Checked after IsValid, so a hidden definition is refused even when it would otherwise be
        // valid for the operation.
        if (definition.Hidden)
        {
            Diagnostics.LogWarning(Cyrotor.Unity.Game.Orders.Order.LogFlags, "[{0}] {1} preprocessor failed: '{2}' is hidden and cannot be selected", new object[] { base.GetType(), order.GetType(), order.OutcomeDefinitionName });
            return false;
        }
        // Effects are applied through the server player controller of the empire at the
        // operation's Start. The terminate order is then posted through that same controller.
        // Effects are applied before the terminate order is posted.
        if (order.Validate)
        {
            definition.ServerApplyEffects(operation, operation.Start.Empire.PlayerControllers.Server, order.Parameter);
            // The terminate order targets the same operation GUID that was carried by this order.
            OrderTerminateHackingOperation terminateOrder = new OrderTerminateHackingOperation(order.HackingOperationGUID);
            operation.Start.Empire.PlayerControllers.Server.PostOrder(terminateOrder);
        }
        return true;
    }

    /// <summary>
    /// Checks only that the encounter repository exists, that the GUID is valid and registered, and
    /// that a report object is present. Failures here are logged as errors, not warnings.
    /// </summary>
    private bool SendEncounterPhaseReportPreprocessor(OrderSendEncounterPhaseReport order)
    {
        IEncounterRepositoryService service = Services.GetService<IEncounterRepositoryService>();
        if (service == null)
        {
            Diagnostics.LogError(Diagnostics.Flags.Server, "The game entity repository cannot be found", new object[0]);
            return false;
        }
        if (!order.EncounterGUID.IsValid)
        {
            Diagnostics.LogError(Diagnostics.Flags.Server, "The encounter GUID is not valid", new object[0]);
            return false;
        }
        Encounter encounter = null;
        if (!service.TryGetValue(order.EncounterGUID, out encounter))
        {
            Diagnostics.LogError(Diagnostics.Flags.Server, "The encounter with GUID {0} is not registered", new object[] { order.EncounterGUID });
            return false;
        }
        // Only a null report is refused; the report's contents are not examined.
        if (order.PhaseReport == null)
        {
            Diagnostics.LogError(Diagnostics.Flags.Server, "The encounter phase report is null.", new object[0]);
            return false;
        }
        return true;
    }

    /// <summary>
    /// Requires the node GUID to resolve to a GameNode. It also requires EmpireIndex to lie between
    /// -1 and EmpiresCount - 1. No encounter is looked up.
    /// </summary>
    private bool SetEmpirePlanningEncounterPreprocessor(OrderSetEmpirePlanningEncounter order)
    {
        IGameEntityRepositoryService service = Services.GetService<IGameEntityRepositoryService>();
        global::Game.AssertNotNull(service);
        GameNode node;
        if (!service.TryGetValue<GameNode>(order.NodeGUID, out node))
        {
            Diagnostics.LogWarning(Cyrotor.Unity.Game.Orders.Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve entity #{2}", new object[] { base.GetType(), order.GetType(), order.NodeGUID });
            return false;
        }
        // The lower bound admits -1. For example, with EmpiresCount = 4, indices -1 through 3 pass
        // and 4 or -2 are refused.
        if ((order.EmpireIndex < -1) || (order.EmpireIndex >= this.Game.EmpiresCount))
        {
            Diagnostics.LogWarning(Cyrotor.Unity.Game.Orders.Order.LogFlags, "[{0}] {1} preprocessor failed: Invalid EmpireIndex {2}", new object[] { base.GetType(), order.GetType(), order.EmpireIndex });
            return false;
        }
        return true;
    }

    /// <summary>
    /// After the encounter is found, each contender entry is checked in list order, and the first
    /// invalid entry rejects the whole order. An empty ContendersData list therefore passes once
    /// the encounter exists.
    /// </summary>
    private bool SetEncounterContendersModePreprocessor(OrderSetEncounterContendersMode order)
    {
        IEncounterRepositoryService service = Services.GetService<IEncounterRepositoryService>();
        if (service == null)
        {
            Diagnostics.LogError(Diagnostics.Flags.Server, "The game entity repository cannot be found", new object[0]);
            return false;
        }
        if (!order.EncounterGUID.IsValid)
        {
            Diagnostics.LogError(Diagnostics.Flags.Server, "The encounter GUID is not valid", new object[0]);
            return false;
        }
        Encounter encounter = null;
        if (!service.TryGetValue(order.EncounterGUID, out encounter))
        {
            Diagnostics.LogError(Diagnostics.Flags.Server, "The encounter with GUID {0} is not registered", new object[] { order.EncounterGUID });
            return false;
        }
        for (int i = 0; i < order.ContendersData.Count; i++)
        {
            OrderSetEncounterContendersMode.EncounterContenderData data = order.ContendersData[i];
            // Group indices must address encounter.Groups. With two groups, only 0 and 1 are
            // accepted.
            if ((0 > data.GroupIndex) || (data.GroupIndex >= encounter.Groups.Length))
            {
                Diagnostics.LogError(Diagnostics.Flags.Server, "The group index {0} is not valid", new object[] { data.GroupIndex });
                return false;
            }
            EncounterGroup group = encounter.Groups[data.GroupIndex];
            // The contender is looked up by empire index inside the addressed group only. An
            // empire that belongs to a different group fails here.
            EncounterContender contenderByEmpireIndex = group.GetContenderByEmpireIndex(data.EmpireIndex);
            if (contenderByEmpireIndex == null)
            {
                Diagnostics.LogError(Diagnostics.Flags.Server, "The contender with index {0} can not be found in the group {1}", new object[] { data.EmpireIndex, data.GroupIndex });
                return false;
            }
            // Only Retreat mode tests CanRetreat, and it is tested for every listed group. Any
            // other mode skips this check.
            if ((order.EncounterMode == EncounterMode.Retreat) && !group.CanRetreat(null))
            {
                Diagnostics.LogWarning(Cyrotor.Unity.Game.Orders.Order.LogFlags, "[{0}] {1} preprocessor failed: Group {2} cannot retreat.", new object[] { base.GetType(), order.GetType(), data.GroupIndex });
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Same per-entry group and contender checks as the contenders-mode preprocessor, but with no
    /// mode-specific check. An empty ContendersData list passes once the encounter exists.
    /// </summary>
    private bool SetEncounterContendersStatePreprocessor(OrderSetEncounterContendersState order)
    {
        IEncounterRepositoryService service = Services.GetService<IEncounterRepositoryService>();
        if (service == null)
        {
            Diagnostics.LogError(Diagnostics.Flags.Server, "The game entity repository cannot be found", new object[0]);
            return false;
        }
        if (!order.EncounterGUID.IsValid)
        {
            Diagnostics.LogError(Diagnostics.Flags.Server, "The encounter GUID is not valid", new object[0]);
            return false;
        }
        Encounter encounter = null;
        if (!service.TryGetValue(order.EncounterGUID, out encounter))
        {
            Diagnostics.LogError(Diagnostics.Flags.Server, "The encounter with GUID {0} is not registered", new object[] { order.EncounterGUID });
            return false;
        }
        // The loop stops at the first entry that fails, so later entries are not checked.
        for (int i = 0; i < order.ContendersData.Count; i++)
        {
            OrderSetEncounterContendersState.EncounterContenderData data = order.ContendersData[i];
            if ((0 > data.GroupIndex) || (data.GroupIndex >= encounter.Groups.Length))
            {
                Diagnostics.LogError(Diagnostics.Flags.Server, "The group index {0} is not valid", new object[] { data.GroupIndex });
                return false;
            }
            EncounterGroup group = encounter.Groups[data.GroupIndex];
            EncounterContender contenderByEmpireIndex = group.GetContenderByEmpireIndex(data.EmpireIndex);
            if (contenderByEmpireIndex == null)
            {
                Diagnostics.LogError(Diagnostics.Flags.Server, "The contender with index {0} can not be found in the group {1}", new object[] { data.EmpireIndex, data.GroupIndex });
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Checks the encounter, then requires a non-null PhasesDuration array.
    /// </summary>
    private bool SetEncounterPhasesDurationPreprocessor(OrderSetEncounterPhasesDuration order)
    {
        IEncounterRepositoryService service = Services.GetService<IEncounterRepositoryService>();
        if (service == null)
        {
            Diagnostics.LogError(Diagnostics.Flags.Server, "The game entity repository cannot be found", new object[0]);
            return false;
        }
        if (!order.EncounterGUID.IsValid)
        {
            Diagnostics.LogError(Diagnostics.Flags.Server, "The encounter GUID is not valid", new object[0]);
            return false;
        }
        Encounter encounter = null;
        if (!service.TryGetValue(order.EncounterGUID, out encounter))
        {
            Diagnostics.LogError(Diagnostics.Flags.Server, "The encounter with GUID {0} is not registered", new object[] { order.EncounterGUID });
            return false;
        }
        // Only a null array is refused; an empty array or any duration values pass.
        if (order.PhasesDuration == null)
        {
            Diagnostics.LogError(Diagnostics.Flags.Server, "The phases duration array is null", new object[0]);
            return false;
        }
        return true;
    }

    /// <summary>
    /// Checks only that the repository exists and that the GUID is valid and registered. No field
    /// of the requested state is examined before true is returned.
    /// </summary>
    private bool SetEncounterStatePreprocessor(OrderSetEncounterState order)
    {
        IEncounterRepositoryService service = Services.GetService<IEncounterRepositoryService>();
        if (service == null)
        {
            Diagnostics.LogError(Diagnostics.Flags.Server, "The game entity repository cannot be found", new object[0]);
            return false;
        }
        if (!order.EncounterGUID.IsValid)
        {
            Diagnostics.LogError(Diagnostics.Flags.Server, "The encounter GUID is not valid", new object[0]);
            return false;
        }
        Encounter encounter = null;
        if (!service.TryGetValue(order.EncounterGUID, out encounter))
        {
            Diagnostics.LogError(Diagnostics.Flags.Server, "The encounter with GUID {0} is not registered", new object[] { order.EncounterGUID });
            return false;
        }
        return true;
    }
}
