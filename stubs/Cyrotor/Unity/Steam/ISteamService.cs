// Stand-in for the Cyrotor framework: the Steam service; tells whether Steam runs.
using Cyrotor.Unity.Framework;

namespace Cyrotor.Unity.Steam
{
	public interface ISteamService : IService
	{
		bool IsSteamRunning { get; }
	}
}
