/*
 * Ship-locked notification kept only when the ship is locked in its garrison because of damage.
 * Bind repeats the base type check and assignments, then builds a GuiShip. It rejects the event
 * when IsLockedInGarrisonFromDamage is false.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Gui;

public class NotificationShipLockedFromCombat : NotificationShipLocked
{
	public NotificationShipLockedFromCombat()
		: base()
	{
		NotificationWindow = Gui.GuiService.GetWindow<InformationNotificationWindow>(true);
		Gui.AssertNotNull(NotificationWindow);
	}

	public override bool Bind(GameEvent gameEvent)
	{
		if (!base.Bind(gameEvent))
		{
			return false;
		}
		EventOnShip eventOnShip = gameEvent as EventOnShip;
		if (eventOnShip == null)
		{
			global::Gui.LogError("Cannot bind a '{0}' to an event of type '{1}'", new object [2]
			{
				((object)this).GetType().ToString(),
				((object)gameEvent).GetType().ToString()
			});
			return false;
		}
		Ship = eventOnShip.Ship;
		GameNode = eventOnShip.Ship.Garrison.GetGameNode();
		GuiShip guiShip = new GuiShip(Ship);
		// Locks with any other cause make Bind fail, so no notification is created for them.
		if (!guiShip.IsLockedInGarrisonFromDamage)
		{
			return false;
		}
		return true;
	}
}
