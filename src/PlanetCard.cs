/*
 * Shows one planet as a GUI card: its image, name, type, FIDSI values, deposits, anomalies,
 * curiosities and action buttons, or its population when in Population mode. Load must run once
 * before Bind, because Bind's score lines read the symbols and thresholds that Load sets up. Bind
 * stores the planet, its colony and the player's star system, and subscribes to planet, colony and
 * end-turn events. Each of those events calls Refresh, which rebuilds the card's contents from the
 * bound objects. Button callbacks either post game orders through the active player controller or
 * forward the click to the client object with SendMessage, and Unbind detaches the card again.
 */
#region

using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.View;
using UnityEngine;

#endregion

public class PlanetCard : GuiBehaviour
{
	#region Enums

	/// <summary>
	/// Chooses what Bind and Refresh show. Actions shows the deposit, anomaly, curiosity and
	/// action-button tables. Population hides them and shows the population enumerator.
	/// </summary>
	public enum DisplayMode
	{
		Actions,
		Population
	}

	#endregion

	#region Fields

	/// <summary>
	/// Prefab that ReserveChildren instantiates into PlanetGameplayTypesTable, once per gameplay
	/// type name.
	/// </summary>
	public Transform PlanetGameplayTypePrefab;

	public Transform PlanetCardDepositItemPrefab;

	public Transform PlanetCardAnomalyItemPrefab;

	public Transform PlanetCardCuriosityItemPrefab;

	public AgePrimitiveImage PlanetImage;

	public AgeTooltip PlanetImageTooltip;

	public AgePrimitiveLabel PlanetNameLabel;

	public AgeTransform PlanetTypeGroup;

	public AgePrimitiveLabel PlanetTypeLabel;

	public AgeTransform PlanetGameplayTypesTable;

	public AgeTransform PlanetFeatureTablesTable;

	public AgeTransform ResourceDepositItemsTable;

	public AgeTransform AnomalyItemsTable;

	public AgeTransform CuriosityItemsTable;

	public AgeTransform PlanetActionsTable;

	public AgePrimitiveImage PlanetImprovementImage;

	public AgeTooltip PlanetImprovementTooltip;

	public AgeControlButton ColonizeButton;

	public AgeControlButton BuildInfrastructureButton;

	public AgeControlButton ReduceAnomalyButton;

	public AgeControlButton TerraformButton;

	/// <summary>
	/// Shows FIDSI values for a colonized or ghost-colonized planet. Its FidsiProperties list also
	/// drives FidsiScoreTable when the planet has no colony.
	/// </summary>
	public FidsiEnumerator FidsiEnumerator;

	public Transform FidsiScoreLinePrefab;

	public AgeTransform FidsiScoreTable;

	public PlanetPopulationEnumerator PlanetCardPopulationEnumerator;

	public AgeControlHoverArea DragDropHighlightHoverArea;

	/// <summary>
	/// Holds a 0..1 hover amount that UpdateHover animates or snaps. It is also handed to each
	/// gameplay type item.
	/// </summary>
	public GuiValueController HoverValueController;

	public AgeModifierSet HoverModifierSet;

	private GuiPlanet guiPlanet;

	private Planet privatePlanet;

	private ColonizedPlanet privateColonizedPlanet;

	/// <summary>
	/// Held only when the planet's ghost colony belongs to the player. Bind and
	/// Planet_OnColonizedPlanetChanged both apply that filter.
	/// </summary>
	private ColonizedPlanet privateGhostColonizedPlanet;

	/// <summary>
	/// Reused buffer that RefreshPlanetTypes clears and refills on every refresh.
	/// </summary>
	private List<StaticString> planetGameplayTypeNames = new List<StaticString>();

	private ColonizedStarSystem playerColonizedStarSystem;

	private DepartmentOfIndustry playerDepartmentOfIndustry;

	private List<GuiResourceDeposit> guiResourceDeposits = new List<GuiResourceDeposit>();

	/// <summary>
	/// Shared scratch list for failure reasons. RefreshColonizeButton clears it before filling it.
	/// RefreshPlanetName runs earlier in Refresh and passes it to IsColonizable as it stands.
	/// </summary>
	private List<FailureInfo> failureInfos = new List<FailureInfo>();

	/// <summary>
	/// Receives the OnClickBuildInfrastructure, OnClickReduceAnomaly and OnClickTerraform messages,
	/// with this card as the argument.
	/// </summary>
	private GameObject client;

	/// <summary>
	/// Hover state from the previous UpdateHover call. A fade animation starts only when this
	/// differs from the current cursor test.
	/// </summary>
	private bool hovered;

	private IDatabase<AnomalyReductionDefinition> anomalyReductionDefinitionDatabase;

	private IEndTurnService privateEndTurnService;

	/// <summary>
	/// Colour-tag symbols picked by a property's position in FidsiEnumerator.FidsiProperties.
	/// DisplayedProperties must stay within the five entries added by Load.
	/// </summary>
	private readonly List<string> fidsiSymbols = new List<string>();

	#endregion

	#region Public Properties

	/// <summary>
	/// Read by Bind and Refresh, so it must be set before Bind for the right tables to appear.
	/// </summary>
	public PlanetCard.DisplayMode Mode { get; set; }

