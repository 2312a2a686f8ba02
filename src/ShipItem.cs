/*
 * Represents one ship in a list and reports user actions to a client object through SendMessage.
 * It shows the ship's title, icon, health gauge and role, its mercenary and mothership markers,
 * and its garrison lock state. Bind subscribes to the ship's Refreshed event, so each ship refresh
 * redraws the item and is forwarded to the client. Bind also registers a tutorial key named after
 * the client, and Unbind reverses both steps. The isDragging field pairs drag completion with an
 * accepted drag start. A double-click may open the ship design window, depending on a handler, the
 * design's state and its database definition.
 */
#define ENABLE_DIAGNOSTICS

using System;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using UnityEngine;
using Cyrotor.Unity.Simulation.Advanced;

public class ShipItem : GuiBehaviour
{
    public AgeControlToggle SelectionToggle;
    public AgePrimitiveImage Icon;
    public AgePrimitiveImage RoleIcon;
    public AgePrimitiveImage MercenaryIcon;
    public AgePrimitiveLabel Title;
    public AgePrimitiveImage LifeGauge;
    public AgeTransform ShipLockedInGarrisonGroup;
    public AgePrimitiveLabel ShipLockedInGarrisonRemainingTurns;
    public AgeTransform AttachedMothershipGroup;

    private static readonly StaticString ShipItemLockedInGarrisonFromColonization = "%ShipItemLockedInGarrisonFromColonization";
    private static readonly StaticString ShipItemLockedInGarrisonFromDamage = "%ShipItemLockedInGarrisonFromDamage";
    private static readonly StaticString ShipItemLockedInGarrisonFromSpecialization = "%ShipItemLockedInGarrisonFromSpecialization";

    private GameObject client;

    private bool isDragging;

    private string tutorialKey;

    private IEventService privateEventService;

    public GuiShip GuiShip { get; private set; }

    /// <summary>
    /// Any previous ship is unbound first. This detaches the old Refreshed handler and removes the
    /// old tutorial key before the new ones are added.
    /// </summary>
    public void Bind(GuiShip guiShip, GameObject client = null)
    {
        if (this.GuiShip != null)
        {
            this.Unbind();
        }

        this.GuiShip = guiShip;
        this.client = client;

        if (this.GuiShip != null && this.GuiShip.Ship != null)
        {
            this.GuiShip.Ship.Refreshed += this.Ship_Refreshed;
        }

        // The key is built from the client's name, so a client named Fleet gives Fleet_ShipItem.
        // It is added only while tutorialKey is empty, and Unbind clears it.
        if (client != null && string.IsNullOrEmpty(this.tutorialKey))
        {
            ITutorialManagementService tutorialService = Services.GetService<ITutorialManagementService>();
            Gui.AssertNotNull(tutorialService);

            this.tutorialKey = string.Format("{0}_ShipItem", client.name);
            tutorialService.AddKey(this.tutorialKey);
        }

        this.Refresh();
    }

    public void Unbind()
    {
        if (this.GuiShip != null && this.GuiShip.Ship != null)
        {
            this.GuiShip.Ship.Refreshed -= this.Ship_Refreshed;
        }

        this.AgeTransform.AgeTooltip.ReleaseData();

        this.client = null;
        this.GuiShip = null;

        this.isDragging = false;

        if (!string.IsNullOrEmpty(this.tutorialKey))
        {
            ITutorialManagementService tutorialService = Services.GetService<ITutorialManagementService>();
            Gui.AssertNotNull(tutorialService);

            tutorialService.RemoveKey(this.tutorialKey);
            this.tutorialKey = null;
        }
    }

    /// <summary>
    /// When a handler is attached, its result can choose the alternative double-click path. That
    /// path skips opening the design window unless the design bypasses inspection.
    /// </summary>
    public event Func<bool> OnDoubleClickAlt;

