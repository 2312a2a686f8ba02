// Stand-in for the Cyrotor framework: the client side of Steam peer-to-peer sessions.
using System;
using Cyrotor.Unity.Framework;

namespace Cyrotor.Unity.Steam
{
	public interface ISteamClientService : IService
	{
		event EventHandler<P2PSessionConnectFailEventArgs> ClientP2PSessionConnectFail;

		event EventHandler<P2PSessionRequestEventArgs> ClientP2PSessionRequest;
	}
}
