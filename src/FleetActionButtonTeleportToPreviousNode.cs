/*
 * A fleet action button that keeps the base click behavior and plays a sound after it.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.View;
public class FleetActionButtonTeleportToPreviousNode : FleetActionButton
{
	protected override void OnClick()
	{
		base.OnClick();
		Gui.PlaySound(2883801391u);
	}
}
