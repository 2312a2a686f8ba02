/*
 * Drives one planet's label in the system orbital view: the planet card, FIDSI figures, deposits,
 * anomalies, curiosities and the action buttons for colonizing, outposts, destruction, probes,
 * terraforming, restoring and anomaly reduction. Load prepares score symbols and the
 * super-colonize definition. BindPlanet attaches a planet and subscribes to planet and encounter
 * events, and UnbindPlanet undoes this. Refresh either fills the card as unknown or runs the
 * section refreshers in a fixed order, since later steps read visibility set by earlier ones.
 * Those refreshers share the failureInfos list as scratch space, and the event handlers only mark
 * things dirty for the next refresh.
 */
#define ENABLE_DIAGNOSTICS

using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

/// <summary>
/// Label variant for the system orbital view; every section is rebuilt from live game state on each
/// Refresh rather than cached between refreshes.
/// </summary>
public class PlanetLabel_SystemOrbital : PlanetLabel
{
    #region Serialized Fields
	#region Planet orbital card
	/// <summary>
	/// Card widgets. PlanetOrbitalCardContainer gets its bottom margin rewritten in Refresh,
	/// depending on whether any secondary button is visible.
	/// </summary>
	[Header("Planet Orbital Card")]
	public AgeTransform PlanetOrbitalCardContainer;
    /// <summary>
    /// Tinted black for uncolonized or unknown planets, and otherwise with the colonize status
    /// color.
    /// </summary>
    public AgePrimitiveImage PlanetCardBackground;
    public AgePrimitiveLabel PlanetName;
    public AgePrimitiveLabel PlanetSizeAndType;
    /// <summary>
    /// Holds the outpost timer and cancel icon; Refresh rearranges it right after
    /// RefreshOutpostStatus changes their visibility.
    /// </summary>
    public AgeTransform PlanetStatusLine;
    /// <summary>
    /// Its tint, set by PlanetLabel.RefreshPlanetStatus, is copied onto the planet name and
    /// background in RefreshPlanetInformation.
    /// </summary>
    public AgePrimitiveLabel ColonizeStatus;
    /// <summary>
    /// Shown only when a ghost colony on this planet is at least Known to the player.
    /// </summary>
    public AgePrimitiveImage HauntIcon;
    /// <summary>
    /// Shows a turn count, an infinity symbol or a dash, depending on the outpost branch taken in
    /// RefreshOutpostStatus.
    /// </summary>
    public AgePrimitiveLabel OutpostTimer;
    /// <summary>
    /// Reset to empty on each outpost refresh; text is set only when another empire's outpost has a
    /// finite growth countdown.
    /// </summary>
    public AgeTooltip OutpostTooltip;
    public AgeTransform OutpostCancelIcon;
    /// <summary>
    /// Visible only while the planet sits in a decaying colonized system; its tooltip text depends
    /// on which empire caused the decay.
    /// </summary>
    public AgeTransform HuntingGroundsIcon;

    /// <summary>
    /// Used when the planet is colonized; otherwise it stays hidden and only supplies the property
    /// list for FidsiScoreTable.
    /// </summary>
    public FidsiEnumerator FidsiEnumerator;
    public Transform FidsiScoreLinePrefab;
    /// <summary>
    /// One score line per FIDSI property, created in BindPlanet for uncolonized planets and
    /// refreshed in RefreshFIDSI.
    /// </summary>
    public AgeTransform FidsiScoreTable;

    /// <summary>
    /// One container from this prefab is reserved per visible anomaly, deposit and curiosity item.
    /// </summary>
    public Transform OrbitalFeatureContainerPrefab;

    /// <summary>
    /// Children are bound in order: anomalies first, then deposits, then curiosities.
    /// </summary>
    public AgeTransform OrbitalFeatureContainersTable;
    public AgeTransform PlanetAnomaliesTable;
    public Transform PlanetAnomalyItemPrefab;
    public AgeTransform PlanetCuriositiesTable;
    public Transform PlanetCuriosityItemPrefab;
    public Transform ResourceDepositPrefab;
    public AgeTransform ResourceDepositsGroup;
    /// <summary>
    /// Targets the same GuiPlanet as PlanetTooltipFrame on revealed nodes, or shows the
    /// unknown-status text otherwise.
    /// </summary>
    public AgeTooltip PlanetInfoTooltip;
	#endregion

	#region On planet buttons

	#region Colonization
	/// <summary>
	/// RefreshColonizationStatus picks at most one of colonize, unfallen-disabled colonize, Vodyani
	/// hint, Umbral Choir hint or outpost buyout; restoration logic may hide them again afterwards.
	/// </summary>
	[Header("On Planet Buttons")]
    public AgeControlButton ColonizeButton;
	public AgeControlButton VodyaniHintButton;
	public AgeControlButton UmbralChoirHintButton;
	public AgeControlButton BuyOutpostButton;
    /// <summary>
    /// Shown only while the colonize button is usable, and hidden when colonization fails.
    /// </summary>
    public AgeTransform ColonizeWave;
    public AgeTransform BuyOutpostWave;
    /// <summary>
    /// Exactly one of these two icons is shown; the with-resources icon appears only while free
    /// super-colonization is still recharging.
    /// </summary>
    public AgeTransform ColonizeWithoutResourcesIcon;
    public AgeTransform ColonizeWithResourcesIcon;
    /// <summary>
    /// Visibility is computed in RefreshPirateFaction, which also depends on ColonizeButton being
    /// hidden.
    /// </summary>
    public AgeTransform PirateLairGroup;
    public AgePrimitiveImage PirateIcon;
    public AgeControlButton MinorFactionButton;
    public AgePrimitiveImage MinorFactionIcon;
    #endregion

    #region Bottom group
    /// <summary>
    /// Secondary buttons. When none of them is visible the table is hidden and its space is added
    /// to the card's bottom margin.
    /// </summary>
    [Header("BottomGroup")]
	public AgeTransform SecondaryButtonsTable;
	public AgeControlButton DestroyButton;
	/// <summary>
	/// The static circle shows when no probe is on the planet and the animated circle when one is,
	/// tinted with the probing fleet's empire color.
	/// </summary>
	public AgeControlButton MiningProbeButton;
	public AgeTransform MiningProbeButtonCircle;
	public AgePrimitiveImage MiningProbeButtonAnimatedCircle;
	public AgeControlButton TerraformationButton;
	public AgeControlButton RestorationButton;
	/// <summary>
	/// In-progress buttons are enabled only for the empire running the action, and show remaining
	/// turns plus a cancel hint.
	/// </summary>
	public AgeControlButton InProgressTerraformationButton;
	public AgeTransform InProgressTerraformationButtonCircle;
	public AgePrimitiveImage InProgressTerraformationIcon;
	public AgePrimitiveImage InProgressTerraformationAnimatedCircle;
	public AgeControlButton InProgressRestorationButton;
	public AgeTransform InProgressRestorationButtonCircle;
	public AgePrimitiveImage InProgressRestorationIcon;
	public AgePrimitiveImage InProgressRestorationAnimatedCircle;
	/// <summary>
	/// Hidden whenever any anomaly reduction exists on the planet, even one past its Main state.
	/// </summary>
	public AgeControlButton AnomalyReductionButton;
	public AgeControlButton InProgressAnomalyReductionButton;
	public AgeTransform InProgressAnomalyReductionButtonCircle;
	public AgePrimitiveImage InProgressAnomalyReductionAnimatedCircle;
	public AgePrimitiveImage InProgressAnomalyReductionIcon;
	#endregion

	#endregion

    #endregion

    #region Private Variables
	/// <summary>
	/// Cursor into OrbitalFeatureContainersTable children: BindContainer advances it and
	/// RefreshOrbitalContainersTable resets it to zero before binding.
	/// </summary>
	[NonSerialized]
	private int containerIndex;
    /// <summary>
    /// Non-null only while a tutorial key for the colonize button is registered; removed in
    /// UnbindPlanet or when the button stops being enabled.
    /// </summary>
    private string colonizeButtonTutorialKey;
    /// <summary>
    /// Shared scratch list of failure reasons. Each refresher clears or fills it in turn, so its
    /// contents only describe the check that ran last.
    /// </summary>
    private List<FailureInfo> failureInfos = new List<FailureInfo>();
    /// <summary>
    /// Five colored symbol tags indexed by score line position; BindScoreLine reads
    /// fidsiSymbols[index], so DisplayedProperties above five would index past the end.
    /// </summary>
    private List<string> fidsiSymbols = new List<string>();
    /// <summary>
    /// Backing field for EncounterRepositoryService; use the property so the event subscription
    /// moves with the value.
    /// </summary>
    private IEncounterRepositoryService privateEncounterRepositoryService;
	#endregion

	/// <summary>
	/// Supplies the FidsThresholds used by every score line; looked up once in Load.
	/// </summary>
	public FidsiParametersGuiElement FidsiParametersGuiElement { get; private set; }

    /// <summary>
    /// True when some decaying colonized system at this node position lists this planet among its
    /// colonized planets. Several systems can share a node position, so every one is checked.
    /// </summary>
    private bool IsPlanetDecaying
    {
        get
        {
            IColonizedStarSystemRepositoryService colonizedStarSystemService = Services.GetService<IColonizedStarSystemRepositoryService>();
            Gui.AssertNotNull(colonizedStarSystemService);

            // The first decaying system holding this planet decides the answer; systems not in
            // decay are skipped even if they hold the planet.
            foreach (var currentStarSystem in colonizedStarSystemService.GetValues(this.Planet.StarSystemNode.NodePosition))
            {
                if (currentStarSystem.IsInDecay)
                {
                    var currentColonizedPlanet = currentStarSystem.GetColonizedPlanet(this.Planet);
                    if (currentColonizedPlanet != null)
                    {
                        return true;
                    }
                }
            }

            return false;
        }
    }

    /// <summary>
    /// Unlike IsPlanetDecaying, any decaying system at the node counts, whether or not it holds
    /// this planet; it only changes description texts.
    /// </summary>
    private bool IsSystemDecaying
    {
        get
        {
            IColonizedStarSystemRepositoryService colonisedStarSystemService = Services.GetService<IColonizedStarSystemRepositoryService>();

            foreach (var currentStarSystem in colonisedStarSystemService.GetValues(this.Planet.StarSystemNode.NodePosition))
            {
                if (currentStarSystem.IsInDecay)
                {
                    return true;
                }
            }

            return false;
        }
    }

    /// <summary>
    /// Walks the same systems in the same order as IsPlanetDecaying and returns the first match's
    /// decay causer. That value can itself be null, so the caller checks it.
    /// </summary>
    private Empire EmpireWhoCausedDecay
    {
       
        get
        {
            IColonizedStarSystemRepositoryService colonizedStarSystemService = Services.GetService<IColonizedStarSystemRepositoryService>();

            foreach (var currentStarSystem in colonizedStarSystemService.GetValues(this.Planet.StarSystemNode.NodePosition))
            {
                if (currentStarSystem.IsInDecay)
                {
                    var currentColonizedPlanet = currentStarSystem.GetColonizedPlanet(this.Planet);
                    if (currentColonizedPlanet != null)
                    {
                        return currentStarSystem.EmpireWhoCausedDecay;
                    }
                }
            }

            return null;
        }
    }

    /// <summary>
    /// Same search as EmpireWhoCausedDecay, so both properties describe the same system; returns
    /// its owning empire, or null when no decaying system holds the planet.
    /// </summary>
    private Empire EmpireWhoOwnedPlanet
    {

        get
        {
            IColonizedStarSystemRepositoryService colonizedStarSystemService = Services.GetService<IColonizedStarSystemRepositoryService>();

            foreach (var currentStarSystem in colonizedStarSystemService.GetValues(this.Planet.StarSystemNode.NodePosition))
            {
                if (currentStarSystem.IsInDecay)
                {
                    var currentColonizedPlanet = currentStarSystem.GetColonizedPlanet(this.Planet);
                    if (currentColonizedPlanet != null)
                    {
                        return currentStarSystem.Empire;
                    }
                }
            }

            return null;
        }
    }

    /// <summary>
    /// The setter detaches the change handler from the old service before attaching it to the new
    /// one. Reassigning the same service therefore leaves one subscription, and assigning null, as
    /// UnbindPlanet does, removes it.
    /// </summary>
    private IEncounterRepositoryService EncounterRepositoryService
	{
		get
		{
			return this.privateEncounterRepositoryService;
		}
		set
		{
			if (this.privateEncounterRepositoryService != null)
			{
				this.privateEncounterRepositoryService.EncounterRepositoryChange -= this.EncounterRepository_EncounterRepositoryChange;
			}
			this.privateEncounterRepositoryService = value;
			if (this.privateEncounterRepositoryService != null)
			{
				this.privateEncounterRepositoryService.EncounterRepositoryChange += this.EncounterRepository_EncounterRepositoryChange;
			}
		}
	}

