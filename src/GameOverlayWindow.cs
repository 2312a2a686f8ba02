/*
 * Runs the in-game overlay: the top-left banners, the optional tertiary panels (lifeforce, gene
 * shortcut, time bubble, golden age, pirate marks, honor) and the top title. OnPlayerEmpireChanged
 * binds every panel to the inspected empire. The service properties move their event handlers from
 * the old instance to the new one. Those events, screen visibility changes and showing the window
 * all re-run the visibility helpers. Refresh marks panels dirty and places the side panels window
 * below the banners. Load gets the cursor service and the screens, OnGameCreated gets the pirate
 * and layer services, and Unload and OnGameReleasing undo them in reverse order.
 */
using Cyrotor;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using Cyrotor.Unity.View;
using System;
using System.Collections;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using UnityEngine;

public class GameOverlayWindow : GuiWindow
{
	/// <summary>
	/// Fetched at the end of Load; Refresh sets its top margin and marks it dirty.
	/// </summary>
	private SidePanelsWindow sidePanelsWindow;

	/// <summary>
	/// Fetched in Load and read by UpdateTopTitle to choose the star system title.
	/// </summary>
	private StarSystemScreen starSystemScreen;

	private PlanetScreen planetScreen;

	/// <summary>
	/// Set only in OnPlayerEmpireChanged. While it is null, each visibility helper hides its panel
	/// at once.
	/// </summary>
	public Empire InspectedEmpire { get; private set; }

	public AgeTransform TopLeftBannersGroup;

	public ControlBanner ControlBanner;

	public EmpireBanner EmpireBanner;

	public ResourcesPanel StrategicsBanner;

	public AgeTransform TertiaryGroup;

	public LifeforceStatusPanel LifeforceStatusPanel;

	public GeneManagementShortcutPanel GeneManagementShortcutPanel;

	public TimeBubbleStockPanel TimeBubbleStockPanel;

	public GoldenAgePanel GoldenAgePanel;

	public PirateMarkInventoryPanel PirateMarkPanel;

	public HonorManagementPanel HonorManagementPanel;

	public TopTitlePanel TopTitlePanel;

	public DownloadDumpsOverlayPanel DownloadDumpsOverlayPanel;

	public GameOverlayTooltipPanel GameOverlayTooltipPanel;

	/// <summary>
	/// Backing field; assign through the DepartmentOfTheTreasury property so that the resource
	/// handler follows the instance.
	/// </summary>
	private DepartmentOfTheTreasury privateDepartmentOfTheTreasury;

	private Cyrotor.WeakReference<ICursorService> privateCursorService;

	private IPiratesManagementService privatePirateService;

	private ILayerService privateLayerService;

	/// <summary>
	/// The setter detaches from the old treasury before it attaches to the new one. Setting the
	/// same instance twice leaves exactly one subscription, and null only detaches.
	/// </summary>
	public DepartmentOfTheTreasury DepartmentOfTheTreasury
	{
		get
		{
			return privateDepartmentOfTheTreasury;
		}
		set
		{
			if (privateDepartmentOfTheTreasury != null)
			{
				privateDepartmentOfTheTreasury.ResourcePropertyChange -= InspectedDepartmentOfTheTreasury_ResourcePropertyChange;
			}
			privateDepartmentOfTheTreasury = value;
			if (privateDepartmentOfTheTreasury != null)
			{
				privateDepartmentOfTheTreasury.ResourcePropertyChange += InspectedDepartmentOfTheTreasury_ResourcePropertyChange;
			}
		}
	}

	/// <summary>
	/// The handler is attached only when the weak reference and its target both exist. Assigning
	/// null in Unload detaches it.
	/// </summary>
	private Cyrotor.WeakReference<ICursorService> CursorService
	{
		get
		{
			return privateCursorService;
		}
		set
		{
			if (privateCursorService != null && privateCursorService.Target != null)
			{
				privateCursorService.Target.CursorChanged -= CursorService_CursorChanged;
			}
			privateCursorService = value;
			if (privateCursorService != null && privateCursorService.Target != null)
			{
				privateCursorService.Target.CursorChanged += CursorService_CursorChanged;
			}
		}
	}

	/// <summary>
	/// Assigned in OnGameCreated and cleared in OnGameReleasing. Its mark collection changes only
	/// mark the window dirty.
	/// </summary>
	private IPiratesManagementService PirateService
	{
		get
		{
			return privatePirateService;
		}
		set
		{
			if (privatePirateService != null)
			{
				privatePirateService.MarksByEmpireCollectionChanged -= PirateService_MarksByEmpireCollectionChanged;
			}
			privatePirateService = value;
			if (privatePirateService != null)
			{
				privatePirateService.MarksByEmpireCollectionChanged += PirateService_MarksByEmpireCollectionChanged;
			}
		}
	}

