/*
 * Shows the trade picture of one colonized star system in a scan view: a pie of trade route output
 * split between growth and production, trade efficiency factors, a trade rating, a label per
 * planet and a hero panel when a hero is assigned. Showing the window or a change of player empire
 * looks up the colony at the focused node and binds it. Bind first unbinds, subscribes to blackout
 * changes and marks the window dirty so Refresh redraws the trading part. Hiding the window
 * unbinds it. Load must run before any refresh, since it creates the sector children that
 * RefreshTradingOutput reads by index.
 */
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.View;
using Cyrotor.Unity.Input;
using System.Collections;
using UnityEngine;

public class StarSystemManagementScanViewWindow : GuiLayeredScanViewWindow
{
	/// <summary>
	/// Their order sets the order of sectors, GUI elements and output values, and the arrays below
	/// are sized from its length.
	/// </summary>
	private static readonly StaticString[] TradingResourcesProperties = new StaticString[2]
	{
		SimulationProperties.StarSystem.TradingRouteIncomeGrowth,
		SimulationProperties.StarSystem.TradingRouteIncomeProduction
	};

	public AgeTransform TradingGroup;

	public PanelFeatureTradeEfficiencyFactors TradeFactorsGroup;

	public AgeTransform OutputGroup;

	public StarSystemManagementScanViewItemRating TradeRating;

	public AgeTransform OutputSectorGroup;

	public Transform OutputSectorPrefab;

	public AgePrimitiveLabel LeftOutputLabel;

	public AgePrimitiveLabel RightOutputLabel;

	public Transform PlanetLabelPrefab;

	public float PlanetRadiusFactor = 0.065f;

	public AgeTransform PlanetLabelsGroup;

	public StarSystemManagementScanViewHeroPanel HeroPanel;

	private InterpreterContext interpreterContext = new InterpreterContext();

	private object[] tradingLocalCurrentScoreFormula;

	private object[] tradingLocalPotentialScoreFormula;

	private object[] tradingQualityScoreFormula;

	private float[] tradingQualityScoreRatings;

	/// <summary>
	/// Load replaces this array with the sector components found under OutputSectorGroup.
	/// </summary>
	private StarSystemManagementScanViewFidsiSector[] tradingOutputSectors = new StarSystemManagementScanViewFidsiSector[TradingResourcesProperties.Length];

	private ExtendedGuiElement[] tradingOutputGuiElement = new ExtendedGuiElement[TradingResourcesProperties.Length];

	/// <summary>
	/// Holds each resource's boosted output between the summing pass and the drawing pass of
	/// RefreshTradingOutput.
	/// </summary>
	private float[] tradingOutputTmp = new float[TradingResourcesProperties.Length];

	private ColonizedStarSystem inspectedSystem;

	private GuiColonizedStarSystem guiInspectedSystem;

	public StarSystemManagementScanViewWindow()
	{
	}

	public override bool HandleInput(StaticString inputAction)
	{
		if (base.HandleInput(inputAction))
		{
			return true;
		}
		// Next and Previous step the inspected system through the shared helper, whose result
		// tells the caller whether the action was consumed.
		if (inputAction == InputAction.Next || inputAction == InputAction.Previous)
		{
			IViewService service = Services.GetService<IViewService>();
			return StarSystemScreen.CycleStarSystemHelper(service, this.inspectedSystem, inputAction == InputAction.Next);
		}
		return false;
	}

	protected override IEnumerator Load()
	{
		yield return base.Load();
		this.HeroPanel.Load(this);
		// One child per trading resource, so sector i found next matches
		// TradingResourcesProperties[i].
		this.OutputSectorGroup.ReserveChildren(TradingResourcesProperties.Length, this.OutputSectorPrefab, "Item");
		this.tradingOutputSectors = this.OutputSectorGroup.GetComponentsInChildren<StarSystemManagementScanViewFidsiSector>();
		for (int i = 0; i < TradingResourcesProperties.Length; i++)
		{
			ExtendedGuiElement extendedGuiElement = Gui.GetExtendedGuiElement(TradingResourcesProperties[i]);
			StarSystemManagementScanViewFidsiSector starSystemManagementScanViewFidsiSector = this.tradingOutputSectors[i];
			this.tradingOutputGuiElement[i] = extendedGuiElement;
			// Falls back to gray when no GUI element is found for the property; sectors start
			// hidden and their own Refresh sets visibility later.
			starSystemManagementScanViewFidsiSector.Color = extendedGuiElement != null ? extendedGuiElement.Color : Color.gray;
			starSystemManagementScanViewFidsiSector.AgeTransform.Visible = false;
		}
		// The rating icon comes from the "TradeQuality" item of the "Trading" caption group; if
		// either is missing, the image is cleared.
		if (this.TradeRating.Icon != null)
		{
			ScanViewCaptionItemGuiElement scanViewCaptionItemGuiElement = null;
			ScanViewWindowGuiElement scanViewGuiElement = this.ScanViewGuiElement;
			if (scanViewGuiElement != null)
			{
				ScanViewCaptionGroupGuiElement scanViewCaptionGroupGuiElement = scanViewGuiElement.FindGroup("Trading");
				if (scanViewCaptionGroupGuiElement != null)
				{
					scanViewCaptionItemGuiElement = scanViewCaptionGroupGuiElement.FindItem("TradeQuality");
				}
			}
			this.TradeRating.Icon.Image = ((scanViewCaptionItemGuiElement != null) ? Gui.GetTexture(scanViewCaptionItemGuiElement, Gui.ImageSize.Small, null) : null);
		}
	}

