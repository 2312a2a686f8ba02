// Stand-in for the framework's Steamworks API: Steam never runs here, the interfaces answer without a network.
namespace Cyrotor.Interop.Steamworks
{
	public static class SteamAPI
	{
		private static readonly SteamGameServer GameServer = new SteamGameServer();
		private static readonly SteamUser User = new SteamUser();
		private static readonly SteamNetworking Networking = new SteamNetworking();
		private static readonly SteamNetworking GameServerNetworking = new SteamNetworking();

		public static bool IsSteamRunning
		{
			get
			{
				// Always false in this stub, whereas Steamworks reports whether the Steam client
				// is running.
				return false;
			}
		}

		public static SteamGameServer SteamGameServer
		{
			get
			{
				return SteamAPI.GameServer;
			}
		}

		public static SteamUser SteamUser
		{
			get
			{
				return SteamAPI.User;
			}
		}

		public static SteamNetworking SteamNetworking
		{
			get
			{
				return SteamAPI.Networking;
			}
		}

		public static SteamNetworking SteamGameServerNetworking
		{
			get
			{
				return SteamAPI.GameServerNetworking;
			}
		}
	}
}