	/// <summary>
	/// Set in Load and cleared in Unload; GetColonizationButtonDescription reads its
	/// ColonizationTemporaryEffect, so it must only run between the two.
	/// </summary>
	private SuperColonizeFleetActionDefinition SuperColonizeActionDefinition { get; set; }

	#region Public Implementations
	/// <summary>
	/// Fills the FIDSI symbols in the order food, industry, dust, science, prestige, which
	/// BindScoreLine matches by index to the enumerator's properties.
	/// </summary>
	public override void Load()
	{
		base.Load();

        // Cleared first so a second Load does not append the five tags again.
        this.fidsiSymbols.Clear();
		this.fidsiSymbols.Add("[foodColored]");
		this.fidsiSymbols.Add("[industryColored]");
		this.fidsiSymbols.Add("[dustColored]");
		this.fidsiSymbols.Add("[scienceColored]");
		this.fidsiSymbols.Add("[prestigeColored]");
		
		this.FidsiScoreTable.StrictVisibility = true;
		this.FidsiParametersGuiElement = Gui.GetGuiElement("FidsiParameters") as FidsiParametersGuiElement;
		// Resolved from the shared action definition reference; the assert flags a missing or
		// differently typed definition.
		this.SuperColonizeActionDefinition = EntityActionDefinition.GetEntityActionDefinition(SuperColonizeFleetAction.ActionDefinitionReference) as SuperColonizeFleetActionDefinition;
		Gui.AssertNotNull(this.SuperColonizeActionDefinition);
	}

	/// <summary>
	/// Drops the super-colonize definition after the base unload; a refresh after this point would
	/// fail inside GetColonizationButtonDescription.
	/// </summary>
	public override void Unload()
	{
		base.Unload();
		this.SuperColonizeActionDefinition = null;
	}

	/// <summary>
	/// Binds the label to a planet and its tooltips. The planet construction event and the
	/// encounter repository event are both subscribed here and released in UnbindPlanet.
	/// </summary>
	public override void BindPlanet(Planet planet, float planetRadiusFactor)
	{
		base.BindPlanet(planet, planetRadiusFactor);
		this.Planet.OnPlanetConstructionStatusChanged += this.Planet_OnPlanetConstructionStatusChanged;
		this.EncounterRepositoryService = Services.GetService<IEncounterRepositoryService>();
		Gui.AssertNotNull(this.EncounterRepositoryService);
		// The enumerator is loaded even for uncolonized planets, since its FidsiProperties list
		// drives the score table below.
		this.FidsiEnumerator.LoadPlanet(planet, null, AgeTooltipAnchorMode.SelfBoundMouseWithMargin);
		// Score lines are created and bound once here for uncolonized planets; later refreshes
		// only update their values through RefreshScoreLine.
		if (planet.ColonizedPlanet == null)
		{
			this.FidsiEnumerator.AgeTransform.Visible = false;
			this.FidsiScoreTable.ReserveChildren(this.FidsiEnumerator.FidsiProperties.Count, this.FidsiScoreLinePrefab, "Item");
			this.FidsiScoreTable.RefreshChildrenIList(this.FidsiEnumerator.FidsiProperties, this.BindScoreLine);
		}
		// One GuiPlanet instance is shared by both tooltips.
		var tooltipGuiPlanet = new GuiPlanet(this.Planet);
		// Revealed nodes get the rich Planet tooltip that follows the mouse. Unrevealed ones get
		// plain unknown-status text anchored to PlanetInfoTooltip's own transform.
		if (base.IsNodeRevealed)
		{
			this.PlanetTooltipFrame.Class = "Planet";
			this.PlanetTooltipFrame.Anchor = null;
			this.PlanetTooltipFrame.AnchorMode = AgeTooltipAnchorMode.SelfBoundMouseWithMargin;
			this.PlanetTooltipFrame.Target = tooltipGuiPlanet;
			this.PlanetInfoTooltip.Class = "Planet";
			this.PlanetInfoTooltip.Anchor = null;
			this.PlanetInfoTooltip.AnchorMode = AgeTooltipAnchorMode.SelfBoundMouseWithMargin;
			this.PlanetInfoTooltip.Target = tooltipGuiPlanet;
		}
		else
		{
			this.PlanetTooltipFrame.Class = string.Empty;
			this.PlanetTooltipFrame.Content = "%PlanetStatusUnknownDescription";
			this.PlanetTooltipFrame.Anchor = this.PlanetInfoTooltip.AgeTransform;
			this.PlanetTooltipFrame.AnchorMode = AgeTooltipAnchorMode.ChildBoundMouseWithMargin;
			this.PlanetInfoTooltip.Class = string.Empty;
			this.PlanetInfoTooltip.Content = "%PlanetStatusUnknownDescription";
			this.PlanetInfoTooltip.Anchor = this.PlanetInfoTooltip.AgeTransform;
			this.PlanetInfoTooltip.AnchorMode = AgeTooltipAnchorMode.ChildBoundMouseWithMargin;
		}
	}

	/// <summary>
	/// Releases tooltips and item bindings, then removes subscriptions. base.UnbindPlanet runs last
	/// because the unsubscribe still needs this.Planet.
	/// </summary>
	public override void UnbindPlanet()
	{
		this.FidsiEnumerator.ReleaseTooltips();
		this.PlanetTooltipFrame.ReleaseData();
		this.PlanetInfoTooltip.ReleaseData();
		// Every anomaly and curiosity child is unbound, including hidden ones left over from
		// earlier refreshes.
		for (var i = 0; i < this.PlanetAnomaliesTable.Children.Count; i++)
		{
			var planetAnomalyItem = this.PlanetAnomaliesTable.Children[i].GetComponent<PlanetAnomalyItem>();
			planetAnomalyItem.Unbind();
		}
		for (var i = 0; i < this.PlanetCuriositiesTable.Children.Count; i++)
		{
			var planetCuriosityItem = this.PlanetCuriositiesTable.Children[i].GetComponent<PlanetCuriosityItem>();
			planetCuriosityItem.Unbind();
		}
		// Removes the colonize tutorial key so it does not outlive this label.
		if (!string.IsNullOrEmpty(this.colonizeButtonTutorialKey))
		{
			ITutorialManagementService tutorialManagementService = Services.GetService<ITutorialManagementService>();
			Gui.AssertNotNull(tutorialManagementService);
			tutorialManagementService.RemoveKey(this.colonizeButtonTutorialKey);
			colonizeButtonTutorialKey = null;
		}
		EncounterRepositoryService = null;
		this.Planet.OnPlanetConstructionStatusChanged -= this.Planet_OnPlanetConstructionStatusChanged;
		base.UnbindPlanet();
	}

	/// <summary>
	/// Order matters here. RefreshRestorationStatus can hide buttons that RefreshColonizationStatus
	/// showed. RefreshPirateFaction reads ColonizeButton.Visible. RefreshOrbitalContainersTable
	/// must run last, because it counts visible children of the anomaly, curiosity and deposit
	/// tables.
	/// </summary>
	protected override void Refresh()
	{
		base.Refresh();
		// Nothing is refreshed while the label is hidden or has no planet bound.
		if (!base.Shown || this.Planet == null)
		{
			return;
		}
		if (!IsNodeRevealed)
		{
			this.RefreshAsUnrevealedNode();
			return;
		}
		this.RefreshPlanetInformation();
		this.RefreshOutpostStatus();
		// Arranged right after the outpost timer and cancel icon change their visibility.
		this.PlanetStatusLine.ArrangeChildren(false);
		this.RefreshColonizationStatus();
		this.RefreshDestructionStatus();
		this.RefreshMiningProbeStatus();
		this.RefreshTerraformationStatus();
		this.RefreshRestorationStatus();
		this.RefreshAnomalyReductionStatus();
		this.RefreshMinorFaction();
		this.RefreshPirateFaction();
		// The secondary table's visibility follows its children, so it is checked only after all
		// the button refreshers have run.
		if (this.SecondaryButtonsTable.GetVisibleChildrenCount() > 0)
		{
			this.SecondaryButtonsTable.Visible = true;
			this.PlanetOrbitalCardContainer.PixelMarginBottom = 0f;
			this.SecondaryButtonsTable.ArrangeChildren(false);
		}
		else
		{
			this.SecondaryButtonsTable.Visible = false;
			// The hidden table's full height plus both margins becomes the card's bottom margin;
			// for example, height 40 with top 6 and bottom 4 gives 50 pixels.
			this.PlanetOrbitalCardContainer.PixelMarginBottom = this.SecondaryButtonsTable.Height + this.SecondaryButtonsTable.PixelMarginBottom + this.SecondaryButtonsTable.PixelMarginTop;
		}

		// Decay tooltip cases are checked in order: a causer with motherships, a pirate causer, an
		// owner that caused its own decay and can root systems, and otherwise a generic text.
		if (this.IsPlanetDecaying)      
        {
            Empire empireWhoCausedDecay = this.EmpireWhoCausedDecay;
            Empire empireWhoOwnedPlanet = this.EmpireWhoOwnedPlanet;

            if (empireWhoCausedDecay != null && empireWhoCausedDecay.HasMotherships)
            {
                this.HuntingGroundsIcon.Visible = true;
                this.HuntingGroundsIcon.AgeTooltip.Content = "%PlanetIsDecayingVampirilisDescription";
            }
            else if (empireWhoCausedDecay != null && empireWhoCausedDecay is PirateEmpire)
            {
                this.HuntingGroundsIcon.Visible = true;
                this.HuntingGroundsIcon.AgeTooltip.Content = "%PlanetIsDecayingPiratesDescription";
            }

            else if (empireWhoOwnedPlanet == empireWhoCausedDecay && empireWhoOwnedPlanet != null && empireWhoOwnedPlanet.CanRootSystems)
            {
                this.HuntingGroundsIcon.Visible = true;
                this.HuntingGroundsIcon.AgeTooltip.Content = "%PlanetIsDecayingUnfallenDescription";
            }
            else
            {
                // In the generic case the icon is hidden only when the player's faction affinity
                // is Vampirilis.
                this.HuntingGroundsIcon.Visible = (Cyrotor.StaticString)Gui.PlayerEmpire.Faction.Affinity != FactionTrait.AffinityGameplayVampirilis;
                this.HuntingGroundsIcon.AgeTooltip.Content = "%PlanetIsDecayingDescription";
            }

            
        }
		else
		{
			this.HuntingGroundsIcon.Visible = false;
		}

		// FIDSI and deposits come before anomalies and curiosities, and all four before the
		// containers table that counts their visible children.
		this.RefreshFIDSI();
		this.RefreshResourceDeposits();
        
        this.RefreshPlanetAnomalies();
        this.RefreshPlanetCuriosities();
        this.RefreshOrbitalContainersTable();
	}

	/// <summary>
	/// Makes the container at the current cursor visible, binds it to a feature item and advances
	/// the cursor. The caller must have reserved enough children, or the index runs past the table.
	/// </summary>
	void BindContainer(AgeTransform host)
	{
		var container = this.OrbitalFeatureContainersTable.Children[this.containerIndex];
		container.Visible = true;
		var orbitalFeatureContainer = container.GetComponent<PlanetOrbitalFeatureContainer>();
		orbitalFeatureContainer.Bind(host);
		this.containerIndex++;
	}

	/// <summary>
	/// Used once from BindPlanet: properties beyond DisplayedProperties get their line hidden, and
	/// the rest get a symbol, thresholds and the property's color.
	/// </summary>
	void BindScoreLine(AgeTransform item, GuiSimulationProperty property, int index)
	{
		if (index < this.FidsiEnumerator.DisplayedProperties)
		{
			var fidsScoreLine = item.GetComponent<FidsScoreLine>();
			fidsScoreLine.Bind(this.fidsiSymbols[index], this.FidsiParametersGuiElement.FidsThresholds, Gui.GetColor(property.Name, false));
		}
		else
		{
			item.Visible = false;
		}
	}

