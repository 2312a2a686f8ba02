/*
 * Special-node notification for ownership. Its description fills the GUI element's text with the
 * game node name, the special node's title and the influencing system's name, or an empty string
 * when no system influences the node.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Gui;

public class NotificationSpecialNodeOwned : NotificationOnSpecialNode
{
	public NotificationSpecialNodeOwned()
		: base()
	{
		NotificationWindow = Gui.GuiService.GetWindow<SpecialNodeEventNotificationWindow>(true);
		Gui.AssertNotNull(NotificationWindow);
	}

	public override string GetDescription()
	{
		global::Gui.AssertNotNull(GuiElement);
		return global::Gui.Localize(GuiElement.Description, GameNode.LocalizedName, global::Gui.GetLocalizedTitle(SpecialNode.SpecialNodeDefinition.Name, false), (SpecialNode.SystemWhichInfluences != null) ? SpecialNode.SystemWhichInfluences.LocalizedName : string.Empty);
	}
}
