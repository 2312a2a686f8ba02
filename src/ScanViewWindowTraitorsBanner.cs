/*
 * Lists the empires with traitors, the total traitor count and the traitor revenue, and stacks
 * this banner under the hacking banner. A details toggle collapses or expands it, and the toggle
 * state is kept in the application registry. Bind subscribes to the intelligence department and
 * the hacking service, and Unbind unsubscribes from both. Their events only mark the overlay
 * window dirty, while Refresh rebuilds the labels, the empire table and the toggle, then
 * recomputes position and height.
 */
#define ENABLE_DIAGNOSTICS

using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;


public class ScanViewWindowTraitorsBanner : ScanViewWindowSection
{
    public ScanViewWindowHackingBanner HackingBanner;
    public AgeTransform ContentTable;
    public AgeTransform TotalGroup;
    public AgePrimitiveLabel TotalCountLabel;
    public AgePrimitiveLabel TotalRevenueLabel;
    public AgeControlToggle DetailsToggle;
    public AgeTransform ToggleBodyAgeTransform;
    public AgeTransform ToggleTitleAgeTransform;
    public AgeTransform ToggleIconAgeTransform;
    public Transform TraitorsEmpireItemPrefab;
    public AgeTransform TraitorsEmpireTable;

    /// <summary>
    /// Mirrors the registry value ShowScanViewTraitorInfos, which Start, Refresh and the toggle
    /// callback all write.
    /// </summary>
    bool showDetails = true;
    DepartmentOfIntelligence departmentOfIntelligence;
    IHackingService hackingService;
    /// <summary>
    /// This list is cleared and refilled on each Refresh, and it is the source for the empire table
    /// rows.
    /// </summary>
    List<Empire> empiresCache = new List<Empire>();

    public ScanViewWindowTraitorsBanner()
    {
    }

    /// <summary>
    /// This is false while the banner is hidden. Otherwise it reads the target alpha that the
    /// LabelMetaModifier holds for the overlay's current layer. The layer name must appear in
    /// LayerDescriptorNames, and the result is true only when that alpha is above zero.
    /// </summary>
    public bool CanBeDisplayed
    {
        get
        {
            if (!AgeTransform.Visible)
            {
                return false;
            }
            var metaModifier = this.GetComponent<LabelMetaModifier>();

            Gui.AssertNotNull(this.ScanOverlayWindow.CurrentLayerDescriptor);
            var layerIndex = metaModifier.LayerDescriptorNames.IndexOf(this.ScanOverlayWindow.CurrentLayerDescriptor.ToString()); ;
            var canBeDisplayed = (metaModifier.TargetAlphas[layerIndex] > 0);
            return canBeDisplayed;
        }
    }

    /// <summary>
    /// MinHeight and MaxHeight are computed in RefreshPositionAndSize as the collapsed and expanded
    /// heights.
    /// </summary>
    public float MinHeight
    {
        get;
        private set;
    }

    public float MaxHeight
    {
        get;
        private set;
    }

    private ScanOverlayWindow ScanOverlayWindow
    {
        get;
        set;
    }

    public override void Load(GuiWindow client)
    {
        base.Load(client);
        // The cast yields null when the client is not a ScanOverlayWindow, and the event handlers
        // check for that.
        this.ScanOverlayWindow = client as ScanOverlayWindow;
    }

    public override void Unload()
    {
        this.ScanOverlayWindow = null;
        base.Unload();
    }

    public override void Bind(Empire empire)
    {
        base.Bind(empire);

        this.departmentOfIntelligence = empire.GetAgency<DepartmentOfIntelligence>();
        Gui.AssertNotNull(this.departmentOfIntelligence);
        // The handlers subscribed here are removed in Unbind, so the two calls must stay paired.
        this.departmentOfIntelligence.TraitorsCollectionChanged += this.DepartmentOfIntelligence_TraitorsCollectionChanged;

        this.hackingService = Services.GetService<IHackingService>();
        Gui.AssertNotNull(this.hackingService);
        this.hackingService.TraitorsGainsRefreshed += this.HackingService_TraitorsGainsRefreshed;
    }

    public override void Unbind()
    {
        // The null checks let Unbind run even when Bind never reached these subscriptions.
        if (this.departmentOfIntelligence != null)
        {
            this.departmentOfIntelligence.TraitorsCollectionChanged -= this.DepartmentOfIntelligence_TraitorsCollectionChanged;
            this.departmentOfIntelligence = null;
        }

        if (this.hackingService != null)
        {
            this.hackingService.TraitorsGainsRefreshed -= this.HackingService_TraitorsGainsRefreshed;
            this.hackingService = null;
        }

        base.Unbind();
    }

