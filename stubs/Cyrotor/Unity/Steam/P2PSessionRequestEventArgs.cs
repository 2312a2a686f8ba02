// Stand-in for the Cyrotor framework: a remote user asks for a peer-to-peer session.
using System;

namespace Cyrotor.Unity.Steam
{
	public class P2PSessionRequestEventArgs : EventArgs
	{
		public P2PSessionRequestEventArgs(ulong steamIDRemote)
		{
			this.Message = new P2PSessionRequestEventArgs.Data { m_steamIDRemote = steamIDRemote };
		}

		public P2PSessionRequestEventArgs.Data Message { get; private set; }

		public class Data
		{
			public ulong m_steamIDRemote;
		}
	}
}
