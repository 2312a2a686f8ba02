/*
 * Shows one trivia entry: a localized title and tooltip, a formatted value with its unit icon, and
 * either an animated model or a still image.
 */
using Cyrotor.Extensions;
using UnityEngine;

public class VictoryScreenTriviaItem : GuiBehaviour
{
	// Members
	[SerializeField]
	public AgePrimitiveLabel TitleLabel;

	[SerializeField]
	public AgePrimitiveImage StillImage;

	[SerializeField]
	public AnimatedPortraitDisplay AnimatedImage;

	[SerializeField]
	public AgePrimitiveLabel DescriptionLabel;

	[SerializeField]
	public AgePrimitiveImage DescriptionUnit;

	// Methods
	public void Bind(OfflineEmpire.Trivia trivia)
	{
		this.AgeTransform.AgeTooltip.Content = Gui.Localize(trivia.Description);

		this.TitleLabel.Text = Gui.Localize(trivia.Title);

		this.DescriptionLabel.Text = FloatExtensions.ToString(trivia.Value, 0, false, false);
		this.DescriptionUnit.Image = trivia.Unit;
		// The parent of the value label re-arranges its children after the value and unit change.
		this.DescriptionLabel.AgeTransform.Parent.ArrangeChildren(false);

		if (trivia.IsAnimated)
		{
			this.StillImage.AgeTransform.Visible = false;
			this.AnimatedImage.AgeTransform.Visible = true;
			this.AnimatedImage.Bind(trivia.Model);
		}
		else
		{
			this.AnimatedImage.AgeTransform.Visible = false;
			this.StillImage.AgeTransform.Visible = true;
			// Without an image, the still image keeps whatever it showed before.
			if (null != trivia.Image)
			{
				this.StillImage.Image = trivia.Image;
			}
		}
	}

	public void Unbind()
	{
		// Only the animated display is released; the labels keep their content.
		this.AnimatedImage.Unbind();
	}
}
