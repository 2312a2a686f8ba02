// Stand-in for the Unity engine: AnimationCurve, keyed values evaluated with linear steps between keys.
namespace UnityEngine
{
	using System;

	[Serializable]
	public class AnimationCurve
	{
		private readonly float[] times;
		private readonly float[] values;

		public AnimationCurve()
		{
			this.times = new float[0];
			this.values = new float[0];
		}

		private AnimationCurve(float[] times, float[] values)
		{
			this.times = times;
			this.values = values;
		}

		public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
		{
			return new AnimationCurve(new float[] { timeStart, timeEnd }, new float[] { valueStart, valueEnd });
		}

		public float Evaluate(float time)
		{
			int count = this.times.Length;
			if (count == 0)
			{
				return 0f;
			}
			if (time <= this.times[0])
			{
				return this.values[0];
			}
			for (int index = 1; index < count; index++)
			{
				if (time <= this.times[index])
				{
					float span = this.times[index] - this.times[index - 1];
					float t = (span > 0f) ? ((time - this.times[index - 1]) / span) : 1f;
					// Straight line between keys here; Unity follows each key's tangents, so only
					// linear curves agree.
					return Mathf.LerpUnclamped(this.values[index - 1], this.values[index], t);
				}
			}
			return this.values[count - 1];
		}
	}
}
