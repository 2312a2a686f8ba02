// Stand-in for the Unity engine: Application holds the player's run state and paths as plain settable values; screenshots are not taken.
namespace UnityEngine
{
	public static class Application
	{
		private static string streamingAssetsPathValue = "StreamingAssets";

		public static bool isPlaying
		{
			get;
			set;
		}

		public static string streamingAssetsPath
		{
			get
			{
				return Application.streamingAssetsPathValue;
			}
			set
			{
				Application.streamingAssetsPathValue = value;
			}
		}

		public static void CaptureScreenshot(string filename)
		{
		}
	}
}
