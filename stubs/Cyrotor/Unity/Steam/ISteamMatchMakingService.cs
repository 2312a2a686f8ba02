// Stand-in for the Cyrotor framework: the Steam matchmaking service, which hands out the matchmaking interface.
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.Framework;

namespace Cyrotor.Unity.Steam
{
	public interface ISteamMatchMakingService : IService
	{
		SteamMatchMaking SteamMatchMaking { get; }
	}
}