	protected override void Unload()
	{
		this.HeroPanel.Unload();
		base.Unload();
	}

	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);
		// Reuses the empire-change path so that showing the window rebinds to the currently
		// focused system.
		this.OnPlayerEmpireChanged(Gui.PlayerEmpire);
	}

	protected override void OnEndHide()
	{
		base.OnEndHide();
		this.Unbind();
	}

	protected override void Refresh()
	{
		base.Refresh();
		if (this.inspectedSystem != null)
		{
			this.RefreshTrading();
		}
	}

	protected override void OnPlayerEmpireChanged(Empire playerEmpire)
	{
		base.OnPlayerEmpireChanged(playerEmpire);
		// The player's own colony at the focused node is tried first, then any colony there; with
		// no match nothing is rebound, but the window is still marked dirty.
		if (this.InspectedEmpire != null && Gui.GuiGameWindowService.FocusedStarSystemNode != null)
		{
			IColonizedStarSystemRepositoryService service = Services.GetService<IColonizedStarSystemRepositoryService>();
			if (service.TryGetValue(playerEmpire, Gui.GuiGameWindowService.FocusedStarSystemNode.NodePosition, out ColonizedStarSystem val) || service.TryGetColony(Gui.GuiGameWindowService.FocusedStarSystemNode.NodePosition, out val))
			{
				this.Bind(val);
			}
			base.Dirty = true;
		}
	}

	private bool CanPerformTransition()
	{
		IViewService service = Services.GetService<IViewService>();
		GalaxyView galaxyView = service.CurrentView as GalaxyView;
		// Moving is refused while a galaxy view level transition is running.
		if (galaxyView != null && galaxyView.GalaxyViewLevelTransitionCurrent != null && galaxyView.GalaxyViewLevelTransitionCurrent.IsRunning)
		{
			return false;
		}
		return true;
	}

	private void OnMoveToNextSystemCb(bool next)
	{
		if (!this.CanPerformTransition())
		{
			return;
		}
		Empire empire = this.inspectedSystem.Empire;
		DepartmentOfTheInterior agency = empire.GetAgency<DepartmentOfTheInterior>();
		if (agency == null)
		{
			return;
		}
		int currentIndex = agency.ColonizedStarSystems.IndexOf(this.inspectedSystem);
		// Wraps past the last system: with 3 systems, index 2 gives (2 + 1) % 3 = 0; a system
		// absent from the list gives IndexOf -1, so index 0.
		int nextIndex = (currentIndex + 1) % agency.ColonizedStarSystems.Count;
		Gui.GuiGameWindowService.RequestStarSystemManagementViewLevel(agency.ColonizedStarSystems[nextIndex].Node.GUID);
		Gui.PlaySound(17017813u);
	}

	private void BindPlanetLabel(AgeTransform child, Planet planet, int index)
	{
		PlanetLabel_SystemManagementScanView component = child.GetComponent<PlanetLabel_SystemManagementScanView>();
		// Every child built from PlanetLabelPrefab must carry this component.
		Gui.Assert(component != null);
		component.BindPlanet(planet, this.PlanetRadiusFactor);
		component.Show();
	}

	private void Bind(ColonizedStarSystem colonizedStarSystem)
	{
		// Removing the handler from any earlier system first keeps the blackout handler from being
		// subscribed twice.
		this.Unbind();
		if (colonizedStarSystem != null)
		{
			this.inspectedSystem = colonizedStarSystem;
			this.inspectedSystem.OnBlackoutStatusChanged += ColonizedStarSystem_OnBlackoutStatusChanged;
			this.guiInspectedSystem = new GuiColonizedStarSystem(this.inspectedSystem);
			if (colonizedStarSystem.AssignedHero != null)
			{
				this.HeroPanel.Bind(this.guiInspectedSystem);
				this.HeroPanel.AgeTransform.ArrangeChildren(false);
				this.HeroPanel.AgeTransform.CenterOnParentHorizontally();
				this.HeroPanel.Show();
			}
			// Keeps one child per planet; RefreshChildrenIList then calls BindPlanetLabel with
			// each planet and its child.
			this.PlanetLabelsGroup.ReserveChildren(this.inspectedSystem.Node.Planets.Count, this.PlanetLabelPrefab, "SystemMgmtScanView_PlanetLabel");
			this.PlanetLabelsGroup.RefreshChildrenIList(this.inspectedSystem.Node.Planets, BindPlanetLabel);
			base.Dirty = true;
		}
		else
		{
			Gui.LogError("[StarSystemManagementScanView] Trying to bound to a null system");
		}
	}

	private void Unbind()
	{
		// Hides and unbinds every planet label, then resets the rating and hero panel, so a later
		// Bind starts from a clean state.
		for (int i = 0; i < this.PlanetLabelsGroup.Children.Count; i++)
		{
			PlanetLabel component = this.PlanetLabelsGroup.Children[i].GetComponent<PlanetLabel>();
			if (component != null)
			{
				component.Hide(true);
				component.UnbindPlanet();
			}
		}
		this.TradeRating.Unbind();
		this.HeroPanel.Hide(true);
		this.HeroPanel.Unbind();
		if (this.inspectedSystem != null)
		{
			this.inspectedSystem.OnBlackoutStatusChanged -= ColonizedStarSystem_OnBlackoutStatusChanged;
			this.inspectedSystem = null;
		}
	}

	private void RefreshTrading()
	{
		this.TradeFactorsGroup.Bind(string.Empty, this.guiInspectedSystem, this.InspectedEmpire);
		// The output pie is shown only while the trading structure group is hidden;
		// RefreshTradingOutput may still hide it when there is no output.
		this.OutputGroup.Visible = !this.TradeFactorsGroup.TradingStructureGroup.Visible;
		if (this.OutputGroup.Visible)
		{
			this.RefreshTradingOutput();
		}
		this.guiInspectedSystem.ComputeTradingScore(this.InspectedEmpire, out float[] weights, out float system, out float reference);
		// Weights are bound only while the rating is unbound; later refreshes just update the
		// system and reference scores.
		if (!this.TradeRating.Bound)
		{
			this.TradeRating.Bind(weights);
		}
		this.TradeRating.Refresh(system, reference);
		this.TradingGroup.ArrangeChildren(false);
		this.TradingGroup.CenterOnParentHorizontally();
	}

	private void RefreshTradingOutput()
	{
		float outputBonus = this.inspectedSystem.GetPropertyValue(SimulationProperties.StarSystem.TradingRoutesSystemOutputBonus);
		float totalOutput = 0f;
		// With a bonus at or below epsilon, the total stays zero and the group is hidden below, so
		// stale values in tradingOutputTmp are never drawn.
		if (outputBonus > float.Epsilon)
		{
			for (int i = 0; i < TradingResourcesProperties.Length; i++)
			{
				float resourceOutput = this.inspectedSystem.GetPropertyValue(TradingResourcesProperties[i]) * outputBonus;
				totalOutput += resourceOutput;
				this.tradingOutputTmp[i] = resourceOutput;
			}
		}
		this.OutputGroup.Visible = totalOutput > float.Epsilon;
		if (this.OutputGroup.Visible)
		{
			float currentAngle = 0f;
			this.LeftOutputLabel.Text = string.Empty;
			this.RightOutputLabel.Text = string.Empty;
			for (int j = 0; j < TradingResourcesProperties.Length; j++)
			{
				StarSystemManagementScanViewFidsiSector starSystemManagementScanViewFidsiSector = this.tradingOutputSectors[j];
				float sectorStartAngle = currentAngle;
				// Each sector spans its share of the circle: outputs 3 and 1 give sectors 0–270
				// and 270–360.
				currentAngle += this.tradingOutputTmp[j] / totalOutput * 360f;
				float sectorEndAngle = currentAngle;
				starSystemManagementScanViewFidsiSector.Refresh(sectorStartAngle, sectorEndAngle);
				if (starSystemManagementScanViewFidsiSector.AgeTransform.Visible)
				{
					float sectorMidAngle = (sectorStartAngle + sectorEndAngle) * 0.5f;
					string outputText = this.tradingOutputTmp[j].ToString(1, false, false) + " " + Gui.GetSymbolString(this.tradingOutputGuiElement[j], true);
					// Sectors whose midpoint is below 180 are appended to the right label
					// top-down; the rest are prepended to the left label, so later sectors appear
					// above earlier ones. In the example, the midpoint 135 goes right and 315 goes
					// left.
					if (sectorMidAngle < 180f)
					{
						if (!string.IsNullOrEmpty(this.RightOutputLabel.Text))
						{
							this.RightOutputLabel.Text += "\n";
						}
						this.RightOutputLabel.Text += outputText;
					}
					else
					{
						if (!string.IsNullOrEmpty(this.LeftOutputLabel.Text))
						{
							outputText += "\n";
						}
						this.LeftOutputLabel.Text = outputText + this.LeftOutputLabel.Text;
					}
				}
			}
		}
	}

	private void ColonizedStarSystem_OnBlackoutStatusChanged(object sender, System.EventArgs e)
	{
		// Once the inspected system is blacked out, the view returns to the galaxy overview at the
		// system's position.
		if (this.inspectedSystem.IsBlackedOut)
		{
			Gui.GuiGameWindowService.RequestGalaxyOverviewViewLevel((Vector3)this.inspectedSystem.GalaxyPosition);
		}
	}
}
