/*
 * Special-node notification for a discovery, shown in the special node event window; the
 * constructor also calls AddLifeIfTurnIsPending.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;

public class NotificationSpecialNodeDiscovered : NotificationOnSpecialNode
{
	public NotificationSpecialNodeDiscovered()
		: base()
	{
		NotificationWindow = Gui.GuiService.GetWindow<SpecialNodeEventNotificationWindow>(true);
		Gui.AssertNotNull(NotificationWindow);
		AddLifeIfTurnIsPending();
	}
}
