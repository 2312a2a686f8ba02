/*
 * Shows how many turns remain before a law can be abrogated. The panel is visible only when the
 * law can be abrogated and the delay is positive.
 */
using Cyrotor.Unity.Gui;

public class PanelFeatureLawAbrogationDetails : GuiPanelFeature
{
    public AgeTransform RemainingTurnGroup;

    public AgePrimitiveLabel RemainingTurnLabel;

    public override void Bind(string content, object target, object context)
    {
        base.Bind(content, target, context);
        ILawAbrogationDetailsProvider lawAbrogationDetailsProvider = target as ILawAbrogationDetailsProvider;
        if (lawAbrogationDetailsProvider == null)
        {
            this.FailAndHide("{0} is expecting ILawAbrogationDetailsProvider. Got {1}", new object[]
            {
                base.GetType(),
                target.GetType()
            });
        }
        else
        {
            // A delay of 0 hides the panel even when CanBeAbrogated is true, and so does a law
            // that cannot be abrogated.
            base.AgeTransform.Visible = (lawAbrogationDetailsProvider.CanBeAbrogated && lawAbrogationDetailsProvider.AbrogationDelay > 0);
            if (base.AgeTransform.Visible)
            {
                // The delay is wrapped in the variable colour and revert markers and followed by a
                // "[turn]" token. For example, a delay of 3 reads as a coloured "3" then "
                // [turn]".
                this.RemainingTurnLabel.Text = string.Format("{0} [turn]", Gui.VariableColorString + lawAbrogationDetailsProvider.AbrogationDelay.ToString() + Gui.RevertString);
            }
        }
    }
}
