/*
 * Shows the localized list of events affecting politics for a target exposing
 * IPoliticsAffectingEventsProvider, and hides the panel when that text is null or empty.
 */
using UnityEngine;

public class PanelFeaturePoliticsAffectingEvents : GuiPanelFeature
{
	public AgePrimitiveLabel ModifiersLabel;

	public override void Bind(string content, object target, object context)
	{
		base.Bind(content, target, context);
		if (target == null)
		{
			FailAndHide("Target is null.");
			return;
		}
		IPoliticsAffectingEventsProvider politicsAffectingEventsProvider = this.target as IPoliticsAffectingEventsProvider;
		if (politicsAffectingEventsProvider == null)
		{
			FailAndHide("Target '{0}' is not a IPoliticsScoreModifiersProvider.", this.target);
			return;
		}
		if (string.IsNullOrEmpty(politicsAffectingEventsProvider.PoliticsAffectingEvents))
		{
			base.AgeTransform.Visible = false;
			return;
		}
		string text = Gui.Localize(politicsAffectingEventsProvider.PoliticsAffectingEvents);
		// When an inspected-property filter exists and allows honor, happiness wording is swapped
		// for honor wording. With no filter, the text is used as it is.
		ModifiersLabel.Text = ((Gui.InspectedPropertyFilterProvider != null && Gui.InspectedPropertyFilterProvider.CanUseHonor) ? Gui.ReplaceHappinessByHonor(text) : text);
		// The height first wraps the label and its margins, then is raised to minimumHeight if
		// smaller. For example, 28 with a minimum of 40 gives 40.
		base.AgeTransform.Height = ModifiersLabel.AgeTransform.PixelMarginTop + ModifiersLabel.AgeTransform.Height + ModifiersLabel.AgeTransform.PixelMarginBottom;
		base.AgeTransform.Height = Mathf.Max(base.AgeTransform.Height, minimumHeight);
	}
}
