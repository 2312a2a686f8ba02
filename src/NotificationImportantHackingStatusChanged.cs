/*
 * Hacking-status notification shown in the information window, whose GUI element and large image
 * come from the element named by Change.Name rather than by the type.
 */
using Cyrotor.Unity.Gui;
using UnityEngine;

public class NotificationImportantHackingStatusChanged : NotificationHackingStatusChanged
{
	private ExtendedGuiElement specialGuiElement;

	public override ExtendedGuiElement GuiElement
	{
		get
		{
			// Cached on first access, so Change must be set before GuiElement is first read.
			if (specialGuiElement == null)
			{
				specialGuiElement = Gui.GetExtendedGuiElement(Change.Name);
			}
			return specialGuiElement;
		}
	}

	public NotificationImportantHackingStatusChanged()
	{
		NotificationWindow = Gui.GuiService.GetWindow<InformationNotificationWindow>(true);
		Gui.AssertNotNull(NotificationWindow);
	}

	public override Texture2D GetImage()
	{
		return Gui.GetTexture(GuiElement, Gui.ImageSize.Large);
	}
}
