/*
 * Handles an empire's population bookkeeping and its rebellion state. Population changes flow
 * through the star-system helpers: each one changes counts on a colonized system, then refreshes
 * the empire, the political opposition and the population aspirations, and raises
 * OnPopulationCountChanged. The client turn-end coroutines refresh the growth stocks, compute
 * parasite and growth, drop outposts that can no longer sustain themselves, and update rebellion
 * progress. Rebellion runs in two phases: the client turn-end step records which systems, and
 * whether the empire's senate, should rebel, and the server turn-ended step then acts on those
 * flags. interpreterContext is shared by the formula evaluations and is locked, cleared and
 * re-registered on each use.
 */
#region Usings

using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Gui.SimulationEffect;
using Cyrotor.Serialization;
using UnityEngine;

#endregion

public partial class DepartmentOfTheInterior : Agency,
                                       IPopulationOwner<Population>,
                                       IRebellionProvider,
                                       IRepositoryService<SpaceRoots>,
                                       IGameStateUpdatable<GameServerState_Turn_Finished>,
                                       IGameStateUpdatable<GameServerState_Turn_Main>,
                                       IGameStateUpdatable<GameClientState_Turn_Main>,
                                       IGameStateUpdatable<GameClientState_Turn_Finished>
{
    #region Events.

    public event RegisterSpaceRootEvent OnSpaceRootsRegistered;

    public event UnRegisterSpaceRootEvent OnSpaceRootsUnRegistered;

    #endregion Events.

    #region Properties.

    /// <summary>
    /// Exposes roots as a read-only view. The List.AsReadOnly wrapper is created on first access
    /// and cached; it wraps the list rather than copying it, so later changes to roots show through
    /// the cached wrapper.
    /// </summary>
    public ReadOnlyCollection<SpaceRoots> Roots
    {
        get 
        {
            if (this.readOnlyRoots == null)
            {
                this.readOnlyRoots = this.roots.AsReadOnly();
            }

            return this.readOnlyRoots; 
        }
    }

    #endregion Properties.

    #region Public methods.

    /// <summary>
    /// Adds or removes each collection-bonus descriptor of a population's definition by comparing a
    /// count against each bonus threshold. populationCountModifier is added to the current count
    /// before the comparison, so a caller can test a count before applying it: with Count 9, a
    /// modifier of +1 and a threshold of 10, the bonus is granted. A missing population or
    /// definition makes this a no-op.
    /// </summary>
    public void UpdatePopulationCollectionBonuses(StaticString affinity, int populationCountModifier, bool silent = false)
    {
        Population population = this.GetPopulationByAffinity(affinity);
        if (population == null || population.PopulationDefinition == null)
        {
            return;
        }

        PopulationEmpire populationEmpire = population as PopulationEmpire;
        int populationCount = population.Count + populationCountModifier;
        for (int i = 0; i < population.PopulationDefinition.CollectionBonuses.Length; i++)
        {
            PopulationCollectionBonusTrait.Item collectionBonusItem = population.PopulationDefinition.CollectionBonuses[i];
            for (int j = 0; j < collectionBonusItem.Descriptors.Length; j++)
            {
                // At or above the threshold, the descriptor is added only if it is absent. Below
                // it, the descriptor is removed unconditionally. The empire is refreshed after
                // each change so that the new simulation values apply.
                if (populationCount >= collectionBonusItem.Threshold)
                {
                    // Grant bonus
                    if (!populationEmpire.GetSimulationDescriptors().Contains(collectionBonusItem.Descriptors[j]))
                    {
                        populationEmpire.AddDescriptor(collectionBonusItem.Descriptors[j]);
                        this.Empire.Refresh();

                        // Notify event.
                        if (!silent)
                        {
                            IPlayerControllerRepositoryService playerControllerRepositoryService = Services.GetService<IPlayerControllerRepositoryService>();
                            Game.AssertNotNull(playerControllerRepositoryService);

                            // Notifications go only to the empire of the active local player.
                            // populationCollectionBonusThresholdsNotified records each affinity
                            // and threshold that has already been announced, so a threshold is
                            // announced at most once. Dropping below a threshold and rising again
                            // does not notify a second time, because the else branch never clears
                            // that record.
                            if (this.Empire.Index == playerControllerRepositoryService.ActivePlayerController.Empire.Index)
                            {
                                if (!this.populationCollectionBonusThresholdsNotified.ContainsKey(affinity))
                                {
                                    this.populationCollectionBonusThresholdsNotified.Add(affinity, new List<int>());
                                }

                                if (this.populationCollectionBonusThresholdsNotified.TryGetValue(affinity, out List<int> thresholds))
                                {
                                    if (!thresholds.Contains(collectionBonusItem.Threshold))
                                    {
                                        thresholds.Add(collectionBonusItem.Threshold);
                                        this.populationCollectionBonusThresholdsNotified[affinity] = thresholds;

                                        Cyrotor.Unity.Event.IEventService eventService = Cyrotor.Unity.Framework.Services.GetService<Cyrotor.Unity.Event.IEventService>();
                                        Game.AssertNotNull(eventService);
                                        eventService.Notify(new EventPopulationCollectionThresholdReached(this.Empire, affinity));
                                    }
                                }                                
                            }
                        }
                    }
                }
                else
                {
                    populationEmpire.RemoveDescriptor(collectionBonusItem.Descriptors[j]);
                    this.Empire.Refresh();
                }
            }
        }
    }

    /// <summary>
    /// questEffectsAffectingPopulation and serializableQuestEffectsAffectingPopulation are kept in
    /// step: the first holds the live effects, the second holds their GUIDs for serialization. The
    /// start and stop calls must stay paired so that the two lists match.
    /// </summary>
    public void NotifyQuestPopulationEffectStarted(QuestEffect effect)
    {
        this.questEffectsAffectingPopulation.Add(effect);
        this.serializableQuestEffectsAffectingPopulation.Add(effect.GUID);
    }

    public void NotifyQuestPopulationEffectStopped(QuestEffect effect)
    {
        this.questEffectsAffectingPopulation.Remove(effect);
        this.serializableQuestEffectsAffectingPopulation.Remove(effect.GUID);
    }

    /// <summary>
    /// Builds display descriptions of the quest effects that reach a given population. A descriptor
    /// counts only if at least one of its modifier paths is valid from the empire to the
    /// population's simulation object. Descriptors without modifier descriptors are skipped.
    /// </summary>
    public void FillQuestPopulationEffects(Population population, ref List<EffectDescription> effectDescriptions)
    {
        for (int i = 0; i < this.questEffectsAffectingPopulation.Count; i++)
        {
            QuestEffect effect = this.questEffectsAffectingPopulation[i];
            QuestEffectAddDescriptorsDefinition addDescriptorsDefinition = effect.EffectDefinition as QuestEffectAddDescriptorsDefinition;
            Game.AssertNotNull(addDescriptorsDefinition);
            Game.AssertNotNull(addDescriptorsDefinition.Descriptors);
            for (int j = 0; j < addDescriptorsDefinition.Descriptors.Length; j++)
            {
                SimulationDescriptor simulationDescriptor = addDescriptorsDefinition.Descriptors[j];
                if (simulationDescriptor.SimulationModifierDescriptors == null)
                {
                    continue;
                }

                bool valid = false;
                for (int k = 0; k < simulationDescriptor.SimulationModifierDescriptors.Length; k++)
                {
                    SimulationPath path = simulationDescriptor.SimulationModifierDescriptors[k].Path;
                    if (path.IsDestinationValid(this.Empire.SimulationObject, population.SimulationObject))
                    {
                        valid = true;
                    }
                }

                if (!valid)
                {
                    continue;
                }

                // The parser appends to effectDescriptions and passes the effect's RemainingTurns
                // along, so each description can show how long it lasts.
                this.simulationEffectParser.ParseSimulationDescriptor(simulationDescriptor, 
                                                                      ref effectDescriptions, 
                                                                      PopulationPlanet.SimulationClass, 
                                                                      null, 
                                                                      false, 
                                                                      null, 
                                                                      true, 
                                                                      false, 
                                                                      effect.RemainingTurns, 
                                                                      1f);
            }
        }

        // The post-processing runs over every entry in the list, including any entries the caller
        // passed in. It clears From and moves Where into On, so each effect reads as applying to
        // the population rather than coming from a place.
        for (int i = 0; i < effectDescriptions.Count; i++)
        {
            effectDescriptions[i].From = null;
            effectDescriptions[i].On = effectDescriptions[i].Where;
            effectDescriptions[i].Where = null;
        }

        PropertyFilteringHelpers.FilterOutEffectDescriptions(Gui.GuiWrapperProviderService.GetGuiEmpire(base.Empire.Index), effectDescriptions);
    }

    /// <summary>
    /// Fills resourcesGain with what losing count population units yields. Each definition's
    /// formula is evaluated once in the empire's context and then multiplied by count: a formula
    /// result of 1.5 with count 4 stores 6. Results of zero or below are skipped, and an existing
    /// entry for the same resource is overwritten, not summed. A count of zero or less returns
    /// without touching the dictionary.
    /// </summary>
    public void FillResourcesGainFromPopulationLoss(int count, Dictionary<StaticString, float> resourcesGain)
    {
        if (count <= 0)
        {
            return;
        }

        // interpreterContext is shared with GetRebellionTriggerProbability. It is locked, cleared
        // and re-registered so that registrations from another evaluation cannot leak into this
        // one.
        lock (this.interpreterContext)
        {
            this.interpreterContext.Clear();
            this.interpreterContext.Register(InterpreterContext.ContextName, this.Empire.SimulationObject);
            try
            {
                for (int i = 0; i < this.populationLossResourceGainDefinitions.Length; i++)
                {
                    PopulationLossResourceGainDefinition populationLossResourceGainDefinition = this.populationLossResourceGainDefinitions[i];
                    float value = (float)Interpreter.Execute(populationLossResourceGainDefinition.FormulaTokens, this.interpreterContext);
                    if (value > 0f)
                    {
                        resourcesGain[populationLossResourceGainDefinition.ResourceName] = value * count;
                    }
                }
            }
            catch (Exception ex)
            {
                Game.LogError("An exception has been raised while executing the TraitorLossResourceGain formula.");
                Game.LogException(ex);
            }
        }
    }

    #endregion Public methods

    #region Non Public methods

    /// <summary>
    /// Moves every population of one colonized system onto another, which may belong to a different
    /// empire. The order matters. The destination is cleared first, with disposal, so that the
    /// dictionary Add calls below cannot hit keys that already exist. Each population is then
    /// rebound and registered with the destination department.
    /// </summary>
    private static void MoveStarSystemPopulations(ColonizedStarSystem sourceSystem, ColonizedStarSystem destinationSystem)
    {
        // Cancel previous factories slots on the destination.
        DepartmentOfTheInterior sourceDepartmentOfTheInterior = sourceSystem.Empire.GetAgency<DepartmentOfTheInterior>();
        Game.AssertNotNull(sourceDepartmentOfTheInterior);
        DepartmentOfTheInterior destinationDepartmentOfTheInterior = destinationSystem.Empire.GetAgency<DepartmentOfTheInterior>();
        Game.AssertNotNull(destinationDepartmentOfTheInterior);
        destinationDepartmentOfTheInterior.ClearStarSystemPopulations(destinationSystem, true);

        // Move the populations.
        foreach (Population population in sourceSystem.PopulationsByAffinity.Values)
        {
            population.Bind(destinationSystem, true);
            destinationSystem.PopulationsByAffinity.Add(population.Affinity, population);
            destinationDepartmentOfTheInterior.CreatePopulation(population.Affinity);
        }

        // Update the owner.
        sourceDepartmentOfTheInterior.ClearStarSystemPopulations(sourceSystem, false);
        sourceSystem.Empire.Refresh();
        destinationSystem.Empire.Refresh();

        // Refresh aspirations.
        sourceDepartmentOfTheInterior.RefreshPopulationsAspirations();
        destinationDepartmentOfTheInterior.RefreshPopulationsAspirations();
    }

    /// <summary>
    /// Delegates to starSystem.AddPopulation and compares its return value with the requested
    /// count. Follow-up work happens, and true is returned, only when the two differ. delta is the
    /// request minus the returned value. For example, a request of 3 with a return of 1 gives a
    /// delta of 2.
    /// </summary>
    private bool AddPopulationOnStarSystem(ColonizedStarSystem starSystem, StaticString affinity, int populationToAddCount, ColonizedPlanet planet = null, bool addPopulationSurplusOnOtherPlanets = true, bool silent = false, List<TraitorPopulation> traitorPopulations = null)
    {
        int added = starSystem.AddPopulation(affinity, populationToAddCount, planet, addPopulationSurplusOnOtherPlanets, silent, traitorPopulations);
        int newTotalCount = starSystem.PopulationCount;
        if (added != populationToAddCount)
        {
            int delta = populationToAddCount - added;
            this.CreatePopulation(affinity);
            // Exploited systems keep their growth stock unchanged. For other systems, the stock is
            // raised by the difference between the growth limit at newTotalCount + delta and the
            // limit at newTotalCount.
            if (!(starSystem is ExploitedStarSystem))
            {
                float growthIncrease = DepartmentOfTheInterior.ComputeGrowthLimit(starSystem, newTotalCount + delta) - DepartmentOfTheInterior.ComputeGrowthLimit(starSystem, newTotalCount);
                starSystem.SetPropertyBaseValue(SimulationProperties.StarSystem.SystemGrowthStock, starSystem.GetPropertyValue(SimulationProperties.StarSystem.SystemGrowthStock) + growthIncrease);
            }

            starSystem.RefreshPoliticalOpposition(false);
            this.Empire.Refresh();
            this.RefreshPopulationsAspirations();

            if (this.OnPopulationCountChanged != null)
            {
                this.OnPopulationCountChanged(affinity);
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// Removes population and keeps the growth stock at the same relative position between the
    /// system's growth limits. With limits 10 and 30 and a stock of 20, the ratio is 0.5. If the
    /// new limits are 5 and 25, the stock becomes 15. As with adding, follow-up work and a true
    /// result happen only when the value returned differs from the request.
    /// </summary>
    private bool RemovePopulationFromStarSystem(ColonizedStarSystem starSystem, StaticString affinity, int populationToRemoveCount, ColonizedPlanet planet = null, bool removePopulationSurplusFromOtherPlanets = false, bool ignoreInvincible = false, bool silent = false, List<TraitorPopulation> traitorPopulations = null)
    {
        starSystem.GetGrowthLimits(out float lowerLimit, out float upperLimit);
        float stock = starSystem.GetPropertyValue(SimulationProperties.StarSystem.SystemGrowthStock);
        float stockPercentage = (stock - lowerLimit) / (upperLimit - lowerLimit);

        // When no planet is given, the system chooses one, and surplus removal from the other
        // planets is forced on, so the request can be met across the whole system.
        if (planet == null)
        {
            planet = starSystem.GetBestPlanetToRemovePopulation(affinity);
            removePopulationSurplusFromOtherPlanets = true;
        }

        int removed = starSystem.RemovePopulation(affinity, populationToRemoveCount, planet, removePopulationSurplusFromOtherPlanets, ignoreInvincible, silent, traitorPopulations);

        if (removed != populationToRemoveCount)
        {
            if (!(starSystem is ExploitedStarSystem))
            {
                starSystem.GetGrowthLimits(out float newLowerLimit, out float newUpperLimit);
                float newStock = newLowerLimit + ((newUpperLimit - newLowerLimit) * stockPercentage);
                starSystem.SetPropertyBaseValue(SimulationProperties.StarSystem.SystemGrowthStock, newStock);                
            }

            this.Empire.Refresh();

            // Guardian populations also update the global guardian count by removed minus
            // requested. For example, a return of 0 for a request of 2 passes -2. For the regular
            // guardian affinity, the anomaly descriptor is also stripped from both the colonized
            // planet and its underlying planet.
            if (affinity == GuardiansManager.GuardianAffinityName || affinity == GuardiansManager.SuperGuardianAffinityName)
            {
                if (affinity == GuardiansManager.GuardianAffinityName)
                {
                    planet.RemoveDescriptorByName(GuardiansManager.GuardianAnomalyDescriptorName);

                    // Note that this can be different than the planet that was provided as argument.
                    planet.Planet.RemoveDescriptorByName(GuardiansManager.GuardianAnomalyDescriptorName);
                }
                
                IGuardiansService guardiansService = Services.GetService<IGuardiansService>();
                guardiansService.UpdateGlobalGuardianCount(removed - populationToRemoveCount);
            }

            starSystem.RefreshPoliticalOpposition(false);
            this.RefreshPopulationsAspirations();

            if (this.OnPopulationCountChanged != null)
            {
                this.OnPopulationCountChanged(affinity);
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// Moves population between two planets. Within one system, the counts are moved directly.
    /// Across systems, the transfer goes through TransferPopulationOnStarSystem, first with a
    /// negative count on the source and then with a positive count on the target. traitorsCache is
    /// passed to both calls, so traitors taken off the source can be placed on the target. A zero
    /// count does nothing.
    /// </summary>
    private void TransferPopulationFromPlanetToPlanet(ColonizedPlanet source, ColonizedPlanet target, TransitingPopulation populationToTransfer, StaticString populationToRemoveFirst, List<TraitorPopulation> traitorPopulations = null)
    {
        if (populationToTransfer.Count == 0)
        {
            return;
        }

        if (source.ColonizedStarSystem == target.ColonizedStarSystem)
        {
            // Traitors of the moved affinity are pulled off the source into traitorsCache before
            // any counts change, so that they can be placed again once the population has settled.
            bool refreshMoodBoard = source.RemoveTraitors(populationToTransfer.Affinity, populationToTransfer.Count, this.traitorsCache);
            int added = target.AddPopulation(populationToTransfer.Affinity, populationToTransfer.Count);
            source.RemovePopulation(populationToTransfer.Affinity, populationToTransfer.Count, false);

            if (added > 0)
            {
                // When the target accepts population, the target's swappable entries are sent back
                // to the source, with populationToRemoveFirst preferred. If fewer units were
                // swapped than were added, the remaining added - swappedCount units of the moved
                // affinity go back to the source. For example, added 3 and swapped 1 returns 2
                // units.
                List<TransitingPopulation> swappablePopulationList = target.GetSwappablePopulationList(populationToTransfer.Affinity, added, populationToRemoveFirst);
                int swappedCount = 0;
                for (int i = 0; i < swappablePopulationList.Count; i++)
                {
                    target.RemovePopulation(swappablePopulationList[i].Affinity, swappablePopulationList[i].Count, false);
                    source.AddPopulation(swappablePopulationList[i].Affinity, swappablePopulationList[i].Count);
                    swappedCount += swappablePopulationList[i].Count;
                }

                if (swappedCount < added)
                {
                    source.AddPopulation(populationToTransfer.Affinity, added - swappedCount);
                }
                
                target.AddPopulation(populationToTransfer.Affinity, added);
            }

            // Cached traitors are re-placed on the target first, and any that remain go back to
            // the source. The assertion requires the cache to be empty afterwards, because the
            // cache is reused by later transfers.
            refreshMoodBoard |= target.AddTraitors(populationToTransfer.Affinity, this.traitorsCache, false);
            if (this.traitorsCache.Count > 0)
            {
                refreshMoodBoard |= source.AddTraitors(populationToTransfer.Affinity, this.traitorsCache, false);
                Game.Assert(this.traitorsCache.Count == 0);
            }

            if (refreshMoodBoard)
            {
                this.colonizedStarSystemRepository.Target.RefreshTraitors(source.Planet.StarSystemNode);
            }

            this.Empire.Refresh();
            this.RefreshPopulationsAspirations();
        }
        else
        {
            this.TransferPopulationOnStarSystem(source.ColonizedStarSystem, populationToTransfer.Affinity, -populationToTransfer.Count, source, false, this.traitorsCache);
            this.TransferPopulationOnStarSystem(target.ColonizedStarSystem, populationToTransfer.Affinity, populationToTransfer.Count, target, false, this.traitorsCache);
        }
    }

    /// <summary>
    /// The dispose flag is passed straight to ClearPopulations. After clearing, the empire and the
    /// aspirations are refreshed, so callers need no extra refresh.
    /// </summary>
    private void ClearStarSystemPopulations(ColonizedStarSystem colonizedStarSystem, bool dispose)
    {
        colonizedStarSystem.ClearPopulations(dispose);
        this.Empire.Refresh();
        this.RefreshPopulationsAspirations();
    }

    /// <summary>
    /// Computes the growth limit from the empire's simulation object rather than from a single
    /// system. customFormula is passed through unchanged.
    /// </summary>
    private float GetGrowthLimit(float population, string customFormula = null)
    {
        return DepartmentOfTheInterior.ComputeGrowthLimit(this.Empire.SimulationObject, population, customFormula);
    }

    /// <summary>
    /// Registers every affinity already present on a system with this department, for example after
    /// the system comes under this empire, and then recomputes aspirations once.
    /// </summary>
    private void BindStarSystemPopulation(ColonizedStarSystem colonizedStarSystem)
    {
        foreach (Population population in colonizedStarSystem.PopulationsByAffinity.Values)
        {
            this.CreatePopulation(population.Affinity);
        }

        this.RefreshPopulationsAspirations();
    }

    #endregion Non Public methods

    #region Client game state update.

    #region Client turn end.

    /// <summary>
    /// Each non-ghost system is refreshed before its maximum growth stock is updated, so the update
    /// reads current property values. Lost systems are asserted against and are also skipped.
    /// </summary>
    private IEnumerator GameClientState_Turn_End_UpdateMaximumSystemGrowthStock(string context, string name)
    {
        for (int i = 0; i < this.ColonizedStarSystems.Count; i++)
        {
            ColonizedStarSystem colonizedStarSystem = this.ColonizedStarSystems[i];
            Game.Assert(colonizedStarSystem.State != StarSystemState.Lost, "[Growth] Trying to compute growth on {0}'s system on {1}, but it is in lost state.", colonizedStarSystem.Empire, colonizedStarSystem.LocalizedName);
            if (colonizedStarSystem.State != StarSystemState.Ghost && colonizedStarSystem.State != StarSystemState.Lost)
            {
                colonizedStarSystem.Refresh();
                colonizedStarSystem.UpdateMaximumPopulationGrowthStock();
            }
        }

        yield break;
    }

    /// <summary>
    /// Drops outposts that cannot sustain themselves. Outposts with growing population types are
    /// judged on growth stock plus net growth. The others are judged on production stock plus net
    /// production. An outpost survives only if that sum is above zero: a stock of 2 with a net of
    /// -3 gives -1, so the outpost is lost.
    /// </summary>
    private IEnumerator GameClientState_Turn_End_CancelEmptyOutposts(string context, string name)
    {
        // Handle the player outposts. 
        // An outpost can disappear of the has not enough growth to maintain itself.
        for (int i = this.ColonizedStarSystems.Count - 1; i >= 0; i--)
        {
            ColonizedStarSystem coloPlanet = this.ColonizedStarSystems[i];
            if (coloPlanet.State != StarSystemState.Outpost)
            {
                continue;
            }

            if (coloPlanet.PopulationTypesWhichShouldGrowCount > 0)
            {
                float stock = coloPlanet.GetPropertyValue(SimulationProperties.StarSystem.SystemGrowthStock);
                float gain = coloPlanet.GetPropertyValue(SimulationProperties.StarSystem.NetSystemGrowth);
                if (stock + gain > 0f)
                {
                    continue;
                }
            }
            else
            {
                float stock = coloPlanet.GetPropertyValue(SimulationProperties.StarSystem.SystemProductionStock);
                float gain = coloPlanet.GetPropertyValue(SimulationProperties.StarSystem.NetSystemProduction);
                if (stock + gain > 0f)
                {
                    continue;
                }
            }

            // Kill the outpost on the repository.
            Game.Assert(this.eventService != null && this.eventService.IsAlive);
            // The outpost-lost event is sent before the system is removed, so that the system is
            // still available to whoever handles the event.
            this.eventService.Target.Notify(new EventOutpostLost(this.empire, this.empire, coloPlanet));
            this.RemoveColonizedStarSystemAndPlanets(coloPlanet);
        }
        yield break;
    }

    #region Compute parasite.

    private IEnumerator GameClientState_Turn_End_ComputeParasite(string context, string name)
    {
        for (int i = 0; i < this.ColonizedStarSystems.Count; i++)
        {
            ColonizedStarSystem colonizedStarSystem = this.ColonizedStarSystems[i];
            Game.Assert(colonizedStarSystem.State != StarSystemState.Lost, "[Growth] Trying to compute parasiting on {0}'s system on {1}, but it is in lost state.", colonizedStarSystem.Empire, colonizedStarSystem.LocalizedName);
            if (colonizedStarSystem.State != StarSystemState.Ghost && colonizedStarSystem.State != StarSystemState.Lost)
            {
                colonizedStarSystem.ComputeParasite();
            }
        }

        yield break;
    }

    #endregion Compute parasite.

    /// <summary>
    /// Growth is computed for every ghost-free, non-lost system first. The empire is refreshed once
    /// at the end, so its aggregated values include every system's new growth.
    /// </summary>
    private IEnumerator GameClientState_Turn_End_ComputeGrowth(string context, string name)
    {
        for (int iSystem = 0; iSystem < this.ColonizedStarSystems.Count; iSystem++)
        {
            ColonizedStarSystem colonizedStarSystem = this.ColonizedStarSystems[iSystem];
            Game.Assert(colonizedStarSystem.State != StarSystemState.Lost, "[Growth] Trying to compute growth on {0}'s system on {1}, but it is in lost state.", colonizedStarSystem.Empire, colonizedStarSystem.LocalizedName);
            if (colonizedStarSystem.State != StarSystemState.Ghost && colonizedStarSystem.State != StarSystemState.Lost)
            {
                colonizedStarSystem.ComputeGrowth();
            }
        }

        this.Empire.Refresh();
        yield break;
    }

    #region Compute building based outposts progress.

    /// <summary>
    /// Only outposts with no growing population types advance here. Growth-based outposts progress
    /// through the growth step instead.
    /// </summary>
    private IEnumerator GameClientState_Turn_End_ComputeIndustryBasedOutpostsProgress(string context, string name)
    {
        for (int i = 0; i < this.ColonizedStarSystems.Count; i++)
        {
            ColonizedStarSystem coloPlanet = this.ColonizedStarSystems[i];
            if (coloPlanet.State != StarSystemState.Outpost)
            {
                continue;
            }

            // The systemProductionOutpost indicates if the planet is industry based outpost.
            bool systemGrowthOutpost = coloPlanet.PopulationTypesWhichShouldGrowCount > 0;
            if (systemGrowthOutpost)
            {
                continue;
            }

            coloPlanet.ComputeIndustryBasedOutpostProgress();
        }

        yield break;
    }

    #endregion Compute building based outposts progress.

    #endregion Client turn end.

    #region Client turn begin.

    public int NodesIdentifiedThisTurnCount { get; private set; }

    /// <summary>
    /// Resets the per-turn counter at the start of each client turn, so the count covers only the
    /// current turn.
    /// </summary>
    private IEnumerator GameClientState_Turn_Begin_ClearIdentifiedNodes(string context, string name)
    {
        this.NodesIdentifiedThisTurnCount = 0;

        yield break;
    }

    #endregion Client turn begin.

    #endregion Client game state update.

    #region Server game state update.

    #region Rebellion
    
    /// <summary>
    /// The setter clamps to the range 0 to 100, so every assignment, including +=, stays within it.
    /// </summary>
    public float RebellionValue
    {
        get
        {
            return this.rebellionValue;
        }

        set
        {
            this.rebellionValue = Mathf.Clamp(value, 0f, 100f);
        }
    }
    
    public RebellionSuppressionAction[] RebellionSuppressionActions { get; private set; }

    #region Rebellion math

    /// <summary>
    /// Estimates the turns left until the rebellion value reaches its trigger. The result is the
    /// distance divided by the progress per turn, rounded up. With a trigger of 80, a value of 50
    /// and a progress of 7, 30 / 7 = 4.29 rounds up to 5. The result is 0 when there is no
    /// progress, or when the progress moves away from the trigger (the signs differ).
    /// </summary>
    public static int GetTurnBeforeRebellionTriggerIsReached(IRebellionProvider rebellionProvider)
    {
        float progressPerTurn = rebellionProvider.GetRebellionProgressPerTurn();
        if (progressPerTurn == 0f)
        {
            return 0;
        }

        float triggerValue = rebellionProvider.GetRebellionTriggerValue();
        float remainingTurns = (triggerValue - rebellionProvider.RebellionValue) / progressPerTurn;
        if (Mathf.Sign(progressPerTurn) == Mathf.Sign(triggerValue - rebellionProvider.RebellionValue))
        {
            return Mathf.CeilToInt(remainingTurns);
        }

        return 0;
    }

    /// <summary>
    /// Without a senate, there is no progress. In the honor branch, the sign depends on whether the
    /// current happiness status index is at or below the minimum rebellion index: if it is, the
    /// senate's increase applies; otherwise, its decrease is negated. In the other branch, the
    /// increase is multiplied by the number of systems with a positive rebellion value and
    /// non-negative progress. Three such systems with an increase of 2 give 6. With no such
    /// systems, the decrease is returned negated.
    /// </summary>
    public float GetRebellionProgressPerTurn()
    {
        // Without a senate there is no rebellion progress.
        if (this.departmentOfDomesticAffairs.Senate == null)
        {
            return 0f;
        }

        // Let's compute rebellion value using the good old way.
        if (this.empire.CanUseHonor)
        {
            int rebellionSign;
            float rebellionIndex = empire.GetPropertyValue(SimulationProperties.Empire.HappinessStatusMinimumRebellionIndex);
            MajorEmpire majorEmpire = this.empire as MajorEmpire;
            StaticString propertyName;
            if (majorEmpire.CurrentHappinessStatus.Index <= rebellionIndex)
            {
                propertyName = SimulationProperties.Senate.RebellionEmpireIncreasePerTurn;
                rebellionSign = 1;
            }
            else
            {
                propertyName = SimulationProperties.Senate.RebellionEmpireDecreasePerTurn;
                rebellionSign = -1;
            }
            return rebellionSign * this.departmentOfDomesticAffairs.Senate.GetPropertyValue(propertyName);
        }

        // Compute the number of rebelling star systems.
        int rebellingSystemCount = 0;
        for (int i = 0; i < this.ColonizedStarSystems.Count; i++)
        {
            ColonizedStarSystem colonizedStarSystem = this.ColonizedStarSystems[i];
            if (colonizedStarSystem.RebellionValue > 0f && colonizedStarSystem.GetRebellionProgressPerTurn() >= 0f)
            {
                rebellingSystemCount++;
            }
        }

        if (rebellingSystemCount > 0)
        {
            return rebellingSystemCount * this.departmentOfDomesticAffairs.Senate.GetPropertyValue(SimulationProperties.Senate.RebellionEmpireIncreasePerTurn);
        }

        return -this.departmentOfDomesticAffairs.Senate.GetPropertyValue(SimulationProperties.Senate.RebellionEmpireDecreasePerTurn);
    }

    /// <summary>
    /// Positive infinity without a senate, so that the comparison in the turn-end update can never
    /// reach the trigger.
    /// </summary>
    public float GetRebellionTriggerValue()
    {
        if (this.departmentOfDomesticAffairs.Senate == null)
        {
            return float.PositiveInfinity;
        }

        return this.departmentOfDomesticAffairs.Senate.GetPropertyValue(SimulationProperties.Senate.RebellionEmpireTriggerValue);
    }

    public float GetRebellionTriggerProbability(ColonizedStarSystem starSystem)
    {
        // The formula is read from the registry and tokenized on first use only. Later calls reuse
        // the cached tokens.
        if (rebellionTriggerProbabilityFormulaTokens == null)
        {
            string probabilityFormula = Cyrotor.Unity.Runtime.Runtime.Registry.GetValue<string>(DepartmentOfTheInterior.RebellionTriggerProbabilityRegistryKey);
            rebellionTriggerProbabilityFormulaTokens = Interpreter.TokenizeToReversePolishNotation(probabilityFormula);
        }

        // The formula sees the system's simulation object and its RebellionValue. Any exception is
        // logged, and the method then returns 0.
        lock (this.interpreterContext)
        {
            this.interpreterContext.Clear();
            this.interpreterContext.Register(InterpreterContext.ContextName, starSystem.SimulationObject);
            this.interpreterContext.Register((StaticString)"RebellionValue", starSystem.RebellionValue);
            
            try
            {
                return (float)Interpreter.Execute(rebellionTriggerProbabilityFormulaTokens, this.interpreterContext);
            }
            catch (Exception ex)
            {
                Game.LogException(ex);
            }
        }

        return 0f;
    }

    #endregion Rebellion math

    #region Client turn end.

    /// <summary>
    /// Client-side first phase of a rebellion. The empire value advances by one turn of progress.
    /// On reaching the trigger, shouldTriggeRebellion is set and the value is reset to 0, and the
    /// server step then acts on that flag. Because of the clamp in the setter, the value compared
    /// here is at most 100.
    /// </summary>
    private IEnumerator GameClientState_Turn_End_UpdateRebellionStatuses(string context, string name)
    {
        // Ensure that the empire has the agency.
        DepartmentOfDomesticAffairs departmentOfDomesticAffairs = this.empire.GetAgency<DepartmentOfDomesticAffairs>();
        if (departmentOfDomesticAffairs != null && departmentOfDomesticAffairs.Senate != null)
        {
            float progressPerTurn = GetRebellionProgressPerTurn();
            float triggerValue = this.GetRebellionTriggerValue();

            // Update Rebellion value.
            this.RebellionValue += progressPerTurn;
            if (this.RebellionValue >= triggerValue)
            {
                this.shouldTriggeRebellion = true;
                this.RebellionValue = 0f;
            }
            else
            {
                this.shouldTriggeRebellion = false;
            }

            int rebellingSystemCount = 0;
            for (int i = 0; i < this.ColonizedStarSystems.Count; i++)
            {
                ColonizedStarSystem colonizedStarSystem = this.ColonizedStarSystems[i];
                // Each system's flag is reset before the lock check, so a system on a locked node
                // never keeps a flag from an earlier turn, and its suppression actions and status
                // are not updated.
                colonizedStarSystem.ShouldTriggerRebellion = false;
                if (colonizedStarSystem.Node.IsLocked)
                {
                    continue;
                }

                colonizedStarSystem.UpdateRebellionSuppressionActions();
                colonizedStarSystem.UpdateRebellionStatus();
                if (colonizedStarSystem.RebellionValue > 0f)
                {
                    rebellingSystemCount++;
                }
            }
        }

        yield break;
    }

    #endregion Client turn end.

    #region Server turn ended.

    /// <summary>
    /// Server-side second phase. This step reads the flags set during the client turn end. The
    /// senate rebellion is triggered directly, while each flagged system gets an
    /// OrderTriggerStarSystemRebellion posted through the empire's server player controller.
    /// </summary>
    private IEnumerator GameServerState_Turn_Ended_TriggerRebellions(string context, string name)
    {
        // Trigger a rebellion on the empire's senate if needed.
        if (this.shouldTriggeRebellion)
        {
            DepartmentOfDomesticAffairs departmentOfDomesticAffairs = this.empire.GetAgency<DepartmentOfDomesticAffairs>();
            departmentOfDomesticAffairs.Senate.ServerTriggerRebellion();
        }

        // Trigger the system rebellion if needed.
        for (int i = 0; i < this.ColonizedStarSystems.Count; i++)
        {
            ColonizedStarSystem colonizedStarSystem = this.ColonizedStarSystems[i];
            if (colonizedStarSystem.ShouldTriggerRebellion)
            {
                OrderTriggerStarSystemRebellion order = new OrderTriggerStarSystemRebellion(this.empire.Index, colonizedStarSystem.GUID);
                this.empire.PlayerControllers.Server.PostOrder(order);
            }
        }

        yield break;
    }
    #endregion Server turn ended.
    #endregion Rebellion

    #endregion Server game state update.
}
