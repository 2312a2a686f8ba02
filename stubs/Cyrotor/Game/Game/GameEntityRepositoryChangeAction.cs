// Stand-in for the framework's entity repository change kinds.
namespace Cyrotor.Unity.Game
{
	public enum GameEntityRepositoryChangeAction
	{
		Add,
		Remove
	}
}
