/*
 * Lists the constructibles that can be chosen for a planet and sends the player's choice as an
 * order. BindPlanet picks the source and the category from the mode. The source is either the
 * player's colonized planet, read through its DepartmentOfIndustry, or a fleet's ongoing
 * terraformation or anomaly reduction action, read through the action definition. Refresh rebuilds
 * the list, fills one table row per entry and resizes the animated frame. A click either queues a
 * construction or posts an entity action order. Planet, construction and ticket events, and a
 * confirmed queue, ask Client to close the panel through a SendMessage call. OnEndHide drops every
 * binding.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class PlanetConstructiblePanel : GuiPanel
{
	public enum ConstructionMode
	{
		Improvements,
		Anomalies,
		Terraformation
	}

	public AgeTransform PanelAnimator;

	public AgeTransform TitleGroup;

	public AgeTransform ConstructibleTable;

	public Transform ConstructiblePrefab;

	public AgePrimitiveLabel TitleLabel;

	public bool AutoTruncateConstructibleItemTitle;

	/// <summary>
	/// Refilled by BuildGuiConstructibles on each Refresh; table rows are bound to its entries in
	/// order.
	/// </summary>
	private List<IGuiConstructible> availableGuiConstructibles = new List<IGuiConstructible>();

	private Planet privatePlanet;

	private DepartmentOfIndustry privateDepartmentOfIndustry;

	/// <summary>
	/// Set from Mode by BindPlanet. OnClickConstructibleItem also compares it against pending
	/// constructions.
	/// </summary>
	private StaticString constructibleCategory;

	/// <summary>
	/// A one-element array that wraps constructibleCategory for the GetAvailableConstructibles
	/// query.
	/// </summary>
	private StaticString[] constructibleCategories;

	/// <summary>
	/// Holds the clicked item while the confirmation box is open, so OnConfirmCancelConstruction
	/// can queue it.
	/// </summary>
	private StarSystemConstructibleItem selectedConstructibleItem;

	private IEndTurnService privateEndTurnService;

	public ConstructionMode Mode
	{
		get;
		private set;
	}

	/// <summary>
	/// Receives the "OnCloseConstructiblePanel" message from every closing path, so it must be set
	/// before any of the handlers can fire.
	/// </summary>
	public GameObject Client
	{
		get;
		set;
	}

	public ColonizedPlanet ColonizedPlanet
	{
		get;
		private set;
	}

	public IOngoingFleetActionProvider OngoingFleetActionProvider
	{
		get;
		private set;
	}

	/// <summary>
	/// The setter moves the OnColonizedPlanetChanged subscription from the old planet to the new
	/// one. Assigning null, as UnbindPlanet does, only unsubscribes.
	/// </summary>
	public Planet Planet
	{
		get
		{
			return this.privatePlanet;
		}
		private set
		{
			if (this.privatePlanet != null)
			{
				this.privatePlanet.OnColonizedPlanetChanged -= new EventHandler<ColonizedPlanetChangedArgs>(this.Planet_OnColonizedPlanetChanged);
			}
			this.privatePlanet = value;
			if (this.privatePlanet != null)
			{
				this.privatePlanet.OnColonizedPlanetChanged += new EventHandler<ColonizedPlanetChangedArgs>(this.Planet_OnColonizedPlanetChanged);
			}
		}
	}

	/// <summary>
	/// Set only by the fleet overload of BindPlanet. A non-null value selects the terraformation
	/// branches in BuildGuiConstructibles and OnClickConstructibleItem.
	/// </summary>
	private InitiateTerraformationEmpireActionFleetActionDefinition TerraformationActionDefinition
	{
		get;
		set;
	}

	/// <summary>
	/// Set only by the fleet overload in Anomalies mode. The fleet branches test the terraformation
	/// definition first, so this one is used only when that one is null.
	/// </summary>
	private InitiateAnomalyReductionEmpireActionFleetActionDefinition AnomalyReductionActionDefinition
	{
		get;
		set;
	}

	/// <summary>
	/// The setter moves construction-change subscriptions for three definition types from the old
	/// department to the new one. Any such change closes the panel.
	/// </summary>
	private DepartmentOfIndustry DepartmentOfIndustry
	{
		get
		{
			return this.privateDepartmentOfIndustry;
		}
		set
		{
			if (this.privateDepartmentOfIndustry != null)
			{
				this.privateDepartmentOfIndustry.RemoveConstructionChangeEventHandler<PlanetImprovementDefinition>(new DepartmentOfIndustry.ConstructionChangeEventHandler(this.DepartmentOfIndustry_ConstructionChange));
				this.privateDepartmentOfIndustry.RemoveConstructionChangeEventHandler<PlanetActionImprovementDefinition>(new DepartmentOfIndustry.ConstructionChangeEventHandler(this.DepartmentOfIndustry_ConstructionChange));
				this.privateDepartmentOfIndustry.RemoveConstructionChangeEventHandler<PlanetTerraformationDefinition>(new DepartmentOfIndustry.ConstructionChangeEventHandler(this.DepartmentOfIndustry_ConstructionChange));
			}
			this.privateDepartmentOfIndustry = value;
			if (this.privateDepartmentOfIndustry != null)
			{
				this.privateDepartmentOfIndustry.AddConstructionChangeEventHandler<PlanetImprovementDefinition>(new DepartmentOfIndustry.ConstructionChangeEventHandler(this.DepartmentOfIndustry_ConstructionChange));
				this.privateDepartmentOfIndustry.AddConstructionChangeEventHandler<PlanetActionImprovementDefinition>(new DepartmentOfIndustry.ConstructionChangeEventHandler(this.DepartmentOfIndustry_ConstructionChange));
				this.privateDepartmentOfIndustry.AddConstructionChangeEventHandler<PlanetTerraformationDefinition>(new DepartmentOfIndustry.ConstructionChangeEventHandler(this.DepartmentOfIndustry_ConstructionChange));
			}
		}
	}

	/// <summary>
	/// The setter moves the GameClientStateChange subscription. OnBeginShow sets it and OnEndHide
	/// clears it, so state changes mark the panel dirty only while it is shown.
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
				this.privateEndTurnService.GameClientStateChange -= new EventHandler<GameClientStateChangeEventArgs>(this.EndTurnService_GameClientStateChange);
			}
			this.privateEndTurnService = value;
			if (this.privateEndTurnService != null)
			{
				this.privateEndTurnService.GameClientStateChange += new EventHandler<GameClientStateChangeEventArgs>(this.EndTurnService_GameClientStateChange);
			}
		}
	}

	public PlanetConstructiblePanel()
	{
	}

	/// <summary>
	/// Binds to a planet colonized by the player's own empire, as the asserts require. The title
	/// key is built from the mode name, for example Improvements gives
	/// "%PlanetConstructiblePanelImprovementsTitle". The fleet action definitions are not touched
	/// here; UnbindPlanet clears them when the panel hides.
	/// </summary>
	public void BindPlanet(Planet planet, ConstructionMode constructionMode)
	{
		this.Planet = planet;
		Gui.AssertNotNull(this.Planet);
		this.ColonizedPlanet = this.Planet.ColonizedPlanet;
		Gui.AssertNotNull(this.ColonizedPlanet);
		Gui.AssertNotNull(this.ColonizedPlanet.Empire);
		Gui.Assert(this.ColonizedPlanet.Empire == Gui.PlayerEmpire);
		this.TitleLabel.Text = string.Concat("%PlanetConstructiblePanel", constructionMode.ToString(), "Title");
		this.DepartmentOfIndustry = this.ColonizedPlanet.Empire.GetAgency<DepartmentOfIndustry>();
		this.Mode = constructionMode;
		if (this.Mode == ConstructionMode.Improvements)
		{
			this.constructibleCategory = PlanetImprovementDefinition.ReadOnlyCategory;
		}
		else if (this.Mode == ConstructionMode.Anomalies)
		{
			this.constructibleCategory = AnomalyReductionDefinition.ReadOnlyCategory;
		}
		else if (this.Mode == ConstructionMode.Terraformation)
		{
			this.constructibleCategory = PlanetTerraformationDefinition.ReadOnlyCategory;
		}
		this.constructibleCategories = new StaticString[] { this.constructibleCategory };
	}

	/// <summary>
	/// Binds to a fleet's ongoing action. ColonizedPlanet and DepartmentOfIndustry are not set, so
	/// the later branches follow the fleet. For example, Terraformation mode gives the title key
	/// "%PlanetConstructiblePanelTerraformationFromFleetTitle" and reads the terraformation action
	/// definition from the provider.
	/// </summary>
	public void BindPlanet(IOngoingFleetActionProvider ongoingFleetActionProvider, Planet planet, ConstructionMode constructionMode)
	{
		Gui.AssertNotNull(planet);
		Gui.AssertNotNull(ongoingFleetActionProvider);
		this.TitleLabel.Text = string.Concat("%PlanetConstructiblePanel", constructionMode.ToString(), "FromFleetTitle");
		this.Planet = planet;
		this.OngoingFleetActionProvider = ongoingFleetActionProvider;
		this.Mode = constructionMode;
		if (this.Mode == ConstructionMode.Improvements)
		{
			this.constructibleCategory = PlanetImprovementDefinition.ReadOnlyCategory;
		}
		else if (this.Mode == ConstructionMode.Anomalies)
		{
			this.constructibleCategory = AnomalyReductionDefinition.ReadOnlyCategory;
			this.AnomalyReductionActionDefinition = this.OngoingFleetActionProvider.GetFleetActionDefinition<InitiateAnomalyReductionEmpireActionFleetActionDefinition>();
		}
		else if (this.Mode == ConstructionMode.Terraformation)
		{
			this.constructibleCategory = PlanetTerraformationDefinition.ReadOnlyCategory;
			this.TerraformationActionDefinition = this.OngoingFleetActionProvider.GetFleetActionDefinition<InitiateTerraformationEmpireActionFleetActionDefinition>();
		}
		this.constructibleCategories = new StaticString[] { this.constructibleCategory };
	}

	/// <summary>
	/// Rows are unbound before the references are cleared. Nulling DepartmentOfIndustry and Planet
	/// goes through their setters, which also unsubscribes those events.
	/// </summary>
	public void UnbindPlanet()
	{
		foreach (StarSystemConstructibleItem constructibleItem in this.ConstructibleTable.GetChildren<StarSystemConstructibleItem>(true))
		{
			constructibleItem.Unbind();
		}
		this.DepartmentOfIndustry = null;
		this.OngoingFleetActionProvider = null;
		this.TerraformationActionDefinition = null;
		this.AnomalyReductionActionDefinition = null;
		this.ColonizedPlanet = null;
		this.Planet = null;
		this.selectedConstructibleItem = null;
	}

	/// <summary>
	/// The source is tried in a fixed priority: the colonized planet first, then the terraformation
	/// fleet, then the anomaly reduction fleet. The list is cleared first, so the table comes out
	/// empty when the fleet is no longer found.
	/// </summary>
	private void BuildGuiConstructibles()
	{
		this.availableGuiConstructibles.Clear();
		if (this.ColonizedPlanet != null)
		{
			Gui.AssertNotNull(this.ColonizedPlanet.Empire);
			// Constructibles are queried only for the bound category, passing the Discard flag.
			IEnumerable<IConstructible> availableConstructibles = this.DepartmentOfIndustry.GetAvailableConstructibles(this.ColonizedPlanet, this.constructibleCategories, new string[] { ConstructionFlags.Discard });
			foreach (IConstructible availableConstructible in availableConstructibles)
			{
				this.availableGuiConstructibles.Add(Gui.GuiWrapperProviderService.InstantiateIGuiConstructible(availableConstructible));
			}
		}
		else if (this.TerraformationActionDefinition != null && this.OngoingFleetActionProvider != null)
		{
			Fleet terraformationFleet = this.OngoingFleetActionProvider.GetFleetForActionDefinition(this.TerraformationActionDefinition);
			if (terraformationFleet == null)
			{
				return;
			}
			IEnumerable<IConstructible> constructibles = this.TerraformationActionDefinition.GetAvailableConstructibles(terraformationFleet, this.Planet);
			foreach (IConstructible constructible in constructibles)
			{
				this.availableGuiConstructibles.Add(Gui.GuiWrapperProviderService.InstantiateIGuiConstructible(constructible));
			}
		}
		else if (this.AnomalyReductionActionDefinition != null && this.OngoingFleetActionProvider != null)
		{
			Fleet fleet = this.OngoingFleetActionProvider.GetFleetForActionDefinition(this.AnomalyReductionActionDefinition);
			if (fleet == null)
			{
				return;
			}
			IEnumerable<IConstructible> anomalyReductionConstructibles = this.AnomalyReductionActionDefinition.GetAvailableConstructibles(fleet, this.Planet);
			foreach (IConstructible anomalyReductionConstructible in anomalyReductionConstructibles)
			{
				this.availableGuiConstructibles.Add(Gui.GuiWrapperProviderService.InstantiateIGuiConstructible(anomalyReductionConstructible));
			}
		}
	}

	protected override void OnBeginHide(bool instant)
	{
		// The animator's modifiers start with false here, where OnBeginShow passes true.
		this.PanelAnimator.StartAllModifiers(false, false);
		base.OnBeginHide(instant);
		Gui.PlaySound(3182103545u);
	}

	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);
		// Subscribed when shown and released in OnEndHide.
		this.EndTurnService = Services.GetService<IEndTurnService>();
		this.PanelAnimator.StartAllModifiers(true, false);
	}

	protected override void OnEndHide()
	{
		this.EndTurnService = null;
		// The panel forgets its planet whenever it finishes hiding, so each new show needs a fresh
		// BindPlanet call.
		this.UnbindPlanet();
		base.OnEndHide();
	}

	protected override void Refresh()
	{
		base.Refresh();
		// At least one source must be bound; otherwise the error is logged and the table is left
		// as it is.
		if (this.ColonizedPlanet == null && this.TerraformationActionDefinition == null && this.AnomalyReductionActionDefinition == null)
		{
			Gui.LogError("Trying to refresh PlanetConstructiblePanel without any ColonizedPlanet nor EntityActionDefinition");
			return;
		}
		// Old rows are unbound before the list is rebuilt, so a reused row does not keep its
		// previous constructible.
		foreach (AgeTransform child in this.ConstructibleTable.Children)
		{
			StarSystemConstructibleItem component = child.GetComponent<StarSystemConstructibleItem>();
			if (null == component)
			{
				continue;
			}
			component.Unbind();
		}
		this.BuildGuiConstructibles();
		// Ensures the table has at least as many rows as entries, making them from
		// ConstructiblePrefab with the name "Item".
		this.ConstructibleTable.ReserveChildren(this.availableGuiConstructibles.Count, this.ConstructiblePrefab, "Item");
		this.ConstructibleTable.RefreshChildrenIList<IGuiConstructible>(this.availableGuiConstructibles, new AgeTransform.RefreshTableItem<IGuiConstructible>(this.RefreshConstructibleItem));
		this.ConstructibleTable.ArrangeChildren(false);
		// Rows can be clicked only while the client state is ready. The GameClientStateChange
		// handler marks the panel dirty so this is checked again.
		this.ConstructibleTable.Enable = Gui.GuiGameWindowService.IsCurrentClientStateReady();
		// The table sits one unit under the title, and the frame height is the title, a gap, the
		// table and a gap. For example, title 30 and table 200 give Y 31 and height 232.
		this.ConstructibleTable.Y = this.TitleGroup.Height + 1f;
		this.PanelAnimator.Height = this.TitleGroup.Height + 1f + this.ConstructibleTable.Height + 1f;
		// The first modifier's value 0 is overwritten with the new height, so the show and hide
		// animation matches the current content.
		AgeModifierItem heightModifier = this.PanelAnimator.AgeFirstModifierSet.ModifierItems[0];
		heightModifier.SetValue(0, this.PanelAnimator.Height);
		base.AgeTransform.Height = this.PanelAnimator.Height;
	}

	private void RefreshConstructibleItem(AgeTransform tableitem, IGuiConstructible guiConstructible, int index)
	{
		StarSystemConstructibleItem component = tableitem.GetComponent<StarSystemConstructibleItem>();
		if (component != null)
		{
			// Each row takes the panel's width.
			component.AgeTransform.Width = base.AgeTransform.Width;
			Fleet terraformationFleet = null;
			Fleet anomalyReductionFleet = null;
			if (this.OngoingFleetActionProvider != null)
			{
				terraformationFleet = this.OngoingFleetActionProvider.GetFleetForActionDefinition(this.TerraformationActionDefinition);
				anomalyReductionFleet = this.OngoingFleetActionProvider.GetFleetForActionDefinition(this.AnomalyReductionActionDefinition);
			}
			// The cost context is the colonized planet if there is one, else the terraformation
			// fleet, else the anomaly reduction fleet.
			ICostResolutionContext colonizedPlanet = null;
			if (this.ColonizedPlanet != null)
			{
				colonizedPlanet = this.ColonizedPlanet;
			}
			else if (terraformationFleet != null)
			{
				colonizedPlanet = terraformationFleet;
			}
			else if (anomalyReductionFleet != null)
			{
				colonizedPlanet = anomalyReductionFleet;
			}
			Gui.AssertNotNull(colonizedPlanet);
			// True when neither fleet action has both a definition and a found fleet. The two
			// flags passed to Bind are its negation. For example, a terraformation definition with
			// its fleet present gives false here, so both flags are true.
			bool terraformationActionDefinition = (this.TerraformationActionDefinition == null || terraformationFleet == null) && (this.AnomalyReductionActionDefinition == null || anomalyReductionFleet == null);
			component.Bind(guiConstructible, colonizedPlanet, base.gameObject, !terraformationActionDefinition, !terraformationActionDefinition);
			component.RefreshContent();
			// Titles longer than two lines are always truncated; shorter ones only when
			// AutoTruncateConstructibleItemTitle is set.
			component.Title.AutoTruncate = component.Title.TextLines.Count > 2 || this.AutoTruncateConstructibleItemTitle;
		}
	}

	private void OnClickConstructibleItem(StarSystemConstructibleItem constructibleItem)
	{
		if (this.ColonizedPlanet != null)
		{
			bool confirmationShown = false;
			ConstructionQueue constructionQueue = this.ColonizedPlanet.Empire.GetAgency<DepartmentOfIndustry>().GetConstructionQueue(this.ColonizedPlanet.ColonizedStarSystem);
			foreach (Construction pendingConstruction in constructionQueue.PendingConstructions)
			{
				// A confirmation is needed only for a pending construction in the same category,
				// on this planet, that is already invested. The first match opens the box and the
				// loop breaks, so at most one box opens.
				if (pendingConstruction.ConstructibleElement.Category != this.constructibleCategory || !pendingConstruction.ConstructionContext.GUID.Equals(this.ColonizedPlanet.GUID) || !pendingConstruction.IsAlreadyInvested)
				{
					continue;
				}
				confirmationShown = true;
				this.selectedConstructibleItem = constructibleItem;
				Gui.GuiService.ShowMessage(Gui.Localize("%PlanetCancelConstructionConfirmation", new object[] { Gui.Localize(Gui.GetTitle(pendingConstruction.ConstructibleElement.Name)), Gui.Localize(constructibleItem.GuiConstructible.Title) }), MessageBoxType.IMPORTANT, new MessageBoxResultEventArgs.EventHandler(this.OnConfirmCancelConstruction), "%MessageBoxConfirmationTitle", "%MessageBoxOkTitle", "%MessageBoxCancelTitle", null);
				break;
			}
			// With no conflict, the construction is queued at once, the star system screen plays
			// its acknowledgement from the row's icon, and the panel is closed.
			if (!confirmationShown)
			{
				PlayerController activePlayerController = Gui.GetActivePlayerController();
				Order orderQueueConstruction = new OrderQueueConstruction(activePlayerController.Empire.Index, this.ColonizedPlanet.GUID, constructibleItem.GuiConstructible.Constructible.Name, this.ColonizedPlanet.GUID);
				activePlayerController.PostOrder(orderQueueConstruction);
				((IGuiService)Gui.GuiService).GetWindow<StarSystemScreen>(true).AcknowledgeConstruction(constructibleItem.AgeTransform, constructibleItem.Icon.Image);
				this.Client.SendMessage("OnCloseConstructiblePanel");
			}
		}
		else if (this.TerraformationActionDefinition != null && this.OngoingFleetActionProvider != null)
		{
			Fleet fleet = this.OngoingFleetActionProvider.GetFleetForActionDefinition(this.TerraformationActionDefinition);
			Gui.AssertNotNull(fleet);
			// The context is built from the planet and the constructible's name. The panel closes
			// only later, when the order's ticket is raised.
			EntityActionContext terraformationContext = this.TerraformationActionDefinition.BuildEntityActionContext(fleet, new object[] { this.Planet, constructibleItem.GuiConstructible.Constructible.Name });
			Gui.AssertNotNull(terraformationContext);
			Order orderEntityAction = new OrderEntityAction(fleet.Empire.Index, this.TerraformationActionDefinition, fleet, terraformationContext);
			Ticket terraformationTicket = null;
			Gui.GetActivePlayerController().PostOrder(orderEntityAction, out terraformationTicket, new EventHandler<TicketRaisedEventArgs>(this.OrderEntityAction_TicketRaised));
		}
		else if (this.AnomalyReductionActionDefinition != null && this.OngoingFleetActionProvider != null)
		{
			Fleet anomalyReductionFleet = this.OngoingFleetActionProvider.GetFleetForActionDefinition(this.AnomalyReductionActionDefinition);
			Gui.AssertNotNull(anomalyReductionFleet);
			EntityActionContext anomalyReductionContext = this.AnomalyReductionActionDefinition.BuildEntityActionContext(anomalyReductionFleet, new object[] { this.Planet, constructibleItem.GuiConstructible.Constructible.Name });
			Gui.AssertNotNull(anomalyReductionContext);
			Order order = new OrderEntityAction(anomalyReductionFleet.Empire.Index, this.AnomalyReductionActionDefinition, anomalyReductionFleet, anomalyReductionContext);
			Ticket anomalyReductionTicket = null;
			Gui.GetActivePlayerController().PostOrder(order, out anomalyReductionTicket, new EventHandler<TicketRaisedEventArgs>(this.OrderEntityAction_TicketRaised));
		}
	}

	private void OnConfirmCancelConstruction(object sender, MessageBoxResultEventArgs e)
	{
		// Only Ok queues the remembered item, with the same steps as the direct click. Cancel
		// leaves the panel open and queues nothing.
		if (e.Result == MessageBoxResult.Ok)
		{
			PlayerController activePlayerController = Gui.GetActivePlayerController();
			Order orderQueueConstruction = new OrderQueueConstruction(activePlayerController.Empire.Index, this.ColonizedPlanet.GUID, this.selectedConstructibleItem.GuiConstructible.Constructible.Name, this.ColonizedPlanet.GUID);
			activePlayerController.PostOrder(orderQueueConstruction);
			((IGuiService)Gui.GuiService).GetWindow<StarSystemScreen>(true).AcknowledgeConstruction(this.selectedConstructibleItem.AgeTransform, this.selectedConstructibleItem.Icon.Image);
			this.Client.SendMessage("OnCloseConstructiblePanel");
		}
	}

	private void Planet_OnColonizedPlanetChanged(object sender, ColonizedPlanetChangedArgs e)
	{
		this.Client.SendMessage("OnCloseConstructiblePanel");
	}

	private void DepartmentOfIndustry_ConstructionChange(object sender, ConstructionChangeEventArgs e)
	{
		this.Client.SendMessage("OnCloseConstructiblePanel");
	}

	private void OrderEntityAction_TicketRaised(object sender, TicketRaisedEventArgs args)
	{
		this.Client.SendMessage("OnCloseConstructiblePanel");
	}

	private void EndTurnService_GameClientStateChange(object sender, GameClientStateChangeEventArgs e)
	{
		// Only these two states mark the panel dirty, so the next Refresh re-checks
		// IsCurrentClientStateReady.
		if (e.GameClientStateType == typeof(GameClientState_Turn_FinishedAndLocked) || e.GameClientStateType == typeof(GameClientState_Turn_Main))
		{
			this.Dirty = true;
		}
	}
}
