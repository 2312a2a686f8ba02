// Stand-in for the Cyrotor framework: plays nothing; keeps the last event, module event, state and switch it was given.
using System.Collections.Generic;

namespace Cyrotor.Unity.Audio
{
	public class AudioService : IAudioService, IAudioModulesService
	{
		private readonly Dictionary<uint, uint> states = new Dictionary<uint, uint>();
		private readonly Dictionary<uint, uint> switches = new Dictionary<uint, uint>();

		public uint LastEventId { get; private set; }

		public int PostedEventCount { get; private set; }

		public StaticString LastModuleEvent { get; private set; }

		public void Post2DEvent(uint eventId)
		{
			this.LastEventId = eventId;
			this.PostedEventCount++;
		}

		public void Post2DEvent(AudioMaterial audioMaterial)
		{
			if (audioMaterial != null)
			{
				this.Post2DEvent(audioMaterial.EventId);
			}
		}

		public void PostEvent(uint eventId, ulong audioEntityGUID)
		{
			this.Post2DEvent(eventId);
		}

		public void PostEvent(AudioMaterial audioMaterial, ulong audioEntityGUID)
		{
			this.Post2DEvent(audioMaterial);
		}

		public void SendEventToAudioModules(StaticString moduleEvent)
		{
			this.LastModuleEvent = moduleEvent;
		}

		public void Set2DSwitch(uint switchGroup, uint switchState)
		{
			this.switches[switchGroup] = switchState;
		}

		public void SetState(uint stateGroup, uint state)
		{
			this.states[stateGroup] = state;
		}

		public uint GetState(uint stateGroup)
		{
			uint state;
			this.states.TryGetValue(stateGroup, out state);
			return state;
		}
	}
}
