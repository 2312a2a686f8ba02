// Stand-in for the framework's Random: a seeded pseudo-random generator, the same sequence for the same seed.
namespace Cyrotor.Utilities
{
	public class Random
	{
		private readonly System.Random random;

		public Random()
		{
			this.random = new System.Random();
		}

		public Random(int seed)
		{
			this.random = new System.Random(seed);
		}

		public int Next(int maxValue)
		{
			return this.random.Next(System.Math.Max(0, maxValue));
		}

		public int Next(int minValue, int maxValue)
		{
			return maxValue <= minValue ? minValue : this.random.Next(minValue, maxValue);
		}

		public double NextDouble()
		{
			return this.random.NextDouble();
		}

		public int Range(int minValue, int maxValue)
		{
			return this.Next(minValue, maxValue);
		}
	}
}
