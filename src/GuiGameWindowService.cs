using System;
using System.Collections.Generic;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using UnityEngine;

/// <summary>
/// The game window: once a game is created, its windows are loaded, told the game and the player's
/// empire, and the overlay and end turn window are shown; it follows the screens shown, the view,
/// the focus and the client state of the turn, and the galaxy layer the view shows (the star system
/// being managed, or the galaxy map).
/// </summary>
public class GuiGameWindowService : IGuiGameWindowService, ILayerService
{
	// The windows of the game window, shown while a game is on.
	private static readonly Type[] GameWindowTypes = new Type[] { typeof(GameOverlayWindow), typeof(EndTurnWindow), typeof(NotificationItemsWindow), typeof(StarSystemLabelsWindow), typeof(InGameChatWindow), typeof(ProbeLabelsWindow), typeof(ObliteratorProjectileLabelsWindow), typeof(FleetLabelsWindow), typeof(HangarLabelsWindow) };

	// The galaxy's scan view window of each layer (the system's levels have their own).
	private static readonly Dictionary<StaticString, Type> GalaxyScanViewWindowTypes = new Dictionary<StaticString, Type>
	{
		{ StarSystemLabel.LayerDescriptorNames.PaintingLayer, typeof(DiplomacyScanViewWindow) },
		{ StarSystemLabel.LayerDescriptorNames.GalaxyMapLayer, typeof(DiplomacyScanViewWindow) },
		{ StarSystemLabel.LayerDescriptorNames.InformativeGalaxyLayer, typeof(TradeScanViewWindow) },
		{ StarSystemLabel.LayerDescriptorNames.ConstellationLayer, typeof(TradeScanViewWindow) },
		{ StarSystemLabel.LayerDescriptorNames.SystemsLayer, typeof(EconomyScanViewWindow) },
		{ StarSystemLabel.LayerDescriptorNames.SystemLayer, typeof(StarSystemOverviewScanViewWindow) },
		{ StarSystemLabel.LayerDescriptorNames.SystemOverviewLayer, typeof(StarSystemOverviewScanViewWindow) }
	};

	private readonly GuiManager guiManager;

	private readonly List<GuiWindow> followedWindows = new List<GuiWindow>();

	private IEndTurnService endTurnService;

	private IViewService viewService;

	private bool isSaving;

	private bool notificationAutoPopupDisabled;

	private bool gameCreated;

	private StarSystemNode levelStarSystemNode;

	private Planet focusedPlanet;

	private Planet levelPlanet;

	private Type levelScanViewWindowType;

	public GuiGameWindowService(GuiManager guiManager)
	{
		this.guiManager = guiManager;
		this.guiManager.WindowCreated += this.GuiService_WindowCreated;
	}

	public event EventHandler ScreenVisibilityChanged;

	public event EventHandler<ScanViewSwitchedEventArgs> ScanViewSwitched;

	public event EventHandler SavingStatusChanged;

	public event EventHandler<LayerDescriptorChangedEventArgs> LayerDescriptorChanged;

	public StaticString LayerDescriptorCurrent { get; private set; } = StarSystemLabel.LayerDescriptorNames.GalaxyMapLayer;

	public Empire PlayerEmpire { get; private set; }

	public GameNode FocusedGameNode { get; set; }

	public StarSystemNode FocusedStarSystemNode
	{
		get
		{
			return this.FocusedGameNode as StarSystemNode;
		}
	}

	// A planet focused at the planet level (Next, Previous) takes the view to that planet's level.
	public Planet FocusedPlanet
	{
		get
		{
			return this.focusedPlanet;
		}
		set
		{
			this.focusedPlanet = value;
			GalaxyViewLevel_PlanetOverview planetLevel = this.CurrentGalaxyViewLevel as GalaxyViewLevel_PlanetOverview;
			IGalaxyEntityFactoryService galaxyEntityFactoryService = Services.GetService<IGalaxyEntityFactoryService>();
			GameObject galaxyPlanet;
			if (value != null && planetLevel != null && planetLevel.GalaxyPlanet != null && planetLevel.GalaxyPlanet.Planet != value && galaxyEntityFactoryService != null && galaxyEntityFactoryService.TryGetValue(value.GUID, out galaxyPlanet))
			{
				this.RequestGalaxyViewLevelChange(typeof(GalaxyViewLevel_PlanetOverview), galaxyPlanet.GetComponent<AbstractGalaxyPlanet>());
			}
		}
	}

