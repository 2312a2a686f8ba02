// Stand-in for the Unity engine: Range, limits a number field to a range in the editor's inspector.
namespace UnityEngine
{
	using System;

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class RangeAttribute : Attribute
	{
		public readonly float min;
		public readonly float max;

		public RangeAttribute(float min, float max)
		{
			this.min = min;
			this.max = max;
		}
	}
}
