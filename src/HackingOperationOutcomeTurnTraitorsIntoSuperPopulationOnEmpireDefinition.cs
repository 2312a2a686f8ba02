/*
 * Empire-wide variant of the traitor conversion, acting on every colonized system the target
 * empire owns. CheckHackingEmpireAndTarget counts that empire's systems that have traitors
 * relative to the hacker, and fails when there are none. ClientApplyEffects asks the hacking
 * service to transform one traitor on each of those systems. GetDescription repeats the count and
 * compares it with the hacker's major-affinity population on its best system. It always reports
 * both numbers. When the population falls short, it appends the resources gained from the
 * shortfall and warns about resources that would pass their maximum stock.
 */
#region Using Directives

using System.Collections.Generic;
using System.Text;

using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

#endregion

public class HackingOperationOutcomeTurnTraitorsIntoSuperPopulationOnEmpireDefinition : HackingOperationOutcomeSystemDefinition
{
    #region Constants

    private static readonly StaticString EffectDescription = new StaticString("%HackingOperationOutcomeTurnTraitorsIntoSuperPopulationOnEmpireEffectDescription");
    private static readonly StaticString ResourcesDescription = new StaticString("%HackingOperationOutcomeTurnTraitorsIntoSuperPopulationOnEmpireResourcesEffectDescription");
    private static readonly StaticString ExcessResourcesDescription = new StaticString("%HackingOperationOutcomeTurnTraitorsIntoSuperPopulationResourcesEffectDescriptionExcess");

    #endregion

    #region Fields

    /// <summary>
    /// Reused across GetDescription calls on this instance and cleared before each fill.
    /// </summary>
    private Dictionary<StaticString, float> resourcesGainCache = new Dictionary<StaticString, float>();

    #endregion

    #region Methods

    public override bool CheckHackingEmpireAndTarget(Empire hackingEmpire, IHackingOperationTarget target, List<FailureInfo> failureInfos = null)
    {
        if (!base.CheckHackingEmpireAndTarget(hackingEmpire, target, failureInfos))
        {
            return false;
        }

        var targetSystem = HackingOperation.GetTargetSystem(target);
        Game.AssertNotNull(targetSystem);

        // The owner of the targeted system, not the hacker, supplies the list of systems that are
        // scanned.
        DepartmentOfTheInterior departmentOfTheInterior = targetSystem.Empire.GetAgency<DepartmentOfTheInterior>();
        Game.AssertNotNull(departmentOfTheInterior);

        var numberOfTraitorsToRemove = 0;
        // Counts systems, not individual traitors: each system with any traitors adds exactly one.
        // Three such systems give 3.
        for (int i = 0; i < departmentOfTheInterior.ColonizedStarSystems.Count; i++)
        {
            var colonizedStarSystem = departmentOfTheInterior.ColonizedStarSystems[i];
            if (colonizedStarSystem.HasTraitors(hackingEmpire))
            {
                numberOfTraitorsToRemove++;
            }
        }

        if (numberOfTraitorsToRemove <= 0)
        {
            FailureInfo.Add(FailureFlags.NoTraitorsOnEmpire, failureInfos);
            return false;
        }

        return true;
    }

    /// <exclude />
    public override void ClientApplyEffects(HackingOperation hackingOperation, StaticString parameter)
    {
        base.ClientApplyEffects(hackingOperation, parameter);

        var targetSystem = HackingOperation.GetTargetSystem(hackingOperation.Target);
        Game.AssertNotNull(targetSystem);

        DepartmentOfTheInterior departmentOfTheInterior = targetSystem.Empire.GetAgency<DepartmentOfTheInterior>();
        Game.AssertNotNull(departmentOfTheInterior);

        var iHackingService = Services.GetService<IHackingService>();
        Game.AssertNotNull(iHackingService);

        // Every colonized system of the target empire gets a request for one traitor, including
        // systems where the count above found none.
        for (int i = 0; i < departmentOfTheInterior.ColonizedStarSystems.Count; i++)
        {
            iHackingService.TransformTraitorsIntoSuperPopulation(departmentOfTheInterior.ColonizedStarSystems[i], hackingOperation.Start.Empire, 1);
        }
    }