	public GalaxyViewLevel CurrentGalaxyViewLevel { get; private set; }

	public Type CurrentGameClientStateType { get; set; }

	public bool GameReady { get; private set; }

	public bool GuiWindowsLoaded { get; private set; }

	public bool IsAnyScreenVisible
	{
		get
		{
			return this.FindShown<GuiScreen>() != null;
		}
	}

	public bool IsAnyNotificationVisible
	{
		get
		{
			IGuiNotificationService guiNotificationService = Gui.GuiNotificationService;
			return guiNotificationService != null && guiNotificationService.CurrentGuiNotification != null;
		}
	}

	public bool IsAnyModalVisible
	{
		get
		{
			return this.GetFirstVisibleModalWindow() != null;
		}
	}

	public bool IsInLoadingWindow
	{
		get
		{
			return this.FindShown<LoadingWindow>() != null;
		}
	}

	public bool IsInBattle
	{
		get
		{
			return this.FindShown<BattleScreen>() != null || this.FindShown<GroundBattleScreen>() != null;
		}
	}

	public bool IsInScanView
	{
		get
		{
			return this.viewService != null && this.viewService.InScanViewMode;
		}
	}

	public bool IsInNormalView
	{
		get
		{
			return !this.IsInScanView && !this.IsInBattle;
		}
	}

	public bool IsInGalaxyScanView
	{
		get
		{
			return this.IsInScanView && !(this.CurrentGalaxyViewLevel is IStarSystemGalaxyViewLevel);
		}
	}

	public bool CanToggleScanView
	{
		get
		{
			return this.GameReady && !this.IsInBattle && !this.IsAnyModalVisible;
		}
	}

	public bool CanEndTurnByShortcut
	{
		get
		{
			return this.GameReady && !this.IsAnyModalVisible && !this.IsInBattle && !this.IsSaving;
		}
	}

	public bool IsSaving
	{
		get
		{
			return this.isSaving;
		}
		set
		{
			if (this.isSaving != value)
			{
				this.isSaving = value;
				if (this.SavingStatusChanged != null)
				{
					this.SavingStatusChanged(this, EventArgs.Empty);
				}
			}
		}
	}

	public bool IsCurrentClientStateReady()
	{
		return this.IsClientStateReady(this.CurrentGameClientStateType);
	}

	// The player acts only in the main phase of a turn, and not while a save is written.
	public bool IsClientStateReady(Type stateType)
	{
		return this.GameReady && stateType == typeof(GameClientState_Turn_Main) && !this.IsSaving;
	}

	public void DisableNotificationAutoPopupUntilNextGalaxyViewLevelChange()
	{
		this.notificationAutoPopupDisabled = true;
	}

