/*
 * Models one hacking program launched by an empire against an optional target, moving through
 * Initializing, Started, Active and Finalized. Construction builds its simulation object from the
 * definition. After a load, PreloadGame resolves services, the initiator and any star-system
 * target, and LoadGame then resolves operation targets, so PreloadGame must run first. Activate
 * reserves processing power from the initiator, then adds self and target descriptors. Non-trace
 * hacking operations that reach or leave the target are tracked per empire, so hacker descriptors
 * go on an empire when its first operation arrives and come off when its last one leaves or the
 * program finalizes.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Simulation;
using System;
using System.Collections.Generic;

/// <summary>
/// Version 2 adds the per-empire operation map and version 1 adds the context; SerializeElements
/// checks both numbers.
/// </summary>
[SerializationVersion(2u)]
public class HackingProgram : SimulationObjectWrapper, IGameEntity
{
    /// <summary>
    /// Key looked up in the SimulationDescriptor database by BuildSimulationObject to give the
    /// program its base simulation class.
    /// </summary>
    public static readonly StaticString SimulationClass = (StaticString)"ClassHackingProgram";
    protected IHackingService HackingService;
    protected IGameEntityRepositoryService GameEntityRepositoryService;
    protected IGameService GameService;
    /// <summary>
    /// Saved in place of the entity references, which PreloadGame and LoadGame look up again in the
    /// repository after a load.
    /// </summary>
    private GameEntityGUID initiatorGUID;
    private GameEntityGUID targetGUID;
    /// <summary>
    /// Set only for star-system targets. The program adds itself to this node's HackingPrograms
    /// list in PreloadGame and removes itself in Dispose.
    /// </summary>
    private GameNode targetNode;
    /// <summary>
    /// Per empire index, the GUIDs of non-trace operations now on the target. An empire's list
    /// going from empty to one entry applies its hacker descriptors, and going back to empty
    /// removes them.
    /// </summary>
    private Dictionary<int, List<GameEntityGUID>> operationsHackingTargetByEmpireIndex = new Dictionary<int, List<GameEntityGUID>>();

    /// <summary>
    /// The simulation object is named from the GUID, for example "HackingProgram#" followed by the
    /// GUID's text.
    /// </summary>
    public HackingProgram(GameEntityGUID guid, HackingProgramDefinition definition, Empire initiator, IHackingProgramTarget target, HackingProgramContext context) : base((StaticString)("HackingProgram#" + guid))
    {
        GUID = guid;
        Definition = definition;
        Initiator = initiator;
        Target = target;
        initiatorGUID = Initiator.GUID;
        // A null target is stored as GameEntityGUID.Zero.
        targetGUID = Target != null ? Target.GUID : GameEntityGUID.Zero;
        State = HackingProgramState.Initializing;
        Context = context;
        // Runs after Definition is assigned, because it reads the definition's processing power
        // and descriptors.
        BuildSimulationObject();
        Refresh(true);
    }

    /// <summary>
    /// Parameterless constructor used when loading. Its fields are filled in afterwards by the
    /// serializer and by PreloadGame and LoadGame.
    /// </summary>
    protected HackingProgram()
    {
    }

    public enum HackingProgramState
    {
        Initializing,
        Started,
        Active,
        Finalized
    }

    public HackingProgramDefinition Definition { get; private set; }
    public Empire Initiator { get; private set; }
    public GameEntityGUID GUID { get; private set; }
    public IHackingProgramTarget Target { get; private set; }
    public HackingProgramContext Context { get; private set; }
    public HackingProgramState State { get; private set; }
    /// <summary>
    /// SetAllocated stores 1 or 0, so this is true only after a successful reservation.
    /// </summary>
    public bool IsAllocated => SimulationObject.GetPropertyValue(global::SimulationProperties.HackingProgram.IsAllocated) >= 1f;

    public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeAttributes(serializer, versionProvider);
        GUID = serializer.SerializeAttribute<GameEntityGUID>("GUID", GUID);
        initiatorGUID = serializer.SerializeAttribute<GameEntityGUID>("initiatorGUID", initiatorGUID);
        targetGUID = serializer.SerializeAttribute<GameEntityGUID>("targetGUID", targetGUID);
        State = serializer.SerializeAttribute<HackingProgramState>("State", State);
    }

    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);
        // The definition is written as a database element and read back through the
        // HackingProgramDefinition database.
        var definitionSerializer = new DatabaseElementSerializer<HackingProgramDefinition>(Definition, Databases.GetDatabase<HackingProgramDefinition>(false));
        Definition = (HackingProgramDefinition)serializer.SerializeElement<DatabaseElementSerializer<HackingProgramDefinition>>("Definition", definitionSerializer);
        var version = versionProvider.GetVersionNumber();
        if (version >= 1u)
        {
            Context = serializer.SerializeElement<HackingProgramContext>("Context", Context, SerializationOption.CanBeNull);
        }
        if (version >= 2u)
        {
            // Saves older than version 2 keep the empty dictionary from the field initializer.
            operationsHackingTargetByEmpireIndex = serializer.SerializeElement<int, List<GameEntityGUID>>("OperationsHackingTargetByEmpireIndex", operationsHackingTargetByEmpireIndex);
        }
    }

    /// <summary>
    /// Returns false and stops early if the definition, the initiator empire or a star-system
    /// target cannot be found.
    /// </summary>
    public virtual bool PreloadGame(Game game)
    {
        if (Definition == null)
        {
            Game.LogWarning("{0} {1} could not retrieve its definition.", GetType(), Name);
            return false;
        }
        HackingService = Services.GetService<IHackingService>();
        Game.AssertNotNull(HackingService);
        GameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
        Game.AssertNotNull(GameEntityRepositoryService);
        // Only programs that have a target listen for repository removals, so they can cancel when
        // that target disappears.
        if (Definition.TargetType != HackingProgramDefinition.HackingTargetType.None)
        {
            GameEntityRepositoryService.GameEntityRepositoryChange += GameEntityRepositoryService_GameEntityRepositoryChange;
        }
        GameService = Services.GetService<IGameService>();
        Game.AssertNotNull(GameService);
        if (!GameEntityRepositoryService.TryGetValue(initiatorGUID, out Empire empire))
        {
            Game.LogError("Could not find empire with guid#{0} in the repository", initiatorGUID);
            return false;
        }
        switch (Definition.TargetType)
        {
            // Star-system targets are resolved here, because the program must register on the
            // target's map node. Operation targets wait for LoadGame.
            case HackingProgramDefinition.HackingTargetType.ColonizedStarSystem:
                if (!GameEntityRepositoryService.TryGetValue(targetGUID, out IHackingProgramTarget hackingProgramTarget))
                {
                    Game.LogError("Could not find target with guid#{0} in the repository", targetGUID);
                    return false;
                }
                Target = hackingProgramTarget;
                var service = Services.GetService<IPositioningService>();
                Game.AssertNotNull(service);
                targetNode = service.GetGameNode(((INodePositionProvider)hackingProgramTarget).NodePosition);
                Game.AssertNotNull(targetNode);
                targetNode.HackingPrograms.Add(this);
                targetNode.NotifyHackingChanged();
                break;
        }
        Initiator = empire;
        return true;
    }

    /// <summary>
    /// Depends on GameEntityRepositoryService, which PreloadGame sets.
    /// </summary>
    public virtual bool LoadGame(Game game)
    {
        if (Definition == null)
        {
            Game.LogError("{0} {1} could not retrieve its definition.", GetType(), Name);
            return false;
        }
        switch (Definition.TargetType)
        {
            case HackingProgramDefinition.HackingTargetType.HackingOperation:
            case HackingProgramDefinition.HackingTargetType.EnemyHackingOperation:
                if (!GameEntityRepositoryService.TryGetValue(targetGUID, out IHackingProgramTarget target))
                {
                    Game.LogError("Could not find target with guid#{0} in the repository", targetGUID);
                    return false;
                }
                Target = target;
                break;
        }
        return true;
    }

    public virtual void ServerBeginTurn(PlayerController serverPlayerController)
    {
    }

    public virtual void ClientInitialize()
    {
    }

    /// <summary>
    /// Activation is tried at once. If a subclass's CanBeActivated refuses,
    /// OnHackingOperationReachedTarget tries again later.
    /// </summary>
    public void ClientStart()
    {
        State = HackingProgramState.Started;
        if (CanBeActivated())
        {
            Activate();
        }
    }

    public virtual void ClientBeginTurn()
    {
    }

    public virtual void ClientEndTurn()
    {
    }

    public virtual void ClientTerminate()
    {
    }

    public virtual void ClientCancel()
    {
    }

    /// <summary>
    /// Undoes an active program's effects: target descriptors, then hacker descriptors for each
    /// empire that still has operations recorded. Non-active programs are only marked Finalized.
    /// </summary>
    public virtual void ClientFinalize()
    {
        if (State == HackingProgramState.Active)
        {
            if (Target is SimulationObjectWrapper simulationWrapperTarget)
            {
                for (var i = 0; i < Definition.TargetDescriptors.Length; i++)
                {
                    simulationWrapperTarget.RemoveDescriptor(Definition.TargetDescriptors[i]);
                }
                simulationWrapperTarget.Refresh(false);
            }

            if (operationsHackingTargetByEmpireIndex.Count > 0)
            {
                foreach (KeyValuePair<int, List<GameEntityGUID>> item in operationsHackingTargetByEmpireIndex)
                {
                    if (item.Value.Count > 0)
                    {
                        RemoveTargetHackerDescriptors(item.Key);
                    }
                }
                // Cleared so the descriptors cannot be removed a second time.
                operationsHackingTargetByEmpireIndex.Clear();
            }
        }
        State = HackingProgramState.Finalized;
    }

    public virtual bool CanBeCancelled(List<FailureInfo> failureInfos = null)
    {
        return true;
    }

    public virtual bool CanBeActivated()
    {
        return State == HackingProgramState.Started;
    }

    /// <summary>
    /// An allocation made earlier is kept, so a program activated again does not pay a second time.
    /// </summary>
    public virtual void Activate()
    {
        if (!IsAllocated)
        {
            // The program's final allocation must not exceed the empire's stock. For example, an
            // allocation of 5 against a stock of 8 reserves the power, while 10 against 8 fails
            // and cancels the program.
            if (SimulationObject.GetPropertyValue(global::SimulationProperties.HackingProgram.FinalProcessingPowerAllocation) <= ((SimulationObjectWrapper)Initiator).GetPropertyValue(global::SimulationProperties.Empire.EmpireProcessingPowerStock))
            {
                SetAllocated(true);
                ((SimulationObjectWrapper)Initiator).Refresh(false);
            }
            else
            {
                var colonizedStarSystem = Target as ColonizedStarSystem;
                // The failure event needs the target's node, so the target must be a colonized
                // star system here.
                Game.AssertNotNull(colonizedStarSystem);
                var service = Services.GetService<IEventService>();
                if (service != null)
                {
                    service.Notify(new EventHackingProgramActivationFailed(Initiator, Definition, colonizedStarSystem.Node));
                }
                HackingService.CancelHackingProgram(this);
                return;
            }
        }

        if (Definition.SelfDescriptors != null && Definition.SelfDescriptors.Length > 0)
        {
            for (var i = 0; i < Definition.SelfDescriptors.Length; i++)
            {
                AddDescriptor(Definition.SelfDescriptors[i], false);
            }
            Refresh(false);
        }

        if (Target is SimulationObjectWrapper simulationWrapperTarget && Definition.TargetDescriptors != null && Definition.TargetDescriptors.Length > 0)
        {
            for (var i = 0; i < Definition.TargetDescriptors.Length; i++)
            {
                simulationWrapperTarget.AddDescriptor(Definition.TargetDescriptors[i], false);
            }
            simulationWrapperTarget.Refresh(false);
        }

        if (Definition.TargetType == HackingProgramDefinition.HackingTargetType.ColonizedStarSystem)
        {
            var nodePositionProvider = Target as INodePositionProvider;
            Game.AssertNotNull(nodePositionProvider);
            // Operations already on the target's node at activation are registered now. Later
            // arrivals come through OnHackingOperationReachedTarget.
            foreach (HackingOperation operation in HackingService.FindOperationsHackingNode(nodePositionProvider.NodePosition))
            {
                if (!operation.IsTraceOperation)
                {
                    RegisterOperationHackingTarget(operation);
                }
            }
        }

        State = HackingProgramState.Active;
    }

    /// <summary>
    /// Trace operations are ignored. A non-trace arrival is registered on an active program, or
    /// else triggers activation. Activation itself then registers every operation on the node.
    /// </summary>
    public virtual void OnHackingOperationReachedTarget(HackingOperation operation)
    {
        if (!operation.IsTraceOperation)
        {
            if (State == HackingProgramState.Active)
            {
                RegisterOperationHackingTarget(operation);
            }
            else if (CanBeActivated())
            {
                Activate();
            }
        }
    }

    public virtual void OnHackingOperationLeftTarget(HackingOperation operation)
    {
        if (!operation.IsTraceOperation && State == HackingProgramState.Active)
        {
            UnregisterOperationHackingTarget(operation);
        }
    }

    /// <summary>
    /// Unsubscribes from the repository before dropping the service reference, and detaches from
    /// the target node, so the node no longer lists a disposed program.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (GameEntityRepositoryService != null)
        {
            GameEntityRepositoryService.GameEntityRepositoryChange -= GameEntityRepositoryService_GameEntityRepositoryChange;
            GameEntityRepositoryService = null;
        }
        HackingService = null;
        GameService = null;
        // Set to null after disposal, so the tracking methods must not run once the program is
        // disposed.
        operationsHackingTargetByEmpireIndex = null;
        if (targetNode != null)
        {
            targetNode.HackingPrograms.Remove(this);
            targetNode.NotifyHackingChanged();
            targetNode = null;
        }
        base.Dispose(disposing);
    }

    protected virtual void BuildSimulationObject()
    {
        var database = Databases.GetDatabase<SimulationDescriptor>(false);
        Game.AssertNotNull(database);
        if (database.TryGetValue(SimulationClass, out SimulationDescriptor result))
        {
            SimulationObject.AddDescriptor(result);
            // The definition's processing power becomes the base allocation, from which
            // FinalProcessingPowerAllocation is computed.
            SetPropertyBaseValue(global::SimulationProperties.HackingProgram.BaseProcessingPowerAllocation, Definition.ProcessingPowerAllocation);
            for (var i = 0; i < Definition.Descriptors.Length; i++)
            {
                SimulationObject.AddDescriptor(Definition.Descriptors[i]);
            }
        }
        else
        {
            Data.LogError("Could not retrieve SimulationDescriptor '{0}'", SimulationClass);
        }
    }

    /// <summary>
    /// Cancels the program when its target entity is removed from the repository.
    /// </summary>
    protected virtual void GameEntityRepositoryService_GameEntityRepositoryChange(object sender, GameEntityRepositoryChangeEventArgs e)
    {
        if (e.Action == GameEntityRepositoryChangeAction.Remove && (GameEntityGUID)e.GameEntityGuid == targetGUID)
        {
            HackingService.CancelHackingProgram(this);
        }
    }

    protected void SetAllocated(bool allocated)
    {
        if (allocated)
        {
            SimulationObject.SetPropertyBaseValue(global::SimulationProperties.HackingProgram.IsAllocated, 1f);
        }
        else
        {
            SimulationObject.SetPropertyBaseValue(global::SimulationProperties.HackingProgram.IsAllocated, 0f);
        }
    }

    /// <summary>
    /// The empire index is used directly as an index into the game's Empires list.
    /// </summary>
    private void ApplyTargetHackerDescriptors(int empireIndex)
    {
        var game = GameService.Game as Game;
        Game.AssertNotNull(game);
        var empire = game.Empires[empireIndex];
        if (CanApplyTargetHackerDescriptors(empire))
        {
            for (var i = 0; i < Definition.TargetHackerDescriptors.Length; i++)
            {
                empire.AddDescriptor(Definition.TargetHackerDescriptors[i], false);
            }
            empire.Refresh(false);
        }
    }

    private void RemoveTargetHackerDescriptors(int empireIndex)
    {
        var game = GameService.Game as Game;
        Game.AssertNotNull(game);
        var empire = game.Empires[empireIndex];
        // Uses the same rule check as application, so removal mirrors exactly what was added.
        if (CanApplyTargetHackerDescriptors(empire))
        {
            for (var i = 0; i < Definition.TargetHackerDescriptors.Length; i++)
            {
                empire.RemoveDescriptor(Definition.TargetHackerDescriptors[i]);
            }
            empire.Refresh(false);
        }
    }

    /// <summary>
    /// Duplicate GUIDs are ignored. For example, if operations A and B of empire 2 arrive, A
    /// applies the descriptors and B only joins the list.
    /// </summary>
    private void RegisterOperationHackingTarget(HackingOperation operation)
    {
        if (!operationsHackingTargetByEmpireIndex.ContainsKey(operation.EmpireIndex))
        {
            operationsHackingTargetByEmpireIndex[operation.EmpireIndex] = new List<GameEntityGUID>();
        }

        if (!operationsHackingTargetByEmpireIndex[operation.EmpireIndex].Contains(operation.GUID))
        {
            operationsHackingTargetByEmpireIndex[operation.EmpireIndex].Add(operation.GUID);
            if (operationsHackingTargetByEmpireIndex[operation.EmpireIndex].Count == 1)
            {
                ApplyTargetHackerDescriptors(operation.EmpireIndex);
            }
        }
    }

    /// <summary>
    /// Continuing the example: when A leaves, one entry remains. When B leaves, the list is empty
    /// and empire 2 loses the descriptors.
    /// </summary>
    private void UnregisterOperationHackingTarget(HackingOperation operation)
    {
        if (operationsHackingTargetByEmpireIndex.ContainsKey(operation.EmpireIndex) && operationsHackingTargetByEmpireIndex[operation.EmpireIndex].Count > 0)
        {
            operationsHackingTargetByEmpireIndex[operation.EmpireIndex].Remove(operation.GUID);
            if (operationsHackingTargetByEmpireIndex[operation.EmpireIndex].Count == 0)
            {
                RemoveTargetHackerDescriptors(operation.EmpireIndex);
            }
        }
    }

    /// <summary>
    /// OnlyMe limits hacker descriptors to the initiator and OnlyOthers excludes the initiator.
    /// Always, and any other value, allows every empire.
    /// </summary>
    private bool CanApplyTargetHackerDescriptors(Empire hackerEmpire)
    {
        switch (Definition.TargetHackerRule)
        {
            case HackingProgramDefinition.TargetHackedDescriptorApplicationRule.OnlyMe:
                return Initiator == hackerEmpire;
            case HackingProgramDefinition.TargetHackedDescriptorApplicationRule.OnlyOthers:
                return Initiator != hackerEmpire;
            case HackingProgramDefinition.TargetHackedDescriptorApplicationRule.Always:
            default:
                return true;
        }
    }
}