	/// <summary>
	/// Assigned in OnGameCreated. Layer changes re-run the visibility rules that look at the
	/// current layer.
	/// </summary>
	private ILayerService LayerService
	{
		get
		{
			return privateLayerService;
		}
		set
		{
			if (privateLayerService != null)
			{
				privateLayerService.LayerDescriptorChanged -= LayerService_LayerDescriptorChanged;
			}
			privateLayerService = value;
			if (privateLayerService != null)
			{
				privateLayerService.LayerDescriptorChanged += LayerService_LayerDescriptorChanged;
			}
		}
	}

	/// <summary>
	/// The first matching case wins: a given screen uses its own title; scan view or no galaxy view
	/// level hides the title; then the shown star system screen, the shown planet screen, and
	/// finally the galaxy view.
	/// </summary>
	public void UpdateTopTitle(GuiScreen visibleScreen)
	{
		if (visibleScreen != null)
		{
			TopTitlePanel.Setup(visibleScreen.WindowGuiElement.Title, visibleScreen.gameObject, null);
			TopTitlePanel.Show();
			return;
		}
		else if (Gui.GuiGameWindowService.IsInScanView)
		{
			TopTitlePanel.Hide();
			return;
		}
		else if (Gui.GuiGameWindowService.CurrentGalaxyViewLevel == null)
		{
			TopTitlePanel.Hide();
			return;
		}
		else if (starSystemScreen.Shown)
		{
			if (starSystemScreen.ColonizedStarSystem == null)
			{
				TopTitlePanel.Hide();
				return;
			}
			// A star system in the Lost state gets the outpost title, and null instead of this
			// window's gameObject as the third argument.
			if (starSystemScreen.ColonizedStarSystem.State != StarSystemState.Lost)
			{
				TopTitlePanel.Setup("%GameOverlayStarSystemViewTitle", starSystemScreen.gameObject, base.gameObject);
			}
			else
			{
				TopTitlePanel.Setup("%GameOverlayOutpostViewTitle", starSystemScreen.gameObject, null);
			}
		}
		else if (planetScreen.Shown)
		{
			if (planetScreen.Planet == null)
			{
				TopTitlePanel.Hide();
				return;
			}
			TopTitlePanel.Setup("%GameOverlayPlanetViewTitle", planetScreen.gameObject, base.gameObject);
		}
		else
		{
			// The galaxy case passes no screen object, only this window's gameObject.
			TopTitlePanel.Setup("%GameOverlayGalaxyViewTitle", null, base.gameObject);
		}
		TopTitlePanel.Show();
	}

	protected override IEnumerator Load()
	{
		yield return base.Load();
		// Subscribed before the panels load and removed in Unload.
		Gui.GuiGameWindowService.ScreenVisibilityChanged += GuiGameWindowService_ScreenVisibilityChanged;
		TopTitlePanel.Load();
		ControlBanner.Load();
		LifeforceStatusPanel.Load();
		TimeBubbleStockPanel.Load();
		GoldenAgePanel.Load();
		PirateMarkPanel.Load();
		HonorManagementPanel.Load();
		GameOverlayTooltipPanel.Load();
		EmpireBanner.Load();
		// Each panel starts hidden at once; OnBeginShow and the visibility helpers decide what
		// appears.
		ControlBanner.Hide(instant: true);
		EmpireBanner.Hide(instant: true);
		StrategicsBanner.Hide(instant: true);
		LifeforceStatusPanel.Hide(instant: true);
		TimeBubbleStockPanel.Hide(instant: true);
		GoldenAgePanel.Hide(instant: true);
		PirateMarkPanel.Hide(instant: true);
		HonorManagementPanel.Hide(instant: true);
		// The coroutine waits here until the cursor service exists, so the three windows below are
		// fetched only after that.
		yield return Gui.WaitForServiceThenAssignWeakRef<ICursorService>(delegate(Cyrotor.WeakReference<ICursorService> serviceWeakRef)
		{
			CursorService = serviceWeakRef;
		});
		starSystemScreen = Gui.GuiService.GetWindow<StarSystemScreen>(true);
		planetScreen = Gui.GuiService.GetWindow<PlanetScreen>(true);
		sidePanelsWindow = Gui.GuiService.GetWindow<SidePanelsWindow>(true);
	}

