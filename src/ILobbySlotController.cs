// The game's session side that holds and changes the lobby slots.
using Cyrotor.Unity.Session;

public interface ILobbySlotController : ILobbySlotProvider
{
}
