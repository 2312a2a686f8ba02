/*
 * Shows a notification for downloadable content that has become available, filling title, lore,
 * description, mood image and a tutorial notice from the content's GUI element. OnBeginShow
 * resolves the notification and the element by the content's name and fills the labels. Refresh
 * then reads that same element, so it relies on OnBeginShow having run first. The tutorial group
 * appears only when tutorials are forcefully enabled, with a tooltip that depends on the session
 * mode.
 */
using System;
using UnityEngine;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Session;

public class NewDownloadableContentNotificationWindow : NotificationWindow
{
	#region Properties

	public AgePrimitiveLabel TitleLabel;
	public AgeControlScrollView LoreScrollView;
	public AgePrimitiveLabel LoreDescriptionLabel;
	public AgeTransform TutorialGroup;

	private static readonly StaticString TutorialLocalizationKey = "%NotificationNewDownloadableContentTutorialEnabledDescription";

	private NotificationNewDownloadableContent NotificationNewDownloadableContent
	{
		get;
		set;
	}

	private DownloadableContentGuiElement DownloadableContentGuiElement
	{
		get;
		set;
	}

	#endregion

	#region Class variables

	AgeModifierTypewriter loreModifier;

	#endregion

	/// <summary>
	/// The lore typewriter is looked up once and reused on every show.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();
		loreModifier = LoreDescriptionLabel.GetComponent<AgeModifierTypewriter>();
	}

	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);

		this.NotificationNewDownloadableContent = this.GuiNotification as NotificationNewDownloadableContent;
		Gui.AssertNotNull(this.NotificationNewDownloadableContent);

		this.DownloadableContentGuiElement = Gui.GetGuiElement(this.NotificationNewDownloadableContent.DownloadableContentName) as DownloadableContentGuiElement;
		Gui.AssertNotNull(this.DownloadableContentGuiElement);

		this.TitleLabel.Text = Gui.Localize(this.DownloadableContentGuiElement.Title);
		this.LoreDescriptionLabel.Text = Gui.Localize(this.DownloadableContentGuiElement.LoreDescription);

		// A first show types the lore out; later shows jump the typewriter to its end, set both
		// cursors to -1 and recompute the label so the full text appears.
		if (FirstShow)
		{
			loreModifier.SetupModifier(LoreDescriptionLabel.Text, /* move here */ 0, 50f);
		}
		else
		{
			loreModifier.GetComponent<AgeModifierTypewriter>().ResetToEnd();
			LoreDescriptionLabel.CurrentLine = -1;
			LoreDescriptionLabel.CurrentCharInLine = -1;
			LoreDescriptionLabel.ComputeText();
		}


		IGameplayOptionsService gameplayOptionsService = Services.GetService<IGameplayOptionsService>();
		Gui.AssertNotNull(gameplayOptionsService);

		// The group's visibility is read back on the next line to decide whether a tooltip is
		// needed.
		TutorialGroup.Visible = gameplayOptionsService.TutorialForcefullyEnabled;

		if (TutorialGroup.Visible)
		{
			// Update tooltip if not enabled forcefully was because of multiplayer
			ISessionService sessionService = Services.GetService<ISessionService>();
			Gui.AssertNotNull(sessionService);
			Gui.AssertNotNull(sessionService.Session);

			// Single-player sessions get the plain key; any other mode gets the key formatted with
			// the TutorialDisabledInMultiplayer failure flag.
			if (sessionService.Session.SessionMode == SessionMode.Single)
				TutorialGroup.AgeTooltip.Content = TutorialLocalizationKey;
			else
				TutorialGroup.AgeTooltip.Content = Gui.FormatFailure(TutorialLocalizationKey, FailureFlags.TutorialDisabledInMultiplayer, null, null, null, Gui.Rounding.None);
		}
	}


	/// <summary>
	/// Reads DownloadableContentGuiElement, which OnBeginShow sets before this runs.
	/// </summary>
	protected override void Refresh()
	{
		base.Refresh();

		NotificationDescription.Text = Gui.Localize(this.DownloadableContentGuiElement.ContentDescription);
		NotificationImage.Texture = Gui.GetTexture(this.DownloadableContentGuiElement, Gui.ImageSize.Mood, null);
	}

}
