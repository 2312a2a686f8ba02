/*
 * Defines an instant, context-free action that a colonized star system starts, built as a
 * DestroyTraitorPopulationsSystemAction. CheckInitiator allows it only when the system is not
 * known to be free of traitors, and only if no traitor destruction has happened at this turn yet.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Interop;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;

[XmlRoot("DestroyTraitorPopulationsSystemAction"), XmlType("DestroyTraitorPopulationsSystemAction")]
public class DestroyTraitorPopulationsSystemActionDefinition : SystemTraitorsActionDefinition
{
    public override bool IsContextNeeded
    {
        get { return false; }
    }

    public override bool ActionOverTime
    {
        get { return false; }
    }

    public override bool IsAbleToFindAvailableContexts
    {
        get { return false; }
    }

    /// <summary>
    /// No context is used, so this only logs an error and returns null.
    /// </summary>
    public override EntityActionContext BuildEntityActionContext(IEntityActionInitiator initiator, params object[] parameters)
    {
        Game.LogError("{0} cannot build a context as it does not use one.", new object[] { this.GetType() });
        return null;
    }

    public override EntityAction BuildEntityAction(ulong entityActionID, IEntityActionInitiator initiator, EntityActionContext context)
    {
        // A non-system initiator yields a warning and null instead of an invalid cast.
        if (initiator is ColonizedStarSystem == false)
        {
            Game.LogWarning("The EntityAction could not be created because the initiator is not a StarSystem");
            return null;
        }
        EntityAction entityAction = new DestroyTraitorPopulationsSystemAction(entityActionID, this, (ColonizedStarSystem)initiator);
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
        // Uses the same visibility rule as the clear-status action: the check fails only if the
        // system sees traitors and has none.
        if (colonizedStarSystem.GetPropertyValue(SimulationProperties.StarSystem.SeesTraitors) >= 1f && !colonizedStarSystem.HasTraitors())
        {
            FailureInfo.Add(FailureFlags.NoEnemyTraitorsAndYouKnowIt, failureInfos);
            return false;
        }

        Game game = Game.GetGame();
        Game.AssertNotNull(game);
        // Limits the action to once per turn through TurnOfLastTraitorsDestruction. For example,
        // after a destruction on turn 12, a check on turn 12 fails with
        // TraitorsAlreadyKilledThisTurn and a check on turn 13 passes.
        if (colonizedStarSystem.TurnOfLastTraitorsDestruction >= game.Turn)
        {
            FailureInfo.Add(FailureFlags.TraitorsAlreadyKilledThisTurn, failureInfos);
            return false;
        }
        return true;
    }
}
