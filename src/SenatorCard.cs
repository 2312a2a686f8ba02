using UnityEngine;

/// <summary>
/// The card of one politics in the senators panel; a card past the senate's slot count is shown
/// locked, and a card bound to no politics shows an empty seat.
/// </summary>
public class SenatorCard : SenatorBaseCard
{
	public AgeControlHoverArea HoverArea;

	public AgePrimitiveImage PoliticsIcon;

	public AgePrimitiveLabel PoliticsTitle;

	public AgeTransform LockedGroup;

	public GuiPolitics GuiPolitics { get; private set; }

	public bool Locked { get; private set; }

	public GameObject Client { get; private set; }

	public void Bind(GuiPolitics guiPolitics, bool locked, GameObject client)
	{
		this.GuiPolitics = guiPolitics;
		this.Locked = locked;
		this.Client = client;
	}

	public void Unbind()
	{
		this.GuiPolitics = null;
		this.Locked = false;
		this.Client = null;
	}

	public void Refresh()
	{
		if (this.LockedGroup != null)
		{
			this.LockedGroup.Visible = this.Locked;
		}

		if (this.PoliticsTitle != null)
		{
			this.PoliticsTitle.Text = (this.GuiPolitics != null) ? this.GuiPolitics.Title : string.Empty;
		}

		if (this.PoliticsIcon != null)
		{
			this.PoliticsIcon.Image = (this.GuiPolitics != null) ? this.GuiPolitics.GetImage(Gui.ImageSize.Small) : null;
		}
	}
}
