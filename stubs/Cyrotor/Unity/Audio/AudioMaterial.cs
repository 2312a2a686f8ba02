// Stand-in for the Cyrotor framework: a sound asset, known by the sound-engine event it posts.
using UnityEngine;

namespace Cyrotor.Unity.Audio
{
	public class AudioMaterial : ScriptableObject
	{
		public uint EventId;

		public string EventName;
	}
}
