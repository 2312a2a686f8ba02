using UnityEngine;

/// <summary>
/// One line of an election survey: a politics with its share of support. Hovering it tells the client
/// (OnMouseEnter / OnMouseLeave with this line).
/// </summary>
public class PoliticalSupportLine : GuiBehaviour
{
	public AgePrimitiveImage Icon;

	public AgePrimitiveLabel PoliticsLabel;

	public AgePrimitiveLabel SupportLabel;

	public AgeControlHoverArea HoverArea;

	private GameObject client;

	public GuiPolitics GuiPolitics { get; private set; }

	public float Support { get; private set; }

	public void BindSupport(GuiPolitics guiPolitics, float support, GameObject client)
	{
		this.GuiPolitics = guiPolitics;
		this.Support = support;
		this.client = client;
		if (this.Icon != null)
		{
			this.Icon.Image = guiPolitics.GetImage(Gui.ImageSize.Small);
		}
		if (this.PoliticsLabel != null)
		{
			this.PoliticsLabel.Text = guiPolitics.Title;
		}
		if (this.SupportLabel != null)
		{
			this.SupportLabel.Text = Mathf.RoundToInt(support * 100f) + "%";
		}
	}

	private void OnMouseEnterCb(GameObject obj = null)
	{
		if (this.client != null)
		{
			this.client.SendMessage("OnMouseEnter", this);
		}
	}

	private void OnMouseLeaveCb(GameObject obj = null)
	{
		if (this.client != null)
		{
			this.client.SendMessage("OnMouseLeave", this);
		}
	}
}