    public override void OnShow(bool instant)
    {
        base.OnShow(instant);
        this.Refresh();
    }

    public override void Refresh()
    {
        base.Refresh();

        // Nothing is drawn until an empire is bound, because the department and the service come
        // from Bind.
        if (this.Empire == null)
        {
            return;
        }

        this.empiresCache.Clear();

        this.departmentOfIntelligence.FillEmpiresWithTraitors(this.empiresCache);

        this.TotalCountLabel.Text = Gui.Localize("%TraitorsBannerTotalCountFormat", Gui.HighlightText(this.departmentOfIntelligence.GetTraitorsCount().ToString()));

        // Takes the first threshold in service order with a positive Count. If there is none, the
        // minimum stays 0.
        int tooltipMinCount = 0;
        foreach (TraitorBonusThresholdDefinition thresholdDefinition in this.hackingService.GetTraitorBonusThresholds())
        {
            if (thresholdDefinition.Count > 0)
            {
                tooltipMinCount = thresholdDefinition.Count;
                break;
            }
        }
        // Revenue is shown only when at least one listed empire reaches that minimum, and an empty
        // list never does.
        bool someoneHasEnoughTreachery = false;
        for (int i = 0; i < this.empiresCache.Count; ++i)
        {
            if (this.departmentOfIntelligence.GetTraitorsCount(this.empiresCache[i]) >= tooltipMinCount)
            {
                someoneHasEnoughTreachery = true;
                break;
            }
        }

        if (someoneHasEnoughTreachery)
        {
            this.TotalRevenueLabel.Visible = true;
            string totalRevenueText = Gui.Localize("%TraitorsBannerTotalRevenueTitle");
            Dictionary<StaticString, float> traitorsGains = this.hackingService.GetTraitorsGains(this.Empire.Index);
            if (traitorsGains != null && traitorsGains.Count > 0)
            {
                foreach (var gain in traitorsGains)
                {
                    // Gains below 0.1 are skipped. If every gain is skipped, the label shows only
                    // the title, without the "%None" text.
                    if (gain.Value < 0.1f) continue;
                    // Values under 10 get one decimal and larger values get none, with floor
                    // rounding. So 4.56 shows with one decimal and 25.7 as 25.
                    totalRevenueText += " " + Gui.FormatAmount(gain.Value, true, Gui.Rounding.Floor, false, (gain.Value < 10f ? 1 : 0)) + " " + Gui.GetSymbolString(gain.Key);
                }
            }
            else
            {
                totalRevenueText += " " + Gui.Localize("%None");
            }
            this.TotalRevenueLabel.Text = totalRevenueText;
        }
        else
        {
            this.TotalRevenueLabel.Visible = false;
        }

        // The group is re-arranged because the revenue label's visibility may have just changed.
        this.TotalGroup.ArrangeChildren(false);

        this.TraitorsEmpireTable.ReserveChildren(this.empiresCache.Count, this.TraitorsEmpireItemPrefab, "TraitorsEmpireItem");
        this.TraitorsEmpireTable.RefreshChildrenIList<Empire>(this.empiresCache, this.RefreshEmpireItem);
        this.TraitorsEmpireTable.ArrangeChildren(false);

        // Reads the registry again here, so a toggle change made elsewhere and saved there is
        // picked up on each Refresh.
        this.showDetails = Cyrotor.Unity.Framework.Application.Registry.GetValue<bool>(GameApplication.Registers.ShowScanViewTraitorInfos, true);

        this.DetailsToggle.State = this.showDetails;
        // The toggle and its icon and title are enabled only when some empire has traitors.
        // Otherwise the body tooltip shows the NoTraitors failure.
        this.DetailsToggle.Enable = (this.empiresCache.Count > 0);
        this.ToggleIconAgeTransform.Enable = this.DetailsToggle.Enable;
        this.ToggleTitleAgeTransform.Enable = this.DetailsToggle.Enable;

        StaticString tooltipContent = (this.empiresCache.Count > 0) ? StaticString.Empty : FailureFlags.NoTraitors;
        this.ToggleBodyAgeTransform.AgeTooltip.Content = Gui.FormatFailure(string.Empty, tooltipContent, null, null, null, Gui.Rounding.None);
        this.DetailsToggle.OnResetInteraction();

        this.RefreshPositionAndSize();

        this.AgeTransform.DirtyPosition = true;
        this.ContentTable.DirtyPosition = true;
    }

