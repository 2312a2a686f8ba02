/// <summary>
/// The side of the player controller repository the game drives: controllers by id ("server" for
/// the server's own).
/// </summary>
public interface IPlayerControllerRepositoryControl : IPlayerControllerRepositoryService
{
	PlayerController GetPlayerControllerById(string id);
}
