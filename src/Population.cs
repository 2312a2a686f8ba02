/*
 * Wraps a population's simulation object and ties it into the simulation tree. The constructor
 * names the object after the affinity, adds the derived class's descriptor and can attach it to
 * its parent. Bind and Load keep ParentObject and the parent's child list in step, and Dispose
 * undoes that link and disposes the aspirations. Major, custom-affinity, guardian and
 * event-modifier status live as descriptors on the object, while count and flags are read back
 * from its properties. Active aspirations sit in one list, each definition at most once, and are
 * reloaded against the population after loading.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

/// <summary>
/// A population of one affinity, living under an empire, a star system or a planet; its count and
/// growth are properties of its simulation object, which is a child of its parent's.
/// </summary>
public abstract class Population : SimulationObjectWrapper
{
	/// <summary>
	/// SetAsMajorPopulation keeps at most one of this pair on the object; IsMajorPopulation tests
	/// only for the first.
	/// </summary>
	public static readonly StaticString MajorPopulationDescriptor = new StaticString("MajorPopulation");

	public static readonly StaticString NonMajorPopulationDescriptor = new StaticString("NonMajorPopulation");

	public static readonly StaticString CustomAffinityDescriptor = new StaticString("CustomAffinity");

	public static readonly StaticString ParasitingPopulationTag = new StaticString("ParasitingPopulation");

	/// <summary>
	/// ClearActivePopulationEventModifiers removes every descriptor of this type in one call.
	/// </summary>
	public static readonly StaticString PopulationEventModifierDescriptorType = new StaticString("PopulationEventModifier");

	/// <summary>
	/// Set by Dispose so that later calls return early.
	/// </summary>
	protected bool disposed;

	/// <summary>
	/// Holds each aspiration definition at most once, because AddActiveAspiration checks by
	/// reference before adding.
	/// </summary>
	private readonly List<PopulationActiveAspiration> activeAspirations = new List<PopulationActiveAspiration>();

	/// <summary>
	/// Cached planet property name, built by ComputePlanetScore on first use while still null.
	/// </summary>
	private StaticString planetScoreProperty;

	protected Population()
	{
	}

	protected Population(SimulationObjectWrapper parentObject, PopulationDefinition populationDefinition, bool doBind)
	{
		// Affinity must be set before CreateSimulationObject, which names the object after it; a
		// null definition gives an empty affinity.
		this.PopulationDefinition = populationDefinition;
		this.Affinity = (populationDefinition != null) ? populationDefinition.Name : StaticString.Empty;
		this.CreateSimulationObject();
		// DefaultSimulationClass is virtual, so the derived type's value decides which class
		// descriptor is added here.
		this.BuildSimulationObject(parentObject, populationDefinition, doBind);
	}

	public virtual StaticString DefaultSimulationClass
	{
		get
		{
			return StaticString.Empty;
		}
	}

	public PopulationDefinition PopulationDefinition { get; private set; }

	public StaticString Affinity { get; private set; }

	public string AffinityName
	{
		get
		{
			return this.Affinity.ToString();
		}
	}

	public SimulationObjectWrapper ParentObject { get; private set; }

	// A star system's population counts the units of its affinity on the system's planets.
	public int Count
	{
		get
		{
			ColonizedStarSystem starSystem = this.ParentObject as ColonizedStarSystem;
			// Summing over planets: a system whose planets hold 3 and 2 of this affinity gives 5,
			// and a planet without the affinity adds 0.
			if (this is PopulationStarSystem && starSystem != null)
			{
				int count = 0;
				foreach (ColonizedPlanet planet in starSystem.PlanetsColonized)
				{
					Population population = planet.GetPopulationByAffinity(this.Affinity);
					count += (population != null) ? population.Count : 0;
				}
				return count;
			}
			// The cast truncates the property value, so 4.7 reads as 4.
			return (int)this.GetPropertyValue(SimulationProperties.Population.PopulationCount);
		}
	}

	public bool Disposed
	{
		get
		{
			return this.disposed;
		}
	}

	public bool IsUnmovable
	{
		get
		{
			return this.PopulationDefinition != null && this.PopulationDefinition.IsUnmovable;
		}
	}

	public bool IsMajorPopulation
	{
		get
		{
			return this.SimulationObject != null && this.SimulationObject.GetDescriptorByName(Population.MajorPopulationDescriptor) != null;
		}
	}

	public bool CanBeBoosted
	{
		get
		{
			// Any positive property value allows boosting; zero or below does not.
			return this.GetPropertyValue(SimulationProperties.Population.CanBeBoosted) > 0f;
		}
	}

	public bool CanMigrate
	{
		get
		{
			// The flag is inverted: a CannotMigrate value of 0 or less means the population may
			// migrate.
			return this.GetPropertyValue(SimulationProperties.Population.CannotMigrate) <= 0f;
		}
	}

	public bool IsAssimilated { get; private set; }

	public IList<PopulationActiveAspiration> ActiveAspirations
	{
		get
		{
			// Each call returns a new read-only wrapper, which still reflects later changes to the
			// list.
			return this.activeAspirations.AsReadOnly();
		}
	}

	// The largest populations come first; equal counts keep the owner's order.
	public static List<Population> GetPopulationsSortedByCount(IPopulationOwner<Population> populationOwner)
	{
		// A null owner throws here.
		List<Population> populations = new List<Population>(populationOwner.PopulationsByAffinity.Values);
		List<Population> sorted = new List<Population>(populations.Count);
		for (int index = 0; index < populations.Count; index++)
		{
			int position = sorted.Count;
			// Insertion sort that walks left only past strictly smaller counts, so ties stay
			// behind earlier entries. For example, counts 2, 5, 5, 1 build [2], [5,2], [5,5,2],
			// then [5,5,2,1].
			while (position > 0 && sorted[position - 1].Count < populations[index].Count)
			{
				position--;
			}
			sorted.Insert(position, populations[index]);
		}
		return sorted;
	}

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
		// Only the affinity name is stored as an attribute; the definition is stored as a database
		// reference in SerializeElements.
		this.Affinity = serializer.SerializeAttribute<StaticString>("Affinity", this.Affinity);
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		this.PopulationDefinition = (PopulationDefinition)serializer.SerializeElement("PopulationReference", new DatabaseElementSerializer<PopulationDefinition>(this.PopulationDefinition, Databases.GetDatabase<PopulationDefinition>(false)));
	}

	/// <summary>
	/// Detaches from a different previous parent before attaching, and refresh asks the parent to
	/// recompute afterwards.
	/// </summary>
	public void Bind(SimulationObjectWrapper parentObject, bool refresh)
	{
		if (this.ParentObject != null && this.ParentObject != parentObject)
		{
			this.ParentObject.RemoveChild(this);
		}
		this.ParentObject = parentObject;
		if (parentObject != null)
		{
			parentObject.AddChild(this);
			if (refresh)
			{
				parentObject.Refresh(false);
			}
		}
	}

	public virtual void Load(SimulationObjectWrapper parentObject)
	{
		// Reloads aspirations against this population first, then attaches the wrapper to its
		// parent without a refresh.
		for (int index = 0; index < this.activeAspirations.Count; index++)
		{
			this.activeAspirations[index].Load(this);
		}
		this.Bind(parentObject, false);
	}

	public void AddActiveAspiration(PopulationAspirationDefinition aspiration)
	{
		// Null and already-active definitions are ignored, so repeating the call adds nothing.
		if (aspiration == null || this.HasActiveAspiration(aspiration))
		{
			return;
		}
		PopulationActiveAspiration activeAspiration = new PopulationActiveAspiration(this, aspiration);
		this.activeAspirations.Add(activeAspiration);
		// Effects are set up only after the aspiration is in the list.
		activeAspiration.InitAspirationEffects(false);
	}

	// The first aspiration of the list that this population does not pursue yet.
	public PopulationAspirationDefinition PickAvailableAspirationFromEnumerable(IEnumerable<PopulationAspirationDefinition> aspirations)
	{
		if (aspirations == null)
		{
			return null;
		}
		foreach (PopulationAspirationDefinition aspiration in aspirations)
		{
			if (aspiration != null && !this.HasActiveAspiration(aspiration))
			{
				return aspiration;
			}
		}
		return null;
	}

	public void ClearActivePopulationEventModifiers()
	{
		// Refresh makes the simulation recompute properties once the descriptors are gone.
		this.RemoveDescriptorByType(Population.PopulationEventModifierDescriptorType);
		this.Refresh(false);
	}

	public void RefreshAssimilation(Empire empire)
	{
		DepartmentOfTheInterior departmentOfTheInterior = (empire != null) ? empire.GetAgency<DepartmentOfTheInterior>() : null;
		// Without an empire or its DepartmentOfTheInterior, the population counts as not
		// assimilated.
		this.IsAssimilated = departmentOfTheInterior != null && departmentOfTheInterior.AssimilatedPopulationAffinities.Contains(this.Affinity);
		this.Refresh(false);
	}

	// A planet is scored for this population by the planet property named after the affinity.
	public void UpdatePlanetScoreFormula()
	{
		this.planetScoreProperty = new StaticString("PlanetScore" + this.Affinity);
	}

	public float ComputePlanetScore(SimulationObject planet)
	{
		if (planet == null)
		{
			return 0f;
		}
		// Builds the name on first use; it follows later Affinity changes only when
		// UpdatePlanetScoreFormula runs again.
		if (this.planetScoreProperty == null)
		{
			this.UpdatePlanetScoreFormula();
		}
		// A planet that lacks the property scores 0.
		return planet.HasProperty(this.planetScoreProperty) ? planet.GetPropertyValue(this.planetScoreProperty) : 0f;
	}

	/// <summary>
	/// Same aspiration reload as Load, but without rebinding to the parent.
	/// </summary>
	public void RefreshActiveAspirations()
	{
		for (int index = 0; index < this.activeAspirations.Count; index++)
		{
			this.activeAspirations[index].Load(this);
		}
	}

	public void CancelActiveAspirationsByType(PopulationAspirationDefinition.AspirationType type)
	{
		// Walks backward so that RemoveAt doesn't shift entries not yet visited; effects are
		// removed before the aspiration is disposed.
		for (int index = this.activeAspirations.Count - 1; index >= 0; index--)
		{
			PopulationActiveAspiration activeAspiration = this.activeAspirations[index];
			if (activeAspiration.AspirationDefinition != null && activeAspiration.AspirationDefinition.Type == type)
			{
				activeAspiration.RemoveAspirationEffects(false);
				this.activeAspirations.RemoveAt(index);
				activeAspiration.Dispose();
			}
		}
	}

	// The major population of a faction carries the MajorPopulation descriptor, the others NonMajorPopulation.
	public void SetAsMajorPopulation(bool isMajorPopulation, Faction faction)
	{
		StaticString descriptorName = isMajorPopulation ? Population.MajorPopulationDescriptor : Population.NonMajorPopulationDescriptor;
		StaticString otherDescriptorName = isMajorPopulation ? Population.NonMajorPopulationDescriptor : Population.MajorPopulationDescriptor;
		// Removing the opposite descriptor first keeps at most one of the pair; if the wanted
		// descriptor is missing from the database, neither remains.
		this.RemoveDescriptorByName(otherDescriptorName);
		SimulationDescriptor descriptor;
		IDatabase<SimulationDescriptor> database = Databases.GetDatabase<SimulationDescriptor>(false);
		if (database != null && database.TryGetValue(descriptorName, out descriptor))
		{
			this.AddDescriptor(descriptor, true);
		}
	}

	// Guardian populations follow the war status of the empire they live in with the guardians.
	public void CheckForGuardianStatus(Empire empire)
	{
		if (this.Affinity != GuardiansManager.GuardianAffinityName && this.Affinity != GuardiansManager.SuperGuardianAffinityName)
		{
			return;
		}

		IGuardiansService guardiansService = Services.GetService<IGuardiansService>();
		if (guardiansService == null || !guardiansService.IsReady)
		{
			return;
		}

		MajorEmpire majorEmpire = empire as MajorEmpire;
		// A non-major empire passes false, as does a major empire that isn't at war with the
		// guardians.
		guardiansService.UpdatePopulationDiplomacyDescriptor(this, majorEmpire != null && guardiansService.IsAtWarWithGuardians(majorEmpire));
	}

	// A population of a custom (cloned) definition carries the CustomAffinity descriptor.
	public void CheckForCustomAffinity()
	{
		// A standard or absent definition clears the descriptor, so the check can run again after
		// the definition changes.
		if (this.PopulationDefinition == null || this.PopulationDefinition.IsStandard)
		{
			this.RemoveDescriptorByName(Population.CustomAffinityDescriptor);
			return;
		}

		SimulationDescriptor descriptor;
		IDatabase<SimulationDescriptor> database = Databases.GetDatabase<SimulationDescriptor>(false);
		if (database != null && database.TryGetValue(Population.CustomAffinityDescriptor, out descriptor))
		{
			this.AddDescriptor(descriptor, true);
		}
	}

	protected virtual void CreateSimulationObject()
	{
		this.SimulationObject = new SimulationObject(new StaticString("Population" + this.Affinity));
	}

	protected virtual void BuildSimulationObject(SimulationObjectWrapper parentObject, PopulationDefinition populationDefinition, bool doBind = true)
	{
		SimulationDescriptor classDescriptor = null;
		if (!StaticString.IsNullOrEmpty(this.DefaultSimulationClass) && Databases.GetDatabase<SimulationDescriptor>().TryGetValue(this.DefaultSimulationClass, out classDescriptor))
		{
			this.AddDescriptor(classDescriptor, true);
		}
		// ParentObject is set even when doBind is false, without joining the parent's children; a
		// later Bind with the same parent then skips the removal and only adds the child.
		this.ParentObject = parentObject;
		if (doBind)
		{
			this.Bind(parentObject, false);
		}
	}

	protected virtual void ResetPrerequisiteContext(PrerequisiteContext prerequisiteContext)
	{
		// Prerequisites checked with this context start from the population's object;
		// PoliticsExperiencePrerequisite walks up its parents from there to find the empire.
		prerequisiteContext.SimulationObject = this.SimulationObject;
	}

	protected override void Dispose(bool disposing)
	{
		// A repeated disposal returns here.
		if (this.disposed)
		{
			return;
		}
		// Aspirations are disposed and the parent link is dropped only on explicit disposal;
		// disposed is set either way before the base runs.
		if (disposing)
		{
			for (int index = 0; index < this.activeAspirations.Count; index++)
			{
				this.activeAspirations[index].Dispose();
			}
			this.activeAspirations.Clear();
			if (this.ParentObject != null)
			{
				this.ParentObject.RemoveChild(this);
				this.ParentObject = null;
			}
		}
		this.disposed = true;
		base.Dispose(disposing);
	}

	private bool HasActiveAspiration(PopulationAspirationDefinition aspiration)
	{
		for (int index = 0; index < this.activeAspirations.Count; index++)
		{
			// Compares definitions by reference.
			if (this.activeAspirations[index].AspirationDefinition == aspiration)
			{
				return true;
			}
		}
		return false;
	}
}
