using System.Collections.Generic;
using System.Collections.ObjectModel;
using Cyrotor.Unity.Simulation;

/// <summary>
/// What the technology helper variables are evaluated on for one empire: the simulation objects of
/// each source set and the figures measured on the empire, filled by whoever evaluates them.
/// </summary>
public class TechnologyHelperOperationContext
{
	private static readonly ReadOnlyCollection<SimulationObject> None = new List<SimulationObject>().AsReadOnly();

	public ReadOnlyCollection<SimulationObject> EmpireSources { get; set; } = TechnologyHelperOperationContext.None;

	public ReadOnlyCollection<SimulationObject> KnownEmpiresSources { get; set; } = TechnologyHelperOperationContext.None;

	public ReadOnlyCollection<SimulationObject> AllEmpiresSources { get; set; } = TechnologyHelperOperationContext.None;

	public ReadOnlyCollection<SimulationObject> VisibleSystemsSources { get; set; } = TechnologyHelperOperationContext.None;

	public ReadOnlyCollection<SimulationObject> NeutralSystemsSources { get; set; } = TechnologyHelperOperationContext.None;

	public ReadOnlyCollection<SimulationObject> OwnedSystemsSources { get; set; } = TechnologyHelperOperationContext.None;

	public ReadOnlyCollection<SimulationObject> AllSystemsSources { get; set; } = TechnologyHelperOperationContext.None;

	public float HighestTechnologyTurns { get; set; }

	public float AveragePopulationTurns { get; set; }

	public float AverageImprovementsTurns { get; set; }

	public float AverageSystemHappiness { get; set; }

	public float AverageSystemFullness { get; set; }

	public float ProportionalTurns { get; set; }

	public float AverageAvailableStarSystemImprovementCount { get; set; }

	/// <summary>
	/// By strategic resource index from 0: whether the empire produces it.
	/// </summary>
	public bool[] EmpireProducesStrategic { get; set; } = new bool[6];

	/// <summary>
	/// By luxury resource index from 0: whether the empire produces it.
	/// </summary>
	public bool[] EmpireProducesLuxury { get; set; } = new bool[24];
}
