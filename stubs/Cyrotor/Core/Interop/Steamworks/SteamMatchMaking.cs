// Stand-in for the framework's Steamworks matchmaking interface: it keeps the game server set on each lobby.
using System.Collections.Generic;

namespace Cyrotor.Interop.Steamworks
{
	public class SteamMatchMaking
	{
		private readonly Dictionary<ulong, SteamID> lobbyGameServers = new Dictionary<ulong, SteamID>();

		public void SetLobbyGameServer(SteamID steamIDLobby, uint gameServerIP, ushort gameServerPort, SteamID steamIDGameServer)
		{
			this.lobbyGameServers[(ulong)steamIDLobby] = steamIDGameServer;
		}
	}
}
