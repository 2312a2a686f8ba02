/*
 * Ship-locked notification whose description, image and icon come from a GUI element chosen by the
 * ship's design role. SpecificGuiElement appends the role name to this notification's GUI element
 * name and looks that element up on every access. The title still comes from the base class.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class NotificationShipLockedReactivated : NotificationShipLocked
{
	public ExtendedGuiElement SpecificGuiElement
	{
		get
		{
			StaticString name = (string)guiElement.Name + (string)Ship.ShipDesign.Role.Name;
			return Gui.GetExtendedGuiElement(name);
		}
	}

	public NotificationShipLockedReactivated()
		: base()
	{
		NotificationWindow = Gui.GuiService.GetWindow<InformationNotificationWindow>(true);
		Gui.AssertNotNull(NotificationWindow);
	}

	public override string GetDescription()
	{
		GuiShip guiShip = new GuiShip(Ship);
		string value = guiShip.Title;
		return global::Gui.Localize(SpecificGuiElement.Description, global::Gui.HighlightText(value), global::Gui.HighlightText(GameNode.LocalizedName));
	}

	public override Texture2D GetImage()
	{
		return global::Gui.GetTexture(SpecificGuiElement, Gui.ImageSize.Large, null);
	}

	public override Texture2D GetIcon(StaticString imageSize)
	{
		return global::Gui.GetTexture(SpecificGuiElement, imageSize, null);
	}
}
