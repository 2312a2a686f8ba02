/*
 * Drives the planet label on the star system management screen: once a planet is bound it shows
 * income, planet properties, population, improvement, outpost and ghost sections, plus colonize,
 * build, anomaly and terraform buttons for the local player. BindPlanet wires the label to the
 * planet and to department events, and those event handlers only set Dirty. Refresh rebuilds every
 * section from simulation state in a fixed order, and does nothing while the label is neither
 * shown nor showing. After the show animation ends, a per-frame coroutine follows the cursor and
 * any population drag to swap between the simple, focused and ghost population views. Button
 * callbacks post orders to the player controller or send messages to the build client. The
 * expected order is Load, then BindPlanet, then showing; UnbindPlanet releases tooltips, handlers
 * and tutorial keys.
 */
#define ENABLE_DIAGNOSTICS

using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Simulation;
using UnityEngine;

/// <summary>
/// Planet label used inside the system management view. It is also a drag and drop target, so
/// population drags update and reset its population enumerators.
/// </summary>
public class PlanetLabel_SystemManagement : PlanetLabel, IDragDropTarget
{
    #region Constants

    /// <summary>
    /// Redeclared with 'new', so these values hide the base label's marker constants wherever this
    /// class is named directly.
    /// </summary>
    public new const float PopMarkersStartAngle = -120.0f;
    public new const float PopMarkerAngle = 24.0f;
    /// <summary>
    /// Maximum length passed to the rename dialog opened by OnRenamePlanetCb.
    /// </summary>
    public const int PlanetNameMaxChars = 15;
    /// <summary>
    /// Full length of the hover fade. UpdateHover scales it by the distance left to travel, so a
    /// half-finished fade takes only part of it.
    /// </summary>
    public const float HoverDuration = 0.2f;
    /// <summary>
    /// Spacing that Refresh applies to the income table and its child tables once the table grows
    /// taller than the space above the simple population enumerator.
    /// </summary>
    public const float IncomeTableVerticalSpacingReduced = -2.0f;

    /// <summary>
    /// Localization keys for the outpost tooltip and bottom caption. RefreshOutpostProgress picks
    /// progress, regress or stagnant from the next population change.
    /// </summary>
    public static string OutpostColonizationTooltipDescription = "%StarSystemOutpostHelpDescription";
    public static string OutpostColonizationCaptionProgressTitle = "%OutpostColonizationCaptionProgressTitle";
    public static string OutpostColonizationCaptionRegressTitle = "%OutpostColonizationCaptionRegressTitle";
    public static string OutpostColonizationCaptionStagnantTitle = "%OutpostColonizationCaptionStagnantTitle";

    /// <summary>
    /// Variants used instead of the keys above when the outpost's empire can use honor. The
    /// complete caption is shown once the growth stock reaches its maximum.
    /// </summary>
    public static string OutpostColonizationTooltipHisshosDescription = "%StarSystemOutpostHelpHisshosDescription";
    public static string OutpostColonizationCaptionProgressHisshosTitle = "%OutpostColonizationCaptionProgressHisshosTitle";
    public static string OutpostColonizationCaptionCompleteHisshosTitle = "%OutpostColonizationCaptionCompleteHisshosTitle";

    #endregion
    #region Planet Name

    [Header("Planet Name")]
    public AgeTransform PlanetRenameButton;
    public AgePrimitiveLabel PlanetTitle;
    #endregion

    #region Income
    [Header("Income")]
    public AgeTransform IncomeTable;
    public FidsiEnumerator FidsiEnumerator;
    public Transform FidsiScoreLinePrefab;
    public AgeTransform FidsiScoreTable;
    #endregion

    #region Planet Properties

    [Header("Planet Properties")]
    public AgeTransform PlanetTypeGroup;
    public AgePrimitiveLabel PlanetType;

    public AgeTransform PlanetSizeGroup;
    public AgePrimitiveLabel PlanetSize;

    public AgeTransform PlanetGameplayTypeTable;
    public Transform PlanetGameplayTypePrefab;
    /// <summary>
    /// Reused buffer, cleared and refilled with the planet's gameplay type descriptor names on
    /// every RefreshPlanetGameplayTypes call.
    /// </summary>
    List<StaticString> planetGameplayTypeNames = new List<StaticString>();

    public AgeTransform PlanetAnomaliesTable;
    public Transform PlanetAnomalyItemPrefab;

    public AgeTransform PlanetCuriositiesTable;
    public Transform PlanetCuriosityItemPrefab;

    public Transform ResourceDepositPrefab;
    public AgeTransform ResourceDepositsGroup;

    public PlanetDepletionStatusItem PlanetDepletionStatusItem;

    #endregion

    #region Planet Population

    [Header("Planet Population")]
    public AgeTransform PlanetPopulationGroup;
    public PlanetPopulationEnumeratorRadial PlanetPopulationEnumeratorSimple;
    public PlanetPopulationEnumeratorRadial PlanetPopulationEnumeratorFocused;

    #endregion

    #region Bottom Group

    [Header("Bottom Group")]
    public AgePrimitiveLabel PlanetStatus;
    public AgeTransform BottomGroup;

    public AgeTransform ImprovementStatus;
    public AgeTooltip ImprovementTooltip;
    public AgePrimitiveImage ImprovementImage;
    public AgePrimitiveLabel ImprovementTitle;
    public AgePrimitiveLabel ImprovementNoneLabel;
    public AgePrimitiveLabel ImprovementConstructingLabel;

    public AgePrimitiveLabel OutpostOwnerLabel;

    public AgeTransform PlanetButtonsContainer;
    public AgeTransform PlanetButtonsTable;
    public AgeControlButton ColonizeButton;
    public AgeControlButton TerraformButton;
    public AgeControlButton InProgressTerraformationButton;
    public AgeTransform InProgressTerraformationButtonCircle;
    public AgePrimitiveImage InProgressTerraformationIcon;
    public AgePrimitiveImage InProgressTerraformationAnimatedCircle;
    public AgeControlButton BuildInfrastructureButton;
    public AgeControlButton ReduceAnomalyButton;

    #endregion

    #region Outpost Group

    [Header("Outpost Group")]
    public AgeTransform OutpostGroup;
    public GrowthGaugeItem GrowthLine;
    public AgeTransform OutpostActionsTable;
    public AgeControlScrollView OutpostActionsScrollView;
    public Transform OutpostActionItemPrefab;
    public AgeTransform ActionsLine;
    public AgeControlToggle DecolonizeToggle;
    public AgePrimitiveLabel OutpostBottomCaption;

    #endregion
    #region Ghost Group

    [Header("Ghost Group")]
    public AgeTransform GhostGroup;
    public AgePrimitiveLabel GhostTitle;
    public AgePrimitiveLabel GhostPopulationCount;
    public AgeTransform GhostPopulationEnumeratorsGroup;
    public PlanetPopulationEnumerator GhostPopulationEnumeratorFocused;
    public GuiPanel GhostFidsiGroup;
    public FidsiEnumerator GhostFidsiEnumerator;
    public AgeTransform TraitorButton;
    public AgeTransform GhostHighlightGroup;

    #endregion

    #region Misc

    [Header("Misc")]
    public GuiValueController HoverValueController;
    public AgeModifierSet HoverModifierSet;
    public AgeTransform VerticalLineTop;
    public AgeTransform MouseCatchingBackground;

    #endregion

    #region Tutorial

    [Header("Tutorial")]
    public GuiHighlightBaseTarget PlanetPopulationHighlightTarget;
    public GuiHighlightBaseTarget PlanetLabelHighlightTarget;
    public GuiHighlightBaseTarget OutpostActionHighlightTarget;
    public GuiHighlightBaseTarget ColonizeStateHighlightTarget;

    #endregion

    #region Private declarations

    private DepartmentOfIndustry departmentOfIndustry;
    private DepartmentOfLabour departmentOfLabour;
    private DepartmentOfTheTreasury departmentOfTheTreasury;
    /// <summary>
    /// Running outpost actions keyed by definition. RefreshOutpostProgress fills it just before the
    /// outpost action items are bound and clears it right after, so RefreshOutpostActionItem sees
    /// it filled only during that bind pass.
    /// </summary>
    private Dictionary<OutpostActionDefinition, OutpostAction> outpostActionByDefinition = new Dictionary<OutpostActionDefinition, OutpostAction>();
    /// <summary>
    /// Both clients are set to the label's Client in BindPlanet and cleared in UnbindPlanet. The
    /// drag client goes to the population enumerators; the build client receives the button click
    /// messages.
    /// </summary>
    private GameObject dragClient;
    private GameObject buildClient;
    /// <summary>
    /// Scratch list reused by the colonize and reduce-anomaly buttons. Each clears it before
    /// filling it.
    /// </summary>
    private List<FailureInfo> failureInfos = new List<FailureInfo>();
    private IColonizedStarSystemRepositoryService colonizedStarSystemRepository;
    private bool hovered = false;
    /// <summary>
    /// Last planet state passed to the colonize-state highlight target. It is re-specified only
    /// when Refresh computes a different state.
    /// </summary>
    private PlanetState previousState;
    /// <summary>
    /// Tutorial keys this label has added. A non-empty key means it is still registered and must be
    /// removed when the state changes or the planet is unbound.
    /// </summary>
    private string colonizeButtonTutorialKey;
    private string colonizedByMeTutorialKey;
    private string colonizedByEnemyTutorialKey;
    /// <summary>
    /// Screen rectangle used to detect hovering over the ghost group.
    /// UpdateGhostPanelGlobalPosition recomputes it.
    /// </summary>
    private Rect ghostPanelGlobalPosition;
    /// <summary>
    /// Ghost-hover flag from the last focused frame. RefreshFocused compares against it to
    /// re-layout when the cursor moves between the normal and ghost parts while focus is kept.
    /// </summary>
    private bool isGhostOverrolled = false;
    /// <summary>
    /// Icon markup for the score lines, filled in Load. BindScoreLine matches it to the FIDSI
    /// properties by position, so the enumerator's property order must match this order.
    /// </summary>
    private List<string> fidsiSymbols = new List<string>();

    #endregion

    #region Page properties

    /// <summary>
    /// Player industry department. The setter moves the three construction-change handlers from the
    /// old department to the new one, so a department is never subscribed twice; setting null, as
    /// UnbindPlanet does, only detaches.
    /// </summary>
    public DepartmentOfIndustry PlayerDepartmentOfIndustry
    {
        get { return this.departmentOfIndustry; }
        set
        {
            // The old department is detached before the field is replaced; otherwise it would keep
            // calling this label after being swapped out.
            if (this.departmentOfIndustry != null)
            {
                this.departmentOfIndustry.RemoveConstructionChangeEventHandler<PlanetColonizationConstructibleElement>(this.DepartmentOfIndustry_ConstructionChange);
                this.departmentOfIndustry.RemoveConstructionChangeEventHandler<PlanetCuriosityExpeditionDefinition>(this.DepartmentOfIndustry_ConstructionChange);
                this.departmentOfIndustry.RemoveConstructionChangeEventHandler<PlanetImprovementDefinition>(this.DepartmentOfIndustry_ConstructionChange);
            }
            this.departmentOfIndustry = value;
            if (this.departmentOfIndustry != null)
            {
                this.departmentOfIndustry.AddConstructionChangeEventHandler<PlanetColonizationConstructibleElement>(this.DepartmentOfIndustry_ConstructionChange);
                this.departmentOfIndustry.AddConstructionChangeEventHandler<PlanetCuriosityExpeditionDefinition>(this.DepartmentOfIndustry_ConstructionChange);
                this.departmentOfIndustry.AddConstructionChangeEventHandler<PlanetImprovementDefinition>(this.DepartmentOfIndustry_ConstructionChange);
            }
        }
    }

    /// <summary>
    /// Labour department of the planet's owner. EntityActionsChanged is moved with the value, so
    /// outpost action changes flag this label dirty.
    /// </summary>
    public DepartmentOfLabour PlanetOwnerDepartmentOfLabour
    {
        get { return this.departmentOfLabour; }
        set
        {
            if (this.departmentOfLabour != null)
            {
                this.departmentOfLabour.EntityActionsChanged -= this.DepartmentOfLabour_EntityActionsChanged;
            }
            this.departmentOfLabour = value;
            if (this.departmentOfLabour != null)
            {
                this.departmentOfLabour.EntityActionsChanged += this.DepartmentOfLabour_EntityActionsChanged;
            }
        }
    }

    /// <summary>
    /// Owner treasury. Resource property changes and the end of a collection pass both flag the
    /// label dirty while a treasury is attached.
    /// </summary>
    public DepartmentOfTheTreasury PlanetOwnerDepartmentOfTheTreasury
    {
        get { return this.departmentOfTheTreasury; }
        set
        {
            if (this.departmentOfTheTreasury != null)
            {
                this.departmentOfTheTreasury.ResourcePropertyChange -= this.DepartmentOfTheTreasury_ResourcePropertyChange;
                this.departmentOfTheTreasury.ResourceCollectionPassEnded -= this.DepartmentOfTheTreasury_ResourceCollectionPassEnded;
            }
            this.departmentOfTheTreasury = value;
            if (this.departmentOfTheTreasury != null)
            {
                this.departmentOfTheTreasury.ResourcePropertyChange += this.DepartmentOfTheTreasury_ResourcePropertyChange;
                this.departmentOfTheTreasury.ResourceCollectionPassEnded += this.DepartmentOfTheTreasury_ResourceCollectionPassEnded;
            }
        }
    }

