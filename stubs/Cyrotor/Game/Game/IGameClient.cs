// Stand-in for the framework's game client contract.
namespace Cyrotor.Unity.Game
{
	public interface IGameClient : IGameInterface
	{
	}
}
