using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Serialization;
using Cyrotor.Unity;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Xml;
using Cyrotor.Utilities;

#pragma warning disable 612, 618, 109

/// <summary>
/// Manages the lifecycle of <see cref="PopulationDefinition"/> and its appliance on the gameplay.
/// 
/// Clone a population definition unless it is a standard one.
/// 
/// Replace the special traits by real traits in the clone.
/// 
/// Save the custom population definition for persistence.
/// 
/// Removed unused traits from population (obsolete traits from older version).
/// 
/// Replaced loaded custom population definitions persisted in current saving.
/// </summary>
[SerializationVersion(1)]
public class PopulationsManager : GameAncillary, IPopulationsManagementService, IDumpable
{
    /// <summary>
    /// The registry key for the population boost duration (number of turns)
    /// </summary>
    public static readonly StaticString PopulationBoostDurationRegistryKey = 
        "Gameplay/Empire/Agencies/DepartmentOfTheInterior/PopulationBoostDuration";
    #region Fields

    /// <summary>
    /// The list of populations as it is saved in the savegame files.
    /// </summary>
    private List<PopulationDefinition> savedPopulations = new List<PopulationDefinition>();

    /// <summary>
    /// Original populations definitions found in databases of the gui template
    /// </summary>
    private Dictionary<StaticString, PopulationDefinition> originalPopulations = new Dictionary<StaticString, PopulationDefinition>();

    /// <summary>
    /// Cache of the trait references used to build the traits of a population.
    /// </summary>
    private List<XmlNamedReference> traitsReferenceCache = new List<XmlNamedReference>();

    /// <summary>
    /// Maps a population name to the luxury resource picked for its growth boost. It is saved with
    /// the game, so LoadGame only fills in names that are not in it yet.
    /// </summary>
    private Dictionary<StaticString, StaticString> luxuryResourceByPopulationName = new Dictionary<StaticString, StaticString>();

    /// <summary>
    /// <see cref="IDatabase"/>
    /// </summary>
    private IDatabase<PopulationDefinition> populationsDatabase;

    /// <summary>
    /// <see cref="WeakReference"/> on <see cref="IEndTurnService"/>
    /// </summary>
    private Cyrotor.WeakReference<IEndTurnService> endTurnService;

    /// <summary>
    /// True when populations are loaded.
    /// </summary>
    private bool hasLoadedPopulation;

    /// <summary>
    /// Reference on active population boosts
    /// </summary>
    private List<PopulationBoost> populationBoosts = new List<PopulationBoost>();

    /// <summary>
    /// Indicates if it is a shutdown sequence. It is received with Unity's callback OnApplicationQuit
    /// </summary>
    private bool applicationQuit;

    /// <summary>
    /// Manage the unique ids of equality populations
    /// </summary>
    private bool[] uniqueIdsPool;

    #endregion Fields

    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="PopulationsManager"/> class.
    /// </summary>
    public PopulationsManager()
    {
    }

    #endregion Constructors
    #region Methods