    public PlanetConstructiblePanel ConstructiblePanel { get; set; }

    public FidsiParametersGuiElement FidsiParametersGuiElement { get; private set; }

    public PlanetColonizationConstructibleElement ColonizationConstructible { get; set; }

    /// <summary>
    /// Renaming needs a ready client state, a non-unique planet, a colonized planet owned by the
    /// local player, and a star system in the Colony state; an outpost or foreign planet returns
    /// false.
    /// </summary>
    bool CanRename
    {
        get
        {
            if (!Gui.GuiGameWindowService.IsCurrentClientStateReady())
            {
                return false;
            }
            if (this.Planet.IsUnique)
            {
                return false;
            }
            if (this.ColonizedPlanet == null
                || this.ColonizedPlanet.Empire != Gui.PlayerEmpire
                || this.ColonizedPlanet.ColonizedStarSystem.State != StarSystemState.Colony)
            {
                return false;
            }
            return true;
        }
    }

    #endregion

    #region IDragDropTarget Members

    /// <summary>
    /// When a drag starts, the label refreshes and hides the simple population ring unless the
    /// local player owns the colonized planet.
    /// </summary>
    void IDragDropTarget.OnDragDropStarted()
    {
        this.Refresh();
        if (this.ColonizedPlanet == null || this.ColonizedPlanet.Empire != Gui.PlayerEmpire)
        {
            this.PlanetPopulationEnumeratorSimple.Hide();
        }
    }

    /// <summary>
    /// The label counts as hovered while the cursor lies inside its cached global rectangle.
    /// </summary>
    void IDragDropTarget.OnDragDropUpdated(out bool isHovered)
    {
        isHovered = globalPosition.Contains(AgeManager.Instance.Cursor);
    }

    /// <summary>
    /// Shows the simple ring again only when neither ring is visible, so a cancelled drag never
    /// leaves both population views hidden. Both focused enumerators drop their drag state and the
    /// label is flagged dirty.
    /// </summary>
    void IDragDropTarget.OnDragDropCancelled()
    {
        if (!this.PlanetPopulationEnumeratorSimple.Shown && !this.PlanetPopulationEnumeratorFocused.Shown)
        {
            this.PlanetPopulationEnumeratorSimple.Show();
        }
        this.PlanetPopulationEnumeratorFocused.ResetDragDropInteraction();
        this.GhostPopulationEnumeratorFocused.ResetDragDropInteraction();
        this.Dirty = true;
    }

    #endregion

    #region Initializer

    /// <summary>
    /// Runs before any planet is bound. It sets up the symbol list and looks up the FIDSI
    /// thresholds used by the score lines of uncolonized planets.
    /// </summary>
    public override void Load()
    {
        base.Load();

        // The list is cleared first, so a second Load does not append the five symbols again.
        this.fidsiSymbols.Clear();
        this.fidsiSymbols.Add("[foodColored]");
        this.fidsiSymbols.Add("[industryColored]");
        this.fidsiSymbols.Add("[dustColored]");
        this.fidsiSymbols.Add("[scienceColored]");
        this.fidsiSymbols.Add("[prestigeColored]");

        // Strict visibility on the score table lets the per-item Visible flags set by the bind and
        // refresh callbacks hide surplus lines.
        this.FidsiScoreTable.StrictVisibility = true;
        this.FidsiParametersGuiElement = Gui.GetGuiElement("FidsiParameters") as FidsiParametersGuiElement;
    }

    /// <summary>
    /// Binds the label to a planet. Base binding has to run before anything reads Planet,
    /// ColonizedPlanet or GhostColonizedPlanet, and the department setters subscribe the event
    /// handlers that later flag the label dirty.
    /// </summary>
    public override void BindPlanet(Planet planet, float planetRadiusFactor)
    {
        // The size group is hidden before binding, and nothing here shows it again, so
        // RefreshPlanetBasicInfo skips the size text.
        this.PlanetSizeGroup.Visible = false;
        this.colonizedStarSystemRepository = Services.GetService<IColonizedStarSystemRepositoryService>();
        base.BindPlanet(planet, planetRadiusFactor);

        // Colonization constructible for the local player, kept for the colonize button tooltip
        // and for the order posted when the button is pressed.
        this.ColonizationConstructible = this.Planet.GetColonizationConstructible(Gui.PlayerEmpire, null);
        this.PlayerDepartmentOfIndustry = Gui.PlayerEmpire.GetAgency<DepartmentOfIndustry>();
        if (this.ColonizedPlanet != null)
        {
            this.PlanetOwnerDepartmentOfLabour = this.ColonizedPlanet.Empire.GetAgency<DepartmentOfLabour>();
        }
        this.FidsiEnumerator.LoadPlanet(planet, null, AgeTooltipAnchorMode.OwnerRelative);

        // Colonized planets show the FIDSI enumerator; uncolonized planets show score lines
        // instead, one per property, with any past DisplayedProperties hidden by BindScoreLine.
        if (this.ColonizedPlanet != null)
        {
            this.FidsiScoreTable.Visible = false;
            this.FidsiEnumerator.AgeTransform.Visible = true;
        }
        else
        {
            this.FidsiScoreTable.Visible = true;
            this.FidsiEnumerator.AgeTransform.Visible = false;

            // Children are reserved before the first bind so every property has a line. Refresh
            // then updates the same lines through RefreshScoreLine.
            this.FidsiScoreTable.ReserveChildren(this.FidsiEnumerator.FidsiProperties.Count, this.FidsiScoreLinePrefab, "Item");
            this.FidsiScoreTable.RefreshChildrenIList(this.FidsiEnumerator.FidsiProperties, this.BindScoreLine);
        }

        this.GhostFidsiEnumerator.LoadPlanet(true, false, null, AgeTooltipAnchorMode.OwnerRelative);
        // The drag and build clients both point at the label's client; the drag client is handed
        // to all three population enumerators right after.
        this.dragClient = this.Client;
        this.buildClient = this.Client;
        this.PlanetPopulationEnumeratorSimple.Bind(this.Planet, this.ColonizedPlanet, this.dragClient);
        this.PlanetPopulationEnumeratorFocused.Bind(this.Planet, this.ColonizedPlanet, this.dragClient);
        this.GhostPopulationEnumeratorFocused.Bind(this.Planet, this.GhostColonizedPlanet, this.dragClient);
        this.PlanetTooltipFrame.Target = this.guiPlanet;
        if (this.PlanetLabelHighlightTarget != null)
        {
            this.PlanetLabelHighlightTarget.Specify(this.Planet.LocalizedName);
        }
        if (this.PlanetPopulationHighlightTarget != null)
        {
            this.PlanetPopulationHighlightTarget.Specify(this.Planet.IsColonized ? "Colonized" : "Uncolonized");
        }
        // Population is hidden only for the fake planet type, and still shown for it once it is
        // colonized.
        this.PlanetPopulationGroup.Visible = this.Planet.Type != global::Planet.PlanetTypeFake || this.Planet.IsColonized;
    }

    /// <summary>
    /// Releases everything BindPlanet and Refresh set up: highlight registrations, enumerator
    /// bindings, tooltip data, department handlers, tutorial keys and score line tooltips. Base
    /// unbinding runs near the end, and the repository is cleared only after it.
    /// </summary>
    public override void UnbindPlanet()
    {
        if (this.PlanetPopulationHighlightTarget != null)
        {
            this.PlanetPopulationHighlightTarget.Unregister();
        }
        if (this.ColonizeStateHighlightTarget != null)
        {
            this.ColonizeStateHighlightTarget.Unregister();
        }
        if (this.PlanetLabelHighlightTarget != null)
        {
            this.PlanetLabelHighlightTarget.Unregister();
        }

        // Hiding the outpost group also unregisters its highlight target if it is registered.
        this.SetOutpostGroupVisible(false);

        this.PlanetPopulationEnumeratorSimple.Unbind();
        this.PlanetPopulationEnumeratorFocused.Unbind();
        this.GhostPopulationEnumeratorFocused.Unbind();
        this.FidsiEnumerator.ReleaseTooltips();
        this.GhostFidsiEnumerator.ReleaseTooltips();
        this.PlanetTooltipFrame.ReleaseData();
        this.ImprovementTooltip.ReleaseData();
        this.dragClient = null;
        this.buildClient = null;
        // Setting the departments to null runs their setters, which remove this label's event
        // handlers.
        this.PlayerDepartmentOfIndustry = null;
        this.PlanetOwnerDepartmentOfLabour = null;

        foreach (PlanetGameplayTypeItem gameplayTypeItem in this.PlanetCuriositiesTable.GetChildren<PlanetGameplayTypeItem>(true))
        {
            gameplayTypeItem.Unbind();
        }
        foreach (PlanetAnomalyItem anomalyItem in this.PlanetCuriositiesTable.GetChildren<PlanetAnomalyItem>(true))
        {
            anomalyItem.Unbind();
        }
        foreach (PlanetCuriosityItem planetCuriosityItem in this.PlanetCuriositiesTable.GetChildren<PlanetCuriosityItem>(true))
        {
            planetCuriosityItem.Unbind();
        }

        this.PlanetDepletionStatusItem.Unbind();

        // Each registered tutorial key is removed and reset to null, so a later bind starts
        // without registered keys.
        if (!String.IsNullOrEmpty(this.colonizeButtonTutorialKey))
        {
            ITutorialManagementService tutorialManagementService = Cyrotor.Unity.Framework.Services.GetService<ITutorialManagementService>();
            Diagnostics.Assert(tutorialManagementService != null);

            tutorialManagementService.RemoveKey(this.colonizeButtonTutorialKey);

            this.colonizeButtonTutorialKey = null;
        }

        if (!String.IsNullOrEmpty(this.colonizedByMeTutorialKey))
        {
            ITutorialManagementService tutorialManagementService = Cyrotor.Unity.Framework.Services.GetService<ITutorialManagementService>();
            Diagnostics.Assert(tutorialManagementService != null);

            tutorialManagementService.RemoveKey(this.colonizedByMeTutorialKey);

            this.colonizedByMeTutorialKey = null;
        }

        if (!String.IsNullOrEmpty(this.colonizedByEnemyTutorialKey))
        {
            ITutorialManagementService tutorialManagementService = Cyrotor.Unity.Framework.Services.GetService<ITutorialManagementService>();
            Diagnostics.Assert(tutorialManagementService != null);

            tutorialManagementService.RemoveKey(this.colonizedByEnemyTutorialKey);

            this.colonizedByEnemyTutorialKey = null;
        }

        // Score lines exist only for uncolonized planets, but any lines left in the table still
        // get their tooltip data released here.
        for (int i = 0; i < FidsiScoreTable.Children.Count; i++)
        {
            FidsScoreLine fidsScoreLine = FidsiScoreTable.Children[i].GetComponent<FidsScoreLine>();

            if (fidsScoreLine.Tooltip != null)
                fidsScoreLine.Tooltip.ReleaseData();
        }

        // Cleared before base unbinding, so nothing else reads a constructible belonging to the
        // previous planet.
        this.ColonizationConstructible = null;
        base.UnbindPlanet();

        this.colonizedStarSystemRepository = null;
    }

    #endregion

    #region Refresh from interface

    /// <summary>
    /// Drives a 0 to 1 hover value from the cursor position. Entering or leaving restarts the
    /// modifier from the current value; once the modifier stops, the value is snapped to 1 while
    /// hovered or to 0 otherwise.
    /// </summary>
    public void UpdateHover()
    {
        Rect panelGlobalPosition = this.AgeTransform.GetGlobalPosition();
        bool hovered = panelGlobalPosition.Contains(AgeManager.Instance.AgeCursor.ScreenPoint);
        if (!this.hovered && hovered)
        {
            // On entry the modifier runs from the current value to 1, over HoverDuration times the
            // remaining distance. From 0.25 that is 0.2 × 0.75 = 0.15.
            this.HoverModifierSet.ModifierItems[0].SetValue(0, this.HoverValueController.CurrentValue);
            this.HoverModifierSet.ModifierItems[0].SetValue(1, 1.0f);
            this.HoverModifierSet.ModifierItems[0].Duration = PlanetLabel_SystemManagement.HoverDuration * (1.0f - this.HoverValueController.CurrentValue);
            this.HoverModifierSet.StartModifiers(true);
            this.hovered = hovered;
        }
        else if (this.hovered && !hovered)
        {
            // On exit the endpoints are 0 and the current value, and the duration scales with the
            // current value. From 0.6 it is 0.2 × 0.6 = 0.12.
            this.HoverModifierSet.ModifierItems[0].SetValue(0, 0.0f);
            this.HoverModifierSet.ModifierItems[0].SetValue(1, this.HoverValueController.CurrentValue);
            this.HoverModifierSet.ModifierItems[0].Duration = PlanetLabel_SystemManagement.HoverDuration * this.HoverValueController.CurrentValue;
            this.HoverModifierSet.StartModifiers(false);
            this.hovered = hovered;
        }
        else if (this.hovered && !this.HoverModifierSet.ModifiersRunning)
        {
            this.HoverValueController.CurrentValue = 1.0f;
        }
        else if (!this.hovered && !this.HoverModifierSet.ModifiersRunning)
        {
            this.HoverValueController.CurrentValue = 0.0f;
        }
    }

    #endregion

    #region Animations from Unity Editor, defined on PlanetModal prefab

