/*
 * Drives the modal window where the player compares the current government with the others and
 * asks for a change. The Senate and EndTurnService setters subscribe to the senate, treasury and
 * end-turn events and unsubscribe from them; every handler only sets Dirty, so the work happens in
 * Refresh. Refresh redraws the money, influence and happiness labels and rebuilds the active and
 * available government items. It then decides whether the validate button is enabled and what its
 * tooltip says. Clicking an item stores selectedGovernment and refreshes at once, and validating
 * posts an OrderSwapGovernment order and closes the window.
 */
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using UnityEngine;
using Cyrotor.Extensions;

#pragma warning disable 649

public class GovernmentModalWindow : GuiModalWindow
{
    public GovernmentItem ActiveGovernmentItem;

    public AgeTransform AvailableGovernmentsContainer;

    public AgeTransform AvailableGovernmentsTable;

    public AgeTransform ActiveGovernmentTitle;

    public AgeTransform NextGovernmentTitle;

    public AgeTransform GovernmentSelectionGroup;

    public AgePrimitiveLabel AnarchyTitleLabel;

    public AgeTransform ValidateButton;

    public AgeControlButton ValidateControlButton;

    public AgePrimitiveLabel ValidateTitle;

    public AgeTransform AnarchyDurationGroup;

    public AgePrimitiveLabel AnarchyDurationTitle;

    public AgePrimitiveLabel AnarchyDurationValue;

    public AgePrimitiveLabel EmpireMoneyLabel;

    public AgePrimitiveLabel EmpirePointLabel;

    public AgeTransform EmpireHappinessGroup;

    public AgePrimitiveLabel EmpireHappinessLabel;

    public Transform GovernmentItemPrefab;

    /// <summary>
    /// Tooltip text for the validate button once a government is selected; it is used as is, or as
    /// the template passed to Gui.FormatFailure.
    /// </summary>
    public static string GovernmentChangeValidateDescription = "%GovernmentChangeValidateDescription";

    /// <summary>
    /// Static, so every instance of this window shares it; Senate.CanChangeGovernment fills it by
    /// ref, and Refresh reads only its first entry.
    /// </summary>
    private static List<StaticString> failureFlags = new List<StaticString>();

    private readonly List<GuiGovernment> availableGovernments = new List<GuiGovernment>();

    /// <summary>
    /// Stays null when Load finds no election action database, and that null is passed on to every
    /// GovernmentItem.Bind call.
    /// </summary>
    private ElectionActionDefinition[] electionActionDefinitions;

    private Senate privateSenate;

    private GuiGovernment activeGovernment;

    /// <summary>
    /// The government the player clicked; it is cleared each time the window opens, and the
    /// validate path needs it to be non-null.
    /// </summary>
    private GuiGovernment selectedGovernment;

    private DepartmentOfTheTreasury departmentOfTheTreasury;

    private DepartmentOfDomesticAffairs departmentOfDomesticAffairs;

    private GuiSimulationProperty guiSimPropertyNetEmpireMoney;

    private GuiSimulationProperty guiSimPropertyNetEmpirePoint;

    /// <summary>
    /// Height shared by every available item after layout, so the whole row has even heights.
    /// </summary>
    private float tallestItemHeight;

    /// <summary>
    /// Largest effects-panel height seen while binding; every item's effects panel is then
    /// stretched to it.
    /// </summary>
    private float tallestEffectsHeight;

    private IEndTurnService privateEndTurnService;
    public Empire InspectedEmpire { get; private set; }