	/// <summary>
	/// Per-refresh counterpart of BindScoreLine: reads the current value of each displayed property
	/// from the planet's simulation object and points the tooltip at that property.
	/// </summary>
	void RefreshScoreLine(AgeTransform item, GuiSimulationProperty property, int index)
	{
		if (index < this.FidsiEnumerator.DisplayedProperties)
		{
			var fidsScoreLine = item.GetComponent<FidsScoreLine>();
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

	/// <summary>
	/// Shows only what an unrevealed planet may expose: its size, an unknown type and status, and a
	/// black card. Curiosities are still refreshed, so the containers table then counts only
	/// curiosity items, because anomalies and deposits were just hidden.
	/// </summary>
	private void RefreshAsUnrevealedNode()
	{
		this.PlanetName.Text = "%PlanetStatusUnknownTitle";
		this.PlanetSizeAndType.Text = Gui.Localize("%PlaneSizeAndTypeFormat", Gui.Localize(Gui.GetTitle(this.Planet.Size)), Gui.Localize("%PlanetTypeUnknownTitle"));
		this.PlanetCardBackground.TintColor = Color.black;
		this.ColonizeStatus.Text = "%PlanetStatusUnknownTitle";
		this.ColonizeStatus.TintColor = Gui.GetColor("PlanetLabelUncolonizable", false);
		this.ResourceDepositsGroup.Visible = false;
		this.PlanetAnomaliesTable.Visible = false;
		this.RefreshPlanetCuriosities();
		this.RefreshOrbitalContainersTable();
		this.FidsiEnumerator.AgeTransform.Visible = false;
		this.FidsiScoreTable.Visible = false;
		this.BuyOutpostButton.Visible = false;
		this.ColonizeButton.Visible = false;
		this.VodyaniHintButton.Visible = false;
		this.UmbralChoirHintButton.Visible = false;
		this.DestroyButton.Visible = false;
		this.MiningProbeButton.Visible = false;
		this.MinorFactionButton.Visible = false;
	}

	/// <summary>
	/// Fills title, size and type, and status, then derives the name and background tints from the
	/// status color set by RefreshPlanetStatus, which must run first.
	/// </summary>
	private void RefreshPlanetInformation()
	{
		PlanetLabel.RefreshPlanetTitle(this.Planet, this.PlanetName);
		this.PlanetSizeAndType.Text = Gui.Localize("%PlaneSizeAndTypeFormat", Gui.Localize(Gui.GetTitle(this.Planet.Size)), Gui.Localize(Gui.GetTitle(this.Planet.Type)));
		PlanetLabel.RefreshPlanetStatus(this.Planet, this.ColonizeStatus, null);
		// The haunt icon needs a ghost colony whose system the player sees at least at the Known
		// layer.
		if (this.GhostColonizedPlanet != null && this.GhostColonizedPlanet.ColonizedStarSystem.Visibility[Gui.PlayerEmpire] >= EntityVisibility.Layer.Known)
		{
			this.HauntIcon.Visible = true;
			var guiEmpire = Gui.GuiWrapperProviderService.GetGuiEmpire(this.GhostColonizedPlanet.Empire);
			this.HauntIcon.TintColor = guiEmpire.Color;
			// The player's own ghost gets a short text. Another empire's ghost names that empire's
			// leader and adds how to remove it, worded by whether the player owns the planet's
			// live system.
			if (this.GhostColonizedPlanet.Empire == Gui.PlayerEmpire)
			{
				this.HauntIcon.AgeTransform.AgeTooltip.Content = "%PlanetStatusGhostDescription";
			}
			else
			{
				var text = Gui.Localize("%PlanetStatusGhostByDescription", guiEmpire.GetLeaderName(Gui.PlayerEmpire, false, true, false, false, "%EmpireYouTitle"));
				var isPlayerEmpire = this.GhostColonizedPlanet.ColonizedStarSystem != null && this.GhostColonizedPlanet.ColonizedStarSystem.Empire == Gui.PlayerEmpire;
				text = text + "\n" + Gui.Localize(isPlayerEmpire ? "%HowToDestroyGhostOnOwnSystemDescription" : "%HowToDestroyGhostOnOtherSystemDescription");
				this.HauntIcon.AgeTransform.AgeTooltip.Content = text;
			}
		}
		else
		{
			this.HauntIcon.Visible = false;
		}
		this.PlanetName.TintColor = this.ColonizeStatus.TintColor;
		if (this.Planet.ColonizedPlanet != null)
		{
			this.PlanetCardBackground.TintColor = this.ColonizeStatus.TintColor;
		}
		else
		{
			this.PlanetCardBackground.TintColor = Color.black;
		}
	}

	/// <summary>
	/// Chooses the outpost timer text. A decolonizing outpost shows a dash. A growing population
	/// shows its turn count. Otherwise the turns come from production stock, and any other planet
	/// hides timer and cancel icon.
	/// </summary>
	private void RefreshOutpostStatus()
	{
		this.OutpostTooltip.Content = (string)Cyrotor.StaticString.Empty;
		if (this.ColonizedPlanet != null && this.ColonizedPlanet.ColonizedStarSystem.State == StarSystemState.Outpost)
		{
			this.OutpostTimer.Visible = true;
			var colonizedStarSystem = this.ColonizedPlanet.ColonizedStarSystem;
			if (colonizedStarSystem.IsScheduledForDecolonization)
			{
				this.OutpostTimer.Text = "- [turnColored]";
				this.OutpostCancelIcon.Visible = true;
				this.OutpostCancelIcon.AgeTooltip.Content = "%OutpostBeingDecolonizedDescription";
				return;
			}
			// Growing populations take priority over production. Counts above 99 show an infinity
			// symbol, counts of zero or less show a dash, and the cancel icon appears when net
			// growth is negative.
			if (colonizedStarSystem.PopulationTypesWhichShouldGrowCount > 0)
			{
				var guiSystemGrowth = new GuiSystemGrowth(colonizedStarSystem);
				var turnsBeforeChange = guiSystemGrowth.TurnsBeforeChange;
				if (turnsBeforeChange > 99)
				{
					this.OutpostTimer.Text = "[infinite][turnColored]";
				}
				else if (turnsBeforeChange <= 0)
				{
					this.OutpostTimer.Text = "- [turnColored]";
				}
				else
				{
					this.OutpostTimer.Text = guiSystemGrowth.TurnsBeforeChange + "[turnColored]";
					if (this.ColonizedPlanet.Empire != Gui.PlayerEmpire)
					{
						this.OutpostTooltip.Content = Gui.Localize("%OutpostColonizationTooltipDescription", guiSystemGrowth.TurnsBeforeChange.ToString());
					}
				}
				this.OutpostCancelIcon.Visible = (guiSystemGrowth.NetSystemGrowth < 0f);
				this.OutpostCancelIcon.AgeTooltip.Content = "%OutpostBeingLostDescription";
				return;
			}
			// Production-based countdown used when no population should grow.
			float productionStock = colonizedStarSystem.GetPropertyValue(SimulationProperties.StarSystem.SystemProductionStock);
			float maxProductionStock = colonizedStarSystem.GetPropertyValue(SimulationProperties.StarSystem.MaximumSystemProductionStock);
			float netProduction = colonizedStarSystem.GetPropertyValue(SimulationProperties.StarSystem.NetSystemProduction);
			var turnCount = int.MaxValue;
			// Turns to fill the stock, at least one: max 100, stock 40, net 25 gives ceil(60 / 25)
			// = 3.
			if (netProduction > 0f)
			{
				turnCount = (int)Math.Max(1.0, Math.Ceiling((double)((maxProductionStock - productionStock) / netProduction)));
				this.OutpostTimer.Text = turnCount + "[turnColored]";
				this.OutpostCancelIcon.Visible = false;
				return;
			}
			// A negative net production drains the stock: stock 30 at net -8 gives ceil(3.75) = 4
			// turns, and the cancel icon warns that the outpost will be lost.
			if (netProduction < 0f)
			{
				turnCount = (int)Math.Max(1.0, Math.Ceiling((double)(productionStock / -netProduction)));
				this.OutpostTimer.Text = turnCount + "[turnColored]";
				this.OutpostCancelIcon.Visible = true;
				this.OutpostCancelIcon.AgeTooltip.Content = "%OutpostBeingLostIndustryDescription";
				return;
			}
			// Zero net production shows a dash, because the stock neither fills nor drains.
			this.OutpostTimer.Text = "- [turnColored]";
			this.OutpostCancelIcon.Visible = false;
			return;
		}
		else
		{
			this.OutpostTimer.Visible = false;
			this.OutpostCancelIcon.Visible = false;
		}
	}

	/// <summary>
	/// Resets the colonize-related buttons, gathers the empire's abilities and every failure
	/// reason, then picks one presentation branch. Afterwards it registers or removes the colonize
	/// tutorial key to match whether the colonize button ended up enabled.
	/// </summary>
	private void RefreshColonizationStatus()
	{
		this.ColonizeButton.Visible = false;
		this.ColonizeButton.AgeTransform.AgeTooltip.ReleaseData();
		this.BuyOutpostButton.Visible = false;
		this.BuyOutpostButton.AgeTransform.AgeTooltip.ReleaseData();
		this.UmbralChoirHintButton.Visible = false;
		this.UmbralChoirHintButton.AgeTransform.AgeTooltip.ReleaseData();
		this.VodyaniHintButton.Visible = false;
		this.VodyaniHintButton.AgeTransform.AgeTooltip.ReleaseData();
		var colonizedStarSystemRepositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
		Gui.AssertNotNull(colonizedStarSystemRepositoryService);
		bool hasActiveColony = false;
		// Any system at this node in a state other than Ghost or Lost counts as an active colony,
		// whoever owns it.
		foreach (var current in colonizedStarSystemRepositoryService.GetValues(this.Planet.StarSystemNode.NodePosition))
		{
			if (current.State != StarSystemState.Ghost && current.State != StarSystemState.Lost)
			{
				hasActiveColony = true;
				break;
			}
		}
		// Either buyout ability switches the flow to the outpost purchase branch below.
		var canBuyOutposts = this.DepartmentOfTheInterior.CanBuyOutposts || this.DepartmentOfTheInterior.CanBuyAllOutposts;
		var canUseRoot = this.DepartmentOfTheInterior.CanUseRoots();
		var hasGhostSystems = this.DepartmentOfTheInterior.HasGhostSystems;
		var hasMotherships = this.DepartmentOfTheInterior.Empire.HasMotherships;
		var canEmpireColonize = true;
		this.failureInfos.Clear();
		// canEmpireColonize records whether the empire may colonize here at all. planetIsHabitable records whether the
		// planet is habitable for it. All three checks, together with CanBeRootColonized, append
		// reasons to the same failureInfos list, so the tooltips list every reason.
		if (!this.DepartmentOfTheInterior.CanColonize || hasGhostSystems)
		{
			canEmpireColonize = false;
		}
		else if (!this.Planet.IsEmpireAllowedToColonize(Gui.PlayerEmpire, this.failureInfos))
		{
			canEmpireColonize = false;
		}
		else if (Gui.PlayerEmpire.HasSuperColonizer && hasActiveColony)
		{
			FailureInfo.Add(FailureFlags.SystemAlreadyColonized, this.failureInfos);
			canEmpireColonize = false;
		}
		// Runs even when canEmpireColonize is already false, so that its failure reasons still reach the
		// tooltip.
		bool planetIsHabitable = this.Planet.IsEmpireAbleToColonize(Gui.PlayerEmpire, this.failureInfos);
		// Over-colonization values: 5 systems against a threshold of 5 already triggers the
		// warning, and a constant of -3 is shown as 3.
		var overColonizationThreshold = (int)Gui.PlayerEmpire.GetPropertyValue(SimulationProperties.Empire.OverColonizationThreshold);
		var systemCount = (int)Gui.PlayerEmpire.GetPropertyValue(SimulationProperties.Empire.SystemCount);
		var displayedOverColonizationMalus = (int)Gui.PlayerEmpire.GetPropertyValue(SimulationProperties.Empire.OverColonizationConstant) * -1;
		bool willGetOverColonizationMalus = systemCount >= overColonizationThreshold;
		// Root colonization checks also append to failureInfos, so a later failure tooltip lists
		// them too.
		bool canBeRootColonized = this.Planet.CanBeRootColonized(Gui.PlayerEmpire, this.failureInfos);
		bool colonizeButtonIsEnabled = false;
		// The first matching branch wins: normal colonization without buyouts, a disabled rooted
		// button, the mothership hint, the ghost hint, then the outpost buyout. When none match,
		// all four buttons stay hidden.
		if (canEmpireColonize && !canBuyOutposts)
		{
			this.RefreshColonizationButton(planetIsHabitable, canBeRootColonized, hasActiveColony, willGetOverColonizationMalus, displayedOverColonizationMalus, out colonizeButtonIsEnabled);
		}
		else if (canUseRoot && !hasActiveColony)
		{
			this.RefreshDisabledUnfallenColonizationButton(willGetOverColonizationMalus, displayedOverColonizationMalus);
		}
		else if (hasMotherships)
		{
			this.RefreshVodyaniHintButton();
		}
		else if (hasGhostSystems)
		{
			this.RefreshUmbralChoirHintButton();
		}
		else if (canBuyOutposts)
		{
			this.RefreshLumerisColonizationBuyout(canEmpireColonize, planetIsHabitable);
		}
		// Only RefreshColonizationButton can set colonizeButtonIsEnabled, so the other branches
		// always end with the tutorial key removed.
		if (colonizeButtonIsEnabled)
		{
			if (string.IsNullOrEmpty(this.colonizeButtonTutorialKey))
			{
				ITutorialManagementService tutorialManagementService = Services.GetService<ITutorialManagementService>();
				Gui.AssertNotNull(tutorialManagementService);
				// The key is the runtime type name followed by _ColonizeButton, and it is added
				// only once while the button stays enabled.
				this.colonizeButtonTutorialKey = string.Format("{0}_ColonizeButton", new object[]
				{
					base.GetType()
				});
				tutorialManagementService.AddKey(this.colonizeButtonTutorialKey);
				return;
			}
		}
		else if (!string.IsNullOrEmpty(this.colonizeButtonTutorialKey))
		{
			ITutorialManagementService tutorialManagementService2 = Services.GetService<ITutorialManagementService>();
			Gui.AssertNotNull(tutorialManagementService2);
			tutorialManagementService2.RemoveKey(this.colonizeButtonTutorialKey);
			this.colonizeButtonTutorialKey = null;
		}
	}

	/// <summary>
	/// Shows the outpost purchase button. The first parameter is overridden to false when the
	/// player already owns a non-Lost system at this node, and the button is then hidden. Failure
	/// reasons come from the list RefreshColonizationStatus filled.
	/// </summary>
	private void RefreshLumerisColonizationBuyout(bool isEmpireAllowedToColonize, bool isPlanetHabitable)
	{
		var colonizedStarSystemRepositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
		Gui.AssertNotNull(colonizedStarSystemRepositoryService);
		ColonizedStarSystem colonizedStarSystem;
		if (colonizedStarSystemRepositoryService.TryGetValue(Gui.PlayerEmpire, this.Planet.StarSystemNode.NodePosition, out colonizedStarSystem) && colonizedStarSystem.State != StarSystemState.Lost)
		{
			isEmpireAllowedToColonize = false;
		}
		if (isEmpireAllowedToColonize)
		{
			this.BuyOutpostButton.Visible = true;
			// The cost is rounded up for display only: 42.3 shows as 43.
			float outpostBuyoutCost = DepartmentOfTheTreasury.GetOutpostBuyoutCost(this.Planet, Gui.PlayerEmpire);
			var text = IsSystemDecaying ? "%ColonizePlanetOnLostSystemWithDustButtonDescription" : "%ColonizePlanetWithDustButtonDescription";
			text = Gui.Localize(text, UnityEngine.Mathf.Ceil(outpostBuyoutCost).ToString());
			var overColonizationThreshold = (int)Gui.PlayerEmpire.GetPropertyValue(SimulationProperties.Empire.OverColonizationThreshold);
			var systemCount = (int)Gui.PlayerEmpire.GetPropertyValue(SimulationProperties.Empire.SystemCount);
			var displayedOverColonizationMalus = (int)Gui.PlayerEmpire.GetPropertyValue(SimulationProperties.Empire.OverColonizationConstant) * -1;
			if (systemCount >= overColonizationThreshold)
			{
				text = text + "\n" + Gui.Localize("%OverColonizationWarningDescription", Gui.HighlightText(displayedOverColonizationMalus.ToString()));
			}
			// Habitability is waived when the empire can buy every outpost. The button can still
			// be disabled by influence blocking the buyout or by lacking money.
			if (isPlanetHabitable || this.DepartmentOfTheInterior.CanBuyAllOutposts)
			{
				var canBuyoutInSystem = DepartmentOfTheTreasury.CanBuyoutOutpostInStarSystem(this.Planet.StarSystemNode, Gui.PlayerEmpire);
				if (canBuyoutInSystem)
				{
					// The transfer check is done with the negated cost, as a withdrawal from
					// empire money.
					var withdrawnAmount = -outpostBuyoutCost;
					var agency = Gui.PlayerEmpire.GetAgency<DepartmentOfTheTreasury>();
					if (agency.IsTransferOfResourcePossible(Gui.PlayerEmpire, DepartmentOfTheTreasury.Resources.EmpireMoney, ref withdrawnAmount))
					{
						this.BuyOutpostButton.Enable = Gui.GuiGameWindowService.IsCurrentClientStateReady();
						this.BuyOutpostWave.Visible = true;
						this.BuyOutpostButton.AgeTransform.AgeTooltip.Content = text;
					}
					else
					{
						this.BuyOutpostButton.Enable = false;
						this.BuyOutpostWave.Visible = false;
						this.BuyOutpostButton.AgeTransform.AgeTooltip.Content = Gui.FormatFailureInfo(text, new FailureInfo(FailureFlags.CannotAffordOutpostBuyout), Gui.Rounding.None);
					}
				}
				else
				{
					this.BuyOutpostButton.Enable = false;
					this.BuyOutpostWave.Visible = false;
					this.BuyOutpostButton.AgeTransform.AgeTooltip.Content = Gui.FormatFailureInfo(text, new FailureInfo(FailureFlags.BuyoutOutpostBlockedBecauseOfInfluence), Gui.Rounding.None);
				}
			}
			else
			{
				this.BuyOutpostButton.Enable = false;
				this.BuyOutpostWave.Visible = false;
				// Only the uninhabitable case lists the collected reasons in its tooltip; the
				// affordability and influence cases show one fixed failure instead.
				this.FilterFailureInfos();
				this.BuyOutpostButton.AgeTransform.AgeTooltip.Content = Gui.FormatFailureInfos(text, this.failureInfos, Gui.Rounding.None);
			}
			// Filtering is repeated for the button hint; it is idempotent, so the earlier filtered
			// case is unaffected.
			this.FilterFailureInfos();
			Gui.FormatButtonHint(this.BuyOutpostButton.AgeTransform, this.failureInfos, true, null);
			return;
		}
		else
		{
			this.BuyOutpostButton.Visible = false;
			this.BuyOutpostButton.AgeTransform.AgeTooltip.ReleaseData();
		}
	}

	/// <summary>
	/// Shows the destroy button only when a fleet for this action exists, the planet is not
	/// destroyed and the fleet can destroy planets. Enabling also needs a built context, a passing
	/// CanBeExecuted and a ready client state.
	/// </summary>
	private void RefreshDestructionStatus()
	{
		this.failureInfos.Clear();
		var fleetActionDefinition = this.OngoingFleetActionProvider.GetFleetActionDefinition<DestroyPlanetFleetActionDefinition>();
		var fleetForActionDefinition = this.OngoingFleetActionProvider.GetFleetForActionDefinition(fleetActionDefinition);
		if (fleetForActionDefinition != null)
		{
			this.DestroyButton.Visible = (!this.Planet.IsDestroyed && fleetForActionDefinition.CanDestroyPlanets());
			bool canExecute = false;
			var entityActionContext = fleetActionDefinition.BuildEntityActionContext(fleetForActionDefinition, this.Planet);
			if (entityActionContext != null && fleetActionDefinition.CanBeExecuted(fleetForActionDefinition, entityActionContext, this.failureInfos, null))
			{
				canExecute = true;
			}
			var text = "%PlanetDestroyDescription";
			if (canExecute)
			{
				this.DestroyButton.Enable = Gui.GuiGameWindowService.IsCurrentClientStateReady();
				this.DestroyButton.AgeTransform.AgeTooltip.Content = text;
				this.DestroyButton.AgeTransform.AgeTooltip.Class = string.Empty;
				this.DestroyButton.AgeTransform.AgeTooltip.Target = null;
			}
			else
			{
				// When blocked, the tooltip switches to the read-only destroy class with a
				// GuiDestroyPlanetFleetAction refreshed from the fleet, plus the failure reasons.
				var guiDestroyPlanetFleetAction = new GuiDestroyPlanetFleetAction(fleetActionDefinition);
				guiDestroyPlanetFleetAction.RefreshFromFleet(fleetForActionDefinition);
				this.DestroyButton.Enable = false;
				this.DestroyButton.AgeTransform.AgeTooltip.Class = FleetActionButtonDestroyPlanet.ReadOnlyTooltipClass;
				this.DestroyButton.AgeTransform.AgeTooltip.Content = Gui.FormatFailureInfos(text, this.failureInfos, Gui.Rounding.None);
				this.DestroyButton.AgeTransform.AgeTooltip.Target = guiDestroyPlanetFleetAction;
			}
		}
		else
		{
			this.DestroyButton.Visible = false;
			this.DestroyButton.AgeTransform.AgeTooltip.ReleaseData();
		}
	}

	/// <summary>
	/// Starts hidden and returns early when there is no usable fleet, no context, nothing to mine,
	/// or a failure carrying the discard flag. Other failures keep the button visible but disabled,
	/// with their reasons in the tooltip.
	/// </summary>
	private void RefreshMiningProbeStatus()
	{
		this.MiningProbeButton.Visible = false;
		this.MiningProbeButton.AgeTransform.AgeTooltip.ReleaseData();
		var fleetActionDefinition = this.OngoingFleetActionProvider.GetFleetActionDefinition<LaunchMiningProbeFleetActionDefinition>();
		var fleetForActionDefinition = this.OngoingFleetActionProvider.GetFleetForActionDefinition(fleetActionDefinition);
		if (fleetForActionDefinition == null)
		{
			return;
		}
		if (fleetForActionDefinition.IsDestroyed)
		{
			return;
		}
		// Nothing to mine means no deposits and a planet stats multiplier at or below
		// float.Epsilon; either one alone keeps the button available.
		if (this.Planet.ResourceDeposits.Count <= 0 && fleetForActionDefinition.GetPropertyValue(SimulationProperties.Fleet.MiningProbePlanetStatsMultiplier) <= float.Epsilon)
		{
			return;
		}
		var entityActionContext = fleetActionDefinition.BuildEntityActionContext(fleetForActionDefinition, this.Planet);
		if (entityActionContext == null)
		{
			return;
		}
		bool canExecute = false;
		this.failureInfos.Clear();
		if (fleetActionDefinition.CanBeExecuted(fleetForActionDefinition, entityActionContext, this.failureInfos, null))
		{
			canExecute = true;
		}
		else if (FailureInfo.ContainsFlag(FailureInfo.DiscardFlag, this.failureInfos))
		{
			return;
		}
		var guiLaunchMiningProbeFleetAction = new GuiLaunchMiningProbeFleetAction(fleetActionDefinition);
		guiLaunchMiningProbeFleetAction.RefreshFromFleet(fleetForActionDefinition, this.Planet);
		bool hasMiningProbe = this.Planet.MiningProbe != null;
		this.MiningProbeButton.Visible = true;
		this.MiningProbeButton.Enable = canExecute;
		this.MiningProbeButtonCircle.Visible = !hasMiningProbe;
		this.MiningProbeButtonAnimatedCircle.Visible = hasMiningProbe;
		this.MiningProbeButtonAnimatedCircle.TintColor = fleetForActionDefinition.Empire.Color;
		this.MiningProbeButton.AgeTransform.AgeTooltip.Class = guiLaunchMiningProbeFleetAction.TooltipClass;
		this.MiningProbeButton.AgeTransform.AgeTooltip.Content = Gui.FormatFailureInfos("%PlanetLaunchMiningProbeDescription", this.failureInfos, Gui.Rounding.None);
		this.MiningProbeButton.AgeTransform.AgeTooltip.Context = fleetForActionDefinition;
		this.MiningProbeButton.AgeTransform.AgeTooltip.Target = guiLaunchMiningProbeFleetAction;
	}

	/// <summary>
	/// With a terraformation in progress, shows the in-progress button for actions at or before the
	/// Main state whose definition passes this action's tag check. Otherwise it offers the start
	/// button, but only for a fleet of the player's own empire.
	/// </summary>
	private void RefreshTerraformationStatus()
	{
		this.TerraformationButton.Visible = false;
		this.InProgressTerraformationButton.Visible = false;
		this.TerraformationButton.AgeTransform.AgeTooltip.ReleaseData();
		var ageTooltip = this.InProgressTerraformationButton.AgeTransform.AgeTooltip;
		ageTooltip.ReleaseData();
		var fleetActionDefinition = this.OngoingFleetActionProvider.GetFleetActionDefinition<InitiateTerraformationEmpireActionFleetActionDefinition>();
		Gui.AssertNotNull(fleetActionDefinition);
		if (this.Planet.TerraformationInProgress != null)
		{
			if (this.Planet.TerraformationInProgress.State <= EntityActionState.Main && fleetActionDefinition.CheckConstructibleTags(this.Planet.TerraformationInProgress.PlanetTerraformationDefinition))
			{
				var guiConstructible = Gui.GuiWrapperProviderService.InstantiateIGuiConstructible(this.Planet.TerraformationInProgress.PlanetTerraformationDefinition);
				Gui.AssertNotNull(guiConstructible);
				var guiEmpire = Gui.GuiWrapperProviderService.GetGuiEmpire(this.Planet.TerraformationInProgress.Empire);
				this.InProgressTerraformationButton.Visible = true;
				
				this.InProgressTerraformationAnimatedCircle.TintColor = guiEmpire.Color;
				this.InProgressTerraformationIcon.TintColor = guiEmpire.Color;
				// The running empire gets an enabled button with remaining turns and a cancel
				// hint; any other empire gets a disabled, anchored text naming the planet, the
				// terraformation and that empire's leader.
				if (guiEmpire.Index == Gui.PlayerEmpire.Index)
				{
					this.InProgressTerraformationButton.Enable = true;
					this.InProgressTerraformationButtonCircle.Visible = true;
					ageTooltip.Anchor = null;
					ageTooltip.AnchorMode = AgeTooltipAnchorMode.SelfBoundMouseWithMargin;
					ageTooltip.Class = guiConstructible.TooltipClass;
					ageTooltip.Target = guiConstructible;
					ageTooltip.Context = this.Planet.TerraformationInProgress.Empire;
					string text = Gui.Localize("%PanelFeatureRemainingTurnsTitle") + " " + Gui.HighlightText(this.Planet.TerraformationInProgress.GetRemainingTurns().ToString() + "[turn]");
					text = text + "\n" + Gui.Localize("%PlanetCancelJuggernautActionButtonDescription");
					ageTooltip.Content = text;
					return;
				}
				else
				{
					this.InProgressTerraformationButton.Enable = false;
					this.InProgressTerraformationButtonCircle.Visible = false;
					ageTooltip.Anchor = this.InProgressTerraformationButton.AgeTransform;
					ageTooltip.AnchorMode = AgeTooltipAnchorMode.ChildBoundMouseWithMargin;
					ageTooltip.Class = GuiTooltipController.DefaultTooltipClass;
					ageTooltip.Content = Gui.Localize("%PlanetTerraformWithJuggernautInProgressDescription", Gui.HighlightText(this.Planet.LocalizedName), Gui.HighlightText(Gui.Localize(guiConstructible.AltTitle)), guiEmpire.GetLeaderName(Gui.PlayerEmpire, false, true, true, false, "%EmpireYouTitle"));
					return;
				}
			}
		}
		else
		{
			var fleetForActionDefinition = this.OngoingFleetActionProvider.GetFleetForActionDefinition(fleetActionDefinition);
			// Unlike restoration and anomaly reduction, fleets of other empires are ignored here.
			if (fleetForActionDefinition == null || fleetForActionDefinition.Empire != Gui.PlayerEmpire)
			{
				return;
			}
			var availableContext = fleetActionDefinition.GetAvailableContext(fleetForActionDefinition, this.Planet);
			if (availableContext == null)
			{
				return;
			}
			bool canExecute = false;
			this.failureInfos.Clear();
			// A passing check clears the list so the tooltip shows no stale reasons.
			if (fleetActionDefinition.CanBeExecuted(fleetForActionDefinition, availableContext, this.failureInfos, null))
			{
				canExecute = true;
				this.failureInfos.Clear();
			}
			else if (FailureInfo.ContainsFlag(FailureInfo.DiscardFlag, this.failureInfos))
			{
				return;
			}
			var guiEntityAction = new GuiEntityAction(fleetActionDefinition, GuiEntityAction.ActionCategory.CategoryFleetAction);
			this.TerraformationButton.Visible = true;
			this.TerraformationButton.Enable = canExecute;
			this.TerraformationButton.AgeTransform.AgeTooltip.Class = EmpireLocalActionTogglePlanetConstruction.ReadOnlyTooltipClass;
			this.TerraformationButton.AgeTransform.AgeTooltip.Content = Gui.FormatFailureInfos("%PlanetTerraformWithJuggernautDescription", this.failureInfos, Gui.Rounding.None);
			this.TerraformationButton.AgeTransform.AgeTooltip.Context = fleetForActionDefinition;
			this.TerraformationButton.AgeTransform.AgeTooltip.Target = guiEntityAction;
		}
	}

	/// <summary>
	/// Same layout as terraformation, but its tag check picks the restoration definitions, and any
	/// fleet the provider returns is accepted. Once restoration shows, the colonize, outpost and
	/// hint buttons are hidden again, which is why this runs after RefreshColonizationStatus.
	/// </summary>
	private void RefreshRestorationStatus()
	{
		this.RestorationButton.Visible = false;
		this.InProgressRestorationButton.Visible = false;
		this.RestorationButton.AgeTransform.AgeTooltip.ReleaseData();
		var ageTooltip = this.InProgressRestorationButton.AgeTransform.AgeTooltip;
		ageTooltip.ReleaseData();
		var fleetActionDefinition = this.OngoingFleetActionProvider.GetFleetActionDefinition<InitiateRestorationEmpireActionFleetActionDefinition>();
		Gui.AssertNotNull(fleetActionDefinition);
		var guiEntityAction = new GuiEntityAction(fleetActionDefinition, GuiEntityAction.ActionCategory.CategoryFleetAction);
		Gui.AssertNotNull(guiEntityAction);
		if (this.Planet.TerraformationInProgress != null)
		{
			if (this.Planet.TerraformationInProgress.State <= EntityActionState.Main && fleetActionDefinition.CheckConstructibleTags(this.Planet.TerraformationInProgress.PlanetTerraformationDefinition))
			{
				var guiConstructible = Gui.GuiWrapperProviderService.InstantiateIGuiConstructible(this.Planet.TerraformationInProgress.PlanetTerraformationDefinition);
				Gui.AssertNotNull(guiConstructible);
				var guiEmpire = Gui.GuiWrapperProviderService.GetGuiEmpire(this.Planet.TerraformationInProgress.Empire);
				this.ColonizeButton.Visible = false;
				this.BuyOutpostButton.Visible = false;
				this.VodyaniHintButton.Visible = false;
				this.UmbralChoirHintButton.Visible = false;
				this.InProgressRestorationButton.Visible = true;
				this.InProgressRestorationAnimatedCircle.TintColor = guiEmpire.Color;
				this.InProgressRestorationIcon.TintColor = guiEmpire.Color;
				// Enabled with remaining turns and a cancel hint for the running empire; disabled
				// with the runner's leader name otherwise.
				if (guiEmpire.Index == Gui.PlayerEmpire.Index)
				{
					this.InProgressRestorationButton.Enable = true;
					this.InProgressRestorationButtonCircle.Visible = true;
					ageTooltip.Anchor = null;
					ageTooltip.AnchorMode = AgeTooltipAnchorMode.SelfBoundMouseWithMargin;
					ageTooltip.Class = EmpireLocalActionTogglePlanetConstruction.ReadOnlyTooltipClass;
					ageTooltip.Context = this.OngoingFleetActionProvider.GetFleetForActionDefinition(fleetActionDefinition);
					ageTooltip.Target = guiEntityAction;
					string text = Gui.Localize("%PanelFeatureRemainingTurnsTitle") + " " + Gui.HighlightText(this.Planet.TerraformationInProgress.GetRemainingTurns().ToString() + "[turn]");
					text = text + "\n" + Gui.Localize("%PlanetCancelJuggernautActionButtonDescription");
					ageTooltip.Content = text;
					return;
				}
				else
				{
					this.InProgressRestorationButton.Enable = false;
					this.InProgressRestorationButtonCircle.Visible = false;
					ageTooltip.Anchor = this.InProgressRestorationButton.AgeTransform;
					ageTooltip.AnchorMode = AgeTooltipAnchorMode.ChildBoundMouseWithMargin;
					ageTooltip.Class = GuiTooltipController.DefaultTooltipClass;
					ageTooltip.Content = Gui.Localize("%PlanetRestoreWithJuggernautInProgressDescription", Gui.HighlightText(this.Planet.LocalizedName), guiEmpire.GetLeaderName(Gui.PlayerEmpire, false, true, true, false, "%EmpireYouTitle"));
					return;
				}
			}
		}
		else
		{
			var fleetForActionDefinition = this.OngoingFleetActionProvider.GetFleetForActionDefinition(fleetActionDefinition);
			if (fleetForActionDefinition == null)
			{
				return;
			}
			var availableContext = fleetActionDefinition.GetAvailableContext(fleetForActionDefinition, this.Planet);
			if (availableContext == null)
			{
				return;
			}
			bool canExecute = false;
			this.failureInfos.Clear();
			if (fleetActionDefinition.CanBeExecuted(fleetForActionDefinition, availableContext, this.failureInfos, null))
			{
				canExecute = true;
				this.failureInfos.Clear();
			}
			else if (FailureInfo.ContainsFlag(FailureInfo.DiscardFlag, this.failureInfos))
			{
				return;
			}
			// Offering restoration also hides the colonize, outpost and hint buttons set earlier
			// in the same Refresh.
			this.RestorationButton.Visible = true;
			this.RestorationButton.Enable = canExecute;
			this.RestorationButton.AgeTransform.AgeTooltip.Class = EmpireLocalActionTogglePlanetConstruction.ReadOnlyTooltipClass;
			this.RestorationButton.AgeTransform.AgeTooltip.Content = Gui.FormatFailureInfos("%PlanetRestoreWithJuggernautDescription", this.failureInfos, Gui.Rounding.None);
			this.RestorationButton.AgeTransform.AgeTooltip.Context = fleetForActionDefinition;
			this.RestorationButton.AgeTransform.AgeTooltip.Target = guiEntityAction;
			this.ColonizeButton.Visible = false;
			this.BuyOutpostButton.Visible = false;
			this.VodyaniHintButton.Visible = false;
			this.UmbralChoirHintButton.Visible = false;
		}
	}

	/// <summary>
	/// Handles anomaly reduction like terraformation, without a tag check. Any reduction object
	/// present, even one past Main, returns before the start button is considered.
	/// </summary>
	private void RefreshAnomalyReductionStatus()
	{
		this.AnomalyReductionButton.Visible = false;
		this.InProgressAnomalyReductionButton.Visible = false;
		this.AnomalyReductionButton.AgeTransform.AgeTooltip.ReleaseData();
		var ageTooltip = this.InProgressAnomalyReductionButton.AgeTransform.AgeTooltip;
		ageTooltip.ReleaseData();
		if (this.Planet.AnomalyReductionInProgress != null)
		{
			if (this.Planet.AnomalyReductionInProgress.State <= EntityActionState.Main)
			{
				var guiConstructible = Gui.GuiWrapperProviderService.InstantiateIGuiConstructible(this.Planet.AnomalyReductionInProgress.AnomalyReductionDefinition);
				Gui.AssertNotNull(guiConstructible);
				var guiEmpire = Gui.GuiWrapperProviderService.GetGuiEmpire(this.Planet.AnomalyReductionInProgress.Empire);
				this.InProgressAnomalyReductionButton.Visible = true;
				
				this.InProgressAnomalyReductionAnimatedCircle.TintColor = guiEmpire.Color;
				this.InProgressAnomalyReductionIcon.TintColor = guiEmpire.Color;
				if (guiEmpire.Index == Gui.PlayerEmpire.Index)
				{
					this.InProgressAnomalyReductionButton.Enable = true;
					this.InProgressAnomalyReductionButtonCircle.Visible = true;
					ageTooltip.Anchor = null;
					ageTooltip.AnchorMode = AgeTooltipAnchorMode.SelfBoundMouseWithMargin;
					ageTooltip.Class = guiConstructible.TooltipClass;
					ageTooltip.Target = guiConstructible;
					ageTooltip.Context = this.Planet.AnomalyReductionInProgress.Empire;
					string text = Gui.Localize("%PanelFeatureRemainingTurnsTitle") + " " + Gui.HighlightText(this.Planet.AnomalyReductionInProgress.GetRemainingTurns().ToString() + "[turn]");
					text = text + "\n" + Gui.Localize("%PlanetCancelJuggernautActionButtonDescription");
					ageTooltip.Content = text;
					return;
				}
				else
				{
					this.InProgressAnomalyReductionButton.Enable = false;
					this.InProgressAnomalyReductionButtonCircle.Visible = false;
					ageTooltip.Anchor = this.InProgressAnomalyReductionButton.AgeTransform;
					ageTooltip.AnchorMode = AgeTooltipAnchorMode.ChildBoundMouseWithMargin;
					ageTooltip.Class = GuiTooltipController.DefaultTooltipClass;
					ageTooltip.Content = Gui.Localize("%PlanetReduceAnomalyWithJuggernautInProgressDescription", Gui.HighlightText(this.Planet.LocalizedName), guiEmpire.GetLeaderName(Gui.PlayerEmpire, false, true, true, false, "%EmpireYouTitle"));
				}
			}
			return;
		}
		// No reduction running: offer to start one if a fleet and a context are available, hiding
		// it for discard-flag failures.
		var fleetActionDefinition = this.OngoingFleetActionProvider.GetFleetActionDefinition<InitiateAnomalyReductionEmpireActionFleetActionDefinition>();
		var fleetForActionDefinition = this.OngoingFleetActionProvider.GetFleetForActionDefinition(fleetActionDefinition);
		if (fleetForActionDefinition == null)
		{
			return;
		}
		var anomalyReductionContext = fleetActionDefinition.GetAvailableContext(fleetForActionDefinition, this.Planet);
		if (anomalyReductionContext == null)
		{
			return;
		}
		bool canExecute = false;
		this.failureInfos.Clear();
		if (fleetActionDefinition.CanBeExecuted(fleetForActionDefinition, anomalyReductionContext, this.failureInfos, null))
		{
			canExecute = true;
			this.failureInfos.Clear();
		}
		else if (FailureInfo.ContainsFlag(FailureInfo.DiscardFlag, this.failureInfos))
		{
			return;
		}
		var anomalyReductionAction = new GuiEntityAction(fleetActionDefinition, GuiEntityAction.ActionCategory.CategoryFleetAction);
		this.AnomalyReductionButton.Visible = true;
		this.AnomalyReductionButton.Enable = canExecute;
		this.AnomalyReductionButton.AgeTransform.AgeTooltip.Class = EmpireLocalActionTogglePlanetConstruction.ReadOnlyTooltipClass;
		this.AnomalyReductionButton.AgeTransform.AgeTooltip.Content = Gui.FormatFailureInfos("%InitiateReduceAnomalyFleetActionDescription", this.failureInfos, Gui.Rounding.None);
		this.AnomalyReductionButton.AgeTransform.AgeTooltip.Context = fleetForActionDefinition;
		this.AnomalyReductionButton.AgeTransform.AgeTooltip.Target = anomalyReductionAction;
	}

	/// <summary>
	/// Colonized planets use the full FIDSI enumerator. Others reuse the score lines created in
	/// BindPlanet and only refresh their values.
	/// </summary>
	private void RefreshFIDSI()
	{
		if (this.ColonizedPlanet != null)
		{
			this.FidsiEnumerator.AgeTransform.Visible = true;
			this.FidsiScoreTable.Visible = false;
			this.FidsiEnumerator.Refresh(this.ColonizedPlanet, 1f);
			this.FidsiEnumerator.FidsiGroup.ArrangeChildren(false);

            return;
		}
		this.FidsiEnumerator.AgeTransform.Visible = false;
		this.FidsiScoreTable.Visible = true;
		this.FidsiScoreTable.RefreshChildrenIList(this.FidsiEnumerator.FidsiProperties, this.RefreshScoreLine);
		this.FidsiScoreTable.ArrangeChildren(false);
	}

	/// <summary>
	/// The player's own colonized planet lists colonized deposits; any other planet, including
	/// foreign colonies, lists the raw deposits. The group is always made visible, so the
	/// containers table counts its items.
	/// </summary>
	private void RefreshResourceDeposits()
	{
		ResourceDepositsGroup.Visible = true;
		if (this.ColonizedPlanet != null && this.ColonizedPlanet.Empire == Gui.PlayerEmpire)
		{
			ResourceDepositsGroup.ReserveChildren(this.ColonizedPlanet.ColonizedResourceDeposits.Count, this.ResourceDepositPrefab, "ResourceDepositItem");
			ResourceDepositsGroup.RefreshChildrenIList<ColonizedResourceDeposit>(ColonizedPlanet.ColonizedResourceDeposits, RefreshColonizedResourceDepositItem);
		}
		else
		{
			ResourceDepositsGroup.ReserveChildren(this.Planet.ResourceDeposits.Count, this.ResourceDepositPrefab, "ResourceDepositItem");
			ResourceDepositsGroup.RefreshChildrenIList<ResourceDeposit>(this.Planet.ResourceDeposits, RefreshResourceDepositItem);
		}
	}

	/// <summary>
	/// Wraps each raw deposit for display; items without a ResourceDepositItem component are
	/// skipped.
	/// </summary>
	private void RefreshResourceDepositItem(AgeTransform tableItem, ResourceDeposit resourceDeposit, int index)
	{
		var resourceDepositItem = tableItem.GetComponent<ResourceDepositItem>();
		if (resourceDepositItem != null)
		{
			var guiResourceDeposit = new GuiResourceDeposit(resourceDeposit);
			resourceDepositItem.Refresh(guiResourceDeposit);
		}
	}

	private void RefreshColonizedResourceDepositItem(AgeTransform tableItem, ColonizedResourceDeposit resourceDeposit, int index)
	{
		var resourceDepositItem = tableItem.GetComponent<ResourceDepositItem>();
		if (resourceDepositItem != null)
		{
			var guiResourceDeposit = new GuiResourceDeposit(resourceDeposit);
			resourceDepositItem.Refresh(guiResourceDeposit);
		}
	}

	/// <summary>
	/// Unbinds every anomaly item first, so items left over from a longer earlier list keep no
	/// stale binding.
	/// </summary>
	private void RefreshPlanetAnomalies()
	{
		for (int i = 0; i < this.PlanetAnomaliesTable.Children.Count; i++)
		{
			var planetAnomalyItem = this.PlanetAnomaliesTable.Children[i].GetComponent<PlanetAnomalyItem>();
			planetAnomalyItem.Unbind();
		}
		// The table is hidden when the planet has no anomalies, and then no anomaly containers are
		// counted.
		this.PlanetAnomaliesTable.Visible = (this.Planet.Anomalies.Count > 0);
		if (this.PlanetAnomaliesTable.Visible)
		{
			this.PlanetAnomaliesTable.ReserveChildren(this.Planet.Anomalies.Count, this.PlanetAnomalyItemPrefab, "PlanetAnomalyItem");
            this.PlanetAnomaliesTable.RefreshChildrenIList<Anomaly>(this.Planet.Anomalies, this.RefreshPlanetAnomalyItem);
        }
    }

	private void RefreshPlanetAnomalyItem(AgeTransform tableItem, Anomaly anomaly, int index)
	{
		var planetAnomalyItem = tableItem.GetComponent<PlanetAnomalyItem>();
		if (planetAnomalyItem != null)
		{
			planetAnomalyItem.Bind(anomaly.AnomalyDefinition, this.Planet, this.anomalyReductionDefinitionDatabase, null);
		}
	}

	/// <summary>
	/// Lists only the curiosities the player has not yet resolved on this planet. Items are unbound
	/// and rebound only inside the visible branch, and the table is clickable only when the client
	/// state is ready.
	/// </summary>
	private void RefreshPlanetCuriosities()
	{
		var remainingCuriosities = this.guiPlanet.GetRemainingCuriosities(Gui.PlayerEmpire);
		this.PlanetCuriositiesTable.Visible = (remainingCuriosities.Count > 0);
		if (this.PlanetCuriositiesTable.Visible)
		{
			foreach (var planetCuriosityItem in this.PlanetCuriositiesTable.GetChildren<PlanetCuriosityItem>(true))
			{
				planetCuriosityItem.Unbind();
			}
			this.PlanetCuriositiesTable.ReserveChildren(remainingCuriosities.Count, this.PlanetCuriosityItemPrefab, "PlanetCuriosityItem");
			this.PlanetCuriositiesTable.RefreshChildrenIList(remainingCuriosities, this.RefreshPlanetCuriosityItem);
			this.PlanetCuriositiesTable.Enable = Gui.GuiGameWindowService.IsCurrentClientStateReady();
		}
	}

	/// <summary>
	/// Binds a curiosity to an expedition fleet if one exists, and otherwise to any entity of the
	/// player's empire docked at the star system node.
	/// </summary>
	private void RefreshPlanetCuriosityItem(AgeTransform tableItem, Curiosity planetCuriosity, int index)
	{
		var planetCuriosityItem = tableItem.GetComponent<PlanetCuriosityItem>();
		if (planetCuriosityItem != null)
		{
			var fleetForActionDefinition = this.OngoingFleetActionProvider.GetFleetForActionDefinition<ExpeditionFleetActionDefinition>();
            var fleetOrDockedEntity = fleetForActionDefinition ?? this.Planet.StarSystemNode.GetAnyDockedEntityOfEmpire(Gui.PlayerEmpire);
			planetCuriosityItem.Bind(planetCuriosity, this.Client, PlanetCuriosityItem.CuriosityInteraction.Fleet, fleetOrDockedEntity, true, null);
			planetCuriosityItem.Refresh();
		}
	}

	/// <summary>
	/// Needs one container per visible item: 2 anomalies, 3 deposits and 1 curiosity reserve 6
	/// containers. They are bound in the order anomalies, deposits, curiosities, and containers
	/// past the last bound index are hidden.
	/// </summary>
	private void RefreshOrbitalContainersTable()
	{
		var neededContainerCount = 0;
		if (this.PlanetAnomaliesTable.Visible)
		{
			neededContainerCount += this.PlanetAnomaliesTable.GetVisibleChildrenCount();
		}
		if (this.PlanetCuriositiesTable.Visible)
		{
			neededContainerCount += this.PlanetCuriositiesTable.GetVisibleChildrenCount();
		}
		if (this.ResourceDepositsGroup.Visible)
		{
			neededContainerCount += this.ResourceDepositsGroup.GetVisibleChildrenCount();
		}
		this.OrbitalFeatureContainersTable.Visible = (neededContainerCount > 0);
		if (this.OrbitalFeatureContainersTable.Visible)
		{
			this.OrbitalFeatureContainersTable.ReserveChildren(neededContainerCount, this.OrbitalFeatureContainerPrefab, "OrbitalFeatureContainer");
			// Containers from the previous pass's cursor onward are made visible before arranging,
			// then the cursor restarts at zero for binding.
			for (int i = this.containerIndex; i < this.OrbitalFeatureContainersTable.Children.Count; i++)
			{
				this.OrbitalFeatureContainersTable.Children[i].Visible = true;
			}
			this.OrbitalFeatureContainersTable.ArrangeChildren(false);
			this.containerIndex = 0;
			if (this.PlanetAnomaliesTable.Visible)
			{
				for (int j = 0; j < this.PlanetAnomaliesTable.GetVisibleChildrenCount(); j++)
				{
					this.BindContainer(this.PlanetAnomaliesTable.Children[j]);
				}
			}
			if (this.ResourceDepositsGroup.Visible)
			{
				for (int k = 0; k < this.ResourceDepositsGroup.GetVisibleChildrenCount(); k++)
				{
					this.BindContainer(this.ResourceDepositsGroup.Children[k]);
				}
			}
			if (this.PlanetCuriositiesTable.Visible)
			{
				for (int l = 0; l < this.PlanetCuriositiesTable.GetVisibleChildrenCount(); l++)
				{
					this.BindContainer(this.PlanetCuriositiesTable.Children[l]);
				}
			}
			// Hides containers left over from a pass that needed more.
			for (int m = this.containerIndex; m < this.OrbitalFeatureContainersTable.Children.Count; m++)
			{
				this.OrbitalFeatureContainersTable.Children[m].Visible = false;
			}
		}
	}

	/// <summary>
	/// Shown only when the planet belongs to a minor empire; the icon comes from that faction's
	/// affinity mapping, and the tooltip targets the empire in the system's context.
	/// </summary>
	private void RefreshMinorFaction()
	{
		if (this.ColonizedPlanet != null)
		{
			var minorEmpire = this.ColonizedPlanet.Empire as MinorEmpire;
			this.MinorFactionButton.Visible = (minorEmpire != null);
			if (minorEmpire != null)
			{
				this.MinorFactionIcon.Image = Gui.GetTexture(minorEmpire.MinorFaction.AffinityMapping.Name, Gui.ImageSize.Medium, null);
				this.MinorFactionButton.AgeTransform.AgeTooltip.Content = Gui.Localize("%StarSystemLabelMinorFactionDescription");
				this.MinorFactionButton.AgeTransform.AgeTooltip.Target = minorEmpire;
				this.MinorFactionButton.AgeTransform.AgeTooltip.Context = this.ColonizedPlanet.ColonizedStarSystem;
			}
			this.MinorFactionButton.Enable = Gui.GuiGameWindowService.IsCurrentClientStateReady();
			return;
		}
		this.MinorFactionButton.Visible = false;
	}

	/// <summary>
	/// The lair group needs the downloadable content, a hidden colonize button, a planet in a
	/// pirate lair system and the planet being the lair holder. It is disabled with an honor-bound
	/// failure when the player is a pirate hater.
	/// </summary>
	private void RefreshPirateFaction()
	{
		var downloadableContentService = Services.GetService<IDownloadableContentService>();
		this.PirateLairGroup.Visible = (downloadableContentService.IsShared(DownloadableContent9.ReadOnlyName) && !this.ColonizeButton.Visible && this.Planet.IsPlanetInPirateLairStarSystem() && this.Planet.IsPirateLairHolder);
		if (this.PirateLairGroup.Visible)
		{
			var piratesManagementService = Services.GetService<IPiratesManagementService>();
			Gui.AssertNotNull(piratesManagementService);
			var guiEmpire = Gui.GuiWrapperProviderService.GetGuiEmpire(piratesManagementService.PirateEmpire);
			this.PirateIcon.Image = guiEmpire.GetImage(Gui.ImageSize.Medium);
			Cyrotor.StaticString staticString = Gui.PlayerEmpire.IsPirateHater ? FailureFlags.HonorBoundPirateInteraction : null;
			this.PirateLairGroup.Enable = (staticString == (Cyrotor.StaticString)null);
			this.PirateLairGroup.AgeTooltip.Content = Gui.FormatFailure("%PlanetPirateLairDescription", staticString, null, null, null, Gui.Rounding.None);
		}
	}

	/// <summary>
	/// Shows the colonize button and sets its state from GetColonizationButtonDescription.
	/// Super-colonization and normal colonization enable it the same way. When blocked, the
	/// filtered failures are listed with costs rounded up.
	/// </summary>
	private void RefreshColonizationButton(bool isPlanetHabitable, bool canRootColonize, bool systemIsColonized, bool willGetOverColonizationMalus, int overColonizationMalus, out bool colonizeButtonIsEnabled)
	{
		this.ColonizeButton.Visible = true;
		this.VodyaniHintButton.Visible = false;
		this.UmbralChoirHintButton.Visible = false;
		bool canColonize;
		bool canSuperColonize;
		int turnsBeforeFreeSuperColonization;
		var colonizationButtonDescription = this.GetColonizationButtonDescription(isPlanetHabitable, canRootColonize, systemIsColonized, willGetOverColonizationMalus, overColonizationMalus, out canColonize, out canSuperColonize, out turnsBeforeFreeSuperColonization);
		if (canSuperColonize)
		{
			this.ColonizeButton.Enable = Gui.GuiGameWindowService.IsCurrentClientStateReady();
			this.ColonizeWave.Visible = true;
			this.ColonizeButton.AgeTransform.AgeTooltip.Content = colonizationButtonDescription;
			colonizeButtonIsEnabled = this.ColonizeButton.Enable;
		}
		else if (canColonize)
		{
			this.ColonizeButton.Enable = Gui.GuiGameWindowService.IsCurrentClientStateReady();
			this.ColonizeWave.Visible = true;
			this.ColonizeButton.AgeTransform.AgeTooltip.Content = colonizationButtonDescription;
			colonizeButtonIsEnabled = this.ColonizeButton.Enable;
		}
		else
		{
			this.ColonizeButton.Enable = false;
			this.ColonizeWave.Visible = false;
			this.FilterFailureInfos();
			this.ColonizeButton.AgeTransform.AgeTooltip.Content = Gui.FormatFailureInfos(colonizationButtonDescription, this.failureInfos, Gui.Rounding.Ceil);
			colonizeButtonIsEnabled = false;
		}
		var downloadableContentService = Services.GetService<IDownloadableContentService>();
		// A destroyed planet, with the downloadable content present, gets a red note: unique
		// planets cannot be restored, and others name the terraformer module and add a required
		// technology to the failures used for the hint.
		if (downloadableContentService != null && downloadableContentService.IsShared(DownloadableContent16.ReadOnlyName) && this.guiPlanet.PlanetStatus == GuiPlanet.PlanetStatuses.Destroyed)
		{
			var localizedTitle = Gui.GetLocalizedTitle("ModuleSupportJuggernautTerraformer2", true) + "#E73C3C#";
			var str = "\n";
			if (this.Planet.IsUnique)
			{
				str += Gui.Localize("%PlanetStatusUniquePlanetCantBeRestoredDescription");
			}
			else
			{
				str += Gui.Localize("%PlanetStatusCanBeRestoredDescription", localizedTitle);
				FailureInfo.Add(FailureFlags.MustHaveTechnology, "TechnologyJuggernautResearch3", this.failureInfos);
			}
			this.ColonizeButton.AgeTransform.AgeTooltip.Content += Gui.ColorizeText(str, "#E73C3C#");
		}
		// The hint is built after the technology failure may have been appended.
		Gui.FormatButtonHint(this.ColonizeButton.AgeTransform, this.failureInfos, true, null);
		// A positive turnsBeforeFreeSuperColonization means the free super-colonization is still recharging, so the icon for
		// colonizing with resources is shown instead.
		if (this.DepartmentOfTheInterior.HasSuperColonizer && turnsBeforeFreeSuperColonization > 0)
		{
			this.ColonizeWithoutResourcesIcon.Visible = false;
			this.ColonizeWithResourcesIcon.Visible = true;
			return;
		}
		this.ColonizeWithoutResourcesIcon.Visible = true;
		this.ColonizeWithResourcesIcon.Visible = false;
	}

	/// <summary>
	/// Rooting empires whose system here has no active colony see a colonize button that is always
	/// disabled, carrying the rooted description, any over-colonization warning and the filtered
	/// reasons.
	/// </summary>
	private void RefreshDisabledUnfallenColonizationButton(bool willGetOverColonizationMalus, int overColonizationMalus)
	{
		this.VodyaniHintButton.Visible = false;
		this.VodyaniHintButton.AgeTransform.AgeTooltip.ReleaseData();
		this.UmbralChoirHintButton.Visible = false;
		this.UmbralChoirHintButton.AgeTransform.AgeTooltip.ReleaseData();
		this.ColonizeButton.Visible = true;
		this.ColonizeButton.Enable = false;
		var text = Gui.Localize("%ColonizePlanetRootedButtonDescription");
		if (willGetOverColonizationMalus)
		{
			text = text + "\n" + Gui.Localize("%OverColonizationWarningDescription", Gui.HighlightText(overColonizationMalus.ToString()));
		}
		this.FilterFailureInfos();
		this.ColonizeButton.AgeTransform.AgeTooltip.Content = Gui.FormatFailureInfos(text, this.failureInfos, Gui.Rounding.Ceil);
	}

	/// <summary>
	/// Shows the mothership hint unless the planet is already the player's colony. With no player
	/// mothership fleet in orbit, a failure line is appended and the button is faded to its
	/// disabled alpha while Enable stays unchanged.
	/// </summary>
	private void RefreshVodyaniHintButton()
	{
		this.ColonizeButton.Visible = false;
		this.ColonizeButton.AgeTransform.AgeTooltip.ReleaseData();
		this.UmbralChoirHintButton.Visible = false;
		this.UmbralChoirHintButton.AgeTransform.AgeTooltip.ReleaseData();
		if (this.ColonizedPlanet != null && this.ColonizedPlanet.Empire == Gui.PlayerEmpire)
		{
			return;
		}
		this.VodyaniHintButton.Visible = true;
		this.FilterFailureInfos();
		this.VodyaniHintButton.AgeTransform.AgeTooltip.Content = Gui.FormatFailureInfos("%PlanetColonizeButtonVampirilisDescription", this.failureInfos, Gui.Rounding.None);
		Gui.FormatButtonHint(this.VodyaniHintButton.AgeTransform, this.failureInfos, true, null);
		var fleet = this.Planet.StarSystemNode.GetMothershipFleet(Gui.PlayerEmpire);
		if (fleet == null)
		{
			this.VodyaniHintButton.AgeTransform.AgeTooltip.Content = Gui.FormatFailure(this.VodyaniHintButton.AgeTransform.AgeTooltip.Content, FailureFlags.NoMothershipInOrbit, null, null, null, Gui.Rounding.None);
			this.VodyaniHintButton.AgeTransform.Alpha = this.VodyaniHintButton.AgeTransform.FadeOnDisableFactor;
		}
	}

	/// <summary>
	/// The ghost hint is allowed on a free node, or on another major empire's system only when that
	/// system has traitors for the player. Pirate lairs, minor empires and the player's own systems
	/// block it, as do a known ghost and a destroyed planet.
	/// </summary>
	private void RefreshUmbralChoirHintButton()
	{
		this.ColonizeButton.Visible = false;
		this.ColonizeButton.AgeTransform.AgeTooltip.ReleaseData();
		this.VodyaniHintButton.Visible = false;
		this.VodyaniHintButton.AgeTransform.AgeTooltip.ReleaseData();
		ColonizedStarSystem colonizedStarSystem;
		var colonizedStarSystemRepositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
		Gui.AssertNotNull(colonizedStarSystemRepositoryService);
		bool isGhostHintAllowed = true;
		if (colonizedStarSystemRepositoryService.TryGetColony(this.Planet.NodePosition, out colonizedStarSystem))
		{
			if (colonizedStarSystem is PirateLair)
			{
				isGhostHintAllowed = false;
			}
			else if (colonizedStarSystem.Empire is MinorEmpire)
			{
				isGhostHintAllowed = false;
			}
			else if (colonizedStarSystem.Empire == Gui.PlayerEmpire)
			{
				isGhostHintAllowed = false;
			}
			else
			{
				isGhostHintAllowed = colonizedStarSystem.HasTraitors(Gui.PlayerEmpire);
			}
		}
		bool hasKnownGhost = this.GhostColonizedPlanet != null && this.GhostColonizedPlanet.ColonizedStarSystem.Visibility[Gui.PlayerEmpire] >= EntityVisibility.Layer.Known;
		this.UmbralChoirHintButton.Visible = (isGhostHintAllowed && !hasKnownGhost && !this.Planet.IsDestroyed);
		this.FilterFailureInfos();
		this.UmbralChoirHintButton.AgeTransform.AgeTooltip.Content = Gui.FormatFailureInfos("%PlanetColonizeButtonUmbralChoirDescription", this.failureInfos, Gui.Rounding.None);
		Gui.FormatButtonHint(this.UmbralChoirHintButton.AgeTransform, this.failureInfos, true, null);
	}

	/// <summary>
	/// Works out whether normal or super-colonization can run and returns the tooltip text.
	/// Failures are appended to failureInfos, and timeBeforeNextFreeColo floors the turns property,
	/// so 2.9 gives 2.
	/// </summary>
	private string GetColonizationButtonDescription(bool isPlanetHabitable, bool canRootColonize, bool systemIsColonized, bool willGetOverColonizationMalus, int overColonizationMalus, out bool canColonizationBeExecuted, out bool canSuperColonizationBeExecuted, out int timeBeforeNextFreeColo)
	{
		canColonizationBeExecuted = false;
		canSuperColonizationBeExecuted = false;
		timeBeforeNextFreeColo = Mathf.FloorToInt(this.DepartmentOfTheInterior.Empire.GetPropertyValue(SimulationProperties.Empire.TurnsBeforeNextFreeSuperColonization));
		Gui.AssertNotNull(this.OngoingFleetActionProvider);
		var fleetActionDefinition = this.OngoingFleetActionProvider.GetFleetActionDefinition<ColonizeFleetActionDefinition>();
		var fleetForActionDefinition = this.OngoingFleetActionProvider.GetFleetForActionDefinition(fleetActionDefinition);
		var superColonizeFleetActionDefinition = this.OngoingFleetActionProvider.GetFleetActionDefinition<SuperColonizeFleetActionDefinition>();
		var superColonizeFleet = this.OngoingFleetActionProvider.GetFleetForActionDefinition(superColonizeFleetActionDefinition);
		// The habitable branches are tried in order: root colonization needs no fleet, then a
		// super-colonizing fleet, then a colonize fleet. With no fleet at all, a
		// FleetNoneAppropriateInOrbit reason is added.
		if (isPlanetHabitable)
		{
			if (canRootColonize)
			{
				canColonizationBeExecuted = true;
			}
			else if (this.DepartmentOfTheInterior.HasSuperColonizer && superColonizeFleet != null)
			{
				var entityActionContext = superColonizeFleetActionDefinition.BuildEntityActionContext(superColonizeFleet, this.Planet);
				if (entityActionContext != null && superColonizeFleetActionDefinition.CanBeExecuted(superColonizeFleet, entityActionContext, this.failureInfos, null))
				{
					canSuperColonizationBeExecuted = true;
				}
			}
			else if (fleetForActionDefinition != null)
			{
				// A rooting empire facing an already colonized system with no failures so far gets
				// the button hidden here, before the normal colonize check.
				if (this.DepartmentOfTheInterior.CanUseRoots() && !canRootColonize && systemIsColonized && this.failureInfos.Count == 0)
				{
					this.ColonizeButton.Visible = false;
				}
				var colonizeActionContext = fleetActionDefinition.BuildEntityActionContext(fleetForActionDefinition, this.Planet);
				if (colonizeActionContext != null && fleetActionDefinition.CanBeExecuted(fleetForActionDefinition, colonizeActionContext, this.failureInfos, null))
				{
					canColonizationBeExecuted = true;
				}
			}
			else
			{
				this.failureInfos.Add(new FailureInfo(FailureFlags.FleetNoneAppropriateInOrbit));
			}
		}
		string text = string.Empty;
		// Text priority: rooted, then super-colonize with a live fleet, super-colonize without a
		// fleet, a decaying system, then the plain description.
		if (this.DepartmentOfTheInterior.CanUseRoots())
		{
			text = Gui.Localize("%ColonizePlanetRootedButtonDescription");
		}
		else if (this.DepartmentOfTheInterior.HasSuperColonizer && superColonizeFleet != null && !superColonizeFleet.IsDestroyed)
		{
			// Without a home system, the super-colonize text is the home system variant with the
			// costs.
			if (this.DepartmentOfTheInterior.HomeSystemNode == null)
			{
				var homeSystemCostsText = Gui.FormatCosts(superColonizeFleetActionDefinition.Costs, superColonizeFleet, null, Gui.Rounding.Ceil);
				text = Gui.Localize("%SuperColonizeHomeSystemButtonDescription", homeSystemCostsText);
			}
			else
			{
				var superColonizeCostsText = Gui.FormatCosts(superColonizeFleetActionDefinition.Costs, superColonizeFleet, null, Gui.Rounding.Ceil);
				var chargeDescription = string.Empty;
				// Stays -1 when the effect has no duration property. A property of 3.7 floors to
				// 3, and only a duration of exactly 0 drops the golden age line.
				var goldenAgeDuration = -1;
				var colonizationTemporaryEffect = this.SuperColonizeActionDefinition.ColonizationTemporaryEffect;
				if (!Cyrotor.StaticString.IsNullOrEmpty(colonizationTemporaryEffect.DurationProperty))
				{
					goldenAgeDuration = (int)Math.Floor((double)this.DepartmentOfTheInterior.Empire.GetPropertyValue(colonizationTemporaryEffect.DurationProperty));
				}
				var goldenAgeDescription = Gui.Localize("%SuperColonizePlanetGoldenAgeDescription", Gui.HighlightText(goldenAgeDuration.ToString()));
				if (timeBeforeNextFreeColo <= 0)
				{
					chargeDescription = Gui.Localize("%SuperColonizePlanetFullyChargedButtonDescription", superColonizeCostsText);
				}
				else
				{
					chargeDescription = Gui.Localize("%SuperColonizePlanetNotFullyChargedButtonDescription", superColonizeCostsText);
				}
				if (goldenAgeDuration == 0)
				{
					text = chargeDescription;
				}
				else
				{
					text = string.Format("{0}{1}{2}", chargeDescription, "\n", goldenAgeDescription);
				}
			}
		}
		else if (this.DepartmentOfTheInterior.HasSuperColonizer && superColonizeFleet == null)
		{
			text = Gui.Localize("%SuperColonizePlanetNotOrbitingButtonDescription");
		}
		else if (this.IsSystemDecaying)
		{
			text = Gui.Localize("%ColonizePlanetOnLostSystemButtonDescription");
		}
		else
		{
			text = Gui.Localize("%ColonizePlanetButtonDescription");
		}
		// Empires that can use honor get their own over-colonization warning without the malus
		// number.
		if (willGetOverColonizationMalus)
		{
			if (Gui.PlayerEmpire.CanUseHonor)
			{
				text = text + "\n" + Gui.Localize("%OverColonizationWarningHisshosDescription");
			}
			else
			{
				text = text + "\n" + Gui.Localize("%OverColonizationWarningDescription", Gui.HighlightText(overColonizationMalus.ToString()));
			}
		}
		// Warns when the player's own terraformation is running on this planet, naming its
		// definition.
		if (this.Planet.IsBeingTerraformedByEmpire(Gui.PlayerEmpire))
		{
			text = text + "\n" + Gui.Localize("%ColonizePlanetTerraformationWarningDescription", Gui.GetLocalizedTitle(this.Planet.TerraformationInProgress.PlanetTerraformationDefinition.Name, true));
		}
		return text;
	}

	/// <summary>
	/// Removes unlock-availability and faction failures in place. It walks backwards so each
	/// RemoveAt leaves the unvisited indices unchanged.
	/// </summary>
	private void FilterFailureInfos()
	{
		for (var i = this.failureInfos.Count - 1; i >= 0; i--)
		{
			var failureInfo = this.failureInfos[i];
			if (failureInfo.Flag == ConstructionFlags.UnlockAvailability || failureInfo.Flag == ConstructionFlags.Faction)
			{
				this.failureInfos.RemoveAt(i);
			}
		}
	}

	/// <summary>
	/// While a hint is active on the button, the click activates the hint instead of sending the
	/// colonize message.
	/// </summary>
	private void OnColonizePlanetCb()
	{
		if (Gui.IsHintActive(this.ColonizeButton.AgeTransform))
		{
			Gui.ActivateHint(this.ColonizeButton.AgeTransform);
			return;
		}
		this.Client.SendMessage("OnColonizePlanet", this.Planet);
	}

	/// <summary>
	/// Unlike the other hint callbacks, this returns only when activating the hint succeeds.
	/// Otherwise it finds the player's docked mothership fleet, preferring one attached to the
	/// system, and selects it in the fleets screen.
	/// </summary>
	private void OnVampirilisHintCb()
	{
		if (Gui.IsHintActive(this.VodyaniHintButton.AgeTransform) && Gui.ActivateHint(this.VodyaniHintButton.AgeTransform))
		{
			return;
		}
		var empire = Gui.PlayerEmpire;
		Gui.AssertNotNull(empire);

        var dockedEntities = this.Planet.StarSystemNode.DockedEntities;

		Fleet mothershipFleet = null;
		// Without an attached mothership fleet the loop keeps the last matching fleet found.
		for (int i = 0; i < dockedEntities.Count; i++)
		{
			var dockedFleet = dockedEntities[i];
			if (dockedFleet.Empire != empire)
			{
				continue;
			}
			if (!Mothership.FleetContainsMothership(dockedFleet))
			{
				continue;
			}
			mothershipFleet = dockedFleet;
			if (mothershipFleet.IsAttachedToSystem)
			{
				break;
			}
		}
		if (mothershipFleet != null)
		{
			var window = Gui.GuiService.GetWindow<FleetsScreen>(true);
			Gui.AssertNotNull(window);
			window.RequestAttachMothershipHighlight();
			var service = Services.GetService<IVisibleDockingSlotRepositoryService>();
			Gui.AssertNotNull(service);
			var dockingSlotWithFleet = service.GetDockingSlotWithFleet(mothershipFleet);
			// With a docking slot the view moves to the galaxy overview. A fleet already listed in
			// a shown window is selected at once; otherwise selection waits in a coroutine until
			// the view is ready.
			if (dockingSlotWithFleet != null)
			{
				Gui.GuiGameWindowService.RequestGalaxyOverviewViewLevel(dockingSlotWithFleet.transform.position);
				if (window.Shown && window.Garrisons.Contains(mothershipFleet))
				{
					window.SelectIdleFleet(mothershipFleet);
					return;
				}
				UnityCoroutine.StartCoroutine(this, window.SelectFleetWhenViewReady(mothershipFleet, dockingSlotWithFleet), Gui.CoroutineExceptionCb);
				return;
			}
			else
			{
				window.SelectIdleFleet(mothershipFleet);
			}
		}
	}

	/// <summary>
	/// Unless a hint is active, toggles the scan view and highlights the hacking operation in the
	/// scan overlay window.
	/// </summary>
	private void OnUmbralChoirHintCb()
	{
		if (Gui.IsHintActive(this.UmbralChoirHintButton.AgeTransform))
		{
			Gui.ActivateHint(this.UmbralChoirHintButton.AgeTransform);
			return;
		}

        Gui.GuiGameWindowService.ToggleScanView();
        ScanOverlayWindow window = Gui.GuiService.GetWindow<ScanOverlayWindow>(true);
        Gui.AssertNotNull(window);
        window.RequestHackingOperationHighlight();
	}

	private void OnBuyOutpostCb()
	{
		if (Gui.IsHintActive(this.BuyOutpostButton.AgeTransform))
		{
			Gui.ActivateHint(this.BuyOutpostButton.AgeTransform);
			return;
		}
		this.Client.SendMessage("OnBuyOutpost", this.Planet);
	}

	/// <summary>
	/// These callbacks forward the click to the client as a named message with the planet.
	/// </summary>
	private void OnDestroyPlanetCb()
	{
		this.Client.SendMessage("OnDestroyPlanet", this.Planet);
	}

	private void OnLaunchMiningProbeCb()
	{
		this.Client.SendMessage("OnLaunchMiningProbe", this.Planet);
	}

	/// <summary>
	/// Sends the label itself rather than the planet; OnReduceAnomaly does the same.
	/// </summary>
	private void OnTerraformPlanetCb()
	{
		this.Client.SendMessage("OnTerraformPlanet", this);
	}

	private void OnRestorePlanetCb()
	{
		this.Client.SendMessage("OnRestorePlanet", this.Planet);
	}

	private void OnCancelRestorePlanetCb()
	{
		this.Client.SendMessage("OnCancelRestorePlanet", this.Planet);
	}

	private void OnReduceAnomalyCb()
	{
		this.Client.SendMessage("OnReduceAnomaly", this);
	}

	private void OnCancelReduceAnomalyCb()
	{
		this.Client.SendMessage("OnCancelReduceAnomaly", this.Planet);
	}

	/// <summary>
	/// Sends the colonized planet rather than the planet.
	/// </summary>
	private void OnMinorFactionCb()
	{
		this.Client.SendMessage("OnMinorFaction", this.ColonizedPlanet);
	}

	/// <summary>
	/// Repeats the lair checks from RefreshPirateFaction, because the state may change between a
	/// refresh and the click. It logs and stops when the pirate service or empire is missing.
	/// </summary>
	private void OnClickPirateDiplomacyButtonCb()
	{
		if (!this.Planet.IsPlanetInPirateLairStarSystem() || !this.Planet.IsPirateLairHolder)
		{
			return;
		}
		var piratesManagementService = Services.GetService<IPiratesManagementService>();
		if (piratesManagementService == null || piratesManagementService.PirateEmpire == null)
		{
			Gui.LogError("Couldn't found Pirate Empire using Pirate Service.");
			return;
		}
		var pirateDiplomacyModalWindow = Gui.GuiService.GetWindow<PirateDiplomacyModalWindow>(true);
		pirateDiplomacyModalWindow.Bind(piratesManagementService.PirateEmpire);
		Gui.GuiService.ShowWindow(pirateDiplomacyModalWindow, false);
	}

	/// <summary>
	/// Marks the owning labels window dirty rather than this label, so the window decides when to
	/// refresh.
	/// </summary>
	private void Planet_OnPlanetConstructionStatusChanged(object sender, EventArgs e)
	{
		if (this.Client != null)
		{
			var planetLabelsWindow_SystemOrbital = this.Client.GetComponent<PlanetLabelsWindow_SystemOrbital>();
			if (planetLabelsWindow_SystemOrbital != null)
			{
				planetLabelsWindow_SystemOrbital.Dirty = true;
			}
		}
	}

	/// <summary>
	/// Marks this label dirty only when the changed encounter still exists and is in the orbit of
	/// this label's star system node.
	/// </summary>
	private void EncounterRepository_EncounterRepositoryChange(object sender, EncounterRepositoryChangeEventArgs e)
	{
		Encounter encounter;
		if (this.EncounterRepositoryService.TryGetValue(e.EncounterGUID, out encounter) && encounter != null && this.galaxyStarSystem.Node != null && this.galaxyStarSystem.Node.GUID == encounter.Orbit.GUID)
		{
			base.Dirty = true;
		}
	}

    #endregion
}
