/*
 * Wraps one population for the GUI. Its wrapper name is the population's affinity.
 * Definition-based data (traits, collection bonuses, the super-population flag) is null or false
 * when the population has no definition. The empire-wide population is used only to reach its
 * simulation object.
 */
using Cyrotor;
using Cyrotor.Unity.Simulation;

/// <summary>
/// Wraps a population (of a star system or of an empire) for the GUI, with the empire-wide
/// population of the same affinity and the empire that owns the place.
/// </summary>
public class GuiPopulation : GuiWrapper, IGuiPopulation
{
	/// <summary>
	/// May be null; EmpirePopulationSimulationObject then returns null.
	/// </summary>
	private readonly Population empirePopulation;

	/// <summary>
	/// The affinity is cast to string for the base wrapper's name, so populations of the same
	/// affinity share their title and symbol.
	/// </summary>
	public GuiPopulation(Population population, Population empirePopulation, Empire empire) : base((string)population.Affinity)
	{
		this.Population = population;
		this.empirePopulation = empirePopulation;
		this.Empire = empire;
	}

	public Population Population { get; private set; }

	public Empire Empire { get; private set; }

	public StaticString AffinityName
	{
		get
		{
			return this.Population.Affinity;
		}
	}

	public bool IsSuperPopulation
	{
		get
		{
			return this.Population.PopulationDefinition != null && this.Population.PopulationDefinition.IsSuperPopulation;
		}
	}

	public bool IsParasiting
	{
		get
		{
			return this.Population.SimulationObject != null && this.Population.SimulationObject.Tags.Contains(Population.ParasitingPopulationTag);
		}
	}

	public GuiPopulationDefinition GuiDefinition
	{
		get
		{
			// Asked of the provider on every read; nothing is cached here.
			return Gui.GuiWrapperProviderService.GetGuiPopulationDefinition(this.Population.Affinity);
		}
	}

	public SimulationObject EmpirePopulationSimulationObject
	{
		get
		{
			return (this.empirePopulation != null) ? this.empirePopulation.SimulationObject : null;
		}
	}

	public PopulationPoliticalTraitDefinition[] PopulationPoliticalTraitDefinitions
	{
		get
		{
			return (this.Population.PopulationDefinition != null) ? this.Population.PopulationDefinition.PopulationPoliticalTraitDefinitions : null;
		}
	}

	public PopulationCollectionBonusTrait.Item[] CollectionBonuses
	{
		get
		{
			return (this.Population.PopulationDefinition != null) ? this.Population.PopulationDefinition.CollectionBonuses : null;
		}
	}

	public string GetFullTitle(bool iconPrefix = true, bool trailingSpace = true)
	{
		// For example, symbol "S" and title "T" give "S T", or "ST" without the trailing space; an
		// empty symbol gives "T".
		if (!iconPrefix || string.IsNullOrEmpty(this.SymbolString))
		{
			return this.Title;
		}

		return this.SymbolString + (trailingSpace ? " " : string.Empty) + this.Title;
	}

	public int GetCount()
	{
		return this.Population.Count;
	}

	public bool IsAssimilatedBy(Empire empire)
	{
		// True only when the population is assimilated and this wrapper's owner is the given
		// empire.
		return this.Population.IsAssimilated && this.Empire == empire;
	}
}
