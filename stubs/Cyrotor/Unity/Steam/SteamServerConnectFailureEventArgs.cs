// Stand-in for the Cyrotor framework: the game server lost (or could not reach) the Steam servers.
using System;

namespace Cyrotor.Unity.Steam
{
	public class SteamServerConnectFailureEventArgs : EventArgs
	{
		public SteamServerConnectFailureEventArgs(int result)
		{
			this.Message = new SteamServerConnectFailureEventArgs.Data { m_eResult = result };
		}

		public SteamServerConnectFailureEventArgs.Data Message { get; private set; }

		public class Data
		{
			public int m_eResult;
		}
	}
}
