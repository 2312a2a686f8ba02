/// <summary>
/// Honor action that follows a fleet rather than a fixed entity. After the base Load resolves the
/// target, it subscribes to the fleet's empire-change and last-ship-transfer events, and Release
/// unsubscribes from both. If the fleet passes to another empire, the action is cancelled. If the
/// fleet's last ship is transferred to another fleet, the action moves to that fleet: it stores the
/// new GUID, removes the effects from the old target, reapplies them on the new one and moves both
/// event subscriptions over.
/// </summary>
public class HonorActionOnFleet : HonorAction {
    public HonorActionOnFleet(ulong entityActionID, HonorActionDefinition definition, Empire empire, EntityActionContext context)
                : base(entityActionID, definition, empire, context) {
    }

    protected HonorActionOnFleet() {
    }

    public override bool Load() {
        if (!base.Load()) {
            return false;
        }

        this.TargetFleet = this.TargetEntity as Fleet;
        Game.AssertNotNull(this.TargetFleet);
        this.TargetFleet.EmpireChanged += new System.EventHandler<System.EventArgs>(this.TargetFleet_EmpireChanged);
        this.TargetFleet.LastShipTransferredToFleet += new System.EventHandler<FleetEventArgs>(this.TargetFleet_LastShipTransferredToFleet);

        return true;
    }

    public override void Release() {
        if (this.TargetFleet != null) {
            this.TargetFleet.EmpireChanged -= new System.EventHandler<System.EventArgs>(this.TargetFleet_EmpireChanged);
            this.TargetFleet.LastShipTransferredToFleet -= new System.EventHandler<FleetEventArgs>(this.TargetFleet_LastShipTransferredToFleet);
            this.TargetFleet = null;
        }
        base.Release();
    }

    /// <summary>
    /// Gets the targeted <see cref="Fleet" />.
    /// </summary>
    public Fleet TargetFleet { get; private set; }

    void TargetFleet_EmpireChanged(object sender, System.EventArgs e) {
        if (this.TargetFleet.Empire != this.Empire) {
            this.CancelAction(notifyGUI: false);
        }
    }

    void TargetFleet_LastShipTransferredToFleet(object sender, FleetEventArgs e) {
        Fleet fleet = e.Fleet;
        Game.AssertNotNull(fleet);

        // Updating the GUID first points the base class's repository removal check at the new
        // fleet.
        this.GUIDContext.SetGUID(fleet.GUID);

        // The effects are removed while TargetEntity still refers to the old fleet, since
        // RemoveEffects acts on TargetEntity.
        this.RemoveEffects();
        this.TargetEntity = fleet;
        this.ApplyEffects();

        // Handlers are detached while TargetFleet is still the old fleet, because the detach goes
        // through TargetFleet.
        this.TargetFleet.EmpireChanged -= new System.EventHandler<System.EventArgs>(this.TargetFleet_EmpireChanged);
        this.TargetFleet.LastShipTransferredToFleet -= new System.EventHandler<FleetEventArgs>(this.TargetFleet_LastShipTransferredToFleet);
        this.TargetFleet = fleet;
        this.TargetFleet.EmpireChanged += new System.EventHandler<System.EventArgs>(this.TargetFleet_EmpireChanged);
        this.TargetFleet.LastShipTransferredToFleet += new System.EventHandler<FleetEventArgs>(this.TargetFleet_LastShipTransferredToFleet);
    }
}
