/*
 * Shows a target's political modifier text. The panel hides when the target has no
 * IPoliticalModifierProvider or the modifier is empty.
 */
using Cyrotor;

public class PanelFeaturePoliticalModifier : GuiPanelFeature
{
	public AgePrimitiveLabel Value;

	public override void Bind(string content, object target, object context)
	{
		base.Bind(content, target, context);
		if (target == null)
		{
			FailAndHide("Target is null.");
			return;
		}
		IPoliticalModifierProvider politicalModifierProvider = this.target as IPoliticalModifierProvider;
		if (politicalModifierProvider == null)
		{
			base.AgeTransform.Visible = false;
			return;
		}
		string politicalModifier = politicalModifierProvider.PoliticalModifier;
		if (StaticString.IsNullOrEmpty(politicalModifier))
		{
			base.AgeTransform.Visible = false;
			return;
		}
		// Visibility is restored here because an earlier bind may have hidden the panel.
		base.AgeTransform.Visible = true;
		Value.Text = politicalModifier;
		// The panel height wraps the label and its margins, for example 4 + 20 + 4 = 28.
		base.AgeTransform.Height = Value.AgeTransform.PixelMarginTop + Value.AgeTransform.Height + Value.AgeTransform.PixelMarginBottom;
	}
}
