using System.Collections;

/// <summary>
/// A read-only overview of one ship design (title and design), as shown beside a hero.
/// </summary>
public class ShipDesignOverviewPanel : GuiPanel
{
	public AgePrimitiveLabel TitleLabel;

	public GuiShipDesign GuiShipDesign { get; private set; }

	public bool ShowEmptySlots { get; private set; }

	public IEnumerator OnGameCreated()
	{
		yield break;
	}

	public void OnGameReleasing()
	{
		this.Unbind();
	}

	public void BindShipDesign(GuiShipDesign guiShipDesign, bool showEmptySlots)
	{
		this.GuiShipDesign = guiShipDesign;
		this.ShowEmptySlots = showEmptySlots;
		this.Dirty = true;
	}

	public void Unbind()
	{
		this.GuiShipDesign = null;
	}
}
