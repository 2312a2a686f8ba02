/*
 * Shows a notification for newly unlocked content, filling title, lore and description from the
 * content's GUI element, looked up by name in OnBeginShow. Refresh chooses the visual: when the
 * element loads a model, the static image is hidden and the model is bound to PortraitDisplay;
 * otherwise the mood texture is shown and the portrait is hidden. OnEndHide unbinds the portrait
 * so no model stays bound between shows.
 */
using UnityEngine;

using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;


public class NewUnlockedContentNotificationWindow : NotificationWindow
{
	#region Properties

	public AgePrimitiveLabel TitleLabel;
	public AgeControlScrollView LoreScrollView;
	public AgePrimitiveLabel LoreDescriptionLabel;
	public AnimatedPortraitDisplay PortraitDisplay;

	private NotificationNewUnlockedContent NotificationNewUnlockedContent
	{
		get;
		set;
	}

	private ContentGuiElement UnlockedContentGuiElement
	{
		get;
		set;
	}

	#endregion

	#region Class variables

	AgeModifierTypewriter loreModifier;

	#endregion

	protected override void Awake()
	{
		base.Awake();
		loreModifier = LoreDescriptionLabel.GetComponent<AgeModifierTypewriter>();
	}

	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);

		this.NotificationNewUnlockedContent = this.GuiNotification as NotificationNewUnlockedContent;
		Gui.AssertNotNull(this.NotificationNewUnlockedContent);

		this.UnlockedContentGuiElement = Gui.GetGuiElement(this.NotificationNewUnlockedContent.UnlockedContentName) as ContentGuiElement;
		Gui.AssertNotNull(this.UnlockedContentGuiElement);

		this.TitleLabel.Text = Gui.Localize(this.UnlockedContentGuiElement.Title);
		this.LoreDescriptionLabel.Text = Gui.Localize(this.UnlockedContentGuiElement.LoreDescription);

		// A first show types the lore out; later shows jump to its end and recompute the label so
		// the full text appears.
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
	}

	protected override void OnEndHide()
	{
		// PortraitDisplay is optional, so every use checks it for null, and it is unbound only
		// when a model was bound.
		if (this.PortraitDisplay != null && this.PortraitDisplay.IsBinded)
		{
			this.PortraitDisplay.Unbind();
		}
		base.OnEndHide();
	}


	protected override void Refresh()
	{
		// A non-null model takes precedence over the mood texture; the image and portrait
		// visibilities are set as a pair so only one of them shows.
		GameObject portraitObject = this.UnlockedContentGuiElement.LoadModel();
		if (portraitObject != null)
		{
			NotificationImage.AgeTransform.Visible = false;

			if (this.PortraitDisplay != null)
			{
				this.PortraitDisplay.AgeTransform.Visible = true;
				this.PortraitDisplay.Bind(portraitObject, null, true, true, null, null, null);
			}
		}
		else
		{
			NotificationImage.Texture = Gui.GetTexture(this.UnlockedContentGuiElement, Gui.ImageSize.Mood, null);
			NotificationImage.AgeTransform.Visible = true;

			if (this.PortraitDisplay != null)
			{
				this.PortraitDisplay.AgeTransform.Visible = false;
			}
		}

		base.Refresh();
		NotificationDescription.Text = Gui.Localize(this.UnlockedContentGuiElement.ContentDescription);
	}

}
