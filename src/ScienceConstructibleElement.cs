/*
 * Describes a researchable element and links it to what it unlocks. Its resolved descriptors are
 * matched by name against the TechnologyPrerequisite content of every UnlockDatatableElement.
 * InitializeTechnologyReferences fills a static map from descriptor name to unlockables,
 * GetUnlocksByTechnology reads that map for one instance, and UninitializeUnlocksByTechnology
 * drops it. Whether an element is researched is asked of the empire's science department, by
 * element name.
 */
global using TechnologyDefinitionVisibility = ScienceConstructibleElement.DisplayedVisibility;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Xml;

/// <summary>
/// Something researched: its research descriptors go on the empire's research object once it is
/// researched. The definitions it unlocks are the ones whose technology prerequisite names one of
/// those descriptors; InitializeTechnologyReferences builds that map for every technology.
/// </summary>
public class ScienceConstructibleElement : ConstructibleElement, IPrerequisiteProvider
{
	/// <summary>
	/// Shared by all instances. It is null before initialization and after uninitialization, and
	/// GetUnlocksByTechnology then returns empty lists.
	/// </summary>
	private static Dictionary<StaticString, List<ScienceConstructibleElement.Unlockable>> unlocksByDescriptor;

	private SimulationDescriptor[] descriptors;
	private PopulationEventDefinition[] populationEventDefinitions;

	public enum State
	{
		NotAvailable,
		Available,
		Queued,
		InProgress,
		Researched,
		Disabled
	}

	/// <summary>
	/// Aliased globally at the top of the file as TechnologyDefinitionVisibility.
	/// </summary>
	public enum DisplayedVisibility
	{
		Visible,
		Hidden,
		VisibleWhenUnlocked
	}

	[XmlElement(Type = typeof(SimulationDescriptorReference), ElementName = "SimulationDescriptorReference")]
	public SimulationDescriptorReference[] SimulationDescriptorReferences { get; protected set; }

	[XmlIgnore]
	public SimulationDescriptor[] Descriptors
	{
		get
		{
			return SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(this.SimulationDescriptorReferences, ref this.descriptors);
		}
	}

	[XmlElement(Type = typeof(PathPrerequisite), ElementName = "PathPrerequisite")]
	[XmlElement(Type = typeof(InterpreterPrerequisite), ElementName = "InterpreterPrerequisite")]
	[XmlElement(Type = typeof(TechnologyPrerequisite), ElementName = "TechnologyPrerequisite")]
	public Prerequisite[] XmlSerializablePrerequisites { get; protected set; }

	[XmlIgnore]
	public Prerequisite[] Prerequisites
	{
		get
		{
			return this.XmlSerializablePrerequisites;
		}
	}

	[XmlElement("PopulationEventDefinitionReference")]
	public XmlNamedReference[] PopulationEventDefinitionReferences { get; protected set; }

	/// <summary>
	/// The population events raised when this is researched; names missing from the database are
	/// skipped.
	/// </summary>
	[XmlIgnore]
	public IEnumerable<PopulationEventDefinition> PopulationEventDefinitions
	{
		get
		{
			// Resolved once and kept. If the database is missing on that first read, the empty
			// result stays for every later read too.
			if (this.populationEventDefinitions == null)
			{
				List<PopulationEventDefinition> definitions = new List<PopulationEventDefinition>();
				IDatabase<PopulationEventDefinition> database = Databases.GetDatabase<PopulationEventDefinition>(false);
				if (database != null && this.PopulationEventDefinitionReferences != null)
				{
					for (int i = 0; i < this.PopulationEventDefinitionReferences.Length; i++)
					{
						PopulationEventDefinition definition;
						if (database.TryGetValue(this.PopulationEventDefinitionReferences[i].Name, out definition))
						{
							definitions.Add(definition);
						}
					}
				}

				this.populationEventDefinitions = definitions.ToArray();
			}

			return this.populationEventDefinitions;
		}
	}

	/// <summary>
	/// Names of the technologies that give the descriptor; empty when none does.
	/// </summary>
	public static List<StaticString> GetTechnologyNamesByDescriptor(StaticString descriptorName)
	{
		List<StaticString> names = new List<StaticString>();
		IDatabase<ScienceConstructibleElement> database = Databases.GetDatabase<ScienceConstructibleElement>(false);
		if (database == null)
		{
			return names;
		}

		// Every call scans all technologies in the database and compares descriptor names; nothing
		// is cached.
		foreach (ScienceConstructibleElement element in database.GetValues())
		{
			if (element.HasDescriptor(descriptorName))
			{
				names.Add(element.Name);
			}
		}

		return names;
	}

