/*
 * Builds a row listing the plays that affect the bound target. The target must implement
 * IAffectingPlaysProvider. A null or empty name list hides the row; otherwise one or two play
 * titles are localized into the label and the row is sized around it.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;

public class PanelFeatureAffectedByPlay : GuiPanelFeature
{
	public AgePrimitiveLabel Label;

	public override void Bind(string content, object target, object context)
	{
		base.Bind(content, target, context);
		if (target == null)
		{
			FailAndHide("Target is null.");
			return;
		}
		IAffectingPlaysProvider affectingPlaysProvider = this.target as IAffectingPlaysProvider;
		if (affectingPlaysProvider == null)
		{
			FailAndHide("Target '{0}' is not a IEncounterPlaysProvider.", this.target);
			return;
		}
		if (affectingPlaysProvider.AffectingPlayNames == null || affectingPlaysProvider.AffectingPlayNames.Count == 0)
		{
			base.AgeTransform.Visible = false;
			return;
		}
		// Only the first two names are shown. With three or more entries the two-plays text is
		// still used and the rest are left out.
		if (affectingPlaysProvider.AffectingPlayNames.Count == 1)
		{
			Label.Text = Gui.Localize("%PanelFeatureAffectedByOnePlayDescription", Gui.GetLocalizedTitle((StaticString)affectingPlaysProvider.AffectingPlayNames[0], false));
		}
		else
		{
			Label.Text = Gui.Localize("%PanelFeatureAffectedByTwoPlaysDescription", Gui.GetLocalizedTitle((StaticString)affectingPlaysProvider.AffectingPlayNames[0], false), Gui.GetLocalizedTitle((StaticString)affectingPlaysProvider.AffectingPlayNames[1], false));
		}
		// Height is the label height plus its top margin counted twice, then floored at
		// minimumHeight.
		base.AgeTransform.Height = Label.AgeTransform.Height + 2f * Label.AgeTransform.PixelMarginTop;
		base.AgeTransform.Height = UnityEngine.Mathf.Max(base.AgeTransform.Height, base.minimumHeight);
	}
}
