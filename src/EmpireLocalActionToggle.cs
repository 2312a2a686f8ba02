/*
 * Builds a fleet toggle for empire-local actions. It finds the action already running on the
 * fleet's current node through DepartmentOfLabour, and while that action is in its main state it
 * enables the toggle only if the fleet passes the initiating definition's contender check.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Extensions;

public class EmpireLocalActionToggle : FleetActionToggle
{
    public StaticString EmpireLocalActionDefinitionName
    {
        get
        {
            // Requires the definition to be an InitiateEmpireActionFleetActionDefinition; any
            // other type makes the cast null.
            return (EntityActionDefinition as InitiateEmpireActionFleetActionDefinition).EmpireLocalActionReference;
        }
    }

    protected override void DoRefresh()
    {
        base.DoRefresh();
        EmpireLocalAction empireLocalAction = GetEntityAction() as EmpireLocalAction;
        failureInfos.Clear();
        // Toggles for actions that are absent or not in the main state keep whatever
        // base.DoRefresh set.
        if (empireLocalAction != null && empireLocalAction.State == EntityActionState.Main)
        {
            fleetActionItem.SetEnable(CanFleetParticipate(empireLocalAction), failureInfos);
        }
    }

    protected override EntityAction GetEntityAction()
    {
        GameNode gameNode = this.Fleet.GetGameNode();
        DepartmentOfLabour agency = PlayerEmpire.GetAgency<DepartmentOfLabour>();
        return agency.GetEmpireLocalActionOnNode(gameNode, EntityActionDefinition.Name);
    }

    protected bool CanFleetParticipate(EmpireLocalAction empireLocalAction)
    {
        Gui.AssertNotNull(empireLocalAction);
        return empireLocalAction.Context_InitiatedAction.InitiateActionDefinition.CheckContender(this.Fleet);
    }
}
