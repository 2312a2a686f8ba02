/*
 * Defines a context-free action over time that a colonized star system starts, allowed only while
 * that system is in the Ghost state. BuildEntityAction wraps the system in a
 * DecolonizeGhostAction.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;

[XmlRoot("DecolonizeGhostAction"), XmlType("DecolonizeGhostAction")]
public class DecolonizeGhostActionDefinition : StarSystemActionDefinition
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
        // This type test repeats the assumption CheckInitiator makes. A wrong initiator therefore
        // yields a warning and null instead of an invalid cast.
        if (initiator is ColonizedStarSystem == false)
        {
            Game.LogWarning("The EntityAction could not be created because the initiator is not a StarSystem");
            return null;
        }
        EntityAction entityAction = new DecolonizeGhostAction(entityActionID, this, (ColonizedStarSystem)initiator);
        return entityAction;
    }

    public override EntityActionContext BuildEntityActionContext(IEntityActionInitiator initiator, params object[] parameters)
    {
        // Always returns null after logging an error, since this action takes no context.
        Game.LogError("{0} cannot build a context as it does not use one.", new object[] { this.GetType() });
        return null;
    }

    protected override bool CheckInitiator(IEntityActionInitiator initiator, List<FailureInfo> failureInfos = null, StaticString flag = null)
    {
        if (!base.CheckInitiator(initiator, failureInfos, flag))
        {
            return false;
        }

        ColonizedStarSystem starSystem = initiator as ColonizedStarSystem;
        Game.AssertNotNull(starSystem);
        // Any state other than Ghost, such as Outpost or Colony, is refused with
        // StarSystemStateIsntGhost. DecolonizeStarSystemActionDefinition applies the same check
        // for Outpost instead.
        if (starSystem.State != StarSystemState.Ghost)
        {
            FailureInfo.Add(FailureFlags.StarSystemStateIsntGhost, failureInfos);
            return false;
        }
        return true;
    }
}