	// The windows of a view level: a star system's level shows its planet labels (managed where the player has a
	// colony there, seen from orbit elsewhere) and its wrecked motherships, the discovery level its focused planet's label,
	// the planet level its planet's screen; each has its scan view window.
	public void SetGalaxyViewLevel(GalaxyViewLevel galaxyViewLevel, float transitionDuration)
	{
		this.CurrentGalaxyViewLevel = galaxyViewLevel;
		this.notificationAutoPopupDisabled = false;
		if (!this.GuiWindowsLoaded)
		{
			return;
		}
		StarSystemNode starSystemNode = (galaxyViewLevel is IStarSystemGalaxyViewLevel) ? this.FocusedStarSystemNode : null;
		if (!(galaxyViewLevel is IStarSystemGalaxyViewLevel))
		{
			this.guiManager.HideWindow<StarSystemScreen>(false);
			this.FocusedGameNode = null;
			this.FocusedPlanet = null;
			if (this.levelStarSystemNode != null && string.IsNullOrEmpty(galaxyViewLevel.AssociatedLayerName))
			{
				this.ChangeLayerDescriptor(StarSystemLabel.LayerDescriptorNames.GalaxyMapLayer);
			}
		}
		IColonizedStarSystemRepositoryService colonizedStarSystemRepositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
		ColonizedStarSystem colonizedStarSystem = null;
		bool managed = starSystemNode != null && colonizedStarSystemRepositoryService != null && colonizedStarSystemRepositoryService.TryGetValue(this.PlayerEmpire, starSystemNode.NodePosition, out colonizedStarSystem);
		bool systemChanged = starSystemNode != this.levelStarSystemNode;
		this.levelStarSystemNode = starSystemNode;
		this.ShowLevelWindow<PlanetLabelsWindow_SystemManagement>(managed, systemChanged);
		this.ShowLevelWindow<PlanetLabelsWindow_SystemOrbital>(starSystemNode != null && !managed, systemChanged);
		this.ShowLevelWindow<PlanetLabelsWindow_SystemDiscovery>(galaxyViewLevel is GalaxyViewLevel_SystemDiscovery, false);
		this.ShowLevelWindow<WreckedMothershipLabelWindow>(starSystemNode != null, systemChanged);
		GalaxyViewLevel_PlanetOverview planetLevel = galaxyViewLevel as GalaxyViewLevel_PlanetOverview;
		Planet planet = (planetLevel != null && planetLevel.GalaxyPlanet != null) ? planetLevel.GalaxyPlanet.Planet : null;
		if (planet != null)
		{
			this.focusedPlanet = planet;
			this.guiManager.HideWindow<StarSystemScreen>(false);
			this.guiManager.GetWindow<PlanetScreen>(true).Planet = planet;
			this.ChangeLayerDescriptor(StarSystemLabel.LayerDescriptorNames.PlanetOverviewLayer);
		}
		else if (galaxyViewLevel is GalaxyViewLevel_SystemManagement)
		{
			this.ChangeLayerDescriptor(StarSystemLabel.LayerDescriptorNames.SystemManagementLayer);
		}
		bool planetChanged = planet != this.levelPlanet;
		this.levelPlanet = planet;
		this.ShowLevelWindow<PlanetScreen>(planet != null, planetChanged);
		this.levelScanViewWindowType = (planet != null) ? typeof(PlanetScanViewWindow) : ((starSystemNode == null) ? null : (managed ? typeof(StarSystemManagementScanViewWindow) : typeof(StarSystemOrbitalScanViewWindow)));
		this.ShowScanViewWindows(systemChanged || planetChanged);
		this.RefreshTopTitle();
	}

	public void RequestGalaxyOverviewViewLevel(IGameEntityWithGalaxyPosition entityToFocus)
	{
		this.guiManager.HideWindow<StarSystemScreen>(false);
		this.FocusedGameNode = null;
		this.FocusedPlanet = null;
		if (!(this.CurrentGalaxyViewLevel is GalaxyViewLevel_GalaxyOverview))
		{
			this.RequestGalaxyViewLevelChange(typeof(GalaxyViewLevel_GalaxyOverview));
		}
	}

	public void RequestGalaxyOverviewViewLevel(Vector3 transformToFocusOn)
	{
		this.RequestGalaxyOverviewViewLevel((IGameEntityWithGalaxyPosition)null);
	}

