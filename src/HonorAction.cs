/// <summary>
/// An empire-level action that lasts a set number of turns, applying descriptors and zone effects
/// from its definition to one game entity found by GUID. Load restores the typed definition,
/// resolves the target from the entity repository and subscribes to repository changes.
/// ClientInitialize computes EndTurn, chooses which effect kinds apply, applies them and increments
/// the empire's usage counter. ClientBeginTurn terminates the action once the current turn reaches
/// EndTurn, and ClientFinalize removes the effects. Removing the target from the repository cancels
/// the action. EndTurn and the two apply flags are serialized, so a reloaded action removes the
/// same effect kinds it added.
/// </summary>
public class HonorAction : EmpireAction {
    public HonorAction(ulong entityActionID, HonorActionDefinition definition, Empire empire, EntityActionContext context)
            : base(entityActionID, (EmpireActionDefinition)definition, empire, context) {
        this.HonorActionDefinition = definition;
    }
    protected HonorAction() {
    }
    public HonorActionDefinition HonorActionDefinition { get; private set; }

    /// <summary>
    /// Null when the context is not a GUID context; Load reads its GUID, so this action expects a
    /// GUID context.
    /// </summary>
    public EntityActionContext_GUID GUIDContext {
        get { return this.Context as EntityActionContext_GUID; }
    }

    /// <summary>
    /// The protected setter lets subclasses retarget, as the fleet variant does when its ships move
    /// to another fleet.
    /// </summary>
    public IGameEntity TargetEntity { get; protected set; }
    public int EndTurn { get; private set; }
    public override bool SkipSerialization {
        get {
            return false;
        }
    }

    public override void SerializeAttributes(Cyrotor.Serialization.IAttributesSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider) {
        base.SerializeAttributes(serializer, versionProvider);
        // EndTurn and both apply flags are persisted because ClientBeginTurn and RemoveEffects
        // read them after a reload.
        this.EndTurn = serializer.SerializeAttribute<int>("EndTurn", this.EndTurn);
        this.ApplyDescriptorsOnTarget = serializer.SerializeAttribute<bool>("ApplyDescriptorsOnTarget", this.ApplyDescriptorsOnTarget);
        this.ApplyZoneEffectsOnTarget = serializer.SerializeAttribute<bool>("ApplyZoneEffectsOnTarget", this.ApplyZoneEffectsOnTarget);
    }

    public override void SerializeElements(Cyrotor.Serialization.IElementsSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider) {
        base.SerializeElements(serializer, versionProvider);
    }

    /// <summary>
    /// Kept after Load so Release can unsubscribe the same handler; it is null before Load and
    /// after Release.
    /// </summary>
    IGameEntityRepositoryService gameEntityRepositoryService;

    public override bool Load() {
        if (!base.Load()) {
            return false;
        }

        // Restores the typed definition, which the protected constructor leaves unset.
        this.HonorActionDefinition = this.Definition as HonorActionDefinition;

        this.gameEntityRepositoryService = Cyrotor.Unity.Framework.Services.GetService<IGameEntityRepositoryService>();
        Game.AssertNotNull(this.gameEntityRepositoryService);
        this.gameEntityRepositoryService.GameEntityRepositoryChange += this.GameEntityRepositoryService_GameEntityRepositoryChange;

        IGameEntity gameEntity;
        // A missing target trips the assert, and TargetEntity is then left null from the failed
        // lookup.
        bool gameEntityExists = this.gameEntityRepositoryService.TryGetValue(this.GUIDContext.GUID, out gameEntity);
        Game.Assert(gameEntityExists);
        this.TargetEntity = gameEntity;

        return true;
    }

    public override void Release() {
        base.Release();
        // The null check makes a second Release, or a Release after base.Load failed, do nothing
        // here.
        if (this.gameEntityRepositoryService != null) {
            this.gameEntityRepositoryService.GameEntityRepositoryChange -= this.GameEntityRepositoryService_GameEntityRepositoryChange;
            this.gameEntityRepositoryService = null;
        }
    }

    public override void ClientBeginTurn() {
        base.ClientBeginTurn();

        IEndTurnService endTurnService = Cyrotor.Unity.Framework.Services.GetService<IEndTurnService>();
        Game.AssertNotNull(endTurnService);

        int turn = endTurnService.Turn;
        // The check uses >= rather than == so an action whose end turn has already passed still
        // terminates.
        if (turn >= this.EndTurn) {
            this.TerminateAction();
        }
    }

