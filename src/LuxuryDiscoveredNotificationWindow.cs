/*
 * Adds a resource tooltip, filled from the discovered luxury's resource, to a simple description
 * notification, plus a callback that closes the notification and opens the economy screen.
 */
using Cyrotor;
using UnityEngine;

public class LuxuryDiscoveredNotificationWindow : SimpleDescriptionNotificationWindow
	{
		public AgeTooltip ResourceTooltip;

		protected override void Refresh()
		{
			base.Refresh();
			// Released first on every refresh so a non-luxury notification or an unknown resource
			// leaves no stale tooltip data.
			this.ResourceTooltip.ReleaseData();
			NotificationLuxuryDiscovered notificationLuxuryDiscovered = this.GuiNotification as NotificationLuxuryDiscovered;
			if (notificationLuxuryDiscovered != null)
			{
				GuiResource guiResource = Gui.GuiWrapperProviderService.GetGuiResource(notificationLuxuryDiscovered.LuxuryName);
				if (guiResource != null)
				{
					this.ResourceTooltip.Class = guiResource.TooltipClass;
					this.ResourceTooltip.Content = guiResource.Name;
					this.ResourceTooltip.Target = guiResource;
					this.ResourceTooltip.Context = Gui.PlayerEmpire;
				}
			}
		}

		private void OnEconomyScreenCb(GameObject source = null)
		{
			Gui.GuiNotificationService.ToggleGuiNotification(base.GuiNotification, false);
			Gui.GuiService.ShowWindow<EconomyScreen>(false);
		}
	}