    /// <summary>
    /// Setting this moves every event subscription from the old senate and its empire's treasury to
    /// the new one, and fetches the new empire's treasury and domestic affairs agencies again.
    /// Assigning null only detaches the handlers and clears both agency fields.
    /// </summary>
    private Senate Senate
    {
        get
        {
            return this.privateSenate;
        }
        set
        {
            if (this.privateSenate != null)
            {
                this.privateSenate.OnGovernmentChanged -= this.Senate_OnGovernmentChanged;
                this.privateSenate.DescriptorCollectionChanged -= this.Senate_DescriptorCollectionChanged;
                this.privateSenate.Refreshed -= this.Senate_Refreshed;
                // The treasury handlers are detached here, inside the old-senate branch, because
                // the treasury field is tied to whichever senate was bound before.
                if (departmentOfTheTreasury != null)
                {
                    this.departmentOfTheTreasury.ResourcePropertyChange -= this.DepartmentOfTheTreasury_ResourcePropertyChange;
                    this.departmentOfTheTreasury.ResourceCollectionPassEnded -= this.DepartmentOfTheTreasury_ResourceCollectionPassEnded;
                }
                this.departmentOfTheTreasury = null;
                this.departmentOfDomesticAffairs = null;
            }
            this.privateSenate = value;
            if (this.privateSenate != null)
            {
                this.privateSenate.OnGovernmentChanged += Senate_OnGovernmentChanged;
                this.privateSenate.DescriptorCollectionChanged += Senate_DescriptorCollectionChanged;
                this.privateSenate.Refreshed += Senate_Refreshed;
                this.departmentOfTheTreasury = this.privateSenate.Empire.GetAgency<DepartmentOfTheTreasury>();
                Gui.AssertNotNull(this.departmentOfTheTreasury);
                this.departmentOfDomesticAffairs = this.privateSenate.Empire.GetAgency<DepartmentOfDomesticAffairs>();
                if (this.departmentOfTheTreasury != null)
                {
                    this.departmentOfTheTreasury.ResourcePropertyChange += this.DepartmentOfTheTreasury_ResourcePropertyChange;
                    this.departmentOfTheTreasury.ResourceCollectionPassEnded += this.DepartmentOfTheTreasury_ResourceCollectionPassEnded;
                }
            }
        }
    }

    /// <summary>
    /// Holds the end-turn subscription for as long as the window is shown: OnBeginShow sets it and
    /// OnEndHide clears it.
    /// </summary>
    private IEndTurnService EndTurnService
    {
        get
        {
            return this.privateEndTurnService;
        }
        set
        {
            if (this.privateEndTurnService != null)
            {
                this.privateEndTurnService.GameClientStateChange -= this.EndTurnService_GameClientStateChange;
            }
            this.privateEndTurnService = value;
            if (this.privateEndTurnService != null)
            {
                this.privateEndTurnService.GameClientStateChange += this.EndTurnService_GameClientStateChange;
            }
        }
    }

    /// <summary>
    /// Runs the base load first, then caches the election action definitions if that database
    /// exists. It also creates the wrappers that track net money and net influence for the banner
    /// labels.
    /// </summary>
    protected override IEnumerator Load()
    {
        yield return base.Load();
        IDatabase<ElectionActionDefinition> electionActionDefinitionsDatabase = Databases.GetDatabase<ElectionActionDefinition>(false);
        if (electionActionDefinitionsDatabase != null)
        {
            this.electionActionDefinitions = electionActionDefinitionsDatabase.GetValues();
        }
        guiSimPropertyNetEmpireMoney = new GuiSimulationProperty(SimulationProperties.Empire.NetEmpireMoney);
        guiSimPropertyNetEmpirePoint = new GuiSimulationProperty(SimulationProperties.Empire.NetEmpireEmpirePoint);
    }
    
    protected override void Unload()
    {
        this.electionActionDefinitions = null;
        base.Unload();
    }

    /// <summary>
    /// Clears any earlier selection so the window opens with nothing picked. It then refreshes at
    /// once and also marks the window dirty, which queues one more refresh.
    /// </summary>
    protected override void OnBeginShow(bool instant)
    {
        base.OnBeginShow(instant);
        this.EndTurnService = Services.GetService<IEndTurnService>();
        this.selectedGovernment = null;
        this.RefreshNow();
        this.Dirty = true;
    }

    protected override void OnEndHide()
    {
        this.EndTurnService = null;
        base.OnEndHide();
    }

