/*
 * Defines a context-free action over time that a colonized star system starts, built as a
 * ClearPopulationTraitorStatusSystemAction. The definition is handed to that action together with
 * its XML-loaded Duration and TraitorsRemovedPerTick. CheckInitiator decides whether the system
 * may start the action, and BuildEntityAction then wraps the system in the action.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Interop;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;

[XmlRoot("ClearPopulationTraitorStatusSystemAction"), XmlType("ClearPopulationTraitorStatusSystemAction")]
public class ClearPopulationTraitorStatusSystemActionDefinition : SystemTraitorsActionDefinition
{
    /// <summary>
    /// Read from an XML attribute of the same name, as is TraitorsRemovedPerTick. Neither value is
    /// read within this class.
    /// </summary>
    [XmlAttribute]
    public int Duration
    {
        get;
        private set;
    }

    [XmlAttribute]
    public int TraitorsRemovedPerTick
    {
        get;
        private set;
    }

    public override bool IsContextNeeded
    {
        get { return false; }
    }

    public override bool ActionOverTime
    {
        get { return true; }
    }

    public override bool IsAbleToFindAvailableContexts
    {
        get { return false; }
    }

    /// <summary>
    /// IsContextNeeded is false, so no context is ever built here. Calling this only logs an error
    /// and returns null.
    /// </summary>
    public override EntityActionContext BuildEntityActionContext(IEntityActionInitiator initiator, params object[] parameters)
    {
        Game.LogError("{0} cannot build a context as it does not use one.", new object[] { this.GetType() });
        return null;
    }

    public override EntityAction BuildEntityAction(ulong entityActionID, IEntityActionInitiator initiator, EntityActionContext context)
    {
        if (initiator is ColonizedStarSystem == false)
        {
            Game.LogWarning("The EntityAction could not be created because the initiator is not a StarSystem");
            return null;
        }
        EntityAction entityAction = new ClearPopulationTraitorStatusSystemAction(entityActionID, this, (ColonizedStarSystem)initiator);
        return entityAction;
    }

    protected override bool CheckInitiator(IEntityActionInitiator initiator, List<FailureInfo> failureInfos = null, StaticString flag = null)
    {
        if (!base.CheckInitiator(initiator, failureInfos, flag))
        {
            return false;
        }

        ColonizedStarSystem colonizedStarSystem = initiator as ColonizedStarSystem;
        Game.AssertNotNull(colonizedStarSystem);
        // Fails only when the system can see traitors (SeesTraitors of 1 or more) and has none. A
        // system with SeesTraitors 0 passes even when it has no traitors.
        if (colonizedStarSystem.GetPropertyValue(SimulationProperties.StarSystem.SeesTraitors) >= 1f && !colonizedStarSystem.HasTraitors())
        {
            FailureInfo.Add(FailureFlags.NoEnemyTraitorsAndYouKnowIt, failureInfos);
            return false;
        }
        return true;
    }
}
