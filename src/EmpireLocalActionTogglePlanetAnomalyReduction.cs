/*
 * When the player cancels an anomaly reduction, asks for confirmation naming the reduction. OK
 * leads to OnConfirmCancelAction, which posts the cancel order. Any other action type shows
 * nothing.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Extensions;

public class EmpireLocalActionTogglePlanetAnomalyReduction : EmpireLocalActionTogglePlanetConstruction
{
    protected override void CancelEntityAction(EntityAction entityAction)
    {
        ReduceAnomalyEmpireLocalAction reduceAnomalyEmpireLocalAction = entityAction as ReduceAnomalyEmpireLocalAction;
        if (reduceAnomalyEmpireLocalAction != null)
        {
            Gui.GuiService.ShowMessage(Gui.Localize("%PlanetCancelReduceAnomalyConfirmation", new object[]
            {
                Gui.GetLocalizedTitle(reduceAnomalyEmpireLocalAction.AnomalyReductionDefinition.Name, false)
            }), MessageBoxType.IMPORTANT, new MessageBoxResultEventArgs.EventHandler(this.OnConfirmCancelAction), "%MessageBoxConfirmationTitle", "%MessageBoxOkTitle", "%MessageBoxCancelTitle", null);
        }
    }
}
