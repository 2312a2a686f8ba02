// Stand-in for the Unity engine: Random, a seedable pseudo-random source computed for real.
namespace UnityEngine
{
	public static class Random
	{
		private static System.Random generator = new System.Random();

		public static Vector3 insideUnitSphere
		{
			get
			{
				Vector3 point;
				do
				{
					point = new Vector3(Random.Range(-1f, 1f), Random.Range(-1f, 1f), Random.Range(-1f, 1f));
				}
				while (point.sqrMagnitude > 1f);
				return point;
			}
		}

		public static Vector3 onUnitSphere
		{
			get
			{
				Vector3 point;
				do
				{
					point = Random.insideUnitSphere;
				}
				while (point.sqrMagnitude < 1E-06f);
				return point.normalized;
			}
		}

		public static Vector2 insideUnitCircle
		{
			get
			{
				Vector2 point;
				do
				{
					point = new Vector2(Random.Range(-1f, 1f), Random.Range(-1f, 1f));
				}
				while (point.sqrMagnitude > 1f);
				return point;
			}
		}

		public static void InitState(int seed)
		{
			// The same seed gives System.Random's sequence here, not the numbers Unity's own
			// generator gives for that seed.
			Random.generator = new System.Random(seed);
		}

		public static float Range(float min, float max)
		{
			return min + ((float)Random.generator.NextDouble() * (max - min));
		}

		public static int Range(int min, int max)
		{
			if (max <= min)
			{
				return min;
			}
			return Random.generator.Next(min, max);
		}
	}
}