    /// <summary>
    /// Requires a bound GuiShip. It runs from Bind and again each time the ship raises Refreshed.
    /// </summary>
    protected void Refresh()
    {
        this.Title.Text = this.GuiShip.GetFullTitle(this.Title);
        this.Icon.Image = this.GuiShip.GetImage(Gui.ImageSize.Small);

        float health = this.GuiShip.Health;
        float maximumHealth = this.GuiShip.MaximumHealth;

        // Health 30 of 120 gives ratio 0.25 and PercentTop 75. A maximum of 0 sets the ratio to 0
        // and PercentTop to 100 instead of dividing by zero.
        float ratio;

        if (maximumHealth != 0)
        {
            ratio = health / maximumHealth;
        }
        else
        {
            ratio = 0;
        }

        this.LifeGauge.AgeTransform.PercentTop = 100f * (1f - ratio);

        AgeTooltip ageTooltip = this.AgeTransform.AgeTooltip;

        ageTooltip.Class = "Ship";
        ageTooltip.Content = this.GuiShip.Name;
        ageTooltip.Target = this.GuiShip;

        if (!StaticString.IsNullOrEmpty(this.GuiShip.Role))
        {
            this.RoleIcon.Visible = true;

            GuiElement role = Gui.GetGuiElement(this.GuiShip.Role);

            this.RoleIcon.Image = Gui.GetTexture(role, Gui.ImageSize.Small);
            
            AgeTooltip roleIconTooltip = this.RoleIcon.AgeTransform.AgeTooltip;

            roleIconTooltip.Content = role.Description;

            // With a client, the role tooltip is anchored to the client's transform and placed
            // outside its right edge.
            if (this.client != null)
            {
                roleIconTooltip.Anchor = this.client.GetComponent<AgeTransform>();
                roleIconTooltip.AnchorMode = AgeTooltipAnchorMode.HorizontalRightOutVerticalCenterIn;
            }
        }
        else
        {
            this.RoleIcon.Visible = false;
        }

        if (MercenaryIcon != null)
        {
            MercenaryIcon.Visible = this.GuiShip.IsMercenary;
        }

        if (this.AttachedMothershipGroup != null)
        {
            this.AttachedMothershipGroup.Visible = AttachMothershipFleetAction.IsMothershipAttached(this.GuiShip.Ship);
        }

        if (this.ShipLockedInGarrisonGroup != null && this.ShipLockedInGarrisonRemainingTurns != null)
        {
            ShipLockedInGarrisonGroup.Visible = this.GuiShip.Ship.IsLockedInGarrison;

            // The three checks are not exclusive, so the last true one wins: specialization
            // overrides damage, which overrides colonization. When none applies, the tooltip is
            // empty.
            string locaString = string.Empty;

            if (this.GuiShip.IsLockedInGarrisonFromColonization)
            {
                locaString = Gui.Localize(ShipItemLockedInGarrisonFromColonization, GuiShip.ShipDesign.LocalizedName);
            }

            if (this.GuiShip.IsLockedInGarrisonFromDamage)
            {
                locaString = Gui.Localize(ShipItemLockedInGarrisonFromDamage, GuiShip.ShipDesign.LocalizedName);
            }

            if (this.GuiShip.IsLockedInGarrisonFromSpecialization)
            {
                locaString = Gui.Localize(ShipItemLockedInGarrisonFromSpecialization, GuiShip.ShipDesign.LocalizedName);
            }

            DepartmentOfLabour departmentOfLabour = this.GuiShip.Empire.GetAgency<DepartmentOfLabour>();
            LockInGarrisonShipAction action = departmentOfLabour.GetEntityActionByEntityAndType<LockInGarrisonShipAction>(this.GuiShip.Ship);
            // With no lock action, or with 0 or fewer remaining turns, the label is blank. With 3
            // turns it shows 3 followed by the turn tag.
            int remainingTurns = action != null ? action.RemainingTurns : 0;

            ShipLockedInGarrisonRemainingTurns.Text = remainingTurns <= 0 ? string.Empty : string.Format("{0}{1}", remainingTurns, "[turn]");
            ShipLockedInGarrisonGroup.AgeTooltip.Content = locaString;
        }
    }

