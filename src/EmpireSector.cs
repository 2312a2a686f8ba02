/*
 * Draws one empire's wedge of a radial diplomacy screen, as seen by a watching empire looking at
 * an inspected one. Bind stores both empires and the wedge angles, fetches the foreign affairs
 * agency and the diplomacy services, and looks up any proposed contract and war between the two.
 * It then lays out the arc, faction icon, tribute buttons, pressure gauges and leader card anchor
 * from those angles. Clicks and hovers are passed back to the owning window as named messages,
 * except in god mode, where a click posts debug orders directly. Unbind clears the bound state
 * and, through the ContextualDiplomacyService setter, detaches the handler that Bind attached.
 */
#define ENABLE_DIAGNOSTICS
#pragma warning disable 168
#pragma warning disable 219
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using System;
using UnityEngine;

public class EmpireSector : GuiBehaviour
{
    /// <summary>
    /// Alpha of the whole sector when it is dimmed. EnableDimming compares the current alpha with
    /// this value exactly to skip work it has already done.
    /// </summary>
    public static readonly float DimAlphaFactor = 0.6f;
    /// <summary>
    /// The pressure gauges fill the radial band between the start and end radius, a span of 0.54
    /// that BindGauges scales by the gauge level.
    /// </summary>
    public static readonly float ArcPressureStartRadius = 0.35f;
    public static readonly float ArcPressureEndRadius = 0.89f;
    /// <summary>
    /// Base radius of the leader card anchor. RefreshLeaderCardAnchor shrinks it by up to
    /// HologramPositionDiminishingReturnRatio the farther the wedge sits from 180 degrees.
    /// </summary>
    public static readonly float LeaderCardAnchorRadius = 0.87f;
    public static readonly float HologramSizeDiminishingReturnRatio = 0.35f;
    public static readonly float HologramPositionDiminishingReturnRatio = 0.25f;
    public static readonly float FactionIconRadius = 0.94f;
    public static readonly float FactionSideButtonsOffset = 7.1f;
    /// <summary>
    /// Tribute offsets are degrees added to the wedge midpoint, and they use the faction icon
    /// radius.
    /// </summary>
    public static readonly float WatchingTributeSideOffset = 9.1f;
    public static readonly float InspectedTributeSideOffset = 5f;

    /// <summary>
    /// Thickness of the thin trend marker and how far its animation overshoots the trend band, both
    /// in radius units.
    /// </summary>
    public const float WarExhaustAnimThickness = 0.01f;
    public const float WarExhaustAnimOffset = 0.02f;

    public AgeControlButtonRadial ButtonSector;
    public AgeTransform FactionIconGroup;
    public AgePrimitiveImage FactionIcon;
    public AgePrimitiveArc FactionIconCircle;
    public AgeTransform LeaderCardAnchor;
    public AgePrimitiveSector PositiveGaugeSector;
    public AgePrimitiveSector NegativeGaugeSector;
    public AgePrimitiveSector DiffGaugeSector;
    public AgeControlButtonRadial ButtonRadial;
    public AgeModifierSet DimmingModifierSet;
    public AgeTransform ContextualAlertMarker;
    public GuiHighlightProjectedBaseTarget Highlight;
    public AgeModifierSector GaugeTrendModifierSector;
    public AgePrimitiveSector GaugeTrendSector;

    public TributeItem WatchingTributeItem;
    public TributeItem InspectedTributeItem;

    private DepartmentOfForeignAffairs departmentOfForeignAffairs;
    private IDiplomaticWarRepositoryService diplomaticWarRepositoryService;
    private IDiplomaticContractRepositoryService diplomaticContractRepositoryService;
    private IContextualDiplomacyService privateContextualDiplomacyService;
    private DiplomacyScreen diplomacyScreen;
    private DiplomaticContract proposedContract;
    private WarInstance warInstance;

    private float pressionGaugeLevel;