    /// <summary>
    /// Resets the label to its resting layout each time it starts showing: simple ring visible,
    /// focused and ghost views hidden, ghost highlight sized to the ghost title row, and hover
    /// state cleared.
    /// </summary>
    protected override void OnBeginShow(bool instant)
    {
        base.OnBeginShow(instant);
        this.VerticalLineTop.ResetAllModifiers(true, false, false);
        // The vertical line starts at half the label's height; OnEndShow animates it from there
        // toward the planet radius.
        this.VerticalLineTop.PixelOffsetBottom = this.AgeTransform.Height * 0.5f;
        this.MouseCatchingBackground.Visible = false;
        this.PlanetPopulationEnumeratorSimple.Show();
        this.PlanetPopulationEnumeratorFocused.Hide(true);
        this.GhostPopulationEnumeratorFocused.Hide(true);
        this.GhostFidsiGroup.Hide(true);
        // Detaching the highlight from the bottom lets the explicit height below apply. The
        // focused ghost view attaches it again.
        this.GhostHighlightGroup.AttachBottom = false;
        this.GhostHighlightGroup.Height = this.GhostTitle.AgeTransform.Parent.Height;
        this.hovered = false;
    }

    /// <summary>
    /// Once the label is fully shown, the connector line animates and the focus coroutine starts.
    /// The coroutine runs every frame until its own stop conditions end it.
    /// </summary>
    protected override void OnEndShow()
    {
        base.OnEndShow();
        this.VerticalLineTop.gameObject.GetComponent<AgeModifierAnchor>().StartBottomOffset = this.AgeTransform.Height * 0.5f;
        this.VerticalLineTop.gameObject.GetComponent<AgeModifierAnchor>().EndBottomOffset = this.planetRadius;
        this.VerticalLineTop.StartAllModifiers(true, false);
        // Exceptions thrown inside the coroutine go to the GUI coroutine callback.
        UnityCoroutine.StartCoroutine(this, this.RefreshFocused(), Gui.CoroutineExceptionCb);
    }

    protected override void OnEndHide()
    {
        base.OnEndHide();
        this.MouseCatchingBackground.Visible = false;
    }
    #endregion

    #region Refresh

    /// <summary>
    /// Full rebuild of every section. The order matters: income and deposits set the income table
    /// height used for spacing, the status computed next drives the highlight and tutorial keys,
    /// and BottomGroup is arranged only after all its children have updated.
    /// </summary>
    protected override void Refresh()
    {
        if (!this.Shown && !this.Showing)
        {
            return;
        }

        #region Income
        // The same choice as BindPlanet: enumerator for colonized planets, score lines otherwise.
        if (this.ColonizedPlanet != null)
        {
            this.FidsiEnumerator.Refresh(this.ColonizedPlanet, 1f);
            this.FidsiEnumerator.FidsiGroup.ArrangeChildren();
        }
        else
        {
            this.FidsiScoreTable.RefreshChildrenIList(this.FidsiEnumerator.FidsiProperties, this.RefreshScoreLine);
            this.FidsiScoreTable.ArrangeChildren();
        }
        #endregion

        #region Resource deposits
        // The owner sees colonized deposits. Everyone else, including viewers of a foreign colony,
        // sees the planet's raw deposits.
        if (this.ColonizedPlanet != null && this.ColonizedPlanet.Empire == Gui.PlayerEmpire)
        {
            this.ResourceDepositsGroup.ReserveChildren(this.ColonizedPlanet.ColonizedResourceDeposits.Count, this.ResourceDepositPrefab, "ResourceDepositItem");
            this.ResourceDepositsGroup.RefreshChildrenIList(this.ColonizedPlanet.ColonizedResourceDeposits, this.RefreshColonizedResourceDepositItem);
            this.ResourceDepositsGroup.ArrangeChildren();
        }
        else
        {
            this.ResourceDepositsGroup.ReserveChildren(this.Planet.ResourceDeposits.Count, this.ResourceDepositPrefab, "ResourceDepositItem");
            this.ResourceDepositsGroup.RefreshChildrenIList(this.Planet.ResourceDeposits, this.RefreshResourceDepositItem);
            this.ResourceDepositsGroup.ArrangeChildren();
        }
        this.IncomeTable.ArrangeChildren();

        // Once the income table is taller than the offset of the simple population ring, spacing
        // drops to the reduced value. The inequality test makes this run once, and nothing here
        // restores the wider spacing.
        float additionnalHeight = this.PlanetPopulationEnumeratorSimple.AgeTransform.Y;
        if (this.IncomeTable.VerticalSpacing != IncomeTableVerticalSpacingReduced && this.IncomeTable.Height > additionnalHeight)
        {
            this.SetIncomeTableVerticalSpacing(IncomeTableVerticalSpacingReduced);
        }
        #endregion

        this.RefreshPlanetBasicInfo();
        this.RefreshPlanetGameplayTypes();
        this.RefreshPlanetAnomalies();
        this.RefreshPlanetCuriosities();
        this.RefreshPlanetDepletion();

        // Only the visible population ring is refreshed. The hidden one is refreshed when it is
        // shown.
        if (this.PlanetPopulationEnumeratorSimple.Shown)
        {
            this.PlanetPopulationEnumeratorSimple.RefreshNow();
        }
        else if (this.PlanetPopulationEnumeratorFocused.Shown)
        {
            this.PlanetPopulationEnumeratorFocused.RefreshNow();
        }

        // Strict visibility makes BottomGroup lay out only visible children.
        this.BottomGroup.StrictVisibility = true;

        this.RefreshPlanetImprovement();
        // The shared status helper sets the status label and returns the planet state, used below
        // for the highlight target and the colonized tutorial keys.
        PlanetLabel.PlanetState state = PlanetLabel.RefreshPlanetStatus(this.Planet, this.PlanetStatus, this.PlanetStatus.GetComponent<AgeControlButton>());
        this.RefreshOutpostOwner();
        this.RefreshOutpostProgress();
        this.RefreshGhostStatus();
        this.RefreshButtons();

        this.BottomGroup.ArrangeChildren();

        // Specifying the highlight only on a state change avoids re-registering it on every
        // refresh.
        if (state != this.previousState)
        {
            this.previousState = state;
            if (this.ColonizeStateHighlightTarget != null)
            {
                this.ColonizeStateHighlightTarget.Specify(state.ToString());
            }
        }

        // Stretches the label highlight down to the bottom of BottomGroup, minus the highlight's
        // top margin, so it covers the arranged content.
        if (this.PlanetLabelHighlightTarget != null)
        {
            this.PlanetLabelHighlightTarget.AgeTransform.Height = this.BottomGroup.Y + this.BottomGroup.Height - this.PlanetLabelHighlightTarget.AgeTransform.PixelMarginTop;
        }

        // Keeps one tutorial key per state. The key is added when the planet becomes colonized by
        // the player and removed as soon as the state is anything else; the enemy key below works
        // the same way.
        if (state == PlanetState.ColonizedByMe)
        {
            if (string.IsNullOrEmpty(this.colonizedByMeTutorialKey))
            {
                ITutorialManagementService tutorialManagementService = Cyrotor.Unity.Framework.Services.GetService<ITutorialManagementService>();
                Diagnostics.Assert(tutorialManagementService != null);

                this.colonizedByMeTutorialKey = string.Format("{0}_ColonizedPlanet", this.GetType());

                tutorialManagementService.AddKey(this.colonizedByMeTutorialKey);
            }
        }
        else if (!string.IsNullOrEmpty(this.colonizedByMeTutorialKey))
        {
            ITutorialManagementService tutorialManagementService = Cyrotor.Unity.Framework.Services.GetService<ITutorialManagementService>();
            Diagnostics.Assert(tutorialManagementService != null);

            tutorialManagementService.RemoveKey(this.colonizedByMeTutorialKey);

            this.colonizedByMeTutorialKey = null;
        }

        if (state == PlanetState.ColonizedByEnemy)
        {
            if (string.IsNullOrEmpty(this.colonizedByEnemyTutorialKey))
            {
                ITutorialManagementService tutorialManagementService = Cyrotor.Unity.Framework.Services.GetService<ITutorialManagementService>();
                Diagnostics.Assert(tutorialManagementService != null);

                this.colonizedByEnemyTutorialKey = string.Format("{0}_EnemyColonizedPlanet", this.GetType());

                tutorialManagementService.AddKey(this.colonizedByEnemyTutorialKey);
            }
        }
        else if (!string.IsNullOrEmpty(this.colonizedByEnemyTutorialKey))
        {
            ITutorialManagementService tutorialManagementService = Cyrotor.Unity.Framework.Services.GetService<ITutorialManagementService>();
            Diagnostics.Assert(tutorialManagementService != null);

            tutorialManagementService.RemoveKey(this.colonizedByEnemyTutorialKey);

            this.colonizedByEnemyTutorialKey = null;
        }
    }

    /// <summary>
    /// Per-frame loop that decides whether the label is focused and which population view to show.
    /// Layout changes only on transitions, either gaining or losing focus or switching between the
    /// normal and ghost parts while focused, so steady hovering costs no re-layout.
    /// </summary>
    protected IEnumerator RefreshFocused()
    {
        this.keepRefreshingFocus = true;
        this.UpdateGhostPanelGlobalPosition();
        while (this.keepRefreshingFocus)
        {
            // The loop ends on its own when the player empire or the planet is gone, or when there
            // is neither a colonized nor a ghost planet to focus.
            if (Gui.PlayerEmpire == null || this.Planet == null
                || (this.ColonizedPlanet == null && this.GhostColonizedPlanet == null))
            {
                this.keepRefreshingFocus = false;
                yield break;
            }

            // Set only while a population drag is running and its source is a colonized planet. It
            // is used to keep the source planet focused during its own drag.
            ColonizedPlanet dragSourceColonizedPlanet = null;
            if (PopulationEnumerator.DragInfo.DragInProgress)
            {
                dragSourceColonizedPlanet = PopulationEnumerator.DragInfo.SourcePopulationOwner as ColonizedPlanet;
            }

            bool isConstructiblePanelShownOnPlanet = ConstructiblePanel.Shown && ConstructiblePanel.Planet == this.Planet;
            bool isGhostPlanetDragged = dragSourceColonizedPlanet != null && dragSourceColonizedPlanet.ColonizedStarSystem.State == StarSystemState.Ghost;
            bool isNormalPlanetDragged = dragSourceColonizedPlanet != null && dragSourceColonizedPlanet.ColonizedStarSystem.State != StarSystemState.Ghost;

            // If the mouse is over this modal window.
            bool isOverrolled = false;
            // Hovering the label counts only without an open constructible panel for this planet
            // and outside a ghost drag, and only for a colonized planet.
            if (!isConstructiblePanelShownOnPlanet && !isGhostPlanetDragged && this.globalPosition.Contains(AgeManager.Instance.Cursor))
            {
                isOverrolled |= this.ColonizedPlanet != null;
            }

            // If the mouse is overrolling the ghost group.
            bool isGhostOverrolled = false;
            // Hovering the ghost area counts only when the ghost belongs to the local player and
            // no normal planet's population is being dragged.
            if (this.GhostGroup.Visible && !isNormalPlanetDragged && this.ghostPanelGlobalPosition.Contains(AgeManager.Instance.Cursor))
            {
                isGhostOverrolled |= this.GhostColonizedPlanet != null && this.GhostColonizedPlanet.Empire.Index == Gui.PlayerEmpire.Index;
            }

            // If the mouse is dragged over this planet modal window, and this window is the drag'n'drop source.
            bool isDragDropSourcePlanet = false;
            // A drag started from this planet or its ghost keeps the label focused even when the
            // cursor leaves it. A drag from the ghost also keeps the ghost view.
            if (dragSourceColonizedPlanet != null)
            {
                isDragDropSourcePlanet |= this.ColonizedPlanet != null && this.ColonizedPlanet.GUID == dragSourceColonizedPlanet.GUID;
                isDragDropSourcePlanet |= this.GhostColonizedPlanet != null && this.GhostColonizedPlanet.GUID == dragSourceColonizedPlanet.GUID;
                isGhostOverrolled |= this.GhostColonizedPlanet != null && this.GhostColonizedPlanet.GUID == dragSourceColonizedPlanet.GUID;
            }

            // If any of previous 3 cases is true, we consider this modal window focused.
            bool isFocused = isOverrolled || isGhostOverrolled || isDragDropSourcePlanet;
            // Focused on the ghost: simple ring and ghost ring with the ghost FIDSI panel. Focused
            // on the planet: only the focused ring. Trace: cursor enters the label, so focus is
            // gained with no ghost hover and the focused ring appears; it moves onto a player
            // ghost, so the ghost flag changes and the views swap.
            if (isFocused)
            {
                if (!this.isFocused || isGhostOverrolled != this.isGhostOverrolled)
                {
                    if (isGhostOverrolled)
                    {
                        this.PlanetPopulationEnumeratorSimple.Show();
                        this.PlanetPopulationEnumeratorFocused.Hide();
                        this.GhostPopulationEnumeratorFocused.Show();

                        this.UpdateGhostPanelGlobalPosition();
                        this.GhostFidsiGroup.Show();
                        this.GhostHighlightGroup.AttachBottom = true;
                    }
                    else
                    {
                        this.PlanetPopulationEnumeratorSimple.Hide();
                        this.PlanetPopulationEnumeratorFocused.Show();
                        this.GhostPopulationEnumeratorFocused.Hide();

                        this.UpdateGhostPanelGlobalPosition();
                        this.GhostFidsiGroup.Hide();
                        this.GhostHighlightGroup.AttachBottom = false;
                        this.GhostHighlightGroup.Height = this.GhostTitle.AgeTransform.Parent.Height;
                    }
                }
                // Stored only while focused, so leaving focus keeps the last value until focus is
                // gained again.
                this.isGhostOverrolled = isGhostOverrolled;
            }
            else if (this.isFocused)
            {
                this.PlanetPopulationEnumeratorSimple.Show();
                this.PlanetPopulationEnumeratorFocused.Hide();
                this.GhostPopulationEnumeratorFocused.Hide();

                this.UpdateGhostPanelGlobalPosition();
                this.GhostFidsiGroup.Hide();
                this.GhostHighlightGroup.AttachBottom = false;
                this.GhostHighlightGroup.Height = this.GhostTitle.AgeTransform.Parent.Height;
            }
            // Saved for next frame's transition test. It is cleared after the loop, so a restarted
            // coroutine treats its first focus as a new gain.
            this.isFocused = isFocused;

            // Wait one frame for the next cycle
            yield return null;
        }
        this.isFocused = false;
    }
    #endregion

