/*
 * Fills one row of a troop breakdown: icon and title come from the GUI element looked up by troop
 * type, and the count adds the citadel troops to the base value.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;

public class TroopBreakdownLine : GuiBehaviour
{
	public AgePrimitiveImage TroopIcon;

	public AgePrimitiveLabel TroopTitle;

	public AgePrimitiveLabel TroopCount;

	public void Refresh(GroundBattleTroopType type, int value, int citadelValue = 0)
	{
		ExtendedGuiElement guiElement = Gui.GetExtendedGuiElement(string.Format(GuiColonizedStarSystem.TroopLookupFormat, type));
		TroopIcon.Image = Gui.GetTexture(guiElement, Gui.ImageSize.Small, null);
		TroopTitle.Text = guiElement.Title;
		TroopCount.Text = (value + citadelValue).ToString();
	}
}
