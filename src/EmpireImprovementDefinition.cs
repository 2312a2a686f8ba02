using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

/// <summary>
/// An improvement a technology unlocks for the whole empire (e.g. a battle play deck): its
/// category, prerequisites and the descriptors the empire receives.
/// </summary>
public class EmpireImprovementDefinition : UnlockDatatableElement, IPrerequisiteProvider
{
	public static readonly StaticString ReadOnlyCategoryBattlePlayDeck = new StaticString("BattlePlayDeck");

	public EmpireImprovementDefinition()
	{
		this.Descriptors = new SimulationDescriptor[0];
		this.Prerequisites = new Prerequisite[0];
	}

	public StaticString Category { get; set; }

	public string SubCategory { get; set; }

	public SimulationDescriptor[] Descriptors { get; set; }

	public Prerequisite[] Prerequisites { get; set; }

	public SimulationDescriptor[] GetDescriptors()
	{
		return this.Descriptors;
	}
}
