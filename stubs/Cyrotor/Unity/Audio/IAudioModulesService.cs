// Stand-in for the Cyrotor framework: the service that forwards game events to the audio modules (music layers).
using Cyrotor.Unity.Framework;

namespace Cyrotor.Unity.Audio
{
	public interface IAudioModulesService : IService
	{
		void SendEventToAudioModules(StaticString moduleEvent);
	}
}
