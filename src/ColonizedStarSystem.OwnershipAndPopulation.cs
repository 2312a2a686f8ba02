/*
 * Manages a colonized star system's ownership level, its outpost migration link and the
 * populations it holds across its colonized planets and spaceport. UpdateOwnership steps ownership
 * and influence stock once per call according to the system State. ComputeGrowth compares the
 * growth stock with the growth limits and adds or removes one member at a time through
 * AddPopulation and RemovePopulation, possibly sending gains to ghost systems and recursing. Those
 * two methods spread counts over planets chosen by best-planet helpers and return the part they
 * could not place or remove. They then refresh the simulation, collection bonuses, listeners and
 * the traitor repository. SetColonyWhichProvidesGrowthViaMigration keeps a flux object, the
 * source's destination set and a descriptor on the source in step, and event handlers unlink a
 * source that is removed or lost.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public partial class ColonizedStarSystem : SimulationObjectWrapper, IHackingOperationStart, IHackingOperationTarget, IHappinessProvider, IConstructibleContext, IEffectZoneTarget, IEncounterEntityProvider, IEncounterGlobalEffectProvider, IEntityActionContextProvider_DockedEntities, IEntityActionContextProvider_OrbitEntities, IHeroAssignation, IRankHolder, ICouncilOwner, ILocalManpowerHolder, IRebellionProvider, IVisibleEntity, IGameEntityWithVision, IVisionEntityController, IGameEntityWithPosition, IGalaxyEntityMappingOverride, ILocalizedNameProvider, ISimulationObjectProvider, IEntityActionInitiator, IEmpireProvider, IHackingProgramTarget, IHackingOperationEntity, IGameEntityWithGalaxyPosition, INodePositionProvider, IGameEntity, ICostResolutionContext, ILevelHolder, IPopulationOwner<Population>, IVisionEntity, IFogOfWarProviderEntity
{
    /// <summary>
    /// Descriptor name used in two places: as the key for the descriptor database lookup when a
    /// system becomes a migration source, and to strip that descriptor from the source by name when
    /// the link is dropped.
    /// </summary>
    private static readonly StaticString ColonyGeneratingSendingOutpostMigration = new StaticString("ColonyGeneratingSendingOutpostMigration");

    // Colony Generating Migration
    #region Addition

    public void SetColonyWhichProvidesGrowthViaMigration(ColonizedStarSystem source)
    {
        // Reassigning the current source does nothing, so the flux is not torn down and rebuilt
        // and no change event fires.
        if (source == OutpostMigrationSource)
        {
            return;
        }

        // Captured before the field changes so the event can report both the old and the new
        // source.
        ColonizedStarSystem previousSource = OutpostMigrationSource;

        if (OutpostMigrationSource != null)
        {
            // Teardown of the old link: the flux is released and disposed before the field is
            // replaced, then this system leaves the old source's destination set.
            OutpostMigrationFlux.Release();
            OutpostMigrationFlux.Dispose();
            OutpostMigrationFlux = null;

            OutpostMigrationSource.OutpostMigrationDestinationSystems.Remove(this);

            // A destroyed source is only unregistered; its descriptors and simulation are left
            // untouched.
            if (!OutpostMigrationSource.Destroyed)
            {
                OutpostMigrationSource.RemoveDescriptorByName(ColonyGeneratingSendingOutpostMigration);
                OutpostMigrationSource.Refresh();
            }
        }

        OutpostMigrationSource = source;

        if (OutpostMigrationSource != null)
        {
            // The flux is loaded with the source first and this system second, after the field
            // already holds the new source.
            OutpostMigrationFlux = new OutpostMigrationFlux(this);
            OutpostMigrationFlux.Load(OutpostMigrationSource, this);

            // Linking a source restarts the count of turns without a colony at zero.
            TurnsSpentWithoutAColony = 0;

            Refresh();

            // Registration in the source's destination set mirrors the removal done when
            // unlinking; the emigration descriptor goes onto the source itself, not onto this
            // system.
            OutpostMigrationSource.OutpostMigrationDestinationSystems.Add(this);

            ApplyOutpostEmigrationDescriptor(OutpostMigrationSource);
        }

        // Raised when subscribed on every change of source, including clearing to null, so
        // subscribers must handle either the previous or the new source being null.
        if (this.OnMigrationSourceChanged != null)
        {
            this.OnMigrationSourceChanged(this, new OutpostMigrationSourceChangedEventArgs(previousSource, source));
        }
    }

    /// <summary>
    /// Looks up the shared migration descriptor and adds it to the given colony, then refreshes
    /// that colony so the descriptor's effects apply at once. A missing descriptor is logged and
    /// nothing is added; the assertion requires the descriptor to be marked non-serializable.
    /// </summary>
    private void ApplyOutpostEmigrationDescriptor(ColonizedStarSystem colony)
    {
        Game.AssertNotNull(DescriptorDatabase);

        SimulationDescriptor descriptor;
        if (!DescriptorDatabase.TryGetValue(ColonyGeneratingSendingOutpostMigration, out descriptor))
        {
            Data.LogError("Could not retrieve SimulationDescriptor '{0}'", new object[] { ColonyGeneratingSendingOutpostMigration });

            return;
        }

        Data.Assert(!descriptor.IsSerializable, "{0} should not be serializable", new object[] { ColonyGeneratingSendingOutpostMigration });

        colony.AddDescriptor(descriptor);
        colony.Refresh();
    }

    /// <summary>
    /// Reacts to changes in the empire's collection of colonized systems, acting only on removals.
    /// A removed system is cleared from each role it held for this system: migration source, ship
    /// spawn point and population spawn point. Each role is checked separately, so one removed
    /// system can clear several roles.
    /// </summary>
    private void DepartmentOfTheInterior_ColonizedStarSystemCollectionChange(object sender, CollectionChangeEventArgs e)
    {
        if (e.Action != CollectionChangeAction.Remove)
        {
            return;
        }

        // The element is expected to be a colonized system; the assertion flags any other element
        // type.
        ColonizedStarSystem removed = e.Element as ColonizedStarSystem;
        Game.AssertNotNull(removed);

        if (removed == OutpostMigrationSource)
        {
            SetColonyWhichProvidesGrowthViaMigration(null);
        }

        if (removed == ShipsSpawnPoint)
        {
            this.SetShipsSpawnPoint(null);
        }

        if (removed == PopulationsSpawnPoint)
        {
            SetPopulationsSpawnPoint(null);
        }
    }

    /// <summary>
    /// Detaches the migration link as soon as the source reaches the Lost state; other state
    /// changes keep the link.
    /// </summary>
    private void OutpostMigrationSource_OnStarSystemStateChanged(object sender, StarSystemStateChangedEventArgs e)
    {
        if (e.State == StarSystemState.Lost)
        {
            SetColonyWhichProvidesGrowthViaMigration(null);
        }
    }

    #endregion
    // Colony Generating Migration

    // Razing
    #region Addition

    public bool WasStolen { get; set; }

    public bool WasPurposelyRazed { get; set; }

    public int TurnOfRaze { get; set; }

    #endregion
    // Razing

    #region Addition

    public void UpdateOwnership(bool silent = false)
    {
        float base_ownership = this.GetPropertyValue(SimulationProperties.StarSystem.Ownership);
        float base_stock = this.GetPropertyValue(SimulationProperties.StarSystem.SystemInfluenceStock);
        float rate = 0.0f;
        float stock = 0.0f;

        switch (this.State)
        {
        case StarSystemState.Colony: // increase ownership
            rate = this.GetPropertyValue(SimulationProperties.StarSystem.OwnerShipRecoveryRate);
            break;

        case StarSystemState.Lost: // decrease ownership
            rate = this.GetPropertyValue(SimulationProperties.StarSystem.OwnerShipDecayRate);
            // Zero or negative ownership skips the stock change, which also avoids dividing by
            // zero.
            if (base_ownership > 0.0f)
            {
                stock = base_stock * (rate / base_ownership);
            }
            break;

        case StarSystemState.Outpost:
            break;

        case StarSystemState.Ghost:
            break;

        case StarSystemState.None:
            var starSystemState = this.State;
            throw new ArgumentException(starSystemState.ToString());

        default:
            throw new ArgumentOutOfRangeException(this.State.ToString());
        }

        this.SetPropertyBaseValue(SimulationProperties.StarSystem.Ownership, base_ownership + rate);
        this.SetPropertyBaseValue(SimulationProperties.StarSystem.SystemInfluenceStock, base_stock + stock);
        this.Refresh(silent);
    }

    /// <summary>
    /// Reports the per-step ownership change: Colony and Ghost give the recovery rate, Lost the
    /// decay rate and every other state zero. Unlike UpdateOwnership, it does not throw for None.
    /// </summary>
    public float GetOwnershipDelta()
    {
        switch (State)
        {
        case StarSystemState.Colony:
        case StarSystemState.Ghost:
            return GetPropertyValue(SimulationProperties.StarSystem.OwnerShipRecoveryRate);
        case StarSystemState.Lost:
            return GetPropertyValue(SimulationProperties.StarSystem.OwnerShipDecayRate);
        default:
            return 0.0f;
        }
    }

    public float GetOwnership()
    {
        return this.GetPropertyValue(SimulationProperties.StarSystem.Ownership);
    }

    /// <summary>
    /// Full means 1 or more and none means 0 or less, so together with the strict (0, 1) partial
    /// range the three checks cover ownership values without overlap.
    /// </summary>
    public bool HasFullOwnership()
    {
        return this.GetPropertyValue(SimulationProperties.StarSystem.Ownership) >= 1.0f;
    }

    public bool HasNoOwnership()
    {
        return this.GetPropertyValue(SimulationProperties.StarSystem.Ownership) <= 0.0f;
    }

    public bool HasPartialOwnership()
    {
        float ownership = this.GetOwnership();
        return 0.0f < ownership && ownership < 1.0f;
    }

    public void SetFullOwnership(bool silent = false)
    {
        this.SetPropertyBaseValue(SimulationProperties.StarSystem.Ownership, 1.0f);
        this.Refresh(silent);
    }

    public void SetNoOwnership(bool silent = false)
    {
        this.SetPropertyBaseValue(SimulationProperties.StarSystem.Ownership, 0.0f);
        this.Refresh(silent);
    }

    /// <summary>
    /// Writes the base value as given, with no range check, and refreshes.
    /// </summary>
    public void SetOwnership(float value, bool silent = false)
    {
        this.SetPropertyBaseValue(SimulationProperties.StarSystem.Ownership, value);
        this.Refresh(silent);
    }

    public void RefreshPoliticalOpposition(bool silent = false)
    {
    }

    protected void ForceRemovePoliticalOpposition(bool silent = false)
    {
    }

    private bool IsInPoliticalOpposition()
    {
        return false;
    }
    #endregion

    /// <summary>
    /// Raised by AddPopulation and RemovePopulation whenever at least one member was actually
    /// placed or removed; the count it carries is the system's rounded total population, not the
    /// count of the named affinity.
    /// </summary>
    public event EventHandler<PopulationCountChangeEventArgs> OnPopulationCountChange;

    public event Action PopulationsSpawnPointChanged;

    public event Action PopulationsSpawnPointStatusChanged;

    public Dictionary<StaticString, Population> PopulationsByAffinity => populationsByAffinity;

    /// <summary>
    /// Dictionary of whichever object CouncilOwner returns; by default that is this system, so it
    /// matches PopulationsByAffinity unless an override redirects it.
    /// </summary>
    public Dictionary<StaticString, Population> CouncilPopulationsByAffinity
    {
        get
        {
            return CouncilOwner.PopulationsByAffinity;
        }
    }

    /// <summary>
    /// Mathf.RoundToInt rounds halves to the even integer, so a property value of 2.5 yields 2 and
    /// 3.5 yields 4; the other rounded counts below behave the same way.
    /// </summary>
    public int PopulationCount
    {
        get
        {
            return Mathf.RoundToInt(base.GetPropertyValue(SimulationProperties.StarSystem.Population));
        }
    }

    public int PopulationWithGrowthCount
    {
        get
        {
            return Mathf.RoundToInt(base.GetPropertyValue(SimulationProperties.StarSystem.PopulationWithGrowth));
        }
    }

    /// <summary>
    /// Counts affinities whose ShouldPopulationGrow property is at least 1, treating the property
    /// as a flag; ComputeGrowth and ComputeParasite stop early when this is zero.
    /// </summary>
    public int PopulationTypesWhichShouldGrowCount
    {
        get
        {
            int growingPopulationTypeCount = 0;
            foreach (Population pop in PopulationsByAffinity.Values)
            {
                if (pop.GetPropertyValue(SimulationProperties.Population.ShouldPopulationGrow) >= 1f)
                {
                    growingPopulationTypeCount++;
                }
            }
            return growingPopulationTypeCount;
        }
    }

    /// <summary>
    /// Sums member counts of affinities not marked unmovable; MigrablePopulationCount below sums
    /// the affinities that CanMigrate instead, so the two totals can differ.
    /// </summary>
    public int MovablePopulationCount
    {
        get
        {
            int movablePopulationCount = 0;
            foreach (Population pop in PopulationsByAffinity.Values)
            {
                if (!pop.IsUnmovable)
                {
                    movablePopulationCount += pop.Count;
                }
            }
            return movablePopulationCount;
        }
    }

    public int MigrablePopulationCount
    {
        get
        {
            int migrablePopulationCount = 0;
            foreach (Population pop in PopulationsByAffinity.Values)
            {
                if (pop.CanMigrate)
                {
                    migrablePopulationCount += pop.Count;
                }
            }
            return migrablePopulationCount;
        }
    }

    public int MaximumPopulationCount
    {
        get
        {
            return Mathf.RoundToInt(GetPropertyValue(SimulationProperties.StarSystem.MaximumPopulation));
        }
    }

    public float MaximumSystemGrowthStock
    {
        get
        {
            return GetPropertyValue(SimulationProperties.StarSystem.MaximumSystemGrowthStock);
        }
    }

    public int MaximumPlanetPopulationCount
    {
        get
        {
            return Mathf.RoundToInt(GetPropertyValue(SimulationProperties.StarSystem.MaximumPlanetPopulation));
        }
    }

    public virtual float SystemGrowthStock => GetPropertyValue(SimulationProperties.StarSystem.SystemGrowthStock);

    public float NetSystemGrowth
    {
        get
        {
            return GetPropertyValue(SimulationProperties.StarSystem.NetSystemGrowth);
        }
    }

    /// <summary>
    /// A locked node blocks moving; otherwise outposts and systems owned by a major empire may move
    /// population, and any other case may not.
    /// </summary>
    public virtual bool CanMovePopulation
    {
        get
        {
            if (Node.IsLocked)
            {
                return false;
            }
            if (State == StarSystemState.Outpost || Empire is MajorEmpire)
            {
                return true;
            }
            return false;
        }
    }

    public ColonizedStarSystem PopulationsSpawnPoint { get; private set; }

    /// <summary>
    /// True only for a colony that is not destroyed and whose empire exists and has ghost systems.
    /// </summary>
    public bool CanSpawnPopulationsElsewhere
    {
        get
        {
            if (Destroyed)
            {
                return false;
            }
            if (Empire == null)
            {
                return false;
            }
            if (!Empire.HasGhostSystems)
            {
                return false;
            }
            if (State != StarSystemState.Colony)
            {
                return false;
            }
            return true;
        }
    }

    /// <summary>
    /// Virtual so that a derived system can route council data to another owner; this
    /// implementation uses the system itself.
    /// </summary>
    public virtual ICouncilOwner CouncilOwner => this;

    /// <summary>
    /// Scans the labour department's entity actions from the end of the list, so the last matching
    /// entry wins. It returns the first action started by this system, compared by GUID, whose
    /// definition is one of the three traitor actions. Returns null when the agency is absent or
    /// nothing matches; entries that are not system actions or lack a definition are skipped.
    /// </summary>
    public EntityAction GetTraitorSystemAction()
    {
        DepartmentOfLabour agency = Empire.GetAgency<DepartmentOfLabour>();

        if (agency == null)
        {
            return null;
        }

        for (int i = agency.EntityActions.Count - 1; i >= 0; --i)
        {
            StarSystemAction action = agency.EntityActions[i] as StarSystemAction;
            if ((action == null) || (action.Definition == null))
            {
                continue;
            }

            ColonizedStarSystem initiator = action.Initiator as ColonizedStarSystem;

            if (initiator.GUID != GUID)
            {
                continue;
            }

            if ((action.Definition.Name == "KillTraitorsSystemAction") || (action.Definition.Name == "RemoveTraitorsSystemAction") || (action.Definition.Name == "RevealTraitorsSystemAction"))
            {
                return action;
            }
        }
        return null;
    }

    /// <summary>
    /// Asks the domestic affairs department for the council of CouncilOwner, so an overridden owner
    /// yields that owner's council.
    /// </summary>
    public Council GetCouncil()
    {
        Council council = Empire.GetAgency<DepartmentOfDomesticAffairs>().GetCouncil(CouncilOwner);
        return council;
    }

    /// <summary>
    /// Moves every member of the old major affinity to the new one and removes the old affinity
    /// from the system. The new affinity entry is created first with a count of zero, which only
    /// registers it. On each planet, traitors are pulled out before the population is removed and
    /// reattached under the new affinity afterwards, so they survive the switch; the spaceport
    /// moves only counts. Planets lose the old entry even when it held nobody, and the system-level
    /// old entry is destroyed last before one refresh.
    /// </summary>
    public void SwitchFaction(StaticString oldMajorPopulationAffinity, StaticString newMajorPopulationAffinity)
    {
        // Create population
        AddPopulation(newMajorPopulationAffinity, 0, null, true, false);

        // Switch traitors
        List<TraitorPopulation> revealedTraitors = new List<TraitorPopulation>();
        for (int i = 0; i < PlanetsColonized.Count; i++)
        {
            ColonizedPlanet planetColonized = PlanetsColonized[i];
            int populationCount = planetColonized.GetPopulationCountByAffinity(oldMajorPopulationAffinity);
            if (populationCount > 0)
            {
                // The list is reused per planet and cleared, so traitors from one planet are never
                // attached on another.
                revealedTraitors.Clear();
                planetColonized.RemoveTraitors(oldMajorPopulationAffinity, populationCount, revealedTraitors);
                planetColonized.RemovePopulation(oldMajorPopulationAffinity, populationCount);
                planetColonized.AddPopulation(newMajorPopulationAffinity, populationCount);
                planetColonized.AddTraitors(newMajorPopulationAffinity, revealedTraitors, false);
            }
            planetColonized.DestroyPopulation(oldMajorPopulationAffinity);
        }

        int spacePortPopulationCount = Spaceport.GetPopulationCountByAffinity(oldMajorPopulationAffinity);
        if (spacePortPopulationCount > 0)
        {
            Spaceport.RemovePopulation(oldMajorPopulationAffinity, spacePortPopulationCount);
            Spaceport.AddPopulation(newMajorPopulationAffinity, spacePortPopulationCount, false);
        }

        // Destroy previous population
        DestroyPopulation(oldMajorPopulationAffinity);

        Refresh();
    }

    /// <summary>
    /// Places up to populationToAddCount members of an affinity and returns how many could not be
    /// placed, so 0 means complete success. The given planet, or the best candidate, takes what it
    /// can and returns its leftover. With surplus spreading, the next best planet takes that
    /// leftover until nothing remains or no planet is offered: adding 3 where the first planet
    /// takes 2 and no other fits returns 1. A count of 0 only ensures the affinity entry exists and
    /// runs the new-population scan.
    /// </summary>
    public virtual int AddPopulation(StaticString affinity, int populationToAddCount, ColonizedPlanet planet = null, bool addPopulationSurplusOnOtherPlanets = true, bool silent = false, List<TraitorPopulation> traitorPopulations = null)
    {
        // Growth limits depend on capacity, so the maximum growth stock is brought up to date
        // before any change.
        this.UpdateMaximumPopulationGrowthStock();
        if (populationToAddCount == 0)
        {
            // CreatePopulation is called whether or not the affinity already has an entry, and the
            // state scan runs in both cases; ExploitedStarSystem instances skip the scan.
            Population population = this.CreatePopulation(affinity);
            if (!(this is ExploitedStarSystem))
            {
                Game.Log("[PopulationEvent] ColonizedStarSystem.AddPopulation() => newPopulationCreated");
                PopulationStateHelper.ScanAllStatesAndRaiseEvents(this.Empire, this, population);
            }
            return populationToAddCount;
        }
        int maximumPopulationCount = Mathf.RoundToInt(this.GetPropertyValue(SimulationProperties.StarSystem.MaximumPopulation));
        int populationCount = Mathf.RoundToInt(this.GetPropertyValue(SimulationProperties.StarSystem.Population));
        // A system exactly at capacity refuses the whole request without touching any planet.
        if (maximumPopulationCount - populationCount == 0 && populationToAddCount != 0)
        {
            return populationToAddCount;
        }
        // Captured before CreatePopulation so the method knows whether this call introduced the
        // entry; only such an entry is destroyed again when nothing could be placed.
        bool mustCreatePopulation = !this.populationsByAffinity.ContainsKey(affinity);
        Population populationValue = this.CreatePopulation(affinity);
        if (planet == null)
        {
            planet = this.GetBestPlanetToAddPopulation(populationValue);
            if (planet == null)
            {
                if (mustCreatePopulation)
                {
                    this.DestroyPopulation(populationValue);
                }
                return populationToAddCount;
            }
        }
        // Traitors are attached on every planet visited by the spreading loop; the single-planet
        // branch below does not attach them.
        int remainderToAdd = populationToAddCount;
        if (addPopulationSurplusOnOtherPlanets)
        {
            remainderToAdd = planet.AddPopulation(affinity, remainderToAdd);
            planet.AddTraitors(affinity, traitorPopulations, true);
            while (remainderToAdd > 0)
            {
                planet = this.GetBestPlanetToAddPopulation(populationValue);
                if (planet == null)
                {
                    break;
                }
                remainderToAdd = planet.AddPopulation(affinity, remainderToAdd);
                planet.AddTraitors(affinity, traitorPopulations, true);
            }
        }
        else
        {
            remainderToAdd = planet.AddPopulation(affinity, populationToAddCount);
        }
        // Something was placed. The refresh comes first so that the Population property read below
        // includes the new members; then the interior department's collection bonuses are updated
        // with a modifier of 0 and listeners are notified.
        if (remainderToAdd < populationToAddCount)
        {
            this.Refresh();
            DepartmentOfTheInterior agency = this.Empire.GetAgency<DepartmentOfTheInterior>();
            if (agency != null)
            {
                agency.UpdatePopulationCollectionBonuses(affinity, 0, silent);
            }
            float value = this.GetPropertyValue(SimulationProperties.StarSystem.Population);
            if (this.OnPopulationCountChange != null)
            {
                this.OnPopulationCountChange(this, new PopulationCountChangeEventArgs(affinity, Mathf.RoundToInt(value)));
            }
            if (mustCreatePopulation && !(this is ExploitedStarSystem))
            {
                Game.Log("[PopulationEvent] ColonizedStarSystem.AddPopulation() => newPopulationCreated");
                PopulationStateHelper.ScanAllStatesAndRaiseEvents(this.Empire, this, populationValue);
            }
        }
        else if (mustCreatePopulation)
        {
            this.DestroyPopulation(populationValue);
        }

        this.RefreshPoliticalOpposition();

        IColonizedStarSystemRepositoryService colonizedStarSystemRepositoryService = Cyrotor.Unity.Framework.Services.GetService<IColonizedStarSystemRepositoryService>();
        Game.AssertNotNull(colonizedStarSystemRepositoryService);
        // Traitor data for this node is refreshed on every call that gets this far, even when
        // nothing was placed.
        colonizedStarSystemRepositoryService.RefreshTraitors(this.Node);

        return remainderToAdd;
    }

    /// <summary>
    /// Removes up to populationToRemoveCount members of an affinity and returns how many could not
    /// be removed. An empty system, no candidate planet, or an unmovable population (unless
    /// ignoreUnmovable is set) returns the full request unchanged. With surplus removal, the best
    /// planet holding the affinity is asked repeatedly for the remainder; otherwise only one planet
    /// is used. Each planet gives up its traitors, passed along with traitorPopulations, before its
    /// members.
    /// </summary>
    public virtual int RemovePopulation(StaticString affinity, int populationToRemoveCount, ColonizedPlanet planet = null, bool removePopulationSurplusFromOtherPlanets = false, bool ignoreUnmovable = false, bool silent = false, List<TraitorPopulation> traitorPopulations = null)
    {
        this.UpdateMaximumPopulationGrowthStock();
        int populationCount = Mathf.RoundToInt(GetPropertyValue(SimulationProperties.StarSystem.Population));
        if (populationCount == 0)
        {
            return populationToRemoveCount;
        }

        if (planet == null)
        {
            planet = this.GetBestPlanetToRemovePopulation(affinity);

            if (planet == null)
            {
                return populationToRemoveCount;
            }
        }

        Population oldPopulation = this.GetPopulationByAffinity(affinity);
        if (!ignoreUnmovable && oldPopulation.IsUnmovable)
        {
            Diagnostics.LogError("Population {0} is unmovable", affinity);
            return populationToRemoveCount;
        }

        int remainderToRemove = populationToRemoveCount;
        if (removePopulationSurplusFromOtherPlanets)
        {
            while ((remainderToRemove > 0))
            {
                planet.RemoveTraitors(affinity, remainderToRemove, traitorPopulations);
                remainderToRemove = planet.RemovePopulation(affinity, remainderToRemove, ignoreUnmovable);

                if (remainderToRemove > 0)
                {
                    planet = this.GetBestPlanetToRemovePopulation(affinity);

                    if (planet == null)
                    {
                        break;
                    }
                }
            }
        }
        else
        {
            planet.RemoveTraitors(affinity, remainderToRemove, traitorPopulations);
            remainderToRemove = planet.RemovePopulation(affinity, populationToRemoveCount, ignoreUnmovable);
        }

        if (remainderToRemove != populationToRemoveCount)
        {
            this.Refresh();

            if (oldPopulation != null)
            {
                DepartmentOfTheInterior agency = this.Empire.GetAgency<DepartmentOfTheInterior>();
                if (agency != null)
                {
                    // The modifier is the negative number actually removed: asking for 3 with 1
                    // left over gives 1 - 3 = -2.
                    int populationCountModifier = remainderToRemove - populationToRemoveCount;
                    agency.UpdatePopulationCollectionBonuses(affinity, populationCountModifier, silent);
                }

                // An emptied entry is dropped only when it is not the major population and other
                // affinities remain, so this step never removes the last entry or the major
                // affinity's entry.
                if (oldPopulation.Count == 0 && !oldPopulation.IsMajorPopulation && this.populationsByAffinity.Count > 1)
                {
                    this.DestroyPopulation(oldPopulation);
                }
            }

            float value = this.GetPropertyValue(SimulationProperties.StarSystem.Population);
            if (this.OnPopulationCountChange != null)
            {
                this.OnPopulationCountChange(this, new PopulationCountChangeEventArgs(affinity, Mathf.RoundToInt(value)));
            }
        }

        this.RefreshPoliticalOpposition();

        IColonizedStarSystemRepositoryService colonizedStarSystemRepositoryService = Cyrotor.Unity.Framework.Services.GetService<IColonizedStarSystemRepositoryService>();
        Game.AssertNotNull(colonizedStarSystemRepositoryService);
        colonizedStarSystemRepositoryService.RefreshTraitors(this.Node);

        return remainderToRemove;
    }

    /// <summary>
    /// Empties each colonized planet's populations; unlike DestroyAllPopulations, it leaves the
    /// system-level dictionary as it is.
    /// </summary>
    public void RemoveAllPopulations()
    {
        int count = this.PlanetsColonized.Count;
        for (int i = 0; i < count; i++)
        {
            this.PlanetsColonized[i].DestroyAllPopulations();
        }
    }

    /// <summary>
    /// Sets the maximum growth stock to the lower growth limit for the system's capacity. When the
    /// empire has ghost systems and this is the interior department's best system, the ghost slots
    /// are added to the capacity first, truncated to an integer: capacity 10 with 3.7 slots passes
    /// 13 to GetGrowthLimits.
    /// </summary>
    public virtual void UpdateMaximumPopulationGrowthStock()
    {
        DepartmentOfTheInterior departmentOfTheInterior = this.empire.GetAgency<DepartmentOfTheInterior>();
        Game.AssertNotNull(departmentOfTheInterior);
        int number = this.MaximumPopulationCount;
        if (this.empire.HasGhostSystems && departmentOfTheInterior.BestSystem == this)
        {
            number += (int)this.GetPropertyValue(SimulationProperties.StarSystem.AvailablePopulationSlotsOnGhostSystems);
        }
        float lowerGrowthLimit;
        float upperGrowthLimit;
        departmentOfTheInterior.GetGrowthLimits(number, out lowerGrowthLimit, out upperGrowthLimit, null);
        this.SetPropertyBaseValue(SimulationProperties.StarSystem.MaximumSystemGrowthStock, lowerGrowthLimit);
        this.Refresh();
    }

    /// <summary>
    /// Lazily yields each entry keyed by its own Affinity; every value must be a
    /// PopulationStarSystem, or the typed foreach throws an invalid cast.
    /// </summary>
    public IEnumerable<KeyValuePair<StaticString, PopulationStarSystem>> GetPopulationsByAffinityAsEnumerable()
    {
        foreach (PopulationStarSystem populationStarSystem in populationsByAffinity.Values)
        {
            yield return new KeyValuePair<StaticString, PopulationStarSystem>(populationStarSystem.Affinity, populationStarSystem);
        }
    }

    /// <summary>
    /// Returns null when the affinity has no entry.
    /// </summary>
    public Population GetPopulationByAffinity(StaticString affinity)
    {
        Population population = null;
        populationsByAffinity.TryGetValue(affinity, out population);
        return population;
    }

    public int GetPopulationCountByAffinity(StaticString affinity)
    {
        Population population = null;
        if (populationsByAffinity.TryGetValue(affinity, out population))
        {
            return population.Count;
        }
        return 0;
    }

    /// <summary>
    /// Adds the counts of entries whose main politics is the given definition, compared by
    /// reference; the overload below compares by name instead.
    /// </summary>
    public int GetPopulationCountByPolitics(PoliticsDefinition politics)
    {
        int politicsPopulationCount = 0;
        foreach (PopulationStarSystem populationStarSystem in populationsByAffinity.Values)
        {
            if (populationStarSystem.MainPolitics.Politics == politics)
            {
                politicsPopulationCount += populationStarSystem.Count;
            }
        }
        return politicsPopulationCount;
    }

    public int GetPopulationCountByPolitics(StaticString politicsName)
    {
        int politicsPopulationCount = 0;
        foreach (PopulationStarSystem populationStarSystem in populationsByAffinity.Values)
        {
            if (populationStarSystem.MainPolitics.Politics.Name == politicsName)
            {
                politicsPopulationCount += populationStarSystem.Count;
            }
        }
        return politicsPopulationCount;
    }

    /// <summary>
    /// A null planet yields an empty list rather than an exception; otherwise a new list holding
    /// the planet's current populations is returned.
    /// </summary>
    public List<Population> GetPopulationsOnPlanet(ColonizedPlanet planet)
    {
        List<Population> planetPopulations = new List<Population>(planet != null ? planet.PopulationsByAffinity.Count : 0);
        if (planet == null)
        {
            return planetPopulations;
        }
        planetPopulations.AddRange(planet.PopulationsByAffinity.Values);
        return planetPopulations;
    }

    /// <summary>
    /// Reads the count from the planet alone, not from the system-level dictionary.
    /// </summary>
    public int GetPopulationCountOnPlanetByAffinity(StaticString affinity, ColonizedPlanet planet)
    {
        return planet.GetPopulationCountByAffinity(affinity);
    }

    /// <summary>
    /// Planet-level aspirations are refreshed before the system-level ones, then one refresh
    /// applies the results.
    /// </summary>
    public void RefreshPopulationsAspirations()
    {
        int count = this.planetsColonized.Count;
        for (int i = 0; i < count; i++)
        {
            this.planetsColonized[i].RefreshPopulationsAspirations();
        }
        foreach (PopulationStarSystem current in this.populationsByAffinity.Values)
        {
            current.RefreshActiveAspirations();
        }
        this.Refresh();
    }

    /// <summary>
    /// On each planet, majority and assimilation are recomputed before aspirations; the
    /// system-level aspirations and a single refresh follow, as in RefreshPopulationsAspirations.
    /// </summary>
    public void RefreshPopulationsRelationToEmpire()
    {
        int count = this.planetsColonized.Count;
        for (int i = 0; i < count; i++)
        {
            this.planetsColonized[i].RefreshPopulationMajority();
            this.planetsColonized[i].RefreshPopulationAssimilation();
            this.planetsColonized[i].RefreshPopulationsAspirations();
        }
        foreach (PopulationStarSystem current in this.populationsByAffinity.Values)
        {
            current.RefreshActiveAspirations();
        }
        this.Refresh();
    }

    /// <summary>
    /// Recomputes politics scores on the council owner's populations; passing false skips this
    /// system's refresh.
    /// </summary>
    public void RefreshPopulationPolitics(bool selfRefresh = true)
    {
        foreach (PopulationStarSystem current in this.CouncilPopulationsByAffinity.Values)
        {
            current.RefreshPoliticsScores();
        }
        if (selfRefresh)
        {
            this.Refresh();
        }
    }

    /// <summary>
    /// Destroys planet populations first, then disposes and clears the system's own entries.
    /// </summary>
    public void DestroyAllPopulations()
    {
        foreach (ColonizedPlanet colonizedPlanet in PlanetsColonized)
        {
            colonizedPlanet.DestroyAllPopulations();
        }
        ClearPopulations(true);
    }

    /// <summary>
    /// Without disposePopulation, entries are only removed from the dictionary, not disposed.
    /// </summary>
    public void ClearPopulations(bool disposePopulation = false)
    {
        if (disposePopulation)
        {
            foreach (Population value in populationsByAffinity.Values)
            {
                value.Dispose();
            }
        }
        populationsByAffinity.Clear();
    }

    /// <summary>
    /// Removes the entry before disposing it, and does nothing for an unknown affinity.
    /// </summary>
    public void DestroyPopulation(StaticString affinity)
    {
        if (PopulationsByAffinity.TryGetValue(affinity, out var value))
        {
            PopulationsByAffinity.Remove(affinity);
            value.Dispose();
        }
    }

    /// <summary>
    /// Requires an empire with ghost systems, the Colony state and a positive count of ghost
    /// population slots.
    /// </summary>
    public bool CanCreatePopulationOnGhosts()
    {
        if (empire == null || !empire.HasGhostSystems)
        {
            return false;
        }
        if (State != StarSystemState.Colony)
        {
            return false;
        }
        if (GetPropertyValue(SimulationProperties.StarSystem.AvailablePopulationSlotsOnGhostSystems) <= 0f)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Builds on CanCreatePopulationOnGhosts and also requires a chosen spawn point that is still a
    /// ghost and below its maximum population.
    /// </summary>
    public bool CanSpawnPopulationOnSelectedSpawnPoint()
    {
        if (!CanCreatePopulationOnGhosts())
        {
            return false;
        }
        if (PopulationsSpawnPoint == null)
        {
            return false;
        }
        if (PopulationsSpawnPoint.State != StarSystemState.Ghost)
        {
            return false;
        }
        if (PopulationsSpawnPoint.PopulationCount >= PopulationsSpawnPoint.MaximumPopulationCount)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// True as soon as any colonized planet reports traitors; the overload below restricts the
    /// check to one empire.
    /// </summary>
    public virtual bool HasTraitors()
    {
        int count = PlanetsColonized.Count;
        for (int i = 0; i < count; i++)
        {
            if (PlanetsColonized[i].HasTraitors())
            {
                return true;
            }
        }
        return false;
    }

    public virtual bool HasTraitors(Empire empire)
    {
        int count = PlanetsColonized.Count;
        for (int i = 0; i < count; i++)
        {
            if (PlanetsColonized[i].HasTraitors(empire))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Sums each colonized planet's traitor count for the given empire.
    /// </summary>
    public virtual int GetTraitorsCount(Empire empire)
    {
        int traitorsCount = 0;
        int count = PlanetsColonized.Count;
        for (int i = 0; i < count; i++)
        {
            traitorsCount += PlanetsColonized[i].GetTraitorsCount(empire);
        }
        return traitorsCount;
    }

    /// <summary>
    /// Marks every traitor on every planet as known; each planet population is asserted to be a
    /// PopulationPlanet. The notification fires at most once per call and only when at least one
    /// traitor was unknown before, so a second call with nothing new stays silent.
    /// </summary>
    public virtual void RevealAllTraitors(bool notify)
    {
        bool revealed = false;
        int count = this.PlanetsColonized.Count;
        for (int i = 0; i < count; i++)
        {
            ColonizedPlanet planet = this.PlanetsColonized[i];
            foreach (KeyValuePair<StaticString, Population> kvp in planet.PopulationsByAffinity)
            {
                PopulationPlanet planetPopulation = kvp.Value as PopulationPlanet;
                Game.AssertNotNull(planetPopulation);
                for (int j = 0; j < planetPopulation.TraitorPopulations.Count; j++)
                {
                    revealed |= !planetPopulation.TraitorPopulations[j].IsKnown;
                    planetPopulation.TraitorPopulations[j].IsKnown = true;
                }
            }
        }

        if (notify && revealed)
        {
            IEventService service = Cyrotor.Unity.Framework.Services.GetService<IEventService>();
            Game.AssertNotNull(service);
            service.Notify(new EventTraitorPopulationDiscovered(this.Empire, this));
        }
    }

    /// <summary>
    /// Kills up to count traitors of the empire, planet by planet; the default int.MaxValue sets no
    /// limit. The growth stock keeps its relative position between the growth limits across the
    /// change: with limits 10 and 30 and stock 20 the ratio is 0.5, and if the limits become 8 and
    /// 24 the stock is set to 16.
    /// </summary>
    public virtual void RemoveTraitorsOfEmpire(Empire empire, int count = 2147483647)
    {
        this.GetGrowthLimits(out float lowerGrowthLimit, out float upperGrowthLimit);
        float propertyValue = this.GetPropertyValue(SimulationProperties.StarSystem.SystemGrowthStock);
        float growthStockRatio = (propertyValue - lowerGrowthLimit) / (upperGrowthLimit - lowerGrowthLimit);
        int count2 = this.PlanetsColonized.Count;
        for (int i = 0; i < count2 && count > 0; i++)
        {
            // The count limit is decremented across all planets. Once the limit reaches zero,
            // no later planet kills another traitor.
            while (this.PlanetsColonized[i].KillTraitorOfEmpire(empire))
            {
                count--;
                if (count <= 0)
                {
                    break;
                }
            }
        }
        // The silent refresh lets the limits be recomputed from the reduced population before the
        // stock is rescaled; the final refresh publishes the result.
        this.Refresh(true);
        this.GetGrowthLimits(out lowerGrowthLimit, out upperGrowthLimit);
        propertyValue = lowerGrowthLimit + (upperGrowthLimit - lowerGrowthLimit) * growthStockRatio;
        this.SetPropertyBaseValue(SimulationProperties.StarSystem.SystemGrowthStock, propertyValue);
        this.Refresh();
    }

    /// <summary>
    /// Spends a full parasite stock to remove one member. It stops when no population type should
    /// grow, when the stock is below its threshold, or when the department offers no parasited
    /// population. The chosen population is announced as lost before the transfer of -1. Its score
    /// stock is reset only if the transfer left it undisposed, and the parasite stock returns to 0
    /// even if the transfer failed.
    /// </summary>
    public virtual void ComputeParasite()
    {
        this.MakeSureSomePopulationExists();
        DepartmentOfTheInterior departmentOfTheInterior = this.empire.GetAgency<DepartmentOfTheInterior>();
        Game.AssertNotNull(departmentOfTheInterior);

        if (this.PopulationTypesWhichShouldGrowCount == 0)
        {
            return;
        }

        if (this.GetPropertyValue(SimulationProperties.StarSystem.ParasitePointsStock) < this.GetPropertyValue(SimulationProperties.StarSystem.ParasitePointsThreshold))
        {
            return;
        }
        Population parasitedPopulationWithLowestScoreOrHighestCount = DepartmentOfTheInterior.GetParasitedPopulationWithLowestScoreOrHighestCount<Population>(this);
        if (parasitedPopulationWithLowestScoreOrHighestCount == null)
        {
            return;
        }

        IEventService eventService = Cyrotor.Unity.Framework.Services.GetService<IEventService>();
        eventService.Notify(new EventPopulationLost(this.empire, this, parasitedPopulationWithLowestScoreOrHighestCount as PopulationStarSystem));
        if (!departmentOfTheInterior.TransferPopulationOnStarSystem(this, parasitedPopulationWithLowestScoreOrHighestCount.Affinity, -1, null, false))
        {
            Game.LogError("[Population] Could not remove 1 {0} on {1}", new object[]{
            parasitedPopulationWithLowestScoreOrHighestCount.Affinity,
            this
             });
        }
        if (!parasitedPopulationWithLowestScoreOrHighestCount.Disposed)
        {
            parasitedPopulationWithLowestScoreOrHighestCount.SetPropertyBaseValue(SimulationProperties.Population.PopulationScoreStock, 0f);
        }
        this.SetPropertyBaseValue(SimulationProperties.StarSystem.ParasitePointsStock, 0f);
    }

    /// <summary>
    /// Settles the growth stock against the growth limits: at or above the upper limit one member
    /// is gained, and below the lower limit one is lost. Otherwise listeners are warned when adding
    /// net growth would drop the stock below the lower limit. Gains can recurse with loopIndex + 1,
    /// and depth 100 aborts with an error. With limits 10 and 20: stock 22 gains, stock 8 loses,
    /// and stock 12 with net growth -3 warns because 9 &lt; 10.
    /// </summary>
    public virtual void ComputeGrowth(int loopIndex = 0)
    {
        if (loopIndex >= 100)
        {
            Game.LogError("Infinite loop in ComputeGrowth for {0}", new object[]
            {
            this.ToString()
            });
            return;
        }
        this.Refresh();
        this.MakeSureSomePopulationExists();

        // With nothing set to grow, aspirations are refreshed and the method ends at any depth.
        if (this.PopulationTypesWhichShouldGrowCount == 0)
        {
            this.RefreshPopulationsAspirations();

            return;
        }

        float propertyValue = this.SystemGrowthStock;
        float propertyValue2 = this.NetSystemGrowth;

        float lowerGrowthLimit;
        float upperGrowthLimit = 0f;
        this.GetGrowthLimits(out lowerGrowthLimit, out upperGrowthLimit);

        if (propertyValue >= upperGrowthLimit)
        {
            Population populationToAddFirst = this.GetPopulationToAddFirst();
            // Short-circuit order matters: when the selected spawn point can take population,
            // local placement is skipped and the ghost branch runs. A return of 0 means the one
            // member was placed here.
            if (!this.CanSpawnPopulationOnSelectedSpawnPoint() && this.AddPopulation(populationToAddFirst.Affinity, 1, null, true, false) == 0)
            {
                IEventService service = Cyrotor.Unity.Framework.Services.GetService<IEventService>();
                Game.AssertNotNull(service);
                service.Notify(new EventPopulationGained(this.empire, this, populationToAddFirst as PopulationStarSystem));
                // Only empires with ghost systems try again for a further member.
                if (this.empire.HasGhostSystems)
                {
                    this.ComputeGrowth(loopIndex + 1);
                }
            }
            else if (this.CanCreatePopulationOnGhosts())
            {
                // Also reached when local placement returned a remainder, for example in a full
                // system. The member goes to the ghost the interior department picks, and lower
                // minus upper limit, a negative amount such as 10 - 20 = -10, is passed to
                // TryTransferResources for system growth before trying again.
                ColonizedStarSystem mostSuitableGhostForPopulationGain = this.departmentOfTheInterior.GetMostSuitableGhostForPopulationGain();
                if (mostSuitableGhostForPopulationGain != null && mostSuitableGhostForPopulationGain.AddPopulation(populationToAddFirst.Affinity, 1, null, true, false) == 0)
                {
                    IEventService service2 = Cyrotor.Unity.Framework.Services.GetService<IEventService>();
                    Game.AssertNotNull(service2);
                    service2.Notify(new EventPopulationGained(this.empire, mostSuitableGhostForPopulationGain, populationToAddFirst as PopulationStarSystem));
                    this.TryTransferResources(DepartmentOfTheTreasury.Resources.SystemGrowth, lowerGrowthLimit - upperGrowthLimit, true);
                    this.ComputeGrowth(loopIndex + 1);
                }
            }
            // The chosen population's score stock is reset whether or not a member was actually
            // added.
            populationToAddFirst.SetPropertyBaseValue(SimulationProperties.Population.PopulationScoreStock, 0f);
        }
        else if (propertyValue < lowerGrowthLimit)
        {
            // A loss requires at least one member counted for growth, and the chosen population
            // must also have members.
            if (this.PopulationWithGrowthCount > 0)
            {
                Population populationToRemoveFirst = this.GetPopulationToRemoveFirst();
                if (populationToRemoveFirst != null && populationToRemoveFirst.Count > 0)
                {
                    IEventService service3 = Cyrotor.Unity.Framework.Services.GetService<IEventService>();
                    service3.Notify(new EventPopulationLost(this.empire, this, populationToRemoveFirst as PopulationStarSystem));
                    // A non-zero return means the member could not be removed, which is logged;
                    // the score is then reset only if the removal did not dispose the entry.
                    if (this.RemovePopulation(populationToRemoveFirst.Affinity, 1, null, false, false, false, null) > 0)
                    {
                        Game.LogError("[Population] Could not remove 1 {0} on {1}", new object[]
                        {
                        populationToRemoveFirst.Affinity,
                        this
                        });
                    }
                    if (!populationToRemoveFirst.Disposed)
                    {
                        populationToRemoveFirst.SetPropertyBaseValue(SimulationProperties.Population.PopulationScoreStock, 0f);
                    }
                }
            }
        }
        else if (loopIndex == 0 && propertyValue + propertyValue2 < lowerGrowthLimit && this.PopulationWithGrowthCount > 0)
        {
            // This branch only warns, and only on the top-level call: net growth would take the
            // stock below the lower limit, so the population to lose first is announced as almost
            // lost and nobody is removed.
            Population populationToRemoveFirst2 = this.GetPopulationToRemoveFirst();
            Game.AssertNotNull(populationToRemoveFirst2);
            IEventService service4 = Cyrotor.Unity.Framework.Services.GetService<IEventService>();
            service4.Notify(new EventPopulationAlmostLost(this.empire, this, populationToRemoveFirst2 as PopulationStarSystem));
        }

        // Aspirations are refreshed once, by the outermost call, after all recursive gains have
        // finished.
        if (loopIndex == 0)
        {
            this.RefreshPopulationsAspirations();
        }
    }
}