	public Planet Planet
	{
		get
		{
			return this.privatePlanet;
		}

		// Unsubscribes the old planet's three events before taking the new one, so a card never
		// refreshes for a planet it no longer shows. Assigning null, as Unbind does, only
		// detaches. Both colonized-change events go to the same handler.
		private set
		{
			if (this.privatePlanet != null)
			{
				this.privatePlanet.Refreshed -= this.Planet_Refreshed;
				this.privatePlanet.OnColonizedPlanetChanged -= this.Planet_OnColonizedPlanetChanged;
				this.privatePlanet.OnGhostColonizedPlanetChanged -= this.Planet_OnColonizedPlanetChanged;
			}

			this.privatePlanet = value;

			if (this.privatePlanet != null)
			{
				this.privatePlanet.OnColonizedPlanetChanged += this.Planet_OnColonizedPlanetChanged;
				this.privatePlanet.OnGhostColonizedPlanetChanged += this.Planet_OnColonizedPlanetChanged;
				this.privatePlanet.Refreshed += this.Planet_Refreshed;
			}
		}
	}

	public ColonizedPlanet ColonizedPlanet
	{
		get
		{
			return this.privateColonizedPlanet;
		}

		// Moves the Refreshed subscription from the old colony to the new one, so any refresh of
		// the current colony triggers Refresh on the card.
		private set
		{
			if (this.privateColonizedPlanet != null)
			{
				this.privateColonizedPlanet.Refreshed -= this.ColonizedPlanet_Refreshed;
			}

			this.privateColonizedPlanet = value;

			if (this.privateColonizedPlanet != null)
			{
				this.privateColonizedPlanet.Refreshed += this.ColonizedPlanet_Refreshed;
			}
		}
	}

	public ColonizedPlanet PlayerGhostColonizedPlanet
	{
		get
		{
			return this.privateGhostColonizedPlanet;
		}

		// Shares ColonizedPlanet_Refreshed with ColonizedPlanet, so a refresh of either colony
		// redraws the whole card.
		private set
		{
			if (this.privateGhostColonizedPlanet != null)
			{
				this.privateGhostColonizedPlanet.Refreshed -= this.ColonizedPlanet_Refreshed;
			}

			this.privateGhostColonizedPlanet = value;

			if (this.privateGhostColonizedPlanet != null)
			{
				this.privateGhostColonizedPlanet.Refreshed += this.ColonizedPlanet_Refreshed;
			}
		}
	}

	/// <summary>
	/// Looked up by name in Load. Its FidsThresholds are passed to every score line when it is
	/// bound and when it is refreshed.
	/// </summary>
	public FidsiParametersGuiElement FidsiParametersGuiElement { get; private set; }

	#endregion

	#region Properties

	private IEndTurnService EndTurnService
	{
		get
		{
			return this.privateEndTurnService;
		}

		// Moves the GameClientStateChange subscription to the new service. Unbind assigns null,
		// which only unsubscribes.
		set
		{
			if (this.privateEndTurnService != null)
			{
				this.privateEndTurnService.GameClientStateChange -=
				this.EndTurnService_GameClientStateChange;
			}

			this.privateEndTurnService = value;

			if (this.privateEndTurnService != null)
			{
				this.privateEndTurnService.GameClientStateChange +=
				this.EndTurnService_GameClientStateChange;
			}
		}
	}

	#endregion

	#region Public Methods and Operators

	/// <summary>
	/// One-time setup before any Bind call. The five symbols are picked by index in BindScoreLine,
	/// so their order lines up with FidsiEnumerator.FidsiProperties by position.
	/// </summary>
	public void Load()
	{
		this.fidsiSymbols.Clear();
		this.fidsiSymbols.Add("[foodColored]");
		this.fidsiSymbols.Add("[industryColored]");
		this.fidsiSymbols.Add("[dustColored]");
		this.fidsiSymbols.Add("[scienceColored]");
		this.fidsiSymbols.Add("[prestigeColored]");

		this.FidsiScoreTable.StrictVisibility = true;
		this.FidsiParametersGuiElement = Gui.GetGuiElement("FidsiParameters") as FidsiParametersGuiElement;
		// Passed to every anomaly item in RefreshAnomalyItem.
		this.anomalyReductionDefinitionDatabase = Databases.GetDatabase<AnomalyReductionDefinition>(false);
	}