    /// <summary>
    /// A non standard clone is always saved for persistance in savegame. The modified clone is used for it.
    /// </summary>
    public PopulationDefinition UniquifyPopulation(PopulationDefinition population)
    {
        // A negative id means the population has no icon slot reserved. ProvideUniqueId is always
        // given this value as its starting slot.
        int index = population.UniquePopulationId;

        // A standard population with no reserved slot is shared as it is and is never cloned or
        // saved.
        if (population.IsStandard && index <= -1)
        {
            return population;
        }

        // Looking the clone up by name means repeated calls for the same population return the
        // same saved instance and do not reserve a second id.
        for (int i = 0; i < this.savedPopulations.Count; i++)
        {
            if (this.savedPopulations[i].Name == population.Name)
            {
                return this.savedPopulations[i];
            }
        }

        PopulationDefinition clone = population.Clone();

        // The id comes from a pool of slots, probing forward from the current one. If the slot is
        // taken, the next free slot is used, wrapping around. For example, with 12 slots where 3
        // and 4 are taken, an input of 3 gives 5.
        int uniqueId = this.ProvideUniqueId(index);

        if (index != uniqueId)
        {
            clone.UniquePopulationId = uniqueId;
        }

        // The count traits are external and their TraitDefinition have to created with a matching string
        // reference (in this population instance traits).
        this.traitsReferenceCache.Clear();
        // The count trait name carries the clone's id, so every clone gets its own count trait.
        // The clone's id must be settled before this line.
        StaticString countPopulationTraitName =
            string.Format(PopulationModifiersTrait.CountPopulationModifiersTraitName, clone.UniquePopulationId);
        this.traitsReferenceCache.Add(new XmlNamedReference(countPopulationTraitName));
        for (int i = 0; i < clone.Traits.Length; i++)
        {
            // Any count trait already on the population is left out, so only the one built above
            // for this id is kept.
            if (clone.Traits[i].SubCategory != PopulationModifiersTrait.SubCategoryCount)
            {
                this.traitsReferenceCache.Add(new XmlNamedReference(clone.Traits[i].Name));
            }
        }

        // The traits are saved as named references only, and the real definitions are resolved
        // from these names.
        clone.XmlSerializableTraits = this.traitsReferenceCache.ToArray();

        // Clones are persisted in the save through SerializeElements, and DoLoadPopulations swaps
        // them into the database.
        this.savedPopulations.Add(clone);

        return clone;
    }

    public void LoadPopulations()
    {
        if (this.hasLoadedPopulation == false)
        {
            DoLoadPopulations();
        }
    }

    #endregion Methods
    /// <summary>
    /// The pool size is the number of consecutive "PopulationIconsOverride" GUI elements, counted
    /// from 0 until the first one that is missing. So there is one unique id per override icon.
    /// </summary>
    private void InitializeUniqueIdPool()
    {
        if (this.uniqueIdsPool == null)
        {
            Cyrotor.Unity.Gui.GuiElement guiElement = null;
            int overrideIconCount = 0;
            do
            {
                guiElement = Gui.GetGuiElement("PopulationIconsOverride" + overrideIconCount);
                if (guiElement != null)
                {
                    overrideIconCount++;
                }
            }
            while (guiElement != null);

            // At least 12 override icons are expected. The pool is sized on the first call only,
            // and later calls just clear every reservation.
            Gui.Assert(overrideIconCount >= 12);
            this.uniqueIdsPool = new bool[overrideIconCount];
        }
        Array.Clear(this.uniqueIdsPool, 0, this.uniqueIdsPool.Length);
    }
    /// <summary>
    /// Returns the first free slot at or after the input, wrapping around, and marks it as used. If
    /// the input is outside the pool, it is returned unchanged and nothing is reserved.
    /// </summary>
    private int ProvideUniqueId(int input)
    {
        int index = input;
        Gui.Assert(input < this.uniqueIdsPool.Length);
        if (input >= 0 && input < this.uniqueIdsPool.Length)
        {
            // The probe stops after one full cycle back to the input. When every slot is taken,
            // the input slot itself is returned and shared.
            for (bool isBeforeFullCycle = true; isBeforeFullCycle && this.uniqueIdsPool[index]; isBeforeFullCycle = (input != index))
            {
                index = (index + 1) % this.uniqueIdsPool.Length;
            }
            this.uniqueIdsPool[index] = true;
        }
        return index;
    }
    /// <summary>
    /// Removes custom population definitions from current gameplay.
    /// </summary>
    private void ReleasePopulations()
    {
        // During application shutdown the database is not restored.
        if (false == this.applicationQuit && this.hasLoadedPopulation)
        {
            UnloadPopulations();
        }
    }
    /// <summary>
    /// Imports custom population definitions from saving file to current gameplay.
    /// </summary>
    private void DoLoadPopulations()
    {
        if (this.hasLoadedPopulation)
        {
            return;
        }

        // The flag is set before the loop, so a repeated call does nothing even if this pass skips
        // every population.
        this.hasLoadedPopulation = true;

        // For each saved population
        for (int index = this.savedPopulations.Count - 1; index >= 0; index--)
        {
            // The list is walked backwards because standard entries are removed from it inside the
            // loop.
            PopulationDefinition savedPopulation = this.savedPopulations[index];

            // Replaces exists custom populations from databases by those loaded from a file.
            PopulationDefinition existingPopulation = null;
            if (this.populationsDatabase.TryGetValue(savedPopulation.Name, out existingPopulation))
            {
                // A saved copy of a standard population with the same id adds nothing, so it is
                // dropped instead of replacing the database entry.
                if (existingPopulation.IsStandard && existingPopulation.UniquePopulationId == savedPopulation.UniquePopulationId)
                {
                    this.savedPopulations.Remove(savedPopulation);

                    global::Game.LogWarning("PopulationManager skipped saved population '{0}' as it is a standard population", existingPopulation.Name);

                    continue;
                }

                // The database version is remembered so that UnloadPopulations can put it back.
                this.originalPopulations[savedPopulation.Name] = existingPopulation;
            }

            // Traits that no longer exist are removed from the saved definition before it goes
            // into the database.
            savedPopulation.RemoveMissingTraitsAndFixOrder();

            // Invalidate definitions
            this.populationsDatabase.Touch(savedPopulation);
        }
        Gui.GuiWrapperProviderService.RefreshGuiPopulationDefinitions();
    }
    /// <summary>
    /// Restores populations in databases of the gui template
    /// </summary>
    private void UnloadPopulations()
    {
        if (this.hasLoadedPopulation == true)
        {
            for (int index = 0; index < this.savedPopulations.Count; index++)
            {
                PopulationDefinition saved = this.savedPopulations[index];

                // If an original version of the custom population exists, it is restored.
                PopulationDefinition populationDefinition = null;
                // Names that replaced an existing database entry get the original definition back.
                // Names that had none are removed.
                if (this.originalPopulations.TryGetValue(saved.Name, out populationDefinition))
                {
                    this.populationsDatabase.Touch(populationDefinition);
                    this.originalPopulations.Remove(saved.Name);
                    continue;
                }

                // As the population is a custom version, it is removed
                this.populationsDatabase.Remove(saved);
            }
            Gui.GuiWrapperProviderService.RefreshGuiPopulationDefinitions();
            this.hasLoadedPopulation = false;
            // All id reservations are cleared, because the custom populations that held them have
            // left the database.
            this.InitializeUniqueIdPool();
        }
    }

