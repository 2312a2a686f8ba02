// Stand-in for the Unity engine: Gizmos, editor debug drawing; keeps its colour and draws nothing.
namespace UnityEngine
{
	public static class Gizmos
	{
		public static Color color
		{
			get;
			set;
		}

		public static void DrawLine(Vector3 from, Vector3 to)
		{
		}

		public static void DrawRay(Vector3 from, Vector3 direction)
		{
		}

		public static void DrawWireSphere(Vector3 center, float radius)
		{
		}
	}
}
