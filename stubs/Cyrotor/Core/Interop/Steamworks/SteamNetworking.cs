// Stand-in for the framework's Steamworks networking interface: it keeps the peer sessions accepted, and sends nothing.
using System.Collections.Generic;

namespace Cyrotor.Interop.Steamworks
{
	public class SteamNetworking
	{
		private readonly HashSet<ulong> acceptedSessions = new HashSet<ulong>();

		public bool AcceptP2PSessionWithUser(ulong steamIDRemote)
		{
			this.acceptedSessions.Add(steamIDRemote);
			return true;
		}

		public bool CloseP2PSessionWithUser(ulong steamIDRemote)
		{
			return this.acceptedSessions.Remove(steamIDRemote);
		}
	}
}
