/*
 * Shows how many empire points a target yields, resolved against a cost-resolution context. Bind
 * requires both a target and a context, and it reports a context of the wrong type as a failure.
 * It hides the panel when the target gives no points, when the gain is exactly zero or when the
 * gain string is null or empty. The formatted string is shown only when every check passes.
 */
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using Cyrotor;
using UnityEngine;

public class PanelFeatureEmpirePointGain : GuiPanelFeature
{
    public AgePrimitiveLabel GainValue;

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
        ICostResolutionContext costResolutionContext = this.context as ICostResolutionContext;
        if (costResolutionContext == null)
        {
            FailAndHide("Context '{0}' is not a ICostResolutionContext.", new object[]
            {
                this.context
            });
            return;
        }
        IEmpirePointGainProvider empirePointGainProvider = this.target as IEmpirePointGainProvider;
        if (empirePointGainProvider == null)
        {
            base.AgeTransform.Visible = false;
            return;
        }
        float empirePointGain = empirePointGainProvider.GetEmpirePointGain(costResolutionContext);
        // Only exactly 0 hides the panel, so negative gains are still shown.
        if (empirePointGain == 0f)
        {
            base.AgeTransform.Visible = false;
            return;
        }
        string empirePointGainString = empirePointGainProvider.GetEmpirePointGainString(costResolutionContext);
        // The text is fetched apart from the number, so a nonzero gain whose string is null or
        // empty still hides the panel.
        if (string.IsNullOrEmpty(empirePointGainString))
        {
            base.AgeTransform.Visible = false;
            return;
        }
        base.AgeTransform.Visible = true;
        this.GainValue.Text = empirePointGainString;
    }
}
