/*
 * Displays and manages one focused star system: it binds a star system node, resolves which
 * colonized system to show (the player's own or another colony at the same position when the node
 * lists the player among EmpiresWithTraitors), and wires the construction, queue and hangar panels
 * plus the shared side panels to it. Load builds every panel once, OnGameCreated obtains the
 * repository and view services as weak references, OnBeginShow binds from the focused node and
 * picks panels by system state, and OnBeginHide unbinds everything again. Most change events
 * handle a rebind as hide, unbind, bind, show, so the panels always reflect a fresh resolution.
 * The hangar garrison of the bound system is pushed into SelectedGarrisons and announced through
 * SelectedGarrisonsCollectionChanged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Input;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.View;
using UnityEngine;

/// <summary>
/// Serves as the garrison handler of its hangar panel and the construction observer of its
/// constructible panel; Load assigns both, and AcknowledgeConstruction is the observer callback.
/// </summary>
public class StarSystemScreen : GuiWindow, IGuiGarrisonsHandler, IInputHandler, IConstructionObserver
{
	/// <summary>
	/// The setter detaches every handler from the old system and its education agency before
	/// swapping, then attaches to the new one. Assigning the same system twice therefore still
	/// leaves a single subscription. Assigning null detaches everything.
	/// </summary>
	public ColonizedStarSystem ColonizedStarSystem
	{
		get
		{
			return this.privateColonizedStarSystem;
		}
		private set
		{
			// The education agency is dropped before the new value is examined. It stays null when
			// the new system is null or has no Empire.
			if (this.DepartmentOfEducation != null)
			{
				this.DepartmentOfEducation.ActiveHeroesCollectionChange -= this.DepartmentOfEducation_ActiveHeroesCollectionChange;
				this.DepartmentOfEducation = null;
			}
			if (this.privateColonizedStarSystem != null)
			{
				this.privateColonizedStarSystem.OnStarSystemStateChanged -= this.ColonizedStarSystem_OnStarSystemStateChanged;
				this.privateColonizedStarSystem.RecipeImprovementCollectionChange -= this.ColonizedStarSystem_RecipeImprovementCollectionChange;
				this.privateColonizedStarSystem.OnBlackoutStatusChanged -= this.ColonizedStarSystem_OnBlackoutStatusChanged;
			}
			this.privateColonizedStarSystem = value;
			if (this.privateColonizedStarSystem != null)
			{
				this.privateColonizedStarSystem.OnStarSystemStateChanged += this.ColonizedStarSystem_OnStarSystemStateChanged;
				this.privateColonizedStarSystem.RecipeImprovementCollectionChange += this.ColonizedStarSystem_RecipeImprovementCollectionChange;
				this.privateColonizedStarSystem.OnBlackoutStatusChanged += this.ColonizedStarSystem_OnBlackoutStatusChanged;
				if (this.privateColonizedStarSystem.Empire != null)
				{
					this.DepartmentOfEducation = this.privateColonizedStarSystem.Empire.GetAgency<DepartmentOfEducation>();
					this.DepartmentOfEducation.ActiveHeroesCollectionChange += this.DepartmentOfEducation_ActiveHeroesCollectionChange;
				}
			}
		}
	}

	/// <summary>
	/// SelectHangarGarrison appends the bound system's hangar here and to SelectedGarrisons.
	/// </summary>
	public List<Garrison> Garrisons { get; private set; }
	public List<Garrison> SelectedGarrisons { get; private set; }

	/// <summary>
	/// Follows the same detach-then-attach pattern as ColonizedStarSystem, so TraitorsChanged is
	/// only heard from the node currently bound.
	/// </summary>
	public StarSystemNode StarSystemNode
	{
		get
		{
			return this.privateStarSystemNode;
		}
		private set
		{
			if (this.privateStarSystemNode != null)
			{
				this.privateStarSystemNode.TraitorsChanged -= this.StarSystemNode_TraitorsChanged;
			}
			this.privateStarSystemNode = value;
			if (this.privateStarSystemNode != null)
			{
				this.privateStarSystemNode.TraitorsChanged += this.StarSystemNode_TraitorsChanged;
			}
		}
	}

	private DepartmentOfEducation DepartmentOfEducation { get; set; }
	
	/// <summary>
	/// Unsubscribing only happens while the weak target is still alive. OnGameReleasing assigns
	/// null here to detach the collection handler.
	/// </summary>
	private Cyrotor.WeakReference<IColonizedStarSystemRepositoryService> ColonizedStarSystemRepository
	{
		get
		{
			return this.privateColonizedStarSystemRepository;
		}
		set
		{
			if (this.privateColonizedStarSystemRepository != null &&
			    this.privateColonizedStarSystemRepository.Target != null)
			{
				this.privateColonizedStarSystemRepository.Target.OnColonizedStarSystemCollectionChanged -=
					this.ColonizedStarSystemRepository_OnColonizedStarSystemCollectionChanged;
			}
			this.privateColonizedStarSystemRepository = value;
			if (this.privateColonizedStarSystemRepository != null &&
			    this.privateColonizedStarSystemRepository.Target != null)
			{
				this.privateColonizedStarSystemRepository.Target.OnColonizedStarSystemCollectionChanged +=
					this.ColonizedStarSystemRepository_OnColonizedStarSystemCollectionChanged;
			}
		}
	}

	public event CollectionChangeEventHandler SelectedGarrisonsCollectionChanged;

	/// <summary>
	/// Returns false without navigating when current is null, a galaxy view transition is running,
	/// the empire has no interior agency, or it owns fewer than two systems. The index wraps in
	/// both directions. With 3 systems, index 2 forward gives (2+1)%3 = 0, and index 0 backward
	/// gives 3-1 = 2. If IndexOf reports -1, forward lands on 0 and backward on the last system.
	/// </summary>
	public static bool CycleStarSystemHelper(IViewService viewService, ColonizedStarSystem current, bool forward)
	{
		if (current != null && CanCycleStarSystem(viewService))
		{
			Empire empire = current.Empire;
			DepartmentOfTheInterior agency = empire.GetAgency<DepartmentOfTheInterior>();
			if (agency == null || agency.ColonizedStarSystems.Count <= 1)
			{
				return false;
			}
			int index = agency.ColonizedStarSystems.IndexOf(current);
			int cycledSystemIndex = forward ? ((index + 1) % agency.ColonizedStarSystems.Count) : ((index - 1 < 0) ? (agency.ColonizedStarSystems.Count - 1) : (index - 1));
			// Only a view level change is requested here; this method does not rebind the window
			// itself.
			Gui.GuiGameWindowService.RequestStarSystemManagementViewLevel(agency.ColonizedStarSystems[cycledSystemIndex].Node.GUID);
			Gui.PlaySound(17017813u);
			return true;
		}
		return false;
	}

	/// <summary>
	/// An active drag-drop takes every input first. Next and Previous cycle systems. RightClick and
	/// Exit ask the galaxy view for the overview level with true and the current node as arguments,
	/// and report the input as handled even when no galaxy view is current. Any other action
	/// returns false.
	/// </summary>
	public virtual bool HandleInput(StaticString inputAction)
	{
		DragDropWindow window = Gui.GuiService.GetWindow<DragDropWindow>(true);
		if (window.IsDragDropInProgress)
		{
			return window.HandleInput(inputAction);
		}
		if (inputAction == InputAction.Next)
		{
			this.OnMoveToNextSystemCb(null);
			return true;
		}
		if (inputAction == InputAction.Previous)
		{
			this.OnMoveToPreviousSystemCb(null);
			return true;
		}
		if (inputAction == InputAction.RightClick || inputAction == InputAction.Exit)
		{
			IViewService service = Services.GetService<IViewService>();
			if (service != null && service.CurrentView != null)
			{
				GalaxyView galaxyView = service.CurrentView as GalaxyView;
				if (galaxyView != null)
				{
					galaxyView.RequestGalaxyViewLevelChange(typeof(GalaxyViewLevel_GalaxyOverview), new object[]
					{
						true,
						this.StarSystemNode
					});
				}
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// Forces every GuiFrameExpander below this window to one state. OnBeginShow feeds it the saved
	/// ExpandSystemPanels option.
	/// </summary>
	public void SetupFrameExpanders(bool expand)
	{
		GuiFrameExpander[] componentsInChildren = base.GetComponentsInChildren<GuiFrameExpander>();
		for (int i = 0; i < componentsInChildren.Length; i++)
		{
			componentsInChildren[i].ForceExpansion(expand);
		}
	}

	public void AddGarrison(Garrison garrison)
	{
	}

	public void RemoveGarrison(Garrison garrison)
	{
	}

	public void SelectGarrison(Garrison garrison)
	{
	}

	public void UnselectGarrison(Garrison garrison)
	{
	}

	public void SelectGarrisonRadioMode(Garrison garrison)
	{
	}

	public void CreateFleet(List<Ship> ships)
	{
		this.CreateFleet(ships, null);
	}

	/// <summary>
	/// Converts the ships to GUIDs and posts a transfer order from the active player's empire at
	/// the focused node's position. GameEntityGUID.Zero is sent when no hero is given.
	/// FocusedStarSystemNode must be non-null here.
	/// </summary>
	public void CreateFleet(List<Ship> ships, Hero hero)
	{
		List<GameEntityGUID> shipGUIDs = (from ship in ships select ship.GUID).ToList<GameEntityGUID>();
		PlayerController activePlayerController = Gui.GetActivePlayerController();
		OrderTransferShips order = new OrderTransferShips(activePlayerController.Empire.Index, shipGUIDs, (hero != null) ? hero.GUID : GameEntityGUID.Zero, Gui.GuiGameWindowService.FocusedStarSystemNode.NodePosition);
		activePlayerController.PostOrder(order);
	}

	/// <summary>
	/// An empty list posts no order.
	/// </summary>
	public void ScrapShips(List<Ship> ships)
	{
		GameEntityGUID[] scrappedShipGUIDs = (from ship in ships select ship.GUID).ToArray<GameEntityGUID>();
		if (scrappedShipGUIDs.Length > 0)
		{
			PlayerController activePlayerController = Gui.GetActivePlayerController();
			OrderScrapShips order = new OrderScrapShips(activePlayerController.Empire.Index, scrappedShipGUIDs, true, false, true);
			activePlayerController.PostOrder(order);
		}
	}

	/// <summary>
	/// Selling is refused as a whole when the trading service reports the player empire cannot sell
	/// ships. An empty list posts nothing.
	/// </summary>
	public void SellShips(List<Ship> ships)
	{
		ITradingManagementService service = Services.GetService<ITradingManagementService>();
		if (ships.Count > 0 && service.CanSellShips(Gui.PlayerEmpire, null))
		{
			GameEntityGUID[] soldShipGUIDs = (from ship in ships select ship.GUID).ToArray<GameEntityGUID>();
			if (soldShipGUIDs.Length > 0)
			{
				PlayerController activePlayerController = Gui.GetActivePlayerController();
				OrderSelloutTradableShips order = new OrderSelloutTradableShips(activePlayerController.Empire.Index, soldShipGUIDs);
				activePlayerController.PostOrder(order);
			}
		}
	}

	public void OnDragStarted(ShipItem shipItemDragInitiator)
	{
	}

	public void OnDragCompleted()
	{
	}

	public bool IsDragInProgress()
	{
		return false;
	}

	public SpaceportSidePanel GetSpaceportSidePanel()
	{
		return this.spaceportStarSystemSidePanel;
	}

	/// <summary>
	/// Plays a flight of the feedback image from the source control to the queue panel. Modifier 2
	/// receives x values and modifier 3 receives y values; index 0 is the start (source centre) and
	/// index 1 is the end (queue panel centre). Half the frame size is subtracted so the frame is
	/// centred, and the result is divided by the upscale factor. For example, a source centre x of
	/// 500, a frame width of 100 and a factor of 2 give (500-50)/2 = 225. SpecificUpdate hides the
	/// frame once the modifiers stop.
	/// </summary>
	public void AcknowledgeConstruction(AgeTransform source, Texture2D image)
	{
		this.ConstructionFeedbackFrame.Visible = true;
		this.ConstructionFeedbackImage.Texture = image;
		AgeModifierSet ageFirstModifierSet = this.ConstructionFeedbackFrame.AgeFirstModifierSet;
		Rect globalPosition = source.GetGlobalPosition();
		Rect globalPosition2 = this.starSystemQueuePanel.AgeTransform.GetGlobalPosition();
		ageFirstModifierSet.ModifierItems[2].SetValue(0, (globalPosition.center.x - 0.5f * this.ConstructionFeedbackFrame.Width) / AgeUtils.CurrentUpscaleFactor());
		ageFirstModifierSet.ModifierItems[2].SetValue(1, (globalPosition2.center.x - 0.5f * this.ConstructionFeedbackFrame.Width) / AgeUtils.CurrentUpscaleFactor());
		ageFirstModifierSet.ModifierItems[3].SetValue(0, (globalPosition.center.y - 0.5f * this.ConstructionFeedbackFrame.Height) / AgeUtils.CurrentUpscaleFactor());
		ageFirstModifierSet.ModifierItems[3].SetValue(1, (globalPosition2.center.y - 0.5f * this.ConstructionFeedbackFrame.Height) / AgeUtils.CurrentUpscaleFactor());
		this.ConstructionFeedbackFrame.StartAllModifiers(true, false);
	}

	/// <summary>
	/// The garrison lists exist from Awake on, before Load or any binding touches them.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();
		this.Garrisons = new List<Garrison>();
		this.SelectedGarrisons = new List<Garrison>();
	}

	/// <summary>
	/// Runs as a coroutine. Each yield return null spreads side panel creation over separate
	/// frames.
	/// </summary>
	protected override IEnumerator Load()
	{
		yield return base.Load();
		this.starSystemConstructiblePanel = this.ConstructiblePanelContainer.InstantiateChild<StarSystemConstructiblePanel>(this.StarSystemConstructiblePanelPrefab, "StarSystemConstructiblePanel");
		this.starSystemConstructiblePanel.ExpandButton.OnActivateObject = base.gameObject;
		this.starSystemConstructiblePanel.ConstructionObserver = this;
		this.starSystemQueuePanel = this.QueuePanelContainer.InstantiateChild<StarSystemQueuePanel>(this.StarSystemQueuePanelPrefab, "StarSystemQueuePanel");
		this.starSystemQueuePanel.ExpandButton.OnActivateObject = base.gameObject;
		this.starSystemHangarPanel = this.HangarPanelContainer.InstantiateChild<StarSystemHangarPanel>(this.StarSystemHangarPanelPrefab, "StarSystemHangarPanel");
		this.starSystemHangarPanel.ExpandButton.OnActivateObject = base.gameObject;
		yield return null;
		// Side panels are created inside the shared SidePanelsWindow, not under this window, which
		// is why Unload removes them there.
		this.sidePanelsWindow = Gui.GuiService.GetWindow<SidePanelsWindow>(true);
		Gui.AssertNotNull(this.sidePanelsWindow);
		this.colonyInfoSidePanel = this.sidePanelsWindow.AddSidePanel<ColonyInfoSidePanel>(this.ColonyInfoSidePanelPrefab);
		yield return null;
		this.outpostInfoSidePanel = this.sidePanelsWindow.AddSidePanel<OutpostInfoSidePanel>(this.OutpostInfoSidePanelPrefab);
		yield return null;
		this.ghostPopulationSidePanel = this.sidePanelsWindow.AddSidePanel<GhostPopulationSidePanel>(this.GhostPopulationSidePanelPrefab);
		yield return null;
		this.colonyHeroSidePanel = this.sidePanelsWindow.AddSidePanel<ColonyHeroSidePanel>(this.ColonyHeroSidePanelPrefab);
		yield return null;
		this.colonyPopulationSidePanel = this.sidePanelsWindow.AddSidePanel<ColonyPopulationSidePanel>(this.ColonyPopulationSidePanelPrefab);
		yield return null;
		this.representativesStarSystemSidePanel = this.sidePanelsWindow.AddSidePanel<RepresentativesStarSystemSidePanel>(this.RepresentativesStarSystemSidePanelPrefab);
		yield return null;
		this.spaceportStarSystemSidePanel = this.sidePanelsWindow.AddSidePanel<SpaceportSidePanel>(this.SpaceportStarSystemSidePanelPrefab);
		yield return null;
		this.shipsSpawnPointStarSystemSidePanel = this.sidePanelsWindow.AddSidePanel<ShipsSpawnPointSidePanel>(this.ShipsSpawnPointStarSystemSidePanelPrefab);
		yield return null;
		this.ghostInfoSidePanel = this.sidePanelsWindow.AddSidePanel<GhostInfoSidePanel>(this.GhostInfoSidePanelPrefab);
		// These arrays define which side panels OnBeginShow opens for an outpost, a colony or a
		// ghost system. colonyInfoSidePanel belongs to all three.
		this.outpostRelatedSidePanels = new SidePanel[]
		{
			this.colonyInfoSidePanel,
			this.outpostInfoSidePanel
		};
		this.colonyRelatedSidePanels = new SidePanel[]
		{
			this.colonyInfoSidePanel,
			this.colonyPopulationSidePanel,
			this.representativesStarSystemSidePanel,
			this.colonyHeroSidePanel,
			this.spaceportStarSystemSidePanel,
			this.shipsSpawnPointStarSystemSidePanel
		};
		this.ghostRelatedSidePanels = new SidePanel[]
		{
			this.colonyInfoSidePanel,
			this.ghostPopulationSidePanel,
			this.ghostInfoSidePanel
		};
		// The three main panels are loaded and hidden right away; OnBeginShow decides later which
		// ones to show.
		this.starSystemConstructiblePanel.Load();
		this.starSystemConstructiblePanel.Hide(true);
		this.starSystemQueuePanel.Load();
		this.starSystemQueuePanel.Hide(true);
		// The handler is set before the hangar panel's Load runs.
		this.starSystemHangarPanel.GuiGarrisonsHandler = this;
		this.starSystemHangarPanel.Load();
		this.starSystemHangarPanel.Hide(true);
		yield break;
	}

	/// <summary>
	/// Panels are unloaded before their containers are destroyed. The side panels are removed from
	/// the shared window and the fields are nulled, so nothing here stays usable until Load runs
	/// again.
	/// </summary>
	protected override void Unload()
	{
		this.starSystemHangarPanel.Unload();
		this.starSystemQueuePanel.Unload();
		this.starSystemConstructiblePanel.Unload();
		this.HangarPanelContainer.DestroyAllChildren();
		this.QueuePanelContainer.DestroyAllChildren();
		this.ConstructiblePanelContainer.DestroyAllChildren();
		this.sidePanelsWindow.RemoveSidePanel(this.colonyInfoSidePanel);
		this.sidePanelsWindow.RemoveSidePanel(this.outpostInfoSidePanel);
		this.sidePanelsWindow.RemoveSidePanel(this.colonyPopulationSidePanel);
		this.sidePanelsWindow.RemoveSidePanel(this.colonyHeroSidePanel);
		this.sidePanelsWindow.RemoveSidePanel(this.ghostPopulationSidePanel);
		this.sidePanelsWindow.RemoveSidePanel(this.representativesStarSystemSidePanel);
		this.sidePanelsWindow.RemoveSidePanel(this.spaceportStarSystemSidePanel);
		this.sidePanelsWindow.RemoveSidePanel(this.shipsSpawnPointStarSystemSidePanel);
		this.sidePanelsWindow.RemoveSidePanel(this.ghostInfoSidePanel);
		this.colonyInfoSidePanel = null;
		this.outpostInfoSidePanel = null;
		this.colonyPopulationSidePanel = null;
		this.colonyHeroSidePanel = null;
		this.ghostPopulationSidePanel = null;
		this.representativesStarSystemSidePanel = null;
		this.spaceportStarSystemSidePanel = null;
		this.shipsSpawnPointStarSystemSidePanel = null;
		this.ghostInfoSidePanel = null;
		base.Unload();
	}

	/// <summary>
	/// Each service is awaited and then assigned; assigning the repository through its property
	/// also subscribes to its collection changes.
	/// </summary>
	protected override IEnumerator OnGameCreated()
	{
		yield return base.OnGameCreated();
		yield return Gui.WaitForServiceThenAssignWeakRef<IColonizedStarSystemRepositoryService>(delegate(Cyrotor.WeakReference<IColonizedStarSystemRepositoryService> serviceWeakRef)
		{
			this.ColonizedStarSystemRepository = serviceWeakRef;
		});
		yield return Gui.WaitForServiceThenAssignWeakRef<IViewService>(delegate(Cyrotor.WeakReference<IViewService> serviceWeakRef)
		{
			this.viewService = serviceWeakRef;
		});
	}

	/// <summary>
	/// Assigning null through the property detaches the collection handler before the base release
	/// runs.
	/// </summary>
	protected override void OnGameReleasing()
	{
		this.viewService = null;
		this.ColonizedStarSystemRepository = null;
		base.OnGameReleasing();
	}

	/// <summary>
	/// When nothing is bound yet, the window binds to the focused node. If that still yields no
	/// primary system, only the queue and hangar panels are shown, and only when a secondary system
	/// exists. The traitor switch is offered only if that secondary is not Lost, and system
	/// navigation is hidden.
	/// </summary>
	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);
		this.ConstructionFeedbackFrame.Visible = false;
		if (this.ColonizedStarSystem == null)
		{
			if (Gui.GuiGameWindowService.FocusedStarSystemNode != null)
			{
				this.BindStarSystemNode(Gui.GuiGameWindowService.FocusedStarSystemNode);
			}
			if (this.ColonizedStarSystem == null)
			{
				if (this.secondaryColonizedStarSystem != null)
				{
					this.starSystemQueuePanel.Show();
					this.starSystemHangarPanel.Show();
					this.starSystemQueuePanel.RefreshNow();
					this.starSystemHangarPanel.RefreshNow();
					this.SwitchTraitorsModeButton.Visible = (this.secondaryColonizedStarSystem.State != StarSystemState.Lost);
				}
				else
				{
					this.SwitchTraitorsModeButton.Visible = false;
				}
				this.PreviousSystemButton.Visible = false;
				this.NextSystemButton.Visible = false;
				return;
			}
		}
		// Past this point ColonizedStarSystem is non-null, which Refresh relies on.
		this.Refresh();
		// Lost and other states match no group, so no state side panels are opened for them.
		if (this.ColonizedStarSystem.State == StarSystemState.Outpost)
		{
			this.sidePanelsWindow.ShowSidePanels(this.outpostRelatedSidePanels);
		}
		else if (this.ColonizedStarSystem.State == StarSystemState.Colony)
		{
			this.sidePanelsWindow.ShowSidePanels(this.colonyRelatedSidePanels);
		}
		else if (this.ColonizedStarSystem.State == StarSystemState.Ghost)
		{
			this.sidePanelsWindow.ShowSidePanels(this.ghostRelatedSidePanels);
		}
		// Hides the hero panel again when the empire has no active heroes, even though the colony
		// group just showed it.
		if (this.DepartmentOfEducation.ActiveHeroes.Count == 0)
		{
			this.sidePanelsWindow.HideSidePanel(this.colonyHeroSidePanel);
		}
		this.sidePanelsWindow.ShowTransition();
		// Only colonies get the main panels, and the constructible panel is shown only when the
		// colony belongs to the player's empire.
		if (this.ColonizedStarSystem.State == StarSystemState.Colony)
		{
			if (this.ColonizedStarSystem.Empire == Gui.PlayerEmpire)
			{
				this.starSystemConstructiblePanel.Show();
				this.starSystemConstructiblePanel.RefreshNow();
			}
			this.starSystemQueuePanel.Show();
			this.starSystemHangarPanel.Show();
			this.starSystemQueuePanel.RefreshNow();
			this.starSystemHangarPanel.RefreshNow();
		}
		else
		{
			this.starSystemConstructiblePanel.Hide(true);
			this.starSystemQueuePanel.Hide(true);
			this.starSystemHangarPanel.Hide(true);
		}
		IGuiOptionsService service = Services.GetService<IGuiOptionsService>();
		this.SetupFrameExpanders(service.ExpandSystemPanels);
		this.sidePanelsWindow.RefreshVisibleSidePanelsNow();
	}

	/// <summary>
	/// The hide is made instant whenever another screen is visible. All three groups are hidden
	/// regardless of which one was shown, since hiding overlapping panels twice is harmless.
	/// traitorVisionToggled is reset, so the next show starts from the default resolution.
	/// </summary>
	protected override void OnBeginHide(bool instant)
	{
		instant = (instant || Gui.GuiGameWindowService.IsAnyScreenVisible);
		base.OnBeginHide(instant);
		this.sidePanelsWindow.HideSidePanels(this.outpostRelatedSidePanels);
		this.sidePanelsWindow.HideSidePanels(this.colonyRelatedSidePanels);
		this.sidePanelsWindow.HideSidePanels(this.ghostRelatedSidePanels);
		this.starSystemConstructiblePanel.Hide();
		this.starSystemQueuePanel.Hide();
		this.starSystemHangarPanel.Hide();
		this.UnbindStarSystemNode();
		this.traitorVisionToggled = false;
	}

	/// <summary>
	/// A drag still in progress when the hide finishes is cancelled before the base hide completes.
	/// </summary>
	protected override void OnEndHide()
	{
		DragDropWindow window = Gui.GuiService.GetWindow<DragDropWindow>(true);
		if (window.IsDragDropInProgress)
		{
			window.CancelDragDrop();
		}
		base.OnEndHide();
	}

	/// <summary>
	/// Resolution runs only when the repository is alive. Trace with own colony A and colony B
	/// reachable through traitors at the same position: toggled false with own colony gives primary
	/// A and secondary B, and toggled true gives primary B and secondary A. Without an own colony,
	/// toggled false gives primary B with no secondary, and toggled true gives no primary and
	/// secondary B.
	/// </summary>
	protected void BindStarSystemNode(StarSystemNode starSystemNode)
	{
		Gui.AssertNotNull(starSystemNode);
		this.StarSystemNode = starSystemNode;
		if (this.ColonizedStarSystemRepository != null && this.ColonizedStarSystemRepository.Target != null)
		{
			this.ColonizedStarSystem = null;
			this.secondaryColonizedStarSystem = null;
			ColonizedStarSystem colony = null;
			if (this.ColonizedStarSystemRepository.Target.TryGetValue(Gui.PlayerEmpire, StarSystemNode.NodePosition, out colony))
			{
				this.ColonizedStarSystem = colony;
			}
			if (this.StarSystemNode.EmpiresWithTraitors.Contains(Gui.PlayerEmpire) && this.ColonizedStarSystemRepository.Target.TryGetColony(StarSystemNode.NodePosition, out colony) && colony != this.ColonizedStarSystem)
			{
				bool hasOwnColony = this.ColonizedStarSystem != null;
				if (this.traitorVisionToggled == hasOwnColony)
				{
					this.secondaryColonizedStarSystem = this.ColonizedStarSystem;
					this.ColonizedStarSystem = colony;
				}
				else
				{
					this.secondaryColonizedStarSystem = colony;
				}
			}
		}
		// Panels are bound by state. Outposts bind the outpost info, constructible and queue
		// panels; colonies bind the full colony set; any non-colony with a secondary binds the
		// queue to the secondary; ghosts additionally bind to the agency's BestSystem.
		if (this.ColonizedStarSystem != null)
		{
			this.colonyInfoSidePanel.Bind(this.StarSystemNode, this.ColonizedStarSystem);
			if (this.ColonizedStarSystem.State == StarSystemState.Outpost)
			{
				this.outpostInfoSidePanel.Bind(this.ColonizedStarSystem);
				this.starSystemConstructiblePanel.Bind(this.ColonizedStarSystem);
				this.starSystemQueuePanel.Bind(this.ColonizedStarSystem);
			}
			if (this.ColonizedStarSystem.State == StarSystemState.Colony)
			{
				this.colonyPopulationSidePanel.Bind(this.StarSystemNode, this.ColonizedStarSystem);
				this.colonyHeroSidePanel.Bind(this.StarSystemNode, this.ColonizedStarSystem);
				this.starSystemConstructiblePanel.Bind(this.ColonizedStarSystem);
				this.starSystemQueuePanel.Bind(this.ColonizedStarSystem);
				this.representativesStarSystemSidePanel.Bind(this.ColonizedStarSystem);
				this.spaceportStarSystemSidePanel.Bind(this.ColonizedStarSystem.Spaceport);
				this.shipsSpawnPointStarSystemSidePanel.Bind(this.ColonizedStarSystem);
			}
			else if (this.secondaryColonizedStarSystem != null)
			{
				this.starSystemQueuePanel.Bind(this.secondaryColonizedStarSystem);
			}
			if (this.ColonizedStarSystem.State == StarSystemState.Ghost)
			{
				this.ghostPopulationSidePanel.Bind(this.StarSystemNode, this.ColonizedStarSystem);
				DepartmentOfTheInterior agency = this.ColonizedStarSystem.Empire.GetAgency<DepartmentOfTheInterior>();
				Gui.AssertNotNull(agency);
				this.ghostInfoSidePanel.Bind(this.ColonizedStarSystem, agency.BestSystem);
			}
			this.SelectHangarGarrison(this.ColonizedStarSystem ?? this.secondaryColonizedStarSystem);
			return;
		}
		// With only a secondary system, the queue and hangar follow it while the side panels stay
		// unbound.
		if (this.secondaryColonizedStarSystem != null)
		{
			this.starSystemQueuePanel.Bind(this.secondaryColonizedStarSystem);
			this.SelectHangarGarrison(this.secondaryColonizedStarSystem);
		}
	}

	/// <summary>
	/// The node and colony are cleared through their property setters, which also detaches their
	/// event handlers. secondaryColonizedStarSystem is left as is; BindStarSystemNode resets it
	/// when the repository is available.
	/// </summary>
	protected void UnbindStarSystemNode()
	{
		this.starSystemConstructiblePanel.Unbind();
		this.starSystemQueuePanel.Unbind();
		this.UnselectHangarGarrison();
		this.colonyInfoSidePanel.Unbind();
		this.outpostInfoSidePanel.Unbind();
		this.colonyPopulationSidePanel.Unbind();
		this.colonyHeroSidePanel.Unbind();
		this.ghostPopulationSidePanel.Unbind();
		this.representativesStarSystemSidePanel.Unbind();
		this.spaceportStarSystemSidePanel.Unbind();
		this.shipsSpawnPointStarSystemSidePanel.Unbind();
		this.ghostInfoSidePanel.Unbind();
		this.StarSystemNode = null;
		this.ColonizedStarSystem = null;
	}

	/// <summary>
	/// Requires a bound ColonizedStarSystem. Navigation buttons appear only for the player's own
	/// empire, compared by Index, and are enabled only when it has more than one system. The
	/// traitor switch needs the player among the node's EmpiresWithTraitors, a state other than
	/// Lost, and a secondary system to switch to.
	/// </summary>
	protected override void Refresh()
	{
		base.Refresh();
		if (this.ColonizedStarSystem.Empire.Index == Gui.PlayerEmpire.Index)
		{
			DepartmentOfTheInterior agency = this.ColonizedStarSystem.Empire.GetAgency<DepartmentOfTheInterior>();
			this.PreviousSystemButton.Visible = true;
			this.PreviousSystemButton.Enable = (agency.ColonizedStarSystems.Count > 1);
			this.NextSystemButton.Visible = true;
			this.NextSystemButton.Enable = (agency.ColonizedStarSystems.Count > 1);
		}
		else
		{
			this.PreviousSystemButton.Visible = false;
			this.NextSystemButton.Visible = false;
		}
		this.SwitchTraitorsModeButton.Visible = (this.StarSystemNode.EmpiresWithTraitors.Contains(Gui.PlayerEmpire) && this.ColonizedStarSystem.State != StarSystemState.Lost && this.secondaryColonizedStarSystem != null);
	}

	protected override void SpecificUpdate()
	{
		base.SpecificUpdate();
		// Hides the construction feedback frame as soon as its animation has finished.
		if (this.ConstructionFeedbackFrame.Visible && !this.ConstructionFeedbackFrame.ModifiersRunning)
		{
			this.ConstructionFeedbackFrame.Visible = false;
		}
	}

	/// <summary>
	/// Returns true unless the current view is a GalaxyView whose level transition is running. A
	/// non-galaxy view always allows cycling.
	/// </summary>
	private static bool CanCycleStarSystem(IViewService viewService)
	{
		GalaxyView galaxyView = viewService.CurrentView as GalaxyView;
		return !(galaxyView != null) || !(galaxyView.GalaxyViewLevelTransitionCurrent != null) || !galaxyView.GalaxyViewLevelTransitionCurrent.IsRunning;
	}

	/// <summary>
	/// Does nothing when the owner has no defense agency, the system has no hangar, or the hangar
	/// is already selected. Otherwise the hangar is added to both lists and listeners are told it
	/// was added.
	/// </summary>
	private void SelectHangarGarrison(ColonizedStarSystem colonizedStarSystem)
	{
		DepartmentOfDefense agency = colonizedStarSystem.Empire.GetAgency<DepartmentOfDefense>();
		if (agency == null)
		{
			return;
		}
		Hangar hangar = agency.GetHangar(colonizedStarSystem);
		if (hangar == null || this.SelectedGarrisons.Contains(hangar))
		{
			return;
		}
		this.Garrisons.Add(hangar);
		this.SelectedGarrisons.Add(hangar);
		this.OnSelectedGarrisonsCollectionChanged(CollectionChangeAction.Add, hangar);
	}

	/// <summary>
	/// Clears the selection only when exactly one garrison is selected. With zero or several
	/// entries, nothing changes and no event is raised.
	/// </summary>
	private void UnselectHangarGarrison()
	{
		if (this.SelectedGarrisons.Count == 1)
		{
			Garrison garrison = this.SelectedGarrisons[0];
			this.SelectedGarrisons.Clear();
			this.OnSelectedGarrisonsCollectionChanged(CollectionChangeAction.Remove, garrison);
		}
	}

	/// <summary>
	/// Ignored while hidden. Rebinding the same node reruns ownership resolution against the new
	/// player empire.
	/// </summary>
	private void OnPlayerEmpireChanged(Empire empire)
	{
		if (!base.Visible)
		{
			return;
		}
		if (this.StarSystemNode != null)
		{
			StarSystemNode starSystemNode = this.StarSystemNode;
			Gui.GuiService.HideWindow(this, true);
			this.UnbindStarSystemNode();
			this.BindStarSystemNode(starSystemNode);
			Gui.GuiService.ShowWindow(this, false);
		}
	}

	/// <summary>
	/// The hide is instant only when another node follows. A null node leaves the window hidden and
	/// unbound, and visible false rebinds without reopening.
	/// </summary>
	private void OnFocusedStarSystemNodeChanged(StarSystemNode starSystemNode, bool visible = true)
	{
		Gui.GuiService.HideWindow(this, starSystemNode != null);
		this.UnbindStarSystemNode();
		if (starSystemNode != null)
		{
			this.BindStarSystemNode(starSystemNode);
			if (visible)
			{
				Gui.GuiService.ShowWindow(this, false);
			}
		}
	}

	private void OnSelectedGarrisonsCollectionChanged(CollectionChangeAction changeAction, object element)
	{
		if (this.SelectedGarrisonsCollectionChanged != null)
		{
			this.SelectedGarrisonsCollectionChanged(this, new CollectionChangeEventArgs(changeAction, element));
		}
	}

	private bool CanPerformTransition()
	{
		GalaxyView galaxyView = this.viewService.Target.CurrentView as GalaxyView;
		return !(galaxyView != null) || !(galaxyView.GalaxyViewLevelTransitionCurrent != null) || !galaxyView.GalaxyViewLevelTransitionCurrent.IsRunning;
	}

	/// <summary>
	/// After a successful cycle, the constructible panel keeps its current filter for its next
	/// show.
	/// </summary>
	private void OnMoveToPreviousSystemCb(GameObject obj = null)
	{
		if (CycleStarSystemHelper(this.viewService.Target, this.ColonizedStarSystem, false))
		{
			this.starSystemConstructiblePanel.KeepFilterForNextShow = true;
		}
	}

	private void OnMoveToNextSystemCb(GameObject obj = null)
	{
		if (CycleStarSystemHelper(this.viewService.Target, this.ColonizedStarSystem, true))
		{
			this.starSystemConstructiblePanel.KeepFilterForNextShow = true;
		}
	}

	/// <summary>
	/// Toggles every expander and flips the saved option, so the next OnBeginShow reapplies the
	/// same state.
	/// </summary>
	private void OnExpandCb(GameObject obj = null)
	{
		GuiFrameExpander[] componentsInChildren = base.GetComponentsInChildren<GuiFrameExpander>();
		for (int i = 0; i < componentsInChildren.Length; i++)
		{
			componentsInChildren[i].ToggleExpansion();
		}
		IGuiOptionsService service = Services.GetService<IGuiOptionsService>();
		service.ExpandSystemPanels = !service.ExpandSystemPanels;
	}

	/// <summary>
	/// Closing the title goes through the same path as the Exit input.
	/// </summary>
	private void OnTitleCloseCb(GameObject obj = null)
	{
		this.HandleInput(InputAction.Exit);
	}

	/// <summary>
	/// The node and the flag are saved first, since hiding through OnBeginHide unbinds the node and
	/// resets traitorVisionToggled. The inverted flag then swaps primary and secondary in
	/// BindStarSystemNode.
	/// </summary>
	private void OnSwitchTraitorsModeCb(GameObject obj = null)
	{
		StarSystemNode starSystemNode = this.StarSystemNode;
		bool wasTraitorVisionToggled = this.traitorVisionToggled;
		Gui.GuiService.HideWindow(this, true);
		this.UnbindStarSystemNode();
		this.traitorVisionToggled = !wasTraitorVisionToggled;
		this.BindStarSystemNode(starSystemNode);
		Gui.GuiService.ShowWindow(this, false);
	}

	private void ColonizedStarSystem_OnStarSystemStateChanged(object sender, StarSystemStateChangedEventArgs e)
	{
		// Reacts only while visible and only to the player's own systems. A Lost system closes the
		// window; any other state reopens it, and OnBeginShow rebinds from the focused node.
		if (!base.Visible || e.ColonizedStarSystem.Empire != Gui.PlayerEmpire)
		{
			return;
		}
		Gui.GuiService.HideWindow(this, true);
		if (e.State != StarSystemState.Lost)
		{
			Gui.GuiService.ShowWindow(this, false);
		}
	}

	private void ColonizedStarSystemRepository_OnColonizedStarSystemCollectionChanged(object sender, CollectionChangeEventArgs e)
	{
		// Acts only when the changed element is the shown system. A removal leaves the window
		// hidden and unbound; any other change rebinds the same node and reopens.
		ColonizedStarSystem colonizedStarSystem = e.Element as ColonizedStarSystem;
		if (colonizedStarSystem == this.ColonizedStarSystem)
		{
			StarSystemNode starSystemNode = this.StarSystemNode;
			Gui.GuiService.HideWindow(this, true);
			this.UnbindStarSystemNode();
			if (e.Action != CollectionChangeAction.Remove)
			{
				this.BindStarSystemNode(starSystemNode);
				Gui.GuiService.ShowWindow(this, false);
			}
		}
	}

	private void ColonizedStarSystem_RecipeImprovementCollectionChange(object sender, CollectionChangeEventArgs e)
	{
		// Opens the spaceport panel once it becomes showable while still closed.
		if (!this.spaceportStarSystemSidePanel.Shown && this.spaceportStarSystemSidePanel.CanBeShown())
		{
			this.sidePanelsWindow.ShowSidePanel(this.spaceportStarSystemSidePanel);
			this.spaceportStarSystemSidePanel.RefreshNow();
		}
	}

	private void ColonizedStarSystem_OnBlackoutStatusChanged(object sender, EventArgs e)
	{
		// A blacked-out system sends the view back to the galaxy overview at that system's
		// position.
		if (this.ColonizedStarSystem.IsBlackedOut)
		{
			Gui.GuiGameWindowService.RequestGalaxyOverviewViewLevel(this.ColonizedStarSystem.GalaxyPosition);
		}
	}

	private void StarSystemNode_TraitorsChanged(object sender, EventArgs e)
	{
		// A full rebind happens only when there is no secondary yet, so a newly reachable colony
		// can appear. In every case the window is marked Dirty.
		if (this.secondaryColonizedStarSystem == null)
		{
			StarSystemNode starSystemNode = this.StarSystemNode;
			this.UnbindStarSystemNode();
			this.BindStarSystemNode(starSystemNode);
		}
		base.Dirty = true;
	}

	private void DepartmentOfEducation_ActiveHeroesCollectionChange(object sender, EventArgs e)
	{
		if (!base.Visible)
		{
			return;
		}
		// Keeps the hero panel in step with the active hero count while visible. It is hidden at
		// zero heroes and shown and refreshed when heroes reappear.
		if (this.DepartmentOfEducation.ActiveHeroes.Count == 0 && this.colonyHeroSidePanel.Visible)
		{
			this.sidePanelsWindow.HideSidePanel(this.colonyHeroSidePanel);
		}
		else if (this.DepartmentOfEducation.ActiveHeroes.Count > 0 && !this.colonyHeroSidePanel.Visible)
		{
			this.sidePanelsWindow.ShowSidePanel(this.colonyHeroSidePanel);
			this.colonyHeroSidePanel.RefreshNow();
		}
	}

	public Transform StarSystemConstructiblePanelPrefab;

	public Transform StarSystemQueuePanelPrefab;

	public Transform StarSystemHangarPanelPrefab;

	public AgeTransform ConstructiblePanelContainer;

	public AgeTransform QueuePanelContainer;

	public AgeTransform HangarPanelContainer;

	public AgeControlButton PreviousSystemButton;

	public AgeControlButton NextSystemButton;

	public AgeControlButton SwitchTraitorsModeButton;

	public Transform ColonyInfoSidePanelPrefab;

	public Transform OutpostInfoSidePanelPrefab;

	public Transform ColonyPopulationSidePanelPrefab;

	public Transform GhostPopulationSidePanelPrefab;

	public Transform ColonyHeroSidePanelPrefab;

	public Transform RepresentativesStarSystemSidePanelPrefab;

	public Transform SpaceportStarSystemSidePanelPrefab;

	public Transform ShipsSpawnPointStarSystemSidePanelPrefab;

	public Transform GhostInfoSidePanelPrefab;

	/// <summary>
	/// Animated frame that AcknowledgeConstruction shows and SpecificUpdate hides.
	/// </summary>
	public AgeTransform ConstructionFeedbackFrame;

	public AgePrimitiveImage ConstructionFeedbackImage;

	private StarSystemConstructiblePanel starSystemConstructiblePanel;

	private StarSystemQueuePanel starSystemQueuePanel;

	private StarSystemHangarPanel starSystemHangarPanel;

	private SidePanelsWindow sidePanelsWindow;

	private ColonyInfoSidePanel colonyInfoSidePanel;

	private OutpostInfoSidePanel outpostInfoSidePanel;

	private ColonyPopulationSidePanel colonyPopulationSidePanel;

	private GhostPopulationSidePanel ghostPopulationSidePanel;

	private ColonyHeroSidePanel colonyHeroSidePanel;

	private RepresentativesStarSystemSidePanel representativesStarSystemSidePanel;

	private SpaceportSidePanel spaceportStarSystemSidePanel;

	private ShipsSpawnPointSidePanel shipsSpawnPointStarSystemSidePanel;

	private GhostInfoSidePanel ghostInfoSidePanel;

	/// <summary>
	/// Filled in Load; each array lists the side panels for one system state.
	/// </summary>
	private SidePanel[] outpostRelatedSidePanels;

	private SidePanel[] colonyRelatedSidePanels;

	private SidePanel[] ghostRelatedSidePanels;

	private StarSystemNode privateStarSystemNode;

	private ColonizedStarSystem privateColonizedStarSystem;

	/// <summary>
	/// The other colony at the bound node that is not currently the primary; it is null unless
	/// traitor resolution found one.
	/// </summary>
	private ColonizedStarSystem secondaryColonizedStarSystem;

	private Cyrotor.WeakReference<IColonizedStarSystemRepositoryService> privateColonizedStarSystemRepository;

	private Cyrotor.WeakReference<IViewService> viewService;

	/// <summary>
	/// Inverts the primary and secondary choice in BindStarSystemNode. OnSwitchTraitorsModeCb flips
	/// it, and OnBeginHide resets it.
	/// </summary>
	private bool traitorVisionToggled;
}
