// Stand-in for the Unity engine: WaitForSeconds, a coroutine wait of some scaled seconds.
namespace UnityEngine
{
	public sealed class WaitForSeconds : YieldInstruction
	{
		public WaitForSeconds(float seconds)
		{
			this.Seconds = seconds;
		}

		public float Seconds
		{
			get;
			private set;
		}
	}
}
