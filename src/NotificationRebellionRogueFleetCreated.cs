/*
 * Notification on a game node for a rogue fleet created by a rebellion. It registers a fleet
 * component to name the fleet. Bind accepts only an EventRebellionRogueFleetCreated, and the title
 * and description highlight the node and fleet names.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;

public class NotificationRebellionRogueFleetCreated : NotificationOnGameNode
{
	private NotificationComponentFleet fleetComponent;

	public NotificationRebellionRogueFleetCreated()
		: base()
	{
		NotificationWindow = Gui.GuiService.GetWindow<InformationNotificationWindow>(true);
	}

	public override void RegisterComponents()
	{
		// GetDescription reads fleetComponent.Fleet, so this registration has to run before the
		// description is built.
		fleetComponent = RegisterComponent<NotificationComponentFleet>();
	}

	public override bool Bind(GameEvent gameEvent)
	{
		if (!base.Bind(gameEvent))
		{
			return false;
		}
		return gameEvent is EventRebellionRogueFleetCreated;
	}

	public override string GetTitle()
	{
		StaticString raw = GetRawTitle();
		return global::Gui.Localize(raw, global::Gui.HighlightText(GameNode.LocalizedName));
	}

	public override string GetDescription()
	{
		StaticString raw = GetRawDescription();
		// Arguments are passed in this order: the fleet name, then the node name.
		return global::Gui.Localize(raw, global::Gui.HighlightText(fleetComponent.Fleet.LocalizedName), global::Gui.HighlightText(GameNode.LocalizedName));
	}
}