    private void OnSwitchCb(GameObject obj = null)
    {
        if (this.client != null)
        {
            this.client.SendMessage("OnToggleShipItem", this);
        }
    }

    /// <summary>
    /// Ignored when there is no ship or a mothership is attached. The client is told only when the
    /// toggle is selected, but isDragging is set either way, so the matching completion still runs.
    /// </summary>
    private void OnDragStartedCb(GameObject obj = null)
    {
        if (this.GuiShip == null || AttachMothershipFleetAction.IsMothershipAttached(this.GuiShip.Ship))
        {
            return;
        }

        if (this.SelectionToggle.State && this.client != null)
        {
            this.client.SendMessage("OnDragStarted", this);
        }

        this.isDragging = true;
    }

    private void OnDragCompletedCb(GameObject obj = null)
    {
        // Completion acts only after OnDragStartedCb has accepted a drag and set isDragging.
        if (!this.isDragging)
        {
            return;
        }

        if (AttachMothershipFleetAction.IsMothershipAttached(this.GuiShip.Ship))
        {
            return;
        }

        this.AgeTransform.Alpha = this.previousAlpha;

        if (this.client != null)
        {
            this.client.SendMessage("OnDragCompleted", this);
        }

        this.isDragging = false;
    }

    /// <summary>
    /// Moves the item against the reported offset: an offset of (5, 2) shifts X by -5 and Y by -2.
    /// </summary>
    private void OnDragMovedCb(Vector2 offset)
    {
        this.AgeTransform.X -= offset.x;
        this.AgeTransform.Y -= offset.y;
    }

    private float previousAlpha = 1;

    private void OnDoubleClickCb(GameObject obj)
    {
        // The toggle is selected first, even when no client is set and nothing else happens.
        this.SelectionToggle.State = true;

        if (this.client != null)
        {
            bool useAlt = false;

            if (OnDoubleClickAlt != null)
            {
                useAlt = OnDoubleClickAlt();
            }

            // Hidden or non-editable designs always take the alternative path, whatever the
            // handler returned.
            if (this.GuiShip.ShipDesign.Hidden || !this.GuiShip.ShipDesign.Editable)
            {
                useAlt = true;
            }

            bool bypassInspection = false;
            IDatabase<ShipDesignDefinition> database = Databases.GetDatabase<ShipDesignDefinition>(false);
            ShipDesignDefinition shipDesignDefinition;
            if (database.TryGetValue(this.GuiShip.ShipDesign.DefaultName, out shipDesignDefinition))
            {
                bypassInspection = shipDesignDefinition.InspectionBypass;
            }

            // The window opens on the normal path, or whenever the design's definition bypasses
            // inspection. A design that bypasses inspection is shown read-only, because
            // canBeEdited is then false. For example, a hidden design with InspectionBypass still
            // opens but cannot be edited.
            if (!useAlt || bypassInspection)
            {
                ShipDesignModalWindow window = ((IGuiService) Gui.GuiService).GetWindow<ShipDesignModalWindow>(true);
                GuiShipDesign guiShipDesign = new GuiShipDesign(this.GuiShip.ShipDesign);

                bool canBeEdited = !bypassInspection && this.GuiShip.ShipDesign.CanBeEditedBy(Gui.PlayerEmpire);

                window.Bind(guiShipDesign, canBeEdited);

                ((IGuiService) Gui.GuiService).ShowWindow(window, false);
            }
        }
    }

    /// <summary>
    /// Forwards the event to the client before redrawing, so the client's handler runs ahead of
    /// this item's refresh.
    /// </summary>
    void Ship_Refreshed(object sender)
    {
        if (this.client != null)
        {
            this.client.SendMessageNullable("Ship_Refreshed", sender);
        }

        this.Refresh();
    }
}
