/// <summary>
/// Honor action whose target must be a colonized star system. After the base Load resolves the
/// target, it casts the target and listens for the system's state changes; Release unsubscribes
/// before the base release runs. On each state change the definition re-checks the target, and if
/// the system no longer qualifies the action is cancelled without notifying the GUI.
/// </summary>
public class HonorActionOnColonizedStarSystem : HonorAction {

    public HonorActionOnColonizedStarSystem(ulong entityActionID, HonorActionDefinition definition, Empire empire, EntityActionContext context)
            : base(entityActionID, definition, empire, context) {
    }

    protected HonorActionOnColonizedStarSystem() {
    }

    public override bool Load() {
        if (!base.Load()) {
            return false;
        }

        this.TargetColonizedStarSystem = this.TargetEntity as ColonizedStarSystem;
        Game.AssertNotNull(this.TargetColonizedStarSystem);
        this.TargetColonizedStarSystem.OnStarSystemStateChanged += this.TargetColonizedStarSystem_OnStarSystemStateChanged;

        return true;
    }

    public override void Release() {
        if (this.TargetColonizedStarSystem != null) {
            this.TargetColonizedStarSystem.OnStarSystemStateChanged -= this.TargetColonizedStarSystem_OnStarSystemStateChanged;
            this.TargetColonizedStarSystem = null;
        }

        base.Release();
    }

    /// <summary>
    /// Gets the targeted <see cref="ColonizedStarSystem" />.
    /// </summary>
    public ColonizedStarSystem TargetColonizedStarSystem { get; private set; }

    void TargetColonizedStarSystem_OnStarSystemStateChanged(object sender, StarSystemStateChangedEventArgs e) {
        // With no context the event is ignored.
        if (this.Context == null) {
            return;
        }

        if (!this.HonorActionDefinition.CheckTarget(this.TargetColonizedStarSystem, null)) {
            this.CancelAction(notifyGUI: false);
        }
    }
}
