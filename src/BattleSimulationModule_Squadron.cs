/// <summary>
/// A hangar module in the battle simulation; it launches squadrons of its definition's type.
/// </summary>
public class BattleSimulationModule_Squadron : BattleSimulationModule
{
	public SquadronModuleDefinition SquadronModuleDefinition
	{
		get
		{
			return (this.encounterModule != null) ? this.encounterModule.ModuleDefinition as SquadronModuleDefinition : null;
		}
	}
}
