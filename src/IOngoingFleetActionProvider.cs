/// <summary>
/// Gives planet panels the fleet action definitions in play and the fleet carrying each one out.
/// </summary>
public interface IOngoingFleetActionProvider
{
	T GetFleetActionDefinition<T>() where T : EntityActionDefinition;

	Fleet GetFleetForActionDefinition(EntityActionDefinition entityActionDefinition);

	Fleet GetFleetForActionDefinition<T>() where T : EntityActionDefinition;
}
