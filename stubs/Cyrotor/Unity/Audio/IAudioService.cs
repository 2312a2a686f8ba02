// Stand-in for the Cyrotor framework: the audio service (posts sound-engine events, states and switches).
using Cyrotor.Unity.Framework;

namespace Cyrotor.Unity.Audio
{
	public interface IAudioService : IService
	{
		void Post2DEvent(uint eventId);

		void Post2DEvent(AudioMaterial audioMaterial);

		void PostEvent(uint eventId, ulong audioEntityGUID);

		void PostEvent(AudioMaterial audioMaterial, ulong audioEntityGUID);

		void Set2DSwitch(uint switchGroup, uint switchState);

		void SetState(uint stateGroup, uint state);
	}
}