    /// <summary>
    /// Stays true while the pointer moves between the sector button and either tribute button, so
    /// the sector still counts as hovered.
    /// </summary>
    public bool Hovered
    {
        get
        {
            return ButtonRadial.Hovered || WatchingTributeItem.TributeButton.Hovered || InspectedTributeItem.TributeButton.Hovered;
        }
    }

    public GuiEmpire WatchingGuiEmpire { get; private set; }
    public GuiEmpire InspectedGuiEmpire { get; private set; }

    public float StartAngle { get; private set; }
    public float EndAngle { get; private set; }
    public float CenterAngle { get; private set; }

    public GuiWindow Client { get; private set; }
    public LeaderCard LeaderCard { get; set; }
    public WarInstance WarInstance { get { return this.warInstance; } }
    public bool IsKnown { get; set; }
    /// <summary>
    /// The setter moves the TermAvailabilityChange subscription from the old service to the new
    /// one. This means a second Bind never subscribes twice, and assigning null in Unbind detaches
    /// the handler.
    /// </summary>
    private IContextualDiplomacyService ContextualDiplomacyService
    {
        get
        {
            return this.privateContextualDiplomacyService;
        }
        set
        {
            if (this.privateContextualDiplomacyService != null)
            {
                this.privateContextualDiplomacyService.TermAvailabilityChange -= new EventHandler<EventArgs>(this.ContextualDiplomacyService_TermAvailabilityChange);
            }
            this.privateContextualDiplomacyService = value;
            if (this.privateContextualDiplomacyService != null)
            {
                this.privateContextualDiplomacyService.TermAvailabilityChange += new EventHandler<EventArgs>(this.ContextualDiplomacyService_TermAvailabilityChange);
            }
        }
    }

    /// <summary>
    /// The client must be a DiplomacyScreen, because BindFactionGroup and
    /// RefreshContextualAlertMarker call into it without a null check.
    /// </summary>
    public void Bind(GuiEmpire watchingGuiEmpire, GuiEmpire inspectedGuiEmpire, float startAngle, float endAngle, GuiWindow client)
    {
        this.WatchingGuiEmpire = watchingGuiEmpire;
        this.InspectedGuiEmpire = inspectedGuiEmpire;
        this.StartAngle = startAngle;
        this.EndAngle = endAngle;
        // Example: angles 90 and 150 give a midpoint of 120, so CenterAngle is 60. A wedge centred
        // on 180 gives 0.
        this.CenterAngle = Mathf.Abs(this.StartAngle + (this.EndAngle - this.StartAngle) * 0.5f - 180f);
        this.Client = client;
        this.diplomacyScreen = this.Client as DiplomacyScreen;

        departmentOfForeignAffairs = WatchingGuiEmpire.Empire.GetAgency<DepartmentOfForeignAffairs>();
        diplomaticContractRepositoryService = Services.GetService<IDiplomaticContractRepositoryService>();
        diplomaticWarRepositoryService = Services.GetService<IDiplomaticWarRepositoryService>();
        this.ContextualDiplomacyService = Services.GetService<IContextualDiplomacyService>();
        diplomaticContractRepositoryService.TryGetProposedDiplomaticContract(WatchingGuiEmpire.Empire, InspectedGuiEmpire.Empire, out proposedContract);
        diplomaticWarRepositoryService.TryGetWarInstanceOpposingEmpires(WatchingGuiEmpire.Empire, InspectedGuiEmpire.Empire, out warInstance);

        // The inspected empire must be known both to the watching empire and to the local player;
        // otherwise BindGauges hides every gauge.
        this.IsKnown = GuiEmpire.IsKnownByLookingPlayer(this.InspectedGuiEmpire.Empire, this.WatchingGuiEmpire.Empire) && GuiEmpire.IsKnownByLookingPlayer(this.InspectedGuiEmpire.Empire, Gui.PlayerEmpire);

        // These steps run after the services and IsKnown are set, because BindFactionGroup and
        // BindGauges read them.
        this.BindArcs();
        this.BindFactionGroup();
        this.BindTributeItem();
        this.BindGauges();
        this.RefreshLeaderCardAnchor();
        this.RefreshPressureColors();

        if (this.Highlight != null)
            this.Highlight.Specify(inspectedGuiEmpire.LocalizedName);
    }

