// Stand-in for the Cyrotor framework: the Steam networking service; knows the message classes by ID.
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Messaging;

namespace Cyrotor.Unity.Steam
{
	public interface ISteamNetworkingService : IService
	{
		void RegisterMessageClass<T>() where T : Message, new();

		Message CreateMessage(short id);
	}
}
