/*
 * Shows a forced-law description, and hides the panel for laws that are not forced.
 */
using Cyrotor.Unity.Gui;

public class PanelFeatureLawForced : GuiPanelFeature
{
    public AgePrimitiveLabel DescriptionLabel;

    public override void Bind(string content, object target, object context)
    {
        base.Bind(content, target, context);
        ILawForcedProvider lawForcedProvider = target as ILawForcedProvider;
        if (lawForcedProvider == null)
        {
            this.FailAndHide("PanelFeatureLawForced expects target ILawForcedProvider. Got {0}", new object[]
            {
                target.GetType()
            });
        }
        else if (!lawForcedProvider.IsForced)
        {
            base.AgeTransform.Visible = false;
        }
        else
        {
            // The text comes from the forced-law subcategory's description, not from the target,
            // so every forced law shows the same text; the panel then fits to its content.
            this.DescriptionLabel.Text = Gui.GetDescription(global::LawCard.SubCategoryForcedLaw);
            base.AgeTransform.FitToLastVisibleChildVertically();
        }
    }
}