    /// <summary>
    /// <see cref="IDumpable"/>
    /// </summary>
    public void DumpAsText(StringBuilder content, string indent = "")
    {
    }

    /// <summary>
    /// <see cref="IDumpable"/>
    /// </summary>
    public byte[] DumpAsBytes()
    {
        return new byte[0];
    }

    /// <summary>
    /// <see cref="GameAncillary"/>
    /// </summary>
    public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeAttributes(serializer, versionProvider);
    }

    /// <summary>
    /// <see cref="GameAncillary"/>
    /// </summary>
    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);
        // The luxury assignments and the active boosts are part of every save version.
        this.luxuryResourceByPopulationName = serializer.SerializeElement("LuxuryResourceByPopulationName", this.luxuryResourceByPopulationName);
        this.populationBoosts = serializer.SerializeElement("PopulationBoosts", this.populationBoosts);

        uint saveVersion = versionProvider.GetVersionNumber();
        // Custom populations are only read from version 1 saves onward. Older saves keep an empty
        // list.
        if (saveVersion >= 1U)
        {
            this.savedPopulations = serializer.SerializeElement("SavedPopulations", this.savedPopulations);
        }
    }

    /// <summary>
    /// <see cref="GameAncillary"/>
    /// </summary>
    public override IEnumerator BindServices(IServiceContainer serviceContainer)
    {
        yield return base.BindServices(serviceContainer);
        this.endTurnService = Services.GetServiceWeakRef<IEndTurnService>();
        this.endTurnService.Target.GameClientStateChange += this.EndTurnService_GameClientStateChange;
        this.populationsDatabase = Databases.GetDatabase<PopulationDefinition>(false);
        global::Game.AssertNotNull(this.populationsDatabase);
        // Sizing the pool here means ProvideUniqueId never sees a null pool once services are
        // bound.
        this.InitializeUniqueIdPool();
        serviceContainer.AddService<IPopulationsManagementService>(this);
    }

    /// <summary>
    /// <see cref="GameAncillary"/>
    /// </summary>
    public override void UnbindServices(IServiceContainer serviceContainer)
    {
        if (this.endTurnService != null && this.endTurnService.IsAlive)
        {
            this.endTurnService.Target.GameClientStateChange -= this.EndTurnService_GameClientStateChange;
            this.endTurnService = null;
        }
        serviceContainer.RemoveService<IPopulationsManagementService>();
        base.UnbindServices(serviceContainer);
    }

    /// <summary>
    /// <see cref="GameAncillary"/>
    /// </summary>
    public override IEnumerator LoadGame(Game game)
    {
        yield return base.LoadGame(game);

        // The random generator is seeded from the galaxy seed, so the same galaxy and the same
        // database order always give the same luxury assignment.
        Cyrotor.Utilities.Random random = new Cyrotor.Utilities.Random((int)game.Galaxy.Seed);
        List<string> populationResourceNames = new List<string>();
        List<string> candidateResourceNames = new List<string>();

        foreach (PopulationDefinition populationDefinition in this.populationsDatabase.GetValues())
        {
            // Assignments already in the save are kept. Only populations added since then get a
            // resource.
            if (this.luxuryResourceByPopulationName.ContainsKey(populationDefinition.Name))
            {
                // population has already known luxury ressource
                continue;
            }

            global::Game.AssertNotNull(populationDefinition.GrowthBoostLuxuryOptions);
            populationResourceNames.Clear();
            candidateResourceNames.Clear();

            // Find all luxury resource on galaxy associated with a population affinity
            for (int i = 0; i < populationDefinition.GrowthBoostLuxuryOptions.Length; i++)
            {
                if (game.Galaxy.IsLuxuryExistent(populationDefinition.GrowthBoostLuxuryOptions[i]))
                {
                    populationResourceNames.Add(populationDefinition.GrowthBoostLuxuryOptions[i]);
                }
            }

            // A population whose luxury options are all absent from this galaxy gets no entry, so
            // GetPopulationLuxury returns null for it.
            if (populationResourceNames.Count == 0)
            {
                Data.LogError("Could not find a Luxury resource for {0}", populationDefinition.Name);
                continue;
            }

            // store population resource names into candidate resource list
            candidateResourceNames.AddRange(populationResourceNames);

            // Eliminate already used luxury resources
            foreach (KeyValuePair<StaticString, StaticString> knowLuxuryResource in this.luxuryResourceByPopulationName)
            {
                // Each resource already used by another population takes one copy out of the
                // candidates. If no copy is left, the full option list is added again. This
                // weights the draw toward the resources that are used least.
                if (populationResourceNames.Contains(knowLuxuryResource.Value))
                {
                    // luxury resource has already assigned to a population
                    if (candidateResourceNames.Contains(knowLuxuryResource.Value))
                    {
                        // remove it from candidate resource list
                        candidateResourceNames.Remove(knowLuxuryResource.Value);
                    }
                    else
                    {
                        // add all the population resource names to the candidate resource list again
                        candidateResourceNames.AddRange(populationResourceNames);
                    }
                }
            }

            // If all the luxury ressources are already used. then uses all the ressources.
            if (candidateResourceNames.Count == 0)
            {
                // When every option is already taken, the draw falls back to the plain option
                // list, so several populations can share a resource.
                candidateResourceNames.AddRange(populationResourceNames);
            }

            StaticString randomResourceName =  candidateResourceNames[random.Next(candidateResourceNames.Count)];

            this.luxuryResourceByPopulationName[populationDefinition.Name] = randomResourceName;

            global::Game.Log("[Population] {0}: {1}", populationDefinition.Name, randomResourceName);
        }
    }

    /// <summary>
    /// <see cref="IPopulationsManagementService"/>
    /// </summary>
    bool IPopulationsManagementService.CanDestroyPopulation(StaticString affinityName)
    {
        // The name must exist in the database, because the result is dereferenced without a check.
        PopulationDefinition populationDefinition = this.populationsDatabase.GetValue(affinityName);

        return populationDefinition.IsInvincible == false;
    }

    bool IPopulationsManagementService.CanMovePopulation(StaticString affinityName)
    {
        PopulationDefinition populationDefinition = this.populationsDatabase.GetValue(affinityName);

        return populationDefinition.IsUnmovable == false;
    }

    /// <summary>
    /// <see cref="IPopulationsManagementService"/>
    /// </summary>
    StaticString IPopulationsManagementService.GetPopulationLuxury(StaticString populationName)
    {
        if (this.luxuryResourceByPopulationName.ContainsKey(populationName) == true)
        {
            return this.luxuryResourceByPopulationName[populationName];
        }

        // Returns null for populations that got no luxury in LoadGame.
        return null;
    }

    /// <summary>
    /// <see cref="IPopulationsManagementService"/>
    /// </summary>
    IEnumerable<StaticString> IPopulationsManagementService.FindPopulationFromLuxury(StaticString luxury)
    {
        foreach (KeyValuePair<StaticString, StaticString> kvp in this.luxuryResourceByPopulationName)
        {
            if (luxury == kvp.Value)
            {
                yield return kvp.Key;
            }
        }
    }

    /// <summary>
    /// <see cref="IPopulationsManagementService"/>
    /// </summary>
    PopulationBoost IPopulationsManagementService.GetPopulationBoost(Empire empire, StaticString populationName)
    {
        for (int i = 0; i < this.populationBoosts.Count; i++)
        {
            PopulationBoost populationBoost = this.populationBoosts[i];
            // Only the first boost that matches the empire and the population is returned.
            if (populationBoost.EmpireIndex == empire.Index && populationBoost.PopulationName == populationName)
            {
                return populationBoost;
            }
        }

        return null;
    }

    /// <summary>
    /// <see cref="IPopulationsManagementService"/>
    /// </summary>
    ResourceStock IPopulationsManagementService.GetPopulationBoostCost(Empire empire, StaticString populationName)
    {
        DepartmentOfTheInterior departmentOfTheInterior = empire.GetAgency<DepartmentOfTheInterior>();
        if (departmentOfTheInterior == null)
        {
            global::Game.LogError("Tried to apply a PopulationBoost on an empire without a DepartmentOfTheInterior. This should not happen.");
            return null;
        }

        Population population;
        if (!departmentOfTheInterior.PopulationsByAffinity.TryGetValue(populationName, out population))
        {
            global::Game.LogError("{0} does not have a population '{1}' on the empire", empire, populationName);
            return null;
        }

        int populationCount = population.Count;
        float multiplier = empire.GetPropertyValue(SimulationProperties.Empire.PopulationBoostCostMultiplier);
        // The cost scales with the population count. For example, 4 population at a multiplier of
        // 1.5 costs 6 of the population's luxury.
        float costValue = (float)populationCount * multiplier;

        global::Game.Assert(costValue >= 0f);

        // Determine the cost.
        StaticString luxury = ((IPopulationsManagementService)this).GetPopulationLuxury(populationName);
        global::Game.Assert(!StaticString.IsNullOrEmpty(luxury));

        return new ResourceStock(luxury, costValue);
    }

    /// <summary>
    /// <see cref="IPopulationsManagementService"/>
    /// </summary>
    int IPopulationsManagementService.GetPopulationBoostDuration(Empire empire)
    {
        // The registry value defaults to 10 turns and is scaled by game speed, then rounded up.
        // For example, 10 turns at a speed of 1.5 gives 15, and 7 turns at 1.5 gives 11.
        int rawDuration = Cyrotor.Unity.Runtime.Runtime.Registry.GetValue(PopulationBoostDurationRegistryKey, 10);
        float gameSpeedMultiplier = empire.GetPropertyValue(SimulationProperties.Empire.GameSpeedMultiplier);
        return (int)System.Math.Ceiling((double)(gameSpeedMultiplier * rawDuration));
    }

    /// <summary>
    /// <see cref="IPopulationsManagementService"/>
    /// </summary>
    void IPopulationsManagementService.ApplyPopulationBoost(Empire empire, StaticString populationName, int duration)
    {
        // The boost is added to the list as it is, with no check for an existing boost on the same
        // empire and population.
        PopulationBoost populationBoost = new PopulationBoost(empire.Index, populationName, duration);
        this.populationBoosts.Add(populationBoost);
    }

    /// <summary>
    /// <see cref="IPopulationsManagementService"/>
    /// </summary>
    void IPopulationsManagementService.CreateSuperPopulation(PopulationDefinition population)
    {
        for (int i = 0; i < this.savedPopulations.Count; i++)
        {
            // Only one super population is made for each base population.
            if (this.savedPopulations[i].BasePopulationName == population.Name)
            {
                // The super population already exists.
                return;
            }
        }

        // Create the super population.
        PopulationDefinition superPopulation = population.CreateSuperClone();

        // The trait references are external and their TraitDefinition have to created with a 
        // matching string reference (in this population instance traits).
        this.traitsReferenceCache.Clear();
        // The copy is made from the clone's own references, so the indexes follow the clone's
        // trait order. The replacement below relies on that order matching the order of
        // population.Traits.
        this.traitsReferenceCache.AddRange(superPopulation.XmlSerializableTraits);

        for (int i = 0; i < population.Traits.Length; i++)
        {
            // Only the first collection bonus trait is replaced with the super variant.
            if (population.Traits[i] as PopulationCollectionBonusTrait != null)
            {
                // Replace the traits with a 'super' named reference.
                this.traitsReferenceCache[i] = new XmlNamedReference(PopulationDefinition.PopulationCollectionBonusTraitSuperPopulation);
                break;
            }
        }

        // The super modifiers trait is appended after all the existing references.
        this.traitsReferenceCache.Add(new XmlNamedReference(PopulationDefinition.PopulationModifiersTraitSuperPopulation));

        superPopulation.XmlSerializableTraits = this.traitsReferenceCache.ToArray();
        this.savedPopulations.Add(superPopulation);
    }

    /// <summary>
    /// Notifies this service that the application has or is quitting.
    /// </summary>
    protected void OnApplicationQuit()
    {
        this.applicationQuit = true;
    }

    /// <summary>
    /// Called when the <see cref="GameAncillary"/> is being released.
    /// </summary>
    protected override void Releasing()
    {
        // Custom populations are restored before the database reference is dropped, because
        // ReleasePopulations uses it.
        this.ReleasePopulations();
        this.populationBoosts.Clear();
        this.populationsDatabase = null;
        this.savedPopulations.Clear();
        this.originalPopulations.Clear();
        this.traitsReferenceCache.Clear();
        base.Releasing();
    }

    private void EndTurnService_GameClientStateChange(object sender, GameClientStateChangeEventArgs e)
    {
        if (e.GameClientStateType == typeof(GameClientState_Turn_Ended))
        {
            // The list is walked backwards because finished boosts are removed inside the loop.
            for (int i = this.populationBoosts.Count - 1; i >= 0; i--)
            {
                PopulationBoost populationBoost = this.populationBoosts[i];
                --populationBoost.RemainingTurns;
                // Only a count of exactly 0 ends a boost, so a boost that starts at 0 or below
                // keeps going and is never removed here.
                if (populationBoost.RemainingTurns == 0)
                {
                    // notify population affinity boost is ended
                    populationBoost.RemoveEffects();
                    // The boost's effects are removed before the end event is sent to the boost's
                    // empire.
                    this.populationBoosts.RemoveAt(i);
                    IEventService eventService = Services.GetService<IEventService>();
                    global::Game.AssertNotNull(eventService);
                    eventService.Notify(new EventPopulationBoostEnded(this.Game.Empires[populationBoost.EmpireIndex], populationBoost.PopulationName));
                }
            }
        }
    }
}
