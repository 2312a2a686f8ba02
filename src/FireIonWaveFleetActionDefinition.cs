/*
 * Defines a fleet action with no target context that runs over time and whose readiness depends on
 * the battleship-role ships in the fleet. GetTurnsBeforeActionIsReady turns each battleship's
 * remaining-turns and per-turn net change into a wait in turns. CheckInitiator uses that wait to
 * reject the action as discarded or on cooldown. It then runs the shared fleet checks and requires
 * an attackable fleet docked at the initiator's node, which CheckFleet decides. BuildEntityAction
 * wraps a Fleet initiator into a FireIonWaveFleetAction, and PostDeserialization validates the XML
 * data once it is loaded.
 */
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using UnityEngine;

[XmlRoot("FireIonWaveFleetAction"), XmlType("FireIonWaveFleetAction")]
public class FireIonWaveFleetActionDefinition : FleetActionDefinition
{
    public static readonly StaticString ShipRoleBattleship = "ShipRoleBattleship";
    public static readonly StaticString ShipWeaponsDeactivated = "ShipWeaponsDeactivated";
    /// <summary>
    /// Filled lazily by BattleshipDescriptors from BattleshipDescriptorReferences and null until
    /// first read.
    /// </summary>
    private SimulationDescriptor[] battleshipDescriptors;

    public FireIonWaveFleetActionDefinition()
    {
    }

    public override bool IsContextNeeded { get { return false; } }
    public override bool IsAbleToFindAvailableContexts { get { return false; } }
    public override bool ActionOverTime { get { return true; } }

    [XmlAttribute]
    public float DamageRatio { get; private set; }

    [XmlAttribute]
    public int Cooldown { get; private set; }

    [XmlAttribute]
    public int Duration { get; private set; }

    [XmlIgnore]
    public SimulationDescriptor[] BattleshipDescriptors
    {
        get
        {
            // Resolution runs on first read; for as long as the field stays null, every later read
            // tries again.
            if (this.battleshipDescriptors == null)
            {
                SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(this.BattleshipDescriptorReferences, ref this.battleshipDescriptors);
            }

            return this.battleshipDescriptors;
        }
    }

    [XmlElement("BattleshipSimulationDescriptorReference")]
    public SimulationDescriptorReference[] BattleshipDescriptorReferences { get; set; }

    public StaticString TurnsProperty
    {
        get { return SimulationProperties.Ship.TurnsBeforeIonWaveIsAvailable; }
    }

    public StaticString NetTurnsProperty
    {
        get { return SimulationProperties.Ship.NetTurnsBeforeIonWaveIsAvailable; }
    }

    /// <summary>
    /// Ships are walked in fleet order, and the first battleship that decides the answer returns.
    /// With 5 turns left and a net change of -2 per turn, Ceil(5 / 2) = 3 turns. A battleship whose
    /// net change is 0 or above is not counting down and is skipped. If no battleship counts down,
    /// or the fleet has none, int.MaxValue means the action can never become ready.
    /// </summary>
    public int GetTurnsBeforeActionIsReady(Fleet fleet)
    {
        foreach (Ship ship in fleet.ShipsIncludingHero)
        {
            if (ship.ShipDesign.Role.Name != ShipRoleBattleship)
                continue;

            float turns = ship.GetPropertyValue(this.TurnsProperty);
            // A battleship with nothing left to wait makes the action available now, whatever
            // later ships hold.
            if (turns <= 0)
                return 0;

            float netProperty = ship.GetPropertyValue(this.NetTurnsProperty);
            if (netProperty >= 0)
                continue;

            return (int)Mathf.Ceil(turns / -netProperty);
        }

        return int.MaxValue;
    }

    /// <summary>
    /// Uses the same scan but divides the configured Cooldown instead of the ship's remaining
    /// turns: Cooldown 4 with a net change of -1.5 gives Ceil(2.67) = 3. Unlike the method above,
    /// it returns 0 rather than int.MaxValue when no battleship counts down.
    /// </summary>
    public int GetActionCooldown(Fleet fleet)
    {
        foreach (Ship ship in fleet.ShipsIncludingHero)
        {
            if (ship.ShipDesign.Role.Name != ShipRoleBattleship)
                continue;

            // Checked only once a battleship has been found, so a fleet with no battleship still
            // reaches the final return of 0.
            if (Cooldown <= 0)
                return 0;

            float netProperty = ship.GetPropertyValue(this.NetTurnsProperty);
            if (netProperty >= 0)
                continue;

            return (int)Mathf.Ceil(Cooldown / -netProperty);
        }

        return 0;
    }

    /// <summary>
    /// IsContextNeeded is false, so a request for a context is logged as an error and yields null.
    /// </summary>
    public override EntityActionContext BuildEntityActionContext(IEntityActionInitiator initiator, params object[] parameters)
    {
        Game.LogError("{0} cannot build a context as it does not use one.", this.GetType());
        return null;
    }

