/*
 * Grants a diplomatic ability to both sides of a major–minor empire relation for a limited number
 * of turns and withdraws it when the action ends. ClientStart adds the definition's ability
 * reference to both empires' DepartmentOfForeignAffairs, refreshes the minor empire's bonuses, and
 * computes RemainingTurns from the definition's duration scaled by game speed. Each ClientEndTurn
 * counts one turn down and terminates the action at zero. ClientFinalize then removes the ability
 * again, unless the current relation state already adds that same ability. RemainingTurns is
 * serialized with the action's attributes, so the countdown is kept with it.
 */
using System;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class EmpireDiplomaticAbilityAction : EmpireDiplomaticAction
{
    /// <summary>
    /// Leaves RemainingTurns at 0 until ClientStart or SerializeAttributes fills it.
    /// </summary>
    public EmpireDiplomaticAbilityAction()
    {
    }

    public EmpireDiplomaticAbilityAction(ulong entityActionID, EmpireDiplomaticAbilityActionDefinition definition, Empire empire, EntityActionContext_EmpireWithRelation context) : base(entityActionID, definition, empire, context)
    {
    }

    /// <summary>
    /// Turns left before the ability is withdrawn: set in ClientStart, decremented in
    /// ClientEndTurn, and otherwise changed only by SerializeAttributes.
    /// </summary>
    public int RemainingTurns
    {
        get;
        private set;
    }

    /// <summary>
    /// Returning false keeps this action in serialization, so SerializeAttributes below runs and
    /// RemainingTurns is stored.
    /// </summary>
    public override bool SkipSerialization
    {
        get
        {
            return false;
        }
    }

    public override void SerializeAttributes(global::Cyrotor.Serialization.IAttributesSerializer serializer, global::Cyrotor.Serialization.IVersionProvider versionProvider)
    {
        base.SerializeAttributes(serializer, versionProvider);
        // The serializer's return value is assigned back, so when reading, the stored count
        // replaces the in-memory one; base attributes are handled first.
        this.RemainingTurns = serializer.SerializeAttribute<int>("RemainingTurns", this.RemainingTurns);
    }

    public override void ClientEndTurn()
    {
        base.ClientEndTurn();
        // The count drops before the check, so a RemainingTurns of 1 ends the action at the first
        // end of turn. The <= test also ends an action whose count was already zero or below.
        this.RemainingTurns--;
        if (this.RemainingTurns <= 0)
        {
            this.TerminateAction();
        }
    }

    protected override void ClientStart()
    {
        base.ClientStart();
        EntityActionContext_EmpireWithRelation relationContext = this.Context as EntityActionContext_EmpireWithRelation;
        Game.AssertNotNull(relationContext);
        EmpireDiplomaticAbilityActionDefinition abilityDefinition = this.Definition as EmpireDiplomaticAbilityActionDefinition;
        MinorEmpire minorEmpire = relationContext.IGameEntity as MinorEmpire;
        MajorEmpire majorEmpire = this.Initiator as MajorEmpire;
        DepartmentOfForeignAffairs minorForeignAffairs = minorEmpire.GetAgency<DepartmentOfForeignAffairs>();
        // The ability is registered on both sides, the minor empire's view of the major and the
        // major's view of the minor; the minor empire's bonuses are then recomputed against this
        // major empire.
        minorForeignAffairs.AddDiplomaticRelationAbility(majorEmpire, abilityDefinition.DiplomaticAbilityReference);
        DepartmentOfForeignAffairs majorForeignAffairs = majorEmpire.GetAgency<DepartmentOfForeignAffairs>();
        majorForeignAffairs.AddDiplomaticRelationAbility(minorEmpire, abilityDefinition.DiplomaticAbilityReference);
        minorEmpire.UpdateEmpireBonuses(majorEmpire);
        // Duration is scaled by the major empire's GameSpeedMultiplier and rounded up to whole
        // turns. For example, 3 turns at multiplier 1.5 gives 4.5, which becomes 5 turns.
        float duration = abilityDefinition.Duration * majorEmpire.SimulationObject.GetPropertyValue(SimulationProperties.Empire.GameSpeedMultiplier);
        this.RemainingTurns = (int)Math.Ceiling((double)duration);
    }

    protected override void ClientFinalize()
    {
        // Removal is skipped when the relation's current state itself adds the same ability, so
        // ending the action does not strip an ability that the state grants.
        if (!this.CurrentRelationGivesAbilityAlready())
        {
            EntityActionContext_EmpireWithRelation relationContext = this.Context as EntityActionContext_EmpireWithRelation;
            Game.AssertNotNull(relationContext);
            EmpireDiplomaticAbilityActionDefinition abilityDefinition = this.Definition as EmpireDiplomaticAbilityActionDefinition;
            MinorEmpire minorEmpire = relationContext.IGameEntity as MinorEmpire;
            MajorEmpire majorEmpire = base.Empire as MajorEmpire;
            DepartmentOfForeignAffairs minorForeignAffairs = minorEmpire.GetAgency<DepartmentOfForeignAffairs>();
            minorForeignAffairs.RemoveDiplomaticRelationAbility(majorEmpire, abilityDefinition.DiplomaticAbilityReference);
            DepartmentOfForeignAffairs majorForeignAffairs = majorEmpire.GetAgency<DepartmentOfForeignAffairs>();
            majorForeignAffairs.RemoveDiplomaticRelationAbility(minorEmpire, abilityDefinition.DiplomaticAbilityReference);
            minorEmpire.UpdateEmpireBonuses(majorEmpire);
        }
        // Base finalization runs last, after both sides have had the ability removed and bonuses
        // have been recomputed.
        base.ClientFinalize();
    }

    /// <summary>
    /// Ends the definition's TemporaryEffect on the minor empire's relation simulation for this
    /// major empire, which is the counterpart of the effect that EmpireDiplomaticAction.ClientStart
    /// starts, then lets the base class cancel.
    /// </summary>
    protected override void ClientCancel()
    {
        EmpireDiplomaticActionDefinition definition = this.Definition as EmpireDiplomaticActionDefinition;
        Game.AssertNotNull(definition);
        EntityActionContext_EmpireWithRelation relationContext = this.Context as EntityActionContext_EmpireWithRelation;
        Game.AssertNotNull(relationContext);
        MinorEmpire minorEmpire = relationContext.IGameEntity as MinorEmpire;
        Game.AssertNotNull(minorEmpire);
        DepartmentOfDevelopment departmentOfDevelopment = minorEmpire.GetAgency<DepartmentOfDevelopment>();
        Game.AssertNotNull(departmentOfDevelopment);
        DepartmentOfForeignAffairs departmentOfForeignAffairs = minorEmpire.GetAgency<DepartmentOfForeignAffairs>();
        Game.AssertNotNull(departmentOfForeignAffairs);
        SimulationObjectWrapper relationSimulation = departmentOfForeignAffairs.GetMinorRelationSimulationWrapper(base.Empire as MajorEmpire);
        Game.AssertNotNull(relationSimulation);
        departmentOfDevelopment.EndTemporaryEffectsAffectingTarget(definition.TemporaryEffect, (SimulationObject)relationSimulation, false);
        base.ClientCancel();
    }

    /// <summary>
    /// Looks through the change list of the initiator's relation state with the minor empire for an
    /// Add operation naming this definition's ability. A null list or no match returns false, and
    /// Remove operations never count.
    /// </summary>
    private bool CurrentRelationGivesAbilityAlready()
    {
        EmpireDiplomaticAbilityActionDefinition abilityDefinition = this.Definition as EmpireDiplomaticAbilityActionDefinition;
        Game.AssertNotNull(abilityDefinition);
        EntityActionContext_EmpireWithRelation relationContext = this.Context as EntityActionContext_EmpireWithRelation;
        Game.AssertNotNull(relationContext);
        MinorEmpire minorEmpire = relationContext.IGameEntity as MinorEmpire;
        Game.AssertNotNull(minorEmpire);
        DepartmentOfForeignAffairs departmentOfForeignAffairs = base.Empire.GetAgency<DepartmentOfForeignAffairs>();
        Game.AssertNotNull(departmentOfForeignAffairs);
        DiplomaticRelation diplomaticRelation = departmentOfForeignAffairs.GetDiplomaticRelation(minorEmpire);
        Game.AssertNotNull(diplomaticRelation);
        DiplomaticRelationState state = diplomaticRelation.State;
        Game.AssertNotNull(state);
        if (state.DiplomaticAbilityChanges == null)
        {
            return false;
        }
        for (int i = 0; i < state.DiplomaticAbilityChanges.Length; i++)
        {
            DiplomaticAbilityChange diplomaticAbilityChange = state.DiplomaticAbilityChanges[i];
            if (diplomaticAbilityChange.Operation == DiplomaticAbilityChange.AbilityOperation.Add)
            {
                if (diplomaticAbilityChange.DiplomaticAbilityReference == abilityDefinition.DiplomaticAbilityReference)
                {
                    return true;
                }
            }
        }
        return false;
    }
}