	public void RequestStarSystemManagementViewLevel(GameEntityGUID starSystemNodeGUID)
	{
		IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
		StarSystemNode starSystemNode;
		if (gameEntityRepositoryService == null || !gameEntityRepositoryService.TryGetValue(starSystemNodeGUID, out starSystemNode))
		{
			Diagnostics.LogWarning("No star system node {0} to manage.", starSystemNodeGUID);
			return;
		}
		// A screen showing another system is hidden at once, which unbinds it, and shown again on the new one.
		StarSystemScreen starSystemScreen = this.guiManager.GetWindow<StarSystemScreen>(false);
		if (starSystemScreen != null && starSystemScreen.Shown && starSystemScreen.StarSystemNode != starSystemNode)
		{
			this.guiManager.HideWindow(starSystemScreen, true);
		}
		this.FocusedGameNode = starSystemNode;
		this.ChangeLayerDescriptor(StarSystemLabel.LayerDescriptorNames.SystemManagementLayer);
		this.guiManager.ShowWindow<StarSystemScreen>(false);
		IGalaxyEntityFactoryService galaxyEntityFactoryService = Services.GetService<IGalaxyEntityFactoryService>();
		GameObject galaxyEntity;
		GalaxyStarSystem galaxyStarSystem = (galaxyEntityFactoryService != null && galaxyEntityFactoryService.TryGetValue(starSystemNodeGUID, out galaxyEntity)) ? galaxyEntity.GetComponent<GalaxyStarSystem>() : null;
		this.RequestGalaxyViewLevelChange(typeof(GalaxyViewLevel_SystemManagement), galaxyStarSystem);
	}

	// A quest's location is pointed at on the galaxy view, which is not drawn here.
	public void ShowQuestLocation(Quest quest, QuestStep step)
	{
	}

	// The view service holds the scan view; its switches are told to this service's listeners too.
	public void ToggleScanView()
	{
		if (this.viewService == null || (!this.IsInScanView && !this.CanToggleScanView))
		{
			return;
		}
		this.viewService.OnScanViewToggle();
	}

	public GuiModalWindow GetFirstVisibleModalWindow()
	{
		return this.FindShown<GuiModalWindow>();
	}

	public void DisableButtonIfSavingOrNotReady(AgeTransform button, string tooltipContent, bool previouslyEnabled = true)
	{
		if (this.IsSaving || !this.GameReady)
		{
			button.Enable = false;
			button.AgeTooltip.Content = tooltipContent;
		}
		else
		{
			button.Enable = previouslyEnabled;
		}
	}

	public void ManualRefresh()
	{
		foreach (Cyrotor.Unity.Gui.GuiWindow window in this.guiManager.Windows)
		{
			if (window.Shown)
			{
				window.RefreshNow();
			}
		}
	}

	public void GameService_GameChange(object sender, GameChangeEventArgs e)
	{
		if (e.Action == GameChangeAction.GameCreated)
		{
			this.gameCreated = true;
		}
		else if (e.Action == GameChangeAction.Releasing)
		{
			this.OnGameReleasing();
		}
	}

	/// <summary>
	/// The frame after a game is created, the windows of the game are loaded (the overlay loads the
	/// banner and its screens), then each window is told the game is created and who the player is.
	/// </summary>
	public void Update()
	{
		if (!this.gameCreated)
		{
			return;
		}
		this.gameCreated = false;
		PlayerController playerController = Gui.GetActivePlayerController();
		this.PlayerEmpire = (playerController != null) ? playerController.Empire : null;
		this.endTurnService = Services.GetService<IEndTurnService>();
		if (this.endTurnService != null)
		{
			this.endTurnService.GameClientStateChange += this.EndTurnService_GameClientStateChange;
		}
		this.viewService = Services.GetService<IViewService>();
		if (this.viewService != null)
		{
			this.viewService.ScanViewSwitched += this.ViewService_ScanViewSwitched;
		}
		GuiSimulationProperty.ResourcePropertySetsDatabase = Databases.GetDatabase<GuiResourcePropertySet>(false);
		foreach (Type windowType in GuiGameWindowService.GameWindowTypes)
		{
			this.Try(windowType.Name, delegate
			{
				this.guiManager.GetWindow(windowType);
			});
		}
		this.GuiWindowsLoaded = true;
		foreach (Cyrotor.Unity.Gui.GuiWindow window in new List<Cyrotor.Unity.Gui.GuiWindow>(this.guiManager.Windows))
		{
			this.Try(window.GetType().Name, delegate
			{
				this.BindToGame(window);
			});
		}
		this.GameReady = true;
		// The screens of the menu that launched the game give way to the game window.
		foreach (Cyrotor.Unity.Gui.GuiWindow window in new List<Cyrotor.Unity.Gui.GuiWindow>(this.guiManager.Windows))
		{
			if (window is GuiScreen && window.Shown)
			{
				this.guiManager.HideWindow(window, true, true);
			}
		}
		foreach (Type windowType in GuiGameWindowService.GameWindowTypes)
		{
			this.Try(windowType.Name, delegate
			{
				this.guiManager.ShowWindow(this.guiManager.GetWindow(windowType), false);
			});
		}
		Diagnostics.Log("[Gui] game window ready for empire {0}.", (this.PlayerEmpire != null) ? this.PlayerEmpire.Name.ToString() : "none");
	}

