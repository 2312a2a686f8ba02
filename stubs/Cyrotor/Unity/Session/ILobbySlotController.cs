// Stand-in for the Cyrotor framework: the session side that holds and changes the lobby slots.
namespace Cyrotor.Unity.Session
{
	public interface ILobbySlotController : ILobbySlotProvider
	{
	}
}
