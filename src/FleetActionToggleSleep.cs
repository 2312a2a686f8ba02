/*
 * Plays a sound after the base class starts the action.
 */
using Cyrotor.Unity.Gui;

public class FleetActionToggleSleep : FleetActionToggle
{
	protected override void StartEntityAction()
	{
		base.StartEntityAction();
		Gui.PlaySound(2766522839u);
	}
}
