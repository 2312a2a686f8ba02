using UnityEngine;

/// <summary>
/// Base of the items that show one slot of a ship design: it keeps the slot, where it is drawn and for whom.
/// A double click asks the client to empty the slot; a module dragged onto it is dropped in its slot.
/// </summary>
public class ShipDesignBaseSlotItem : GuiBehaviour, IDragDropTarget
{
	public AgeTooltip SlotTooltip;

	private Rect globalPosition;

	public GuiSlot GuiSlot { get; private set; }

	public Vector2 Position { get; private set; }

	public GameObject Client { get; private set; }

	public object Context { get; private set; }

	public float Width { get; private set; }

	public ShipDesignEditionPanel.ModuleCategoryFilter CategoryFilter { get; private set; }

	public void Bind(GuiSlot guiSlot, Vector2 position, GameObject client, object context, float width, ShipDesignEditionPanel.ModuleCategoryFilter categoryFilter)
	{
		this.GuiSlot = guiSlot;
		this.Position = position;
		this.Client = client;
		this.Context = context;
		this.Width = width;
		this.CategoryFilter = categoryFilter;
	}

	private void OnDoubleClickCb(GameObject obj = null)
	{
		if (this.Client != null)
		{
			this.Client.SendMessage("OnSlotItemUnequip", this);
		}
	}

	void IDragDropTarget.OnDragDropStarted()
	{
		this.globalPosition = this.AgeTransform.GetGlobalPosition();
	}

	void IDragDropTarget.OnDragDropUpdated(out bool isHovered)
	{
		isHovered = this.globalPosition.Contains(AgeManager.Instance.Cursor);
	}

	void IDragDropTarget.OnDragDropCancelled()
	{
	}
}
