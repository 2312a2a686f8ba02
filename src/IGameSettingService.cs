using Cyrotor.Unity.Framework;

/// <summary>
/// The value a game setting holds in this game: from the lobby, the registry, or its default.
/// </summary>
public interface IGameSettingService : IService
{
	string GetSettingValue(GameSettingDefinition setting, bool unRandomized = false);

	GameSettingDefinition GetSettingByLobbyDataName(Cyrotor.StaticString lobbyDataName);

	Cyrotor.StaticString GetCompetitorFactionName(int slotIndex);
}
