// Stand-in for the framework's GUI: a curve keeps the state set on it; nothing is drawn.
using System.Collections.Generic;
using UnityEngine;

public class AgePrimitiveCurve : AgePrimitive
{

	private readonly List<CurvePoint> points = new List<CurvePoint>();

	public int PointCount
	{
		get
		{
			return this.points.Count;
		}
	}

	public void AddPoint(CurvePoint point)
	{
		this.points.Add(point);
	}

	public CurvePoint GetPointAt(int index)
	{
		return this.points[index];
	}

	public void SetPointPositionAt(int index, Vector2 position)
	{
		CurvePoint point = this.points[index];
		point.Position = position;
		this.points[index] = point;
	}

	public void RemovePointRange(int index, int count)
	{
		this.points.RemoveRange(index, count);
	}

	public struct CurvePoint
	{
		public Vector2 Position;

		public Vector2 InTangent;

		public Vector2 OutTangent;
	}

	public void SetPointAt(int index, CurvePoint point)
	{
		this.points[index] = point;
	}
}