    /// <summary>
    /// Rebuilds the whole window from the bound senate and InspectedEmpire, so both must be set
    /// before the window is shown.
    /// </summary>
    protected override void Refresh()
    {
        base.Refresh();

        EmpireBanner.RefreshEmpireMoneyLabel(this.guiSimPropertyNetEmpireMoney, this.EmpireMoneyLabel, this.InspectedEmpire, false, false, true);
        EmpireBanner.RefreshEmpirePointLabel(this.guiSimPropertyNetEmpirePoint, this.EmpirePointLabel, this.InspectedEmpire, false);

        // Happiness is shown only for empires that cannot use honor; for those, the tooltip is
        // bound to a GuiHappiness built for the inspected empire cast to MajorEmpire.
        if (!InspectedEmpire.CanUseHonor)
        {
            EmpireHappinessGroup.Visible = true;
            // ToString(0) formats the happiness value with no decimal places.
            this.EmpireHappinessLabel.Text = this.Senate.Empire.GetPropertyValue(SimulationProperties.Empire.Happiness).ToString(0);
            AgeTooltip ageTooltip = this.EmpireHappinessLabel.AgeTransform.Parent.AgeTooltip;
            GuiHappiness guiHappiness = GuiHappiness.Create<MajorEmpire>(this.InspectedEmpire as MajorEmpire);
            ageTooltip.Class = guiHappiness.TooltipClass;
            ageTooltip.Content = guiHappiness.HappinessTag;
            ageTooltip.Target = guiHappiness;
        }
        else
        {
            EmpireHappinessGroup.Visible = false;
        }

        // Retrieve the active government
        ActiveGovernment activeGovernment = this.Senate.Government;

        // Display the anarchy title
        if (activeGovernment.Definition.Tags.Contains(GovernmentDefinition.Tag.Anarchy))
        {
            this.AnarchyTitleLabel.Visible = true;
            // The anarchy title puts the remaining turn count after the localized name of the
            // current government.
            this.AnarchyTitleLabel.Text = string.Format("{0} [deltaValue]{1}[turnColored]", Gui.Localize(Gui.GetTitle(activeGovernment.Definition.Name)), activeGovernment.RemainingTurns);
        }
        else
        {
            this.AnarchyTitleLabel.Visible = false;
            this.AnarchyTitleLabel.Text = string.Empty;
        }

        RefreshActiveGovernment();

        RefreshAvailableGovernments();

        // The three checks below are exclusive and checked in order: the gameplay lock first, then
        // a running cooldown, then the missing technology. Only the first one that applies becomes
        // the failure shown; for example, a locked empire that is also on cooldown reports only
        // the lock.
        List<FailureInfo> failureInfos = new List<FailureInfo>();
        FailureInfo failureCanNotChangeGovernment = null;
        if (this.InspectedEmpire.GetPropertyValue(SimulationProperties.Empire.GovernmentGameplayLocked) > 0.0f)
        {
            failureCanNotChangeGovernment = new FailureInfo(FailureFlags.GovernmentChangeLocked);
        }
        else if (departmentOfDomesticAffairs.Senate.GovernmentChangeCooldown > 0)
        {
            failureCanNotChangeGovernment = new FailureInfo(FailureFlags.GovernmentChangeCooldown, departmentOfDomesticAffairs.Senate.GovernmentChangeCooldown);
        }
        else if (!departmentOfDomesticAffairs.GovernmentGameplayUnlocked)
        {
            failureCanNotChangeGovernment = new FailureInfo(FailureFlags.MustHaveTechnology, DepartmentOfDomesticAffairs.TechnologyGovernmentGameplayDescriptorName);
        }

        if (failureCanNotChangeGovernment != null)
        {
            failureInfos.Add(failureCanNotChangeGovernment);
        }

        bool enableValidateButton;
        string validateDescription = "%ChangeGovernmentButtonDescription";
        if (failureCanNotChangeGovernment != null)
        {
            enableValidateButton = false;
            validateDescription = Gui.FormatFailureInfo(validateDescription, failureCanNotChangeGovernment, Gui.Rounding.None);
        }
        else
        {
            enableValidateButton = true;
        }

        // The button also stays disabled while the client state is not ready, even if no failure
        // applies.
        ValidateButton.Enable = enableValidateButton && Gui.GuiGameWindowService.IsCurrentClientStateReady();
        ValidateButton.AgeTooltip.Content = validateDescription;
        // Builds the button hint from failureInfos. OnValidateCb relies on this hint, because an
        // active hint stops the order from being sent.
        Gui.FormatButtonHint(this.ValidateControlButton.AgeTransform, failureInfos, true, null);
        // The anarchy duration and the per-government check run only when no global failure
        // applies and a government has been selected.
        if (enableValidateButton && this.selectedGovernment != null)
        {
            // PercentBottom 50 shares the button height between the title and the anarchy duration
            // row; the else branch sets 100 to give the title the full height.
            this.ValidateTitle.AgeTransform.PercentBottom = 50f;
            this.AnarchyDurationGroup.Visible = true;
            // Places the value just right of its title with a scaled gap. For example, a title 80
            // pixels wide at upscale factor 1.5 gives a margin of 80 + 4 × 1.5 = 86.
            this.AnarchyDurationValue.AgeTransform.PixelMarginLeft = (this.AnarchyDurationTitle.AgeTransform.Width + (4f * AgeUtils.CurrentUpscaleFactor()));
            // The duration comes from the anarchy government linked to the government being left,
            // computed for the chosen target, and is rounded to whole turns below; 2.6 shows as 3.
            float value = this.activeGovernment.Definition.AnarchyGovernmentDefinition.ComputeDuration(this.Senate, this.selectedGovernment.Definition);
            this.AnarchyDurationValue.Text = string.Format("{0}[turnColored]", Mathf.RoundToInt(value));
            // This second check can still disable the button for a government that passed the
            // global checks; the tooltip then shows only the first reported failure flag.
            bool canAccessNextGovernment = Senate.CanChangeGovernment(this.Senate, this.Senate.Government.Definition, this.selectedGovernment.Definition, ref failureFlags);
            if (!canAccessNextGovernment)
            {
                if (failureFlags != null && failureFlags.Count > 0)
                {
                    this.ValidateButton.AgeTooltip.Content = Gui.FormatFailure(GovernmentChangeValidateDescription, failureFlags[0], null, null, null, Gui.Rounding.None);
                }
                else
                {
                    this.ValidateButton.AgeTooltip.Content = GovernmentChangeValidateDescription;
                }
            }
            else
            {
                this.ValidateButton.AgeTooltip.Content = GovernmentChangeValidateDescription;
            }
            this.ValidateButton.Enable = canAccessNextGovernment && Gui.GuiGameWindowService.IsCurrentClientStateReady();
        }
        else
        {
            this.ValidateTitle.AgeTransform.PercentBottom = 100f;
            this.AnarchyDurationGroup.Visible = false;
            // With no global failure but nothing selected, the button is disabled and explains
            // that a selection is needed.
            if (enableValidateButton)
            {
                this.ValidateButton.Enable = false;
                this.ValidateButton.AgeTooltip.Content = Gui.FormatFailure(GovernmentChangeValidateDescription, FailureFlags.GovernmentSelectionEmpty, null, null, null, Gui.Rounding.None);
            }
        }
    }