    public void Unbind()
    {
        if (Highlight != null)
            this.Highlight.Unregister();
        this.WatchingGuiEmpire = null;
        this.InspectedGuiEmpire = null;
        this.Client = null;
        this.diplomacyScreen = null;
        this.ContextualDiplomacyService = null;
        this.diplomaticContractRepositoryService = null;
        this.diplomaticWarRepositoryService = null;
        this.proposedContract = null;
        this.warInstance = null;
    }

    public void BindLeaderCard(LeaderCard leaderCard)
    {
        this.LeaderCard = leaderCard;
    }

    /// <summary>
    /// Does nothing if the alpha already equals the dim value. Otherwise it sets the alpha at once
    /// or animates it. Because the comparison is exact, a call made while an animation is running
    /// starts a new animation toward the same target.
    /// </summary>
    public void EnableDimming(bool instant = false)
    {
        if (this.AgeTransform.Alpha != EmpireSector.DimAlphaFactor)
        {
            if (instant)
            {
                this.AgeTransform.Alpha = EmpireSector.DimAlphaFactor;
            }
            else
            {
                this.DimmingModifierSet.AnimateTo("AgeTransform", "Alpha", EmpireSector.DimAlphaFactor);
            }
        }
    }

    public void DisableDimming(bool instant = false)
    {
        if (this.AgeTransform.Alpha != 1f)
        {
            if (instant)
            {
                this.AgeTransform.Alpha = 1f;
            }
            else
            {
                this.DimmingModifierSet.AnimateTo("AgeTransform", "Alpha", 1f);
            }
        }
    }

    private void BindArcs()
    {
        this.ButtonSector.ReferenceSector.MinAngle = this.StartAngle;
        this.ButtonSector.ReferenceSector.MaxAngle = this.EndAngle;
    }

    private void BindFactionGroup()
    {
        // Angles 90 and 150 put the icon group at 120 degrees, radius 0.94. The group is enabled
        // only when the screen allows negotiation with this sector.
        this.FactionIconGroup.SetPolarCoordinates((this.StartAngle + this.EndAngle) * 0.5f, EmpireSector.FactionIconRadius, false);
        this.FactionIcon.Image = this.InspectedGuiEmpire.GetImageTexture(Gui.ImageSize.Medium, this.WatchingGuiEmpire.Empire);
        this.FactionIcon.TintColor = this.InspectedGuiEmpire.Color;
        this.FactionIconCircle.TintColor = this.InspectedGuiEmpire.Color;
        this.FactionIconGroup.Enable = this.diplomacyScreen.CanNegotiateWith(this);
        this.RefreshContextualAlertMarker();
    }

    private void BindTributeItem()
    {
        this.WatchingTributeItem.Bind(this, this.WatchingGuiEmpire.Empire, this.InspectedGuiEmpire.Empire, "TributeGive");
        this.InspectedTributeItem.Bind(this, this.InspectedGuiEmpire.Empire, this.WatchingGuiEmpire.Empire, "TributeTake");

        // With a midpoint of 120, the watching item sits at 129.1 degrees and the inspected item
        // at 125.
        this.WatchingTributeItem.AgeTransform.SetPolarCoordinates((this.StartAngle + this.EndAngle) * 0.5f + EmpireSector.WatchingTributeSideOffset, EmpireSector.FactionIconRadius, false);
        this.InspectedTributeItem.AgeTransform.SetPolarCoordinates((this.StartAngle + this.EndAngle) * 0.5f + EmpireSector.InspectedTributeSideOffset, EmpireSector.FactionIconRadius, false);
    }

