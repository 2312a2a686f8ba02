/*
 * Shows one scan notification as an entry with an icon, a title and a tooltip, and handles clicks
 * on that entry. Refresh rebuilds the visuals only when a different notification is passed in. It
 * computes the content and background widths from the label size and its margins, and can set up a
 * staggered width animation. Left click marks the notification as read, activates it and asks the
 * owning panel to refresh. Right click dismisses the notification through the notification
 * service.
 */
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using UnityEngine;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;

public class ScanNotificationItem : GuiBehaviour
{
	public AgeControlButton Button;
	public AgeTransform ContentGroup;
	public AgeTransform BackgroundGroup;
	public AgePrimitiveImage IconImage;
	public AgePrimitiveLabel Label;
	public AgeTooltip Tooltip;
	/// <summary>
	/// The owning panel is stored on the first Refresh and used later by the click handler, so no
	/// click should reach this entry before it has been refreshed once.
	/// </summary>
	private ScanNotificationItemsPanel client;
	/// <summary>
	/// This value is multiplied by the entry index to get the start delay. For example, index 3
	/// starts 0.3 after index 0.
	/// </summary>
	public float DelayInterval = 0.1f;

	public GuiNotification GuiNotification { get; private set; }
	/// <summary>
	/// This is the full horizontal space the entry takes, its own margins included. It is only
	/// recomputed when the bound notification changes.
	/// </summary>
	public float RealWidth { get; private set; }

	public void Refresh(GuiNotification guiNotification, int index, ScanNotificationItemsPanel client, bool animated, bool animateForward)
	{
		// Icon, title, widths and animation are reset only when the notification itself changes.
		// Calling Refresh again with the same notification only updates the alpha and, for one
		// notification type, the tooltip.
		if (this.GuiNotification != guiNotification)
		{
			this.GuiNotification = guiNotification;
			this.client = client;

			this.IconImage.Image = this.GuiNotification.GetIcon(Gui.ImageSize.Tiny);
			this.Label.Text = this.GuiNotification.GetTitle();
			// The width is built from the inside out: the label plus its margins gives the content
			// width, which plus the background margins gives the background width.
			this.ContentGroup.Width = this.Label.AgeTransform.Width + this.Label.AgeTransform.PixelMarginLeft + this.Label.AgeTransform.PixelMarginRight;
			this.BackgroundGroup.Width = this.ContentGroup.Width + this.BackgroundGroup.PixelMarginLeft + this.BackgroundGroup.PixelMarginRight;

			this.Tooltip.Content = this.GuiNotification.GetDescription();

			this.RealWidth = this.BackgroundGroup.Width + this.AgeTransform.PixelMarginLeft + this.AgeTransform.PixelMarginRight;

			if (animated)
			{
				AgeModifierItem widthModifierItem;
				if (this.ContentGroup.AgeFirstModifierSet.TryGetModifierItem("AgeTransform", "Width", out widthModifierItem))
				{
					float targetWidth = this.IconImage.AgeTransform.PixelMarginLeft + this.IconImage.AgeTransform.Width + this.IconImage.AgeTransform.PixelMarginRight;

					// Only the first entry starts its width animation at the icon's width, and
					// every other entry starts at zero. Pixel sizes are divided by the upscale
					// factor before being handed to the modifiers.
					widthModifierItem.SetValue(0, index == 0 ? targetWidth / AgeUtils.CurrentUpscaleFactor() : 0f);
					widthModifierItem.SetValue(1, this.ContentGroup.Width / AgeUtils.CurrentUpscaleFactor());
					widthModifierItem.StartDelay = index * this.DelayInterval;
				}

				if (this.BackgroundGroup.AgeFirstModifierSet.TryGetModifierItem("AgeTransform", "Width", out widthModifierItem))
				{
					widthModifierItem.SetValue(1, this.BackgroundGroup.Width / AgeUtils.CurrentUpscaleFactor());
					widthModifierItem.StartDelay = index * this.DelayInterval;
				}

				// With instant set to true, Animate resets the modifiers in the inverse direction
				// instead of starting them.
				this.Animate(animateForward, true);
			}
		}
		else if (this.GuiNotification is NotificationHackingOperationBackdoorDiscovered)
		{
			// Only this notification type has its tooltip text re-read on a repeat refresh. Other
			// types keep the text set on their first bind.
			this.Tooltip.Content = this.GuiNotification.GetDescription();
		}

		// Read notifications are drawn at 0.75 alpha and unread ones at full alpha. This runs on
		// every call, so a change in read state shows on the next Refresh.
		this.ContentGroup.Alpha = this.GuiNotification.AlreadyRead ? 0.75f : 1f;
	}

	public void Animate(bool forward, bool instant = false)
	{
		if (instant)
		{
			this.ContentGroup.ResetAllModifiers(!forward);
			this.BackgroundGroup.ResetAllModifiers(!forward);
		}
		else
		{
			this.ContentGroup.StartAllModifiers(forward);
			this.BackgroundGroup.StartAllModifiers(forward);
		}
	}

	private void OnLeftClickCb(GameObject obj = null)
	{
		// The sound is chosen before AlreadyRead is set below, so the first-show sound plays only
		// on the first click.
		if (this.GuiNotification.AlreadyRead)
		{
			Gui.PlaySoundTag(Gui.GetSoundDefinition(this.GuiNotification.GuiElement, GuiNotification.SoundTag.OnShow));
		}
		else
		{
			Gui.PlaySoundTag(Gui.GetSoundDefinition(this.GuiNotification.GuiElement, GuiNotification.SoundTag.OnFirstShow));
		}

		this.GuiNotification.AlreadyRead = true;

		IScanNotification scanNotification = this.GuiNotification as IScanNotification;
		if (scanNotification != null)
		{
			scanNotification.OnActivate();
		}

		// Outside the scan view, when the panel is animated, a mouse leave is simulated on its
		// hover area.
		if (!Gui.GuiGameWindowService.IsInScanView && this.client.Animated)
		{
			this.client.HoverArea.MouseLeave(AgeManager.Instance.Cursor);
		}

		// The panel is refreshed so that this entry's new read state is picked up.
		this.client.RefreshNow();
	}

	private void OnRightClickCb(GameObject obj = null)
	{
		Gui.GuiNotificationService.DismissGuiNotification(this.GuiNotification);
	}
}
