/*
 * Lists what a colonized star system can build and posts a queue-construction order when the
 * player clicks an entry. Bind finds the system's construction queue through the empire's industry
 * department and listens for its changes. Any queue change or filter toggle marks the panel dirty,
 * and Refresh then rebuilds the whole list from the department's available constructibles. Unbind
 * removes the queue handler and unbinds the items; it must run before another system is bound.
 * Each show turns the ship-design filter off, unless KeepFilterForNextShow was set, and the show
 * clears that flag.
 */
using System.Collections.Generic;
using System.ComponentModel;
using UnityEngine;

/// <summary>
/// The list of what a star system can build; the observer (the star system screen) is told of the
/// player's choices.
/// </summary>
public class StarSystemConstructiblePanel : GuiPanel
{
	public AgeControlButton ExpandButton;

	public AgeTransform ConstructibleTable;

	public Transform ConstructiblePrefab;

	/// <summary>
	/// While on, the list holds the ship designs only.
	/// </summary>
	public AgeControlToggle ShipDesignFilterToggle;

	/// <summary>
	/// These are the categories asked of the department while the filter is off: ship designs and
	/// system improvements together.
	/// </summary>
	private static readonly StaticString[] ConstructibleCategories = new StaticString[] { ShipDesign.ReadOnlyCategory, StarSystemImprovementDefinition.ReadOnlyCategory };

	private static readonly StaticString[] ShipDesignCategories = new StaticString[] { ShipDesign.ReadOnlyCategory };

	private List<IGuiConstructible> availableGuiConstructibles = new List<IGuiConstructible>();

	private ConstructionQueue constructionQueue;

	public ColonizedStarSystem ColonizedStarSystem { get; private set; }

	public IConstructionObserver ConstructionObserver { get; set; }

	/// <summary>
	/// The next show keeps the current filter instead of resetting it.
	/// </summary>
	public bool KeepFilterForNextShow { get; set; }

	/// <summary>
	/// What the system queues leaves the list, so the list follows the system's queue.
	/// </summary>
	public void Bind(ColonizedStarSystem colonizedStarSystem)
	{
		this.ColonizedStarSystem = colonizedStarSystem;
		// The queue may be null. The list is still built then, but no queue change will mark the
		// panel dirty.
		this.constructionQueue = colonizedStarSystem.Empire.GetAgency<DepartmentOfIndustry>().GetConstructionQueue(colonizedStarSystem);
		if (this.constructionQueue != null)
		{
			this.constructionQueue.CollectionChanged += this.ConstructionQueue_CollectionChanged;
		}
		this.Dirty = true;
	}

	public void Unbind()
	{
		if (this.constructionQueue != null)
		{
			this.constructionQueue.CollectionChanged -= this.ConstructionQueue_CollectionChanged;
			this.constructionQueue = null;
		}
		// Every item is unbound before the system reference is dropped, so none keeps working on a
		// system the panel has let go.
		foreach (StarSystemConstructibleItem constructibleItem in this.ConstructibleTable.GetChildren<StarSystemConstructibleItem>(true))
		{
			constructibleItem.Unbind();
		}
		this.ColonizedStarSystem = null;
	}

	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);
		// KeepFilterForNextShow lasts one show: it is read here and cleared just below, whatever
		// its value.
		if (!this.KeepFilterForNextShow)
		{
			this.ShipDesignFilterToggle.State = false;
		}
		this.KeepFilterForNextShow = false;
	}

	protected override void Refresh()
	{
		base.Refresh();
		// With no bound system, Refresh stops here and the existing items keep their old bindings.
		if (this.ColonizedStarSystem == null)
		{
			return;
		}
		// The old items are unbound before the rebuild. The new list can be shorter than the old
		// one, so some children may not be bound again.
		foreach (StarSystemConstructibleItem constructibleItem in this.ConstructibleTable.GetChildren<StarSystemConstructibleItem>(true))
		{
			constructibleItem.Unbind();
		}
		this.availableGuiConstructibles.Clear();
		DepartmentOfIndustry departmentOfIndustry = this.ColonizedStarSystem.Empire.GetAgency<DepartmentOfIndustry>();
		StaticString[] categories = this.ShipDesignFilterToggle.State ? StarSystemConstructiblePanel.ShipDesignCategories : StarSystemConstructiblePanel.ConstructibleCategories;
		// The department filters by the chosen categories and by the Discard construction flag.
		// Each result is wrapped for display in the same order.
		foreach (IConstructible constructible in departmentOfIndustry.GetAvailableConstructibles(this.ColonizedStarSystem, categories, new string[] { ConstructionFlags.Discard }))
		{
			this.availableGuiConstructibles.Add(Gui.GuiWrapperProviderService.InstantiateIGuiConstructible(constructible));
		}
		// At least as many children are reserved as there are entries. RefreshChildrenIList then
		// hands each entry, with its index, to RefreshConstructibleItem.
		this.ConstructibleTable.ReserveChildren(this.availableGuiConstructibles.Count, this.ConstructiblePrefab, "Item");
		this.ConstructibleTable.RefreshChildrenIList<IGuiConstructible>(this.availableGuiConstructibles, new AgeTransform.RefreshTableItem<IGuiConstructible>(this.RefreshConstructibleItem));
		this.ConstructibleTable.ArrangeChildren(false);
		// Items cannot be clicked while the client state is not ready.
		this.ConstructibleTable.Enable = Gui.GuiGameWindowService.IsCurrentClientStateReady();
	}

	private void RefreshConstructibleItem(AgeTransform tableItem, IGuiConstructible guiConstructible, int index)
	{
		StarSystemConstructibleItem constructibleItem = tableItem.GetComponent<StarSystemConstructibleItem>();
		// The item receives the bound system and the panel's game object, then redraws its
		// content.
		constructibleItem.Bind(guiConstructible, this.ColonizedStarSystem, base.gameObject);
		constructibleItem.RefreshContent();
	}

	/// <summary>
	/// The system is both the queue's context and the construction's target.
	/// </summary>
	private void OnClickConstructibleItem(StarSystemConstructibleItem constructibleItem)
	{
		PlayerController activePlayerController = Gui.GetActivePlayerController();
		// The order carries the empire's index, the system's GUID and the constructible's name.
		// The list is not changed here; it refreshes only when the queue's CollectionChanged event
		// fires.
		Order order = new OrderQueueConstruction(activePlayerController.Empire.Index, this.ColonizedStarSystem.GUID, constructibleItem.GuiConstructible.Constructible.Name, this.ColonizedStarSystem.GUID);
		activePlayerController.PostOrder(order);
		if (this.ConstructionObserver != null)
		{
			// The observer is optional. When present, it receives the clicked item's transform and
			// its icon image.
			this.ConstructionObserver.AcknowledgeConstruction(constructibleItem.AgeTransform, constructibleItem.Icon.Image);
		}
	}

	private void OnFilterCb(GameObject obj = null)
	{
		// The filter toggle's state is read only by the next Refresh; this handler only marks the
		// panel dirty.
		this.Dirty = true;
	}

	private void ConstructionQueue_CollectionChanged(object sender, CollectionChangeEventArgs e)
	{
		this.Dirty = true;
	}
}
