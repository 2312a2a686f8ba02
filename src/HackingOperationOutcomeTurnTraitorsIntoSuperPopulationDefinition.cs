/*
 * Turns one traitor on the target system into super population for the hacking empire.
 * CheckHackingEmpireAndTarget passes only when the target system has traitors relative to the
 * hacker. ClientApplyEffects asks the hacking service to transform exactly one traitor.
 * GetDescription compares that one traitor with the hacker's major-affinity population on its best
 * system. If that population covers it, the text names the best system. Otherwise it lists the
 * resources gained from the population shortfall and warns about resources that would exceed their
 * stock maximum.
 */
#region Using Directives

using System.Collections.Generic;
using System.Text;

using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

#endregion

public class HackingOperationOutcomeTurnTraitorsIntoSuperPopulationDefinition : HackingOperationOutcomeSystemDefinition
{
    #region Constants

    private static readonly StaticString EffectDescription = new StaticString("%HackingOperationOutcomeTurnTraitorsIntoSuperPopulationEffectDescription");
    private static readonly StaticString ResourcesDescription = new StaticString("%HackingOperationOutcomeTurnTraitorsIntoSuperPopulationResourcesEffectDescription");
    private static readonly StaticString ExcessResourcesDescription = new StaticString("%HackingOperationOutcomeTurnTraitorsIntoSuperPopulationResourcesEffectDescriptionExcess");

    #endregion

    #region Fields

    /// <summary>
    /// Reused by every GetDescription call on this instance and cleared before each fill, so only
    /// the latest description's gains are held.
    /// </summary>
    private Dictionary<StaticString, float> resourcesGainCache = new Dictionary<StaticString, float>();

    #endregion

    #region Methods

    public override bool CheckHackingEmpireAndTarget(Empire hackingEmpire, IHackingOperationTarget target,
                                                     List<FailureInfo> failureInfos = null)
    {
        if (base.CheckHackingEmpireAndTarget(hackingEmpire, target, failureInfos) == false)
        {
            return false;
        }

        var targetSystem = HackingOperation.GetTargetSystem(target);
        Game.AssertNotNull(targetSystem);

        // Traitors are checked relative to the hacking empire, not just counted on the system.
        if (targetSystem.HasTraitors(hackingEmpire) == false)
        {
            FailureInfo.Add(FailureFlags.NoTraitorsOnSystem, failureInfos);
            return false;
        }

        return true;
    }

    public override void ClientApplyEffects(HackingOperation hackingOperation, StaticString parameter)
    {
        base.ClientApplyEffects(hackingOperation, parameter);

        var targetSystem = HackingOperation.GetTargetSystem(hackingOperation.Target);
        Game.AssertNotNull(targetSystem);

        var iHackingService = Services.GetService<IHackingService>();
        Game.AssertNotNull(iHackingService);

        // Remove the 1 enemy Traitor
        iHackingService.TransformTraitorsIntoSuperPopulation(targetSystem, hackingOperation.Start.Empire, 1);
    }

    public override string GetDescription(HackingOperation hackingOperation)
    {
        var currentEmpire = hackingOperation.Start.Empire;
        Game.AssertNotNull(currentEmpire);

        // Fixed at 1, matching the count that ClientApplyEffects passes to the hacking service.
        var numberOfTraitorsToRemove = 1;

        var departmentOfTheInterior = currentEmpire.GetAgency<DepartmentOfTheInterior>();
        Game.AssertNotNull(departmentOfTheInterior);

        var bestSystem = departmentOfTheInterior.BestSystem;
        // A missing best system counts as zero population.
        var populationCount = bestSystem != null ? bestSystem.GetPopulationCountByAffinity(currentEmpire.Faction.MajorPopulationAffinity.Affinity) : 0;
        // With a population of 5, min(1, 5) is 1 and equals the removal count, so the plain effect
        // text is used. With a population of 0, the result is 0 and the resource path runs.
        int numberOfTraitorsToAdd = System.Math.Min(numberOfTraitorsToRemove, populationCount);

        string description;
        if (numberOfTraitorsToAdd == numberOfTraitorsToRemove)
        {
            // bestSystem is non-null here, because reaching equality needs a population of at
            // least 1 and a null best system yields 0.
            description = Gui.Localize(EffectDescription, bestSystem.LocalizedName);
        }
        else
        {
            var iHackingService = Services.GetService<IHackingService>();
            Game.AssertNotNull(iHackingService);

            this.resourcesGainCache.Clear();

            // On this path the shortfall passed in is always 1 minus 0, that is 1.
            departmentOfTheInterior.FillResourcesGainFromPopulationLoss(numberOfTraitorsToRemove - numberOfTraitorsToAdd, this.resourcesGainCache);

            if (this.resourcesGainCache.Count > 0)
            {
                StringBuilder stringBuilder = new StringBuilder();

                var departmentOfTheTreasury = currentEmpire.GetAgency<DepartmentOfTheTreasury>();
                Game.AssertNotNull(departmentOfTheTreasury);

                var excessResourcesDescription = string.Empty;
                foreach (var resourceGainPair in this.resourcesGainCache)
                {
                    var resourceIcon = Gui.GetSymbolString(resourceGainPair.Key, true, false);
                    // A leading space is added only between entries. The non-breaking space keeps
                    // each amount beside its icon.
                    if (stringBuilder.Length > 0)
                    {
                        // Gains are floored, with one decimal below 10 and none from 10 up.
                        stringBuilder.AppendFormat(" {0}\u00A0{1}", Gui.FormatAmount(resourceGainPair.Value, true, Gui.Rounding.Floor, false, resourceGainPair.Value < 10f ? 1 : 0), resourceIcon);
                    }
                    else
                    {
                        stringBuilder.AppendFormat("{0}\u00A0{1}", Gui.FormatAmount(resourceGainPair.Value, true, Gui.Rounding.Floor, false, resourceGainPair.Value < 10f ? 1 : 0), resourceIcon);
                    }
                    // Only resources that report a maximum are checked. For example, stock 95 plus
                    // gain 10 against a maximum of 100 gives 105, so the icon is added to the
                    // excess list.
                    if (departmentOfTheTreasury.TryGetResourceMaximumValue(hackingOperation.Start.Empire.SimulationObject, resourceGainPair.Key, out float resourceMaximum))
                    {
                        departmentOfTheTreasury.TryGetResourceStockValue(hackingOperation.Start.Empire.SimulationObject, resourceGainPair.Key, out float resourceStockValue);
                        if (resourceStockValue + resourceGainPair.Value > resourceMaximum)
                        {
                            excessResourcesDescription += resourceIcon; // Sets some link icons on Excess resource info
                        }
                    }
                }

                // This branch can run with no best system, so "?" stands in for its name.
                description = Gui.Localize(ResourcesDescription, stringBuilder, bestSystem != null ? bestSystem.LocalizedName : "?");
                if (!string.IsNullOrEmpty(excessResourcesDescription))
                {
                    // The excess warning follows a blank line and is colored with the Warning
                    // color.
                    description += "\n\n" + Gui.ColorizeText(Gui.Localize(ExcessResourcesDescription, excessResourcesDescription), Gui.GetColor("Warning"));
                }
            }
            else
            {
                // No gains leaves an empty description, which is still passed through
                // HighlightText.
                description = string.Empty;
            }
        }

        return Gui.HighlightText(description);
    }

    #endregion
}