    protected override void ClientInitialize() {
        base.ClientInitialize();

        IEndTurnService endTurnService = Cyrotor.Unity.Framework.Services.GetService<IEndTurnService>();
        if (endTurnService != null) {
            // The duration is scaled by the empire's game speed and rounded up, so 3 turns at a
            // multiplier of 1.5 give 4.5, rounded to 5; without the service EndTurn keeps its
            // earlier value.
            this.EndTurn = endTurnService.Turn + UnityEngine.Mathf.CeilToInt(HonorActionDefinition.Duration * this.Empire.GetPropertyValue(SimulationProperties.Empire.GameSpeedMultiplier));
        }

        this.ApplyZoneEffectsOnTarget = this.HonorActionDefinition.CanApplyZoneEffectOnTarget(this.TargetEntity);
        this.ApplyDescriptorsOnTarget = this.HonorActionDefinition.DescriptorsOnTarget != null && this.HonorActionDefinition.DescriptorsOnTarget.Length > 0;
        // Zone effects take precedence: unless the definition allows both, descriptors are dropped
        // whenever zone effects apply.
        if (this.ApplyZoneEffectsOnTarget && !this.HonorActionDefinition.CumulateTargetDescriptorsAndZoneEffects) {
            this.ApplyDescriptorsOnTarget = false;
        }

        this.ApplyEffects();

        float honorActionsUsageCount = this.Empire.GetPropertyValue(SimulationProperties.Empire.HonorActionsUsageCount);
        // The counter is read and written back one higher, and the empire is then refreshed so
        // values derived from it update.
        this.Empire.SetPropertyBaseValue(SimulationProperties.Empire.HonorActionsUsageCount, honorActionsUsageCount + 1f);
        this.Empire.Refresh(silent: false);
    }

    protected override void ClientFinalize() {
        // The effects are removed before the base finalization runs.
        this.RemoveEffects();
        base.ClientFinalize();
    }

    protected void ApplyEffects() {
        // Descriptors need a wrapper with a live simulation object; any other target is skipped
        // without notice.
        if (this.ApplyDescriptorsOnTarget) {
            var simulationObjectWrapper = this.TargetEntity as Cyrotor.Unity.Simulation.SimulationObjectWrapper;
            if (simulationObjectWrapper != null && simulationObjectWrapper.SimulationObject != null) {
                for (int i = 0; i < this.HonorActionDefinition.DescriptorsOnTarget.Length; i++) {
                    simulationObjectWrapper.AddDescriptor(this.HonorActionDefinition.DescriptorsOnTarget[i], false);
                }

                // A single refresh runs after all descriptors are added rather than one per
                // descriptor.
                simulationObjectWrapper.Refresh(silent: false);
            }
        }

        // Zone effects need a target that provides an effect zone.
        if (this.ApplyZoneEffectsOnTarget) {
            var effectZoneProvider = this.TargetEntity as IEffectZoneProvider;
            if (effectZoneProvider != null) {
                for (int i = 0; i < this.HonorActionDefinition.ZoneEffectsOnTarget.Length; i++) {
                    effectZoneProvider.EffectZone.AddEffect(this.HonorActionDefinition.ZoneEffectsOnTarget[i]);
                }
            }
        }
    }

    public static readonly Cyrotor.StaticString[] ActionDefinitionReferences = new Cyrotor.StaticString[]
    {
        (Cyrotor.StaticString)"HonorActionSystemDefense",
        (Cyrotor.StaticString)"HonorActionFleetFakePower",
        (Cyrotor.StaticString)"HonorActionSystemBonuses",
        (Cyrotor.StaticString)"HonorActionFleetBonuses",
    };

    protected void RemoveEffects() {
        // Reads the same two flags as ApplyEffects, so it removes only the kinds that were added.
        if (this.ApplyDescriptorsOnTarget) {
            var simulationObjectWrapper = this.TargetEntity as Cyrotor.Unity.Simulation.SimulationObjectWrapper;
            if (simulationObjectWrapper != null && simulationObjectWrapper.SimulationObject != null) {
                for (int i = 0; i < this.HonorActionDefinition.DescriptorsOnTarget.Length; i++) {
                    simulationObjectWrapper.RemoveDescriptor(this.HonorActionDefinition.DescriptorsOnTarget[i]);
                }
                simulationObjectWrapper.Refresh(silent: false);
            }
        }

        if (this.ApplyZoneEffectsOnTarget) {
            var effectZoneProvider = this.TargetEntity as IEffectZoneProvider;
            if (effectZoneProvider != null) {
                for (int i = 0; i < this.HonorActionDefinition.ZoneEffectsOnTarget.Length; i++) {
                    effectZoneProvider.EffectZone.RemoveEffect(this.HonorActionDefinition.ZoneEffectsOnTarget[i]);
                }
            }
        }
    }

    void GameEntityRepositoryService_GameEntityRepositoryChange(object sender, GameEntityRepositoryChangeEventArgs e) {
        // Ignores events when there is no GUID context to compare with.
        if (this.GUIDContext == null) {
            return;
        }

        // Only the removal of this action's own target cancels it, and the GUI is not notified;
        // other repository changes are ignored.
        if (e.Action == GameEntityRepositoryChangeAction.Remove && ((GameEntityGUID)e.GameEntityGuid) == this.GUIDContext.GUID) {
            this.CancelAction(notifyGUI: false);
        }
    }

    /// <summary>
    /// Gets the property indicating if the effects of the action should be applied to the target itself.
    /// </summary>
    public bool ApplyZoneEffectsOnTarget { get; private set; }

    /// <summary>
    /// Gets the property indicating if the descriptors of the action should be applied to the target itself.
    /// </summary>
    public bool ApplyDescriptorsOnTarget { get; private set; }
}