    #region Score lines

    /// <summary>
    /// Callback for the score table. Lines within DisplayedProperties are bound with the symbol at
    /// the same index, the thresholds and the property's color; later lines are hidden.
    /// </summary>
    private void BindScoreLine(AgeTransform item, GuiSimulationProperty property, int index)
    {
        if (index < this.FidsiEnumerator.DisplayedProperties)
        {
            FidsScoreLine fidsScoreLine = item.GetComponent<FidsScoreLine>();
            // The symbol is taken by index, so index must stay below the five entries filled in
            // Load.
            fidsScoreLine.Bind(this.fidsiSymbols[index], this.FidsiParametersGuiElement.FidsThresholds, Gui.GetColor(property.Name));
        }
        else
        {
            item.Visible = false;
        }
    }

    /// <summary>
    /// Refreshes a score line from the planet's own simulation value of the property, and points
    /// its tooltip at that property and simulation object.
    /// </summary>
    private void RefreshScoreLine(AgeTransform item, GuiSimulationProperty property, int index)
    {
        if (index < this.FidsiEnumerator.DisplayedProperties)
        {
            FidsScoreLine fidsScoreLine = item.GetComponent<FidsScoreLine>();
            fidsScoreLine.RefreshSimple(this.Planet.SimulationObject.GetPropertyValue(property.Name), this.FidsiParametersGuiElement.FidsThresholds);

            if (fidsScoreLine.Tooltip != null)
            {
                fidsScoreLine.Tooltip.Content = property.Name;
                fidsScoreLine.Tooltip.Class = property.TooltipClass;
                fidsScoreLine.Tooltip.Context = this.Planet.SimulationObject;
                fidsScoreLine.Tooltip.Target = property;
            }
        }
        else
        {
            item.Visible = false;
        }
    }

    #endregion

    #region Planet construction

    /// <summary>
    /// Shows the construction buttons only on the local player's Colony system. A colonized planet
    /// also needs improvement building to be possible; an uncolonized one needs the empire to be
    /// able to colonize. After the refresh the button row is re-centered.
    /// </summary>
    private void RefreshButtons()
    {
        ColonizedStarSystem colonizedStarSystem = this.GetPlayerColonizedStarSystem();
        DepartmentOfTheInterior departmentOfTheInterior = Gui.PlayerEmpire.GetAgency<DepartmentOfTheInterior>();

        // Hidden first, so each early return leaves the container hidden.
        this.PlanetButtonsContainer.Visible = false;
        if (colonizedStarSystem == null || colonizedStarSystem.State != StarSystemState.Colony || colonizedStarSystem.Empire != Gui.PlayerEmpire)
        {
            // Only display construction capabilities on our star systems
            return;
        }

        if (this.Planet.IsColonized && !colonizedStarSystem.CanBuildPlanetImprovements)
        {
            return;
        }

        if (!this.Planet.IsColonized && !departmentOfTheInterior.CanColonize)
        {
            return;
        }

        this.PlanetButtonsContainer.Visible = true;
        // Visible but disabled while the client state is not ready, so the buttons show without
        // accepting clicks.
        this.PlanetButtonsContainer.Enable = Gui.GuiGameWindowService.IsCurrentClientStateReady();

        this.RefreshColonizeButton();
        this.RefreshBuildInfrastructureButton();
        this.RefreshReduceAnomalyButton();
        this.RefreshTerraformButton();
        this.RefreshTerraformationStatus();

        this.PlanetButtonsTable.ArrangeChildren();
        this.PlanetButtonsTable.CenterOnParentHorizontally();
    }

    /// <summary>
    /// Three outcomes: colonizable makes the button enabled; known failures make it disabled with
    /// the reasons in the tooltip; otherwise it is hidden. Then the button hint is formatted from
    /// the same failures and the colonize tutorial key follows the colonizable flag.
    /// </summary>
    private void RefreshColonizeButton()
    {
        // failureInfos is shared with RefreshReduceAnomalyButton, which runs next and clears this
        // list before reusing it.
        this.failureInfos.Clear();
        this.ColonizeButton.AgeTransform.AgeTooltip.ReleaseData();

        // Without a GUI wrapper for the constructible there is nothing to describe, so the button
        // is hidden and the rest of the method is skipped.
        IGuiConstructible guiConstructible = Gui.GuiWrapperProviderService.InstantiateIGuiConstructible(this.ColonizationConstructible);
        if (guiConstructible == null)
        {
            this.ColonizeButton.Visible = false;
            return;
        }
        this.ColonizeButton.Visible = true;
        this.ColonizeButton.AgeTransform.AgeTooltip.Class = "ConstructibleOnButton";
        this.ColonizeButton.AgeTransform.AgeTooltip.Target = guiConstructible;
        this.ColonizeButton.AgeTransform.AgeTooltip.Context = this.GetPlayerColonizedStarSystem();

        // Fills failureInfos as a side effect, which the disabled branch and FormatButtonHint
        // below rely on.
        bool hasColonizationInformations = this.guiPlanet.CanColonizeWithImprovement(this.failureInfos);
        if (hasColonizationInformations)
        {
            this.ColonizeButton.Visible = true;
            this.ColonizeButton.Enable = true;

            string buttonText = Gui.Localize("%PlanetColonizeButtonDescription");
            // A terraformation by the player on this planet adds a warning naming the
            // terraformation to the tooltip.
            if (this.Planet.IsBeingTerraformedByEmpire(Gui.PlayerEmpire))
            {
                buttonText += "\n" + Gui.Localize("%ColonizePlanetTerraformationWarningDescription", Gui.GetLocalizedTitle(this.Planet.TerraformationInProgress.PlanetTerraformationDefinition.Name, true));
            }

            this.ColonizeButton.AgeTransform.AgeTooltip.Content = buttonText;
        }
        else if (this.failureInfos.Count > 0)
        {
            this.ColonizeButton.Visible = true;
            this.ColonizeButton.Enable = false;
            this.ColonizeButton.AgeTransform.AgeTooltip.Content = Gui.FormatFailureInfos("%PlanetColonizeButtonDescription", this.failureInfos);
        }
        else
        {
            this.ColonizeButton.Visible = false;
        }

        // The hint is computed on every path, including the hidden one, from whatever failures the
        // check recorded.
        Gui.FormatButtonHint(this.ColonizeButton.AgeTransform, this.failureInfos);

        if (hasColonizationInformations)
        {
            if (string.IsNullOrEmpty(this.colonizeButtonTutorialKey))
            {
                ITutorialManagementService tutorialManagementService = Cyrotor.Unity.Framework.Services.GetService<ITutorialManagementService>();
                Diagnostics.Assert(tutorialManagementService != null);

                this.colonizeButtonTutorialKey = string.Format("{0}_ColonizeButton", this.GetType());

                tutorialManagementService.AddKey(this.colonizeButtonTutorialKey);
            }
        }
        else if (!string.IsNullOrEmpty(this.colonizeButtonTutorialKey))
        {
            ITutorialManagementService tutorialManagementService = Cyrotor.Unity.Framework.Services.GetService<ITutorialManagementService>();
            Diagnostics.Assert(tutorialManagementService != null);

            tutorialManagementService.RemoveKey(this.colonizeButtonTutorialKey);

            this.colonizeButtonTutorialKey = null;
        }
    }

    /// <summary>
    /// Shown for any colonized planet. It is enabled when the industry department has at least one
    /// available improvement constructible for the colonized planet.
    /// </summary>
    private void RefreshBuildInfrastructureButton()
    {
        if (!this.Planet.IsColonized)
        {
            this.BuildInfrastructureButton.Visible = false;
            return;
        }

        this.BuildInfrastructureButton.Visible = true;
        // ColonizedPlanet is passed as the context; RefreshButtons lets this run only for the
        // player's own colony.
        bool anyAvailable = this.departmentOfIndustry.HasAvailableConstructibles(this.ColonizedPlanet, new StaticString[] { PlanetImprovementDefinition.ReadOnlyCategory }, new string[] { ConstructionFlags.Discard });

        if (anyAvailable)
        {
            this.BuildInfrastructureButton.Enable = true;
            this.BuildInfrastructureButton.AgeTransform.AgeTooltip.Content = "%PlanetBuildInfrastructureButtonDescription";
        }
        else
        {
            this.BuildInfrastructureButton.Enable = false;
            this.BuildInfrastructureButton.AgeTransform.AgeTooltip.Content = Gui.FormatFailure(Gui.Localize("%PlanetBuildInfrastructureButtonDescription"), FailureFlags.NoRelevantConstruction);
        }
    }

    /// <summary>
    /// Shown only for a colonized planet with at least one reduceable anomaly that is not another
    /// empire's. It is enabled when at least one anomaly reduction constructible has all
    /// prerequisites met for the colonized planet.
    /// </summary>
    private void RefreshReduceAnomalyButton()
    {
        this.failureInfos.Clear();
        // failureInfos is cleared first, so leftovers from the colonize button never reach this
        // tooltip.
        if (!this.Planet.IsColonized || this.Planet.Anomalies.Count == 0 || !this.Planet.HasAnyReduceableAnomaly())
        {
            this.ReduceAnomalyButton.Visible = false;
            return;
        }

        if (this.ColonizedPlanet != null && this.ColonizedPlanet.Empire != Gui.PlayerEmpire)
        {
            this.ReduceAnomalyButton.Visible = false;
            return;
        }

        this.ReduceAnomalyButton.Visible = true;
        // ConstructionFlags.Discard is also passed to each prerequisite check below, consistent
        // with the flags used for the constructible list.
        IEnumerable<IConstructible> constructibles = this.departmentOfIndustry.GetConstructibles(this.ColonizedPlanet, new StaticString[] { AnomalyReductionDefinition.ReadOnlyCategory }, ConstructionFlags.DiscardAsArray);

        // Failures pile up across constructibles until one passes. Example: the first fails
        // prerequisite A and the second passes, so the loop stops and the button is enabled with
        // the list cleared.
        bool atLeastOnePrerequisitesSetSucceeds = false;
        foreach (IConstructible constructible in constructibles)
        {
            bool prerequisitesSucceeds = true;
            for (int index = 0, length = constructible.Prerequisites.Length; index < length; index++)
            {
                Prerequisite prerequisite = constructible.Prerequisites[index];
                if (!PrerequisiteHelper.CheckPrerequisite(this.ColonizedPlanet.SimulationObject, prerequisite, ConstructionFlags.Discard))
                {
                    FailureInfo.Add(prerequisite, this.failureInfos);
                    prerequisitesSucceeds = false;
                }
            }
            // The break comes after the whole prerequisite set is checked, so a passing
            // constructible adds no failures.
            atLeastOnePrerequisitesSetSucceeds |= prerequisitesSucceeds;
            if (atLeastOnePrerequisitesSetSucceeds)
            {
                break;
            }
        }

        // An empty failure list also enables the button. That includes the case where no reduction
        // constructible was returned at all.
        if (atLeastOnePrerequisitesSetSucceeds || this.failureInfos.Count == 0)
        {
            this.failureInfos.Clear();
            this.ReduceAnomalyButton.Enable = true;
            this.ReduceAnomalyButton.AgeTransform.AgeTooltip.Content = Gui.Localize("%PlanetReduceAnomalyButtonDescription");
            Gui.FormatButtonHint(this.ReduceAnomalyButton.AgeTransform, this.failureInfos);
        }
        else
        {
            // When every constructible fails, only the first recorded failure goes into the
            // tooltip and the hint.
            this.ReduceAnomalyButton.Visible = true;
            this.ReduceAnomalyButton.Enable = false;
            this.ReduceAnomalyButton.AgeTransform.AgeTooltip.Content = Gui.FormatFailure("%PlanetReduceAnomalyButtonDescription", this.failureInfos[0].Flag, this.failureInfos[0].Parameter);
            Gui.FormatButtonHint(this.ReduceAnomalyButton.AgeTransform, this.failureInfos[0]);
        }
    }

