// Stand-in for the Unity engine: QualitySettings holds the quality level as a plain settable value.
namespace UnityEngine
{
	public static class QualitySettings
	{
		private static int qualityLevel;

		public static int GetQualityLevel()
		{
			return QualitySettings.qualityLevel;
		}
	}
}