	/// <summary>
	/// Undoes Load. Setting CursorService to null detaches its handler, and the screen visibility
	/// handler is removed just before base.Unload.
	/// </summary>
	protected override void Unload()
	{
		starSystemScreen = null;
		planetScreen = null;
		sidePanelsWindow = null;
		CursorService = null;
		GameOverlayTooltipPanel.Unload();
		LifeforceStatusPanel.Unload();
		ControlBanner.Unload();
		TopTitlePanel.Unload();
		TimeBubbleStockPanel.Unload();
		GoldenAgePanel.Unload();
		PirateMarkPanel.Unload();
		HonorManagementPanel.Unload();
		EmpireBanner.Unload();
		Gui.GuiGameWindowService.ScreenVisibilityChanged -= GuiGameWindowService_ScreenVisibilityChanged;
		base.Unload();
	}

	protected override IEnumerator OnGameCreated()
	{
		yield return base.OnGameCreated();
		// The two services are awaited one after the other, and scan notifications start only
		// after both are assigned.
		yield return Gui.WaitForServiceThenAssign<IPiratesManagementService>(delegate(IPiratesManagementService service)
		{
			PirateService = service;
		});
		yield return Gui.WaitForServiceThenAssign<ILayerService>(delegate(ILayerService service)
		{
			LayerService = service;
		});
		yield return TopTitlePanel.ScanNotificationItemsPanel.OnGameCreated();
	}

	/// <summary>
	/// The scan notifications are released first, then the services are cleared, which detaches
	/// their handlers.
	/// </summary>
	protected override void OnGameReleasing()
	{
		TopTitlePanel.ScanNotificationItemsPanel.OnGameReleasing();
		PirateService = null;
		LayerService = null;
		base.OnGameReleasing();
	}

