/*
 * Defines the data classes for things built on planets and in star systems, loaded from XML. Most
 * constructors set Category and DefaultClass from the class's own static strings, and
 * IgnoreContextTags hands the base class a single shared Tags set. Several XmlIgnore properties
 * turn serialized strings or named references into runtime objects the first time they are read
 * and keep them in private fields, so they are meaningful only after deserialization. Subclasses
 * of StarSystemImprovementDefinition add their own data and turn off fast-forwarding. The
 * population-transform class also has static helpers that gather populations by a name rule and
 * pick one of them by a heuristic.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Xml;

/// <summary>
/// Constructible built on a planet. Its category and class come from the static strings below, and
/// it reports one additional GUID to the base class.
/// </summary>
public class PlanetImprovementDefinition : IndustryConstructibleElement
{
	public static readonly string ReadOnlyCategory = "CategoryPlanetImprovement";

	public static readonly StaticString ResourceExtractorSubCategory = "PlanetImprovementResourceExtractor";

	public static readonly string ReadOnlyDefaultClass = "ClassPlanet";

	/// <summary>
	/// A single Tags instance created once and returned by IgnoreContextTags for every planet
	/// improvement.
	/// </summary>
	public static readonly Tags ReadOnlyIgnoreContextTags = new Tags(new object[] { "ClassPlanet", "ClassColonizedPlanet" });

	public PlanetImprovementDefinition()
	{
		this.Category = PlanetImprovementDefinition.ReadOnlyCategory;
		this.DefaultClass = PlanetImprovementDefinition.ReadOnlyDefaultClass;
	}

	public override Tags IgnoreContextTags
	{
		get
		{
			return PlanetImprovementDefinition.ReadOnlyIgnoreContextTags;
		}
	}

	public override int AdditionalGUIDsCount
	{
		get
		{
			return 1;
		}
	}
}
/// <summary>
/// Terraforms a planet: Apply removes every descriptor whose type is listed in RemovedTypes, then
/// adds this definition's own descriptors.
/// </summary>
public class PlanetTerraformationDefinition : IndustryConstructibleElement
{
	public static readonly string ReadOnlyCategory = "CategoryPlanetTerraformation";

	public static readonly string ReadOnlyDefaultClass = "ClassPlanet";

	public static readonly Tags ReadOnlyIgnoreContextTags = new Tags(new object[] { "ClassPlanet", "ClassColonizedPlanet" });

	/// <summary>
	/// Filled from XmlSerializableRemovedTypes the first time RemovedTypes is read. Until then it
	/// stays null.
	/// </summary>
	private StaticString[] removedTypes;

	/// <summary>
	/// Scratch list reused by GetDescriptorsToRemoveFromPlanet. It is cleared before each type so
	/// that results from one type do not carry into the next.
	/// </summary>
	private List<SimulationDescriptor> descriptorWorkingList = new List<SimulationDescriptor>();

	public PlanetTerraformationDefinition()
	{
		this.Category = PlanetTerraformationDefinition.ReadOnlyCategory;
		this.DefaultClass = PlanetTerraformationDefinition.ReadOnlyDefaultClass;
	}

	public override Tags IgnoreContextTags
	{
		get
		{
			return PlanetTerraformationDefinition.ReadOnlyIgnoreContextTags;
		}
	}

	[XmlElement("RemovedType")]
	public string[] XmlSerializableRemovedTypes
	{
		get;
		private set;
	}

	[XmlIgnore]
	public StaticString[] RemovedTypes
	{
		get
		{
			// Conversion runs only when the cache is empty and the XML supplied RemovedType
			// elements. If there were none, the getter keeps returning null and tries again on
			// each read.
			if (this.removedTypes == null && this.XmlSerializableRemovedTypes != null)
			{
				this.removedTypes = new StaticString[this.XmlSerializableRemovedTypes.Length];
				for (int i = 0; i < this.XmlSerializableRemovedTypes.Length; i++)
				{
					// Each string is turned into a StaticString by implicit conversion.
					this.removedTypes[i] = this.XmlSerializableRemovedTypes[i];
				}
			}
			return this.removedTypes;
		}
	}

	/// <summary>
	/// Returns the planet's descriptors of every removed type, without duplicates, in RemovedTypes
	/// order. For example, with RemovedTypes [A, B] and a descriptor d filed under both A and B, d
	/// appears once. RemovedTypes must be non-null, or the loop throws.
	/// </summary>
	public List<SimulationDescriptor> GetDescriptorsToRemoveFromPlanet(Planet planet)
	{
		List<SimulationDescriptor> descriptorsToRemove = new List<SimulationDescriptor>();
		for (int i = 0; i < this.RemovedTypes.Length; i++)
		{
			StaticString staticString = this.RemovedTypes[i];
			// Must be cleared here, because FillDescriptorListFromType receives the list by ref
			// and is only asked to fill it.
			this.descriptorWorkingList.Clear();
			planet.FillDescriptorListFromType(staticString, ref this.descriptorWorkingList);
			for (int j = 0; j < this.descriptorWorkingList.Count; j++)
			{
				if (!descriptorsToRemove.Contains(this.descriptorWorkingList[j]))
				{
					descriptorsToRemove.Add(this.descriptorWorkingList[j]);
				}
			}
		}
		return descriptorsToRemove;
	}

	/// <summary>
	/// Types are removed before the definition's descriptors are added, so a removal never strips a
	/// descriptor that this call adds. Refresh runs once, after all the changes.
	/// </summary>
	public void Apply(SimulationObjectWrapper target)
	{
		for (int i = 0; i < this.RemovedTypes.Length; i++)
		{
			target.RemoveDescriptorByType(this.RemovedTypes[i]);
		}
		foreach (SimulationDescriptor value in this.GetDescriptors())
		{
			target.AddDescriptor(value, false);
		}
		target.Refresh(false);
	}

	/// <summary>
	/// A missing RemovedType list is only logged. The definition still loads, and later calls that
	/// loop over RemovedTypes will hit a null array.
	/// </summary>
	public override void PostDeserialization()
	{
		base.PostDeserialization();
		if (this.RemovedTypes == null)
		{
			Data.LogError("{0} {1} has no RemovedTypes", new object[]
			{
				base.GetType(),
				this.Name
			});
		}
	}
}

/// <summary>
/// Event data describing how much of one resource was spent on a construction. The values are fixed
/// by the constructor and have private setters.
/// </summary>
public class ResourceSpentOnConstructionEventArgs : EventArgs
{
	public ResourceSpentOnConstructionEventArgs(Construction construction, StaticString resourceName, float amount)
	{
		this.Construction = construction;
		this.ResourceName = resourceName;
		this.Amount = amount;
	}

	public Construction Construction
	{
		get;
		private set;
	}

	public StaticString ResourceName
	{
		get;
		private set;
	}

	public float Amount
	{
		get;
		private set;
	}
}
/// <summary>
/// Decolonization built as a star-system improvement. It points to an EntityActionDefinition by
/// name, carries resource providers, and never fast-forwards.
/// </summary>
public class StarSystemDecolonizeImprovementDefinition : StarSystemImprovementDefinition
{
	public static readonly string ReadOnlyCategory = "CategoryStarSystemDecolonizeImprovement";

	public static readonly string ReadOnlyDefaultClass = "ClassPlanet";

	private EntityActionDefinition entityActionDefinition;

	public StarSystemDecolonizeImprovementDefinition()
	{
		this.Category = StarSystemDecolonizeImprovementDefinition.ReadOnlyCategory;
		this.DefaultClass = StarSystemDecolonizeImprovementDefinition.ReadOnlyDefaultClass;
	}

	[XmlElement("EntityActionDefinitionReference")]
	public XmlNamedReference EntityActionDefinitionReference
	{
		get;
		private set;
	}

	[XmlIgnore]
	public EntityActionDefinition EntityActionDefinition
	{
		get
		{
			// The backing field is passed by ref so the resolved instance can be kept in it
			// between reads.
			return XmlNamedReference.GetInstanceFromXmlReference<EntityActionDefinition>(this.EntityActionDefinitionReference, ref this.entityActionDefinition);
		}
	}

	[XmlElement(Type = typeof(ResourceProviderDefinition), ElementName = "Resource")]
	public ResourceProviderDefinition[] Resources
	{
		get;
		private set;
	}

	public override bool CanBeFastForwarded
	{
		get
		{
			return false;
		}
	}
}
/// <summary>
/// Base improvement for colonized star systems. It also supplies encounter entities and encounter
/// global-effect descriptors through the two encounter provider interfaces.
/// </summary>
public class StarSystemImprovementDefinition : IndustryConstructibleElement, IEncounterEntityProvider, IEncounterGlobalEffectProvider
{
	public static readonly StaticString Indestructible = "Indestructible";

	public static readonly StaticString ImmuneToBombardmentAndDecay = "ImmuneToBombardmentAndDecay";

	public static readonly StaticString Eternal = "Eternal";

	public static readonly StaticString NonTransferable = "NonTransferable";

	public static readonly StaticString NoBailiff = "NoBailiff";

	public static readonly string ReadOnlyCategory = "CategoryStarSystemImprovement";

	public static readonly string ReadOnlyCategoryUnique = "CategoryStarSystemImprovementUnique";

	public static readonly string ReadOnlyCategoryWonder = "CategoryStarSystemImprovementWonder";

	public static readonly string ReadOnlyCategoryVictoryWonder = "CategoryStarSystemImprovementVictoryWonder";

	public static readonly StaticString TradingCompanyStructureSubCategory = "SubCategoryTradingCompanyStructure";

	public static readonly string ReadOnlyDefaultClass = "ClassImprovement";

	public static readonly Tags ReadOnlyIgnoreContextTags = new Tags(new object[] { "ClassStarSystem", "ClassColonizedStarSystem" });

	/// <summary>
	/// Stays null until UniqueTags is read or set. HasUniqueTags checks the field directly, so
	/// testing it never creates an empty Tags.
	/// </summary>
	private Tags uniqueTags;

	private EncounterEntityDefinition[] encounterEntities;

	private SimulationDescriptor[] encounterGlobalEffectDescriptors;

	private SimulationDescriptor[] starSystemDescriptors;

	public StarSystemImprovementDefinition()
	{
		this.Category = StarSystemImprovementDefinition.ReadOnlyCategory;
		this.DefaultClass = StarSystemImprovementDefinition.ReadOnlyDefaultClass;
		// Set before deserialization so that an omitted AllowFastForward attribute leaves it true,
		// which agrees with the DefaultValue(true) below.
		this.AllowFastFoward = true;
	}

	public override Tags IgnoreContextTags
	{
		get
		{
			return StarSystemImprovementDefinition.ReadOnlyIgnoreContextTags;
		}
	}

	public bool HasUniqueTags
	{
		get
		{
			return this.uniqueTags != null && this.uniqueTags.Length > 0;
		}
	}

	/// <summary>
	/// False for wonders, when the XML turns fast-forward off, or when any cost is an InfiniteCost.
	/// Otherwise it is true. Several subclasses override it to a constant false.
	/// </summary>
	[XmlIgnore]
	public virtual bool CanBeFastForwarded
	{
		get
		{
			if (this.IsWonder)
			{
				return false;
			}
			if (!this.AllowFastFoward)
			{
				return false;
			}
			if (this.Costs != null)
			{
				for (int i = 0; i < this.Costs.Length; i++)
				{
					if (this.Costs[i] is InfiniteCost)
					{
						return false;
					}
				}
			}
			return true;
		}
	}

	/// <summary>
	/// XML binds by the attribute name, so renaming the property does not change the data files.
	/// </summary>
	[XmlAttribute(AttributeName = "AllowFastForward", Type = typeof(bool))]
	[DefaultValue(true)]
	public bool AllowFastFoward
	{
		get;
		private set;
	}

	public override int AdditionalGUIDsCount
	{
		get
		{
			return 1;
		}
	}

	[XmlElement("UniqueTags", typeof(Tags))]
	public Tags UniqueTags
	{
		// Creates an empty Tags the first time it is read, so callers never get null from here.
		get
		{
			if (this.uniqueTags == null)
			{
				this.uniqueTags = new Tags();
			}
			return this.uniqueTags;
		}
		set
		{
			this.uniqueTags = value;
		}
	}

	[XmlIgnore]
	public SimulationDescriptor[] EncounterGlobalEffectDescriptors
	{
		get
		{
			// Returns the cached array when one exists. Otherwise it resolves the serialized
			// references, passing the field by ref for storage.
			return this.encounterGlobalEffectDescriptors ?? SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(this.XmlSerializableEncounterGlobalEffectDescriptorReferences, ref this.encounterGlobalEffectDescriptors);
		}
	}

	[XmlElement(Type = typeof(SimulationDescriptorReference), ElementName = "EncounterGlobalEffectDescriptorReference")]
	public SimulationDescriptorReference[] XmlSerializableEncounterGlobalEffectDescriptorReferences
	{
		get;
		protected set;
	}

	[XmlIgnore]
	public EncounterEntityDefinition[] EncounterEntities
	{
		get
		{
			// Unlike EncounterGlobalEffectDescriptors, there is no null check here. Each read
			// calls the resolver with the backing field by ref and returns whatever it leaves
			// there.
			XmlNamedReference.GetInstancesFromXmlReferences<EncounterEntityDefinition>(this.XmlSerializableEncounterEntityReferences, ref this.encounterEntities);
			return this.encounterEntities;
		}
	}

	[XmlElement(Type = typeof(XmlNamedReference), ElementName = "EncounterEntityReference")]
	public XmlNamedReference[] XmlSerializableEncounterEntityReferences
	{
		get;
		private set;
	}

	[XmlElement(ElementName = "TemporaryEffect")]
	public string[] TemporaryEffects
	{
		get;
		private set;
	}

	/// <summary>
	/// Adds up the base value of SystemMoneyUpkeep across descriptors of the upkeep type only. For
	/// example, two upkeep descriptors with values 3 and 2 give 5, while the same property on a
	/// descriptor of another type is ignored. Only the first matching property in each descriptor
	/// counts.
	/// </summary>
	public float MoneyUpkeep
	{
		get
		{
			float totalMoneyUpkeep = 0f;
			StaticString systemMoneyUpkeep = SimulationProperties.StarSystem.SystemMoneyUpkeep;
			for (int i = 0; i < this.Descriptors.Length; i++)
			{
				SimulationDescriptor simulationDescriptor = this.Descriptors[i];
				// The double negation means the body runs only when the type equals the upkeep
				// descriptor type.
				if (!(simulationDescriptor.Type != GuiConstructibleElement.ReadOnlyUpkeepDescriptorType))
				{
					for (int j = 0; j < simulationDescriptor.SimulationPropertyDescriptors.Length; j++)
					{
						if (systemMoneyUpkeep.CompareHandleTo(simulationDescriptor.SimulationPropertyDescriptors[j].NameHandle) == 0)
						{
							totalMoneyUpkeep += simulationDescriptor.SimulationPropertyDescriptors[j].BaseValue;
							break;
						}
					}
				}
			}
			return totalMoneyUpkeep;
		}
	}

	public IEnumerable<EncounterEntityDefinition> GetEncounterEntities()
	{
		return this.EncounterEntities;
	}

	public IEnumerable<SimulationDescriptor> GetEncounterGlobalEffectDescriptors()
	{
		return this.EncounterGlobalEffectDescriptors;
	}

	/// <summary>
	/// Requires the base check and also that the context is a ColonizedStarSystem. The base check
	/// is evaluated first.
	/// </summary>
	public override bool IsAvailableOnContext(Empire empire, IGameEntity context)
	{
		return base.IsAvailableOnContext(empire, context) && context is ColonizedStarSystem;
	}
}
/// <summary>
/// Improvement that changes one population into another. The source and destination names are read
/// from XML, and the definition is stackable.
/// </summary>
public class StarSystemPopulationTransformImprovementDefinition : StarSystemImprovementDefinition
{
	/// <summary>
	/// Only LowestCount exists. ChoosePopulation throws for any other value.
	/// </summary>
	public enum PopulationChangeHeuristic
	{
		LowestCount
	}

	public static readonly string ReadOnlyCategory = "CategoryStarSystemPopulationTransformImprovement";

	public static readonly string ReadOnlyDefaultClass = "ClassPlanet";

	/// <summary>
	/// Keywords understood by GetPopulations. Any other name is taken as an affinity key when it
	/// starts with "Affinity", and otherwise as a population tag.
	/// </summary>
	public static readonly StaticString PopulationMajor = "Major";

	public static readonly StaticString PopulationMinor = "Minor";

	public static readonly StaticString Any = "Any";

	public static readonly StaticString None = "None";

	public static readonly string Affinity = "Affinity";

	public StarSystemPopulationTransformImprovementDefinition()
	{
		this.Category = StarSystemPopulationTransformImprovementDefinition.ReadOnlyCategory;
		this.DefaultClass = StarSystemPopulationTransformImprovementDefinition.ReadOnlyDefaultClass;
		this.Stackable = true;
		this.PopulationToTransformCount = 1;
		// These defaults match DefaultValue("None"), so an omitted attribute means no source or
		// destination. The string setters convert the value into the StaticString properties.
		this.XmlSerializablePopulationSource = StarSystemPopulationTransformImprovementDefinition.None;
		this.XmlSerializablePopulationDestination = StarSystemPopulationTransformImprovementDefinition.None;
	}

	public override bool CanBeFastForwarded
	{
		get
		{
			return false;
		}
	}

	/// <summary>
	/// Kept out of XML. It is set only through XmlSerializablePopulationSource.
	/// </summary>
	[XmlIgnore]
	public StaticString PopulationSource
	{
		get;
		private set;
	}

	[XmlIgnore]
	public StaticString PopulationDestination
	{
		get;
		private set;
	}

	[DefaultValue("None")]
	[XmlAttribute("PopulationSource")]
	public string XmlSerializablePopulationSource
	{
		get
		{
			return this.PopulationSource;
		}
		private set
		{
			this.PopulationSource = value;
		}
	}

	[XmlAttribute("PopulationSourceHeuristic")]
	[DefaultValue(PopulationChangeHeuristic.LowestCount)]
	public PopulationChangeHeuristic PopulationSourceHeuristic
	{
		get;
		private set;
	}

	[XmlAttribute("PopulationDestination")]
	[DefaultValue("None")]
	public string XmlSerializablePopulationDestination
	{
		get
		{
			return this.PopulationDestination;
		}
		private set
		{
			this.PopulationDestination = value;
		}
	}

	[DefaultValue(PopulationChangeHeuristic.LowestCount)]
	[XmlAttribute("PopulationDestinationHeuristic")]
	public PopulationChangeHeuristic PopulationDestinationHeuristic
	{
		get;
		private set;
	}

	[DefaultValue(1)]
	[XmlAttribute("PopulationToTransformCount")]
	public int PopulationToTransformCount
	{
		get;
		private set;
	}

	[DefaultValue(false)]
	[XmlAttribute("CreateIfNotAvailable")]
	public bool CreateIfNotAvailable
	{
		get;
		private set;
	}

	[XmlAttribute("IgnoreInvinciblePopulation")]
	[DefaultValue(false)]
	public bool IgnoreInvinciblePopulation
	{
		get;
		private set;
	}

	[XmlElement("Resource")]
	public ResourceProviderDefinition[] Resources
	{
		get;
		private set;
	}

	/// <summary>
	/// Iterator, so nothing runs until the result is enumerated, and each enumeration rebuilds the
	/// affinity list. The name picks the affinities. Each one is then looked up on the owner,
	/// optionally created when missing, and filtered for invincibility and emptiness.
	/// </summary>
	public static IEnumerable<Population> GetPopulations(StaticString populationName, IPopulationOwner<Population> populationOwner, Empire empire, bool ignoreEmptyPopulation = true, bool createIfNotAvailable = false, bool ignoreInvinciblePopulation = false)
	{
		List<StaticString> populationAffinities = new List<StaticString>();
		// An empty name or None yields nothing.
		if (StaticString.IsNullOrEmpty(populationName) || populationName == StarSystemPopulationTransformImprovementDefinition.None)
		{
			yield break;
		}
		// Any: every affinity the owner currently holds.
		if (populationName == StarSystemPopulationTransformImprovementDefinition.Any)
		{
			foreach (KeyValuePair<StaticString, Population> populationEntry in populationOwner.PopulationsByAffinity)
			{
				populationAffinities.Add(populationEntry.Key);
			}
		}
		else if (populationName == StarSystemPopulationTransformImprovementDefinition.PopulationMajor)
		{
			// Major: only the empire's major affinity, whether or not the owner holds it. If the
			// owner lacks it, it is skipped unless createIfNotAvailable is set.
			populationAffinities.Add((StaticString)empire.Faction.MajorPopulationAffinity.Affinity);
		}
		else if (populationName == StarSystemPopulationTransformImprovementDefinition.PopulationMinor)
		{
			// Minor: every held affinity except the major one. For example, an owner holding the
			// major affinity M plus Y and Z yields [Y, Z].
			foreach (KeyValuePair<StaticString, Population> populationEntry in populationOwner.PopulationsByAffinity)
			{
				if (populationEntry.Key != (StaticString)empire.Faction.MajorPopulationAffinity.Affinity)
				{
					populationAffinities.Add(populationEntry.Key);
				}
			}
		}
		else if (populationName.ToString().StartsWith(StarSystemPopulationTransformImprovementDefinition.Affinity))
		{
			// A name such as "AffinityX" is used directly as the affinity key.
			populationAffinities.Add(populationName);
		}
		else
		{
			// Fallback: any held population whose tags contain the name.
			foreach (KeyValuePair<StaticString, Population> populationEntry in populationOwner.PopulationsByAffinity)
			{
				if (populationEntry.Value.GetTags().Contains(populationName))
				{
					populationAffinities.Add(populationEntry.Key);
				}
			}
		}
		DepartmentOfTheInterior departmentOfTheInterior = empire.GetAgency<DepartmentOfTheInterior>();
		for (int index = 0; index < populationAffinities.Count; index++)
		{
			Population population = populationOwner.GetPopulationByAffinity(populationAffinities[index]);
			// Invincible populations are skipped unless ignoreInvinciblePopulation is true, which
			// lets them through. This check runs before creation, so it applies only to existing
			// populations.
			if ((!ignoreInvinciblePopulation) && population != null && population.PopulationDefinition.IsInvincible)
			{
				continue;
			}
			if (population == null && createIfNotAvailable)
			{
				// A newly created population still goes through the empty check below.
				population = departmentOfTheInterior.CreatePopulation(populationAffinities[index]);
			}
			if (population != null)
			{
				if (population.Count == 0 && ignoreEmptyPopulation)
				{
					continue;
				}
				yield return population;
			}
		}
	}

	/// <summary>
	/// LowestCount picks the smallest Count. Ties go to the lowest PopulationScoreStock, and a
	/// further tie keeps the earlier candidate. For example, counts and scores (2, 5), (1, 9), (1,
	/// 4) give the third. A null or empty input returns null.
	/// </summary>
	public static Population ChoosePopulation(IEnumerable<Population> populations, PopulationChangeHeuristic heuristic)
	{
		if (populations == null)
		{
			return null;
		}
		if (heuristic == StarSystemPopulationTransformImprovementDefinition.PopulationChangeHeuristic.LowestCount)
		{
			Population population = null;
			// float.MaxValue. It is overwritten by the first candidate, because population is
			// still null at that point.
			float lowestScore = 3.40282347E+38f;
			foreach (Population candidatePopulation in populations)
			{
				float populationScoreStock = candidatePopulation.GetPropertyValue(SimulationProperties.Population.PopulationScoreStock);
				if (population == null || candidatePopulation.Count < population.Count)
				{
					population = candidatePopulation;
					lowestScore = populationScoreStock;
				}
				else if (candidatePopulation.Count == population.Count && populationScoreStock < lowestScore)
				{
					population = candidatePopulation;
					lowestScore = populationScoreStock;
				}
			}
			return population;
		}
		// Any other heuristic value throws.
		throw new NotImplementedException(string.Format("Heuristic '{0}' is not implemented", heuristic.ToString()));
	}
}
/// <summary>
/// Star-system improvement that carries resource providers and never fast-forwards.
/// </summary>
public class StarSystemResourceImprovementDefinition : StarSystemImprovementDefinition
{
	public static readonly string ReadOnlyCategory = "CategoryStarSystemResourceImprovement";

	public static readonly string ReadOnlyDefaultClass = "ClassPlanet";

	public StarSystemResourceImprovementDefinition()
	{
		this.Category = StarSystemResourceImprovementDefinition.ReadOnlyCategory;
		this.DefaultClass = StarSystemResourceImprovementDefinition.ReadOnlyDefaultClass;
	}

	public override bool CanBeFastForwarded
	{
		get
		{
			return false;
		}
	}

	[XmlElement(Type = typeof(ResourceProviderDefinition), ElementName = "Resource")]
	public ResourceProviderDefinition[] Resources
	{
		get;
		private set;
	}

	/// <summary>
	/// Missing resources are only logged, so the definition still loads with a null array.
	/// </summary>
	public override void PostDeserialization()
	{
		base.PostDeserialization();
		if (this.Resources == null)
		{
			Data.LogError("{0} {1} has no Resources.", new object[]
			{
				base.GetType(),
				this.Name
			});
		}
	}
}
/// <summary>
/// Improvement tied to a TimeBubbleDefinition. It puts a class descriptor named after that
/// definition ahead of the base descriptors.
/// </summary>
public class StarSystemTimeBubbleImprovementDefinition : StarSystemImprovementDefinition
{
	public static readonly string ReadOnlyCategory = "CategoryStarSystemTimeBubbleImprovement";

	public static readonly string ReadOnlyDefaultClass = "ClassPlanet";

	private TimeBubbleDefinition timeBubbleDefinition;

	private SimulationDescriptor typeDescriptor;

	public StarSystemTimeBubbleImprovementDefinition()
	{
	}

	public override bool CanBeFastForwarded
	{
		get
		{
			return false;
		}
	}

	/// <summary>
	/// Returns null rather than a Tags set, unlike the other definitions here.
	/// </summary>
	public override Tags IgnoreContextTags
	{
		get
		{
			return null;
		}
	}

	[XmlElement(Type = typeof(XmlNamedReference), ElementName = "TimeBubbleDefinition")]
	public XmlNamedReference XmlSerializableTimeBubbleDefinitionReference
	{
		get;
		set;
	}

	[XmlIgnore]
	public TimeBubbleDefinition TimeBubbleDefinition
	{
		get
		{
			if (this.timeBubbleDefinition == null)
			{
				this.timeBubbleDefinition = XmlNamedReference.GetInstanceFromXmlReference<TimeBubbleDefinition>(this.XmlSerializableTimeBubbleDefinitionReference, ref this.timeBubbleDefinition);
			}
			return this.timeBubbleDefinition;
		}
	}

	[XmlIgnore]
	public SimulationDescriptor TypeDescriptor
	{
		get
		{
			// Looks up "Class" plus the time bubble's name, so a bubble named X needs a descriptor
			// named ClassX. On failure it logs and leaves the field null, so the lookup is retried
			// on later reads. TimeBubbleDefinition must resolve to an instance, or reading its
			// Name throws.
			if (this.typeDescriptor == null)
			{
				IDatabase<SimulationDescriptor> database = Databases.GetDatabase<SimulationDescriptor>(false);
				Game.AssertNotNull(database);
				if (!database.TryGetValue("Class" + this.TimeBubbleDefinition.Name, out this.typeDescriptor))
				{
					Data.LogError("Could not retrieve SimulationDescriptor 'Class{0}'", new object[]
					{
						this.TimeBubbleDefinition.Name
					});
				}
			}
			return this.typeDescriptor;
		}
	}

	/// <summary>
	/// Yields the type descriptor first, then everything the base class yields.
	/// </summary>
	public override IEnumerable<SimulationDescriptor> GetDescriptors()
	{
		yield return this.TypeDescriptor;
		foreach (SimulationDescriptor descriptor in base.GetDescriptors())
		{
			yield return descriptor;
		}
	}
}
/// <summary>
/// Trade company headquarters. Its only difference from the base is that it never fast-forwards.
/// </summary>
public class TradeCompanyHeadquartersStarSystemImprovementDefinition : StarSystemImprovementDefinition
{
	public override bool CanBeFastForwarded
	{
		get
		{
			return false;
		}
	}
}
/// <summary>
/// Trade company subsidiary. Its only difference from the base is that it never fast-forwards.
/// </summary>
public class TradeCompanySubsidiaryStarSystemImprovementDefinition : StarSystemImprovementDefinition
{
	public override bool CanBeFastForwarded
	{
		get
		{
			return false;
		}
	}
}
