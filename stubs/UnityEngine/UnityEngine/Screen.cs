// Stand-in for the Unity engine: Screen holds the display size as plain settable values.
namespace UnityEngine
{
	public static class Screen
	{
		private static int widthValue = 1920;
		private static int heightValue = 1080;

		public static int width
		{
			get
			{
				return Screen.widthValue;
			}
			set
			{
				Screen.widthValue = value;
			}
		}

		public static int height
		{
			get
			{
				return Screen.heightValue;
			}
			set
			{
				Screen.heightValue = value;
			}
		}
	}
}