    /// <summary>
    /// The marker is hidden by default. It shows only when negotiation is possible and either a
    /// truce can be forced on the inspected empire or new terms are available. It is also rerun
    /// each time the service raises TermAvailabilityChange.
    /// </summary>
    private void RefreshContextualAlertMarker()
    {
        this.ContextualAlertMarker.Visible = false;
        if (this.diplomacyScreen.CanNegotiateWith(this))
        {
            this.ContextualAlertMarker.Visible = departmentOfForeignAffairs.CanForceTruce(InspectedGuiEmpire.Empire, null) || this.ContextualDiplomacyService.HasNewlyAvailableTermsWithEmpire(WatchingGuiEmpire.Empire, InspectedGuiEmpire.Empire);
        }
    }

    private void BindGauges()
    {
        // For an unknown or eliminated empire, all four gauge sectors are hidden and no radii are
        // computed.
        if (!IsKnown || this.InspectedGuiEmpire.Empire.HasBeenEliminated)
        {
            this.PositiveGaugeSector.AgeTransform.Visible = false;
            this.NegativeGaugeSector.AgeTransform.Visible = false;
            this.DiffGaugeSector.AgeTransform.Visible = false;
            this.GaugeTrendSector.AgeTransform.Visible = false;
            return;
        }

        this.PositiveGaugeSector.MinAngle = this.StartAngle;
        this.PositiveGaugeSector.MaxAngle = this.EndAngle;
        this.NegativeGaugeSector.MinAngle = this.StartAngle;
        this.NegativeGaugeSector.MaxAngle = this.EndAngle;
        this.DiffGaugeSector.MinAngle = this.StartAngle;
        this.DiffGaugeSector.MaxAngle = this.EndAngle;
        this.GaugeTrendSector.MinAngle = this.StartAngle;
        this.GaugeTrendSector.MaxAngle = this.EndAngle;

        // Maps a gauge level of -1 to 0, 0 to 0.5 and 1 to 1. The trend is added to this value
        // before clamping.
        float gaugeLevel = (WatchingGuiEmpire.GetDiplomaticGaugeLevelWith(InspectedGuiEmpire.Empire) + 1f) * 0.5f;
        float gaugeTrend = WatchingGuiEmpire.GetDiplomaticGaugeTrendWith(InspectedGuiEmpire.Empire);
        float pressureRange = EmpireSector.ArcPressureEndRadius - EmpireSector.ArcPressureStartRadius;
        this.PositiveGaugeSector.MinRadius = EmpireSector.ArcPressureStartRadius;
        // Example: a level of 0.2 gives 0.6, and a trend of 0.1 raises it to 0.7, so MaxRadius is
        // 0.35 + 0.54 * 0.7 = 0.728. A sector with equal radii is hidden.
        this.PositiveGaugeSector.MaxRadius = this.PositiveGaugeSector.MinRadius + pressureRange * Mathf.Clamp01(gaugeLevel + gaugeTrend);
        this.PositiveGaugeSector.AgeTransform.Visible = this.PositiveGaugeSector.MinRadius != this.PositiveGaugeSector.MaxRadius;
        // The negative band fills the rest of the range up to 0.89, so the two bands always meet;
        // in the example above it runs from 0.728 to 0.89.
        this.NegativeGaugeSector.MinRadius = this.PositiveGaugeSector.MaxRadius;
        this.NegativeGaugeSector.MaxRadius = EmpireSector.ArcPressureEndRadius;
        this.NegativeGaugeSector.AgeTransform.Visible = this.NegativeGaugeSector.MinRadius != this.NegativeGaugeSector.MaxRadius;

        // The diff band marks the share of the gauge that comes from the trend. For a positive
        // trend it ends at the positive band's outer edge and reaches back by range times trend,
        // never below 0.35; in the example that is 0.674 to 0.728. For a negative trend it starts
        // at the negative band's inner edge and reaches outward, capped at 0.89.
        if (gaugeTrend > 0f)
        {
            this.DiffGaugeSector.AgeTransform.Visible = true;
            this.DiffGaugeSector.MinRadius = Mathf.Max(this.PositiveGaugeSector.MinRadius, this.PositiveGaugeSector.MaxRadius - pressureRange * gaugeTrend);
            this.DiffGaugeSector.MaxRadius = this.PositiveGaugeSector.MaxRadius;
        }
        else if (gaugeTrend < 0f)
        {
            this.DiffGaugeSector.AgeTransform.Visible = true;
            this.DiffGaugeSector.MinRadius = this.NegativeGaugeSector.MinRadius;
            this.DiffGaugeSector.MaxRadius = Mathf.Min(this.NegativeGaugeSector.MaxRadius, this.NegativeGaugeSector.MinRadius + pressureRange * Mathf.Abs(gaugeTrend));
        }
        else
        {
            this.DiffGaugeSector.AgeTransform.Visible = false;
        }
        // A zero trend hides the marker and disables its animation modifier.
        this.GaugeTrendSector.AgeTransform.Visible = (gaugeTrend != 0);
        this.GaugeTrendModifierSector.enabled = (gaugeTrend != 0);

        if (this.GaugeTrendSector.AgeTransform.Visible)
        {
            // The marker is 0.01 thick. It sits at the diff band's inner edge for a positive trend
            // (0.674 to 0.684 in the example) and at its outer edge for a negative one.
            this.GaugeTrendSector.MinRadius = gaugeTrend > 0 ? this.DiffGaugeSector.MinRadius : this.DiffGaugeSector.MaxRadius - EmpireSector.WarExhaustAnimThickness;
            this.GaugeTrendSector.MaxRadius = gaugeTrend > 0 ? this.DiffGaugeSector.MinRadius + EmpireSector.WarExhaustAnimThickness : this.DiffGaugeSector.MaxRadius;
            this.GaugeTrendSector.TintColor = gaugeTrend > 0 ? this.PositiveGaugeSector.TintColor : this.NegativeGaugeSector.TintColor;
        }
        if (this.GaugeTrendModifierSector.enabled)
        {
            // The animation starts as a zero-width band at the marker's edge and ends as a 0.01
            // band just past the far side of the diff band. In the positive example it runs from
            // 0.674 out to 0.738 through 0.748; a negative trend sweeps inward in the same way.
            this.GaugeTrendModifierSector.StartMinRadius = gaugeTrend > 0 ? GaugeTrendSector.MinRadius : GaugeTrendSector.MaxRadius;
            this.GaugeTrendModifierSector.StartMaxRadius = gaugeTrend > 0 ? GaugeTrendSector.MinRadius : GaugeTrendSector.MaxRadius;
            this.GaugeTrendModifierSector.EndMinRadius = gaugeTrend > 0 ? this.DiffGaugeSector.MaxRadius - WarExhaustAnimThickness + WarExhaustAnimOffset : this.DiffGaugeSector.MinRadius - WarExhaustAnimOffset;
            this.GaugeTrendModifierSector.EndMaxRadius = gaugeTrend > 0 ? this.DiffGaugeSector.MaxRadius + WarExhaustAnimOffset : this.DiffGaugeSector.MinRadius + WarExhaustAnimThickness - WarExhaustAnimOffset;
        }
    }

