/*
 * Shows a target's failure information as one formatted text. A target of the wrong type is
 * reported as a failure, and an empty formatted text hides the panel. Otherwise the label is
 * filled and the height is fitted, never below the minimum.
 */
using Cyrotor.Unity.Gui;
using Cyrotor;
using UnityEngine;

public class PanelFeatureFailureInfos : GuiPanelFeature
{
    public AgePrimitiveLabel FailureInfosLabel;
    
    public override void Bind(string content, object target, object context)
    {
        base.Bind(content, target, context);
        if (target == null)
        {
            FailAndHide("Target is null.");
            return;
        }
        IFailureInfosProvider failureInfosProvider = this.target as IFailureInfosProvider;
        if (failureInfosProvider == null)
        {
            FailAndHide("Target '{0}' is not a IFailureInfosProvider.", new object[]
            {
                this.target
            });
            return;
        }
        string text = Gui.FormatFailureInfos(failureInfosProvider.FailureInfos, Gui.Rounding.None);
        if (string.IsNullOrEmpty(text))
        {
            base.AgeTransform.Visible = false;
            return;
        }
        this.FailureInfosLabel.Text = text;
        base.AgeTransform.FitToLastVisibleChildVertically();
        // Fitting can shrink the panel below minimumHeight, and the Max restores it, e.g. a fitted
        // 18 with a minimum of 32 gives 32.
        base.AgeTransform.Height = Mathf.Max(base.AgeTransform.Height, this.minimumHeight);
    }
}
