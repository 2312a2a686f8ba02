/*
 * Defines a raze-derived ground battle outcome in which an attacker with ghost systems places
 * ghost colonies on the defender's planets. IsValid accepts only a Colony-state system that the
 * attacker has not recorded as Lost and that has at least one planet to ghost. ServerApplyEffects
 * posts one ghost colonize order per planet that has no ghost yet. ClientApplyEffects reveals
 * hidden ghost systems at the node to the attacker, folds a minor defender into a major attacker,
 * and then runs the raze client effects.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class GroundBattleOutcomeCreateGhostDefinition : GroundBattleOutcomeRazeDefinition
{
    public override int PriorityInGui
    {
        get
        {
            return 0;
        }
    }

    /// <summary>
    /// Returns false to the raze base class. A minor defender is instead integrated in
    /// ClientApplyEffects when the attacker is a major empire.
    /// </summary>
    protected override bool EliminateMinorEmpire
    {
        get
        {
            return false;
        }
    }

    public GroundBattleOutcomeCreateGhostDefinition()
    {
    }

    public override bool IsValid(GroundBattle groundBattle, List<FailureInfo> failureInfos = null)
    {
        if (!base.IsValid(groundBattle, failureInfos))
        {
            return false;
        }

        if (!groundBattle.AttackerEmpire.HasGhostSystems)
        {
            FailureInfo.Add(ConstructionFlags.Discard, failureInfos);
            return false;
        }

        if (groundBattle.DefenderColonizedStarSystem.State != StarSystemState.Colony)
        {
            FailureInfo.Add(ConstructionFlags.Discard, failureInfos);
            return false;
        }

        ColonizedStarSystem defenderStarSystem = groundBattle.DefenderColonizedStarSystem;
        Game.AssertNotNull(defenderStarSystem);
        // A planet counts as ghostable when it has no ghost colony, or when its ghost's system has
        // a visibility byte of 0 for the attacker.
        bool hasPlanetToGhost = false;
        for (int i = 0; i < defenderStarSystem.PlanetsColonized.Count; i++)
        {
            Planet planet = defenderStarSystem.PlanetsColonized[i].Planet;
            if (planet.GhostColonizedPlanet == null)
            {
                hasPlanetToGhost = true;
                break;
            }

            if ((byte)planet.GhostColonizedPlanet.ColonizedStarSystem.Visibility[groundBattle.AttackerEmpire] < 1)
            {
                hasPlanetToGhost = true;
                break;
            }
        }

        // The Lost check runs before the planet result is used, so a Lost system gets the Discard
        // flag even when no planet can be ghosted.
        DepartmentOfTheInterior attackerInterior = groundBattle.AttackerEmpire.GetAgency<DepartmentOfTheInterior>();
        if (attackerInterior != null)
        {
            ColonizedStarSystem starSystem = attackerInterior.GetStarSystem(groundBattle.DefenderColonizedStarSystem.NodePosition, true);
            if (starSystem != null && starSystem.State == StarSystemState.Lost)
            {
                FailureInfo.Add(ConstructionFlags.Discard, failureInfos);
                return false;
            }
        }

        if (!hasPlanetToGhost)
        {
            FailureInfo.Add(FailureFlags.PlanetsAlreadyGhosted, failureInfos);
            return false;
        }

        return true;
    }

    /// <summary>
    /// Only planets with no ghost colony get an order, and a planet whose ghost exists but is
    /// hidden from the attacker gets none. Each order colonizes as Ghost with an empty population
    /// list under the Hacking context.
    /// </summary>
    public override void ServerApplyEffects(GroundBattle groundBattle, PlayerController serverPlayerController)
    {
        ColonizedStarSystem defenderStarSystem = groundBattle.DefenderColonizedStarSystem;
        Game.AssertNotNull(defenderStarSystem);
        TransitingPopulation[] newPopulation = new TransitingPopulation[0];
        for (int i = 0; i < defenderStarSystem.PlanetsColonized.Count; i++)
        {
            Planet planet = defenderStarSystem.PlanetsColonized[i].Planet;
            if (planet.GhostColonizedPlanet == null)
            {
                OrderColonize order = new OrderColonize(groundBattle.AttackerEmpire.Index, planet.GUID, StarSystemState.Ghost, newPopulation);
                order.Context = ColonizationContext.Hacking;
                serverPlayerController.PostOrder(order);
            }
        }
    }

    public override void ClientApplyEffects(GroundBattle groundBattle, ref int finalPopulationLoss, ref int finalImprovementsLoss, List<ResourceStock> finalLoot)
    {
        IColonizedStarSystemRepositoryService systemRepositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
        Game.AssertNotNull(systemRepositoryService);
        // Sets visibility layer 1 on every ghost system at the defender's node whose visibility
        // for the attacker is still 0.
        foreach (ColonizedStarSystem starSystem in systemRepositoryService.GetValues(groundBattle.DefenderNode.NodePosition))
        {
            if (starSystem.State == StarSystemState.Ghost && (byte)starSystem.Visibility[groundBattle.AttackerEmpire] < 1)
            {
                starSystem.Visibility.SetLayer(groundBattle.AttackerEmpire, (EntityVisibility.Layer)1, false, false);
            }
        }
        MinorEmpire minorEmpire = groundBattle.DefenderEmpire as MinorEmpire;
        MajorEmpire majorEmpire = groundBattle.AttackerEmpire as MajorEmpire;
        if (minorEmpire != null && majorEmpire != null)
        {
            minorEmpire.IntegrateTo(majorEmpire);
        }
        // The raze client effects run last, after the visibility and integration steps.
        base.ClientApplyEffects(groundBattle, ref finalPopulationLoss, ref finalImprovementsLoss, finalLoot);
    }

    public override string GetDescription(GroundBattle groundBattle)
    {
        return base.GetDescription(groundBattle);
    }
}