    public override EntityAction BuildEntityAction(ulong entityActionID, IEntityActionInitiator initiator, EntityActionContext context)
    {
        var fleet = initiator as Fleet;
        if (fleet == null)
        {
            Game.LogError("The initiator is not of type Fleet.");
            return null;
        }

        return new FireIonWaveFleetAction(entityActionID, this, fleet);
    }

    /// <summary>
    /// Missing or destroyed fleets, the attacker itself and lesser-empire fleets are refused
    /// without a failure entry, while fleets attached to a system add one. The same-empire and
    /// diplomacy checks run only when starting is true. A positive TurnsBeforeAttackIsAllowed is
    /// reported together with that turn count.
    /// </summary>
    public bool CheckFleet(Fleet attacker, Fleet otherFleet, bool starting, List<FailureInfo> failureInfos = null)
    {
        if (otherFleet == null || otherFleet.IsDestroyed)
            return false;

        if (attacker == otherFleet)
            return false;

        if (otherFleet.IsAttachedToSystem)
        {
            FailureInfo.Add(FailureFlags.CannotDoThisOnAttachedMothership, failureInfos);
            return false;
        }

        if (otherFleet.Empire is LesserEmpire)
            return false;

        if (starting)
        {
            if (otherFleet.Empire == attacker.Empire)
                return false;

            DepartmentOfForeignAffairs agency = attacker.Empire.GetAgency<DepartmentOfForeignAffairs>();
            Game.AssertNotNull(agency);

            // When the foreign-affairs agency has no diplomatic object for that empire, no
            // diplomatic delay applies.
            SimulationObjectWrapper diplomaticEmpireSimulationObject = agency.GetDiplomaticEmpireSimulationObject(otherFleet.Empire.Index);
            if (diplomaticEmpireSimulationObject != null)
            {
                float turnsBeforeAttackIsAllowed = diplomaticEmpireSimulationObject.GetPropertyValue(SimulationProperties.Diplomacy.TurnsBeforeAttackIsAllowed);
                if (turnsBeforeAttackIsAllowed > 0f)
                {
                    FailureInfo.Add(FailureFlags.CannotAttackEmpireBecauseContextualDiplomacy, turnsBeforeAttackIsAllowed, failureInfos);
                    return false;
                }
            }
        }

        return true;
    }

    /// <summary>
    /// The cooldown is checked before the base checks, so a fleet that is still waiting reports the
    /// cooldown rather than cost or lock failures.
    /// </summary>
    protected override bool CheckInitiator(IEntityActionInitiator initiator, List<FailureInfo> failureInfos = null, StaticString flag = null)
    {
        Fleet fleet = initiator as Fleet;
        if (fleet == null || fleet.IsDestroyed)
            return false;

        int remainingTurns = GetTurnsBeforeActionIsReady(fleet);
        // int.MaxValue means no battleship is counting down, so the action is flagged for discard
        // instead of showing a cooldown.
        if (remainingTurns == int.MaxValue)
        {
            FailureInfo.Add(ConstructionFlags.Discard, failureInfos);
            return false;
        }
        else if (remainingTurns > 0)
        {
            FailureInfo.Add(FailureFlags.IonWaveIsOnCooldown, remainingTurns, failureInfos);
            return false;
        }

        if (!base.CheckInitiator(initiator, failureInfos, flag))
            return false;

        GameNode gameNode = fleet.GetGameNode();
        if (gameNode == null)
        {
            FailureInfo.Add(FailureFlags.FleetNotInOrbit, failureInfos);
            return false;
        }

        bool nofleet = true;
        // Docked entities are scanned from last to first, and the scan stops at the first fleet
        // that CheckFleet accepts. Failure entries added for fleets rejected earlier stay in
        // failureInfos.
        for (int i = gameNode.DockedEntities.Count - 1; i >= 0; i--)
        {
            Fleet dockedFleet = gameNode.DockedEntities[i];
            if (CheckFleet(fleet, dockedFleet, starting: true, failureInfos: failureInfos))
            {
                nofleet = false;
                break;
            }
        }

        if (nofleet)
        {
            FailureInfo.Add(FailureFlags.NoAttackableFleet, failureInfos);
            return false;
        }

        return true;
    }

    public override void PostDeserialization()
    {
        base.PostDeserialization();

        // A negative ratio is only logged, not corrected.
        if (this.DamageRatio < 0f)
            Data.LogError("{0} {1}'s DamageRatio must be >= 0.", this.GetType(), this.Name);

        // Guarantees a non-null array, so that resolving BattleshipDescriptors has references to
        // read.
        if (this.BattleshipDescriptorReferences == null)
            this.BattleshipDescriptorReferences = new SimulationDescriptorReference[0];
    }
}
