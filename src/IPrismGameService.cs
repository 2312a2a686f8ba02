using Cyrotor;
using Cyrotor.Unity.Framework;

/// <summary>
/// Gathers play data: what the player did (battles watched, honor actions used) and how the game
/// ended.
/// </summary>
public interface IPrismGameService : IService
{
	void Notify(PrismDataType dataType, object data, Encounter encounter);

	void OnHonorActionStarted(StaticString entityActionDefinitionName, int usages, int turnsSinceLastUse, int availableTurnsSinceLastUse);

	void OnGameEnded(string outcome);
}
