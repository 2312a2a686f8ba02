/// <summary>
/// Action started by a colonized star system in the outpost state that runs from StartTurn to
/// EndTurn. Load subscribes to the system's state and migration-source events and, if a migration
/// flux already exists, adds the definition's descriptors to it. Release removes those descriptors
/// and unsubscribes before the base release runs. ClientInitialize fixes the turn window and
/// announces the start through the event service, and ClientBeginTurn terminates the action once
/// EndTurn is reached. The action is cancelled as soon as the system leaves the outpost state.
/// </summary>
public class OutpostAction : StarSystemAction {
    public OutpostAction(ulong entityActionID, OutpostActionDefinition definition, ColonizedStarSystem initiator, EntityActionContext context)
            : base(entityActionID, (EntityActionDefinition)definition, initiator, context) {
    }
    protected OutpostAction() {
    }

    public override void SerializeAttributes(Cyrotor.Serialization.IAttributesSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider) {
        base.SerializeAttributes(serializer, versionProvider);
        // Both turns are persisted so a reloaded action keeps its window, and ClientBeginTurn
        // compares against the saved EndTurn.
        this.StartTurn = serializer.SerializeAttribute<int>("StartTurn", this.StartTurn);
        this.EndTurn = serializer.SerializeAttribute<int>("EndTurn", this.EndTurn);
    }

    public int StartTurn { get; private set; }

    public int EndTurn { get; private set; }
    public override bool SkipSerialization {
        get {
            return false;
        }
    }

    /// <summary>
    /// Null when the definition is of another type.
    /// </summary>
    public OutpostActionDefinition OutpostActionDefinition { get { return this.Definition as OutpostActionDefinition; } }

    public override void Deserialize(System.IO.BinaryReader reader) {
        base.Deserialize(reader);
    }

    public override void Serialize(System.IO.BinaryWriter writer) {
        base.Serialize(writer);
    }

    public override bool Load() {
        if (!base.Load()) {
            return false;
        }

        Game.AssertNotNull(this.ColonizedStarSystem);
        this.ColonizedStarSystem.OnStarSystemStateChanged += this.ColonizedStarSystem_OnStarSystemStateChanged;
        this.ColonizedStarSystem.OnMigrationSourceChanged += this.ColonizedStarSystem_OnMigrationSourceChanged;

        // Adding the descriptors in Load gives them back to the flux after a reload, which fits
        // the assert that they are not serializable.
        if (this.ColonizedStarSystem.OutpostMigrationFlux != null) {
            this.AddDescriptorsOnMigrationFlux(this.ColonizedStarSystem.OutpostMigrationFlux);
        }

        return true;
    }

    public override void Release() {
        if (this.ColonizedStarSystem != null) {
            if (this.ColonizedStarSystem.OutpostMigrationFlux != null) {
                this.RemoveDescriptorsFromMigrationFlux(this.ColonizedStarSystem.OutpostMigrationFlux);
            }

            this.ColonizedStarSystem.OnStarSystemStateChanged -= this.ColonizedStarSystem_OnStarSystemStateChanged;
            this.ColonizedStarSystem.OnMigrationSourceChanged -= this.ColonizedStarSystem_OnMigrationSourceChanged;
        }

        base.Release();
    }

    public override void ClientBeginTurn() {
        base.ClientBeginTurn();
        IEndTurnService endTurnService = Cyrotor.Unity.Framework.Services.GetService<IEndTurnService>();
        Game.AssertNotNull(endTurnService);

        int turn = endTurnService.Turn;
        if (turn >= this.EndTurn) {
            this.TerminateAction();
        }
    }

    protected override void ClientInitialize() {
        base.ClientInitialize();
        IEndTurnService endTurnService = Cyrotor.Unity.Framework.Services.GetService<IEndTurnService>();
        Game.AssertNotNull(endTurnService);

        this.StartTurn = endTurnService.Turn;
        // The duration comes from the definition for the owning empire; at turn 10 with a duration
        // of 4, StartTurn is 10 and EndTurn is 14.
        this.EndTurn = endTurnService.Turn + this.OutpostActionDefinition.GetDuration(this.ColonizedStarSystem.Empire);

        Cyrotor.Unity.Event.IEventService eventService = Cyrotor.Unity.Framework.Services.GetService<Cyrotor.Unity.Event.IEventService>();
        if (eventService != null) {
            // The event names the system's first colonized planet, so the system is expected to
            // have at least one.
            eventService.Notify(new EventOutpostActionStarted(this.ColonizedStarSystem.Empire, this.ColonizedStarSystem, this.ColonizedStarSystem.PlanetsColonized[0], this.OutpostActionDefinition));
        }
    }

    void AddDescriptorsOnMigrationFlux(OutpostMigrationFlux flux) {
        if (this.OutpostActionDefinition.MigrationFluxSimulationDescriptors != null) {
            for (int i = 0; i < this.OutpostActionDefinition.MigrationFluxSimulationDescriptors.Length; i++) {
                Cyrotor.Unity.Simulation.SimulationDescriptor simulationDescriptor = this.OutpostActionDefinition.MigrationFluxSimulationDescriptors[i];
                // Descriptors must not be serializable, since Load puts them back on every load.
                Game.Assert(!simulationDescriptor.IsSerializable, "{0} should not be serializable.", simulationDescriptor.Name);
                flux.AddDescriptor(simulationDescriptor, silent: false);
            }

            // One refresh runs after all descriptors are added.
            flux.Refresh(silent: false);
        }
    }

    void RemoveDescriptorsFromMigrationFlux(OutpostMigrationFlux flux) {
        if (this.OutpostActionDefinition.MigrationFluxSimulationDescriptors != null) {
            for (int i = 0; i < this.OutpostActionDefinition.MigrationFluxSimulationDescriptors.Length; i++) {
                Cyrotor.Unity.Simulation.SimulationDescriptor simulationDescriptor = this.OutpostActionDefinition.MigrationFluxSimulationDescriptors[i];
                flux.RemoveDescriptor(simulationDescriptor);
            }

            flux.Refresh(silent: false);
        }
    }

    void ColonizedStarSystem_OnStarSystemStateChanged(object sender, StarSystemStateChangedEventArgs e) {
        // Any state other than outpost cancels the action without notifying the GUI.
        if (this.ColonizedStarSystem.State != StarSystemState.Outpost) {
            this.CancelAction(notifyGUI: false);
        }
    }

    void ColonizedStarSystem_OnMigrationSourceChanged(object sender, OutpostMigrationSourceChangedEventArgs e) {
        // When the migration source changes, the current flux, if there is one, receives the
        // descriptors.
        if (this.ColonizedStarSystem.OutpostMigrationFlux != null) {
            this.AddDescriptorsOnMigrationFlux(this.ColonizedStarSystem.OutpostMigrationFlux);
        }
    }
}
