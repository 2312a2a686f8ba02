/*
 * When the player cancels a terraformation, asks for confirmation naming the terraformation. OK
 * leads to the inherited OnConfirmCancelAction, which posts the cancel order. Any other action
 * type shows nothing.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Extensions;

public class EmpireLocalActionTogglePlanetTerraformation : EmpireLocalActionTogglePlanetConstruction
{
    protected override void CancelEntityAction(EntityAction entityAction)
    {
        TerraformPlanetEmpireLocalAction terraformPlanetEmpireLocalAction = entityAction as TerraformPlanetEmpireLocalAction;
        if (terraformPlanetEmpireLocalAction != null)
        {
            Gui.GuiService.ShowMessage(Gui.Localize("%PlanetCancelTerraformConfirmation", new object[]
            {
                Gui.GetLocalizedTitle(terraformPlanetEmpireLocalAction.PlanetTerraformationDefinition.Name, false)
            }), MessageBoxType.IMPORTANT, new MessageBoxResultEventArgs.EventHandler(this.OnConfirmCancelAction), "%MessageBoxConfirmationTitle", "%MessageBoxOkTitle", "%MessageBoxCancelTitle", null);
        }
    }
}
