// Stand-in for the Cyrotor framework: the slots of a lobby, by index.
using System.Collections.Generic;

namespace Cyrotor.Unity.Session
{
	public interface ILobbySlotProvider : IEnumerable<LobbySlot>
	{
		int Count { get; }

		LobbySlot this[int index] { get; }

		LobbySlot GetBySteamID(Cyrotor.Interop.Steamworks.SteamID steamID);
	}
}