    /// <summary>
    /// Shown only on colonized planets once terraformation is unlocked. It is enabled when at least
    /// one terraformation constructible is available for the colonized planet.
    /// </summary>
    private void RefreshTerraformButton()
    {
        if (!this.Planet.IsColonized || !this.departmentOfIndustry.TerraformationGameplayUnlocked)
        {
            this.TerraformButton.Visible = false;
            return;
        }

        this.TerraformButton.Visible = true;

        IEnumerable<IConstructible> constructibles = this.departmentOfIndustry.GetAvailableConstructibles(this.ColonizedPlanet, new StaticString[] { PlanetTerraformationDefinition.ReadOnlyCategory }, new string[] { ConstructionFlags.Discard });
        if (constructibles.Any())
        {
            this.TerraformButton.Enable = true;
            this.TerraformButton.AgeTransform.AgeTooltip.Content = "%PlanetTerraformButtonDescription";
        }
        else
        {
            this.TerraformButton.Enable = false;
            this.TerraformButton.AgeTransform.AgeTooltip.Content = Gui.FormatFailure("%PlanetTerraformButtonDescription", FailureFlags.NoTerraformationAvailable);
        }
    }

    /// <summary>
    /// Shows the in-progress terraformation marker, tinted with the terraforming empire's color.
    /// The player's own terraformation gets an enabled button whose tooltip shows remaining turns
    /// and a cancel hint; another empire's gets a disabled button with a pointer tooltip naming the
    /// planet, the terraformation and the leader.
    /// </summary>
    private void RefreshTerraformationStatus()
    {
        // Hidden and released first, so the marker disappears when no terraformation is running.
        this.InProgressTerraformationButton.Visible = false;
        AgeTooltip tooltip = this.InProgressTerraformationButton.AgeTransform.AgeTooltip;
        tooltip.ReleaseData();

        if (this.Planet.TerraformationInProgress == null)
            return;

        InitiateTerraformationEmpireActionFleetActionDefinition initiateTerraformationFleetAction = OngoingFleetActionProvider.GetFleetActionDefinition<InitiateTerraformationEmpireActionFleetActionDefinition>();
        Diagnostics.Assert(initiateTerraformationFleetAction != null);

        // Shown only while the action state is at or before Main in enum order, and only for
        // terraformations whose tags match the initiate-terraformation fleet action.
        if (this.Planet.TerraformationInProgress.State <= EntityActionState.Main && initiateTerraformationFleetAction.CheckConstructibleTags(this.Planet.TerraformationInProgress.PlanetTerraformationDefinition))
        {
            IGuiConstructible guiTerraformation = Gui.GuiWrapperProviderService.InstantiateIGuiConstructible(this.Planet.TerraformationInProgress.PlanetTerraformationDefinition);
            Diagnostics.Assert(guiTerraformation != null);
            GuiEmpire guiEmpireTerraformation = Gui.GuiWrapperProviderService.GetGuiEmpire(this.Planet.TerraformationInProgress.Empire);

            this.InProgressTerraformationButton.Visible = true;
            this.InProgressTerraformationAnimatedCircle.TintColor = guiEmpireTerraformation.Color;
            this.InProgressTerraformationIcon.TintColor = guiEmpireTerraformation.Color;
            // Empires are compared by index to decide whether the terraformation belongs to the
            // local player.
            if (guiEmpireTerraformation.Index == Gui.PlayerEmpire.Index)
            {
                this.InProgressTerraformationButton.Enable = true;
                this.InProgressTerraformationButtonCircle.Visible = true;
                tooltip.Anchor = null;
                tooltip.AnchorMode = AgeTooltipAnchorMode.OwnerRelative;
                tooltip.Class = guiTerraformation.TooltipClass;
                tooltip.Target = guiTerraformation;
                tooltip.Context = this.Planet.TerraformationInProgress.Empire;

                // Example tooltip text: the remaining turns title followed by the highlighted turn
                // count, such as "3[turn]", and the cancel description on a new line.
                string terraformationDescription = Gui.Localize("%PanelFeatureRemainingTurnsTitle") + " " + Gui.HighlightText(this.Planet.TerraformationInProgress.GetRemainingTurns().ToString() + "[turn]");
                terraformationDescription += "\n" + Gui.Localize("%PlanetCancelJuggernautActionButtonDescription");
                tooltip.Content = terraformationDescription;
            }
            else
            {
                // For a foreign terraformation the circle is hidden and the tooltip is anchored to
                // the button and follows the pointer.
                this.InProgressTerraformationButton.Enable = false;
                this.InProgressTerraformationButtonCircle.Visible = false;
                tooltip.Anchor = this.InProgressTerraformationButton.AgeTransform;
                tooltip.AnchorMode = AgeTooltipAnchorMode.Pointer;
                tooltip.Class = GuiTooltipController.DefaultTooltipClass;
                tooltip.Content = Gui.Localize("%PlanetTerraformWithJuggernautInProgressDescription",
                    Gui.HighlightText(this.Planet.LocalizedName),
                    Gui.HighlightText(Gui.Localize(guiTerraformation.AltTitle)),
                    guiEmpireTerraformation.GetLeaderName(Gui.PlayerEmpire, false, true, true, false, "%EmpireYouTitle")
                );
            }
        }
    }

    #endregion

    #region OutpostGroup

    /// <summary>
    /// Shows the outpost owner's leader name only while the planet's star system is an outpost, and
    /// tints the outpost caption with that empire's color.
    /// </summary>
    private void RefreshOutpostOwner()
    {
        this.OutpostOwnerLabel.AgeTransform.Visible = false;

        if (this.ColonizedPlanet != null && this.ColonizedPlanet.ColonizedStarSystem.State == StarSystemState.Outpost)
        {
            this.OutpostOwnerLabel.AgeTransform.Visible = true;
            // A new GuiEmpire wrapper is built for the owner each time.
            GuiEmpire empire = new GuiEmpire(this.ColonizedPlanet.ColonizedStarSystem.Empire);
            this.OutpostOwnerLabel.Text = empire.GetLeaderName(this.ColonizedPlanet.ColonizedStarSystem.GUID, Gui.PlayerEmpire, false, true, true, "%EmpireYouTitle");
            this.OutpostBottomCaption.TintColor = empire.Color;
        }
    }

    /// <summary>
    /// Rebuilds the outpost section. Action items are unbound, running actions are mapped by
    /// definition, every outpost action definition is bound, and then the growth line, the
    /// decolonize toggle and the caption are set from the system's growth and production.
    /// </summary>
    private void RefreshOutpostProgress()
    {
        // Hidden and unbound first, so a planet that is no longer an outpost leaves no stale items
        // or highlight.
        this.SetOutpostGroupVisible(false);
        foreach (OutpostActionItem outpostActionItem in this.OutpostActionsTable.GetChildren<OutpostActionItem>(true))
        {
            outpostActionItem.Unbind();
        }

        if (this.ColonizedPlanet != null && this.ColonizedPlanet.ColonizedStarSystem.State == StarSystemState.Outpost)
        {
            this.SetOutpostGroupVisible(true);
            Diagnostics.Assert(this.PlanetOwnerDepartmentOfLabour != null);

            // Every outpost action definition is listed, not only running ones. Items without an
            // entry in the map get a null action.
            OutpostActionDefinition[] outpostActionDefinitions = this.EnumerateOutpostActionDefinitions(this.ColonizedPlanet);
            OutpostAction[] outposActions = this.PlanetOwnerDepartmentOfLabour.GetEntityActionsByEntityAndType<OutpostAction>(this.ColonizedPlanet.ColonizedStarSystem);

            foreach (OutpostAction outpostAction in outposActions)
            {
                OutpostActionDefinition outpostActionDefinition = outpostAction.Definition as OutpostActionDefinition;
                // With several running actions of one definition, only the first is kept.
                if (!this.outpostActionByDefinition.ContainsKey(outpostActionDefinition))
                {
                    this.outpostActionByDefinition.Add(outpostActionDefinition, outpostAction);
                }
            }


            // With no definitions at all the scroll view is hidden, but growth and caption are
            // still filled in.
            if (outpostActionDefinitions == null || outpostActionDefinitions.Length == 0)
            {
                this.OutpostActionsScrollView.AgeTransform.Visible = false;
            }
            else
            {
                this.OutpostActionsScrollView.AgeTransform.Visible = true;
                this.OutpostActionsTable.ReserveChildren(outpostActionDefinitions.Length, this.OutpostActionItemPrefab, "Item");
                this.OutpostActionsTable.RefreshChildrenArray(outpostActionDefinitions, this.RefreshOutpostActionItem);
                this.OutpostActionsTable.ArrangeChildren();

                this.OutpostActionsTable.Enable = Gui.GuiGameWindowService.IsCurrentClientStateReady();
            }

            // The map is needed only while RefreshChildrenArray binds the items above, so it is
            // cleared to keep actions from leaking into the next refresh.
            this.outpostActionByDefinition.Clear();

            ColonizedStarSystem colonizedStarSystem = null;
            // The owner reads growth from its own system and gets the actions line. Any other
            // viewer reads the system from the repository for the owning empire at this node, and
            // sees no actions line and an empty caption tooltip.
            if (Gui.PlayerEmpire == this.ColonizedPlanet.Empire)
            {
                colonizedStarSystem = this.ColonizedPlanet.ColonizedStarSystem;
                if (colonizedStarSystem.PopulationTypesWhichShouldGrowCount > 0)
                {
                    this.GrowthLine.Bind(colonizedStarSystem);
                }
                else
                {
                    this.RefreshGrowthLineWithIndustryBasedOutpostProgress(colonizedStarSystem);
                }
                this.ActionsLine.Visible = true;
                this.ActionsLine.Enable = Gui.GuiGameWindowService.IsCurrentClientStateReady();

                // The toggle reflects the scheduled decolonization. When none is scheduled, it is
                // enabled only if the decolonize action can run, and its tooltip lists the reasons
                // it cannot.
                this.DecolonizeToggle.State = colonizedStarSystem.IsScheduledForDecolonization;
                if (!this.DecolonizeToggle.State)
                {
                    EntityActionDefinition entityActionDefinition = EntityActionDefinition.GetEntityActionDefinition(global::DecolonizeStarSystemAction.ActionDefinitionReference);
                    Diagnostics.Assert(entityActionDefinition != null);
                    List<FailureInfo> failureInfos = new List<FailureInfo>();

                    this.DecolonizeToggle.Enable = entityActionDefinition.CanBeExecuted(this.GetPlayerColonizedStarSystem(), failureInfos);

                    string toolTipMessage = Gui.Localize("%PlanetDecolonizeDescription");
                    // The buyout refund is added only for empires that can buy outposts, and only
                    // when it exceeds float.Epsilon, so a zero refund adds no line.
                    if (this.ColonizedPlanet.Empire.GetAgency<DepartmentOfTheInterior>().CanBuyOutposts)
                    {
                        float refound = DepartmentOfTheTreasury.GetOutpostBuyoutRefound(this.ColonizedPlanet.Planet, this.ColonizedPlanet.Empire);
                        if (refound > float.Epsilon)
                        {
                            toolTipMessage += "\n" + Gui.Localize("%PlanetDecolonizeDescriptionVenetians", refound.ToString(0));
                        }
                    }

                    DecolonizeToggle.AgeTransform.AgeTooltip.Content = Gui.FormatFailureInfos(toolTipMessage, failureInfos);
                }
                else
                {
                    this.DecolonizeToggle.AgeTransform.AgeTooltip.Content = "%PlanetDecolonizingDescription";
                }

                if (colonizedStarSystem.Empire.CanUseHonor)
                {
                    OutpostBottomCaption.AgeTransform.AgeTooltip.Content = OutpostColonizationTooltipHisshosDescription;
                }
                else
                {
                    OutpostBottomCaption.AgeTransform.AgeTooltip.Content = OutpostColonizationTooltipDescription;
                }
            }
            else
            {
                // GetValue's result is dereferenced right away, so a colonized star system is
                // expected at this node for the owning empire.
                colonizedStarSystem = this.colonizedStarSystemRepository.GetValue(this.ColonizedPlanet.Empire, this.Planet.StarSystemNode.NodePosition);
                if (colonizedStarSystem.PopulationTypesWhichShouldGrowCount > 0)
                {
                    this.GrowthLine.Bind(colonizedStarSystem);
                }
                else
                {
                    this.RefreshGrowthLineWithIndustryBasedOutpostProgress(colonizedStarSystem);
                }
                this.ActionsLine.Visible = false;
                OutpostBottomCaption.AgeTransform.AgeTooltip.Content = string.Empty;
            }

            // Growth-based outposts take turns and direction from the bound growth line. Outposts
            // without growing population types recompute them from industry just below.
            int remaningTurns = this.GrowthLine.TurnsBeforeChange;
            PopulationChange populationChange = this.GrowthLine.NextPopulationChange;

            if (colonizedStarSystem.PopulationTypesWhichShouldGrowCount <= 0)
            {
                // Ensure the data are really progressed
                GetTurnsCountUntilColonyForIndustry(colonizedStarSystem, out remaningTurns, out populationChange);
            }

            if (colonizedStarSystem.Empire.CanUseHonor)
            {
                // For honor empires a full growth stock shows the complete caption whatever the
                // population change is.
                if (colonizedStarSystem.GetPropertyValue(SimulationProperties.StarSystem.SystemGrowthStock) >= colonizedStarSystem.GetPropertyValue(SimulationProperties.StarSystem.MaximumSystemGrowthStock))
                {
                    this.OutpostBottomCaption.Text = Gui.Localize(OutpostColonizationCaptionCompleteHisshosTitle);
                }
                else switch (populationChange)
                {
                    case PopulationChange.Gain:
                        this.OutpostBottomCaption.Text = Gui.Localize(OutpostColonizationCaptionProgressHisshosTitle, remaningTurns.ToString());
                        break;
                    case PopulationChange.Loss:
                        this.OutpostBottomCaption.Text = Gui.Localize(OutpostColonizationCaptionRegressTitle, remaningTurns.ToString());
                        break;
                    case PopulationChange.None:
                        this.OutpostBottomCaption.Text = Gui.Localize(OutpostColonizationCaptionStagnantTitle);
                        break;
                }
            }
            else
            {
                switch (populationChange)
                {
                    case PopulationChange.Gain:
                        this.OutpostBottomCaption.Text = Gui.Localize(OutpostColonizationCaptionProgressTitle, remaningTurns.ToString());
                        break;
                    case PopulationChange.Loss:
                        this.OutpostBottomCaption.Text = Gui.Localize(OutpostColonizationCaptionRegressTitle, remaningTurns.ToString());
                        break;
                    case PopulationChange.None:
                        this.OutpostBottomCaption.Text = Gui.Localize(OutpostColonizationCaptionStagnantTitle);
                        break;
                }
            }
            this.OutpostGroup.ArrangeChildren();
        }
    }

