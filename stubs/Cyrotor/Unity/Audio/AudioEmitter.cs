// Stand-in for the Cyrotor framework: the component that sounds play from; it posts to the audio service.
using Cyrotor.Unity.Framework;
using UnityEngine;

namespace Cyrotor.Unity.Audio
{
	public class AudioEmitter : MonoBehaviour
	{
		private static ulong nextAudioEntityGUID = 1;

		public AudioEmitter()
		{
			this.AudioEntityGUID = AudioEmitter.nextAudioEntityGUID++;
		}

		public ulong AudioEntityGUID { get; private set; }

		public bool Initialized { get; private set; }

		public void Load()
		{
			this.Initialized = true;
		}

		public void PostEvent(uint eventId)
		{
			IAudioService audioService = Services.GetService<IAudioService>();
			if (audioService != null)
			{
				audioService.PostEvent(eventId, this.AudioEntityGUID);
			}
		}

		public void PostEvent(AudioMaterial audioMaterial)
		{
			IAudioService audioService = Services.GetService<IAudioService>();
			if (audioService != null)
			{
				audioService.PostEvent(audioMaterial, this.AudioEntityGUID);
			}
		}
	}
}
