/*
 * Tracks which ships the player has picked across the garrisons currently selected on a fleet
 * screen, and drives the panel's action buttons from that pick. Garrison add and remove events
 * from GuiGarrisonsHandler create and drop entries in selectedShipsPerGarrison, which holds the
 * selected non-hero ships, while the hero ship's selection lives in FleetHeroPanel. Clicks, shift
 * ranges, control toggles and drags edit the selection through SelectShip and SelectShipRadioMode,
 * and each change sets Dirty so that Refresh later rebinds the garrison panels and re-evaluates
 * the create, repair, retrofit, scrap or sell, and select-all or juggernaut buttons. Subscriptions
 * are added in Load and OnBeginShow and removed in Unload and OnEndHide, so each pair must stay
 * matched. When the first selected garrison belongs to another empire, the action banner is hidden
 * and an information banner describes the foreign ships instead.
 */
#define ENABLE_DIAGNOSTICS
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using System.Collections.Generic;
using System.ComponentModel;
using UnityEngine;

public class ShipsManagementPanel : GuiPanel
{
	#region Events

	/// <summary>
	/// Raised on any ship collection change in a tracked garrison, after the selection map has
	/// dropped a removed ship.
	/// </summary>
	public event System.EventHandler OnShipCollectionChanged;

	/// <summary>
	/// Raised by every selection edit and by each Refresh, so one user action can raise it several
	/// times; SelectAllShips raises it once per ship and again at the end.
	/// </summary>
	public event System.EventHandler OnShipSelectionChanged;
	#endregion

	#region Fields
	/// <summary>
	/// Holds the hero ship's selection separately from selectedShipsPerGarrison; may be null, and
	/// every use here checks for that.
	/// </summary>
	public FleetHeroPanel FleetHeroPanel;

	public Transform GarrisonPanelPrefab;

	public AgeTransform GarrisonPanelsTable;

	public AgeControlScrollView GarrisonPanelsScrollView;

	public AgeTransform ActionBanner;

	public AgeControlButton SelectAllButton;

	public AgeControlButton SpecializeJuggernautButton;

	public AgeControlButton CreateButton;

	public AgeControlButton RepairButton;

	public AgeControlButton RetrofitButton;

	public AgeControlButton ScrapButton;

	public AgeControlButton SellButton;

	/// <summary>
	/// Optional; when set, the scrap and sell refresh is routed through it so the tutorial system
	/// can process both buttons; when null they are refreshed directly.
	/// </summary>
	public GuiTutorialDisablerTarget ScrapSellButtonDisabler;

	public AgeTransform OtherEmpireBanner;

	public AgePrimitiveLabel OtherEmpireContent;

	/// <summary>
	/// Anchor for shift-click range selection; it is reset to GameEntityGUID.Zero whenever the
	/// garrison selection changes and is never set to a hero ship.
	/// </summary>
	private GameEntityGUID lastClickedShipGUID;

	/// <summary>
	/// Tutorial keys stay non-null while the matching key is registered with the tutorial service,
	/// so each key is added once and removed in OnEndHide or, for create, when its condition
	/// lapses.
	/// </summary>
	private string repairTutorialKey;

	private string retrofitTutorialKey;

	private string createTutorialKey;

	/// <summary>
	/// Backing field for EndTurnService; the property setter moves the state-change subscription.
	/// </summary>
	private IEndTurnService privateEndTurnService;

	/// <summary>
	/// Maps each garrison in the current selection to its selected ships. An entry exists only
	/// between AddSelectedGarrison and RemoveSelectedGarrison, and SelectShip indexes by
	/// ship.Garrison, so selecting a ship from an untracked garrison throws KeyNotFoundException.
	/// </summary>
	private Dictionary<Garrison, List<Ship>> selectedShipsPerGarrison = new Dictionary<Garrison, List<Ship>>();
	#endregion

	#region Properties
	/// <summary>
	/// Must be set before Refresh, SelectAllShips and the toggle, drag and create handlers run,
	/// since they use it without a null check; Load subscribes only if it is already set at that
	/// point.
	/// </summary>
	public IGuiGarrisonsHandler GuiGarrisonsHandler { get; set; }

	/// <summary>
	/// Copied onto each GarrisonPanel's ShowHeroShip when that panel is bound.
	/// </summary>
	public bool ShowHeroShips { get; set; }