	/// <summary>
	/// Attaches the card to a planet but does not call Refresh, so the caller refreshes afterwards.
	/// A null guiPlanet or a null Planet is logged and returns before any field changes, so the
	/// earlier binding stays in place.
	/// </summary>
	public void Bind(GuiPlanet guiPlanet, ColonizedStarSystem playerColonizedStarSystem, GameObject client)
	{
		if (guiPlanet == null)
		{
			Gui.LogError("Trying to bind a PlanetCard to a null GuiPlanet.");
			return;
		}

		if (guiPlanet.Planet == null)
		{
			Gui.LogError("Trying to bind a PlanetCard to a null Planet.");
			return;
		}

		this.guiPlanet = guiPlanet;
		this.Planet = this.guiPlanet.Planet;
		// With a player star system, asks the planet for the colony tied to that system's empire.
		// Without one, takes whatever colony the planet itself holds.
		this.ColonizedPlanet = playerColonizedStarSystem != null ? this.guiPlanet.Planet.GetColonizedPlanet(playerColonizedStarSystem.Empire, true, Gui.PlayerEmpire) : this.guiPlanet.Planet.ColonizedPlanet;
		this.PlayerGhostColonizedPlanet = this.Planet.GhostColonizedPlanet != null && this.Planet.GhostColonizedPlanet.Empire == Gui.PlayerEmpire ? this.Planet.GhostColonizedPlanet : null;
		this.playerColonizedStarSystem = playerColonizedStarSystem;
		this.playerDepartmentOfIndustry = Gui.PlayerEmpire.GetAgency<DepartmentOfIndustry>();
		this.client = client;
		this.EndTurnService = Cyrotor.Unity.Framework.Services.GetService<IEndTurnService>();

		// A player ghost colony loads the enumerator without a planet. Otherwise the enumerator
		// loads from the planet itself.
		if (this.PlayerGhostColonizedPlanet != null)
		{
			this.FidsiEnumerator.LoadPlanet(true, false, null, AgeTooltipAnchorMode.TopCenter);
		}
		else
		{
			this.FidsiEnumerator.LoadPlanet(this.Planet, null, AgeTooltipAnchorMode.TopCenter);
		}

		// A colonized or ghost-colonized planet shows the enumerator's values. An uncolonized
		// planet shows score lines instead, one per FidsiProperty, bound once here by
		// BindScoreLine and updated later by RefreshScoreLine.
		if (this.Planet.ColonizedPlanet != null || this.PlayerGhostColonizedPlanet != null)
		{
			this.FidsiScoreTable.Visible = false;
			this.FidsiEnumerator.AgeTransform.Visible = true;
		}
		else
		{
			this.FidsiScoreTable.Visible = true;
			this.FidsiEnumerator.AgeTransform.Visible = false;
			this.FidsiScoreTable.ReserveChildren(this.FidsiEnumerator.FidsiProperties.Count, this.FidsiScoreLinePrefab, "Item");
			this.FidsiScoreTable.RefreshChildrenIList(this.FidsiEnumerator.FidsiProperties, this.BindScoreLine);
		}

		// Actions mode also hides and unbinds the population enumerator, so it holds no stale
		// planet. Population mode binds it to the colony chosen above.
		if (this.Mode == DisplayMode.Actions)
		{
			this.ResourceDepositItemsTable.Visible = true;
			this.AnomalyItemsTable.Visible = true;
			this.CuriosityItemsTable.Visible = true;
			this.PlanetActionsTable.Visible = true;
			this.PlanetCardPopulationEnumerator.Hide(true);
			this.PlanetCardPopulationEnumerator.Unbind();
		}
		else
		{
			this.ResourceDepositItemsTable.Visible = false;
			this.AnomalyItemsTable.Visible = false;
			this.CuriosityItemsTable.Visible = false;
			this.PlanetActionsTable.Visible = false;
			this.PlanetCardPopulationEnumerator.Bind(
				this.Planet, this.ColonizedPlanet, this.client);
			this.PlanetCardPopulationEnumerator.Show();
		}
	}

	/// <summary>
	/// Releases the child items, tooltip data, population and FIDSI enumerators. Clearing Planet
	/// and EndTurnService through their setters also removes those event subscriptions.
	/// </summary>
	public void Unbind()
	{
		foreach (PlanetAnomalyItem planetAnomalyItem in
			this.AnomalyItemsTable.GetChildren<PlanetAnomalyItem>(true))
		{
			planetAnomalyItem.Unbind();
		}

		foreach (PlanetCuriosityItem planetCuriosityItem in
			this.CuriosityItemsTable.GetChildren<PlanetCuriosityItem>(true))
		{
			planetCuriosityItem.Unbind();
		}

		foreach (
		PlanetGameplayTypeItem planetGameplayTypeItem in
		this.PlanetGameplayTypesTable.GetChildren<PlanetGameplayTypeItem>(true))
		{
			planetGameplayTypeItem.Unbind();
		}

		this.PlanetImprovementTooltip.ReleaseData();

		this.PlanetCardPopulationEnumerator.Unbind();

		this.FidsiEnumerator.Unload();

		this.EndTurnService = null;
		this.client = null;
		this.playerDepartmentOfIndustry = null;
		this.playerColonizedStarSystem = null;
		this.Planet = null;
		this.guiPlanet = null;
	}

	/// <summary>
	/// With no bound planet, it only logs a warning. Otherwise it updates the shared parts first,
	/// then either the Actions tables or the population view, following Mode.
	/// </summary>
	public void Refresh()
	{
		if (this.Planet == null)
		{
			Gui.LogWarning("Trying to refresh PlanetCard without any Planet");
			return;
		}

		this.RefreshPlanetImage();
		this.RefreshPlanetName();
		this.RefreshPlanetTypes();
		this.RefreshFidsi();
		this.RefreshColonizeButton();
		this.RefreshPlanetImprovement();

		if (this.Mode == DisplayMode.Actions)
		{
			this.RefreshResourceDeposits();
			this.RefreshAnomalies();
			this.RefreshCuriosities();
			this.CuriosityItemsTable.Enable = Gui.GuiGameWindowService.IsCurrentClientStateReady();
			// Both tables are arranged after their items are rebuilt, so layout sees the new child
			// counts. Both are then centred vertically on the colonize button.
			this.PlanetFeatureTablesTable.ArrangeChildren();
			this.PlanetFeatureTablesTable.CenterY = this.ColonizeButton.AgeTransform.CenterY;

			this.RefreshBuildInfrastructureButton();
			this.RefreshReduceAnomalyButton();
			this.RefreshTerraformButton();
			this.PlanetActionsTable.ArrangeChildren();
			this.PlanetActionsTable.CenterY = this.ColonizeButton.AgeTransform.CenterY;
			// Actions stay disabled until the game window service reports the current client state
			// as ready.
			this.PlanetActionsTable.Enable = Gui.GuiGameWindowService.IsCurrentClientStateReady();
		}
		else
		{
			this.RefreshPopulation();
		}
	}

