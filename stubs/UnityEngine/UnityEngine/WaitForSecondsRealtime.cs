// Stand-in for the Unity engine: WaitForSecondsRealtime, a coroutine wait of some unscaled seconds.
namespace UnityEngine
{
	public sealed class WaitForSecondsRealtime : YieldInstruction
	{
		public WaitForSecondsRealtime(float time)
		{
			this.waitTime = time;
		}

		public float waitTime
		{
			get;
			set;
		}
	}
}