	/// <summary>
	/// Setting this unsubscribes from the old service before subscribing to the new one, so
	/// assigning null, as OnEndHide does, detaches the handler, and reassigning the same service
	/// leaves a single subscription.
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
				this.privateEndTurnService.GameClientStateChange -= new System.EventHandler<GameClientStateChangeEventArgs>(this.EndTurnService_GameClientStateChange);
			}
			this.privateEndTurnService = value;
			if (this.privateEndTurnService != null)
			{
				this.privateEndTurnService.GameClientStateChange += new System.EventHandler<GameClientStateChangeEventArgs>(this.EndTurnService_GameClientStateChange);
			}
		}
	}
	#endregion

	#region Methods

	/// <summary>
	/// Enables the button from DepartmentOfDefense.CanRetrofitShips and builds its tooltip: an
	/// empty or null cost list selects the no-cost text, otherwise the costs are formatted into the
	/// description, and any collected failure reasons are appended by FormatFailureInfos.
	/// </summary>
	public static void RefreshRetrofitButton(AgeControlButton retrofitButton, List<Ship> ships)
	{
		AgeTooltip ageTooltip = retrofitButton.AgeTransform.AgeTooltip;
		List<RetrofitCost> list;
		List<FailureInfo> failureInfos = new List<FailureInfo>();
		retrofitButton.Enable = DepartmentOfDefense.CanRetrofitShips(Gui.PlayerEmpire, ships, out list, failureInfos);
		string content;
		if (list == null || list.Count == 0)
		{
			content = Gui.Localize("%FleetRetrofitNoCostDescription");
		}
		else
		{
			content = Gui.Localize("%FleetRetrofitDescription", new object[] {Gui.FormatCosts(list.ToArray(), Gui.PlayerEmpire, null, Gui.Rounding.None)});
		}
		// Previous tooltip data is released before new content is set; Unload performs the
		// matching final release.
		ageTooltip.ReleaseData();
		ageTooltip.Content = Gui.FormatFailureInfos(content, failureInfos, Gui.Rounding.None);
	}

	/// <summary>
	/// Same pattern as the retrofit refresh, but the cost is a single float: exactly 0 selects the
	/// no-cost text, any other value is formatted through the ToString(0, false, false) extension
	/// into the description.
	/// </summary>
	public static void RefreshRepairButton(AgeControlButton button, List<Ship> ships)
	{
		AgeTooltip ageTooltip = button.AgeTransform.AgeTooltip;
		List<FailureInfo> repairFailureInfos = new List<FailureInfo>();
		float repairCost;
		button.Enable = DepartmentOfDefense.CanRepairShips(Gui.PlayerEmpire, ships, out repairCost, repairFailureInfos);
		string content;
		if (repairCost == 0f)
		{
			content = Gui.Localize("%FleetRepairNoCostDescription");
		}
		else
		{
			content = Gui.Localize("%FleetRepairDescription", new object[] { repairCost.ToString(0, false, false)});
		}
		ageTooltip.Content = Gui.FormatFailureInfos(content, repairFailureInfos, Gui.Rounding.None);
	}

	/// <summary>
	/// Subscribes to garrison-selection and hero-ship events; Unload removes them with new
	/// delegates on the same methods, which C# delegate equality matches to the ones added here.
	/// </summary>
	public override void Load()
	{
		base.Load();
		if (this.GuiGarrisonsHandler != null)
		{
			this.GuiGarrisonsHandler.SelectedGarrisonsCollectionChanged += new CollectionChangeEventHandler(this.GuiGarrisonsHandler_SelectedGarrisonsCollectionChanged);
		}
		if (this.FleetHeroPanel != null)
		{
			this.FleetHeroPanel.OnHeroShipToggled += new System.Action<ShipItem>(this.FleetHeroPanel_OnHeroShipToggled);
			this.FleetHeroPanel.OnHeroShipRefreshed += new System.Action(this.FleetHeroPanel_OnShipRefreshed);
		}
	}

	public override void Unload()
	{
		if (this.FleetHeroPanel != null)
		{
			this.FleetHeroPanel.OnHeroShipToggled -= new System.Action<ShipItem>(this.FleetHeroPanel_OnHeroShipToggled);
			this.FleetHeroPanel.OnHeroShipRefreshed -= new System.Action(this.FleetHeroPanel_OnShipRefreshed);
		}
		if (this.GuiGarrisonsHandler != null)
		{
			this.GuiGarrisonsHandler.SelectedGarrisonsCollectionChanged -= new CollectionChangeEventHandler(this.GuiGarrisonsHandler_SelectedGarrisonsCollectionChanged);
		}
		// Releases the retrofit tooltip data, since RefreshRetrofitButton only releases old data
		// right before setting new content.
		this.RetrofitButton.AgeTransform.AgeTooltip.ReleaseData();
		base.Unload();
	}

	/// <summary>
	/// Concatenates every garrison's selected ships in dictionary enumeration order and appends the
	/// hero ship last only when requested and selected. A new list is returned on each call, so
	/// callers such as OnRepairCb may add to it.
	/// </summary>
	public List<Ship> GetSelectedShips(bool withHero = false)
	{
		List<Ship> allSelectedShips = new List<Ship>();
		foreach (KeyValuePair<Garrison, List<Ship>> garrisonSelection in this.selectedShipsPerGarrison)
		{
			allSelectedShips.AddRange(garrisonSelection.Value);
		}
		if (withHero && this.FleetHeroPanel != null && this.FleetHeroPanel.IsHeroShipSelected)
		{
			allSelectedShips.Add(this.FleetHeroPanel.HeroGuiShip.Ship);
		}
		return allSelectedShips;
	}

	/// <summary>
	/// Returns the first selected non-hero ship whose design role is the juggernaut role, or null
	/// when none is selected.
	/// </summary>
	public Ship GetSelectedJuggernaut()
	{
		List<Ship> selectedShips = this.GetSelectedShips(false);
		for (var i = 0; i < selectedShips.Count; i++)
		{
			if (selectedShips[i].ShipDesign.Role.Name == ShipRoleDefinition.ShipRoleJuggernaut)
			{
				return selectedShips[i];
			}
		}
		return null;
	}

	/// <summary>
	/// Fetches the end-turn service on each show, since OnEndHide drops it, wires the disabler's
	/// manual refresh callback only while it is uninitialized, registers it if needed, and
	/// refreshes at once instead of waiting for Dirty.
	/// </summary>
	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);
		this.EndTurnService = Services.GetService<IEndTurnService>();
		if (this.ScrapSellButtonDisabler != null)
		{
			if (!this.ScrapSellButtonDisabler.Initialized)
			{
				this.ScrapSellButtonDisabler.OnRefreshManual = new System.Action<IGuiTutorialDisablerTarget>(this.ScrapSellButtonDisabler_OnRefresh);
			}
			if (!this.ScrapSellButtonDisabler.IsRegistered)
			{
				this.ScrapSellButtonDisabler.Register();
			}
		}
		this.RefreshNow();
	}

	/// <summary>
	/// Removes any tutorial keys registered while the panel was shown; the repair branch asserts
	/// that the service exists, while the retrofit and create branches skip removal when it is
	/// missing but still clear their keys.
	/// </summary>
	protected override void OnEndHide()
	{
		base.OnEndHide();
		if (!string.IsNullOrEmpty(this.repairTutorialKey))
		{
			ITutorialManagementService service = Services.GetService<ITutorialManagementService>();
			Gui.AssertNotNull(service);
			service.RemoveKey(this.repairTutorialKey);
			this.repairTutorialKey = null;
		}
		if (!string.IsNullOrEmpty(this.retrofitTutorialKey))
		{
			ITutorialManagementService service2 = Services.GetService<ITutorialManagementService>();
			if (service2 != null)
			{
				service2.RemoveKey(this.retrofitTutorialKey);
			}
			this.retrofitTutorialKey = null;
		}
		if (!string.IsNullOrEmpty(this.createTutorialKey))
		{
			ITutorialManagementService service3 = Services.GetService<ITutorialManagementService>();
			if (service3 != null)
			{
				service3.RemoveKey(this.createTutorialKey);
			}
			this.createTutorialKey = null;
		}
		this.EndTurnService = null;
	}

	/// <summary>
	/// Rebuilds the panel from GuiGarrisonsHandler.SelectedGarrisons: it unbinds the old garrison
	/// panels, recomputes extents from the panel down to the table, binds one child per garrison
	/// through BindGarrisonPanel, and then chooses between the action banner and the other-empire
	/// banner.
	/// </summary>
	protected override void Refresh()
	{
		base.Refresh();
		this.UnbindGarrisonPanels();
		List<Garrison> selectedGarrisons = this.GuiGarrisonsHandler.SelectedGarrisons;
		base.AgeTransform.ComputeExtents(0f, 0f);
		this.GarrisonPanelsScrollView.AgeTransform.ComputeExtents(0f, 0f);
		this.GarrisonPanelsScrollView.Viewport.ComputeExtents(0f, 0f);
		this.GarrisonPanelsTable.ComputeExtents(0f, 0f);
		// Reserves a child per garrison from GarrisonPanelPrefab; children left over from earlier
		// refreshes were already unbound and hidden by UnbindGarrisonPanels.
		this.GarrisonPanelsTable.ReserveChildren(selectedGarrisons.Count, this.GarrisonPanelPrefab, "GarrisonPanel");
		this.GarrisonPanelsTable.RefreshChildrenIList<Garrison>(selectedGarrisons, new AgeTransform.RefreshTableItem<Garrison>(this.BindGarrisonPanel));
		this.GarrisonPanelsTable.ArrangeChildren(false);
		this.GarrisonPanelsScrollView.OnPositionRecomputed();
		// An empty selection counts as the player's own, so the table stays usable when nothing is
		// selected; only the first garrison's empire is checked.
		bool isOwnSelection = selectedGarrisons.Count <= 0 || selectedGarrisons[0].Empire == Gui.PlayerEmpire;
		this.GarrisonPanelsTable.Enable = (Gui.GuiGameWindowService.IsCurrentClientStateReady() && isOwnSelection);
		if (this.OnShipSelectionChanged != null)
		{
			this.OnShipSelectionChanged(this, new System.EventArgs());
		}
		// playerEmpire ends up as the empire whose ships are shown: the local player, unless the
		// first selected garrison belongs to another empire, in which case that garrison's
		// DisplayedEmpire is used.
		Empire playerEmpire = Gui.PlayerEmpire;
		if (selectedGarrisons.Count > 0 && selectedGarrisons[0].Empire != Gui.PlayerEmpire)
		{
			playerEmpire = selectedGarrisons[0].DisplayedEmpire;
		}
		if (this.OtherEmpireBanner != null)
		{
			this.OtherEmpireBanner.Visible = (Gui.PlayerEmpire != playerEmpire);
			if (this.OtherEmpireBanner.Visible)
			{
				// Sums ships over all selected garrisons to choose the text form: a total of 0 or
				// 1 uses the Single keys, 2 or more uses the Plural keys, and the count itself
				// fills the format.
				int shipCount = 0;
				for (int i = 0; i < selectedGarrisons.Count; i++)
				{
					shipCount += selectedGarrisons[i].ShipsCount;
				}
				string contentFormatKey = null;
				string descriptionKey = null;
				string leaderAndFaction = Gui.GuiWrapperProviderService.GetGuiEmpire(playerEmpire).GetLeaderAndFaction(Gui.PlayerEmpire, false, true);
				if (shipCount > 1)
				{
					contentFormatKey = "%FleetsScreenOtherEmpireShipsContentFormatPlural";
					descriptionKey = "%FleetsScreenOtherEmpireShipsContentDescriptionPlural";
				}
				else
				{
					contentFormatKey = "%FleetsScreenOtherEmpireShipsContentFormatSingle";
					descriptionKey = "%FleetsScreenOtherEmpireShipsContentDescriptionSingle";
				}
				// When garrisons are selected, the leader text is replaced by the overload that
				// takes their GUIDs.
				if (selectedGarrisons != null && selectedGarrisons.Count > 0)
				{
					GameEntityGUID[] garrisonGuids = new GameEntityGUID[selectedGarrisons.Count];
					for (int j = 0; j < selectedGarrisons.Count; j++)
					{
						garrisonGuids[j] = selectedGarrisons[j].GUID;
					}
					leaderAndFaction = Gui.GuiWrapperProviderService.GetGuiEmpire(playerEmpire).GetLeaderAndFaction(garrisonGuids, Gui.PlayerEmpire, false, true);
				}
				else
				{
					leaderAndFaction = Gui.GuiWrapperProviderService.GetGuiEmpire(playerEmpire).GetLeaderAndFaction(Gui.PlayerEmpire, false, true);
				}
				this.OtherEmpireContent.Text = Gui.Localize(contentFormatKey, new object[]
				{
					shipCount,
					leaderAndFaction
				});
				// The tooltip receives the description key itself rather than a localized string,
				// as CreateButton's tooltip does.
				this.OtherEmpireBanner.AgeTooltip.Content = descriptionKey;
			}
		}
		// Actions are shown and refreshed only while the player's own ships are displayed.
		this.ActionBanner.Visible = (Gui.PlayerEmpire == playerEmpire);
		if (this.ActionBanner.Visible)
		{
			this.RefreshButtons();
		}
	}

	/// <summary>
	/// Re-evaluates every action button from the current selection; repair and retrofit include the
	/// hero ship. The first time repair or retrofit becomes enabled, a tutorial key is registered
	/// and then kept until OnEndHide, even if the button is disabled later.
	/// </summary>
	protected void RefreshButtons()
	{
		this.RefreshSelectAllButton();
		this.RefreshCreateButton();
		RefreshRepairButton(this.RepairButton, this.GetSelectedShips(true));
		RefreshRetrofitButton(this.RetrofitButton, this.GetSelectedShips(true));
		if (this.RepairButton.Enable)
		{
			if (string.IsNullOrEmpty(this.repairTutorialKey))
			{
				ITutorialManagementService service = Services.GetService<ITutorialManagementService>();
				Gui.AssertNotNull(service);
				this.repairTutorialKey = string.Format("{0}_RepairButton", base.GetType());
				service.AddKey(this.repairTutorialKey);
			}
		}
		if (this.RetrofitButton.Enable)
		{
			if (string.IsNullOrEmpty(this.retrofitTutorialKey))
			{
				ITutorialManagementService service2 = Services.GetService<ITutorialManagementService>();
				Gui.AssertNotNull(service2);
				this.retrofitTutorialKey = string.Format("{0}_RetrofitButton", base.GetType());
				service2.AddKey(this.retrofitTutorialKey);
			}
		}
		// With a disabler, the scrap and sell refresh is delegated to it; the manual-refresh
		// callback set in OnBeginShow is ScrapSellButtonDisabler_OnRefresh.
		if (this.ScrapSellButtonDisabler != null)
		{
			this.ScrapSellButtonDisabler.Refresh();
		}
		else
		{
			this.RefreshScrapSellButtons();
		}
		// Applies the same own-selection rule as Refresh, but tolerates a missing handler or list,
		// and combines it with client-state readiness, so actions lock while the client state is
		// not ready.
		bool isOwnSelection = this.GuiGarrisonsHandler == null || this.GuiGarrisonsHandler.SelectedGarrisons == null || this.GuiGarrisonsHandler.SelectedGarrisons.Count <= 0 || this.GuiGarrisonsHandler.SelectedGarrisons[0].Empire == Gui.PlayerEmpire;
		this.ActionBanner.Enable = (Gui.GuiGameWindowService.IsCurrentClientStateReady() && isOwnSelection);
	}

	/// <summary>
	/// Only one of Scrap and Sell is visible: Sell when the trading service reports that the empire
	/// can sell ships, otherwise Scrap. Default tooltips are set first, and the chosen refresh then
	/// overwrites its own button's tooltip.
	/// </summary>
	private void RefreshScrapSellButtons()
	{
		this.SellButton.AgeTransform.AgeTooltip.Content = Gui.Localize("%FleetSellDescription");
		this.ScrapButton.AgeTransform.AgeTooltip.Content = Gui.Localize("%FleetScrapDescription");
		ITradingManagementService service = Services.GetService<ITradingManagementService>();
		Gui.AssertNotNull(service);
		if (service.CanSellShips(Gui.PlayerEmpire, null))
		{
			this.ScrapButton.Visible = false;
			this.SellButton.Visible = true;
			this.RefreshSellButton();
		}
		else
		{
			this.ScrapButton.Visible = true;
			this.SellButton.Visible = false;
			this.RefreshScrapButton();
		}
	}

	/// <summary>
	/// Table callback for each garrison; it needs an existing entry in selectedShipsPerGarrison,
	/// which AddSelectedGarrison creates when the handler announces the garrison. Items for other
	/// empires' ships are disabled and never shown as selected, while the player's own items mirror
	/// the stored selection.
	/// </summary>
	private void BindGarrisonPanel(AgeTransform tableItem, Garrison garrison, int index)
	{
		GarrisonPanel component = tableItem.GetComponent<GarrisonPanel>();
		if (component != null)
		{
			component.AgeTransform.ComputeExtents(0f, 0f);
			component.ShowHeroShip = this.ShowHeroShips;
			component.Bind(garrison, base.gameObject);
			component.Show();
			List<Ship> garrisonSelectedShips = this.selectedShipsPerGarrison[garrison];
			foreach (ShipItem panelShipItem in component.ShipTable.GetChildren<ShipItem>(true))
			{
				panelShipItem.AgeTransform.Enable = (panelShipItem.GuiShip != null && panelShipItem.GuiShip.Empire == Gui.PlayerEmpire);
				panelShipItem.SelectionToggle.State = (panelShipItem.GuiShip != null && panelShipItem.GuiShip.Empire == Gui.PlayerEmpire && garrisonSelectedShips.Contains(panelShipItem.GuiShip.Ship));
			}
		}
	}

	/// <summary>
	/// Unbinds and hides every garrison panel so that the children reused by Refresh start from an
	/// empty binding.
	/// </summary>
	private void UnbindGarrisonPanels()
	{
		List<GarrisonPanel> children = this.GarrisonPanelsTable.GetChildren<GarrisonPanel>(true);
		foreach (GarrisonPanel garrisonPanel in children)
		{
			garrisonPanel.Unbind();
			garrisonPanel.Hide(true);
		}
	}

	/// <summary>
	/// On first sight of a garrison, creates its empty list and subscribes to its ship changes; the
	/// key check keeps repeated adds from subscribing twice. All of its ships are then selected, so
	/// a newly selected garrison starts fully selected.
	/// </summary>
	private void AddSelectedGarrison(Garrison garrison)
	{
		if (!this.selectedShipsPerGarrison.ContainsKey(garrison))
		{
			this.selectedShipsPerGarrison.Add(garrison, new List<Ship>());
			garrison.OnShipCollectionChanged += new CollectionChangeEventHandler(this.Garrison_OnShipCollectionChanged);
		}
		for (int i = 0; i < garrison.Ships.Count; i++)
		{
			this.SelectShip(garrison.Ships[i], true);
		}
		this.Dirty = true;
	}

	/// <summary>
	/// Ships are deselected while the garrison's entry still exists, because SelectShip indexes
	/// into it; only then is the entry dropped and the subscription removed. The first panel still
	/// bound to this garrison is then unbound and its Dirty flag cleared.
	/// </summary>
	private void RemoveSelectedGarrison(Garrison garrison)
	{
		if (garrison.Ships != null)
		{
			for (int i = 0; i < garrison.Ships.Count; i++)
			{
				this.SelectShip(garrison.Ships[i], false);
			}
		}
		if (this.selectedShipsPerGarrison.ContainsKey(garrison))
		{
			garrison.OnShipCollectionChanged -= new CollectionChangeEventHandler(this.Garrison_OnShipCollectionChanged);
			this.selectedShipsPerGarrison.Remove(garrison);
		}
		List<GarrisonPanel> children = this.GarrisonPanelsTable.GetChildren<GarrisonPanel>(true);
		using (List<GarrisonPanel>.Enumerator enumerator = children.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				GarrisonPanel garrisonPanel = enumerator.Current;
				if (garrisonPanel.GuiGarrison != null && garrisonPanel.GuiGarrison.Garrison == garrison)
				{
					garrisonPanel.Unbind();
					garrisonPanel.Dirty = false;
					break;
				}
			}
		}
		this.Dirty = true;
	}

	/// <summary>
	/// Adds the ship without duplicates, or removes it, in the list of the ship's own garrison;
	/// removing a ship that is not in the list leaves it unchanged, since List.Remove just returns
	/// false.
	/// </summary>
	private void SelectShip(Ship ship, bool select)
	{
		if (select)
		{
			if (!this.selectedShipsPerGarrison[ship.Garrison].Contains(ship))
			{
				this.selectedShipsPerGarrison[ship.Garrison].Add(ship);
			}
		}
		else
		{
			this.selectedShipsPerGarrison[ship.Garrison].Remove(ship);
		}
		if (this.OnShipSelectionChanged != null)
		{
			this.OnShipSelectionChanged(this, new System.EventArgs());
		}
		this.Dirty = true;
	}

	/// <summary>
	/// Applies the flag to every ship in every selected garrison and to the hero ship.
	/// </summary>
	private void SelectAllShips(bool select)
	{
		List<Garrison> selectedGarrisons = this.GuiGarrisonsHandler.SelectedGarrisons;
		for (int i = 0; i < selectedGarrisons.Count; i++)
		{
			for (int j = 0; j < selectedGarrisons[i].Ships.Count; j++)
			{
				this.SelectShip(selectedGarrisons[i].Ships[j], select);
			}
		}
		if (this.FleetHeroPanel != null)
		{
			this.FleetHeroPanel.SelectHeroShip(select);
		}
		if (this.OnShipSelectionChanged != null)
		{
			this.OnShipSelectionChanged(this, new System.EventArgs());
		}
		this.Dirty = true;
	}

	/// <summary>
	/// Clears every garrison's list, then selects just this ship. A hero ship is added to no list
	/// because its selection stays in FleetHeroPanel, while a regular ship also deselects the hero.
	/// Example: garrison A has ships 1 and 2 selected and ship 3 in B is clicked; A becomes empty,
	/// B holds only 3, and the hero is deselected.
	/// </summary>
	private void SelectShipRadioMode(Ship ship)
	{
		foreach (KeyValuePair<Garrison, List<Ship>> garrisonSelection in this.selectedShipsPerGarrison)
		{
			garrisonSelection.Value.Clear();
		}
		if (ship as HeroShip == null)
		{
			this.selectedShipsPerGarrison[ship.Garrison].Add(ship);
			if (this.FleetHeroPanel != null)
			{
				this.FleetHeroPanel.SelectHeroShip(false);
			}
		}
		if (this.OnShipSelectionChanged != null)
		{
			this.OnShipSelectionChanged(this, new System.EventArgs());
		}
		this.Dirty = true;
	}

	/// <summary>
	/// Shows the juggernaut button instead of select-all when exactly one non-hero ship is
	/// selected, that ship is a juggernaut, and the button exists. Otherwise select-all is enabled
	/// if an unselected hero ship exists or any tracked garrison has fewer selected ships than it
	/// holds. Example: 3 of 4 ships selected enables it; 4 of 4 with no unselected hero disables
	/// it.
	/// </summary>
	private void RefreshSelectAllButton()
	{
		Ship ship = null;
		List<Ship> selectedShips = this.GetSelectedShips(false);
		if (selectedShips.Count == 1)
		{
			for (int i = 0; i < selectedShips.Count; i++)
			{
				if (selectedShips[i].ShipDesign.Role.Name == ShipRoleDefinition.ShipRoleJuggernaut)
				{
					ship = selectedShips[i];
				}
			}
		}
		if (ship != null && this.SpecializeJuggernautButton != null)
		{
			this.SelectAllButton.Visible = false;
			this.SpecializeJuggernautButton.Visible = true;
			JuggernautSpecializationModalWindow window = Gui.GuiService.GetWindow<JuggernautSpecializationModalWindow>(true);
			bool canSpecialize = false;
			List<FailureInfo> specializationFailureInfos = new List<FailureInfo>();
			// Specialization counts as available if any option can run now, or if its failures
			// include no technology failure, so only missing technology rules an option out; an
			// option blocked for any other reason still leaves the button enabled.
			foreach (GuiJuggernautSpecialization specialization in window.GuiSpecializations)
			{
				specializationFailureInfos.Clear();
				if (specialization.SpecializeJuggernautShipActionDefinition.CanBeExecuted(ship, specializationFailureInfos, null))
				{
					canSpecialize = true;
					break;
				}
				bool isBlockedByTechnology = false;
				foreach (FailureInfo specializationFailure in specializationFailureInfos)
				{
					if (specializationFailure.Flag == FailureInfo.TechnologyFlag)
					{
						isBlockedByTechnology = true;
					}
				}
				if (!isBlockedByTechnology)
				{
					canSpecialize = true;
					break;
				}
			}
			// Failure precedence: first no available specialization, then the juggernaut already
			// carrying the specializing tag; the button is enabled only when neither applies.
			StaticString failureFlag = null;
			if (!canSpecialize)
			{
				failureFlag = FailureFlags.NoJuggernautSpecializationAvailable;
			}
			else if (ship.GetTags().Contains(SpecializeJuggernautShipActionDefinition.SpecializingDescriptorName))
			{
				failureFlag = FailureFlags.JuggernautSpecializationAlreadyOngoing;
			}
			this.SpecializeJuggernautButton.Enable = (failureFlag == null);
			this.SpecializeJuggernautButton.AgeTransform.AgeTooltip.Content = Gui.FormatFailure(Gui.Localize("%FleetSpecializeJuggernautDescription"), (string)failureFlag, null, null, null, Gui.Rounding.None);
			// The juggernaut case ends here, leaving select-all hidden and its Enable unchanged.
			return;
		}
		this.SelectAllButton.Visible = true;
		if (this.SpecializeJuggernautButton != null)
		{
			this.SpecializeJuggernautButton.Visible = false;
		}
		if (this.FleetHeroPanel != null && this.FleetHeroPanel.HasHeroShip && !this.FleetHeroPanel.IsHeroShipSelected)
		{
			this.SelectAllButton.Enable = true;
			return;
		}
		foreach (KeyValuePair<Garrison, List<Ship>> garrisonSelection in this.selectedShipsPerGarrison)
		{
			if (garrisonSelection.Key.Ships != null && garrisonSelection.Value.Count < garrisonSelection.Key.Ships.Count)
			{
				this.SelectAllButton.Enable = true;
				return;
			}
		}
		this.SelectAllButton.Enable = false;
	}

	/// <summary>
	/// Create is enabled by DepartmentOfDefense.CanCreateFleet on the non-hero ships plus the hero
	/// when it is selected. A tutorial key is registered when any tracked garrison is a Hangar,
	/// whatever number of its ships are selected, and the button is visible and enabled; the key is
	/// removed once that condition fails.
	/// </summary>
	private void RefreshCreateButton()
	{
		FailureInfo failureInfo;
		List<Ship> selectedShips = this.GetSelectedShips(false);
		Hero hero = (this.FleetHeroPanel != null && this.FleetHeroPanel.IsHeroShipSelected) ? this.FleetHeroPanel.GuiHero.Hero : null;
		if (DepartmentOfDefense.CanCreateFleet(selectedShips, hero, out failureInfo))
		{
			this.CreateButton.Enable = true;
			this.CreateButton.AgeTransform.AgeTooltip.Content = "%FleetCreateFromShipsDescription";
		}
		else
		{
			this.CreateButton.Enable = false;
			this.CreateButton.AgeTransform.AgeTooltip.Content = Gui.FormatFailureInfo("%FleetCreateFromShipsDescription", failureInfo, Gui.Rounding.None);
		}
		bool hasHangarShipsSelected = false;
		using (Dictionary<Garrison, List<Ship>>.Enumerator enumerator = this.selectedShipsPerGarrison.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				KeyValuePair<Garrison, List<Ship>> garrisonSelection = enumerator.Current;
				if (garrisonSelection.Key is Hangar)
				{
					hasHangarShipsSelected = true;
					break;
				}
			}
		}
		if (hasHangarShipsSelected && this.CreateButton.Visible && this.CreateButton.Enable)
		{
			if (string.IsNullOrEmpty(this.createTutorialKey))
			{
				ITutorialManagementService service = Services.GetService<ITutorialManagementService>();
				Gui.AssertNotNull(service);
				this.createTutorialKey = string.Format("{0}_CreateFleetButton", base.GetType());
				service.AddKey(this.createTutorialKey);
				return;
			}
		}
		else if (!string.IsNullOrEmpty(this.createTutorialKey))
		{
			// Reached only when the hangar, visible and enabled condition fails; when the
			// condition holds and a key already exists, nothing changes.
			ITutorialManagementService service2 = Services.GetService<ITutorialManagementService>();
			Gui.AssertNotNull(service2);
			service2.RemoveKey(this.createTutorialKey);
			this.createTutorialKey = null;
		}
	}

	private void RefreshRepairButton()
	{
	}

	/// <summary>
	/// Sums scrap value and manpower stock over the selection, hero included, for the tooltip.
	/// Ships are checked in selection order, and the first one failing CanScrapShip disables the
	/// button with its failure; an empty selection disables it with NoShipsSelected. Example: ships
	/// worth 30 and 45 show 75.
	/// </summary>
	private void RefreshScrapButton()
	{
		FailureInfo failureInfo;
		List<Ship> selectedShips = this.GetSelectedShips(true);
		float scrapValue = 0f;
		for (int i = 0; i < selectedShips.Count; i++)
		{
			scrapValue += DepartmentOfTheTreasury.GetScrapValue(Gui.PlayerEmpire, selectedShips[i]);
		}
		float totalManpower = 0f;
		foreach (Ship selectedShip in selectedShips)
		{
			totalManpower += selectedShip.GetPropertyValue(SimulationProperties.Ship.ShipManpowerStock);
		}
		for (int j = 0; j < selectedShips.Count; j++)
		{
			if (!DepartmentOfDefense.CanScrapShip(selectedShips[j], out failureInfo))
			{
				this.ScrapButton.Enable = false;
				// FormatFailureInfo's result is used as a format string, with the scrap value and
				// manpower passed as arguments 0 and 1.
				this.ScrapButton.AgeTransform.AgeTooltip.Content = string.Format(Gui.FormatFailureInfo("%FleetScrapDescription", failureInfo, Gui.Rounding.None), scrapValue.ToString(0, false, false), totalManpower.ToString(0, false, false));
				return;
			}
		}
		if (selectedShips.Count > 0)
		{
			this.ScrapButton.Enable = true;
			this.ScrapButton.AgeTransform.AgeTooltip.Content = Gui.Localize("%FleetScrapDescription", new object[] { scrapValue.ToString(0, false, false), totalManpower.ToString(0, false, false) });
			return;
		}
		this.ScrapButton.Enable = false;
		this.ScrapButton.AgeTransform.AgeTooltip.Content = Gui.FormatFailure(Gui.Localize("%FleetScrapDescription", new object[] { scrapValue.ToString(0, false, false), totalManpower.ToString(0, false, false) }), (string)FailureFlags.NoShipsSelected, null, null, null, Gui.Rounding.None);
	}

	/// <summary>
	/// Works like the scrap refresh, but excludes the hero ship and prices the selection through
	/// the trading service: the ships' tradable value is turned into a sellout price in empire
	/// money. Eligibility uses the same CanScrapShip check.
	/// </summary>
	private void RefreshSellButton()
	{
		ITradingManagementService service = Services.GetService<ITradingManagementService>();
		Gui.AssertNotNull(service);
		List<Ship> selectedShips = this.GetSelectedShips(false);
		float tradableShipsValue = service.GetTradableShipsValue(selectedShips);
		float tradablePrice = service.GetTradablePrice(TradableTransactionType.Sellout, DepartmentOfTheTreasury.Resources.EmpireMoney, Gui.PlayerEmpire, tradableShipsValue);
		for (int i = 0; i < selectedShips.Count; i++)
		{
			FailureInfo failureInfo;
			if (!DepartmentOfDefense.CanScrapShip(selectedShips[i], out failureInfo))
			{
				this.SellButton.Enable = false;
				this.SellButton.AgeTransform.AgeTooltip.Content = string.Format(Gui.FormatFailureInfo("%FleetSellDescription", failureInfo, Gui.Rounding.None), tradablePrice.ToString(0, false, false));
				return;
			}
		}
		if (selectedShips.Count > 0)
		{
			this.SellButton.Enable = true;
			this.SellButton.AgeTransform.AgeTooltip.Content = Gui.Localize("%FleetSellDescription", new object[] { tradablePrice.ToString(0, false, false) });
			return;
		}
		this.SellButton.Enable = false;
		this.SellButton.AgeTransform.AgeTooltip.Content = Gui.FormatFailure(Gui.Localize("%FleetSellDescription", new object[] { tradablePrice.ToString(0, false, false) }), (string)FailureFlags.NoShipsSelected, null, null, null, Gui.Rounding.None);
	}

	/// <summary>
	/// Ignored while a drag is in progress. Shift selects a contiguous run in tracked-garrison
	/// order, between the anchor and this ship, and deselects everything else; control sets this
	/// ship to its toggle's state; a plain click selects only this ship. Non-shift clicks on
	/// regular ships move the anchor.
	/// </summary>
	private void OnToggleShipItem(ShipItem shipItem)
	{
		if (this.GuiGarrisonsHandler.IsDragInProgress())
		{
			return;
		}
		if (Input.IsShiftKeyDown())
		{
			// With no valid anchor the range is open from the first ship and closes at the clicked
			// one. Example: ships A B C D with no anchor; shift-clicking C selects A, B and C.
			bool isInRange = !this.lastClickedShipGUID.IsValid;
			foreach (Garrison selectedGarrison in this.selectedShipsPerGarrison.Keys)
			{
				for (int i = 0; i < selectedGarrison.Ships.Count; i++)
				{
					Ship ship = selectedGarrison.Ships[i];
					bool openedRangeHere = false;
					if (!isInRange)
					{
						if (ship.GUID == this.lastClickedShipGUID || ship == shipItem.GuiShip.Ship)
						{
							isInRange = true;
							openedRangeHere = true;
						}
					}
					this.SelectShip(ship, isInRange);
					// Closing the range: the other endpoint is still selected and turns the flag
					// off for following ships; openedRangeHere stops the opening ship from closing the range
					// at once. Example: ships A B C D, last click B, shift-click D selects B, C
					// and D.
					if (!openedRangeHere && isInRange)
					{
						if (ship.GUID == this.lastClickedShipGUID || ship == shipItem.GuiShip.Ship)
						{
							isInRange = false;
						}
					}
				}
			}
			// Shift clicks return before the anchor update, so repeated shift clicks all extend
			// from the same anchor.
			return;
		}
		if (Input.IsControlKeyDown())
		{
			this.SelectShip(shipItem.GuiShip.Ship, shipItem.SelectionToggle.State);
		}
		else
		{
			this.SelectShipRadioMode(shipItem.GuiShip.Ship);
		}
		// Hero ships never become the shift anchor.
		if (shipItem.GuiShip.Ship as HeroShip == null)
		{
			this.lastClickedShipGUID = shipItem.GuiShip.Ship.GUID;
		}
	}

	/// <summary>
	/// Dims every selected ship item to half alpha while dragging, then passes the drag to the
	/// garrisons handler; OnDragCompleted restores alpha on the items that are still toggled on.
	/// </summary>
	private void OnDragStarted(ShipItem shipItemDragInitiator)
	{
		List<GarrisonPanel> children = this.GarrisonPanelsTable.GetChildren<GarrisonPanel>(true);
		foreach (GarrisonPanel garrisonPanel in children)
		{
			foreach (ShipItem panelShipItem in garrisonPanel.ShipTable.GetChildren<ShipItem>(true))
			{
				if (panelShipItem.SelectionToggle.State)
				{
					panelShipItem.AgeTransform.Alpha = 0.5f;
				}
			}
		}
		if (this.GuiGarrisonsHandler != null)
		{
			this.GuiGarrisonsHandler.OnDragStarted(shipItemDragInitiator);
		}
	}

	/// <summary>
	/// Alpha is restored while toggle states still reflect the dragged selection; after the handler
	/// finishes the drag, the whole selection, hero included, is cleared.
	/// </summary>
	private void OnDragCompleted(ShipItem shipItemDragInitiator)
	{
		List<GarrisonPanel> children = this.GarrisonPanelsTable.GetChildren<GarrisonPanel>(true);
		foreach (GarrisonPanel garrisonPanel in children)
		{
			foreach (ShipItem panelShipItem in garrisonPanel.ShipTable.GetChildren<ShipItem>(true))
			{
				if (panelShipItem.SelectionToggle.State)
				{
					panelShipItem.AgeTransform.Alpha = 1f;
				}
			}
		}
		if (this.GuiGarrisonsHandler != null)
		{
			this.GuiGarrisonsHandler.OnDragCompleted();
		}
		this.SelectAllShips(false);
		this.Dirty = true;
	}

	private void OnSelectAllCb(GameObject obj = null)
	{
		this.SelectAllShips(true);
	}

	/// <summary>
	/// Binds the juggernaut modal to the first selected juggernaut and asserts that one exists; the
	/// button is visible only when exactly one juggernaut is selected.
	/// </summary>
	private void OnSpecializeJuggernautCb(GameObject obj = null)
	{
		JuggernautSpecializationModalWindow window = Gui.GuiService.GetWindow<JuggernautSpecializationModalWindow>(true);
		Gui.AssertNotNull(window);
		Ship selectedJuggernaut = this.GetSelectedJuggernaut();
		Gui.AssertNotNull(selectedJuggernaut);
		window.Bind(selectedJuggernaut);
		Gui.GuiService.ShowWindow(window, false);
	}

	/// <summary>
	/// Rechecks CanCreateFleet at click time, so the click acts on the current selection rather
	/// than on the last refreshed Enable state.
	/// </summary>
	private void OnCreateCb(GameObject obj = null)
	{
		List<Ship> selectedShips = this.GetSelectedShips(false);
		Hero hero = (this.FleetHeroPanel != null && this.FleetHeroPanel.IsHeroShipSelected) ? this.FleetHeroPanel.GuiHero.Hero : null;
		FailureInfo failureInfo;
		if (DepartmentOfDefense.CanCreateFleet(selectedShips, hero, out failureInfo))
		{
			this.GuiGarrisonsHandler.CreateFleet(selectedShips, hero);
		}
	}

	/// <summary>
	/// Builds a repair order from the GUIDs of the selected ships plus the hero ship, if selected,
	/// and posts it through the player's client controller; OnOrderProcessed refreshes the buttons
	/// when the ticket is raised.
	/// </summary>
	private void OnRepairCb(GameObject obj = null)
	{
		List<Ship> selectedShips = this.GetSelectedShips(false);
		if (this.FleetHeroPanel != null && this.FleetHeroPanel.IsHeroShipSelected)
		{
			selectedShips.Add(this.FleetHeroPanel.HeroGuiShip.Ship);
		}
		GameEntityGUID[] shipGuids = new GameEntityGUID[selectedShips.Count];
		for (int i = 0; i < shipGuids.Length; i++)
		{
			shipGuids[i] = selectedShips[i].GUID;
		}
		Order order = new OrderRepairShips(Gui.PlayerEmpire.Index, shipGuids);
		Ticket ticket;
		Gui.PlayerEmpire.PlayerControllers.Client.PostOrder(order, out ticket, new System.EventHandler<TicketRaisedEventArgs>(this.OnOrderProcessed));
	}

	/// <summary>
	/// Posts the selected non-hero ship objects, rather than GUIDs, in a retrofit order, with the
	/// same completion callback as repair.
	/// </summary>
	private void OnRetrofitCb(GameObject obj = null)
	{
		List<Ship> selectedShips = this.GetSelectedShips(false);
		Order order = new OrderRetrofitShips(Gui.PlayerEmpire.Index, selectedShips);
		Ticket ticket;
		Gui.PlayerEmpire.PlayerControllers.Client.PostOrder(order, out ticket, new System.EventHandler<TicketRaisedEventArgs>(this.OnOrderProcessed));
	}

	private void OnOrderProcessed(object sender, TicketRaisedEventArgs e)
	{
		if (this.ActionBanner.Visible)
		{
			this.RefreshButtons();
		}
	}

	/// <summary>
	/// The confirmation text stays a key unless removing these ships cancels invisibility; then
	/// both keys are localized and joined with a blank line. The answer goes to
	/// OnScrapConfirmation.
	/// </summary>
	private void OnScrapCb(GameObject obj = null)
	{
		string content = "%ShipsManagementScrapConfirmDescription";
		List<Ship> selectedShips = this.GetSelectedShips(false);
		if (FleetsScreen.CheckIfRemovingShipsCausesInvisibilityCancelation(selectedShips, null))
		{
			content = Gui.Localize("%ShipsManagementOperationWillCancelInvisibility") + "\n\n" + Gui.Localize(content);
		}
		Gui.GuiService.ShowMessage(content, MessageBoxType.IMPORTANT, new MessageBoxResultEventArgs.EventHandler(this.OnScrapConfirmation), "%MessageBoxConfirmationTitle", "%MessageBoxValidateTitle", "%MessageBoxCancelTitle", null);
	}

	private void OnSellCb(GameObject obj = null)
	{
		string content = "%ShipsManagementSellConfirmDescription";
		List<Ship> selectedShips = this.GetSelectedShips(false);
		if (FleetsScreen.CheckIfRemovingShipsCausesInvisibilityCancelation(selectedShips, null))
		{
			content = Gui.Localize("%ShipsManagementOperationWillCancelInvisibility") + "\n\n" + Gui.Localize(content);
		}
		Gui.GuiService.ShowMessage(content, MessageBoxType.IMPORTANT, new MessageBoxResultEventArgs.EventHandler(this.OnSellConfirmation), "%MessageBoxConfirmationTitle", "%MessageBoxValidateTitle", "%MessageBoxCancelTitle", null);
	}

	/// <summary>
	/// On Ok, the selection is re-read and filtered by CanScrapShip, so ships that became
	/// ineligible while the box was open are skipped; nothing is sent if none remain.
	/// </summary>
	private void OnScrapConfirmation(object sender, MessageBoxResultEventArgs e)
	{
		if (e.Result == MessageBoxResult.Ok)
		{
			List<Ship> selectedShips = this.GetSelectedShips(false);
			FailureInfo failureInfo;
			List<Ship> scrappableShips = new List<Ship>();
			for (int i = 0; i < selectedShips.Count; i++)
			{
				if (DepartmentOfDefense.CanScrapShip(selectedShips[i], out failureInfo))
				{
					scrappableShips.Add(selectedShips[i]);
				}
			}
			if (scrappableShips.Count > 0)
			{
				this.GuiGarrisonsHandler.ScrapShips(scrappableShips);
			}
		}
	}

	/// <summary>
	/// Applies the same re-read and CanScrapShip filtering as the scrap confirmation, then sells
	/// through the handler.
	/// </summary>
	private void OnSellConfirmation(object sender, MessageBoxResultEventArgs e)
	{
		if (e.Result == MessageBoxResult.Ok)
		{
			List<Ship> selectedShips = this.GetSelectedShips(false);
			FailureInfo failureInfo;
			List<Ship> sellableShips = new List<Ship>();
			for (int i = 0; i < selectedShips.Count; i++)
			{
				if (DepartmentOfDefense.CanScrapShip(selectedShips[i], out failureInfo))
				{
					sellableShips.Add(selectedShips[i]);
				}
			}
			if (sellableShips.Count > 0)
			{
				this.GuiGarrisonsHandler.SellShips(sellableShips);
			}
		}
	}

	/// <summary>
	/// Elements that are not garrisons are ignored. Add and Remove keep selectedShipsPerGarrison in
	/// step with the handler, other actions only mark the panel dirty, and any handled change
	/// resets the shift anchor.
	/// </summary>
	private void GuiGarrisonsHandler_SelectedGarrisonsCollectionChanged(object sender, CollectionChangeEventArgs e)
	{
		Garrison garrison = e.Element as Garrison;
		if (garrison == null)
		{
			return;
		}
		if (e.Action == CollectionChangeAction.Add)
		{
			this.AddSelectedGarrison(garrison);
		}
		else if (e.Action == CollectionChangeAction.Remove)
		{
			this.RemoveSelectedGarrison(garrison);
		}
		else
		{
			Gui.LogError("What should we do here?");
			this.Dirty = true;
		}
		this.lastClickedShipGUID = GameEntityGUID.Zero;
	}

	/// <summary>
	/// Drops a removed ship from its garrison's selection so GetSelectedShips stops returning it;
	/// added ships are not selected automatically. Every change is forwarded as
	/// OnShipCollectionChanged.
	/// </summary>
	private void Garrison_OnShipCollectionChanged(object sender, CollectionChangeEventArgs e)
	{
		if (e.Action == CollectionChangeAction.Remove)
		{
			Garrison garrison = sender as Garrison;
			Ship ship = e.Element as Ship;
			if (garrison != null && ship != null && this.selectedShipsPerGarrison.ContainsKey(garrison))
			{
				this.selectedShipsPerGarrison[garrison].Remove(ship);
			}
		}
		if (this.OnShipCollectionChanged != null)
		{
			this.OnShipCollectionChanged(this, new System.EventArgs());
		}
		this.Dirty = true;
	}

	private void Ship_Refreshed(object sender)
	{
		this.Dirty = true;
	}

	private void FleetHeroPanel_OnShipRefreshed()
	{
		this.Ship_Refreshed(null);
	}

	/// <summary>
	/// A plain click that leaves the hero selected makes it the only selection; with control or
	/// shift held, the hero toggle is kept alongside the existing selection.
	/// </summary>
	private void FleetHeroPanel_OnHeroShipToggled(ShipItem item)
	{
		if (this.GuiGarrisonsHandler.IsDragInProgress())
		{
			return;
		}
		if (this.FleetHeroPanel != null && this.FleetHeroPanel.IsHeroShipSelected && !Input.IsControlKeyDown() && !Input.IsShiftKeyDown())
		{
			this.SelectShipRadioMode(this.FleetHeroPanel.HeroGuiShip.Ship);
		}
		this.Dirty = true;
	}

	/// <summary>
	/// Refreshes both buttons first, so the tutorial target processes each one after its Enable and
	/// tooltip are set.
	/// </summary>
	private void ScrapSellButtonDisabler_OnRefresh(IGuiTutorialDisablerTarget target)
	{
		this.RefreshScrapSellButtons();
		target.ApplyTargetProcess(this.ScrapButton.AgeTransform, this.ScrapButton.AgeTransform.AgeTooltip);
		target.ApplyTargetProcess(this.SellButton.AgeTransform, this.SellButton.AgeTransform.AgeTooltip);
	}

	/// <summary>
	/// Only entering the main turn state or the finished-and-locked state marks the panel dirty,
	/// which re-runs the enabling that depends on IsCurrentClientStateReady.
	/// </summary>
	private void EndTurnService_GameClientStateChange(object sender, GameClientStateChangeEventArgs e)
	{
		if (e.GameClientStateType == typeof(GameClientState_Turn_FinishedAndLocked) || e.GameClientStateType == typeof(GameClientState_Turn_Main))
		{
			this.Dirty = true;
		}
	}

	/// <summary>
	/// Feeds cost formatting with a fixed title key and a cost array, plus fixed defaults: buyout
	/// modifier 1, no current stocks, no cost reductions and an empty full title. The cost list is
	/// copied into an array when the object is built.
	/// </summary>
	private class RetrofitTooltipData : ICostProvider, IFinalCostsProvider, ITitleProvider
	{
		public ICost[] Costs { get; private set; }

		public string Title
		{
			get
			{
				return "%FleetRetrofitDescription";
			}
		}

		public float BuyoutCostModifier
		{
			get
			{
				return 1f;
			}
		}

		public IStock[] CurrentStocks
		{
			get
			{
				return null;
			}
		}

		public CostReduction[] CostReductions
		{
			get
			{
				return null;
			}
		}

		public RetrofitTooltipData(List<ICost> costs)
		{
			this.Costs = costs.ToArray();
		}

		public string GetFinalCostsString(ICostResolutionContext costResolutionContext)
		{
			// Formats this object's own costs with a cost modifier of 1.
			return Gui.FormatCosts(this, costResolutionContext, null, null, 1f, null, Gui.Rounding.None);
		}

		public string GetFullTitle(AgePrimitiveLabel label, bool wordWrap = false)
		{
			return string.Empty;
		}
	}
	#endregion
}