	/// <summary>
	/// Tests the cursor against the card's global rect. On entering, it animates from the current
	/// value to 1 over 0.2 × (1 − current) seconds, so a fade already at 0.5 takes 0.1 s. On
	/// leaving, the range is 0..current over 0.2 × current seconds. With no animation running, the
	/// value snaps to 1 or 0 to match the hover state.
	/// </summary>
	public void UpdateHover()
	{
		Rect rect = AgeTransform.GetGlobalPosition();
		bool hover = rect.Contains(AgeManager.Instance.AgeCursor.ScreenPoint);
		if (!this.hovered && hover)
		{
			this.HoverModifierSet.ModifierItems[0].SetValue(0, this.HoverValueController.CurrentValue);
			this.HoverModifierSet.ModifierItems[0].SetValue(1, 1f);
			this.HoverModifierSet.ModifierItems[0].Duration = 0.2f * (1f - this.HoverValueController.CurrentValue);
			this.HoverModifierSet.StartModifiers(true);
			this.hovered = hover;
		}
		else if (this.hovered && !hover)
		{
			this.HoverModifierSet.ModifierItems[0].SetValue(0, 0f);
			this.HoverModifierSet.ModifierItems[0].SetValue(1, this.HoverValueController.CurrentValue);
			this.HoverModifierSet.ModifierItems[0].Duration = 0.2f * this.HoverValueController.CurrentValue;
			this.HoverModifierSet.StartModifiers(false);
			this.hovered = hover;
		}
		else if (this.hovered && !this.HoverModifierSet.ModifiersRunning)
		{
			this.HoverValueController.CurrentValue = 1f;
		}
		else if (!this.hovered && !this.HoverModifierSet.ModifiersRunning)
		{
			this.HoverValueController.CurrentValue = 0f;
		}
	}

	#endregion

	#region Methods

	/// <summary>
	/// Refreshes first. On a player-owned colony, it shows the drop highlight unless this colony is
	/// where the drag began. On any other planet, it hides the population enumerator.
	/// </summary>
	public void OnDragStarted()
	{
		this.Refresh();

		if (this.ColonizedPlanet != null && this.ColonizedPlanet.Empire == Gui.PlayerEmpire)
		{
			var sourceColonizedPlanet
			= PopulationEnumerator.DragInfo.SourcePopulationOwner as ColonizedPlanet;

			this.DragDropHighlightHoverArea.AgeTransform.Visible
			= !(this.ColonizedPlanet == sourceColonizedPlanet);
		}
		else
		{
			this.PlanetCardPopulationEnumerator.Hide();
		}
	}

	/// <summary>
	/// Always clears the highlight and resets the drag state. Only in Population mode does it
	/// refresh and show the enumerator again if it was hidden.
	/// </summary>
	public void OnDragCancelled()
	{
		this.DragDropHighlightHoverArea.AgeTransform.Visible = false;
		this.PlanetCardPopulationEnumerator.ResetDragDropInteraction();

		if (this.Mode != DisplayMode.Population)
		{
			return;
		}

		if (this.Planet != null)
		{
			this.Refresh();
		}

		if (!this.PlanetCardPopulationEnumerator.Shown)
		{
			this.PlanetCardPopulationEnumerator.Show();
		}
	}

	/// <summary>
	/// Called once per FIDSI property from Bind. Lines at or beyond DisplayedProperties are hidden
	/// rather than bound.
	/// </summary>
	private void BindScoreLine(AgeTransform item, GuiSimulationProperty property, int index)
	{
		if (index < this.FidsiEnumerator.DisplayedProperties)
		{
			FidsScoreLine fidsScoreLine = item.GetComponent<FidsScoreLine>();
			fidsScoreLine.Bind(this.fidsiSymbols[index], this.FidsiParametersGuiElement.FidsThresholds, Gui.GetColor(property.Name));
		}
		else
		{
			item.Visible = false;
		}
	}