    /// <summary>
    /// Arranges the content and then places the banner. It stacks directly under the hacking banner
    /// when that one can be displayed, and otherwise uses its own margins. Next it re-arranges the
    /// content and derives the two heights. Example: toggle body 20, total group 30 and vertical
    /// margin 5 give MinHeight 20 + 30 + 10 = 60.
    /// </summary>
    public void RefreshPositionAndSize()
    {
        this.ContentTable.ArrangeChildren(false);

        Vector2 expectedPosition = new Vector2(AgeTransform.PixelMarginLeft, AgeTransform.PixelMarginTop);
        if (HackingBanner != null && HackingBanner.CanBeDisplayed)
        {
            expectedPosition.x = HackingBanner.AgeTransform.X;
            expectedPosition.y = HackingBanner.AgeTransform.Y + HackingBanner.AgeTransform.Height;
        }
        this.AgeTransform.X = expectedPosition.x;
        this.AgeTransform.Y = expectedPosition.y;
        this.ContentTable.ArrangeChildren(false);

        this.MinHeight = this.ToggleBodyAgeTransform.Height + this.TotalGroup.Height + (this.ContentTable.VerticalMargin * 2);
        this.MaxHeight = ContentTable.Height + this.ToggleBodyAgeTransform.Height;

        AgeModifierItem ageModifierItem;
        // When a Height modifier exists, slot 0 gets MinHeight and slot 1 gets MaxHeight, each
        // divided by the current upscale factor. Without such a modifier, the height is set
        // straight to MaxHeight.
        if (this.AgeTransform.AgeFirstModifierSet.TryGetModifierItem("AgeTransform", "Height", out ageModifierItem))
        {
            ageModifierItem.SetValue(0, MinHeight / AgeUtils.CurrentUpscaleFactor());
            ageModifierItem.SetValue(1, MaxHeight / AgeUtils.CurrentUpscaleFactor());
        }
        else
        {
            AgeTransform.Height = MaxHeight;
        }

        // The first argument is the inverse of showDetails, so the stored toggle state decides
        // where the modifiers are reset to.
        AgeTransform.ResetAllModifiers(!this.showDetails, false, true);
    }

    protected override IEnumerator Start()
    {
        yield return base.Start();

        // The first run writes the default true, so later registry reads find the key.
        if (!Cyrotor.Unity.Framework.Application.Registry.TryGetValue<bool>(GameApplication.Registers.ShowScanViewTraitorInfos, out this.showDetails))
        {
            this.showDetails = true;
            Cyrotor.Unity.Framework.Application.Registry.SetValue<bool>(GameApplication.Registers.ShowScanViewTraitorInfos, this.showDetails);
        }
    }

    private void RefreshEmpireItem(AgeTransform tableItem, Empire empire, int index)
    {
        TraitorBannerEmpireItem empireItem = tableItem.GetComponent<TraitorBannerEmpireItem>();
        if (empireItem != null)
        {
            empireItem.Refresh(this.departmentOfIntelligence, empire);
        }
    }

    /// <summary>
    /// Saves the new toggle state and animates the modifiers on both this banner and its parent. It
    /// then writes the state to the registry so that Refresh keeps it.
    /// </summary>
    private void OnToggleCb(GameObject obj)
    {
        this.showDetails = this.DetailsToggle.State;
        this.AgeTransform.StartAllModifiers(this.DetailsToggle.State);
        this.AgeTransform.Parent.StartAllModifiers(this.DetailsToggle.State);
        Cyrotor.Unity.Framework.Application.Registry.SetValue<bool>(GameApplication.Registers.ShowScanViewTraitorInfos, this.showDetails);
    }

    private void DepartmentOfIntelligence_TraitorsCollectionChanged(object sender, System.ComponentModel.CollectionChangeEventArgs e)
    {
        // The handler only marks the overlay dirty while it is shown, and it does no refresh work
        // itself.
        if (this.ScanOverlayWindow != null && this.ScanOverlayWindow.Shown)
        {
            this.ScanOverlayWindow.Dirty = true;
        }
    }

    private void HackingService_TraitorsGainsRefreshed(object sender, EventArgs e)
    {
        if (this.ScanOverlayWindow != null && this.ScanOverlayWindow.Shown)
        {
            this.ScanOverlayWindow.Dirty = true;
        }
    }
}