    /// <summary>
    /// Fills the growth line for outposts that progress by industry. The gauge runs from zero to
    /// the maximum production stock, with the current stock and net production as the difference,
    /// and the next population icon shows the system's first population by affinity.
    /// </summary>
    private void RefreshGrowthLineWithIndustryBasedOutpostProgress(ColonizedStarSystem colonizedStarSystem)
    {
        GuiSystemGrowth guiSystemGrowth = new GuiSystemGrowth(colonizedStarSystem);

        this.GrowthLine.SystemGrowthTooltip.Class = guiSystemGrowth.TooltipClass;
        this.GrowthLine.SystemGrowthTooltip.Target = guiSystemGrowth;

        float systemProductionStockValue = colonizedStarSystem.GetPropertyValue(SimulationProperties.StarSystem.SystemProductionStock);
        float maximumSystemProductionStockValue = colonizedStarSystem.GetPropertyValue(SimulationProperties.StarSystem.MaximumSystemProductionStock);
        float netSystemProductionValue = colonizedStarSystem.GetPropertyValue(SimulationProperties.StarSystem.NetSystemProduction);

        // Manage dotted gauge color
        this.GrowthLine.GlobalGrowthGauge.PositiveDiffGauge.GetComponent<AgePrimitiveImage>().TintColor = Gui.GetColor("ColorGrowthPositive");
        // Gain and loss parts of the gauge get the growth colors.
        this.GrowthLine.GlobalGrowthGauge.NegativeDiffGauge.GetComponent<AgePrimitiveImage>().TintColor = Gui.GetColor("ColorGrowthNegative");

        this.GrowthLine.GlobalGrowthGauge.Refresh(0.0f, maximumSystemProductionStockValue, systemProductionStockValue, netSystemProductionValue);

        int turnsBeforeNextColonyGrowth = Int32.MaxValue;
        PopulationChange netPopulationValue = PopulationChange.None;
        this.GetTurnsCountUntilColonyForIndustry(colonizedStarSystem, out turnsBeforeNextColonyGrowth, out netPopulationValue);

        // Shows "--" when net production is about zero, because turns then stay at Int32.MaxValue.
        this.GrowthLine.TurnsBeforeNextPop.Text = Mathf.Abs(netSystemProductionValue) > float.Epsilon ? turnsBeforeNextColonyGrowth.ToString() + "[turnColored]" : "--";
        this.GrowthLine.NextPopulationChange = netPopulationValue;

        Diagnostics.Assert(this.GrowthLine.NextPopulationIcon != null);
        AgeTooltip nextPopulationIconTooltip = this.GrowthLine.NextPopulationIcon.AgeTransform.AgeTooltip;
        Diagnostics.Assert(colonizedStarSystem.PopulationsByAffinity.Count > 0);
        // Only the first entry of PopulationsByAffinity is used. The assertion above expects at
        // least one.
        Population population = null;
        foreach (KeyValuePair<StaticString, Population> kvp in colonizedStarSystem.PopulationsByAffinity)
        {
            population = kvp.Value;
            break;
        }

        DepartmentOfTheInterior departmentOfTheInterior = colonizedStarSystem.Empire.GetAgency<DepartmentOfTheInterior>();
        Diagnostics.Assert(departmentOfTheInterior != null);

        // The population's empire-level data is looked up by affinity through the system owner's
        // interior department to build the GUI population.
        PopulationEmpire populationEmpire = departmentOfTheInterior.GetPopulationByAffinity(population.Affinity) as PopulationEmpire;
        Diagnostics.Assert(populationEmpire != null);

        GuiPopulation guiPopulation = new GuiPopulation(population, populationEmpire, colonizedStarSystem.Empire);

        nextPopulationIconTooltip.Content = guiPopulation.Description;

        string description = string.Empty;
        switch (netPopulationValue)
        {
            case PopulationChange.Gain:
                description = "%StarSystemSideNextPopulationGainDescription";
                break;
            case PopulationChange.Loss:
                description = "%StarSystemSideNextPopulationLossDescription";
                break;
            case PopulationChange.None:
                description = "%StarSystemSideNextPopulationNoneDescription";
                break;
        }
        // The tooltip names the population and says whether it will be gained, lost or unchanged.
        nextPopulationIconTooltip.Content = Gui.Localize(description, guiPopulation.GetFullTitle(false, true));

        this.GrowthLine.NextPopulationIcon.Image = guiPopulation.GetImage(Gui.ImageSize.Small);
    }

    /// <summary>
    /// Computes turns until the production stock reaches its maximum, or until it is used up when
    /// net production is negative. With zero net production turns stays Int32.MaxValue and change
    /// stays None.
    /// </summary>
    private void GetTurnsCountUntilColonyForIndustry(ColonizedStarSystem colonizedStarSystem, out int turns, out PopulationChange change)
    {
        float systemProductionStockValue = colonizedStarSystem.GetPropertyValue(SimulationProperties.StarSystem.SystemProductionStock);
        float maximumSystemProductionStockValue = colonizedStarSystem.GetPropertyValue(SimulationProperties.StarSystem.MaximumSystemProductionStock);
        float netSystemProductionValue = colonizedStarSystem.GetPropertyValue(SimulationProperties.StarSystem.NetSystemProduction);

        turns = Int32.MaxValue;
        change = PopulationChange.None;

        if (netSystemProductionValue > 0)
        {
            // Example: max 100, stock 40, net 15 gives ceil(60 / 15) = 4 turns; net 7 gives
            // ceil(8.57) = 9. A stock already at max gives 0, which is raised to 1.
            turns = (int)(Math.Max(1.0d, Math.Ceiling((maximumSystemProductionStockValue - systemProductionStockValue) / netSystemProductionValue)));
            change = PopulationChange.Gain;
        }
        else if (netSystemProductionValue < 0)
        {
            // Example: stock 40, net -15 gives ceil(40 / 15) = 3 turns until the stock is used up.
            // This too is never below 1.
            turns = (int)(Math.Max(1.0d, Math.Ceiling(systemProductionStockValue / -netSystemProductionValue)));
            change = PopulationChange.Loss;
        }
    }

    /// <summary>
    /// Returns every OutpostActionDefinition in the entity action database, in database order. The
    /// list is empty when the planet's empire has no labour department.
    /// </summary>
    private OutpostActionDefinition[] EnumerateOutpostActionDefinitions(ColonizedPlanet colonizedPlanet)
    {
        IDatabase<EntityActionDefinition> outpostActionDatabase = Cyrotor.Unity.Framework.Databases.GetDatabase<EntityActionDefinition>(false);
        Diagnostics.Assert(outpostActionDatabase != null);
        EntityActionDefinition[] entityActionDefinitions = outpostActionDatabase.GetValues();
        Diagnostics.Assert(entityActionDefinitions != null);

        List<OutpostActionDefinition> availableOutpostActionDefinitions = new List<OutpostActionDefinition>();
        DepartmentOfLabour departmentOfLabour = colonizedPlanet.Empire.GetAgency<DepartmentOfLabour>();
        if (departmentOfLabour != null)
        {
            for (int i = 0; i < entityActionDefinitions.Length; i++)
            {
                OutpostActionDefinition outpostActionDefinition = entityActionDefinitions[i] as OutpostActionDefinition;
                if (outpostActionDefinition == null)
                {
                    continue;
                }

                availableOutpostActionDefinitions.Add(outpostActionDefinition);
            }
        }

        return availableOutpostActionDefinitions.ToArray();
    }

    #endregion

    #region GhostGroup

    /// <summary>
    /// Shows the ghost section when a ghost colonized planet exists and the player knows its star
    /// system. It fills title, tooltip and population count, the FIDSI and population views for the
    /// player's own ghost, and the traitor button.
    /// </summary>
    private void RefreshGhostStatus()
    {
        ColonizedPlanet ghostColonizedPlanet = this.GhostColonizedPlanet;
        // Visibility is tested against the player's layer, so only ghosts at least Known to the
        // player are shown.
        this.GhostGroup.Visible = ghostColonizedPlanet != null && ghostColonizedPlanet.ColonizedStarSystem.Visibility[Gui.PlayerEmpire] >= EntityVisibility.Layer.Known;
        if (this.GhostGroup.Visible)
        {
            // For another empire's ghost, the tooltip names that empire's leader and explains
            // removal depending on whether the player owns the system.
            this.GhostTitle.Text = ghostColonizedPlanet.Empire == Gui.PlayerEmpire ? "%PlanetStatusGhostTitle" : "%PlanetStatusGhostByTitle";
            this.GhostTitle.TintColor = ghostColonizedPlanet.Empire.Color;

            if (ghostColonizedPlanet.Empire == Gui.PlayerEmpire)
            {
                this.GhostTitle.AgeTransform.AgeTooltip.Content = "%PlanetStatusGhostDescription";
            }
            else
            {
                GuiEmpire ghostColonizedPlanetEmpire = Gui.GuiWrapperProviderService.GetGuiEmpire(ghostColonizedPlanet.Empire);
                string title = Gui.Localize("%PlanetStatusGhostByDescription", ghostColonizedPlanetEmpire.GetLeaderName(Gui.PlayerEmpire, false, true, false, false, "%EmpireYouTitle"));
                bool haveColonizedStarSystem = ghostColonizedPlanet.ColonizedStarSystem != null && ghostColonizedPlanet.ColonizedStarSystem.Empire == Gui.PlayerEmpire;
                title += "\n" + Gui.Localize(haveColonizedStarSystem ? "%HowToDestroyGhostOnOwnSystemDescription" : "%HowToDestroyGhostOnOtherSystemDescription");
                this.GhostTitle.AgeTransform.AgeTooltip.Content = title;
            }

            // Example text: "2/4[population]" for a ghost with two of four population.
            this.GhostPopulationCount.Text = string.Format("{0}/{1}[population]", ghostColonizedPlanet.PopulationCount, ghostColonizedPlanet.MaxPopulation);
            this.GhostTitle.AgeTransform.Parent.ArrangeChildren();
            // Population views and ghost FIDSI are only shown for the local player's own ghost.
            this.GhostPopulationEnumeratorsGroup.Visible = ghostColonizedPlanet.Empire == Gui.PlayerEmpire;
            if (this.GhostPopulationEnumeratorsGroup.Visible)
            {
                if (this.GhostPopulationEnumeratorFocused.Shown)
                {
                    this.GhostPopulationEnumeratorFocused.RefreshNow();
                }

                this.GhostFidsiEnumerator.Refresh(this.GhostColonizedPlanet, 1f);
                this.GhostFidsiEnumerator.AgeTransform.ArrangeChildren();
            }

            // The ghost hover rectangle is recomputed because the title row just changed size.
            this.UpdateGhostPanelGlobalPosition();

            Diagnostics.Assert(this.colonizedStarSystemRepository != null);
            ColonizedStarSystem ghostParentStarSystem;
            // The traitor button needs a colony on this node and a ghost owned by the local
            // player. Otherwise it is hidden.
            if (this.colonizedStarSystemRepository.TryGetColony(this.Planet.NodePosition, out ghostParentStarSystem) && ghostColonizedPlanet.Empire == Gui.PlayerEmpire)
            {
                this.TraitorButton.Visible = true;

                if (this.GhostColonizedPlanet.PopulationCount <= 0)
                {
                    // Disabled when the ghost has no population.
                    this.TraitorButton.Enable = false;
                    this.TraitorButton.AgeTooltip.Content = Gui.FormatFailure("%PlanetLabelCreateTraitorFromGhostDescription", FailureFlags.NoPopulationOnPlanet);
                }
                else if (ghostParentStarSystem.GetTraitorsCount(this.GhostColonizedPlanet.Empire) >= ghostParentStarSystem.PopulationCount)
                {
                    // Also disabled when traitors of the ghost's empire already match the colony's
                    // population; for example 3 traitors in a colony of 3.
                    this.TraitorButton.Enable = false;
                    this.TraitorButton.AgeTooltip.Content = Gui.FormatFailure("%PlanetLabelCreateTraitorFromGhostDescription", FailureFlags.NoTraitorablePopulation);
                }
                else
                {
                    this.TraitorButton.Enable = true;
                    this.TraitorButton.AgeTooltip.Content = "%PlanetLabelCreateTraitorFromGhostDescription";
                }
            }
            else
            {
                this.TraitorButton.Visible = false;
            }
        }
    }

