// Stand-in for the Cyrotor framework: the Steam peer-to-peer layer under a message box; it keeps which sessions are open.
using System.Collections.Generic;
using Cyrotor.Interop.Steamworks;

namespace Cyrotor.Unity.Steam
{
	public class SteamNetworkingProxy
	{
		private readonly List<SteamID> openSessions = new List<SteamID>();

		public SteamNetworkingProxy(object steamNetworking, bool isGameServer)
		{
			this.SteamNetworking = steamNetworking;
			this.IsGameServer = isGameServer;
		}

		public object SteamNetworking { get; private set; }

		public bool IsGameServer { get; private set; }

		public void OpenP2PSessionWithUser(SteamID steamIDUser)
		{
			if (!this.openSessions.Contains(steamIDUser))
			{
				this.openSessions.Add(steamIDUser);
			}
		}

		public bool CloseP2PSessionWithUser(SteamID steamIDUser)
		{
			return this.openSessions.Remove(steamIDUser);
		}

		public bool HasP2PSessionWithUser(SteamID steamIDUser)
		{
			return this.openSessions.Contains(steamIDUser);
		}
	}
}