	private void OnGameReleasing()
	{
		this.gameCreated = false;
		this.GameReady = false;
		// Every window lets the game go before any is hidden, so that no window's hiding reaches a window still bound to it.
		foreach (Cyrotor.Unity.Gui.GuiWindow window in new List<Cyrotor.Unity.Gui.GuiWindow>(this.guiManager.Windows))
		{
			if (window.GameReady)
			{
				this.Try(window.GetType().Name, delegate
				{
					window.SendMessage("OnPlayerEmpireChanged", null, SendMessageOptions.DontRequireReceiver);
					window.GameReleasing();
				});
			}
		}
		foreach (Cyrotor.Unity.Gui.GuiWindow window in new List<Cyrotor.Unity.Gui.GuiWindow>(this.guiManager.Windows))
		{
			if (window.Shown)
			{
				this.Try(window.GetType().Name, () => this.guiManager.HideWindow(window, true, true));
			}
		}
		if (this.endTurnService != null)
		{
			this.endTurnService.GameClientStateChange -= this.EndTurnService_GameClientStateChange;
			this.endTurnService = null;
		}
		if (this.viewService != null)
		{
			this.viewService.ScanViewSwitched -= this.ViewService_ScanViewSwitched;
			this.viewService = null;
		}
		this.PlayerEmpire = null;
		this.FocusedGameNode = null;
		this.FocusedPlanet = null;
		this.levelStarSystemNode = null;
		this.levelPlanet = null;
		this.levelScanViewWindowType = null;
	}

	private void BindToGame(Cyrotor.Unity.Gui.GuiWindow window)
	{
		if (window.GameReady)
		{
			return;
		}
		window.GameCreated();
		window.SendMessage("OnPlayerEmpireChanged", this.PlayerEmpire, SendMessageOptions.DontRequireReceiver);
	}

	public void ChangeLayerDescriptor(StaticString layerDescriptor)
	{
		if (this.LayerDescriptorCurrent != layerDescriptor)
		{
			this.LayerDescriptorCurrent = layerDescriptor;
			if (this.LayerDescriptorChanged != null)
			{
				this.LayerDescriptorChanged(this, new LayerDescriptorChangedEventArgs(layerDescriptor));
			}
			this.ShowScanViewWindows(false);
		}
	}

	private void RequestGalaxyViewLevelChange(Type galaxyViewLevelType, params object[] parameters)
	{
		GalaxyView galaxyView = (this.viewService != null) ? this.viewService.CurrentView as GalaxyView : null;
		if (galaxyView != null)
		{
			galaxyView.RequestGalaxyViewLevelChange(galaxyViewLevelType, parameters);
		}
	}

	// A window left shown on another star system is hidden at once and shown again on the focused one.
	private void ShowLevelWindow<T>(bool show, bool systemChanged) where T : Cyrotor.Unity.Gui.GuiWindow
	{
		T window = this.guiManager.GetWindow<T>(show);
		if (window == null)
		{
			return;
		}
		if (window.Shown && (!show || systemChanged))
		{
			this.guiManager.HideWindow(window, true);
		}
		if (show && !window.Shown)
		{
			this.Try(typeof(T).Name, () => this.guiManager.ShowWindow(window, false));
		}
	}

