using Cyrotor.Unity.Framework;

/// <summary>
/// Where the game's turn dumps are written.
/// </summary>
public interface IGameDiagnosticsService : IService
{
	string RetrieveDumpPath(string dumpName);
}
