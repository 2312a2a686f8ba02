// Stand-in for the Cyrotor framework: the frame time as the views read it (the engine's smoothed frame time).
namespace Cyrotor.Unity
{
	public static class Time
	{
		public static float SmoothDeltaTimeOrFixedFramerate
		{
			get
			{
				return UnityEngine.Time.smoothDeltaTime;
			}
		}
	}
}
