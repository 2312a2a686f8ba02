/*
 * Defines the ground battle outcome in which the attacker takes the defender's star system.
 * IsValid decides whether the outcome can be chosen, stopping at the first rule that fails and
 * adding one failure flag. ServerApplyEffects gathers invasion effect names from both sides'
 * strategies and posts a single capture order. ClientApplyEffects bumps the attacker's
 * captured-system counter and marks the system. GetDescription builds the player-facing text,
 * including the resources gained when foreign populations would be killed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class GroundBattleOutcomeCaptureDefinition : GroundBattleOutcomeDefinition
{
    public override int PriorityInGui
    {
        get
        {
            return 0;
        }
    }

    public GroundBattleOutcomeCaptureDefinition()
    {
    }

    /// <summary>
    /// Base checks run first, so the rules below only add their flag once the base ones have
    /// passed.
    /// </summary>
    public override bool IsValid(GroundBattle groundBattle, List<FailureInfo> failureInfos = null)
    {
        if (!base.IsValid(groundBattle, failureInfos))
        {
            return false;
        }

        ColonizedStarSystem starSystem;
        // For an attacker with ghost systems, a non-ghost defender system passes only when the
        // attacker's own record at that node position is in the Lost state. If the agency or the
        // record is missing, it adds the Discard flag.
        if (groundBattle.AttackerEmpire.HasGhostSystems && groundBattle.DefenderColonizedStarSystem.State != StarSystemState.Ghost)
        {
            bool hasLostStarSystem = false;
            DepartmentOfTheInterior agency = groundBattle.AttackerEmpire.GetAgency<DepartmentOfTheInterior>();
            if (agency != null)
            {
                starSystem = agency.GetStarSystem(groundBattle.DefenderColonizedStarSystem.NodePosition, true);
                hasLostStarSystem = starSystem != null && starSystem.State == StarSystemState.Lost;
            }
            if (!hasLostStarSystem)
            {
                FailureInfo.Add(ConstructionFlags.Discard, failureInfos);
                return false;
            }
        }

        // Empires with motherships cannot take this outcome at all.
        if (groundBattle.AttackerEmpire.HasMotherships)
        {
            FailureInfo.Add(FailureFlags.EmpireCannotColonize, failureInfos);
            return false;
        }

        // Root-network empires may only capture a node already connected to their network. This
        // step needs the interior agency, which the assert checks.
        if (groundBattle.AttackerEmpire.CanRootSystems)
        {
            DepartmentOfTheInterior agency2 = groundBattle.AttackerEmpire.GetAgency<DepartmentOfTheInterior>();
            Game.AssertNotNull(agency2);
            if (!agency2.IsNodeConnectedToRootNetwork((GameNode)groundBattle.DefenderNode))
            {
                FailureInfo.Add(FailureFlags.NotConnectedToRootNetwork, failureInfos);
                return false;
            }
        }

        // Together with the first rule, this means a ghost-system attacker passes against a ghost
        // system and needs the Lost record against a non-ghost one. An attacker without ghost
        // systems fails here against a ghost system.
        if (groundBattle.DefenderColonizedStarSystem.State == StarSystemState.Ghost && !groundBattle.AttackerEmpire.HasGhostSystems)
        {
            FailureInfo.Add(FailureFlags.CannotCaptureGhosts, failureInfos);
            return false;
        }

        return true;
    }

    /// <summary>
    /// Collects effect descriptor names from both the attacker's and the defender's strategy, then
    /// posts one OrderCaptureStarSystemWithGroundBattle carrying both arrays. Nothing else is
    /// changed here.
    /// </summary>
    public override void ServerApplyEffects(GroundBattle groundBattle, PlayerController serverPlayerController)
    {
        List<StaticString> attackerSystemDescriptors = new List<StaticString>();
        List<StaticString> defenderSystemDescriptors = new List<StaticString>();
        IDatabase<GroundBattleStrategyDefinition> database = Databases.GetDatabase<GroundBattleStrategyDefinition>(false);
        Game.AssertNotNull(database);
        StaticString[] strategyNames = new StaticString[2]
        {
            groundBattle.AttackerStrategy,
            groundBattle.DefenderStrategy
        };
        for (int i = 0; i < strategyNames.Length; i++)
        {
            StaticString strategyName = strategyNames[i];
            GroundBattleStrategyDefinition value;
            // A strategy missing from the database is logged and skipped, so the order is still
            // posted with whatever names the other strategy gave.
            if (!database.TryGetValue(strategyName, out value))
            {
                Game.LogError("Could not retrieve GroundBattleStrategyDefinition '{0}'", new object[1]
                {
                    strategyName
                });
                continue;
            }

            for (int j = 0; j < value.InvasionEffects.Length; j++)
            {
                GroundBattleStrategyDefinition.InvasionEffect invasionEffect = value.InvasionEffects[j];
                for (int k = 0; k < invasionEffect.EffectDescriptors.Length; k++)
                {
                    // Names are sorted by each effect's Opponent value, not by which strategy they
                    // came from: 0 goes to the attacker's list, any other value to the defender's.
                    // Say the attacker strategy has one effect for opponent 0 with two
                    // descriptors, and the defender strategy has one effect for opponent 1 with
                    // one. The arrays then hold two names and one name.
                    if ((int)invasionEffect.Opponent == 0)
                    {
                        attackerSystemDescriptors.Add(invasionEffect.EffectDescriptors[k].Name);
                    }
                    else
                    {
                        defenderSystemDescriptors.Add(invasionEffect.EffectDescriptors[k].Name);
                    }
                }
            }
        }

        Order order = new OrderCaptureStarSystemWithGroundBattle(groundBattle.DefenderEmpire.Index, groundBattle.DefenderColonizedStarSystem, groundBattle.AttackerEmpire, groundBattle.DisplayedAttackerEmpire, attackerSystemDescriptors.ToArray(), defenderSystemDescriptors.ToArray());
        serverPlayerController.PostOrder(order);
    }

    /// <summary>
    /// Base effects run first. The attacker's SystemsCapturedCount is then set to its current value
    /// plus one, so 3 becomes 4.
    /// </summary>
    public override void ClientApplyEffects(GroundBattle groundBattle, ref int finalPopulationLoss, ref int finalImprovementsLoss, List<ResourceStock> finalLoot)
    {
        base.ClientApplyEffects(groundBattle, ref finalPopulationLoss, ref finalImprovementsLoss, finalLoot);
        float systemsCapturedCount = ((SimulationObjectWrapper)groundBattle.AttackerEmpire).GetPropertyValue(SimulationProperties.Empire.SystemsCapturedCount);
        ((SimulationObjectWrapper)groundBattle.AttackerEmpire).SetPropertyBaseValue(SimulationProperties.Empire.SystemsCapturedCount, systemsCapturedCount + 1f);
        // Only exploited systems carry IsAboutToBeCaptured; other system types are left unchanged.
        ExploitedStarSystem exploitedStarSystem = groundBattle.DefenderColonizedStarSystem as ExploitedStarSystem;
        if (exploitedStarSystem != null)
        {
            exploitedStarSystem.IsAboutToBeCaptured = true;
        }
    }

    /// <summary>
    /// Starts from the localized description holding the system name. Each non-empty section is
    /// appended on its own line in a fixed order: losses, ownership loss, temporary effect,
    /// movement loss, then the population kill gain.
    /// </summary>
    public override string GetDescription(GroundBattle groundBattle)
    {
        string localizedName = groundBattle.DefenderColonizedStarSystem.LocalizedName;
        string descriptionText = Gui.Localize(Gui.GetDescription(Name), (object)localizedName);
        string formattedLosses = GetFormattedLosses(groundBattle);
        if (!string.IsNullOrEmpty(formattedLosses))
        {
            descriptionText = descriptionText + "\n" + formattedLosses;
        }
        string formattedOwnershipLoss = GetFormattedOwnershipLoss(groundBattle);
        if (!string.IsNullOrEmpty(formattedOwnershipLoss))
        {
            descriptionText = descriptionText + "\n" + formattedOwnershipLoss;
        }
        string formattedTemporaryEffect = GetFormattedTemporaryEffect(groundBattle);
        if (!string.IsNullOrEmpty(formattedTemporaryEffect))
        {
            descriptionText = descriptionText + "\n" + formattedTemporaryEffect;
        }
        string formattedMovementLoss = GetFormattedMovementLoss(groundBattle);
        if (!string.IsNullOrEmpty(formattedMovementLoss))
        {
            descriptionText = descriptionText + "\n" + formattedMovementLoss;
        }
        if (groundBattle.AttackerEmpire.KillForeignPopulationOnInvade)
        {
            ColonizedStarSystem defenderColonizedStarSystem = groundBattle.DefenderColonizedStarSystem;
            DepartmentOfTheInterior agency = groundBattle.AttackerEmpire.GetAgency<DepartmentOfTheInterior>();
            Game.AssertNotNull(agency);
            int killedPopulationCount = 0;
            // Sums every population on the defender's colonized planets that is not unmovable and
            // whose affinity has no entry in the attacker's interior; that sum is the killed
            // count.
            for (int i = 0; i < defenderColonizedStarSystem.PlanetsColonized.Count; i++)
            {
                ColonizedPlanet colonizedPlanet = defenderColonizedStarSystem.PlanetsColonized[i];
                foreach (Population value in colonizedPlanet.PopulationsByAffinity.Values)
                {
                    StaticString affinity = value.Affinity;
                    if (!agency.PopulationsByAffinity.ContainsKey(affinity) && !value.IsUnmovable)
                    {
                        killedPopulationCount += value.Count;
                    }
                }
            }
            if (killedPopulationCount > 0)
            {
                Dictionary<StaticString, float> resourcesGain = new Dictionary<StaticString, float>();
                // The agency fills resourcesGain from the killed count. When it adds no entry, no
                // line is appended.
                agency.FillResourcesGainFromPopulationLoss(killedPopulationCount, resourcesGain);
                if (resourcesGain.Count > 0)
                {
                    StringBuilder stringBuilder = new StringBuilder();
                    foreach (KeyValuePair<StaticString, float> entry in resourcesGain)
                    {
                        // Each entry adds a space, the floor-rounded amount and the resource
                        // symbol, with a non-breaking space keeping amount and symbol together.
                        // Amounts under 10 pass 1 as the last formatting argument, and all others
                        // pass 0.
                        stringBuilder.AppendFormat(" {0}\u00A0{1}", Gui.FormatAmount(entry.Value, true, Gui.Rounding.Floor, false, entry.Value < 10f ? 1 : 0), Gui.GetSymbolString(entry.Key, true, false));
                    }
                    descriptionText = descriptionText + "\n" + Gui.Localize("%GroundBattleOutcomeKillForeignPopulationResourcesGainDescription", (object)killedPopulationCount, (object)stringBuilder);
                }
            }
        }
        return descriptionText;
    }
}
