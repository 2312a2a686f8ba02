/*
 * Shows the remaining turn count when the provider reports one, otherwise the full duration, each
 * under its own localized title. The row hides when the duration key is empty.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;

public class PanelFeatureDuration : GuiPanelFeature
{
	public static readonly StaticString DurationLocalization = new StaticString("%PanelFeatureDurationTitle");

	public static readonly StaticString RemainingTurnsLocalization = new StaticString("%PanelFeatureRemainingTurnsTitle");

	public AgePrimitiveLabel RemainingTurnLabel;

	public AgePrimitiveLabel DurationLabel;

	public AgePrimitiveLabel Title;

	public override void Bind(string content, object target, object context)
	{
		base.Bind(content, target, context);
		if (target == null)
		{
			FailAndHide("Target is null.");
			return;
		}
		IDurationProvider durationProvider = this.target as IDurationProvider;
		if (durationProvider == null)
		{
			// A target without IDurationProvider is only logged, not hidden; its ToString plus "
			// Title" is shown as the duration text.
			Gui.LogWarning(GetType() + ": Target '{0}' is not a IDurationProvider.", this.target);
			DurationLabel.Text = target.ToString() + " Title";
			return;
		}
		if (string.IsNullOrEmpty(durationProvider.DurationLocalizationKey))
		{
			base.AgeTransform.Visible = false;
			return;
		}
		// A negative RemainingTurns means none, so the duration key and DurationTurns are used
		// instead.
		bool hasRemainingTurns = durationProvider.RemainingTurns >= 0;
		RemainingTurnLabel.Text = Gui.Localize(hasRemainingTurns ? durationProvider.RemainingTurnsLocalizationKey : durationProvider.DurationLocalizationKey);
		int shownTurns = hasRemainingTurns ? durationProvider.RemainingTurns : durationProvider.DurationTurns;
		// 1000 turns or more displays as "[infinite]"; e.g. 4 gives "4[turnColored]".
		DurationLabel.Text = $"{((shownTurns < 1000) ? shownTurns.ToString() : "[infinite]")}[turnColored]";
		base.AgeTransform.ArrangeChildren(false);
		Title.AgeTransform.CenterOnParentVertically();
		base.AgeTransform.FitToLastVisibleChildVertically();
		// The final height follows the title's height, floored at minimumHeight, and replaces the
		// fitted height.
		base.AgeTransform.Height = UnityEngine.Mathf.Max(Title.AgeTransform.Height, base.minimumHeight);
	}
}