    private void RefreshLeaderCardAnchor()
    {
        // Example: a CenterAngle of 60 gives 1 - 60/180 * 0.25 ≈ 0.917, so the radius is about
        // 0.80. A CenterAngle of 180 gives 0.75, a radius of about 0.65.
        float anchorMagnitude = 1f - this.CenterAngle / 180f * EmpireSector.HologramPositionDiminishingReturnRatio;
        this.LeaderCardAnchor.SetPolarCoordinates((this.StartAngle + this.EndAngle) * 0.5f, EmpireSector.LeaderCardAnchorRadius * anchorMagnitude, false);
    }

    private void RefreshPressureColors()
    {
        this.PositiveGaugeSector.TintColor = DiplomacyScreen.GetPressureColor(this.WatchingGuiEmpire, this.InspectedGuiEmpire, true);
        this.NegativeGaugeSector.TintColor = DiplomacyScreen.GetPressureColor(this.WatchingGuiEmpire, this.InspectedGuiEmpire, false);
    }

    /// <summary>
    /// In god mode a click posts orders with a fixed amount of 15. During a war (which uses the
    /// WarInstance found in Bind), Shift transfers war points to the inspected empire with Control
    /// held, or to the watching one without it. Without Shift, the click moves war exhaust to the
    /// war role of the watching empire with Control, or of the inspected one without it. Outside a
    /// war it adds diplomatic pressure, and Control swaps the order of the two empire indexes.
    /// Afterwards the screen is marked dirty.
    /// </summary>
    private void OnClickSectorCb(GameObject obj = null)
    {
        if (GodGalaxyCursor.IsGuiInGodMode())
        {
            DiplomaticRelation diplomaticRelation = departmentOfForeignAffairs.GetDiplomaticRelation(InspectedGuiEmpire.Empire);
            Empire targetedEmpire = Input.IsControlKeyDown() ? InspectedGuiEmpire.Empire : WatchingGuiEmpire.Empire;
            if (diplomaticRelation.State.IsWarState)
            {
                if (Input.IsShiftKeyDown())
                {
                    OrderTransferWarPoints order = new OrderTransferWarPoints(this.WarInstance.GUID, targetedEmpire.Index, 15f, StaticString.Empty);
                    Gui.GetActivePlayerController().PostOrder(order);
                }
                else
                {
                    WarGroup.Role gainingWarExhaustRole = Input.IsControlKeyDown() ? this.WarInstance.GetRole(WatchingGuiEmpire.Empire) : this.WarInstance.GetRole(InspectedGuiEmpire.Empire);
                    OrderTransferWarExhaust order = new OrderTransferWarExhaust(this.WarInstance.GUID, 15f, gainingWarExhaustRole);
                    Gui.GetActivePlayerController().PostOrder(order);
                }
            }
            else
            {
                Empire targetMemberEmpire = Input.IsControlKeyDown() ? WatchingGuiEmpire.Empire : InspectedGuiEmpire.Empire;
                var addPressureOrder = new OrderAddDiplomaticPressure(targetedEmpire.Index, targetMemberEmpire.Index, 15f);
                Gui.GetActivePlayerController().PostOrder(addPressureOrder);
            }
            this.diplomacyScreen.Dirty = true;
        }
        else if (this.Client != null)
        {
            // Unity SendMessage calls the window's OnClickEmpireSector with this sector as its
            // argument.
            this.Client.SendMessage("OnClickEmpireSector", this);
        }
    }

    private void OnMouseEnterCb(GameObject obj = null)
    {
        if (this.Client != null)
        {
            this.Client.SendMessage("OnHoverEmpireSector", this);
        }
    }

    private void OnMouseLeaveCb(GameObject obj = null)
    {
        if (this.Client != null)
        {
            this.Client.SendMessage("OnLeaveEmpireSector", this);
        }
    }

    /// <summary>
    /// Hovering a tribute item also counts as hovering the sector. LeaderCard must be set through
    /// BindLeaderCard beforehand, because it is used without a null check.
    /// </summary>
    private void OnTributeItemEnter(TributeItem tributeItem)
    {
        if (this.Client != null)
        {
            this.Client.SendMessage("OnHoverEmpireSector", this);
        }
        this.LeaderCard.ShowTribute(tributeItem);
    }

    private void OnTributeItemLeave()
    {
        if (this.Client != null)
        {
            this.Client.SendMessage("OnLeaveEmpireSector", this);
        }
        this.LeaderCard.HideTribute();
    }

    private void ContextualDiplomacyService_TermAvailabilityChange(object sender, EventArgs e)
    {
        this.RefreshContextualAlertMarker();
    }
}