    public override string GetDescription(HackingOperation hackingOperation)
    {
        var currentEmpire = hackingOperation.Start.Empire;
        Game.AssertNotNull(currentEmpire);

        var targetSystem = HackingOperation.GetTargetSystem(hackingOperation.Target);
        Game.AssertNotNull(targetSystem);

        Empire targeEmpire = targetSystem.Empire;
        Game.AssertNotNull(targeEmpire);

        DepartmentOfTheInterior targeEmpireDepartmentOfTheInterior = targeEmpire.GetAgency<DepartmentOfTheInterior>();
        Game.AssertNotNull(targeEmpireDepartmentOfTheInterior);

        // The resource gains below are computed from the hacker empire's interior, not the
        // target's.
        DepartmentOfTheInterior hackerEmpiredepartmentOfTheInterior = hackingOperation.Start.Empire.GetAgency<DepartmentOfTheInterior>();
        Game.AssertNotNull(hackerEmpiredepartmentOfTheInterior);

        // Same per-system count as CheckHackingEmpireAndTarget, with the operation's start empire
        // as the hacker.
        var numberOfTraitorsToRemove = 0;
        for (int i = 0; i < targeEmpireDepartmentOfTheInterior.ColonizedStarSystems.Count; i++)
        {
            var starSystem = targeEmpireDepartmentOfTheInterior.ColonizedStarSystems[i];
            if (starSystem.HasTraitors(currentEmpire))
            {
                numberOfTraitorsToRemove++;
            }
        }

        DepartmentOfTheInterior departmentOfTheInterior = currentEmpire.GetAgency<DepartmentOfTheInterior>();
        Game.AssertNotNull(departmentOfTheInterior);

        var bestSystem = departmentOfTheInterior.BestSystem;
        var populationCount = bestSystem != null ? bestSystem.GetPopulationCountByAffinity(currentEmpire.Faction.MajorPopulationAffinity.Affinity) : 0;
        // For example, 3 to remove and a population of 2 gives 2 to add and a shortfall of 1. A
        // population of 5 gives 3 to add and no shortfall.
        var numberOfTraitorsToAdd = System.Math.Min(numberOfTraitorsToRemove, populationCount);

        // Built on every path, with "?" when the hacker has no best system, so a shortfall only
        // extends this text.
        string description = Gui.Localize(EffectDescription, numberOfTraitorsToRemove, numberOfTraitorsToAdd, bestSystem != null ? bestSystem.LocalizedName : "?");
        if (numberOfTraitorsToAdd < numberOfTraitorsToRemove)
        {
            var iHackingService = Services.GetService<IHackingService>();
            Game.AssertNotNull(iHackingService);

            this.resourcesGainCache.Clear();
            // Only the shortfall is converted into resource gains, for example 3 − 2 = 1.
            hackerEmpiredepartmentOfTheInterior.FillResourcesGainFromPopulationLoss(numberOfTraitorsToRemove - numberOfTraitorsToAdd, this.resourcesGainCache);

            // When no gains are reported, the description keeps only the effect text.
            if (resourcesGainCache.Count > 0)
            {
                StringBuilder stringBuilder = new StringBuilder();
                DepartmentOfTheTreasury departmentOfTheTreasury = hackingOperation.Start.Empire.GetAgency<DepartmentOfTheTreasury>();
                Game.AssertNotNull(departmentOfTheTreasury);
                var excessResourcesDescription = string.Empty;
                foreach (var resourceGainPair in resourcesGainCache)
                {
                    var resourceIcon = Gui.GetSymbolString(resourceGainPair.Key, true, false);
                    // A leading space is added only between entries. The non-breaking space keeps
                    // each floored amount beside its icon, with one decimal below 10.
                    if (stringBuilder.Length > 0)
                    {
                        stringBuilder.AppendFormat(" {0}\u00A0{1}", Gui.FormatAmount(resourceGainPair.Value, true, Gui.Rounding.Floor, false, resourceGainPair.Value < 10f ? 1 : 0), resourceIcon);
                    }
                    else
                    {
                        stringBuilder.AppendFormat("{0}\u00A0{1}", Gui.FormatAmount(resourceGainPair.Value, true, Gui.Rounding.Floor, false, resourceGainPair.Value < 10f ? 1 : 0), resourceIcon);
                    }
                    // A resource is flagged only when it has a maximum and the current stock plus
                    // the gain exceeds it.
                    if (departmentOfTheTreasury.TryGetResourceMaximumValue(hackingOperation.Start.Empire.SimulationObject, resourceGainPair.Key, out float resourceMaximum))
                    {
                        departmentOfTheTreasury.TryGetResourceStockValue(hackingOperation.Start.Empire.SimulationObject, resourceGainPair.Key, out float resourceStockValue);
                        if (resourceStockValue + resourceGainPair.Value > resourceMaximum)
                        {
                            excessResourcesDescription += resourceIcon; // Sets some link icons on Excess resource info
                        }
                    }
                }
                // The resources sentence is appended after the effect text, separated by a single
                // space.
                description = string.Concat(description, " ", Gui.Localize(ResourcesDescription, stringBuilder, bestSystem != null ? bestSystem.LocalizedName : "?"));
                if (!string.IsNullOrEmpty(excessResourcesDescription))
                {
                    // The excess warning follows a blank line and is colored with the Warning
                    // color.
                    description += "\n\n" + Gui.ColorizeText(Gui.Localize(ExcessResourcesDescription, excessResourcesDescription), Gui.GetColor("Warning"));
                }
            }
        }
        return Gui.HighlightText(description);
    }
    #endregion

}