    #endregion

    #region Exploration

    /// <summary>
    /// Lists the planet's anomalies, and hides the table when there are none.
    /// </summary>
    private void RefreshPlanetAnomalies()
    {
        foreach (PlanetAnomalyItem planetAnomalyItemComponent in this.PlanetCuriositiesTable.GetChildren<PlanetAnomalyItem>(true))
        {
            planetAnomalyItemComponent.Unbind();
        }

        this.PlanetAnomaliesTable.Visible = this.Planet.Anomalies.Count > 0;
        if (this.PlanetAnomaliesTable.Visible)
        {
            this.PlanetAnomaliesTable.ReserveChildren(this.Planet.Anomalies.Count, this.PlanetAnomalyItemPrefab, "PlanetAnomalyItem");
            this.PlanetAnomaliesTable.RefreshChildrenIList(this.Planet.Anomalies, this.RefreshPlanetAnomalyItem);
            this.PlanetAnomaliesTable.ArrangeChildren();
        }
    }

    #endregion

    #region Auto refreshed information

    /// <summary>
    /// Updates title, rename state and the visible type and size texts. The rename tooltip stays
    /// empty while renaming is not possible.
    /// </summary>
    private void RefreshPlanetBasicInfo()
    {
        PlanetLabel.RefreshPlanetTitle(this.Planet, this.PlanetTitle);

        this.PlanetRenameButton.Enable = this.CanRename;
        this.PlanetRenameButton.AgeTooltip.Content = this.CanRename ? Gui.Localize("%PlanetLabelRenameDescription") : string.Empty;

        if (this.PlanetSizeGroup.Visible)
        {
            GuiElement guiElement = Gui.GetGuiElement(this.Planet.Size);
            this.PlanetSize.Text = guiElement.Title;
            this.PlanetSize.AgeTransform.AgeTooltip.Content = guiElement.Description;
        }

        if (this.PlanetTypeGroup.Visible)
        {
            GuiElement guiElement = Gui.GetGuiElement(this.Planet.Type);
            this.PlanetType.Text = guiElement.Title;
            this.PlanetType.AgeTransform.AgeTooltip.Content = guiElement.Description;
        }
    }

    /// <summary>
    /// Shows only curiosities still remaining for the local player. The table is disabled while the
    /// client state is not ready.
    /// </summary>
    private void RefreshPlanetCuriosities()
    {
        foreach (PlanetCuriosityItem planetCuriosityItemComponent in this.PlanetCuriositiesTable.GetChildren<PlanetCuriosityItem>(true))
        {
            planetCuriosityItemComponent.Unbind();
        }

        ReadOnlyCollection<Curiosity> remainingCuriosities = this.guiPlanet.GetRemainingCuriosities(Gui.PlayerEmpire);
        this.PlanetCuriositiesTable.Visible = remainingCuriosities.Count > 0;
        if (this.PlanetCuriositiesTable.Visible)
        {
            this.PlanetCuriositiesTable.ReserveChildren(remainingCuriosities.Count, this.PlanetCuriosityItemPrefab, "PlanetCuriosityItem");
            this.PlanetCuriositiesTable.RefreshChildrenIList(remainingCuriosities, this.RefreshPlanetCuriosityItem);
            this.PlanetCuriositiesTable.ArrangeChildren();
            this.PlanetCuriositiesTable.Enable = Gui.GuiGameWindowService.IsCurrentClientStateReady();
        }
    }

    /// <summary>
    /// Lists descriptor names of type PlanetGameplayType from the planet. The table is hidden when
    /// there are none.
    /// </summary>
    private void RefreshPlanetGameplayTypes()
    {
        foreach (PlanetGameplayTypeItem planetGameplayItemComponent in this.PlanetCuriositiesTable.GetChildren<PlanetGameplayTypeItem>(true))
        {
            planetGameplayItemComponent.Unbind();
        }

        this.planetGameplayTypeNames.Clear();
        this.Planet.FillDescriptorNameListFromType("PlanetGameplayType", ref this.planetGameplayTypeNames);
        this.PlanetGameplayTypeTable.Visible = this.planetGameplayTypeNames.Count > 0;
        if (this.PlanetGameplayTypeTable.Visible)
        {
            this.PlanetGameplayTypeTable.ReserveChildren(this.planetGameplayTypeNames.Count, this.PlanetGameplayTypePrefab, "PlanetGameplayType");
            this.PlanetGameplayTypeTable.RefreshChildrenIList(this.planetGameplayTypeNames, this.RefreshPlanetGameplayTypeItem);
            this.PlanetGameplayTypeTable.ArrangeChildren();
        }
    }

    /// <summary>
    /// The depletion item is unbound first, then bound and shown only when the planet is partly or
    /// fully depleted.
    /// </summary>
    private void RefreshPlanetDepletion()
    {
        this.PlanetDepletionStatusItem.Unbind();

        if (this.Planet.IsPartiallyOrFullyDepleted())
        {
            this.PlanetDepletionStatusItem.AgeTransform.Visible = true;
            this.PlanetDepletionStatusItem.Bind(this.Planet, this.HoverValueController);
        }
        else
        {
            this.PlanetDepletionStatusItem.AgeTransform.Visible = false;
        }
    }

    /// <summary>
    /// Only Colony systems show improvement status. With a built improvement, the first one is
    /// shown at full opacity with its tooltip; without one, the first pending improvement
    /// construction for this planet is shown at half opacity; otherwise the none label is shown.
    /// </summary>
    private void RefreshPlanetImprovement()
    {
        if (this.ColonizedPlanet != null && this.ColonizedPlanet.ColonizedStarSystem.State == StarSystemState.Colony)
        {
            this.ImprovementStatus.Visible = true;
            this.ImprovementNoneLabel.Visible = false;
            this.ImprovementImage.Visible = false;
            this.ImprovementTitle.Visible = false;
            this.ImprovementConstructingLabel.Visible = false;

            ReadOnlyCollection<PlanetImprovement> builtPlanetImprovements = this.ColonizedPlanet.PlanetImprovements;

            // Every part starts hidden so only the branch taken below decides what appears.
            if (builtPlanetImprovements.Count < 1)
            {
                bool isBuilding = false;
                ConstructionQueue constructionQueue = this.ColonizedPlanet.Empire.GetAgency<DepartmentOfIndustry>().GetConstructionQueue(this.ColonizedPlanet.ColonizedStarSystem);
                foreach (Construction construction in constructionQueue.PendingConstructions)
                {
                    // Only improvement constructions whose context is this colonized planet count,
                    // matched by GUID.
                    if (construction.ConstructibleElement is PlanetImprovementDefinition && construction.ConstructionContext.GUID == this.ColonizedPlanet.GUID)
                    {
                        this.ImprovementConstructingLabel.Visible = true;
                        this.ImprovementConstructingLabel.Text = "%PlanetImprovementInConstructionTitle";
                        this.ImprovementTooltip.Class = string.Empty;
                        this.ImprovementTooltip.Content = Gui.Localize("%PlanetImprovementInConstructionDescription", Gui.Localize(Gui.GetTitle(construction.ConstructibleElement.Name)));
                        this.ImprovementImage.Visible = true;
                        this.ImprovementImage.AgeTransform.Alpha = 0.5f;
                        this.ImprovementImage.Image = Gui.GetTexture(construction.ConstructibleElement.Name, Gui.ImageSize.Small);
                        this.ImprovementTooltip.AnchorMode = AgeTooltipAnchorMode.Pointer;
                        this.ImprovementTooltip.Anchor = this.ImprovementStatus;

                        isBuilding = true;
                        break;
                    }
                }

                if (!isBuilding)
                {
                    this.ImprovementNoneLabel.Visible = true;
                    this.ImprovementTooltip.Class = string.Empty;
                    this.ImprovementTooltip.Content = "%PlanetImprovementNoneDescription";
                    this.ImprovementTooltip.AnchorMode = AgeTooltipAnchorMode.Pointer;
                    this.ImprovementTooltip.Anchor = this.ImprovementStatus;
                }
            }
            else if (builtPlanetImprovements.Count >= 1)
            {
                // With several built improvements only the first is shown.
                this.ImprovementImage.Visible = true;
                this.ImprovementTitle.Visible = true;

                IGuiConstructible guiConstructible = Gui.GuiWrapperProviderService.InstantiateIGuiConstructible(builtPlanetImprovements[0].PlanetImprovementDefinition);
                this.ImprovementTitle.Text = guiConstructible.Title;
                this.ImprovementImage.Image = guiConstructible.GetImage(Gui.ImageSize.Small);
                this.ImprovementImage.AgeTransform.Alpha = 1.0f;
                this.ImprovementTooltip.Class = guiConstructible.TooltipClass;
                this.ImprovementTooltip.Target = guiConstructible;
                this.ImprovementTooltip.Context = this.ColonizedPlanet;
                this.ImprovementTooltip.AnchorMode = AgeTooltipAnchorMode.OwnerRelative;
                this.ImprovementTooltip.Anchor = null;
            }
        }
        else
        {
            this.ImprovementStatus.Visible = false;

            this.ImprovementTooltip.ReleaseData();
        }
    }

    /// <summary>
    /// Item callback for the gameplay types table. Rows without a PlanetGameplayTypeItem component
    /// are left unbound.
    /// </summary>
    private void RefreshPlanetGameplayTypeItem(AgeTransform tableItem, StaticString planetGameplayTypeName, int index)
    {
        PlanetGameplayTypeItem planetGameplayTypeItem = tableItem.GetComponent<PlanetGameplayTypeItem>();
        if (planetGameplayTypeItem != null)
        {
            planetGameplayTypeItem.Bind(planetGameplayTypeName, this.HoverValueController);
        }
    }

    /// <summary>
    /// Binds an anomaly row with the planet and the reduction definition database so the item can
    /// describe its reduction.
    /// </summary>
    private void RefreshPlanetAnomalyItem(AgeTransform tableItem, Anomaly anomaly, int index)
    {
        PlanetAnomalyItem planetAnomalyItem = tableItem.GetComponent<PlanetAnomalyItem>();
        if (planetAnomalyItem != null)
        {
            planetAnomalyItem.Bind(anomaly.AnomalyDefinition, this.Planet, this.anomalyReductionDefinitionDatabase, this.HoverValueController);
        }
    }

    /// <summary>
    /// Curiosity rows are bound only when the player has a colonized star system on this node;
    /// otherwise the row keeps its previous content.
    /// </summary>
    private void RefreshPlanetCuriosityItem(AgeTransform tableItem, Curiosity planetCuriosity, int index)
    {
        PlanetCuriosityItem curiosityItem = tableItem.GetComponent<PlanetCuriosityItem>();
        if (curiosityItem != null)
        {
            IColonizedStarSystemRepositoryService colonizedStarSystemRepositoryService = Cyrotor.Unity.Framework.Services.GetService<IColonizedStarSystemRepositoryService>();
            ColonizedStarSystem starSystem = null;
            if (colonizedStarSystemRepositoryService.TryGetValue(Gui.PlayerEmpire, this.Planet.StarSystemNode.NodePosition, out starSystem))
            {
                curiosityItem.Bind(planetCuriosity, this.Client, PlanetCuriosityItem.CuriosityInteraction.System, starSystem, true, this.HoverValueController);
                curiosityItem.Refresh();
            }
        }
    }

    /// <summary>
    /// Deposit rows for viewers other than the owner wrap the raw deposit. The colonized variant
    /// below wraps the owner's deposit the same way.
    /// </summary>
    private void RefreshResourceDepositItem(AgeTransform tableItem, ResourceDeposit resourceDeposit, int index)
    {
        ResourceDepositItem resourceDepositItem = tableItem.GetComponent<ResourceDepositItem>();

        if (resourceDepositItem != null)
        {
            GuiResourceDeposit guiResourceDeposit = new GuiResourceDeposit(resourceDeposit);
            resourceDepositItem.Refresh(guiResourceDeposit);
        }
    }

    private void RefreshColonizedResourceDepositItem(AgeTransform tableItem, ColonizedResourceDeposit resourceDeposit, int index)
    {
        ResourceDepositItem resourceDepositItem = tableItem.GetComponent<ResourceDepositItem>();

        if (resourceDepositItem != null)
        {
            GuiResourceDeposit guiResourceDeposit = new GuiResourceDeposit(resourceDeposit);
            resourceDepositItem.Refresh(guiResourceDeposit);
        }
    }

    #endregion

    #region Events

    /// <summary>
    /// Keeps the outpost highlight target registered exactly while the group is visible, and only
    /// for the local player's outpost. It reads ColonizedPlanet when making the group visible, so
    /// that planet must be set then.
    /// </summary>
    private void SetOutpostGroupVisible(bool visible)
    {
        this.OutpostGroup.Visible = visible;
        if (visible)
        {
            if (!this.OutpostActionHighlightTarget.IsRegistered)
            {
                if (this.ColonizedPlanet.Empire == Gui.PlayerEmpire)
                {
                    this.OutpostActionHighlightTarget.Register();
                }
            }
        }
        else
        {
            if (this.OutpostActionHighlightTarget.IsRegistered)
            {
                this.OutpostActionHighlightTarget.Unregister();
            }
        }
    }

