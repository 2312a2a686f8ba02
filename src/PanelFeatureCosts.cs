/*
 * Shows the target's final cost string for a cost-resolution context that has an empire. It
 * appends the turns needed when the provider allows it and the count is in range, then sizes the
 * optional cost line around the label.
 */
using Cyrotor.Unity.Gui;

public class PanelFeatureCosts : GuiPanelFeature
{
	public const float CostLineMinimalHeight = 20f;

	/// <summary>
	/// Cost text followed by a turn count, e.g. "50 (3[turnColored])".
	/// </summary>
	public static string CostWithTurnsFormat = "{0} ({1}[turnColored])";

	public AgeTransform CostLine;

	public AgePrimitiveLabel CostsLabel;

	public override void Bind(string content, object target, object context)
	{
		base.Bind(content, target, context);
		if (target == null)
		{
			FailAndHide("Target is null.");
			return;
		}
		if (context == null)
		{
			FailAndHide("Context is null.");
			return;
		}
		IFinalCostsProvider finalCostsProvider = this.target as IFinalCostsProvider;
		if (finalCostsProvider == null)
		{
			FailAndHide("Target '{0}' is not a IFinalCostsProvider.", this.target);
			return;
		}
		ICostResolutionContext costResolutionContext = this.context as ICostResolutionContext;
		if (costResolutionContext == null)
		{
			FailAndHide("Context '{0}' is not a ICostResolutionContext.", this.context);
			return;
		}
		if (costResolutionContext.Empire == null)
		{
			FailAndHide("Context '{0}' has no Empire.", this.context);
			return;
		}
		string costsText = finalCostsProvider.GetFinalCostsString(costResolutionContext);
		if (string.IsNullOrEmpty(costsText))
		{
			base.AgeTransform.Visible = false;
			return;
		}
		base.AgeTransform.Visible = true;
		CostsLabel.Text = string.Empty;
		// The label is detached from the bottom and sized to its text so its height can be
		// measured. Both settings are reversed once CostLine is sized.
		CostsLabel.AgeTransform.AttachBottom = false;
		CostsLabel.AdjustHeightToContent = true;
		IFinalCostsProviderExtended finalCostsProviderExtended = finalCostsProvider as IFinalCostsProviderExtended;
		// Only extended providers can refuse turn counts; plain providers always go through the
		// turn computation.
		if (finalCostsProviderExtended != null && !finalCostsProviderExtended.CanAddTurnsToFinalCostsString(costResolutionContext))
		{
			CostsLabel.Text = costsText;
		}
		else
		{
			int remainingTurns = PanelFeatureRemainingTurnsCostProvider.ComputeTurns(context, this.target as ICostProvider, this.context as ICostResolutionContext, this.target as Cyrotor.Unity.Framework.IPrerequisiteProvider, this.target as IMetaPrerequisiteProvider);
			// Counts above 1000 or not positive show the bare cost; e.g. 3 turns gives the cost
			// followed by "(3[turnColored])".
			if (remainingTurns > 1000 || remainingTurns <= 0)
			{
				CostsLabel.Text = costsText;
			}
			else
			{
				CostsLabel.Text = string.Format(CostWithTurnsFormat, costsText, remainingTurns.ToString());
			}
		}
		if (CostLine != null)
		{
			// Single-line text is aligned middle-right and multi-line text upper-right.
			CostsLabel.Alignement = ((CostsLabel.TextLines.Count <= 1) ? AgeTextAnchor.MiddleRight : AgeTextAnchor.UpperRight);
			CostLine.Height = CostsLabel.AgeTransform.Height + CostsLabel.AgeTransform.PixelMarginTop + CostsLabel.AgeTransform.PixelMarginBottom;
			CostsLabel.AgeTransform.AttachBottom = true;
			CostsLabel.AdjustHeightToContent = false;
			// Threshold is 20 pixels times the upscale factor; e.g. at factor 1.5, a line shorter
			// than 30 is reset to minimumHeight.
			if (CostLine.Height < 20f * AgeUtils.CurrentUpscaleFactor())
			{
				CostLine.Height = base.minimumHeight;
			}
		}
		base.AgeTransform.ArrangeChildren(false);
	}
}
