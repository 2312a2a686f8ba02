// Stand-in for the Cyrotor framework: a peer-to-peer session with a remote user failed.
using System;

namespace Cyrotor.Unity.Steam
{
	public class P2PSessionConnectFailEventArgs : EventArgs
	{
		public P2PSessionConnectFailEventArgs(ulong steamIDRemote, int p2pSessionError)
		{
			this.Message = new P2PSessionConnectFailEventArgs.Data { m_steamIDRemote = steamIDRemote, m_eP2PSessionError = p2pSessionError };
		}

		public P2PSessionConnectFailEventArgs.Data Message { get; private set; }

		public class Data
		{
			public ulong m_steamIDRemote;

			public int m_eP2PSessionError;
		}
	}
}