	/// <summary>
	/// The four main panels are always shown. Each tertiary panel goes through its own rule,
	/// because showing the window does not mean that panel applies.
	/// </summary>
	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);
		ControlBanner.Show();
		EmpireBanner.Show();
		StrategicsBanner.Show();
		TopTitlePanel.Show();
		UpdateLifeforceStatusPanelVisibility();
		UpdateGeneManagementShortcutPanelVisibility();
		UpdateTimeBubblePanelVisibility();
		UpdateGoldenAgeVisiblity();
		UpdatePirateMarkInventoryVisiblity();
		UpdateHonorManagementVisiblity();
		GameOverlayTooltipPanel.OnParentShow();
		// Flags the whole window dirty so that banners and layout update together.
		Dirty = true;
	}

	protected override void OnBeginHide(bool instant)
	{
		TopTitlePanel.Hide();
		ControlBanner.Hide();
		EmpireBanner.Hide();
		StrategicsBanner.Hide();
		LifeforceStatusPanel.Hide();
		TimeBubbleStockPanel.Hide();
		GoldenAgePanel.Hide();
		PirateMarkPanel.Hide();
		HonorManagementPanel.Hide();
		base.OnBeginHide(instant);
	}

	protected override void OnEndHide()
	{
		base.OnEndHide();
		GameOverlayTooltipPanel.OnParentHide();
	}

	/// <summary>
	/// Banners are always marked dirty, but tertiary panels only while shown, so hidden panels are
	/// skipped.
	/// </summary>
	protected override void Refresh()
	{
		base.Refresh();
		ControlBanner.Dirty = true;
		EmpireBanner.Dirty = true;
		StrategicsBanner.Dirty = true;
		if (LifeforceStatusPanel.Shown)
		{
			LifeforceStatusPanel.Dirty = true;
		}
		if (GeneManagementShortcutPanel.Shown)
		{
			GeneManagementShortcutPanel.Dirty = true;
		}
		if (TimeBubbleStockPanel.Shown)
		{
			TimeBubbleStockPanel.Dirty = true;
		}
		if (GoldenAgePanel.Shown)
		{
			GoldenAgePanel.Dirty = true;
		}
		if (PirateMarkPanel.Shown)
		{
			PirateMarkPanel.Dirty = true;
		}
		if (HonorManagementPanel.Shown)
		{
			HonorManagementPanel.Dirty = true;
		}
		// The tertiary group is laid out first and the top-left group is fitted next. Then the
		// side panels window is pushed down by the group's bottom edge. If the banners end at 80
		// pixels, the side panels start 80 pixels from the top.
		TertiaryGroup.ArrangeChildren(false);
		TopLeftBannersGroup.FitToLastVisibleChildVertically();
		sidePanelsWindow.AgeTransform.PixelMarginTop = TopLeftBannersGroup.Bottom;
		sidePanelsWindow.Dirty = true;
	}

	/// <summary>
	/// Binds every panel to InspectedEmpire, which must be non-null, then runs all six visibility
	/// rules against the new empire.
	/// </summary>
	private void BindPlayerEmpire()
	{
		EmpireBanner.BindInspectedEmpire(InspectedEmpire);
		ControlBanner.BindInspectedEmpire(InspectedEmpire);
		// Taken before StrategicsBanner.Bind, which receives it; the setter also attaches the
		// resource handler.
		DepartmentOfTheTreasury = InspectedEmpire.GetAgency<DepartmentOfTheTreasury>();
		StrategicsBanner.Bind(InspectedEmpire, DepartmentOfTheTreasury);
		GeneManagementShortcutPanel.Bind(InspectedEmpire);
		TimeBubbleStockPanel.Bind(InspectedEmpire);
		GoldenAgePanel.BindPlayerEmpire(InspectedEmpire);
		PirateMarkPanel.Bind(InspectedEmpire);
		HonorManagementPanel.Bind(InspectedEmpire);
		UpdateLifeforceStatusPanelVisibility();
		UpdateGeneManagementShortcutPanelVisibility();
		UpdateTimeBubblePanelVisibility();
		UpdateGoldenAgeVisiblity();
		UpdatePirateMarkInventoryVisiblity();
		UpdateHonorManagementVisiblity();
	}

	/// <summary>
	/// The treasury is cleared first so that its handler is detached before the panels unbind.
	/// </summary>
	private void UnbindPlayerEmpire()
	{
		DepartmentOfTheTreasury = null;
		EmpireBanner.UnbindInspectedEmpire();
		ControlBanner.UnbindInspectedEmpire();
		StrategicsBanner.Unbind();
		GeneManagementShortcutPanel.Unbind();
		TimeBubbleStockPanel.Unbind();
		GoldenAgePanel.UnbindPlayerEmpire();
		PirateMarkPanel.Unbind();
		HonorManagementPanel.Unbind();
	}

	/// <summary>
	/// Each visibility helper follows this pattern: no empire or game not ready hides the panel at
	/// once; otherwise the panel shows only when the window service is available, no screen is open
	/// and its own condition holds; any other case hides it normally.
	/// </summary>
	private void UpdateLifeforceStatusPanelVisibility()
	{
		if (InspectedEmpire == null || !base.GameReady)
		{
			LifeforceStatusPanel.Hide(instant: true);
		}
		else if (Gui.GuiGameWindowServiceAvailable && !Gui.GuiGameWindowService.IsAnyScreenVisible && InspectedEmpire.Faction.Affinity.Name == FactionTrait.AffinityGameplayVampirilis)
		{
			LifeforceStatusPanel.Show();
		}
		else
		{
			LifeforceStatusPanel.Hide();
		}
	}

	private void UpdateGeneManagementShortcutPanelVisibility()
	{
		if (InspectedEmpire == null || !base.GameReady)
		{
			GeneManagementShortcutPanel.Hide(instant: true);
		}
		else if (Gui.GuiGameWindowServiceAvailable && !Gui.GuiGameWindowService.IsAnyScreenVisible && LayerService.LayerDescriptorCurrent != StarSystemLabel.LayerDescriptorNames.SystemManagementLayer && InspectedEmpire.HasGeneHunter)
		{
			GeneManagementShortcutPanel.Show();
		}
		else
		{
			GeneManagementShortcutPanel.Hide();
		}
	}

	private void UpdateTimeBubblePanelVisibility()
	{
		if (InspectedEmpire == null || !base.GameReady)
		{
			TimeBubbleStockPanel.Hide(instant: true);
			return;
		}
		// A missing interior agency counts as failing the condition, so the panel hides.
		DepartmentOfTheInterior agency = InspectedEmpire.GetAgency<DepartmentOfTheInterior>();
		if (Gui.GuiGameWindowServiceAvailable && !Gui.GuiGameWindowService.IsAnyScreenVisible && agency != null && agency.CanManipulateTimeBubble())
		{
			TimeBubbleStockPanel.Show();
		}
		else
		{
			TimeBubbleStockPanel.Hide();
		}
	}

	private void UpdateGoldenAgeVisiblity()
	{
		if (InspectedEmpire == null || !base.GameReady)
		{
			GoldenAgePanel.Hide(instant: true);
			return;
		}
		DepartmentOfTheInterior agency = InspectedEmpire.GetAgency<DepartmentOfTheInterior>();
		// Needs a super colonizer and, like the gene panel, stays hidden on the system management
		// layer.
		if (Gui.GuiGameWindowServiceAvailable && !Gui.GuiGameWindowService.IsAnyScreenVisible && LayerService.LayerDescriptorCurrent != StarSystemLabel.LayerDescriptorNames.SystemManagementLayer && agency != null && agency.HasSuperColonizer)
		{
			GoldenAgePanel.Show();
		}
		else
		{
			GoldenAgePanel.Hide();
		}
	}

	private void UpdatePirateMarkInventoryVisiblity()
	{
		if (InspectedEmpire == null || !base.GameReady)
		{
			PirateMarkPanel.Hide(instant: true);
		}
		else if (Gui.GuiGameWindowServiceAvailable && !Gui.GuiGameWindowService.IsAnyScreenVisible && LayerService.LayerDescriptorCurrent != StarSystemLabel.LayerDescriptorNames.SystemManagementLayer)
		{
			// Shown when the stock is above zero or a pirate mark is active for the empire's
			// index. For example, a stock of 0 with an active mark still shows the panel.
			float propertyValue = ((SimulationObjectWrapper)InspectedEmpire).GetPropertyValue(PirateMarkInventoryPanel.PirateMarksStockPropertyName);
			if (propertyValue > 0f || PirateService.GetActivePirateMark(InspectedEmpire.Index) != null)
			{
				PirateMarkPanel.Show();
			}
			else
			{
				PirateMarkPanel.Hide();
			}
		}
		else
		{
			PirateMarkPanel.Hide();
		}
	}

	private void UpdateHonorManagementVisiblity()
	{
		if (InspectedEmpire == null || !base.GameReady)
		{
			HonorManagementPanel.Hide(instant: true);
		}
		else if (Gui.GuiGameWindowServiceAvailable && !Gui.GuiGameWindowService.IsAnyScreenVisible && InspectedEmpire.CanUseHonor)
		{
			HonorManagementPanel.Show();
		}
		else
		{
			HonorManagementPanel.Hide();
		}
	}

	/// <summary>
	/// Unbinds the previous empire before replacing it. A null argument leaves every panel unbound
	/// without marking the window dirty.
	/// </summary>
	private void OnPlayerEmpireChanged(Empire playerEmpire)
	{
		if (InspectedEmpire != null)
		{
			UnbindPlayerEmpire();
		}
		InspectedEmpire = playerEmpire;
		if (InspectedEmpire != null)
		{
			BindPlayerEmpire();
			Dirty = true;
		}
	}

	private void OnTitleScanCb(GameObject sender = null)
	{
		Gui.GuiGameWindowService.ToggleScanView();
	}

	private void CursorService_CursorChanged(object sender, CursorChangeEventArgs e)
	{
		Dirty = true;
	}

	private void PirateService_MarksByEmpireCollectionChanged(object sender, CollectionChangeEventArgs e)
	{
		Dirty = true;
	}

	private void LayerService_LayerDescriptorChanged(object sender, LayerDescriptorChangedEventArgs e)
	{
		// Only the gene, golden age and pirate rules depend on the layer, so only those three run
		// again.
		if (base.Shown && base.GameReady)
		{
			UpdateGeneManagementShortcutPanelVisibility();
			UpdateGoldenAgeVisiblity();
			UpdatePirateMarkInventoryVisiblity();
			Dirty = true;
		}
	}

	private void GuiGameWindowService_ScreenVisibilityChanged(object sender, EventArgs e)
	{
		// Every rule checks whether any screen is visible, so all six run again.
		if (base.Shown && base.GameReady)
		{
			UpdateLifeforceStatusPanelVisibility();
			UpdateGeneManagementShortcutPanelVisibility();
			UpdateTimeBubblePanelVisibility();
			UpdateGoldenAgeVisiblity();
			UpdatePirateMarkInventoryVisiblity();
			UpdateHonorManagementVisiblity();
			Dirty = true;
		}
	}

	private void InspectedDepartmentOfTheTreasury_ResourcePropertyChange(object sender, ResourcePropertyChangeEventArgs e)
	{
		// Only changes to the pirate mark stock matter here. The window is marked dirty only if
		// the panel ends up shown.
		if (e.ResourcePropertyName == PirateMarkInventoryPanel.PirateMarksStockPropertyName && base.Shown && base.GameReady)
		{
			UpdatePirateMarkInventoryVisiblity();
			if (PirateMarkPanel.Shown)
			{
				Dirty = true;
			}
		}
	}
}
