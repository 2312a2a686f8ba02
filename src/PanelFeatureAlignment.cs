/*
 * Shows the target's diplomatic alignment as a localized, tinted label. The row is hidden when the
 * target lacks IAlignmentProvider, the alignment is Neutral, or no GUI element matches it.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;

public class PanelFeatureAlignment : GuiPanelFeature
{
	public AgePrimitiveLabel ValueLabel;

	public override void Bind(string content, object target, object context)
	{
		base.Bind(content, target, context);
		if (target == null)
		{
			FailAndHide("Target is null.");
			return;
		}
		IAlignmentProvider alignmentProvider = this.target as IAlignmentProvider;
		if (alignmentProvider == null)
		{
			base.AgeTransform.Visible = false;
		}
		else
		{
			if (alignmentProvider.Alignment == DiplomaticTermAlignment.Neutral)
			{
				base.AgeTransform.Visible = false;
				return;
			}
			// The element key is "Alignment" followed by the enum name, so each non-neutral value
			// needs a matching extended GUI element.
			ExtendedGuiElement extendedGuiElement = Gui.GetExtendedGuiElement("Alignment" + alignmentProvider.Alignment.ToString());
			if (extendedGuiElement == null)
			{
				base.AgeTransform.Visible = false;
				return;
			}
			base.AgeTransform.Visible = true;
			ValueLabel.Text = Gui.Localize(extendedGuiElement.Title);
			ValueLabel.TintColor = extendedGuiElement.Color;
		}
	}
}
