// Stand-in for the framework's game life-cycle steps reported by IGameService.
namespace Cyrotor.Unity.Game
{
	public enum GameChangeAction
	{
		Created,
		GameAllocated,
		GameCreated,
		LoadStart,
		LoadEnd,
		Releasing,
		Unload,
		GameDisposing,
		GameDisposed,
		GameDestroyed
	}
}
