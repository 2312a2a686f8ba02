/*
 * Shows the target's description text and hides the row when it is empty. Otherwise the row is
 * sized to the label height plus twice its top margin, floored at minimumHeight.
 */
using Cyrotor.Unity.Gui;

public class PanelFeatureDescription : GuiPanelFeature
{
	public AgePrimitiveLabel DescriptionLabel;

	public override void Bind(string content, object target, object context)
	{
		base.Bind(content, target, context);
		if (target == null)
		{
			FailAndHide("Target is null.");
			return;
		}
		IDescriptionProvider descriptionProvider = this.target as IDescriptionProvider;
		if (descriptionProvider == null)
		{
			FailAndHide("Target '{0}' is not a IDescriptionProvider.", this.target);
		}
		else if (string.IsNullOrEmpty(descriptionProvider.Description))
		{
			base.AgeTransform.Visible = false;
		}
		else
		{
			DescriptionLabel.Text = descriptionProvider.Description;
			// E.g. a label height of 40 and a top margin of 5 give a height of 50.
			base.AgeTransform.Height = DescriptionLabel.AgeTransform.Height + 2f * DescriptionLabel.AgeTransform.PixelMarginTop;
			base.AgeTransform.Height = UnityEngine.Mathf.Max(base.AgeTransform.Height, base.minimumHeight);
		}
	}
}
