/*
 * Shows a text with an optional icon, filled either from a GUI element (localized title and small
 * texture) or from a plain string, which clears the icon.
 */
using Cyrotor;
using UnityEngine;

public class ImagedLabel : GuiBehaviour
{
	public void Bind(Cyrotor.Unity.Gui.GuiElement guiElmt)
	{
		if (null != this.Icon)
		{
			this.Icon.Image = Gui.GetTexture(guiElmt, Gui.ImageSize.Small, null);
		}
		this.Description.Text = Gui.Localize(guiElmt.Title);
	}

	public void Bind(string desc)
	{
		if (null != this.Icon)
		{
			this.Icon.Image = null;
		}
		this.Description.Text = desc;
	}

	public AgePrimitiveImage Icon;

	public AgePrimitiveLabel Description;
}
