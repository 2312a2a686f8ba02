// Stand-in for the Unity engine: Time holds the frame clock values as plain settable values.
namespace UnityEngine
{
	public static class Time
	{
		private static float timeScaleValue = 1f;
		private static float fixedDeltaTimeValue = 0.02f;

		/// <summary>
		/// Unlike Unity, no frame loop advances these clocks, so they change only when set.
		/// </summary>
		public static float time
		{
			get;
			set;
		}

		public static float deltaTime
		{
			get;
			set;
		}

		public static float smoothDeltaTime
		{
			get;
			set;
		}

		public static float realtimeSinceStartup
		{
			get;
			set;
		}

		public static float timeSinceLevelLoad
		{
			get;
			set;
		}

		public static int frameCount
		{
			get;
			set;
		}

		public static float timeScale
		{
			get
			{
				return Time.timeScaleValue;
			}
			set
			{
				Time.timeScaleValue = value;
			}
		}

		public static float fixedDeltaTime
		{
			get
			{
				return Time.fixedDeltaTimeValue;
			}
			set
			{
				Time.fixedDeltaTimeValue = value;
			}
		}
	}
}
