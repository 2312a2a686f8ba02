/*
 * Sizes a separator around its label: the label height plus twice its top margin, but never below
 * 20 pixels scaled by the upscale factor.
 */
using Cyrotor.Unity.Gui;

public class PanelFeatureSlotSeparator : GuiPanelFeature
{
	private const int MinHeight = 20;

	public AgePrimitiveLabel Label;

	public override void Bind(string content, object target, object context)
	{
		base.Bind(content, target, context);
		// The text is computed first so the label height is current before it is used.
		this.Label.ComputeText();
		base.AgeTransform.Height = this.Label.AgeTransform.Height + 2f * this.Label.AgeTransform.PixelMarginTop;
		// A label of 12 with margin 3 gives 18, which is raised to 20 at factor 1.
		if (base.AgeTransform.Height < 20f * AgeUtils.CurrentUpscaleFactor())
		{
			base.AgeTransform.Height = 20f * AgeUtils.CurrentUpscaleFactor();
		}
	}
}
