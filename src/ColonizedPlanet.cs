/*
 * Represents one planet held by an empire. Its simulation object starts as a copy of a reference
 * planet's simulation and then gets a colonized class descriptor. It owns the empire's populations
 * on the planet, keyed by affinity, plus its planet improvements and its colonized resource
 * deposits, all attached as simulation children. The constructor copies the planet, creates the
 * deposits and colonizes; restored saves instead pass through SerializeAttributes and
 * SerializeElements, then Load and Bind. Population changes go through AddPopulation and
 * RemovePopulation, which clamp to capacity, recompute reserves, refresh and mark orbiting-fleet
 * depletion dirty. Some property and descriptor changes are mirrored onto the reference planet
 * through static lists loaded once from databases.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using Cyrotor.Serialization;
using UnityEngine;

/// <summary>
/// Saves written below version 1 are repaired on read: SerializeElements calls
/// PatchSimulationValueDuplication when the provider reports a lower number.
/// </summary>
[SerializationVersion(1)]
public class ColonizedPlanet : SimulationObjectWrapper, IConstructibleContext, ICappedPopulationOwner<Population>, IGameEntity, IGalaxyEntityMappingOverride, ILocalizedNameProvider, ICostResolutionContext, IPopulationOwner<Population>
{
    /// <summary>
    /// Colonize adds this descriptor to both this object and its Planet, and Decolonize removes it
    /// from both.
    /// </summary>
    public static readonly StaticString ReadOnlyPlanetStatusColonized = "PlanetStatusColonized";
    /// <summary>
    /// BuildSimulationObject fetches this descriptor with GetValue and only asserts that it is not
    /// null, so the database must define it.
    /// </summary>
    static readonly StaticString ReadOnlyDefaultClass = "ClassColonizedPlanet";
    /// <summary>
    /// Handed out through IConstructibleContext.ConstructibleCategories; every instance and every
    /// caller gets this same static array.
    /// </summary>
    static readonly StaticString[] ConstructibleCategories = new StaticString[]
    {
        PlanetImprovementDefinition.ReadOnlyCategory,
        PlanetActionImprovementDefinition.ReadOnlyCategory
    };
    /// <summary>
    /// Read-only wrapper over planetImprovements, built on the first PlanetImprovements access and
    /// reused afterwards; it reads through to the list rather than copying it.
    /// </summary>
    ReadOnlyCollection<PlanetImprovement> cachedPlanetImprovements;
    List<PlanetImprovement> planetImprovements = new List<PlanetImprovement>();
    /// <summary>
    /// Re-entrancy guard for CheckForNewGuardianPopulation. The check refreshes the planet, and
    /// OnRefreshed starts the check as well, so a nested call that arrives while the flag is set
    /// returns at once. Every exit path of the check resets the flag.
    /// </summary>
    bool isCheckingForNewGuardianPopulations;
    /// <summary>
    /// CreatePopulation stores each population under the affinity it was asked for.
    /// DestroyPopulation removes it by the population's own Affinity, so the key and Affinity have
    /// to match for removal to work.
    /// </summary>
    readonly Dictionary<StaticString, Population> populationsByAffinity = new Dictionary<StaticString, Population>();
    /// <summary>
    /// Shared by all instances. It is filled from the database on the first access to
    /// PropagatedPlanetProperties and kept for the rest of the process.
    /// </summary>
    static List<StaticString> propagatedPlanetProperties;
    /// <summary>
    /// Shared like propagatedPlanetProperties. It is read by the descriptor overrides to decide
    /// what is mirrored onto Planet.
    /// </summary>
    static List<StaticString> propagatedPlanetDescriptors;
    /// <summary>
    /// Deposits are matched by Index in AddDesriptorsOnColonizedResourceDeposit and
    /// RemoveColonizedResourceDeposit. Load renumbers duplicate indices so those lookups find a
    /// single entry.
    /// </summary>
    List<ColonizedResourceDeposit> colonizedResourceDeposits;
    ReadOnlyCollection<ColonizedResourceDeposit> colonizedResourceDepositsReadOnly;
    /// <summary>
    /// Is null after the protected constructor. The Planet property then resolves it lazily from
    /// the bound star system's Node by Orbit.
    /// </summary>
    Planet referencePlanet;
    /// <summary>
    /// Fetched lazily from Empire on the first DepartmentOfTheInterior access and not looked up
    /// again.
    /// </summary>
    DepartmentOfTheInterior departmentOfTheInterior;

    public ColonizedPlanet(GameEntityGUID guid, ColonizedStarSystem colonizedStarSystem, Planet referencePlanet)
        : base("ColonizedPlanet#" + guid.ToString())
    {
        this.GUID = guid;
        this.ColonizedStarSystem = colonizedStarSystem;
        // referencePlanet has to be set before BuildSimulationObject. The AddDescriptor override
        // used there reads this.Planet to mirror propagated descriptors.
        this.referencePlanet = referencePlanet;

        this.Orbit = referencePlanet.Orbit;
        // Copies the planet's simulation into this object and applies the colonized class
        // descriptor before the deposits become children.
        this.BuildSimulationObject(referencePlanet);

        this.colonizedResourceDeposits = new List<ColonizedResourceDeposit>();
        // Passes addDescriptor false, so no ownership descriptor is added at this step. Load later
        // adds one per deposit after removing all descriptors of that type.
        this.CreateColonizedResourceDeposits(referencePlanet);

        // Colonize reads ColonizedStarSystem.State, so the colonizedStarSystem argument must not
        // be null.
        this.Colonize();
    }

    /// <summary>
    /// Leaves referencePlanet and ColonizedStarSystem null. Orbit and GUID come from
    /// SerializeAttributes, and Planet resolves only once a star system with a Node is bound.
    /// </summary>
    protected ColonizedPlanet() { }

    #region IGameEntity

    public Empire Empire
    {
        get
        {
            // Null while no star system is bound, for example after Unbind or Release.
            // CreateNewPopulation, RefreshPopulationMajority and DepartmentOfTheInterior
            // dereference Empire without a null check.
            return this.ColonizedStarSystem != null ? this.ColonizedStarSystem.Empire : null;
        }
    }

    #endregion

    #region ICostResolutionContext

    IGameEntity ICostResolutionContext.StockLocation
    {
        get 
        {
            // Costs take their stock from the owning star system, not from this planet.
            return this.ColonizedStarSystem;
        }
    }

    Cyrotor.Unity.Simulation.SimulationObject ICostResolutionContext.StockLocationSimulationObject
    {
        get 
        {
            // Needs a bound star system; there is no null check here, unlike Empire.
            return this.ColonizedStarSystem.SimulationObject;
        }
    }

    Cyrotor.Unity.Simulation.SimulationObject ICostResolutionContext.SimulationObject
    {
        get
        {
            return base.SimulationObject;
        }
    }

    #endregion

    #region IConstructibleContext

    Cyrotor.StaticString[] IConstructibleContext.ConstructibleCategories
    {
        get { return ColonizedPlanet.ConstructibleCategories; }
    }

    #endregion

    #region ISerializable implementation

    public override void SerializeAttributes(Cyrotor.Serialization.IAttributesSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
    {
        base.SerializeAttributes(serializer, versionProvider);
        // The same call reads or writes depending on the serializer mode. The returned value is
        // assigned back, which is how reading fills the private setters of GUID and Orbit.
        this.GUID = (GameEntityGUID)serializer.SerializeAttribute<ulong>("GUID", (ulong)this.GUID);
        this.Orbit = serializer.SerializeAttribute<int>("Orbit", this.Orbit);
    }

    public override void SerializeElements(Cyrotor.Serialization.IElementsSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);
        // The dictionary is filled in place, so its reference never changes. The Shared option is
        // passed through to the serializer.
        serializer.SerializeElement<StaticString, Population>("PopulationsByAffinity", this.PopulationsByAffinity, SerializationOption.Shared);
        // The list is replaced by what the serializer returns, under the item element name
        // "StarSystemImprovement". Improvements are attached as children later, in Load.
        this.planetImprovements = serializer.SerializeElement<PlanetImprovement>("PlanetImprovements", this.planetImprovements, "StarSystemImprovement");
        // Whatever is stored under this element is passed over and not loaded into this object.
        serializer.Skip("ColonizedMoons");
        this.colonizedResourceDeposits = serializer.SerializeElement<ColonizedResourceDeposit>("ColonizedResourceDeposits", this.colonizedResourceDeposits, "Deposit");

        uint version = versionProvider.GetVersionNumber();
        // Only saves written before version 1 get their raw yield base values reset; newer saves
        // skip this step.
        if (version < 1)
        {
            this.PatchSimulationValueDuplication();
        } 
        
        // On read, populations and deposits are re-attached as simulation children here.
        // Improvements are re-attached later by Load through InternalAddPlanetaryImprovement.
        if (serializer.Mode == Serializer.SerializationMode.Read)
        {
            foreach (KeyValuePair<StaticString, Population> entry in this.PopulationsByAffinity)
            {
                this.AddChild(entry.Value);
            }
            for (int index = 0; index < this.colonizedResourceDeposits.Count; index++)
            {
                this.AddChild(this.colonizedResourceDeposits[index]);
            }
        }
    }

    /// <summary>
    /// This methods removes the leaked inheritance values of the planet in the colonized planet simulation object.
    /// </summary>
    private void PatchSimulationValueDuplication()
    {
        // Walks every property of the simulation object. Only the five raw yield properties are
        // reset to a base of zero; properties whose base is already zero are passed over.
        for (int i = 0; i < this.SimulationObject.Properties.Count; i++)
        {
            SimulationProperty simulationProperty = this.SimulationObject.Properties.Data[i];
            if (simulationProperty.BaseValue != 0f)
            {
                if (simulationProperty.Name == SimulationProperties.Planet.PlanetRawDust ||
                    simulationProperty.Name == SimulationProperties.Planet.PlanetRawFood ||
                    simulationProperty.Name == SimulationProperties.Planet.PlanetRawIndustry ||
                    simulationProperty.Name == SimulationProperties.Planet.PlanetRawPrestige ||
                    simulationProperty.Name == SimulationProperties.Planet.PlanetRawScience)
                {
                    this.SimulationObject.SetPropertyBaseValue(simulationProperty.Name, 0f);
                }
            }
        }
    }
    #endregion

    #region PlanetImprovements

    public event CollectionChangeEventHandler PlanetImprovementCollectionChange;

    public ReadOnlyCollection<PlanetImprovement> PlanetImprovements
    {
        get 
        {
            // The wrapper is created on first access and cached in cachedPlanetImprovements.
            return this.cachedPlanetImprovements ?? (this.cachedPlanetImprovements = this.planetImprovements.AsReadOnly()); 
        }
    }

    /// <summary>
    /// At most one improvement is kept: every existing improvement is unregistered from the entity
    /// repository and disposed before the new one is added. An improvement whose definition is null
    /// is ignored, and the current improvements are left as they are.
    /// </summary>
    public void AddPlanetImprovement(PlanetImprovement planetImprovement)
    {
        if (planetImprovement.PlanetImprovementDefinition == null)
        {
            return;
        }
        IGameEntityRepositoryService gameEntityRepositoryService = Cyrotor.Unity.Framework.Services.GetService<IGameEntityRepositoryService>();
        // Walks backwards so that removing an entry never shifts the indices still to be visited.
        for (int i = this.planetImprovements.Count - 1; i >= 0; i--)
        {
            gameEntityRepositoryService.Unregister(this.planetImprovements[i]);
            this.RemovePlanetImprovement(this.planetImprovements[i]);
        }
        this.InternalAddPlanetaryImprovement(planetImprovement);
        this.planetImprovements.Add(planetImprovement);
        // Only an Add event is raised here; the removals above raise no event.
        this.OnPlanetImprovementCollectionChange(CollectionChangeAction.Add, planetImprovement);
    }

    /// <summary>
    /// Returns false and does nothing else when the improvement is not in the list. With release
    /// false, the object survives removal so it can be reused, as TransferImprovementsToOtherPlanet
    /// does. Removal neither unregisters it nor raises the collection event.
    /// </summary>
    public bool RemovePlanetImprovement(PlanetImprovement planetImprovement, bool release = true)
    {
        if (this.planetImprovements.Remove(planetImprovement))
        {
            this.RemoveChild(planetImprovement);
            if (release)
            {
                planetImprovement.Dispose();
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// Detaches each improvement without disposing it and hands it to target. AddPlanetImprovement
    /// keeps at most one improvement, so if several are held here, each transfer replaces the one
    /// added just before.
    /// </summary>
    public void TransferImprovementsToOtherPlanet(ColonizedPlanet target)
    {
        while (this.planetImprovements.Count > 0)
        {
            // Always takes index 0, because RemovePlanetImprovement shrinks the list and the loop
            // ends when it is empty.
            PlanetImprovement planetImprovement = this.planetImprovements[0];
            this.RemovePlanetImprovement(planetImprovement, false);
            target.AddPlanetImprovement(planetImprovement);
        }
    }

    /// <summary>
    /// The names follow list order. Each PlanetImprovementDefinition is dereferenced, and
    /// AddPlanetImprovement only admits improvements whose definition is set.
    /// </summary>
    public string[] GetImprovementsNames()
    {
        string[] names = new string[this.planetImprovements.Count];
        for (int i = 0; i < names.Length; i++)
        {
            names[i] = this.planetImprovements[i].PlanetImprovementDefinition.Name;
        }
        return names;
    }

    void InternalAddPlanetaryImprovement(PlanetImprovement planetImprovement)
    {
        // Context is set before AddChild, so the improvement already points at this planet when it
        // joins the simulation tree.
        planetImprovement.Context = this;
        this.AddChild(planetImprovement);
    }

    void OnPlanetImprovementCollectionChange(CollectionChangeAction action, object element)
    {
        if (this.PlanetImprovementCollectionChange != null)
        {
            // Raised synchronously with this planet as sender, only when there are subscribers.
            this.PlanetImprovementCollectionChange(this, new CollectionChangeEventArgs(action, element));
        }
    }

    #endregion

    #region Population

    /// <summary>
    /// Returns the live dictionary rather than a copy. Callers that add or remove entries bypass
    /// CreatePopulation and DestroyPopulation and their reserve and refresh steps.
    /// </summary>
    public Dictionary<StaticString, Population> PopulationsByAffinity
    {
        get
        {
            return this.populationsByAffinity;
        }
    }

    public bool CanMovePopulation
    {
        get
        {
            // False when no star system is bound.
            return this.ColonizedStarSystem != null && this.ColonizedStarSystem.CanMovePopulation;
        }
    }

    /// <summary>
    /// Snapshot taken in OnRefreshed. It can lag behind PopulationCount, which reads the property
    /// on every call.
    /// </summary>
    public int CachedPopulationCount
    {
        get;
        private set;
    }

    /// <summary>
    /// Snapshot of MaximumPopulation taken in OnRefreshed, alongside CachedPopulationCount.
    /// </summary>
    public int CachedMaxPopulation
    {
        get;
        private set;
    }

    public int PopulationCount
    {
        get
        {
            // The property holds a float; Mathf.RoundToInt turns, for example, 7.6 into 8.
            return Mathf.RoundToInt(this.GetPropertyValue(SimulationProperties.Planet.Population));
        }
    }

    public int MaxPopulation
    {
        get
        {
            return Mathf.RoundToInt(this.GetPropertyValue(SimulationProperties.Planet.MaximumPopulation));
        }
    }

    public int BaseMaxPopulation
    {
        get
        {
            return Mathf.RoundToInt(this.GetPropertyValue(SimulationProperties.Planet.BaseMaximumPopulation));
        }
    }

    /// <summary>
    /// Example: a MaxPopulation of 10 and a ratio of 1.25 give FloorToInt(12.5), which is 12.
    /// </summary>
    public int MaxPopulationUnderOverPopulation
    {
        get
        {
            float overPopulationRatio = this.GetPropertyValue(SimulationProperties.Planet.PopulationPercentForOverPopulation);
            return Mathf.FloorToInt(this.MaxPopulation * overPopulationRatio);
        }
    }

    /// <summary>
    /// Returns false when the affinity has no entry, even for a populationCount of 0.
    /// </summary>
    public bool HasPopulation(StaticString affinity, int populationCount)
    {
        Population population = null;
        if (this.populationsByAffinity.TryGetValue(affinity, out population))
        {
            return population.Count >= populationCount;
        }
        return false;
    }

    /// <summary>
    /// Uses the rounded counts. With a max of 10 and a count of 8, a request of 2 gives true and a
    /// request of 3 gives false.
    /// </summary>
    public bool CanWelcomePopulationCount(int populationCount)
    {
        int maxPopulation = this.MaxPopulation;
        int populationCount2 = this.PopulationCount;
        int populationCapacity = maxPopulation - populationCount2;
        return populationCapacity >= populationCount;
    }

    /// <summary>
    /// Also returns true on a full planet when the incoming affinity is not yet present or more
    /// than one affinity lives here. For example, max 10, count 10 and 3 incoming of a new affinity
    /// makes 13, which is over 10, yet the absent key yields true.
    /// </summary>
    public bool CanWelcomeSomeOfPopulation(TransitingPopulation incomingPopulation)
    {
        int maxPopulation = this.MaxPopulation;
        int planetPopulationCount = this.PopulationCount;
        int futurePopulationCount = planetPopulationCount + incomingPopulation.Count;

        // Case 1 : planet has enough space for everybody.
        if (futurePopulationCount <= maxPopulation)
        {
            return true;
        }

        // Case 2 : planet has some space, but can not welcome everybody.
        return this.PopulationsByAffinity.Count > 1 || !this.PopulationsByAffinity.ContainsKey(incomingPopulation.Affinity);
    }

    /// <summary>
    /// Returns the number that did not fit. Full planets reject everything without creating a
    /// population. For example a max of 10, a current count of 8 and a request of 5 adds 2 and
    /// returns 3. If capacity is already negative, the whole request is rejected as well.
    /// </summary>
    public int AddPopulation(StaticString affinity, int populationToAddCount)
    {
        int maxPopulation = this.MaxPopulation;
        int populationCount = this.PopulationCount;
        int populationCapacity = maxPopulation - populationCount;
        // Capacity is computed from the rounded counts. A planet at or over its maximum returns
        // before any population is created and before the depletion flag below is set.
        if (populationCapacity <= 0)
        {
            return populationToAddCount;
        }

        int populationRejected = populationToAddCount;
        // Reuses the existing population of this affinity or creates one. An affinity missing from
        // the database yields null and the whole request is returned as rejected. In that case
        // CreatePopulation stores no entry under the affinity.
        PopulationPlanet population = this.CreatePopulation(affinity);
        if (population != null)
        {
            if (populationToAddCount > populationCapacity)
            {
                populationRejected = populationToAddCount - populationCapacity;
                populationToAddCount = populationCapacity;
            }
            else
            {
                populationRejected = 0;
            }
            population.AddPopulation(populationToAddCount);

            // Reserve levels are recomputed after the count changes; CreatePopulation also
            // recomputes them before the add.
            IGalaxyManagementService galaxyManagementService = Cyrotor.Unity.Framework.Services.GetService<IGalaxyManagementService>();
            if (galaxyManagementService != null)
            {
                galaxyManagementService.ComputePlanetReserveLevels(this, this.Planet);
            }

            // The planet is refreshed first, then the empire-level population of the same
            // affinity, so that one sees the new planet values.
            this.Refresh(false);
            PopulationEmpire populationEmpire = this.DepartmentOfTheInterior.GetPopulationByAffinity(affinity) as PopulationEmpire;
            if (populationEmpire != null)
            {
                populationEmpire.Refresh(false);
            }
        }

		// Set on every call that passes the capacity check, including the case where no population
		// could be created.
		this.Planet.StarSystemNode.DepletionFromOrbitingFleetsDirty = true;

        return populationRejected;
    }

    /// <summary>
    /// Returns how many could not be removed. A request of 0 returns 0. An empty planet or a
    /// missing affinity returns the whole request. An unmovable population logs an error and
    /// returns 0 while nothing was removed, unless ignoreUnmovable is set. Example: a population of
    /// 4 and a request of 6 removes 4, returns 2, and destroys the emptied population.
    /// </summary>
    public int RemovePopulation(StaticString affinity, int populationToRemoveCount, bool ignoreUnmovable = false)
    {
        if (populationToRemoveCount == 0)
        {
            return 0;
        }

        int populationCount = this.PopulationCount;
        if (populationCount == 0)
        {
            return populationToRemoveCount;
        }

        PopulationPlanet population = this.GetPopulationByAffinity(affinity) as PopulationPlanet;
        if (population == null)
        {
            return populationToRemoveCount;
        }

        // The unmovable check is skipped when the population has no definition.
        if (population.PopulationDefinition != null && population.IsUnmovable && ignoreUnmovable == false)
        {
            Diagnostics.LogError("Population {0} is unmovable", new object[] { population.PopulationDefinition.Name });
            return 0;
        }
        int populationInPlanet = population.Count;
        int populationRejected = populationToRemoveCount;
        if (populationToRemoveCount > populationInPlanet)
        {
            populationRejected = populationToRemoveCount - populationInPlanet;
            populationToRemoveCount = populationInPlanet;
        }
        else
        {
            populationRejected = 0;
        }

        population.RemovePopulation(populationToRemoveCount);

        // An emptied population is destroyed here, so this path leaves no zero-count entry in the
        // dictionary.
        if (population.Count == 0)
        {
            this.DestroyPopulation(population);
        }

        IGalaxyManagementService galaxyManagementService = Cyrotor.Unity.Framework.Services.GetService<IGalaxyManagementService>();
        if (galaxyManagementService != null)
        {
            galaxyManagementService.ComputePlanetReserveLevels(this, this.Planet);
        }
        this.Refresh(false);
        PopulationEmpire populationEmpire = this.DepartmentOfTheInterior.GetPopulationByAffinity(affinity) as PopulationEmpire;
        if (populationEmpire != null)
        {
            populationEmpire.Refresh(false);
        }
        
        this.Planet.StarSystemNode.DepletionFromOrbitingFleetsDirty = true;

        return populationRejected;
    }

    /// <summary>
    /// Picks residents to send away so that incomingPopulationCount newcomers fit. The total picked
    /// never exceeds that count and is smaller when there are not enough candidates. Example: 5
    /// incoming of A, with swap-first B holding 2 and C holding 4, gives B 2 then C 3.
    /// </summary>
    public List<TransitingPopulation> GetSwappablePopulationList(StaticString incomingPopulationAffinity, int incomingPopulationCount, StaticString populationToSwapFirst)
    {
        List<TransitingPopulation> swappedPopulation = new List<TransitingPopulation>();
        if (incomingPopulationCount == 0)
        {
            return swappedPopulation;
        }
        
        TransitingPopulation selectedPopulation;
        int populationToSwapDue = incomingPopulationCount;

        // This first population is special. 
        // If we expand, we want to first swap immigrants, then assimilated other populations if needed. The method should recieve : populationToSwapFirst = Immigrant Population, incomingPopulation.Affinity = primary Population affinity
        // If our Happiness and Cohesion is too bad and we are forced to migrate out, we want to first export the unassimilated populations, then the others. The method should recieve: populationToSwapFirst = immigrants, incomingPopulation.Affinity = null
        if (!string.IsNullOrEmpty(populationToSwapFirst) && incomingPopulationAffinity != populationToSwapFirst && this.PopulationsByAffinity.ContainsKey(populationToSwapFirst))
        {
            // The priority population is taken without an IsUnmovable check, unlike the residents
            // picked in the loop below.
            selectedPopulation = new TransitingPopulation(populationToSwapFirst, Math.Min(this.PopulationsByAffinity[populationToSwapFirst].Count, populationToSwapDue));
            populationToSwapDue -= selectedPopulation.Count;
            swappedPopulation.Add(selectedPopulation);
        }

        if (populationToSwapDue > 0)
        {
            // The remaining residents are taken in dictionary enumeration order. The incoming
            // affinity, the priority affinity and unmovable populations are skipped.
            foreach (KeyValuePair<StaticString, Population> population in this.PopulationsByAffinity)
            {
                if (population.Value.Affinity != incomingPopulationAffinity && population.Value.Affinity != populationToSwapFirst && population.Value.IsUnmovable == false)
                {
                    selectedPopulation = new TransitingPopulation(population.Value.Affinity, Math.Min(population.Value.Count, populationToSwapDue));
                    populationToSwapDue -= selectedPopulation.Count;
                    swappedPopulation.Add(selectedPopulation);
                    if (populationToSwapDue == 0)
                    {
                        break;
                    }
                }
            }
        }
        
        return swappedPopulation;
    }

    /// <summary>
    /// Builds a population for the affinity but does not store it; CreatePopulation adds it to the
    /// dictionary. The new population is set as major when the faction's major affinity matches.
    /// Assimilation, guardian status and custom affinity are refreshed, and the current Game is
    /// loaded into it. Empire must be set. Returns null with a warning when no definition exists
    /// for the affinity.
    /// </summary>
    public PopulationPlanet CreateNewPopulation(StaticString affinity)
    {
        IDatabase<PopulationDefinition> populationDefinitions = Databases.GetDatabase<PopulationDefinition>(false);
        PopulationDefinition populationDefinition = null;
        if (populationDefinitions.TryGetValue(affinity, out populationDefinition))
        {
            PopulationPlanet populationPlanet = new PopulationPlanet(this, populationDefinition);
            // Passes true only when the faction has a major affinity and it equals the new
            // population's affinity.
            populationPlanet.SetAsMajorPopulation(this.Empire.Faction.MajorPopulationAffinity != null && (StaticString)this.Empire.Faction.MajorPopulationAffinity.Affinity == populationPlanet.Affinity, this.Empire.Faction);
            populationPlanet.RefreshAssimilation(this.Empire);
            populationPlanet.CheckForGuardianStatus(this.Empire);
            populationPlanet.CheckForCustomAffinity();
            Game game = Game.GetGame();
            Game.AssertNotNull(game);
            populationPlanet.LoadGame(game);
            return populationPlanet;
        }
        Diagnostics.LogWarning("The population based on the affinity '{0}' can not be created. The PopulationDefinitions.xml does not define a population linked to this affinity", new object[] { affinity });
        return null;
    }

    public Population GetPopulationByAffinity(StaticString affinity)
    {
        // Returns null when the affinity has no entry.
        Population population = null;
        this.populationsByAffinity.TryGetValue(affinity, out population);
        return population;
    }

    public int GetPopulationCountByAffinity(StaticString affinity)
    {
        Population population = null;
        if (this.populationsByAffinity.TryGetValue(affinity, out population))
        {
            return population.Count;
        }
        return 0;
    }

    /// <summary>
    /// The typed foreach casts every value to PopulationPlanet, so the dictionary is expected to
    /// hold only that type. The planet is refreshed once, after all populations.
    /// </summary>
    public void RefreshPopulationsAspirations()
    {
        foreach (PopulationPlanet planetPopulation in this.populationsByAffinity.Values)
        {
            planetPopulation.RefreshActiveAspirations();
        }
        this.Refresh(false);
    }

    public void RefreshPopulationMajority()
    {
        // Uses the same major-affinity test as CreateNewPopulation and needs a bound Empire.
        foreach (PopulationPlanet planetPopulation in this.populationsByAffinity.Values)
        {
            planetPopulation.SetAsMajorPopulation(this.Empire.Faction.MajorPopulationAffinity != null && (StaticString)this.Empire.Faction.MajorPopulationAffinity.Affinity == planetPopulation.Affinity, this.Empire.Faction);
        }
    }

    public void RefreshPopulationAssimilation()
    {
        foreach (PopulationPlanet planetPopulation in this.populationsByAffinity.Values)
        {
            planetPopulation.RefreshAssimilation(this.Empire);
        }
    }

    /// <summary>
    /// Disposes and clears the entries without recomputing reserves or refreshing the planet.
    /// </summary>
    public void DestroyAllPopulations()
    {
        foreach (Population population in this.populationsByAffinity.Values)
        {
            population.Dispose();
        }
        this.populationsByAffinity.Clear();
    }

    /// <summary>
    /// Does nothing when the affinity has no entry.
    /// </summary>
    public void DestroyPopulation(StaticString affinity)
    {
        Population population = this.GetPopulationByAffinity(affinity);
        if (population != null)
        {
            this.DestroyPopulation(population);
        }
    }

    /// <summary>
    /// Stops at the first population that holds any traitor; an empty dictionary gives false.
    /// </summary>
    public bool HasTraitors()
    {
        foreach (KeyValuePair<StaticString, Population> entry in this.populationsByAffinity)
        {
            PopulationPlanet populationPlanet = entry.Value as PopulationPlanet;
            Game.AssertNotNull(populationPlanet);
            if (populationPlanet.TraitorPopulations.Count > 0)
            {
                return true;
            }
        }

        return false;
    }

    public bool HasTraitors(Empire empire)
    {
        foreach (KeyValuePair<StaticString, Population> entry in this.populationsByAffinity)
        {
            PopulationPlanet populationPlanet = entry.Value as PopulationPlanet;
            Game.AssertNotNull(populationPlanet);
            if (populationPlanet.HasTraitors(empire))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Sums the traitors of the given empire over every population; an empty dictionary gives 0.
    /// </summary>
    public int GetTraitorsCount(Empire empire)
    {
        int count = 0;
        foreach (KeyValuePair<StaticString, Population> entry in this.populationsByAffinity)
        {
            PopulationPlanet populationPlanet = entry.Value as PopulationPlanet;
            Game.AssertNotNull(populationPlanet);
            count += populationPlanet.GetTraitorsCount(empire);
        }

        return count;
    }

    /// <summary>
    /// Removes traitors from the front of the population's list until count is used up or none are
    /// left. Removed traitors are appended to traitorsList when it is given. The last argument to
    /// RemoveTraitorPopulation is true only when no list collects them. Returns true if at least
    /// one was removed, so a count of 0 gives false.
    /// </summary>
    public bool RemoveTraitors(StaticString affinity, int count, List<TraitorPopulation> traitorsList)
    {
        PopulationPlanet populationPlanet = this.GetPopulationByAffinity(affinity) as PopulationPlanet;
        Game.AssertNotNull(populationPlanet);

        bool result = false;
        while (count > 0 && populationPlanet.TraitorPopulations.Count > 0)
        {
            TraitorPopulation traitorPopulation = populationPlanet.TraitorPopulations[0];
            populationPlanet.RemoveTraitorPopulation(traitorPopulation, true, traitorsList == null);
            if (traitorsList != null)
            {
                traitorsList.Add(traitorPopulation);
            }
            result = true;
            --count;
        }

        return result;
    }

    /// <summary>
    /// Moves traitors from the front of traitorsList into the population until its traitor count
    /// reaches its population count, and removes the moved ones from the caller's list. Example: a
    /// population of 5 with 3 traitors and a list of 4 moves 2, leaves 2 in the list and returns
    /// true.
    /// </summary>
    public bool AddTraitors(StaticString affinity, List<TraitorPopulation> traitorsList, bool silent = false)
    {
        if (traitorsList == null || traitorsList.Count <= 0)
        {
            return false;
        }

        PopulationPlanet populationPlanet = this.GetPopulationByAffinity(affinity) as PopulationPlanet;
        Game.AssertNotNull(populationPlanet);

        bool result = false;
        while (traitorsList.Count > 0)
        {
            if (populationPlanet.TraitorPopulations.Count < populationPlanet.Count)
            {
                populationPlanet.AddTraitorPopulation(traitorsList[0], silent);
                traitorsList.RemoveAt(0);
                result = true;
                continue;
            }
            else
            {
                break;
            }
        }

        return result;
    }

    /// <summary>
    /// Stops at the first population whose DestroyEmpireTraitor succeeds, so at most one member is
    /// removed per call. Returning right away also ends the enumeration before anything else
    /// changes.
    /// </summary>
    public bool KillTraitorOfEmpire(Empire empire)
    {
        foreach (var entry in this.PopulationsByAffinity)
        {
            PopulationPlanet populationPlanet = entry.Value as PopulationPlanet;

            if (populationPlanet.DestroyEmpireTraitor(empire))
            {
                StaticString affinity = entry.Key;
                populationPlanet.RemovePopulation(1);
                this.DepartmentOfTheInterior.NotifyPopulationCountChanged(affinity);
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Gets the existing population for the affinity or creates and stores a new one. When the
    /// definition is missing, it returns null and adds no entry. Reserve levels are recomputed in
    /// every case, even when nothing was created.
    /// </summary>
    PopulationPlanet CreatePopulation(StaticString affinity)
    {
        PopulationPlanet populationPlanet = null;
        if (!this.populationsByAffinity.ContainsKey(affinity))
        {
            populationPlanet = this.CreateNewPopulation(affinity);
            if (populationPlanet != null)
            {
                this.populationsByAffinity.Add(affinity, populationPlanet);
            }
        }
        else
        {
            populationPlanet = this.populationsByAffinity[affinity] as PopulationPlanet;
        }
        IGalaxyManagementService galaxyManagementService = Cyrotor.Unity.Framework.Services.GetService<IGalaxyManagementService>();
        if (galaxyManagementService != null)
        {
            galaxyManagementService.ComputePlanetReserveLevels(this, this.Planet);
        }
        return populationPlanet;
    }

    /// <summary>
    /// The population is disposed even when its affinity has no entry in the dictionary.
    /// </summary>
    void DestroyPopulation(Population populationPlanet)
    {
        if (this.populationsByAffinity.ContainsKey(populationPlanet.Affinity))
        {
            this.populationsByAffinity.Remove(populationPlanet.Affinity);
        }
        populationPlanet.Dispose();
    }

    /// <summary>
    /// Turns the planet's Guardians property into a guardian population. This happens only on a
    /// Colony that is not an ExploitedStarSystem, with a positive Guardians value and a ready
    /// guardians service. After a successful transfer, the value is subtracted from the property's
    /// base so the total drops to zero. Example: a base of 1 with modifiers adding 2 gives a value
    /// of 3; the transfer moves 3 and sets the base to -2, which cancels the modifiers, as the
    /// assert checks.
    /// </summary>
    void CheckForNewGuardianPopulation()
    {
        if (this.isCheckingForNewGuardianPopulations)
        {
            return;
        }
        
        if (this.ColonizedStarSystem == null)
        {
            return;
        }

        this.isCheckingForNewGuardianPopulations = true;

        // not a colony
        if (this.ColonizedStarSystem.State != StarSystemState.Colony || this.ColonizedStarSystem is ExploitedStarSystem)
        {
            this.isCheckingForNewGuardianPopulations = false;
            return;
        }

        // no planet guardians
        int planetGuardians = (int)this.GetPropertyValue(SimulationProperties.Planet.Guardians);
        if (planetGuardians <= 0)
        {
            this.isCheckingForNewGuardianPopulations = false;
            return;
        }

        // no guardians service
        IGuardiansService guardiansService = Cyrotor.Unity.Framework.Services.GetService<IGuardiansService>();
        if (guardiansService == null || !guardiansService.IsReady)
        {
            this.isCheckingForNewGuardianPopulations = false;
            return;
        }

        // transfer guardians
        bool result = this.DepartmentOfTheInterior.TransferPopulationOnStarSystem(this.ColonizedStarSystem, GuardiansManager.GuardianAffinityName, planetGuardians, this, false, null);
        if (!result)
        {
            Cyrotor.Unity.Game.Game.LogWarning("Could not create a new Guardian on {0}", this.LocalizedName);
            this.isCheckingForNewGuardianPopulations = false;
            return;
        }

        // removed guardians from the planet simulation
        float planetGuardiansBase = base.SimulationObject.GetPropertyBaseValue(SimulationProperties.Planet.Guardians);
        this.SetPropertyBaseValue(SimulationProperties.Planet.Guardians, planetGuardiansBase - planetGuardians);
        // A full refresh, so the assert below reads the recomputed value.
        this.Refresh(true);
        
        Cyrotor.Unity.Game.Game.Assert(this.GetPropertyValue(SimulationProperties.Planet.Guardians) == 0, "{0} guardians failed to be created on {1}", new object[] { planetGuardians, this.LocalizedName });

        // update the global count
        guardiansService.UpdateGlobalGuardianCount(planetGuardians);

        this.isCheckingForNewGuardianPopulations = false;
    }

    IEnumerable<Population> GetPopulations() 
    {     
        foreach (KeyValuePair<StaticString, Population> keyValuePair in this.populationsByAffinity)
        {
            yield return keyValuePair.Value;
        }
    }

    #endregion

    #region PropagatedPlanetProperties
    /// <summary>
    /// Built on first access from the database, keeping only entries in the planet category, and
    /// then kept for the process. An empty result is still a list, so it is not rebuilt.
    /// </summary>
    public static List<StaticString> PropagatedPlanetProperties
    {
        get
        {
            if (ColonizedPlanet.propagatedPlanetProperties == null)
            {
                ColonizedPlanet.propagatedPlanetProperties = new List<StaticString>();
                IDatabase<PropagatedPlanetPropertyDefinition> database = Databases.GetDatabase<PropagatedPlanetPropertyDefinition>(false);
                foreach (PropagatedPlanetPropertyDefinition planetoryPropertyDefinition in database)
                {
                    if (planetoryPropertyDefinition.Category == PropagatedSimulationElementDefinition.CategoryPlanet)
                    {
                        ColonizedPlanet.propagatedPlanetProperties.Add(planetoryPropertyDefinition.Name);
                    }
                }
            }
            return ColonizedPlanet.propagatedPlanetProperties;
        }
    }
    #endregion

    #region PropagatedPlanetDescriptors
    /// <summary>
    /// Built like PropagatedPlanetProperties. The AddDescriptor, RemoveDescriptor,
    /// RemoveDescriptorByName and SwapDescriptor overrides consult it.
    /// </summary>
    public static List<StaticString> PropagatedPlanetDescriptors
    {
        get
        {
            if (ColonizedPlanet.propagatedPlanetDescriptors == null)
            {
                ColonizedPlanet.propagatedPlanetDescriptors = new List<StaticString>();
                IDatabase<PropagatedPlanetDescriptorDefinition> database = Databases.GetDatabase<PropagatedPlanetDescriptorDefinition>(false);
                foreach (PropagatedPlanetDescriptorDefinition definition in database)
                {
                    if (definition.Category == PropagatedSimulationElementDefinition.CategoryPlanet)
                    {
                        ColonizedPlanet.propagatedPlanetDescriptors.Add(definition.Name);
                    }
                }
            }
            return ColonizedPlanet.propagatedPlanetDescriptors;
        }
    }
    #endregion

    #region GameEntity
    /// <summary>
    /// Set by the constructor or by SerializeAttributes.
    /// </summary>
    public GameEntityGUID GUID
    {
        get;
        private set;
    }
    #endregion

    #region ColonizedStarSystem
    public ColonizedStarSystem ColonizedStarSystem
    {
        get;
        private set;
    }
    #endregion

    #region Orbit
    /// <summary>
    /// Index of this planet in its star system Node's Planets list, used by Planet and
    /// LocalizedName.
    /// </summary>
    public int Orbit
    {
        get;
        private set;
    }
    #endregion

    #region Planet
    /// <summary>
    /// Returns null while referencePlanet is unset and no bound star system with a Node can supply
    /// it. Once resolved, the value is kept even after Unbind.
    /// </summary>
    public Planet Planet
    {
        get
        {
            if (this.referencePlanet == null && this.ColonizedStarSystem != null && this.ColonizedStarSystem.Node != null)
            {
                this.referencePlanet = this.ColonizedStarSystem.Node.Planets[this.Orbit];
            }
            return this.referencePlanet;
        }
    }
    #endregion

    #region LocalizedName
    public string LocalizedName
    {
        get
        {
            // Always reads through the bound star system's Node rather than referencePlanet, so a
            // bound star system is required.
            return this.ColonizedStarSystem.Node.Planets[this.Orbit].LocalizedName;
        }
    }
    #endregion

    #region ColonizedResourceDeposits
    public ReadOnlyCollection<ColonizedResourceDeposit> ColonizedResourceDeposits
    {
        get
        {
            // Created on first access and reused; it reads through to colonizedResourceDeposits.
            if (this.colonizedResourceDepositsReadOnly == null)
            {
                this.colonizedResourceDepositsReadOnly = this.colonizedResourceDeposits.AsReadOnly();
            }
            return this.colonizedResourceDepositsReadOnly;
        }
    }
    #endregion

    #region DepartmentOfTheInterior
    public DepartmentOfTheInterior DepartmentOfTheInterior
    {
        get 
        {
            if (this.departmentOfTheInterior == null)
            {
                // Needs Empire, so it has to be first accessed while a star system is bound; the
                // cached agency is kept after that.
                this.departmentOfTheInterior = this.Empire.GetAgency<DepartmentOfTheInterior>();
            }
            return this.departmentOfTheInterior;
        }
    }
    #endregion

    #region Public methods
    /// <summary>
    /// The steps run in order. Populations are loaded and bound. Improvements are re-attached and
    /// registered where missing. Duplicate deposit names and indices are fixed. Ownership
    /// descriptors are rebuilt, and the terraforming handler is subscribed. Planet must be
    /// resolvable here, which requires a bound star system after a load.
    /// </summary>
    public void Load()
    {
        foreach (Population population in this.PopulationsByAffinity.Values)
        {
            population.Load(this);
            population.Bind(this, true);
        }

        // The improvements are found by GUID again, as they were once built.
        IGameEntityRepositoryService gameEntityRepositoryService = Cyrotor.Unity.Framework.Services.GetService<IGameEntityRepositoryService>();
        for (int i = 0; i < this.planetImprovements.Count; i++)
        {
            this.InternalAddPlanetaryImprovement(this.planetImprovements[i]);
            if (!gameEntityRepositoryService.Contains(this.planetImprovements[i].GUID))
            {
                gameEntityRepositoryService.Register(this.planetImprovements[i]);
            }
        }

        // Pairwise check over the deposits. Indices 2, 2, 3 become 2, 3, 4: the second 2 becomes
        // 3, then clashes with the third entry, which becomes 4. A duplicate name gets the suffix
        // "BIS".
        for (int i = 0; i < this.colonizedResourceDeposits.Count; i++)
        {
            StaticString name = this.colonizedResourceDeposits[i].Name;
            int index = this.colonizedResourceDeposits[i].Index;
            for (int j = i + 1; j < this.colonizedResourceDeposits.Count; j++)
            {
                if (name == this.colonizedResourceDeposits[j].Name)
                {
                    Game.LogWarning("Found deposits with the same name on '{0}'. Renaming.", this);
                    this.colonizedResourceDeposits[j].Rename(name + "BIS");
                }
                if (index == this.colonizedResourceDeposits[j].Index)
                {
                    Game.LogWarning("Found deposits with the same index on '{0}'. Changing.", this);
                    this.colonizedResourceDeposits[j].Index += 1;
                }
            }
        }

        // Every descriptor of the ownership type is removed first, then one is added back per
        // deposit from its definition, so the set follows the current deposit list.
        this.RemoveDescriptorByType(ResourceDepositDefinition.OwnershipDescriptorType);
        for (int i = 0; i < this.colonizedResourceDeposits.Count; i++)
        {
            this.colonizedResourceDeposits[i].Load(this);
            SimulationDescriptor simulationDescriptor = this.colonizedResourceDeposits[i].Definition.DepositOwnershipDescriptor;
            this.AddDescriptor(simulationDescriptor, false);
        }
        this.Refresh(false);

        // Release unsubscribes this handler.
        this.Planet.OnTerraformed += this.Planet_OnTerraformed;
    }

    public void LoadGame(Game game)
    {
        foreach (KeyValuePair<StaticString, Population> entry in this.PopulationsByAffinity)
        {
            PopulationPlanet populationPlanet = entry.Value as PopulationPlanet;
            Game.AssertNotNull(populationPlanet);
            populationPlanet.LoadGame(game);
        }
    }

    /// <summary>
    /// Detaches from any previous star system first. For the Outpost, Colony and Ghost states,
    /// Planet is then pointed at this object; a Lost or other state leaves Planet's pointers as
    /// they are. Only when addAsChild is true does the planet join the new star system and trigger
    /// a refresh. The state-changed event is always subscribed for a non-null system, and the
    /// guardian check runs at once.
    /// </summary>
    public void Bind(ColonizedStarSystem colonizedStarSystem, bool addAsChild = true)
    {
        this.Unbind();
        this.ColonizedStarSystem = colonizedStarSystem;
        if (this.ColonizedStarSystem != null && this.ColonizedStarSystem.State != StarSystemState.Lost)
        {
            switch (this.ColonizedStarSystem.State)
            {
                case StarSystemState.Outpost:
                case StarSystemState.Colony:
                    this.Planet.SetColonizedPlanet(this);
                    break;

                case StarSystemState.Ghost:
                    this.Planet.SetGhostColonizedPlanet(this);
                    break;
            }
        }
        if (colonizedStarSystem != null)
        {
            if (addAsChild)
            {
                colonizedStarSystem.AddChild(this);
                colonizedStarSystem.Refresh(false);
            }
            colonizedStarSystem.OnStarSystemStateChanged += this.ColonizedStarSystem_OnStarSystemStateChanged;
            this.CheckForNewGuardianPopulation();
        }
    }

    /// <summary>
    /// Removes this planet from the star system's children and its state event, and refreshes the
    /// system unless it is destroyed. Planet's colonized pointer is not cleared here; Decolonize
    /// does that.
    /// </summary>
    public void Unbind()
    {
        if (this.ColonizedStarSystem != null)
        {
            this.ColonizedStarSystem.OnStarSystemStateChanged -= this.ColonizedStarSystem_OnStarSystemStateChanged;
            this.ColonizedStarSystem.RemoveChild(this);
            if (!this.ColonizedStarSystem.Destroyed)
            {
                this.ColonizedStarSystem.Refresh(false);
            }
        }

        this.ColonizedStarSystem = null;
    }

    /// <summary>
    /// Unsubscribes both event handlers only when a star system is bound. The terraform handler is
    /// only removed if referencePlanet is already resolved, so the lazy Planet lookup is not
    /// triggered. Populations are disposed and cleared, while improvements and deposits are left to
    /// Dispose.
    /// </summary>
    public void Release()
    {
        if (this.ColonizedStarSystem != null)
        {
            this.ColonizedStarSystem.OnStarSystemStateChanged -= this.ColonizedStarSystem_OnStarSystemStateChanged;
            if (this.referencePlanet != null)
            {
                this.Planet.OnTerraformed -= this.Planet_OnTerraformed;
            }

            this.ColonizedStarSystem = null;
        }

        foreach (KeyValuePair<StaticString, Population> pair in this.populationsByAffinity)
        {
            if (pair.Value != null)
            {
                pair.Value.Dispose();
            }
        }
        this.populationsByAffinity.Clear();
    }

    /// <summary>
    /// Points Planet at this object by star system state, then adds the colonized status descriptor
    /// to both. If the descriptor is missing, an error is logged and the method returns after the
    /// pointer was already set. Both refreshes need a bound star system.
    /// </summary>
    public void Colonize()
    {
        switch (this.ColonizedStarSystem.State)
        {
            case StarSystemState.Outpost:
            case StarSystemState.Colony:
                this.Planet.SetColonizedPlanet(this);
                break;

            case StarSystemState.Ghost:
                this.Planet.SetGhostColonizedPlanet(this);
                break;
        }

        IDatabase<SimulationDescriptor> databaseService = Cyrotor.Unity.Framework.Databases.GetDatabase<SimulationDescriptor>(false);
        SimulationDescriptor simulationDescriptor;
        if (!databaseService.TryGetValue(ReadOnlyPlanetStatusColonized, out simulationDescriptor))
        {
            Game.LogError("Could not retrieve SimulationDescriptor '{0}'", ReadOnlyPlanetStatusColonized);
            return;
        }
        this.AddDescriptor(simulationDescriptor, false);
        this.Planet.AddDescriptor(simulationDescriptor, false);
        this.Planet.Refresh(false);
        this.ColonizedStarSystem.Refresh(false);
    }

    /// <summary>
    /// Acts only when Planet points at this object as its colonized or ghost planet; otherwise
    /// nothing changes. Both branches clear the pointer and the status descriptor on Planet, then
    /// the descriptor is removed here and both are refreshed.
    /// </summary>
    public void Decolonize()
    {
        if (this.Planet.ColonizedPlanet == this)
        {
            this.Planet.SetColonizedPlanet(null);
            this.Planet.RemoveDescriptorByName(ColonizedPlanet.ReadOnlyPlanetStatusColonized);
        }
        else if (this.Planet.GhostColonizedPlanet == this)
        {
            this.Planet.SetGhostColonizedPlanet(null);
            this.Planet.RemoveDescriptorByName(ColonizedPlanet.ReadOnlyPlanetStatusColonized);
        }
        else
        {
            return;
        }

        this.RemoveDescriptorByName(ColonizedPlanet.ReadOnlyPlanetStatusColonized);

        this.Planet.Refresh(false);
        this.ColonizedStarSystem.Refresh(false);
    }

    /// <summary>
    /// Adds the descriptors to the first deposit with the given index. The empire is refreshed if
    /// there is one, otherwise only this planet; the refresh happens even when no deposit matched.
    /// </summary>
    public void AddDesriptorsOnColonizedResourceDeposit(int resourceDepositIndex, List<SimulationDescriptor> descriptors)
    {
        for (int i = 0; i < this.colonizedResourceDeposits.Count; i++)
        {
            if (this.colonizedResourceDeposits[i].Index == resourceDepositIndex)
            {
                for (int j = 0; j < descriptors.Count; j++)
                {
                    this.colonizedResourceDeposits[i].AddDescriptor(descriptors[j], false);
                }
                break;
            }
        }
        if (this.Empire != null)
        {
            this.Empire.Refresh(false);
        }
        else
        {
            this.Refresh(false);
        }
    }

    /// <summary>
    /// Creates one colonized deposit per planet deposit without ownership descriptors; Load adds
    /// those later.
    /// </summary>
    public void CreateColonizedResourceDeposits(Planet planet)
    {
        for (int i = 0; i < planet.ResourceDeposits.Count; i++)
        {
            this.CreateColonizedResourceDeposit(planet.ResourceDeposits[i], false);
        }
    }

    /// <summary>
    /// Stores the new deposit, makes it a simulation child, and by default adds its definition's
    /// ownership descriptor to this planet.
    /// </summary>
    public ColonizedResourceDeposit CreateColonizedResourceDeposit(ResourceDeposit referenceResourceDeposit, bool addDescriptor = true)
    {
        ColonizedResourceDeposit colonizedResourceDeposit = new ColonizedResourceDeposit(this, referenceResourceDeposit);
        this.colonizedResourceDeposits.Add(colonizedResourceDeposit);
        this.AddChild(colonizedResourceDeposit);

        if (addDescriptor)
        {
            SimulationDescriptor simulationDescriptor = referenceResourceDeposit.Definition.DepositOwnershipDescriptor;
            this.AddDescriptor(simulationDescriptor, false);
        }
        return colonizedResourceDeposit;
    }

    /// <summary>
    /// Matches by Index and removes only the first match, its child link and its ownership
    /// descriptor. The loop breaks right after removing, so the list change does not disturb
    /// iteration.
    /// </summary>
    public void RemoveColonizedResourceDeposit(ResourceDeposit referenceResourceDeposit)
    {
        for (int i = 0; i < this.colonizedResourceDeposits.Count; i++)
        {
            ColonizedResourceDeposit colonizedResourceDeposit = this.ColonizedResourceDeposits[i];
            if (referenceResourceDeposit.Index == colonizedResourceDeposit.Index)
            {
                this.colonizedResourceDeposits.Remove(colonizedResourceDeposit);
                this.RemoveChild(colonizedResourceDeposit);

                SimulationDescriptor simulationDescriptor = colonizedResourceDeposit.Definition.DepositOwnershipDescriptor;
                this.RemoveDescriptor(simulationDescriptor);
                break;
            }
        }
    }

    #endregion

    #region IGalaxyEntityMappingOverride Members

    /// <summary>
    /// Always reports that there is no mapping override, with an empty name.
    /// </summary>
    public bool TryResolve(out string mappingName)
    {
        mappingName = string.Empty;
        return false;
    }

    #endregion

    #region IMappingInterpreterContextResolver Members

    /// <summary>
    /// Always reports that there is no interpreter context, with a null context.
    /// </summary>
    public bool TryResolve(out InterpreterContext context)
    {
        context = null;
        return false;
    }

    #endregion

    #region Overrides Methods
    /// <summary>
    /// After the own base value is set, a propagated property that exists on both objects is copied
    /// to Planet. This object is refreshed so its computed value is current, and that value becomes
    /// Planet's base value. Example: a base of 4 with modifiers adding 1 sets Planet's base to 5.
    /// Both objects are refreshed afterwards.
    /// </summary>
    public override void SetPropertyBaseValue(StaticString propertyName, float value)
    {
        base.SetPropertyBaseValue(propertyName, value);
        Game.Assert(ColonizedPlanet.PropagatedPlanetProperties != null);
        if (ColonizedPlanet.PropagatedPlanetProperties.Contains(propertyName))
        {
            SimulationObjectWrapper simulationObjectWrapper = this as SimulationObjectWrapper;
            SimulationObjectWrapper simulationObjectWrapper2 = this.Planet as SimulationObjectWrapper; 
            // The property is mirrored only when both this object and Planet have it; otherwise
            // only the local base value changes.
            if (!simulationObjectWrapper.HasProperty(propertyName) || !simulationObjectWrapper2.HasProperty(propertyName))
            {
                return;
            }
            simulationObjectWrapper.Refresh(false);
            simulationObjectWrapper2.SetPropertyBaseValue(propertyName, simulationObjectWrapper.GetPropertyValue(propertyName));
            simulationObjectWrapper.Refresh(false);
            simulationObjectWrapper2.Refresh(false);
        }
    }

    /// <summary>
    /// The descriptor is applied here first, then mirrored to Planet when its name is in the
    /// propagated list. That needs a resolvable Planet; the same holds for the add and remove
    /// overrides below.
    /// </summary>
    public override void SwapDescriptor(SimulationDescriptor descriptor)
    {
        base.SwapDescriptor(descriptor);
        Game.Assert(ColonizedPlanet.PropagatedPlanetDescriptors != null);
        if (ColonizedPlanet.PropagatedPlanetDescriptors.Contains(descriptor.Name))
        {
            this.Planet.SwapDescriptor(descriptor);
        }
    }

    /// <summary>
    /// Also runs during BuildSimulationObject and Colonize, so the class and status descriptors
    /// reach Planet too when their names are in the propagated list.
    /// </summary>
    public override void AddDescriptor(SimulationDescriptor descriptor, bool silent = false)
    {
        base.AddDescriptor(descriptor, silent);
        Game.Assert(ColonizedPlanet.PropagatedPlanetDescriptors != null);
        if (ColonizedPlanet.PropagatedPlanetDescriptors.Contains(descriptor.Name))
        {
            this.Planet.AddDescriptor(descriptor, silent);
        }
    }

    public override void RemoveDescriptor(SimulationDescriptor descriptor)
    {
        base.RemoveDescriptor(descriptor);
        Game.Assert(ColonizedPlanet.PropagatedPlanetDescriptors != null);
        if (ColonizedPlanet.PropagatedPlanetDescriptors.Contains(descriptor.Name))
        {
            this.Planet.RemoveDescriptor(descriptor);
        }
    }

    public override void RemoveDescriptorByName(StaticString descriptorName)
    {
        base.RemoveDescriptorByName(descriptorName);
        Game.Assert(ColonizedPlanet.PropagatedPlanetDescriptors != null);
        if (ColonizedPlanet.PropagatedPlanetDescriptors.Contains(descriptorName))
        {
            this.Planet.RemoveDescriptorByName(descriptorName);
        }
    }

    /// <summary>
    /// When Empire is set, the star system Node is read as well. Without a bound star system the
    /// fallback text is returned.
    /// </summary>
    public override string ToString()
    {
        if (this.Empire != null)
        {
            return string.Concat(new object[] { this.Empire + "'s colonized planet #", this.Orbit, " on ", this.ColonizedStarSystem.Node.ToString() });
        }
        return "ColonizedPlanet (not loaded)";
    }
    #endregion

    #region SimulationObjectWrapper methods
    /// <summary>
    /// The guardian check runs before the counts are cached, so the cached values are read after
    /// any transfer the check made.
    /// </summary>
    protected override void OnRefreshed()
    {
        base.OnRefreshed();

        this.CheckForNewGuardianPopulation();

        this.CachedPopulationCount = Mathf.RoundToInt(this.GetPropertyValue(SimulationProperties.Planet.Population));
        this.CachedMaxPopulation = Mathf.RoundToInt(this.GetPropertyValue(SimulationProperties.Planet.MaximumPopulation));
    }

    /// <summary>
    /// Returns at once if the object is already disposed. When disposing, each improvement's
    /// Context is cleared before the improvement is disposed, and populations and deposits are
    /// disposed and cleared. The improvement list is cleared in both modes. Event subscriptions are
    /// not touched here; Release removes them.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (this.disposed)
        {
            return;
        }

        if (disposing)
        {
            // remove references from improvements
            for (int i = 0; i < this.planetImprovements.Count; i++)
            {
                this.planetImprovements[i].Context = null;
                this.planetImprovements[i].Dispose();
            }

            // remove references from populations
            foreach (var population in this.populationsByAffinity.Values)
            {
                population.Dispose();
            }
            this.populationsByAffinity.Clear();

            // remove references from resource deposits
            for (int i = 0; i < this.colonizedResourceDeposits.Count; i++)
            {
                this.colonizedResourceDeposits[i].Dispose();
            }
            this.colonizedResourceDeposits.Clear();
        }

        this.planetImprovements.Clear();

        base.Dispose(disposing);
    }
    #endregion

    #region Private methods
    /// <summary>
    /// Starts from a full copy of the planet's simulation object, then applies the colonized class
    /// descriptor and does a full refresh. The copied raw yield base values are what
    /// PatchSimulationValueDuplication resets for old saves.
    /// </summary>
    void BuildSimulationObject(Planet referencePlanet)
    {
        base.SimulationObject.Copy(referencePlanet.SimulationObject);
        IDatabase<SimulationDescriptor> descriptorDatabase = Databases.GetDatabase<SimulationDescriptor>(false);
        Game.AssertNotNull(descriptorDatabase);
        SimulationDescriptor descriptor = descriptorDatabase.GetValue(ReadOnlyDefaultClass);
        Game.AssertNotNull(descriptor);
        this.AddDescriptor(descriptor, false);
        this.Refresh(true);
    }

    /// <summary>
    /// Applies the terraforming definition to this colonized planet. The empire is refreshed if one
    /// is bound; otherwise nothing is refreshed here.
    /// </summary>
    void Planet_OnTerraformed(object sender, PlanetTerraformationEventArgs e)
    {
        PlanetTerraformationDefinition terraformationDefinition = e.PlanetTerraformationDefinition;
        terraformationDefinition.Apply(this);

        if (this.Empire != null)
        {
            this.Empire.Refresh(false);
        }
    }

    /// <summary>
    /// Only a change to the Colony state runs the guardian check; other states are ignored.
    /// </summary>
    void ColonizedStarSystem_OnStarSystemStateChanged(object sender, StarSystemStateChangedEventArgs e)
    {
        if (e.State == StarSystemState.Colony)
        {
            this.CheckForNewGuardianPopulation();
        }
        return;
    }
    #endregion
}
