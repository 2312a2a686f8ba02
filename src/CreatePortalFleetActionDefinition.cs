/*
 * Defines a context-free fleet action over time. CheckInitiator lets only a fleet in orbit start
 * it, and BuildEntityAction wraps that fleet in a CreatePortalFleetAction.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;

[XmlRoot("CreatePortalFleetAction"), XmlType("CreatePortalFleetAction")]
public class CreatePortalFleetActionDefinition : FleetActionDefinition
{
    public override bool IsContextNeeded
    {
        get { return false; }
    }

    public override bool IsAbleToFindAvailableContexts
    {
        get { return false; }
    }

    public override bool ActionOverTime
    {
        get { return true; }
    }

    public override EntityAction BuildEntityAction(ulong entityActionID, IEntityActionInitiator initiator, EntityActionContext context)
    {
        // A non-fleet initiator logs an error and returns null rather than throwing.
        Fleet fleet = initiator as Fleet;
        if (fleet == null)
        {
            Game.LogError("The initiator is not of type Fleet.");
            return null;
        }
        return new CreatePortalFleetAction(entityActionID, this, fleet);
    }

    /// <summary>
    /// Never builds a context, because IsContextNeeded is false. Calling it only logs an error and
    /// returns null.
    /// </summary>
    public override EntityActionContext BuildEntityActionContext(IEntityActionInitiator initiator, params object[] parameters)
    {
        Game.LogError("{0} cannot build a context as it does not use one.", new object[] { this.GetType() });
        return null;
    }

    protected override bool CheckInitiator(IEntityActionInitiator initiator, List<FailureInfo> failureInfos = null, StaticString flag = null)
    {
        if (!base.CheckInitiator(initiator, failureInfos, flag))
        {
            return false;
        }

        Fleet fleet = initiator as Fleet;
        Game.AssertNotNull(fleet);
        // Orbit is the only condition added on top of the base checks. A fleet that is not in
        // orbit is refused with FleetNotInOrbit.
        if (!fleet.Position.IsInOrbit)
        {
            FailureInfo.Add(FailureFlags.FleetNotInOrbit, failureInfos);
            return false;
        }
        return true;
    }
}