    /// <summary>
    /// When the current government's definition is hidden, the item shows the government that comes
    /// next instead, and the "next" title replaces the "active" title. The item is rebound from
    /// scratch, and its height is set to its content table height so the layout follows its
    /// content.
    /// </summary>
    private void RefreshActiveGovernment()
    {
        if (this.Senate.Government.Definition.Hidden)
        {
            this.activeGovernment = Gui.GuiWrapperProviderService.GetGuiGovernment(this.Senate.Government.NextGovernmentDefinition.Name);
            this.ActiveGovernmentTitle.Visible = false;
            this.NextGovernmentTitle.Visible = true;
        }
        else
        {
            this.activeGovernment = Gui.GuiWrapperProviderService.GetGuiGovernment(this.Senate.Government.Definition.Name);
            this.ActiveGovernmentTitle.Visible = true;
            this.NextGovernmentTitle.Visible = false;
        }

        this.ActiveGovernmentItem.Unbind();
        this.ActiveGovernmentItem.Bind(this.Senate, this.activeGovernment, this.gameObject, this.electionActionDefinitions);
        // Selection is matched by definition name, not by reference, so a rebound wrapper still
        // shows as selected.
        this.ActiveGovernmentItem.Toggle.State = this.selectedGovernment != null && StaticString.Compare(this.activeGovernment.Definition.Name, this.selectedGovernment.Definition.Name) == 0;
        this.ActiveGovernmentItem.AgeTransform.Height = this.ActiveGovernmentItem.ContentTable.Height;
    }