	// The scan view shows the window of the galaxy's current layer, or that of the star system's level.
	private void ShowScanViewWindows(bool bindingChanged)
	{
		Type shown = null;
		if (this.IsInGalaxyScanView)
		{
			GuiGameWindowService.GalaxyScanViewWindowTypes.TryGetValue(this.LayerDescriptorCurrent, out shown);
		}
		else if (this.IsInScanView)
		{
			shown = this.levelScanViewWindowType;
		}
		this.ShowLevelWindow<DiplomacyScanViewWindow>(shown == typeof(DiplomacyScanViewWindow), bindingChanged);
		this.ShowLevelWindow<TradeScanViewWindow>(shown == typeof(TradeScanViewWindow), bindingChanged);
		this.ShowLevelWindow<EconomyScanViewWindow>(shown == typeof(EconomyScanViewWindow), bindingChanged);
		this.ShowLevelWindow<StarSystemOverviewScanViewWindow>(shown == typeof(StarSystemOverviewScanViewWindow), bindingChanged);
		this.ShowLevelWindow<StarSystemManagementScanViewWindow>(shown == typeof(StarSystemManagementScanViewWindow), bindingChanged);
		this.ShowLevelWindow<StarSystemOrbitalScanViewWindow>(shown == typeof(StarSystemOrbitalScanViewWindow), bindingChanged);
		this.ShowLevelWindow<PlanetScanViewWindow>(shown == typeof(PlanetScanViewWindow), bindingChanged);
	}

	// The overlay's title tells the view's level (a system's, a planet's, the galaxy's) while no other screen is over it.
	private void RefreshTopTitle()
	{
		GameOverlayWindow gameOverlayWindow = this.guiManager.GetWindow<GameOverlayWindow>(false);
		foreach (Cyrotor.Unity.Gui.GuiWindow window in this.guiManager.Windows)
		{
			if (window is GuiScreen && window.Shown && !(window is StarSystemScreen) && !(window is PlanetScreen))
			{
				return;
			}
		}
		if (gameOverlayWindow != null && gameOverlayWindow.GameReady)
		{
			this.Try(typeof(GameOverlayWindow).Name, () => gameOverlayWindow.UpdateTopTitle(null));
		}
	}

	// A window that fails to load or bind is reported and left out, as the framework does; the others go on.
	private void Try(string windowName, Action action)
	{
		try
		{
			action();
		}
		catch (Exception exception)
		{
			Diagnostics.LogError("[Gui] The window {0} failed: {1}", windowName, exception);
		}
	}

	private void GuiService_WindowCreated(Cyrotor.Unity.Gui.GuiWindow window)
	{
		GuiWindow gameWindow = window as GuiWindow;
		if (gameWindow != null && !this.followedWindows.Contains(gameWindow))
		{
			this.followedWindows.Add(gameWindow);
			gameWindow.VisibilityChanged += this.Window_VisibilityChanged;
		}
		if (this.GuiWindowsLoaded)
		{
			this.BindToGame(window);
		}
	}

	private void Window_VisibilityChanged(object sender, EventArgs e)
	{
		if (sender is GuiScreen && this.ScreenVisibilityChanged != null)
		{
			this.ScreenVisibilityChanged(this, EventArgs.Empty);
		}
		if (sender is GuiScreen)
		{
			this.RefreshTopTitle();
		}
	}

	// The scan view shows its overlay (banners, hacking dashboard), its node labels and the window of its layer or level.
	private void ViewService_ScanViewSwitched(object sender, ScanViewSwitchedEventArgs e)
	{
		this.ShowLevelWindow<ScanNodeLabelsWindow>(e.InScanViewMode, false);
		this.ShowLevelWindow<ScanOverlayWindow>(e.InScanViewMode, false);
		this.ShowScanViewWindows(false);
		this.RefreshTopTitle();
		if (this.ScanViewSwitched != null)
		{
			this.ScanViewSwitched(this, e);
		}
	}

	private void EndTurnService_GameClientStateChange(object sender, GameClientStateChangeEventArgs e)
	{
		this.CurrentGameClientStateType = e.GameClientStateType;
	}

	private T FindShown<T>() where T : Cyrotor.Unity.Gui.GuiWindow
	{
		foreach (Cyrotor.Unity.Gui.GuiWindow window in this.guiManager.Windows)
		{
			T candidate = window as T;
			if (candidate != null && candidate.Shown)
			{
				return candidate;
			}
		}
		return null;
	}
}
