/*
 * Shows the target's AffectedBy text and sizes the panel to fit the label. The panel is hidden
 * when there is no text.
 */
using Cyrotor.Unity.Gui;
using UnityEngine;

public class PanelFeatureHeroClassAffectingOdds : GuiPanelFeature
{
    public AgePrimitiveLabel ModifiersLabel;

    public override void Bind(string content, object target, object context)
    {
        base.Bind(content, target, context);
        if (target == null)
        {
            this.FailAndHide("Target is null.", new object[0]);
        }
        else
        {
            IHeroClassAffectingOddsProvider heroClassAffectingOddsProvider = this.target as IHeroClassAffectingOddsProvider;
            if (heroClassAffectingOddsProvider == null)
            {
                this.FailAndHide("Target '{0}' is not a IPoliticsScoreModifiersProvider.", new object[]
                {
                    this.target
                });
            }
            else if (string.IsNullOrEmpty(heroClassAffectingOddsProvider.AffectedBy))
            {
                // Null or empty text hides the whole panel instead of failing.
                base.AgeTransform.Visible = false;
            }
            else
            {
                this.ModifiersLabel.Text = heroClassAffectingOddsProvider.AffectedBy;
                // The height is the label's top margin, plus its height, plus its bottom margin,
                // and is at least minimumHeight. For example, margins of 4 and 4 around a 20-high
                // label give 28, which is raised if minimumHeight is larger.
                base.AgeTransform.Height = this.ModifiersLabel.AgeTransform.PixelMarginTop + this.ModifiersLabel.AgeTransform.Height + this.ModifiersLabel.AgeTransform.PixelMarginBottom;
                base.AgeTransform.Height = Mathf.Max(base.AgeTransform.Height, (float)this.minimumHeight);
            }
        }
    }
}
