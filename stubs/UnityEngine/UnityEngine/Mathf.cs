// Stand-in for the Unity engine: Mathf, the float math helpers, computed for real.
namespace UnityEngine
{
	using System;

	/// <summary>
	/// Float helpers computed with System.Math, as Unity's are for the cases shown. NextPowerOfTwo
	/// differs for zero and negative input: it gives 1, where Unity gives 0. For 5 it doubles 1 to
	/// 2, 4 and then 8.
	/// </summary>
	public static class Mathf
	{
		public const float PI = 3.14159274f;
		public const float Infinity = float.PositiveInfinity;
		public const float NegativeInfinity = float.NegativeInfinity;
		public const float Deg2Rad = 0.0174532924f;
		public const float Rad2Deg = 57.29578f;
		public static readonly float Epsilon = float.Epsilon;

		public static float Sin(float f)
		{
			return (float)Math.Sin(f);
		}

		public static float Cos(float f)
		{
			return (float)Math.Cos(f);
		}

		public static float Tan(float f)
		{
			return (float)Math.Tan(f);
		}

		public static float Asin(float f)
		{
			return (float)Math.Asin(f);
		}

		public static float Acos(float f)
		{
			return (float)Math.Acos(f);
		}

		public static float Atan(float f)
		{
			return (float)Math.Atan(f);
		}

		public static float Atan2(float y, float x)
		{
			return (float)Math.Atan2(y, x);
		}

		public static float Sqrt(float f)
		{
			return (float)Math.Sqrt(f);
		}

		public static float Abs(float f)
		{
			return Math.Abs(f);
		}

		public static int Abs(int value)
		{
			return Math.Abs(value);
		}

		public static float Min(float a, float b)
		{
			return (a < b) ? a : b;
		}

		public static float Min(params float[] values)
		{
			if (values.Length == 0)
			{
				return 0f;
			}
			float result = values[0];
			for (int index = 1; index < values.Length; index++)
			{
				if (values[index] < result)
				{
					result = values[index];
				}
			}
			return result;
		}

		public static int Min(int a, int b)
		{
			return (a < b) ? a : b;
		}

		public static int Min(params int[] values)
		{
			if (values.Length == 0)
			{
				return 0;
			}
			int result = values[0];
			for (int index = 1; index < values.Length; index++)
			{
				if (values[index] < result)
				{
					result = values[index];
				}
			}
			return result;
		}

		public static float Max(float a, float b)
		{
			return (a > b) ? a : b;
		}

		public static float Max(params float[] values)
		{
			if (values.Length == 0)
			{
				return 0f;
			}
			float result = values[0];
			for (int index = 1; index < values.Length; index++)
			{
				if (values[index] > result)
				{
					result = values[index];
				}
			}
			return result;
		}

		public static int Max(int a, int b)
		{
			return (a > b) ? a : b;
		}

		public static int Max(params int[] values)
		{
			if (values.Length == 0)
			{
				return 0;
			}
			int result = values[0];
			for (int index = 1; index < values.Length; index++)
			{
				if (values[index] > result)
				{
					result = values[index];
				}
			}
			return result;
		}

		public static float Pow(float f, float p)
		{
			return (float)Math.Pow(f, p);
		}

		public static float Exp(float power)
		{
			return (float)Math.Exp(power);
		}

		public static float Log(float f)
		{
			return (float)Math.Log(f);
		}

		public static float Log(float f, float p)
		{
			return (float)Math.Log(f, p);
		}

		public static float Log10(float f)
		{
			return (float)Math.Log10(f);
		}

		public static float Ceil(float f)
		{
			return (float)Math.Ceiling(f);
		}

		public static float Floor(float f)
		{
			return (float)Math.Floor(f);
		}

		public static float Round(float f)
		{
			return (float)Math.Round(f);
		}

		public static int CeilToInt(float f)
		{
			return (int)Math.Ceiling(f);
		}

		public static int FloorToInt(float f)
		{
			return (int)Math.Floor(f);
		}

		public static int RoundToInt(float f)
		{
			return (int)Math.Round(f);
		}

		public static float Sign(float f)
		{
			return (f >= 0f) ? 1f : -1f;
		}

		public static float Clamp(float value, float min, float max)
		{
			if (value < min)
			{
				value = min;
			}
			else if (value > max)
			{
				value = max;
			}
			return value;
		}

		public static int Clamp(int value, int min, int max)
		{
			if (value < min)
			{
				value = min;
			}
			else if (value > max)
			{
				value = max;
			}
			return value;
		}

		public static float Clamp01(float value)
		{
			return Mathf.Clamp(value, 0f, 1f);
		}

		public static float Lerp(float a, float b, float t)
		{
			return a + ((b - a) * Mathf.Clamp01(t));
		}

		public static float LerpUnclamped(float a, float b, float t)
		{
			return a + ((b - a) * t);
		}

		public static float InverseLerp(float a, float b, float value)
		{
			if (a != b)
			{
				return Mathf.Clamp01((value - a) / (b - a));
			}
			return 0f;
		}

		public static float MoveTowards(float current, float target, float maxDelta)
		{
			if (Mathf.Abs(target - current) <= maxDelta)
			{
				return target;
			}
			return current + (Mathf.Sign(target - current) * maxDelta);
		}

		public static float SmoothStep(float from, float to, float t)
		{
			t = Mathf.Clamp01(t);
			t = (-2f * t * t * t) + (3f * t * t);
			return (to * t) + (from * (1f - t));
		}

		public static float Repeat(float t, float length)
		{
			return Mathf.Clamp(t - (Mathf.Floor(t / length) * length), 0f, length);
		}

		public static float PingPong(float t, float length)
		{
			t = Mathf.Repeat(t, length * 2f);
			return length - Mathf.Abs(t - length);
		}

		public static bool Approximately(float a, float b)
		{
			return Mathf.Abs(b - a) < Mathf.Max(1E-06f * Mathf.Max(Mathf.Abs(a), Mathf.Abs(b)), Mathf.Epsilon * 8f);
		}

		public static float DeltaAngle(float current, float target)
		{
			float delta = Mathf.Repeat(target - current, 360f);
			if (delta > 180f)
			{
				delta -= 360f;
			}
			return delta;
		}

		public static float LerpAngle(float a, float b, float t)
		{
			return a + (Mathf.DeltaAngle(a, b) * Mathf.Clamp01(t));
		}

		public static bool IsPowerOfTwo(int value)
		{
			return value > 0 && (value & (value - 1)) == 0;
		}

		public static int NextPowerOfTwo(int value)
		{
			int result = 1;
			while (result < value)
			{
				result <<= 1;
			}
			return result;
		}
	}
}
