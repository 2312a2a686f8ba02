/*
 * Serves as the base for actions a major empire takes toward a minor empire, carrying both empires
 * and their relation simulation in an EntityActionContext_EmpireWithRelation. Costs come from the
 * definition, evaluated against the minor empire. ClientStart applies the definition's optional
 * temporary effect and optional resulting relation state, then posts one
 * EventDiplomaticActionExecuted for each side. Subclasses such as EmpireDiplomaticAbilityAction
 * call base.ClientStart first, so these effects are in place before their own.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using UnityEngine;

public class EmpireDiplomaticAction : EmpireAction
{
    public EmpireDiplomaticAction(ulong entityActionID, EmpireDiplomaticActionDefinition definition, Empire empire, EntityActionContext_EmpireWithRelation context) : base(entityActionID, definition, empire, context)
    {
        Game.Assert(empire is MajorEmpire, "Only MajorEmpires can do diplomacy with MinorEmpires.");
    }

    protected EmpireDiplomaticAction()
    {
    }

    public EmpireDiplomaticActionDefinition EmpireDiplomaticActionDefinition
    {
        get
        {
            return this.Definition as EmpireDiplomaticActionDefinition;
        }
    }

    public EntityActionContext_EmpireWithRelation Context_Empire
    {
        get
        {
            return this.Context as EntityActionContext_EmpireWithRelation;
        }
    }

    /// <summary>
    /// Copies the definition's costs into a new list on each call, so callers can change the list
    /// without touching the definition's own collection.
    /// </summary>
    public override List<ICost> GetCosts()
    {
        List<ICost> list = new List<ICost>();
        list.AddRange(this.EmpireDiplomaticActionDefinition.GetAllCosts(this.Context_Empire.MinorEmpire));
        return list;
    }

    protected override void ClientStart()
    {
        base.ClientStart();
        IEventService service = global::Cyrotor.Unity.Framework.Services.GetService<IEventService>();
        Game.AssertNotNull(service);
        EmpireDiplomaticActionDefinition definition = this.Definition as EmpireDiplomaticActionDefinition;
        Game.AssertNotNull(definition);
        // A null or empty TemporaryEffect means there is none. Otherwise the effect starts on the
        // minor relation simulation with the major empire as its argument, and the wrapper is
        // refreshed afterwards.
        if (!string.IsNullOrEmpty(definition.TemporaryEffect))
        {
            this.Context_Empire.MinorEmpire.GetAgency<DepartmentOfDevelopment>().StartTemporaryEffect(definition.TemporaryEffect, this.Context_Empire.MinorRelationSimulation, new object[]
            {
                this.Context_Empire.MajorEmpire
            });
            SimulationObjectWrapper minorRelationSimulation = this.Context_Empire.MinorRelationSimulation;
            minorRelationSimulation.Refresh(false);
        }

        // The resulting state is set on both sides. The minor side comes first: it also refreshes
        // its relation simulation and, when RefreshRelationPoint is set, writes the current
        // relation points back. The major side only receives the state.
        if (!string.IsNullOrEmpty(definition.ResultingDiplomaticRelationState))
        {
            DepartmentOfForeignAffairs agency = this.Context_Empire.MinorEmpire.GetAgency<DepartmentOfForeignAffairs>();
            agency.SetDiplomaticRelationState(this.Context_Empire.MajorEmpire, definition.ResultingDiplomaticRelationState, false, null);
            agency.RefreshMinorRelationsSimulation(this.Context_Empire.MajorEmpire, false);
            if (definition.RefreshRelationPoint)
            {
                // Re-applies the current points value through SetMinorRelationPoint rather than
                // changing it.
                float minorRelationPoints = agency.GetMinorRelationPoints(this.Context_Empire.MajorEmpire);
                agency.SetMinorRelationPoint(minorRelationPoints, this.Context_Empire.MajorEmpire, true, null, null);
            }

            agency = this.Context_Empire.MajorEmpire.GetAgency<DepartmentOfForeignAffairs>();
            agency.SetDiplomaticRelationState(this.Context_Empire.MinorEmpire, definition.ResultingDiplomaticRelationState, false, null);
        }

        // The initiator gets the Self population and score events, and the minor empire gets the
        // Target ones. Both notifications are sent even when neither optional step above ran.
        service.Notify(new EventDiplomaticActionExecuted(base.Empire, definition.PopulationEventsOnSelf, definition.ScoreProviderEventOnSelf));
        service.Notify(new EventDiplomaticActionExecuted(this.Context_Empire.MinorEmpire, definition.PopulationEventsOnTarget, definition.ScoreProviderEventOnTarget));
    }
}
