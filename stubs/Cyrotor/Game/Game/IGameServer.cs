// Stand-in for the framework's game server contract.
namespace Cyrotor.Unity.Game
{
	public interface IGameServer : IGameInterface
	{
	}
}
