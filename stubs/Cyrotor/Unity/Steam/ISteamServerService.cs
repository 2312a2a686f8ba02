// Stand-in for the Cyrotor framework: the game-server side of Steam (peer-to-peer sessions, authentication).
using System;
using Cyrotor.Unity.Framework;

namespace Cyrotor.Unity.Steam
{
	public interface ISteamServerService : IService
	{
		event EventHandler<P2PSessionConnectFailEventArgs> ServerP2PSessionConnectFail;

		event EventHandler<P2PSessionRequestEventArgs> ServerP2PSessionRequest;

		event EventHandler<SteamServerConnectFailureEventArgs> ServerSteamServerConnectFailure;

		event EventHandler<ValidateAuthTicketResponseEventArgs> ValidateAuthTicketResponse;
	}
}
