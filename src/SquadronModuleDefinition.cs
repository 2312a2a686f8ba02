/// <summary>
/// A hangar module launching squadrons; squadrons fight at every range without penalty.
/// </summary>
public class SquadronModuleDefinition : ModuleDefinition
{
}
