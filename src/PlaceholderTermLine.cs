/*
 * Term line that shows a GUI element's title, its small icon and, when a tooltip is assigned, its
 * localized description. Bind keeps the client in a protected field, and Unbind clears both the
 * client and the element.
 */
using UnityEngine;

public class PlaceholderTermLine : GuiBehaviour
{
	public AgePrimitiveImage TypeIcon;

	public AgePrimitiveLabel NameLabel;

	public AgeTooltip Tooltip;

	protected GameObject client;

	public Cyrotor.Unity.Gui.GuiElement GuiElement { get; private set; }

	public virtual void Bind(GameObject client, Cyrotor.Unity.Gui.GuiElement guiElement)
	{
		this.client = client;
		GuiElement = guiElement;
		Gui.AssertNotNull(GuiElement);
		NameLabel.Text = GuiElement.Title;
		TypeIcon.Image = Gui.GetTexture(GuiElement, Gui.ImageSize.Small);
		if (Tooltip != null)
		{
			Tooltip.Content = Gui.Localize(GuiElement.Description);
		}
	}

	public void Unbind()
	{
		GuiElement = null;
		client = null;
	}
}
