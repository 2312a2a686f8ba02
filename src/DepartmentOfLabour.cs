/*
 * Keeps one empire's list of running entity actions and moves each action through its lifecycle.
 * Orders arrive through the preprocessor/processor pairs named in the class attributes. A
 * preprocessor validates the order and may call an action's Server-prefixed step or fill order
 * fields. The matching processor reads those fields to execute, complete, cancel or terminate the
 * action. Turn passes registered in OnInitialize, plus the four Update hooks, step the actions
 * during each turn phase; finalized actions leave the list and are reported through
 * EntityActionsChanged. Actions are also cancelled by another action's cancel flags, including
 * across every empire on a shared node, and when their initiator leaves the entity repository,
 * while per-honor-action counters are kept and reported to the Prism service.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Simulation;

/// <summary>
/// Each string matches the prefix of a Preprocessor/Processor method pair below, for example
/// "CancelEntityAction" pairs with CancelEntityActionPreprocessor and CancelEntityActionProcessor.
/// A preprocessor returns false to reject the order, and the processor is an iterator that reads
/// fields the preprocessor stored on the order.
/// </summary>
[OrderProcessor(typeof(OrderCancelEntityAction), "CancelEntityAction")]
[OrderProcessor(typeof(OrderCompleteMoveToFleetAction), "CompleteMoveToFleetAction")]
[OrderProcessor(typeof(OrderCompleteUsePortalFleetAction), "CompleteUsePortalFleetAction")]
[OrderProcessor(typeof(OrderEntityAction), "EntityAction")]
[OrderProcessor(typeof(OrderForceEntityAction), "ForceEntityAction")]
[OrderProcessor(typeof(OrderFinishSpawningInvisibleFleet), "FinishSpawningInvisibleFleet")]
[OrderProcessor(typeof(OrderFixReclaimMothershipFleetAction), "FixReclaimMothershipFleetAction")]
[OrderProcessor(typeof(OrderStartAutomatedFleetAction), "StartAutomatedFleetAction")]
[OrderProcessor(typeof(OrderTerminateAttackSystemPirateDiplomaticAction), "TerminateAttackSystemPirateDiplomaticAction")]
[OrderProcessor(typeof(OrderTerminateEntityAction), "TerminateEntityAction")]
[OrderProcessor(typeof(OrderTerminateSleepFleetAction), "TerminateSleepFleetAction")]
[SerializationVersion(1)]
public class DepartmentOfLabour : Agency, IGameStateUpdatable<GameServerState_Turn_Main>, IGameStateUpdatable<GameServerState_Turn_Finished>, IGameStateUpdatable<GameClientState_Turn_Main>, IGameStateUpdatable<GameClientState_Turn_Finished>
{
    /// <summary>
    /// Owned list of this empire's actions in insertion order, so the newest action sits at the
    /// end; the lookups below scan from the end and therefore return the most recently added match
    /// first.
    /// </summary>
    private readonly List<EntityAction> entityActions = new List<EntityAction>();

    /// <summary>
    /// Reused buffer that CanBeExecuted fills during EntityActionPreprocessor; it is cleared before
    /// each check, so its contents describe only the latest failed order.
    /// </summary>
    private List<FailureInfo> failureInfos = new List<FailureInfo>();

    private IGameEntityRepositoryService gameEntityRepositoryService;

    /// <summary>
    /// Starts at 1 and only ever increases through GenerateEntityActionID, so no action gets id 0,
    /// which ExecuteAction asserts against; it is saved as an attribute so reloaded games keep
    /// issuing fresh ids.
    /// </summary>
    private ulong nextEntityActionID = 1ul;

    /// <summary>
    /// Read-only view over entityActions, built once in the constructor; as a wrapper it reflects
    /// later adds and removals without being rebuilt.
    /// </summary>
    private System.Collections.ObjectModel.ReadOnlyCollection<EntityAction> readOnlyEntityAction;

    private StringBuilder stringBuilder = new StringBuilder();

    /// <summary>
    /// All three dictionaries are keyed by honor action definition name and get their entries
    /// created together, either on first use in EntityActionProcessor or in the end-of-turn
    /// tracking pass, so a key present in one is present in all three.
    /// </summary>
    Dictionary<StaticString, int> turnsSinceLastHonorActions = new Dictionary<StaticString, int>(); // The number of turns since each honor action was last used.
    Dictionary<StaticString, int> availableTurnsSinceLastHonorActions = new Dictionary<StaticString, int>(); // The number of turns since each honor action last had a valid target.
    Dictionary<StaticString, int> honorActionUsages = new Dictionary<StaticString, int>(); // The number of times the player has executed each honor action during the game.




    /// <summary>
    /// Raised with Add when an action is executed, Refresh when an action is removed after cancel,
    /// terminate or client update, and Remove when the clear pass drops finalized actions.
    /// </summary>
    public event CollectionChangeEventHandler EntityActionsChanged;

    public DepartmentOfLabour(Empire owner) : base(owner)
    {
        // The wrapper is created here so EntityActions can hand out the same instance every time.
        this.readOnlyEntityAction = entityActions.AsReadOnly();
    }

    public System.Collections.ObjectModel.ReadOnlyCollection<EntityAction> EntityActions
    {
        get
        {
            return this.readOnlyEntityAction;
        }
    }

    public int EntityActionsCount
    {
        get
        {
            return this.entityActions.Count;
        }
    }

    /// <summary>
    /// Cancels, without refund, every action still in Main or WaitingForTerminationSignal that the
    /// predicate accepts; a null predicate accepts all of them. The loop runs backwards because
    /// CancelEntityAction can remove the current element.
    /// </summary>
    public void ClientCancelActions(Predicate<EntityAction> cancelPrerequisite)
    {
        for (int index = this.entityActions.Count - 1; index >= 0; index--)
        {
            EntityAction entityAction = this.entityActions[index];
            Game.AssertNotNull(entityAction);
            if (entityAction.State != EntityActionState.Main && entityAction.State != EntityActionState.WaitingForTerminationSignal)
            {
                continue;
            }

            if (cancelPrerequisite != null && !cancelPrerequisite(entityAction))
            {
                continue;
            }
            this.CancelEntityAction(entityAction, false);
        }
    }

    /// <summary>
    /// Does nothing once an action has reached Terminating or a later state, since the comparison
    /// relies on the enum order. Otherwise the action runs its own cancel logic, and only if that
    /// leaves it Finalized is it removed here; an action still finishing stays in the list for
    /// later updates.
    /// </summary>
    public void CancelEntityAction(EntityAction entityAction, bool refund = false)
    {
        if (entityAction.State >= EntityActionState.Terminating)
        {
            return;
        }

        Game.AssertNotNull(entityAction);
        entityAction.DoCancelAction(refund);
        // Removal happens only on Finalized, so an action whose cancel needs more steps keeps
        // being driven by ClientUpdate and the turn passes until it finalizes.
        if (entityAction.State == EntityActionState.Finalized)
        {
            this.entityActions.Remove(entityAction);
            this.OnEntityActionsChanged(CollectionChangeAction.Refresh, entityAction);
        }
    }

    /// <summary>
    /// Same shape as CancelEntityAction, but a repeated terminate is logged as a warning instead of
    /// being silently ignored.
    /// </summary>
    public void TerminateEntityAction(EntityAction entityAction)
    {
        if (entityAction.State >= EntityActionState.Terminating)
        {
            Game.LogWarning("[ESQC-6574] EntityAction has already been terminated. Skipping Termination...", new object[0]);
            return;
        }

        Game.AssertNotNull(entityAction);
        entityAction.DoTerminateAction();
        if (entityAction.State == EntityActionState.Finalized)
        {
            this.entityActions.Remove(entityAction);
            this.OnEntityActionsChanged(CollectionChangeAction.Refresh, entityAction);
        }
    }

    /// <summary>
    /// Terminates the fleet actions this fleet started that are still in Main and opt in through
    /// TerminateOnInterception; actions of other kinds, other fleets or later states are left
    /// alone.
    /// </summary>
    public void OnFleetIntercepted(Fleet fleet)
    {
        // Runs backwards because TerminateEntityAction may remove the current element.
        for (int index = this.entityActions.Count - 1; index >= 0; index--)
        {
            EntityAction entityAction = this.entityActions[index];
            FleetAction fleetAction = entityAction as FleetAction;

            if (fleetAction == null)
            {
                continue;
            }

            if (entityAction.State != EntityActionState.Main)
            {
                continue;
            }

            if (fleetAction.Initiator != fleet)
            {
                continue;
            }

            if (!fleetAction.TerminateOnInterception)
            {
                continue;
            }

            this.TerminateEntityAction(fleetAction);
        }
    }

    /// <summary>
    /// Matches the initiator by reference and returns the newest action of type T, or null when
    /// none matches.
    /// </summary>
    public T GetEntityActionByEntityAndType<T>(IGameEntity entity) where T : EntityAction
    {
        for (int i = this.entityActions.Count - 1; i >= 0; i--)
        {
            EntityAction entityAction = this.entityActions[i];
            if (entityAction.Initiator == entity && entityAction is T)
            {
                return (T)entityAction;
            }
        }
        return default(T);
    }

    /// <summary>
    /// Compares by GUID instead of by reference, so it also finds actions whose initiator object is
    /// a different instance of the same entity; actions with no initiator are skipped.
    /// </summary>
    public T GetEntityActionByEntityAndType<T>(GameEntityGUID guid) where T : EntityAction
    {
        for (int i = this.entityActions.Count - 1; i >= 0; i--)
        {
            EntityAction entityAction = this.entityActions[i];
            if (entityAction.Initiator == null)
            {
                continue;
            }
            if (entityAction.Initiator.GUID != guid)
            {
                continue;
            }
            if (entityAction is T)
            {
                return (T)entityAction;
            }
        }
        return default(T);
    }

    /// <summary>
    /// Returns every match newest-first; the result is an empty array, never null, when nothing
    /// matches.
    /// </summary>
    public T[] GetEntityActionsByEntityAndType<T>(IGameEntity entity) where T : EntityAction
    {
        List<T> matchingActions = new List<T>();
        for (int i = this.entityActions.Count - 1; i >= 0; i--)
        {
            EntityAction entityAction = this.entityActions[i];
            if (entityAction.Initiator == entity && entityAction is T)
            {
                matchingActions.Add((T)entityAction);
            }
        }
        return matchingActions.ToArray();
    }

    /// <summary>
    /// Collects all actions of type T, including finalized ones still waiting in the list,
    /// newest-first.
    /// </summary>
    public T[] GetEntityActionsByType<T>() where T : EntityAction
    {
        List<T> matchingActions = new List<T>();
        for (int i = this.entityActions.Count - 1; i >= 0; i--)
        {
            EntityAction entityAction = this.entityActions[i];
            if (entityAction is T)
            {
                matchingActions.Add((T)entityAction);
            }
        }
        return matchingActions.ToArray();
    }

    /// <summary>
    /// Lazy variant: nothing is read until enumeration, and it walks the live list, so the caller
    /// should not add to the list while iterating.
    /// </summary>
    public IEnumerable<T> GetEntityActionsType<T>() where T : EntityAction
    {
        for (int actionIndex = this.entityActions.Count - 1; actionIndex >= 0; actionIndex--)
        {
            var entityAction = this.entityActions[actionIndex];
            if (entityAction is T)
            {
                yield return (T)entityAction;
            }
        }
    }

    /// <summary>
    /// Linear scan by id; ids are unique because GenerateEntityActionID only increments. Returns
    /// null when the id is unknown, which every order preprocessor and processor checks.
    /// </summary>
    public EntityAction GetEntityActionById(ulong entityActionId)
    {
        for (int i = this.entityActions.Count - 1; i >= 0; i--)
        {
            EntityAction entityAction = this.entityActions[i];
            if (entityAction.Id == entityActionId)
            {
                return entityAction;
            }
        }
        return null;
    }

    /// <summary>
    /// Reference comparison on the definition; the honor tracking pass uses it to tell whether an
    /// action of that definition is still present.
    /// </summary>
    public EntityAction GetEntityActionByDefinition(EntityActionDefinition definition)
    {
        for (int i = this.entityActions.Count - 1; i >= 0; i--)
        {
            EntityAction entityAction = this.entityActions[i];
            if (entityAction.Definition == definition)
            {
                return entityAction;
            }
        }
        return null;
    }

    /// <summary>
    /// Both definition and initiator must match by reference.
    /// </summary>
    public EntityAction GetEntityActionByEntityAndDefinition(IGameEntity entity, EntityActionDefinition definition)
    {
        for (int i = this.entityActions.Count - 1; i >= 0; i--)
        {
            EntityAction entityAction = this.entityActions[i];
            if (entityAction.Definition == definition && entityAction.Initiator == entity)
            {
                return entityAction;
            }
        }
        return null;
    }

    /// <summary>
    /// Returns the newest local action on this node that has a definition, and whose initiating
    /// action, if any, has the given definition name.
    /// </summary>
    public EmpireLocalAction GetEmpireLocalActionOnNode(GameNode gameNode, StaticString initiateActionDefinitionName)
    {
        for (int i = this.entityActions.Count - 1; i >= 0; i--)
        {
            var entityAction = this.entityActions[i];
            if (!(entityAction is EmpireLocalAction empireLocalAction))
            {
                continue;
            }

            if (empireLocalAction.Definition == null)
            {
                continue;
            }

            if (empireLocalAction.GameNode != gameNode)
            {
                continue;
            }

            // Actions with no initiated-action context are not filtered by name, so they match any
            // requested name.
            if (empireLocalAction.Context_InitiatedAction != null)
            {
                if (empireLocalAction.Context_InitiatedAction.InitiateActionDefinition.Name != initiateActionDefinitionName)
                {
                    continue;
                }
            }
            return empireLocalAction;
        }
        return null;
    }

    /// <summary>
    /// Generic form without the name filter: the first EmpireLocalAction of type T on the node,
    /// newest-first, or null.
    /// </summary>
    public T GetEmpireLocalActionOnNode<T>(GameNode gameNode) where T : EmpireLocalAction
    {
        for (int i = this.entityActions.Count - 1; i >= 0; i--)
        {
            EntityAction entityAction = this.entityActions[i];
            T t = entityAction as T;
            if (t == null)
            {
                continue;
            }
            if (t.Definition == null)
            {
                continue;
            }
            if (t.GameNode != gameNode)
            {
                continue;
            }
            return t;
        }
        return default(T);
    }

    /// <summary>
    /// The server Main and Finished turn states both run the same per-action server update.
    /// </summary>
    void IGameStateUpdatable<GameServerState_Turn_Main>.Update(GameInterface gameInterface)
    {
        this.ServerUpdate();
    }

    void IGameStateUpdatable<GameServerState_Turn_Finished>.Update(GameInterface gameInterface)
    {
        this.ServerUpdate();
    }

    /// <summary>
    /// The client Main and Finished turn states both run ClientUpdate, which also removes actions
    /// that finalize.
    /// </summary>
    void IGameStateUpdatable<GameClientState_Turn_Main>.Update(GameInterface gameInterface)
    {
        this.ClientUpdate();
    }

    void IGameStateUpdatable<GameClientState_Turn_Finished>.Update(GameInterface gameInterface)
    {
        this.ClientUpdate();
    }

    /// <summary>
    /// Registers this agency's turn passes by state name, then subscribes to entity repository
    /// changes so that removing an entity cancels its actions. The string array on each pass lists
    /// the passes it must run after.
    /// </summary>
    protected override IEnumerator OnInitialize()
    {
        yield return base.OnInitialize();
        base.Empire.RegisterPass("GameClientState_Turn_Begin", "MarkTurnAsBegun", new Agency.Action(this.GameClientState_Turn_Begin_MarkTurnAsBegun), new string[0]);
        // Depends on MarkTurnAsBegun, so every action already has HasTurnBegun set when
        // ClientBeginTurn runs.
        base.Empire.RegisterPass("GameClientState_Turn_Begin", "ClientBeginTurnEntityActions", new Agency.Action(this.GameClientState_Turn_Begin_BeginTurnEntityActions), new string[]{"MarkTurnAsBegun"});
        base.Empire.RegisterPass("GameServerState_Turn_Begin", "ServerBeginTurnEntityActions", new Agency.Action(this.GameServerState_Turn_Begin_BeginTurnEntityActions), new string[]{"MarkTurnAsBegun"});
        base.Empire.RegisterPass("GameServerState_Turn_Finished", "WaitForFleetActionsWithFeedback", new Agency.Action(this.GameServerState_Turn_Finished_WaitForFleetActionsWithFeedback), new string[0]);
        base.Empire.RegisterPass("GameServerState_Turn_End", "ServerEndTurnEntityActions", new Agency.Action(this.GameServerState_Turn_End_EndTurnEntityActions), new string[0]);
        // The honor counters are updated in the same phase as the client end-turn step, and the
        // dependency on the next line makes the counting run first.
        base.Empire.RegisterPass("GameClientState_Turn_PreResourceCollection", "TrackHonorActionsDelay", new Agency.Action(GameClientState_Turn_End_TrackHonorActionsDelay), new string[0]);
        base.Empire.RegisterPass("GameClientState_Turn_PreResourceCollection", "ClientEndTurnEntityActions", new Agency.Action(this.GameClientState_Turn_End_EndTurnEntityActions), new string[] { "TrackHonorActionsDelay" });
        base.Empire.RegisterPass("GameClientState_Turn_ClearEntityActions", "ClearEntityActions", new Agency.Action(this.GameClientState_Turn_ClearEntityActions), new string[0]);
        base.Empire.RegisterPass("GameServerState_Turn_Ended", "ServerTurnEndedEntityActions", new Agency.Action(this.GameServerState_Turn_Ended_TurnEndedEntityActions), new string[0]);
        // The service reference is kept for the order preprocessors and is unsubscribed and
        // cleared in OnRelease.
        this.gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
        Game.AssertNotNull(this.gameEntityRepositoryService);
        this.gameEntityRepositoryService.GameEntityRepositoryChange += new EventHandler<GameEntityRepositoryChangeEventArgs>(this.GameEntityRepositoryService_GameEntityRepositoryChange);
        yield break;
    }

    /// <summary>
    /// After the base load, re-links each saved action with Load. An action that fails to load is
    /// released and dropped, and an action saved while WaitingForTerminationSignal is terminated at
    /// once. The loop runs backwards so that RemoveAt does not skip elements.
    /// </summary>
    protected override IEnumerator OnLoadGame(Cyrotor.Unity.Game.Game game)
    {
        yield return base.OnLoadGame(game);
        for (int entityActionIndex = this.entityActions.Count - 1; entityActionIndex >= 0; entityActionIndex--)
        {
            EntityAction entityAction = this.entityActions[entityActionIndex];
            // Saved actions are expected in Main; any later state is only logged and then loaded
            // like the rest.
            if (entityAction.State > EntityActionState.Main)
            {
                Game.LogWarning("[{0}] {1} #{2} has been loaded with state {3}", new object[]
                {
                    this.empire,
                    entityAction.GetType(),
                    entityAction.Id,
                    entityAction.State
                });
            }
            if (!entityAction.Load())
            {
                Game.LogError("[{0}] {1} #{2} failed to load", new object[]
                {
                    this.empire,
                    entityAction.GetType(),
                    entityAction.Id
                });
                // Released before removal so a half-loaded action does not keep its own resources
                // after leaving the list.
                entityAction.Release();
                this.entityActions.RemoveAt(entityActionIndex);
            }
            else if (entityAction.State == EntityActionState.WaitingForTerminationSignal)
            {
                // The signal that action was waiting for is not restored by the load, so the
                // termination is started directly here.
                entityAction.TerminateAction();
            }
        }
        yield break;
    }

    /// <summary>
    /// Writes one line per live action, newest-first, skipping finalized actions and any without a
    /// definition or initiator. The name is left-aligned to 40 characters and the GUID to 6, for
    /// example "  [#12] SomeAction &lt;padding&gt; #345    Main".
    /// </summary>
    public override void DumpAsText(StringBuilder content, string indent)
    {
        base.DumpAsText(content, indent);
        if (entityActions.Count > 0)
        {
            content.AppendFormat("{0}[EntityActions]\r\n", indent);
            for (var i = entityActions.Count - 1; i >= 0; i--)
            {
                var entityAction = entityActions[i];

                if (entityAction.State == EntityActionState.Finalized)
                    continue;

                if (entityAction.Definition == null)
                    continue;

                if (entityAction.Initiator == null)
                    continue;

                // The format items are id, definition name, initiator GUID and state, in that
                // order.
                content.AppendFormat("{0}  [#{1}] {2,-40} #{3,-6} {4}\r\n", indent, entityAction.Id, entityAction.Definition.Name, entityAction.Initiator.GUID, entityAction.State);
            }
        }
    }

    /// <summary>
    /// Builds a binary snapshot: the base agency's bytes, then a fixed record for each
    /// non-finalized action in list order. Unlike DumpAsText it does not skip actions without a
    /// definition or initiator.
    /// </summary>
    public override byte[] DumpAsBytes()
    {
        var ms = new MemoryStream();
        using (var bw = new BinaryWriter(ms))
        {
            // BinaryWriter.Write(byte[]) writes the raw bytes with no length prefix, so a reader
            // must know the base part's size to find where the action records begin.
            bw.Write(base.DumpAsBytes());
            if (entityActions.Count > 0)
            {
                for (var i = 0; i < this.EntityActions.Count; i++)
                {
                    var entityAction = this.EntityActions[i];
                    if (entityAction.State == EntityActionState.Finalized)
                        continue;

                    // Each record is an 8-byte id, a length-prefixed name string, the initiator
                    // GUID as an 8-byte ulong and the state as a single byte.
                    bw.Write(entityAction.Id);
                    bw.Write((string)entityAction.Definition.Name);
                    bw.Write((ulong) entityAction.Initiator.GUID);
                    bw.Write((byte)entityAction.State);
                }
            }
        }
        // ToArray is taken after the writer's using block has closed the stream; MemoryStream
        // still allows ToArray once closed.
        var result = ms.ToArray();
        ms.Close();
        return result;
    }

    /// <summary>
    /// Releases every action that has not yet finalized, empties the list, and detaches from the
    /// repository event, so a released agency no longer cancels actions when entities are removed.
    /// </summary>
    protected override void OnRelease()
    {
        for (int entityActionIndex = this.entityActions.Count - 1; entityActionIndex >= 0; entityActionIndex--)
        {
            EntityAction entityAction = this.entityActions[entityActionIndex];
            if (entityAction.State != EntityActionState.Finalized)
            {
                entityAction.Release();
            }
        }
        this.entityActions.Clear();
        if (this.gameEntityRepositoryService != null)
        {
            // Unsubscribing with a new delegate over the same method and target removes the
            // handler added in OnInitialize.
            this.gameEntityRepositoryService.GameEntityRepositoryChange -= new EventHandler<GameEntityRepositoryChangeEventArgs>(this.GameEntityRepositoryService_GameEntityRepositoryChange);
            this.gameEntityRepositoryService = null;
        }
        base.OnRelease();
    }

    /// <summary>
    /// Only the id counter is an attribute; the actions themselves are serialized as elements.
    /// </summary>
    public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeAttributes(serializer, versionProvider);
        this.nextEntityActionID = serializer.SerializeAttribute<ulong>("NextEntityActionID", this.nextEntityActionID);
    }

    /// <summary>
    /// Actions are serialized as local elements. The three honor dictionaries exist only from
    /// version 1, which matches the class's SerializationVersion(1).
    /// </summary>
    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);
        serializer.SerializeElement<EntityAction>("EntityActions", this.entityActions, "EntityAction", SerializationOption.Local);
        // When an older save is read, the honor dictionaries keep their empty initial values and
        // the counters start over from zero.
        if (versionProvider.GetVersionNumber() >= 1)
        {
            turnsSinceLastHonorActions = serializer.SerializeElement<StaticString, int>("TurnsSinceLastHonorActions", turnsSinceLastHonorActions);
            availableTurnsSinceLastHonorActions = serializer.SerializeElement<StaticString, int>("AvailableTurnsSinceLastHonorActions", availableTurnsSinceLastHonorActions);
            honorActionUsages = serializer.SerializeElement<StaticString, int>("HonorActionUsages", honorActionUsages);
        }
    }

    /// <summary>
    /// Applies the new action's cancel flags, runs its first client step, and adds it to the list
    /// unless that step already finalized it. Flags marked SameNodeOnAllEmpires cancel matching
    /// actions on the action's node in every empire, including this one; the other flags go through
    /// CancelActionsByFlags for this empire only.
    /// </summary>
    private void ExecuteAction(EntityAction action)
    {
        if (action == null)
        {
            throw new ArgumentNullException("action");
        }
        Game.Assert(action.Id != 0ul);
        // A definition with no cancel flags skips straight to execution.
        if (action.Definition.CancelFlags != null)
        {
            var sameNodeCancelFlags = new List<EntityActionCancelFlag>();
            var sameNodeOnAllEmpiresCancelFlags = new List<EntityActionCancelFlag>();
            for (int cancelFlagIndex = 0; cancelFlagIndex < action.Definition.CancelFlags.Length; cancelFlagIndex++)
            {
                var cancelFlag = action.Definition.CancelFlags[cancelFlagIndex];
                if (cancelFlag.SameNodeOnAllEmpires)
                {
                    sameNodeOnAllEmpiresCancelFlags.Add(cancelFlag);
                }
                else
                {
                    sameNodeCancelFlags.Add(cancelFlag);
                }
            }
            // All same-empire flags are passed together, so each existing action is checked
            // against the whole set in one sweep.
            if (sameNodeCancelFlags.Count > 0)
            {
                this.CancelActionsByFlags(action.Initiator, action.Context, sameNodeCancelFlags);
            }
            // Every all-empires flag requires a context that can name its game node; the assert
            // enforces that.
            for (int sameNodeOnAllEmpiresCancelFlagIndex = 0; sameNodeOnAllEmpiresCancelFlagIndex < sameNodeOnAllEmpiresCancelFlags.Count; sameNodeOnAllEmpiresCancelFlagIndex++)
            {
                EntityActionCancelFlag entityActionCancelFlag = sameNodeOnAllEmpiresCancelFlags[sameNodeOnAllEmpiresCancelFlagIndex];
                var contextWithGameNode = action.Context as ILocalEntityActionContext;
                Game.AssertNotNull(contextWithGameNode);
                var gameService = Services.GetService<IGameService>();
                var game = gameService.Game as Game;
                var gameNode = contextWithGameNode.GetGameNode();
                Game.Log("Cancelling actions on {0} for all empires with flag {1}. Empire initiator = {2}", new object[]
                {
                    gameNode,
                    entityActionCancelFlag,
                    empire.Index
                });
                // Each empire's agency checks its own list, so one action can cancel other
                // empires' actions on the same node.
                for (int i = 0; i < game.Empires.Length; i++)
                {
                    Empire otherEmpire = game.Empires[i];
                    var departmentOfLabour = otherEmpire.GetAgency<DepartmentOfLabour>();
                    if (departmentOfLabour != null)
                    {
                        departmentOfLabour.CancelActionsByFlagAndNode(gameNode, entityActionCancelFlag);
                    }
                }
            }
        }
        // ClientExecute runs after the cancellations, so the new action starts once any
        // conflicting actions have been cancelled.
        action.ClientExecute();
        if (action.State != EntityActionState.Finalized)
        {
            entityActions.Add(action);
        }
        // Add is raised even when the action finalized during its first step and was never added
        // to the list.
        this.OnEntityActionsChanged(CollectionChangeAction.Add, action);
    }

    /// <summary>
    /// Rejects the order when the id is unknown or the action refuses cancellation. Otherwise the
    /// server-side cancel runs here, and the processor later applies the client-side cancel.
    /// </summary>
    private bool CancelEntityActionPreprocessor(OrderCancelEntityAction order)
    {
        EntityAction entityActionById = this.GetEntityActionById(order.EntityActionId);
        if (entityActionById == null)
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve entity action #{2}", new object[]
            {
                this.empire,
                order.GetType(),
                order.EntityActionId
            });
            return false;
        }
        if (!entityActionById.CanBeCancelled())
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2} #{3} cannot be cancelled now", new object[]
            {
                this.empire,
                order.GetType(),
                entityActionById.GetType(),
                order.EntityActionId
            });
            return false;
        }
        // The server step runs during preprocessing, before the processor runs.
        entityActionById.ServerCancel();
        return true;
    }

    /// <summary>
    /// Looks the action up again by id, because the order carries only the id; if the action is
    /// gone by now, the error is logged and nothing happens.
    /// </summary>
    private IEnumerator CancelEntityActionProcessor(OrderCancelEntityAction order)
    {
        EntityAction entityAction = this.GetEntityActionById(order.EntityActionId);
        if (entityAction == null)
        {
            Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve entity action #{2}", new object[]
            {
                this.empire,
                order.GetType(),
                order.EntityActionId
            });
            yield break;
        }
        // The refund flag comes from the order and is passed through to the action's cancel.
        this.CancelEntityAction(entityAction, order.Refund);
        yield break;
    }

    /// <summary>
    /// Accepts the order only if the id refers to a MoveToFleetAction that has not yet reached
    /// Terminating; nothing else runs on the server side here.
    /// </summary>
    private bool CompleteMoveToFleetActionPreprocessor(OrderCompleteMoveToFleetAction order)
    {
        MoveToFleetAction moveToFleetAction = this.GetEntityActionById(order.EntityActionId) as MoveToFleetAction;
        if (moveToFleetAction == null)
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve MoveToFleetAction #{2}", new object[]
            {
                this.empire,
                order.GetType(),
                order.EntityActionId
            });
            return false;
        }
        if (moveToFleetAction.State >= EntityActionState.Terminating)
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2} #{3} has already been terminated.", new object[]
            {
                this.empire,
                order.GetType(),
                moveToFleetAction.GetType(),
                order.EntityActionId
            });
            return false;
        }
        return true;
    }

    /// <summary>
    /// Repeats the preprocessor's checks because the action's state can change between
    /// preprocessing and processing; only then does it complete the move.
    /// </summary>
    private IEnumerator CompleteMoveToFleetActionProcessor(OrderCompleteMoveToFleetAction order)
    {
        MoveToFleetAction moveToFleetAction = this.GetEntityActionById(order.EntityActionId) as MoveToFleetAction;
        if (moveToFleetAction == null)
        {
            Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve MoveToFleetAction #{2}", new object[]
            {
                this.empire,
                order.GetType(),
                order.EntityActionId
            });
            yield break;
        }
        if (moveToFleetAction.State >= EntityActionState.Terminating)
        {
            Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: {2} #{3} has already been terminated.", new object[]
            {
                this.empire,
                order.GetType(),
                moveToFleetAction.GetType(),
                order.EntityActionId
            });
            yield break;
        }
        moveToFleetAction.ClientComplete();
        yield break;
    }

    /// <summary>
    /// Same checks as for MoveToFleetAction, applied to UsePortalFleetAction.
    /// </summary>
    private bool CompleteUsePortalFleetActionPreprocessor(OrderCompleteUsePortalFleetAction order)
    {
        UsePortalFleetAction usePortalFleetAction = this.GetEntityActionById(order.EntityActionId) as UsePortalFleetAction;
        if (usePortalFleetAction == null)
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve UsePortalFleetAction #{2}", new object[]
            {
                this.empire,
                order.GetType(),
                order.EntityActionId
            });
            return false;
        }
        if (usePortalFleetAction.State >= EntityActionState.Terminating)
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2} #{3} has already been terminated.", new object[]
            {
                this.empire,
                order.GetType(),
                usePortalFleetAction.GetType(),
                order.EntityActionId
            });
            return false;
        }
        return true;
    }

    /// <summary>
    /// Completes the portal action only if it still exists and has not started terminating.
    /// </summary>
    private IEnumerator CompleteUsePortalFleetActionProcessor(OrderCompleteUsePortalFleetAction order)
    {
        UsePortalFleetAction usePortalFleetAction = this.GetEntityActionById(order.EntityActionId) as UsePortalFleetAction;
        if (usePortalFleetAction == null)
        {
            Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve UsePortalFleetAction #{2}", new object[]
            {
                this.empire,
                order.GetType(),
                order.EntityActionId
            });
            yield break;
        }
        if (usePortalFleetAction.State >= EntityActionState.Terminating)
        {
            Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: {2} #{3} has already been terminated.", new object[]
            {
                this.empire,
                order.GetType(),
                usePortalFleetAction.GetType(),
                order.EntityActionId
            });
            yield break;
        }
        usePortalFleetAction.ClientComplete();
        yield break;
    }

    /// <summary>
    /// Validates a request to start a new action and builds it. Order of checks: a linked action
    /// that is still at most Main, the context's Load, the initiator found in the repository, the
    /// initiator's ability to start actions, ownership by this empire, then the definition's
    /// CanBeExecuted. Only then is an id taken, the action built and stored on the order, and its
    /// server initialization run.
    /// </summary>
    private bool EntityActionPreprocessor(OrderEntityAction order)
    {
        // A linked action that has been removed, or has moved past Main, invalidates this order.
        if (order.HasALinkedEntityAction)
        {
            EntityAction entityActionById = this.GetEntityActionById(order.LinkedEntityActionId);
            if (entityActionById == null || entityActionById.State > EntityActionState.Main)
            {
                Game.LogWarning("[Empire {0}] {1} preprocessing failed because the linked entity action was no longer valid.", new object[]
                {
                    this.empire.Index,
                    order.GetType()
                });
                return false;
            }
        }
        // The context is loaded before CanBeExecuted runs, so the checks below work on a loaded
        // context.
        if (order.Context != null && !order.Context.Load())
        {
            Game.LogWarning("[Empire {0}] {1} preprocessing failed because {2}.Load() failed", new object[]
            {
                this.empire.Index,
                order.GetType(),
                order.Context.GetType()
            });
            return false;
        }
        EntityActionDefinition entityActionDefinition = EntityActionDefinition.GetEntityActionDefinition(order.ActionDefinitionName);
        Game.AssertNotNull(entityActionDefinition);
        Game.AssertNotNull(this.gameEntityRepositoryService);
        IGameEntity gameEntity;
        // The initiator is resolved from the order's GUID; an entity already removed from the
        // repository rejects the order.
        if (!this.gameEntityRepositoryService.TryGetValue(order.InitiatorGUID, out gameEntity))
        {
            Game.LogWarning("[Empire {0}] {1} preprocessing failed because entity #{2} could not be found", new object[]
            {
                this.empire.Index,
                order.GetType(),
                order.InitiatorGUID
            });
            return false;
        }

        // Entities that cannot initiate actions are rejected here, before the ownership check.
        var entityActionInitiator = gameEntity as IEntityActionInitiator;
        if (entityActionInitiator == null)
        {
            Game.LogWarning("[Empire {0}] {1} preprocessing failed because {2} CanBeExecuted failed", new object[]
            {
                this.empire.Index,
                order.GetType(),
                entityActionDefinition.GetType()
            });
            return false;
        }

        // The initiator must belong to the empire that owns this agency, so an empire can only
        // start actions from its own entities.
        var initiatorEmpire = entityActionInitiator.GetEmpire();
        if (initiatorEmpire != this.empire)
        {
            Game.LogWarning("[Empire {0}] {1} preprocessing failed: {2}'s empire is {3}", new object[]
            {
                this.empire.Index,
                order.GetType(),
                entityActionInitiator,
                initiatorEmpire
            });
            return false;
        }

        // The shared list is cleared first so the failures logged below come only from this check.
        this.failureInfos.Clear();
        if (!entityActionDefinition.CanBeExecuted(entityActionInitiator, order.Context, this.failureInfos, order.Flag))
        {
            this.stringBuilder.Length = 0;
            for (int failureInfoIndex = 0; failureInfoIndex < this.failureInfos.Count; failureInfoIndex++)
            {
                var failureInfo = this.failureInfos[failureInfoIndex];

                // Failures marked ignorable are left out of the flag list in the warning.
                if (failureInfo.IsIgnorable && failureInfos.Count > 0)
                {
                    continue;
                }
                this.stringBuilder.AppendFormat(" {0}", failureInfos[failureInfoIndex].Flag);
            }
            Game.LogWarning("[Empire {0}] {1}({2}) preprocessing failed with flags{3}.", new object[]
            {
                this.empire.Index,
                order.GetType(),
                order.ActionDefinitionName,
                this.stringBuilder.ToString()
            });
            return false;
        }
        // An id is taken only after all checks pass; a failing BuildEntityAction or
        // ServerInitialize still uses up that id.
        ulong entityActionID = this.GenerateEntityActionID();
        order.EntityAction = entityActionDefinition.BuildEntityAction(entityActionID, entityActionInitiator, order.Context);
        if (order.EntityAction == null)
        {
            Game.LogWarning("[Empire {0}] {1}({2}) preprocessing failed: BuildEntityAction() failed.", new object[]
            {
                this.empire.Index,
                order.GetType(),
                order.ActionDefinitionName
            });
            return false;
        }

        // The built action stays on the order even when server initialization fails and the order
        // is rejected.
        if (!order.EntityAction.ServerInitialize())
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Loads the action the preprocessor built, marks its turn as begun, and executes it. For honor
    /// actions it then reports usage to the Prism service and resets that action's idle counters.
    /// </summary>
    private IEnumerator EntityActionProcessor(OrderEntityAction order)
    {
        EntityAction entityAction = order.EntityAction;
        if (entityAction == null)
        {
            Game.LogError("{0} processing failed because the EntityAction is null", new object[]
            {
                order.GetType()
            });
            yield break;
        }
        if (!entityAction.Load())
        {
            Game.LogError("{0} processing failed because {1}.Load() failed.", new object[]
            {
                order.GetType(),
                entityAction.GetType()
            });
            yield break;
        }
        // Set before execution because an action started mid-turn has not gone through the
        // MarkTurnAsBegun pass.
        entityAction.HasTurnBegun = true;
        this.ExecuteAction(entityAction);
        // The honor bookkeeping runs after ExecuteAction, so it is recorded even if the action
        // finalized in its first step.
        if (entityAction is HonorAction)
        {
            Game.AssertNotNull(entityAction.Definition);
            StaticString entityActionDefinitionName = entityAction.Definition.Name;

            var prismService = Services.GetService<IPrismGameService>();
            Game.AssertNotNull(prismService);

            // First use of this honor action in the game: all three counters are created together
            // at zero.
            if (!honorActionUsages.ContainsKey(entityActionDefinitionName))
            {
                honorActionUsages[entityActionDefinitionName] = 0;
                turnsSinceLastHonorActions[entityActionDefinitionName] = 0;
                availableTurnsSinceLastHonorActions[entityActionDefinitionName] = 0;
            }

            // The service receives the values from before this use. For example, on a second use
            // after 3 turns, 2 of them with a valid target, it receives (1, 3, 2).
            prismService.OnHonorActionStarted(entityActionDefinitionName, honorActionUsages[entityActionDefinitionName], turnsSinceLastHonorActions[entityActionDefinitionName], availableTurnsSinceLastHonorActions[entityActionDefinitionName]);

            // After reporting, the usage count goes up by one and both idle counters restart at
            // zero, so the next report counts from this turn.
            honorActionUsages[entityActionDefinitionName]++;

            turnsSinceLastHonorActions[entityActionDefinitionName] = 0;
            availableTurnsSinceLastHonorActions[entityActionDefinitionName] = 0;
        }
        yield break;
    }

    /// <summary>
    /// Accepts the order even when normal action preprocessing fails, provided the initiator is
    /// still in the repository as a Fleet. In that case the processor only clears the fleet's
    /// invisible-spawn state.
    /// </summary>
    private bool FinishSpawningInvisibleFleetPreprocessor(OrderFinishSpawningInvisibleFleet order)
    {
        // A failing fleet lookup is the only path that rejects this order.
        if (!EntityActionPreprocessor(order))
        {
            Game.AssertNotNull(gameEntityRepositoryService);

            Fleet fleet;
            if (!gameEntityRepositoryService.TryGetValue(order.InitiatorGUID, out fleet))
            {
                return false;
            }

            Game.LogWarning("[Empire {0}] {1} will still be processed: it will simply mark Fleet#{2} as docked.", new object[]
            {
                this.empire.Index,
                order.GetType(),
                order.InitiatorGUID
            });
        }
        // Returning true lets the processor run in both the normal and the fallback case.
        return true;

    }

    /// <summary>
    /// With a built action, runs the normal action processing and then takes the fleet from the
    /// action's initiator; without one, looks the fleet up by the order's GUID. Both paths end by
    /// clearing the invisible-spawn state.
    /// </summary>
    private IEnumerator FinishSpawningInvisibleFleetProcessor(OrderFinishSpawningInvisibleFleet order)
    {
        Fleet fleet;
        // order.EntityAction is set only if EntityActionPreprocessor reached BuildEntityAction.
        if (order.EntityAction != null)
        {
            yield return this.EntityActionProcessor(order);

            if (order.EntityAction == null || order.EntityAction.Initiator == null)
                yield break;

            fleet = order.EntityAction.Initiator as Fleet;
            if (fleet == null)
            {
                Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: {2} is not a Fleet.", new object[]
                {
                    this.empire,
                    order.GetType(),
                    order.EntityAction.Initiator
                });
                yield break;
            }
        }
        else if (!this.gameEntityRepositoryService.TryGetValue(order.InitiatorGUID, out fleet))
        {
            Game.LogError("[Empire {0}] {1} processing failed because entity #{2} could not be found", new object[]
            {
                this.empire.Index,
                order.GetType(),
                order.InitiatorGUID
            });
            yield break;
        }

        // Reached only when a Fleet was found through one of the two paths above.
        fleet.SetSpawningWhileInvisible(false);
    }

    /// <summary>
    /// Rejects the order unless the id refers to a ReclaimMothershipFleetAction, then reserves a
    /// new entity GUID on the order for the processor to assign.
    /// </summary>
    private bool FixReclaimMothershipFleetActionPreprocessor(OrderFixReclaimMothershipFleetAction order)
    {
        ReclaimMothershipFleetAction reclaimMothershipFleetAction = this.GetEntityActionById(order.EntityActionId) as ReclaimMothershipFleetAction;
        if (reclaimMothershipFleetAction == null)
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve EntityAction #{2}", new object[]
            {
                this.empire,
                order.GetType(),
                order.EntityActionId
            });
            return false;
        }
        Game.AssertNotNull(this.gameEntityRepositoryService);
        // The GUID is generated during preprocessing and carried on the order, so the processor
        // assigns the value created here.
        order.FleetGUID = this.gameEntityRepositoryService.GenerateGUID();
        if (!order.FleetGUID.IsValid)
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: GUID generation failed.", new object[]
            {
                this.empire,
                order.GetType()
            });
            return false;
        }
        return true;
    }

    /// <summary>
    /// Looks the action up again and stores the GUID reserved by the preprocessor on it.
    /// </summary>
    private IEnumerator FixReclaimMothershipFleetActionProcessor(OrderFixReclaimMothershipFleetAction order)
    {
        ReclaimMothershipFleetAction reclaimMothershipFleetAction = this.GetEntityActionById(order.EntityActionId) as ReclaimMothershipFleetAction;
        if (reclaimMothershipFleetAction == null)
        {
            Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve EntityAction #{2}", new object[]
            {
                this.empire,
                order.GetType(),
                order.EntityActionId
            });
            yield break;
        }
        reclaimMothershipFleetAction.MothershipFleetGUID = order.FleetGUID;
        yield break;
    }

    /// <summary>
    /// Uses exactly the same validation and build steps as an ordinary entity action order.
    /// </summary>
    private bool ForceEntityActionPreprocessor(OrderForceEntityAction order)
    {
        return this.EntityActionPreprocessor(order);
    }

    private IEnumerator ForceEntityActionProcessor(OrderForceEntityAction order)
    {
        yield return this.EntityActionProcessor(order);
    }

    /// <summary>
    /// Resolves the fleet and its destination colonized system, builds the action context from
    /// them, then runs the standard action preprocessing on that context.
    /// </summary>
    private bool StartAutomatedFleetActionPreprocessor(OrderStartAutomatedFleetAction order)
    {
        Game.AssertNotNull(this.gameEntityRepositoryService);
        Fleet fleet;
        if (!this.gameEntityRepositoryService.TryGetValue<Fleet>(order.InitiatorGUID, out fleet))
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve entity #{2}", new object[]
            {
                this.empire,
                order.GetType(),
                order.InitiatorGUID
            });
            return false;
        }
        ColonizedStarSystem colonizedStarSystem;
        if (!this.gameEntityRepositoryService.TryGetValue<ColonizedStarSystem>(order.DestinationSystemGUID, out colonizedStarSystem))
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve entity #{2}", new object[]
            {
                this.empire,
                order.GetType(),
                order.DestinationSystemGUID
            });
            return false;
        }
        EntityActionDefinition entityActionDefinition = EntityActionDefinition.GetEntityActionDefinition(order.ActionDefinitionName);
        Game.AssertNotNull(entityActionDefinition);
        // The destination system is the single argument given to the definition for building the
        // context.
        order.Context = entityActionDefinition.BuildEntityActionContext(fleet, new object[]
        {
            colonizedStarSystem
        });
        // A null context rejects the order before the standard checks run; because of the && short
        // circuit, EntityActionPreprocessor is skipped in that case.
        return order.Context != null && this.EntityActionPreprocessor(order);
    }

    private IEnumerator StartAutomatedFleetActionProcessor(OrderStartAutomatedFleetAction order)
    {
        yield return this.EntityActionProcessor(order);
        yield break;
    }

    /// <summary>
    /// Rejects unknown or already-terminating pirate attack actions. Otherwise it runs the
    /// server-side terminate and reserves one new GUID per contender for the processor to hand
    /// over.
    /// </summary>
    private bool TerminateAttackSystemPirateDiplomaticActionPreprocessor(OrderTerminateAttackSystemPirateDiplomaticAction order)
    {
        AttackSystemPirateDiplomaticAction attackSystemPirateDiplomaticAction = this.GetEntityActionById(order.EntityActionId) as AttackSystemPirateDiplomaticAction;
        if (attackSystemPirateDiplomaticAction == null)
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve entity action #{2}", new object[]
            {
                this.empire,
                order.GetType(),
                order.EntityActionId
            });
            return false;
        }
        if (attackSystemPirateDiplomaticAction.State >= EntityActionState.Terminating)
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2} #{3} has already been terminated.", new object[]
            {
                this.empire,
                order.GetType(),
                attackSystemPirateDiplomaticAction.GetType(),
                order.EntityActionId
            });
            return false;
        }
        attackSystemPirateDiplomaticAction.ServerTerminate();
        // The GUID count equals the action's ContenderCount at this moment, after ServerTerminate
        // has run.
        order.MissionGUIDs = this.gameEntityRepositoryService.GenerateGUID(attackSystemPirateDiplomaticAction.ContenderCount);
        return true;
    }

    /// <summary>
    /// The reserved GUIDs are given to the action before TerminateEntityAction, so its termination
    /// code can use them.
    /// </summary>
    private IEnumerator TerminateAttackSystemPirateDiplomaticActionProcessor(OrderTerminateAttackSystemPirateDiplomaticAction order)
    {
        AttackSystemPirateDiplomaticAction attackSystemPirateDiplomaticAction = this.GetEntityActionById(order.EntityActionId) as AttackSystemPirateDiplomaticAction;
        if (attackSystemPirateDiplomaticAction == null)
        {
            Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve entity action #{2}", new object[]
            {
                this.empire,
                order.GetType(),
                order.EntityActionId
            });
            yield break;
        }
        attackSystemPirateDiplomaticAction.NewMissionGUIDs = order.MissionGUIDs;
        this.TerminateEntityAction(attackSystemPirateDiplomaticAction);
        yield break;
    }

    /// <summary>
    /// Generic terminate: rejects unknown ids and actions already at or past Terminating, otherwise
    /// runs the server-side terminate in this step.
    /// </summary>
    private bool TerminateEntityActionPreprocessor(OrderTerminateEntityAction order)
    {
        EntityAction entityActionById = this.GetEntityActionById(order.EntityActionId);
        if (entityActionById == null)
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve entity action #{2}", new object[]
            {
                this.empire,
                order.GetType(),
                order.EntityActionId
            });
            return false;
        }
        if (entityActionById.State >= EntityActionState.Terminating)
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2} #{3} has already been terminated.", new object[]
            {
                this.empire,
                order.GetType(),
                entityActionById.GetType(),
                order.EntityActionId
            });
            return false;
        }
        entityActionById.ServerTerminate();
        return true;
    }

    /// <summary>
    /// Re-checks existence and state before the client-side terminate, because a cancel or another
    /// terminate may have run since preprocessing.
    /// </summary>
    private IEnumerator TerminateEntityActionProcessor(OrderTerminateEntityAction order)
    {
        EntityAction entityAction = this.GetEntityActionById(order.EntityActionId);
        if (entityAction == null)
        {
            Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve entity action #{2}", new object[]
            {
                this.empire,
                order.GetType(),
                order.EntityActionId
            });
            yield break;
        }
        if (entityAction.State >= EntityActionState.Terminating)
        {
            Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: {2} #{3} has already been terminated.", new object[]
            {
                this.empire,
                order.GetType(),
                entityAction.GetType(),
                order.EntityActionId
            });
            yield break;
        }
        this.TerminateEntityAction(entityAction);
        yield break;
    }

    /// <summary>
    /// Like TerminateEntityActionPreprocessor, but also requires the action to be a
    /// SleepFleetAction; a wrong type is logged as an error, not a warning.
    /// </summary>
    private bool TerminateSleepFleetActionPreprocessor(OrderTerminateSleepFleetAction order)
    {
        EntityAction entityActionById = this.GetEntityActionById(order.EntityActionId);
        if (entityActionById == null)
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve entity action #{2}", new object[]
            {
                this.empire,
                order.GetType(),
                order.EntityActionId
            });
            return false;
        }
        // The type check comes before the state check, so a wrong-type action is rejected whatever
        // its state.
        if (!(entityActionById is SleepFleetAction))
        {
            Diagnostics.LogError(Order.LogFlags, "[{0}] {1} preprocessor failed: Entity is not of type SleepFleetAction.", new object[]
            {
                this.empire,
                order.GetType()
            });
            return false;
        }
        if (entityActionById.State >= EntityActionState.Terminating)
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2} #{3} has already been terminated.", new object[]
            {
                this.empire,
                order.GetType(),
                entityActionById.GetType(),
                order.EntityActionId
            });
            return false;
        }
        entityActionById.ServerTerminate();
        return true;
    }

    /// <summary>
    /// Sets the interruption cause from the order before terminating, so the termination code sees
    /// why the sleep ended.
    /// </summary>
    private IEnumerator TerminateSleepFleetActionProcessor(OrderTerminateSleepFleetAction order)
    {
        EntityAction entityAction = this.GetEntityActionById(order.EntityActionId);
        if (entityAction == null)
        {
            Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve entity action #{2}", new object[]
            {
                this.empire,
                order.GetType(),
                order.EntityActionId
            });
            yield break;
        }
        SleepFleetAction sleepFleetAction = entityAction as SleepFleetAction;
        if (sleepFleetAction == null)
        {
            Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Entity is not of type SleepFleetAction.", new object[]
            {
                this.empire,
                order.GetType()
            });
            yield break;
        }
        sleepFleetAction.SetInterruptionCause(order.InterruptionCause);
        this.TerminateEntityAction(entityAction);
        yield break;
    }

    /// <summary>
    /// Lazily yields every non-finalized action whose initiator has this GUID, scanning backwards
    /// over the live list. Because it reads by index from the end, removing the element just
    /// yielded does not skip any remaining ones.
    /// </summary>
    private System.Collections.Generic.IEnumerable<EntityAction> GetEntityActionsByEntityGUID(GameEntityGUID initiatorGUID)
    {
        for (int actionIndex = this.entityActions.Count - 1; actionIndex >= 0; actionIndex--)
        {
            var entityAction = this.entityActions[actionIndex];
            if (entityAction.State == EntityActionState.Finalized)
                continue;

            if (entityAction.Initiator == null)
                continue;

            if (entityAction.Initiator.GUID == initiatorGUID)
            {
                yield return entityAction;
            }
        }
    }

    /// <summary>
    /// For each non-finalized action, tests the cancel flags in order. SameContext requires an
    /// equal context, SameEntity requires the same initiator GUID, and a match needs any one flag
    /// shared with the action's definition flags. For example, a cancel flag listing {A, B} matches
    /// a definition flagged {B}.
    /// </summary>
    private void CancelActionsByFlags(IGameEntity gameEntity, EntityActionContext context, List<EntityActionCancelFlag> cancelFlags)
    {
        for (int i = this.entityActions.Count - 1; i >= 0; i--)
        {
            EntityAction entityAction = this.entityActions[i];
            if (entityAction.State == EntityActionState.Finalized)
            {
                continue;
            }
            // Actions whose definition carries no flag list cannot share a flag and are passed
            // over.
            if (entityAction.Definition != null && entityAction.Definition.Flags == null)
            {
                continue;
            }

            for (int j = 0; j < cancelFlags.Count; j++)
            {
                EntityActionCancelFlag entityActionCancelFlag = cancelFlags[j];
                // Equality is checked on the new action's context, so how two contexts compare
                // depends on that context type's Equals.
                if (entityActionCancelFlag.SameContext && !context.Equals(entityAction.Context))
                {
                    continue;
                }
                // Initiators are compared by GUID, not by reference.
                if (entityActionCancelFlag.SameEntity && gameEntity.GUID != entityAction.Initiator.GUID)
                {
                    continue;
                }

                // One shared flag is enough; the inner loop stops at the first hit.
                bool hasMatchingFlag = false;
                for (int k = 0; k < entityActionCancelFlag.Flags.Count; k++)
                {
                    if (entityAction.Definition.Flags.Contains(entityActionCancelFlag.Flags[k]))
                    {
                        hasMatchingFlag = true;
                        break;
                    }
                }
                if (!hasMatchingFlag)
                {
                    continue;
                }
                // ClientExecute runs right after the cancel so an action that did not finalize
                // immediately takes its next step in the same call.
                this.CancelEntityAction(entityAction);
                entityAction.ClientExecute();
                // Once an action has been cancelled by one flag, the remaining flags are not
                // tested against it, so it is cancelled at most once per sweep.
                break;
            }
        }
    }

    /// <summary>
    /// Cancels each action that shares at least one flag with the cancel flag and whose local
    /// context resolves to the given node. Actions without a local context are never matched, and
    /// the flag's SameContext and SameEntity settings are not checked here.
    /// </summary>
    private void CancelActionsByFlagAndNode(GameNode gameNode, EntityActionCancelFlag cancelFlag)
    {
        for (int i = this.entityActions.Count - 1; i >= 0; i--)
        {
            EntityAction entityAction = this.entityActions[i];
            if (entityAction.Definition == null || entityAction.Definition.Flags == null)
            {
                continue;
            }
            bool hasMatchingFlag = false;
            for (int j = 0; j < cancelFlag.Flags.Count; j++)
            {
                if (entityAction.Definition.Flags.Contains(cancelFlag.Flags[j]))
                {
                    hasMatchingFlag = true;
                    break;
                }
            }
            if (!hasMatchingFlag)
            {
                continue;
            }
            // Only contexts that can name a game node take part in node matching.
            ILocalEntityActionContext localEntityActionContext = entityAction.Context as ILocalEntityActionContext;
            if (localEntityActionContext == null)
            {
                continue;
            }
            if (localEntityActionContext.GetGameNode() != gameNode)
            {
                continue;
            }
            // Cancelled the same way as in CancelActionsByFlags: cancel, then one client step.
            this.CancelEntityAction(entityAction);
            entityAction.ClientExecute();
        }
    }

    /// <summary>
    /// Runs ClientBeginTurn for actions in Main only; later states are left to finish through
    /// ClientUpdate.
    /// </summary>
    private IEnumerator GameClientState_Turn_Begin_BeginTurnEntityActions(string context, string name)
    {
        for (int i = this.entityActions.Count - 1; i >= 0; i--)
        {
            EntityAction entityAction = this.entityActions[i];
            if (entityAction.State == EntityActionState.Main)
            {
                entityAction.ClientBeginTurn();
            }
        }
        yield break;
    }

    /// <summary>
    /// Marks every action, in any state, as having seen a turn start.
    /// </summary>
    private IEnumerator GameClientState_Turn_Begin_MarkTurnAsBegun(string context, string name)
    {
        for (int i = this.entityActions.Count - 1; i >= 0; i--)
        {
            this.entityActions[i].HasTurnBegun = true;
        }
        yield break;
    }

    /// <summary>
    /// The server player controller is handed to each Main action's begin-turn step.
    /// </summary>
    private IEnumerator GameServerState_Turn_Begin_BeginTurnEntityActions(string context, string name)
    {
        PlayerController playerController = this.empire.PlayerControllers.Server;
        Game.AssertNotNull(playerController);
        for (int i = this.entityActions.Count - 1; i >= 0; i--)
        {
            EntityAction entityAction = this.entityActions[i];
            if (entityAction.State == EntityActionState.Main)
            {
                entityAction.ServerBeginTurn(playerController);
            }
        }
        yield break;
    }

    /// <summary>
    /// Holds the finished-turn phase until no FleetActionWithFeedback remains in the list. It
    /// yields once before each check, so it always waits at least one step even when there is no
    /// such action.
    /// </summary>
    private IEnumerator GameServerState_Turn_Finished_WaitForFleetActionsWithFeedback(string context, string name)
    {
        bool actionsFinished = false;
        while (!actionsFinished)
        {
            // Yielding null lets other code run, including the updates that finalize and remove
            // these actions, before the list is checked again.
            yield return null;
            actionsFinished = true;
            for (int actionIndex = this.EntityActions.Count - 1; actionIndex >= 0; actionIndex--)
            {
                var entityAction = this.EntityActions[actionIndex];
                if (entityAction is FleetActionWithFeedback)
                {
                    actionsFinished = false;
                    break;
                }
            }
        }
    }

    /// <summary>
    /// End-of-turn server step for actions still in Main.
    /// </summary>
    private IEnumerator GameServerState_Turn_End_EndTurnEntityActions(string context, string name)
    {
        for (int i = this.entityActions.Count - 1; i >= 0; i--)
        {
            EntityAction entityAction = this.entityActions[i];
            if (entityAction.State == EntityActionState.Main)
            {
                entityAction.ServerEndTurn();
            }
        }
        yield break;
    }

    /// <summary>
    /// Runs after the turn has ended, again only for Main actions and with the server player
    /// controller.
    /// </summary>
    private IEnumerator GameServerState_Turn_Ended_TurnEndedEntityActions(string context, string name)
    {
        PlayerController playerController = this.empire.PlayerControllers.Server;
        Game.AssertNotNull(playerController);
        for (int i = this.entityActions.Count - 1; i >= 0; i--)
        {
            EntityAction entityAction = this.entityActions[i];
            if (entityAction.State == EntityActionState.Main)
            {
                entityAction.ServerTurnEnded(playerController);
            }
        }
        yield break;
    }

    /// <summary>
    /// Client end-turn step for Main actions; it runs after the honor tracking pass because of the
    /// dependency registered in OnInitialize.
    /// </summary>
    private IEnumerator GameClientState_Turn_End_EndTurnEntityActions(string context, string name)
    {
        for (int eventIndex = this.entityActions.Count - 1; eventIndex >= 0; eventIndex--)
        {
            EntityAction entityAction = this.entityActions[eventIndex];
            if (entityAction.State == EntityActionState.Main)
            {
                entityAction.ClientEndTurn();
            }
        }
        yield break;
    }

    /// <summary>
    /// Once per turn, for empires that can use honor, updates the idle counters of each honor
    /// action that has no action of its definition in the list. turnsSince always goes up by one,
    /// and availableTurns goes up only when the definition could be executed with no context. For
    /// example, three idle turns with two of them executable give 3 and 2.
    /// </summary>
    private IEnumerator GameClientState_Turn_End_TrackHonorActionsDelay(string context, string name)
    {
        if (!this.empire.CanUseHonor)
        {
            yield break;
        }

        for (int honorActionIndex = 0; honorActionIndex < HonorAction.ActionDefinitionReferences.Length; honorActionIndex++)
        {
            StaticString honorActionName = HonorAction.ActionDefinitionReferences[honorActionIndex];
            var honorActionDefinition = EntityActionDefinition.GetEntityActionDefinition(honorActionName) as HonorActionDefinition;
            if (honorActionDefinition == null)
            {
                Data.LogError("Could not retrieve HonorActionDefinition '{0}'", new object[]
                {
                    honorActionName
                });
                continue;
            }

            // While an action of this definition is in the list, its counters are frozen, so the
            // counts cover only turns without it.
            if (GetEntityActionByDefinition(honorActionDefinition) != null)
            {
                continue;
            }

            // Entries are created here for honor actions never used, so the counters run even
            // before the first use.
            if (!honorActionUsages.ContainsKey(honorActionName))
            {
                honorActionUsages[honorActionName] = 0;
                turnsSinceLastHonorActions[honorActionName] = 0;
                availableTurnsSinceLastHonorActions[honorActionName] = 0;
            }

            // Executability is tested for the empire itself with null context and null failure
            // list.
            if (honorActionDefinition.CanBeExecuted(this.empire, null, null))
            {
                availableTurnsSinceLastHonorActions[honorActionName]++;
            }

            // Counts every idle turn, whether or not the action could have been used.
            turnsSinceLastHonorActions[honorActionName]++;
        }
        yield break;
    }

    /// <summary>
    /// Drops finalized actions and then refreshes the empire, so whatever the finished actions
    /// changed is picked up.
    /// </summary>
    private IEnumerator GameClientState_Turn_ClearEntityActions(string context, string name)
    {
        for (int actionIndex = this.entityActions.Count - 1; actionIndex >= 0; actionIndex--)
        {
            var entityAction = this.entityActions[actionIndex];
            if (entityAction.State == EntityActionState.Finalized)
            {
                // Remove is raised while the action is still in the list, before it is removed.
                this.OnEntityActionsChanged(CollectionChangeAction.Remove, entityAction);
                this.entityActions.Remove(entityAction);
            }
        }

        // Blindly refresh the SO as a lot may have changed in the way of SO traits and perhaps other things.
        this.Empire.Refresh(false);
        yield break;
    }

    /// <summary>
    /// Gives every action in the list one ClientExecute, then removes and reports those that
    /// finalize. The assert states that nothing in the list is in a state before Main.
    /// </summary>
    private void ClientUpdate()
    {
        for (int actionIndex = this.entityActions.Count - 1; actionIndex >= 0; actionIndex--)
        {
            // Guards against the list having shrunk below the current index during earlier steps
            // of the loop; that index is then skipped.
            if (actionIndex >= this.entityActions.Count)
            {
                continue;
            }
            var entityAction = this.entityActions[actionIndex];
            // Unlike the server update, actions in every state from Main onward are stepped here,
            // so terminating actions still advance to Finalized.
            Game.Assert(entityAction.State >= EntityActionState.Main);
            entityAction.ClientExecute();
            if (entityAction.State == EntityActionState.Finalized)
            {
                this.entityActions.Remove(entityAction);
                this.OnEntityActionsChanged(CollectionChangeAction.Refresh, entityAction);
            }
        }
    }

    /// <summary>
    /// Only Main actions get the server update, and they receive the server player controller.
    /// </summary>
    private void ServerUpdate()
    {
        Empire empire = base.Empire as Empire;
        Game.AssertNotNull(empire);
        for (int i = this.entityActions.Count - 1; i >= 0; i--)
        {
            EntityAction entityAction = this.entityActions[i];
            if (entityAction.State == EntityActionState.Main)
            {
                entityAction.ServerUpdate(empire.PlayerControllers.Server);
            }
        }
    }

    /// <summary>
    /// Post-increment returns the current value and then advances it: the first call returns 1 and
    /// leaves 2 stored.
    /// </summary>
    private ulong GenerateEntityActionID()
    {
        return this.nextEntityActionID++;
    }

    /// <summary>
    /// Raised synchronously; handlers run before the calling method continues.
    /// </summary>
    private void OnEntityActionsChanged(CollectionChangeAction changeAction, object element)
    {
        if (this.EntityActionsChanged != null)
        {
            this.EntityActionsChanged(this, new CollectionChangeEventArgs(changeAction, element));
        }
    }

    /// <summary>
    /// On entity removal, cancels every non-finalized action started by that entity, without
    /// refund; other repository changes are ignored.
    /// </summary>
    private void GameEntityRepositoryService_GameEntityRepositoryChange(object sender, GameEntityRepositoryChangeEventArgs args)
    {
        if (args.Action == GameEntityRepositoryChangeAction.Remove)
        {
            // The lazy backward enumeration keeps working while CancelEntityAction removes
            // finalized actions from the list during the loop.
            foreach (EntityAction action in this.GetEntityActionsByEntityGUID(args.GameEntityGuid))
            {
                this.CancelEntityAction(action);
            }
        }
    }
}