    /// <summary>
    /// Lists every government that is not hidden, not the active one and whose GUI element allows a
    /// change, and binds one item to each. The layout then runs in order: binding records the
    /// tallest effects panel, the next loop gives every effects panel that height and measures each
    /// item, and the last loop gives every item the tallest measured height.
    /// </summary>
    private void RefreshAvailableGovernments()
    {
        IDatabase<GovernmentDefinition> governmentDatabase = Databases.GetDatabase<GovernmentDefinition>(false);
        this.availableGovernments.Clear();
        foreach (GovernmentDefinition governmentDefinition in governmentDatabase)
        {
            if (!governmentDefinition.Hidden && governmentDefinition != this.activeGovernment.Definition)
            {
                GuiGovernment guiGovernment = Gui.GuiWrapperProviderService.GetGuiGovernment(governmentDefinition.Name);
                if (guiGovernment.GovernmentGuiElement.AllowChangement)
                {
                    this.availableGovernments.Add(guiGovernment);
                }
            }
        }
        // Must be reset before RefreshChildrenIList, because BindAvailableGovernment updates it
        // while binding each child.
        this.tallestEffectsHeight = 0f;
        this.AvailableGovernmentsTable.ReserveChildren(this.availableGovernments.Count, this.GovernmentItemPrefab, "AvailableGovernmentItem");
        this.AvailableGovernmentsTable.RefreshChildrenIList(this.availableGovernments, this.BindAvailableGovernment);
        this.tallestItemHeight = 0f;
        for (int i = 0; i < this.AvailableGovernmentsTable.Children.Count; i++)
        {
            GovernmentItem governmentItem = this.AvailableGovernmentsTable.Children[i].GetComponent<GovernmentItem>();
            // For example, effects panels of 40 and 60 pixels both become 60, so the feature rows
            // below them line up across items.
            governmentItem.PanelFeatureEffects.AgeTransform.Height = this.tallestEffectsHeight;
            governmentItem.ContentTable.ArrangeChildren(false);
            if (governmentItem.ContentTable.Height > this.tallestItemHeight)
            {
                this.tallestItemHeight = governmentItem.ContentTable.Height;
            }
        }
        for (int i = 0; i < this.AvailableGovernmentsTable.Children.Count; i++)
        {
            this.AvailableGovernmentsTable.Children[i].Height = this.tallestItemHeight;
        }
        // The container holds one row of items plus the table's margin above and below: 300 + 2 ×
        // 10 = 320.
        this.AvailableGovernmentsContainer.Height = this.tallestItemHeight + this.AvailableGovernmentsTable.VerticalMargin * 2f;
        this.GovernmentSelectionGroup.Height = this.AvailableGovernmentsContainer.Height + this.AvailableGovernmentsContainer.PixelMarginTop;
    }

    /// <summary>
    /// Callback for RefreshChildrenIList: rebinds one table child to its government, sets its
    /// toggle by name match and raises tallestEffectsHeight if this item's panel is taller.
    /// </summary>
    private void BindAvailableGovernment(AgeTransform tableItem, GuiGovernment reference, int index)
    {
        GovernmentItem governmentItem = tableItem.GetComponent<GovernmentItem>();
        if (governmentItem != null)
        {
            governmentItem.Unbind();
            governmentItem.Bind(this.Senate, reference, this.gameObject, this.electionActionDefinitions);
            governmentItem.Toggle.State = this.selectedGovernment != null && StaticString.Compare(reference.Definition.Name, this.selectedGovernment.Definition.Name) == 0;
            if (governmentItem.PanelFeatureEffects.AgeTransform.Height > this.tallestEffectsHeight)
            {
                this.tallestEffectsHeight = governmentItem.PanelFeatureEffects.AgeTransform.Height;
            }
        }
    }

    /// <summary>
    /// Swaps the inspected empire and rebinds the senate of its domestic affairs agency; with a
    /// null empire the window is left with no senate.
    /// </summary>
    private void OnPlayerEmpireChanged(Empire playerEmpire)
    {
        this.UnbindSenate();
        this.InspectedEmpire = playerEmpire;
        if (this.InspectedEmpire != null)
        {
            DepartmentOfDomesticAffairs agency = this.InspectedEmpire.GetAgency<DepartmentOfDomesticAffairs>();
            Gui.AssertNotNull(agency);
            this.BindSenate(agency.Senate);
            this.Dirty = true;
        }
    }

    private void BindSenate(Senate senate)
    {
        this.Senate = senate;
    }

    private void UnbindSenate()
    {
        this.Senate = null;
    }

    /// <summary>
    /// Makes the toggles exclusive by hand: only the clicked item, whether it is the active item or
    /// an available one, stays on. RefreshNow runs at once so the validate button and the anarchy
    /// duration follow the choice.
    /// </summary>
    private void OnGovernmentSelectedCb(GovernmentItem governmentItem)
    {
        this.selectedGovernment = governmentItem.GuiGovernment;
        this.ActiveGovernmentItem.Toggle.State = this.ActiveGovernmentItem == governmentItem;
        GovernmentItem[] governmentItems = this.AvailableGovernmentsTable.GetComponentsInChildren<GovernmentItem>();
        for (int i = 0; i < governmentItems.Length; i++)
        {
            governmentItems[i].Toggle.State = governmentItems[i] == governmentItem;
        }
        this.RefreshNow();
    }