	/// <summary>
	/// Maps every unlockable definition to the research descriptors its technology prerequisites
	/// name. Runs once the databases are loaded.
	/// </summary>
	public static void InitializeTechnologyReferences()
	{
		// The map is rebuilt from scratch on each call, so calling this again replaces the old map
		// rather than adding to it. When the unlock database is missing, an empty map remains, not
		// null.
		ScienceConstructibleElement.unlocksByDescriptor = new Dictionary<StaticString, List<ScienceConstructibleElement.Unlockable>>();
		IDatabase<UnlockDatatableElement> database = Databases.GetDatabase<UnlockDatatableElement>(false);
		if (database == null)
		{
			return;
		}

		foreach (UnlockDatatableElement element in database.GetValues())
		{
			// Elements that are not prerequisite providers, or that have no prerequisites, cannot
			// be unlocked by a technology and are left out of the map.
			IPrerequisiteProvider prerequisiteProvider = element as IPrerequisiteProvider;
			if (prerequisiteProvider == null || prerequisiteProvider.Prerequisites == null)
			{
				continue;
			}

			for (int i = 0; i < prerequisiteProvider.Prerequisites.Length; i++)
			{
				TechnologyPrerequisite technologyPrerequisite = prerequisiteProvider.Prerequisites[i] as TechnologyPrerequisite;
				// Only technology prerequisites count, and their content is taken as the name of a
				// research descriptor.
				if (technologyPrerequisite == null || string.IsNullOrEmpty(technologyPrerequisite.PrerequisiteContent))
				{
					continue;
				}

				StaticString descriptorName = technologyPrerequisite.PrerequisiteContent;
				List<ScienceConstructibleElement.Unlockable> unlocks;
				if (!ScienceConstructibleElement.unlocksByDescriptor.TryGetValue(descriptorName, out unlocks))
				{
					unlocks = new List<ScienceConstructibleElement.Unlockable>();
					ScienceConstructibleElement.unlocksByDescriptor.Add(descriptorName, unlocks);
				}

				// An element with several technology prerequisites is listed under each descriptor
				// they name, and each entry carries its own UnlockHidden flag.
				unlocks.Add(new ScienceConstructibleElement.Unlockable(element, technologyPrerequisite.UnlockHidden));
			}
		}
	}

	public static void UninitializeUnlocksByTechnology()
	{
		ScienceConstructibleElement.unlocksByDescriptor = null;
	}

	/// <summary>
	/// What researching this unlocks; empty before InitializeTechnologyReferences ran.
	/// </summary>
	public List<ScienceConstructibleElement.Unlockable> GetUnlocksByTechnology()
	{
		List<ScienceConstructibleElement.Unlockable> result = new List<ScienceConstructibleElement.Unlockable>();
		// The null checks come first, so calling this before initialization just returns an empty
		// list.
		if (ScienceConstructibleElement.unlocksByDescriptor == null || this.Descriptors == null)
		{
			return result;
		}

		for (int i = 0; i < this.Descriptors.Length; i++)
		{
			List<ScienceConstructibleElement.Unlockable> unlocks;
			// Unlocks are appended in descriptor order, and an element listed under two of this
			// technology's descriptors appears twice. Example: descriptors A and B, with the map A
			// to [X] and B to [X, Y], gives [X, X, Y].
			if (this.Descriptors[i] != null && ScienceConstructibleElement.unlocksByDescriptor.TryGetValue(this.Descriptors[i].Name, out unlocks))
			{
				result.AddRange(unlocks);
			}
		}

		return result;
	}

	/// <summary>
	/// Yields the resolved descriptors one by one. Null entries are passed through here, whereas
	/// HasDescriptor skips them.
	/// </summary>
	public IEnumerable<SimulationDescriptor> GetDescriptors()
	{
		if (this.Descriptors == null)
		{
			yield break;
		}

		for (int i = 0; i < this.Descriptors.Length; i++)
		{
			yield return this.Descriptors[i];
		}
	}

	public bool IsResearched(Empire empire)
	{
		// With no empire, or with an empire lacking a science department, the result is false.
		if (empire == null)
		{
			return false;
		}

		DepartmentOfScience departmentOfScience = empire.GetAgency<DepartmentOfScience>();
		return departmentOfScience != null && departmentOfScience.IsResearched(this.Name);
	}

	/// <summary>
	/// Used by GetTechnologyNamesByDescriptor; it compares descriptor names and skips null entries.
	/// </summary>
	private bool HasDescriptor(StaticString descriptorName)
	{
		if (this.Descriptors == null)
		{
			return false;
		}

		for (int i = 0; i < this.Descriptors.Length; i++)
		{
			if (this.Descriptors[i] != null && this.Descriptors[i].Name == descriptorName)
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// A definition a technology unlocks; a hidden one is not shown among the technology's unlocks.
	/// </summary>
	public class Unlockable
	{
		public Unlockable(UnlockDatatableElement element, bool hidden)
		{
			this.Element = element;
			this.Hidden = hidden;
		}

		public UnlockDatatableElement Element { get; private set; }

		public bool Hidden { get; private set; }
	}
}
