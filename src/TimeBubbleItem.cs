/*
 * Shows one slot of a time bubble stock. Bind fills the slot with a bubble, and BindAsEmpty marks
 * it empty and possibly locked. Both then refresh the empty group and the small icon from that
 * state.
 */
using UnityEngine;

/// <summary>
/// A slot of the time bubble stock panel: a stored time bubble, or an empty slot.
/// </summary>
public class TimeBubbleItem : GuiBehaviour
{
	public AgePrimitiveImage Icon;

	public AgeTransform EmptyGroup;

	public GuiTimeBubble GuiTimeBubble { get; private set; }

	public bool IsEmpty { get; private set; }

	public bool IsLocked { get; private set; }

	public GameObject Client { get; private set; }

	public void Bind(GuiTimeBubble guiTimeBubble, GameObject client)
	{
		this.GuiTimeBubble = guiTimeBubble;
		this.Client = client;
		this.IsEmpty = false;
		this.IsLocked = false;
		this.RefreshContent();
	}

	public void BindAsEmpty(bool locked, GameObject client)
	{
		this.GuiTimeBubble = null;
		this.Client = client;
		this.IsEmpty = true;
		this.IsLocked = locked;
		this.RefreshContent();
	}

	public void Unbind()
	{
		this.GuiTimeBubble = null;
		// Only the references are dropped; IsEmpty, IsLocked and the shown visuals stay as they
		// were.
		this.Client = null;
	}

	private void RefreshContent()
	{
		if (this.EmptyGroup != null)
		{
			this.EmptyGroup.Visible = this.IsEmpty;
		}

		if (this.Icon != null)
		{
			// An empty slot has its icon image cleared.
			this.Icon.Image = (this.GuiTimeBubble != null) ? this.GuiTimeBubble.GetImage(Gui.ImageSize.Small) : null;
		}
	}
}
