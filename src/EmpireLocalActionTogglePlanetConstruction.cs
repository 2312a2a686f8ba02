/*
 * Runs planet-level empire-local actions from a fleet. Toggling with no action running selects the
 * fleet's star system in the galaxy view; toggling with one running hands it to
 * CancelEntityAction. Subclasses override CancelEntityAction with a confirmation whose OK answer
 * reaches OnConfirmCancelAction, which posts the cancel order. CanBeExecuted also fails while a
 * star system is focused, and the tooltip adds remaining turns for planet constructions.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.View;

public class EmpireLocalActionTogglePlanetConstruction : EmpireLocalActionToggle
{
    public static readonly StaticString ReadOnlyTooltipClass = "EntityAction";
    protected override bool CanBeExecuted()
    {
        if (!base.CanBeExecuted())
        {
            return false;
        }
        IGuiGameWindowService service = Services.GetService<IGuiGameWindowService>();
        // While a star system is focused, the action is refused even though the base checks
        // passed.
        if (service != null && service.FocusedStarSystemNode != null)
        {
            return false;
        }
        return true;
    }
    protected override void OnToggle()
    {
        EntityAction entityAction = this.GetEntityAction();
        if (entityAction == null)
        {
            // Assumes the fleet's node is a star system; the assert checks that.
            StarSystemNode starSystemNode = Gui.Game.Galaxy.GameNodes[this.Fleet.Position.NodePosition.NodeIndex] as StarSystemNode;
            Game.AssertNotNull(starSystemNode);
            IViewService service = Services.GetService<IViewService>();
            GalaxyView galaxyView = service.CurrentView as GalaxyView;
            Gui.AssertNotNull(galaxyView);
            Gui.AssertNotNull(service);
            Gui.AssertNotNull(service.CurrentView);
            Gui.PlaySound(2487123267u);
            galaxyView.SelectGameNode(starSystemNode);
            // Refreshes after the selection so the toggle shows the new state.
            this.Refresh();
        }
        else
        {
            this.CancelEntityAction(entityAction);
        }
    }
    protected void OnConfirmCancelAction(object sender, MessageBoxResultEventArgs e)
    {
        // Fetched again because the action may have ended while the message box was open.
        EntityAction entityAction = this.GetEntityAction();
        if (entityAction != null && e.Result == MessageBoxResult.Ok)
        {
            Order order = new OrderCancelEntityAction(this.Fleet.Empire.Index, entityAction.Id, false);
            Gui.GetActivePlayerController().PostOrder(order);
        }
    }
    protected override void RefreshTooltip()
    {
        if (base.AgeTransform.AgeTooltip == null)
        {
            return;
        }
        EmpireLocalAction empireLocalAction = this.GetEntityAction() as EmpireLocalAction;
        if (empireLocalAction is PlanetConstructionEmpireLocalAction)
        {
            PlanetConstructionEmpireLocalAction planetConstructionEmpireLocalAction = empireLocalAction as PlanetConstructionEmpireLocalAction;
            string text = Gui.GetLocalizedDescription(this.EntityActionDefinition.Name);
            // Appends a line with the remaining-turns title and the highlighted turn count, for
            // example 3.
            text += string.Format("\n{0} {1}[turn]", Gui.Localize("%PanelFeatureRemainingTurnsTitle"), Gui.HighlightText(planetConstructionEmpireLocalAction.GetRemainingTurns().ToString()));
            GuiEntityActionToggle target = new GuiEntityActionToggle(this.EntityActionDefinition, GuiEntityAction.ActionCategory.CategoryFleetAction, this.fleetActionItem.Toggle.State);
            base.AgeTransform.AgeTooltip.Target = target;
            base.AgeTransform.AgeTooltip.Context = this.Entity;
            // Failure reasons follow the description and turn count.
            base.AgeTransform.AgeTooltip.Content = Gui.FormatFailureInfos(text, this.failureInfos, Gui.Rounding.None);
        }
        else
        {
            // Actions other than planet constructions use the base tooltip.
            base.RefreshTooltip();
        }
    }
}