    private void OnValidateCb(GameObject obj = null)
    {
        // An active hint means Refresh found a reason the change cannot go ahead: the hint is
        // shown instead of sending the order, and holding either Ctrl key also closes the window.
        if (Gui.IsHintActive(this.ValidateControlButton.AgeTransform))
        {
            Gui.ActivateHint(this.ValidateControlButton.AgeTransform);
            if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
            {
                Gui.GuiService.HideWindow(this, false);
            }
        }
        else
        {
            // The order names both the anarchy government linked to the chosen government and the
            // chosen government itself; this path needs selectedGovernment to be non-null.
            Order order = new OrderSwapGovernment(this.Senate.Empire.Index, this.selectedGovernment.Definition.AnarchyGovernmentDefinition.Name, this.selectedGovernment.Name, false);
            this.InspectedEmpire.PlayerControllers.Client.PostOrder(order);
            Gui.GuiService.HideWindow(this, false);
        }
    }

    private void OnCancelCb(GameObject obj = null)
    {
        Gui.GuiService.HideWindow(this, false);
    }
    
    /// <summary>
    /// The treasury click handlers act only in god mode and move money or influence into the player
    /// empire's treasury: click adds 100, double click adds 50000, middle click removes 10.
    /// </summary>
    private void OnClickTreasuryCb(GameObject obj = null)
    {
        if (GodGalaxyCursor.IsGuiInGodMode())
        {
            this.departmentOfTheTreasury.TryTransferResources(Gui.PlayerEmpire, DepartmentOfTheTreasury.Resources.EmpireMoney, 100.0f);
        }
    }

    private void OnDoubleClickTreasuryCb(GameObject obj = null)
    {
        if (GodGalaxyCursor.IsGuiInGodMode())
        {
            this.departmentOfTheTreasury.TryTransferResources(Gui.PlayerEmpire, DepartmentOfTheTreasury.Resources.EmpireMoney, 50000.0f);
        }
    }

    private void OnMiddleClickTreasuryCb(GameObject obj = null)
    {
        if (GodGalaxyCursor.IsGuiInGodMode())
        {
            this.departmentOfTheTreasury.TryTransferResources(Gui.PlayerEmpire, DepartmentOfTheTreasury.Resources.EmpireMoney, -10.0f);
        }
    }

    private void OnClickInfluenceCb(GameObject obj = null)
    {
        if (GodGalaxyCursor.IsGuiInGodMode())
        {
            this.departmentOfTheTreasury.TryTransferResources(Gui.PlayerEmpire, DepartmentOfTheTreasury.Resources.EmpireEmpirePoint, 100.0f);
        }
    }

    private void OnDoubleClickInfluenceCb(GameObject obj = null)
    {
        if (GodGalaxyCursor.IsGuiInGodMode())
        {
            this.departmentOfTheTreasury.TryTransferResources(Gui.PlayerEmpire, DepartmentOfTheTreasury.Resources.EmpireEmpirePoint, 50000.0f);
        }
    }

    private void OnMiddleClickInfluenceCb(GameObject obj = null)
    {
        if (GodGalaxyCursor.IsGuiInGodMode())
        {
            this.departmentOfTheTreasury.TryTransferResources(Gui.PlayerEmpire, DepartmentOfTheTreasury.Resources.EmpireEmpirePoint, -10.0f);
        }
    }

    private void Senate_Refreshed(object sender)
    {
        this.Dirty = true;
    }

    private void Senate_DescriptorCollectionChanged(object sender, System.ComponentModel.CollectionChangeEventArgs collectionChangeEventArgs)
    {
        this.Dirty = true;
    }

    private void Senate_OnGovernmentChanged(object sender, GovernmentChangeEventArgs governmentChangeEventArgs)
    {
        this.Dirty = true;
    }

    private void DepartmentOfTheTreasury_ResourcePropertyChange(object sender, ResourcePropertyChangeEventArgs e)
    {
        this.Dirty = true;
    }

    private void DepartmentOfTheTreasury_ResourceCollectionPassEnded(object sender, System.EventArgs e)
    {
        this.Dirty = true;
    }
    
    /// <summary>
    /// Only entering the finished-and-locked turn state or the main turn state triggers a refresh,
    /// because those are the states in which the validate button can change its enabled state.
    /// </summary>
    private void EndTurnService_GameClientStateChange(object sender, GameClientStateChangeEventArgs e)
    {
        if (e.GameClientStateType == typeof(GameClientState_Turn_FinishedAndLocked) || e.GameClientStateType == typeof(GameClientState_Turn_Main))
        {
            this.Dirty = true;
        }
    }
}
