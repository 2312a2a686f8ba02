/*
 * Shows a single label for the planet that the system discovery view level reports as focused.
 * While the window is open it plays start and stop jingles and holds back GUI notifications. On
 * show it subscribes to FocusedPlanetChanged on the current galaxy view level, or hides itself
 * when that level is of another kind. When hiding ends it unsubscribes, plays the stop sound,
 * turns notifications back on and shows the next unread one.
 */
using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.View;
using UnityEngine;

public class PlanetLabelsWindow_SystemDiscovery : GuiWindow
{
	public PlanetLabel_SystemDiscovery PlanetLabel;

	public static readonly StaticString SystemDiscoveryJingleElementName = "SystemDiscovery_Jingle";

	public static readonly StaticString SystemDiscoveryJingleStart = "Start";

	public static readonly StaticString SystemDiscoveryJingleStop = "Stop";

	private GalaxyViewLevel_SystemDiscovery systemDiscoveryViewLevel;

	private Planet focusedPlanet;

	protected override IEnumerator Load()
	{
		yield return base.Load();
		this.PlanetLabel.Load();
		yield break;
	}

	protected override void Unload()
	{
		this.PlanetLabel.Unload();
		base.Unload();
	}

	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);
		IViewService service = Services.GetService<IViewService>();
		// If there is no view service or no galaxy view, the window stays open without a focus
		// subscription.
		if (service != null)
		{
			GalaxyView galaxyView = service.CurrentView as GalaxyView;
			if (galaxyView != null)
			{
				this.systemDiscoveryViewLevel = (galaxyView.GalaxyViewLevelCurrent as GalaxyViewLevel_SystemDiscovery);
				if (this.systemDiscoveryViewLevel != null)
				{
					this.systemDiscoveryViewLevel.FocusedPlanetChanged += this.SystemDiscoveryViewLevel_FocusedPlanetChanged;
				}
				else
				{
					// The return skips the jingle and the notification changes below.
					Gui.GuiService.HideWindow(this, true);
					return;
				}
			}
		}
		ExtendedGuiElement extendedGuiElement = Gui.GetExtendedGuiElement(PlanetLabelsWindow_SystemDiscovery.SystemDiscoveryJingleElementName);
		Gui.PlaySoundTag(Gui.GetSoundDefinition(extendedGuiElement, PlanetLabelsWindow_SystemDiscovery.SystemDiscoveryJingleStart));
		// Stays off until OnEndHide turns it back on.
		Gui.GuiNotificationService.CanShowNotifications = false;
		// The label stays hidden until the first focus event names a planet.
		this.PlanetLabel.Hide();
	}

	protected override void OnBeginHide(bool instant)
	{
		this.PlanetLabel.Hide(instant);
		base.OnBeginHide(instant);
	}

	protected override void OnEndHide()
	{
		if (this.systemDiscoveryViewLevel != null)
		{
			this.systemDiscoveryViewLevel.FocusedPlanetChanged -= this.SystemDiscoveryViewLevel_FocusedPlanetChanged;
			this.systemDiscoveryViewLevel = null;
		}
		ExtendedGuiElement extendedGuiElement = Gui.GetExtendedGuiElement(PlanetLabelsWindow_SystemDiscovery.SystemDiscoveryJingleElementName);
		Gui.PlaySoundTag(Gui.GetSoundDefinition(extendedGuiElement, PlanetLabelsWindow_SystemDiscovery.SystemDiscoveryJingleStop));
		this.focusedPlanet = null;
		Gui.GuiNotificationService.CanShowNotifications = true;
		Gui.GuiNotificationService.ShowNextUnreadGuiNotification();
		base.OnEndHide();
	}

	protected override void Refresh()
	{
		base.Refresh();
	}

	/// <summary>
	/// The label is hidden only if a planet was focused before. A null focus leaves it hidden but
	/// keeps the previous planet in focusedPlanet.
	/// </summary>
	private void SystemDiscoveryViewLevel_FocusedPlanetChanged(object sender, FocusedPlanetChangedEventArgs args)
	{
		if (this.focusedPlanet != null)
		{
			this.PlanetLabel.Hide();
		}
		if (args.FocusedPlanet != null)
		{
			this.focusedPlanet = args.FocusedPlanet.Planet;
			this.PlanetLabel.Planet = this.focusedPlanet;
			this.PlanetLabel.Show();
		}
	}
}
