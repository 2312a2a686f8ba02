/*
 * Shows which politics a target influences, as the politics title or as its symbol depending on
 * DisplayName. The panel hides when the target is not an IPoliticalImpactProvider or names no
 * politics.
 */
using Cyrotor;

public class PanelFeaturePoliticalImpact : GuiPanelFeature
{
	public AgeTransform ImpactSymbol;

	public AgePrimitiveLabel PoliticsLabel;

	public bool DisplayName = true;

	public override void Bind(string content, object target, object context)
	{
		base.Bind(content, target, context);
		if (target == null)
		{
			FailAndHide("Target is null.");
			return;
		}
		IPoliticalImpactProvider politicalImpactProvider = this.target as IPoliticalImpactProvider;
		if (politicalImpactProvider == null)
		{
			base.AgeTransform.Visible = false;
			return;
		}
		StaticString impactedPoliticsName = politicalImpactProvider.ImpactedPoliticsName;
		if (StaticString.IsNullOrEmpty(impactedPoliticsName))
		{
			base.AgeTransform.Visible = false;
			return;
		}
		// Visibility is set back explicitly, because an earlier bind to another target may have
		// hidden this panel.
		base.AgeTransform.Visible = true;
		if (DisplayName)
		{
			PoliticsLabel.Text = Gui.GuiWrapperProviderService.GetGuiPolitics(impactedPoliticsName).Title;
		}
		else
		{
			PoliticsLabel.Text = Gui.GuiWrapperProviderService.GetGuiPolitics(impactedPoliticsName).SymbolString;
		}
		// The symbol's right margin equals the label width plus the label's margin, for example 50
		// + 4 = 54, so the symbol stays clear of the label.
		ImpactSymbol.PixelMarginRight = PoliticsLabel.AgeTransform.Width + PoliticsLabel.AgeTransform.PixelMarginRight;
	}
}
