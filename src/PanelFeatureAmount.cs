/*
 * Displays the target's preformatted amount text and hides the row when that text is null or
 * empty.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;

public class PanelFeatureAmount : GuiPanelFeature
{
	public AgePrimitiveLabel AmountLabel;

	public override void Bind(string content, object target, object context)
	{
		base.Bind(content, target, context);
		if (target == null)
		{
			FailAndHide("Target is null.");
			return;
		}
		IAmountProvider amountProvider = this.target as IAmountProvider;
		if (amountProvider == null)
		{
			FailAndHide("AmountProvider provider is null.");
			return;
		}
		base.AgeTransform.Visible = !string.IsNullOrEmpty(amountProvider.FormattedAmount);
		if (base.AgeTransform.Visible)
		{
			AmountLabel.Text = amountProvider.FormattedAmount;
			// Extents are recomputed before arranging children so the layout uses the size of the
			// new text.
			AmountLabel.AgeTransform.ComputeExtents();
			base.AgeTransform.ArrangeChildren(false);
		}
	}
}
