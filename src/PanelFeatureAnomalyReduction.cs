/*
 * Describes an anomaly reduction in progress on a planet and names the reducing empire's leader.
 * For the player's own empire it also gives the remaining turns.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;

public class PanelFeatureAnomalyReduction : GuiPanelFeature
{
	public AgePrimitiveLabel Description;

	public override void Bind(string content, object target, object context)
	{
		base.Bind(content, target, context);
		IAnomalyReductionProvider anomalyReductionProvider = target as IAnomalyReductionProvider;
		if (anomalyReductionProvider == null)
		{
			FailAndHide("Target is not IAnomalyReductionProvider.");
		}
		else if (anomalyReductionProvider == null || anomalyReductionProvider.AnomalyReductionInProgress == null || (byte)anomalyReductionProvider.AnomalyReductionInProgress.State > 2)
		{
			// Reached when no reduction is in progress or its State, read as a byte, is above 2.
			base.AgeTransform.Visible = false;
		}
		else if (!StaticString.IsNullOrEmpty(anomalyReductionProvider.AnomalyName) && anomalyReductionProvider.AnomalyName != (StaticString)anomalyReductionProvider.AnomalyReductionInProgress.AnomalyReductionDefinition.SourceAnomalyReference)
		{
			// Also hidden when the provider names an anomaly that differs from the reduction's
			// source anomaly reference; an empty name skips this check.
			base.AgeTransform.Visible = false;
		}
		else
		{
			GuiEmpire guiEmpire = Gui.GuiWrapperProviderService.GetGuiEmpire(anomalyReductionProvider.AnomalyReductionInProgress.Empire);
			Gui.AssertNotNull(guiEmpire);
			string text = Gui.Localize("%PlanetReduceAnomalyWithJuggernautInProgressDescription", Gui.HighlightText(anomalyReductionProvider.PlanetTitle), guiEmpire.GetLeaderName(Gui.PlayerEmpire));
			if (guiEmpire.Index == Gui.PlayerEmpire.Index)
			{
				// The remaining-turns suffix goes on a new line. It is added only when the
				// reducing empire's index equals the player empire's.
				text = text + "\n" + Gui.Localize("%PanelFeatureRemainingTurnsTitle") + " " + Gui.HighlightText(anomalyReductionProvider.AnomalyReductionInProgress.GetRemainingTurns() + "[turn]");
			}
			Description.Text = text;
			base.AgeTransform.ArrangeChildren(false);
		}
	}
}
