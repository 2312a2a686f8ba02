// Stand-in for the Cyrotor framework: the Steam manager; Steam never runs here, so no Steam callback ever fires.
using System;
using System.Collections;
using Cyrotor.Unity.Framework;

namespace Cyrotor.Unity.Steam
{
	public class SteamManager : Manager, ISteamService, ISteamClientService, ISteamServerService
	{
		public event EventHandler<P2PSessionConnectFailEventArgs> ClientP2PSessionConnectFail;

		public event EventHandler<P2PSessionRequestEventArgs> ClientP2PSessionRequest;

		public event EventHandler<P2PSessionConnectFailEventArgs> ServerP2PSessionConnectFail;

		public event EventHandler<P2PSessionRequestEventArgs> ServerP2PSessionRequest;

		public event EventHandler<SteamServerConnectFailureEventArgs> ServerSteamServerConnectFailure;

		public event EventHandler<ValidateAuthTicketResponseEventArgs> ValidateAuthTicketResponse;

		public bool IsSteamRunning
		{
			get { return false; }
		}

		public bool HasListeners
		{
			get
			{
				return this.ClientP2PSessionConnectFail != null || this.ClientP2PSessionRequest != null
					|| this.ServerP2PSessionConnectFail != null || this.ServerP2PSessionRequest != null
					|| this.ServerSteamServerConnectFailure != null || this.ValidateAuthTicketResponse != null;
			}
		}

		public override IEnumerator BindServices()
		{
			Services.AddService<ISteamService>(this);
			Services.AddService<ISteamClientService>(this);
			Services.AddService<ISteamServerService>(this);
			yield break;
		}

		protected override void Releasing()
		{
			Services.RemoveService<ISteamService>();
			Services.RemoveService<ISteamClientService>();
			Services.RemoveService<ISteamServerService>();
			base.Releasing();
		}
	}
}