	/// <summary>
	/// Reads the current value from the planet's simulation object by property name. If the line
	/// has a tooltip, it points it at that property with the planet as context.
	/// </summary>
	private void RefreshScoreLine(AgeTransform item, GuiSimulationProperty property, int index)
	{
		if (index < this.FidsiEnumerator.DisplayedProperties)
		{
			FidsScoreLine fidsScoreLine = item.GetComponent<FidsScoreLine>();

			fidsScoreLine.RefreshSimple(
				this.Planet.SimulationObject.GetPropertyValue(property.Name), this.FidsiParametersGuiElement.FidsThresholds);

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
	/// Scales the image by planet size, from 1 for huge down to 0.6 for tiny in steps of 0.1. A
	/// size name outside the five listed leaves the previous scale unchanged.
	/// </summary>
	private void RefreshPlanetImage()
	{
		this.PlanetImageTooltip.Target = this.guiPlanet;
		this.PlanetImage.Image = this.guiPlanet.GetImage(Gui.ImageSize.Planetoid);

		if (this.guiPlanet.PlanetSize == "PlanetSizeHuge")

		{
			this.PlanetImage.AgeTransform.UniformScale = 1f;
		}
		else if (this.guiPlanet.PlanetSize == "PlanetSizeLarge")
		{
			this.PlanetImage.AgeTransform.UniformScale = 0.9f;
		}
		else if (this.guiPlanet.PlanetSize == "PlanetSizeMedium")
		{
			this.PlanetImage.AgeTransform.UniformScale = 0.8f;
		}
		else if (this.guiPlanet.PlanetSize == "PlanetSizeSmall")
		{
			this.PlanetImage.AgeTransform.UniformScale = 0.7f;
		}
		else if (this.guiPlanet.PlanetSize == "PlanetSizeTiny")
		{
			this.PlanetImage.AgeTransform.UniformScale = 0.6f;
		}
	}

	private void RefreshPlanetName()
	{
		this.PlanetNameLabel.Text = this.guiPlanet.Title;

		// Tint order: the owning system's empire colour if the planet has a colony from this
		// lookup, the player colour when that empire is the player, then colonizable or
		// uncolonizable colours.
		ColonizedPlanet colonizedPlanet = this.Planet.GetColonizedPlanet(Gui.PlayerEmpire, false, null);

		if (colonizedPlanet != null)
		{
			if (colonizedPlanet.ColonizedStarSystem.Empire == Gui.PlayerEmpire)
			{
				this.PlanetNameLabel.TintColor = Gui.PlayerEmpire.Color;
			}
			else
			{
				this.PlanetNameLabel.TintColor = colonizedPlanet.ColonizedStarSystem.Empire.Color;
			}
		}
		else if (this.Planet.IsColonizable(Gui.PlayerEmpire, this.failureInfos))
		{
			this.PlanetNameLabel.TintColor = Gui.GetColor("PlanetLabelColonizable");
		}
		else
		{
			this.PlanetNameLabel.TintColor = Gui.GetColor("PlanetLabelUncolonizable");
		}
	}

	/// <summary>
	/// Unbinds the old items before rebinding. The label and tooltip come from the GuiElement
	/// registered under the planet's type.
	/// </summary>
	private void RefreshPlanetTypes()
	{
		foreach (
		PlanetGameplayTypeItem planetGameplayTypeItem in
		this.PlanetGameplayTypesTable.GetChildren<PlanetGameplayTypeItem>(true))
		{
			planetGameplayTypeItem.Unbind();
		}

		GuiElement guiElement = Gui.GetGuiElement(this.Planet.Type);

		this.PlanetTypeLabel.Text = guiElement.Title;
		this.PlanetTypeLabel.AgeTransform.AgeTooltip.Content = guiElement.Description;

		this.planetGameplayTypeNames.Clear();
		this.Planet.FillDescriptorNameListFromType("PlanetGameplayType", ref this.planetGameplayTypeNames);

		// With no gameplay-type descriptors, the table is hidden and no children are reserved.
		this.PlanetGameplayTypesTable.Visible = this.planetGameplayTypeNames.Count > 0;

		if (this.PlanetGameplayTypesTable.Visible)
		{
			this.PlanetGameplayTypesTable.ReserveChildren(this.planetGameplayTypeNames.Count, this.PlanetGameplayTypePrefab, "PlanetGameplayType");
			this.PlanetGameplayTypesTable.RefreshChildrenIList(this.planetGameplayTypeNames, this.RefreshPlanetGameplayTypeItem);
			this.PlanetGameplayTypesTable.ArrangeChildren();
		}
	}

	private void RefreshPlanetGameplayTypeItem(AgeTransform tableItem, StaticString planetGameplayTypeName, int index)
	{
		var planetGameplayTypeItem = tableItem.GetComponent<PlanetGameplayTypeItem>();

		if (planetGameplayTypeItem != null)
		{
			planetGameplayTypeItem.Bind(planetGameplayTypeName, this.HoverValueController);
		}
	}

	/// <summary>
	/// Hides the button if the player may not colonize, if no player star system is in Colony
	/// state, or if colonization is already under way or queued. Otherwise it enables the button
	/// when colonizing is possible, shows it disabled with reasons when there are failures, and
	/// hides it when there are neither.
	/// </summary>
	private void RefreshColonizeButton()
	{
		this.failureInfos.Clear();

		if (!this.Planet.IsEmpireAllowedToColonize(Gui.PlayerEmpire, this.failureInfos))
		{
			this.ColonizeButton.Visible = false;
			return;
		}

		if (this.playerColonizedStarSystem == null || this.playerColonizedStarSystem.State != StarSystemState.Colony)
		{
			this.ColonizeButton.Visible = false;
			return;
		}

		if (this.Planet.SimulationObject.Tags.Contains("PlanetStatusBeingColonized")
			|| this.IsQueuedForColonization(this.playerColonizedStarSystem))
		{
			this.ColonizeButton.Visible = false;
			return;
		}

		this.ColonizeButton.Visible = true;

		if (this.guiPlanet.CanColonizeWithImprovement(this.failureInfos))
		{
			// Even a colonizable planet stays disabled until the client state is ready.
			this.ColonizeButton.Enable = Gui.GuiGameWindowService.IsCurrentClientStateReady();
			this.ColonizeButton.AgeTransform.AgeTooltip.Content = "%PlanetColonizeButtonDescription";
		}
		else if (this.failureInfos.Count > 0)
		{
			this.ColonizeButton.Enable = false;
			this.ColonizeButton.AgeTransform.AgeTooltip.Content = Gui.FormatFailureInfos(
				"%PlanetColonizeButtonDescription", this.failureInfos, Gui.Rounding.None);
		}
		else
		{
			this.ColonizeButton.Visible = false;
		}

		// Runs on every path that gets past the three early returns, including the one that hides
		// the button.
		Gui.FormatButtonHint(
			this.ColonizeButton.AgeTransform,
			this.failureInfos,
			true);
	}

	/// <summary>
	/// Shows only the first improvement in the colony's list. It hides the image and releases the
	/// tooltip when the planet is uncolonized, has no colony bound, or has no improvements.
	/// </summary>
	private void RefreshPlanetImprovement()
	{
		if (!this.Planet.IsColonized || this.ColonizedPlanet == null || this.Planet.ColonizedPlanet.PlanetImprovements.Count == 0)
		{
			this.PlanetImprovementImage.Visible = false;
			this.PlanetImprovementTooltip.ReleaseData();
			return;
		}

		IGuiConstructible guiPlanetImprovement
		= Gui.GuiWrapperProviderService.InstantiateIGuiConstructible(
			this.Planet.ColonizedPlanet.PlanetImprovements[0].PlanetImprovementDefinition);

		this.PlanetImprovementImage.Visible = true;
		this.PlanetImprovementImage.Image = guiPlanetImprovement.GetImage(Gui.ImageSize.Small);
		this.PlanetImprovementTooltip.Class = guiPlanetImprovement.TooltipClass;
		this.PlanetImprovementTooltip.Target = guiPlanetImprovement;
		this.PlanetImprovementTooltip.Context = this.Planet.ColonizedPlanet;
		this.PlanetImprovementTooltip.AnchorMode = AgeTooltipAnchorMode.TopCenter;
		this.PlanetImprovementTooltip.Anchor = null;
	}

	/// <summary>
	/// Wrappers are rebuilt on every refresh. With no colony the list stays empty and zero rows are
	/// reserved.
	/// </summary>
	private void RefreshResourceDeposits()
	{
		this.guiResourceDeposits.Clear();

		if (this.ColonizedPlanet != null)
		{
			for (int index = 0; index < this.ColonizedPlanet.ColonizedResourceDeposits.Count; index++)
			{
				this.guiResourceDeposits.Add(new GuiResourceDeposit(this.ColonizedPlanet.ColonizedResourceDeposits[index]));
			}
		}

		this.ResourceDepositItemsTable.ReserveChildren(this.guiResourceDeposits.Count, this.PlanetCardDepositItemPrefab, "PlanetCardDepositItem");
		this.ResourceDepositItemsTable.RefreshChildrenIList(this.guiResourceDeposits, this.RefreshResourceDepositItem);
		this.ResourceDepositItemsTable.ArrangeChildren();
	}

	private void RefreshResourceDepositItem(AgeTransform tableItem, GuiResourceDeposit guiResourceDeposit, int index)
	{
		var resourceDepositItem = tableItem.GetComponent<ResourceDepositItem>();

		if (resourceDepositItem != null)
		{
			resourceDepositItem.Refresh(guiResourceDeposit);
		}
	}

	/// <summary>
	/// Unbinds the existing items before the table is rebound to the planet's current anomalies.
	/// </summary>
	private void RefreshAnomalies()
	{
		foreach (PlanetAnomalyItem anomalyItem in this.AnomalyItemsTable.GetChildren<PlanetAnomalyItem>(true))
		{
			anomalyItem.Unbind();
		}

		this.AnomalyItemsTable.ReserveChildren(this.Planet.Anomalies.Count, this.PlanetCardAnomalyItemPrefab, "PlanetCardAnomalyItem");
		this.AnomalyItemsTable.RefreshChildrenIList(this.Planet.Anomalies, this.RefreshAnomalyItem);
		this.AnomalyItemsTable.ArrangeChildren();
	}

	private void RefreshAnomalyItem(AgeTransform tableItem, Anomaly anomaly, int index)
	{
		var planetAnomalyItem = tableItem.GetComponent<PlanetAnomalyItem>();

		if (planetAnomalyItem != null)
		{
			planetAnomalyItem.Bind(anomaly.AnomalyDefinition, this.Planet, this.anomalyReductionDefinitionDatabase);
		}
	}

	private void RefreshCuriosities()
	{
		foreach (PlanetCuriosityItem planetCuriosityItem in this.CuriosityItemsTable.GetChildren<PlanetCuriosityItem>(true))
		{
			planetCuriosityItem.Unbind();
		}

		// Only the curiosities the planet still has left for the player are listed.
		var curiosities = this.guiPlanet.GetRemainingCuriosities(Gui.PlayerEmpire);

		this.CuriosityItemsTable.ReserveChildren(curiosities.Count, this.PlanetCardCuriosityItemPrefab, "PlanetCardCuriosityItem");
		this.CuriosityItemsTable.RefreshChildrenIList(curiosities, this.RefreshCuriosityItem);
		this.CuriosityItemsTable.ArrangeChildren();
	}

	private void RefreshCuriosityItem(AgeTransform tableItem, Curiosity planetCuriosity, int index)
	{
		var curiosityItem = tableItem.GetComponent<PlanetCuriosityItem>();

		if (curiosityItem != null)
		{
			curiosityItem.Bind(planetCuriosity, this.gameObject, PlanetCuriosityItem.CuriosityInteraction.System, this.playerColonizedStarSystem, true);
			curiosityItem.Refresh();
		}
	}

	/// <summary>
	/// Visible only when the player's star system is a colony and this planet is colonized by the
	/// player. Enabled when the industry department offers at least one planet-improvement
	/// constructible for the colony.
	/// </summary>
	private void RefreshBuildInfrastructureButton()
	{
		if (this.playerColonizedStarSystem == null || this.playerColonizedStarSystem.State != StarSystemState.Colony || !this.Planet.IsColonized || this.ColonizedPlanet == null || this.ColonizedPlanet.Empire != Gui.PlayerEmpire)
		{
			this.BuildInfrastructureButton.Visible = false;
			return;
		}

		this.BuildInfrastructureButton.Visible = true;

		IEnumerable<IConstructible> planetImprovementConstructibles = this.playerDepartmentOfIndustry.GetAvailableConstructibles(
			this.ColonizedPlanet, new StaticString[] { PlanetImprovementDefinition.ReadOnlyCategory }, ConstructionFlags.Discard);

		if (planetImprovementConstructibles.Any())
		{
			this.BuildInfrastructureButton.Enable = true;
			this.BuildInfrastructureButton.AgeTransform.AgeTooltip.Content = "%PlanetBuildInfrastructureButtonDescription";
		}
		else
		{
			this.BuildInfrastructureButton.Enable = false;
			this.BuildInfrastructureButton.AgeTransform.AgeTooltip.Content = Gui.FormatFailure(
				Gui.Localize("%PlanetBuildInfrastructureButtonDescription"),
				FailureFlags.NoRelevantConstruction,
				null,
				null,
				null,
				Gui.Rounding.None);
		}
	}

	/// <summary>
	/// Uses the same visibility rules as the infrastructure button, and also needs at least one
	/// anomaly that can be reduced. Enabled only when an anomaly-reduction constructible is
	/// available.
	/// </summary>
	private void RefreshReduceAnomalyButton()
	{
		if (this.playerColonizedStarSystem == null
			|| (this.playerColonizedStarSystem.State != StarSystemState.Colony)
			|| !this.Planet.IsColonized
			|| (this.ColonizedPlanet == null)
			|| (this.ColonizedPlanet.Empire != Gui.PlayerEmpire)
			|| (this.Planet.Anomalies.Count == 0)
			|| !this.Planet.HasAnyReduceableAnomaly())
		{
			this.ReduceAnomalyButton.Visible = false;
			return;
		}

		this.ReduceAnomalyButton.Visible = true;

		IEnumerable<IConstructible> anomalyReductions = this.playerDepartmentOfIndustry.GetAvailableConstructibles(
			this.ColonizedPlanet, new StaticString[] { AnomalyReductionDefinition.ReadOnlyCategory }, ConstructionFlags.Discard);

		if (anomalyReductions.Any())
		{
			this.ReduceAnomalyButton.Enable = true;
			this.ReduceAnomalyButton.AgeTransform.AgeTooltip.Content = "%PlanetReduceAnomalyButtonDescription";
		}
		else
		{
			this.ReduceAnomalyButton.Visible = true;
			this.ReduceAnomalyButton.Enable = false;
			this.ReduceAnomalyButton.AgeTransform.AgeTooltip.Content = Gui.FormatFailure(
				"%PlanetReduceAnomalyButtonDescription",
				FailureFlags.NoReductionAvailable,
				null,
				null,
				null,
				Gui.Rounding.None);
		}
	}

	/// <summary>
	/// Uses the same visibility rules as the infrastructure button, and also needs terraformation
	/// to be unlocked for the player. Enabled only when a terraformation constructible is
	/// available.
	/// </summary>
	private void RefreshTerraformButton()
	{
		if (this.playerColonizedStarSystem == null || this.playerColonizedStarSystem.State != StarSystemState.Colony || !this.Planet.IsColonized || this.ColonizedPlanet == null || this.ColonizedPlanet.Empire != Gui.PlayerEmpire || !this.playerDepartmentOfIndustry.TerraformationGameplayUnlocked)
		{
			this.TerraformButton.Visible = false;
			return;
		}

		this.TerraformButton.Visible = true;

		IEnumerable<IConstructible> availableConstructibles = this.playerDepartmentOfIndustry.GetAvailableConstructibles(
			this.ColonizedPlanet, new StaticString[] { PlanetTerraformationDefinition.ReadOnlyCategory }, ConstructionFlags.Discard);

		if (availableConstructibles.Any())
		{
			this.TerraformButton.Enable = true;
			this.TerraformButton.AgeTransform.AgeTooltip.Content = "%PlanetTerraformButtonDescription";
		}
		else
		{
			this.TerraformButton.Enable = false;
			this.TerraformButton.AgeTransform.AgeTooltip.Content = Gui.FormatFailure(
				"%PlanetTerraformButtonDescription",
				FailureFlags.NoTerraformationAvailable,
				null,
				null,
				null,
				Gui.Rounding.None);
		}
	}

	private void RefreshPopulation()
	{
		this.PlanetCardPopulationEnumerator.RefreshNow();
	}

	/// <summary>
	/// Uses the same priority as Bind: ghost colony first, then colony, otherwise the score table
	/// of an uncolonized planet.
	/// </summary>
	private void RefreshFidsi()
	{
		if (this.PlayerGhostColonizedPlanet != null)
		{
			this.FidsiEnumerator.Refresh(this.PlayerGhostColonizedPlanet);
			this.FidsiEnumerator.FidsiGroup.ArrangeChildren();
		}
		else if (this.ColonizedPlanet != null)
		{
			this.FidsiEnumerator.Refresh(this.ColonizedPlanet);
			this.FidsiEnumerator.FidsiGroup.ArrangeChildren();
		}
		else
		{
			this.FidsiScoreTable.RefreshChildrenIList(
				this.FidsiEnumerator.FidsiProperties, this.RefreshScoreLine);
			this.FidsiScoreTable.ArrangeChildren();
		}
	}

	/// <summary>
	/// Returns true only when the construction queue at the location holds an item with the
	/// planet's colonization constructible name that targets this planet's GUID. It returns false
	/// with no queue or no colonization constructible.
	/// </summary>
	private bool IsQueuedForColonization(IGameEntity location)
	{
		var playerDepartmentOfIndustry = Gui.PlayerEmpire.GetAgency<DepartmentOfIndustry>();
		var currentConstructionQueue = playerDepartmentOfIndustry.GetConstructionQueue(location);

		if (currentConstructionQueue == null)
		{
			return false;
		}

		PlanetColonizationConstructibleElement colonizationConstructibleElement
		= this.Planet.GetColonizationConstructible(Gui.PlayerEmpire, null);

		if (colonizationConstructibleElement != null
			&& currentConstructionQueue.Exists(
				construction => construction.ConstructibleElement.Name
				== colonizationConstructibleElement.Name
				&& construction.ConstructionContext.GUID == this.Planet.GUID))
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// Re-enables the card that was disabled while an order was being posted.
	/// </summary>
	private void OnOrderComplete(object sender, TicketRaisedEventArgs e)
	{
		this.AgeTransform.Enable = true;
	}

	/// <summary>
	/// Disables the card until the order callback runs. With Alt held, the callback also moves the
	/// queued expedition to the front of the queue.
	/// </summary>
	private void OnExploreCuriosity(PlanetCuriosityItem planetCuriosityItem)
	{
		var curiosity = planetCuriosityItem.GuiCuriosity.Curiosity;

		if (this.playerColonizedStarSystem == null)
		{
			Gui.LogError("The empire has no ColonizedStarSystem on the planet's node.");
			return;
		}

		var bestPlanetCuriosityExpeditionDefinition
		= curiosity.GetBestPlanetCuriosityExpeditionDefinition(Gui.PlayerEmpire);

		if (bestPlanetCuriosityExpeditionDefinition == null)
		{
			Gui.LogError(
				"There is no PlanetCuriosityExpeditionDefinition that meets the prerequisites for {0}",
				Gui.PlayerEmpire);
			return;
		}

		this.AgeTransform.Enable = false;

		var playerController = Gui.GetActivePlayerController();

		Order order = new OrderQueuePlanetCuriosityExpedition(
			playerController.Empire.Index, this.playerColonizedStarSystem,
			curiosity, bestPlanetCuriosityExpeditionDefinition);

		Ticket ticket;

		if (Input.IsAltKeyDown())
		{
			playerController.PostOrder(order, out ticket, this.OnHeadConstructionQueued);
		}
		else
		{
			playerController.PostOrder(order, out ticket, this.OnOrderComplete);
		}
	}

	/// <summary>
	/// Only a processed order posts the move to queue index 0. The card is re-enabled whatever the
	/// result.
	/// </summary>
	private void OnHeadConstructionQueued(object sender, TicketRaisedEventArgs args)
	{
		if (args.Result == PostOrderResponse.Processed)
		{
			var playerController = Gui.GetActivePlayerController();

			var orderQueuePlanetCuriosityExpedition
			= args.Order as OrderQueuePlanetCuriosityExpedition;

			Order order = new OrderMoveConstruction(
				playerController.Empire.Index, this.playerColonizedStarSystem.GUID,
				orderQueuePlanetCuriosityExpedition.ConstructionGameEntityGUID, 0);

			playerController.PostOrder(order);
		}

		this.AgeTransform.Enable = true;
	}

	/// <summary>
	/// When a hint is active on the colonize button, it activates that hint instead of placing an
	/// order. Otherwise it queues the colonization and disables the card until OnOrderComplete.
	/// </summary>
	private void OnColonizeCb()
	{
		if (Gui.IsHintActive(this.ColonizeButton.AgeTransform))
		{
			Gui.ActivateHint(this.ColonizeButton.AgeTransform);
		}
		else
		{
			if (this.playerColonizedStarSystem == null)
			{
				Gui.LogError("The empire has no ColonizedStarSystem on the planet's node.");
				return;
			}

			var planetColonizationConstructibleElement = this.Planet.GetColonizationConstructible(Gui.PlayerEmpire, null);

			if (planetColonizationConstructibleElement == null)
			{
				Gui.LogError("Cannot find the colonization constructible for planet type '{0}'", this.Planet.Type);
				return;
			}

			this.AgeTransform.Enable = false;

			var playerController = Gui.GetActivePlayerController();

			Order order = new OrderQueuePlanetColonizationConstruction(
				Gui.PlayerEmpire.Index, this.playerColonizedStarSystem.GUID,
				planetColonizationConstructibleElement.Name, this.Planet.GUID);

			Ticket ticket;
			playerController.PostOrder(order, out ticket, this.OnOrderComplete);

			Gui.PlaySound(888340630);
		}
	}

	/// <summary>
	/// Each of the three action callbacks forwards to the client object, which must handle the
	/// named message.
	/// </summary>
	private void OnBuildInfrastructureCb(GameObject obj = null)
	{
		this.client.SendMessage("OnClickBuildInfrastructure", this);
	}

	private void OnReduceAnomalyCb(GameObject obj = null)
	{
		this.client.SendMessage("OnClickReduceAnomaly", this);
	}

	private void OnTerraformCb(GameObject obj = null)
	{
		this.client.SendMessage("OnClickTerraform", this);
	}

	private void Planet_Refreshed(object sender)
	{
		this.Refresh();
	}

	private void ColonizedPlanet_Refreshed(object sender)
	{
		this.Refresh();
	}

	/// <summary>
	/// Both colony-change events land here. It re-reads the planet's own ColonizedPlanet and
	/// re-applies the player filter for the ghost colony before refreshing.
	/// </summary>
	private void Planet_OnColonizedPlanetChanged(object sender, ColonizedPlanetChangedArgs e)
	{
		this.ColonizedPlanet = this.guiPlanet.Planet.ColonizedPlanet;
		this.PlayerGhostColonizedPlanet = this.Planet.GhostColonizedPlanet != null && this.Planet.GhostColonizedPlanet.Empire == Gui.PlayerEmpire ? this.Planet.GhostColonizedPlanet : null;
		this.Refresh();
	}

	/// <summary>
	/// Refreshes only when the client enters the main turn state or the finished-and-locked state.
	/// </summary>
	private void EndTurnService_GameClientStateChange(object sender, GameClientStateChangeEventArgs e)
	{
		if (e.GameClientStateType == typeof(GameClientState_Turn_FinishedAndLocked)
			|| e.GameClientStateType == typeof(GameClientState_Turn_Main))
		{
			this.Refresh();
		}
	}

	#endregion
}
