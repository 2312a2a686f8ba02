/*
 * Lets the player view and change a colonized system's supervisor through a drop-down list in a
 * table cell. Bind stores the end-turn service and the system, each through a setter that moves
 * its event subscription. It then builds three parallel lists of names, icons and descriptions,
 * whose first entry is the empty "none" choice. Refresh enables the list only when the cell is
 * interactive, the system is a colony and the client state is ready, and it selects the current
 * supervisor. Picking an entry posts an order with the matching name, and a processed order marks
 * the parent panel dirty.
 */
using System;
using System.Collections.Generic;

using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;

using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation;

using UnityEngine;

public class GuiTableCellSystemPolicy : GuiTableCell
{
	public AgeControlDropList PolicyDroplist;

	private GuiColonizedStarSystem privateGuiColonizedStarSystem;
	public GuiColonizedStarSystem GuiColonizedStarSystem
	{
		get { return this.privateGuiColonizedStarSystem; }
		private set
		{
			if (this.privateGuiColonizedStarSystem != null)
			{
				this.privateGuiColonizedStarSystem.ColonizedStarSystem.Refreshed -= new SimulationObjectWrapper.PropertiesRefreshedEventHandler(this.ColonizedStarSystem_Refreshed);
			}
			this.privateGuiColonizedStarSystem = value;
			if (this.privateGuiColonizedStarSystem != null)
			{
				this.privateGuiColonizedStarSystem.ColonizedStarSystem.Refreshed += new SimulationObjectWrapper.PropertiesRefreshedEventHandler(this.ColonizedStarSystem_Refreshed);
			}
		}
	}
	/// <summary>
	/// Kept from Bind because the base Bind is always passed false.
	/// </summary>
	private bool interactive;
	/// <summary>
	/// Index i in itemNames, itemIcons and itemDescriptions describes the same drop-down entry.
	/// Index 0 holds the empty name, which means no supervisor.
	/// </summary>
	List<StaticString> itemNames = new List<StaticString>();
	List<Texture2D> itemIcons = new List<Texture2D>();
	List<string> itemDescriptions = new List<string>();
	private IEndTurnService privateEndTurnService;
	private IEndTurnService EndTurnService
	{
		get { return this.privateEndTurnService; }
		// Detaches from the old service before attaching to the new one. Null only detaches, which
		// is what Unbind relies on.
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
	public override void Bind(TableGuiElement.ColumnInfo columnInfo, object data, bool interactive = false)
	{
		base.Bind(columnInfo, data, false);

		this.interactive = interactive;
		this.EndTurnService = Services.GetService<IEndTurnService>();
		// The drop-down items are built only after the system is set, because SetDroplistItems
		// checks prerequisites against that system's empire.
		if (this.property != null)
		{
			this.GuiColonizedStarSystem = (data as GuiColonizedStarSystem);
			this.SetDroplistItems();
		}
	}
	public override void Refresh()
	{
		base.Refresh();
		if (this.GuiColonizedStarSystem != null)
		{
			this.PolicyDroplist.AgeTransform.Enable = this.interactive
				&& this.GuiColonizedStarSystem.ColonizedStarSystem.State == StarSystemState.Colony
				&& Gui.GuiGameWindowService.IsCurrentClientStateReady();
			// A supervisor whose name is absent from itemNames, such as one the empire's
			// prerequisites filtered out, falls back to index 0, the none entry.
			if (this.GuiColonizedStarSystem.ColonizedStarSystem.Supervisor != null && this.itemNames.Contains(this.GuiColonizedStarSystem.ColonizedStarSystem.Supervisor.Definition.Name))
			{
				this.PolicyDroplist.SelectedItem = this.itemNames.IndexOf(this.GuiColonizedStarSystem.ColonizedStarSystem.Supervisor.Definition.Name);
			}
			else
			{
				this.PolicyDroplist.SelectedItem = 0;
			}
		}
	}
	public override void Unbind()
	{
		this.EndTurnService = null;
		this.GuiColonizedStarSystem = null;
		base.Unbind();
	}
	/// <summary>
	/// Builds a separate name list without prerequisite filtering, so the sort index can differ from the
	/// drop-down order of an empire lacking some supervisors.
	/// </summary>
	public override void SetComparable(object data)
	{
		GuiColonizedStarSystem colony = data as GuiColonizedStarSystem;

		List<StaticString> sortNames = new List<StaticString>();
		// With two displayable supervisors A and B, sortNames is [empty, A, B], so a system
		// supervised by B sorts as 2. A supervisor without a gui element gets IndexOf result -1
		// and sorts before none.
		sortNames.Add(StaticString.Empty);
		IDatabase<SystemSupervisorDefinition> databaseSupervisor = Databases.GetDatabase<SystemSupervisorDefinition>(false);
		foreach (SystemSupervisorDefinition supervisorDefinition in databaseSupervisor.GetValues())
		{
			GuiElement itemElement = Gui.GetGuiElement(supervisorDefinition.Name);
			if (itemElement != null)
			{
				sortNames.Add(supervisorDefinition.Name);
			}
		}

		// When data is not a GuiColonizedStarSystem, Comparable is left unchanged.
		if (colony != null)
		{
			if (colony.ColonizedStarSystem.Supervisor != null)
			{
				this.Comparable = sortNames.IndexOf(colony.ColonizedStarSystem.Supervisor.Definition.Name);
			}
			else
			{
				this.Comparable = 0;
			}
		}
	}
	private void SetDroplistItems()
	{
		this.itemNames.Clear();
		this.itemIcons.Clear();
		this.itemDescriptions.Clear();	
		
		// Get None default element
		GuiElement defaultItemElement = Gui.GetGuiElement("SystemSupervisorNone");
		// The empty name is paired with the "SystemSupervisorNone" icon and description, so
		// choosing index 0 posts an order with an empty supervisor name.
		this.itemNames.Add(StaticString.Empty);
		this.itemIcons.Add(Gui.GetTexture(defaultItemElement, Gui.ImageSize.Small));
		this.itemDescriptions.Add(defaultItemElement.Description);
		
		// Get Policies
		IDatabase<SystemSupervisorDefinition> databaseSupervisor = Databases.GetDatabase<SystemSupervisorDefinition>(false);
		foreach (SystemSupervisorDefinition supervisorDefinition in databaseSupervisor.GetValues())
		{
			// Definitions the empire fails prerequisites for, and definitions without a gui
			// element, are skipped. As a result, drop-down indices can differ from database order.
			if(!PrerequisiteHelper.CheckPrerequisites(this.GuiColonizedStarSystem.Empire, supervisorDefinition)) continue;
			GuiElement itemElement = Gui.GetGuiElement(supervisorDefinition.Name);
			if (itemElement != null)
			{
				this.itemNames.Add(supervisorDefinition.Name);
				this.itemIcons.Add(Gui.GetTexture(itemElement, Gui.ImageSize.Small));
				this.itemDescriptions.Add(itemElement.Description);
			}
		}
		// Only the icons and tooltips go to the drop-down. The names stay in itemNames and are
		// read back by index when an entry is selected.
		this.PolicyDroplist.SetIcons(this.itemIcons);
		this.PolicyDroplist.SetTooltips(this.itemDescriptions);
	}
	private void ColonizedStarSystem_Refreshed(object sender)
	{
		if (!this.Shown)
		{
			return;
		}
		this.Refresh();
	}
	/// <summary>
	/// Reads the name at the drop-down's selected index and posts an OrderSetSystemSupervisor for
	/// this system on behalf of the player empire. The outcome is handled in
	/// OnEntrySelectedCbOrderComplete.
	/// </summary>
	private void OnEntrySelectedCb(GameObject obj)
	{
		if (this.GuiColonizedStarSystem != null)
		{
			int selectedItem = PolicyDroplist.SelectedItem;
			StaticString selectedItemName = itemNames[selectedItem];

			Order order = new OrderSetSystemSupervisor(Gui.PlayerEmpire.Index, this.GuiColonizedStarSystem.GUID, selectedItemName);
			Ticket ticket = null;

			Gui.PlayerEmpire.PlayerControllers.Client.PostOrder(order, out ticket, this.OnEntrySelectedCbOrderComplete);
		}
	}
	private void OnEntrySelectedCbOrderComplete(object sender, TicketRaisedEventArgs args)
	{
		// Only a processed order marks the mother panel dirty; any other result leaves the panel
		// as it is.
		if (args.Result == PostOrderResponse.Processed && this.MotherClient != null)
		{
			GuiPanel motherPanel = this.MotherClient.GetComponent<GuiPanel>();
			if (motherPanel != null)
			{
				motherPanel.Dirty = true;
			}
		}
	}
	private void EndTurnService_GameClientStateChange(object sender, GameClientStateChangeEventArgs e)
	{
		// Entering the finished-and-locked state or the main turn state triggers a Refresh, which
		// re-checks IsCurrentClientStateReady to decide whether the drop-down is enabled.
		if (e.GameClientStateType == typeof(GameClientState_Turn_FinishedAndLocked)
			|| e.GameClientStateType == typeof(GameClientState_Turn_Main))
		{
			this.Refresh();
		}
	}
}
