// Stand-in for the Unity engine: ParticleSystem, particle effects; keeps its play state and start colour, emits nothing.
namespace UnityEngine
{
	public class ParticleSystem : Component
	{
		public Color startColor
		{
			get;
			set;
		}

		public bool isPlaying
		{
			get;
			private set;
		}

		public void Play()
		{
			this.isPlaying = true;
		}

		public void Stop()
		{
			this.isPlaying = false;
		}

		public void Simulate(float t)
		{
		}
	}
}
