// Stand-in for the Cyrotor framework: a straight segment between two points of the galaxy plane.
using System;

namespace Cyrotor.Unity.Framework
{
	public struct Segment
	{
		public GalaxyPosition Start;

		public GalaxyPosition End;

		public Segment(GalaxyPosition start, GalaxyPosition end)
		{
			this.Start = start;
			this.End = end;
		}

		public float Length
		{
			get
			{
				float x = this.End.X - this.Start.X;
				float y = this.End.Y - this.Start.Y;
				return (float)Math.Sqrt((x * x) + (y * y));
			}
		}
	}
}