    /// <summary>
    /// Binds one outpost action item to its definition and to the running action from the map, or
    /// null when none runs, for the planet's star system.
    /// </summary>
    private void RefreshOutpostActionItem(AgeTransform tableItem, OutpostActionDefinition definition, int index)
    {
        OutpostActionItem outpostActionItem = tableItem.GetComponent<OutpostActionItem>();

        if (outpostActionItem != null)
        {
            OutpostAction action = null;
            if (this.outpostActionByDefinition.ContainsKey(definition))
            {
                action = this.outpostActionByDefinition[definition];
            }
            outpostActionItem.Bind(definition, action, this.ColonizedPlanet.ColonizedStarSystem, Gui.PlayerEmpire, this.gameObject);
        }
    }

    /// <summary>
    /// Looks up the local player's colonized star system on this planet's node; callers treat null
    /// as none.
    /// </summary>
    private ColonizedStarSystem GetPlayerColonizedStarSystem()
    {
        IColonizedStarSystemRepositoryService colonizedStarSystemService = Cyrotor.Unity.Framework.Services.GetService<IColonizedStarSystemRepositoryService>();
        Diagnostics.Assert(colonizedStarSystemService != null);

        return colonizedStarSystemService.GetValue(Gui.PlayerEmpire, this.Planet.StarSystemNode.NodePosition);
    }

    /// <summary>
    /// Applies the spacing to the income table and every child table, arranging each child before
    /// the parent so the parent uses their new heights.
    /// </summary>
    private void SetIncomeTableVerticalSpacing(float verticalSpacing)
    {
        this.IncomeTable.VerticalSpacing = verticalSpacing;

        for (int i = 0; i < this.IncomeTable.Children.Count; i++)
        {
            if (this.IncomeTable.Children[i].IsTable)
            {
                this.IncomeTable.Children[i].VerticalSpacing = verticalSpacing;
                this.IncomeTable.Children[i].ArrangeChildren();
            }
        }
        this.IncomeTable.ArrangeChildren();
    }

    /// <summary>
    /// Arranges the ghost group first, so the global position read next uses its current height.
    /// </summary>
    private void UpdateGhostPanelGlobalPosition()
    {
        this.GhostGroup.ArrangeChildren();
        Rect lastChildGlobalPosition = this.GhostGroup.GetGlobalPosition();
        // The hover rectangle spans the whole label's width but starts at the ghost group's top.
        // Its height is the group's height.
        this.ghostPanelGlobalPosition = new Rect(this.globalPosition.x, lastChildGlobalPosition.y, this.globalPosition.width, lastChildGlobalPosition.height);
    }

    /// <summary>
    /// A click while a hint is active only activates the hint, and in god mode unlocks the hinted
    /// technology. Otherwise god mode colonizes directly. The normal path queues the colonization
    /// construction in the player's system on this node and notifies the build client.
    /// </summary>
    private void OnColonizeCb(GameObject obj = null)
    {
        if (Gui.IsHintActive(this.ColonizeButton.AgeTransform))
        {
            Gui.ActivateHint(this.ColonizeButton.AgeTransform);
            if (GodGalaxyCursor.IsGuiInGodMode())
            {
                GuiButtonHint buttonHint = ColonizeButton.GetComponent<GuiButtonHint>();
                if (buttonHint != null && buttonHint.GuiTechnology != null)
                {
                    Order order = new OrderUnlockTechnology(Gui.PlayerEmpire.Index, buttonHint.GuiTechnology.Name);
                    Gui.GetActivePlayerController().PostOrder(order);
                }
            }
            return;
        }
        if (GodGalaxyCursor.IsGuiInGodMode())
        {
            Order godOrder0 = new OrderColonize(Gui.PlayerEmpire.Index, this.Planet.GUID);
            Gui.GetActivePlayerController().PostOrder(godOrder0);
            return;
        }

        Diagnostics.Assert(this.ColonizationConstructible != null);

        Empire empire = Gui.PlayerEmpire;
        ColonizedStarSystem colonizedStarSystem = this.GetPlayerColonizedStarSystem();

        // Colonization is queued in the player's system on this node, so without one the click
        // only logs an error.
        if (colonizedStarSystem == null)
        {
            Gui.LogError("The empire has no ColonizedStarSystem on the planet's node.");
            return;
        }

        Order playerOrder = new OrderQueuePlanetColonizationConstruction(empire.Index, colonizedStarSystem.GUID, this.ColonizationConstructible.Name, this.Planet.GUID);
        Gui.GetActivePlayerController().PostOrder(playerOrder);
        // The build client hears about the click only after the order is posted.
        this.buildClient.SendMessage("OnClickColonizeButton", this);
    }

    /// <summary>
    /// Terraform, build and anomaly clicks are forwarded to the build client as messages naming the
    /// action.
    /// </summary>
    private void OnTerraformCb(GameObject obj = null)
    {
        this.buildClient.SendMessage("OnClickTerraformButton", this);
    }

    private void OnBuildInfrastructureCb(GameObject obj = null)
    {
        this.buildClient.SendMessage("OnClickBuildButton", this);
    }

    private void OnReduceAnomalyCb(GameObject obj = null)
    {
        // An active hint takes the click instead of the anomaly action.
        if (Gui.IsHintActive(this.ReduceAnomalyButton.AgeTransform))
        {
            Gui.ActivateHint(this.ReduceAnomalyButton.AgeTransform);
            return;
        }
        this.buildClient.SendMessage("OnClickAnomaliesButton", this);
    }

    /// <summary>
    /// Toggles an outpost action: a running action is cancelled, otherwise the action is started on
    /// the star system. Either order refreshes the outpost section when its ticket completes.
    /// </summary>
    private void OnOutpostActionSwitchCb(OutpostActionItem item)
    {
        Ticket ticket;
        if (item.Action != null)
        {
            OrderCancelEntityAction order = new OrderCancelEntityAction(this.ColonizedPlanet.ColonizedStarSystem.Empire.Index, item.Action.Id, true);
            Gui.PlayerEmpire.PlayerControllers.Client.PostOrder(order, out ticket, this.OnOutpostActionOrderComplete);
        }
        else
        {
            OrderEntityAction order = new OrderEntityAction(this.ColonizedPlanet.ColonizedStarSystem.Empire.Index, item.Definition, this.ColonizedPlanet.ColonizedStarSystem);
            Gui.PlayerEmpire.PlayerControllers.Client.PostOrder(order, out ticket, this.OnOutpostActionOrderComplete);
        }
    }

    private void OnOutpostActionOrderComplete(object sender, TicketRaisedEventArgs e)
    {
        this.RefreshOutpostProgress();
    }

    /// <summary>
    /// Flips the toggle right away. If decolonization is scheduled, its action is cancelled;
    /// otherwise a confirmation box opens, and the order is posted only when Ok is chosen.
    /// </summary>
    private void OnDecolonizeToggleCb(GameObject obj = null)
    {
        this.DecolonizeToggle.State = !this.DecolonizeToggle.State;
        ColonizedStarSystem starSystem = this.ColonizedPlanet.ColonizedStarSystem;
        // The branch follows the simulation's schedule flag, not the toggle state that was just
        // flipped.
        if (starSystem.IsScheduledForDecolonization)
        {
            DepartmentOfLabour departmentOfLabour = starSystem.Empire.GetAgency<DepartmentOfLabour>();
            Diagnostics.Assert(departmentOfLabour != null);

            EntityAction decolonizeAction = departmentOfLabour.GetEntityActionByEntityAndType<DecolonizeStarSystemAction>(starSystem);
            Diagnostics.Assert(decolonizeAction != null);

            OrderCancelEntityAction cancelOrder = new OrderCancelEntityAction(starSystem.Empire.Index, decolonizeAction.Id, false);
            Gui.GetActivePlayerController().PostOrder(cancelOrder);
        }
        else
        {
            Gui.GuiService.ShowMessage("%PlanetDecolonizeConfirmationDescription", MessageBoxType.IMPORTANT, this.OnConfirmDecolonize, "%MessageBoxConfirmationTitle");
        }
    }

    /// <summary>
    /// On Ok, posts the decolonize entity action for the planet's star system. Any other result
    /// posts nothing.
    /// </summary>
    private void OnConfirmDecolonize(object sender, MessageBoxResultEventArgs e)
    {
        if (e.Result == MessageBoxResult.Ok)
        {
            EntityActionDefinition entityActionDefinition = EntityActionDefinition.GetEntityActionDefinition(global::DecolonizeStarSystemAction.ActionDefinitionReference);
            Diagnostics.Assert(entityActionDefinition != null);
            Order order = new OrderEntityAction(this.ColonizedPlanet.ColonizedStarSystem.Empire.Index, entityActionDefinition, this.ColonizedPlanet.ColonizedStarSystem);
            Gui.GetActivePlayerController().PostOrder(order);
        }
    }

    /// <summary>
    /// A click on the background closes the constructible panel.
    /// </summary>
    protected void OnBackgroundClickedCb(GameObject obj)
    {
        this.ConstructiblePanel.Hide();
    }

    /// <summary>
    /// Opens the rename dialog with the current name. Each edit is checked by
    /// OnPlanetRenameInputChanged, and the accepted name goes to OnPlanetRenameInputValidated.
    /// </summary>
    protected void OnRenamePlanetCb()
    {
        Gui.GuiService.RequestNewName(Gui.Localize("%PlanetLabelRenameInputDescription", this.Planet.LocalizedName), this.Planet.LocalizedName, PlanetNameMaxChars, this.OnPlanetRenameInputChanged, this.OnPlanetRenameInputValidated);
    }

    /// <summary>
    /// The status label acts as a button only to activate its hint when one is active.
    /// </summary>
    private void OnClickPlanetStatusCb(GameObject obj)
    {
        AgeControlButton buttonMode = this.PlanetStatus.GetComponent<AgeControlButton>();
        if (buttonMode != null && Gui.IsHintActive(buttonMode.AgeTransform))
        {
            Gui.ActivateHint(buttonMode.AgeTransform);
        }
    }

    /// <summary>
    /// Posts an order turning the ghost's population into traitors in the colony on this node, then
    /// flags the label dirty when the order completes.
    /// </summary>
    private void OnClickGhostTraitorButtonCb(GameObject obj)
    {
        Diagnostics.Assert(this.GhostColonizedPlanet != null);
        Diagnostics.Assert(this.colonizedStarSystemRepository != null);

        ColonizedStarSystem ghostParentStarSystem;
        if (this.colonizedStarSystemRepository.TryGetColony(this.Planet.NodePosition, out ghostParentStarSystem))
        {
            OrderTurnGhostPopulationIntoTraitor order = new OrderTurnGhostPopulationIntoTraitor(this.GhostColonizedPlanet.Empire.Index, this.GhostColonizedPlanet.GUID, ghostParentStarSystem.GUID);
            Gui.GetActivePlayerController().PostOrder(order, this.OnOrderComplete);
        }
    }

    /// <summary>
    /// Rejects an empty name, and any name that matches, ignoring case, another planet in any star
    /// system. The failure descriptions are keys for the rename dialog.
    /// </summary>
    private bool OnPlanetRenameInputChanged(string previousName, string newName, ref string failureDescription)
    {
        if (string.IsNullOrEmpty(newName))
        {
            failureDescription = "RenameEmpty";
            return false;
        }

        // Check if the new name is already used by another planet
        List<GameNode> nodes = new List<GameNode>(Gui.Game.Galaxy.GameNodes);
        // The galaxy's nodes are copied into a list before the scan.
        foreach (GameNode node in nodes)
        {
            StarSystemNode starSystemNode = node as StarSystemNode;
            if (starSystemNode == null)
            {
                continue;
            }

            foreach (Planet planet in starSystemNode.Planets)
            {
                if (planet == this.Planet)
                {
                    continue;
                }

                // Compared in upper case, so "Terra" and "TERRA" count as the same name.
                if (planet.LocalizedName.ToUpper() == newName.ToUpper())
                {
                    failureDescription = "RenameAlreadyUsed";
                    return false;
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Posts the rename order for the active player's empire. On completion the label is flagged
    /// dirty to show the new title.
    /// </summary>
    private void OnPlanetRenameInputValidated(string newName)
    {
        PlayerController playerController = Gui.GetActivePlayerController();
        Order order = new OrderRenamePlanet(playerController.Empire.Index, this.Planet, newName);
        Ticket ticket;
        playerController.PostOrder(order, out ticket, this.OnOrderComplete);
    }

    /// <summary>
    /// Shared completion callback; it only flags the label dirty.
    /// </summary>
    private void OnOrderComplete(object sender, TicketRaisedEventArgs e)
    {
        this.Dirty = true;
    }

    #endregion

    #region Dependent Model events

    /// <summary>
    /// The department handlers below only set Dirty; none of them updates the GUI inside the event
    /// itself.
    /// </summary>
    private void DepartmentOfIndustry_ConstructionChange(object sender, ConstructionChangeEventArgs e)
    {
        this.Dirty = true;
    }

    private void DepartmentOfLabour_EntityActionsChanged(object sender, System.ComponentModel.CollectionChangeEventArgs e)
    {
        this.Dirty = true;
    }

    private void DepartmentOfTheTreasury_ResourcePropertyChange(object sender, ResourcePropertyChangeEventArgs e)
    {
        this.Dirty = true;
    }

    private void DepartmentOfTheTreasury_ResourceCollectionPassEnded(object sender, EventArgs e)
    {
        this.Dirty = true;
    }

    #endregion
}
